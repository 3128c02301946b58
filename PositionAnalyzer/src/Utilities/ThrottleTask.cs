/*
 * Runs an action at most once per interval in milliseconds: the first call runs it on the caller's
 * thread, and later calls are dropped until a continuation after the delay sets the flag again.
 */
using System;
using System.Threading.Tasks;

namespace PositionAnalyzer.Utilities
{
    internal class ThrottleTask
    {
        private Action _action = null;
        private int _interval = 0;

        private bool _canRun = true;

        public ThrottleTask(Action action, int interval)
        {
            _action = action;
            _interval = interval;
        }

        public void Run()
        {
            if (_canRun)
            {
                _canRun = false;
                _action?.Invoke();
                Task.Delay(_interval).ContinueWith(t => { _canRun = true; });
            }
        }
    }
}
