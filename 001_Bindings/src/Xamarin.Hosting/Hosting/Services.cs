using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
			XcodeLocator.DeveloperDirectory = developerDirectory;
			// CoreSimulator finds the simulator runtimes and device types of this Xcode there.
			Environment.SetEnvironmentVariable ("DEVELOPER_DIR", developerDirectory);
		}

		static void Log (int min_verbosity, string format, params object [] args)
		{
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
				if (device.State == DeviceState.Booted)
					return;
				Log (1, "Booting the simulator '{0}'", device.Name);
				if (!device.Boot (new NSDictionary (), out var error))
					throw new HostingException (20, MLResources.HE0020, device.Name, Runtime.GetNSObject (error));
			});
		}

		public static Task InstallApplicationInSimulatorAsync (SimulatorInstallConfig config)
		{
			return Task.Run (() => {
				var device = config.Device;
				var bundle = config.AppBundle.ContainerBundle;
				Log (0, "Installing '{0}' on '{1}'", bundle.BundleIdentifier, device.Name);
				if (!device.InstallApplication (NSUrl.FromString (new Uri (Path.GetFullPath (bundle.BundlePath)).AbsoluteUri), new NSDictionary (), out var error))
					throw new HostingException (21, MLResources.HE0021, bundle.BundlePath, device.Name, Runtime.GetNSObject (error));
			});
		}

		public static async Task LaunchApplicationInSimulatorAsync (SimulatorLaunchConfig config)
		{
			var device = config.Device;
			var bundle = config.AppBundle;
			if (!config.DontInstall)
				await InstallApplicationInSimulatorAsync (new SimulatorInstallConfig { AppBundle = bundle, Device = device, WatchDevice = config.WatchDevice });
			if (!config.DontLaunch)
				await LaunchSimulatorAsync (device);
			if (config.WatchDevice != null) {
				await LaunchWatchApplicationAsync (device, config.WatchDevice, config);
				return;
			}

			var options = new NSMutableDictionary ();
			options.Add ((NSString) "arguments", NSArray.FromStrings ((config.Arguments ?? new System.Collections.Generic.List<string> ()).ToArray ()));
			var environment = new NSMutableDictionary ();
			if (config.Environment != null) {
				foreach (var kvp in config.Environment)
					environment.Add ((NSString) kvp.Key, (NSString) kvp.Value);
			}
			options.Add ((NSString) "environment", environment);
			if (config.StdoutPath != null)
				options.Add ((NSString) "stdout", (NSString) config.StdoutPath);
			if (config.StderrPath != null)
				options.Add ((NSString) "stderr", (NSString) config.StderrPath);
			options.Add ((NSString) "wait_for_debugger", NSNumber.FromBoolean (config.WaitForNativeDebugger));

			var pid = device.LaunchApplication (bundle.BundleIdentifier, options, out var launch_error);
			if (pid <= 0)
				throw new HostingException (22, MLResources.HE0022, bundle.BundleIdentifier, device.Name, Runtime.GetNSObject (launch_error));
			Log (0, "Launched application '{0}' on '{1}' with pid {2}", bundle.BundleIdentifier, device.Name, pid);
			if (config.WaitForNativeDebugger)
				Log (0, "The application is waiting for a native debugger to attach to the pid {0}.", pid);
			config.OnLaunched (bundle.BundleIdentifier, pid);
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
			Task.Run (() => {
				process.WaitForExit ();
				config.OnExited (null);
			});
		}

		public static Task SendBackgroundFetchRequestAsync (SimDevice device, int pid)
		{
			Log (0, "Sending a background fetch request to the pid {0} on '{1}'", pid, device.Name);
			using (var session = new DTiPhoneSimulatorSession ())
				session.DoFetchEventForForPid (pid);
			return Task.CompletedTask;
		}
	}
}
