using System.Threading;

namespace PositionMonitor.Views
{
    /// <summary>
    /// Drains the view's position-tracker queue (DequeuePositionTracker) on its own thread, once at
    /// start and again after each Resume.
    /// </summary>
    public class PositionTrackerWorker
    {
        private readonly PositionMonitorView view;
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private Thread _thread;

        public PositionTrackerWorker(PositionMonitorView view)
        {
            this.view = view;
        }

        public void Start()
        {
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        private void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                view.DequeuePositionTracker();
            }
        }
    }
}
