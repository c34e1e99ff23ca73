using System;
using System.Threading.Tasks;

using Xamarin.Localization.Mlaunch;

namespace Xamarin.Hosting {
	// Finds the devices connected to this computer, as MobileDevice.framework reports them.
	public static class DeviceDiscovery {
		static readonly TimeSpan find_timeout = TimeSpan.FromSeconds (3);

		public static bool IncludeWirelessDevices { get; set; } = true;

		// Calls back for each device that connects within the timeout, until the callback returns true.
		static async Task Enumerate (TimeSpan timeout, Func<RealDevice, bool> callback)
		{
			// Continuations run asynchronously, so completing the task from the MobileDevice
			// callback does not run the awaiting code on that thread.
			var done = new TaskCompletionSource<bool> (TaskCreationOptions.RunContinuationsAsynchronously);
			AMDeviceNotificationCallback notified = (ref AMDeviceNotificationCallbackInfo info, IntPtr context) => {
				// Only connect messages count. Once a callback has returned true, later devices
				// are ignored and the callback is not called again.
				if (info.Message == MobileDevice.ADNCI_MSG_CONNECTED && !done.Task.IsCompleted && callback (new RealDevice (info.Device)))
					done.TrySetResult (true);
			};
			var rv = MobileDevice.AMDeviceNotificationSubscribe (notified, 0, 0, IntPtr.Zero, out var notification);
			if (rv != 0)
				throw new MobileDeviceException (rv, "AMDeviceNotificationSubscribe");
			// Returns at the first match or at the timeout, whichever comes first; running out of
			// time is not an error here.
			await Task.WhenAny (done.Task, Task.Delay (timeout));
			MobileDevice.AMDeviceNotificationUnsubscribe (notification);
			// Keeps the delegate alive until after unsubscribing, so native code never calls a
			// collected delegate.
			GC.KeepAlive (notified);
		}

		public static Task EnumerateDevicesAsync (TimeSpan timeout, Func<RealDevice, Task> callback)
		{
			return Enumerate (timeout, (device) => {
				// The async callback is waited for synchronously, so devices are handled one at a
				// time. Returning false keeps the enumeration going until the timeout.
				if (IncludeWirelessDevices || device.InterfaceType != InterfaceType.WiFi)
					callback (device).GetAwaiter ().GetResult ();
				return false;
			});
		}

		// The first device that matches, or null.
		internal static async Task<RealDevice> FindAsync (Func<RealDevice, bool> predicate)
		{
			RealDevice rv = null;
			await Enumerate (find_timeout, (device) => {
				if (!predicate (device))
					return false;
				rv = device;
				return true;
			});
			return rv;
		}

		public static Task<RealDevice> FindDeviceAsync (string name)
		{
			return FindDeviceAsync (name, false, false);
		}

		// The device with the name or UDID; without a name, the device connected to this computer
		// (a phone or tablet on USB before any other).
		public static async Task<RealDevice> FindDeviceAsync (string name, bool wirelessOnly, bool usbOnly)
		{
			RealDevice fallback = null;
			var rv = await FindAsync ((device) => {
				if ((wirelessOnly && device.InterfaceType != InterfaceType.WiFi) || (usbOnly && device.InterfaceType != InterfaceType.USB))
					return false;
				if (!string.IsNullOrEmpty (name))
					return device.Name == name || device.UUID == name;
				// Without a name, a USB device that is not a watch wins at once. Otherwise the
				// first other device seen is remembered and used after the timeout.
				if (device.InterfaceType == InterfaceType.USB && !device.IsWatchOS)
					return true;
				fallback = fallback ?? device;
				return false;
			}) ?? fallback;
			if (rv == null)
				throw string.IsNullOrEmpty (name) ? new HostingException (28, MLResources.HE0028) : new HostingException (27, MLResources.HE0027, name);
			return rv;
		}
	}
}
