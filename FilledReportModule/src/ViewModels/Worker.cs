using System;
using System.Threading;

namespace FilledReportModule.ViewModels
{
    /// <summary>
    /// Background thread running one action: the first pass at Start, one more per Resume;
    /// Pause drops a Resume not yet consumed. FilledReportDetailViewModel uses it to re-apply the
    /// VisibleIds filter.
    /// </summary>
    public class Worker
    {
        private Thread _thread;
        private Action _action;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                _action();
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start(Action action)
        {
            _action = action;
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Pause()
        {
            _pauseEvent.Reset();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
