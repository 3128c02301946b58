/*
 * Runs a supplied action on its own thread, once per Resume, with a 200 ms delay before each run.
 * Start launches the loop, which runs once right away. Stop wakes the loop for one final run and
 * then waits for the thread to end.
 */
using System;
using System.Linq;
using System.Threading;

namespace ClosedPosition.ViewModels
{
    public class SumWorker
    {
        Thread _thread;

        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

        //初始化為 True，會使第一次可以重設
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        Action _action;
        public SumWorker()
        {
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                Thread.Sleep(200);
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
            // Only one signal is held, so several Resume calls before the next wait still give
            // just one more run.
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
