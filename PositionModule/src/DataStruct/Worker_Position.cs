/*
 * Runs a dedicated thread that calls SummaryPositionViewData.doSum once each time it is signalled,
 * until it is stopped. The pause event starts signalled, so the first pass runs as soon as Start
 * is called; each later pass needs a Resume, and several Resumes made during one pass merge into a
 * single further pass.
 */
using System.Linq;
using System.Threading;
using TCoreAPI;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// 摘要:
    ///     單一工作物件,用以處理一項背景作業
    /// </summary>
    internal class Worker_Position
    {
        private SummaryPositionViewData View;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        /// <summary>
        /// 建構子
        /// </summary>
        public Worker_Position(SummaryPositionViewData viewdata)
        {
            View = viewdata;
        }

        /// <summary>
        /// 工作進程
        /// </summary>
        public void Job()

        {
            
            do
            {

                // WaitOne on the AutoResetEvent consumes the signal, so the thread sleeps here
                // until the next Resume or Stop.
                _pauseEvent.WaitOne(Timeout.Infinite);
                View.doSum(null);

            } while (!_shutdownEvent.WaitOne(0));
        }



        /// <summary>
        /// 啟動
        /// </summary>
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        /// <summary>
        /// 恢復工作
        /// </summary>
        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // Shutdown is set before pause, so the woken loop sees it after one last doSum and
            // exits; Join then blocks the caller until that pass finishes.
            _shutdownEvent.Set();
            _pauseEvent.Set();

            _thread.Join();
        }


    }
}
