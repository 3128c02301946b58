/*
 * Runs the detail view model's DequeueReport in a loop on its own thread. The auto-reset pause
 * event starts signaled, so the first pass runs at once and each later pass waits for a Resume.
 * Shutdown is checked only after a pass. Stop signals shutdown, releases the pause wait so the
 * loop can end, then joins the thread.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System.Linq;
using System.Threading;
using Prism.Mvvm;

namespace FilledReportModule.ViewModels
{
    class Worker_Report
    {
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        private Thread _thread;
        private FilledReportDetailViewModel _viewModel;

        public Worker_Report(FilledReportDetailViewModel vm)
        {
            _viewModel = vm;
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                _viewModel.DequeueReport();              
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
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
