using System;
using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings
{
	// @interface DVTPlugInManager : NSObject <DVTInvalidation>
	[BaseType (typeof(NSObject))]
    interface DVTPlugInManager
    {
		// +(id)defaultPlugInManager;
		[Export("defaultPlugInManager")]
		[Static]
		DVTPlugInManager DefaultPluginManager { get; }

		// -(BOOL)scanForPlugIns:(id*) arg1;
		[Export("scanForPlugIns:")]
		bool ScanForPlugIns(out IntPtr handle);

		// @property (readonly, nonatomic) NSMutableSet *mutableExposedCapabilities;
		[Export("mutableExposedCapabilities")]
		NSMutableSet MutableExposedCapabilities { get; }

		// @property (readonly, nonatomic) NSMutableSet * mutablePathExtensions;
		[Export("mutablePathExtensions")]
		NSMutableSet MutablePathExtensions { get; }

		// @property (readonly, nonatomic) NSMutableArray *mutableSearchPaths;
		[Export("mutableSearchPaths")]
		NSMutableArray MutableSearchPaths { get; }
    }
}
