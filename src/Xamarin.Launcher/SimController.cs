/*
 * Drives the simulator through the hosting Services layer: it writes an XML inventory of runtimes,
 * device types and devices, resolves a simulator specification to a concrete device (creating one
 * when needed), stages architecture-specific bundle contents before install or launch, and kills
 * watch apps. Listing, install, launch and watch-kill start with Initialize so Services picks up
 * the driver's verbosity and developer directory first. Device lookups all go through the default
 * device set. During a launch, LineReader runs a background stdin loop where "background-fetch"
 * triggers a fetch request, any other line kills the launched process, and process exit stops the
 * loop.
 */
#nullable enable
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

using Xamarin.Hosting;
using Xamarin.Hosting.Bindings;
using Xamarin.Localization.Mlaunch;
using Foundation;

namespace Xamarin.Launcher {
	public static class SimController {
		/// <summary>
		/// Native kill from libSystem; it is called below with signal 9 (SIGKILL) so the launched
		/// process cannot ignore it.
		/// </summary>
		[DllImport ("/usr/lib/libSystem.dylib")]
		extern static void kill (int pid, int signal);

		static void Initialize ()
		{
			// Verbosity is copied before Services.Initialize runs, so the setting is already in
			// place during initialization.
			Services.Verbosity = Driver.Verbosity;
			Services.Initialize (Driver.DeveloperDirectory, true);
		}

		/// <summary>
		/// With verbosity on, it first prints the raw device set, runtimes and device tables to the
		/// console, then writes the XML inventory to filename, overwriting any existing file.
		/// </summary>
		public static void ListSimulators (string filename)
		{
			Initialize ();

			// This is required for the logic below to work
			System.Diagnostics.Debug.Assert (Driver.XcodeVersion.Major >= 7);

			// These flags choose which elements appear; for Xcode 7.2, xcode_7 is true and
			// xcode_7_3 false, so both PairedDevice and the pair SetPath are written.
			var xcode_7 = Driver.XcodeVersion.Major >= 7;
			var xcode_7_3 = Driver.XcodeVersion >= new Version (7, 3);
			var xcode_8_1 = Driver.XcodeVersion >= new Version (8, 1);

			// Dump the full environment
			try {
				// The dump is wrapped in a try so that a failure while printing diagnostics is
				// only reported and the XML file is still produced.
				if (Driver.Verbosity > 0) {
					var defaultSet = Services.GetDefaultDeviceSet ();
					Console.WriteLine ("SimDeviceSet");
					Console.WriteLine ("    DefaultSetPath: {0}", SimDeviceSet.DefaultSetPath);
					Console.WriteLine ("    DefaultSet:");
					Console.WriteLine ("        SetPath: {0}", defaultSet.SetPath);
					Console.WriteLine ("        Devices ({0}):", defaultSet.Devices.Length);
					foreach (var device in defaultSet.Devices)
						device.Dump (new string (' ', 12));
					Console.WriteLine ("        AvailableDevices ({0}):", defaultSet.AvailableDevices.Length);
					foreach (var device in defaultSet.AvailableDevices)
						device.Dump (new string (' ', 12));
					var devicesByUDID = defaultSet.DevicesByUDID;
					Console.WriteLine ("        DevicesByUDID ({0}):", devicesByUDID.Count);
					foreach (var key in devicesByUDID.Keys)
						Console.WriteLine ("            {0} = {1}", key, devicesByUDID [key]);

					var runtimes = Services.GetSupportedRuntimes ();
					Console.WriteLine ("SimRuntime");
					runtimes.Dump ("SupportedRuntimes", 4);
					// The static SimDeviceType tables are only dumped before Xcode 8.1, and the
					// by-name table only before Xcode 7.
					if (!xcode_8_1) {
						Console.WriteLine ("SimDeviceType");
						SimDeviceType.SupportedDeviceTypesByAlias.Dump ("SupportedDeviceTypesByAlias", 4);
						if (!xcode_7)
							SimDeviceType.SupportedDeviceTypesByName.Dump ("SupportedDeviceTypesByName", 4);
						SimDeviceType.SupportedDeviceTypesByIdentifier.Dump ("SupportedDeviceTypesByIdentifier", 4);
						var deviceTypes = SimDeviceType.SupportedDeviceTypes;
						deviceTypes.Dump ("SupportedDeviceTypes", 4);
						SimDeviceType.SupportedDevices.Dump ("SupportedDevices", 4);
					}
				}
			} catch (Exception ex) {
				Console.WriteLine ("Failed to dump data: {0}", ex);
			}

			var settings = new XmlWriterSettings ();
			settings.Indent = true;
			settings.Encoding = Encoding.UTF8;
			// Disposing the writer flushes the file; the two WriteEndElement calls after the
			// sections close Simulator and then MTouch, in that order.
			using (var writer = XmlWriter.Create (filename, settings)) {
				writer.WriteStartDocument ();
				writer.WriteStartElement ("MTouch");
				writer.WriteAttributeString ("Version", "0");
				writer.WriteAttributeString ("Revision", "0");
				writer.WriteElementString ("SdkRoot", Driver.DeveloperDirectory);
				writer.WriteStartElement ("Simulator");

				// runtimes
				writer.WriteStartElement ("SupportedRuntimes");
				var supportedRuntimes = Services.GetSupportedRuntimes ();
				// Counts and versions are formatted with the invariant culture so the XML does not
				// depend on the machine's locale.
				writer.WriteAttributeString ("Count", supportedRuntimes.Length.ToString (System.Globalization.CultureInfo.InvariantCulture));
				foreach (var runtime in supportedRuntimes) {
					writer.WriteStartElement ("SimRuntime");
					writer.WriteElementString ("Name", runtime.Name);
					writer.WriteElementString ("Identifier", runtime.Identifier);
					writer.WriteElementString ("Version", runtime.Version.ToString (System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteEndElement ();
				}
				writer.WriteEndElement ();

				// device types
				var supportedDeviceTypes = Services.GetSupportedDeviceTypes ();
				writer.WriteStartElement ("SupportedDeviceTypes");
				writer.WriteAttributeString ("Count", supportedDeviceTypes.Length.ToString (System.Globalization.CultureInfo.InvariantCulture));
				foreach (var deviceType in supportedDeviceTypes) {
					writer.WriteStartElement ("SimDeviceType");
					writer.WriteElementString ("Name", deviceType.Name);
					writer.WriteElementString ("Identifier", deviceType.Identifier);
					writer.WriteElementString ("ProductFamilyId", deviceType.ProductFamilyId.ToString ());
					writer.WriteElementString ("MinRuntimeVersion", deviceType.MinRuntimeVersion.ToString (System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteElementString ("MaxRuntimeVersion", deviceType.MaxRuntimeVersion.ToString (System.Globalization.CultureInfo.InvariantCulture));
					// bool.ToString yields "True"/"False"; lowering it gives "true"/"false", the
					// XML boolean spelling.
					writer.WriteElementString ("Supports64Bits", deviceType.Supports64Bits.ToString (System.Globalization.CultureInfo.InvariantCulture).ToLower ());
					writer.WriteEndElement ();
				}
				writer.WriteEndElement ();

				// available devices
				var defaultSet = Services.GetDefaultDeviceSet ();
				var availableDevices = defaultSet.AvailableDevices;
				writer.WriteStartElement ("AvailableDevices");
				writer.WriteAttributeString ("Count", availableDevices.Length.ToString (System.Globalization.CultureInfo.InvariantCulture));
				foreach (var device in availableDevices) {
					writer.WriteStartElement ("SimDevice");
					writer.WriteAttributeString ("UDID", device.UDID.AsString ());
					writer.WriteAttributeString ("Name", device.Name);
					writer.WriteElementString ("SimRuntime", device.SimRuntime.Identifier);
					writer.WriteElementString ("SimDeviceType", device.DeviceType.Identifier);
					writer.WriteElementString ("DataPath", device.DevicePath);
					writer.WriteElementString ("LogPath", device.LogPath);
					// PairedDevice is written only for Xcode 7.0 up to but excluding 7.3, as an
					// empty string when the device has no pair.
					if (xcode_7 && !xcode_7_3)
						writer.WriteElementString ("PairedDevice", device.PairedDevice == null ? "" : device.PairedDevice.UDID.AsString ());
					writer.WriteEndElement ();
				}
				writer.WriteEndElement ();

				// device pairs
				if (xcode_7) {
					// The pairs section exists only for Xcode 7 and later; a missing companion or
					// gizmo is written as an empty element.
					var pairs = defaultSet.AvailableDevicePairs;
					writer.WriteStartElement ("AvailableDevicePairs");
					writer.WriteAttributeString ("Count", pairs.Length.ToString (System.Globalization.CultureInfo.InvariantCulture));
					foreach (var pair in pairs) {
						writer.WriteStartElement ("SimDevicePair");
						writer.WriteAttributeString ("UDID", pair.UUID.AsString ());
						if (!xcode_7_3)
							writer.WriteElementString ("SetPath", pair.SetPath);
						writer.WriteElementString ("Companion", pair.Companion == null ? "" : pair.Companion.UDID.AsString ());
						writer.WriteElementString ("Gizmo", pair.Gizmo == null ? "" : pair.Gizmo.UDID.AsString ());
						writer.WriteEndElement ();
					}
					writer.WriteEndElement ();
				}

				writer.WriteEndElement ();
				writer.WriteEndElement ();
				writer.WriteEndDocument ();
			}
			Console.WriteLine ("Simulator configuration written to {0}", filename);
		}

		/// <summary>
		/// The device_type string is parsed as a spec; the device is looked up by UDID first and,
		/// when that finds nothing, by runtime and device type.
		/// </summary>
		public static async Task KillWatchAppAsync (string app_path, string device_type)
		{
			Initialize ();

			var bundle = new PlistBasedAppBundle (app_path);
			var spec = new SimulatorSpec (device_type);
			var defaultSet = Services.GetDefaultDeviceSet ();
			var device = defaultSet.Find (spec.Udid) ?? defaultSet.Find (spec.Runtime, spec.DeviceType);
			await Services.KillWatchAppAsync (device, bundle);
		}

		/// <summary>
		/// Devices are reused when FindDevice matches; otherwise one named "&lt;device type
		/// name&gt; - &lt;runtime name&gt;" is created. Creation reports completion through a
		/// callback, so the method blocks on an event for up to 30 seconds; a timeout is only
		/// logged, and the device set is searched again, throwing error 1212 if the device still is
		/// not there.
		/// </summary>
		static SimDevice FindOrCreateDevice (SimDeviceType devicetype, SimRuntime runtime)
		{
			var rv = FindDevice (devicetype, runtime);
			if (rv == null) {
				var name = devicetype.Name + " - " + runtime.Name;
				Driver.Log (1, "Creating new simulator device for runtime={0} and devicetype={1} with name: {2}", runtime.Identifier, devicetype.Identifier, name);
				var evt = new ManualResetEvent (false);
				Services.GetDefaultDeviceSet ().CreateDevice (devicetype, runtime, name, () => {
					evt.Set ();
				});
				if (!evt.WaitOne (TimeSpan.FromSeconds (30)))
					Driver.Log ("A simulator device was not created in 30 seconds. Please try a different simulator.");
				rv = FindDevice (devicetype, runtime);
				if (rv == null)
					throw ErrorHelper.CreateError (1212, MLResources.ML1212, devicetype, runtime);
			}
			return rv;
		}

		static SimDevice? FindDevice (string udid)
		{
			return Services.GetDefaultDeviceSet ().Find (udid);
		}

		/// <summary>
		/// Throws 1211 when the runtime is older than the device type's minimum. Among available
		/// devices matching both identifiers, the first match wins before Xcode 7; otherwise a
		/// device that is the gizmo or companion of a pair whose two sides are both available is
		/// returned at once. Example: matches A and B where only B is in such a pair gives B; with
		/// no paired match, the last match is returned, or null if none.
		/// </summary>
		static SimDevice? FindDevice (SimDeviceType devicetype, SimRuntime runtime)
		{
			// check that the runtime is allowed on that device type
			if (devicetype.MinRuntimeVersion > runtime.Version)
				throw ErrorHelper.CreateError (1211, MLResources.ML1211, runtime.VersionString, devicetype.Name);

			SimDevice? fallback_device = null;

			SimDevicePair []? device_pairs = null;
			var defaultSet = Services.GetDefaultDeviceSet ();
			if (Driver.XcodeVersion.Major >= 7)
				device_pairs = defaultSet.AvailableDevicePairs;

			foreach (var device in defaultSet.AvailableDevices) {
				if (device.SimRuntime.Identifier != runtime.Identifier)
					continue;
				if (device.DeviceType.Identifier != devicetype.Identifier)
					continue;
				if (device_pairs == null)
					return device;
				foreach (var pair in device_pairs) {
					if (!pair.Gizmo.Available)
						continue;
					if (!pair.Companion.Available)
						continue;
					if (pair.Gizmo.UDID.AsString () == device.UDID.AsString ())
						return device;
					if (pair.Companion.UDID.AsString () == device.UDID.AsString ())
						return device;
				}
				// Overwritten on each unpaired match, so the fallback is the last one seen.
				fallback_device = device;
			}

			return fallback_device;
		}

		/// <summary>
		/// A UDID that is not in the default device set raises error 1216 instead of returning
		/// null.
		/// </summary>
		static SimDevice SelectUdid (SimulatorSpec spec)
		{
			var device = FindDevice (spec.Udid);
			if (device == null)
				throw ErrorHelper.CreateError (1216, MLResources.ML1216, spec.Udid);
			return device;
		}

		/// <summary>
		/// Runtime and device type are matched by exact identifier in the supported lists, failing
		/// with 1206 or 1207, before a device is found or created for the pair.
		/// </summary>
		static SimDevice SelectDevice (SimulatorSpec spec)
		{
			SimRuntime? runtime = null;
			foreach (var r in Services.GetSupportedRuntimes ()) {
				if (r.Identifier == spec.Runtime) {
					runtime = r;
					break;
				}
			}
			if (runtime == null)
				throw ErrorHelper.CreateError (1206, MLResources.ML1206, spec.Runtime);
			SimDeviceType? devicetype = null;
			foreach (var t in Services.GetSupportedDeviceTypes ()) {
				if (t.Identifier == spec.DeviceType) {
					devicetype = t;
					break;
				}
			}
			if (devicetype == null)
				throw ErrorHelper.CreateError (1207, MLResources.ML1207, spec.DeviceType);
			return FindOrCreateDevice (devicetype, runtime);
		}

		/// <summary>
		/// Version-1 specifications name the device type by display name rather than identifier and
		/// give an optional SDK version that picks the runtime.
		/// </summary>
		static SimDevice SelectCompatibleDevice (SimulatorSpec spec)
		{
			SimDeviceType? devicetype = null;
			SimRuntime? runtime = null;

			var supportedDeviceTypes = Services.GetSupportedDeviceTypes ();
			foreach (var dt in supportedDeviceTypes) {
				if (dt.Name == spec.DeviceName) {
					devicetype = dt;
					break;
				}
			}
			if (devicetype == null)
				throw ErrorHelper.CreateError (1207, MLResources.ML1207, spec.DeviceName);

			// The first runtime whose VersionString equals the SDK version or whose Name equals
			// "iOS " plus it wins; SDK "13.0" matches VersionString "13.0" or Name "iOS 13.0".
			if (!string.IsNullOrEmpty (spec.SDKVersion)) {
				// look up the runtime with the exact version first
				var runtime_name = "iOS " + spec.SDKVersion;
				foreach (var rt in Services.GetSupportedRuntimes ()) {
					if (rt.VersionString == spec.SDKVersion || rt.Name == runtime_name) {
						runtime = rt;
						break;
					}
				}
				if (runtime == null)
					throw ErrorHelper.CreateError (1206, MLResources.ML1206, spec.SDKVersion);
			} else {
				// Without an SDK version the highest runtime Version is chosen; the strict
				// comparison keeps the earlier runtime when two versions are equal, and an empty
				// list gives error 1220.
				foreach (var rt in Services.GetSupportedRuntimes ()) {
					if (runtime == null) {
						runtime = rt;
					} else if (runtime.Version < rt.Version) {
						runtime = rt;
					}
				}
				if (runtime == null)
					throw ErrorHelper.CreateError (1220, MLResources.ML1220, devicetype.Name);
			}

			var rv = FindOrCreateDevice (devicetype, runtime);
			if (Driver.Verbosity > 0) {
				Console.WriteLine ("Using the specification '{0}' and SDK '{1}' the following was selected:", spec.Specification, spec.SDKVersion);
				Console.WriteLine ("   Runtime: {0}", rv.SimRuntime.Identifier);
				Console.WriteLine ("   DeviceType: {0}", rv.DeviceType.Identifier);
			}
			return rv;
		}

		/// <summary>
		/// The spec format version picks the strategy: 1 uses names and SDK version, 2 uses the
		/// UDID when one is given or else runtime and device type identifiers, and any other value
		/// raises error 54.
		/// </summary>
		public static SimDevice FindDevice (SimulatorSpec spec)
		{
			if (spec.Version == 1) {
				return SelectCompatibleDevice (spec);
			} else if (spec.Version == 2) {
				if (string.IsNullOrEmpty (spec.Udid)) {
					return SelectDevice (spec);
				} else {
					return SelectUdid (spec);
				}
			} else {
				throw ErrorHelper.CreateError (54, MLResources.ML0054, Driver.XcodeVersion.ToString (), spec.Specification);
			}
		}

		/// <summary>
		/// Returns the directory name relative to appPath: ".monotouch-64" only when 64-bit is
		/// supported and it exists, else ".monotouch-32" if present, else null; a 64-bit device
		/// with only .monotouch-32 gets ".monotouch-32".
		/// </summary>
		static string? GetTargetDirectory (bool sixty_four_bits, string appPath)
		{
			if (sixty_four_bits && Directory.Exists (Path.Combine (appPath, ".monotouch-64")))
				return ".monotouch-64";
			if (Directory.Exists (Path.Combine (appPath, ".monotouch-32")))
				return ".monotouch-32";
			return null;
		}

		static void Ensure64bitApp (SimDevice device, AppBundle app_bundle)
		{
			// Each slice of the executable is checked; one x86_64, ARM64 or ARM64e slice is
			// enough, otherwise error 117 names the device.
			var macho = MachO.Read (app_bundle.ExecutablePath);
			foreach (var mf in macho) {
				if (mf.Architecture == MachO.Architectures.x86_64)
					return;
				if (mf.Architecture == MachO.Architectures.ARM64)
					return;
				if (mf.Architecture == MachO.Architectures.ARM64e)
					return;
			}

			throw ErrorHelper.CreateError (117, MLResources.ML0117, device.Name);
		}

		/// <summary>
		/// The chosen architecture directory is merged into the bundle root, then the same is done
		/// inside each PlugIns subdirectory; devices without 32-bit support additionally require a
		/// 64-bit slice in the main executable.
		/// </summary>
		static void SelectAppArchitecture (SimDevice device, AppBundle app_bundle)
		{
			var supports_64bit = device.DeviceType.Supports64Bits;
			var appPath = app_bundle.BundlePath;
			var targetDir = GetTargetDirectory (supports_64bit, appPath);
			var executable = app_bundle.InfoPList.CFBundleExecutable;

			if (targetDir != null)
				CopyToApp (Path.Combine (appPath, targetDir), app_bundle.BundlePath, executable);

			var pluginsPath = Path.Combine (appPath, "PlugIns");
			if (Directory.Exists (pluginsPath)) {
				foreach (var dir in Directory.GetDirectories (pluginsPath)) {
					targetDir = GetTargetDirectory (supports_64bit, dir);
					if (targetDir != null)
						CopyToApp (Path.Combine (dir, targetDir), dir, executable);
				}
			}

			if (!device.Supports32Bits)
				Ensure64bitApp (device, app_bundle);
		}

		/// <summary>
		/// Files whose target path equals executable_path are copied over any existing file; all
		/// others go through Driver.CopyAssembly. Subdirectories recurse, so relative layout under
		/// sourcedirectory is reproduced under targetdirectory.
		/// </summary>
		static void CopyToApp (string sourcedirectory, string targetdirectory, string? executable_path)
		{
			Driver.Log (1, "Copying in {0}", sourcedirectory);

			foreach (var file in Directory.GetFiles (sourcedirectory)) {
				var target = Path.Combine (targetdirectory, Path.GetFileName (file));
				if (target == executable_path) {
					File.Copy (file, target, true);
				} else {
					Driver.CopyAssembly (file, Path.Combine (targetdirectory, Path.GetFileName (file)), targetdirectory);
				}
			}

			foreach (var dir in Directory.GetDirectories (sourcedirectory))
				CopyToApp (dir, Path.Combine (targetdirectory, Path.GetFileName (dir)), executable_path);
		}

		public static Task InstallAsync (SimulatorInstallConfig config)
		{
			Initialize ();

			// Watch apps are staged for the watch device's architecture, other apps for the main
			// device.
			SelectAppArchitecture (config.AppBundle.IsWatchOSApp ? config.WatchDevice : config.Device, config.AppBundle);

			return Services.InstallApplicationInSimulatorAsync (config);
		}

		public static async Task LaunchAsync (SimulatorLaunchConfig config)
		{
			Initialize ();

			// Handlers are attached before the launch is started; once the process is up, stdin
			// lines decide whether it keeps running.
			config.Launched += (sender, ea) => {
				LineReader.Start ((line) => {
					switch (line) {
					// Returning true keeps the reader loop going after a background fetch request
					// for the launched pid.
					case "background-fetch":
						Services.SendBackgroundFetchRequestAsync (config.Device, ea.Pid);
						return true;
					}

					// Any other line ends the session: with a watch device, the watch app is
					// killed on the run loop before the pid gets SIGKILL; returning false stops
					// reading.
					if (config.WatchDevice != null) {
						Driver.InvokeOnRunLoop (async () => {
							await Services.KillWatchAppAsync (config.Device, config.AppBundle);
							kill (ea.Pid, 9);
						});
					} else {
						kill (ea.Pid, 9);
					}

					return false;
				});
			};

			// When the app exits on its own, the stdin reader thread is aborted.
			config.Exited += (sender, ea) => LineReader.Stop ();

			// Staging is skipped when installation is skipped, and applies to the container bundle
			// rather than the launched bundle itself.
			if (!config.DontInstall)
				SelectAppArchitecture (config.Device, config.AppBundle.ContainerBundle);

			await Services.LaunchApplicationInSimulatorAsync (config);
		}
	}

	/// <summary>
	/// Thread and callback are held in static fields, so only the most recent Start is tracked and
	/// a later Start replaces both references.
	/// </summary>
	static class LineReader {
		static Thread? readline_thread = null;
		static Func<string, bool>? callback;

		public static void Start (Func<string, bool> callback)
		{
			LineReader.callback = callback;
			readline_thread = new Thread (WaitForAbort);
			// A background thread does not keep the process alive while it is blocked on ReadLine.
			readline_thread.IsBackground = true;
			readline_thread.Start ();
		}

		/// <summary>
		/// Null until first queried, then caches the isatty result for the rest of the process.
		/// </summary>
		static bool? has_terminal;

		// http://stackoverflow.com/questions/3453721/how-to-check-if-a-controlling-terminal-exists
		[DllImport ("/usr/lib/libc.dylib")]
		extern static int isatty (int filedes);

		static bool HasControllingTerminal {
			get {
				if (!has_terminal.HasValue)
					has_terminal = isatty (2 /* stderr */) != 0;
				return has_terminal.Value;
			}
		}

		static void WaitForAbort (object context)
		{
			// The autorelease pool covers native objects released on this thread for the whole
			// loop.
			using (var pool = new NSAutoreleasePool ()) {
				if (HasControllingTerminal)
					Console.WriteLine ("Press enter to terminate the application");
				if (HasControllingTerminal)
					Console.Write (">");
				string line;
				// The loop ends at end of input, when ReadLine returns null, or when the callback
				// returns false.
				while ((line = Console.ReadLine ()) != null) {
					if (!callback!(line))
						break;
					if (HasControllingTerminal)
						Console.Write (">");
				}
			}
		}

		/// <summary>
		/// Ends the reader by aborting its thread; it does nothing if Start was never called.
		/// </summary>
		public static void Stop ()
		{
			try {
				if (readline_thread != null)
					readline_thread.Abort ();
			} catch {
				// Thread.Abort might throw
			}
		}
	}
}
