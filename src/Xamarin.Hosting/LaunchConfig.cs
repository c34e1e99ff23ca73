/*
 * Describes a launch: bundle, arguments, environment, output paths, modes and ports, with device
 * and simulator subclasses and a separate install config. Launchers report through OnLaunched and
 * OnExited. OnExited completes ExitedTask at most once, so Exited fires only for the first report,
 * whether it is a success or an error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Hosting.Bindings;

namespace Xamarin.Hosting {
	public enum LaunchMode {
		Default,
		Glance,
		Notification,
		Complication,
	}

	public class LaunchedEventArgs : EventArgs {
		public LaunchedEventArgs (string bundleIdentifier, int pid)
		{
			BundleIdentifier = bundleIdentifier;
			Pid = pid;
		}

		public string BundleIdentifier { get; }
		public int Pid { get; }
	}

	// What to launch and how; the launch reports its process through Launched and Exited.
	public class LaunchConfig {
		/// <summary>
		/// RunContinuationsAsynchronously keeps awaiters of ExitedTask from running inline on the
		/// thread that reports the exit.
		/// </summary>
		readonly TaskCompletionSource<bool> exited = new TaskCompletionSource<bool> (TaskCreationOptions.RunContinuationsAsynchronously);

		public AppBundle AppBundle { get; set; }
		public string StdoutPath { get; set; }
		public string StderrPath { get; set; }
		public List<string> Arguments { get; set; }
		public Dictionary<string, string> Environment { get; set; }
		public string AssetsPath { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public string WatchNotificationFile { get; set; }
		public bool LaunchForBackgroundFetch { get; set; }
		public bool AttachNativeDebugger { get; set; }
		public bool DisableMemoryLimits { get; set; }
		public bool WaitForExit { get; set; }
		public bool WaitForNativeDebugger { get; set; }
		/// <summary>
		/// RealDevice.CreateTcpTunnel listens on MacPort on loopback and forwards each connection
		/// to DevicePort on the device.
		/// </summary>
		public ushort DevicePort { get; set; }
		public ushort MacPort { get; set; }

		public event EventHandler<LaunchedEventArgs> Launched;
		public event EventHandler Exited;

		public Task ExitedTask => exited.Task;

		public void OnLaunched (string bundleId, int pid)
		{
			Launched?.Invoke (this, new LaunchedEventArgs (bundleId, pid));
		}

		public void OnExited (Exception error)
		{
			// Once the task has completed, both TrySet calls return false, so later reports
			// neither change the outcome nor raise Exited again.
			if (error == null ? exited.TrySetResult (true) : exited.TrySetException (error))
				Exited?.Invoke (this, EventArgs.Empty);
		}
	}

	public class DeviceLaunchConfig : LaunchConfig {
		public RealDevice Device { get; set; }
		public RealDevice WatchDevice { get; set; }
		public bool WaitForUnlock { get; set; }
		public bool TcpTunnel { get; set; }
	}

	public class SimulatorLaunchConfig : LaunchConfig {
		public SimDevice Device { get; set; }
		public SimDevice WatchDevice { get; set; }
		public bool DontLaunch { get; set; }
		public bool DontInstall { get; set; }
		public bool FixWeakSystemLibraryReferences { get; set; }
	}

	public class SimulatorInstallConfig {
		public AppBundle AppBundle { get; set; }
		public SimDevice Device { get; set; }
		public SimDevice WatchDevice { get; set; }
		public bool FixWeakSystemLibraryReferences { get; set; }
	}
}
