// Stand-in for Xamarin.Mac's AppKit namespace (macOS only): NSApplication.Init prepares the host.
// On this machine that means resolving the macOS system libraries named in DllImports
// (/usr/lib/libSystem.dylib, /usr/lib/libc.dylib) to this machine's C library.
using System;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace AppKit {
	public static class NSApplication {
		static bool initialized;

		public static void Init ()
		{
			if (initialized)
				return;
			initialized = true;
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => {
				if (name == "/usr/lib/libSystem.dylib" || name == "/usr/lib/libc.dylib")
					return NativeLibrary.Load ("libc.so.6");
				return IntPtr.Zero;
			};
			ObjCRuntime.Runtime.RegisterAssembly (typeof (NSApplication).Assembly);
		}
	}
}
