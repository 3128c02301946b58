using System.Linq;

// NuGet套件
using Prism.Mvvm;
using System.Threading;
namespace StrategyMonitor.ViewModels
{
    class Worker_StrategyReport
    {
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled so the first pass runs as soon as the thread starts; being auto-reset,
        /// each Resume then lets exactly one refresh through.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        StrategyMonitorViewModel ViewModel;
        public Worker_StrategyReport(StrategyMonitorViewModel viewmodel)
        {
            ViewModel = viewmodel;
        }

        // 執行緒主要方法
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite); // Wait for the Pause event.
                                                        // Do the work.
                ViewModel.FillOrWorking(null);
            }

            while (_shutdownEvent.WaitOne(0) == false);
        }

        // 類別啟動時立即呼叫
        private Thread _thread;
        public void Start()
        {
            _thread = new Thread(Job); // Create the Thead
            _thread.Start(); // Launch the Thread
        }

        // 檢視畫面啟動時呼叫 - 輪詢啟動
        public void Resume()
        {
            _pauseEvent.Set();
        }

        // 停止時呼叫 - 輪詢結束
        public void Stop()
        {
            // A paused thread woken by Stop still runs one more FillOrWorking before it sees the
            // shutdown flag.
            _shutdownEvent.Set(); // Return from the Job method.
            _pauseEvent.Set(); // Handle the case where the job thread is paused.
            // Blocks the caller until that last pass ends.
            _thread.Join(); // Wait for the Job thread to exit.
        }
    }
}
