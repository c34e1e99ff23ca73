using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;

namespace Xamarin.Launcher {
	static partial class Driver {
		/*
		 * This method starts the process for a specific command, captures its output and returns the result.
		 * It captures standard output and standard error at the same time. Individually capturing them 
		 * causes deadlocks, as you can't know in which order output will appear (and there's no buffering
		 * involved). This means that the buffer for one might fill up, and it will block waiting for output,
		 * and the other process might need to write on the other (which will block when the buffer for it
		 * is full).
		 * 
		 * Please note: there's no way to pass data to the the command through standard input using this method,
		 * you must use a method that allows that instead (i.e. one that exposes a Process instance before it terminates).
		 */
		public static int RunCommand (string path, string args, string [] env = null, StringBuilder output = null, bool suppressPrintOnErrors = false, int verbose = 0)
		{
			var info = new ProcessStartInfo (path, args);
			info.UseShellExecute = false;
			info.RedirectStandardInput = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			var stdout_completed = new ManualResetEvent (false);
			var stderr_completed = new ManualResetEvent (false);
			if (output == null)
				output = new StringBuilder ();

			if (env != null) {
				// env holds flat key/value pairs, so {"A","1","B","2"} sets A=1 and B=2. An odd
				// length throws before the process starts.
				if (env.Length % 2 != 0)
					throw new Exception ("You passed an environment key without a value");
				for (int i = 0; i < env.Length; i += 2)
					info.EnvironmentVariables [env [i]] = env [i + 1];
			}

			if (verbose > 0)
				Console.WriteLine ("{0} {1}", path, args);
			using (var p = Process.Start (info)) {
				p.OutputDataReceived += (s, e) => {
					if (e.Data != null) {
						// Both handlers run on different threads and share one builder, so stdout
						// and stderr lines interleave in the order they arrive.
						lock (output)
							output.AppendLine (e.Data);
					} else {
						stdout_completed.Set ();
					}
				};
				p.ErrorDataReceived += (s, e) => {
					if (e.Data != null) {
						lock (output)
							output.AppendLine (e.Data);
					} else {
						stderr_completed.Set ();
					}
				};
				p.BeginOutputReadLine ();
				p.BeginErrorReadLine ();

				p.WaitForExit ();

				// A null Data marks the end of each stream, and WaitForExit can return before the
				// handlers have drained. Each wait is capped at one second, so output may still be
				// incomplete after it.
				stderr_completed.WaitOne (TimeSpan.FromSeconds (1));
				stdout_completed.WaitOne (TimeSpan.FromSeconds (1));

				// Held so a handler that fires late cannot append while the output is read.
				lock (output) {
					if (p.ExitCode != 0) {
						if (!suppressPrintOnErrors)
							Console.Error.WriteLine ("Process exited with code {0}, command:\n{1} {2}{3}", p.ExitCode, path, args, output.Length > 0 ? "\n" + output.ToString () : string.Empty);
						return p.ExitCode;
					}

					if (verbose > 0 && output.Length > 0 && !suppressPrintOnErrors) {
						Console.WriteLine (output.ToString ());
					}
				}
				return 0;
			}
		}
	}
}
