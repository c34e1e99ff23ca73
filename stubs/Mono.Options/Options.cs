// Stand-in for Mono.Options' OptionSet (the published package is the product maker's), written
// from what main.cs calls. Prototypes are "a|b|c" with a suffix "=" for a required value or ":"
// for an optional one; arguments are "-name" or "--name", with "=value" (a required value may
// also be the next argument). Arguments that are no option are returned by Parse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mono.Options {
	public class OptionException : Exception {
		public OptionException (string message) : base (message)
		{
		}
	}

	public class OptionSet : IEnumerable {
		class Option {
			public string [] Names;
			public char Type; // '\0' none, '=' required, ':' optional
			public string Description;
			public Action<string> Action;
			public bool Hidden;
		}

		readonly List<Option> options = new List<Option> ();

		public OptionSet Add (string prototype, Action<string> action)
		{
			return Add (prototype, null, action, false);
		}

		public OptionSet Add (string prototype, string description, Action<string> action)
		{
			return Add (prototype, description, action, false);
		}

		public OptionSet Add (string prototype, string description, Action<string> action, bool hidden)
		{
			var type = prototype [prototype.Length - 1];
			if (type == '=' || type == ':')
				prototype = prototype.Substring (0, prototype.Length - 1);
			else
				type = '\0';
			options.Add (new Option { Names = prototype.Split ('|'), Type = type, Description = description, Action = action, Hidden = hidden });
			return this;
		}

		public List<string> Parse (IEnumerable<string> arguments)
		{
			var extra = new List<string> ();
			var args = arguments.ToList ();
			for (int i = 0; i < args.Count; i++) {
				var arg = args [i];
				var name = arg.StartsWith ("--", StringComparison.Ordinal) ? arg.Substring (2) : arg.StartsWith ("-", StringComparison.Ordinal) ? arg.Substring (1) : null;
				string value = null;
				var eq = name?.IndexOf ('=') ?? -1;
				if (eq >= 0) {
					value = name.Substring (eq + 1);
					name = name.Substring (0, eq);
				}
				var option = name == null ? null : options.FirstOrDefault (v => v.Names.Contains (name));
				if (option == null) {
					extra.Add (arg);
					continue;
				}
				switch (option.Type) {
				case '=':
					if (value == null) {
						if (i + 1 >= args.Count)
							throw new OptionException ($"Missing required value for option '{arg}'.");
						value = args [++i];
					}
					break;
				case '\0':
					if (value != null)
						throw new OptionException ($"The option '{name}' does not take a value.");
					value = name;
					break;
				}
				option.Action (value);
			}
			return extra;
		}

		public void WriteOptionDescriptions (TextWriter o)
		{
			foreach (var option in options.Where (v => !v.Hidden)) {
				var names = string.Join (", ", option.Names.Select (v => (v.Length == 1 ? "-" : "--") + v));
				if (option.Type == '=')
					names += "=VALUE";
				else if (option.Type == ':')
					names += "[=VALUE]";
				o.WriteLine ("  {0,-28} {1}", names, option.Description);
			}
		}

		IEnumerator IEnumerable.GetEnumerator () => options.GetEnumerator ();
	}
}
