/*
 * Tests launching, debugging and killing apps on a fake phone whose app executable is a shell
 * script, so its output shows the arguments and environment mlaunch passed. Setup installs App.app
 * on PHONE1 before each test, so every launch starts from an installed app. Pid reads the process
 * id that mlaunch prints after 'with pid', which lets a test inspect or kill the app process
 * itself. Launches that return without waiting leave the app running, so those tests kill it or
 * let it finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Xunit;

namespace Xamarin.Launcher.Tests {
	public class DeviceLaunchTests {
		/// <summary>
		/// Prints each argument as 'arg &lt;value&gt;' and then K, so one launch shows both
		/// --argument and --setenv: with --argument=a and --setenv=K=V it prints 'arg a' and 'K=V'.
		/// </summary>
		const string PrintArguments = "for a in \"$@\"; do echo \"arg $a\"; done; echo \"K=$K\"";

		// An iPhone with the app installed; extra is more of the phone's device.plist.
		static Mlaunch Setup (string script = PrintArguments, string version = "12.4", string extra = "")
		{
			var m = new Mlaunch ();
			m.MakeDevice ("PHONE1", "My iPhone", "iPhone", version, extra: extra);
			m.MakeApp ("App.app", "com.example.app", script);
			// The install is asserted here so a later launch failure cannot come from a failed
			// install.
			Assert.Equal (0, m.Run ("--installdev=App.app").ExitCode);
			return m;
		}

		/// <summary>
		/// For output containing 'with pid 1234' this returns 1234; without a match the group value
		/// is empty and int.Parse throws.
		/// </summary>
		static int Pid (string output) => int.Parse (Regex.Match (output, "with pid ([0-9]+)").Groups [1].Value);

		static string Syslog (Mlaunch m) => m.Path2 ("Library", "MobileDevice", "Devices", "PHONE1", "syslog");

		[Fact]
		public void LaunchShowsTheOutputAndTheExit ()
		{
			using (var m = Setup ()) {
				var r = m.Run ("--launchdev=App.app", "--argument=a", "--setenv=K=V", "--wait-for-exit");
				Assert.Equal (0, r.ExitCode);
				// The pattern fixes the order: the launch line, the script's output, then the
				// termination line, each ending in a newline.
				Assert.Matches ("Launched application 'com.example.app' on 'My iPhone' with pid [0-9]+\narg a\nK=V\nApplication 'com.example.app' terminated.\n", r.Output);
			}
		}

		[Fact]
		public void LaunchByBundleIdReturnsAfterTheLaunch ()
		{
			// The script sleeps S seconds, 0 when S is unset, so only the first launch, which sets
			// S=30, keeps running.
			using (var m = Setup ("echo started; sleep ${S:-0}")) {
				var watch = Stopwatch.StartNew ();
				var r = m.Run ("--launchdevbundleid=com.example.app", "--setenv=S=30");
				Assert.Equal (0, r.ExitCode);
				// Returning in under 20 seconds while the app sleeps 30 shows that
				// --launchdevbundleid does not wait for the app to exit.
				Assert.True (watch.Elapsed < TimeSpan.FromSeconds (20));
				var app = Process.GetProcessById (Pid (r.Output));
				Assert.False (app.HasExited);
				app.Kill ();
				// --launchdev given a bundle id instead of a path warns with ML1030 and still
				// launches and waits.
				r = m.Run ("--launchdev=com.example.app", "--argument=x", "--wait-for-exit");
				Assert.Contains ("warning ML1030:", r.Error);
				Assert.Contains ("Application 'com.example.app' terminated.", r.Output);
			}
		}

		[Fact]
		public void DebugStartsTheAppWaitingForADebugger ()
		{
			using (var m = Setup ()) {
				// --wait-for-exit=false returns after the launch; Stops then checks that the app
				// process was left stopped, and the test kills it so it does not outlive the test.
				var r = m.Run ("--debugdev=com.example.app", "--wait-for-exit=false");
				Assert.Equal (0, r.ExitCode);
				var pid = Pid (r.Output);
				Assert.True (Mlaunch.Stops (pid));
				Process.GetProcessById (pid).Kill ();
			}
		}

		[Fact]
		public void ALockedDeviceFailsOrIsWaitedFor ()
		{
			// PasscodeLocked true in device.plist makes a plain launch fail with ML1031.
			using (var m = Setup (extra: "<key>PasscodeLocked</key><true/>")) {
				var r = m.Run ("--launchdevbundleid=com.example.app");
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error ML1031:", r.Error);
				var plist = m.Path2 ("Library", "MobileDevice", "Devices", "PHONE1", "device.plist");
				// Start does not wait, so the test can unlock the device while mlaunch waits under
				// --wait-for-unlock.
				using (var p = m.Start (null, "--launchdevbundleid=com.example.app", "--wait-for-unlock", "--wait-for-exit")) {
					// Still running after 2 seconds shows mlaunch waits instead of failing.
					Thread.Sleep (2000);
					Assert.False (p.HasExited);
					// Removing the PasscodeLocked entry unlocks the device; mlaunch then has 30
					// seconds to launch, see the app end and exit with 0.
					File.WriteAllText (plist, File.ReadAllText (plist).Replace ("<key>PasscodeLocked</key><true/>", ""));
					Assert.True (p.WaitForExit (30000));
					Assert.Equal (0, p.ExitCode);
					Assert.Contains ("Application 'com.example.app' terminated.", p.StandardOutput.ReadToEnd ());
				}
			}
		}

		[Fact]
		public void WithoutInstrumentsOrOnOldDevicesTheDebugServerLaunches ()
		{
			// With the instruments service listed as unavailable the launch warns with ML1043 and
			// still works; the test reads the script's output from the device syslog, waiting for
			// the K= line that the script prints last.
			using (var m = Setup (extra: "<key>UnavailableServices</key><array><string>com.apple.instruments.remoteserver</string></array>")) {
				var r = m.Run ("--launchdevbundleid=com.example.app", "--argument=b");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("warning ML1043:", r.Error);
				Assert.Contains ("arg b\n", Mlaunch.WaitForText (Syslog (m), "K="));
			}
			// Version 7.1 launches without any ML1043 warning, while version 5.1 is refused with
			// ML1027.
			using (var m = Setup (version: "7.1")) {
				var r = m.Run ("--launchdevbundleid=com.example.app", "--argument=c");
				Assert.Equal (0, r.ExitCode);
				Assert.DoesNotContain ("ML1043", r.Error);
				Assert.Contains ("arg c\n", Mlaunch.WaitForText (Syslog (m), "K="));
			}
			using (var m = Setup (version: "5.1")) {
				Assert.Contains ("error ML1027:", m.Run ("--launchdevbundleid=com.example.app").Error);
			}
		}

		[Fact]
		public void KillTheRunningApp ()
		{
			// The script sleeps 30 seconds, so the app is still running when --killdev gets the
			// bundle path; the killed pid must match the launched one and the process must end
			// within 10 seconds.
			using (var m = Setup ("sleep 30")) {
				var pid = Pid (m.Run ("--launchdevbundleid=com.example.app").Output);
				var r = m.Run ("--killdev=App.app");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ($"Killed the process 'App' with pid {pid}.", r.Output);
				Assert.True (Process.GetProcessById (pid).WaitForExit (10000));
			}
		}

		[Fact]
		public void WatchAppOnThePairedWatch ()
		{
			using (var m = Setup ()) {
				m.MakeDevice ("WATCH1", "My Watch", "Watch", "5.3", "Companion", "<key>CompanionIdentifier</key><string>PHONE1</string>");
				// The watch script prints WATCHKIT_LAUNCH_MODE, so the output shows whether
				// --watchlaunchmode reached the watch app's environment.
				m.MakeApp ("App.app/Watch/W.app", "com.example.app.watchkitapp", "echo \"mode=$WATCHKIT_LAUNCH_MODE\"; sleep ${WATCH_SLEEP:-0}", "<key>UIDeviceFamily</key><array><integer>4</integer></array>");
				// --device=all installs both the phone app and the nested watch app.
				Assert.Equal (0, m.Run ("--installdev=App.app", "--device=all").ExitCode);
				// --devname=PHONE1 names the phone by UDID; the watch app runs on the watch paired
				// with it.
				var r = m.Run ("--launchdev=App.app/Watch/W.app", "--devname=PHONE1", "--watchlaunchmode=Complication", "--wait-for-exit");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Launched watch application 'com.example.app.watchkitapp' on 'My Watch'", r.Output);
				Assert.Contains ("mode=Complication\n", r.Output);
				Assert.Contains ("Watch application 'com.example.app.watchkitapp' terminated.", r.Output);
				// A 30-second sleep with no waiting keeps the watch app running so --killdev has
				// one process to kill.
				r = m.Run ("--launchdev=App.app/Watch/W.app", "--devname=PHONE1", "--setenv=WATCH_SLEEP=30", "--wait-for-exit=false");
				Assert.Equal (0, r.ExitCode);
				r = m.Run ("--killdev=App.app/Watch/W.app", "--devname=PHONE1");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Killed 1 process(es) of the watch app", r.Output);
			}
		}

		[Fact]
		public void ProvideOnDemandResourcesWhileTheAppRuns ()
		{
			// The script prints tag.txt from an OnDemandResources folder beside its bundle folder,
			// so 'on demand' in the output shows the asset bundle's content reached the app.
			using (var m = Setup ("cat \"$(dirname \"$0\")/../OnDemandResources/tag.txt\"")) {
				// The asset bundle reuses the app's bundle id and has an empty script; only its
				// OnDemandResources folder is used.
				var assets = m.MakeApp ("Assets/App.app", "com.example.app", "");
				Directory.CreateDirectory (Path.Combine (assets, "OnDemandResources"));
				File.WriteAllText (Path.Combine (assets, "OnDemandResources", "tag.txt"), "on demand");
				var r = m.Run ("--launchdevbundleid=com.example.app", "--provide-assets=Assets/App.app");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("on demand", r.Output);
				Assert.Contains ("Application 'com.example.app' terminated.", r.Output);
			}
		}

		[Fact]
		public void TodayViewRunsTheObservedExtension ()
		{
			using (var m = Setup ()) {
				// The extension is added inside App.app and the app is installed again so the
				// device holds it.
				m.MakeApp ("App.app/PlugIns/Ext.appex", "com.example.app.ext", "echo extension");
				Assert.Equal (0, m.Run ("--installdev=App.app").ExitCode);
				// The todayviewforextensions: prefix with --observe-extension runs the extension,
				// whose output, launch and termination are all reported.
				var r = m.Run ("--launchdevbundleid=todayviewforextensions:com.example.app", "--observe-extension=App.app/PlugIns/Ext.appex");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("extension\n", r.Output);
				Assert.Contains ("Launched extension 'com.example.app.ext' on 'My iPhone'", r.Output);
				Assert.Contains ("Extension 'com.example.app.ext' terminated.", r.Output);
			}
		}
	}
}
