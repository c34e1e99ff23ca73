// Stand-in for CoreSimulator.framework (Xcode's simulator service, macOS only): a simulator device.
// Booting changes the state in its device.plist; installing copies the .app into its data
// folder (data/Containers/Bundle/Application/<bundle id>/); launching runs the installed app's
// executable as a process of this machine, with the launch's arguments, environment and
// stdout/stderr files (else its log), stopped before it starts when it is to wait for a
// debugger. Its instruments server (lookup:error:) is the one in DTXConnectionServices.cs.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Foundation;
using ObjCRuntime;

namespace CoreSimulator {
	[Register ("SimDevice")]
	class SimDevice : NSObject, DTXConnectionServices.IInstrumentsHost {
		readonly SimDeviceSet set;
		readonly string path;
		readonly NSDictionary plist;

		public SimDevice (SimDeviceSet set, string path)
		{
			this.set = set;
			this.path = path;
			plist = Profiles.Read (Path.Combine (path, "device.plist"));
		}

		public static void Save (string path, string udid, string name, string deviceType, string runtime, DeviceState state)
		{
			var plist = new NSMutableDictionary ();
			plist.Add ((NSString) "UDID", (NSString) udid);
			plist.Add ((NSString) "name", (NSString) name);
			plist.Add ((NSString) "deviceType", (NSString) deviceType);
			plist.Add ((NSString) "runtime", (NSString) runtime);
			plist.Add ((NSString) "state", new NSNumber ((int) state));
			plist.WriteToFile (Path.Combine (path, "device.plist"), true);
		}

		[Export ("UDID")]
		public NSUuid UDID => new NSUuid (plist ["UDID"].ToString ());

		[Export ("name")]
		public string Name => plist ["name"]?.ToString ();

		[Export ("deviceTypeIdentifier")]
		string DeviceTypeIdentifier => plist ["deviceType"]?.ToString ();

		[Export ("runtimeIdentifier")]
		string RuntimeIdentifier => plist ["runtime"]?.ToString ();

		[Export ("deviceType")]
		public SimDeviceType DeviceType => SimDeviceType.Find (DeviceTypeIdentifier);

		[Export ("runtime")]
		SimRuntime Runtime => SimRuntime.Find (RuntimeIdentifier);

		[Export ("available")]
		public bool Available => DeviceType != null && Runtime != null;

		[Export ("state")]
		ulong State => (ulong) ((plist ["state"] as NSNumber)?.Int64Value ?? (long) DeviceState.Shutdown);

		[Export ("stateString")]
		string StateString => ((DeviceState) State).ToString ();

		[Export ("deviceSet")]
		SimDeviceSet DeviceSet => set;

		[Export ("devicePath")]
		public string DevicePath => path;

		[Export ("dataPath")]
		string DataPath => Path.Combine (path, "data");

		[Export ("logPath")]
		string LogPath => Path.Combine (System.Environment.GetFolderPath (System.Environment.SpecialFolder.UserProfile), "Library", "Logs", "CoreSimulator", UDID.AsString ());

		[Export ("descriptiveName")]
		string DescriptiveName => $"{Name} ({Runtime?.Name})";

		[Export ("environment")]
		NSDictionary Environment => new NSDictionary ();

		[Export ("memoryWarningFilePath")]
		NSObject MemoryWarningFilePath => new NSString (Path.Combine (DataPath, "memory_warning"));

		[Export ("pairedDevice")]
		public SimDevice PairedDevice {
			get {
				foreach (var pair in set.DevicePairs) {
					if (pair.Companion?.DevicePath == path)
						return pair.Gizmo;
					if (pair.Gizmo?.DevicePath == path)
						return pair.Companion;
				}
				return null;
			}
		}

		[Export ("supportsFeature:")]
		bool SupportsFeature (string feature) => feature == "com.apple.instruments.remoteserver";

		// The port of the simulator's instruments server (com.apple.instruments.deviceservice.lockdown).
		[Export ("lookup:error:")]
		uint Lookup (string service, out IntPtr error)
		{
			error = IntPtr.Zero;
			if (service == "com.apple.instruments.deviceservice.lockdown")
				return DTXConnectionServices.Ports.Add (this);
			error = Profiles.Error ($"The service '{service}' is not available on {Name}").Handle;
			return 0;
		}

		string DTXConnectionServices.IInstrumentsHost.Name => Name;
		DTXConnectionServices.IInstrumentsHost DTXConnectionServices.IInstrumentsHost.PairedWatch => PairedDevice;
		string DTXConnectionServices.IInstrumentsHost.DefaultOutput {
			get {
				Directory.CreateDirectory (LogPath);
				return Path.Combine (LogPath, "system.log");
			}
		}

		/// <summary>
		/// The options are ignored, and booting starts no simulated system or process, unlike
		/// CoreSimulator: only the state in device.plist moves from Shutdown to Booted, so a booted
		/// device stays that way until its plist is rewritten.
		/// </summary>
		[Export ("bootWithOptions:error:")]
		bool Boot (NSDictionary options, out IntPtr error)
		{
			error = IntPtr.Zero;
			if ((DeviceState) State != DeviceState.Shutdown) {
				error = Profiles.Error ($"Unable to boot device in current state: {StateString}").Handle;
				return false;
			}
			Save (path, UDID.AsString (), Name, DeviceTypeIdentifier, RuntimeIdentifier, DeviceState.Booted);
			return true;
		}

		string ApplicationsPath => Path.Combine (DataPath, "Containers", "Bundle", "Application");

		[Export ("installApplication:withOptions:error:")]
		bool InstallApplication (NSUrl app, NSDictionary options, out IntPtr error)
		{
			error = IntPtr.Zero;
			var source = app.Path;
			var bundle_id = Profiles.Read (Path.Combine (source, "Info.plist")) ["CFBundleIdentifier"]?.ToString ();
			if (bundle_id == null) {
				error = Profiles.Error ($"Failed to install the app: {source} has no CFBundleIdentifier in its Info.plist").Handle;
				return false;
			}
			var container = Path.Combine (ApplicationsPath, bundle_id);
			if (Directory.Exists (container))
				Directory.Delete (container, true);
			CopyDirectory (source, Path.Combine (container, Path.GetFileName (source)));
			return true;
		}

		public static void CopyDirectory (string source, string target)
		{
			Directory.CreateDirectory (target);
			foreach (var file in Directory.GetFiles (source))
				File.Copy (file, Path.Combine (target, Path.GetFileName (file)), true);
			foreach (var dir in Directory.GetDirectories (source))
				CopyDirectory (dir, Path.Combine (target, Path.GetFileName (dir)));
		}

		string DTXConnectionServices.IInstrumentsHost.FindApplication (string bundleId) => FindApplication (bundleId);

		public string FindApplication (string bundleId)
		{
			var container = Path.Combine (ApplicationsPath, bundleId);
			return Directory.Exists (container) ? Directory.GetDirectories (container, "*.app").FirstOrDefault () : null;
		}

		[Export ("launchApplicationWithID:options:error:")]
		int LaunchApplication (string bundleId, NSDictionary options, out IntPtr error)
		{
			error = IntPtr.Zero;
			var app = FindApplication (bundleId);
			if (app == null) {
				error = Profiles.Error ($"The application '{bundleId}' is not installed on {Name}").Handle;
				return -1;
			}
			// output that goes nowhere else goes to the simulator's log
			return AppProcess.Start (AppProcess.Executable (app), options, ((DTXConnectionServices.IInstrumentsHost) this).DefaultOutput).Id;
		}

		public override string ToString () => $"{Name} ({UDID.AsString ()}) ({StateString})";
	}

	// Processes of this machine that run the apps of simulators and devices.
	static class AppProcess {
		[DllImport ("libc")]
		public static extern int kill (int pid, int signal);

		public static string Executable (string app)
		{
			return Path.Combine (app, Profiles.Read (Path.Combine (app, "Info.plist")) ["CFBundleExecutable"].ToString ());
		}

		// Runs an executable with the arguments, environment, stdout and stderr of the launch
		// options (output without a file is appended to defaultOutput); its stdin is /dev/null,
		// and it stops itself first when it is to wait for a debugger.
		public static Process Start (string executable, NSDictionary options, string defaultOutput)
		{
			var info = new ProcessStartInfo ("/bin/sh") { UseShellExecute = false };
			info.ArgumentList.Add ("-c");
			info.ArgumentList.Add ("exec </dev/null >>\"$1\" 2>>\"$2\"; [ \"$3\" = 1 ] && kill -STOP $$; shift 3; exec \"$@\"");
			info.ArgumentList.Add ("launch");
			info.ArgumentList.Add (options ["stdout"]?.ToString () ?? defaultOutput);
			info.ArgumentList.Add (options ["stderr"]?.ToString () ?? defaultOutput);
			var suspended = (options ["wait_for_debugger"] ?? options ["StartSuspendedKey"]) as NSNumber;
			info.ArgumentList.Add (suspended?.BoolValue == true ? "1" : "0");
			info.ArgumentList.Add (executable);
			if (options ["arguments"] is NSArray arguments) {
				foreach (var arg in NSArray.ArrayFromHandle<NSObject> (arguments.Handle))
					info.ArgumentList.Add (arg.ToString ());
			}
			if (options ["environment"] is NSDictionary environment) {
				foreach (var key in environment.Keys)
					info.Environment [key.ToString ()] = environment [key].ToString ();
			}
			return Process.Start (info);
		}

		// The processes whose command line runs the executable.
		public static int [] Find (string executable)
		{
			return Directory.GetDirectories ("/proc")
				.Select (v => int.TryParse (Path.GetFileName (v), out var pid) ? pid : 0)
				.Where (pid => pid > 0 && ReadCommandLine (pid).Contains (executable))
				.ToArray ();
		}

		static string [] ReadCommandLine (int pid)
		{
			try {
				return File.ReadAllText ($"/proc/{pid}/cmdline").Split ('\0');
			} catch (IOException) {
				return Array.Empty<string> ();
			}
		}
	}

	// Stand-in for DTiPhoneSimulatorSession (Xcode's DVTiPhoneSimulatorRemoteClient): a background
	// fetch reaches the app as SIGUSR1.
	[Register ("DTiPhoneSimulatorSession")]
	class DTiPhoneSimulatorSession : NSObject {
		const int SIGUSR1 = 10;

		[Export ("doFetchEventForPID:")]
		void DoFetchEventForPid (int pid)
		{
			AppProcess.kill (pid, SIGUSR1);
		}
	}
}
