/*
 * Builds a property-list XML list of a device's applications from its installation proxy.
 * GetApplicationList sends a Browse command and reads the replies one by one, until one arrives
 * whose Status is not BrowsingApplications. It copies selected fields of each app into a new plist
 * array in a memory stream. The service connection is invalidated even when reading fails.
 * GetApplicationListXml loads that stream into an XmlDocument. Send and Receive frame each message
 * with a four-byte big-endian length, and Read loops until all of it has arrived.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Xamarin.Hosting {
	// The applications of a device (from its installation proxy), as a property list of
	// dictionaries with their displayName, bundleIdentifier, executablePath and, for those that
	// run, their pid.
	public static class AppListService {
		public static Stream GetApplicationList (RealDevice device)
		{
			var service = device.SecureStartService ("com.apple.mobile.installation_proxy");
			try {
				Send (service, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Command</key><string>Browse</string></dict></plist>");
				var response = new XmlDocument ();
				var output = new MemoryStream ();
				using (var writer = XmlWriter.Create (output, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding (false) })) {
					writer.WriteStartElement ("plist");
					writer.WriteAttributeString ("version", "1.0");
					writer.WriteStartElement ("array");
					// the apps come in batches (Status = BrowsingApplications) until the last reply
					do {
						response.LoadXml (Receive (service));
						foreach (XmlNode app in response.SelectNodes ("/plist/dict/key[.='CurrentList']/following-sibling::array[1]/dict")) {
							writer.WriteStartElement ("dict");
							// The display name falls back to the bundle name, then to the
							// executable name. When all three are missing, Write leaves the key
							// out.
							Write (writer, "displayName", "string", Value (app, "CFBundleDisplayName") ?? Value (app, "CFBundleName") ?? Value (app, "CFBundleExecutable"));
							Write (writer, "bundleIdentifier", "string", Value (app, "CFBundleIdentifier"));
							Write (writer, "executablePath", "string", Path.Combine (Value (app, "Path"), Value (app, "CFBundleExecutable")));
							// pid is written only for apps whose reply carries one, because Write
							// skips null values.
							Write (writer, "pid", "integer", Value (app, "pid"));
							writer.WriteEndElement ();
						}
					} while (Value (response.SelectSingleNode ("/plist/dict"), "Status") == "BrowsingApplications");
					writer.WriteEndElement ();
					writer.WriteEndElement ();
				}
				// The writer has already been disposed, so its output is flushed. With default
				// settings the writer leaves the MemoryStream open; rewinding it lets the caller
				// read from the start.
				output.Position = 0;
				return output;
			} finally {
				MobileDevice.AMDServiceConnectionInvalidate (service);
			}
		}

		public static XmlDocument GetApplicationListXml (RealDevice device)
		{
			var doc = new XmlDocument ();
			doc.Load (GetApplicationList (device));
			return doc;
		}

		static string Value (XmlNode dict, string key)
		{
			// Returns the text of the element right after the matching key, so
			// <key>pid</key><integer>42</integer> gives "42". An absent key gives null.
			return dict.SelectSingleNode ($"key[.='{key}']/following-sibling::*[1]")?.InnerText;
		}

		static void Write (XmlWriter writer, string key, string type, string value)
		{
			if (value == null)
				return;
			writer.WriteElementString ("key", key);
			writer.WriteElementString (type, value);
		}

		// Property lists go over the service with their length first (32 bits, big endian).
		static void Send (IntPtr service, string plist)
		{
			var data = Encoding.UTF8.GetBytes (plist);
			var message = new byte [data.Length + 4];
			// Big-endian length prefix: a 300-byte body gives the bytes 00 00 01 2C.
			message [0] = (byte) (data.Length >> 24);
			message [1] = (byte) (data.Length >> 16);
			message [2] = (byte) (data.Length >> 8);
			message [3] = (byte) data.Length;
			data.CopyTo (message, 4);
			MobileDevice.AMDServiceConnectionSend (service, message, message.Length);
		}

		static string Receive (IntPtr service)
		{
			var length = Read (service, 4);
			// Rebuilds the length from the four prefix bytes in big-endian order, then reads
			// exactly that many bytes of UTF-8.
			return Encoding.UTF8.GetString (Read (service, (length [0] << 24) | (length [1] << 16) | (length [2] << 8) | length [3]));
		}

		static byte [] Read (IntPtr service, int length)
		{
			var data = new byte [length];
			var buffer = new byte [length];
			for (int read = 0; read < length;) {
				// Each receive asks only for the bytes still missing, into the start of buffer,
				// and the bytes are then copied to offset read. A result of zero or less raises
				// IOException instead of looping.
				var n = (int) MobileDevice.AMDServiceConnectionReceive (service, buffer, length - read);
				if (n <= 0)
					throw new IOException ("The installation proxy closed the connection.");
				Array.Copy (buffer, 0, data, read, n);
				read += n;
			}
			return data;
		}
	}
}
