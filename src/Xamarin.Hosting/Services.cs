/*
 * Static entry points for simulator and device commands: booting and installing on simulators,
 * launching apps and watch apps, observing extensions and killing watch apps. Simulator launches
 * use CoreSimulator objects and watch the process by pid on this computer. Watch and extension
 * launches send DTX messages over an instruments process-control channel and learn of launch and
 * exit from that channel's messages. Both paths report through the config's OnLaunched and
 * OnExited, and LaunchOptions builds the option dictionary for either path. Verbosity controls
 * what Log prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

using Foundation;
using ObjCRuntime;
using Xamarin.Hosting.Bindings;
using Xamarin.Localization.Mlaunch;

namespace Xamarin.Hosting {
	// The simulator and device services mlaunch's commands go through.
	public static partial class Services {
		public static int Verbosity { get; set; }

		public static void Initialize (string developerDirectory, bool interactive)
		{
			// Both settings are process-wide, so they apply to every later call.
			XcodeLocator.DeveloperDirectory = developerDirectory;
			// CoreSimulator finds the simulator runtimes and device types of this Xcode there.
			Environment.SetEnvironmentVariable ("DEVELOPER_DIR", developerDirectory);
		}

		static void Log (int min_verbosity, string format, params object [] args)
		{
			// A message prints when Verbosity is at least its level, so level 0 prints unless
			// Verbosity is set below zero.
			if (Verbosity >= min_verbosity)
				Console.WriteLine (format, args);
		}

		public static SimDeviceSet GetDefaultDeviceSet ()
		{
			return SimDeviceSet.DefaultSet;
		}

		public static SimRuntime [] GetSupportedRuntimes ()
		{
			return SimRuntime.SupportedRuntimes;
		}

		public static SimDeviceType [] GetSupportedDeviceTypes ()
		{
			return SimDeviceType.SupportedDeviceTypes;
		}

		// Boots the simulator (what opening it in Simulator.app does), unless it runs already.
		public static Task LaunchSimulatorAsync (SimDevice device)
		{
			return Task.Run (() => {
				// A simulator that is already booted is left alone, so a second call does nothing.
				if (device.State == DeviceState.Booted)
					return;
				Log (1, "Booting the simulator '{0}'", device.Name);
				if (!device.Boot (new NSDictionary (), out var error))
					throw new HostingException (20, MLResources.HE0020, device.Name, Runtime.GetNSObject (error));
			});
		}

		// Installs the (container) app on the device, and its watch app on the watch simulator.
		public static Task InstallApplicationInSimulatorAsync (SimulatorInstallConfig config)
		{
			return Task.Run (() => {
				// The main device always gets ContainerBundle. The watch device gets the bundle
				// itself if it is a watchOS app, otherwise its WatchOSAppBundle, and nothing when
				// that is null.
				Install (config.Device, config.AppBundle.ContainerBundle);
				if (config.WatchDevice != null) {
					var watch_app = config.AppBundle.IsWatchOSApp ? config.AppBundle : config.AppBundle.WatchOSAppBundle;
					if (watch_app != null)
						Install (config.WatchDevice, watch_app);
				}
			});
		}

		static void Install (SimDevice device, AppBundle bundle)
		{
			Log (0, "Installing '{0}' on '{1}'", bundle.BundleIdentifier, device.Name);
			if (!device.InstallApplication (NSUrl.FromString (new Uri (Path.GetFullPath (bundle.BundlePath)).AbsoluteUri), new NSDictionary (), out var error))
				throw new HostingException (21, MLResources.HE0021, bundle.BundlePath, device.Name, Runtime.GetNSObject (error));
		}

		public static async Task LaunchApplicationInSimulatorAsync (SimulatorLaunchConfig config)
		{
			var device = config.Device;
			var bundle = config.AppBundle;
			// DontLaunch skips only booting the simulator; the app is still launched below.
			if (!config.DontLaunch)
				await LaunchSimulatorAsync (device);
			if (!config.DontInstall)
				await InstallApplicationInSimulatorAsync (new SimulatorInstallConfig { AppBundle = bundle, Device = device, WatchDevice = config.WatchDevice });
			// When a watch device is set, the watch app is launched and this method does not
			// launch the phone app itself.
			if (config.WatchDevice != null) {
				await LaunchWatchApplicationAsync (device, config.WatchDevice, config);
				return;
			}

			var pid = device.LaunchApplication (bundle.BundleIdentifier, LaunchOptions (config), out var launch_error);
			// A pid of zero or less means the launch failed, and the error object carries the
			// reason.
			if (pid <= 0)
				throw new HostingException (22, MLResources.HE0022, bundle.BundleIdentifier, device.Name, Runtime.GetNSObject (launch_error));
			Log (0, "Launched application '{0}' on '{1}' with pid {2}", bundle.BundleIdentifier, device.Name, pid);
			if (config.WaitForNativeDebugger)
				Log (0, "The application is waiting for a native debugger to attach to the pid {0}.", pid);
			config.OnLaunched (bundle.BundleIdentifier, pid);
			// The pid is watched as a local process through System.Diagnostics.
			ObserveProcess (pid, config);
			if (config.LaunchForBackgroundFetch)
				await SendBackgroundFetchRequestAsync (device, pid);
		}

		// Reports the exit of a launched process through the config.
		static void ObserveProcess (int pid, LaunchConfig config)
		{
			Process process;
			try {
				process = Process.GetProcessById (pid);
			} catch (ArgumentException) {
				config.OnExited (null);
				return;
			}
			// WaitForExit holds a thread-pool thread until the process ends.
			Task.Run (() => {
				process.WaitForExit ();
				config.OnExited (null);
			});
		}

		public static Task SendBackgroundFetchRequestAsync (SimDevice device, int pid)
		{
			Log (0, "Sending a background fetch request to the pid {0} on '{1}'", pid, device.Name);
			// The fetch request is sent synchronously and the session is disposed right away, so
			// the returned task is already complete.
			using (var session = new DTiPhoneSimulatorSession ())
				session.DoFetchEventForPid (pid);
			return Task.CompletedTask;
		}

		// How a launch through CoreSimulator or instruments is to run the app.
		static NSDictionary LaunchOptions (LaunchConfig config)
		{
			var options = new NSMutableDictionary ();
			// A null argument list becomes an empty array and a null environment an empty
			// dictionary, so both keys are always present.
			options.Add ((NSString) "arguments", NSArray.FromStrings ((config.Arguments ?? new List<string> ()).ToArray ()));
			options.Add ((NSString) "environment", ToDictionary (config.Environment));
			if (config.StdoutPath != null)
				options.Add ((NSString) "stdout", (NSString) config.StdoutPath);
			if (config.StderrPath != null)
				options.Add ((NSString) "stderr", (NSString) config.StderrPath);
			options.Add ((NSString) "wait_for_debugger", NSNumber.FromBoolean (config.WaitForNativeDebugger));
			// The launch mode is sent by its name; for example, LaunchMode.Glance is sent as
			// 'Glance'.
			options.Add ((NSString) "launchMode", (NSString) config.LaunchMode.ToString ());
			if (config.WatchNotificationFile != null)
				options.Add ((NSString) "notificationPayload", (NSString) File.ReadAllText (config.WatchNotificationFile));
			return options;
		}

		internal static NSDictionary ToDictionary (Dictionary<string, string> dict)
		{
			var rv = new NSMutableDictionary ();
			if (dict != null) {
				foreach (var kvp in dict)
					rv.Add ((NSString) kvp.Key, (NSString) kvp.Value);
			}
			return rv;
		}

		static IDevice GetDevice (LaunchConfig config)
		{
			// The config must be a SimulatorLaunchConfig or a DeviceLaunchConfig. A simulator
			// config with no Device falls through to the cast and throws InvalidCastException.
			return (config as SimulatorLaunchConfig)?.Device ?? (IDevice) ((DeviceLaunchConfig) config).Device;
		}

		static DTXMessage Check (DTXMessage reply, IDevice device)
		{
			if (reply.Error != null)
				throw new HostingException (24, MLResources.HE0024, device.DescriptiveName, reply.Error);
			return reply;
		}

		// Shows the output of the processes launched through the channel, and reports their launch
		// and exit; output and exit wait until the launch has been reported (ready).
		internal static void Observe (DTXChannel channel, Action<int> launched, System.Action exited, Task ready)
		{
			channel.SetMessageHandler ((obj) => {
				var message = Runtime.GetNSObject<DTXMessage> (obj.Handle);
				var values = NSArray.ArrayFromHandle<NSObject> (message.OrderedValues.Handle);
				// The message object is the selector name, which picks the case; other messages
				// are ignored.
				switch (message.Object?.ToString ()) {
				case "outputReceived:fromProcess:atTime:":
					// Blocks this handler until ready completes, so output and exit never come
					// before the launch is reported.
					ready.Wait ();
					Console.Write (values [0]);
					break;
				case "processLaunched:":
					// The launched callback is what normally opens the ready gate, so this case
					// must not wait on ready.
					launched?.Invoke (((NSNumber) values [0]).Int32Value);
					break;
				case "processExited:":
					ready.Wait ();
					exited ();
					break;
				}
			});
		}

		static TaskCompletionSource<bool> Observe (DTXChannel channel, LaunchConfig config)
		{
			var ready = new TaskCompletionSource<bool> ();
			// The gate opens on the channel's launch message or on the reply in
			// LaunchWatchAppAsync, whichever comes first; TrySetResult turns the second into a
			// no-op.
			Observe (channel, (pid) => {
				config.OnLaunched (config.AppBundle.BundleIdentifier, pid);
				ready.TrySetResult (true);
			}, () => config.OnExited (null), ready.Task);
			return ready;
		}

		// Launches the watch app of the config on the watch paired with the container device.
		static async Task<int> LaunchWatchAppAsync (IDevice container, LaunchConfig config)
		{
			var channel = (await container.GetPrimaryInstrumentsServerAsync ()).CreateWatchProcessControlChannel ();
			var ready = Observe (channel, config);
			var message = DTXMessage.MessageWithSelector (new Selector ("launchWatchAppWithBundleIdentifier:options:"), config.AppBundle.BundleIdentifier, LaunchOptions (config), IntPtr.Zero);
			// An error reply throws HE0024 through Check; otherwise the reply object is the pid.
			var pid = ((NSNumber) Check (await channel.SendControlAsync (message), container).Object).Int32Value;
			config.OnLaunched (config.AppBundle.BundleIdentifier, pid);
			ready.TrySetResult (true);
			return pid;
		}

		static async Task LaunchWatchApplicationAsync (SimDevice device, SimDevice watch, SimulatorLaunchConfig config)
		{
			var pid = await LaunchWatchAppAsync (device, config);
			Log (0, "Launched watch application '{0}' on '{1}' with pid {2} ({3})", config.AppBundle.BundleIdentifier, watch.Name, pid, config.LaunchMode);
		}

		public static async Task LaunchWatchApplicationOnDeviceAsync (DeviceLaunchConfig config)
		{
			var device = config.Device;
			// A watch serves as its own watch device; a phone looks up its paired watch, which may
			// be null.
			config.WatchDevice = device.IsWatchOS ? device : await device.LookupWatchDeviceAsync ();
			// The request goes to the instruments server of the container device, which is the
			// phone when device is a watch.
			await LaunchWatchAppAsync (await ((IDevice) device).LookupContainerDeviceAsync (), config);
		}

		public static async Task KillWatchAppAsync (IDevice device, AppBundle bundle)
		{
			// Falls back to the device itself when no container is found.
			var container = await device.LookupContainerDeviceAsync () ?? device;
			var channel = (await container.GetPrimaryInstrumentsServerAsync ()).CreateWatchProcessControlChannel ();
			// The reply object is the number of processes killed, and it is logged.
			var reply = Check (await channel.SendControlAsync (DTXMessage.Create ("killWatchAppWithBundleIdentifier:", bundle.BundleIdentifier)), container);
			Log (0, "Killed {0} process(es) of the watch app '{1}'.", reply.Object, bundle.BundleIdentifier);
		}

		// Reports the launch and exit of the extension when something (the today view) launches it.
		public static async Task ObserveExtensionAsync (LaunchConfig config)
		{
			var device = GetDevice (config);
			var channel = (await device.GetPrimaryInstrumentsServerAsync ()).CreateProcessControlChannel ();
			// The handlers are added before observing starts, so the first launch message is
			// already logged.
			config.Launched += (sender, ea) => Log (0, "Launched extension '{0}' on '{1}' with pid {2}", ea.BundleIdentifier, device.DescriptiveName, ea.Pid);
			config.Exited += (sender, ea) => Log (0, "Extension '{0}' terminated.", config.AppBundle.BundleIdentifier);
			Observe (channel, config);
			var message = DTXMessage.MessageWithSelector (new Selector ("observeExtensionWithBundleIdentifier:options:"), config.AppBundle.BundleIdentifier, LaunchOptions (config), IntPtr.Zero);
			// Only an error reply matters here. Launch and exit of the extension arrive later as
			// channel messages handled by Observe.
			Check (await channel.SendControlAsync (message), device);
		}

		public static async Task LaunchTodayViewForExtensionsAsync (LaunchConfig config, IDevice device, string bundleId)
		{
			var channel = (await device.GetPrimaryInstrumentsServerAsync ()).CreateProcessControlChannel ();
			// The reply object, logged at verbosity 1, is the number of extensions the today view
			// launched.
			var reply = Check (await channel.SendControlAsync (DTXMessage.Create ("launchTodayViewForExtensionsOfApplication:", bundleId)), device);
			Log (1, "The today view of '{0}' launched {1} extension(s).", bundleId, reply.Object);
		}
	}
}
