/*
 * Runs an action at most once per interval: calls to Run while the delay after the last run is
 * pending are dropped rather than queued.
 */
using System;
using System.Threading.Tasks;

namespace QuikVol.Utilities
{
  class ThrottleTask
  {
    private Action _action;
    private int _interval;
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
        Task.Delay(_interval).ContinueWith((t) => { _canRun = true; });
      }
    }
  }
}
