using System;

namespace Xamarin.Hosting {
	// The value of --device for the simulator commands. Version 1 is the name of a device type
	// ("iPhone 7"); version 2 is ":v2:" followed by "udid=..." or "runtime=...,devicetype=...".
	public class SimulatorSpec {
		public SimulatorSpec (string spec)
		{
			Specification = spec;
			if (spec == null || !spec.StartsWith (":v", StringComparison.Ordinal)) {
				Version = 1;
				DeviceName = spec;
				return;
			}
			// The search starts after ":v", so for ":v2:udid=X", end is 3 and the version text is
			// "2".
			var end = spec.IndexOf (':', 2);
			// A missing or non-numeric version gives 0.
			Version = end > 2 && int.TryParse (spec.Substring (2, end - 2), out var version) ? version : 0;
			// Only version 2 is parsed further; for any other version, Udid, Runtime and
			// DeviceType stay null.
			if (Version != 2)
				return;
			foreach (var part in spec.Substring (end + 1).Split (',')) {
				var eq = part.IndexOf ('=');
				// A part without '=' uses its whole text as the key, with an empty value. Unknown
				// keys are ignored, and a repeated key keeps its last value.
				var value = eq < 0 ? string.Empty : part.Substring (eq + 1);
				switch (eq < 0 ? part : part.Substring (0, eq)) {
				case "udid":
					Udid = value;
					break;
				case "runtime":
					Runtime = value;
					break;
				case "devicetype":
					DeviceType = value;
					break;
				}
			}
		}

		public string Specification { get; }
		public int Version { get; }
		public string Udid { get; }
		public string Runtime { get; }
		public string DeviceType { get; }
		public string DeviceName { get; }
		public string SDKVersion { get; set; }
	}
}
