using System;
using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings
{
	// @interface DVTPlatform : NSObject <DVTInvalidation, NSSecureCoding>
	[BaseType (typeof(NSObject))]
	interface DVTPlatform
	{
		// +(BOOL)loadAllPlatformsReturningError:(id *)arg1;
		[Export ("loadAllPlatformsReturningError:")]
		[Static]
		bool LoadAllPlatforms (out nint error);

		// +(id)allPlatforms;
		[Export ("allPlatforms")]
		[Static]
		DVTPlatform [] AllPlatforms { get; }
	}
}
