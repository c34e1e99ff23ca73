using ObjCRuntime;
using Foundation;

namespace Xamarin.Hosting.Bindings
{
	// @interface SimDevicePair : NSObject
	[BaseType (typeof(NSObject))]
    interface SimDevicePair
    {
        // @property (readonly, nonatomic, getter=UUID) NSUUID *UUID;
        [Export("UUID")]
        NSUuid UUID { get;  }

        // @property (retain, nonatomic) SimDevice *companion;
        [Export("companion")]
        SimDevice Companion { get; }

        // @property (retain, nonatomic) SimDevice *gizmo;
        [Export("gizmo")]
        SimDevice Gizmo { get;  }

        // @property (copy, nonatomic) NSString *setPath;
        [Export("setPath")]
        string SetPath { get;  }
    }
}
