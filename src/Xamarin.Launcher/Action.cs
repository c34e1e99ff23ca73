using System;

namespace Xamarin.Launcher {
	// What mlaunch was asked to do. Each simulator action is the set of steps it takes (booting
	// the simulator, installing, launching the bundle or a bundle id), so that options combine
	// (Driver.SetAction) and --quiet-simulator can take the boot step out.
	[Flags]
	public enum Action {
		None = 0,
		LaunchSimulator = 1 << 0,
		InstallSim = 1 << 1,
		LaunchSimBundle = 1 << 2,
		LaunchSimBundleId = 1 << 3,
		InstallAndLaunchSimBundle = LaunchSimulator | InstallSim | LaunchSimBundle,
		// without LaunchSimulator, so that it stays DebugSim with --quiet-simulator (the launch boots the simulator unless quiet)
		DebugSim = InstallSim | LaunchSimBundle | 1 << 4,
		LaunchSimulatorAndLaunchBundleId = LaunchSimulator | LaunchSimBundleId,
		InstallAndLaunchSimBundleId = InstallSim | LaunchSimulatorAndLaunchBundleId,

		/// <summary>
		/// Each value from Help onward is a single bit. KillAndLaunch is the only combined device
		/// action, so a HasFlag test for LaunchDevice or KillApp also matches it.
		/// </summary>
		Help = 1 << 5,
		Version = 1 << 6,
		ListApps = 1 << 7,
		ListSimulators = 1 << 8,
		ListDevices = 1 << 9,
		InstallDevice = 1 << 10,
		UninstallDevice = 1 << 11,
		LaunchDevice = 1 << 12,
		LaunchDeviceBundleId = 1 << 13,
		DebugDevice = 1 << 14,
		KillApp = 1 << 15,
		KillAndLaunch = KillApp | LaunchDevice,
		LogDev = 1 << 16,
		ListCrashReports = 1 << 17,
		DownloadCrashReport = 1 << 18,
		DownloadCrashReports = 1 << 19,
		IsAppInstalled = 1 << 20,
		LaunchWatchApp = 1 << 21,
		KillWatchApp = 1 << 22,
		CreateTcpTunnel = 1 << 23,
	}
}
