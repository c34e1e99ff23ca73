/*
 * Exposes a native Objective-C class to C# as an NSObject subclass whose methods and properties
 * each turn a call into a message with a cached selector handle. Before a send, arguments become
 * native handles or strings, and afterwards returned handles are wrapped as managed objects or
 * strings. Selector and class handles are looked up once in static fields. Each instance member
 * chooses between sending to Handle and sending to SuperHandle by IsDirectBinding, which every
 * constructor sets. String arguments get a native copy that is released after the send, the one
 * block callback lives on the stack only for the call, and the static members send to class_ptr
 * instead of an instance.
 */
using Foundation;
using ObjCRuntime;
using System;
using System.ComponentModel;

namespace Xamarin.Hosting.Bindings {
	/// <summary>
	/// The Register name ties this managed type to the native class of the same name, and the true
	/// argument marks it as a wrapper around an existing native class rather than a class to be
	/// created from C#, so class_ptr below must resolve to that class at run time.
	/// </summary>
	[Register ("DTDKRemoteDeviceToken", true)]
	public class DTDKRemoteDeviceToken : NSObject {
		const string selAddConnection_ = "addConnection:";
		const string selApplications = "applications";
		const string selBuildVersion = "buildVersion";
		const string selDeviceClass = "deviceClass";
		const string selDeviceIdentifier = "deviceIdentifier";
		const string selDeviceIsPaired = "deviceIsPaired";
		const string selDeviceName = "deviceName";
		const string selFetchApplications = "fetchApplications";
		const string selFetchApplications_ = "fetchApplications:";
		const string selIsPasscodeLockedObj = "isPasscodeLockedObj";
		const string selKeyPathsForValuesAffectingApplications = "keyPathsForValuesAffectingApplications";
		const string selMountDeveloperDiskImage_WithError_ = "mountDeveloperDiskImage:withError:";
		const string selMountDeveloperDiskImageWithError_ = "mountDeveloperDiskImageWithError:";
		const string selPrimaryInstrumentsServer = "primaryInstrumentsServer";
		const string selProductVersion = "productVersion";
		const string selSetApplications_ = "setApplications:";
		const string selSetBuildVersion_ = "setBuildVersion:";
		const string selSetDeviceClass_ = "setDeviceClass:";
		const string selSetDeviceIdentifier_ = "setDeviceIdentifier:";
		const string selSetDeviceIsPaired_ = "setDeviceIsPaired:";
		const string selSetDeviceName_ = "setDeviceName:";
		const string selSetIsPasscodeLockedObj_ = "setIsPasscodeLockedObj:";
		const string selSetProductVersion_ = "setProductVersion:";
		const string selSetSystemApplications_ = "setSystemApplications:";
		const string selStartInstrumentsServerService = "startInstrumentsServerService";
		const string selStartSpringboardService = "startSpringboardService";
		const string selSystemApplications = "systemApplications";
		const string selTokenWithDeviceIdentifier_ = "tokenWithDeviceIdentifier:";

		/// <summary>
		/// The base NSObject machinery reads ClassHandle to learn which native class this wrapper
		/// stands for, so it returns the handle that class_ptr looked up by name.
		/// </summary>
		public override IntPtr ClassHandle => class_ptr;
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTDKRemoteDeviceToken () : base (NSObjectFlag.Empty)
		{
			// IsDirectBinding is true only when the runtime type of this object comes from the
			// same assembly as the one Messaging.this_assembly holds. A subclass declared in
			// another assembly gets false, so its calls go to SuperHandle and reach the native
			// implementation instead of looping back into that subclass's own overrides.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
			if (IsDirectBinding) {
				// The base constructor was given NSObjectFlag.Empty, so no native object exists
				// yet; init is sent here and InitializeHandle adopts the returned pointer as this
				// object's handle.
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTDKRemoteDeviceToken (NSObjectFlag t) : base (t)
		{
			// Only the direct-binding flag is set and no message is sent, leaving native
			// initialization to the subclass that chose this constructor.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTDKRemoteDeviceToken (IntPtr handle) : base (handle)
		{
			// Wraps a native object that already exists, as happens when Runtime.GetNSObject meets
			// a handle of this class with no managed wrapper yet; nothing is sent to the object.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
		/// <summary>
		/// Every selector handle is resolved once, when the type is first used, and is reused by
		/// each call below, so no call repeats the lookup by name.
		/// </summary>
		static readonly IntPtr selAddConnection_Handle = Selector.GetHandle ("addConnection:");
		static readonly IntPtr selApplicationsHandle = Selector.GetHandle ("applications");
		static readonly IntPtr selBuildVersionHandle = Selector.GetHandle ("buildVersion");
		static readonly IntPtr selDeviceClassHandle = Selector.GetHandle ("deviceClass");
		static readonly IntPtr selDeviceIdentifierHandle = Selector.GetHandle ("deviceIdentifier");
		static readonly IntPtr selDeviceIsPairedHandle = Selector.GetHandle ("deviceIsPaired");
		static readonly IntPtr selDeviceNameHandle = Selector.GetHandle ("deviceName");
		static readonly IntPtr selFetchApplicationsHandle = Selector.GetHandle ("fetchApplications");
		static readonly IntPtr selFetchApplications_Handle = Selector.GetHandle ("fetchApplications:");
		static readonly IntPtr selIsPasscodeLockedObjHandle = Selector.GetHandle ("isPasscodeLockedObj");
		static readonly IntPtr selKeyPathsForValuesAffectingApplicationsHandle = Selector.GetHandle ("keyPathsForValuesAffectingApplications");
		static readonly IntPtr selMountDeveloperDiskImage_WithError_Handle = Selector.GetHandle ("mountDeveloperDiskImage:withError:");
		static readonly IntPtr selMountDeveloperDiskImageWithError_Handle = Selector.GetHandle ("mountDeveloperDiskImageWithError:");
		static readonly IntPtr selPrimaryInstrumentsServerHandle = Selector.GetHandle ("primaryInstrumentsServer");
		static readonly IntPtr selProductVersionHandle = Selector.GetHandle ("productVersion");
		static readonly IntPtr selSetApplications_Handle = Selector.GetHandle ("setApplications:");
		static readonly IntPtr selSetBuildVersion_Handle = Selector.GetHandle ("setBuildVersion:");
		static readonly IntPtr selSetDeviceClass_Handle = Selector.GetHandle ("setDeviceClass:");
		static readonly IntPtr selSetDeviceIdentifier_Handle = Selector.GetHandle ("setDeviceIdentifier:");
		static readonly IntPtr selSetDeviceIsPaired_Handle = Selector.GetHandle ("setDeviceIsPaired:");
		static readonly IntPtr selSetDeviceName_Handle = Selector.GetHandle ("setDeviceName:");
		static readonly IntPtr selSetIsPasscodeLockedObj_Handle = Selector.GetHandle ("setIsPasscodeLockedObj:");
		static readonly IntPtr selSetProductVersion_Handle = Selector.GetHandle ("setProductVersion:");
		static readonly IntPtr selSetSystemApplications_Handle = Selector.GetHandle ("setSystemApplications:");
		static readonly IntPtr selStartInstrumentsServerServiceHandle = Selector.GetHandle ("startInstrumentsServerService");
		static readonly IntPtr selStartSpringboardServiceHandle = Selector.GetHandle ("startSpringboardService");
		static readonly IntPtr selSystemApplicationsHandle = Selector.GetHandle ("systemApplications");
		static readonly IntPtr selTokenWithDeviceIdentifier_Handle = Selector.GetHandle ("tokenWithDeviceIdentifier:");
		/// <summary>
		/// The static members send their messages to this class handle instead of to an instance.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTDKRemoteDeviceToken");
		[Export ("addConnection:")]
		public virtual void AddConnection (DTDKRemoteDeviceConnection connection)
		{
			// GetNonNullHandle throws ArgumentNullException naming the parameter when connection
			// is null, so a null never reaches the native side.
			var nativeconnection = connection.GetNonNullHandle (nameof (connection));
			if (IsDirectBinding) {
				CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selAddConnection_Handle, nativeconnection);
			} else {
				CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selAddConnection_Handle, nativeconnection);
			}
		}

		[Export ("fetchApplications:")]
		public virtual void FetchApplications ([BlockProxy(typeof (ObjCRuntime.Trampolines.NIDApplicationsFetchedCallback))] ApplicationsFetchedCallback callback)
		{
			// The null check runs before any block is built, so a rejected call leaves no native
			// state behind.
			if (callback == null)
				throw new ArgumentNullException ("callback");
			unsafe {
				// The block literal is a local stack value: SetupBlockUnsafe fills it with the
				// trampoline handler and the managed callback, and its address goes out as the
				// block argument.
				BlockLiteral *block_ptr_callback;
				BlockLiteral block_callback;
				block_callback = new BlockLiteral ();
				block_ptr_callback = &block_callback;
				block_callback.SetupBlockUnsafe (Trampolines.SDApplicationsFetchedCallback.Handler, callback);
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selFetchApplications_Handle, (IntPtr) block_ptr_callback);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selFetchApplications_Handle, (IntPtr) block_ptr_callback);
				}
				// CleanupBlock drops the managed reference the stack block holds once the send
				// returns. Native code that keeps the block past the call must copy it, because
				// this stack block is gone when the method exits.
				block_ptr_callback->CleanupBlock ();
			}
		}

		[Export ("fetchApplications")]
		public virtual void FetchApplications ()
		{
			// Unlike the overload above, no block is built here, so there is nothing to clean up
			// after the send.
			if (IsDirectBinding) {
				CoreSimulator.Messaging.void_objc_msgSend (this.Handle, selFetchApplicationsHandle);
			} else {
				CoreSimulator.Messaging.void_objc_msgSendSuper (this.SuperHandle, selFetchApplicationsHandle);
			}
		}

		[Export ("mountDeveloperDiskImageWithError:")]
		public virtual bool MountDeveloperDiskImage (ref IntPtr err)
		{
			if (IsDirectBinding) {
				// err goes by reference so the native side can store an error pointer into it,
				// following the Cocoa withError: convention. The bool reports success, and err
				// stays a raw handle that the caller has to wrap itself, for example with
				// Runtime.GetNSObject, to read the error.
				return CoreSimulator.Messaging.bool_objc_msgSend_ref_IntPtr (this.Handle, selMountDeveloperDiskImageWithError_Handle, ref err);
			} else {
				return CoreSimulator.Messaging.bool_objc_msgSendSuper_ref_IntPtr (this.SuperHandle, selMountDeveloperDiskImageWithError_Handle, ref err);
			}
		}

		[Export ("mountDeveloperDiskImage:withError:")]
		public virtual bool MountDeveloperDiskImage (NSObject obj, ref IntPtr err)
		{
			// The handle is taken before the send, so a null obj throws here and err is never
			// touched.
			var nativeobj = obj.GetNonNullHandle (nameof (obj));
			if (IsDirectBinding) {
				return CoreSimulator.Messaging.bool_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, selMountDeveloperDiskImage_WithError_Handle, nativeobj, ref err);
			} else {
				return CoreSimulator.Messaging.bool_objc_msgSendSuper_IntPtr_ref_IntPtr (this.SuperHandle, selMountDeveloperDiskImage_WithError_Handle, nativeobj, ref err);
			}
		}

		[Export ("startSpringboardService")]
		public virtual DVTFuture StartSpringboardService ()
		{
			if (IsDirectBinding) {
				// Runtime.GetNSObject returns the managed wrapper already tied to the handle, or
				// creates a DVTFuture for it, and gives null when the native call returns a zero
				// handle.
				return Runtime.GetNSObject<DVTFuture> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selStartSpringboardServiceHandle));
			} else {
				return Runtime.GetNSObject<DVTFuture> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selStartSpringboardServiceHandle));
			}
		}

		[Export ("tokenWithDeviceIdentifier:")]
		public static IntPtr TokenWithDeviceIdentifier (string identifier)
		{
			if (identifier==null)
				throw new ArgumentNullException ("identifier");
			// The identifier is copied into a native string made just for this send. For example,
			// "abc" becomes a native string that is sent to class_ptr and then released, while
			// __ret comes back untouched as a raw pointer for the caller to wrap or retain.
			var nativeidentifier = NSString.CreateNative (identifier);
			IntPtr __ret;
			__ret = CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr (class_ptr, selTokenWithDeviceIdentifier_Handle, nativeidentifier);
			NSString.ReleaseNative (nativeidentifier);
			return __ret;
		}

		public virtual NSSet Applications {
			[Export ("applications")]
			get {
				NSSet retval;
				if (IsDirectBinding) {
					// A nil result comes back as null, because GetNSObject maps a zero handle to
					// null.
					retval = Runtime.GetNSObject<NSSet> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selApplicationsHandle));
				} else {
					retval = Runtime.GetNSObject<NSSet> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selApplicationsHandle));
				}
				return retval;
			}
			[Export ("setApplications:")]
			set {
				// Unlike the getter, the setter rejects null through GetNonNullHandle, so a null
				// read from Applications cannot be written back.
				var nativevalue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetApplications_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetApplications_Handle, nativevalue);
				}
			}
		}

		public virtual string BuildVersion {
			[Export ("buildVersion")]
			get {
				if (IsDirectBinding) {
					// NSString.FromHandle copies the native string into a managed string and
					// yields null for nil, so this getter can return null even though the setter
					// below throws on null.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selBuildVersionHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selBuildVersionHandle));
				}
			}
			[Export ("setBuildVersion:")]
			set {
				if (value==null)
					throw new ArgumentNullException ("value");
				// The native copy exists only for the send and is released right after, so the
				// receiver has to retain or copy it if it keeps the value.
				var nativevalue = NSString.CreateNative (value);
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetBuildVersion_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetBuildVersion_Handle, nativevalue);
				}
				NSString.ReleaseNative (nativevalue);
			}
		}

		/// <summary>
		/// Same string round-trip as BuildVersion: reads may give null, writes reject null and
		/// release their native copy after the send.
		/// </summary>
		public virtual string DeviceClass {
			[Export ("deviceClass")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selDeviceClassHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDeviceClassHandle));
				}
			}
			[Export ("setDeviceClass:")]
			set {
				if (value==null)
					throw new ArgumentNullException ("value");
				var nativevalue = NSString.CreateNative (value);
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDeviceClass_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDeviceClass_Handle, nativevalue);
				}
				NSString.ReleaseNative (nativevalue);
			}
		}

		/// <summary>
		/// Follows the BuildVersion pattern, so a null read here does not mean null can be assigned
		/// back.
		/// </summary>
		public virtual string DeviceIdentifier {
			[Export ("deviceIdentifier")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selDeviceIdentifierHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDeviceIdentifierHandle));
				}
			}
			[Export ("setDeviceIdentifier:")]
			set {
				if (value==null)
					throw new ArgumentNullException ("value");
				var nativevalue = NSString.CreateNative (value);
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDeviceIdentifier_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDeviceIdentifier_Handle, nativevalue);
				}
				NSString.ReleaseNative (nativevalue);
			}
		}

		public virtual bool DeviceIsPaired {
			[Export ("deviceIsPaired")]
			get {
				if (IsDirectBinding) {
					// A plain bool crosses in both directions with no conversion and no null case,
					// unlike IsPasscodeLockedObj, whose flag is boxed in an NSNumber that may be
					// null.
					return CoreSimulator.Messaging.bool_objc_msgSend (this.Handle, selDeviceIsPairedHandle);
				} else {
					return CoreSimulator.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selDeviceIsPairedHandle);
				}
			}
			[Export ("setDeviceIsPaired:")]
			set {
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_bool (this.Handle, selSetDeviceIsPaired_Handle, value);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetDeviceIsPaired_Handle, value);
				}
			}
		}

		public virtual string DeviceName {
			[Export ("deviceName")]
			get {
				if (IsDirectBinding) {
					// Same get/set string pattern as BuildVersion, including the null asymmetry
					// between getter and setter.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selDeviceNameHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDeviceNameHandle));
				}
			}
			[Export ("setDeviceName:")]
			set {
				if (value==null)
					throw new ArgumentNullException ("value");
				var nativevalue = NSString.CreateNative (value);
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDeviceName_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDeviceName_Handle, nativevalue);
				}
				NSString.ReleaseNative (nativevalue);
			}
		}

		public virtual NSNumber IsPasscodeLockedObj {
			[Export ("isPasscodeLockedObj")]
			get {
				NSNumber retval;
				if (IsDirectBinding) {
					// Returns null when the native side holds nil, so a caller reading the flag
					// must handle a missing NSNumber before reading its value.
					retval = Runtime.GetNSObject<NSNumber> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selIsPasscodeLockedObjHandle));
				} else {
					retval = Runtime.GetNSObject<NSNumber> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selIsPasscodeLockedObjHandle));
				}
				return retval;
			}
			[Export ("setIsPasscodeLockedObj:")]
			set {
				// Setting null throws through GetNonNullHandle; the value must be a real NSNumber.
				var nativevalue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetIsPasscodeLockedObj_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetIsPasscodeLockedObj_Handle, nativevalue);
				}
			}
		}

		public static NSObject KeyPathsForValuesAffectingApplications {
			[Export ("keyPathsForValuesAffectingApplications")]
			get {
				NSObject retval;
				// Static and sent to class_ptr; the untyped GetNSObject wraps whatever comes back
				// with a managed type chosen from the native object's class, or returns null for a
				// zero handle.
				retval = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSend (class_ptr, selKeyPathsForValuesAffectingApplicationsHandle));
				return retval;
			}
		}

		public virtual DTXConnection PrimaryInstrumentsServer {
			[Export ("primaryInstrumentsServer")]
			get {
				DTXConnection retval;
				if (IsDirectBinding) {
					// This wrapper offers no setter, so only native code changes the value, and
					// each read sends the getter again.
					retval = Runtime.GetNSObject<DTXConnection> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selPrimaryInstrumentsServerHandle));
				} else {
					retval = Runtime.GetNSObject<DTXConnection> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selPrimaryInstrumentsServerHandle));
				}
				return retval;
			}
		}

		public virtual string ProductVersion {
			[Export ("productVersion")]
			get {
				if (IsDirectBinding) {
					// Same get/set string pattern as BuildVersion, with null allowed on read and
					// refused on write.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selProductVersionHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selProductVersionHandle));
				}
			}
			[Export ("setProductVersion:")]
			set {
				if (value==null)
					throw new ArgumentNullException ("value");
				var nativevalue = NSString.CreateNative (value);
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetProductVersion_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetProductVersion_Handle, nativevalue);
				}
				NSString.ReleaseNative (nativevalue);
			}
		}

		public virtual NSObject StartInstrumentsServerService {
			[Export ("startInstrumentsServerService")]
			get {
				NSObject retval;
				if (IsDirectBinding) {
					// Though this is shaped as a property, each read sends
					// startInstrumentsServerService afresh, so reading it twice means two native
					// calls rather than one cached value.
					retval = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selStartInstrumentsServerServiceHandle));
				} else {
					retval = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selStartInstrumentsServerServiceHandle));
				}
				return retval;
			}
		}

		public virtual NSSet SystemApplications {
			[Export ("systemApplications")]
			get {
				NSSet retval;
				if (IsDirectBinding) {
					// Same asymmetry as Applications: the getter may return null, but the setter
					// below throws on null.
					retval = Runtime.GetNSObject<NSSet> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selSystemApplicationsHandle));
				} else {
					retval = Runtime.GetNSObject<NSSet> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSystemApplicationsHandle));
				}
				return retval;
			}
			[Export ("setSystemApplications:")]
			set {
				// GetNonNullHandle raises ArgumentNullException for a null set before any message
				// is sent.
				var nativevalue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetSystemApplications_Handle, nativevalue);
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetSystemApplications_Handle, nativevalue);
				}
			}
		}
	}

	// Called by DTDKRemoteDeviceToken when it has fetched the applications of the device.
	public delegate void ApplicationsFetchedCallback ();
}
