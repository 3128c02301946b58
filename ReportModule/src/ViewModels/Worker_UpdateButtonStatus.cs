/*
 * Loops on a background thread: wait for a go signal, refresh the cancel buttons, stop once
 * shutdown is seen after a pass.
 */
using System.Threading;

namespace ReportModule.ViewModels
{
    /// <summary>
    /// Background thread that recounts the cancel-all / buy-cancel / sell-cancel buttons: each pass
    /// calls ReportViewModel.SetCancelAllButtonEnable, which drains update_button_queue.
    /// </summary>
    class Worker_UpdateButtonStatus
    {
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so the first pass runs at once; it resets on each wait, so every later
        /// pass needs a Resume, and several Resumes before a pass count as one.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private Thread _thread;
        private ReportViewModel _viewModel;

        public Worker_UpdateButtonStatus(ReportViewModel vm)
        {
            _viewModel = vm;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                _viewModel.SetCancelAllButtonEnable();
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
