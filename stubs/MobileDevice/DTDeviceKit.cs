// Stand-in for Xcode's DTDeviceKit (macOS only): the device token and connection objects of a
// device folder (see MobileDevice.cs), its applications, and the on-demand resources provider.
using System;
using System.IO;
using System.Linq;

using Foundation;
using ObjCRuntime;
using Xamarin.Hosting;

namespace DTDeviceKit {
	[Register ("DTDKRemoteDeviceConnection")]
	class DTDKRemoteDeviceConnection : NSObject {
		StandInDevice device;

		[Export ("connectionForDeviceRef:")]
		static DTDKRemoteDeviceConnection ConnectionForDeviceRef (IntPtr device) => new DTDKRemoteDeviceConnection { device = (StandInDevice) Runtime.GetNSObject (device) };

		[Export ("identifier")]
		string Identifier => device.Udid;

		[Export ("companionIdentifier")]
		string CompanionIdentifier => device.Values ["CompanionIdentifier"]?.ToString ();
	}

	[Register ("DTDKRemoteDeviceToken")]
	class DTDKRemoteDeviceToken : NSObject {
		StandInDevice device;

		[Export ("tokenWithDeviceIdentifier:")]
		static DTDKRemoteDeviceToken TokenWithDeviceIdentifier (string identifier)
		{
			var device = StandInDevice.Find (identifier);
			return device == null ? null : new DTDKRemoteDeviceToken { device = device };
		}

		[Export ("isPasscodeLockedObj")]
		NSNumber IsPasscodeLockedObj => new NSNumber (device.Locked);

		[Export ("primaryInstrumentsServer")]
		DTXConnectionServices.DTXConnection PrimaryInstrumentsServer => device.Offers ("com.apple.instruments.remoteserver") ? new DTXConnectionServices.DTXConnection { Host = device } : null;

		[Export ("mountDeveloperDiskImageWithError:")]
		bool MountDeveloperDiskImage (ref IntPtr error) => true;

		[Export ("fetchApplications:")]
		void FetchApplications (IntPtr callback) => BlockLiteral.Invoke (callback);

		[Export ("applications")]
		NSSet Applications => new NSSet (device.Applications.Select (v => (NSObject) new DTDKApplication (v)).ToArray ());
	}

	[Register ("DTDKApplication")]
	class DTDKApplication : NSObject {
		readonly string path;

		public DTDKApplication (string path)
		{
			this.path = path;
		}

		[Export ("bundleIdentifier")]
		string BundleIdentifier => NSDictionary.FromFile (Path.Combine (path, "Info.plist")) ["CFBundleIdentifier"]?.ToString ();

		[Export ("containerPath")]
		string ContainerPath => path;
	}

	// Serves the on-demand resources of a local app (its OnDemandResources folder) to the device:
	// they show up next to the installed app (Applications/<bundle id>/OnDemandResources).
	[Register ("DTAssetProviderService")]
	class DTAssetProviderService : NSObject {
		[Export ("beginProvidingAssetsForLocalApplication:connection:completion:")]
		static void BeginProvidingAssets (string path, DTXConnectionServices.DTXConnection connection, IntPtr completion)
		{
			var device = (StandInDevice) connection.Host;
			var bundle_id = NSDictionary.FromFile (Path.Combine (path, "Info.plist")) ["CFBundleIdentifier"].ToString ();
			var source = Path.Combine (path, "OnDemandResources");
			var target = Path.Combine (device.Folder (Path.Combine ("Applications", bundle_id)), "OnDemandResources");
			if (Directory.Exists (target))
				Directory.Delete (target, true);
			if (Directory.Exists (source))
				CoreSimulator.SimDevice.CopyDirectory (source, target);
			BlockLiteral.Invoke (completion);
		}
	}
}
