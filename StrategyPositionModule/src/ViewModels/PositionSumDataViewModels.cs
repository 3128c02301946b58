/*
 * Keeps a total row over the position rows handed to it, summing quantity and twelve decimal risk
 * values. Add, Remove, Clear and any property change on a kept row call RequestSum. RequestSum
 * puts a token on a queue and wakes a background Sum_Position thread. That thread runs doSum,
 * which takes the token, waits a second, then recomputes every total in SumAll. The queue, the row
 * dictionary and the total properties are shared between callers and that worker thread.
 */
using System;
using System.Collections.Concurrent;
using I4Framework;
using StrategyPositionModule.Model;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// ViewModel 汇总数据
    /// </summary>
    public class PositionSumDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Worker that repeatedly calls doSum. It is created and started in the constructor and
        /// stopped by Dispose.
        /// </summary>
        private Sum_Position sum_Position;
        private PositionSumData m_objModel = new PositionSumData();
        /// <summary>
        /// Rows keyed by their Key. Adding a row whose key is already present replaces the stored
        /// row, so each key counts once in the totals.
        /// </summary>
        private ConcurrentDictionary<string, PositionDataViewModel> m_dicPositionKey_PositionData = new ConcurrentDictionary<string, PositionDataViewModel>();

        /// <summary>
        /// 持仓队列
        /// </summary>
        private ConcurrentQueue<string> PositionSumQueue = new ConcurrentQueue<string>();

        /// <summary>The worker that sums the rows starts with the total row.</summary>
        public PositionSumDataViewModel()
        {
            // The AutoResetEvent inside starts signalled, so the first pass runs at once; it finds
            // an empty queue and does nothing.
            sum_Position = new Sum_Position(this);
            sum_Position.Start();
        }

        #region 开放属性

        /// <summary>
        /// Each total property keeps its value in the model and raises a notification only when the
        /// value differs. A SumAll pass that produces the same totals therefore raises nothing.
        /// </summary>
        public int Quantity
        {
            get { return m_objModel.Quantity; }
            set
            {
                if (m_objModel.Quantity == value)
                {
                    return;
                }

                m_objModel.Quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        public decimal DDelta
        {
            get { return m_objModel.DDelta; }
            set
            {
                if (m_objModel.DDelta == value)
                {
                    return;
                }

                m_objModel.DDelta = value;
                OnPropertyChanged("DDelta");
            }
        }

        public decimal DGamma
        {
            get { return m_objModel.DGamma; }
            set
            {
                if (m_objModel.DGamma == value)
                {
                    return;
                }

                m_objModel.DGamma = value;
                OnPropertyChanged("DGamma");
            }
        }

        public decimal PctDGamma
        {
            get { return m_objModel.PctDGamma; }
            set
            {
                if (m_objModel.PctDGamma == value)
                {
                    return;
                }

                m_objModel.PctDGamma = value;
                OnPropertyChanged("PctDGamma");
            }
        }

        public decimal DVega
        {
            get { return m_objModel.DVega; }
            set
            {
                if (m_objModel.DVega == value)
                {
                    return;
                }

                m_objModel.DVega = value;
                OnPropertyChanged("DVega");
            }
        }

        public decimal DTheta
        {
            get { return m_objModel.DTheta; }
            set
            {
                if (m_objModel.DTheta == value)
                {
                    return;
                }

                m_objModel.DTheta = value;
                OnPropertyChanged("DTheta");
            }
        }

        public decimal DRho
        {
            get { return m_objModel.DRho; }
            set
            {
                if (m_objModel.DRho == value)
                {
                    return;
                }

                m_objModel.DRho = value;
                OnPropertyChanged("DRho");
            }
        }

        public decimal DCharm
        {
            get { return m_objModel.DCharm; }
            set
            {
                if (m_objModel.DCharm == value)
                {
                    return;
                }

                m_objModel.DCharm = value;
                OnPropertyChanged("DCharm");
            }
        }

        public decimal DVanna
        {
            get { return m_objModel.DVanna; }
            set
            {
                if (m_objModel.DVanna == value)
                {
                    return;
                }

                m_objModel.DVanna = value;
                OnPropertyChanged("DVanna");
            }
        }

        public decimal PctDVanna
        {
            get { return m_objModel.PctDVanna; }
            set
            {
                if (m_objModel.PctDVanna == value)
                {
                    return;
                }

                m_objModel.PctDVanna = value;
                OnPropertyChanged("PctDVanna");
            }
        }

        public decimal DVomma
        {
            get { return m_objModel.DVomma; }
            set
            {
                if (m_objModel.DVomma == value)
                {
                    return;
                }

                m_objModel.DVomma = value;
                OnPropertyChanged("DVomma");
            }
        }

        public decimal DSpeed
        {
            get { return m_objModel.DSpeed; }
            set
            {
                if (m_objModel.DSpeed == value)
                {
                    return;
                }

                m_objModel.DSpeed = value;
                OnPropertyChanged("DSpeed");
            }
        }

        public decimal DZomma
        {
            get { return m_objModel.DZomma; }
            set
            {
                if (m_objModel.DZomma == value)
                {
                    return;
                }

                m_objModel.DZomma = value;
                OnPropertyChanged("DZomma");
            }
        }

        #endregion

        #region 汇总接口

        /// <summary>
        /// Clear, Add, Remove and a change of a kept row ask the worker for a new sum; a request
        /// already waiting in the queue covers later ones, so the totals follow at most once a second.
        /// </summary>
        public void Clear()
        {
            foreach (var item in m_dicPositionKey_PositionData.Values)
            {
                // Handlers are detached before the dictionary is emptied, so dropped rows no
                // longer trigger sums.
                item.PropertyChanged -= PositionData_PropertyChanged;
            }
            m_dicPositionKey_PositionData.Clear();
            // The key passed is never read by doSum, so an empty string serves as the request
            // token.
            RequestSum("");
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="positiondata"></param>
        public void Add(PositionDataViewModel positiondata)
        {
            // A risk group's total row repeats its members, so only position rows are summed.
            if (positiondata.bIsTotal)
            {
                return;
            }
            m_dicPositionKey_PositionData[positiondata.Key] = positiondata;
            // Removing before adding keeps exactly one handler when the same instance is added
            // twice.
            positiondata.PropertyChanged -= PositionData_PropertyChanged;
            positiondata.PropertyChanged += PositionData_PropertyChanged;
            RequestSum(positiondata.Key);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="positiondata"></param>
        public void Remove(PositionDataViewModel positiondata)
        {
            positiondata.PropertyChanged -= PositionData_PropertyChanged;
            // A key that is not present makes TryRemove a no-op, but a sum is still requested.
            m_dicPositionKey_PositionData.TryRemove(positiondata.Key, out _);
            RequestSum(positiondata.Key);
        }

        private void PositionData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RequestSum(((PositionDataViewModel)sender).Key);
        }

        /// <summary>
        /// Example: three rows change at once. The first call finds the queue empty and enqueues a
        /// token; the other two only call Resume. One pass sums all three changes. A change
        /// arriving after the worker has dequeued finds the queue empty again and queues a further
        /// pass.
        /// </summary>
        private void RequestSum(string strKey)
        {
            if (PositionSumQueue.IsEmpty)
            {
                PositionSumQueue.Enqueue(strKey);
            }
            // Setting the auto-reset event several times before the worker waits leaves it set
            // only once. Extra wake-ups then cost one pass that finds the queue empty.
            sum_Position.Resume();
        }

        /// <summary>
        /// 汇总
        /// </summary>
        /// <param name="state"></param>
        public void doSum(object state)
        {
            // Runs on the Sum_Position thread. An exception is logged and the worker loop
            // continues with its next wait.
            try
            {
                string strKey;

                if (PositionSumQueue.TryDequeue(out strKey))
                {
                    // The pause lets more row changes settle before summing. They need no token of
                    // their own while this one is being handled.
                    Thread.Sleep(1000);
                    // SumAll reads the dictionary as it is after the pause, not as it was when the
                    // token was queued.
                    SumAll();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("doSum:{0}", ex), true);
            }
        }      

        #endregion

        #region IDisposable

        public void Dispose()
        {
            try
            {
                // Stop joins the worker thread. If that thread is inside the one-second pause,
                // Dispose blocks until the pass finishes.
                if (sum_Position != null)
                {
                    sum_Position.Stop();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Dispose:{0}", ex), true);
            }
        }

        #endregion

        #region

        /// <summary>
        /// Totals are built in locals and assigned only after the loop, so the bound properties
        /// change once per pass, not once per row. With no rows every total becomes zero. The
        /// assignments run on the worker thread, so the change notifications are raised there.
        /// </summary>
        private void SumAll()
        {
            try
            {
                int qty = 0;
                decimal dDelta = 0;
                decimal dGamma = 0;
                decimal dPctDGamma = 0;
                decimal dVega = 0;
                decimal dTheta = 0;
                decimal dRho = 0;

                decimal dCharm = 0;
                decimal dVanna = 0;
                decimal dPctDVanna = 0;
                decimal dVomma = 0;
                decimal dSpeed = 0;
                decimal dZomma = 0;

                var lt = m_dicPositionKey_PositionData.Values;
                foreach (var item in lt)
                {
                    qty += item.Quantity;
                    dDelta += item.DDelta;
                    dGamma += item.DGamma;
                    dPctDGamma += item.PctDGamma;
                    dVega += item.DVega;
                    dTheta += item.DTheta;
                    dRho += item.DRho;

                    dCharm += item.DCharm;
                    dVanna += item.DVanna;
                    dPctDVanna += item.PctDVanna;
                    dVomma += item.DVomma;
                    dSpeed += item.DSpeed;
                    dZomma += item.DZomma; 
                }

                this.Quantity = qty;
                this.DDelta = dDelta;
                this.DGamma = dGamma;
                this.PctDGamma = dPctDGamma;
                this.DVega = dVega;
                this.DTheta = dTheta;
                this.DRho = dRho;

                this.DCharm = dCharm;
                this.DVanna = dVanna;
                this.PctDVanna = dPctDVanna;
                this.DVomma = dVomma;
                this.DSpeed = dSpeed;
                this.DZomma = dZomma;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SumAll:{0}", ex), true);
            }
        }


        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes the class name so entries from this total row can be told apart in the
            // module's shared log.
            StrategyPositionModule.WriteLog("[PositionSumDataViewModel]" + strMsg, bIsException);
        }

        #endregion
    }

    /// <summary>
    /// Owns the thread behind PositionSumDataViewModel. It sleeps on an auto-reset event until
    /// Resume signals it, then runs one doSum pass.
    /// </summary>
    internal class Sum_Position
    {
        private PositionSumDataViewModel ViewModel;
        private Thread _thread;
        /// <summary>
        /// Stays set once Stop signals it, so the loop condition ends the thread after its current
        /// pass.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);    //手动重置  和 自动重置的区别 ： 手动重置遇到该事件不会阻塞，自动重置遇到事件会阻塞，接收到Manset信号后，会自动启动执行

        public Sum_Position(PositionSumDataViewModel viewmodel)
        {
            ViewModel = viewmodel;
        }

        /// <summary>
        /// The do-while runs a pass before checking for shutdown. A Stop issued while the thread
        /// waits therefore still causes one final doSum call, which normally finds the queue empty.
        /// </summary>
        public void Job()
        {
            do
            {
                // The wait consumes the signal on the auto-reset event, so the thread waits again
                // after each pass until the next Resume.
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.doSum(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            // A background thread, so a total row whose widget is never disposed does not keep the program running.
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            // Shutdown is set before the pause event, so the woken thread sees it when it reaches
            // the loop check.
            _shutdownEvent.Set();
            // Without this Set a thread blocked in the infinite wait would never wake, and Join
            // would not return.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
