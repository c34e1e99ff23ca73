/*
 * Holds the chosen Xcode's Developer directory and reads the Xcode version from version.plist in
 * its parent folder on first use, caching it, so later directory changes don't alter it.
 */
using System;
using System.IO;

using Foundation;

namespace Xamarin.Hosting {
	// The Xcode that Services.Initialize was given (its Contents/Developer directory).
	public static class XcodeLocator {
		static Version xcode_version;

		public static string DeveloperDirectory { get; internal set; }

		public static Version XcodeVersion {
			get {
				if (xcode_version == null) {
					var plist = NSDictionary.FromFile (Path.Combine (Path.GetDirectoryName (DeveloperDirectory), "version.plist"));
					xcode_version = new Version (plist ["CFBundleShortVersionString"].ToString ());
				}
				return xcode_version;
			}
		}
	}
}
