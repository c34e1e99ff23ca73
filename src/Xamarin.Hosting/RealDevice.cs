/*
 * Wraps a MobileDevice.framework device reference and exposes its lockdown values, sessions,
 * services, provisioning checks, app lookup and a TCP tunnel. Lockdown values and identity
 * properties query the device on every access. Only the DTDeviceKit token and connection are
 * created lazily and cached. ExecuteWithSession wraps an action in StartSession and StopSession,
 * so the session ends even when the action throws. Instruments, unlock and disk-image calls go
 * through the token and run on the thread pool.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Foundation;
using ObjCRuntime;
using Xamarin.Hosting.Bindings;
using Xamarin.Localization.Mlaunch;

namespace Xamarin.Hosting {
	// A device connected to this computer: an AMDeviceRef of MobileDevice.framework, with the
	// DTDeviceKit token and connection objects Xcode keeps for it.
	public class RealDevice : IDevice {
		DTDKRemoteDeviceToken token;
		DTDKRemoteDeviceConnection connection;

		public RealDevice (IntPtr amDevice)
		{
			AMDevice = amDevice;
		}

		public IntPtr AMDevice { get; }

		/// <summary>
		/// Created on first use from the device identifier, then reused for the life of this
		/// object.
		/// </summary>
		DTDKRemoteDeviceToken Token => token ?? (token = Runtime.GetNSObject<DTDKRemoteDeviceToken> (DTDKRemoteDeviceToken.TokenWithDeviceIdentifier (UUID)));
		DTDKRemoteDeviceConnection Connection => connection ?? (connection = DTDKRemoteDeviceConnection.ConnectionForDeviceRef (AMDevice));

		/// <summary>
		/// Queried from the device on each access; it is not cached.
		/// </summary>
		public string UUID => NSString.FromHandle (MobileDevice.AMDeviceCopyDeviceIdentifier (AMDevice));
		public string DeviceIdentifier => Connection.Identifier;
		public string CompanionIdentifier => Connection.CompanionIdentifier;
		/// <summary>
		/// The raw interface number is cast to InterfaceType, so a value outside its members shows
		/// up as a plain number.
		/// </summary>
		public InterfaceType InterfaceType => (InterfaceType) MobileDevice.AMDeviceGetInterfaceType (AMDevice);
		public bool IsPaired => MobileDevice.AMDeviceIsPaired (AMDevice) != 0;
		public bool IsValid => MobileDevice.AMDeviceGetConnectionID (AMDevice) != 0;
		public bool IsWatchOS => DeviceClass == "Watch";
		public bool IsIOS => DeviceClass == "iPhone" || DeviceClass == "iPad" || DeviceClass == "iPod";
		public bool? IsUsable => IsPaired && IsValid;

		public Version ProductVersion {
			get {
				var version = ProductVersionAsString;
				// Version.Parse needs at least two parts, so a single-number version such as '17'
				// is parsed as '17.0'.
				return Version.Parse (version.Contains ('.') ? version : version + ".0");
			}
		}

		// Lockdown values
		public string Name => GetValue ("DeviceName")?.ToString ();
		public string DeviceClass => GetValue ("DeviceClass")?.ToString ();
		public string ProductVersionAsString => GetValue ("ProductVersion")?.ToString ();
		public string ActivationState => GetValue ("ActivationState")?.ToString ();
		public string BluetoothAddress => GetValue ("BluetoothAddress")?.ToString ();
		public string BuildVersion => GetValue ("BuildVersion")?.ToString ();
		public string CPUArchitecture => GetValue ("CPUArchitecture")?.ToString ();
		/// <summary>
		/// These keys are read from a named lockdown domain instead of the default one.
		/// </summary>
		public string DeveloperStatus => GetValue ("DeveloperStatus", "com.apple.xcode.developerdomain")?.ToString ();
		public string DeviceColor => GetValue ("DeviceColor")?.ToString ();
		public string DeviceEnclosureColor => GetValue ("DeviceEnclosureColor")?.ToString ();
		public string DevToolsAvailable => GetValue ("DevToolsAvailable", "com.apple.xcode.developerdomain")?.ToString ();
		public string HardwareModel => GetValue ("HardwareModel")?.ToString ();
		public string InternationalMobileEquipmentIdentity => GetValue ("InternationalMobileEquipmentIdentity")?.ToString ();
		public string ModelNumber => GetValue ("ModelNumber")?.ToString ();
		public string ProductType => GetValue ("ProductType")?.ToString ();
		public string SerialNumber => GetValue ("SerialNumber")?.ToString ();
		public string WiFiAddress => GetValue ("WiFiAddress")?.ToString ();
		/// <summary>
		/// The signed 64-bit value of the NSNumber is cast to ulong. A missing or non-number value
		/// gives null.
		/// </summary>
		public ulong? AmountDataAvailable => (ulong?) (GetValue ("AmountDataAvailable", "com.apple.disk_usage") as NSNumber)?.Int64Value;
		public ulong? TotalDataCapacity => (ulong?) (GetValue ("TotalDataCapacity", "com.apple.disk_usage") as NSNumber)?.Int64Value;
		public int? BatteryCurrentCapacity => (GetValue ("BatteryCurrentCapacity", "com.apple.mobile.battery") as NSNumber)?.Int32Value;
		public long? ChipID => (GetValue ("ChipID") as NSNumber)?.Int64Value;
		public long? ProductionSOC => (GetValue ("ProductionSOC") as NSNumber)?.Int64Value;
		public long? UniqueChipID => (GetValue ("UniqueChipID") as NSNumber)?.Int64Value;
		public bool? EnableWifiDebugging => (GetValue ("EnableWifiDebugging", "com.apple.mobile.wireless_lockdown") as NSNumber)?.BoolValue;
		public bool? PasswordProtected => (GetValue ("PasswordProtected") as NSNumber)?.BoolValue;
		public bool? WatchCompanionCapability => (GetValue ("WatchCompanionCapability") as NSNumber)?.BoolValue;

		public string [] WirelessHosts {
			get {
				var hosts = GetValue ("WirelessHosts", "com.apple.xcode.developerdomain") as NSArray;
				return hosts == null ? null : NSArray.ArrayFromHandle<NSObject> (hosts.Handle).Select (v => v.ToString ()).ToArray ();
			}
		}

		/// <summary>
		/// The key and domain are converted to native strings for the call and released afterwards.
		/// The result is wrapped with GetNSObject.
		/// </summary>
		NSObject GetValue (string key, string domain = null)
		{
			var nativeDomain = NSString.CreateNative (domain);
			var nativeKey = NSString.CreateNative (key);
			var rv = Runtime.GetNSObject (MobileDevice.AMDeviceCopyValue (AMDevice, nativeDomain, nativeKey));
			NSString.ReleaseNative (nativeKey);
			NSString.ReleaseNative (nativeDomain);
			return rv;
		}

		static void Check (uint rv, string method)
		{
			// Any nonzero MobileDevice result becomes a MobileDeviceException that names the
			// function.
			if (rv != 0)
				throw new MobileDeviceException (rv, method);
		}

		public void StartSession ()
		{
			Check (MobileDevice.AMDeviceConnect (AMDevice), "AMDeviceConnect");
			// If pairing validation or session start fails, the connection made above is closed
			// before the error propagates, so a failed StartSession leaves nothing connected.
			try {
				Check (MobileDevice.AMDeviceValidatePairing (AMDevice), "AMDeviceValidatePairing");
				Check (MobileDevice.AMDeviceStartSession (AMDevice), "AMDeviceStartSession");
			} catch {
				MobileDevice.AMDeviceDisconnect (AMDevice);
				throw;
			}
		}

		public void StopSession ()
		{
			// Stops the session before closing the connection, the reverse of the order in
			// StartSession.
			Check (MobileDevice.AMDeviceStopSession (AMDevice), "AMDeviceStopSession");
			Check (MobileDevice.AMDeviceDisconnect (AMDevice), "AMDeviceDisconnect");
		}

		public void ExecuteWithSession (System.Action action)
		{
			StartSession ();
			try {
				action ();
			} finally {
				StopSession ();
			}
		}

		public IntPtr SecureStartService (string name)
		{
			var nativeName = NSString.CreateNative (name);
			try {
				// The service name is added to the method text so an error shows which service
				// failed. The finally block releases the native name whether or not Check throws.
				Check (MobileDevice.AMDeviceSecureStartService (AMDevice, nativeName, IntPtr.Zero, out var service), "AMDeviceSecureStartService (" + name + ")");
				return service;
			} finally {
				NSString.ReleaseNative (nativeName);
			}
		}

		// An app whose provisioning profile doesn't include this device can't be installed.
		public void ValidateProvisioningProfile (AppBundle bundle)
		{
			var path = Path.Combine (bundle.BundlePath, "embedded.mobileprovision");
			// An app with no embedded profile is not checked here.
			if (!File.Exists (path))
				return;
			var profile = MobileDevice.MISProfileCreateWithFile (path);
			// A profile that provisions all devices passes without checking the device list.
			if (profile != IntPtr.Zero && MobileDevice.MISProvisioningProfileProvisionsAllDevices (profile))
				return;
			// A profile that can't be created gives no device list and fails the same way as a
			// profile that omits this UUID.
			var devices = profile == IntPtr.Zero ? null : MobileDevice.MISProvisioningProfileGetProvisionedDevices (profile);
			if (devices == null || !devices.Contains (UUID))
				throw new HostingException (26, MLResources.HE0026, bundle.BundlePath, Name, UUID);
		}

		public NSArray CopyProvisioningProfiles (int options)
		{
			return Runtime.GetNSObject<NSArray> (MobileDevice.AMDeviceCopyProvisioningProfiles (AMDevice));
		}

		public void InstallProvisioningProfile (IntPtr profile)
		{
			Check (MobileDevice.AMDeviceInstallProvisioningProfile (AMDevice, profile), "AMDeviceInstallProvisioningProfile");
		}

		public bool IsApplicationInstalled (string bundleId)
		{
			Check (MobileDevice.AMDeviceLookupApplications (AMDevice, IntPtr.Zero, out var apps), "AMDeviceLookupApplications");
			// The installed-apps dictionary is looked up by bundle identifier.
			return Runtime.GetNSObject<NSDictionary> (apps).ContainsKey (new NSString (bundleId));
		}

		public Task<bool> IsUnlockedAsync ()
		{
			// Only a definite true from IsPasscodeLockedObj counts as locked. A missing value
			// counts as unlocked.
			return Task.Run (() => Token.IsPasscodeLockedObj?.BoolValue != true);
		}

		public async Task WaitForUnlockedAsync ()
		{
			if (await IsUnlockedAsync ())
				return;
			Console.WriteLine ("Waiting for the device '{0}' to be unlocked...", Name);
			// Polls every 500 ms, with no time limit.
			while (!await IsUnlockedAsync ())
				await Task.Delay (500);
		}

		public Task MountDeveloperDiskImageAsync ()
		{
			return Task.Run (() => {
				var error = IntPtr.Zero;
				if (!Token.MountDeveloperDiskImage (ref error))
					throw new HostingException (25, MLResources.HE0025, Name, Runtime.GetNSObject (error));
			});
		}

		public async Task<DeviceApplication> FindApplicationAsync (string bundleId)
		{
			var fetched = new TaskCompletionSource<bool> ();
			// The callback signals that the token has refreshed its application list, which is
			// read only after that.
			Token.FetchApplications (() => fetched.TrySetResult (true));
			await fetched.Task;
			// If Applications is null, no app is found and HE0023 is thrown.
			var app = Token.Applications?.ToArray<DTDKApplication> ().FirstOrDefault (v => v.BundleIdentifier == bundleId);
			if (app == null)
				throw new HostingException (23, MLResources.HE0023, bundleId, Name);
			return new DeviceApplication (this, app);
		}

		// The watch paired with this phone.
		public Task<RealDevice> LookupWatchDeviceAsync ()
		{
			var uuid = UUID;
			// UUID is read once, outside the predicate. The watch is the connected device whose
			// companion identifier equals this UUID, or null if none connects within the discovery
			// timeout.
			return DeviceDiscovery.FindAsync (v => v.CompanionIdentifier == uuid);
		}

		// The phone a watch is paired with; a phone is its own container.
		public Task<RealDevice> LookupContainerDeviceAsync ()
		{
			var companion = CompanionIdentifier;
			// For a watch, the container is the device whose UUID equals the watch's companion
			// identifier; a non-watch device returns itself.
			return IsWatchOS ? DeviceDiscovery.FindAsync (v => v.UUID == companion) : Task.FromResult (this);
		}

		public Task<DTXConnection> GetPrimaryInstrumentsServerAsync ()
		{
			// A missing instruments server becomes HE0008. Because this runs on the thread pool,
			// the error surfaces when the task is awaited.
			return Task.Run (() => Token.PrimaryInstrumentsServer ?? throw new HostingException (8, MLResources.HE0008, Name, "com.apple.instruments.remoteserver"));
		}

		// Carries each connection to the host port on this computer to the device port.
		public Task CreateTcpTunnel (LaunchConfig config)
		{
			// The listener is bound to loopback only. It is started before the task begins, so the
			// port is already open when this method returns.
			var listener = new TcpListener (IPAddress.Loopback, config.MacPort);
			listener.Start ();
			return Task.Run (async () => {
				while (true) {
					var client = await listener.AcceptSocketAsync ();
					// The port is passed in network byte order; for example, 8080 (0x1F90) is
					// passed as 0x901F on a little-endian machine.
					var port = (ushort) IPAddress.HostToNetworkOrder ((short) config.DevicePort);
					// A failed device connection drops only this client, and the loop keeps
					// accepting.
					if (MobileDevice.USBMuxConnectByPort (MobileDevice.AMDeviceGetConnectionID (AMDevice), port, out var socket) != 0) {
						Console.WriteLine ("Could not connect to the port {0} of the device '{1}'.", config.DevicePort, Name);
						client.Dispose ();
						continue;
					}
					// The returned descriptor is wrapped in a Socket that owns it and closes it on
					// Dispose.
					var device = new Socket (new SafeSocketHandle ((IntPtr) socket, true));
					// Both directions are pumped at the same time, and both sockets are disposed
					// once both finish. The task is discarded, so the accept loop doesn't wait for
					// it.
					_ = Task.WhenAll (Pump (client, device), Pump (device, client)).ContinueWith (t => {
						client.Dispose ();
						device.Dispose ();
					});
				}
			});
		}

		static async Task Pump (Socket from, Socket to)
		{
			var buffer = new byte [4096];
			try {
				int read;
				while ((read = await from.ReceiveAsync (buffer, SocketFlags.None)) > 0)
					await to.SendAsync (new ArraySegment<byte> (buffer, 0, read), SocketFlags.None);
				// Half-closing the send side tells the peer that no more data is coming, while the
				// other direction can keep flowing.
				to.Shutdown (SocketShutdown.Send);
			} catch (SocketException) {
			} catch (ObjectDisposedException) {
			}
		}

		string IDevice.DescriptiveName => Name;
		string IDevice.UDID => UUID;
		/// <summary>
		/// Only the instruments remote server is reported as supported, and only when the token has
		/// one.
		/// </summary>
		bool IDevice.SupportsFeature (string service) => service == "com.apple.instruments.remoteserver" && Token.PrimaryInstrumentsServer != null;
		/// <summary>
		/// These explicit implementations widen the RealDevice results to IDevice.
		/// </summary>
		async Task<IDevice> IDevice.LookupContainerDeviceAsync () => await LookupContainerDeviceAsync ();
		async Task<IDevice> IDevice.LookupWatchDeviceAsync () => await LookupWatchDeviceAsync ();
	}
}
