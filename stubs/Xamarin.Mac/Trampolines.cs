// Stand-in for the block trampolines that the binding generator writes next to the bindings:
// each SD* class holds the function native code calls a block through, and unwraps the block's
// managed delegate. The NID* types only name the native side of each block in [BlockProxy].
using System;

using Foundation;
using Xamarin.Hosting.Bindings;

namespace ObjCRuntime {
	static partial class Trampolines {
		internal delegate void DAction (IntPtr block);
		internal delegate void DActionArity1V0 (IntPtr block, IntPtr obj);
		internal delegate void DActionArity1V1 (IntPtr block, IntPtr obj);
		internal delegate void DApplicationsFetchedCallback (IntPtr block);

		internal static class SDAction {
			internal static readonly DAction Handler = (block) => BlockLiteral.GetTarget<System.Action> (block) ();
		}

		internal static class SDActionArity1V0 {
			internal static readonly DActionArity1V0 Handler = (block, obj) => BlockLiteral.GetTarget<Action<DTXMessage>> (block) (Runtime.GetNSObject<DTXMessage> (obj));
		}

		internal static class SDActionArity1V1 {
			internal static readonly DActionArity1V1 Handler = (block, obj) => BlockLiteral.GetTarget<Action<NSObject>> (block) (Runtime.GetNSObject (obj));
		}

		internal static class SDApplicationsFetchedCallback {
			internal static readonly DApplicationsFetchedCallback Handler = (block) => BlockLiteral.GetTarget<ApplicationsFetchedCallback> (block) ();
		}

		internal sealed class NIDAction {
		}

		internal sealed class NIDActionArity1V0 {
		}

		internal sealed class NIDActionArity1V1 {
		}

		internal sealed class NIDApplicationsFetchedCallback {
		}
	}
}
