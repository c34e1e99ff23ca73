/*
 * Wraps an app installed on a device so it can be launched, killed and given on-demand assets
 * through the device's primary instruments server. Launch opens a process-control channel and
 * hooks up its messages before it sends the launch request. It then blocks until the reply
 * arrives, raises Launched, and only after that lets output and exit reporting go ahead. Kill
 * reuses the channel and pid that Launch stored, so before a launch it sends nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Foundation;
using ObjCRuntime;
using Xamarin.Hosting.Bindings;
using Xamarin.Localization.Mlaunch;

namespace Xamarin.Hosting {
	// An app installed on a device, launched and killed through the device's instruments server.
	public class DeviceApplication {
		readonly RealDevice device;
		readonly DTDKApplication app;
		DTXChannel channel;
		int pid;

		internal DeviceApplication (RealDevice device, DTDKApplication app)
		{
			this.device = device;
			this.app = app;
		}

		public string BundleIdentifier => app.BundleIdentifier;

		public event EventHandler<LaunchedEventArgs> Launched;
		public event EventHandler Exited;

		public void Launch (string [] args, Dictionary<string, string> env, bool killExisting, bool waitForNativeDebugger, AppBundle bundle)
		{
			// Launch blocks the calling thread twice: once on the server lookup and once on the
			// reply to the launch request.
			channel = device.GetPrimaryInstrumentsServerAsync ().GetAwaiter ().GetResult ().CreateProcessControlChannel ();
			var ready = new TaskCompletionSource<bool> ();
			// The observer is attached before the request is sent so no channel message is missed.
			// The ready task holds exit handling until Launched has been raised below.
			Services.Observe (channel, null, () => Exited?.Invoke (this, EventArgs.Empty), ready.Task);
			var environment = Services.ToDictionary (env);
			var options = new NSMutableDictionary ();
			options.Add ((NSString) "StartSuspendedKey", NSNumber.FromBoolean (waitForNativeDebugger));
			options.Add ((NSString) "KillExisting", NSNumber.FromBoolean (killExisting));
			var message = DTXMessage.MessageWithSelector (new Selector ("launchSuspendedProcessWithDevicePath:bundleIdentifier:environment:arguments:options:"), app.ContainerPath, app.BundleIdentifier, environment, args ?? new string [0], options, IntPtr.Zero);
			var reply = channel.SendControlAsync (message).GetAwaiter ().GetResult ();
			if (reply.Error != null)
				throw new HostingException (22, MLResources.HE0022, app.BundleIdentifier, device.Name, reply.Error);
			// The reply object carries the new process id as a number; it is stored for Kill.
			pid = ((NSNumber) reply.Object).Int32Value;
			if (waitForNativeDebugger)
				Console.WriteLine ("The application is waiting for a native debugger to attach to the pid {0}.", pid);
			Launched?.Invoke (this, new LaunchedEventArgs (app.BundleIdentifier, pid));
			// Opening the gate last ensures subscribers see Launched before any Exited from the
			// channel.
			ready.SetResult (true);
		}

		public void Kill ()
		{
			// The null-conditional means nothing is sent before Launch has created a channel. The
			// send is not awaited.
			channel?.SendControlAsync (DTXMessage.MessageWithSelector (new Selector ("killPid:"), new NSNumber (pid), IntPtr.Zero));
		}

		// Serves the on-demand resources of the local app to the device.
		public async Task LaunchAssetsProviderAsync (string path)
		{
			var server = await device.GetPrimaryInstrumentsServerAsync ();
			var started = new TaskCompletionSource<bool> ();
			// The callback fires once the provider has started. TrySetResult keeps a repeated
			// callback from throwing.
			DTAssetProviderService.BeginProvidingAssetsForLocalApplication (new NSString (Path.GetFullPath (path)), server, () => started.TrySetResult (true));
			await started.Task;
		}
	}
}
