// Generated binding of CoreSimulator's SimDeviceSet (the members mlaunch uses).
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;
using CoreSimulator;

namespace Xamarin.Hosting.Bindings {
	// @interface SimDeviceSet : NSObject
	[Register ("SimDeviceSet", true)]
	public class SimDeviceSet : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("SimDeviceSet");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected SimDeviceSet (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SimDeviceSet (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// A class property, so it is sent to class_ptr and needs no IsDirectBinding branch.
		/// </summary>
		[Export ("defaultSet")]
		public static SimDeviceSet DefaultSet {
			get {
				return Runtime.GetNSObject<SimDeviceSet> (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("defaultSet")));
			}
		}

		[Export ("defaultSetPath")]
		public static string DefaultSetPath {
			get {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("defaultSetPath")));
			}
		}

		[Export ("setPath")]
		public virtual string SetPath {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("setPath")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("setPath")));
			}
		}

		/// <summary>
		/// Each read copies the native array into a new managed SimDevice array, so every loop in
		/// Find walks its own snapshot.
		/// </summary>
		[Export ("devices")]
		public virtual SimDevice [] Devices {
			get {
				if (IsDirectBinding)
					return NSArray.ArrayFromHandle<SimDevice> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("devices")));
				return NSArray.ArrayFromHandle<SimDevice> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("devices")));
			}
		}

		[Export ("availableDevices")]
		public virtual SimDevice [] AvailableDevices {
			get {
				if (IsDirectBinding)
					return NSArray.ArrayFromHandle<SimDevice> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("availableDevices")));
				return NSArray.ArrayFromHandle<SimDevice> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("availableDevices")));
			}
		}

		[Export ("availableDevicePairs")]
		public virtual SimDevicePair [] AvailableDevicePairs {
			get {
				if (IsDirectBinding)
					return NSArray.ArrayFromHandle<SimDevicePair> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("availableDevicePairs")));
				return NSArray.ArrayFromHandle<SimDevicePair> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("availableDevicePairs")));
			}
		}

		[Export ("devicesByUDID")]
		public virtual NSDictionary DevicesByUDID {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("devicesByUDID")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("devicesByUDID")));
			}
		}

		// -(void)createDeviceAsyncWithType:(SimDeviceType *)arg1 runtime:(SimRuntime *)arg2 name:(NSString *)arg3 completionHandler:(void (^)(void))arg4;
		[Export ("createDeviceAsyncWithType:runtime:name:completionHandler:")]
		public unsafe virtual void CreateDevice (SimDeviceType deviceType, SimRuntime runtime, string name, [BlockProxy (typeof (ObjCRuntime.Trampolines.NIDAction))] System.Action completion)
		{
			// Both handles are read before anything else. A null device type or runtime therefore
			// throws before the name is checked or any native memory is allocated.
			var nativeDeviceType = deviceType.GetNonNullHandle (nameof (deviceType));
			var nativeRuntime = runtime.GetNonNullHandle (nameof (runtime));
			if (name == null)
				throw new ArgumentNullException (nameof (name));
			if (completion == null)
				ObjCRuntime.ThrowHelper.ThrowArgumentNullException (nameof (completion));
			var nativeName = NSString.CreateNative (name);
			// The completion delegate is wrapped in a block literal on this stack frame, and the
			// native method receives its address.
			var block_completion = new BlockLiteral ();
			block_completion.SetupBlockUnsafe (ObjCRuntime.Trampolines.SDAction.Handler, completion);
			// The call returns at once, and its return value is ignored; completion runs later.
			Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr (this.Handle, Selector.GetHandle ("createDeviceAsyncWithType:runtime:name:completionHandler:"), nativeDeviceType, nativeRuntime, nativeName, (IntPtr) (&block_completion));
			// Releases the stack block's hold on the delegate. Any native code that calls the
			// block after this point must have copied it, because the literal exists only in this
			// frame.
			block_completion.CleanupBlock ();
			// The native name string is freed only after the native call has returned.
			NSString.ReleaseNative (nativeName);
		}

		/// <summary>
		/// Searches every device, not only the available ones, and compares the UDID text without
		/// regard to case, so "abcd-..." matches "ABCD-...". A null or empty udid returns null
		/// without reading the device set.
		/// </summary>
		public SimDevice Find (string udid)
		{
			if (string.IsNullOrEmpty (udid))
				return null;
			// Returns the first match in array order, so a duplicate UDID later in the array is
			// never returned.
			foreach (var device in Devices) {
				if (string.Equals (device.UDID.AsString (), udid, StringComparison.OrdinalIgnoreCase))
					return device;
			}
			return null;
		}

		/// <summary>
		/// Considers only available devices. Both the runtime and the device-type identifiers must
		/// equal the arguments exactly under ordinal, case-sensitive ==. The first match wins, and
		/// null means no match.
		/// </summary>
		public SimDevice Find (string runtime, string deviceType)
		{
			foreach (var device in AvailableDevices) {
				if (device.SimRuntime.Identifier == runtime && device.DeviceType.Identifier == deviceType)
					return device;
			}
			return null;
		}
	}
}
