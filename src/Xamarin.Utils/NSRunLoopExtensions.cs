using System.Threading.Tasks;

using Foundation;

namespace Xamarin.Utils {
	public static class NSRunLoopExtensions {
		// Runs the run loop (its timers) on this thread until the task is done, then returns its result.
		public static T RunUntilTaskCompletion<T> (this NSRunLoop runloop, Task<T> task)
		{
			// Wakes every 0.05 s to recheck the task.
			while (!task.IsCompleted)
				runloop.RunUntil (NSDate.FromTimeIntervalSinceNow (0.05));
			// GetResult rethrows the task's own exception rather than an AggregateException.
			return task.GetAwaiter ().GetResult ();
		}
	}
}
