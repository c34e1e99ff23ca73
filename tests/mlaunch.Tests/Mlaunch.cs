/*
 * Test harness that runs mlaunch.dll through dotnet as a child process inside a fresh temporary
 * HOME, and fakes the host by writing plists and shell-script bundles into that HOME. Tests create
 * it in a using block: the constructor makes the folder, the Make methods lay out apps, simulators
 * and devices in it, Run or Start runs mlaunch with HOME and the working directory set to it, and
 * Dispose deletes it. Relative paths in mlaunch arguments therefore resolve against the same
 * folder Path2 builds paths from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Xamarin.Launcher.Tests {
	// Runs the built mlaunch as a process, as its users do, with a temporary HOME and the
	// stand-in Xcode (stubs/bin on PATH, so xcode-select finds stubs/Xcode.app).
	public class Mlaunch : IDisposable {
		/// <summary>
		/// The first folder at or above the test binaries that holds mlaunch.csproj, found once per
		/// process.
		/// </summary>
		public static readonly string Root = FindRoot ();

		/// <summary>
		/// A new GUID in the name gives each instance its own HOME, so tests running in parallel
		/// share no files.
		/// </summary>
		public Mlaunch ()
		{
			Home = Path.Combine (Path.GetTempPath (), "mlaunch-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (Home);
		}

		public string Home { get; }

		/// <summary>
		/// Walks up from the output folder; if no folder holds mlaunch.csproj, GetDirectoryName
		/// reaches null and Path.Combine throws.
		/// </summary>
		static string FindRoot ()
		{
			var dir = AppContext.BaseDirectory;
			while (!File.Exists (Path.Combine (dir, "mlaunch.csproj")))
				dir = Path.GetDirectoryName (dir);
			return dir;
		}

		/// <summary>
		/// Path2("a", "b") gives HOME/a/b; an absolute part makes Path.Combine drop everything
		/// before it.
		/// </summary>
		public string Path2 (params string [] parts) => Path.Combine (new [] { Home }.Concat (parts).ToArray ());

		/// <summary>
		/// Returns the running process without waiting; the caller reads its output and disposes
		/// it. Standard input is redirected only when stdin is not null.
		/// </summary>
		public Process Start (string stdin, params string [] args)
		{
			var info = new ProcessStartInfo ("dotnet") {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = stdin != null,
				WorkingDirectory = Home,
			};
			// mlaunch.dll is taken from the test output folder, so the tests run the build copied
			// beside them.
			info.ArgumentList.Add (Path.Combine (AppContext.BaseDirectory, "mlaunch.dll"));
			foreach (var arg in args)
				info.ArgumentList.Add (arg);
			info.Environment ["HOME"] = Home;
			// stubs/bin goes first on PATH so its tools are found before the system's.
			info.Environment ["PATH"] = Path.Combine (Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable ("PATH");
			return Process.Start (info);
		}

		public (int ExitCode, string Output, string Error) Run (params string [] args)
		{
			return RunWithInput (null, args);
		}

		public (int ExitCode, string Output, string Error) RunWithInput (string stdin, params string [] args)
		{
			using (var p = Start (stdin, args)) {
				// Both streams are read asynchronously before waiting, so a full stdout or stderr
				// pipe cannot block the child while this process waits for it.
				var stdout = p.StandardOutput.ReadToEndAsync ();
				var stderr = p.StandardError.ReadToEndAsync ();
				if (stdin != null) {
					p.StandardInput.Write (stdin);
					// Closing stdin lets a child that reads input to the end go on.
					p.StandardInput.Close ();
				}
				// The child gets 60 seconds to exit and the readers 10 more to finish; otherwise
				// the whole process tree is killed and the exception carries both outputs.
				if (!p.WaitForExit (60000) || !System.Threading.Tasks.Task.WaitAll (new [] { stdout, stderr }, 10000)) {
					p.Kill (true);
					throw new TimeoutException ("mlaunch " + string.Join (" ", args) + " did not exit:\n" + stdout.Result + stderr.Result);
				}
				return (p.ExitCode, stdout.Result, stderr.Result);
			}
		}

		// An app bundle whose executable is a shell script; extra is more Info.plist content.
		public string MakeApp (string path, string bundleId, string script, string extra = "")
		{
			path = Path.Combine (Home, path);
			Directory.CreateDirectory (path);
			// The executable is named after the bundle folder: App.app gets App and Watch/W.app
			// gets W.
			var executable = Path.GetFileNameWithoutExtension (path);
			File.WriteAllText (Path.Combine (path, "Info.plist"), $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n<key>CFBundleIdentifier</key><string>{bundleId}</string>\n<key>CFBundleExecutable</key><string>{executable}</string>\n{extra}</dict>\n</plist>\n");
			File.WriteAllText (Path.Combine (path, executable), "#!/bin/sh\n" + script + "\n");
			// Sets the Unix mode of the script after writing it, since the file is created with
			// default permissions and mlaunch runs it as the app.
			File.SetUnixFileMode (Path.Combine (path, executable), (UnixFileMode) 0x1ed);
			return path;
		}

		public static string PList (string content) => "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n" + content + "</dict>\n</plist>\n";

		// A simulator in the default device set, as the README says to make one by hand.
		public string MakeSimulator (string udid, string name, string runtime, string deviceType)
		{
			// An empty data folder is created beside device.plist, and the plist gives the full
			// runtime and device type identifiers built from the short names.
			var path = Path2 ("Library", "Developer", "CoreSimulator", "Devices", udid);
			Directory.CreateDirectory (Path.Combine (path, "data"));
			File.WriteAllText (Path.Combine (path, "device.plist"), PList ($"<key>UDID</key><string>{udid}</string><key>name</key><string>{name}</string><key>deviceType</key><string>com.apple.CoreSimulator.SimDeviceType.{deviceType}</string><key>runtime</key><string>com.apple.CoreSimulator.SimRuntime.{runtime}</string><key>state</key><integer>1</integer>"));
			return udid;
		}

		public void PairSimulators (string pair, string companion, string gizmo)
		{
			// Each call overwrites device_set.plist, so only the last pair is kept.
			File.WriteAllText (Path2 ("Library", "Developer", "CoreSimulator", "Devices", "device_set.plist"), PList ($"<key>DevicePairs</key><dict><key>{pair}</key><dict><key>companion</key><string>{companion}</string><key>gizmo</key><string>{gizmo}</string></dict></dict>"));
		}

		// A device connected to this computer, as the README says to make one; extra is more of its device.plist.
		public string MakeDevice (string udid, string name, string deviceClass, string version, string interfaceType = "USB", string extra = "")
		{
			// The returned device folder lets callers add files such as syslog or CrashReports.
			var path = Path2 ("Library", "MobileDevice", "Devices", udid);
			Directory.CreateDirectory (path);
			File.WriteAllText (Path.Combine (path, "device.plist"), PList ($"<key>DeviceName</key><string>{name}</string><key>DeviceClass</key><string>{deviceClass}</string><key>ProductVersion</key><string>{version}</string><key>InterfaceType</key><string>{interfaceType}</string>{extra}"));
			return path;
		}

		// Whether the process stops (as it does to wait for a debugger) within a few seconds.
		public static bool Stops (int pid)
		{
			// Polls /proc/<pid>/stat every 100 ms for up to 10 seconds; the third field is the
			// process state, and T means stopped.
			for (int i = 0; i < 100; i++) {
				if (File.ReadAllText ($"/proc/{pid}/stat").Split (' ') [2] == "T")
					return true;
				System.Threading.Thread.Sleep (100);
			}
			return false;
		}

		// Waits until the file exists and contains the text.
		public static string WaitForText (string path, string text, int seconds = 30)
		{
			// With the default 30 seconds this makes 300 checks 100 ms apart; a missing file
			// counts as empty, and the whole content is returned once it holds the text.
			for (int i = 0; i < seconds * 10; i++) {
				var content = File.Exists (path) ? File.ReadAllText (path) : string.Empty;
				if (content.Contains (text))
					return content;
				System.Threading.Thread.Sleep (100);
			}
			throw new TimeoutException ($"'{text}' did not show up in {path}");
		}

		public void Dispose ()
		{
			// Failures while deleting HOME are ignored, so cleanup never fails a test.
			try {
				Directory.Delete (Home, true);
			} catch {
			}
		}
	}
}
