// Generated from the API definition in ApiDefinitions/SimDevice.cs (the members mlaunch uses).
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;
using CoreSimulator;

namespace Xamarin.Hosting.Bindings {
	[Register ("SimDevice", true)]
	public partial class SimDevice : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("SimDevice");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected SimDevice (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SimDevice (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("UDID")]
		public virtual NSUuid UDID {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSUuid> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("UDID")));
				return Runtime.GetNSObject<NSUuid> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("UDID")));
			}
		}

		[Export ("available")]
		public virtual bool Available {
			get {
				if (IsDirectBinding)
					return Messaging.bool_objc_msgSend (this.Handle, Selector.GetHandle ("available"));
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("available"));
			}
		}

		[Export ("dataPath")]
		public virtual string DataPath {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("dataPath")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("dataPath")));
			}
		}

		[Export ("descriptiveName")]
		public virtual string DescriptiveName {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("descriptiveName")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("descriptiveName")));
			}
		}

		[Export ("devicePath")]
		public virtual string DevicePath {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("devicePath")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("devicePath")));
			}
		}

		[Export ("deviceSet")]
		public virtual SimDeviceSet DeviceSet {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<SimDeviceSet> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("deviceSet")));
				return Runtime.GetNSObject<SimDeviceSet> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("deviceSet")));
			}
		}

		[Export ("deviceType")]
		public virtual SimDeviceType DeviceType {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<SimDeviceType> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("deviceType")));
				return Runtime.GetNSObject<SimDeviceType> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("deviceType")));
			}
		}

		[Export ("deviceTypeIdentifier")]
		public virtual string DeviceTypeIdentifier {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("deviceTypeIdentifier")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("deviceTypeIdentifier")));
			}
		}

		[Export ("environment")]
		public virtual NSDictionary Environment {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("environment")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("environment")));
			}
		}

		[Export ("logPath")]
		public virtual string LogPath {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("logPath")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("logPath")));
			}
		}

		[Export ("memoryWarningFilePath")]
		public virtual NSObject MemoryWarningFilePath {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSObject> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("memoryWarningFilePath")));
				return Runtime.GetNSObject<NSObject> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("memoryWarningFilePath")));
			}
		}

		[Export ("name")]
		public virtual string Name {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("name")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("name")));
			}
		}

		[Export ("pairedDevice")]
		public virtual SimDevice PairedDevice {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<SimDevice> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("pairedDevice")));
				return Runtime.GetNSObject<SimDevice> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("pairedDevice")));
			}
		}

		[Export ("runtimeIdentifier")]
		public virtual string RuntimeIdentifier {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("runtimeIdentifier")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("runtimeIdentifier")));
			}
		}

		[Export ("runtime")]
		public virtual SimRuntime SimRuntime {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<SimRuntime> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("runtime")));
				return Runtime.GetNSObject<SimRuntime> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("runtime")));
			}
		}

		[Export ("stateString")]
		public virtual string StateString {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("stateString")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("stateString")));
			}
		}

		[Export ("state")]
		internal virtual ulong _State {
			get {
				if (IsDirectBinding)
					return Messaging.UInt64_objc_msgSend (this.Handle, Selector.GetHandle ("state"));
				return Messaging.UInt64_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("state"));
			}
		}

		[Export ("supportsFeature:")]
		public virtual bool SupportsFeature (string feature)
		{
			if (feature == null)
				throw new ArgumentNullException (nameof (feature));
			var nativeFeature = NSString.CreateNative (feature);
			bool rv;
			if (IsDirectBinding)
				rv = Messaging.bool_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("supportsFeature:"), nativeFeature);
			else
				rv = Messaging.bool_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("supportsFeature:"), nativeFeature);
			NSString.ReleaseNative (nativeFeature);
			return rv;
		}

		[Export ("lookup:error:")]
		public virtual uint Lookup (string service, out IntPtr error)
		{
			if (service == null)
				throw new ArgumentNullException (nameof (service));
			var nativeService = NSString.CreateNative (service);
			error = IntPtr.Zero;
			var rv = Messaging.UInt32_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, Selector.GetHandle ("lookup:error:"), nativeService, ref error);
			NSString.ReleaseNative (nativeService);
			return rv;
		}

		[Export ("bootWithOptions:error:")]
		public virtual bool Boot (NSDictionary options, out IntPtr error)
		{
			var nativeOptions = options.GetNonNullHandle (nameof (options));
			error = IntPtr.Zero;
			if (IsDirectBinding)
				return Messaging.bool_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, Selector.GetHandle ("bootWithOptions:error:"), nativeOptions, ref error);
			return Messaging.bool_objc_msgSendSuper_IntPtr_ref_IntPtr (this.SuperHandle, Selector.GetHandle ("bootWithOptions:error:"), nativeOptions, ref error);
		}

		[Export ("installApplication:withOptions:error:")]
		public virtual bool InstallApplication (NSUrl app, NSDictionary options, out IntPtr error)
		{
			var nativeApp = app.GetNonNullHandle (nameof (app));
			var nativeOptions = options.GetNonNullHandle (nameof (options));
			error = IntPtr.Zero;
			return Messaging.bool_objc_msgSend_IntPtr_IntPtr_ref_IntPtr (this.Handle, Selector.GetHandle ("installApplication:withOptions:error:"), nativeApp, nativeOptions, ref error);
		}

		[Export ("launchApplicationWithID:options:error:")]
		public virtual int LaunchApplication (string id, NSDictionary options, out IntPtr error)
		{
			if (id == null)
				throw new ArgumentNullException (nameof (id));
			var nativeId = NSString.CreateNative (id);
			var nativeOptions = options.GetNonNullHandle (nameof (options));
			error = IntPtr.Zero;
			var rv = Messaging.int_objc_msgSend_IntPtr_IntPtr_ref_IntPtr (this.Handle, Selector.GetHandle ("launchApplicationWithID:options:error:"), nativeId, nativeOptions, ref error);
			NSString.ReleaseNative (nativeId);
			return rv;
		}
	}

	// CoreSimulator's SimDeviceState.
	public enum DeviceState : ulong {
		Creating,
		Shutdown,
		Booting,
		Booted,
		ShuttingDown,
	}
}
