/*
 * Static entry points drive app and device work for the launcher: installing, uninstalling,
 * launching and killing apps, listing apps and devices, fetching crash reports and opening TCP
 * tunnels. Many of them first call Initialize to configure Services from Driver settings, then
 * resolve a device by name and do the work inside a device session. Unexpected exceptions are
 * wrapped in numbered errors through ErrorHelper, while LauncherException and HostingException
 * usually pass through unchanged. A launch first tries the native device path, which hooks
 * Launched and Exited events and waits on a TaskCompletionSource; after a HostingException it
 * falls back to launching through Installer's debug server. Device listing inspects each device
 * concurrently, and the output is serialized through one shared lock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

using Xamarin.Bundler;
using Xamarin.Hosting;
using Xamarin.Installation;
using Xamarin.Localization.Mlaunch;
using Xamarin.Utils;

namespace Xamarin.Launcher {
	public static class DevController {
		/// <summary>
		/// Sets Services' verbosity from Driver and then initializes Services with the developer
		/// directory in interactive mode; the public entry points that need Services call this
		/// first.
		/// </summary>
		public static void Initialize ()
		{
			Services.Verbosity = Driver.Verbosity;
			Services.Initialize (Driver.DeveloperDirectory, interactive: true);
		}

		/// <summary>
		/// Services must be initialized before the device log for device_name can be streamed to
		/// the console.
		/// </summary>
		public static void ShowLog (string device_name)
		{
			Initialize ();
			Logger.LogToConsole (device_name);
		}

		/// <summary>
		/// Produces a fragment to splice into error text after a word, e.g. "iPad" gives " 'iPad'"
		/// while null or "" gives "", so the message still reads naturally when no device was
		/// named.
		/// </summary>
		static string FormatDeviceNameForErrorMessage (string device_name)
		{
			return string.IsNullOrEmpty (device_name) ? string.Empty : " '" + device_name + "'";
		}

		/// <summary>
		/// Device discovery, the session and the uninstall all sit inside the try, so any failure,
		/// including not finding the device, surfaces as error 1033 with the bundle id and the
		/// original message.
		/// </summary>
		public static async Task UninstallApplicationAsync (string device_name, string device_type, string bundle_id)
		{
			try {
				var device = await DeviceDiscovery.FindDeviceAsync (device_name);
				// The install proxy is created and used only inside the device session, and
				// progress is reported through the installer's shared callback.
				device.ExecuteWithSession (() => {
					var proxy = new InstallationProxyService (device);
					Driver.Log ("Uninstalling application '{0}' from '{1}'", bundle_id, device.Name);
					proxy.UninstallBundleId (bundle_id, Installer.InstallProgressCallback);
					Driver.Log ("Application '{0}' uninstalled from '{1}'", bundle_id, device.Name);
				});
			} catch (Exception e) {
				throw ErrorHelper.CreateError (1033, e, MLResources.ML1033, bundle_id, FormatDeviceNameForErrorMessage (device_name), e.Message);
			}
		}

		/// <summary>
		/// The directory check is outside the try, so the 1001 error reaches the caller directly
		/// and is not rewrapped as 1006.
		/// </summary>
		public static async Task InstallApplicationAsync (string device_name, string device_type, string app_path)
		{
			if (!Directory.Exists (app_path))
				throw ErrorHelper.CreateError (1001, MLResources.ML1001, app_path);
			
			try {
				Initialize ();

				// device_type is a comma list parsed into flags, e.g. "ios,watchos" gives
				// iOSDevice|WatchOSDevice. "all" replaces whatever was gathered so far, but later
				// entries still OR in more bits. Any other word throws 1028.
				var targets = InstallTarget.None;
				if (!string.IsNullOrEmpty (device_type)) {
					var types = device_type.Split (new char [] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (var type in types) {
						switch (type) {
						case "watchos":
							targets |= InstallTarget.WatchOSDevice;
							break;
						case "ios":
							targets |= InstallTarget.iOSDevice;
							break;
						case "all":
							targets = InstallTarget.All;
							break;
						default:
							throw ErrorHelper.CreateError (1028, MLResources.ML1028, type);
						}
					}
				}
				// An empty or null device_type, or one made only of commas, leaves no flags set,
				// so installing falls back to the iOS device alone.
				if (targets == InstallTarget.None) {
					targets = InstallTarget.iOSDevice;
				}

				// Only the Bundle2 upload mode uses the parsed target flags; the other mode hands
				// the device name and path to Installer, and the flags are not used.
				if (Installer.UploadMode == Installer.UploadModes.Bundle2) {
					var realDevice = await DeviceDiscovery.FindDeviceAsync (device_name);
					await InstallApplicationBundleAsync (realDevice, app_path, targets);
				} else {
					await Installer.InstallApplicationAsync (device_name, app_path);
				}
			} catch (LauncherException) {
				throw;
			} catch (HostingException) {
				throw;
			} catch (Exception e) {
				throw ErrorHelper.CreateError (1006, e, MLResources.ML1006, app_path, FormatDeviceNameForErrorMessage (device_name), e.Message);
			}
		}

		/// <summary>
		/// The shadow directory is computed once from the app path and shared by the iOS and
		/// watchOS installs. Each install runs inside the session of its own device.
		/// </summary>
		static async Task InstallApplicationBundleAsync (RealDevice d, string app_path, InstallTarget targets)
		{
			ObjCRuntime.Runtime.RegisterAssembly (typeof (Foundation.NSObject).Assembly); // make sure I'm registered.
			
			var bundle = new PlistBasedAppBundle (app_path);
			var shadow_directory = InstallationProxyService.GetShadowDirectory (app_path);

			// The iOS install runs only when the iOS flag is set and the bundle is not itself a
			// watch app; a watch app bundle is installed only through the watchOS branch.
			if ((targets & InstallTarget.iOSDevice) == InstallTarget.iOSDevice && !bundle.IsWatchOSApp) {
				var iOSBundle = bundle;
				d.ExecuteWithSession (() => InstallApplicationBundle (d, iOSBundle, shadow_directory));
			}

			if ((targets & InstallTarget.WatchOSDevice) == InstallTarget.WatchOSDevice) {
				// A standalone watch app is installed as is; otherwise the watch app embedded in
				// the iOS bundle is used.
				var watchosBundle = bundle.IsWatchOSApp ? bundle : bundle.WatchOSAppBundle;
				// A missing watch app or a missing paired watch device only logs and returns, so a
				// watchOS install request can finish without installing anything and without
				// raising an error.
				if (watchosBundle == null) {
					Driver.Log (1, "There are no WatchOS apps to install in the app bundle.");
					return;
				}
				var watchDevice = await d.LookupWatchDeviceAsync ();
				if (watchDevice == null) {
					Driver.Log (1, "Could not find any WatchOS devices to install the WatchOS app on. Most likely the device {0} does not have a paired watch.", d.Name);
					return;
				}

				Driver.Log (1, "Installing the WatchOS app {0} on the device '{1}'", watchosBundle.InfoPList.CFBundleIdentifier, watchDevice.Name);
				watchDevice.ExecuteWithSession (() => InstallApplicationBundle (watchDevice, watchosBundle, shadow_directory));
			}
		}

		/// <summary>
		/// A failed provisioning-profile check throws before the proxy is created, so nothing is
		/// sent to the device.
		/// </summary>
		static void InstallApplicationBundle (RealDevice d, AppBundle bundle, string shadow_directory = null)
		{
			d.ValidateProvisioningProfile (bundle);

			var proxy = new InstallationProxyService (d);
			Driver.Log ("Installing application bundle '{0}' on '{1}'", bundle.InfoPList.CFBundleIdentifier, d.Name);
			proxy.InstallApplicationBundle (bundle.BundlePath, bundle.BundleIdentifier, Installer.InstallProgressCallback, shadow_directory);
			Driver.Log ("Application bundle '{0}' installed on '{1}'", bundle.InfoPList.CFBundleIdentifier, d.Name);
		}

		/// <summary>
		/// Parses the bundle from app_path, warns when the executable exceeds 512 MiB, then
		/// launches natively. On a HostingException it retries through the debug server, except for
		/// watch apps, whose failure is rethrown as is.
		/// </summary>
		public static async Task LaunchDeviceBundleAsync (string app_path, DeviceLaunchConfig config)
		{
			try {
				config.AppBundle = new PlistBasedAppBundle (app_path);
				var executable_size = new FileInfo (config.AppBundle.ExecutablePath).Length;
				// The warning reports whole mebibytes by integer division, e.g. 629,145,600 bytes
				// gives 600.
				if (executable_size > 512 * 1024 * 1024)
					ErrorHelper.Warning (1032, MLResources.ML1032, executable_size / 1024 / 1024);
				await LaunchBundleOnDevice (config);
			} catch (LauncherException) {
				throw;
			} catch (HostingException he) {
				if (config.AppBundle.IsWatchOSApp)
					throw;
				
				ErrorHelper.Warning (1043, he, MLResources.ML1043);
				// A nested try is needed because an exception thrown inside a catch block is not
				// caught by the sibling catch clauses; fallback failures other than
				// HostingException become error 1007.
				try {
					await LaunchDeviceUsingDebugServer (config.AppBundle.BundleIdentifier, config);
				} catch (HostingException) {
					throw;
				} catch (Exception e) {
					throw ErrorHelper.CreateError (1007, e, MLResources.ML1007, app_path, FormatDeviceNameForErrorMessage (config.Device.Name), e.Message);
				}
			} catch (Exception e) {
				throw ErrorHelper.CreateError (1007, e, MLResources.ML1007, app_path, FormatDeviceNameForErrorMessage (config.Device.Name), e.Message);
			}
		}

		/// <summary>
		/// Same flow as LaunchDeviceBundleAsync, but starting from an already installed bundle id,
		/// with no executable size check and no watch-app exception to the fallback.
		/// </summary>
		public static async Task LaunchDeviceBundleIdAsync (string bundle_id, DeviceLaunchConfig config)
		{
			try {
				await LaunchBundleIdOnDevice (bundle_id, config);
			} catch (LauncherException) {
				throw;
			} catch (HostingException he) {
				ErrorHelper.Warning (1043, he, MLResources.ML1043);
				try {
					await LaunchDeviceUsingDebugServer (bundle_id, config);
				} catch (HostingException) {
					throw;
				} catch (Exception e) {
					throw ErrorHelper.CreateError (1007, e, MLResources.ML1007, bundle_id, FormatDeviceNameForErrorMessage (config.Device.Name), e.Message);
				}
			} catch (Exception e) {
				throw ErrorHelper.CreateError (1007, e, MLResources.ML1007, bundle_id, FormatDeviceNameForErrorMessage (config.Device.Name), e.Message);
			}
		}

		/// <summary>
		/// Installer launches by device name and gives no process id, so launch is reported with
		/// pid 0.
		/// </summary>
		static async Task LaunchDeviceUsingDebugServer (string bundle_id, DeviceLaunchConfig config)
		{
			await Installer.LaunchApplicationAsync (config.Device.Name, bundle_id, config.Arguments);
			config.OnLaunched (bundle_id, 0);
			// This path cannot observe the app's exit, so when the caller wants to wait it warns
			// 1111 and reports exit right away with null.
			if (config.WaitForExit) {
				// At least print an error - we can't possibly have implemented this.
				ErrorHelper.Warning (1111, MLResources.ML1111);
				config.OnExited (null);
			}
		}

		/// <summary>
		/// Returns false (callers continue on the normal path) for non-iOS devices and for iOS 8 or
		/// later. Below iOS 6 with Xcode 7 or newer it throws 1027. Otherwise it launches through
		/// Installer on the run loop and completes with true or faults. E.g. iOS 7.1 takes the old
		/// path, and iOS 5.1 with Xcode 7.2 throws.
		/// </summary>
		static Task<bool> LaunchOnOldDeviceAsync (RealDevice device, string bundleId, List<string> arguments)
		{
			if (!device.IsIOS)
				return Task.FromResult (false);

			if (device.ProductVersion.Major >= 8)
				return Task.FromResult (false);

			if (device.ProductVersion.Major < 6 && Driver.XcodeVersion.Major >= 7)
				throw ErrorHelper.CreateError (1027, MLResources.ML1027, device.ProductVersionAsString);

			Driver.Log (2, "Using old-style gdbserver to launch the application since the device '{0}' has an old iOS version ({1}).", device.Name, device.ProductVersionAsString);
			var tcs = new TaskCompletionSource<bool> ();
			// The launch is blocked on with Wait inside the run-loop callback, and its outcome is
			// moved into the TaskCompletionSource, so the returned task reflects success or the
			// failing exception.
			Driver.InvokeOnRunLoop (() => {
				try {
					Installer.LaunchApplicationAsync (device.Name, bundleId, arguments).Wait ();
					tcs.SetResult (true);
				} catch (Exception ex) {
					tcs.SetException (ex);
				}
			});
			return tcs.Task;
		}

		/// <summary>
		/// True when either marker file exists in the user's home directory; the files' contents
		/// are never read.
		/// </summary>
		static bool LaunchWithNativeDebugger {
			get {
				// Do we have a file with fruitstrap?
				var userhome = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
				var fruitstrapPath = Path.Combine (userhome, ".mtouch-launch-with-fruitstrap") ;
				if (File.Exists (fruitstrapPath))
					return true;

				// Or lldb.
				var lldbPath = Path.Combine (userhome, ".mtouch-launch-with-lldb");
				if (File.Exists (lldbPath))
					return true;
				
				return false;
			}
		}

		/// <summary>
		/// Mutates the caller's config so that a marker file forces waiting for a native debugger,
		/// then runs the launch on the thread pool. The returned task completes once the app
		/// reports Launched, not when it exits.
		/// </summary>
		static Task LaunchBundleIdOnDevice (string bundleId, DeviceLaunchConfig config)
		{
			config.WaitForNativeDebugger |= LaunchWithNativeDebugger;

			return Task.Run (async () => {
				// Any debugger option implies waiting for exit, so a line of console input can
				// kill the app and report the exit.
				var wait_for_exit = config.WaitForExit || config.WaitForNativeDebugger || config.AttachNativeDebugger;
				var wait_for_unlock = config.WaitForUnlock;
				var wait_for_native_debugger = config.WaitForNativeDebugger;
				var provide_assets_path = config.AssetsPath;
				var arguments = config.Arguments;
				var environment = config.Environment;

				var launched = new TaskCompletionSource<bool> ();
				DeviceApplication app = null;
				var device = config.Device;

				// Old iOS versions are launched completely by LaunchOnOldDeviceAsync, so none of
				// the steps below run for them.
				if (await LaunchOnOldDeviceAsync (device, bundleId, arguments))
					return; // old devices

				// The developer disk image is mounted before the app is looked up and launched.
				await device.MountDeveloperDiskImageAsync ();

				app = await device.FindApplicationAsync (bundleId);

				// Either blocks until the device is unlocked or fails at once with 1031 when it is
				// locked.
				if (wait_for_unlock) {
					await device.WaitForUnlockedAsync ();
				} else if (!await device.IsUnlockedAsync ()) {
					throw ErrorHelper.CreateError (1031, MLResources.ML1031_A, app.BundleIdentifier, device.Name);
				}

				// Both handlers are attached before Launch is called, so the Launched event cannot
				// fire before anyone listens and leave the awaited task pending.
				app.Launched += (sender, ea) => {
					Driver.Log ("Launched application '{0}' on '{1}' with pid {2}", bundleId, device.Name, ea.Pid);

					if (wait_for_exit) {
						// When console input arrives, the app is killed and exit is reported to
						// the caller; the callback returns false.
						LineReader.Start ((v) => {
							if (app != null)
								app.Kill ();
							config.OnExited (null);
							return false;
						});
					}

					launched.SetResult (true);
				};

				app.Exited += (sender, ea) => {
					Driver.Log ("Application '{0}' terminated.", bundleId);

					// Stops the console reader started at launch so it no longer waits for input
					// after the app has gone.
					if (wait_for_exit)
						LineReader.Stop ();

					config.OnExited (null);
				};

				// The assets provider is started before the app launches when an assets path is
				// given.
				if (!string.IsNullOrEmpty (provide_assets_path))
					await app.LaunchAssetsProviderAsync (provide_assets_path);

				app.Launch (arguments?.ToArray (), environment, true, wait_for_native_debugger, null);
				// Completed by the Launched handler; a launch failure that never raises Launched
				// leaves this await pending.
				await launched.Task;
			});
		}

		/// <summary>
		/// Launches the parsed bundle on config.Device, taking a watch-specific route for watch
		/// apps. Watch apps always wait for exit, and the task completes once a launch with a
		/// positive pid is reported.
		/// </summary>
		static Task LaunchBundleOnDevice (DeviceLaunchConfig config)
		{
			config.WaitForNativeDebugger |= LaunchWithNativeDebugger;

			return Task.Run (async () => {
				var wait_for_exit = config.WaitForExit || config.WaitForNativeDebugger || config.AttachNativeDebugger || config.AppBundle.IsWatchOSApp;
				var wait_for_unlock = config.WaitForUnlock;
				var wait_for_native_debugger = config.WaitForNativeDebugger;
				var arguments = config.Arguments;
				var environment = config.Environment;
				var provide_assets_path = config.AssetsPath;

				var launched = new TaskCompletionSource<bool> ();

				var bundle = config.AppBundle;
				var device = config.Device;
				if (await LaunchOnOldDeviceAsync (device, bundle.BundleIdentifier, arguments))
					return; // old devices

				// For a watch app the disk image is mounted on the container device first and then
				// on the watch device itself.
				if (bundle.IsWatchOSApp) {
					var watchDevice = await device.LookupContainerDeviceAsync ();
					await watchDevice.MountDeveloperDiskImageAsync ();
				}
				await device.MountDeveloperDiskImageAsync ();

				// Watch launches are observed through config's events rather than through an
				// application object.
				if (bundle.IsWatchOSApp) {
					config.Launched += (sender, ea) => {
						// A pid of zero or less is only logged and does not complete the launched
						// task, so the await below waits for a report with a positive pid.
						if (ea.Pid <= 0) {
							Driver.Log ("Launched watch application '{0}' on '{1}' with pid {2}", bundle.BundleIdentifier, config.WatchDevice.Name, ea.Pid);
						} else {
							Driver.Log ("Launched watch application '{0}' on '{1}' with pid {2}", bundle.BundleIdentifier, config.WatchDevice.Name, ea.Pid);

							if (wait_for_exit) {
								LineReader.Start ((v) => {
									// Killing the watch app is asynchronous and is dispatched to
									// the run loop, and exit is reported only after the kill
									// finishes.
									Driver.InvokeOnRunLoop (async () => {
										await Services.KillWatchAppAsync (device, bundle);
										config.OnExited (null);
									});
									return false;
								});
							}

							launched.TrySetResult (true);
						}
					};

					// Unlike the iOS branch, this handler does not call OnExited itself; it only
					// stops the console reader.
					config.Exited += (sender, ea) => {
						Driver.Log ("Watch application '{0}' terminated.", bundle.BundleIdentifier);

						if (wait_for_exit)
							LineReader.Stop ();
					};
					await Services.LaunchWatchApplicationOnDeviceAsync (config);
				} else {
					// Only the non-watch branch checks the device lock state; the watch path skips
					// it.
					if (wait_for_unlock) {
						await device.WaitForUnlockedAsync ();
					} else if (!await device.IsUnlockedAsync ()) {
						throw ErrorHelper.CreateError (1031, MLResources.ML1031_A, bundle.BundleIdentifier, device.Name);
					}

					var app = await device.FindApplicationAsync (bundle.BundleIdentifier);
					app.Launched += (sender, ea) => {
						Driver.Log ("Launched application '{0}' on '{1}' with pid {2}", bundle.BundleIdentifier, device.Name, ea.Pid);

						if (wait_for_exit) {
							LineReader.Start ((v) => {
								if (app != null)
									app.Kill ();
								config.OnExited (null);
								return false;
							});
						}

						// TrySetResult tolerates a second Launched event without throwing.
						launched.TrySetResult (true);
					};

					app.Exited += (sender, ea) => {
						Driver.Log ("Application '{0}' terminated.", bundle.BundleIdentifier);

						if (wait_for_exit)
							LineReader.Stop ();

						config.OnExited (null);
					};

					if (!string.IsNullOrEmpty (provide_assets_path))
						await app.LaunchAssetsProviderAsync (provide_assets_path);

					// Unlike the bundle-id path, the parsed bundle is passed along to Launch.
					app.Launch (arguments?.ToArray (), environment, true, wait_for_native_debugger, bundle);
				}
				await launched.Task;
			});
		}

		/// <summary>
		/// Installer performs the kill by device name; any failure becomes error 1005 with the
		/// bundle id and device.
		/// </summary>
		public static async Task KillApplicationAsync (string device_name, string bundle_id)
		{
			Initialize ();

			try {
				await Installer.KillApplicationAsync (device_name, bundle_id);
			} catch (Exception e) {
				throw ErrorHelper.CreateError (1005, e, MLResources.ML1005, bundle_id, FormatDeviceNameForErrorMessage (device_name), e.Message);
			}
		}

		/// <summary>
		/// No wrapping here, so discovery or kill failures reach the caller unchanged.
		/// </summary>
		public static async Task KillWatchAppAsync (string device_name, AppBundle bundle)
		{
			Initialize ();

			var device = await DeviceDiscovery.FindDeviceAsync (device_name);

			await Services.KillWatchAppAsync (device, bundle);
		}

		/// <summary>
		/// Any failure is wrapped as error 1012 naming the device.
		/// </summary>
		public static async Task ListApplicationsAsync (string device_name)
		{
			try {
				await Installer.ListApplicationsAsync (device_name);
			} catch (Exception e) {
				throw ErrorHelper.CreateError (1012, e, MLResources.ML1012, FormatDeviceNameForErrorMessage (device_name), e.Message);
			}
		}

		/// <summary>
		/// Writes the XML prologue before enumerating, runs one task per discovered device, waits
		/// for all of them, then closes the document. In text mode writer and stream stay null and
		/// are never touched.
		/// </summary>
		public static async Task ListDevicesAsync (OutputFormat format, string output_file, bool list_extra_data)
		{
			Initialize ();

			XmlWriter writer = null;
			Stream stream = null;
			// One lock guards the whole output block of each device, so concurrent device tasks
			// never interleave their XML elements or console lines.
			var lock_obj = new object ();
			var tasks = new List<Task> ();

			if (format == OutputFormat.Xml) {
				var settings = new XmlWriterSettings {
					Indent = true,
					Encoding = Encoding.UTF8
				};
				if (!string.IsNullOrEmpty (output_file)) {
					stream = File.Create (output_file);
				} else {
					stream = Console.OpenStandardOutput ();
				}
				writer = XmlWriter.Create (stream, settings);
				writer.WriteStartDocument ();
				writer.WriteStartElement ("MTouch");
				writer.WriteAttributeString ("Version", "0");
				writer.WriteAttributeString ("Revision", "0");
				writer.WriteElementString ("SdkRoot", Driver.DeveloperDirectory);
			}

			DeviceDiscovery.IncludeWirelessDevices = !Driver.ExcludeWirelessDevices;
			// The discovery timeout is Driver.Timeout when set; otherwise it is 2 s when wireless
			// devices are excluded and 20 s when they are included.
			await DeviceDiscovery.EnumerateDevicesAsync (Driver.Timeout ?? (Driver.ExcludeWirelessDevices ? TimeSpan.FromSeconds (2) : TimeSpan.FromSeconds (20)), (RealDevice dev) => {
				// StartNew with an async lambda returns a Task<Task>; Unwrap yields a task that
				// ends when PrintDeviceInfoAsync ends, so WaitAll does not return at the lambda's
				// first await.
				var t = Task.Factory.StartNew (async () => {
					await PrintDeviceInfoAsync (lock_obj, dev, list_extra_data, format, writer);
				}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

				// The list is locked because discovery callbacks may add tasks while others run.
				lock (tasks)
					tasks.Add (t.Unwrap ());

				return Task.CompletedTask;
			});

			// Blocks the calling thread until every device has been printed, so the XML closing
			// tags are written after all Device elements.
			Task.WaitAll (tasks.ToArray ());

			if (format == OutputFormat.Xml) {
				writer.WriteEndElement ();
				writer.WriteEndDocument ();
				writer.Flush ();
				stream.Dispose ();
			}
		}

		/// <summary>
		/// Starts a device session to read detailed properties; if starting fails with
		/// MobileDeviceException it logs and prints only the fields available without a session.
		/// </summary>
		static async Task PrintDeviceInfoAsync (object lock_obj, RealDevice dev, bool list_extra_data, OutputFormat format, XmlWriter writer)
		{
			bool sessionStarted = false;

			try {
				dev.StartSession ();
				sessionStarted = true;
			} catch (MobileDeviceException mde) {
				Driver.Log (1, "Failed to start session on " + dev.Name + ": " + mde.Message);
			}

			string
				activationState = null,
				bluetoothAddress = null,
				buildVersion = null,
				cpuArchitecture = null,
				companionIdentifier = dev.CompanionIdentifier,
				developerStatus = null,
				deviceClass = dev.DeviceClass,
				deviceColor = null,
				deviceEnclosureColor = null,
				deviceIdentifier = dev.DeviceIdentifier,
				devToolsAvailable = null,
				hardwareModel = null,
				internationalMobileEquipmentIdentity = null,
				modelNumber = null,
				name = dev.Name,
				productType = null,
				productVersion = null,
				serialNumber = null,
				udid = dev.UUID,
				wifiAddress = null;
			var interfaceType = dev.InterfaceType;
			var is_paired = dev.IsPaired;
			var is_valid = dev.IsValid;
			ulong? amountDataAvailable = null,
				totalDataCapacity = null;
			int? batteryCurrentCapacity = null;
			long? chipID = null,
				productionSOC = null,
				uniqueChipID = null;
			bool? enableWifiDebugging = null,
				passwordProtected = null,
				watchCompanionCapability = null;
			string [] wirelessHosts = null;
			bool? is_locked = null;
			// The lock state is queried only when extra data is requested, and never for devices
			// whose class is "Watch"; otherwise IsLocked stays null.
			if (list_extra_data && deviceClass != "Watch")
				is_locked = !(await dev.IsUnlockedAsync ());
			bool? is_usable_for_debugging = null;

			// Detailed properties are read only when there is a session and the output is XML or
			// verbose text, and they stay null otherwise.
			if ((Driver.Verbosity > 0 || format == OutputFormat.Xml) && sessionStarted) {
				activationState = dev.ActivationState;
				amountDataAvailable = dev.AmountDataAvailable;
				batteryCurrentCapacity = dev.BatteryCurrentCapacity;
				bluetoothAddress = dev.BluetoothAddress;
				buildVersion = dev.BuildVersion;
				chipID = dev.ChipID;
				cpuArchitecture = dev.CPUArchitecture;
				developerStatus = dev.DeveloperStatus;
				deviceClass = dev.DeviceClass;
				deviceColor = dev.DeviceColor;
				deviceEnclosureColor = dev.DeviceEnclosureColor;
				devToolsAvailable = dev.DevToolsAvailable;
				enableWifiDebugging = dev.EnableWifiDebugging;
				hardwareModel = dev.HardwareModel;
				internationalMobileEquipmentIdentity = dev.InternationalMobileEquipmentIdentity;
				modelNumber = dev.ModelNumber;
				passwordProtected = dev.PasswordProtected;
				productionSOC = dev.ProductionSOC;
				productType = dev.ProductType;
				productVersion = dev.ProductVersionAsString;
				serialNumber = dev.SerialNumber;
				totalDataCapacity = dev.TotalDataCapacity;
				uniqueChipID = dev.UniqueChipID;
				watchCompanionCapability = dev.WatchCompanionCapability;
				wifiAddress = dev.WiFiAddress;
				wirelessHosts = dev.WirelessHosts;
				is_usable_for_debugging = dev.IsUsable;
			}

			lock (lock_obj) {
				switch (format) {
				case OutputFormat.Xml:
					writer.WriteStartElement ("Device");
					writer.WriteElementString ("ActivationState", activationState);
					writer.WriteElementString ("AmountDataAvailable", amountDataAvailable?.ToString ());
					writer.WriteElementString ("BatteryCurrentCapacity", batteryCurrentCapacity?.ToString ());
					writer.WriteElementString ("BluetoothAddress", bluetoothAddress);
					writer.WriteElementString ("BuildVersion", buildVersion);
					writer.WriteElementString ("ChipID", chipID?.ToString ());
					writer.WriteElementString ("CPUArchitecture", cpuArchitecture);
					writer.WriteElementString ("DeveloperStatus", developerStatus);
					writer.WriteElementString ("DeviceClass", deviceClass);
					writer.WriteElementString ("DeviceColor", deviceColor);
					writer.WriteElementString ("DeviceEnclosureColor", deviceEnclosureColor);
					writer.WriteElementString ("DeviceIdentifier", deviceIdentifier);
					writer.WriteElementString ("DevToolsAvailable", devToolsAvailable);
					writer.WriteElementString ("EnableWifiDebugging", enableWifiDebugging?.ToString ());
					writer.WriteElementString ("HardwareModel", hardwareModel);
					writer.WriteElementString ("InterfaceType", interfaceType.ToString ());
					writer.WriteElementString ("InternationalMobileEquipmentIdentity", internationalMobileEquipmentIdentity);
					writer.WriteElementString ("IsPaired", is_paired.ToString ());
					writer.WriteElementString ("IsUsableForDebugging", is_usable_for_debugging?.ToString ());
					writer.WriteElementString ("IsValid", is_valid.ToString ());
					writer.WriteElementString ("ModelNumber", modelNumber);
					writer.WriteElementString ("Name", name);
					writer.WriteElementString ("PasswordProtected", passwordProtected?.ToString ());
					writer.WriteElementString ("ProductionSOC", productionSOC?.ToString ());
					writer.WriteElementString ("ProductType", productType);
					writer.WriteElementString ("ProductVersion", productVersion);
					writer.WriteElementString ("SerialNumber", serialNumber);
					writer.WriteElementString ("TotalDataCapacity", totalDataCapacity?.ToString ());
					writer.WriteElementString ("UDID", udid);
					writer.WriteElementString ("UniqueChipID", uniqueChipID?.ToString ());
					writer.WriteElementString ("WatchCompanionCapability", watchCompanionCapability?.ToString ());
					writer.WriteElementString ("WiFiAddress", wifiAddress);
					// WirelessHosts, CompanionIdentifier and IsLocked are written only when they
					// have values; the other elements are always written.
					if (wirelessHosts?.Length > 0) {
						writer.WriteStartElement ("WirelessHosts");
						foreach (var host in wirelessHosts)
							writer.WriteElementString ("WirelessHost", host);
						writer.WriteEndElement ();
					}
					if (!string.IsNullOrEmpty (companionIdentifier))
						writer.WriteElementString ("CompanionIdentifier", companionIdentifier);
					if (is_locked.HasValue)
						writer.WriteElementString ("IsLocked", is_locked.Value.ToString ());
					writer.WriteEndElement ();
					break;
				default:
					if (string.IsNullOrEmpty (companionIdentifier)) {
						// The identifier falls back from UDID to DeviceIdentifier to "-", so every
						// device gets a line even without either value.
						Console.WriteLine ("{0}: {1}", name, udid ?? deviceIdentifier ?? "-");
					} else {
						Console.WriteLine ("{0}: {1} (companion: {2})", name, udid ?? deviceIdentifier ?? "-", companionIdentifier);
					}
					if (Driver.Verbosity > 0) {
						Console.WriteLine ("\tActivationState: " + activationState);
						Console.WriteLine ("\tAmountDataAvailable: {0}", amountDataAvailable);
						Console.WriteLine ("\tBatteryCurrentCapacity: {0}", batteryCurrentCapacity);
						Console.WriteLine ("\tBluetoothAddress: " + bluetoothAddress);
						Console.WriteLine ("\tBuildVersion: " + buildVersion);
						Console.WriteLine ("\tChipID: {0}", chipID);
						Console.WriteLine ("\tCompanionIdentifier: " + companionIdentifier);
						Console.WriteLine ("\tCPUArchitecture: " + cpuArchitecture);
						Console.WriteLine ("\tDeveloperStatus: " + developerStatus);
						Console.WriteLine ("\tDeviceClass: " + deviceClass);
						Console.WriteLine ("\tDeviceColor: " + deviceColor);
						Console.WriteLine ("\tDeviceEnclosureColor: " + deviceEnclosureColor);
						Console.WriteLine ("\tDeviceIdentifier: " + deviceIdentifier);
						Console.WriteLine ("\tDevToolsAvailable: " + devToolsAvailable);
						Console.WriteLine ("\tEnableWifiDebugging: " + enableWifiDebugging.ToString ());
						Console.WriteLine ("\tHardwareModel: " + hardwareModel);
						Console.WriteLine ("\tInterfaceType: " + interfaceType.ToString ());
						Console.WriteLine ("\tInternationalMobileEquipmentIdentity: " + internationalMobileEquipmentIdentity);
						Console.WriteLine ("\tIsLocked: {0}", is_locked);
						Console.WriteLine ("\tIsPaired: {0}", is_paired);
						Console.WriteLine ("\tIsUsableForDebugging: {0}", is_usable_for_debugging);
						Console.WriteLine ("\tIsValid: {0}", is_valid);
						Console.WriteLine ("\tModelNumber: " + modelNumber);
						Console.WriteLine ("\tName: " + name);
						Console.WriteLine ("\tPasswordProtected: {0}", passwordProtected);
						Console.WriteLine ("\tProductionSOC: {0}", productionSOC);
						Console.WriteLine ("\tProductType: " + productType);
						Console.WriteLine ("\tProductVersion: " + productVersion);
						Console.WriteLine ("\tSerialNumber: " + serialNumber);
						Console.WriteLine ("\tTotalDataCapacity: {0}", totalDataCapacity);
						Console.WriteLine ("\tUDID: " + udid);
						Console.WriteLine ("\tUniqueChipID: {0}", uniqueChipID);
						Console.WriteLine ("\tWatchCompanionCapability: {0}", watchCompanionCapability);
						Console.WriteLine ("\tWiFiAddress: " + wifiAddress);
						Console.WriteLine ("\tWirelessHosts: " + (wirelessHosts == null ? string.Empty : string.Join (", ", wirelessHosts)));
					}

					break;
				}
			}

			// The session is stopped only when this method started it.
			if (sessionStarted)
				dev.StopSession ();
		}

		/// <summary>
		/// Thin pass-throughs to Installer: they neither call Initialize nor wrap errors.
		/// </summary>
		public static Task<bool> IsApplicationInstalled (string device_name, string app_path)
		{
			return Installer.IsApplicationInstalled (device_name, app_path);
		}

		public static Task ListCrashReports (string device_name, string filename)
		{
			return Installer.ListCrashReportsAsync (device_name, filename, false);
		}

		public static Task DownloadCrashReportAsync (string device_name, string file_to_download, string target_filepath, bool delete = false)
		{
			return Installer.DownloadCrashReportAsync (device_name, file_to_download, target_filepath, delete);
		}

		public static Task DownloadCrashReportsAsync (string device_name, string target_directory, bool delete = false)
		{
			return Installer.DownloadCrashReportsAsync (device_name, target_directory, delete);
		}

		/// <summary>
		/// Awaits the task returned for the tunnel, so this method finishes only when that task
		/// completes.
		/// </summary>
		public static async Task CreateTcpTunnel (string device_name, Hosting.LaunchConfig config)
		{
			var device = await DeviceDiscovery.FindDeviceAsync (device_name);
			var tunnelTcs = device.CreateTcpTunnel (config);
			Logger.LogToConsole ($"Tcp tunnel started on device port {config.DevicePort} to host port {config.MacPort} for device {device_name}");
			await tunnelTcs;
		}
	}
}
