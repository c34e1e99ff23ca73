// Stand-in for Xamarin.Mac's CoreFoundation and CoreGraphics namespaces (macOS only).
// CFString and CFUrl are toll-free bridged: their handles are those of an NSString and an NSUrl.
using System;

using Foundation;
using ObjCRuntime;

namespace CoreFoundation {
	public class CFString : INativeObject, IDisposable {
		readonly NSString str;

		public CFString (string str)
		{
			this.str = new NSString (str);
		}

		public IntPtr Handle => str.Handle;

		public void Dispose ()
		{
		}
	}

	public class CFUrl : INativeObject, IDisposable {
		readonly NSUrl url;

		CFUrl (NSUrl url)
		{
			this.url = url;
		}

		/// <summary>
		/// The base URL is ignored here; Xamarin.Mac resolves against it.
		/// </summary>
		public static CFUrl FromUrlString (string url, CFUrl baseurl)
		{
			return new CFUrl (NSUrl.FromString (url));
		}

		public IntPtr Handle => url.Handle;

		public override string ToString () => url.ToString ();

		public void Dispose ()
		{
		}
	}
}

namespace CoreGraphics {
	public struct CGSize {
		public double Width;
		public double Height;

		public CGSize (double width, double height)
		{
			Width = width;
			Height = height;
		}

		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}
}
