using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings
{
	// @interface DVTSearchPath : NSObject
	[BaseType (typeof(NSObject))]
    interface DVTSearchPath
    {
		// @property (readonly) NSArray *searchDirectoryFilePaths;
		[Export("searchDirectoryFilePaths")]
        DVTFilePath[] SearchDirectoryFilePaths { get; }
    }
}
