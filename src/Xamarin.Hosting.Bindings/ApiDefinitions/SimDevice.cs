#pragma warning disable 1591

namespace Xamarin.Hosting.Bindings {
	using System;
	using ObjCRuntime;
	using Foundation;
	using CoreFoundation;

	// @interface SimDevice : NSObject <DumpableObject>
	[BaseType (typeof(NSObject))]
	[DisableDefaultCtor]
	partial interface SimDevice : IDumpable{
		// @property (readonly, copy, nonatomic) NSUUID * UDID;
		[Export ("UDID")]
		NSUuid UDID { get; }

		// @property (readonly, nonatomic) BOOL available;
		[Export ("available")]
		bool Available { get; }

		// @property (readonly, copy, nonatomic) NSString * dataPath;
		[Export ("dataPath")]
		string DataPath { get; }

		// @property (readonly, copy, nonatomic) NSString * descriptiveName;
		[Export ("descriptiveName")]
		string DescriptiveName { get; }

		// @property (readonly, copy, nonatomic) NSString * devicePath;
		[Export ("devicePath")]
		string DevicePath { get; }

		// @property (readonly, nonatomic) SimDeviceSet * deviceSet;
		[Export ("deviceSet")]
		SimDeviceSet DeviceSet { get; }

		// @property (nonatomic, strong) SimDeviceType * deviceType;
		[Export ("deviceType", ArgumentSemantic.Strong)]
		SimDeviceType DeviceType { get; set; }

		// @property (readonly, copy, nonatomic) NSString * deviceTypeIdentifier;
		[Export ("deviceTypeIdentifier")]
		string DeviceTypeIdentifier { get; }

		// @property (readonly, copy, nonatomic) NSDictionary * environment;
		[Export ("environment", ArgumentSemantic.Copy)]
		NSDictionary Environment { get; }

		// @property (readonly, copy, nonatomic) NSArray * launchDaemonsPaths;
		[Export ("launchDaemonsPaths")]
		string [] LaunchDaemonsPaths { get; }

		// @property (readonly, copy, nonatomic) NSString * logPath;
		[Export ("logPath")]
		string LogPath { get; }

		// @property (readonly, copy, nonatomic) id memoryWarningFilePath;
		[Export ("memoryWarningFilePath", ArgumentSemantic.Copy)]
		NSObject MemoryWarningFilePath { get; }

		// @property (readonly, copy, nonatomic) NSString * name;
		[Export ("name")]
		string Name { get; }

		// @property (readonly, nonatomic) SimDevice * pairedDevice;
		[Export ("pairedDevice")]
		SimDevice PairedDevice { get; }

		// @property (readonly, copy, nonatomic) NSString * runtimeIdentifier;
		[Export ("runtimeIdentifier")]
		string RuntimeIdentifier { get; }

		// @property (nonatomic, strong) SimRuntime * runtime;
		[Export ("runtime", ArgumentSemantic.Strong)]
		SimRuntime SimRuntime { get; set; }

		// @property (readonly, copy, nonatomic) NSString * stateString;
		[Export ("stateString")]
		string StateString { get; }

		// -(NSDictionary *)installedAppsWithError:(NSError **)arg1;
		[Export ("installedAppsWithError:")]
		[return: NullAllowed]
		NSDictionary GetInstalledApps (out NSError error);

		// -(BOOL)bootWithOptions:(NSDictionary *)arg1 error:(NSError **)arg2;
		[Export ("bootWithOptions:error:")]
		bool Boot (NSDictionary options, out IntPtr error);

		// -(BOOL)shutdownWithError:(NSError **)arg1;
		[Export ("shutdownWithError:")]
		bool Shutdown (out IntPtr error);

		// -(unsigned int)lookup:(NSString *)arg1 error:(NSError **)arg2;
		[Export ("lookup:error:")]
		uint Lookup (string service, out IntPtr error);

		// -(BOOL)installApplication:(NSURL *)arg1 withOptions:(NSDictionary *)arg2 error:(NSError **)arg3;
		[Export ("installApplication:withOptions:error:")]
		bool InstallApplication (NSUrl app, NSDictionary options, out IntPtr error);

		// -(int)launchApplicationWithID:(NSString *)arg1 options:(NSDictionary *)arg2 error:(NSError **)arg3;
		[Export ("launchApplicationWithID:options:error:")]
		int LaunchApplication (NSString id, NSDictionary options, out IntPtr error);

		// -(void)launchApplicationAsyncWithID:(NSString *)arg1 options:(NSDictionary *)arg2 completionQueue:(NSObject<OS_dispatch_queue> *)arg3 completionHandler:(void (^)(NSError *arg1, int arg2))arg4;
		[Export ("launchApplicationAsyncWithID:options:completionQueue:completionHandler:")]
		void LaunchApplicationAsync (string id, NSDictionary options, [NullAllowed] NSObject completionQueue, Action<NSError,int> callback);

		// -(BOOL)supportsFeature:(NSString *)arg1;
		[Export ("supportsFeature:")]
		bool SupportsFeature (string feature);

		// -(void)simulateMemoryWarning;
		[Export ("simulateMemoryWarning")]
		void SimulateMemoryWarning ();

		// -(unsigned long long)registerNotificationHandlerOnQueue:(NSObject<OS_dispatch_queue> *)arg1 handler:(void (^)(NSDictionary *arg1))arg2;
		[Export ("registerNotificationHandlerOnQueue:handler:")]
		ulong RegisterNotificationHandler (DispatchQueue queue, Action<NSDictionary> handler);

		// -(BOOL)unregisterNotificationHandler:(unsigned long long)arg1 error:(NSError **)arg2;
		[Export ("unregisterNotificationHandler:error:")]
		bool UnregisterNotificationHandler (ulong notification_id, out NSError error);

		// @property (nonatomic) unsigned long long state;
		[Internal]
		[Export ("state")]
		ulong _State { get; }

		/// <summary>
		/// DisableDefaultCtor suppresses the generated parameterless constructor. This explicit
		/// init export with an IntPtr return is how the binding generator declares a constructor,
		/// so a new instance is built by sending init to a freshly allocated SimDevice.
		/// </summary>
		[Export ("init")]
		IntPtr Constructor ();

		/// <summary>
		/// Static, so the message is sent to the SimDevice class object rather than to an instance.
		/// The four arguments map in order onto the name, setPath, deviceType and runtime parts of
		/// the selector.
		/// </summary>
		[Static]
		[Export ("createDeviceWithName:setPath:deviceType:runtime:")]
		SimDevice Create (string name, string setPath, SimDeviceType deviceType, SimRuntime runtime);
	}
}
