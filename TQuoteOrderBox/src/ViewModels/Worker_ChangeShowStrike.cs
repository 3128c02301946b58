/*
 * Calls the view model's ChangeShowStrike on a background thread each time Resume signals, with at
 * least 100 ms between calls. The first call needs no Resume because the pause event starts
 * signaled.
 */
using System.Threading;

namespace TQuoteOrderBox.ViewModels
{
    internal class Worker_ChangeShowStrike
    {
        private Thread _thread;
        private TQuoteOrderBoxViewModel _viewModel;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_ChangeShowStrike(TQuoteOrderBoxViewModel vm)
        {
            _viewModel = vm;
        }

        public void Job()
        {
            do //不斷執行迴圈直到Thread結束
            {
                _pauseEvent.WaitOne(Timeout.Infinite); //遇到 AutoResetEvent.Set() 信號時繼續執行迴圈
                _viewModel.ChangeShowStrike();
                Thread.Sleep(100);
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

        /// <summary>
        /// Setting the pause event frees a thread blocked in WaitOne. It then runs ChangeShowStrike
        /// once more, sees the shutdown flag and exits, and Join waits for that. Start must have
        /// run first, because Join uses the thread that Start created.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();//Thread停止
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
