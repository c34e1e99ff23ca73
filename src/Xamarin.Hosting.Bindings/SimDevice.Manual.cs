/*
 * Adds hand-written members to the simulator device binding: a console dump of its properties,
 * lookups that map a watch to its companion device and back through the device set's available
 * pairs, and opening an instruments connection over a looked-up Mach port. It also implements
 * IDevice by forwarding to these members, wrapping their results in tasks.
 */
namespace Xamarin.Hosting.Bindings {
	using System;
	using System.Threading.Tasks;
	using ObjCRuntime;
	using Foundation;
	using Xamarin.MacDev;
	using Xamarin.Localization.Mlaunch;

	public partial class SimDevice : IDumpable, IDevice {
		public void Dump (string indent)
		{
			// PairedDevice is printed only for Xcode 7.x before 7.3, while the two identifier
			// lines are printed for any Xcode from 7 on.
			bool xcode7 = XcodeLocator.XcodeVersion.Major >= 7;
			bool xcode73 = XcodeLocator.XcodeVersion >= new Version (7, 3);
			Console.WriteLine (indent + "SimDevice: {0}", this);
			indent += "    ";
			Console.WriteLine (indent + "UDID: {0}", UDID);
			Console.WriteLine (indent + "SimRuntime: {0}", SimRuntime == null ? "null" : SimRuntime.Identifier);
			Console.WriteLine (indent + "DeviceType: {0}", DeviceType == null ? "null" : DeviceType.Identifier);
			Console.WriteLine (indent + "DeviceSet: {0}", DeviceSet == null ? "null" : DeviceSet.SetPath);
			Console.WriteLine (indent + "Available: {0}", Available);
			Console.WriteLine (indent + "Name: {0}", Name);
			Console.WriteLine (indent + "State: {0}", State);
			Console.WriteLine (indent + "StateString: {0}", StateString);
			Console.WriteLine (indent + "MemoryWarningFilePath: {0}", MemoryWarningFilePath);
			Console.WriteLine (indent + "LogPath: {0}", LogPath);
			Console.WriteLine (indent + "DataPath: {0}", DataPath);
			Console.WriteLine (indent + "DevicePath: {0}", DevicePath);
			Extensions.Dump (Environment, "Environment", indent.Length);
			Console.WriteLine (indent + "DescriptiveName: {0}", DescriptiveName);
			if (xcode7) {
				if (!xcode73)
					Console.WriteLine (indent + "PairedDevice: {0}", PairedDevice == null ? "" : PairedDevice.UDID.AsString ());
				Console.WriteLine (indent + "DeviceTypeIdentifier: {0}", DeviceTypeIdentifier);
				Console.WriteLine (indent + "RuntimeIdentifier: {0}", RuntimeIdentifier);
			}
		}

		internal DTXConnection GetPrimaryInstrumentsServer ()
		{
			// The feature is checked first, so a device without the remote server fails with
			// HE0008 before any service lookup is attempted.
			if (!SupportsFeature ("com.apple.instruments.remoteserver"))
				throw new HostingException (8, MLResources.HE0008, Name, "com.apple.instruments.remoteserver");

			IntPtr error;
			uint port = Lookup ("com.apple.instruments.deviceservice.lockdown", out error);
			// Lookup returns 0 on failure, and the out pointer is then turned into an NSError so
			// it can appear in the HE0009 message.
			if (port == 0)
				throw new HostingException (9, MLResources.HE0009, "com.apple.instruments.deviceservice.lockdown", Name, Runtime.GetNSObject<NSError> (error));

			DTXFileDescriptorTransport transport = DTXMachTransport.FileDescriptorHandshakeWithSendPort (port);
			DTXConnection connection = new DTXConnection (transport);
			// The connection is resumed before it is returned, so callers get it already started.
			connection.Resume ();
			return connection;
		}

		internal DTXChannel GetWatchProcessControlChannel ()
		{
			return GetPrimaryInstrumentsServer ().CreateWatchProcessControlChannel ();
		}

		public SimDevice LookupWatchDevice ()
		{
			SimDeviceSet set = DeviceSet;
			// If the device reports no set, the default set is searched instead.
			if (set == null)
				set = SimDeviceSet.DefaultSet;
			foreach (SimDevicePair pair in set.AvailableDevicePairs) {
				// This device is matched as the companion side of a pair by comparing UDID
				// strings, and the watch side is returned; null means no available pair matched.
				if (pair.Companion.UDID.AsString () == UDID.AsString ())
					return pair.Gizmo;
			}
			return null;
		}

		public SimDevice LookupContainerDevice (bool require = false)
		{
			// Any device that is not a watch is its own container; a watch maps to its companion,
			// and when require is true a missing pair throws ML1221 instead of returning null.
			if (DeviceType.ProductFamilyId != AppleDeviceFamily.Watch)
				return this;

			SimDeviceSet set = DeviceSet;
			if (set == null)
				set = SimDeviceSet.DefaultSet;
			foreach (SimDevicePair pair in set.AvailableDevicePairs) {
				if (pair.Gizmo.UDID.AsString () == UDID.AsString ())
					return pair.Companion;
			}
			if (require)
				throw ErrorHelper.CreateError (1221, MLResources.ML1221, DescriptiveName);
			return null;
		}

		public DeviceState State {
			get {
				// The raw numeric state from the native property is cast directly to DeviceState.
				return (DeviceState) _State;
			}
		}

		string IDevice.DescriptiveName {
			get {
				return DescriptiveName;
			}
		}

		string IDevice.UDID {
			get {
				return UDID.AsString ();
			}
		}

		bool IDevice.SupportsFeature (string service)
		{
			return SupportsFeature (service);
		}

		Task<DTXConnection> IDevice.GetPrimaryInstrumentsServerAsync ()
		{
			// Only this member does real work on the thread pool; the lookups below return tasks
			// that have already completed.
			return Task.Run<DTXConnection> (() => GetPrimaryInstrumentsServer ());
		}

		Task<IDevice> IDevice.LookupContainerDeviceAsync ()
		{
			return Task.FromResult<IDevice> (LookupContainerDevice (false));
		}

		Task<IDevice> IDevice.LookupWatchDeviceAsync ()
		{
			return Task.FromResult<IDevice> (LookupWatchDevice ());
		}

		Task IDevice.MountDeveloperDiskImageAsync ()
		{
			// The task completes at once because nothing is mounted for a simulator.
			return Task.FromResult<bool> (true);
		}

		public Task CreateTcpTunnel (LaunchConfig config)
		{
			return Task.FromException (new NotSupportedException ());
		}

		public bool Supports32Bits {
			get {
				// Watch always reports true and TV false; phone, pad and pod report true only when
				// the runtime Version is below 0xB0000, and any other family throws HE0019.
				switch (DeviceType.ProductFamilyId) {
				case AppleDeviceFamily.Watch:
					return true;
				case AppleDeviceFamily.TV:
					return false;
				case AppleDeviceFamily.IPhone:
				case AppleDeviceFamily.IPad:
				case AppleDeviceFamily.IPod:
					return SimRuntime.Version < 0xB0000;
				default:
					throw new HostingException (19, MLResources.HE0019, DeviceType.ProductFamilyId, DeviceType.ProductFamily, DescriptiveName);
				}
			}
		}
	}
}
