/*
 * Runs the view model's GetUpdatePositionQueue on a background thread, one pass per Resume signal,
 * at most once a second. Start launches the loop. Stop sets the shutdown event, wakes the loop
 * with the pause event and joins the thread.
 */
using System.Threading;

namespace TQuoteOrderBox.ViewModels
{
    internal class Worker_UpdatePosition
    {
        private Thread _thread;
        private TQuoteOrderBoxViewModel tQuoteViewModel;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_UpdatePosition(TQuoteOrderBoxViewModel _tQuoteViewModel)
        {
            tQuoteViewModel = _tQuoteViewModel;
        }

        public void Job()
        {
            do //不斷執行迴圈直到Thread結束
            {
                _pauseEvent.WaitOne(Timeout.Infinite); //遇到 AutoResetEvent.Set() 信號時繼續執行迴圈
                
                // The argument is always null here.
                tQuoteViewModel.GetUpdatePositionQueue(null);
                
                Thread.Sleep(1000);

            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(new ThreadStart(Job));
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();//Thread停止
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
