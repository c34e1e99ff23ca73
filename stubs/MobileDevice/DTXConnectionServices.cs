// Stand-in for Xcode's DTXConnectionServices and the instruments server of a device or a
// simulator (macOS and devices only). A connection's channels answer the messages mlaunch sends:
//  com.apple.instruments.server.services.processcontrol:
//   launchSuspendedProcessWithDevicePath:bundleIdentifier:environment:arguments:options: -> pid
//   killPid:, observeExtensionWithBundleIdentifier:options:,
//   launchTodayViewForExtensionsOfApplication: (runs the observed extensions of the app)
//  com.apple.instruments.server.services.watchprocesscontrol (runs on the paired watch):
//   launchWatchAppWithBundleIdentifier:options: -> pid, killWatchAppWithBundleIdentifier:
// The apps run as processes of this machine (AppProcess); their output goes to the target's
// default output (a simulator's log), or, on a device, to a file of the launch whose new lines
// are sent to the channel's message handler. The channel's message handler gets
// outputReceived:fromProcess:atTime: (output, pid, time), processLaunched: (pid) for an observed
// extension, and processExited: (pid); a notice's object is its selector, its orderedValues its
// arguments.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using CoreSimulator;
using Foundation;
using ObjCRuntime;

namespace DTXConnectionServices {
	// A device or a simulator, as its instruments server sees it.
	interface IInstrumentsHost {
		string Name { get; }
		string FindApplication (string bundleId);
		IInstrumentsHost PairedWatch { get; }
		// where the output of an app goes when the launch names no file; null: to the channel
		string DefaultOutput { get; }
	}

	// The mach ports that lookup:error: gives out for the instruments servers.
	static class Ports {
		static readonly List<IInstrumentsHost> hosts = new List<IInstrumentsHost> ();

		public static uint Add (IInstrumentsHost host)
		{
			lock (hosts) {
				hosts.Add (host);
				return (uint) (0x1000 + hosts.Count);
			}
		}

		public static IInstrumentsHost Get (uint port)
		{
			lock (hosts)
				return hosts [(int) port - 0x1001];
		}
	}

	[Register ("DTXMachTransport")]
	class DTXMachTransport : NSObject {
		[Export ("fileDescriptorHandshakeWithSendPort:")]
		static DTXFileDescriptorTransport Handshake (uint port) => new DTXFileDescriptorTransport { Host = Ports.Get (port) };
	}

	[Register ("DTXFileDescriptorTransport")]
	class DTXFileDescriptorTransport : NSObject {
		public IInstrumentsHost Host;
	}

	[Register ("DTXConnection")]
	class DTXConnection : NSObject {
		public IInstrumentsHost Host;

		[Export ("initWithTransport:")]
		DTXConnection Init (DTXFileDescriptorTransport transport)
		{
			Host = transport.Host;
			return this;
		}

		[Export ("resume")]
		void Resume ()
		{
		}

		[Export ("makeChannelWithIdentifier:")]
		DTXChannel MakeChannel (string identifier) => new DTXChannel (Host, identifier);
	}

	[Register ("DTXMessage")]
	class DTXMessage : NSObject {
		public string Selector;
		public NSObject [] Arguments;
		NSObject obj;
		NSError error;

		public DTXMessage (NSObject obj, NSError error, params NSObject [] arguments)
		{
			this.obj = obj;
			this.error = error;
			Arguments = arguments;
		}

		// (selector, object, ..., nil)
		[Export ("messageWithSelector:objectArguments:", IsVariadic = true)]
		static DTXMessage Create (object [] args)
		{
			var arguments = args.Skip (1).Select (v => (IntPtr) v).TakeWhile (v => v != IntPtr.Zero).Select (ObjCRuntime.Runtime.GetNSObject);
			return new DTXMessage (null, null, arguments.ToArray ()) { Selector = ObjCRuntime.Selector.GetName ((IntPtr) args [0]) };
		}

		[Export ("object")]
		NSObject Object => obj;

		[Export ("orderedValues")]
		NSArray OrderedValues => NSArray.FromNSObjects (Arguments);

		[Export ("error")]
		NSError Error => error;
	}

	[Register ("DTXChannel")]
	class DTXChannel : NSObject {
		// the extensions being observed, by bundle identifier: their channel and launch options
		static readonly Dictionary<string, (DTXChannel Channel, NSDictionary Options)> observed = new Dictionary<string, (DTXChannel, NSDictionary)> ();

		readonly IInstrumentsHost host;
		readonly string service;
		IntPtr handler;

		public DTXChannel (IInstrumentsHost host, string service)
		{
			this.host = host;
			this.service = service;
		}

		[Export ("setMessageHandler:")]
		void SetMessageHandler (IntPtr block) => handler = BlockLiteral.Copy (block);

		[Export ("sendControlAsync:replyHandler:")]
		void SendControlAsync (DTXMessage message, IntPtr replyHandler) => BlockLiteral.Invoke (replyHandler, Reply (message).Handle);

		DTXMessage Reply (DTXMessage message)
		{
			try {
				return new DTXMessage (Invoke (message.Selector, message.Arguments), null);
			} catch (Exception e) {
				return new DTXMessage (null, new NSError ("DTXMessage", 1, e.Message));
			}
		}

		NSObject Invoke (string selector, NSObject [] args)
		{
			switch (service + " " + selector) {
			case "com.apple.instruments.server.services.processcontrol launchSuspendedProcessWithDevicePath:bundleIdentifier:environment:arguments:options:":
				var launch_options = (NSDictionary) args [4];
				if ((launch_options ["KillExisting"] as NSNumber)?.BoolValue == true) {
					foreach (var running in AppProcess.Find (AppProcess.Executable (FindApplication (host, args [1].ToString ()))))
						AppProcess.kill (running, 9);
				}
				return Launch (host, args [1].ToString (), Options (launch_options, args [2], args [3]));
			case "com.apple.instruments.server.services.processcontrol killPid:":
				AppProcess.kill (((NSNumber) args [0]).Int32Value, 9);
				return null;
			case "com.apple.instruments.server.services.processcontrol observeExtensionWithBundleIdentifier:options:":
				lock (observed)
					observed [args [0].ToString ()] = (this, (NSDictionary) args [1]);
				return null;
			case "com.apple.instruments.server.services.processcontrol launchTodayViewForExtensionsOfApplication:":
				var app = FindApplication (host, args [0].ToString ());
				var launched = 0;
				foreach (var extension in Directory.GetDirectories (Path.Combine (app, "PlugIns"), "*.appex")) {
					var id = NSDictionary.FromFile (Path.Combine (extension, "Info.plist")) ["CFBundleIdentifier"].ToString ();
					lock (observed) {
						if (!observed.TryGetValue (id, out var observer))
							continue;
						var process = observer.Channel.Start (host, extension, observer.Options);
						observer.Channel.Notify ("processLaunched:", new NSNumber (process.Id));
						launched++;
					}
				}
				return new NSNumber (launched);
			case "com.apple.instruments.server.services.watchprocesscontrol launchWatchAppWithBundleIdentifier:options:":
				var options = (NSDictionary) args [1];
				var environment = new NSMutableDictionary ((NSDictionary) options ["environment"]);
				// what the watch app is launched for
				environment.Add ((NSString) "WATCHKIT_LAUNCH_MODE", options ["launchMode"]);
				if (options ["notificationPayload"] != null)
					environment.Add ((NSString) "WATCHKIT_NOTIFICATION_PAYLOAD", options ["notificationPayload"]);
				return Launch (Watch, args [0].ToString (), Options (options, environment, options ["arguments"]));
			case "com.apple.instruments.server.services.watchprocesscontrol killWatchAppWithBundleIdentifier:":
				var pids = AppProcess.Find (AppProcess.Executable (FindApplication (Watch, args [0].ToString ())));
				foreach (var pid in pids)
					AppProcess.kill (pid, 9);
				return new NSNumber (pids.Length);
			default:
				throw new InvalidOperationException ($"The service {service} does not answer {selector}");
			}
		}

		IInstrumentsHost Watch => host.PairedWatch ?? throw new InvalidOperationException ($"{host.Name} has no paired watch");

		static string FindApplication (IInstrumentsHost host, string bundleId)
		{
			return host.FindApplication (bundleId) ?? throw new InvalidOperationException ($"The application '{bundleId}' is not installed on {host.Name}");
		}

		static NSDictionary Options (NSDictionary options, NSObject environment, NSObject arguments)
		{
			var rv = new NSMutableDictionary (options);
			rv.Add ((NSString) "environment", environment);
			rv.Add ((NSString) "arguments", arguments);
			return rv;
		}

		NSNumber Launch (IInstrumentsHost target, string bundleId, NSDictionary options)
		{
			return new NSNumber (Start (target, FindApplication (target, bundleId), options).Id);
		}

		// Runs the app; its output that goes to no file, and its exit, are sent to the message handler.
		Process Start (IInstrumentsHost target, string app, NSDictionary options)
		{
			var output = target.DefaultOutput ?? Path.GetTempFileName ();
			var process = AppProcess.Start (AppProcess.Executable (app), options, output);
			var pid = new NSNumber (process.Id);
			Task.Run (() => {
				using (var reader = target.DefaultOutput == null ? new StreamReader (new FileStream (output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) : null) {
					string text;
					while (!process.WaitForExit (50) || (reader != null && !reader.EndOfStream)) {
						if (reader != null && (text = reader.ReadToEnd ()).Length > 0)
							Notify ("outputReceived:fromProcess:atTime:", new NSString (text), pid, new NSNumber (DateTime.UtcNow.Ticks));
					}
				}
				if (target.DefaultOutput == null)
					File.Delete (output);
				Notify ("processExited:", pid);
			});
			return process;
		}

		void Notify (string selector, params NSObject [] args)
		{
			if (handler != IntPtr.Zero)
				BlockLiteral.Invoke (handler, new DTXMessage (new NSString (selector), null, args).Handle);
		}
	}
}
