using System.Threading;

namespace ReportModule.ViewModels
{
    /// <summary>
    /// Background thread that drains ReportViewModel's report queue: the first pass runs at Start,
    /// each Resume releases one more pass (EnqueueReport calls it after every enqueue).
    /// </summary>
    class Worker_Report
    {
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private Thread _thread;
        private ReportViewModel _viewModel;

        public Worker_Report(ReportViewModel vm)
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
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }
    }
}
