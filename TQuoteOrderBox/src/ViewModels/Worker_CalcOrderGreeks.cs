/*
 * Runs the view model's order greeks and order cost calculations on a background thread, one pass
 * per Resume signal. The pause event starts signaled, so the first pass runs right after Start.
 * After that it auto-resets, and each later pass waits for Resume.
 */
using System.Threading;

namespace TQuoteOrderBox.ViewModels
{
    internal class Worker_CalcOrderGreeks
    {
        private Thread _thread;
        private TQuoteOrderBoxViewModel _viewModel;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_CalcOrderGreeks(TQuoteOrderBoxViewModel vm)
        {
            _viewModel = vm;
        }

        public void Job()
        {
            do //不斷執行迴圈直到Thread結束
            {
                _pauseEvent.WaitOne(Timeout.Infinite); //遇到 AutoResetEvent.Set() 信號時繼續執行迴圈

                // Greeks are computed before cost on every pass.
                _viewModel.CalcOrderGreeks();
                _viewModel.CalcOrderCost();

                // Resume calls made during this sleep merge into one signal, which limits the loop
                // to about two passes per second.
                Thread.Sleep(500);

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
