// Generated from the API definition in ApiDefinitions/SimDevicePair.cs (the members mlaunch uses).
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;
using CoreSimulator;

namespace Xamarin.Hosting.Bindings {
	// @interface SimDevicePair : NSObject (API definition in ApiDefinitions/SimDevicePair.cs)
	[Register ("SimDevicePair", true)]
	public class SimDevicePair : NSObject {
		/// <summary>
		/// Native class looked up by name once and shared by every instance through ClassHandle.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("SimDevicePair");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected SimDevicePair (NSObjectFlag t) : base (t)
		{
			// Decides which dispatch path the getters below take: direct only when the object's
			// type belongs to the same assembly as Messaging.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SimDevicePair (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("UUID")]
		public virtual NSUuid UUID {
			get {
				// A direct binding messages the object itself. Otherwise the message goes to the
				// superclass implementation through SuperHandle, so a managed subclass that
				// exports the same selector does not re-enter its own override.
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSUuid> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("UUID")));
				return Runtime.GetNSObject<NSUuid> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("UUID")));
			}
		}

		/// <summary>
		/// Each end of the pair comes back as a SimDevice wrapper, or null for a nil handle.
		/// Runtime.GetNSObject reuses an existing managed peer for the same handle.
		/// </summary>
		[Export ("companion")]
		public virtual SimDevice Companion {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<SimDevice> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("companion")));
				return Runtime.GetNSObject<SimDevice> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("companion")));
			}
		}

		[Export ("gizmo")]
		public virtual SimDevice Gizmo {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<SimDevice> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("gizmo")));
				return Runtime.GetNSObject<SimDevice> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("gizmo")));
			}
		}

		/// <summary>
		/// Converted from the native NSString; a nil path gives null.
		/// </summary>
		[Export ("setPath")]
		public virtual string SetPath {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("setPath")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("setPath")));
			}
		}
	}
}
