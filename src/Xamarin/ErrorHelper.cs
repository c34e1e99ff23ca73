/*
 * Builds numbered LauncherExceptions and reports them on standard error. The Create methods only
 * construct; Warning prints at once through Show, Error throws, and Show flattens nested
 * AggregateExceptions via Collect and prints each leaf in order. Both settable hooks are shared
 * program-wide: IsExpectedException decides whether full exception text is printed, and
 * ExitCallback, if set, runs once with 1 after all lines when any leaf was an error.
 */
using System;
using System.Collections.Generic;

using Xamarin.Hosting;
using Xamarin.Launcher;

namespace Xamarin {
	public static class ErrorHelper {
		/// <summary>
		/// Returns true for exceptions whose full text should be hidden; when unset, every unknown
		/// exception and inner exception counts as unexpected and is printed in full.
		/// </summary>
		public static Func<Exception, bool> IsExpectedException { get; set; }
		/// <summary>
		/// When unset, Show reports errors but returns normally instead of ending the program.
		/// </summary>
		public static Action<int> ExitCallback { get; set; }

		public static LauncherException CreateError (int code, string message, params object [] args)
		{
			return new LauncherException (code, true, null, message, args);
		}

		public static LauncherException CreateError (int code, Exception innerException, string message, params object [] args)
		{
			return new LauncherException (code, true, innerException, message, args);
		}

		public static LauncherException CreateWarning (int code, string message, params object [] args)
		{
			return new LauncherException (code, false, null, message, args);
		}

		public static LauncherException CreateWarning (int code, Exception innerException, string message, params object [] args)
		{
			return new LauncherException (code, false, innerException, message, args);
		}

		public static void Warning (int code, string message, params object [] args)
		{
			Show (CreateWarning (code, message, args));
		}

		public static void Warning (int code, Exception innerException, string message, params object [] args)
		{
			Show (CreateWarning (code, innerException, message, args));
		}

		public static void Error (int code, Exception innerException, string message, params object [] args)
		{
			throw CreateError (code, innerException, message, args);
		}

		// Prints each error and warning as 'error MLnnnn: message' / 'warning MLnnnn: message';
		// an exception nobody expected also shows its details. Ends the program when there was
		// an error and an exit callback is set.
		public static void Show (Exception e)
		{
			var exceptions = new List<Exception> ();
			Collect (e, exceptions);
			var error = false;
			foreach (var ex in exceptions) {
				switch (ex) {
				case LauncherException le:
					// The 0000 format pads the code to four digits, so code 5 prints as ML0005.
					Console.Error.WriteLine ("{0} ML{1:0000}: {2}", le.Error ? "error" : "warning", le.Code, le.Message);
					error |= le.Error;
					break;
				case HostingException he:
					Console.Error.WriteLine ("error HE{0:0000}: {1}", he.Code, he.Message);
					error = true;
					break;
				default:
					Console.Error.WriteLine ("error ML0000: {0}", ex.Message);
					if (IsExpectedException?.Invoke (ex) != true)
						Console.Error.WriteLine (ex);
					error = true;
					continue;
				}
				// Inner details appear only with Verbosity above 1; the default case skips this
				// through continue because it has already printed the whole exception.
				if (ex.InnerException != null && IsExpectedException?.Invoke (ex.InnerException) != true && Launcher.Driver.Verbosity > 1)
					Console.Error.WriteLine (ex.InnerException);
			}
			if (error)
				ExitCallback?.Invoke (1);
		}

		static void Collect (Exception e, List<Exception> exceptions)
		{
			if (e is AggregateException ae) {
				foreach (var inner in ae.InnerExceptions)
					Collect (inner, exceptions);
			} else {
				exceptions.Add (e);
			}
		}
	}
}
