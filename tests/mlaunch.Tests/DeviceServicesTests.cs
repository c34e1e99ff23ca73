/*
 * Tests the device log, crash report listing, download and deletion, and the TCP tunnel, using a
 * fake phone whose syslog and CrashReports folder Setup fills. The crash report tests check both
 * what reaches the host and what remains on the device, since a report must be deleted only once
 * it was written. TcpTunnel counts the tunnel process's sockets through /proc, so it runs only
 * where /proc exists.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Xunit;

namespace Xamarin.Launcher.Tests {
	// The device log, the crash reports and the TCP tunnel.
	public class DeviceServicesTests {
		static Mlaunch Setup ()
		{
			var m = new Mlaunch ();
			var device = m.MakeDevice ("PHONE1", "My iPhone", "iPhone", "12.4");
			File.WriteAllText (Path.Combine (device, "syslog"), "Dec 10 10:00:00 My-iPhone kernel[0] <Notice>: first\nDec 10 10:00:01 My-iPhone App[2] <Notice>: second\n");
			// Retired/Old.ips is neither listed nor deleted by the bulk download.
			Directory.CreateDirectory (Path.Combine (device, "CrashReports", "Retired"));
			File.WriteAllText (Path.Combine (device, "CrashReports", "App-1.ips"), "crash one");
			File.WriteAllText (Path.Combine (device, "CrashReports", "App-2.ips"), "crash two");
			File.WriteAllText (Path.Combine (device, "CrashReports", "Retired", "Old.ips"), "old");
			return m;
		}

		/// <summary>
		/// Counts the open file descriptors of the process whose link target starts with 'socket:',
		/// which is how /proc shows sockets.
		/// </summary>
		static int Sockets (Process p) => new DirectoryInfo ($"/proc/{p.Id}/fd").GetFileSystemInfos ().Count (v => v.LinkTarget?.StartsWith ("socket:") == true);

		static string CrashReports (Mlaunch m) => m.Path2 ("Library", "MobileDevice", "Devices", "PHONE1", "CrashReports");

		[Fact]
		public void LogDev ()
		{
			using (var m = Setup ()) {
				var r = m.Run ("--logdev");
				Assert.Equal (0, r.ExitCode);
				// EndsWith allows other output before the log, but the log must come last and
				// unchanged.
				Assert.EndsWith ("<Notice>: first\nDec 10 10:00:01 My-iPhone App[2] <Notice>: second\n", r.Output);
			}
		}

		[Fact]
		public void ListAndDownloadCrashReports ()
		{
			using (var m = Setup ()) {
				var r = m.Run ("--list-crash-reports");
				Assert.Equal (0, r.ExitCode);
				// Reports are listed relative to CrashReports with a ./ prefix, one per line.
				Assert.Equal ("./App-1.ips\n./App-2.ips\n", r.Output);
				Assert.Equal (0, m.Run ("--list-crash-reports=list.txt").ExitCode);
				Assert.Equal ("./App-1.ips\n./App-2.ips\n", File.ReadAllText (m.Path2 ("list.txt")));

				// Downloading without --delete-crash-report leaves the report on the device.
				r = m.Run ("--download-crash-report=App-1.ips", "--download-crash-report-to=one.ips");
				Assert.Equal (0, r.ExitCode);
				Assert.Equal ("crash one", File.ReadAllText (m.Path2 ("one.ips")));
				Assert.True (File.Exists (Path.Combine (CrashReports (m), "App-1.ips")));
				// Without --download-crash-report-to the download fails with ML0081.
				Assert.Contains ("error ML0081:", m.Run ("--download-crash-report=App-1.ips").Error);

				// A destination inside a missing folder warns with ML1026, and the report is kept
				// even though --delete-crash-report was given.
				Assert.Contains ("warning ML1026:", m.Run ("--download-crash-report=App-1.ips", "--download-crash-report-to=nodir/one.ips", "--delete-crash-report").Error);
				Assert.True (File.Exists (Path.Combine (CrashReports (m), "App-1.ips")));
				Assert.Equal (0, m.Run ("--download-crash-report=App-1.ips", "--download-crash-report-to=one.ips", "--delete-crash-report").ExitCode);
				Assert.False (File.Exists (Path.Combine (CrashReports (m), "App-1.ips")));
				// Once deleted, downloading the same report again warns with ML1026.
				Assert.Contains ("warning ML1026:", m.Run ("--download-crash-report=App-1.ips", "--download-crash-report-to=one.ips").Error);
			}
		}

		[Fact]
		public void DownloadAllCrashReports ()
		{
			using (var m = Setup ()) {
				Directory.CreateDirectory (m.Path2 ("all"));
				// Every top-level report is written into the folder under its own name and then
				// deleted from the device.
				var r = m.Run ("--download-crash-reports-to=all", "--delete-crash-report");
				Assert.Equal (0, r.ExitCode);
				Assert.Equal ("crash one", File.ReadAllText (m.Path2 ("all", "App-1.ips")));
				Assert.Equal ("crash two", File.ReadAllText (m.Path2 ("all", "App-2.ips")));
				Assert.False (File.Exists (Path.Combine (CrashReports (m), "App-2.ips")));
				Assert.True (File.Exists (Path.Combine (CrashReports (m), "Retired", "Old.ips")));
				// a report that can't be written stays on the device
				File.WriteAllText (Path.Combine (CrashReports (m), "App-3.ips"), "crash three");
				// A folder named App-3.ips at the destination blocks that write, so the report
				// warns with ML1026 and stays.
				Directory.CreateDirectory (m.Path2 ("all", "App-3.ips"));
				Assert.Contains ("warning ML1026:", m.Run ("--download-crash-reports-to=all", "--delete-crash-report").Error);
				Assert.True (File.Exists (Path.Combine (CrashReports (m), "App-3.ips")));
			}
		}

		[Fact]
		public void TcpTunnel ()
		{
			using (var m = Setup ()) {
				// Echo server on a free loopback port: it accepts one connection and writes back
				// whatever it reads.
				var echo = new TcpListener (IPAddress.Loopback, 0);
				echo.Start ();
				Task.Run (async () => {
					using (var client = await echo.AcceptTcpClientAsync ())
						await client.GetStream ().CopyToAsync (client.GetStream ());
				});
				// Port 0 lets the system pick a free port; the listener is stopped at once so the
				// tunnel can listen on that port.
				var free = new TcpListener (IPAddress.Loopback, 0);
				free.Start ();
				var hostPort = ((IPEndPoint) free.LocalEndpoint).Port;
				free.Stop ();
				// The first number is the echo server's port and the second the port the tunnel is
				// expected to listen on.
				using (var tunnel = m.Start (null, $"--tcp-tunnel={((IPEndPoint) echo.LocalEndpoint).Port}:{hostPort}")) {
					try {
						// Waits up to 10 seconds for a listener on hostPort, so the baseline count
						// is taken once the tunnel listens.
						for (int i = 0; i < 100 && !IPGlobalProperties.GetIPGlobalProperties ().GetActiveTcpListeners ().Any (v => v.Port == hostPort); i++)
							Thread.Sleep (100);
						// The baseline includes the listening socket but no connection.
						var sockets = Sockets (tunnel);
						TcpClient client = null;
						// Connecting is retried up to 100 times, 100 ms apart, in case the
						// listener is not accepting yet.
						for (int i = 0; client == null && i < 100; i++) {
							try {
								client = new TcpClient ("127.0.0.1", hostPort);
							} catch (SocketException) {
								Thread.Sleep (100);
							}
						}
						using (client) {
							var stream = client.GetStream ();
							stream.Write (Encoding.ASCII.GetBytes ("ping"));
							var buffer = new byte [4];
							// Reads repeat until all 4 bytes are back, since one Read can return
							// fewer.
							for (int read = 0; read < 4;)
								read += stream.Read (buffer, read, 4 - read);
							Assert.Equal ("ping", Encoding.ASCII.GetString (buffer));
						}
						// once both ends are done, the tunnel closes both sockets of the connection, without waiting for a GC
						for (int i = 0; i < 5 && Sockets (tunnel) > sockets; i++)
							Thread.Sleep (100);
						Assert.Equal (sockets, Sockets (tunnel));
					} finally {
						// Killed in finally so the tunnel process does not outlive a failed
						// assertion.
						tunnel.Kill ();
						echo.Stop ();
					}
				}
			}
		}
	}
}
