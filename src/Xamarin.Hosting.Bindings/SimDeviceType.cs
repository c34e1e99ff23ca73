/*
 * Exposes a native Objective-C class registered as "SimDeviceType" to C# as an NSObject subclass
 * whose properties each send one selector through objc_msgSend. Instance accessors choose between
 * sending to Handle and sending to SuperHandle, based on the IsDirectBinding flag that every
 * constructor sets. Static catalog properties send to the class handle, which is resolved once
 * into class_ptr. No other state is cached, so every read goes to the native object. A few members
 * are computed in managed code: SupportedArchitectures maps numeric CPU types to names,
 * Supports64Bits searches that list, SupportedDeviceTypesByName converts the native by-name
 * dictionary, and Dump prints all of it to the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ObjCRuntime;
using Foundation;
using CoreGraphics;
using CoreSimulator;

using Xamarin.MacDev;

namespace Xamarin.Hosting.Bindings {

	// @interface SimDeviceType : NSObject <Dumpable>
	[Register("SimDeviceType", true)]
	public class SimDeviceType : NSObject, IDumpable
	{
		/// <summary>
		/// The native class handle is looked up by its registered name once, when the type is
		/// initialized. ClassHandle returns it, and every static property sends its selector to it
		/// rather than to an instance.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("SimDeviceType");

		/// <summary>
		/// Reads _SupportedDeviceTypesByName again on each access and converts it with
		/// ToStringDictionary, so each call builds a new Dictionary. Changes made to that
		/// Dictionary do not reach the native catalog.
		/// </summary>
		public static Dictionary<string, SimDeviceType> SupportedDeviceTypesByName {
			get {
				return _SupportedDeviceTypesByName.ToStringDictionary<SimDeviceType> ();
			}
		}

		/// <summary>
		/// Translates the numeric CPU types from SupportedArch into architecture names, keeping
		/// their order. The native array is fetched again on every access. Worked example: numbers
		/// [7, 0x01000007, 99] yield ["i386", "x86_64", "unknown: 99"]. Unknown values are kept as
		/// text rather than dropped, so the result always has one entry per number.
		/// </summary>
		public string [] SupportedArchitectures {
			get {
				var archs = SupportedArch;
				// archs.Count() is the LINQ count over the managed array and equals its Length, so
				// rv has exactly one slot per entry.
				var rv = new string [archs.Count ()];
				for (int i = 0; i < rv.Length; i++) {
					var arch = archs [i];
					// Int32Value reads each NSNumber as a signed 32-bit integer. 0x01000007 is the
					// x86 type 7 with the Mach-O 64-bit ABI flag 0x01000000 set.
					switch (arch.Int32Value) {
					case 7: // CPU_TYPE_X86
						rv [i] = "i386";
						break;
					case 0x01000007: // CPU_TYPE_X86_64
						rv [i] = "x86_64";
						break;
					default:
						// Unmapped types are written as "unknown: " followed by the decimal value,
						// so 99 gives "unknown: 99".
						rv [i] = string.Format ("unknown: {0}", arch.Int32Value);
						break;
					}
				}
				return rv;
			}
		}

		/// <summary>
		/// True only when the mapped name list contains "x86_64", so it is false for an empty list.
		/// Each read rebuilds SupportedArchitectures and therefore queries the native array again.
		/// </summary>
		public bool Supports64Bits {
			get {
				return Array.IndexOf (SupportedArchitectures, "x86_64") >= 0;
			}
		}

		/// <summary>
		/// Writes the properties to standard output, prefixing each line with indent.
		/// Collection-valued properties get a heading line and are then printed by their own Dump
		/// with the same indent. Environment instead uses an overload that takes a title and a
		/// numeric indent of indent.Length + 4. Every value is read live, so SupportedArchitectures
		/// is computed twice here: once directly and once through Supports64Bits.
		/// </summary>
		public void Dump (string indent)
		{
			Console.WriteLine (indent + "DeviceType.SupportedFeaturesConditionalOnRuntime:");
			SupportedFeaturesConditionalOnRuntime.Dump (indent);
			Console.WriteLine (indent + "DeviceType.Aliases:");
			Aliases.Dump (indent);
			Console.WriteLine (indent + "DeviceType.EnvironmentExtra:");
			EnvironmentExtra.Dump (indent);
			Console.WriteLine (indent + "DeviceType.ProductClass: {0}", ProductClass);
			Console.WriteLine (indent + "DeviceType.SpringBoardConfigName: {0}", SpringBoardConfigName);
			Console.WriteLine (indent + "DeviceType.MaxRuntimeVersion: {0}", MaxRuntimeVersion);
			Console.WriteLine (indent + "DeviceType.MinRuntimeVersion: {0}", MinRuntimeVersion);
			Console.WriteLine (indent + "DeviceType.Bundle: {0}", Bundle);
			Console.WriteLine (indent + "DeviceType.DeviceClass: {0}", DeviceClass.Name);
			Environment.Dump ("Environment", indent.Length + 4);
			Console.WriteLine (indent + "DeviceType.Capabilities:");
			Capabilities.Dump (indent);
			Console.WriteLine (indent + "DeviceType.SupportedProductFamilyIDS:");
			SupportedProductFamilyIDS.Dump (indent);
			// The asterisked labels mark the two values computed in managed code from
			// SupportedArch rather than read from a native property.
			Console.WriteLine (indent + "DeviceType.SupportedArchitectures*: {0}", string.Join (", ", SupportedArchitectures));
			Console.WriteLine (indent + "DeviceType.Supports64bits*: {0}", Supports64Bits);
			Console.WriteLine (indent + "DeviceType.ModelIdentifier: {0}", ModelIdentifier);
			Console.WriteLine (indent + "DeviceType.Identifier: {0}", Identifier);
			Console.WriteLine (indent + "DeviceType.Name: {0}", Name);
			Console.WriteLine (indent + "DeviceType.ProductFamily: {0}", ProductFamily);
			Console.WriteLine (indent + "DeviceType.ProductFamilyId: {0}", ProductFamilyId);
			Console.WriteLine (indent + "DeviceType.MainScreenDPI: {0}", MainScreenDPI);
			Console.WriteLine (indent + "DeviceType.MainScreenSize: {0}", MainScreenSize);
			Console.WriteLine (indent + "DeviceType.MainScreenScale: {0}", MainScreenScale);
		}

		/// <summary>
		/// Reports the class handle held in class_ptr to the runtime.
		/// </summary>
		public override IntPtr ClassHandle {
			get {
				return class_ptr;
			}
		}

		/// <summary>
		/// Creates a new native instance. The NSObjectFlag.Empty base constructor does not run
		/// init, so this constructor sends init itself and InitializeHandle adopts the handle it
		/// returns.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public SimDeviceType () : base (NSObjectFlag.Empty)
		{
			// True only when the object's runtime type is declared in the same assembly as
			// Messaging. A subclass from another assembly sends through objc_msgSendSuper, so the
			// native implementation runs instead of the call being dispatched back into a managed
			// override of the same exported selector.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding)
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			else
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
		}

		/// <summary>
		/// For subclasses that handle initialization themselves: it records IsDirectBinding and
		/// leaves sending init to the caller.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected SimDeviceType (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps an existing native object by its handle without sending init, for example a native
		/// SimDeviceType obtained elsewhere such as an element of SupportedDeviceTypes.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SimDeviceType (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		// @property (copy, nonatomic) NSArray * aliases;
		[Export ("aliases", ArgumentSemantic.Copy)]
		public virtual NSArray Aliases {
			// Instance getters follow this shape: with a direct binding the selector goes to
			// Handle, otherwise to SuperHandle. The returned handle is wrapped by
			// Runtime.GetNSObject, and nothing is cached, so each read crosses to native code.
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("aliases")));
				return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("aliases")));
			}
			[Export ("setAliases:", ArgumentSemantic.Copy)]
			set {
				// Object-valued setters send the handle taken from value through GetNonNullHandle.
				// Nothing is stored on the managed side, so the next read returns whatever the
				// native object now holds.
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setAliases:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setAliases:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSBundle * bundle;
		[Export ("bundle", ArgumentSemantic.Copy)]
		public virtual NSBundle Bundle {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSBundle> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("bundle")));
				return Runtime.GetNSObject<NSBundle> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("bundle")));
			}
			[Export ("setBundle:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setBundle:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setBundle:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSDictionary * capabilities;
		[Export ("capabilities", ArgumentSemantic.Copy)]
		public virtual NSDictionary Capabilities {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("capabilities")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("capabilities")));
			}
			[Export ("setCapabilities:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setCapabilities:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setCapabilities:"), nativeObjectValue);
			}
		}

		// @property (assign, nonatomic) Class deviceClass;
		[Export ("deviceClass", ArgumentSemantic.Assign)]
		public virtual Class DeviceClass {
			// Class is not obtained through GetNSObject, so this getter wraps the raw pointer
			// itself and maps a zero handle to null instead of constructing a Class around zero.
			get {
				IntPtr rv;
				if (IsDirectBinding)
					rv = Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("deviceClass"));
				else
					rv = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("deviceClass"));
				return rv == IntPtr.Zero ? null : new Class (rv);
			}
			[Export ("setDeviceClass:", ArgumentSemantic.Assign)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setDeviceClass:"), value.Handle);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setDeviceClass:"), value.Handle);
			}
		}

		// @property (copy, nonatomic) NSDictionary * environment;
		[Export ("environment", ArgumentSemantic.Copy)]
		public virtual NSDictionary Environment {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("environment")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("environment")));
			}
			[Export ("setEnvironment:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setEnvironment:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setEnvironment:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSDictionary * environment_extra;
		[Export ("environment_extra", ArgumentSemantic.Copy)]
		public virtual NSDictionary EnvironmentExtra {
			// Exported under the snake_case selectors environment_extra and setEnvironment_extra:.
			// Only these strings reach the native side, so they must stay exact even though the
			// managed name differs.
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("environment_extra")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("environment_extra")));
			}
			[Export ("setEnvironment_extra:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setEnvironment_extra:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setEnvironment_extra:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSString * identifier;
		[Export ("identifier", ArgumentSemantic.Copy)]
		public virtual string Identifier {
			// NSString.FromHandle converts the returned native string handle into a managed
			// string.
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("identifier")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("identifier")));
			}
			[Export ("setIdentifier:", ArgumentSemantic.Copy)]
			set {
				// String setters reject null explicitly with ArgumentNullException before any
				// native work, so no native string is created for a null value.
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				// CreateNative allocates a temporary native string owned by this setter. It is
				// released right after the send, and without ReleaseNative each assignment would
				// leak one native string.
				var nativeObjectValue = NSString.CreateNative (value);
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setIdentifier:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setIdentifier:"), nativeObjectValue);
				// The release comes after the send in both branches. Releasing earlier would hand
				// the selector a string that had already been released.
				NSString.ReleaseNative (nativeObjectValue);
			}
		}

		// @property (assign, nonatomic) CGSize mainScreenDPI;
		[Export ("mainScreenDPI", ArgumentSemantic.Assign)]
		public virtual CGSize MainScreenDPI {
			// Struct-valued properties pass the CGSize by value through CGSize-specific send entry
			// points in both directions, so no handle or ownership is involved.
			get {
				if (IsDirectBinding)
					return Messaging.CGSize_objc_msgSend (this.Handle, Selector.GetHandle ("mainScreenDPI"));
				return Messaging.CGSize_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("mainScreenDPI"));
			}
			[Export ("setMainScreenDPI:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_CGSize (this.Handle, Selector.GetHandle ("setMainScreenDPI:"), value);
				else
					Messaging.void_objc_msgSendSuper_CGSize (this.SuperHandle, Selector.GetHandle ("setMainScreenDPI:"), value);
			}
		}

		// @property (assign, nonatomic) float mainScreenScale;
		[Export ("mainScreenScale", ArgumentSemantic.Assign)]
		public virtual float MainScreenScale {
			// Declared natively as float, so it crosses as a 32-bit float through the
			// float-specific send entry points.
			get {
				if (IsDirectBinding)
					return Messaging.float_objc_msgSend (this.Handle, Selector.GetHandle ("mainScreenScale"));
				return Messaging.float_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("mainScreenScale"));
			}
			[Export ("setMainScreenScale:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_float (this.Handle, Selector.GetHandle ("setMainScreenScale:"), value);
				else
					Messaging.void_objc_msgSendSuper_float (this.SuperHandle, Selector.GetHandle ("setMainScreenScale:"), value);
			}
		}

		// @property (assign, nonatomic) CGSize mainScreenSize;
		[Export ("mainScreenSize", ArgumentSemantic.Assign)]
		public virtual CGSize MainScreenSize {
			get {
				if (IsDirectBinding)
					return Messaging.CGSize_objc_msgSend (this.Handle, Selector.GetHandle ("mainScreenSize"));
				return Messaging.CGSize_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("mainScreenSize"));
			}
			[Export ("setMainScreenSize:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_CGSize (this.Handle, Selector.GetHandle ("setMainScreenSize:"), value);
				else
					Messaging.void_objc_msgSendSuper_CGSize (this.SuperHandle, Selector.GetHandle ("setMainScreenSize:"), value);
			}
		}

		// @property (assign, nonatomic) unsigned int maxRuntimeVersion;
		[Export ("maxRuntimeVersion", ArgumentSemantic.Assign)]
		public virtual uint MaxRuntimeVersion {
			// Read as an unsigned 32-bit integer and returned unchanged. Dump prints the raw
			// number, and no conversion to a version string happens here.
			get {
				if (IsDirectBinding)
					return Messaging.UInt32_objc_msgSend (this.Handle, Selector.GetHandle ("maxRuntimeVersion"));
				return Messaging.UInt32_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("maxRuntimeVersion"));
			}
			[Export ("setMaxRuntimeVersion:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_UInt32 (this.Handle, Selector.GetHandle ("setMaxRuntimeVersion:"), value);
				else
					Messaging.void_objc_msgSendSuper_UInt32 (this.SuperHandle, Selector.GetHandle ("setMaxRuntimeVersion:"), value);
			}
		}

		// @property (assign, nonatomic) unsigned int minRuntimeVersion;
		[Export ("minRuntimeVersion", ArgumentSemantic.Assign)]
		public virtual uint MinRuntimeVersion {
			get {
				if (IsDirectBinding)
					return Messaging.UInt32_objc_msgSend (this.Handle, Selector.GetHandle ("minRuntimeVersion"));
				return Messaging.UInt32_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("minRuntimeVersion"));
			}
			[Export ("setMinRuntimeVersion:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_UInt32 (this.Handle, Selector.GetHandle ("setMinRuntimeVersion:"), value);
				else
					Messaging.void_objc_msgSendSuper_UInt32 (this.SuperHandle, Selector.GetHandle ("setMinRuntimeVersion:"), value);
			}
		}

		// @property (copy, nonatomic) NSString * modelIdentifier;
		[Export ("modelIdentifier", ArgumentSemantic.Copy)]
		public virtual string ModelIdentifier {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("modelIdentifier")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("modelIdentifier")));
			}
			[Export ("setModelIdentifier:", ArgumentSemantic.Copy)]
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				var nativeObjectValue = NSString.CreateNative (value);
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setModelIdentifier:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setModelIdentifier:"), nativeObjectValue);
				NSString.ReleaseNative (nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSString * name;
		[Export ("name", ArgumentSemantic.Copy)]
		public virtual string Name {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("name")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("name")));
			}
			[Export ("setName:", ArgumentSemantic.Copy)]
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				var nativeObjectValue = NSString.CreateNative (value);
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setName:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setName:"), nativeObjectValue);
				NSString.ReleaseNative (nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSString * productClass;
		[Export ("productClass", ArgumentSemantic.Copy)]
		public virtual string ProductClass {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("productClass")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("productClass")));
			}
			[Export ("setProductClass:", ArgumentSemantic.Copy)]
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				var nativeObjectValue = NSString.CreateNative (value);
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setProductClass:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setProductClass:"), nativeObjectValue);
				NSString.ReleaseNative (nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSString * productFamily;
		[Export ("productFamily", ArgumentSemantic.Copy)]
		public virtual string ProductFamily {
			// Read-only here: unlike the other string properties, no setter is bound.
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("productFamily")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("productFamily")));
			}
		}

		// @property (copy, nonatomic) NSString * springBoardConfigName;
		[Export ("springBoardConfigName", ArgumentSemantic.Copy)]
		public virtual string SpringBoardConfigName {
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("springBoardConfigName")));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("springBoardConfigName")));
			}
			[Export ("setSpringBoardConfigName:", ArgumentSemantic.Copy)]
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				var nativeObjectValue = NSString.CreateNative (value);
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setSpringBoardConfigName:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setSpringBoardConfigName:"), nativeObjectValue);
				NSString.ReleaseNative (nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSArray * supportedArchs;
		[Export ("supportedArchs", ArgumentSemantic.Copy)]
		public virtual NSNumber [] SupportedArch {
			// ArrayFromHandle turns the native array into a managed NSNumber array.
			// SupportedArchitectures takes both its input and its length from this getter.
			get {
				if (IsDirectBinding)
					return NSArray.ArrayFromHandle<NSNumber> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("supportedArchs")));
				return NSArray.ArrayFromHandle<NSNumber> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("supportedArchs")));
			}
			[Export ("setSupportedArchs:", ArgumentSemantic.Copy)]
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				// Builds a temporary NSArray from the managed elements and sends its handle. The
				// wrapper is disposed only after the send completes, in either branch.
				var nativeObjectValue = NSArray.FromNSObjects<NSNumber> (value);
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setSupportedArchs:"), nativeObjectValue.Handle);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setSupportedArchs:"), nativeObjectValue.Handle);
				nativeObjectValue.Dispose ();
			}
		}

		// @property (copy, nonatomic) NSArray * supportedDeviceTypes;
		[Export ("supportedDeviceTypes", ArgumentSemantic.Copy)]
		public static SimDeviceType [] SupportedDeviceTypes {
			// Class-level catalog: the selector is sent to class_ptr with plain objc_msgSend, and
			// there is no IsDirectBinding branch because no instance is involved. Each read
			// returns a new managed array of wrappers.
			get {
				return NSArray.ArrayFromHandle<SimDeviceType> (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("supportedDeviceTypes")));
			}
			[Export ("setSupportedDeviceTypes:", ArgumentSemantic.Copy)]
			set {
				if (value == null)
					throw new ArgumentNullException (nameof (value));
				// As in the SupportedArch setter, a temporary NSArray is built, its handle is sent
				// to the class, and the wrapper is disposed after the call.
				var nativeObjectValue = NSArray.FromNSObjects<SimDeviceType> (value);
				Messaging.void_objc_msgSend_IntPtr (class_ptr, Selector.GetHandle ("setSupportedDeviceTypes:"), nativeObjectValue.Handle);
				nativeObjectValue.Dispose ();
			}
		}

		// @property (copy, nonatomic) NSDictionary * supportedDeviceTypesByAlias;
		[Export ("supportedDeviceTypesByAlias", ArgumentSemantic.Copy)]
		public static NSDictionary SupportedDeviceTypesByAlias {
			// Returned as an untyped NSDictionary, with whatever keys and values the native
			// catalog holds and no conversion applied.
			get {
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("supportedDeviceTypesByAlias")));
			}
			[Export ("setSupportedDeviceTypesByAlias:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				Messaging.void_objc_msgSend_IntPtr (class_ptr, Selector.GetHandle ("setSupportedDeviceTypesByAlias:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSDictionary * supportedDeviceTypesByIdentifier;
		[Export ("supportedDeviceTypesByIdentifier", ArgumentSemantic.Copy)]
		public static NSDictionary SupportedDeviceTypesByIdentifier {
			get {
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("supportedDeviceTypesByIdentifier")));
			}
			[Export ("setSupportedDeviceTypesByIdentifier:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				Messaging.void_objc_msgSend_IntPtr (class_ptr, Selector.GetHandle ("setSupportedDeviceTypesByIdentifier:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSDictionary * supportedDeviceTypesByName;
		[Export ("supportedDeviceTypesByName", ArgumentSemantic.Copy)]
		internal static NSDictionary _SupportedDeviceTypesByName {
			// Internal; the public SupportedDeviceTypesByName reads this getter and converts the
			// result into a managed Dictionary.
			get {
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("supportedDeviceTypesByName")));
			}
			[Export ("setSupportedDeviceTypesByName:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				Messaging.void_objc_msgSend_IntPtr (class_ptr, Selector.GetHandle ("setSupportedDeviceTypesByName:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSArray * supportedDevices;
		[Export ("supportedDevices", ArgumentSemantic.Copy)]
		public static NSArray SupportedDevices {
			// Both accessors target class_ptr, so assigning here changes the class-level value
			// rather than any instance's.
			get {
				return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSend (class_ptr, Selector.GetHandle ("supportedDevices")));
			}
			[Export ("setSupportedDevices:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				Messaging.void_objc_msgSend_IntPtr (class_ptr, Selector.GetHandle ("setSupportedDevices:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSDictionary * supportedFeatures;
		[Export ("supportedFeatures", ArgumentSemantic.Copy)]
		public virtual NSDictionary SupportedFeatures {
			// Dump does not print this property, unlike SupportedFeaturesConditionalOnRuntime;
			// otherwise it has the same dictionary getter and setter shape.
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("supportedFeatures")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("supportedFeatures")));
			}
			[Export ("setSupportedFeatures:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setSupportedFeatures:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setSupportedFeatures:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSDictionary * supportedFeaturesConditionalOnRuntime;
		[Export ("supportedFeaturesConditionalOnRuntime", ArgumentSemantic.Copy)]
		public virtual NSDictionary SupportedFeaturesConditionalOnRuntime {
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("supportedFeaturesConditionalOnRuntime")));
				return Runtime.GetNSObject<NSDictionary> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("supportedFeaturesConditionalOnRuntime")));
			}
			[Export ("setSupportedFeaturesConditionalOnRuntime:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setSupportedFeaturesConditionalOnRuntime:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setSupportedFeaturesConditionalOnRuntime:"), nativeObjectValue);
			}
		}

		// @property (copy, nonatomic) NSArray * supportedProductFamilyIDs;
		[Export ("supportedProductFamilyIDs", ArgumentSemantic.Copy)]
		public virtual NSArray SupportedProductFamilyIDS {
			// Exported as supportedProductFamilyIDs. The managed name's casing differs, but only
			// the selector string matters to the native side.
			get {
				if (IsDirectBinding)
					return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("supportedProductFamilyIDs")));
				return Runtime.GetNSObject<NSArray> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("supportedProductFamilyIDs")));
			}
			[Export ("setSupportedProductFamilyIDs:", ArgumentSemantic.Copy)]
			set {
				var nativeObjectValue = value.GetNonNullHandle (nameof (value));
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("setSupportedProductFamilyIDs:"), nativeObjectValue);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("setSupportedProductFamilyIDs:"), nativeObjectValue);
			}
		}

		// @property (readonly, assign, nonatomic) int productFamilyID;
		[Export ("productFamilyID", ArgumentSemantic.Assign)]
		public virtual AppleDeviceFamily ProductFamilyId {
			// Read-only: the native int is cast straight to AppleDeviceFamily, so a number with no
			// matching enum member comes through as that numeric value rather than failing.
			get {
				if (IsDirectBinding)
					return (AppleDeviceFamily) Messaging.int_objc_msgSend (this.Handle, Selector.GetHandle ("productFamilyID"));
				return (AppleDeviceFamily) Messaging.int_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("productFamilyID"));
			}
		}
	}
}
