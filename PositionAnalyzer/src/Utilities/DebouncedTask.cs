using System;
using System.Threading;
using System.Threading.Tasks;

namespace PositionAnalyzer.Utilities
{
    /// <summary>
    /// Runs the action once, only after calls have stopped for the given delay; each new call
    /// cancels the pending one.
    /// </summary>
    public class DebouncedTask<T1, T2>
    {
        private readonly Action<T1, T2> _action = null;

        private CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly object _lock = new object();

        public DebouncedTask(Action<T1, T2> action)
        {
            _action = action;
        }

        public void Run(object obj1, object obj2, int delay)
        {
            CancellationToken ct;
            lock (_lock)
            {
                // The cancel and dispose of the previous source and the creation of the replacement
                // source are all done under the lock.
                _cts.Cancel();
                _cts.Dispose();
                _cts = new CancellationTokenSource();
                ct = _cts.Token;
            }

            // The continuation runs even when the delay is cancelled, so the token is checked
            // again before invoking the action.
            Task.Delay(delay, ct).ContinueWith(t =>
            {
                if (!ct.IsCancellationRequested)
                {
                    _action?.Invoke((T1)obj1, (T2)obj2);
                }
            });
        }
    }
}
