using System.Linq;
using System.Threading;

namespace OptionTrader
{
    internal class Worker
    {
        private Thread _thread;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        // shutdownEvent notifies the main thread which will perform the shutdown
        // pauseEvent notifies the current thread to pause itself
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker() { }

        /// <summary>
        /// Each pass blocks on the AutoResetEvent, which resets itself after releasing one wait, so
        /// only one Dequeue runs per Set; the initial true state lets the first pass run at once.
        /// </summary>
        public void Job()
        {
            do
            {
                // pauseEvent is in the non signaled state, the WaitOne fucntion will block until pauseEvent become signaled
                _pauseEvent.WaitOne(Timeout.Infinite);
                // The shutdown flag is tested only after this call returns, so Stop waits until
                // the current Dequeue finishes.
                TargetQuote.self.Dequeue();
            } while (!_shutdownEvent.WaitOne(0));
            
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            // pauseEvent become signaled
            _pauseEvent.Set();
        }

        /// <summary>
        /// The order matters: the shutdown flag must be set before releasing the pause, or the
        /// released pass could loop back and block again, leaving Join waiting forever. Start must
        /// have run first, since _thread is null until then.
        /// </summary>
        public void Stop()
        {
            // signal the shut down event
            _shutdownEvent.Set();

            // Make sure to resume any paused tread so that it can hanndle the shut down process
            _pauseEvent.Set();

            // Wait for the thread to exit
            _thread.Join();
        }
    }

    internal class Worker_Greeks
    {
        private Thread _thread;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        // shutdownEvent notifies the main thread which will perform the shutdown
        // pauseEvent notifies the current thread to pause itself
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_Greeks() { }

        public void Job()
        {
            do
            {
                // pauseEvent is in the non signaled state, the WaitOne fucntion will block until pauseEvent become signaled
                _pauseEvent.WaitOne(Timeout.Infinite);
                // The shutdown flag is tested only after this call returns, so Stop waits until
                // the current DequeueGreeks finishes.
                TargetQuote.self.DequeueGreeks();
            } while (!_shutdownEvent.WaitOne(0));

        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            // pauseEvent become signaled
            _pauseEvent.Set();
        }

        public void Stop()
        {
            // signal the shut down event
            _shutdownEvent.Set();

            // Make sure to resume any paused tread so that it can hanndle the shut down process
            _pauseEvent.Set();

            // Wait for the thread to exit
            _thread.Join();
        }
    }
}
