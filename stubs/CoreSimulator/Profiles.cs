// Stand-in for CoreSimulator.framework (Xcode's simulator service, macOS only): the simulator
// runtimes and device types, read from the profiles of the Xcode in DEVELOPER_DIR
// (Platforms/*.platform/Library/Developer/CoreSimulator/Profiles/{Runtimes,DeviceTypes}).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Foundation;

namespace CoreSimulator {
	static class Profiles {
		public static IEnumerable<string> Find (string kind, string extension)
		{
			var platforms = Path.Combine (Environment.GetEnvironmentVariable ("DEVELOPER_DIR") ?? string.Empty, "Platforms");
			if (!Directory.Exists (platforms))
				return Enumerable.Empty<string> ();
			return Directory.GetDirectories (platforms, "*.platform")
				.Select (v => Path.Combine (v, "Library", "Developer", "CoreSimulator", "Profiles", kind))
				.Where (Directory.Exists)
				.SelectMany (v => Directory.GetDirectories (v, "*." + extension))
				.OrderBy (v => v, StringComparer.Ordinal);
		}

		public static NSDictionary Read (string path)
		{
			return NSDictionary.FromFile (path) ?? new NSDictionary ();
		}

		// "10.3.1" -> 0x0A0301
		public static uint ParseVersion (string version)
		{
			var parts = (version ?? "0").Split ('.').Select (v => uint.Parse (v)).Concat (new uint [] { 0, 0 }).ToArray ();
			return (parts [0] << 16) | (parts [1] << 8) | parts [2];
		}

		public static NSError Error (string description)
		{
			return new NSError ("com.apple.CoreSimulator.SimError", 1, description);
		}
	}

	[Register ("SimRuntime")]
	class SimRuntime : NSObject {
		readonly string path;
		readonly NSDictionary info;

		SimRuntime (string path)
		{
			this.path = path;
			info = Profiles.Read (Path.Combine (path, "Contents", "Info.plist"));
		}

		public static SimRuntime Find (string identifier) => All.FirstOrDefault (v => v.Identifier == identifier);

		static IEnumerable<SimRuntime> All => Profiles.Find ("Runtimes", "simruntime").Select (v => new SimRuntime (v));

		[Export ("supportedRuntimes")]
		static SimRuntime [] SupportedRuntimes => All.ToArray ();

		[Export ("identifier")]
		public string Identifier => info ["CFBundleIdentifier"]?.ToString ();

		[Export ("name")]
		public string Name => info ["CFBundleName"]?.ToString ();

		[Export ("versionString")]
		public string VersionString => info ["CFBundleShortVersionString"]?.ToString ();

		[Export ("version")]
		public uint Version => Profiles.ParseVersion (VersionString);

		[Export ("buildVersionString")]
		string BuildVersionString => info ["CFBundleVersion"]?.ToString ();

		[Export ("supportedProductFamilyIDs")]
		NSArray SupportedProductFamilyIDs => info ["supportedProductFamilyIDs"] as NSArray ?? new NSArray ();

		[Export ("root")]
		string Root => Path.Combine (path, "Contents", "Resources", "RuntimeRoot");

		/// <summary>
		/// Every runtime found here reports itself available, a fixed true, whereas CoreSimulator
		/// reports a runtime as unavailable when it cannot be used.
		/// </summary>
		[Export ("available")]
		bool Available => true;

		[Export ("aliases")]
		NSArray Aliases => new NSArray ();

		/// <summary>
		/// Always null in this stub, unlike CoreSimulator, whose runtime gives the NSBundle of its
		/// .simruntime folder.
		/// </summary>
		[Export ("bundle")]
		NSBundle Bundle => null;

		[Export ("environment_extra")]
		NSDictionary EnvironmentExtra => new NSDictionary ();

		[Export ("requiredHostServices")]
		NSDictionary RequiredHostServices => new NSDictionary ();

		[Export ("supportedFeatures")]
		NSDictionary SupportedFeatures => new NSDictionary ();

		[Export ("supportedFeaturesConditionalOnDeviceType")]
		NSDictionary SupportedFeaturesConditionalOnDeviceType => new NSDictionary ();

		[Export ("maxHostVersion")]
		uint MaxHostVersion => 0;

		[Export ("minHostVersion")]
		uint MinHostVersion => 0;

		public override string ToString () => $"SimRuntime: {Name} ({VersionString} - {BuildVersionString}) - {Identifier}";
	}

	[Register ("SimDeviceType")]
	class SimDeviceType : NSObject {
		readonly NSDictionary info;
		readonly NSDictionary profile;

		SimDeviceType (string path)
		{
			info = Profiles.Read (Path.Combine (path, "Contents", "Info.plist"));
			profile = Profiles.Read (Path.Combine (path, "Contents", "Resources", "profile.plist"));
		}

		public static SimDeviceType Find (string identifier) => All.FirstOrDefault (v => v.Identifier == identifier);

		static IEnumerable<SimDeviceType> All => Profiles.Find ("DeviceTypes", "simdevicetype").Select (v => new SimDeviceType (v));

		[Export ("supportedDeviceTypes")]
		static SimDeviceType [] SupportedDeviceTypes => All.ToArray ();

		[Export ("identifier")]
		public string Identifier => info ["CFBundleIdentifier"]?.ToString ();

		[Export ("name")]
		public string Name => info ["CFBundleName"]?.ToString ();

		[Export ("productFamilyID")]
		public int ProductFamilyId => (profile ["productFamilyID"] as NSNumber)?.Int32Value ?? 0;

		[Export ("productFamily")]
		string ProductFamily {
			get {
				switch (ProductFamilyId) {
				case 1: return "iPhone";
				case 2: return "iPad";
				case 3: return "Apple TV";
				case 4: return "Apple Watch";
				default: return "Unknown";
				}
			}
		}

		[Export ("minRuntimeVersion")]
		uint MinRuntimeVersion => Profiles.ParseVersion (profile ["minRuntimeVersion"]?.ToString ());

		[Export ("maxRuntimeVersion")]
		uint MaxRuntimeVersion => Profiles.ParseVersion (profile ["maxRuntimeVersion"]?.ToString () ?? "65535.255.255");

		[Export ("supportedArchs")]
		NSArray SupportedArchs => profile ["supportedArchs"] as NSArray ?? new NSArray ();

		public override string ToString () => $"SimDeviceType: {Name} ({Identifier})";
	}
}
