// Stand-in for MobileDevice.framework's service connections and AFC, and for the device services
// behind them (macOS and devices only). A service connection is one end of a socket pair whose
// other end the device's service serves on a thread of its own:
//  com.apple.syslog_relay: the lines of the device's syslog file, then the end of the stream
//  com.apple.mobile.installation_proxy: {Command = Browse} -> {Status = BrowsingApplications;
//   CurrentList = (an installed app, with its pid if it runs)} for each app, then {Status =
//   Complete}, as length-prefixed XML plists
//  com.apple.debugserver: debugserver's remote protocol (A, qLaunchSuccess, D, vAttach, k)
// AFC (com.apple.afc: the device's Media folder, com.apple.crashreportcopymobile: its
// CrashReports folder) works on the files of the device folder directly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using CoreSimulator;
using Foundation;
using ObjCRuntime;

namespace Xamarin.Hosting {
	class ServiceConnection : NSObject {
		static readonly Dictionary<int, ServiceConnection> by_socket = new Dictionary<int, ServiceConnection> ();

		public readonly StandInDevice Device;
		public readonly string Name;
		public readonly int Socket;
		readonly Socket client;

		[DllImport ("libc")]
		static extern int socketpair (int domain, int type, int protocol, int [] sv);

		public ServiceConnection (StandInDevice device, string name)
		{
			Device = device;
			Name = name;
			var fds = new int [2];
			socketpair (1 /* AF_UNIX */, 1 /* SOCK_STREAM */, 0, fds);
			Socket = fds [0];
			client = new Socket (new SafeSocketHandle ((IntPtr) fds [0], true));
			var server = new Socket (new SafeSocketHandle ((IntPtr) fds [1], true));
			lock (by_socket)
				by_socket [Socket] = this;
			new Thread (() => {
				using (var stream = new NetworkStream (server, true)) {
					try {
						Serve (stream);
					} catch (IOException) {
						// the client went away
					}
				}
			}) { IsBackground = true }.Start ();
		}

		public static ServiceConnection FromSocket (int socket)
		{
			lock (by_socket)
				return by_socket.TryGetValue (socket, out var rv) ? rv : null;
		}

		public int Send (byte [] buffer, int length) => client.Send (buffer, 0, length, SocketFlags.None);
		public int Receive (byte [] buffer, int length) => client.Receive (buffer, 0, length, SocketFlags.None);
		public void Close () => client.Dispose ();

		void Serve (NetworkStream stream)
		{
			switch (Name) {
			case "com.apple.syslog_relay":
				var syslog = Path.Combine (Device.Path, "syslog");
				if (File.Exists (syslog)) {
					using (var file = new FileStream (syslog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						file.CopyTo (stream);
				}
				break;
			case "com.apple.mobile.installation_proxy":
				while (ReadPList (stream) is NSDictionary request && request ["Command"]?.ToString () == "Browse") {
					foreach (var reply in Browse ())
						WritePList (stream, reply);
				}
				break;
			case "com.apple.debugserver":
				new DebugServer (Device, stream).Run ();
				break;
			default:
				// AFC: served from the files directly; keep the connection open until it is closed
				stream.ReadByte ();
				break;
			}
		}

		IEnumerable<NSDictionary> Browse ()
		{
			foreach (var app in Device.Applications) {
				var entry = StandInDevice.AppInfo (app);
				var pid = AppProcess.Find (AppProcess.Executable (app)).FirstOrDefault ();
				if (pid > 0)
					entry.Add ((NSString) "pid", new NSNumber (pid));
				var batch = new NSMutableDictionary ();
				batch.Add ((NSString) "Status", (NSString) "BrowsingApplications");
				batch.Add ((NSString) "CurrentList", NSArray.FromNSObjects (entry));
				yield return batch;
			}
			var rv = new NSMutableDictionary ();
			rv.Add ((NSString) "Status", (NSString) "Complete");
			yield return rv;
		}

		static NSObject ReadPList (Stream stream)
		{
			var length = new byte [4];
			if (stream.Read (length, 0, 4) < 4)
				return null;
			var data = new byte [(length [0] << 24) | (length [1] << 16) | (length [2] << 8) | length [3]];
			for (int read = 0; read < data.Length;)
				read += stream.Read (data, read, data.Length - read);
			return NSDictionary.FromData (data);
		}

		static void WritePList (Stream stream, NSDictionary plist)
		{
			var data = plist.ToXml ();
			stream.Write (new [] { (byte) (data.Length >> 24), (byte) (data.Length >> 16), (byte) (data.Length >> 8), (byte) data.Length }, 0, 4);
			stream.Write (data, 0, data.Length);
		}
	}

	// debugserver: launches an app stopped and lets it go when the debugger detaches; attaches to
	// a running process to kill it.
	class DebugServer {
		readonly StandInDevice device;
		readonly Stream stream;
		int pid;

		public DebugServer (StandInDevice device, Stream stream)
		{
			this.device = device;
			this.stream = stream;
		}

		public void Run ()
		{
			string packet;
			while ((packet = Read ()) != null) {
				stream.WriteByte ((byte) '+');
				Write (Answer (packet));
			}
		}

		string Answer (string packet)
		{
			switch (packet [0]) {
			case 'A':
				// A<length>,<index>,<hex argument>,...: the first argument is the app (or its executable)
				var parts = packet.Substring (1).Split (',');
				var args = new List<string> ();
				for (int i = 2; i < parts.Length; i += 3)
					args.Add (Encoding.UTF8.GetString (Convert.FromHexString (parts [i])));
				var executable = Directory.Exists (args [0]) ? AppProcess.Executable (args [0]) : args [0];
				var options = new NSMutableDictionary ();
				options.Add ((NSString) "arguments", NSArray.FromStrings (args.Skip (1).ToArray ()));
				options.Add ((NSString) "wait_for_debugger", new NSNumber (true));
				pid = AppProcess.Start (executable, options, Path.Combine (device.Path, "syslog")).Id;
				return "OK";
			case 'q':
				// Every q packet other than qLaunchSuccess gets E01 here, whereas debugserver
				// answers queries such as qSupported and qHostInfo.
				return packet == "qLaunchSuccess" && Stopped (pid) ? "OK" : "E01";
			case 'v':
				if (!packet.StartsWith ("vAttach;", StringComparison.Ordinal))
					return string.Empty;
				pid = Convert.ToInt32 (packet.Substring (8), 16);
				return AppProcess.kill (pid, 19 /* SIGSTOP */) == 0 ? "T11" : "E01";
			case 'D':
				AppProcess.kill (pid, 18 /* SIGCONT */);
				return "OK";
			case 'k':
				AppProcess.kill (pid, 9);
				return "X09";
			// Other packets, such as QStartNoAckMode, get the empty reply that marks a packet as
			// unsupported, so acknowledgments stay on, whereas debugserver supports that packet.
			default:
				return string.Empty;
			}
		}

		// Waits until the launched process has stopped itself for the debugger; false once it is gone.
		static bool Stopped (int pid)
		{
			try {
				while (true) {
					var stat = File.ReadAllText ($"/proc/{pid}/stat");
					var state = stat [stat.LastIndexOf (')') + 2];
					if (state == 'T' || state == 'Z')
						return state == 'T';
					Thread.Sleep (10);
				}
			} catch (IOException) {
				return false;
			}
		}

		// $<data>#<checksum>, without the acknowledgments
		string Read ()
		{
			int c;
			while ((c = stream.ReadByte ()) != '$') {
				if (c < 0)
					return null;
			}
			var sb = new StringBuilder ();
			while ((c = stream.ReadByte ()) != '#' && c >= 0)
				sb.Append ((char) c);
			// The two checksum digits are read and dropped without being checked, whereas
			// debugserver answers a packet with a bad checksum with '-' and expects it to be sent
			// again.
			stream.ReadByte ();
			stream.ReadByte ();
			return sb.ToString ();
		}

		void Write (string data)
		{
			var bytes = Encoding.ASCII.GetBytes ($"${data}#{data.Sum (v => v) & 0xff:x2}");
			stream.Write (bytes, 0, bytes.Length);
		}
	}

	public static partial class MobileDevice {
		static ServiceConnection Service (IntPtr service) => (ServiceConnection) Runtime.GetNSObject (service);

		public static int AMDServiceConnectionGetSocket (IntPtr service) => Service (service).Socket;
		public static IntPtr AMDServiceConnectionGetSecureIOContext (IntPtr service) => service;
		public static nint AMDServiceConnectionSend (IntPtr service, byte [] buffer, nint length) => Service (service).Send (buffer, (int) length);
		public static nint AMDServiceConnectionReceive (IntPtr service, byte [] buffer, nint length) => Service (service).Receive (buffer, (int) length);

		public static void AMDServiceConnectionInvalidate (IntPtr service)
		{
			Service (service).Close ();
		}

		// An AFC connection: the files under the service's folder of the device.
		class AFCConnection : NSObject {
			public string Root;
			public long LastFile;
			public readonly Dictionary<long, FileStream> Files = new Dictionary<long, FileStream> ();

			// the path on this machine, or null when it leaves the root
			public string Resolve (string path)
			{
				var full = Path.GetFullPath (Path.Combine (Root, path.TrimStart ('/')));
				return full == Root || full.StartsWith (Root + "/", StringComparison.Ordinal) ? full : null;
			}
		}

		class AFCIterator : NSObject {
			public string [] Items;
			public int Index;
			public IntPtr Current;

			public IntPtr Next ()
			{
				Marshal.FreeHGlobal (Current);
				Current = Index < Items.Length ? Marshal.StringToHGlobalAnsi (Items [Index++]) : IntPtr.Zero;
				return Current;
			}
		}

		const uint kAFCSuccess = 0;
		const uint kAFCObjectNotFound = 8;
		const uint kAFCPermissionDenied = 10;

		static AFCConnection Afc (IntPtr conn) => (AFCConnection) Runtime.GetNSObject (conn);

		public static IntPtr AFCConnectionCreate (int unknown0, int socket, int unknown1, int unknown2, IntPtr context)
		{
			var service = ServiceConnection.FromSocket (socket);
			if (service == null)
				return IntPtr.Zero;
			var root = service.Name == "com.apple.crashreportcopymobile" ? "CrashReports" : "Media";
			return new AFCConnection { Root = Path.GetFullPath (service.Device.Folder (root)) }.Handle;
		}

		public static void AFCConnectionSetSecureContext (IntPtr conn, IntPtr context)
		{
		}

		public static uint AFCConnectionClose (IntPtr conn)
		{
			foreach (var file in Afc (conn).Files.Values)
				file.Dispose ();
			return kAFCSuccess;
		}

		public static uint AFCDirectoryCreate (IntPtr conn, string path)
		{
			var full = Afc (conn).Resolve (path);
			if (full == null)
				return kAFCPermissionDenied;
			Directory.CreateDirectory (full);
			return kAFCSuccess;
		}

		public static uint AFCDirectoryOpen (IntPtr conn, string path, out IntPtr dir)
		{
			dir = IntPtr.Zero;
			var full = Afc (conn).Resolve (path);
			if (full == null || !Directory.Exists (full))
				return kAFCObjectNotFound;
			var entries = new [] { ".", ".." }.Concat (Directory.GetFileSystemEntries (full).Select (Path.GetFileName).OrderBy (v => v, StringComparer.Ordinal));
			dir = new AFCIterator { Items = entries.ToArray () }.Handle;
			return kAFCSuccess;
		}

		public static uint AFCDirectoryRead (IntPtr conn, IntPtr dir, out IntPtr entry)
		{
			entry = ((AFCIterator) Runtime.GetNSObject (dir)).Next ();
			return kAFCSuccess;
		}

		public static uint AFCDirectoryClose (IntPtr conn, IntPtr dir)
		{
			Runtime.Release (dir);
			return kAFCSuccess;
		}

		public static uint AFCFileInfoOpen (IntPtr conn, string path, out nint info)
		{
			info = 0;
			var full = Afc (conn).Resolve (path);
			if (full == null || !Path.Exists (full))
				return kAFCObjectNotFound;
			var is_dir = Directory.Exists (full);
			// Only st_size, st_ifmt and st_mtime are reported, whereas AFC also reports keys such
			// as st_nlink and st_blocks.
			info = new AFCIterator { Items = new [] {
				"st_size", is_dir ? "0" : new FileInfo (full).Length.ToString (),
				"st_ifmt", is_dir ? "S_IFDIR" : "S_IFREG",
				"st_mtime", (new DateTimeOffset (File.GetLastWriteTimeUtc (full)).ToUnixTimeMilliseconds () * 1000000).ToString (),
			} }.Handle;
			return kAFCSuccess;
		}

		public static uint AFCKeyValueRead (IntPtr info, out IntPtr key, out IntPtr value)
		{
			var pairs = (AFCIterator) Runtime.GetNSObject (info);
			key = pairs.Index < pairs.Items.Length ? Marshal.StringToHGlobalAnsi (pairs.Items [pairs.Index++]) : IntPtr.Zero;
			value = pairs.Next ();
			return kAFCSuccess;
		}

		public static uint AFCKeyValueClose (IntPtr info)
		{
			Runtime.Release (info);
			return kAFCSuccess;
		}

		// mode 1: read, 3: write (create or truncate)
		public static uint AFCFileRefOpen (IntPtr conn, string path, int mode, out long handle)
		{
			handle = 0;
			var afc = Afc (conn);
			var full = afc.Resolve (path);
			if (full == null)
				return kAFCPermissionDenied;
			// Every mode except 1 goes through File.Create, which truncates the file, whereas
			// AFC's read-write and append modes (2, 5 and 6) keep its contents.
			if (mode == 1 && !File.Exists (full))
				return kAFCObjectNotFound;
			handle = ++afc.LastFile;
			afc.Files [handle] = mode == 1 ? File.OpenRead (full) : File.Create (full);
			return kAFCSuccess;
		}

		public static uint AFCFileRefRead (IntPtr conn, long handle, byte [] buffer, ref nint length)
		{
			length = Afc (conn).Files [handle].Read (buffer, 0, (int) length);
			return kAFCSuccess;
		}

		public static uint AFCFileRefWrite (IntPtr conn, long handle, byte [] buffer, uint length)
		{
			Afc (conn).Files [handle].Write (buffer, 0, (int) length);
			return kAFCSuccess;
		}

		public static uint AFCFileRefClose (IntPtr conn, long handle)
		{
			var files = Afc (conn).Files;
			files [handle].Dispose ();
			files.Remove (handle);
			return kAFCSuccess;
		}

		public static uint AFCRemovePath (IntPtr conn, string path)
		{
			var full = Afc (conn).Resolve (path);
			// A directory gives kAFCObjectNotFound here, whereas AFC also removes empty
			// directories.
			if (full == null || !File.Exists (full))
				return kAFCObjectNotFound;
			File.Delete (full);
			return kAFCSuccess;
		}
	}
}
