// Stand-in for Xamarin.Mac's Foundation namespace (macOS only): the members mlaunch calls.
// Foundation objects are their own native objects in the stand-in runtime (see ObjCRuntime.cs);
// property lists are read and written with plist-cil.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using ObjCRuntime;
using PList = Claunia.PropertyList;

namespace Foundation {
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute {
		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public ExportAttribute (string selector, ArgumentSemantic semantic) : this (selector)
		{
			Semantic = semantic;
		}

		public string Selector { get; }
		public ArgumentSemantic Semantic { get; }
		public bool IsVariadic { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute {
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public RegisterAttribute (string name, bool isWrapper) : this (name)
		{
			IsWrapper = isWrapper;
		}

		public string Name { get; }
		public bool IsWrapper { get; }
		// named as CoreSimulator.Messaging.cs sets it
		public bool skipRegistration { get; set; }
	}

	public sealed class NSObjectFlag {
		public static readonly NSObjectFlag Empty = null;
	}

	public class NSObject : INativeObject, IDisposable {
		IntPtr handle;

		// A native object of its own (Foundation objects and the stand-in framework classes).
		public NSObject ()
		{
			handle = Runtime.Register (this);
		}

		// A new instance: allocates the native object of the class (ClassHandle).
		protected NSObject (NSObjectFlag x)
		{
			handle = Runtime.Alloc (this);
		}

		// A wrapper around an existing native object.
		protected internal NSObject (IntPtr handle)
		{
			this.handle = handle;
		}

		public IntPtr Handle => handle;
		/// <summary>
		/// Returns the object's own handle, whereas Xamarin returns a pointer to an objc_super
		/// structure for calls to the superclass.
		/// </summary>
		public IntPtr SuperHandle => handle;
		protected internal bool IsDirectBinding { get; set; }

		/// <summary>
		/// The class is looked up by the .NET type name, whereas Xamarin uses the name given in
		/// [Register], which can differ from the type name.
		/// </summary>
		public virtual IntPtr ClassHandle => Class.GetHandle (GetType ().Name);

		protected void InitializeHandle (IntPtr handle, string initSelector)
		{
			if (handle == IntPtr.Zero)
				throw new Exception ($"Could not initialize an instance of the type '{GetType ()}': the native '{initSelector}' method returned nil.");
			this.handle = handle;
		}

		/// <summary>
		/// Does nothing, whereas Xamarin releases the native object and zeroes the handle.
		/// </summary>
		public void Dispose ()
		{
		}

		public override string ToString ()
		{
			var native = Runtime.GetNSObject (handle);
			return native == null || native == this ? GetType ().ToString () : native.ToString ();
		}
	}

	public class NSString : NSObject {
		readonly string value;

		public NSString (string str)
		{
			value = str ?? throw new ArgumentNullException (nameof (str));
		}

		public static string FromHandle (IntPtr handle)
		{
			return Runtime.GetNSObject (handle)?.ToString ();
		}

		public static IntPtr CreateNative (string str)
		{
			return str == null ? IntPtr.Zero : new NSString (str).Handle;
		}

		public static void ReleaseNative (IntPtr handle)
		{
			Runtime.Release (handle);
		}

		public static implicit operator string (NSString str) => str?.value;
		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);

		public override string ToString () => value;
		public override bool Equals (object obj) => obj is NSString other && other.value == value;
		public override int GetHashCode () => value.GetHashCode ();
	}

	public class NSNumber : NSObject {
		readonly object value;

		public NSNumber (bool value) { this.value = value; }
		public NSNumber (int value) { this.value = value; }
		public NSNumber (long value) { this.value = value; }
		public NSNumber (double value) { this.value = value; }

		public static NSNumber FromBoolean (bool value) => new NSNumber (value);

		public int Int32Value => Convert.ToInt32 (value);
		public long Int64Value => Convert.ToInt64 (value);
		public bool BoolValue => Convert.ToBoolean (value);

		public override string ToString () => value is bool b ? (b ? "1" : "0") : Convert.ToString (value, System.Globalization.CultureInfo.InvariantCulture);
		public override bool Equals (object obj) => obj is NSNumber other && other.ToString () == ToString ();
		public override int GetHashCode () => ToString ().GetHashCode ();
	}

	public class NSDictionary : NSObject {
		internal readonly List<NSObject> keys = new List<NSObject> ();
		internal readonly List<NSObject> values = new List<NSObject> ();

		public static NSDictionary FromFile (string path)
		{
			try {
				return FromPList (PList.PropertyListParser.Parse (path)) as NSDictionary;
			} catch (Exception) {
				return null;
			}
		}

		public static NSDictionary FromObjectAndKey (NSObject obj, NSObject key)
		{
			var rv = new NSMutableDictionary ();
			rv.Add (key, obj);
			return rv;
		}

		public nuint Count => (nuint) keys.Count;
		public NSObject [] Keys => keys.ToArray ();
		public NSObject [] Values => values.ToArray ();

		public bool ContainsKey (NSObject key) => keys.IndexOf (key) >= 0;

		public NSObject this [NSObject key] {
			get {
				var index = keys.IndexOf (key);
				return index < 0 ? null : values [index];
			}
		}

		public NSObject this [NSString key] => this [(NSObject) key];
		public NSObject this [string key] => this [new NSString (key)];

		public bool WriteToFile (string path, bool useAuxiliaryFile)
		{
			// useAuxiliaryFile is ignored and the result is always true; a failed save throws from
			// plist-cil instead of returning false as Foundation does.
			PList.PropertyListParser.SaveAsXml (ToPList (this), new FileInfo (path));
			return true;
		}

		// the wire form of the device services' property lists
		internal static NSObject FromData (byte [] data) => FromPList (PList.PropertyListParser.Parse (data));
		internal byte [] ToXml () => Encoding.UTF8.GetBytes (ToPList (this).ToXmlPropertyList ());

		internal static NSObject FromPList (PList.NSObject obj)
		{
			switch (obj) {
			case PList.NSDictionary dict:
				var rv = new NSMutableDictionary ();
				foreach (var kvp in dict)
					rv.Add (new NSString (kvp.Key), FromPList (kvp.Value));
				return rv;
			case PList.NSArray array:
				return NSArray.FromNSObjects (array.Select (FromPList).ToArray ());
			case PList.NSNumber number:
				if (number.isBoolean ())
					return new NSNumber (number.ToBool ());
				if (number.isInteger ())
					return new NSNumber (number.ToLong ());
				return new NSNumber (number.ToDouble ());
			case PList.NSData data:
				// Data becomes a base64 NSString, whereas Foundation keeps it as NSData.
				return new NSString (Convert.ToBase64String (data.Bytes));
			default:
				// Dates, UIDs and other plist types become NSStrings of their ToString text.
				return obj == null ? null : new NSString (obj.ToString ());
			}
		}

		static PList.NSObject ToPList (NSObject obj)
		{
			switch (obj) {
			case NSDictionary dict:
				var rv = new PList.NSDictionary ();
				for (int i = 0; i < dict.keys.Count; i++)
					rv.Add (dict.keys [i].ToString (), ToPList (dict.values [i]));
				return rv;
			case NSArray array:
				return new PList.NSArray (array.items.Select (ToPList).ToArray ());
			case NSNumber number:
				// A boolean is written as the integer 1 or 0, because its ToString is "1" or "0",
				// whereas Foundation writes it as <true/> or <false/>.
				return PList.NSNumber.Wrap (number.ToString ().Contains ('.') ? (object) double.Parse (number.ToString (), System.Globalization.CultureInfo.InvariantCulture) : (object) number.Int64Value);
			default:
				return new PList.NSString (obj?.ToString () ?? string.Empty);
			}
		}

		public override string ToString ()
		{
			var sb = new StringBuilder ("{\n");
			for (int i = 0; i < keys.Count; i++)
				sb.Append ("    ").Append (keys [i]).Append (" = ").Append (values [i]?.ToString ().Replace ("\n", "\n    ")).Append (";\n");
			return sb.Append ('}').ToString ();
		}
	}

	public class NSMutableDictionary : NSDictionary {
		public NSMutableDictionary ()
		{
		}

		public NSMutableDictionary (NSDictionary other)
		{
			keys.AddRange (other.keys);
			values.AddRange (other.values);
		}

		public void Add (NSObject key, NSObject value)
		{
			var index = keys.IndexOf (key);
			if (index >= 0) {
				values [index] = value;
			} else {
				keys.Add (key);
				values.Add (value);
			}
		}
	}

	public class NSArray : NSObject {
		internal NSObject [] items = Array.Empty<NSObject> ();

		public static NSArray FromNSObjects<T> (params T [] items) where T : class, INativeObject
		{
			return new NSArray { items = items.Select (v => Runtime.GetNSObject (v.Handle)).ToArray () };
		}

		public static NSArray FromStrings (params string [] items)
		{
			return new NSArray { items = items.Select (v => (NSObject) new NSString (v)).ToArray () };
		}

		public static T [] ArrayFromHandle<T> (IntPtr handle) where T : class, INativeObject
		{
			var array = Runtime.GetNSObject<NSArray> (handle);
			return array?.items.Select (v => (T) Runtime.GetNSObject (v.Handle, typeof (T))).ToArray ();
		}

		public nuint Count => (nuint) items.Length;

		public T GetItem<T> (nuint index) where T : class, INativeObject
		{
			return (T) Runtime.GetNSObject (items [index].Handle, typeof (T));
		}

		public override string ToString () => "(\n    " + string.Join (",\n    ", items.Select (v => v?.ToString ())) + "\n)";
	}

	public class NSSet : NSObject {
		internal NSObject [] items = Array.Empty<NSObject> ();

		public NSSet (params NSObject [] items)
		{
			// Duplicates are kept, whereas Foundation's NSSet holds each equal object once.
			this.items = items;
		}

		public T [] ToArray<T> () where T : class, INativeObject
		{
			return items.Select (v => (T) Runtime.GetNSObject (v.Handle, typeof (T))).ToArray ();
		}
	}

	public class NSBundle : NSObject {
	}

	public class NSError : NSObject {
		public NSError (string domain, int code, string description)
		{
			Domain = domain;
			Code = code;
			Description = description;
		}

		public string Domain { get; }
		public int Code { get; }
		public string Description { get; }

		public override string ToString () => $"Error Domain={Domain} Code={Code} \"{Description}\"";
	}

	public class NSUrl : NSObject {
		readonly string url;

		NSUrl (string url)
		{
			this.url = url;
		}

		public static NSUrl FromString (string url) => new NSUrl (url);

		// The file system path of a file:// url.
		public string Path {
			get {
				var rest = url.Substring (url.IndexOf ("://", StringComparison.Ordinal) + 3);
				return Uri.UnescapeDataString (rest.Substring (rest.IndexOf ('/'))).TrimEnd ('/');
			}
		}

		public override string ToString () => url;
	}

	public class NSUuid : NSObject {
		readonly Guid value;

		public NSUuid (string str)
		{
			value = Guid.Parse (str);
		}

		public string AsString () => value.ToString ().ToUpperInvariant ();
		public override string ToString () => AsString ();
	}

	public class NSDate : NSObject {
		internal DateTime value;

		public static NSDate FromTimeIntervalSinceNow (double seconds) => new NSDate { value = DateTime.UtcNow.AddSeconds (seconds) };
	}

	public class NSTimer : NSObject {
		internal Action<NSTimer> action;
		internal DateTime fire_date;

		public static NSTimer CreateTimer (double seconds, Action<NSTimer> action)
		{
			return new NSTimer { action = action, fire_date = DateTime.UtcNow.AddSeconds (seconds) };
		}
	}

	public enum NSRunLoopMode {
		Default,
		Common,
	}

	// The main run loop: timers added from any thread fire on the thread that runs it.
	public class NSRunLoop : NSObject {
		readonly List<NSTimer> timers = new List<NSTimer> ();
		readonly SemaphoreSlim changed = new SemaphoreSlim (0);

		public static NSRunLoop Main { get; } = new NSRunLoop ();

		public void AddTimer (NSTimer timer, NSRunLoopMode forMode)
		{
			// forMode is ignored, so every timer fires in whatever mode RunUntil runs.
			lock (timers)
				timers.Add (timer);
			changed.Release ();
		}

		public void RunUntil (NSDate date)
		{
			while (true) {
				NSTimer due;
				DateTime next;
				lock (timers) {
					var now = DateTime.UtcNow;
					due = timers.FirstOrDefault (v => v.fire_date <= now);
					if (due != null)
						timers.Remove (due);
					next = timers.Select (v => v.fire_date).DefaultIfEmpty (date.value).Min ();
				}
				if (due != null) {
					due.action (due);
					continue;
				}
				if (next > date.value)
					next = date.value;
				var wait = next - DateTime.UtcNow;
				if (wait <= TimeSpan.Zero)
					return;
				changed.Wait (wait);
			}
		}
	}

	/// <summary>
	/// Disposing the pool releases nothing, whereas Xamarin drains the objects autoreleased into
	/// it.
	/// </summary>
	public class NSAutoreleasePool : NSObject {
	}
}
