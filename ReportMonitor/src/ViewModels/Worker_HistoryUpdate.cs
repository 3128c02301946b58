/*
 * Runs ViewModel.HistoryDataUpdate(null) in a loop on its own thread. The auto-reset pause event
 * starts signalled, so the first update runs as soon as Start creates the thread; each later pass
 * waits for one Resume. Stop sets the shutdown event, then releases the pause so the loop can end,
 * and joins the thread. Start has to be called before Stop, because Stop joins the thread that
 * Start creates.
 */
using System.Linq;
using System.Threading;
using i = I4Framework;
using Predefine = Predefine;

namespace ReportMonitor.ViewModels
{
    class Worker_HistoryUpdate
    {

        ReportMonitorViewModel ViewModel;

        public Worker_HistoryUpdate(ReportMonitorViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }

        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public void Job()
        {
            do
            {
                // Several Resume calls made before this wait collapse into a single pass.
                _pauseEvent.WaitOne(Timeout.Infinite);

                ViewModel.HistoryDataUpdate(null);

            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            // The loop runs HistoryDataUpdate once more after this release before it checks
            // shutdown.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
