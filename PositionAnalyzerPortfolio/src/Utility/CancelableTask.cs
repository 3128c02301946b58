/*
 * Runs an action with an argument after an optional delay, unless it is cancelled first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PositionAnalyzerPortfolio.Utility
{
    public class CancelableTask<T> : IDisposable
    {
        private readonly Action<T> _action;
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public CancelableTask(Action<T> action)
        {
            _action = action;
        }

        public void Run(object obj, int ms = 0)
        {
            // All runs share one token, so Cancel stops every pending run and any later Run never
            // invokes the action; after Dispose, reading Token throws ObjectDisposedException.
            var token = _tokenSource.Token;
            Task.Delay(ms).ContinueWith(t =>
            {
                if (!token.IsCancellationRequested)
                    _action?.Invoke((T)obj);
            }, token);
        }

        public void Cancel()
        {
            _tokenSource.Cancel();
        }

        public void Dispose()
        {
            _tokenSource.Cancel();
            _tokenSource.Dispose();
        }
    }
}
