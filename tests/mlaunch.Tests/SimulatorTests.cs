/*
 * Exercises the launcher's simulator commands end to end, with a fresh Mlaunch instance for each
 * test that is disposed when its using block ends. Each test builds app bundles whose executables
 * are shell scripts, runs the launcher with option strings, and then checks several results: the
 * exit code, the output and error text, the files the app wrote through --stdout and --stderr, and
 * the device.plist state under the Devices folder. Specs in the :v2: form name a runtime and
 * device type by identifier, while name-only specs leave the runtime choice to the launcher. Runs
 * that do not wait for exit parse the pid from the output and kill the app themselves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

using Xunit;

namespace Xamarin.Launcher.Tests {
	public class SimulatorTests {
		const string Runtime = "com.apple.CoreSimulator.SimRuntime.";
		const string DeviceType = "com.apple.CoreSimulator.SimDeviceType.";
		/// <summary>
		/// Both specs select an iPhone 7 and differ only in runtime; most tests use iOS10, and the
		/// i386 and fat-binary checks use iOS12.
		/// </summary>
		const string iOS10 = "--device=:v2:runtime=" + Runtime + "iOS-10-3,devicetype=" + DeviceType + "iPhone-7";
		const string iOS12 = "--device=:v2:runtime=" + Runtime + "iOS-12-4,devicetype=" + DeviceType + "iPhone-7";
		/// <summary>
		/// Shell body for test apps: it prints each argument on its own line, then K from the
		/// environment, which is empty when unset and gives a bare "K=" line, then writes oops to
		/// stderr. For example, arguments a and "b c" with K=V print "a", "b c" and "K=V".
		/// </summary>
		const string PrintArguments = "for a in \"$@\"; do echo \"$a\"; done; echo \"K=$K\"; echo oops >&2";

		/// <summary>
		/// Each device the launcher creates gets one subfolder here, which lets tests count devices
		/// and find the copied app files.
		/// </summary>
		static string DevicesPath (Mlaunch m) => m.Path2 ("Library", "Developer", "CoreSimulator", "Devices");

		static string StateOfOnlyDevice (Mlaunch m)
		{
			// Single throws unless exactly one device.plist exists, so each caller also asserts
			// that only one device was made.
			var plist = File.ReadAllText (Directory.GetFiles (DevicesPath (m), "device.plist", SearchOption.AllDirectories).Single ());
			// Plain text match on the state key followed by integer 3, with the exact newline and
			// tab between them; any other value or layout reads as Shutdown.
			return plist.Contains ("<key>state</key>\n\t<integer>3</integer>") ? "Booted" : "Shutdown";
		}

		[Fact]
		public void InstallCreatesTheDeviceAndCopiesTheApp ()
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", "exit 0");
				var r = m.Run ("--installsim=App.app", iOS10);
				Assert.Equal (0, r.ExitCode);
				// The copied executable must appear exactly once, under a bundle container path
				// keyed by the bundle id.
				Assert.Single (Directory.GetFiles (DevicesPath (m), "App", SearchOption.AllDirectories).Where (v => v.Contains ("/data/Containers/Bundle/Application/com.example.app/App.app/")));
				Assert.Equal (0, m.Run ("--listsim=sims.xml").ExitCode);
				var doc = new XmlDocument ();
				doc.Load (m.Path2 ("sims.xml"));
				Assert.Equal ("iPhone 7 - iOS 10.3", doc.SelectSingleNode ("//AvailableDevices/SimDevice/@Name").Value);
				// Installing alone leaves the device shut down.
				Assert.Equal ("Shutdown", StateOfOnlyDevice (m));
				// the second install finds the device made by the first
				Assert.Equal (0, m.Run ("--installsim=App.app", iOS10).ExitCode);
				Assert.Single (Directory.GetDirectories (DevicesPath (m)));
			}
		}

		[Fact]
		public void LaunchPassesArgumentsEnvironmentAndOutputAndWaitsForTheExit ()
		{
			using (var m = new Mlaunch ()) {
				// The one-second sleep means out.txt is complete only if the launcher waited for
				// the app to end.
				m.MakeApp ("App.app", "com.example.app", "sleep 1; " + PrintArguments);
				var r = m.Run ("--launchsim=App.app", iOS10, "--argument=a", "--argument=b c", "--setenv=K=V", "--stdout=out.txt", "--stderr=err.txt");
				Assert.Equal (0, r.ExitCode);
				Assert.Matches ("Launched application 'com.example.app' on 'iPhone 7 - iOS 10.3' with pid [0-9]+", r.Output);
				// "b c" arrives as one argument, and K comes from --setenv.
				Assert.Equal ("a\nb c\nK=V\n", File.ReadAllText (m.Path2 ("out.txt")));
				Assert.Equal ("oops\n", File.ReadAllText (m.Path2 ("err.txt")));
				// A launch without --quiet-simulator leaves the device booted.
				Assert.Equal ("Booted", StateOfOnlyDevice (m));
			}
		}

		[Fact]
		public void WithoutWaitingForTheExitMlaunchReturnsAtOnce ()
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", "echo started; sleep 30; echo done");
				var watch = Stopwatch.StartNew ();
				var r = m.Run ("--launchsim=App.app", iOS10, "--wait-for-exit=false", "--stdout=out.txt");
				Assert.Equal (0, r.ExitCode);
				// The app sleeps 30 seconds, so returning in under 20 shows the launcher did not
				// wait for it.
				Assert.True (watch.Elapsed < TimeSpan.FromSeconds (20));
				// The app keeps running after the launcher returns; seeing "started" confirms it
				// ran before it is killed.
				Mlaunch.WaitForText (m.Path2 ("out.txt"), "started");
				var pid = int.Parse (System.Text.RegularExpressions.Regex.Match (r.Output, "with pid ([0-9]+)").Groups [1].Value);
				Process.GetProcessById (pid).Kill ();
			}
		}

		[Fact]
		public void ALineTypedWhileWaitingSendsABackgroundFetchOrKillsTheApp ()
		{
			using (var m = new Mlaunch ()) {
				// The app traps USR1 to print "fetched" and otherwise loops 300 times at 0.1 s,
				// about 30 seconds, before printing timeout; so timeout appears only if the
				// launcher never ends the app.
				m.MakeApp ("App.app", "com.example.app", "trap 'echo fetched' USR1; echo ready; i=0; while [ $i -lt 300 ]; do sleep 0.1; i=$((i+1)); done; echo timeout");
				// Start keeps the launcher running with standard input open, so lines can be typed
				// while it waits for the app.
				using (var p = m.Start ("", "--launchsim=App.app", iOS10, "--stdout=out.txt")) {
					Mlaunch.WaitForText (m.Path2 ("out.txt"), "ready");
					// Each write is flushed at once so the waiting launcher sees the line;
					// "fetched" in out.txt confirms the background fetch reached the app.
					p.StandardInput.WriteLine ("background-fetch");
					p.StandardInput.Flush ();
					Mlaunch.WaitForText (m.Path2 ("out.txt"), "fetched");
					// An empty line must end the app, and with it the launch, long before the
					// 30-second loop runs out; the 20000 ms wait below bounds this.
					p.StandardInput.WriteLine ();
					p.StandardInput.Flush ();
					Assert.True (p.WaitForExit (20000));
					Assert.Equal (0, p.ExitCode);
					Assert.DoesNotContain ("timeout", File.ReadAllText (m.Path2 ("out.txt")));
				}
			}
		}

		[Fact]
		public void DebugStartsTheAppWaitingForADebugger ()
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", "echo running");
				var r = m.Run ("--debugsim=App.app", iOS10, "--wait-for-exit=false", "--stdout=out.txt");
				Assert.Equal (0, r.ExitCode);
				var pid = int.Parse (System.Text.RegularExpressions.Regex.Match (r.Output, "with pid ([0-9]+)").Groups [1].Value);
				Assert.True (Mlaunch.Stops (pid));
				// An empty output file shows that the app's echo never ran while it waited for a
				// debugger.
				Assert.Equal (string.Empty, File.ReadAllText (m.Path2 ("out.txt")));
				Process.GetProcessById (pid).Kill ();
				Assert.Equal ("Booted", StateOfOnlyDevice (m));
			}
			// The same debug launch with --quiet-simulator must leave the device shut down once
			// the app is killed.
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", "echo running");
				var r = m.Run ("--debugsim=App.app", iOS10, "--wait-for-exit=false", "--quiet-simulator");
				var pid = int.Parse (System.Text.RegularExpressions.Regex.Match (r.Output, "with pid ([0-9]+)").Groups [1].Value);
				Assert.True (Mlaunch.Stops (pid));
				Process.GetProcessById (pid).Kill ();
				Assert.Equal ("Shutdown", StateOfOnlyDevice (m));
			}
		}

		[Fact]
		public void LaunchByBundleIdBootOnlyAndQuietSimulator ()
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", PrintArguments);
				// A quiet launch leaves the device shut down; with no --argument or --setenv the
				// app prints only "K=".
				Assert.Equal (0, m.Run ("--launchsim=App.app", iOS10, "--quiet-simulator", "--stdout=out1.txt").ExitCode);
				Assert.Equal ("Shutdown", StateOfOnlyDevice (m));
				Assert.Equal ("K=\n", File.ReadAllText (m.Path2 ("out1.txt")));
				// Launching bundle id none exits 0 and boots the device without running an app.
				Assert.Equal (0, m.Run ("--launchsimbundleid=none", iOS10).ExitCode);
				Assert.Equal ("Booted", StateOfOnlyDevice (m));
				// Launching by bundle id runs the app installed by the first launch.
				var r = m.Run ("--launchsimbundleid=com.example.app", iOS10, "--argument=x", "--stdout=out2.txt");
				Assert.Equal (0, r.ExitCode);
				Assert.Equal ("x\nK=\n", File.ReadAllText (m.Path2 ("out2.txt")));
				// An id with no installed app fails with HE0022.
				Assert.Contains ("error HE0022:", m.Run ("--launchsimbundleid=com.example.other", iOS10).Error);
			}
		}

		[Fact]
		public void InstallAndLaunchByBundleIdCombine ()
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", PrintArguments);
				// One run both installs and launches: the Installing line shows the install, and
				// out.txt shows the launch.
				var r = m.Run ("--installsim=App.app", "--launchsimbundleid=com.example.app", iOS10, "--stdout=out.txt");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Installing 'com.example.app'", r.Output);
				Assert.Equal ("K=\n", File.ReadAllText (m.Path2 ("out.txt")));
				Assert.Equal ("Booted", StateOfOnlyDevice (m));
			}
		}

		[Fact]
		public void DeviceNameSpecPicksTheNewestRuntimeOrTheSdk ()
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", "exit 0");
				// With only a device name, verbose output shows the iOS-12-4 runtime chosen;
				// --sdk=10.3 pins iOS-10-3, and --sdk=9.0 fails with ML1206.
				Assert.Contains ("Runtime: " + Runtime + "iOS-12-4", m.Run ("-v", "--launchsimbundleid=none", "--device=iPhone 7").Output);
				Assert.Contains ("Runtime: " + Runtime + "iOS-10-3", m.Run ("-v", "--launchsimbundleid=none", "--device=iPhone 7", "--sdk=10.3").Output);
				Assert.Contains ("error ML1206:", m.Run ("--launchsimbundleid=none", "--device=iPhone 7", "--sdk=9.0").Error);
			}
		}

		/// <summary>
		/// Each row gives an expected code and the launcher arguments, and every run must exit 1
		/// with "error CODE:" on stderr. Inputs include a missing app, an iOS-9-0 runtime, an
		/// iPhone-1 type by identifier and by name, an all-zero udid, a watchOS runtime with a
		/// phone type, a :v3: spec, and I386.app and App.app on iOS12.
		/// </summary>
		[Theory]
		[InlineData ("ML0069", "--launchsim=Nope.app", iOS10)]
		[InlineData ("ML1206", "--launchsim=App.app", "--device=:v2:runtime=" + Runtime + "iOS-9-0,devicetype=" + DeviceType + "iPhone-7")]
		[InlineData ("ML1207", "--launchsim=App.app", "--device=:v2:runtime=" + Runtime + "iOS-10-3,devicetype=" + DeviceType + "iPhone-1")]
		[InlineData ("ML1207", "--launchsim=App.app", "--device=iPhone 1")]
		[InlineData ("ML1216", "--launchsim=App.app", "--device=:v2:udid=00000000-0000-0000-0000-000000000000")]
		[InlineData ("ML1211", "--launchsim=App.app", "--device=:v2:runtime=" + Runtime + "watchOS-5-3,devicetype=" + DeviceType + "iPhone-7")]
		[InlineData ("ML0054", "--launchsim=App.app", "--device=:v3:udid=1")]
		[InlineData ("ML0117", "--launchsim=I386.app", iOS12)]
		[InlineData ("ML1008", "--launchsim=App.app", iOS12)]
		public void SimulatorErrors (string code, params string [] args)
		{
			using (var m = new Mlaunch ()) {
				m.MakeApp ("App.app", "com.example.app", "exit 0");
				// Every row gets both apps so only the arguments differ; MakeApp returns the
				// bundle folder, whose executable is then overwritten.
				var i386 = m.MakeApp ("I386.app", "com.example.i386", "");
				// a thin 32-bit Mach-O header: MH_MAGIC, CPU_TYPE_X86
				File.WriteAllBytes (Path.Combine (i386, "I386"), new byte [] { 0xce, 0xfa, 0xed, 0xfe, 7, 0, 0, 0, 3, 0, 0, 0 });
				var r = m.Run (args);
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error " + code + ":", r.Error);
			}
		}

		[Fact]
		public void FatMachOWithA64BitSliceRunsOnA64BitOnlyRuntime ()
		{
			using (var m = new Mlaunch ()) {
				var app = m.MakeApp ("Fat.app", "com.example.fat", "");
				// FAT_MAGIC with two slices: i386 and x86_64 (big endian)
				File.WriteAllBytes (Path.Combine (app, "Fat"), new byte [] {
					0xca, 0xfe, 0xba, 0xbe, 0, 0, 0, 2,
					0, 0, 0, 7, 0, 0, 0, 3, 0, 0, 0x10, 0, 0, 0, 0, 0, 0, 0, 0, 12,
					1, 0, 0, 7, 0, 0, 0, 3, 0, 0, 0x20, 0, 0, 0, 0, 0, 0, 0, 0, 12,
				});
				// Installing this fat binary on the iOS12 spec must succeed, while the thin
				// I386.app fails there with ML0117.
				var r = m.Run ("--installsim=Fat.app", iOS12);
				Assert.Equal (0, r.ExitCode);
			}
		}
	}
}
