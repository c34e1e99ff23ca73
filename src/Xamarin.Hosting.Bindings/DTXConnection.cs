// Generated bindings of DTXConnectionServices' connection, transports and service base class.
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings {
	[Register ("DTXConnection", true)]
	public class DTXConnection : NSObject {
		/// <summary>
		/// The native class is looked up by name once per type. ClassHandle returns it, and the
		/// static call below sends its message to it.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTXConnection");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		/// <summary>
		/// Lets a subclass skip the plain initialization and set its handle itself, as the
		/// transport constructor below does.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTXConnection (NSObjectFlag t) : base (t)
		{
			// True only when the object's actual type is defined in the same assembly as
			// CoreSimulator.Messaging. A subclass from another assembly gets false.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps an existing native object, for example when Runtime.GetNSObject needs a managed
		/// peer for a handle.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTXConnection (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[Export ("initWithTransport:")]
		public DTXConnection (DTXFileDescriptorTransport transport) : base (NSObjectFlag.Empty)
		{
			// The transport's handle is read first, so a null transport is rejected before any
			// message is sent.
			var nativeTransport = transport.GetNonNullHandle (nameof (transport));
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
			// Sends initWithTransport: and adopts the object that the init returns as this
			// wrapper's handle.
			InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("initWithTransport:"), nativeTransport), "initWithTransport:");
		}

		[Export ("resume")]
		public virtual void Resume ()
		{
			CoreSimulator.Messaging.void_objc_msgSend (this.Handle, Selector.GetHandle ("resume"));
		}

		[Export ("makeChannelWithIdentifier:")]
		public virtual DTXChannel MakeChannel (string identifier)
		{
			// A null identifier throws here, before any native string is created.
			if (identifier == null)
				throw new ArgumentNullException (nameof (identifier));
			var nativeIdentifier = NSString.CreateNative (identifier);
			// The identifier is copied into a native NSString only for the length of this call.
			// Runtime.GetNSObject returns null for a null channel handle.
			var rv = Runtime.GetNSObject<DTXChannel> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("makeChannelWithIdentifier:"), nativeIdentifier));
			NSString.ReleaseNative (nativeIdentifier);
			return rv;
		}

		public DTXChannel CreateProcessControlChannel ()
		{
			// Opens a channel by a fixed service identifier. The watch variant below differs only
			// in that identifier.
			return MakeChannel ("com.apple.instruments.server.services.processcontrol");
		}

		public DTXChannel CreateWatchProcessControlChannel ()
		{
			return MakeChannel ("com.apple.instruments.server.services.watchprocesscontrol");
		}
	}

	/// <summary>
	/// Binds only the class handle and the two wrapper constructors; no native methods are exported
	/// here.
	/// </summary>
	[Register ("DTXService", true)]
	public class DTXService : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("DTXService");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTXService (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTXService (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
	}

	/// <summary>
	/// Instances come from DTXMachTransport.FileDescriptorHandshakeWithSendPort and are passed to
	/// the DTXConnection constructor.
	/// </summary>
	[Register ("DTXFileDescriptorTransport", true)]
	public class DTXFileDescriptorTransport : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("DTXFileDescriptorTransport");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTXFileDescriptorTransport (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTXFileDescriptorTransport (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
	}

	[Register ("DTXMachTransport", true)]
	public class DTXMachTransport : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("DTXMachTransport");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTXMachTransport (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTXMachTransport (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		// +(DTXFileDescriptorTransport *)fileDescriptorHandshakeWithSendPort:(unsigned int)arg1;
		[Export ("fileDescriptorHandshakeWithSendPort:")]
		public static DTXFileDescriptorTransport FileDescriptorHandshakeWithSendPort (uint port)
		{
			// This is a class method, so the message goes to class_ptr rather than to an instance.
			// The port is passed as an unsigned 32-bit value, and a null result handle gives null.
			return Runtime.GetNSObject<DTXFileDescriptorTransport> (CoreSimulator.Messaging.IntPtr_objc_msgSend_UInt32 (class_ptr, Selector.GetHandle ("fileDescriptorHandshakeWithSendPort:"), port));
		}
	}
}
