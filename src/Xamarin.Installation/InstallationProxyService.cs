/*
 * Installs, upgrades, uninstalls and looks up apps on a device through native mobile-device calls.
 * InstallApplicationBundle makes the app path absolute, picks a shadow directory next to the build
 * output or in the temp folder, and passes it with the other install options in one dictionary.
 * Non-zero status codes are turned into exceptions carrying the status.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xamarin.Hosting;
using Xamarin.Launcher;

using CF = CoreFoundation;
using NS = Foundation;
using OSX = ObjCRuntime;

namespace Xamarin.Installation
{
	public class InstallationProxyService {
		nint am_device;
		/// <summary>
		/// Installation proxy connection; only SafeUpgradeApplication and InstallApplication pass
		/// it to their native calls.
		/// </summary>
		nint fd;

		public InstallationProxyService (nint am_device, nint fd)
		{
			this.am_device = am_device;
			this.fd = fd;
		}

		public InstallationProxyService (RealDevice d) : this (d.AMDevice, d.SecureStartService ("com.apple.mobile.installation_proxy"))
		{
		}

		/// <summary>
		/// Builds a cache path from the parents of app_path and uses it only if its mtouch-cache
		/// folder already exists; otherwise a fixed temp folder is used, created if missing.
		/// Example: "/src/Proj/bin/iPhone/Debug/Foo.app" gives app_name "Debug", project_name
		/// "iPhone" and root_dir "/src/Proj", so the result is
		/// "/src/Proj/obj/iPhone/Debug/mtouch-cache/install-shadow-directory".
		/// </summary>
		public static string GetShadowDirectory (string app_path)
		{
			string result = null;
			try {
				var app_name = Path.GetFileName (Path.GetDirectoryName (app_path));
				var project_name = Path.GetFileName (Path.GetDirectoryName (Path.GetDirectoryName (app_path)));
				var root_dir = Path.GetDirectoryName (Path.GetDirectoryName (Path.GetDirectoryName (Path.GetDirectoryName (app_path))));
				var obj_dir = Path.Combine (root_dir, "obj");
				var cache_dir = Path.Combine (obj_dir, project_name, app_name, "mtouch-cache");
				if (Directory.Exists (cache_dir))
					result = Path.Combine (cache_dir, "install-shadow-directory");
			} catch (Exception e) {
				// A path with too few parents makes root_dir null and Path.Combine throw; the
				// error is only logged and the temp fallback applies.
				Driver.Log (1, "Non-fatal exception while trying to find mtouch-cache: {0}", e);
			}

			if (result == null)
				result = Path.Combine (Path.GetTempPath (), "Xamarin.iOS_InstallShadowPath");

			if (!Directory.Exists (result))
				Directory.CreateDirectory (result);

			return result;
		}

		public void UninstallBundleId (string bundle_id, ProgressCallback callback)
		{
            using (CF.CFString cfstr = new CF.CFString (bundle_id))
            using (NS.NSMutableDictionary dict = new NS.NSMutableDictionary ()) {
                // The bundle id and an empty options dictionary go in as native handles; both
                // wrappers stay alive until the call returns.
                var rv = MobileDevice.AMDeviceSecureUninstallApplication (IntPtr.Zero, am_device, cfstr.Handle, dict.Handle, callback, IntPtr.Zero);
                if (rv != 0)
                    throw new MobileDeviceException (rv, "AMDeviceSecureUninstallApplication");
            }
		}

		//https://www.theiphonewiki.com/wiki/MobileInstallation
		public void InstallApplicationBundle (string app_path, string bundle_id, ProgressCallback callback, string shadow_directory = null) {
			// Made absolute first because GetShadowDirectory walks this path's parent directories
			// and the bundle URL is built from it.
			app_path = Path.GetFullPath (app_path);
			if (shadow_directory == null)
				shadow_directory = GetShadowDirectory (app_path);

			if (Driver.Verbosity > 0)
				Console.WriteLine ("Shadow directory: {0}", shadow_directory);

			using (var install_settings = new NS.NSMutableDictionary()) {
				// These 2 are new with XF 11! Passing them along makes all the difference.
				install_settings.Add ((NS.NSString)"PackageType", (NS.NSString)"Developer");
				install_settings.Add ((NS.NSString)"UserInitiated", NS.NSNumber.FromBoolean (true));

				// same as XF 10
				install_settings.Add ((NS.NSString)"IsUserInitiated", NS.NSNumber.FromBoolean (true));
				install_settings.Add ((NS.NSString)"PreferWifi", NS.NSNumber.FromBoolean (true));
				install_settings.Add ((NS.NSString)"ShadowParentKey", Installer.NSUrlFromString (shadow_directory));
				install_settings.Add ((NS.NSString)"SkipWatchAppInstall", NS.NSNumber.FromBoolean (true));
				install_settings.Add ((NS.NSString)"CFBundleIdentifier", (NS.NSString)bundle_id);

				// XF11 command:
				//AMDeviceSecureInstallApplicationBundle(AMDeviceRef device, CFURLRef bundle, CFDictionaryRef options, void *post_notification, context)

				using (CF.CFUrl app_url = Installer.UrlFromString (app_path)) {
					// -1 means nothing was saved; the copy is made and restored only when
					// verbosity is above 3, the same test used after the call.
					var revert_stdout = -1;
					if (Driver.Verbosity > 3) {
						// AMDeviceSecureInstallApplicationBundle writes a bunch of stuff to stdout without
						// any regard for level of verbosity, so we just have to close/redirect stdout at
						// this point, since the option to print output is passed out-of-band.
						revert_stdout = dup (2);
						// Descriptor 2 is copied into revert_stdout before it is closed, so dup2
						// after the native call can put the original back.
						close (2);
						Console.WriteLine ("Calling AMDeviceSecureInstallApplicationBundle (0x{0}, {1}, options, callback)", am_device.ToString ("x"), app_url);
						Console.WriteLine ("    options:");
						Console.WriteLine ("        {0}", install_settings.ToString ().Replace ("\n", "\n    "));
					}
					var rv = MobileDevice.AMDeviceSecureInstallApplicationBundle (am_device, app_url.Handle, install_settings.Handle, callback);
					if (Driver.Verbosity > 3) {
						// Restores descriptor 2 from the saved copy, then closes the copy so no
						// extra descriptor stays open.
						dup2 (revert_stdout, 2);
						close (revert_stdout);
					}

					if (rv != 0)
						throw new FailedInstallException (rv, "AMDeviceSecureInstallApplicationBundle");
				}
			}
		}

		public void SafeUpgradeApplication (CF.CFUrl app_url, ProgressCallback callback)
		{
			using (var key = new NS.NSString ("PackageType"))
			using (var val = new NS.NSString ("Developer"))
			using (var dict = NS.NSDictionary.FromObjectAndKey (val, key)) {
				uint rv = MobileDevice.AMDeviceSecureUpgradeApplication (fd, am_device, app_url.Handle, dict.Handle, callback, IntPtr.Zero);
				if (rv != 0)
					throw new FailedInstallException (rv, "AMDeviceSecureTransferPath");
			}
		}

		public void InstallApplication (CF.CFUrl app_url, ProgressCallback callback)
		{
			using (var key = new NS.NSString ("PackageType"))
			using (var val = new NS.NSString ("Developer"))
			using (var dict = NS.NSDictionary.FromObjectAndKey (val, key)) {
				uint rv = MobileDevice.AMDeviceSecureInstallApplication (fd, am_device, app_url.Handle, dict.Handle, callback, IntPtr.Zero);
				if (rv != 0)
					throw new FailedInstallException (rv, "AMDeviceInstallApplication");
			}
		}

		/// <summary>
		/// Fetches the device's whole app table and picks one entry by bundle id, returning null
		/// when the id is absent; both dictionary wrappers are disposed after the value is read.
		/// </summary>
		string LookupApplicationProperty (string bundleId, string property)
		{
			var rv = MobileDevice.AMDeviceLookupApplications (am_device, IntPtr.Zero, out var apps);
			if (rv != 0)
				throw new FailedInstallException (rv, "AMDeviceLookupApplications");

			using (var d = OSX.Runtime.GetNSObject<NS.NSDictionary> (apps)) {
				using (var a = d [bundleId] as NS.NSDictionary) {
					if (a == null)
						return null;
					return (NS.NSString) a [property];
				}
			}
		}

		public string LookupApplicationExecutable (string bundleId)
		{
			return LookupApplicationProperty (bundleId, "CFBundleExecutable");
		}

		public string LookupApplication (string bundleId)
		{
			return LookupApplicationProperty (bundleId, "Path");
		}

		[DllImport ("/usr/lib/libSystem.dylib")]
		static extern int close (int fd);
		[DllImport ("/usr/lib/libSystem.dylib")]
		static extern int dup (int fd);
		[DllImport ("/usr/lib/libSystem.dylib")]
		static extern int dup2 (int fd, int fd2);
	}
}
