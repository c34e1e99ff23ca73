// Stand-in for the objc_msgSend entry points that the generated bindings call (the Objective-C
// runtime only exists on macOS): each one sends the message through the stand-in runtime in
// ObjCRuntime.cs. The *Super forms send to the same native object, since no binding class here
// is subclassed on the native side.
using System;
using System.Reflection;

using CoreGraphics;
using ObjCRuntime;

namespace CoreSimulator {
	static class Messaging {
		internal static Assembly this_assembly = typeof (Messaging).Assembly;

		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector) => Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static void void_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static void void_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Runtime.Send (receiver, selector, new object [] { arg1, arg2 });
		public static void void_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Runtime.Send (receiver, selector, new object [] { arg1, arg2 });
		public static void void_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSend_UInt32 (IntPtr receiver, IntPtr selector, uint arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_UInt32 (IntPtr receiver, IntPtr selector, uint arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_bool (IntPtr receiver, IntPtr selector, bool arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSend_float (IntPtr receiver, IntPtr selector, float arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_float (IntPtr receiver, IntPtr selector, float arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSend_Double (IntPtr receiver, IntPtr selector, double arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_Double (IntPtr receiver, IntPtr selector, double arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSend_CGSize (IntPtr receiver, IntPtr selector, CGSize arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static void void_objc_msgSendSuper_CGSize (IntPtr receiver, IntPtr selector, CGSize arg1) => Runtime.Send (receiver, selector, new object [] { arg1 });
		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector) => (IntPtr) Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => (IntPtr) Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector) => (bool) Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static bool bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => (bool) Runtime.Send (receiver, selector, Array.Empty<object> ());
		/// <summary>
		/// A ref argument reaches Send boxed in the args array and is copied back only after Send
		/// returns, whereas objc_msgSend passes a pointer that the callee writes through while it
		/// runs.
		/// </summary>
		public static bool bool_objc_msgSend_ref_IntPtr (IntPtr receiver, IntPtr selector, ref IntPtr arg1)
		{
			var args = new object [] { arg1 };
			var rv = Runtime.Send (receiver, selector, args);
			arg1 = (IntPtr) args [0];
			return (bool) rv;
		}
		public static bool bool_objc_msgSendSuper_ref_IntPtr (IntPtr receiver, IntPtr selector, ref IntPtr arg1)
		{
			var args = new object [] { arg1 };
			var rv = Runtime.Send (receiver, selector, args);
			arg1 = (IntPtr) args [0];
			return (bool) rv;
		}
		public static bool bool_objc_msgSend_IntPtr_ref_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, ref IntPtr arg2)
		{
			var args = new object [] { arg1, arg2 };
			var rv = Runtime.Send (receiver, selector, args);
			arg2 = (IntPtr) args [1];
			return (bool) rv;
		}
		public static bool bool_objc_msgSendSuper_IntPtr_ref_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, ref IntPtr arg2)
		{
			var args = new object [] { arg1, arg2 };
			var rv = Runtime.Send (receiver, selector, args);
			arg2 = (IntPtr) args [1];
			return (bool) rv;
		}
		public static bool bool_objc_msgSend_IntPtr_Double_out_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, double arg2, out IntPtr arg3)
		{
			var args = new object [] { arg1, arg2, IntPtr.Zero };
			var rv = Runtime.Send (receiver, selector, args);
			arg3 = (IntPtr) args [2];
			return (bool) rv;
		}
		public static bool bool_objc_msgSendSuper_IntPtr_Double_out_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, double arg2, out IntPtr arg3)
		{
			var args = new object [] { arg1, arg2, IntPtr.Zero };
			var rv = Runtime.Send (receiver, selector, args);
			arg3 = (IntPtr) args [2];
			return (bool) rv;
		}
		/// <summary>
		/// The reply is converted with Convert.ToInt32, so a boxed value of another numeric type is
		/// accepted and an out-of-range one throws OverflowException, whereas objc_msgSend just
		/// yields the value at the declared return type with no check.
		/// </summary>
		public static int int_objc_msgSend (IntPtr receiver, IntPtr selector) => Convert.ToInt32 (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static int int_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Convert.ToInt32 (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static uint UInt32_objc_msgSend (IntPtr receiver, IntPtr selector) => Convert.ToUInt32 (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static uint UInt32_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Convert.ToUInt32 (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static float float_objc_msgSend (IntPtr receiver, IntPtr selector) => Convert.ToSingle (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static float float_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Convert.ToSingle (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static CGSize CGSize_objc_msgSend (IntPtr receiver, IntPtr selector) => (CGSize) Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static CGSize CGSize_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => (CGSize) Runtime.Send (receiver, selector, Array.Empty<object> ());
		public static void void_objc_msgSend_IntPtr_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) => Runtime.Send (receiver, selector, new object [] { arg1, arg2, arg3 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1, arg2 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1, arg2, arg3 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1, arg2, arg3, arg4 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_IntPtr_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5, IntPtr arg6, IntPtr arg7) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1, arg2, arg3, arg4, arg5, arg6, arg7 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2, IntPtr arg3, int arg4, IntPtr arg5, int arg6, IntPtr arg7, int arg8, IntPtr arg9, int arg10, IntPtr arg11, int arg12, IntPtr arg13) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10, arg11, arg12, arg13 });
		public static IntPtr IntPtr_objc_msgSend_IntPtr_int_IntPtr_int_int_int_IntPtr_int_IntPtr_int_IntPtr_int_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2, IntPtr arg3, int arg4, int arg5, int arg6, IntPtr arg7, int arg8, IntPtr arg9, int arg10, IntPtr arg11, int arg12, IntPtr arg13) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10, arg11, arg12, arg13 });
		public static IntPtr IntPtr_objc_msgSend_UInt32 (IntPtr receiver, IntPtr selector, uint arg1) => (IntPtr) Runtime.Send (receiver, selector, new object [] { arg1 });
		public static ulong UInt64_objc_msgSend (IntPtr receiver, IntPtr selector) => Convert.ToUInt64 (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static ulong UInt64_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Convert.ToUInt64 (Runtime.Send (receiver, selector, Array.Empty<object> ()));
		public static bool bool_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => (bool) Runtime.Send (receiver, selector, new object [] { arg1 });
		public static bool bool_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => (bool) Runtime.Send (receiver, selector, new object [] { arg1 });
		public static uint UInt32_objc_msgSend_IntPtr_ref_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, ref IntPtr arg2)
		{
			var args = new object [] { arg1, arg2 };
			var rv = Runtime.Send (receiver, selector, args);
			arg2 = (IntPtr) args [1];
			return Convert.ToUInt32 (rv);
		}
		public static bool bool_objc_msgSend_IntPtr_IntPtr_ref_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, ref IntPtr arg3)
		{
			var args = new object [] { arg1, arg2, arg3 };
			var rv = Runtime.Send (receiver, selector, args);
			arg3 = (IntPtr) args [2];
			return (bool) rv;
		}
		public static int int_objc_msgSend_IntPtr_IntPtr_ref_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, ref IntPtr arg3)
		{
			var args = new object [] { arg1, arg2, arg3 };
			var rv = Runtime.Send (receiver, selector, args);
			arg3 = (IntPtr) args [2];
			return Convert.ToInt32 (rv);
		}
	}
}
