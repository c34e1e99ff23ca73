/*
 * Binds the native DTAssetProviderService class, a DTXService subclass, so managed code can create
 * instances and call its one class method, which begins providing assets for a local application
 * path over a DTXConnection. The completion delegate is wrapped in an Objective-C block built on
 * the stack. The message goes to the class pointer resolved at type load, and the block is cleaned
 * up once the call returns.
 */
namespace Xamarin.Hosting.Bindings {
	using System;
	using System.ComponentModel;
	using System.Drawing;

	using Foundation;
	using ObjCRuntime;

	[Register ("DTAssetProviderService", true)]
	public unsafe class DTAssetProviderService : DTXService {
		private const string selBeginProvidingAssetsForLocalApplication_Connection_Completion_ = "beginProvidingAssetsForLocalApplication:connection:completion:";
		/// <summary>
		/// Selector handle resolved once at type initialization, so each call skips the lookup by
		/// name.
		/// </summary>
		private static readonly IntPtr selBeginProvidingAssetsForLocalApplication_Connection_Completion_Handle = Selector.GetHandle ("beginProvidingAssetsForLocalApplication:connection:completion:");
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export ("init")]
		public DTAssetProviderService () 
			: base (NSObjectFlag.Empty)
		{
			// True only when the runtime type lives in the same assembly as
			// CoreSimulator.Messaging.this_assembly; a subclass from another assembly gets false
			// and is initialized through objc_msgSendSuper on SuperHandle instead.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (CoreSimulator.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected DTAssetProviderService (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal DTAssetProviderService (IntPtr handle) : base (handle)
		{
			// Wraps an existing native object pointer; no init message is sent.
			IsDirectBinding = GetType ().Assembly == CoreSimulator.Messaging.this_assembly;
		}

		[Export ("beginProvidingAssetsForLocalApplication:connection:completion:")]
		public static unsafe void BeginProvidingAssetsForLocalApplication (NSString path, DTXConnection connection, [BlockProxy (typeof (ObjCRuntime.Trampolines.NIDAction))] System.Action completion) {
			// Both handles are fetched before the completion check, so a null path or connection
			// throws first, with the given name as the parameter name.
			var nsPath = path.GetNonNullHandle ("path");
			var nsConnection = connection.GetNonNullHandle ("connection");
			if (completion == null)
				ObjCRuntime.ThrowHelper.ThrowArgumentNullException ("completion");
			var __blockCompletion = new BlockLiteral ();
			// The block literal lives in this stack frame, so CleanupBlock runs right after the
			// native call returns, and the block must not be used past that point unless the
			// native side copied it.
			__blockCompletion.SetupBlockUnsafe (ObjCRuntime.Trampolines.SDAction.Handler, completion);
			
			if (IntPtr.Size == 8) {
				CoreSimulator.Messaging.void_objc_msgSend_IntPtr_IntPtr_IntPtr (DTAssetProviderService.class_ptr, DTAssetProviderService.selBeginProvidingAssetsForLocalApplication_Connection_Completion_Handle, nsPath, nsConnection, (IntPtr) (&__blockCompletion));
			} else {
				CoreSimulator.Messaging.void_objc_msgSend_IntPtr_IntPtr_IntPtr (DTAssetProviderService.class_ptr, DTAssetProviderService.selBeginProvidingAssetsForLocalApplication_Connection_Completion_Handle, nsPath, nsConnection, (IntPtr) (&__blockCompletion));
			}
			__blockCompletion.CleanupBlock ();
			
		}

		/// <summary>
		/// Resolved by class name when the type initializes; it is the receiver for the class
		/// method and the value ClassHandle returns.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTAssetProviderService");
	}
}
