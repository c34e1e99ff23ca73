/*
 * Binds an Objective-C simulator application specifier to C#, with static factories that build one
 * from a bundle identifier or an app path, and copied string properties.
 */
using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings {
    // @interface DTiPhoneSimulatorApplicationSpecifier : NSObject
	[BaseType (typeof(NSObject))]
	interface DTiPhoneSimulatorApplicationSpecifier {
		/// <summary>
		/// The argument named path carries a bundle identifier, not a file path.
		/// </summary>
		[Export ("specifierWithApplicationBundleIdentifier:")]
		[Static]
		DTiPhoneSimulatorApplicationSpecifier FromBundleIdentifier (string path);

		[Export ("specifierWithApplicationPath:")]
		[Static]
		DTiPhoneSimulatorApplicationSpecifier FromPath (string path);

		/// <summary>
		/// Copy semantics make the native setter keep its own copy of the string.
		/// </summary>
		[Export ("bundleID", ArgumentSemantic.Copy)]
		string BundleID { get; set; }

		[Export ("appPath", ArgumentSemantic.Copy)]
		string AppPath { get; set; }
	}
}
