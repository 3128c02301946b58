/*
 * Runs a background thread that repeatedly calls the view model's DequeueReport. Between calls it
 * blocks until Resume signals it. Start must be called before Resume or Stop.
 */
using System.Threading;

namespace SpreadReportModule.ViewModels
{
    internal class Worker_Report
    {
        private SpreadReportViewModel _viewModel;
        private Thread _thread;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// The event starts signalled, so the first pass runs without Resume. Because it
        /// auto-resets, several Resume calls made before the next wait release only one pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_Report(SpreadReportViewModel vm)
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
            // Waking the paused thread lets it run one last DequeueReport, see the shutdown flag
            // and exit. Without this, Join would block forever.
            _pauseEvent.Set();
            _thread.Join();          
        }
    }

}
