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

	/// <summary>
	/// Unknown is the zero value, so an interface that was never set reads as Unknown.
	/// </summary>
	public enum InterfaceType {
		Unknown,
		USB,
		WiFi,
		Companion,
	}

	/// <summary>
	/// Default is the zero value, so an unset format means the default output.
	/// </summary>
	public enum OutputFormat {
		Default,
		Xml,
	}

	public delegate void ProgressCallback (nint dict, nint context);
}
