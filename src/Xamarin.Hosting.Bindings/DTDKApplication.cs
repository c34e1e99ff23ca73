/*
 * Wraps the native DTDKApplication class, adding bundle identifier, executable name, encryption
 * flag and plist getters to the item fields it inherits from DTDKApplicationItemBase. Each getter
 * picks one of two send paths from IsDirectBinding, which every constructor sets. A type declared
 * in the binding's own assembly uses a direct objc_msgSend on Handle. A subclass declared
 * elsewhere uses objc_msgSendSuper on SuperHandle, so the native implementation is reached even
 * when that subclass registers its own. No value is cached, and every read asks the native object
 * again.
 */
namespace Xamarin.Hosting.Bindings {
	using System;
	using System.ComponentModel;

	using Foundation;
	using ObjCRuntime;

	[Register ("DTDKApplication", true)]
	public unsafe class DTDKApplication : DTDKApplicationItemBase {
		private const string selBundleIdentifier = "bundleIdentifier";
		private const string selExecutableName = "executableName";
		private const string selIsFairPlayEncrypted = "isFairPlayEncrypted";
		private const string selPlist = "plist";
		/// <summary>
		/// Selector handles are resolved once when the type initializes and shared by all
		/// instances.
		/// </summary>
		private static readonly IntPtr selBundleIdentifierHandle = Selector.GetHandle ("bundleIdentifier");
		private static readonly IntPtr selExecutableNameHandle = Selector.GetHandle ("executableName");
		private static readonly IntPtr selIsFairPlayEncryptedHandle = Selector.GetHandle ("isFairPlayEncrypted");
		private static readonly IntPtr selPlistHandle = Selector.GetHandle ("plist");
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTDKApplication () 
			: base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
			if (IsDirectBinding) {
				// init is sent to the handle already held, and InitializeHandle takes the pointer
				// that init returns as the object's handle.
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected DTDKApplication (NSObjectFlag t) : base (t)
		{
			// For subclass constructors that create the native object themselves; only
			// IsDirectBinding is set and no init is sent.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal DTDKApplication (IntPtr handle) : base (handle)
		{
			// Wraps an existing native object pointer; no init message is sent.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		public virtual string BundleIdentifier {
			[Export ("bundleIdentifier")]
			get {
				if (IsDirectBinding) {
					// NSString.FromHandle turns the returned NSString pointer into a managed
					// string; a nil result gives null.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selBundleIdentifierHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selBundleIdentifierHandle));
				}
			}
		}

		public virtual string ExecutableName {
			[Export ("executableName")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selExecutableNameHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selExecutableNameHandle));
				}
			}
		}

		public virtual bool IsFairPlayEncrypted {
			[Export ("isFairPlayEncrypted")]
			get {
				if (IsDirectBinding) {
					// The native BOOL result comes back as a bool.
					return CoreSimulator.Messaging.bool_objc_msgSend (this.Handle, selIsFairPlayEncryptedHandle);
				} else {
					return CoreSimulator.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsFairPlayEncryptedHandle);
				}
			}
		}

		public virtual NSDictionary PList {
			[Export ("plist")]
			get {
				NSDictionary ret;
				if (IsDirectBinding) {
					// GetNSObject gives the managed NSDictionary wrapper for the returned pointer,
					// or null when the native getter returns nil.
					ret = Runtime.GetNSObject<NSDictionary> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selPlistHandle));
				} else {
					ret = Runtime.GetNSObject<NSDictionary> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selPlistHandle));
				}
				return ret;
			}
		}

		/// <summary>
		/// Resolved by class name at type load; ClassHandle returns it so the runtime pairs this
		/// managed type with the native class.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTDKApplication");
	}
}
