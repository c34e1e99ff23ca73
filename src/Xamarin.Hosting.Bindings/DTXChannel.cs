/*
 * Binds two native Objective-C classes, a channel and a message, so C# code can build messages and
 * send them over a channel with reply callbacks. Each constructor sets IsDirectBinding, and every
 * instance call then picks objc_msgSend on the object's own handle or objc_msgSendSuper on its
 * superclass handle. Messages come from static variadic factories that call class methods on the
 * native message class; these convert strings, string arrays and NSObjects to native handles and
 * free the temporaries after the call. Managed delegates travel as stack BlockLiterals that live
 * only for one native call. Selector and class handles are looked up once, in static fields.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;

using CoreFoundation;
using Foundation;
using ObjCRuntime;

namespace Xamarin.Hosting.Bindings {
	/// <summary>
	/// skipRegistration maps this type onto the existing native class instead of registering a new
	/// one.
	/// </summary>
	[Register ("DTXChannel", skipRegistration = true)]
	public class DTXChannel : NSObject {
		private const string selSendControlAsync_ReplyHandler_ = "sendControlAsync:replyHandler:";
		private const string selSendControlSync_ReplyHandler_ = "sendControlSync:replyHandler:";
		private const string selSetDispatchTarget_ = "setDispatchTarget:";
		private const string selSetMessageHandler_ = "setMessageHandler:";
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTXChannel () : base (NSObjectFlag.Empty)
		{
			// True only when the runtime type comes from the assembly in
			// CoreSimulator.Messaging.this_assembly. For a subclass from another assembly it is
			// false, and every call below goes through SuperHandle to the native superclass
			// implementation.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}
		
		/// <summary>
		/// Passes the flag to the base so no native init runs here; the subclass must create the
		/// handle itself.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTXChannel (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
		
		/// <summary>
		/// Wraps an existing native object by its handle without sending init.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTXChannel (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
		
		/// <summary>
		/// Validates both arguments before any native work, so a null throws before a block is
		/// built.
		/// </summary>
		[Export ("sendControlAsync:replyHandler:")]
		public virtual void SendControlAsync (DTXMessage msg, [BlockProxy (typeof (Trampolines.NIDActionArity1V0))] Action<DTXMessage> replyHandler)
		{
			if (msg == null)
				throw new ArgumentNullException ("msg");
			var nsobject_msg = msg.Handle;
			if (replyHandler == null)
				throw new ArgumentNullException ("replyHandler");
			// The block literal is a local, so its address passed below is valid only while this
			// method runs. Native code that keeps the handler must copy the block.
			var block_handler_replyHandler = new BlockLiteral ();
			// Routes the native callback through the trampoline, which invokes replyHandler with
			// the reply message.
			block_handler_replyHandler.SetupBlockUnsafe (Trampolines.SDActionArity1V0.Handler, replyHandler);
			unsafe {
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selSendControlAsync_ReplyHandler_Handle, nsobject_msg, (IntPtr) (&block_handler_replyHandler));
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selSendControlAsync_ReplyHandler_Handle, nsobject_msg, (IntPtr) (&block_handler_replyHandler));
				}
			}
			// Runs only after the native send returns. Releasing earlier would leave the native
			// side a block whose delegate reference is gone.
			block_handler_replyHandler.CleanupBlock ();
		}
		
		/// <summary>
		/// Same steps as SendControlAsync, but sent with the sync selector. The code here does not
		/// wait on the reply itself.
		/// </summary>
		[Export ("sendControlSync:replyHandler:")]
		public virtual void SendControlSync (DTXMessage msg, [BlockProxy (typeof (Trampolines.NIDActionArity1V0))] Action<DTXMessage> replyHandler)
		{
			if (msg == null)
				throw new ArgumentNullException ("msg");
			var nsobject_msg = msg.Handle;
			if (replyHandler == null)
				throw new ArgumentNullException ("replyHandler");
			var block_handler_replyHandler = new BlockLiteral ();
			block_handler_replyHandler.SetupBlockUnsafe (Trampolines.SDActionArity1V0.Handler, replyHandler);
			unsafe {
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selSendControlSync_ReplyHandler_Handle, nsobject_msg, (IntPtr) (&block_handler_replyHandler));
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selSendControlSync_ReplyHandler_Handle, nsobject_msg, (IntPtr) (&block_handler_replyHandler));
				}
			}
			block_handler_replyHandler.CleanupBlock ();
		}
		
		/// <summary>
		/// Passes the target's handle; a null target throws instead of sending nil.
		/// </summary>
		[Export ("setDispatchTarget:")]
		public virtual void SetDispatchTarget (NSObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException ("obj");
			var nsobject_obj = obj.Handle;
			if (IsDirectBinding) {
				CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDispatchTarget_Handle, nsobject_obj);
			} else {
				CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDispatchTarget_Handle, nsobject_obj);
			}
		}

		/// <summary>
		/// The returned task completes only when the native side invokes the reply handler, and it
		/// never faults. If no reply comes, it never completes. A second invocation would make
		/// SetResult throw, since a TaskCompletionSource accepts one result.
		/// </summary>
		public System.Threading.Tasks.Task<DTXMessage> SendControlAsync (DTXMessage message)
		{
			var tcs = new System.Threading.Tasks.TaskCompletionSource<DTXMessage> ();

			// A null message reaches the block overload and throws ArgumentNullException there,
			// before any task is returned.
			SendControlAsync (message, v => {
				tcs.SetResult (v);
			});

			return tcs.Task;
		}

		/// <summary>
		/// Installs a handler that the native channel calls with each incoming object, using the
		/// same stack-block pattern as the send methods.
		/// </summary>
		[Export ("setMessageHandler:")]
		public virtual void SetMessageHandler ([BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSObject> action)
		{
			if (action == null)
				throw new ArgumentNullException ("action");
			var block_action = new BlockLiteral ();
			block_action.SetupBlockUnsafe (Trampolines.SDActionArity1V1.Handler, action);
			unsafe {
				if (IsDirectBinding) {
					CoreSimulator.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetMessageHandler_Handle, (IntPtr) (&block_action));
				} else {
					CoreSimulator.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetMessageHandler_Handle, (IntPtr) (&block_action));
				}
			}
			// The literal is released once setMessageHandler: returns, so keeping the handler
			// depends on the native side copying the block.
			block_action.CleanupBlock ();
		}
		/// <summary>
		/// Selector handles are resolved once, at type initialization, and shared by all instances.
		/// </summary>
		static readonly IntPtr selSendControlAsync_ReplyHandler_Handle = Selector.GetHandle ("sendControlAsync:replyHandler:");
		static readonly IntPtr selSendControlSync_ReplyHandler_Handle = Selector.GetHandle ("sendControlSync:replyHandler:");
		static readonly IntPtr selSetDispatchTarget_Handle = Selector.GetHandle ("setDispatchTarget:");
		static readonly IntPtr selSetMessageHandler_Handle = Selector.GetHandle ("setMessageHandler:");
		/// <summary>
		/// Reports the native class, so the runtime treats instances as that class.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }
		static readonly IntPtr class_ptr = Class.GetHandle ("DTXChannel");
	}

	/// <summary>
	/// Registration is skipped here too; this type maps onto the existing native message class.
	/// </summary>
	[Register ("DTXMessage", skipRegistration = true)]
	public class DTXMessage : NSObject {
		private const string selError = "error";
		private const string selErrorStatus = "errorStatus";
		private const string selMessageType = "messageType";
		private const string selMessageWithSelector_ObjectArguments_ = "messageWithSelector:objectArguments:";
		private const string selMessageWithSelector_TypesAndArguments_ = "messageWithSelector:typesAndArguments:";
		private const string selObject = "object";
		private const string selOrderedValues = "orderedValues";
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTXMessage () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected DTXMessage (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal DTXMessage (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}
		
		/// <summary>
		/// Class-method factory: it sends to class_ptr, not an instance, so IsDirectBinding plays
		/// no part. The zero value is passed as the final variadic argument.
		/// </summary>
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, IntPtr zero)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			// GetNSObject wraps the returned handle and yields null if the native call returns
			// nil.
			return Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr (class_ptr, selMessageWithSelector_ObjectArguments_Handle, selector.Handle, zero));
		}

		/// <summary>
		/// Builds a message with one string argument, passing IntPtr.Zero as the trailing variadic
		/// value.
		/// </summary>
		public static DTXMessage Create (string selector, string arg1)
		{
			return MessageWithSelector (new Selector (selector), arg1, IntPtr.Zero);
		}

		/// <summary>
		/// The two nint values go to the native call as raw pointer-sized words, not as boxed
		/// objects.
		/// </summary>
		public static DTXMessage Create (string selector, nint arg1, nint arg2)
		{
			return MessageWithSelector (new Selector (selector), arg1, arg2, IntPtr.Zero);
		}
		
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, string arg1, IntPtr zero)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			if (arg1 == null)
				throw new ArgumentNullException ("arg1");
			// Creates a temporary native string that exists only for this call.
			var arg_ptr_arg1 = NSString.CreateNative (arg1);
			var ret = Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr (class_ptr, selMessageWithSelector_ObjectArguments_Handle, selector.Handle, arg_ptr_arg1, zero));
			// Released after GetNSObject has wrapped the result, so the string outlives the call
			// that reads it.
			NSString.ReleaseNative (arg_ptr_arg1);
			return ret;
		}
		
		/// <summary>
		/// Validates every argument before allocating, so a null input leaves nothing to release.
		/// </summary>
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, string bundleIdentifier, NSDictionary options, IntPtr zero)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			if (bundleIdentifier == null)
				throw new ArgumentNullException ("bundleIdentifier");
			if (options == null)
				throw new ArgumentNullException ("options");
			var nsobject_options = options.Handle;
			var arg_ptr_bundleIdentifier = NSString.CreateNative (bundleIdentifier);
			var ret = Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr (class_ptr, selMessageWithSelector_ObjectArguments_Handle, selector.Handle, arg_ptr_bundleIdentifier, nsobject_options, zero));
			NSString.ReleaseNative (arg_ptr_bundleIdentifier);
			return ret;
		}
		
		/// <summary>
		/// Six object slots plus the trailing zero. Each temporary created here is freed after the
		/// native call in the same order pattern.
		/// </summary>
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, string devicePath, string bundleIdentifier, NSDictionary environment, string [] arguments, NSDictionary options, IntPtr zero)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			if (devicePath == null)
				throw new ArgumentNullException ("devicePath");
			if (bundleIdentifier == null)
				throw new ArgumentNullException ("bundleIdentifier");
			if (environment == null)
				throw new ArgumentNullException ("environment");
			var nsobject_environment = environment.Handle;
			if (arguments == null)
				throw new ArgumentNullException ("arguments");
			if (options == null)
				throw new ArgumentNullException ("options");
			var nsobject_options = options.Handle;
			var arg_ptr_devicePath = NSString.CreateNative (devicePath);
			var arg_ptr_bundleIdentifier = NSString.CreateNative (bundleIdentifier);
			// The strings are copied into a temporary NSArray whose handle fills the arguments
			// slot.
			var ns_arguments = NSArray.FromStrings (arguments);
			var ret = Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_IntPtr_IntPtr_IntPtr (class_ptr, selMessageWithSelector_ObjectArguments_Handle, selector.Handle, arg_ptr_devicePath, arg_ptr_bundleIdentifier,  nsobject_environment, ns_arguments.Handle, nsobject_options, zero));
			NSString.ReleaseNative (arg_ptr_devicePath);
			NSString.ReleaseNative (arg_ptr_bundleIdentifier);
			// The temporary array is disposed once the message has been built.
			ns_arguments.Dispose ();
			return ret;
		}
		
		/// <summary>
		/// The number is passed as an object handle; a null pid throws instead of sending nil.
		/// </summary>
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, NSNumber pid, IntPtr zero)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			if (pid == null)
				throw new ArgumentNullException ("pid");
			var nsobject_pid = pid.Handle;
			return Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr (class_ptr, selMessageWithSelector_ObjectArguments_Handle, selector.Handle, nsobject_pid, zero));
		}
		
		/// <summary>
		/// Sends both nint values as raw words in the object-argument list, with the same layout as
		/// Create(string, nint, nint).
		/// </summary>
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, nint arg1, nint arg2, IntPtr zero)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			return Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr (class_ptr, selMessageWithSelector_ObjectArguments_Handle, selector.Handle, arg1, arg2, zero));
		}
		
		/// <summary>
		/// Arguments go in (int, object) pairs, t1/p1 through t5/p5 and then t0/p0, in that order.
		/// A null object is sent as a zero handle rather than throwing.
		/// </summary>
		[Export ("messageWithSelector:typesAndArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, int t1, NSObject p1, int t2, NSObject p2, int t3, NSObject p3, int t4, NSObject p4, int t5, NSObject p5, int t0, NSObject p0)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			var ns_p1 = p1 == null ? IntPtr.Zero : p1.Handle;
			var ns_p2 = p2 == null ? IntPtr.Zero : p2.Handle;
			var ns_p3 = p3 == null ? IntPtr.Zero : p3.Handle;
			var ns_p4 = p4 == null ? IntPtr.Zero : p4.Handle;
			var ns_p5 = p5 == null ? IntPtr.Zero : p5.Handle;
			var ns_p0 = p0 == null ? IntPtr.Zero : p0.Handle;
			return Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr (class_ptr, selMessageWithSelector_TypesAndArguments_Handle, selector.Handle, t1, ns_p1, t2, ns_p2, t3, ns_p3, t4, ns_p4, t5, ns_p5, t0, ns_p0));
		}
		
		/// <summary>
		/// Same layout as the overload above, except the second pair's value p2 is passed as a
		/// plain int, not an object handle.
		/// </summary>
		[Export ("messageWithSelector:typesAndArguments:", IsVariadic = true)]
		public static DTXMessage MessageWithSelector (Selector selector, int t1, NSObject p1, int t2, int p2, int t3, NSObject p3, int t4, NSObject p4, int t5, NSObject p5, int t0, NSObject p0)
		{
			if (selector == null)
				throw new ArgumentNullException ("selector");
			var ns_p1 = p1 == null ? IntPtr.Zero : p1.Handle;
			var ns_p3 = p3 == null ? IntPtr.Zero : p3.Handle;
			var ns_p4 = p4 == null ? IntPtr.Zero : p4.Handle;
			var ns_p5 = p5 == null ? IntPtr.Zero : p5.Handle;
			var ns_p0 = p0 == null ? IntPtr.Zero : p0.Handle;
			return Runtime.GetNSObject<DTXMessage> (CoreSimulator.Messaging.IntPtr_objc_msgSend_IntPtr_int_IntPtr_int_int_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr (class_ptr, selMessageWithSelector_TypesAndArguments_Handle, selector.Handle, t1, ns_p1, t2, p2, t3, ns_p3, t4, ns_p4, t5, ns_p5, t0, ns_p0));
		}
		
		/// <summary>
		/// Wraps the native error object; null when the native side returns nil.
		/// </summary>
		public virtual NSError Error {
			[Export ("error")]
			get {
				NSError ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject<NSError> (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selErrorHandle));
				} else {
					ret = Runtime.GetNSObject<NSError> (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selErrorHandle));
				}
				return ret;
			}
		}
		
		/// <summary>
		/// Read fresh from the native object on each access; nothing is cached on the managed side.
		/// </summary>
		public virtual int ErrorStatus {
			[Export ("errorStatus")]
			get {
				if (IsDirectBinding) {
					return CoreSimulator.Messaging.int_objc_msgSend (this.Handle, selErrorStatusHandle);
				} else {
					return CoreSimulator.Messaging.int_objc_msgSendSuper (this.SuperHandle, selErrorStatusHandle);
				}
			}
		}
		
		public virtual int MessageType {
			[Export ("messageType")]
			get {
				if (IsDirectBinding) {
					return CoreSimulator.Messaging.int_objc_msgSend (this.Handle, selMessageTypeHandle);
				} else {
					return CoreSimulator.Messaging.int_objc_msgSendSuper (this.SuperHandle, selMessageTypeHandle);
				}
			}
		}
		
		/// <summary>
		/// Returns the payload object typed only as NSObject; callers must cast it to the concrete
		/// type they expect.
		/// </summary>
		public virtual NSObject Object {
			[Export ("object")]
			get {
				NSObject ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selObjectHandle));
				} else {
					ret = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selObjectHandle));
				}
				return ret;
			}
		}
		
		public virtual NSObject OrderedValues {
			[Export ("orderedValues")]
			get {
				NSObject ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, selOrderedValuesHandle));
				} else {
					ret = Runtime.GetNSObject (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selOrderedValuesHandle));
				}
				return ret;
			}
		}
		/// <summary>
		/// Resolved once at type initialization and shared by both the static factories and the
		/// instance properties.
		/// </summary>
		static readonly IntPtr selErrorHandle = Selector.GetHandle ("error");
		static readonly IntPtr selErrorStatusHandle = Selector.GetHandle ("errorStatus");
		static readonly IntPtr selMessageTypeHandle = Selector.GetHandle ("messageType");
		static readonly IntPtr selMessageWithSelector_ObjectArguments_Handle = Selector.GetHandle ("messageWithSelector:objectArguments:");
		static readonly IntPtr selMessageWithSelector_TypesAndArguments_Handle = Selector.GetHandle ("messageWithSelector:typesAndArguments:");
		static readonly IntPtr selObjectHandle = Selector.GetHandle ("object");
		static readonly IntPtr selOrderedValuesHandle = Selector.GetHandle ("orderedValues");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		/// <summary>
		/// The native class handle used as the receiver of every static factory call.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTXMessage");
	}
}
