/*
 * Separates install failures, passing the native status and method name on.
 */
using Xamarin.Hosting;

namespace Xamarin.Installation
{
	public class FailedInstallException : MobileDeviceException {
		public FailedInstallException (uint result, string method) : base (result, method)
		{
		}
	}
}
