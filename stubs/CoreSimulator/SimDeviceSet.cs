// Stand-in for CoreSimulator.framework (Xcode's simulator service, macOS only): the device set.
// A device set is a folder ($HOME/Library/Developer/CoreSimulator/Devices by default) with one
// folder per device (its device.plist: UDID, name, deviceType, runtime, state) and the pairs of
// watch and phone simulators in device_set.plist (DevicePairs: pair UUID -> companion, gizmo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Foundation;
using ObjCRuntime;

namespace CoreSimulator {
	[Register ("SimDeviceSet")]
	class SimDeviceSet : NSObject {
		SimDeviceSet (string path)
		{
			SetPath = path;
		}

		[Export ("defaultSetPath")]
		static string DefaultSetPath => Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), "Library", "Developer", "CoreSimulator", "Devices");

		[Export ("defaultSet")]
		static SimDeviceSet DefaultSet => new SimDeviceSet (DefaultSetPath);

		[Export ("setPath")]
		public string SetPath { get; }

		[Export ("devices")]
		public SimDevice [] Devices {
			get {
				if (!Directory.Exists (SetPath))
					return Array.Empty<SimDevice> ();
				return Directory.GetDirectories (SetPath)
					.Where (v => File.Exists (Path.Combine (v, "device.plist")))
					.OrderBy (v => v, StringComparer.Ordinal)
					.Select (v => new SimDevice (this, v))
					.ToArray ();
			}
		}

		[Export ("availableDevices")]
		SimDevice [] AvailableDevices => Devices.Where (v => v.Available).ToArray ();

		[Export ("devicesByUDID")]
		NSDictionary DevicesByUDID {
			get {
				var rv = new NSMutableDictionary ();
				foreach (var device in Devices)
					rv.Add (device.UDID, device);
				return rv;
			}
		}

		public IEnumerable<SimDevicePair> DevicePairs {
			get {
				var pairs = Profiles.Read (Path.Combine (SetPath, "device_set.plist")) ["DevicePairs"] as NSDictionary;
				if (pairs == null)
					yield break;
				foreach (var key in pairs.Keys) {
					var pair = (NSDictionary) pairs [key];
					yield return new SimDevicePair (key.ToString (), Find (pair ["companion"]?.ToString ()), Find (pair ["gizmo"]?.ToString ()), SetPath);
				}
			}
		}

		[Export ("availableDevicePairs")]
		SimDevicePair [] AvailableDevicePairs => DevicePairs.Where (v => v.Companion?.Available == true && v.Gizmo?.Available == true).ToArray ();

		SimDevice Find (string udid)
		{
			return Devices.FirstOrDefault (v => string.Equals (v.UDID.AsString (), udid, StringComparison.OrdinalIgnoreCase));
		}

		[Export ("createDeviceAsyncWithType:runtime:name:completionHandler:")]
		void CreateDevice (SimDeviceType deviceType, SimRuntime runtime, string name, IntPtr completionHandler)
		{
			var udid = Guid.NewGuid ().ToString ().ToUpperInvariant ();
			var path = Path.Combine (SetPath, udid);
			Directory.CreateDirectory (Path.Combine (path, "data"));
			SimDevice.Save (path, udid, name, deviceType.Identifier, runtime.Identifier, DeviceState.Shutdown);
			BlockLiteral.Invoke (completionHandler);
		}
	}

	enum DeviceState {
		Creating,
		Shutdown,
		Booting,
		Booted,
		ShuttingDown,
	}

	[Register ("SimDevicePair")]
	class SimDevicePair : NSObject {
		public SimDevicePair (string uuid, SimDevice companion, SimDevice gizmo, string setPath)
		{
			UUID = new NSUuid (uuid);
			Companion = companion;
			Gizmo = gizmo;
			SetPath = setPath;
		}

		[Export ("UUID")]
		NSUuid UUID { get; }

		[Export ("companion")]
		public SimDevice Companion { get; }

		[Export ("gizmo")]
		public SimDevice Gizmo { get; }

		[Export ("setPath")]
		string SetPath { get; }
	}
}
