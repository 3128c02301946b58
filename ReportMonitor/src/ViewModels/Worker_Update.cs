/*
 * Loops ViewModel.DataUpdate(null) on a dedicated thread, with the same start, pause and stop
 * handling as the history worker. Each Resume releases one pass. Stop releases the pause, which
 * allows one final update, and then joins the thread.
 */
using System.Linq;
using System.Threading;
using i = I4Framework;
using Predefine = Predefine;

namespace ReportMonitor.ViewModels
{
    class Worker_Update
    {

        ReportMonitorViewModel ViewModel;

        public Worker_Update(ReportMonitorViewModel ViewModel)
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
                // Infinite wait, so the thread blocks here until Resume or Stop signals.
                _pauseEvent.WaitOne(Timeout.Infinite);

                ViewModel.DataUpdate(null);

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
