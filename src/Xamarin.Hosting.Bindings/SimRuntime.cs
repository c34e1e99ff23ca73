// C# Bindings for Objective-C classes: SimRuntime, 
// and conversions between NSObject and .NET peers.
//
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;
using CoreSimulator;

namespace Xamarin.Hosting.Bindings {
	/// <summary>
	/// Exposes the native Objective-C class named "SimRuntime" to .NET by sending Objective-C
	/// messages for each property and method. Every instance accessor picks a path from
	/// IsDirectBinding. It uses objc_msgSend on Handle when the object's type is in the binding
	/// assembly. Otherwise it uses objc_msgSendSuper on SuperHandle, so a managed subclass reaches
	/// this class's native implementation. Object results become managed peers through
	/// Runtime.GetNSObject, strings travel as temporary native NSStrings, and the static
	/// SupportedRuntimes asks the class itself for its list. Dump walks the properties and prints a
	/// readable tree to the console.
	/// </summary>
	[Register ("SimRuntime", true)]
	public unsafe class SimRuntime : NSObject, IDumpable {
		const string selAliases = "aliases";
		const string selAvailable = "available";
		const string selBuildVersionString = "buildVersionString";
		const string selBundle = "bundle";
		const string selEnvironment_extra = "environment_extra";
		const string selIdentifier = "identifier";
		const string selIsAvailableWithError_ = "isAvailableWithError:";
		const string selMaxHostVersion = "maxHostVersion";
		const string selMinHostVersion = "minHostVersion";
		const string selName = "name";
		const string selPlatformPath = "platformPath";
		const string selRequiredHostServices = "requiredHostServices";
		const string selRoot = "root";
		const string selSetAliases_ = "setAliases:";
		const string selSetBuildVersionString_ = "setBuildVersionString:";
		const string selSetBundle_ = "setBundle:";
		const string selSetEnvironment_extra_ = "setEnvironment_extra:";
		const string selSetIdentifier_ = "setIdentifier:";
		const string selSetMaxHostVersion_ = "setMaxHostVersion:";
		const string selSetMinHostVersion_ = "setMinHostVersion:";
		const string selSetName_ = "setName:";
		const string selSetPlatformPath_ = "setPlatformPath:";
		const string selSetRequiredHostServices_ = "setRequiredHostServices:";
		const string selSetRoot_ = "setRoot:";
		const string selSetSupportedFeatures_ = "setSupportedFeatures:";
		const string selSetSupportedFeaturesConditionalOnDeviceType_ = "setSupportedFeaturesConditionalOnDeviceType:";
		const string selSetSupportedProductFamilyIDs_ = "setSupportedProductFamilyIDs:";
		const string selSetVersion_ = "setVersion:";
		const string selSetVersionString_ = "setVersionString:";
		const string selSupportedFeatures = "supportedFeatures";
		const string selSupportedFeaturesConditionalOnDeviceType = "supportedFeaturesConditionalOnDeviceType";
		const string selSupportedProductFamilyIDs = "supportedProductFamilyIDs";
		const string selSupportedRuntimes = "supportedRuntimes";
		const string selVerifyRuntime = "verifyRuntime";
		const string selVersion = "version";
		const string selVersionString = "versionString";

		/// <summary>
		/// Selector handles are resolved once, when the type is initialized, and every send below
		/// reuses them. Each literal has to match the native selector exactly, and one-argument
		/// setters keep their trailing colon, as in "setAliases:".
		/// </summary>
		static readonly IntPtr selAliasesHandle = Selector.GetHandle ("aliases");
		static readonly IntPtr selAvailableHandle = Selector.GetHandle ("available");
		static readonly IntPtr selBuildVersionStringHandle = Selector.GetHandle ("buildVersionString");
		static readonly IntPtr selBundleHandle = Selector.GetHandle ("bundle");
		static readonly IntPtr selEnvironment_extraHandle = Selector.GetHandle ("environment_extra");
		static readonly IntPtr selIdentifierHandle = Selector.GetHandle ("identifier");
		static readonly IntPtr selIsAvailableWithError_Handle = Selector.GetHandle ("isAvailableWithError:");
		static readonly IntPtr selMaxHostVersionHandle = Selector.GetHandle ("maxHostVersion");
		static readonly IntPtr selMinHostVersionHandle = Selector.GetHandle ("minHostVersion");
		static readonly IntPtr selNameHandle = Selector.GetHandle ("name");
		static readonly IntPtr selPlatformPathHandle = Selector.GetHandle ("platformPath");
		static readonly IntPtr selRequiredHostServicesHandle = Selector.GetHandle ("requiredHostServices");
		static readonly IntPtr selRootHandle = Selector.GetHandle ("root");
		static readonly IntPtr selSetAliases_Handle = Selector.GetHandle ("setAliases:");
		static readonly IntPtr selSetBuildVersionString_Handle = Selector.GetHandle ("setBuildVersionString:");
		static readonly IntPtr selSetBundle_Handle = Selector.GetHandle ("setBundle:");
		static readonly IntPtr selSetEnvironment_extra_Handle = Selector.GetHandle ("setEnvironment_extra:");
		static readonly IntPtr selSetIdentifier_Handle = Selector.GetHandle ("setIdentifier:");
		static readonly IntPtr selSetMaxHostVersion_Handle = Selector.GetHandle ("setMaxHostVersion:");
		static readonly IntPtr selSetMinHostVersion_Handle = Selector.GetHandle ("setMinHostVersion:");
		static readonly IntPtr selSetName_Handle = Selector.GetHandle ("setName:");
		static readonly IntPtr selSetPlatformPath_Handle = Selector.GetHandle ("setPlatformPath:");
		static readonly IntPtr selSetRequiredHostServices_Handle = Selector.GetHandle ("setRequiredHostServices:");
		static readonly IntPtr selSetRoot_Handle = Selector.GetHandle ("setRoot:");
		static readonly IntPtr selSetSupportedFeatures_Handle = Selector.GetHandle ("setSupportedFeatures:");
		static readonly IntPtr selSetSupportedFeaturesConditionalOnDeviceType_Handle = Selector.GetHandle ("setSupportedFeaturesConditionalOnDeviceType:");
		static readonly IntPtr selSetSupportedProductFamilyIDs_Handle = Selector.GetHandle ("setSupportedProductFamilyIDs:");
		static readonly IntPtr selSetVersion_Handle = Selector.GetHandle ("setVersion:");
		static readonly IntPtr selSetVersionString_Handle = Selector.GetHandle ("setVersionString:");
		static readonly IntPtr selSupportedFeaturesHandle = Selector.GetHandle ("supportedFeatures");
		static readonly IntPtr selSupportedFeaturesConditionalOnDeviceTypeHandle = Selector.GetHandle ("supportedFeaturesConditionalOnDeviceType");
		static readonly IntPtr selSupportedProductFamilyIDsHandle = Selector.GetHandle ("supportedProductFamilyIDs");
		static readonly IntPtr selSupportedRuntimesHandle = Selector.GetHandle ("supportedRuntimes");
		static readonly IntPtr selVerifyRuntimeHandle = Selector.GetHandle ("verifyRuntime");
		static readonly IntPtr selVersionHandle = Selector.GetHandle ("version");
		static readonly IntPtr selVersionStringHandle = Selector.GetHandle ("versionString");
		/// <summary>
		/// Native class handle looked up by name. ClassHandle returns it, and SupportedRuntimes
		/// sends its class-level message to it.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("SimRuntime");

		/// <summary>
		/// Prints this runtime, then each property on its own line. Collection-valued properties
		/// are handed to their own Dump with the deeper indent, so their entries line up beneath
		/// their label.
		/// </summary>
		public void Dump (string indent)
		{
			// The indent is joined onto the format string itself, and {0} is filled with this
			// object's string form.
			Console.WriteLine (indent + "Runtime: {0}", this);
			// Only the local copy grows, so the caller's indent is unchanged. Starting from "",
			// the property lines get four spaces, and the nested dumps receive those same four
			// spaces.
			indent += "    ";
			Console.WriteLine (indent + "Aliases:");
			Aliases.Dump (indent);
			Console.WriteLine (indent + "Available: {0}", Available);
			Console.WriteLine (indent + "BuildVersionString: {0}", BuildVersionString);
			Console.WriteLine (indent + "Bundle: {0}", Bundle);
			Console.WriteLine (indent + "EnvironmentExtra: {0}", EnvironmentExtra);
			Console.WriteLine (indent + "Identifier: {0}", Identifier);
			Console.WriteLine (indent + "MaxHostVersion: {0}", MaxHostVersion);
			Console.WriteLine (indent + "MinHostVersion: {0}", MinHostVersion);
			Console.WriteLine (indent + "Name: {0}", Name);
			// Up until and including Xcode 8, the platform path was neccessary
			// to let CoreSimulator know where to find platform-specific things
			// (all the pieces that differentiate iOS from tvOS).
			//
			// Starting with Xcode 9, all that work moved to a custom plugin,
			// and the platform path is no longer referenced (at all).
			//
			// Since this value is unused, don't bother.
			//
			if (XcodeLocator.XcodeVersion.Major < 9)
				Console.WriteLine (indent + "PlatformPath: {0}", PlatformPath);
			// RequiredHostServices, SupportedFeatures, SupportedFeaturesConditionalOnDeviceType
			// and SupportedProductFamilyIDS are printed the same way as Aliases: a label line,
			// then the collection's own Dump at the same indent.
			Console.WriteLine (indent + "RequiredHostServices:");
			RequiredHostServices.Dump (indent);
			Console.WriteLine (indent + "Root: {0}", Root);
			Console.WriteLine (indent + "SupportedFeatures:");
			SupportedFeatures.Dump (indent);
			Console.WriteLine (indent + "SupportedFeaturesConditionalOnDeviceType:");
			SupportedFeaturesConditionalOnDeviceType.Dump (indent);
			Console.WriteLine (indent + "SupportedProductFamilyIDS:");
			SupportedProductFamilyIDS.Dump (indent);
			Console.WriteLine (indent + "Version: {0}", Version);
			Console.WriteLine (indent + "VersionString: {0}", VersionString);
		}

		/// <summary>
		/// Parses VersionString with System.Version.Parse, so "11.4" gives Major 11 and Minor 4. A
		/// nil native string, or text with fewer than two dot-separated parts such as "11", makes
		/// Parse throw instead of returning a value. The type name is written in full because
		/// inside this class the bare name Version binds to the uint property below.
		/// </summary>
		public Version OSVersion { get { return System.Version.Parse (VersionString); } }

		/// <summary>
		/// Tells the runtime which native class a managed instance of this type stands for, using
		/// the handle resolved once at type initialization.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }

		/// <summary>
		/// Sends init to the native object and passes the returned pointer to InitializeHandle,
		/// which adopts it as this peer's Handle.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public SimRuntime () : base (NSObjectFlag.Empty)
		{
			// True when the concrete type comes from the same assembly as Messaging.this_assembly.
			// A subclass declared in another assembly gets false, and init then goes through
			// objc_msgSendSuper.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("init")), "init");
			} else {
				// Sending to the superclass starts the method lookup at the native SimRuntime
				// class. This bypasses an exported override of the same selector in the managed
				// subclass, so the call cannot loop back into it.
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <summary>
		/// For subclasses that handle native initialization themselves. It sets only
		/// IsDirectBinding and sends no message.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected SimRuntime (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps an already existing native pointer without sending init. This is the form used
		/// when a native object returned by a message needs a managed peer.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SimRuntime (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// Asks the native object whether this runtime is available. Any error object the native
		/// side writes comes back through error.
		/// </summary>
		[Export ("isAvailableWithError:")]
		public virtual bool IsAvailable (out NSObject error)
		{
			// Starts at zero, so when the native call writes nothing, Runtime.GetNSObject yields a
			// null error rather than a peer for a stray pointer.
			IntPtr outErrorValue = IntPtr.Zero;

			bool ret;
			if (IsDirectBinding) {
				// The ref argument passes the address of outErrorValue, so the native method can
				// store its error pointer there.
				ret = Messaging.bool_objc_msgSend_ref_IntPtr (Handle, selIsAvailableWithError_Handle, ref outErrorValue);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_ref_IntPtr (SuperHandle, selIsAvailableWithError_Handle, ref outErrorValue);
			}
			// Converted only after the send, since the call fills in the pointer. error is set
			// whether ret came back true or false.
			error = Runtime.GetNSObject<NSObject> (outErrorValue);
			return ret;
		}

		/// <summary>
		/// Forwards verifyRuntime and returns the native boolean result as is; nothing here checks
		/// or caches it.
		/// </summary>
		[Export ("verifyRuntime")]
		public virtual bool VerifyRuntime ()
		{
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend (Handle, selVerifyRuntimeHandle);
			} else {
				return Messaging.bool_objc_msgSendSuper (SuperHandle, selVerifyRuntimeHandle);
			}
		}

		/// <summary>
		/// The getter wraps the returned pointer in an NSArray peer, yielding null when the native
		/// side returns nil. The setter refuses null, so nil cannot be assigned from managed code,
		/// and it passes the array's Handle straight through.
		/// </summary>
		public virtual NSArray Aliases {
			[Export ("aliases")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSend (Handle, selAliasesHandle));
				} else {
					return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selAliasesHandle));
				}
			}
			[Export ("setAliases:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetAliases_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetAliases_Handle, value.Handle);
				}
			}
		}

		/// <summary>
		/// Read-only, since only the getter is bound. It sends a different selector from
		/// IsAvailable and reports no error object.
		/// </summary>
		public virtual bool Available {
			[Export ("available")]
			get {
				if (IsDirectBinding) {
					return Messaging.bool_objc_msgSend (Handle, selAvailableHandle);
				} else {
					return Messaging.bool_objc_msgSendSuper (SuperHandle, selAvailableHandle);
				}
			}
		}

		/// <summary>
		/// The string properties follow one pattern. The getter converts the returned NSString with
		/// NSString.FromHandle, giving null for nil. The setter builds a temporary native NSString
		/// from the managed text for the duration of the send.
		/// </summary>
		public virtual string BuildVersionString {
			[Export ("buildVersionString")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selBuildVersionStringHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selBuildVersionStringHandle));
				}
			}
			[Export ("setBuildVersionString:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				// CreateNative makes a native string whose pointer is the message argument; this
				// setter is responsible for releasing it.
				var arg0 = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetBuildVersionString_Handle, arg0);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetBuildVersionString_Handle, arg0);
				}
				// Balances CreateNative once the send has returned, so this code holds no
				// reference to the temporary string after the call.
				NSString.ReleaseNative (arg0);
			}
		}

		/// <summary>
		/// Same object pattern as Aliases, returning an NSBundle peer or null, with null rejected
		/// by the setter.
		/// </summary>
		public virtual NSBundle Bundle {
			[Export ("bundle")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSBundle> (Messaging.IntPtr_objc_msgSend (Handle, selBundleHandle));
				} else {
					return Runtime.GetNSObject<NSBundle> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selBundleHandle));
				}
			}
			[Export ("setBundle:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetBundle_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetBundle_Handle, value.Handle);
				}
			}
		}

		/// <summary>
		/// The managed name drops the underscore of the native selector environment_extra. The
		/// getter returns an NSDictionary peer, or null for nil.
		/// </summary>
		public virtual NSDictionary EnvironmentExtra {
			[Export ("environment_extra")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (Handle, selEnvironment_extraHandle));
				} else {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selEnvironment_extraHandle));
				}
			}
			[Export ("setEnvironment_extra:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetEnvironment_extra_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetEnvironment_extra_Handle, value.Handle);
				}
			}
		}

		/// <summary>
		/// Identifier, Name, PlatformPath, Root, BuildVersionString and VersionString all share the
		/// conversion and release steps shown for BuildVersionString.
		/// </summary>
		public virtual string Identifier {
			[Export ("identifier")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selIdentifierHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selIdentifierHandle));
				}
			}
			[Export ("setIdentifier:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0 = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetIdentifier_Handle, arg0);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetIdentifier_Handle, arg0);
				}
				NSString.ReleaseNative (arg0);
			}
		}

		/// <summary>
		/// 32-bit unsigned values go through the UInt32 variants of the send helpers. There is no
		/// null check, since uint cannot be null, and no range check in either direction.
		/// </summary>
		public virtual uint MaxHostVersion {
			[Export ("maxHostVersion")]
			get {
				if (IsDirectBinding) {
					return Messaging.UInt32_objc_msgSend (Handle, selMaxHostVersionHandle);
				} else {
					return Messaging.UInt32_objc_msgSendSuper (SuperHandle, selMaxHostVersionHandle);
				}
			}
			[Export ("setMaxHostVersion:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_UInt32 (Handle, selSetMaxHostVersion_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_UInt32 (SuperHandle, selSetMaxHostVersion_Handle, value);
				}
			}
		}

		/// <summary>
		/// Same shape as MaxHostVersion; nothing here compares the two bounds with each other.
		/// </summary>
		public virtual uint MinHostVersion {
			[Export ("minHostVersion")]
			get {
				if (IsDirectBinding) {
					return Messaging.UInt32_objc_msgSend (Handle, selMinHostVersionHandle);
				} else {
					return Messaging.UInt32_objc_msgSendSuper (SuperHandle, selMinHostVersionHandle);
				}
			}
			[Export ("setMinHostVersion:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_UInt32 (Handle, selSetMinHostVersion_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_UInt32 (SuperHandle, selSetMinHostVersion_Handle, value);
				}
			}
		}

		public virtual string Name {
			[Export ("name")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selNameHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selNameHandle));
				}
			}
			[Export ("setName:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0 = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetName_Handle, arg0);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetName_Handle, arg0);
				}
				NSString.ReleaseNative (arg0);
			}
		}

		/// <summary>
		/// Dump reads this getter only under the version check just ahead of its
		/// RequiredHostServices line. Other callers can still read or set it at any time.
		/// </summary>
		public virtual string PlatformPath {
			[Export ("platformPath")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selPlatformPathHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selPlatformPathHandle));
				}
			}
			[Export ("setPlatformPath:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0 = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetPlatformPath_Handle, arg0);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetPlatformPath_Handle, arg0);
				}
				NSString.ReleaseNative (arg0);
			}
		}

		/// <summary>
		/// Dictionary-valued. The getter returns an NSDictionary peer or null, and the setter
		/// rejects null and passes the dictionary's Handle.
		/// </summary>
		public virtual NSDictionary RequiredHostServices {
			[Export ("requiredHostServices")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (Handle, selRequiredHostServicesHandle));
				} else {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selRequiredHostServicesHandle));
				}
			}
			[Export ("setRequiredHostServices:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetRequiredHostServices_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetRequiredHostServices_Handle, value.Handle);
				}
			}
		}

		public virtual string Root {
			[Export ("root")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selRootHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selRootHandle));
				}
			}
			[Export ("setRoot:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0 = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetRoot_Handle, arg0);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetRoot_Handle, arg0);
				}
				NSString.ReleaseNative (arg0);
			}
		}

		/// <summary>
		/// Same dictionary pattern as RequiredHostServices; Dump prints it under the
		/// SupportedFeatures label.
		/// </summary>
		public virtual NSDictionary SupportedFeatures {
			[Export ("supportedFeatures")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (Handle, selSupportedFeaturesHandle));
				} else {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selSupportedFeaturesHandle));
				}
			}
			[Export ("setSupportedFeatures:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetSupportedFeatures_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetSupportedFeatures_Handle, value.Handle);
				}
			}
		}

		/// <summary>
		/// Same dictionary pattern as SupportedFeatures, for the selector
		/// supportedFeaturesConditionalOnDeviceType and its setter.
		/// </summary>
		public virtual NSDictionary SupportedFeaturesConditionalOnDeviceType {
			[Export ("supportedFeaturesConditionalOnDeviceType")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (Handle, selSupportedFeaturesConditionalOnDeviceTypeHandle));
				} else {
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selSupportedFeaturesConditionalOnDeviceTypeHandle));
				}
			}
			[Export ("setSupportedFeaturesConditionalOnDeviceType:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetSupportedFeaturesConditionalOnDeviceType_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetSupportedFeaturesConditionalOnDeviceType_Handle, value.Handle);
				}
			}
		}

		/// <summary>
		/// The managed name ends in upper-case IDS while the selector is supportedProductFamilyIDs.
		/// The Export attributes and the selector handles carry the native spelling, so renaming
		/// the property does not change what is sent.
		/// </summary>
		public virtual NSArray SupportedProductFamilyIDS {
			[Export ("supportedProductFamilyIDs")]
			get {
				if (IsDirectBinding) {
					return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSend (Handle, selSupportedProductFamilyIDsHandle));
				} else {
					return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selSupportedProductFamilyIDsHandle));
				}
			}
			[Export ("setSupportedProductFamilyIDs:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetSupportedProductFamilyIDs_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetSupportedProductFamilyIDs_Handle, value.Handle);
				}
			}
		}

		/// <summary>
		/// Static, so there is no instance and no IsDirectBinding choice; the message goes to the
		/// class handle with plain objc_msgSend.
		/// </summary>
		public static SimRuntime[] SupportedRuntimes {
			[Export ("supportedRuntimes")]
			get {
				// ArrayFromHandle turns the returned NSArray into a SimRuntime[] with a managed
				// peer for each element.
				return NSArray.ArrayFromHandle<SimRuntime>(Messaging.IntPtr_objc_msgSend (class_ptr, selSupportedRuntimesHandle));
			}
		}

		/// <summary>
		/// Numeric native version, separate from OSVersion, which is derived from the text in
		/// VersionString.
		/// </summary>
		public virtual uint Version {
			[Export ("version")]
			get {
				if (IsDirectBinding) {
					return Messaging.UInt32_objc_msgSend (Handle, selVersionHandle);
				} else {
					return Messaging.UInt32_objc_msgSendSuper (SuperHandle, selVersionHandle);
				}
			}
			[Export ("setVersion:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_UInt32 (Handle, selSetVersion_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_UInt32 (SuperHandle, selSetVersion_Handle, value);
				}
			}
		}

		/// <summary>
		/// OSVersion parses this value, so its format decides whether OSVersion returns a value or
		/// throws.
		/// </summary>
		public virtual string VersionString {
			[Export ("versionString")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selVersionStringHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selVersionStringHandle));
				}
			}
			[Export ("setVersionString:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0 = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetVersionString_Handle, arg0);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetVersionString_Handle, arg0);
				}
				NSString.ReleaseNative (arg0);
			}
		}
	}
}
