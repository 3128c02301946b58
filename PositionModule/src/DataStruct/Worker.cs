/*
 * Runs a supplied action on its own thread, first immediately and then once per Resume call,
 * pausing 800 ms after each run, until Stop ends the loop.
 */
using I4Framework;
using System;

namespace PositionModule.DataStruct
{
    public class Worker
    {
        private System.Threading.Thread _thread;
        private Action _action;
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so the first pass runs without Resume; auto-reset means each wait
        /// consumes the signal.
        /// </summary>
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Worker() { }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                _action();
                System.Threading.Thread.Sleep(800);
            }
            while ((_shutdownEvent.WaitOne(0) == false));

        }

        public void Start(Action action)
        {
            _action = action;
            _thread = new System.Threading.Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            // Wakes a loop blocked on the pause event.
            _pauseEvent.Set();
            _thread.Abort();
        }
    }
}
