// Stand-in for Xamarin.Mac's ObjCRuntime namespace and for the Objective-C runtime it wraps,
// which only exists on macOS. "Native" objects are managed objects kept in a handle table:
// Foundation objects are their own native object, and a framework class is a stand-in class
// registered under its Objective-C name ([Register ("SimDevice")], not a wrapper) whose
// members carry [Export ("selector")]. Sending a message finds the export on the receiver's
// native class (static exports answer messages sent to the class handle).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Foundation;

namespace ObjCRuntime {
	public interface INativeObject {
		IntPtr Handle { get; }
	}

	public enum ArgumentSemantic {
		None = -1,
		Assign = 0,
		Copy = 1,
		Retain = 2,
	}

	[AttributeUsage (AttributeTargets.Parameter)]
	public class BlockProxyAttribute : Attribute {
		public BlockProxyAttribute (Type type)
		{
			Type = type;
		}

		public Type Type { get; }
	}

	public class ObjCException : Exception {
		public ObjCException (string message) : base (message)
		{
		}
	}

	public static class ThrowHelper {
		public static void ThrowArgumentNullException (string argumentName)
		{
			throw new ArgumentNullException (argumentName);
		}
	}

	public static class NativeObjectExtensions {
		public static IntPtr GetNonNullHandle (this INativeObject self, string argumentName)
		{
			if (self == null)
				ThrowHelper.ThrowArgumentNullException (argumentName);
			if (self.Handle == IntPtr.Zero)
				throw new ObjectDisposedException (self.GetType ().ToString ());
			return self.Handle;
		}
	}

	// A block as native code sees it: the trampoline that calls it, and the managed delegate.
	[StructLayout (LayoutKind.Sequential)]
	public unsafe struct BlockLiteral {
		/// <summary>
		/// These two fields are the whole layout, unlike a real Objective-C block literal, which
		/// starts with isa, flags, reserved and invoke fields and a descriptor pointer.
		/// </summary>
		IntPtr trampoline;
		IntPtr target;

		public void SetupBlockUnsafe (Delegate trampoline, Delegate userDelegate)
		{
			this.trampoline = GCHandle.ToIntPtr (GCHandle.Alloc (trampoline));
			target = GCHandle.ToIntPtr (GCHandle.Alloc (userDelegate));
		}

		public void CleanupBlock ()
		{
			GCHandle.FromIntPtr (trampoline).Free ();
			GCHandle.FromIntPtr (target).Free ();
		}

		public static T GetTarget<T> (IntPtr block) where T : Delegate
		{
			return (T) GCHandle.FromIntPtr (((BlockLiteral *) block)->target).Target;
		}

		// Block_copy: native code that calls a block after the call that gave it returns keeps a copy.
		public static IntPtr Copy (IntPtr block)
		{
			var copy = (BlockLiteral *) Marshal.AllocHGlobal (sizeof (BlockLiteral));
			var source = (BlockLiteral *) block;
			copy->SetupBlockUnsafe ((Delegate) GCHandle.FromIntPtr (source->trampoline).Target, (Delegate) GCHandle.FromIntPtr (source->target).Target);
			return (IntPtr) copy;
		}

		// Calls the block as native code does: through its trampoline, with the block as first argument.
		public static void Invoke (IntPtr block, params object [] args)
		{
			var trampoline = (Delegate) GCHandle.FromIntPtr (((BlockLiteral *) block)->trampoline).Target;
			trampoline.DynamicInvoke (new object [] { block }.Concat (args).ToArray ());
		}
	}

	public class Selector : INativeObject {
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string> ();

		public Selector (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public IntPtr Handle { get; }
		public string Name { get; }

		public static IntPtr GetHandle (string name)
		{
			lock (handles) {
				if (!handles.TryGetValue (name, out var handle)) {
					handle = Runtime.AllocHandle ();
					handles [name] = handle;
					names [handle] = name;
				}
				return handle;
			}
		}

		internal static string GetName (IntPtr handle)
		{
			lock (handles)
				return names.TryGetValue (handle, out var name) ? name : throw new ObjCException ($"Invalid selector 0x{handle:x}");
		}
	}

	public class Class : INativeObject {
		public Class (IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }
		public string Name => Runtime.GetClassName (Handle);

		/// <summary>
		/// Any name gets a handle here, made on first use, whereas objc_getClass and Xamarin's
		/// Class.GetHandle give IntPtr.Zero for a class that is not loaded.
		/// </summary>
		public static IntPtr GetHandle (string name)
		{
			return Runtime.GetClassHandle (name);
		}
	}

	public static class Runtime {
		static readonly object lock_obj = new object ();
		static long next_handle = 0x10000;
		static readonly Dictionary<IntPtr, NSObject> objects = new Dictionary<IntPtr, NSObject> ();
		static readonly Dictionary<string, IntPtr> class_handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> class_names = new Dictionary<IntPtr, string> ();
		static readonly Dictionary<string, Type> native_classes = new Dictionary<string, Type> ();
		static readonly Dictionary<(Type, string, bool), MethodInfo> exports = new Dictionary<(Type, string, bool), MethodInfo> ();
		static readonly HashSet<Assembly> registered_assemblies = new HashSet<Assembly> ();

		public static string OriginalWorkingDirectory { get; } = Environment.CurrentDirectory;

		internal static IntPtr AllocHandle ()
		{
			lock (lock_obj) {
				next_handle += 16;
				return (IntPtr) next_handle;
			}
		}

		// Makes a managed object its own native object.
		internal static IntPtr Register (NSObject obj)
		{
			var handle = AllocHandle ();
			lock (lock_obj)
				objects [handle] = obj;
			return handle;
		}

		internal static void Release (IntPtr handle)
		{
			lock (lock_obj)
				objects.Remove (handle);
		}

		// objc_msgSend (class, alloc): the native object behind a wrapper that is being created.
		internal static IntPtr Alloc (NSObject managed)
		{
			var native = GetNativeClass (managed.ClassHandle);
			if (native == null || native.IsInstanceOfType (managed))
				return Register (managed);
			return ((NSObject) Activator.CreateInstance (native, true)).Handle;
		}

		public static void RegisterAssembly (Assembly assembly)
		{
			lock (lock_obj) {
				if (!registered_assemblies.Add (assembly))
					return;
				foreach (var type in assembly.GetTypes ()) {
					var attrib = type.GetCustomAttribute<RegisterAttribute> (false);
					if (attrib == null || attrib.IsWrapper || attrib.skipRegistration)
						continue;
					native_classes [attrib.Name ?? type.Name] = type;
				}
			}
		}

		internal static IntPtr GetClassHandle (string name)
		{
			lock (lock_obj) {
				if (!class_handles.TryGetValue (name, out var handle)) {
					handle = AllocHandle ();
					class_handles [name] = handle;
					class_names [handle] = name;
				}
				return handle;
			}
		}

		internal static string GetClassName (IntPtr handle)
		{
			lock (lock_obj)
				return class_names.TryGetValue (handle, out var name) ? name : null;
		}

		static Type GetNativeClass (IntPtr class_handle)
		{
			RegisterAssembly (typeof (Runtime).Assembly);
			var name = GetClassName (class_handle);
			lock (lock_obj)
				return name != null && native_classes.TryGetValue (name, out var type) ? type : null;
		}

		public static NSObject GetNSObject (IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			// A handle that is not in the table gives null here, whereas Xamarin.Mac makes a new
			// managed wrapper for a native object it has not seen before.
			lock (lock_obj)
				return objects.TryGetValue (handle, out var obj) ? obj : null;
		}

		public static T GetNSObject<T> (IntPtr handle) where T : NSObject
		{
			return (T) GetNSObject (handle, typeof (T));
		}

		// The native object when it is of the wanted type, else a wrapper made with the type's (IntPtr) constructor.
		internal static object GetNSObject (IntPtr handle, Type type)
		{
			var obj = GetNSObject (handle);
			if (obj == null || type.IsInstanceOfType (obj))
				return obj;
			return Activator.CreateInstance (type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object [] { handle }, null);
		}

		static MethodInfo FindExport (Type type, string selector, bool is_static)
		{
			var key = (type, selector, is_static);
			lock (lock_obj) {
				if (exports.TryGetValue (key, out var cached))
					return cached;
			}
			MethodInfo found = null;
			var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (is_static ? BindingFlags.Static : BindingFlags.Instance);
			foreach (var method in type.GetMethods (flags)) {
				if (method.GetCustomAttribute<ExportAttribute> ()?.Selector == selector) {
					found = method;
					break;
				}
			}
			if (found == null) {
				foreach (var property in type.GetProperties (flags)) {
					var name = property.GetCustomAttribute<ExportAttribute> ()?.Selector;
					if (name == null)
						continue;
					if (name == selector && property.GetMethod != null)
						found = property.GetMethod;
					else if ("set" + char.ToUpperInvariant (name [0]) + name.Substring (1) + ":" == selector && property.SetMethod != null)
						found = property.SetMethod;
					if (found != null)
						break;
				}
			}
			lock (lock_obj)
				exports [key] = found;
			return found;
		}

		// objc_msgSend: finds the export for the selector on the receiver's native class and calls it.
		internal static object Send (IntPtr receiver, IntPtr selector, object [] args)
		{
			var sel = Selector.GetName (selector);
			// Messaging nil throws here, whereas the Objective-C runtime ignores a message sent to
			// nil and returns zero.
			if (receiver == IntPtr.Zero)
				throw new ObjCException ($"-{sel} sent to nil");
			var target = GetNSObject (receiver);
			var type = target?.GetType () ?? GetNativeClass (receiver);
			var method = type == null ? null : FindExport (type, sel, target == null);
			if (method == null) {
				if (target != null && sel == "init")
					return receiver;
				var what = target == null ? "+[" + GetClassName (receiver) : "-[" + type;
				throw new ObjCException ($"{what} {sel}]: unrecognized selector sent to {(target == null ? "class" : "instance")} 0x{receiver:x}");
			}
			var parameters = method.GetParameters ();
			// a variadic export that takes object [] gets the arguments as they were sent
			if (parameters.Length == 1 && parameters [0].ParameterType == typeof (object []) && method.GetCustomAttribute<ExportAttribute> ()?.IsVariadic == true)
				args = new object [] { args };
			var margs = new object [parameters.Length];
			for (int i = 0; i < margs.Length; i++)
				margs [i] = ToManaged (args [i], parameters [i].ParameterType);
			object rv;
			try {
				rv = method.Invoke (target, margs);
			} catch (TargetInvocationException tie) {
				ExceptionDispatchInfo.Capture (tie.InnerException).Throw ();
				throw;
			}
			for (int i = 0; i < margs.Length; i++) {
				if (parameters [i].ParameterType.IsByRef)
					args [i] = ToNative (margs [i]);
			}
			return ToNative (rv);
		}

		static object ToManaged (object value, Type type)
		{
			if (type.IsByRef || type == typeof (object []))
				return value;
			if (type == typeof (string))
				return NSString.FromHandle ((IntPtr) value);
			if (typeof (NSObject).IsAssignableFrom (type))
				return GetNSObject ((IntPtr) value, type);
			if (type.IsArray) {
				var array = GetNSObject<NSArray> ((IntPtr) value);
				if (array == null)
					return null;
				var element = type.GetElementType ();
				var rv = Array.CreateInstance (element, array.items.Length);
				for (int i = 0; i < rv.Length; i++)
					rv.SetValue (element == typeof (string) ? array.items [i]?.ToString () : GetNSObject (array.items [i].Handle, element), i);
				return rv;
			}
			if (type.IsEnum)
				return Enum.ToObject (type, value);
			if (value != null && value.GetType () != type && value is IConvertible)
				return Convert.ChangeType (value, type);
			return value;
		}

		static object ToNative (object value)
		{
			switch (value) {
			case null:
				return IntPtr.Zero;
			case string str:
				return new NSString (str).Handle;
			case INativeObject obj:
				return obj.Handle;
			case string [] strings:
				return NSArray.FromStrings (strings).Handle;
			case NSObject [] array:
				return NSArray.FromNSObjects (array).Handle;
			default:
				return value;
			}
		}
	}
}
