using System.Threading.Tasks;

using Xamarin.Hosting.Bindings;

namespace Xamarin.Hosting {
	// A simulator (SimDevice) or a device (RealDevice), as the watch and extension launches see it.
	public interface IDevice {
		string DescriptiveName { get; }
		string UDID { get; }
		bool SupportsFeature (string service);
		Task<DTXConnection> GetPrimaryInstrumentsServerAsync ();
		Task<IDevice> LookupContainerDeviceAsync ();
		Task<IDevice> LookupWatchDeviceAsync ();
		Task MountDeveloperDiskImageAsync ();
		Task CreateTcpTunnel (LaunchConfig config);
	}

	public enum InterfaceType {
		Unknown,
		USB,
		WiFi,
		Companion,
	}

	public enum OutputFormat {
		Default,
		Xml,
	}

	public delegate void ProgressCallback (nint dict, nint context);
}

namespace Xamarin.Hosting.Bindings {
	// CoreSimulator's SimDeviceState.
	public enum DeviceState : ulong {
		Creating,
		Shutdown,
		Booting,
		Booted,
		ShuttingDown,
	}

	// Called by DTDKRemoteDeviceToken when it has fetched the applications of the device.
	public delegate void ApplicationsFetchedCallback ();
}

namespace Xamarin.Bundler {
	[System.Flags]
	public enum InstallTarget {
		None = 0,
		iOSDevice = 1,
		WatchOSDevice = 2,
		All = iOSDevice | WatchOSDevice,
	}
}
