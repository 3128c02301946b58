/*
 * Runs a supplied action on its own thread, one pass each time an auto-reset event is signalled.
 * The first pass runs as soon as Start is called, and each Resume allows one more. Stop sets the
 * shutdown flag and wakes the loop.
 */
using I4Framework;
using System;
using System.Linq;
using System.Threading;

namespace ClosedPosition.ViewModels
{
    public class Worker
    {
        Thread _thread;

        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

        //初始化為 True，會使第一次可以重設
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        Action _action;
        public Worker()
        {
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                _action();
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start(Action action)
        {
            _action = action;
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            // Shutdown is set before the wake-up, so the while test after that last pass sees it
            // and the loop ends.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
