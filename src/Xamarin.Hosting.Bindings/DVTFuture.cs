// Generated bindings of classes that mlaunch only names as types (API definitions in ApiDefinitions/DVTFuture.cs,
// ApiDefinitions/DTiPhoneSimulatorSessionConfig.cs and DVTiPhoneSimulatorRemoteClient's session delegate).
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings {
	/// <summary>
	/// This class and the two below bind only the class handle and the wrapper constructors. They
	/// give native objects a typed managed peer, without exposing any of their methods.
	/// </summary>
	[Register ("DVTFuture", true)]
	public class DVTFuture : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("DVTFuture");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DVTFuture (NSObjectFlag t) : base (t)
		{
			// Compares assemblies, so a managed subclass defined elsewhere is marked as not a
			// direct binding.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		/// <summary>
		/// Used when the runtime wraps a native object that already exists. Being protected
		/// internal, it also lets this assembly wrap a raw handle directly.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DVTFuture (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
	}

	/// <summary>
	/// Bound as a bare type, like DVTFuture; none of the configuration's properties are reachable
	/// through this wrapper.
	/// </summary>
	[Register ("DTiPhoneSimulatorSessionConfig", true)]
	public class DTiPhoneSimulatorSessionConfig : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("DTiPhoneSimulatorSessionConfig");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTiPhoneSimulatorSessionConfig (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTiPhoneSimulatorSessionConfig (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
	}

	/// <summary>
	/// Registered against the native class of the same name, with only the handle constructors
	/// bound.
	/// </summary>
	[Register ("SimulatorSessionDelegate", true)]
	public class SimulatorSessionDelegate : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("SimulatorSessionDelegate");

		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected SimulatorSessionDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SimulatorSessionDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
	}
}
