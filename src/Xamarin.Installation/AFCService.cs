/*
 * Copies files to and from a device over file-transfer connections. AFCService pushes a local
 * directory tree onto the device, and CrashReportService lists, reads and deletes files through
 * the crash report copy service. Each class starts its service in the constructor, builds a
 * connection from the service's socket and secure I/O context in Open, and ends it in Close, so
 * Open must run first. Most native calls that return a non-zero status throw at once.
 */
using System;
#nullable enable
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using ObjCRuntime;
using Xamarin.Hosting;
using Xamarin.Launcher;
using Xamarin.Localization.Mlaunch;

namespace Xamarin.Installation {

	public class AFCService
	{
		nint svc;
		/// <summary>
		/// Transfer connection created by Open; zero until then.
		/// </summary>
		nint conn;

		public AFCService (RealDevice d)
		{
			svc = d.SecureStartService ("com.apple.afc");
		}

		public void Open ()
		{
			int s = MobileDevice.AMDServiceConnectionGetSocket (svc);
			conn = MobileDevice.AFCConnectionCreate (0 /* unknown */, s, 0 /* unknown */, 0, IntPtr.Zero);
			if (conn == IntPtr.Zero)
				throw new Exception ("AFCConnectionCreate returned NULL");
			MobileDevice.AFCConnectionSetSecureContext (conn, MobileDevice.AMDServiceConnectionGetSecureIOContext (svc));
		}

		/// <summary>
		/// Recreates folder under root on the device, copying its files and then recursing into
		/// each subdirectory with target as the new root. Example: root "/Documents" and folder
		/// "/tmp/Assets" give target "/Documents/Assets"; "/tmp/Assets/a.png" goes to
		/// "/Documents/Assets/a.png", and "/tmp/Assets/img" becomes "/Documents/Assets/img".
		/// </summary>
		public void UploadDirectory (string root, string folder)
		{
			var dir = Path.GetFileName (folder);
			var target = Path.Combine (root, dir);

			// Create the dir.
			var rv = MobileDevice.AFCDirectoryCreate (conn, target);
			if (rv != 0)
				throw new Exception ("AFCConnectionOpen returned: " + rv);

			var buffer = new byte [8092];

			// Create all the files
			foreach (var f in Directory.GetFiles (folder)) {
				long handle = 0;
				rv = MobileDevice.AFCFileRefOpen (conn, Path.Combine (target, Path.GetFileName (f)), 3, out handle);
				if (rv != 0)
					throw new Exception ("AFCFileRefOpen returned: " + rv);
				using (var file = File.OpenRead (f)) {
					int count;
					// Only the bytes actually read are written, so a short final block carries no
					// leftovers from the previous pass.
					while ((count = file.Read (buffer, 0, buffer.Length)) > 0) {
						rv = MobileDevice.AFCFileRefWrite (conn, handle, buffer, (uint)count);
						if (rv != 0)
							throw new Exception ("AFCFileRefWrite returned: " + rv);
					}
				}
				rv = MobileDevice.AFCFileRefClose (conn, handle);
				if (rv != 0)
					throw new Exception ("AFCFileRefClose returned: " + rv);
			}

			// Now descend into the children directories.
			// Upload each directory.
			foreach (var d in Directory.GetDirectories (folder))
				UploadDirectory (target, d);
		}

		public void Close ()
		{
			var r = MobileDevice.AFCConnectionClose (conn);
			if (r != 0)
				throw new Exception ("AFCConnectionClose returned: " + r);
		}
	}

	/// <summary>
	/// Pulls and removes files through the crash report copy service; disposing the object calls
	/// Close.
	/// </summary>
	public class CrashReportService : IDisposable
	{
		nint srv;
		nint conn;

		public CrashReportService (RealDevice device)
		{
			srv = device.SecureStartService ("com.apple.crashreportcopymobile");
			conn = IntPtr.Zero;
		}

		public void Open ()
		{
			var s = MobileDevice.AMDServiceConnectionGetSocket (srv);
			conn = MobileDevice.AFCConnectionCreate (0 /* unknown */, s, 0 /* unknown */, 0, IntPtr.Zero);
			if (conn == IntPtr.Zero)
				throw ErrorHelper.CreateError (1400, MLResources.ML1400);
			MobileDevice.AFCConnectionSetSecureContext (conn, MobileDevice.AMDServiceConnectionGetSecureIOContext (srv));
		}

		/// <summary>
		/// Gathers one remote path's attributes as string pairs, stopping when the reader returns
		/// non-zero or yields a null key or value; a repeated key makes Dictionary.Add throw.
		/// </summary>
		Dictionary<string, string> ReadFileInfo (string filename)
		{
			nint info;
			uint rv = MobileDevice.AFCFileInfoOpen (conn, filename, out info);
			if (rv != 0)
				throw ErrorHelper.CreateError (1402, MLResources.ML1402, filename, rv);
			var d = new Dictionary<string, string> ();
			while (MobileDevice.AFCKeyValueRead (info, out var key, out var value) == 0) {
				if (key == IntPtr.Zero || value == IntPtr.Zero)
					break;
				var k = Marshal.PtrToStringAnsi (key);
				var v = Marshal.PtrToStringAnsi (value);
				d.Add (k, v);
			}
			MobileDevice.AFCKeyValueClose (info);
			return d;
		}

		string ReadNextFile (nint dirhandle)
		{
			// The status is ignored; a null name pointer marks the end of the listing and becomes
			// null for the ListFiles loop.
			MobileDevice.AFCDirectoryRead (conn, dirhandle, out var next);
			if (next == IntPtr.Zero)
				return null;
			return Marshal.PtrToStringAnsi (next);
		}

		public void ReadFile (string filename, Stream target)
		{
			var dir = Path.GetDirectoryName (filename);
			// A bare name such as "a.crash" has no directory part, so the current remote directory
			// "." is opened instead.
			if (string.IsNullOrEmpty (dir))
				dir = ".";
			uint rv = MobileDevice.AFCDirectoryOpen (conn, dir, out var dirh);
			if (rv != 0)
				throw ErrorHelper.CreateError (1403, MLResources.ML1403, dir, rv);
			rv = MobileDevice.AFCFileRefOpen (conn, filename, 1, out var fd);
			if (rv != 0)
				throw ErrorHelper.CreateError (1404, MLResources.ML1404, filename, rv);
			// Loop reading buffer sized blocks until we don't read anything.
			var buffer = new byte [2048];

			while (true) {
				// count goes in as the buffer size and comes back as the bytes read, so it is
				// reset each pass; zero ends the loop.
				nint count = buffer.Length;
				rv = MobileDevice.AFCFileRefRead (conn, fd, buffer, ref count);
				if (rv != 0)
					throw ErrorHelper.CreateError (1405, MLResources.ML1405, filename, rv);
				if (count == 0)
					break;
				target.Write (buffer, 0, (int) count);
			}
			MobileDevice.AFCFileRefClose (conn, fd);
			MobileDevice.AFCDirectoryClose (conn, dirh);
		}

		public void DeleteFile (string filename)
		{
			var dir = Path.GetDirectoryName (filename);
			if (string.IsNullOrEmpty (dir))
				dir = ".";
			var rv = MobileDevice.AFCDirectoryOpen (conn, dir, out var dirh);
			if (rv != 0)
				throw ErrorHelper.CreateError (1403, MLResources.ML1403_A, dir, rv);
			rv = MobileDevice.AFCRemovePath (conn, filename);
			if (rv != 0)
				throw ErrorHelper.CreateError (1404, MLResources.ML1404_A, filename, rv);
			MobileDevice.AFCDirectoryClose (conn, dirh);
		}

		/// <summary>
		/// Walks the remote tree breadth-first from ".", returning every non-directory entry with
		/// its attributes; subdirectories are queued only when recurse is true. Names are appended
		/// to the path, so a file in subdirectory "App" is reported as "./App/a.crash".
		/// </summary>
		public List<Tuple<string, Dictionary<string, string>>> ListFiles (bool recurse)
		{
			var result = new List<Tuple<string, Dictionary<string, string>>> ();
			var dirq = new Queue<string> ();
			dirq.Enqueue (".");
			while (dirq.Count > 0) {
				var path = dirq.Dequeue ();
				var rv = MobileDevice.AFCDirectoryOpen (conn, path, out var dirh);
				if (rv != 0)
					throw ErrorHelper.CreateError (1406, MLResources.ML1406, path, rv);
				string next;
				while ((next = ReadNextFile (dirh)) != null) {
					if (next == "." || next == "..")
						continue;
					var full = path + "/" + next;
					var isdir = false;
					var d = ReadFileInfo (full);
					// An entry without st_ifmt leaves fileType null, matches no case and is listed
					// as a file.
					d.TryGetValue ("st_ifmt", out var fileType);
					switch (fileType) {
					case "S_IFDIR":
						isdir = true;
						break;
					}
					if (isdir) {
						if (recurse)
							dirq.Enqueue (full);
					} else {
						result.Add (new Tuple<string, Dictionary<string, string>> (full, d));
					}
				}
				MobileDevice.AFCDirectoryClose (conn, dirh);
			}
			return result;
		}

		public void Close ()
		{
			if (conn == IntPtr.Zero)
				return;
			var r = MobileDevice.AFCConnectionClose (conn);
			// conn is cleared before the status check, so after a failed close a second Close,
			// such as from Dispose, returns early.
			conn = IntPtr.Zero;
			if (r != 0)
				throw ErrorHelper.CreateError (1401, MLResources.ML1401, r);
		}

		void IDisposable.Dispose ()
		{
			Close ();
		}
	}
}
