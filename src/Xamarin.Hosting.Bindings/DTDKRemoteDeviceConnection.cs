/*
 * Wraps the native DTDKRemoteDeviceConnection class. It has two class methods: one starts service
 * browsers, and one maps a raw device reference pointer to a connection object. It also has
 * identifier getters on connection instances. The class methods send their messages to class_ptr,
 * so they need no instance, while the getters go through Handle or SuperHandle according to
 * IsDirectBinding, which each constructor sets from the runtime type's assembly.
 */
namespace Xamarin.Hosting.Bindings {
	using System;
	using System.ComponentModel;
	using System.Drawing;

	using Foundation;
	using ObjCRuntime;

	[Register ("DTDKRemoteDeviceConnection", true)]
	public unsafe class DTDKRemoteDeviceConnection : NSObject {
		private const string selCompanionIdentifier = "companionIdentifier";
		private const string selConnectionForDeviceRef_ = "connectionForDeviceRef:";
		private const string selIdentifier = "identifier";
		private const string selStartServiceBrowsers = "startServiceBrowsers";
		/// <summary>
		/// Selector handles are resolved once at type initialization and used by both the class
		/// methods and the instance getters.
		/// </summary>
		private static readonly IntPtr selCompanionIdentifierHandle = Selector.GetHandle ("companionIdentifier");
		private static readonly IntPtr selConnectionForDeviceRef_Handle = Selector.GetHandle ("connectionForDeviceRef:");
		private static readonly IntPtr selIdentifierHandle = Selector.GetHandle ("identifier");
		private static readonly IntPtr selStartServiceBrowsersHandle = Selector.GetHandle ("startServiceBrowsers");
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTDKRemoteDeviceConnection () 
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
		protected DTDKRemoteDeviceConnection (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal DTDKRemoteDeviceConnection (IntPtr handle) : base (handle)
		{
			// Wraps an existing native object pointer; no init message is sent.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[Export ("connectionForDeviceRef:")]
		public static DTDKRemoteDeviceConnection ConnectionForDeviceRef (IntPtr am_device_handle) {
			DTDKRemoteDeviceConnection ret;
			// Both word sizes send the same message with the same argument layout.
			if (IntPtr.Size == 8) {
				ret = Runtime.GetNSObject<DTDKRemoteDeviceConnection> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr (DTDKRemoteDeviceConnection.class_ptr, DTDKRemoteDeviceConnection.selConnectionForDeviceRef_Handle, am_device_handle));
			} else {
				ret = Runtime.GetNSObject<DTDKRemoteDeviceConnection> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr (DTDKRemoteDeviceConnection.class_ptr, DTDKRemoteDeviceConnection.selConnectionForDeviceRef_Handle, am_device_handle));
			}
			return ret;
			
		}

		[Export ("startServiceBrowsers")]
		public static void StartServiceBrowsers () {
			if (IntPtr.Size == 8) {
				CoreSimulator.Messaging.void_objc_msgSend (DTDKRemoteDeviceConnection.class_ptr, DTDKRemoteDeviceConnection.selStartServiceBrowsersHandle);
			} else {
				CoreSimulator.Messaging.void_objc_msgSend (DTDKRemoteDeviceConnection.class_ptr, DTDKRemoteDeviceConnection.selStartServiceBrowsersHandle);
			}
		}

		public virtual string CompanionIdentifier {
			[Export ("companionIdentifier")]
			get {
				if (IsDirectBinding) {
					// Reads companionIdentifier from the native connection on every access; a nil
					// result gives null.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selCompanionIdentifierHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selCompanionIdentifierHandle));
				}
			}
		}

		public virtual string Identifier {
			[Export ("identifier")]
			get {
				if (IsDirectBinding) {
					// Same two-path send as CompanionIdentifier, with the identifier selector.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selIdentifierHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selIdentifierHandle));
				}
			}
		}

		/// <summary>
		/// Resolved by class name at type load; both class methods use it as their receiver and
		/// ClassHandle returns it.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTDKRemoteDeviceConnection");
	}
}
