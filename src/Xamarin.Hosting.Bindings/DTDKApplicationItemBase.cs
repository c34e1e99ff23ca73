/*
 * Wraps the native DTDKApplicationItemBase class, exposing read-only string properties for
 * container path, device identifier, identifier, name and sub path; DTDKApplication derives from
 * it. Nothing is cached: each getter sends its message to the native object on every read, using
 * selector handles resolved once when the type initializes. IsDirectBinding, set in each
 * constructor, decides whether that send goes straight to Handle or through SuperHandle. The
 * SuperHandle path is taken for subclasses declared outside the assembly in
 * CoreSimulator.Messaging.this_assembly.
 */
namespace Xamarin.Hosting.Bindings {
	using System;
	using System.ComponentModel;

	using Foundation;
	using ObjCRuntime;

	[Register ("DTDKApplicationItemBase", true)]
	public unsafe class DTDKApplicationItemBase : NSObject {
		private const string selContainerPath = "containerPath";
		private const string selDeviceIdentifier = "deviceIdentifier";
		private const string selIdentifier = "identifier";
		private const string selName = "name";
		private const string selSubPath = "subPath";
		private static readonly IntPtr selContainerPathHandle = Selector.GetHandle ("containerPath");
		private static readonly IntPtr selDeviceIdentifierHandle = Selector.GetHandle ("deviceIdentifier");
		private static readonly IntPtr selIdentifierHandle = Selector.GetHandle ("identifier");
		private static readonly IntPtr selNameHandle = Selector.GetHandle ("name");
		private static readonly IntPtr selSubPathHandle = Selector.GetHandle ("subPath");
		/// <summary>
		/// Returns the native class pointer resolved at type load, which the runtime uses to pair
		/// this managed type with DTDKApplicationItemBase.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTDKApplicationItemBase () 
			: base (NSObjectFlag.Empty)
		{
			// Compares the runtime type's assembly, not this class's, so a subclass from another
			// assembly sees false even when it calls this constructor.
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
		protected DTDKApplicationItemBase (NSObjectFlag t) : base (t)
		{
			// For subclass constructors that create the native object themselves; only
			// IsDirectBinding is set and no init is sent.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal DTDKApplicationItemBase (IntPtr handle) : base (handle)
		{
			// Wraps an existing native object pointer; no init message is sent.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		public virtual string ContainerPath {
			[Export ("containerPath")]
			get {
				if (IsDirectBinding) {
					// Each read sends containerPath again, so two reads can differ if the native
					// object changes; a nil result gives null.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selContainerPathHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selContainerPathHandle));
				}
			}
		}

		public virtual string DeviceIdentifier {
			[Export ("deviceIdentifier")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selDeviceIdentifierHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDeviceIdentifierHandle));
				}
			}
		}

		public virtual string Identifier {
			[Export ("identifier")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selIdentifierHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selIdentifierHandle));
				}
			}
		}

		public virtual string Name {
			[Export ("name")]
			get {
				if (IsDirectBinding) {
					// Same two-path send as the other getters; NSString.FromHandle turns a nil
					// result into null.
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selNameHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selNameHandle));
				}
			}
		}

		public virtual string SubPath {
			[Export ("subPath")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selSubPathHandle));
				} else {
					return NSString.FromHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSubPathHandle));
				}
			}
		}

		/// <summary>
		/// Resolved by class name when the type initializes.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTDKApplicationItemBase");
	}
}
