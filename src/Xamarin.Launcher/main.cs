/*
 * Parses the command line into static fields and a single action, then runs the matching device or
 * simulator operation. Main prepares the console and Cocoa, then calls Main2, where each OptionSet
 * handler stores its value or calls SetAction. Help and version are answered at once; every other
 * action runs MainAsync on the main run loop, and its result becomes the process exit code.
 * MainAsync validates Xcode before doing anything else, which fills in the developer directory and
 * Xcode version that later calls read. Launch configs are built later from the same static fields,
 * so parsing must finish first, and any uncaught error ends in Main's handler and exit code 1.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using Mono.Options;
using ObjCRuntime;

using Xamarin;
using Xamarin.Hosting;
using Xamarin.Hosting.Bindings;
using Xamarin.MacDev;
using Xamarin.Utils;
using Xamarin.Localization.Mlaunch;

namespace Xamarin.Launcher {
	static partial class Driver {
		/// <summary>
		/// Action is used as a flags value: SetAction may OR several options together, and
		/// LaunchSimulatorAsync tests single bits with HasFlag.
		/// </summary>
		static Action action;
		/// <summary>
		/// Filled in Main with every defined Action value before parsing starts; SetAction keeps a
		/// combined value only if it appears here.
		/// </summary>
		static HashSet<Action> validActions = new HashSet<Action> ();
		/// <summary>
		/// Starts from the verbosity file (see GetDefaultVerbosity). Each -v adds one and each -q
		/// subtracts one, so the value can go negative.
		/// </summary>
		static int verbose = GetDefaultVerbosity ();
		static Version sdk_version;
		static TimeSpan? timeout = null;
		static string listsim;
		static string output_file;
		static string app_path;
		static string observe_path;
		static string bundleid;
		static string provide_assets_path;
		/// <summary>
		/// Nullable so that each launch path can choose its own default when the option is absent:
		/// simulator launches wait, device launches don't, unless watch, provide-assets or an
		/// observed extension forces it.
		/// </summary>
		static bool? wait_for_exit;
		static bool wait_for_unlock;
		/// <summary>
		/// Passed to the launched app in the order the options were given; the same list instance
		/// is handed to every launch config.
		/// </summary>
		static List<string> arguments = new List<string> ();
		static string device_type;
		static string listcrashreports_filepath;
		static string downloadcrashreport_input;
		static string downloadcrashreport_output;
		static bool deletecrashreport;
		static string device_name;
		static string watch_notification_file;
		static LaunchMode watch_launch_mode;
		static bool launch_for_background_fetch;
		/// <summary>
		/// Filled by --setenv; Dictionary.Add throws when the same name is given twice.
		/// </summary>
		static Dictionary<string, string> environment_variables = new Dictionary<string, string> ();
		static string app_stderr;
		static string app_stdout;
		static string sdk_root;
		static OutputFormat output_format;
		static string developer_directory;
		static Version xcode_version;
		static bool dont_launch_sim;
		static bool attach_native_debugger = false;
		static bool launch_today_view_for_extensions = false;
		static bool install_progress;
		static bool list_extra_data;
		static bool exclude_wireless_devices;
		static bool disable_memory_limits;
		/// <summary>
		/// On by default; only an explicit false value from the option turns it off.
		/// </summary>
		static bool fix_weak_system_library_references = true;

		/// <summary>
		/// Both tunnel ports default to 0, and GetDeviceLaunchConfig enables the tunnel only when
		/// both are nonzero.
		/// </summary>
		static ushort tcp_tunnel_device_port;
		static ushort tcp_tunnel_mac_port;

		/// <summary>
		/// The C library exit ends the process directly, without returning through the managed call
		/// stack.
		/// </summary>
		[DllImport ("/usr/lib/libSystem.dylib")]
		static extern void exit (int exitcode);

		/// <summary>
		/// Prints a fixed banner followed by the descriptions that OptionSet generates from the
		/// registered options.
		/// </summary>
		public static void ShowHelp (OptionSet os)
		{
			Console.WriteLine ("Xamarin.Launcher");
			Console.WriteLine ("Copyright 2009-2011, Novell, Inc.");
			Console.WriteLine ("Copyright 2011-2016, Xamarin Inc.");
			Console.WriteLine ("Usage is: Xamarin.Launcher [options]");
			Console.WriteLine (" * This is an internal tool, and behavior may change at any time *");
			os.WriteOptionDescriptions (Console.Out);
		}

		/// <summary>
		/// The file's size in bytes is the verbosity level. For example, a 3-byte file gives 3 and
		/// an empty file gives 4. If the file is absent, the level is 0.
		/// </summary>
		static int GetDefaultVerbosity ()
		{
			int rv = 0;
			var verbosity_file = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), ".mlaunch-verbosity");
			if (File.Exists (verbosity_file)) {
				rv = (int) new FileInfo (verbosity_file).Length;
				if (rv == 0)
					rv = 4;
			}
			return rv;
		}

		/// <summary>
		/// These read-only properties expose parsed option state to the controllers.
		/// </summary>
		public static bool ExcludeWirelessDevices {
			get { return exclude_wireless_devices; }
		}

		public static string DeveloperDirectory {
			get { return developer_directory; }
		}

		public static Version XcodeVersion {
			get { return xcode_version; }
		}

		public static int Verbosity {
			get { return verbose; }
		}

		public static TimeSpan? Timeout {
			get { return timeout; }
		}

		public static bool InstallProgress {
			get { return install_progress; }
		}

		/// <summary>
		/// Does not return: the process ends with the given code.
		/// </summary>
		public static void Exit (int exitCode = 0)
		{
			exit (exitCode);
		}

		/// <summary>
		/// validActions must be filled before Main2 runs, because the option handlers call
		/// SetAction while parsing.
		/// </summary>
		static int Main (string [] args)
		{
			foreach (Action val in Enum.GetValues (typeof (Action)))
				validActions.Add (val);
			try {
				// UTF-8 without a byte order mark, and with invalid characters replaced instead of
				// throwing.
				Console.OutputEncoding = new UTF8Encoding (false, false);
				NSApplication.Init (); // otherwise NSWorkspace.SharedWorkspace won't work (nor other NS* classes that wrap around Cocoa objects).
				// Restores the caller's working directory, so that relative paths given in options
				// resolve against it (for example, GetFullPath in CompleteLaunchConfig).
				Environment.CurrentDirectory = Runtime.OriginalWorkingDirectory;
				return Main2 (args);
			} catch (Exception e) {
				// These ErrorHelper hooks are set only on the failure path: HostingException
				// counts as expected, and ErrorHelper's exit requests go through the native exit.
				ErrorHelper.IsExpectedException = (ee) => ee is HostingException;
				ErrorHelper.ExitCallback = (exitCode) => Exit (exitCode);
				ErrorHelper.Show (e);
				return 1;
			}
		}

		/// <summary>
		/// If the earlier action ORed with the new one is a defined member, the combination is
		/// kept; otherwise the new action replaces the earlier one. With action still None, None |
		/// a is just a, so the first option always takes effect.
		/// </summary>
		static void SetAction (Action a)
		{
			var combo = action | a;
			if (validActions.Contains (combo))
				action = combo;
			else
				action = a;
		}

		/// <summary>
		/// Returns the exit code for help and version. For every other action the process ends
		/// inside Exit, using MainAsync's result.
		/// </summary>
		static int Main2 (string [] args)
		{
			// A prototype ending in '=' needs a value and one ending in ':' takes an optional one.
			// A trailing true marks the option as hidden from the help text.
			var os = new OptionSet () {
				{ "h|?|help", "Displays the help", v => SetAction (Action.Help) },
				{ "version", "Output version information and exit.", v => SetAction (Action.Version) },
				{ "v", "Verbose", v => { verbose++; } },
				{ "q", "Quiet", v => { verbose--; } },
				{ "time", v => { watch_level ++; } },
				{ "sdk=", "Specifies the name of the SDK to compile against (version, for example \"3.2\")", v => {
						try {
							// Version.Parse needs at least major.minor, so "-sdk 3" fails here and
							// is reported as error 26.
							sdk_version = Version.Parse (v);
						} catch (Exception ex) {
							ErrorHelper.Error (26, ex, MLResources.ML0026, "-sdk", ex.Message);
						}
					} },
				{ "device=", "Specifies the device type to launch the simulator as", v => device_type = v },
				{ "timeout:", "Specify a timeout (in seconds) for the commands that doesn't have fixed/known duration. Default: 0.5", v => {
						try {
							// With the value omitted, v is null, so double.Parse throws and the
							// result is error 26. Parsing uses the current culture.
							timeout = TimeSpan.FromSeconds (double.Parse (v));
						} catch (Exception ex) {
							throw ErrorHelper.CreateError (26, ex, MLResources.ML0026, "-timeout", ex.Message, v);
						}
				} },
				{ "listapps", "List the apps installed on the device to stderr.", v => SetAction (Action.ListApps), true },
				{ "listsim=", "List the available simulators. The output is xml, and written to the specified file.", v => {
						SetAction (Action.ListSimulators);
						listsim = v; } },
				{ "listdev:", "List the currently connected devices and their UDIDs", v => {
						SetAction (Action.ListDevices);
						output_file = v;
						} },
				{ "list-extra-data", "Include additional data (which can take some time to fetch) when listing the connected devices. Only applicable when output format is xml.", v => {
						list_extra_data = true; }, true },
				{ "list-wireless-devices:", "List wireless devices when listing connected devices. The default is yes.", v => {
						// The option states whether to list wireless devices, so it is negated: a
						// bare flag or "yes" keeps them, and "no" sets exclude to true.
						exclude_wireless_devices = !ParseBool (v, "list-wireless-devices");
					}, true },
				{ "installdev=", "Install the specified iOS app bundle on the device", v => {
					SetAction (Action.InstallDevice);
					app_path = v;
				} },
				{ "uninstalldevbundleid=", "Uninstall the specified bundle id from the device", v => {
					SetAction (Action.UninstallDevice);
					app_path = v;
				} },
				{ "launchdevbundleid=", "Launch an app that is installed on device, specified by bundle identifier", v => {
					SetAction (Action.LaunchDeviceBundleId);
					// A value such as "todayviewforextensions:com.example.app" becomes the bundle
					// id "com.example.app", with the today-view flag set.
					if (v.StartsWith ("todayviewforextensions:", StringComparison.Ordinal)) {
						app_path = v.Substring ("todayviewforextensions:".Length);
						launch_today_view_for_extensions = true;
					} else {
						app_path = v;
					}
				} },
				{ "launchdev=", "Launch an app that is installed on device, specified by bundle identifier", v => {
					// An existing directory is launched as a bundle. A non-existent value
					// containing a path separator (for example "/tmp/missing.app") is error 1029.
					// A plain value such as "com.example.app" gets warning 1030 and is treated as
					// a bundle id.
					if (Directory.Exists (v)) {
						SetAction (Action.LaunchDevice);
					} else {
						if (v.IndexOf (Path.DirectorySeparatorChar) >= 0) {
							throw ErrorHelper.CreateError (1029, "", v);
						} else {
							ErrorHelper.Warning (1030, MLResources.ML1030);
						}
						SetAction (Action.LaunchDeviceBundleId);
					}
					app_path = v;
				} },
				{ "debugdev=", "Launch app app that is installed on device, specified by bundle identifer, and wait for a native debugger to attach.", v => {
					SetAction (Action.DebugDevice);
					app_path = v;
				} },
				{ "provide-assets=", "If the app contains on-demand resources, then mtouch should provide those from this .app directory.", v => {
					// Also used elsewhere: a non-empty value tells Services.Initialize to serve
					// assets, and on devices it makes waiting for exit the default.
					provide_assets_path = v;
				} },
				{ "wait-for-exit:", "If mtouch should wait until the launched app exits.", v => wait_for_exit = ParseBool (v, "wait-for-exit") },
				{ "wait-for-unlock:", "If mtouch should wait until the device is unlocked when launching an app (or exit with an error code).", v => wait_for_unlock = ParseBool (v, "wait-for-unlock") },
				{ "killdev=", "Kill an app that is running on device. Needs the path to the app bundle (on the mac).", v => {
					SetAction (Action.KillApp);
					app_path = v;
				} },
				{ "logdev", "Write the syslog from the device to the console", v => {
					SetAction (Action.LogDev);
				} },
				{ "list-crash-reports:", "Lists crash reports on the specified device", v => {
					// The optional value is the file path handed to
					// DevController.ListCrashReports; it may be null.
					SetAction (Action.ListCrashReports);
					listcrashreports_filepath = v;
				} },
				{ "download-crash-report=", "Download a crash report from the specified device", v => {
					SetAction (Action.DownloadCrashReport);
					downloadcrashreport_input = v;
				} },
				{ "download-crash-report-to=", "Specifies the file to save the downloaded crash report.", v => {
					// Sets only the destination. For a single report, MainAsync requires it and
					// fails with error 81 when it is missing.
					downloadcrashreport_output = v;
				} },
				{ "download-crash-reports-to=", "Specifies the directory to save all the downloaded crash reports.", v => {
					// Shares the destination field with the single-report option; here it names a
					// directory and also selects the action.
					SetAction (Action.DownloadCrashReports);
					downloadcrashreport_output = v;
				} },
				{ "delete-crash-report:", "If a crash report should be deleted after downloading it. May only be specified when downloading a crash report.", v => deletecrashreport = ParseBool (v, "deletecrashreport") },
				{ "devname=", "Specify which device (when many are present) the [install|lauch|kill|log]dev command applies", v => {
					device_name = v;
				} },
				{ "isappinstalled=", "Check if the specified app id is installed. Returns 0 when installed, 1 if not.", v => {
					SetAction (Action.IsAppInstalled);
					app_path = v;
				} },
				{ "launchsimulator", "Launch the simulator app (use --device to specify which simulator to launch).", v => {
					SetAction (Action.LaunchSimulator);
				}, true },
				{ "launchsim=", "Launch the specified MonoTouch.app in the simulator", v => {
						// "none" only starts the simulator app, with warning 1033; any other value
						// is an app path to install and launch.
						if (v == "none") {
							SetAction (Action.LaunchSimulator);
							ErrorHelper.Warning (1033, MLResources.ML1033_A);
						} else {
							SetAction (Action.InstallAndLaunchSimBundle);
							app_path = v;
						}
					} },
				{ "observe-extension=", "The extension bundle to observe.", v => {
						// When set, the extension is observed first and its exit task is the one
						// awaited, on both device and simulator.
						observe_path = v;
					}, true },
				{ "launchsimbundleid=", "Launch the specified bundle id in the simulator (which must already be installed).", v => {
					SetAction (Action.LaunchSimulatorAndLaunchBundleId);
					if (v.StartsWith ("todayviewforextensions:", StringComparison.Ordinal)) {
						bundleid = v.Substring ("todayviewforextensions:".Length);
						launch_today_view_for_extensions = true;
					} else {
						bundleid = v;
					}
				} },
				{ "installsim=", "Install the specified iOS app bundle on the simulator", v => {
					SetAction (Action.InstallSim);
					app_path = v;
				} },
				{ "launchsimwatch=", "Specify the watch app to launch", v => {
					SetAction (Action.LaunchWatchApp);
					app_path = v;
				} },
				{ "killsimwatch=", "Specify the watch app to kill", v => {
					SetAction (Action.KillWatchApp);
					app_path = v;
				} },
				{ "watchnotificationpayload=", "Specify the jSON notification payload file", v => watch_notification_file = v },
				{ "watchlaunchmode=", "Specify the watch launch mode (Default|Glance|Notification|Complication)", v => {
					try {
						// Matching ignores case. An unknown value raises error 26, and the catch
						// below wraps any failure, including that error, in a fresh error 26.
						switch (v.ToLowerInvariant ()) {
						case "default":
							watch_launch_mode = LaunchMode.Default;
							break;
						case "glance":
							watch_launch_mode = LaunchMode.Glance;
							break;
						case "notification":
							watch_launch_mode = LaunchMode.Notification;
							break;
						case "complication":
							watch_launch_mode = LaunchMode.Complication;
							break;
						default:
							throw ErrorHelper.CreateError (26, MLResources.ML0026, "-watchlaunchmode", "Invalid value: " + v);
						}
					} catch (Exception ex) {
						throw ErrorHelper.CreateError (26, ex, MLResources.ML0026, "-watchlaunchmode", ex.Message);
					}
				} },
				{ "launch-for-background-fetch", "Launch due to a background fetch", v => {
					launch_for_background_fetch = true;
				} },
				{ "enable-background-fetch", "Deprecated", v => {
					/* backwards compat with VSM */
				}, true },
				{ "debugsim=", "Debug the specified MonoTouch.app in the simulator", v => {
					SetAction (Action.DebugSim);
					app_path = v;
				} },
				{ "argument=", "Launch the app with this command line argument. This must be specified multiple times for multiple arguments",
					v => arguments.Add (v) },
				{ "setenv=", "Set the environment variable in the application on startup", v => {
					// index <= 0 rejects both a missing '=' and an empty name. For "A=b=c" the
					// name is "A" and the value is "b=c"; for "A=" the value is empty.
					var index = v.IndexOf ('=');
					if (index <= 0)
						throw ErrorHelper.CreateError (2, MLResources.ML0002_A, v);
					var var = v.Substring (0, index);
					var value = v.Substring (index + 1);
					environment_variables.Add (var, value);
				} },
				{ "stderr=", "Redirect the standard error for the simulated application to the specified file", v => app_stderr = v },
				{ "stdout=", "Redirect the standard output for the simulated application to the specified file", v => app_stdout = v },
				{ "sdkroot=", "Specify the location of Apple SDKs, default to 'xcode-select' value.", v => sdk_root = v },
				{ "output-format=", "Specify the output format for some commands. Possible values: Default, XML", v => {
						try {
							// Matches enum member names, ignoring case, so "xml" and "XML" are the
							// same.
							output_format = (OutputFormat) Enum.Parse (typeof (OutputFormat), v, true);
						} catch (Exception ex) {
							throw ErrorHelper.CreateError (26, ex, MLResources.ML0026, "--output-format", ex.Message);
						}
					} },
				{ "quiet-simulator", "Don't launch a simulator for simulator actions", v => dont_launch_sim = true },
				{ "attach-native-debugger", "Attach native debugger", v => attach_native_debugger = true, true},
				{ "install-progress", "Shows the device install progress in percentage", v => install_progress = true },
				{ "disable-memory-limits:", "Attempt to disable memory limits for launched apps. This is just an attempt, some or all usual limits may still be enforced.", v => disable_memory_limits = ParseBool (v, "disable-memory-limits"), true},
				{ "fix-weak-system-library-references:", "Attempt to fix any problems with potentially troublesome weak system library references when launching in the simulator (default: true)	.", v => fix_weak_system_library_references = ParseBool (v, "fix-weak-system-library-referenes"), true},
				{ "tcp-tunnel:", "Create a TCP tunnel between the device and the mac given the ports DEVICE_PORT:MAC_PORT", v => {
						// "5000:6000" gives device port 5000 and Mac port 6000.
						var split = v.Split (':');
						tcp_tunnel_device_port = ushort.Parse (split [0]);
						tcp_tunnel_mac_port = ushort.Parse (split [1]);
						SetAction (Action.CreateTcpTunnel);
					}
				},
			};

			List<string> extra;
			try {
				// Handlers run during Parse, so errors they throw are caught by the handlers
				// below.
				extra = os.Parse (args);
				if (extra.Count > 0) {
					var exceptions = new List<Exception> ();

					// All leftover arguments are checked before throwing, so every unknown
					// argument is reported in one AggregateException.
					foreach (var arg in extra) {
						if (arg.StartsWith ("-psn_", StringComparison.Ordinal)) {
							// launched by Finder, can be ignored.
						} else {
							exceptions.Add (ErrorHelper.CreateError (18, MLResources.ML0018, arg));
						}
					}
					if (exceptions.Count > 0)
						throw new AggregateException (exceptions);
				}
			} catch (AggregateException) {
				throw;
			} catch (LauncherException) {
				throw;
			} catch (Exception e) {
				throw ErrorHelper.CreateError (10, e, MLResources.ML0010, e);
			}

			// Started after parsing, so Watch timings measure only the work that follows.
			if (watch_level > 0) {
				watch = new Stopwatch ();
				watch.Start ();
			}

			switch (action) {
			// With no action option given, the help text is shown and the exit code is 0.
			case Action.None:
			case Action.Help:
				ShowHelp (os);
				return 0;
			case Action.Version:
				Console.WriteLine ("Xamarin.Launcher 14.17.0.315 (devuser/devbranch/arm64: 3c18269a93)");
				return 0;
			default:
				// RunUntilTaskCompletion pumps the main run loop until MainAsync finishes and
				// returns its value, which Exit then uses as the process exit code.
				Exit (NSRunLoop.Main.RunUntilTaskCompletion (MainAsync ()));
				return 0;
			}
		}

		static async Task<int> MainAsync ()
		{
			// Must run first: it sets developer_directory and xcode_version, which the controllers
			// and Services.Initialize read.
			ValidateXcode ();

			switch (action) {
			case Action.LogDev:
				DevController.ShowLog (device_name);
				return 0;
			case Action.InstallDevice:
				await DevController.InstallApplicationAsync (device_name, device_type, app_path);
				return 0;
			case Action.UninstallDevice:
				await DevController.UninstallApplicationAsync (device_name, device_type, app_path);
				return 0;
			case Action.ListDevices:
				await DevController.ListDevicesAsync (output_format, output_file, list_extra_data);
				return 0;
			case Action.IsAppInstalled:
				// The exit code reports the result: 0 when installed, 1 otherwise.
				return await DevController.IsApplicationInstalled (device_name, app_path) ? 0 : 1;
			case Action.ListCrashReports:
				await DevController.ListCrashReports (device_name, listcrashreports_filepath);
				return 0;
			case Action.DownloadCrashReport:
				if (string.IsNullOrEmpty (downloadcrashreport_output))
					throw ErrorHelper.CreateError (81, MLResources.ML0081);
				await DevController.DownloadCrashReportAsync (device_name, downloadcrashreport_input, downloadcrashreport_output, deletecrashreport);
				return 0;
			case Action.DownloadCrashReports:
				await DevController.DownloadCrashReportsAsync (device_name, downloadcrashreport_output, deletecrashreport);
				return 0;
			case Action.KillApp:
				// app_path names a bundle on the Mac. Its plist decides between the watch kill
				// path and killing by the bundle identifier it contains.
				var bundle = new PlistBasedAppBundle (app_path);
				if (bundle.IsWatchOSApp) {
					await DevController.KillWatchAppAsync (device_name, bundle);
				} else {
					await DevController.KillApplicationAsync (device_name, bundle.BundleIdentifier);
				}
				// Ends the process here with code 0.
				Exit (0);
				return 0;
			case Action.KillAndLaunch:
				await DevController.KillApplicationAsync (device_name, app_path);
				// Kills by app_path as a bundle id, then reuses the normal device launch path.
				goto case Action.LaunchDevice;
			case Action.LaunchDevice:
			case Action.DebugDevice:
			case Action.LaunchDeviceBundleId:
				DevController.Initialize ();
				var device = await DeviceDiscovery.FindDeviceAsync (device_name);
				DeviceLaunchConfig config;
				bool startedSession = false;
				// A failed session start is only logged at verbosity 1 and the launch still goes
				// ahead; startedSession makes sure StopSession runs only for a session that really
				// started.
				try {
					device.StartSession ();
					startedSession = true;
				} catch (Exception e) {
					Log (1, "Failed to start session on " + device.Name + ": " + e.Message);
				}
				DeviceLaunchConfig observe_config = null;
				Task exitTask;
				// In observe mode the extension gets the fully built config and its exit task. The
				// launch below then uses a bare DeviceLaunchConfig that does not carry the
				// command-line settings.
				if (!string.IsNullOrEmpty (observe_path)) {
					observe_config = GetDeviceLaunchConfig ();
					observe_config.AppBundle = new PlistBasedAppBundle (Path.GetFullPath (observe_path));
					observe_config.Device = device;
					await Services.ObserveExtensionAsync (observe_config);
					exitTask = observe_config.ExitedTask;
					if (!wait_for_exit.HasValue)
						wait_for_exit = true;
					config = new DeviceLaunchConfig ();
				} else {
					config = GetDeviceLaunchConfig ();
					exitTask = config.ExitedTask;
					// Watch doesn't use StdOut/StdErr, this would cause the wait-for-exit to return immediately
					// We answer this by ignoring the wait-for-exit flag and set it to true for watch
					if (!wait_for_exit.HasValue) {
						// Each rule here applies only when --wait-for-exit was not given.
						if (device.IsWatchOS)
							wait_for_exit = true;
						if (!string.IsNullOrEmpty (provide_assets_path))
							wait_for_exit = true;
					}
				}
				config.Device = device;
				// Launches by bundle id for the bundle-id action, and for debug when app_path is
				// not a directory. The value "none" skips the launch, which leaves observe-only
				// runs.
				if (action == Action.LaunchDeviceBundleId || (action == Action.DebugDevice && !Directory.Exists (app_path))) {
					if (launch_today_view_for_extensions) {
						await Services.LaunchTodayViewForExtensionsAsync (observe_config, device, app_path);
					} else if (app_path != "none") {
						await DevController.LaunchDeviceBundleIdAsync (app_path, config);
					}
				} else {
					await DevController.LaunchDeviceBundleAsync (app_path, config);
				}
				// Waits only when wait_for_exit ends up true, whether set explicitly or by the
				// defaults above.
				if (exitTask != null && wait_for_exit == true)
					await exitTask;
				if (startedSession)
					device.StopSession ();
				return 0;
			case Action.ListApps:
				await DevController.ListApplicationsAsync (device_name);
				return 0;
			case Action.InstallSim:
			case Action.LaunchSimBundle:
			case Action.LaunchSimBundleId:
			case Action.DebugSim:
			case Action.InstallAndLaunchSimBundle:
			case Action.LaunchSimulatorAndLaunchBundleId:
			case Action.InstallAndLaunchSimBundleId:
				// Every action in this group shares LaunchSimulatorAsync, which checks the
				// individual flag bits.
				try {
					await LaunchSimulatorAsync ();
					return 0;
				} catch (HostingException) {
					throw;
				} catch (LauncherException) {
					throw;
				} catch (Exception e) {
					// Errors of any other type are printed, along with the full exception above
					// verbosity 2, and are rethrown as error 1008 carrying the message.
					Console.Error.WriteLine ("Failed to launch the simulator: {0}", e.Message);
					if (verbose > 2)
						Console.WriteLine (e);
					throw ErrorHelper.CreateError (1008, MLResources.ML1008, e.Message);
				}
			case Action.LaunchWatchApp:
				await LaunchWatchSimulatorAsync ();
				return 0;
			case Action.KillWatchApp:
				await SimController.KillWatchAppAsync (app_path, device_type);
				return 0;
			case Action.ListSimulators:
				SimController.ListSimulators (listsim);
				return 0;
			case Action.CreateTcpTunnel:
				// The tunnel config reads the ports stored by --tcp-tunnel; both must be nonzero
				// for TcpTunnel to be set.
				var c = GetDeviceLaunchConfig ();
				await DevController.CreateTcpTunnel (device_name, c);
				return 0;
			default:
				// Reached by any action value that has no case above, such as a combined flag
				// value not listed here.
				throw ErrorHelper.CreateError (52, MLResources.ML0052);
			}
		}

		static string FindSystemXcode ()
		{
			var output = new StringBuilder ();
			// RunCommand merges stdout and stderr into one buffer, so on failure the warning shows
			// both.
			if (RunCommand ("xcode-select", "-p", null, output) != 0) {
				ErrorHelper.Warning (59, MLResources.ML0059, output.ToString ());
				return null;
			}

			// Trim removes the newline that AppendLine added after the path.
			return output.ToString ().Trim ();
		}

		static void ValidateXcode ()
		{
			// An explicit --sdkroot value takes precedence; xcode-select is asked only when it is
			// absent.
			if (sdk_root == null)
				sdk_root = FindSystemXcode ();

			/* Validate mlaunch's view of system Xcode. */
			if (sdk_root == null)
				throw ErrorHelper.CreateError (100, MLResources.ML0100, "--sdkroot");
			if (!Directory.Exists (sdk_root))
				throw ErrorHelper.CreateError (55, MLResources.ML0055, sdk_root);
			// Two layouts are accepted. "/Applications/Xcode.app" has Contents/MacOS/Xcode and
			// gives ".../Xcode.app/Contents/Developer".
			// "/Applications/Xcode.app/Contents/Developer" has ../MacOS/Xcode, and
			// "../../Contents/Developer" resolves back to that same directory.
			if (File.Exists (Path.Combine (sdk_root, "Contents", "MacOS", "Xcode"))) {
				developer_directory = Path.Combine (sdk_root, "Contents", "Developer");
			} else if (File.Exists (Path.Combine (sdk_root, "..", "MacOS", "Xcode"))) {
				developer_directory = Path.GetFullPath (Path.Combine (sdk_root, "..", "..", "Contents", "Developer"));
			} else {
				throw ErrorHelper.CreateError (57, MLResources.ML0057, sdk_root);
			}

			// Get Xcode version from version.plist
			var versionPlist = Path.Combine (Path.GetDirectoryName (DeveloperDirectory), "version.plist");
			if (File.Exists (versionPlist)) {
				using (var plist = FromPList (versionPlist)) {
					var val = plist ["CFBundleShortVersionString"].ToString ();
					// The Version constructor needs at least two numeric components, so a
					// single-number string would throw here.
					xcode_version = new Version (val);
				}
			} else {
				throw ErrorHelper.CreateError (58, MLResources.ML0058, Path.GetDirectoryName (Path.GetDirectoryName (developer_directory)), versionPlist);
			}

			Log (1, "Using Xcode {0} found in {1}", XcodeVersion, sdk_root);
		}

		/// <summary>
		/// A missing file becomes error 24 rather than whatever NSDictionary.FromFile does with a
		/// bad path.
		/// </summary>
		internal static NSDictionary FromPList (string name)
		{
			if (!File.Exists (name)) {
				throw ErrorHelper.CreateError (24, MLResources.ML0024, name);
			}
			return NSDictionary.FromFile (name);
		}

		/// <summary>
		/// Null or empty means true, so bare flags like "--list-extra-data:" enable the setting.
		/// Matching ignores case, so "YES" and "Disable" work. Anything unmatched falls back to
		/// bool.TryParse, and a false return means the value was rejected.
		/// </summary>
		internal static bool TryParseBool (string value, out bool result)
		{
			if (string.IsNullOrEmpty (value)) {
				result = true;
				return true;
			}

			switch (value.ToLowerInvariant ()) {
			case "1":
			case "yes":
			case "true":
			case "enable":
				result = true;
				return true;
			case "0":
			case "no":
			case "false":
			case "disable":
				result = false;
				return true;
			default:
				return bool.TryParse (value, out result);
			}
		}

		/// <summary>
		/// A rejected value becomes error 26, naming the option and the value.
		/// </summary>
		internal static bool ParseBool (string value, string name, bool show_error = true)
		{
			if (TryParseBool (value, out var result))
				return result;
			throw ErrorHelper.CreateError (26, MLResources.ML0026, name, value);
		}

		public static void Log (string format, params object [] args)
		{
			Log (0, format, args);
		}

		/// <summary>
		/// Prints only when min_verbosity &lt;= verbose. After one -q, verbose is -1, so even
		/// level-0 messages are hidden.
		/// </summary>
		public static void Log (int min_verbosity, string format, params object [] args)
		{
			if (min_verbosity > verbose)
				return;
			Console.WriteLine (format, args);
		}

		static SimDevice GetSimulatorDevice ()
		{
			var sdk = sdk_version;
			var spec = new SimulatorSpec (device_type) {
				SDKVersion = sdk == null || sdk.Major == 0 ? null : sdk.ToString (),
			};
			return SimController.FindDevice (spec);
		}

		static void CompleteLaunchConfig (SimulatorLaunchConfig config)
		{
			// Simulator launches wait for exit unless told otherwise; device launches default the
			// other way in GetDeviceLaunchConfig.
			config.WaitForExit = wait_for_exit ?? true;
			config.DontLaunch = dont_launch_sim;
			// Only the debugsim action asks the launched app to wait for a native debugger.
			config.WaitForNativeDebugger = action == Action.DebugSim;
			config.FixWeakSystemLibraryReferences = fix_weak_system_library_references;
			// The simulator-specific fields are set first, then the fields shared with device
			// launches.
			CompleteLaunchConfig ((LaunchConfig) config);
		}

		static void CompleteLaunchConfig (LaunchConfig config)
		{
			// Relative output paths are resolved against the working directory restored in Main.
			config.StdoutPath = app_stdout == null ? null : Path.GetFullPath (app_stdout);
			config.StderrPath = app_stderr == null ? null : Path.GetFullPath (app_stderr);
			// The same list and dictionary instances are shared by every config built here.
			config.Arguments = arguments;
			config.Environment = environment_variables;
			config.AssetsPath = provide_assets_path;
			config.LaunchMode = watch_launch_mode;
			config.WatchNotificationFile = watch_notification_file;
			config.LaunchForBackgroundFetch = launch_for_background_fetch;
			config.AttachNativeDebugger = attach_native_debugger;
			config.DisableMemoryLimits = disable_memory_limits;
		}

		static DeviceLaunchConfig GetDeviceLaunchConfig ()
		{
			var config = new DeviceLaunchConfig {
				WaitForExit = wait_for_exit ?? false,
				WaitForUnlock = wait_for_unlock,
				WaitForNativeDebugger = action == Action.DebugDevice,
				TcpTunnel = tcp_tunnel_mac_port != 0 && tcp_tunnel_device_port != 0,
				MacPort = tcp_tunnel_mac_port,
				DevicePort = tcp_tunnel_device_port,
			};
			CompleteLaunchConfig (config);
			return config;
		}

		static async Task LaunchSimulatorAsync ()
		{
			// Bundle-id actions skip the check because they never read app_path as a directory.
			// Every other action needs app_path to exist.
			if ((action & Action.LaunchSimBundleId) == 0 && !Directory.Exists (app_path))
				throw ErrorHelper.CreateError (69, MLResources.ML0069, app_path);

			Services.Verbosity = verbose;
			Services.Initialize (DeveloperDirectory, !string.IsNullOrEmpty (provide_assets_path));
			var device = GetSimulatorDevice ();
			var was_installed = false;
			// For a watch simulator, install and bundle launch target the paired container device,
			// with the watch passed as WatchDevice.
			var isWatch = device.DeviceType.ProductFamilyId == AppleDeviceFamily.Watch;
			SimDevice container = null;
			if (isWatch)
				container = device.LookupContainerDevice (true);

			// --quiet-simulator clears the launch-simulator bit, so the HasFlag test below skips
			// starting the simulator app.
			if (dont_launch_sim)
				action &= ~Action.LaunchSimulator;

			if (action.HasFlag (Action.LaunchSimulator)) {
				await Services.LaunchSimulatorAsync (device);
				// Setting this after the launch makes every config later built by
				// CompleteLaunchConfig carry DontLaunch, so the simulator is not started a second
				// time.
				dont_launch_sim = true;
			}

			if (action.HasFlag (Action.InstallSim)) {
				var installConfig = new SimulatorInstallConfig {
					AppBundle = new PlistBasedAppBundle (app_path),
					Device = isWatch ? container : device,
					WatchDevice = isWatch ? device : null,
					FixWeakSystemLibraryReferences = fix_weak_system_library_references,
				};
				await SimController.InstallAsync (installConfig);
				was_installed = true;
			}

			// The first exit task captured wins: an observed extension takes precedence over a
			// launch by id or by bundle.
			Task exitTask = null;

			SimulatorLaunchConfig observe_config = null;
			if (!string.IsNullOrEmpty (observe_path)) {
				observe_config = new SimulatorLaunchConfig {
					Device = device,
					AppBundle = new PlistBasedAppBundle (Path.GetFullPath (observe_path)),
				};
				CompleteLaunchConfig (observe_config);
				await Services.ObserveExtensionAsync (observe_config);
				exitTask = observe_config.ExitedTask;
				// Marks the app as already in place, so the bundle launch below skips its install
				// step.
				was_installed = true;
			}


			if (action.HasFlag (Action.LaunchSimBundleId)) {
				if (launch_today_view_for_extensions) {
					await Services.LaunchTodayViewForExtensionsAsync (observe_config, device, bundleid);
				} else if (bundleid != "none") {
					var launchConfig = new SimulatorLaunchConfig {
						Device = device,
						AppBundle = new IdBasedAppBundle (bundleid, device.DeviceType.ProductFamilyId)
					};
					// A launch by id never installs; the app must already be on the simulator.
					launchConfig.DontInstall = true;
					CompleteLaunchConfig (launchConfig);
					await SimController.LaunchAsync (launchConfig);
					if (exitTask == null)
						exitTask = launchConfig.ExitedTask;
				}
			}

			if (action.HasFlag (Action.LaunchSimBundle)) {
				var launchConfig = new SimulatorLaunchConfig {
					Device = device,
					AppBundle = new PlistBasedAppBundle (Path.GetFullPath (app_path)),
					DontInstall = was_installed,
				};
				CompleteLaunchConfig (launchConfig);
				if (isWatch) {
					launchConfig.WatchDevice = device;
					launchConfig.Device = container;
				}
					
				await SimController.LaunchAsync (launchConfig);
				if (exitTask == null)
					exitTask = launchConfig.ExitedTask;
			}

			// With no exit task, for example install-only actions, the method returns without
			// waiting.
			if (exitTask != null && (wait_for_exit ?? true))
				await exitTask;
		}

		static async Task LaunchWatchSimulatorAsync ()
		{
			Services.Verbosity = verbose;
			Services.Initialize (DeveloperDirectory, !string.IsNullOrEmpty (provide_assets_path));
			// The device chosen from --device is the watch simulator; the container device is
			// looked up from it below.
			var watch_sim = GetSimulatorDevice ();
			var launchConfig = new SimulatorLaunchConfig { WatchDevice = watch_sim, AppBundle = new PlistBasedAppBundle (Path.GetFullPath (app_path)) };
			CompleteLaunchConfig (launchConfig);
			launchConfig.Device = launchConfig.WatchDevice.LookupContainerDevice (true);
			if (!launchConfig.AppBundle.IsWatchOSApp)
				launchConfig.AppBundle = launchConfig.AppBundle.WatchOS1AppBundle;
			await SimController.LaunchAsync (launchConfig);
			// WaitForExit comes from CompleteLaunchConfig and defaults to true.
			if (launchConfig.WaitForExit)
				await launchConfig.ExitedTask;
		}

		public static void InvokeOnRunLoop (System.Action action)
		{
			NSTimer timer = null;
			// A zero-interval timer added to the main run loop runs the action there on a later
			// pass. The timer variable is assigned before the callback can fire, so disposing it
			// inside the callback works.
			timer = NSTimer.CreateTimer (0, (v) => {
				action ();
				timer.Dispose ();
			});
			NSRunLoop.Main.AddTimer (timer, NSRunLoopMode.Common);
		}

		public static void CopyAssembly (string source, string target, string target_dir = null)
		{
			// File.Copy without overwrite throws if the target exists, hence the delete first.
			if (File.Exists (target))
				File.Delete (target);

			if (target_dir == null)
				target_dir = Path.GetDirectoryName (target);

			if (!Directory.Exists (target_dir))
				Directory.CreateDirectory (target_dir);

			File.Copy (source, target);

			// Side files follow the assembly name. For source a.dll and target b.dll, a.dll.config
			// becomes b.dll.config and a.dll.mdb becomes b.dll.mdb. Stale target side files are
			// deleted even when the source has none.
			var c_config = source + ".config";
			var m_config = target + ".config";
			if (File.Exists (m_config))
				File.Delete (m_config);
			if (File.Exists (c_config))
				File.Copy (c_config, m_config);

			var t_mdb = target + ".mdb";
			if (File.Exists (t_mdb))
				File.Delete (t_mdb);

			var s_mdb = source + ".mdb";
			if (File.Exists (s_mdb))
				File.Copy (s_mdb, t_mdb);
		}

		/// <summary>
		/// A fixed absolute path; nothing here checks that it exists.
		/// </summary>
		public static string MonoTouchDirectory {
			get {
				return "/Library/Frameworks/Xamarin.iOS.framework/Versions/Current";
			}
		}
	}
}
