using System;

namespace Xamarin.Launcher {
	// An error or a warning with an ML code, as ErrorHelper creates and shows it.
	public class LauncherException : Exception {
		/// <summary>
		/// With no args the message is used as is, so its braces need no escaping.
		/// </summary>
		public LauncherException (int code, bool error, Exception innerException, string message, params object [] args)
			: base (args == null || args.Length == 0 ? message : string.Format (message, args), innerException)
		{
			Code = code;
			Error = error;
		}

		public int Code { get; }
		public bool Error { get; }
	}
}
