/*
 * Delays an action and drops it if Run is called again before the delay ends, since each call
 * cancels and replaces the previous token source under a lock. With a 300 ms delay, calls at 0 ms
 * and 100 ms run only the second action, near 400 ms.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace OptionSkew.Utilities
{
    internal class Debounce
    {
        private CancellationTokenSource _cts;
        private readonly object _lock = new object();
        private readonly TimeSpan _delay;

        public Debounce(TimeSpan delay)
        {
            this._delay = delay;
        }

        public void Run(Action action)
        {
            lock (this._lock)
            {
                this._cts?.Cancel();
                this._cts?.Dispose();
                this._cts = new CancellationTokenSource();
            }

            var token = this._cts.Token;

            Task.Delay(this._delay, token)
                .ContinueWith(task =>
                {
                    // ContinueWith also runs after a cancelled delay, so this check is what skips
                    // superseded calls.
                    if (!token.IsCancellationRequested)
                    {
                        action();
                    }
                });
        }
    }
}
