using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings
{
	// @interface DVTFuture : NSObject
	[BaseType (typeof(NSObject))]
	interface DVTFuture
	{
		// @property (readonly) id result;
		[Export ("result")]
		NSObject Result { get; }
	}
}
