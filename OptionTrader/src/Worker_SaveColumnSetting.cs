using System.Threading;

namespace OptionTrader
{
    /// <summary>
    /// Saves the T-board's column settings off the UI thread: each Resume lets one pass of TQuote.doSaveColumnSetting
    /// run, which collapses the queued save requests into one write (the same pattern as Worker and Worker_Greeks).
    /// </summary>
    public class Worker_SaveColumnSetting
    {
        private readonly TQuote tquote;
        private Thread _thread;
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_SaveColumnSetting(TQuote tquote)
        {
            this.tquote = tquote;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                tquote.doSaveColumnSetting(null);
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

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
