using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings
{
	// @interface DVTFilePath : NSObject <DVTInvalidation, NSSecureCoding>
	[BaseType (typeof(NSObject))]
	interface DVTFilePath
	{
		// +(id)filePathForFileURL:(id)arg1;
		[Export ("filePathForFileURL:", ArgumentSemantic.Strong)]
		[Static]
		DVTFilePath Create (NSUrl url);

		// @property (readonly) NSString *pathString;
		[Export ("pathString")]
		string PathString { get; }
	}
}
