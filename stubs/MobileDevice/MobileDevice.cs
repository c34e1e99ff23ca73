// Stand-in for Apple's MobileDevice.framework (macOS only) and the devices it talks to.
// A connected device is a folder $HOME/Library/MobileDevice/Devices/<UDID>/ with:
//  device.plist: its lockdown values (DeviceName, ProductType, ProductVersion, DeviceClass,
//   BuildVersion, ...), InterfaceType (USB, WiFi), Paired (false: no session can start),
//   PasscodeLocked, CompanionIdentifier (a watch: its phone's UDID) and UnavailableServices
//   (names of services the device doesn't offer, com.apple.instruments.remoteserver included)
//  Applications/<bundle id>/<name>.app: the installed apps
//  CrashReports/: what com.apple.crashreportcopymobile serves; syslog: what com.apple.syslog_relay
//  streams; ProvisioningProfiles/: the installed provisioning profiles; Media/: what
//  com.apple.afc serves.
// $HOME/Library/MobileDevice/version.plist (CFBundleVersion) sets the framework's version.
// Installed apps run as processes of this machine (AppProcess); a device port is that port on
// 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

using CoreSimulator;
using Foundation;
using ObjCRuntime;

namespace Xamarin.Hosting {
	// An AMDeviceRef: a device folder.
	class StandInDevice : NSObject, DTXConnectionServices.IInstrumentsHost {
		public readonly string Path;
		public int Sessions;

		public StandInDevice (string path)
		{
			Path = path;
		}

		public static string DevicesPath => System.IO.Path.Combine (System.Environment.GetFolderPath (System.Environment.SpecialFolder.UserProfile), "Library", "MobileDevice", "Devices");

		public static IEnumerable<StandInDevice> All {
			get {
				if (!Directory.Exists (DevicesPath))
					return Enumerable.Empty<StandInDevice> ();
				return Directory.GetDirectories (DevicesPath).Where (v => File.Exists (System.IO.Path.Combine (v, "device.plist"))).OrderBy (v => v, StringComparer.Ordinal).Select (v => new StandInDevice (v));
			}
		}

		public static StandInDevice Find (string udid) => All.FirstOrDefault (v => v.Udid == udid);

		public string Udid => System.IO.Path.GetFileName (Path);
		public NSDictionary Values => NSDictionary.FromFile (System.IO.Path.Combine (Path, "device.plist")) ?? new NSDictionary ();
		public string Name => Values ["DeviceName"]?.ToString ();
		public bool Connected => Directory.Exists (Path);
		public bool Paired => (Values ["Paired"] as NSNumber)?.BoolValue != false;
		public bool Locked => (Values ["PasscodeLocked"] as NSNumber)?.BoolValue == true;

		public bool Offers (string service)
		{
			var unavailable = Values ["UnavailableServices"] as NSArray;
			return unavailable == null || NSArray.ArrayFromHandle<NSObject> (unavailable.Handle).All (v => v.ToString () != service);
		}

		public string Folder (string name)
		{
			var path = System.IO.Path.Combine (Path, name);
			Directory.CreateDirectory (path);
			return path;
		}

		public string FindApplication (string bundleId)
		{
			var container = System.IO.Path.Combine (Path, "Applications", bundleId);
			return Directory.Exists (container) ? Directory.GetDirectories (container, "*.app").FirstOrDefault () : null;
		}

		// The Info.plist values of an installed app, and its Path.
		public static NSMutableDictionary AppInfo (string app)
		{
			var rv = new NSMutableDictionary (NSDictionary.FromFile (System.IO.Path.Combine (app, "Info.plist")));
			rv.Add ((NSString) "Path", (NSString) app);
			return rv;
		}

		public IEnumerable<string> Applications => Directory.Exists (System.IO.Path.Combine (Path, "Applications")) ? Directory.GetDirectories (System.IO.Path.Combine (Path, "Applications")).SelectMany (v => Directory.GetDirectories (v, "*.app")) : Enumerable.Empty<string> ();

		public DTXConnectionServices.IInstrumentsHost PairedWatch => All.FirstOrDefault (v => v.Values ["CompanionIdentifier"]?.ToString () == Udid);

		// app output goes to a file of its own that the instruments channel forwards
		public string DefaultOutput => null;
	}

	public delegate void AMDeviceNotificationCallback (ref AMDeviceNotificationCallbackInfo info, IntPtr context);

	[StructLayout (LayoutKind.Sequential)]
	public struct AMDeviceNotificationCallbackInfo {
		public IntPtr Device;
		public uint Message;
	}

	public static partial class MobileDevice {
		public const uint ADNCI_MSG_CONNECTED = 1;
		public const uint ADNCI_MSG_DISCONNECTED = 2;
		const uint kAMDSuccess = 0;
		const uint kAMDInvalidPairRecordError = 0xE8000015;
		const uint kAMDSessionInactiveError = 0xE800001A;
		const uint kAMDServiceProhibitedError = 0xE8000022;
		const uint kAMDNotConnectedError = 0xE8000013;
		const uint kAMDInvalidArgumentError = 0xE8000007;

		public static double MobileDeviceVersionNumber {
			get {
				var plist = NSDictionary.FromFile (Path.Combine (Path.GetDirectoryName (StandInDevice.DevicesPath), "version.plist"));
				// Without version.plist or its CFBundleVersion the version is the fixed 1206.1,
				// whereas MobileDevice reports the version of its own installed framework.
				return double.Parse (plist? ["CFBundleVersion"]?.ToString () ?? "1206.1", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		static StandInDevice Device (IntPtr device) => (StandInDevice) Runtime.GetNSObject (device);

		// Reports each device folder as it appears (and disappears) until unsubscribed.
		public static uint AMDeviceNotificationSubscribe (AMDeviceNotificationCallback callback, uint unused0, uint unused1, IntPtr context, out IntPtr notification)
		{
			var subscription = new NSNumber (0);
			notification = subscription.Handle;
			var known = new Dictionary<string, StandInDevice> ();
			new Thread (() => {
				while (Runtime.GetNSObject (subscription.Handle) != null) {
					var now = StandInDevice.All.ToDictionary (v => v.Udid);
					foreach (var device in now.Values.Where (v => !known.ContainsKey (v.Udid)).ToArray ()) {
						known [device.Udid] = device;
						var info = new AMDeviceNotificationCallbackInfo { Device = device.Handle, Message = ADNCI_MSG_CONNECTED };
						callback (ref info, context);
					}
					foreach (var device in known.Values.Where (v => !now.ContainsKey (v.Udid)).ToArray ()) {
						known.Remove (device.Udid);
						var info = new AMDeviceNotificationCallbackInfo { Device = device.Handle, Message = ADNCI_MSG_DISCONNECTED };
						callback (ref info, context);
					}
					Thread.Sleep (250);
				}
			}) { IsBackground = true }.Start ();
			return kAMDSuccess;
		}

		public static uint AMDeviceNotificationUnsubscribe (IntPtr notification)
		{
			NSString.ReleaseNative (notification);
			return kAMDSuccess;
		}

		public static IntPtr AMDeviceCopyDeviceIdentifier (IntPtr device) => new NSString (Device (device).Udid).Handle;

		/// <summary>
		/// The connection ID here is the device object's handle cast to uint, not the usbmux device
		/// number MobileDevice gives; USBMuxConnectByPort below ignores it anyway.
		/// </summary>
		public static uint AMDeviceGetConnectionID (IntPtr device) => Device (device).Connected ? (uint) Device (device).Handle : 0;

		// 1: USB, 2: Wi-Fi, 3: through the companion phone
		public static int AMDeviceGetInterfaceType (IntPtr device)
		{
			switch (Device (device).Values ["InterfaceType"]?.ToString ()) {
			case "WiFi":
				return 2;
			case "Companion":
				return 3;
			default:
				return 1;
			}
		}

		public static uint AMDeviceConnect (IntPtr device) => Device (device).Connected ? kAMDSuccess : kAMDNotConnectedError;
		/// <summary>
		/// Always succeeds and changes nothing, unlike MobileDevice, where this closes the
		/// connection AMDeviceConnect opened; here AMDeviceConnect opens none.
		/// </summary>
		public static uint AMDeviceDisconnect (IntPtr device) => kAMDSuccess;
		public static int AMDeviceIsPaired (IntPtr device) => Device (device).Paired ? 1 : 0;
		public static uint AMDeviceValidatePairing (IntPtr device) => Device (device).Paired ? kAMDSuccess : kAMDInvalidPairRecordError;

		public static uint AMDeviceStartSession (IntPtr device)
		{
			var dev = Device (device);
			if (!dev.Paired)
				return kAMDInvalidPairRecordError;
			Interlocked.Increment (ref dev.Sessions);
			return kAMDSuccess;
		}

		public static uint AMDeviceStopSession (IntPtr device)
		{
			var dev = Device (device);
			if (dev.Sessions == 0)
				return kAMDSessionInactiveError;
			Interlocked.Decrement (ref dev.Sessions);
			return kAMDSuccess;
		}

		// Lockdown values: a few are public, the others need a session.
		public static IntPtr AMDeviceCopyValue (IntPtr device, IntPtr domain, IntPtr key)
		{
			var dev = Device (device);
			var name = NSString.FromHandle (key);
			if (dev.Sessions == 0 && Array.IndexOf (new [] { "DeviceName", "DeviceClass", "ProductType", "ProductVersion", "UniqueDeviceID" }, name) < 0)
				return IntPtr.Zero;
			return dev.Values [name]?.Handle ?? IntPtr.Zero;
		}

		public static uint AMDeviceSecureStartService (IntPtr device, IntPtr serviceName, IntPtr options, out IntPtr service)
		{
			service = IntPtr.Zero;
			var dev = Device (device);
			var name = NSString.FromHandle (serviceName);
			if (dev.Sessions == 0)
				return kAMDSessionInactiveError;
			if (!dev.Offers (name))
				return kAMDServiceProhibitedError;
			service = new ServiceConnection (dev, name).Handle;
			return kAMDSuccess;
		}

		// Connects to a port of the device: here that port on this machine.
		public static int USBMuxConnectByPort (uint connectionId, ushort networkOrderPort, out int socket)
		{
			socket = -1;
			var port = (ushort) IPAddress.NetworkToHostOrder ((short) networkOrderPort);
			try {
				using (var s = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
					s.Connect (new IPEndPoint (IPAddress.Loopback, port));
					socket = dup ((int) s.Handle);
				}
				return 0;
			} catch (SocketException) {
				return -1;
			}
		}

		[DllImport ("libc")]
		static extern int dup (int fd);

		[DllImport ("libc")]
		static extern int chmod (string path, int mode);

		// Installed apps by bundle identifier, with their Info.plist values and Path.
		public static uint AMDeviceLookupApplications (IntPtr device, IntPtr options, out IntPtr apps)
		{
			var rv = new NSMutableDictionary ();
			foreach (var app in Device (device).Applications) {
				var info = StandInDevice.AppInfo (app);
				rv.Add (info ["CFBundleIdentifier"], info);
			}
			apps = rv.Handle;
			return kAMDSuccess;
		}

		static void Progress (ProgressCallback callback, IntPtr context, string status, int percent, string path = null)
		{
			var dict = new NSMutableDictionary ();
			dict.Add ((NSString) "Status", (NSString) status);
			dict.Add ((NSString) "PercentComplete", new NSNumber (percent));
			if (path != null)
				dict.Add ((NSString) "Path", (NSString) path);
			callback?.Invoke (dict.Handle, context);
		}

		// Copies the app into the device's Applications/<bundle id>/, reporting the progress.
		static uint Install (StandInDevice device, string app, ProgressCallback callback, IntPtr context)
		{
			var info = NSDictionary.FromFile (Path.Combine (app, "Info.plist"));
			var bundle_id = info? ["CFBundleIdentifier"]?.ToString ();
			if (bundle_id == null)
				return kAMDInvalidArgumentError;
			var profile = Path.Combine (app, "embedded.mobileprovision");
			if (File.Exists (profile) && !ProvisionsDevice (MISProfileCreateWithFile (profile), device.Udid))
				return 0xE8008015;
			Progress (callback, context, "PreflightingApplication", 5);
			var container = Path.Combine (device.Folder ("Applications"), bundle_id);
			if (Directory.Exists (container))
				Directory.Delete (container, true);
			Progress (callback, context, "CopyingApplication", 40, Path.GetFileName (app));
			var installed = Path.Combine (container, Path.GetFileName (app));
			SimDevice.CopyDirectory (app, installed);
			// the installer makes the executable executable (an AFC upload drops the files' modes)
			if (info ["CFBundleExecutable"] is NSObject executable)
				chmod (Path.Combine (installed, executable.ToString ()), 0x1ed /* rwxr-xr-x */);
			Progress (callback, context, "GeneratingApplicationMap", 90);
			Progress (callback, context, "Complete", 100);
			return kAMDSuccess;
		}

		public static uint AMDeviceSecureInstallApplicationBundle (IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback)
		{
			return Install (Device (device), Runtime.GetNSObject<NSUrl> (url).Path, callback, IntPtr.Zero);
		}

		// The app uploaded to PublicStaging by AMDeviceSecureTransferPath or AFC, else the local one.
		static string Staged (StandInDevice device, IntPtr url)
		{
			var local = Runtime.GetNSObject<NSUrl> (url).Path;
			var staged = Path.Combine (device.Path, "Media", "PublicStaging", Path.GetFileName (local));
			return Directory.Exists (staged) ? staged : local;
		}

		public static uint AMDeviceSecureUpgradeApplication (IntPtr service, IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback, IntPtr context)
		{
			return Install (Device (device), Staged (Device (device), url), callback, context);
		}

		public static uint AMDeviceSecureInstallApplication (IntPtr service, IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback, IntPtr context)
		{
			return Install (Device (device), Staged (Device (device), url), callback, context);
		}

		public static uint AMDeviceSecureTransferPath (IntPtr zero, IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback, IntPtr context)
		{
			var dev = Device (device);
			var local = Runtime.GetNSObject<NSUrl> (url).Path;
			var staged = Path.Combine (dev.Folder (Path.Combine ("Media", "PublicStaging")), Path.GetFileName (local));
			if (Directory.Exists (staged))
				Directory.Delete (staged, true);
			Progress (callback, context, "CopyingFile", 50, Path.GetFileName (local));
			SimDevice.CopyDirectory (local, staged);
			Progress (callback, context, "CopyingFile", 100, Path.GetFileName (local));
			return kAMDSuccess;
		}

		public static uint AMDeviceSecureUninstallApplication (IntPtr zero, IntPtr device, IntPtr bundleId, IntPtr options, ProgressCallback callback, IntPtr context)
		{
			var container = Path.Combine (Device (device).Path, "Applications", NSString.FromHandle (bundleId));
			Progress (callback, context, "RemovingApplication", 50);
			if (Directory.Exists (container))
				Directory.Delete (container, true);
			Progress (callback, context, "Complete", 100);
			return kAMDSuccess;
		}

		// Provisioning profiles: a .mobileprovision is a signed property list.
		class MISProfile : NSObject {
			public string File;
			public NSDictionary Plist;
		}

		public static IntPtr MISProfileCreateWithFile (string path)
		{
			var text = System.Text.Encoding.UTF8.GetString (File.ReadAllBytes (path));
			var start = text.IndexOf ("<?xml", StringComparison.Ordinal);
			var end = text.IndexOf ("</plist>", StringComparison.Ordinal);
			if (start < 0 || end < 0)
				return IntPtr.Zero;
			var tmp = Path.GetTempFileName ();
			File.WriteAllText (tmp, text.Substring (start, end + 8 - start));
			var profile = new MISProfile { File = path, Plist = NSDictionary.FromFile (tmp) };
			File.Delete (tmp);
			return profile.Handle;
		}

		static MISProfile Profile (IntPtr profile) => Runtime.GetNSObject (profile) as MISProfile;

		public static IntPtr MISProvisioningProfileGetUUID (IntPtr profile, IntPtr unused) => Profile (profile)?.Plist ["UUID"]?.Handle ?? IntPtr.Zero;

		public static string [] MISProvisioningProfileGetProvisionedDevices (IntPtr profile)
		{
			var devices = Profile (profile)?.Plist ["ProvisionedDevices"] as NSArray;
			return devices == null ? null : NSArray.ArrayFromHandle<NSObject> (devices.Handle).Select (v => v.ToString ()).ToArray ();
		}

		public static bool MISProvisioningProfileProvisionsAllDevices (IntPtr profile) => (Profile (profile)?.Plist ["ProvisionsAllDevices"] as NSNumber)?.BoolValue == true;

		static bool ProvisionsDevice (IntPtr profile, string udid)
		{
			return MISProvisioningProfileProvisionsAllDevices (profile) || MISProvisioningProfileGetProvisionedDevices (profile)?.Contains (udid) == true;
		}

		public static IntPtr AMDeviceCopyProvisioningProfiles (IntPtr device)
		{
			var folder = Device (device).Folder ("ProvisioningProfiles");
			return NSArray.FromNSObjects (Directory.GetFiles (folder).Select (v => Runtime.GetNSObject (MISProfileCreateWithFile (v))).Where (v => v != null).ToArray ()).Handle;
		}

		public static uint AMDeviceInstallProvisioningProfile (IntPtr device, IntPtr profile)
		{
			var p = Profile (profile);
			File.Copy (p.File, Path.Combine (Device (device).Folder ("ProvisioningProfiles"), p.Plist ["UUID"] + ".mobileprovision"), true);
			return kAMDSuccess;
		}
	}
}
