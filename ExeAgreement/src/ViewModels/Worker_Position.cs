/*
 * Runs ViewModel.PositionUpdate on its own thread, one pass per Resume, while an account is
 * selected; the pause event starts signalled, so the first pass runs right after Start.
 */
using System.Threading;

namespace ExeAgreement.ViewModels
{
    internal class Worker_Position
    {
        private ExeAgreementViewModel ViewModel;

        public Worker_Position(ExeAgreementViewModel viewmodel)
        {
            this.ViewModel = viewmodel;
        }

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private Thread _thread;

        public void Job()
        {
            do
            {
                // The auto-reset event lets one pass through per signal, so several Resume calls
                // made during a pass wake the loop only once.
                _pauseEvent.WaitOne(Timeout.Infinite);
                if (this.ViewModel.SelectAccountIndex != -1)
                {
                    this.ViewModel.PositionUpdate(null);
                }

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

        /// <summary>
        /// Start must run first. A waiting thread, once released here, may run one more
        /// PositionUpdate before it sees the shutdown flag, and Join waits for that pass.
        /// </summary>
        public void Stop()
        {
            // Signal the shutdown event
            _shutdownEvent.Set();

            // Make sure to resume any paused threads
            _pauseEvent.Set();

            // Wait for the thread to finish
            _thread.Join();
        }

    }
}
