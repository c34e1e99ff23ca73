/*
 * Exposes the Objective-C class DTiPhoneSimulatorSession to managed code, so that callers can
 * start and end a simulator session and read or set its state through ordinary C# members. Each
 * member turns into one Objective-C message built from a selector handle that is cached in a
 * static field. Each member also branches on IsDirectBinding, which every constructor sets. When
 * the object's type lives in this binding assembly, the message goes to the object itself.
 * Otherwise it goes to the superclass implementation, so a managed subclass that overrides an
 * exported member does not end up calling itself again.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using ObjCRuntime;
using CoreFoundation;
using Foundation;
using AppKit;
using CoreGraphics;

using Xamarin.Hosting;

using CoreSimulator;

namespace Xamarin.Hosting.Bindings {
	[Foundation.RegisterAttribute ("DTiPhoneSimulatorSession", true)]
	public class DTiPhoneSimulatorSession : Foundation.NSObject {
		private const string selBackgroundAllApps_ = "backgroundAllApps:";
		private const string selDelegate = "delegate";
		private const string selDoFetchEventForPID_ = "doFetchEventForPID:";
		private const string selDoUbiquityFetchEvent = "doUbiquityFetchEvent";
		private const string selRequestEndWithTimeout_ = "requestEndWithTimeout:";
		private const string selRequestStartWithConfig_Timeout_Error_ = "requestStartWithConfig:timeout:error:";
		private const string selSessionConfig = "sessionConfig";
		private const string selSessionLifecycleProgress = "sessionLifecycleProgress";
		private const string selSetDelegate_ = "setDelegate:";
		private const string selSetSessionConfig_ = "setSessionConfig:";
		private const string selSetSessionLifecycleProgress_ = "setSessionLifecycleProgress:";
		private const string selSetSimulatedApplicationPID_ = "setSimulatedApplicationPID:";
		private const string selSetSimulatorPID_ = "setSimulatorPID:";
		private const string selSetTimeoutTimer_ = "setTimeoutTimer:";
		private const string selSetUuid_ = "setUuid:";
		private const string selSimulatedApplicationPID = "simulatedApplicationPID";
		private const string selSimulatorPID = "simulatorPID";
		private const string selTimeoutTimer = "timeoutTimer";
		private const string selUuid = "uuid";
		/// <summary>
		/// Selector handles are resolved once, when the type is first initialized, so later calls
		/// skip the name lookup. The string constants above spell out the same selector names.
		/// </summary>
		private static readonly IntPtr selBackgroundAllApps_Handle = Selector.GetHandle("backgroundAllApps:");
		private static readonly IntPtr selDelegateHandle = Selector.GetHandle("delegate");
		private static readonly IntPtr selDoFetchEventForPID_Handle = Selector.GetHandle("doFetchEventForPID:");
		private static readonly IntPtr selDoUbiquityFetchEventHandle = Selector.GetHandle("doUbiquityFetchEvent");
		private static readonly IntPtr selRequestEndWithTimeout_Handle = Selector.GetHandle("requestEndWithTimeout:");
		private static readonly IntPtr selRequestStartWithConfig_Timeout_Error_Handle = Selector.GetHandle("requestStartWithConfig:timeout:error:");
		private static readonly IntPtr selSessionConfigHandle = Selector.GetHandle("sessionConfig");
		private static readonly IntPtr selSessionLifecycleProgressHandle = Selector.GetHandle("sessionLifecycleProgress");
		private static readonly IntPtr selSetDelegate_Handle = Selector.GetHandle("setDelegate:");
		private static readonly IntPtr selSetSessionConfig_Handle = Selector.GetHandle("setSessionConfig:");
		private static readonly IntPtr selSetSessionLifecycleProgress_Handle = Selector.GetHandle("setSessionLifecycleProgress:");
		private static readonly IntPtr selSetSimulatedApplicationPID_Handle = Selector.GetHandle("setSimulatedApplicationPID:");
		private static readonly IntPtr selSetSimulatorPID_Handle = Selector.GetHandle("setSimulatorPID:");
		private static readonly IntPtr selSetTimeoutTimer_Handle = Selector.GetHandle("setTimeoutTimer:");
		private static readonly IntPtr selSetUuid_Handle = Selector.GetHandle("setUuid:");
		private static readonly IntPtr selSimulatedApplicationPIDHandle = Selector.GetHandle("simulatedApplicationPID");
		private static readonly IntPtr selSimulatorPIDHandle = Selector.GetHandle("simulatorPID");
		private static readonly IntPtr selTimeoutTimerHandle = Selector.GetHandle("timeoutTimer");
		private static readonly IntPtr selUuidHandle = Selector.GetHandle("uuid");
		/// <summary>
		/// This is the native class, looked up by name. ClassHandle returns it so that the runtime
		/// creates and identifies native instances of DTiPhoneSimulatorSession rather than plain
		/// NSObject.
		/// </summary>
		private static readonly IntPtr class_ptr = Class.GetHandle("DTiPhoneSimulatorSession");

		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[Export ("init")]
		public DTiPhoneSimulatorSession () : base (NSObjectFlag.Empty)
		{
			// The comparison is true only when the runtime type is defined in the binding
			// assembly. A subclass declared elsewhere gets false and routes every call through
			// objc_msgSendSuper.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				// In Objective-C, init may return a different object than the one it was sent to.
				// InitializeHandle therefore adopts whatever pointer comes back instead of keeping
				// the original.
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <summary>
		/// Lets subclasses skip the init message so they can run their own initializer. It only
		/// records which dispatch path to use.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected DTiPhoneSimulatorSession (Foundation.NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps a native instance that already exists, identified by handle. No init is sent, so
		/// the native object is used in whatever state it is in.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected internal DTiPhoneSimulatorSession (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// The pid is passed straight through as a 32-bit int. No managed check is made that the
		/// value names a running process.
		/// </summary>
		[Export ("backgroundAllApps:")]
		public virtual void BackgroundAllApps (int pid)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int (this.Handle, selBackgroundAllApps_Handle, pid);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selBackgroundAllApps_Handle, pid);
			}
		}

		[Export ("doFetchEventForPID:")]
		public virtual void DoFetchEventForPid (int pid)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int (this.Handle, selDoFetchEventForPID_Handle, pid);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selDoFetchEventForPID_Handle, pid);
			}
		}

		[Export ("doUbiquityFetchEvent")]
		public virtual void DoUbiquityFetchEvent ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selDoUbiquityFetchEventHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selDoUbiquityFetchEventHandle);
			}
		}

		/// <summary>
		/// The timeout is forwarded unchanged as a double. The managed side adds no timer or wait
		/// of its own; any waiting is done by the native method.
		/// </summary>
		[Export ("requestEndWithTimeout:")]
		public virtual void RequestEndWithTimeout (double timeout)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_Double (this.Handle, selRequestEndWithTimeout_Handle, timeout);
			} else {
				Messaging.void_objc_msgSendSuper_Double (this.SuperHandle, selRequestEndWithTimeout_Handle, timeout);
			}
		}

		/// <summary>
		/// Returns the native method's boolean result. On the managed side, error receives only the
		/// raw pointer the native call writes, without wrapping it. A caller who wants an NSError
		/// must convert a non-zero value, for example with Runtime.GetNSObject.
		/// </summary>
		[Export ("requestStartWithConfig:timeout:error:")]
		public virtual bool RequestStartWithConfig (DTiPhoneSimulatorSessionConfig config, double timeout, out IntPtr error)
		{
			// The config handle is fetched before the branch so that both dispatch paths pass the
			// same native pointer.
			IntPtr native_config = config.GetNonNullHandle ("config");
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend_IntPtr_Double_out_IntPtr (this.Handle, selRequestStartWithConfig_Timeout_Error_Handle, native_config, timeout, out error);
			} else {
				return Messaging.bool_objc_msgSendSuper_IntPtr_Double_out_IntPtr (this.SuperHandle, selRequestStartWithConfig_Timeout_Error_Handle, native_config, timeout, out error);
			}
		}

		/// <summary>
		/// The getter maps the returned pointer to a managed SimulatorSessionDelegate.
		/// Runtime.GetNSObject reuses an existing wrapper for the same handle or creates a new one,
		/// and yields null when the native delegate is nil.
		/// </summary>
		public virtual SimulatorSessionDelegate Delegate {
			[Export ("delegate")]
			get {
				SimulatorSessionDelegate ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject<SimulatorSessionDelegate> (Messaging.IntPtr_objc_msgSend (this.Handle, selDelegateHandle));
				} else {
					ret = Runtime.GetNSObject<SimulatorSessionDelegate> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDelegateHandle));
				}
				return ret;
			}
			[Export ("setDelegate:")]
			set {
				// The setter sends only the native handle of value.
				IntPtr native_value = value.GetNonNullHandle ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDelegate_Handle, native_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDelegate_Handle, native_value);
				}
			}
		}

		/// <summary>
		/// The getter returns a wrapper around whatever config the native object currently holds.
		/// After RequestStartWithConfig, that can be a different object from the one a caller set
		/// through this property.
		/// </summary>
		public virtual DTiPhoneSimulatorSessionConfig SessionConfig {
			[Export ("sessionConfig")]
			get {
				DTiPhoneSimulatorSessionConfig ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject<DTiPhoneSimulatorSessionConfig> (Messaging.IntPtr_objc_msgSend (this.Handle, selSessionConfigHandle));
				} else {
					ret = Runtime.GetNSObject<DTiPhoneSimulatorSessionConfig> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSessionConfigHandle));
				}
				return ret;
			}
			[Export ("setSessionConfig:")]
			set {
				IntPtr native_value = value.GetNonNullHandle ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetSessionConfig_Handle, native_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetSessionConfig_Handle, native_value);
				}
			}
		}

		/// <summary>
		/// The native value is read and written as a plain int. The managed side neither checks nor
		/// interprets the range of values.
		/// </summary>
		public virtual int SessionLifecycleProgress {
			[Export ("sessionLifecycleProgress")]
			get {
				if (IsDirectBinding) {
					return Messaging.int_objc_msgSend (this.Handle, selSessionLifecycleProgressHandle);
				} else {
					return Messaging.int_objc_msgSendSuper (this.SuperHandle, selSessionLifecycleProgressHandle);
				}
			}
			[Export ("setSessionLifecycleProgress:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_int (this.Handle, selSetSessionLifecycleProgress_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selSetSessionLifecycleProgress_Handle, value);
				}
			}
		}

		/// <summary>
		/// This is a raw int property, unlike SimulatorPID below, which is boxed in an NSNumber.
		/// Code that reads both has to handle the two shapes differently.
		/// </summary>
		public virtual int SimulatedApplicationPID {
			[Export ("simulatedApplicationPID")]
			get {
				if (IsDirectBinding) {
					return Messaging.int_objc_msgSend (this.Handle, selSimulatedApplicationPIDHandle);
				} else {
					return Messaging.int_objc_msgSendSuper (this.SuperHandle, selSimulatedApplicationPIDHandle);
				}
			}
			[Export ("setSimulatedApplicationPID:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_int (this.Handle, selSetSimulatedApplicationPID_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selSetSimulatedApplicationPID_Handle, value);
				}
			}
		}

		/// <summary>
		/// Because the value is an object, the getter can return null when the native side has not
		/// set it. Unwrap the value with a null check, for example SimulatorPID?.Int32Value.
		/// </summary>
		public virtual Foundation.NSNumber SimulatorPID {
			[Export ("simulatorPID")]
			get {
				Foundation.NSNumber ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject<Foundation.NSNumber> (Messaging.IntPtr_objc_msgSend (this.Handle, selSimulatorPIDHandle));
				} else {
					ret = Runtime.GetNSObject<Foundation.NSNumber> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSimulatorPIDHandle));
				}
				return ret;
			}
			[Export ("setSimulatorPID:")]
			set {
				IntPtr native_value = value.GetNonNullHandle ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetSimulatorPID_Handle, native_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetSimulatorPID_Handle, native_value);
				}
			}
		}

		/// <summary>
		/// This exposes the timer object the native session keeps. Replacing it through the setter
		/// changes only the stored reference; the managed side does not invalidate or schedule any
		/// previous timer.
		/// </summary>
		public virtual Foundation.NSTimer TimeoutTimer {
			[Export ("timeoutTimer")]
			get {
				Foundation.NSTimer ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject<Foundation.NSTimer> (Messaging.IntPtr_objc_msgSend (this.Handle, selTimeoutTimerHandle));
				} else {
					ret = Runtime.GetNSObject<Foundation.NSTimer> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTimeoutTimerHandle));
				}
				return ret;
			}
			[Export ("setTimeoutTimer:")]
			set {
				IntPtr native_value = value.GetNonNullHandle ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetTimeoutTimer_Handle, native_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetTimeoutTimer_Handle, native_value);
				}
			}
		}

		/// <summary>
		/// The getter copies the returned NSString into a managed string. A nil result becomes
		/// null.
		/// </summary>
		public virtual string UUID {
			[Export ("uuid")]
			get {
				if (IsDirectBinding) {
					return Foundation.NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selUuidHandle));
				} else {
					return Foundation.NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selUuidHandle));
				}
			}
			[Export ("setUuid:")]
			set {
				// The null check comes first so that no native string is created for a value that
				// cannot be sent.
				if (value == null)
					throw new ArgumentNullException ("value");
				// CreateNative makes a native NSString that this setter owns. It stays alive
				// across the message send and is released right after, so the native side must
				// retain it if it keeps the value.
				IntPtr native_value = Foundation.NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetUuid_Handle, native_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetUuid_Handle, native_value);
				}
				Foundation.NSString.ReleaseNative (native_value);
			}
		}
	}
}
