/*
 * Two exception types that carry numeric codes. HostingException formats its message only when
 * arguments are given, so a format with literal braces and no arguments passes through unchanged.
 * MobileDeviceException shows the code as eight hex digits and adds a readable suffix for a few
 * known codes.
 */
using System;

namespace Xamarin.Hosting {
	// An error of the hosting layer, shown as 'error HEnnnn: message'.
	public class HostingException : Exception {
		public HostingException (int code, string format, params object [] args)
			: base (args == null || args.Length == 0 ? format : string.Format (format, args))
		{
			Code = code;
		}

		public int Code { get; }
	}

	// A MobileDevice.framework function that returned an error code.
	public class MobileDeviceException : Exception {
		public MobileDeviceException (uint code, string method)
			: base (string.Format ("{0} failed with error 0x{1:X8}{2}", method, code, Describe (code)))
		{
			Code = code;
		}

		public uint Code { get; }

		static string Describe (uint code)
		{
			switch (code) {
			case 0xE8000015:
				return " (the device is not paired with this computer)";
			case 0xE800001A:
				return " (the session could not be started)";
			case 0xE8000022:
				return " (the service is not available on the device)";
			case 0xE8008015:
				return " (no valid provisioning profile was found for the application)";
			case 0xE8000081:
				return " (the application is not installed)";
			default:
				// Unknown codes add no suffix, giving for example 'AMDeviceConnect failed with
				// error 0x00000001'.
				return string.Empty;
			}
		}
	}
}
