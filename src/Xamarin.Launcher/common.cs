/*
 * Prints a label with the elapsed milliseconds only when a stopwatch exists and the `--time` count
 * exceeds the given level.
 */
using System;
using System.Diagnostics;

using Xamarin.Utils;
using Xamarin.Localization.Mlaunch;

namespace Xamarin.Launcher {
	static partial class Driver {
		static int watch_level = 0;
		static Stopwatch watch;

		public static void Watch (string msg, int level)
		{
			if (watch != null && watch_level > level)
				Console.WriteLine ("{0}: {1} ms", msg, watch.ElapsedMilliseconds);
		}
	}
}
