/*
 * Flags for the device kinds to install to; All sets both bits.
 */
namespace Xamarin.Bundler {
	[System.Flags]
	public enum InstallTarget {
		None = 0,
		iOSDevice = 1,
		WatchOSDevice = 2,
		All = iOSDevice | WatchOSDevice,
	}
}
