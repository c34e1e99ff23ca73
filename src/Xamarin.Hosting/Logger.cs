using System;

namespace Xamarin.Hosting {
	public static class Logger {
		// Streams the syslog of the device (by name or UDID, or the connected device) to the
		// console until the stream ends; what names no device is a message, printed as it is.
		public static void LogToConsole (string device_name)
		{
			// An empty name lets FindDeviceAsync pick the device; any other name must match either
			// the device name or its UUID exactly.
			var device = string.IsNullOrEmpty (device_name)
				? DeviceDiscovery.FindDeviceAsync (device_name).GetAwaiter ().GetResult ()
				: DeviceDiscovery.FindAsync (v => v.Name == device_name || v.UUID == device_name).GetAwaiter ().GetResult ();
			if (device == null) {
				Console.WriteLine (device_name);
				return;
			}
			// The relay is started and read inside the session, and the session is stopped even if
			// the copy throws.
			device.ExecuteWithSession (() => {
				var service = device.SecureStartService ("com.apple.syslog_relay");
				var buffer = new byte [4096];
				nint read;
				using (var stdout = Console.OpenStandardOutput ()) {
					// The copy ends when a receive returns zero or less; each chunk is written out
					// as soon as it arrives.
					while ((read = MobileDevice.AMDServiceConnectionReceive (service, buffer, buffer.Length)) > 0)
						stdout.Write (buffer, 0, (int) read);
				}
				// The service connection is invalidated before ExecuteWithSession stops the
				// session.
				MobileDevice.AMDServiceConnectionInvalidate (service);
			});
		}
	}
}
