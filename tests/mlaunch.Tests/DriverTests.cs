/*
 * Tests the command line itself: help, version, rejected options and the simulator listing, plus
 * the errors when the folder given by --sdkroot is missing or incomplete. Each test uses its own
 * Mlaunch, so its HOME and every file written there are deleted afterwards.
 */
using System.IO;
using System.Xml;

using Xunit;

namespace Xamarin.Launcher.Tests {
	public class DriverTests {
		[Fact]
		public void HelpListsTheOptions ()
		{
			using (var m = new Mlaunch ()) {
				var none = m.Run ();
				Assert.Equal (0, none.ExitCode);
				Assert.Contains ("--launchsim=VALUE", none.Output);
				// Help lists options such as --launchsim but not hidden ones such as --listapps,
				// and running with no arguments prints the same text as --help.
				Assert.DoesNotContain ("--listapps", none.Output); // hidden
				var help = m.Run ("--help");
				Assert.Equal (0, help.ExitCode);
				Assert.Equal (none.Output, help.Output);
			}
		}

		[Fact]
		public void Version ()
		{
			using (var m = new Mlaunch ()) {
				var r = m.Run ("--version");
				Assert.Equal (0, r.ExitCode);
				Assert.StartsWith ("Xamarin.Launcher ", r.Output);
			}
		}

		/// <summary>
		/// Each case gives the expected error code and a command line; params string[] collects the
		/// remaining InlineData values, here always one option. --listsim with no value is rejected
		/// with ML0010.
		/// </summary>
		[Theory]
		[InlineData ("ML0018", "--nosuchoption")]
		[InlineData ("ML0002", "--setenv=NOVALUE")]
		[InlineData ("ML0026", "--timeout=abc")]
		[InlineData ("ML0026", "--output-format=foo")]
		[InlineData ("ML0026", "--sdk=abc")]
		[InlineData ("ML0026", "--wait-for-exit=maybe")]
		[InlineData ("ML0010", "--listsim")]
		[InlineData ("ML0052", "--launchsimulator")]
		public void BadCommandLines (string code, params string [] args)
		{
			using (var m = new Mlaunch ()) {
				var r = m.Run (args);
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error " + code + ":", r.Error);
			}
		}

		[Fact]
		public void ListSimulators ()
		{
			using (var m = new Mlaunch ()) {
				// Before any simulator is made, the listing already reports three supported
				// runtimes and zero available devices.
				var r = m.Run ("--listsim=sims.xml");
				Assert.Equal (0, r.ExitCode);
				var doc = new XmlDocument ();
				doc.Load (m.Path2 ("sims.xml"));
				Assert.Equal ("3", doc.SelectSingleNode ("/MTouch/Simulator/SupportedRuntimes/@Count").Value);
				Assert.NotNull (doc.SelectSingleNode ("//SimRuntime[Identifier='com.apple.CoreSimulator.SimRuntime.iOS-10-3'][Version='656128']"));
				Assert.NotNull (doc.SelectSingleNode ("//SimDeviceType[Name='iPhone 7'][Supports64Bits='true'][ProductFamilyId='IPhone']"));
				Assert.Equal ("0", doc.SelectSingleNode ("/MTouch/Simulator/AvailableDevices/@Count").Value);

				// Fixed UDIDs let the XPath queries find each device and the pair.
				const string phone = "11111111-1111-1111-1111-111111111111", watch = "22222222-2222-2222-2222-222222222222", pair = "33333333-3333-3333-3333-333333333333";
				m.MakeSimulator (phone, "My iPhone", "iOS-10-3", "iPhone-7");
				m.MakeSimulator (watch, "My Watch", "watchOS-5-3", "Apple-Watch-Series-4-40mm");
				// Of the three devices made, only two are listed as available; the phone is
				// checked to be one of them.
				m.MakeSimulator ("44444444-4444-4444-4444-444444444444", "Gone", "iOS-8-0", "iPhone-7");
				m.PairSimulators (pair, phone, watch);
				// -v prints a summary with the device counts, and 'Failed to dump data' must not
				// appear.
				r = m.Run ("-v", "--listsim=sims.xml");
				Assert.Equal (0, r.ExitCode);
				Assert.Contains ("Devices (3):", r.Output);
				Assert.Contains ("AvailableDevices (2):", r.Output);
				Assert.Contains ("SupportedRuntimes:", r.Output);
				Assert.DoesNotContain ("Failed to dump data", r.Output);
				doc.Load (m.Path2 ("sims.xml"));
				var device = doc.SelectSingleNode ($"//AvailableDevices/SimDevice[@UDID='{phone}']");
				Assert.Equal ("My iPhone", device.Attributes ["Name"].Value);
				// DataPath and LogPath both lie under the test's HOME.
				Assert.Equal (m.Path2 ("Library", "Developer", "CoreSimulator", "Devices", phone), device ["DataPath"].InnerText);
				Assert.Equal (m.Path2 ("Library", "Logs", "CoreSimulator", phone), device ["LogPath"].InnerText);
				Assert.Equal ("2", doc.SelectSingleNode ("/MTouch/Simulator/AvailableDevices/@Count").Value);
				var p = doc.SelectSingleNode ($"//AvailableDevicePairs/SimDevicePair[@UDID='{pair}']");
				// In the pair the phone is the Companion and the watch the Gizmo, as
				// PairSimulators wrote them.
				Assert.Equal (phone, p ["Companion"].InnerText);
				Assert.Equal (watch, p ["Gizmo"].InnerText);
			}
		}

		[Fact]
		public void MissingXcode ()
		{
			using (var m = new Mlaunch ()) {
				// Three --sdkroot cases: a folder that does not exist gives ML0055, an empty
				// folder ML0057, and a bundle holding only an empty file under Contents/MacOS
				// ML0058.
				var r = m.Run ("--sdkroot=" + m.Path2 ("nowhere"), "--listsim=sims.xml");
				Assert.Equal (1, r.ExitCode);
				Assert.Contains ("error ML0055:", r.Error);
				Directory.CreateDirectory (m.Path2 ("empty"));
				Assert.Contains ("error ML0057:", m.Run ("--sdkroot=" + m.Path2 ("empty"), "--listsim=sims.xml").Error);
				Directory.CreateDirectory (m.Path2 ("Xcode.app", "Contents", "MacOS"));
				File.WriteAllText (m.Path2 ("Xcode.app", "Contents", "MacOS", "Xcode"), "");
				Assert.Contains ("error ML0058:", m.Run ("--sdkroot=" + m.Path2 ("Xcode.app"), "--listsim=sims.xml").Error);
			}
		}
	}
}
