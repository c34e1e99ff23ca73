/*
 * Tests watch-app and today-extension launches across a phone and a watch simulator that Setup
 * creates with fixed udids, paired unless asked otherwise, all inside one Mlaunch instance per
 * test. The watch app echoes WATCHKIT_LAUNCH_MODE and WATCHKIT_NOTIFICATION_PAYLOAD into the
 * --stdout file, so tests read the mode and payload back from it. It then sleeps WATCH_SLEEP
 * seconds, 0 by default, which the kill test raises to keep it alive.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

using Xunit;

namespace Xamarin.Launcher.Tests {
	// Watch apps and today-view extensions on simulators, through the simulators' instruments servers.
	public class WatchSimulatorTests {
		const string Phone = "11111111-1111-1111-1111-111111111111";
		const string Watch = "22222222-2222-2222-2222-222222222222";
		/// <summary>
		/// Selects the watch by udid; the kill test instead names it by runtime and device type.
		/// </summary>
		const string WatchSpec = "--device=:v2:udid=" + Watch;
		const string WatchApp = "App.app/Watch/W.app";

		// A phone simulator paired with a watch simulator, and an iOS app with a watch app and a today extension.
		static Mlaunch Setup (bool paired = true)
		{
			var m = new Mlaunch ();
			m.MakeSimulator (Phone, "Phone", "iOS-10-3", "iPhone-7");
			m.MakeSimulator (Watch, "Watch", "watchOS-5-3", "Apple-Watch-Series-4-40mm");
			// Without pairing the watch has no phone, and WatchErrors expects that launch to fail
			// with ML1221.
			if (paired)
				m.PairSimulators ("33333333-3333-3333-3333-333333333333", Phone, Watch);
			m.MakeApp ("App.app", "com.example.app", "echo phone");
			m.MakeApp (WatchApp, "com.example.app.watchkitapp", "echo \"mode=$WATCHKIT_LAUNCH_MODE payload=$WATCHKIT_NOTIFICATION_PAYLOAD\"; sleep ${WATCH_SLEEP:-0}",
				"<key>UIDeviceFamily</key><array><integer>4</integer></array><key>WKWatchKitApp</key><true/>");
			// The extension sleeps one second before "done", so a run that waits for it takes at
			// least a second.
			m.MakeApp ("App.app/PlugIns/Ext.appex", "com.example.app.ext", "echo \"extension $K\"; sleep 1; echo done");
			return m;
		}

		[Fact]
		public void LaunchWatchAppWithLaunchModes ()
		{
			using (var m = Setup ()) {
				var r = m.Run ("--launchsimwatch=" + WatchApp, WatchSpec, "--stdout=out1.txt");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Launched watch application 'com.example.app.watchkitapp' on 'Watch'", r.Output);
				// Without --watchlaunchmode the mode is Default and the payload is empty.
				Assert.Equal ("mode=Default payload=\n", File.ReadAllText (m.Path2 ("out1.txt")));
				File.WriteAllText (m.Path2 ("payload.json"), "{\"aps\":{}}");
				// The payload file's content, not its path, reaches the app.
				r = m.Run ("--launchsimwatch=" + WatchApp, WatchSpec, "--watchlaunchmode=Notification", "--watchnotificationpayload=payload.json", "--stdout=out2.txt");
				Assert.Equal (0, r.ExitCode);
				Assert.Equal ("mode=Notification payload={\"aps\":{}}\n", File.ReadAllText (m.Path2 ("out2.txt")));
			}
		}

		[Fact]
		public void LaunchSimOnTheWatchInstallsThroughThePhone ()
		{
			using (var m = Setup ()) {
				// Lowercase glance is accepted and reaches the app as Glance, and launching the
				// watch app this way first installs the containing app on the paired phone.
				var r = m.Run ("--launchsim=" + WatchApp, WatchSpec, "--watchlaunchmode=glance", "--stdout=out.txt");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Installing 'com.example.app' on 'Phone'", r.Output);
				Assert.Contains ("Installing 'com.example.app.watchkitapp' on 'Watch'", r.Output);
				Assert.Equal ("mode=Glance payload=\n", File.ReadAllText (m.Path2 ("out.txt")));
			}
		}

		[Fact]
		public void KillWatchApp ()
		{
			using (var m = Setup ()) {
				// WATCH_SLEEP=60 keeps the watch app running, so the kill ends it rather than the
				// app's own exit.
				var launch = m.Start (null, "--launchsimwatch=" + WatchApp, WatchSpec, "--stdout=out.txt", "--setenv=WATCH_SLEEP=60");
				Mlaunch.WaitForText (m.Path2 ("out.txt"), "mode=");
				var r = m.Run ("--killsimwatch=" + WatchApp, "--device=:v2:runtime=com.apple.CoreSimulator.SimRuntime.watchOS-5-3,devicetype=com.apple.CoreSimulator.SimDeviceType.Apple-Watch-Series-4-40mm");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Killed 1 process(es)", r.Output);
				// the launch ends with the watch app
				Assert.True (launch.WaitForExit (20000));
				Assert.Equal (0, launch.ExitCode);
			}
		}

		[Fact]
		public void WatchErrors ()
		{
			using (var m = Setup ()) {
				// An unknown launch mode fails with ML0026.
				Assert.Contains ("error ML0026:", m.Run ("--launchsimwatch=" + WatchApp, WatchSpec, "--watchlaunchmode=Foo").Error);
			}
			using (var m = Setup (paired: false)) {
				var r = m.Run ("--launchsimwatch=" + WatchApp, WatchSpec);
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error ML1221:", r.Error);
			}
		}

		[Fact]
		public void TodayViewRunsTheObservedExtension ()
		{
			using (var m = Setup ()) {
				Assert.Equal (0, m.Run ("--installsim=App.app", "--device=:v2:udid=" + Phone).ExitCode);
				var watch = Stopwatch.StartNew ();
				// Runs the today view for the app while observing the extension, whose output and
				// K=V come through the same --stdout and --setenv options as an app's.
				var r = m.Run ("--launchsimbundleid=todayviewforextensions:com.example.app", "--observe-extension=App.app/PlugIns/Ext.appex", "--device=:v2:udid=" + Phone, "--stdout=out.txt", "--setenv=K=V");
				Assert.Equal (0, r.ExitCode);
				Assert.Matches ("Launched extension 'com.example.app.ext' on 'Phone [^']*' with pid [0-9]+", r.Output);
				Assert.Contains ("Extension 'com.example.app.ext' terminated.", r.Output);
				Assert.Equal ("extension V\ndone\n", File.ReadAllText (m.Path2 ("out.txt")));
				// At least 1000 ms shows the launcher waited out the extension's one-second sleep
				// before reporting it terminated.
				Assert.True (watch.ElapsedMilliseconds >= 1000);
			}
		}
	}
}
