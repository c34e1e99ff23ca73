/*
 * Tests installing, finding and uninstalling apps by running mlaunch against fake devices and app
 * bundles that Setup writes under a per-test HOME. Each test starts from a phone with UDID PHONE1
 * and an app that contains a watch app, runs mlaunch, and checks the exit code, the printed text
 * and where the bundle lands. Installed builds the expected install path, and Profile builds an
 * embedded.mobileprovision body that lists a single provisioned device.
 */
using System.IO;

using Xunit;

namespace Xamarin.Launcher.Tests {
	public class DeviceInstallTests {
		/// <summary>
		/// For PHONE1, com.example.app and App.app this gives
		/// HOME/Library/MobileDevice/Devices/PHONE1/Applications/com.example.app/App.app.
		/// </summary>
		static string Installed (Mlaunch m, string udid, string bundleId, string app) => m.Path2 ("Library", "MobileDevice", "Devices", udid, "Applications", bundleId, app);

		/// <summary>
		/// The watch bundle is nested at App.app/Watch/W.app and declares UIDeviceFamily 4 in its
		/// Info.plist; the phone app declares no family. The caller disposes the result, which
		/// deletes HOME.
		/// </summary>
		static Mlaunch Setup ()
		{
			var m = new Mlaunch ();
			m.MakeDevice ("PHONE1", "My iPhone", "iPhone", "12.4");
			m.MakeApp ("App.app", "com.example.app", "echo app");
			m.MakeApp ("App.app/Watch/W.app", "com.example.app.watchkitapp", "echo watch", "<key>UIDeviceFamily</key><array><integer>4</integer></array>");
			return m;
		}

		/// <summary>
		/// The plist sits between other text, so the profile file is not a bare plist and must be
		/// read from inside the surrounding bytes.
		/// </summary>
		static string Profile (string uuid, string device) => "signature" + Mlaunch.PList ($"<key>UUID</key><string>{uuid}</string><key>ProvisionedDevices</key><array><string>{device}</string></array>") + "signature";

		[Fact]
		public void InstallOnTheOnlyDevice ()
		{
			using (var m = Setup ()) {
				// With --install-progress the output must also hold a progress line at 100%.
				var r = m.Run ("--installdev=App.app", "--install-progress");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Application bundle 'com.example.app' installed on 'My iPhone'", r.Output);
				Assert.Contains (" Complete - PercentComplete: 100%", r.Output);
				// The executable App that MakeApp wrote must have been copied into the device's
				// Applications folder.
				Assert.True (File.Exists (Path.Combine (Installed (m, "PHONE1", "com.example.app", "App.app"), "App")));
			}
		}

		[Fact]
		public void InstallTheWatchAppOnThePairedWatch ()
		{
			using (var m = Setup ()) {
				// A Companion device whose CompanionIdentifier is PHONE1 is the watch paired with
				// the phone.
				m.MakeDevice ("WATCH1", "My Watch", "Watch", "5.3", "Companion", "<key>CompanionIdentifier</key><string>PHONE1</string>");
				// Choosing the phone by name with --device=watchos installs only the nested watch
				// app, on the paired watch; the last assertion checks that the phone app was not
				// installed.
				var r = m.Run ("--installdev=App.app", "--devname=My iPhone", "--device=watchos");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Application bundle 'com.example.app.watchkitapp' installed on 'My Watch'", r.Output);
				Assert.True (Directory.Exists (Installed (m, "WATCH1", "com.example.app.watchkitapp", "W.app")));
				Assert.False (Directory.Exists (Installed (m, "PHONE1", "com.example.app", "App.app")));
			}
		}

		[Fact]
		public void InstallErrors ()
		{
			using (var m = Setup ()) {
				// --device=tv, when only a phone and a watch exist, fails with ML1028, and a
				// bundle path that does not exist fails with ML1001.
				Assert.Contains ("error ML1028:", m.Run ("--installdev=App.app", "--device=tv").Error);
				Assert.Contains ("error ML1001:", m.Run ("--installdev=Nope.app").Error);
				// An unknown --devname exits with 1 and quotes the name in the error.
				var r = m.Run ("--installdev=App.app", "--devname=Nope");
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("'Nope'", r.Error);
			}
		}

		[Fact]
		public void IsInstalledListAppsAndUninstall ()
		{
			using (var m = Setup ()) {
				Assert.Equal (0, m.Run ("--installdev=App.app").ExitCode);
				// A second app is installed so the --listapps check covers more than one app.
				m.MakeApp ("Two.app", "com.example.two", "echo two");
				Assert.Equal (0, m.Run ("--installdev=Two.app").ExitCode);
				var r = m.Run ("--isappinstalled=com.example.app");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("The application 'com.example.app' is installed", r.Output);
				r = m.Run ("--listapps");
				Assert.Equal (0, r.ExitCode);
				// --listapps writes its plist to standard error, and each entry includes the
				// executable path under Applications/<bundle id>.
				Assert.Contains ("<string>com.example.app</string>", r.Error);
				Assert.Contains ("<string>com.example.two</string>", r.Error);
				Assert.Contains ("/Applications/com.example.app/App.app/App</string>", r.Error);
				r = m.Run ("--uninstalldevbundleid=com.example.app");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Application 'com.example.app' uninstalled from 'My iPhone'", r.Output);
				// After the uninstall, --isappinstalled exits with 1.
				r = m.Run ("--isappinstalled=com.example.app");
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("is not installed", r.Output);
			}
		}

		[Fact]
		public void TheProvisioningProfileMustIncludeTheDevice ()
		{
			using (var m = Setup ()) {
				// A profile whose ProvisionedDevices lacks PHONE1 fails with HE0026, naming the
				// bundle and the device; writing one that lists PHONE1 lets the same install pass.
				File.WriteAllText (m.Path2 ("App.app", "embedded.mobileprovision"), Profile ("A-PROFILE", "SOME-OTHER-DEVICE"));
				var r = m.Run ("--installdev=App.app");
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error HE0026:", r.Error);
				Assert.Contains ("App.app", r.Error);
				Assert.Contains ("'My iPhone'", r.Error);
				File.WriteAllText (m.Path2 ("App.app", "embedded.mobileprovision"), Profile ("A-PROFILE", "PHONE1"));
				Assert.Equal (0, m.Run ("--installdev=App.app").ExitCode);
			}
		}

		[Fact]
		public void AnOlderMobileDeviceInstallsInDeltaMode ()
		{
			using (var m = Setup ()) {
				// A version.plist with CFBundleVersion 700.1 under Library/MobileDevice switches
				// mlaunch to delta install mode, which the output reports.
				File.WriteAllText (m.Path2 ("Library", "MobileDevice", "version.plist"), Mlaunch.PList ("<key>CFBundleVersion</key><string>700.1</string>"));
				var r = m.Run ("--installdev=App.app");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Using delta install mode", r.Output);
				Assert.True (Directory.Exists (Installed (m, "PHONE1", "com.example.app", "App.app")));
				// In delta mode the same profile mismatch is reported as ML1018 rather than
				// HE0026.
				File.WriteAllText (m.Path2 ("App.app", "embedded.mobileprovision"), Profile ("A-PROFILE", "SOME-OTHER-DEVICE"));
				r = m.Run ("--installdev=App.app");
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error ML1018:", r.Error);
			}
		}
	}
}
