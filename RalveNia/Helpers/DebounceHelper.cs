/*
 * Wraps an action so that a burst of rapid calls collapses into a single call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;


namespace RalveNia.Helpers
{
  public static class DebounceHelper
  {
    /// <summary>
    /// Returns an action that runs func only after no further call has come within the given delay.
    /// https://stackoverflow.com/a/25740786
    /// </summary>
    public static Action<T> Debounce<T>(this Action<T> func, int milliseconds = 300)
    {
      CancellationTokenSource cancelTokenSource = null;

      return arg =>
      {
        // Each call cancels the pending delay and starts a new one. With 300 ms and calls at 0,
        // 100 and 200 ms, only the last call runs, at about 500 ms. It runs on a thread pool
        // thread, not the caller's.
        cancelTokenSource?.Cancel();
        cancelTokenSource = new CancellationTokenSource();

        Task.Delay(milliseconds, cancelTokenSource.Token)
            .ContinueWith(t =>
            {
              if (t.IsCompletedSuccessfully)
              {
                func(arg);
              }
            }, TaskScheduler.Default);
      };
    }
  }
}
