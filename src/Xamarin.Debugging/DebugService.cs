/*
 * Runs a debugserver session on a device over a secure service connection. The constructor opens
 * the service. StartSession sends the launch packet and then checks that the launch succeeded;
 * Detach and Kill send their own packets, and Dispose invalidates the connection. Every exchange
 * goes through Request, which frames the packet with its checksum, reads one reply packet byte by
 * byte and acknowledges it. Expect adds a check of the reply text.
 */
using System;
using System.Linq;
using System.Text;

using Xamarin.Hosting;

namespace Xamarin.Debugging {
	// Talks to debugserver on a device (the com.apple.debugserver service) in its remote protocol:
	// packets are $<data>#<checksum>, each one acknowledged with '+'.
	public class DebugService : IDisposable {
		readonly IntPtr service;

		public DebugService (RealDevice device)
		{
			service = device.SecureStartService ("com.apple.debugserver");
		}

		// Launches the app (args [0]) with the arguments, stopped until the debugger detaches.
		public void StartSession (string [] args)
		{
			var packet = "A" + string.Join (",", args.Select ((arg, index) => {
				var hex = Convert.ToHexString (Encoding.UTF8.GetBytes (arg));
				// Each argument is sent as its UTF-8 bytes in hex, in the form hex length, index,
				// hex. For example "ab" at index 0 becomes "4,0,6162".
				return $"{hex.Length},{index},{hex}";
			}));
			Expect (packet, "OK");
			Expect ("qLaunchSuccess", "OK");
		}

		public void Detach ()
		{
			Expect ("D", "OK");
		}

		public void Kill (int pid)
		{
			// The pid is formatted in hex, so pid 255 is sent as "ff". Neither reply is checked.
			Request ($"vAttach;{pid:x}");
			Request ("k");
		}

		public void Dispose ()
		{
			MobileDevice.AMDServiceConnectionInvalidate (service);
		}

		void Expect (string packet, string expected)
		{
			var response = Request (packet);
			if (response != expected)
				throw new Exception ($"debugserver answered '{response}' to '{packet.Split (',') [0]}'.");
		}

		string Request (string data)
		{
			// The checksum is the sum of the character codes modulo 256, written as two lowercase
			// hex digits. For "D" (code 68) the packet is "$D#44".
			var packet = Encoding.ASCII.GetBytes ($"${data}#{data.Sum (v => v) & 0xff:x2}");
			MobileDevice.AMDServiceConnectionSend (service, packet, packet.Length);
			var response = new StringBuilder ();
			var buffer = new byte [1];
			var state = 0; // 0: before '$', 1: data, 2 and 3: checksum
			// Bytes before '$' are skipped, such as the peer's '+' acknowledgement. The loop stops
			// after the two checksum characters, or when a receive returns anything other than one
			// byte.
			while (state < 4 && MobileDevice.AMDServiceConnectionReceive (service, buffer, 1) == 1) {
				var c = (char) buffer [0];
				if (state == 0)
					state = c == '$' ? 1 : 0;
				else if (state == 1 && c != '#')
					response.Append (c);
				else
					state++;
			}
			MobileDevice.AMDServiceConnectionSend (service, new [] { (byte) '+' }, 1);
			return response.ToString ();
		}
	}
}
