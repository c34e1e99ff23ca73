/*
 * Tests --listdev as text and as XML against a phone on USB, a watch paired with it and a locked
 * device on Wi-Fi, all written as device.plist files by Setup. Each run passes --timeout=1, and
 * the text checks look for 'name: UDID' lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

using Xunit;

namespace Xamarin.Launcher.Tests {
	public class DeviceListTests {
		// An iPhone on USB, a watch paired with it and a locked iPad on Wi-Fi.
		static Mlaunch Setup ()
		{
			var m = new Mlaunch ();
			// These extra keys are what the verbose and extra-data listings are checked for.
			m.MakeDevice ("PHONE1", "My iPhone", "iPhone", "12.4", extra: "<key>BuildVersion</key><string>16G77</string><key>SerialNumber</key><string>C39XYZ</string><key>BatteryCurrentCapacity</key><integer>80</integer>");
			m.MakeDevice ("WATCH1", "My Watch", "Watch", "5.3", "Companion", "<key>CompanionIdentifier</key><string>PHONE1</string>");
			m.MakeDevice ("IPAD1", "My iPad", "iPad", "12.4", "WiFi", "<key>PasscodeLocked</key><true/>");
			return m;
		}

		[Fact]
		public void ListDevices ()
		{
			using (var m = Setup ()) {
				var watch = Stopwatch.StartNew ();
				var r = m.Run ("--listdev", "--timeout=1");
				Assert.Equal (0, r.ExitCode);
				// With --timeout=1 the whole listing must finish within 15 seconds.
				Assert.True (watch.Elapsed < TimeSpan.FromSeconds (15));
				Assert.Contains ("My iPhone: PHONE1\n", r.Output);
				Assert.Contains ("My Watch: WATCH1 (companion: PHONE1)\n", r.Output);
				Assert.Contains ("My iPad: IPAD1\n", r.Output);
				// --list-wireless-devices=no drops the Wi-Fi device IPAD1 but keeps the USB phone.
				r = m.Run ("--listdev", "--timeout=1", "--list-wireless-devices=no");
				Assert.Contains ("My iPhone: PHONE1\n", r.Output);
				Assert.DoesNotContain ("IPAD1", r.Output);
				// -v adds tab-indented property lines such as BuildVersion under each device.
				Assert.Contains ("\tBuildVersion: 16G77\n", m.Run ("-v", "--listdev", "--timeout=1").Output);
			}
		}

		[Fact]
		public void ListDevicesAsXmlWithExtraData ()
		{
			using (var m = Setup ()) {
				// A phone with Paired false must still be listed, with IsPaired False and an empty
				// BuildVersion.
				m.MakeDevice ("OTHER1", "Not Paired", "iPhone", "12.4", extra: "<key>Paired</key><false/><key>BuildVersion</key><string>16G77</string>");
				// devs.xml starts longer than the new listing, so a loadable file afterwards shows
				// mlaunch replaced the whole content instead of writing over its start.
				File.WriteAllText (m.Path2 ("devs.xml"), new string ('x', 100000)); // an older, longer list
				var r = m.Run ("--listdev=devs.xml", "--output-format=xml", "--list-extra-data", "--timeout=1");
				Assert.Equal (0, r.ExitCode);
				var doc = new XmlDocument ();
				doc.Load (m.Path2 ("devs.xml"));
				// Four devices: the three from Setup plus the unpaired one.
				Assert.Equal (4, doc.SelectNodes ("/MTouch/Device").Count);
				var phone = doc.SelectSingleNode ("/MTouch/Device[UDID='PHONE1']");
				Assert.Equal ("C39XYZ", phone ["SerialNumber"].InnerText);
				Assert.Equal ("80", phone ["BatteryCurrentCapacity"].InnerText);
				Assert.Equal ("USB", phone ["InterfaceType"].InnerText);
				Assert.Equal ("False", phone ["IsLocked"].InnerText);
				Assert.Equal ("True", doc.SelectSingleNode ("/MTouch/Device[UDID='IPAD1']/IsLocked").InnerText);
				Assert.Equal ("PHONE1", doc.SelectSingleNode ("/MTouch/Device[UDID='WATCH1']/CompanionIdentifier").InnerText);
				// The watch gets no IsLocked element, while the phone and IPAD1 do.
				Assert.Null (doc.SelectSingleNode ("/MTouch/Device[UDID='WATCH1']/IsLocked"));
				// no session: still listed, without what the session gives
				var unpaired = doc.SelectSingleNode ("/MTouch/Device[UDID='OTHER1']");
				Assert.Equal ("Not Paired", unpaired ["Name"].InnerText);
				Assert.Equal ("False", unpaired ["IsPaired"].InnerText);
				Assert.Equal (string.Empty, unpaired ["BuildVersion"].InnerText);
			}
		}
	}
}
