using System;
using System.Threading.Tasks;

using Foundation;
using Xamarin.Hosting.Bindings;

namespace Xamarin.Hosting {
	public class RealDevice : IDevice {
		public string Name => throw new NotImplementedException ();
		public string UUID => throw new NotImplementedException ();
		public string DeviceIdentifier => throw new NotImplementedException ();
		public string DeviceClass => throw new NotImplementedException ();
		public string CompanionIdentifier => throw new NotImplementedException ();
		public InterfaceType InterfaceType => throw new NotImplementedException ();
		public bool IsPaired => throw new NotImplementedException ();
		public bool IsValid => throw new NotImplementedException ();
		public bool IsIOS => throw new NotImplementedException ();
		public bool IsWatchOS => throw new NotImplementedException ();
		public Version ProductVersion => throw new NotImplementedException ();
		public string ProductVersionAsString => throw new NotImplementedException ();
		public IntPtr AMDevice => throw new NotImplementedException ();
		public string ActivationState => throw new NotImplementedException ();
		public string BluetoothAddress => throw new NotImplementedException ();
		public string BuildVersion => throw new NotImplementedException ();
		public string CPUArchitecture => throw new NotImplementedException ();
		public string DeveloperStatus => throw new NotImplementedException ();
		public string DeviceColor => throw new NotImplementedException ();
		public string DeviceEnclosureColor => throw new NotImplementedException ();
		public string DevToolsAvailable => throw new NotImplementedException ();
		public string HardwareModel => throw new NotImplementedException ();
		public string InternationalMobileEquipmentIdentity => throw new NotImplementedException ();
		public string ModelNumber => throw new NotImplementedException ();
		public string ProductType => throw new NotImplementedException ();
		public string SerialNumber => throw new NotImplementedException ();
		public string WiFiAddress => throw new NotImplementedException ();
		public ulong? AmountDataAvailable => throw new NotImplementedException ();
		public ulong? TotalDataCapacity => throw new NotImplementedException ();
		public int? BatteryCurrentCapacity => throw new NotImplementedException ();
		public long? ChipID => throw new NotImplementedException ();
		public long? ProductionSOC => throw new NotImplementedException ();
		public long? UniqueChipID => throw new NotImplementedException ();
		public bool? EnableWifiDebugging => throw new NotImplementedException ();
		public bool? PasswordProtected => throw new NotImplementedException ();
		public bool? WatchCompanionCapability => throw new NotImplementedException ();
		public bool? IsUsable => throw new NotImplementedException ();
		public string [] WirelessHosts => throw new NotImplementedException ();

		public void StartSession () => throw new NotImplementedException ();
		public void StopSession () => throw new NotImplementedException ();
		public void ExecuteWithSession (System.Action action) => throw new NotImplementedException ();
		public IntPtr SecureStartService (string name) => throw new NotImplementedException ();
		public void ValidateProvisioningProfile (AppBundle bundle) => throw new NotImplementedException ();
		public NSArray CopyProvisioningProfiles (int unused) => throw new NotImplementedException ();
		public void InstallProvisioningProfile (IntPtr profile) => throw new NotImplementedException ();
		public bool IsApplicationInstalled (string bundleId) => throw new NotImplementedException ();
		public Task<bool> IsUnlockedAsync () => throw new NotImplementedException ();
		public Task WaitForUnlockedAsync () => throw new NotImplementedException ();
		public Task MountDeveloperDiskImageAsync () => throw new NotImplementedException ();
		public Task<DeviceApplication> FindApplicationAsync (string bundleId) => throw new NotImplementedException ();
		public Task<RealDevice> LookupWatchDeviceAsync () => throw new NotImplementedException ();
		public Task<RealDevice> LookupContainerDeviceAsync () => throw new NotImplementedException ();
		public Task<DTXConnection> GetPrimaryInstrumentsServerAsync () => throw new NotImplementedException ();
		public Task CreateTcpTunnel (LaunchConfig config) => throw new NotImplementedException ();

		string IDevice.DescriptiveName => Name;
		string IDevice.UDID => UUID;
		bool IDevice.SupportsFeature (string service) => throw new NotImplementedException ();
		async Task<IDevice> IDevice.LookupContainerDeviceAsync () => await LookupContainerDeviceAsync ();
		async Task<IDevice> IDevice.LookupWatchDeviceAsync () => await LookupWatchDeviceAsync ();
	}

	public static class DeviceDiscovery {
		public static bool IncludeWirelessDevices { get; set; } = true;
		public static Task<RealDevice> FindDeviceAsync (string name) => throw new NotImplementedException ();
		public static Task<RealDevice> FindDeviceAsync (string name, bool a, bool b) => throw new NotImplementedException ();
		public static Task EnumerateDevicesAsync (TimeSpan timeout, Func<RealDevice, Task> callback) => throw new NotImplementedException ();
	}

	public class DeviceApplication {
		public string BundleIdentifier => throw new NotImplementedException ();
		public event EventHandler<LaunchedEventArgs> Launched;
		public event EventHandler Exited;
		public void Kill () => throw new NotImplementedException ();
		public Task LaunchAssetsProviderAsync (string path) => throw new NotImplementedException ();
		public void Launch (string [] args, System.Collections.Generic.Dictionary<string, string> env, bool a, bool waitForNativeDebugger, AppBundle bundle) => throw new NotImplementedException ();
	}

	public static class AppListService {
		public static System.Xml.XmlDocument GetApplicationListXml (RealDevice device) => throw new NotImplementedException ();
		public static System.IO.Stream GetApplicationList (RealDevice device) => throw new NotImplementedException ();
	}

	public static class Logger {
		public static void LogToConsole (string device_name) => throw new NotImplementedException ();
	}

	public static class MobileDevice {
		public static double MobileDeviceVersionNumber => throw new NotImplementedException ();
		public static int AMDServiceConnectionGetSocket (IntPtr svc) => throw new NotImplementedException ();
		public static IntPtr AMDServiceConnectionGetSecureIOContext (IntPtr svc) => throw new NotImplementedException ();
		public static IntPtr AFCConnectionCreate (int a, int socket, int b, int c, IntPtr d) => throw new NotImplementedException ();
		public static void AFCConnectionSetSecureContext (IntPtr conn, IntPtr ctx) => throw new NotImplementedException ();
		public static uint AFCDirectoryCreate (IntPtr conn, string path) => throw new NotImplementedException ();
		public static uint AFCFileRefOpen (IntPtr conn, string path, int mode, out long handle) => throw new NotImplementedException ();
		public static uint AFCFileRefWrite (IntPtr conn, long handle, byte [] buf, uint len) => throw new NotImplementedException ();
		public static uint AFCFileRefRead (IntPtr conn, long handle, byte [] buf, ref nint len) => throw new NotImplementedException ();
		public static uint AFCFileRefClose (IntPtr conn, long handle) => throw new NotImplementedException ();
		public static uint AFCConnectionClose (IntPtr conn) => throw new NotImplementedException ();
		public static uint AFCFileInfoOpen (IntPtr conn, string path, out nint info) => throw new NotImplementedException ();
		public static uint AFCKeyValueRead (IntPtr info, out IntPtr key, out IntPtr value) => throw new NotImplementedException ();
		public static uint AFCKeyValueClose (IntPtr info) => throw new NotImplementedException ();
		public static uint AFCDirectoryOpen (IntPtr conn, string path, out IntPtr dir) => throw new NotImplementedException ();
		public static uint AFCDirectoryRead (IntPtr conn, IntPtr dir, out IntPtr entry) => throw new NotImplementedException ();
		public static uint AFCDirectoryClose (IntPtr conn, IntPtr dir) => throw new NotImplementedException ();
		public static uint AFCRemovePath (IntPtr conn, string path) => throw new NotImplementedException ();
		public static uint AMDeviceSecureUninstallApplication (IntPtr zero, IntPtr device, IntPtr bundleId, IntPtr options, ProgressCallback callback, IntPtr context) => throw new NotImplementedException ();
		public static uint AMDeviceSecureInstallApplicationBundle (IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback) => throw new NotImplementedException ();
		public static uint AMDeviceSecureUpgradeApplication (IntPtr service, IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback, IntPtr context) => throw new NotImplementedException ();
		public static uint AMDeviceSecureInstallApplication (IntPtr service, IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback, IntPtr context) => throw new NotImplementedException ();
		public static uint AMDeviceLookupApplications (IntPtr device, IntPtr options, out IntPtr apps) => throw new NotImplementedException ();
		public static uint AMDeviceSecureTransferPath (IntPtr zero, IntPtr device, IntPtr url, IntPtr options, ProgressCallback callback, IntPtr context) => throw new NotImplementedException ();
		public static IntPtr MISProfileCreateWithFile (string path) => throw new NotImplementedException ();
		public static IntPtr MISProvisioningProfileGetUUID (IntPtr profile, IntPtr unused) => throw new NotImplementedException ();
		public static string [] MISProvisioningProfileGetProvisionedDevices (IntPtr profile) => throw new NotImplementedException ();
	}
}

namespace Xamarin.Debugging {
	public class DebugService {
		public DebugService (Xamarin.Hosting.RealDevice device) => throw new NotImplementedException ();
		public void Kill (int pid) => throw new NotImplementedException ();
		public void StartSession (string [] args) => throw new NotImplementedException ();
		public void Detach () => throw new NotImplementedException ();
	}
}
