using System;
using System.IO;
using System.Linq;

using Foundation;
using Xamarin.MacDev;

namespace Xamarin.Hosting {
	// The Info.plist values of an app bundle that the launcher reads.
	public class AppBundleInfo {
		readonly NSDictionary plist;

		public AppBundleInfo (NSDictionary plist)
		{
			// A null plist becomes an empty dictionary, so every property below reads null or
			// false instead of throwing.
			this.plist = plist ?? new NSDictionary ();
		}

		public string CFBundleIdentifier => plist ["CFBundleIdentifier"]?.ToString ();
		public string CFBundleExecutable => plist ["CFBundleExecutable"]?.ToString ();

		// A watchOS app: it runs on the watch family (UIDeviceFamily 4) or on a watch platform.
		public bool IsWatchOSApp {
			get {
				// A missing key, or a value that is not an array, counts as false. The platform
				// prefix test is ordinal and case-sensitive.
				if (plist ["UIDeviceFamily"] is NSArray families && NSArray.ArrayFromHandle<NSObject> (families.Handle).Any (v => v.ToString () == "4"))
					return true;
				return plist ["CFBundleSupportedPlatforms"] is NSArray platforms && NSArray.ArrayFromHandle<NSObject> (platforms.Handle).Any (v => v.ToString ().StartsWith ("Watch", StringComparison.Ordinal));
			}
		}

		/// <summary>
		/// An absent WKWatchKitApp, or one that is not a number, reads false.
		/// </summary>
		public bool IsWatchKitApp => (plist ["WKWatchKitApp"] as NSNumber)?.BoolValue == true;
	}

	public abstract class AppBundle {
		public string BundlePath { get; protected set; }
		public AppBundleInfo InfoPList { get; protected set; }
		public virtual string BundleIdentifier => InfoPList.CFBundleIdentifier;
		/// <summary>
		/// Needs CFBundleExecutable in the plist, because Path.Combine throws on a null part.
		/// </summary>
		public string ExecutablePath => Path.Combine (BundlePath, InfoPList.CFBundleExecutable);
		public virtual bool IsWatchOSApp => InfoPList.IsWatchOSApp;

		// The watchOS app inside an iOS app (its Watch/ folder).
		public AppBundle WatchOSAppBundle => FindApp (Path.Combine (BundlePath, "Watch"));

		// The WatchKit 1 app inside the WatchKit extension of an iOS app.
		public AppBundle WatchOS1AppBundle {
			get {
				var plugins = Path.Combine (BundlePath, "PlugIns");
				if (!Directory.Exists (plugins))
					return null;
				// Each *.appex is searched for its first *.app, and the first of those marked
				// WKWatchKitApp wins. If PlugIns is missing, the result is null.
				return Directory.GetDirectories (plugins, "*.appex").Select (FindApp).FirstOrDefault (v => v != null && v.InfoPList.IsWatchKitApp);
			}
		}

		// The iOS app that contains this (watch) app, or this app itself.
		public virtual AppBundle ContainerBundle {
			get {
				// Starts at the parent directory, so the bundle never matches itself. The nearest
				// enclosing *.app wins, e.g. A.app/Watch/W.app gives A.app. The walk stops when
				// GetDirectoryName returns null at the root.
				for (var dir = Path.GetDirectoryName (BundlePath); !string.IsNullOrEmpty (dir); dir = Path.GetDirectoryName (dir)) {
					if (dir.EndsWith (".app", StringComparison.Ordinal))
						return new PlistBasedAppBundle (dir);
				}
				return this;
			}
		}

		static AppBundle FindApp (string directory)
		{
			if (!Directory.Exists (directory))
				return null;
			// Only the first *.app in the directory is used.
			var app = Directory.GetDirectories (directory, "*.app").FirstOrDefault ();
			return app == null ? null : new PlistBasedAppBundle (app);
		}
	}

	public class PlistBasedAppBundle : AppBundle {
		public PlistBasedAppBundle (string path)
		{
			BundlePath = path;
			InfoPList = new AppBundleInfo (NSDictionary.FromFile (Path.Combine (path, "Info.plist")));
		}
	}

	// An installed app known only by its bundle identifier.
	public class IdBasedAppBundle : AppBundle {
		readonly string bundle_id;
		readonly AppleDeviceFamily family;

		public IdBasedAppBundle (string bundleId, AppleDeviceFamily family)
		{
			bundle_id = bundleId;
			this.family = family;
			// The empty plist leaves the identifier and executable null, which is why the members
			// below are overridden.
			InfoPList = new AppBundleInfo (null);
		}

		public override string BundleIdentifier => bundle_id;
		public override bool IsWatchOSApp => family == AppleDeviceFamily.Watch;
		public override AppBundle ContainerBundle => this;
	}
}
