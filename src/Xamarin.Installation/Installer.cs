/*
 * Installs, launches, kills and lists apps on a physical device, and lists or downloads its crash
 * reports. Each public entry point opens a device session through ExecuteWithSessionAsync, runs
 * its work inside it, and always stops the session afterwards. Installing runs two separate
 * sessions: one to transfer the app, then one to install it. The transfer and install routines are
 * chosen by UploadMode, which checks marker files again on every read. Most operations turn
 * failures into warnings, and InstallProgressCallback prints progress that the native transfer and
 * install calls report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Xml;

using CoreFoundation;
using Foundation;
using ObjCRuntime;

using Xamarin.Debugging;
using Xamarin.Hosting;
using Xamarin.Launcher;

using AppKit;

namespace Xamarin.Installation {
	public class Installer {
		/// <summary>
		///    Determines the way applications are uploaded to
		///       the device.  
		/// </summary>
		///
		/// <remarks>
		///    The valid upload modes are Old, Delta, Bundle and Bundle2.
		///
		///    This is controlled via the presence of a *-install-mode
		///    file in the MonoTouch directory.
		///
		///    The code first looks for a "old-install-mode" file, if
		///    the file is found, it will use the Old MobileDevice method
		///    of file copying.
		///
		///    A "fast-install-mode" file is reported as an error.
		///
		///    Older versions of MobileDevice.framework, or a
		///    delta-install-mode file, enable the delta transfer mechanism.
		///
		///    Otherwise it looks for bundle-install-mode, and falls back
		///    to Bundle2 if that is not found either.
		/// </remarks>
		internal enum UploadModes {
			Old,
			Delta,
			Bundle,
			Bundle2
		}
		/// <summary>
		/// Checks run in a fixed order, so an old-install-mode file wins over everything else. A
		/// version below 757.1 forces Delta even when a bundle-install-mode file exists. The
		/// property is recomputed on every access, so its log line prints each time it is read.
		/// </summary>
		internal static UploadModes UploadMode {
			get	{
				var old_install_mode = File.Exists (Path.Combine (Driver.MonoTouchDirectory, "old-install-mode"));
				if (old_install_mode) {
					Console.WriteLine ($"Using old install mode because the file {Path.Combine (Driver.MonoTouchDirectory, "old-install-mode")} is present.");
					return UploadModes.Old;
				} else if (File.Exists (Path.Combine (Driver.MonoTouchDirectory, "fast-install-mode"))) {
					throw ErrorHelper.CreateError (1034, Xamarin.Localization.Mlaunch.MLResources.ML1034, Path.Combine (Driver.MonoTouchDirectory, "fast-install-mode"));
				} else if (MobileDevice.MobileDeviceVersionNumber < 757.1) {
					Console.WriteLine ($"Using delta install mode because the version of the installed MobileDevice.framework is {MobileDevice.MobileDeviceVersionNumber}.");
					return UploadModes.Delta;
				} else if (File.Exists (Path.Combine (Driver.MonoTouchDirectory, "delta-install-mode"))) {
					Console.WriteLine ($"Using delta install mode because the file {Path.Combine (Driver.MonoTouchDirectory, "delta-install-mode")} is present.");
					return UploadModes.Delta;
				} else if (File.Exists (Path.Combine (Driver.MonoTouchDirectory, "bundle-install-mode"))) {
					Console.WriteLine ($"Using bundle install mode because the file {Path.Combine (Driver.MonoTouchDirectory, "bundle-install-mode")} is present.");
					return UploadModes.Bundle;
				} else {
					return UploadModes.Bundle2;
				}
			}
		}

		delegate Task Executor (RealDevice d);

		/// <summary>
		/// Opens a session on the named device, runs the action, and stops the session even when
		/// the action throws. Errors from StopSession are swallowed so they cannot replace the
		/// action's own exception.
		/// </summary>
		static async Task ExecuteWithSessionAsync (string deviceName, Executor action)
		{
			var dev = await DeviceDiscovery.FindDeviceAsync (deviceName, false, false);
			dev.StartSession ();
			try {
				await action (dev);
			} finally {
				try {
					dev.StopSession ();
				} catch {}
			}
		}

		/// <summary>
		/// Upload path for the Old mode. If the app contains a provisioning profile, the upload
		/// goes ahead only when that profile lists this device's UUID; otherwise it logs a message
		/// and returns without uploading. The profile is installed only when no profile on the
		/// device has the same UUID. The app directory is then copied through the file service into
		/// PublicStaging, where InstallApplication reads it in the next session.
		/// </summary>
		static void UploadApplication (RealDevice d, string app_path)
		{
			var provisioning_profile_path = Path.Combine(app_path, "embedded.mobileprovision");
			if (File.Exists (provisioning_profile_path)) {
				var profile = MobileDevice.MISProfileCreateWithFile (provisioning_profile_path);
				var uuid = NSString.FromHandle (MobileDevice.MISProvisioningProfileGetUUID (profile, IntPtr.Zero));
				var devices = MobileDevice.MISProvisioningProfileGetProvisionedDevices(profile);
				if (devices == null || devices.Length == 0) {
					Console.WriteLine ("This application has been signed with a provisioning profile which does not include any device");
					return;
				}

				bool install = true;
				var profiles = d.CopyProvisioningProfiles (0);
				if (profiles == null){
					Console.WriteLine ("The provisioning profiles could not be copied into the device");
					return;
				}
				var found = false;
				// Keeps scanning after a match; found only records whether any entry equals the
				// device UUID.
				for (int j = 0; j < devices.Length; j++) {
					var device_id = devices [j];
					if (string.Equals (device_id, d.UUID))
						found = true;
				}
				if (!found) {
					Console.WriteLine ("This application has been signed with a provisioning profile which does not include this device");
					return;
				}

				// Skips installing the profile when the device already holds one with this UUID,
				// which avoids installing a duplicate.
				for (nuint i = 0; i < profiles.Count; i++) {
					var nsh = profiles.GetItem<NSObject> (i);
					var these_uuids = NSString.FromHandle (MobileDevice.MISProvisioningProfileGetUUID (nsh.Handle, IntPtr.Zero));
					if (these_uuids.Equals (uuid)){
						install = false;
						break;
					}
				}

				if (install) {
					Console.WriteLine ("Installing provisioning profile...");
					d.InstallProvisioningProfile (profile);
				}
			}

			var service = new AFCService (d);
			Console.WriteLine ("Initializing file service...");
			service.Open ();


			Console.WriteLine ("Uploading application");
			try {
				service.UploadDirectory ("PublicStaging", app_path);
			} finally {
				service.Close ();
			}
			Console.WriteLine ("Finalizing file service...");
		}

		/// <summary>
		/// Progress callback handed to the native transfer and install calls. Any exception is
		/// caught and printed, so nothing is thrown back to the native caller. A dictionary with an
		/// Error key prints the error and its description, then returns.
		/// </summary>
		internal static void InstallProgressCallback (nint dict, nint context)
		{
			try {
				using (var dictionary = Runtime.GetNSObject<NSDictionary> (dict)) {
					if (dictionary.ContainsKey ((NSString) "Error")) {
							NSString e = (NSString) dictionary ["Error"];
							NSString description = (NSString) dictionary ["ErrorDescription"];
							Console.WriteLine (" {0}: {1}", e, description);
							return;
					}

					NSString status = (NSString) dictionary ["Status"];
					NSNumber percent_reference = (NSNumber) dictionary ["PercentComplete"];
					// for some reason some AMDeviceSecureTransferPath notifications are missing the wrapper around the percent value
					if (percent_reference == null)
						return;
					var percent = percent_reference.Int32Value;
					// When InstallProgress is on, the Path entry, if present, and the raw
					// percentage are printed, and the verbosity-based output below is skipped.
					if (Driver.InstallProgress) {
						var keys = dictionary.Keys;
						var values = dictionary.Values;
						for (int i = 0; i < keys.Length; i++) {
							var key = (NSString) keys [i];
							if ((string) key == "Path") {
								var path = (string) (NSString) values [i];
								Console.WriteLine (" {0} - Path: {1}", status, path);
								break;
							}
						}
						Console.WriteLine (" {0} - PercentComplete: {1}%", status, percent.ToString ());
						return;
					}

					if (Driver.Verbosity > 0)
						Console.WriteLine (" {0}: {1}%", status, (50 + (percent / 2)));

					if (Driver.Verbosity > 1) {
						var keys = dictionary.Keys;
						var values = dictionary.Values;

						// At verbosity above 1, prints every key. Known numeric keys are formatted
						// as integers and string keys as text; any other key prints as "Unknown".
						for (int i = 0; i < keys.Length; i++) {
							var key = keys [i];
							var value = values [i];
							var k = (NSString) key;
							string s = string.Empty;
							switch ((string) k) {
							case "TotalBytes":
							case "NumBytes":
								s = ((NSNumber) dictionary [k]).Int64Value.ToString ();
								break;
							case "TotalFiles":
							case "NumFiles":
							case "PercentComplete":
								s = ((NSNumber) dictionary [k]).Int32Value.ToString ();
								break;
							case "Status":
							case "Path":
								s = (string) (NSString) value;
								break;
							default:
								s = "Unknown";
								break;
							}
							Console.WriteLine ("  {0}: {1}", k, s);
						}
					}
				}
			} catch (Exception ex) {
				Console.WriteLine ("Progress reporting failed: {0}", ex.Message);
			}
		}

		public static CFUrl UrlFromString (string app_path)
		{
			string url = "file://localhost" + Uri.EscapeDataString(Path.GetFullPath(app_path)).Replace("%2F", "/") + "/";
			return CFUrl.FromUrlString (url, null);
		}

		public static NSUrl NSUrlFromString (string app_path)
		{
			// Same URL construction as UrlFromString, but returned as an NSUrl.
			string url = "file://localhost" + Uri.EscapeDataString(Path.GetFullPath(app_path)).Replace("%2F", "/") + "/";
			return NSUrl.FromString (url);
		}

		/// <summary>
		/// Delta-mode transfer: sends the app directory with the PackageType=Developer option and
		/// reports progress through InstallProgressCallback. Any nonzero result becomes a
		/// FailedInstallException.
		/// </summary>
		static void SafeTransferApplication (RealDevice d, string app_path)
		{
			Console.WriteLine ("Uploading application");
			using (var transferUrl = UrlFromString (app_path)) {
				using (var packageType = new NSString ("PackageType"))
				using (var developer = new NSString ("Developer"))
				using (var options = NSDictionary.FromObjectAndKey (developer, packageType)) {
					uint r = MobileDevice.AMDeviceSecureTransferPath (IntPtr.Zero, d.AMDevice, transferUrl.Handle, options.Handle, InstallProgressCallback, IntPtr.Zero);
					if (r != 0)
						throw new FailedInstallException (r, "AMDeviceSecureTransferPath");
				}
			}
			Console.WriteLine ("Application uploaded");
		}

		/// <summary>
		/// Bundle and Bundle2 install path: installs the app directory directly, using the bundle
		/// identifier read from the app directory. Nothing is uploaded beforehand.
		/// </summary>
		static void InstallApplicationBundle (RealDevice d, string app_path)
		{
			var isp = new InstallationProxyService (d);
			Driver.Log ("Installing application bundle");
			var abundle = new PlistBasedAppBundle (app_path);
			isp.InstallApplicationBundle (app_path, abundle.BundleIdentifier, InstallProgressCallback, null);
			Driver.Log ("Application bundle installed");
		}

		/// <summary>
		/// Delta-mode install step, run after SafeTransferApplication has transferred the app in
		/// the earlier session.
		/// </summary>
		static void SafeUpgradeApplication (RealDevice d, string app_path)
		{
			var isp = new InstallationProxyService (d);
			Console.WriteLine ("Installing application");
			using (var installUrl = UrlFromString (app_path)) {
				isp.SafeUpgradeApplication (installUrl, InstallProgressCallback);
			}
			Console.WriteLine ("Application installed");
		}

		/// <summary>
		/// Old-mode install step, run after UploadApplication has copied the app to PublicStaging
		/// in the earlier session.
		/// </summary>
		static void InstallApplication (RealDevice d, string app_path)
		{
			var isp = new InstallationProxyService (d);
			Console.WriteLine ("Installing application");
			using (var installUrl = UrlFromString (app_path)) {
				isp.InstallApplication (installUrl, InstallProgressCallback);
			}

			Console.WriteLine ("Application installed");
		}

		/// <summary>
		/// Turns a MobileDeviceException into a tool error. Three specific codes get their own
		/// error numbers; any other code becomes error 1006, which includes the app, the device and
		/// the original message.
		/// </summary>
		public static async Task InstallApplicationAsync (string deviceName, string app)
		{
			try {
				await InstallApplicationWithoutSymbolsAsync (deviceName, app);
			} catch (MobileDeviceException mde) {
				switch (mde.Code) {
				case 0xE8008015:
					throw ErrorHelper.CreateError (1018, mde, Xamarin.Localization.Mlaunch.MLResources.ML1018, deviceName);
				case 0xE8008016:
					throw ErrorHelper.CreateError (1019, mde, Xamarin.Localization.Mlaunch.MLResources.ML1019, deviceName);
				case 0xE8008017:
					throw ErrorHelper.CreateError (1024, mde, Xamarin.Localization.Mlaunch.MLResources.ML1024, deviceName);
				default:
					throw ErrorHelper.CreateError (1006, mde, Xamarin.Localization.Mlaunch.MLResources.ML1006, app, deviceName, mde.Message);
				}
			}
		}

		/// <summary>
		/// First session: transfer. In the Bundle and Bundle2 modes no transfer happens here.
		/// Second session: install, with each mode using its matching routine. UploadMode is read
		/// in both sessions, so a marker file that changes in between changes the path taken.
		/// </summary>
		static async Task InstallApplicationWithoutSymbolsAsync (string deviceName, string app)
		{
			await ExecuteWithSessionAsync (deviceName, (d) => {
				switch (UploadMode) {
				case UploadModes.Old:
					UploadApplication (d, app);
					break;
				case UploadModes.Delta:
					SafeTransferApplication (d, app);
					break;
				case UploadModes.Bundle:
					break;
				}
				Driver.Watch ("Transfer/upload", 2);
				return Task.CompletedTask;
			});

			await ExecuteWithSessionAsync (deviceName, (d) => {
				switch (UploadMode) {
				case UploadModes.Old:
					InstallApplication (d, app);
					break;
				case UploadModes.Delta:
					SafeUpgradeApplication (d, app);
					break;
				case UploadModes.Bundle:
				case UploadModes.Bundle2:
					InstallApplicationBundle (d, app);
					break;
				}
				Driver.Watch ("Install", 2);
				return Task.CompletedTask;
			});
		}

		/// <summary>
		/// Mounts the developer disk image before looking up the app. A MobileDeviceException
		/// becomes error 1023; other exceptions pass through to the caller.
		/// </summary>
		async static Task<string> FindApplicationAsync (RealDevice d, string appId)
		{
			try {
				await d.MountDeveloperDiskImageAsync ();
				var ips = new InstallationProxyService (d);
				return ips.LookupApplication (appId);
			} catch (MobileDeviceException mde) {
				throw ErrorHelper.CreateError (1023, mde, Xamarin.Localization.Mlaunch.MLResources.ML1023, appId, mde.Message);
			}
		}

		/// <summary>
		/// Kills every running process whose executable matches the app. It lists running apps as
		/// plist XML, matching either the full executablePath or just its file name against the
		/// looked-up executable. Entries without a pid are skipped.
		/// </summary>
		async static Task KillApplicationAsync (RealDevice d, string appId)
		{
			await d.MountDeveloperDiskImageAsync ();

			var ips = new InstallationProxyService (d);
			var appExe = ips.LookupApplicationExecutable (appId);
					
			var doc = AppListService.GetApplicationListXml (d);
			var nodes = doc.SelectNodes ("/plist/array/dict");
			foreach (XmlNode node in nodes) {
				var displayName = string.Empty;
				var executablePath = string.Empty;
				var pid = string.Empty;
				// Children of each dict alternate key, value, so the loop steps by two and reads
				// the value at i + 1.
				for (int i = 0; i < node.ChildNodes.Count; i += 2) {
					var key = node.ChildNodes [i];
					var val = node.ChildNodes [i + 1];
					switch (key.InnerText) {
					case "displayName":
						displayName = val.InnerText;
						break;
					case "executablePath":
						executablePath = val.InnerText;
						break;
					case "pid":
						pid = val.InnerText;
						break;
					}
				}
				if ((executablePath == appExe || Path.GetFileName (executablePath) == appExe) && !string.IsNullOrEmpty (pid)) {
					using (var dbg = new DebugService (d))
						dbg.Kill (int.Parse (pid));
					Console.WriteLine ("Killed the process '{0}' with pid {1}.", displayName, pid);
				}
			}
		}

		/// <summary>
		/// Starts the app through the debug service with the given argument list, whose first
		/// element is the app path. It then detaches, so the app keeps running after the service is
		/// disposed.
		/// </summary>
		async static Task LaunchApplicationAsync (RealDevice d, List<string> arguments)
		{
			await d.MountDeveloperDiskImageAsync ();
			using (var dbg = new DebugService (d)) {
				dbg.StartSession (arguments.ToArray ());
				dbg.Detach ();
			}
		}

		/// <summary>
		/// Uses one session to resolve appId to an app path and a second session to launch it. If
		/// the lookup fails, or returns null, it returns without launching. Only a
		/// LauncherException with code 1108 stops with a FailedInstallException; other lookup
		/// errors are shown and end with no launch.
		/// </summary>
		public static async Task LaunchApplicationAsync (string deviceName, string appId, List<string> arguments)
		{
			var args = new List<string> ();
			string appName = null;

			Driver.Log (0, "Launching '{0}' on the device '{1}'", appId, deviceName);

			await ExecuteWithSessionAsync (deviceName, async (d) => {
				try {
					appName = await FindApplicationAsync (d, appId);
					if (appName == null)
						Console.WriteLine ("Could not find the application '{0}' on the device '{1}'.", appId, d.Name);
				} catch (LauncherException mex) {
					ErrorHelper.Show (mex);
					if (mex.Code == 1108)
						throw new FailedInstallException ((uint) mex.Code, "Look for earlier warnings");
				} catch (Exception ex) {
					ErrorHelper.Show (ex);
				}
			});

			if (appName == null)
				return;

			// The resolved app path must come first, followed by the caller's arguments.
			args.Add (appName);
			args.AddRange (arguments);

			await ExecuteWithSessionAsync (deviceName, async (d) => {
				try {
					await LaunchApplicationAsync (d, args);
				} catch (LauncherException){
					throw;
				} catch (Exception ex) {
					throw ErrorHelper.CreateError (1020, ex, Xamarin.Localization.Mlaunch.MLResources.ML1020, appId, d.Name, ex.Message);
				}
			});
		}

		public static async Task ListApplicationsAsync (string deviceName)
		{
			await ExecuteWithSessionAsync (deviceName, (d) => {
				try {
					// Writes the device's raw app list to standard error. A failure is reported
					// through ErrorHelper.Error with code 1012.
					using (var sr = new StreamReader (AppListService.GetApplicationList (d)))
						Console.Error.WriteLine (sr.ReadToEnd ());
				} catch (Exception e) {
					ErrorHelper.Error (1012, e, Xamarin.Localization.Mlaunch.MLResources.ML1012, deviceName, e.Message);
				}
				return Task.CompletedTask;
			});
		}

		public static async Task KillApplicationAsync (string deviceName, string appId)
		{
			Driver.Log (1, "Killing the application '{0}' on the device '{1}'", appId, deviceName);

			// Any failure, including a failed disk-image mount or a bad pid, is shown as warning
			// 1003 instead of being thrown.
			await ExecuteWithSessionAsync (deviceName, async (d) => {
				try {
					await KillApplicationAsync (d, appId);
				} catch (Exception ex) {
					ErrorHelper.Show (ErrorHelper.CreateWarning (1003, ex, Xamarin.Localization.Mlaunch.MLResources.ML1003, appId));
				}
			});
		}

		public static async Task ListCrashReportsAsync (string deviceName, string filename, bool recurse = false)
		{
			await ExecuteWithSessionAsync (deviceName, (d) => {
				try {
					List<Tuple<string, Dictionary<string, string>>> files;
					using (var service = new CrashReportService (d)) {
						service.Open ();
						files = service.ListFiles (recurse);
						// With no filename, prints each report name, plus its metadata pairs at
						// verbosity above 3. With a filename, writes one name per line to that
						// file, replacing its contents.
						if (string.IsNullOrEmpty (filename)) {
							foreach (var v in files) {
								Console.WriteLine (v.Item1);
								if (Driver.Verbosity > 3) {
									foreach (var kvp in v.Item2) {
										Console.WriteLine ("    " + kvp.Key + "=" + kvp.Value);
									}
								}
							}
						} else {
							File.WriteAllLines (filename, files.Select ((v) => v.Item1).ToArray ());
						}
					}
				} catch (Exception ex) {
					ErrorHelper.Show (ErrorHelper.CreateWarning (1025, ex, Xamarin.Localization.Mlaunch.MLResources.ML1025, deviceName ?? d.Name));
				}
				return Task.CompletedTask;
			});
		}

		/// <summary>
		/// Downloads every top-level report into target_directory. A failure on one file is shown
		/// as a warning and the loop moves to the next file. When delete is set, a report is
		/// deleted only after it was saved successfully, because the continue skips the delete
		/// step.
		/// </summary>
		public static async Task DownloadCrashReportsAsync (string deviceName, string target_directory, bool delete = false)
		{
			await ExecuteWithSessionAsync (deviceName, (d) => {
				try {
					List<string> files;
					using (var service = new CrashReportService (d)) {
						service.Open ();
						files = (from v in service.ListFiles (false) select v.Item1).ToList ();
						Driver.Log (1, "Downloading {0} files from '{2}' to {1}", files.Count, target_directory, deviceName ?? d.Name);
						foreach (var file in files) {
							try {
								var target_path = Path.Combine (target_directory, file);
								// Rejects device-supplied names that resolve outside
								// target_directory, such as "../x.crash". Such files are reported
								// as a warning instead of being written.
								if (!IsInsideDirectory (target_directory, target_path))
									throw new IOException (string.Format ("The crash report name '{0}' resolves to a path outside of '{1}'.", file, target_directory));
								using (var tf = new FileStream (target_path, FileMode.Create)) {
									service.ReadFile (file, tf);
									Driver.Log (1, "Downloaded: {0}", file);
								}
							}
							catch (Exception ex) {
								ErrorHelper.Show (ErrorHelper.CreateWarning (1026, ex, Xamarin.Localization.Mlaunch.MLResources.ML1026, deviceName ?? d.Name, file));
								continue;
							}
							if (delete) {
								try {
									service.DeleteFile (file);
								} catch (Exception ex) {
									ErrorHelper.Show (ErrorHelper.CreateWarning (1026, ex, Xamarin.Localization.Mlaunch.MLResources.ML1026_A, deviceName ?? d.Name, file));
								}
							}
						}
					}
				} catch (Exception ex) {
					ErrorHelper.Show (ErrorHelper.CreateWarning (1026, ex, Xamarin.Localization.Mlaunch.MLResources.ML1026, deviceName ?? d.Name));
				}
				return Task.CompletedTask;
			});
		}

		/// <summary>
		/// Resolves both paths to full paths and tests whether one is a prefix of the other, using
		/// ordinal (case-sensitive) comparison. The trailing separator stops "/tmp/out" from
		/// matching "/tmp/outside/a". An empty directory means the current directory.
		/// </summary>
		static bool IsInsideDirectory (string directory, string path)
		{
			var base_path = Path.GetFullPath (string.IsNullOrEmpty (directory) ? "." : directory);
			if (!base_path.EndsWith (Path.DirectorySeparatorChar.ToString (), StringComparison.Ordinal))
				base_path += Path.DirectorySeparatorChar;
			return Path.GetFullPath (path).StartsWith (base_path, StringComparison.Ordinal);
		}

		/// <summary>
		/// Downloads one named report to target_filepath, which is used as given with no
		/// containment check. If the read fails, the method returns before deleting, so delete only
		/// removes a report that was saved.
		/// </summary>
		public static async Task DownloadCrashReportAsync (string deviceName, string file_to_download, string target_filepath, bool delete = false)
		{
			await ExecuteWithSessionAsync (deviceName, (d) => {
				try {
					using (var service = new CrashReportService (d)) {
						service.Open ();
						try {
							using (var tf = new FileStream (target_filepath, FileMode.Create)) {
								service.ReadFile (file_to_download, tf);
							}
							Console.WriteLine ("Crash report {0} saved to {1}", file_to_download, target_filepath);
						} catch (Exception ex) {
							ErrorHelper.Show (ErrorHelper.CreateWarning (1026, ex, Xamarin.Localization.Mlaunch.MLResources.ML1026, deviceName ?? d.Name, file_to_download));
							return Task.CompletedTask;
						}
						if (delete) {
							try {
								service.DeleteFile (file_to_download);
							} catch (Exception ex) {
								ErrorHelper.Show (ErrorHelper.CreateWarning (1026, ex, Xamarin.Localization.Mlaunch.MLResources.ML1026_A, deviceName ?? d.Name, file_to_download));
							}
						}
					}
				} catch (Exception ex) {
					ErrorHelper.Show (ErrorHelper.CreateWarning (1026, ex, Xamarin.Localization.Mlaunch.MLResources.ML1026, deviceName ?? d.Name, file_to_download));
				}
				return Task.CompletedTask;
			});
		}

		/// <summary>
		/// Returns false when the check fails. A LauncherException is shown together with warning
		/// 1004, and any other exception is shown alone. The result is captured from inside the
		/// session callback.
		/// </summary>
		public static async Task<bool> IsApplicationInstalled (string deviceName, string appId)
		{
			bool result = false;

			await ExecuteWithSessionAsync (deviceName, (d) => {
				try {
					result = d.IsApplicationInstalled (appId);
					Console.WriteLine ("The application '{0}' is {1}installed", appId, result ? string.Empty : "not ");
				} catch (LauncherException lex) {
					ErrorHelper.Show (lex);
					ErrorHelper.Show (ErrorHelper.CreateWarning (1004, Xamarin.Localization.Mlaunch.MLResources.ML1004));
				} catch (Exception ex) {
					ErrorHelper.Show (ex);
				}

				return Task.CompletedTask;
			});

			return result;
		}
	}
}
