/*
 * Console dump helpers that print Objective-C dictionaries and arrays and IDumpable collections as
 * indented lines. The overloads taking a name and an int print a heading at that many spaces, then
 * pass an indent string on. Item lines go four spaces further in, and each IDumpable value gets
 * eight extra spaces so it nests under its key. ToStringDictionary turns an Objective-C dictionary
 * into a string-keyed managed one.
 */
using System;
using System.Collections.Generic;

using Foundation;
using ObjCRuntime;

namespace Xamarin.Hosting {
	public interface IDumpable {
		void Dump (string indent);
	}

	// Prints the Objective-C state of the simulator objects (mlaunch -v --listsim).
	public static class Extensions {
		public static void Dump (this NSDictionary dict, string indent)
		{
			// A null dictionary prints a single null line instead of throwing.
			if (dict == null) {
				Console.WriteLine (indent + "    null");
				return;
			}
			foreach (var key in dict.Keys)
				Console.WriteLine (indent + "    {0}: {1}", key, dict [key]);
		}

		public static void Dump (this NSDictionary dict, string name, int indent)
		{
			Console.WriteLine (new string (' ', indent) + name + ":");
			dict.Dump (new string (' ', indent));
		}

		public static void Dump (this NSArray array, string indent)
		{
			if (array == null) {
				Console.WriteLine (indent + "    null");
				return;
			}
			// ArrayFromHandle builds managed NSObject wrappers for the elements so they can be
			// enumerated.
			foreach (var item in NSArray.ArrayFromHandle<NSObject> (array.Handle))
				Console.WriteLine (indent + "    {0}", item);
		}

		public static void Dump (this NSArray array, string name, int indent)
		{
			Console.WriteLine (new string (' ', indent) + name + ":");
			array.Dump (new string (' ', indent));
		}

		public static void Dump<T> (this Dictionary<string, T> dict, string name, int indent) where T : IDumpable
		{
			Console.WriteLine (new string (' ', indent) + name + ":");
			foreach (var kvp in dict) {
				Console.WriteLine (new string (' ', indent + 4) + kvp.Key + ":");
				kvp.Value.Dump (new string (' ', indent + 8));
			}
		}

		public static void Dump<T> (this T [] array, string name, int indent) where T : IDumpable
		{
			Console.WriteLine (new string (' ', indent) + name + ":");
			foreach (var item in array)
				item.Dump (new string (' ', indent + 4));
		}

		public static Dictionary<string, T> ToStringDictionary<T> (this NSDictionary dict) where T : NSObject
		{
			var rv = new Dictionary<string, T> ();
			foreach (var key in dict.Keys)
				rv [key.ToString ()] = Runtime.GetNSObject<T> (dict [key].Handle);
			return rv;
		}
	}
}
