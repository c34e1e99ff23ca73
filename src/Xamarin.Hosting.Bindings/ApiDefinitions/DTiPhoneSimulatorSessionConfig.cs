using Foundation;
using ObjCRuntime;

namespace Xamarin.Hosting.Bindings {
	// @interface DTiPhoneSimulatorSessionConfig : NSObject <NSCopying>
	[BaseType (typeof (NSObject))]
	interface DTiPhoneSimulatorSessionConfig {
		// -(DTiPhoneSimulatorApplicationSpecifier *)applicationToSimulateOnStart;
		// -(void)setApplicationToSimulateOnStart:(DTiPhoneSimulatorApplicationSpecifier *)application;
		[Export ("applicationToSimulateOnStart", ArgumentSemantic.Retain)]
		DTiPhoneSimulatorApplicationSpecifier ApplicationToSimulateOnStart { get; set; }

		// -(NSString *)simulatedArchitecture;
		// -(void)setSimulatedArchitecture:(NSString *)architecture;
		[Export ("simulatedArchitecture", ArgumentSemantic.Retain)]
		NSString Architecture { get; set; }

		// -(NSNumber *)simulatedDeviceFamily;
		// -(void)setSimulatedDeviceFamily:(NSNumber *)simulatedDeviceFamily;
		[Export ("simulatedDeviceFamily", ArgumentSemantic.Retain)]
		NSNumber DeviceFamily { get; set; }

		// -(NSString *)simulatedDeviceInfoName;
		// -(void)setSimulatedDeviceInfoName:(NSString *)simulatedDeviceInfoName;
		[Export ("simulatedDeviceInfoName", ArgumentSemantic.Retain)]
		NSString DeviceInfoName { get; set; }

		// -(NSNumber *)simulatedDisplayHeight;
		// -(void)setSimulatedDisplayHeight:(NSNumber *)simulatedDisplayHeight;
		[Export ("simulatedDisplayHeight", ArgumentSemantic.Retain)]
		NSNumber DisplayHeight { get; set; }

		// -(NSNumber *)simulatedDisplayScale;
		// -(void)setSimulatedDisplayScale:(NSNumber *)simulatedDisplayScale;
		[Export ("simulatedDisplayScale", ArgumentSemantic.Retain)]
		NSNumber DisplayScale { get; set; }

		// -(BOOL)launchForBackgroundFetch;
		// -(void)setLaunchForBackgroundFetch:(BOOL)launchForBackgroundFetch;
		[Export ("launchForBackgroundFetch")]
		bool LaunchForBackgroundFetch { get; set; }

		// -(NSString *)localizedClientName;
		// -(void)setLocalizedClientName:(NSString *)name;
		[Export ("localizedClientName")]
		string LocalizedClientName { get; set; }

		// -(BOOL)shouldInstallApplicationToSimulate;
		// -(void)setShouldInstallApplicationToSimulate:(BOOL)installApp;
		[Export ("shouldInstallApplicationToSimulate")]
		bool ShouldInstallApplicationToSimulate { get; set; }

		// -(SimDevice *)device;
		// -(void)setDevice:(SimDevice *)device;
		[Export ("device", ArgumentSemantic.Retain)]
		SimDevice SimDevice { get; set; }

		// -(SimRuntime *)runtime;
		// -(void)setRuntime:(SimRuntime *)runtime;
		[Export ("runtime", ArgumentSemantic.Retain)]
		SimRuntime SimRuntime { get; set; }

		// -(NSArray *)simulatedApplicationLaunchArgs;
		// -(void)setSimulatedApplicationLaunchArgs:(NSArray *)launchArgs;
		[Export ("simulatedApplicationLaunchArgs", ArgumentSemantic.Retain)]
		string[] SimulatedApplicationLaunchArgs { get; set; }

		// -(NSDictionary *)simulatedApplicationLaunchEnvironment;
		// -(void)setSimulatedApplicationLaunchEnvironment:(NSDictionary *)launchEnv;
		[Export ("simulatedApplicationLaunchEnvironment", ArgumentSemantic.Retain)]
		NSDictionary SimulatedApplicationLaunchEnvironment { get; set; }

		// -(BOOL)simulatedApplicationShouldWaitForDebugger;
		// -(void)setSimulatedApplicationShouldWaitForDebugger:(BOOL)shouldWaitForDebugger;
		[Export ("simulatedApplicationShouldWaitForDebugger")]
		bool SimulatedApplicationShouldWaitForDebugger { get; set; }

		// -(NSString *)simulatedApplicationStdErrPath;
		// -(void)setSimulatedApplicationStdErrPath:(NSString *)stdOutPath;
		[Export ("simulatedApplicationStdErrPath", ArgumentSemantic.Retain)]
		string SimulatedApplicationStdErrPath { get; set; }

		// -(NSString *)simulatedApplicationStdOutPath;
		// -(void)setSimulatedApplicationStdOutPath:(NSString *)stdOutPath;
		[Export ("simulatedApplicationStdOutPath", ArgumentSemantic.Retain)]
		string SimulatedApplicationStdOutPath { get; set; }

		// -(DTiPhoneSimulatorSystemRoot *)simulatedSystemRoot;
		// -(void)setSimulatedSystemRoot:(DTiPhoneSimulatorSystemRoot *)sdkRootInfo;
		[Export ("simulatedSystemRoot", ArgumentSemantic.Retain)]
		DTiPhoneSimulatorSystemRoot SimulatedSystemRoot { get; set; }
	}

}
