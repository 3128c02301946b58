/*
 * Drives one expiry block of the options matrix: an underlying grid, call and put grids, and the
 * OptionInfo header. AddUnderlying and AddOptionSymbolInfos fill the grids. Volatility events for
 * the current futures symbol update the IV and record each month's trading and calendar days in
 * static dictionaries shared by every instance. Months whose counts changed, or every known month
 * when the LeftDayType setting changes, are queued. A Worker_LeftDays thread drains that queue in
 * passes and pushes the selected count into OptionInfo for the matching month, and Dispose
 * releases the grids, detaches the handlers and stops that thread.
 */
using OptionsMatrix.DataStruct;
using OptionsMatrix.Interface;
using OptionsMatrix.Views;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace OptionsMatrix.ViewModels
{
    public class OptionsMatrixQuoteViewModel : SharedSizeGroupModel, IDisposable
    {
        /// <summary>
        /// Static, so all instances and OptionInfoViewModel share the same month-keyed counts.
        /// Writes from this class happen under dictLock, which also guards calc_left_day_queue.
        /// </summary>
        public static ConcurrentDictionary<string, int> dict_month_CalendarDays = new ConcurrentDictionary<string, int>();
        public static ConcurrentDictionary<string, int> dict_month_TDate = new ConcurrentDictionary<string, int>();
        private static readonly object dictLock = new object();
        public const string GREEKS_TYPE_VOLATILITY = "Volatility";
        private readonly SynchronizationContext synchronizationContext;
        private int m_iUniKey = 0;
        public OptionsMatrixViewModel optionsMatrixViewModel;
        private bool isShow;
        public bool IsShow
        {
            set
            {
                SetProperty(ref isShow, value);
            }
            get
            {
                return isShow;
            }
        }
        /// <summary>
        /// The first instance created runs OptionInfoViewModel's static constructor.
        /// </summary>
        private IOptionInfo optionInfo = new OptionInfoViewModel();
        public IOptionInfo OptionInfo
        {
            get
            {
                return this.optionInfo;
            }
            set
            {
                SetProperty(ref optionInfo, value);
            }
        }

        private IMatrixGrid underlyingItemsSource;
        public IMatrixGrid UnderlyingItemsSource
        {
            get
            {
                return underlyingItemsSource;
            }
            set
            {
                SetProperty(ref underlyingItemsSource, value);
            }
        }

        private IMatrixGrid callItemsSource;
        public IMatrixGrid CallItemsSource
        {
            get
            {
                return callItemsSource;
            }
            set
            {
                SetProperty(ref callItemsSource, value);
            }
        }

        private IMatrixGrid putItemsSource;
        public IMatrixGrid PutItemsSource
        {
            get
            {
                return putItemsSource;
            }
            set
            {
                SetProperty(ref putItemsSource, value);
            }
        }

        private readonly IService service;
        public OptionsMatrixQuoteViewModel(IService service, IViewParameter viewParameter, string columnSharedSizeGroup, OptionsMatrixViewModel _optionsMatrixViewModel, int iUniKey)
        {
            optionsMatrixViewModel = _optionsMatrixViewModel;
            this.m_iUniKey = iUniKey;
            // The grids created next capture the same thread's context, and Dispose sends their
            // disposal through this one.
            this.synchronizationContext = SynchronizationContext.Current;

            this.ColumnSharedSizeGroup = columnSharedSizeGroup;
            this.UnderlyingItemsSource = new MatrixGridViewModel(viewParameter, m_iUniKey);
            this.CallItemsSource = new MatrixGridViewModel(viewParameter, m_iUniKey);
            this.PutItemsSource = new MatrixGridViewModel(viewParameter, m_iUniKey);
            this.service = service;

            // These handlers are attached here and removed in Dispose. The topic subscription is
            // what lets QuoteService_OnSetTopic receive setting changes.
            this.service.QuoteService.OnGreeksData += QuoteService_OnGreeksData;

            this.service.QuoteService.TopicSub("App_UpdateGreeksSetting2");

            this.service.QuoteService.OnSetTopic += QuoteService_OnSetTopic;
            this.AddDefaultUnderlyingColumns(this.UnderlyingItemsSource);
            this.AddDefaultOptionColumns(this.CallItemsSource, "Call");
            this.AddDefaultOptionColumns(this.PutItemsSource, "Put");
        }

        private void QuoteService_OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {

            // Only a LeftDayType change matters here. Every month known to the trading-day
            // dictionary is queued so the header is recomputed under the new type.
            if (strTopic == "App_UpdateGreeksSetting2" && strParam == "LeftDayType")
            {
                // The lock covers the whole loop, so the worker cannot dequeue while months are
                // being added.
                lock (dictLock)
                foreach (var month in dict_month_TDate.Keys)
                {
                    calc_left_day_queue.Enqueue(month);
                }
                StartQueueTimer();
            }
        }

        /// <summary>
        /// Each grid gets five columns whose shared size groups end in 01 to 05. Columns at the
        /// same position therefore share a size group across the underlying, call and put grids.
        /// </summary>
        private void AddDefaultUnderlyingColumns(IMatrixGrid optionMatrixQuoteModel)
        {
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Last)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "01",
            });
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Impliedvolatility)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "02",
            });
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.STD)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "03",
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.SimPosition)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "04",
            });
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Position)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "05",
            });
        }

        /// <summary>
        /// Uses the same five group suffixes as the underlying grid, and CP tags each column with
        /// its side. The third column is a ValueSourceChangeColumn given the parent view model,
        /// unlike the fixed columns around it.
        /// </summary>
        private void AddDefaultOptionColumns(IMatrixGrid optionMatrixQuoteModel, string cp)
        {
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.MidPrice)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "01",
                CP = cp,
            });
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Impliedvolatility)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "02",
                CP = cp,
            });

            optionMatrixQuoteModel.Columns.Add(new ValueSourceChangeColumn(ColumnValueSourceTypeEnum.Delta, optionsMatrixViewModel)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "03",
                CP = cp,
            });
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.SimPosition)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "04",
                CP = cp,
            });
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Position)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "05",
                CP = cp,
            });
        }

        private string futuresSymbol = string.Empty;

        #region Command
        public void Dispose()
        {
            // Send blocks, so the grids have been disposed on the context's thread before the
            // handlers are detached.
            synchronizationContext.Send(_ =>
            {
                UnderlyingItemsSource.Dispose();
                CallItemsSource.Dispose();
                PutItemsSource.Dispose();
            }, null);

            this.service.QuoteService.OnGreeksData -= QuoteService_OnGreeksData;
            this.service.QuoteService.OnSetTopic -= QuoteService_OnSetTopic;
            // Stop blocks until the worker thread has finished its current pass and exited.
            if (worker != null)
            {
                worker.Stop();
                worker = null;
            }
            futuresSymbol = string.Empty;
        }

        #endregion

        #region Method
        public void AddUnderlying(SymbolInfoBase symbolInfoBase, string strFutureSymbol, string strUnderlyingSymbol)
        {
            // The futures symbol stored here is the only one QuoteService_OnGreeksData accepts.
            this.futuresSymbol = strFutureSymbol;
            this.UnderlyingItemsSource.InsertOrReplaceSymbolData(symbolInfoBase, strFutureSymbol, strUnderlyingSymbol);
        }
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeksData)
        {
            if (this.futuresSymbol != symbol || greeksData.GreeksType != GREEKS_TYPE_VOLATILITY)
            {
                return;
            }
            OptionInfo.IV = greeksData.VolatilityString;

            // The month key is four characters starting at index 2 of the fifth dot-separated
            // segment; a segment abcdef gives cdef. With fewer than five segments the day update
            // is skipped. A segment shorter than six characters makes Substring throw.
            string[] str = symbol.Split('.');
            if (str.Length > 4)
            {
                string month = str[4].Substring(2, 4);
                // A negative calendar-day value leaves both dictionaries untouched. A month is
                // queued once for each count that differs from the stored one, so it can be queued
                // twice. Processing the same month again only repeats the same assignment.
                lock (dictLock)
                if (greeksData.CalendarDays >= 0)
                {
                    if (!dict_month_TDate.ContainsKey(month) || dict_month_TDate[month] != greeksData.TDate)
                    {
                        dict_month_TDate[month] = (int)greeksData.TDate;
                        calc_left_day_queue.Enqueue(month);
                    }
                    if (!dict_month_CalendarDays.ContainsKey(month) || dict_month_CalendarDays[month] != greeksData.CalendarDays)
                    {
                        dict_month_CalendarDays[month] = greeksData.CalendarDays;
                        calc_left_day_queue.Enqueue(month);
                    }
                }
                // Called even when nothing was queued; the pass then finds an empty queue and
                // returns at once.
                StartQueueTimer();
            }
        }
        /// <summary>
        /// Months awaiting a header refresh, read and written only under dictLock.
        /// </summary>
        private Queue<string> calc_left_day_queue = new Queue<string>();

        private Worker_LeftDays worker = null;

        /// <summary>
        /// The first call creates and starts the worker thread; later calls release it for another
        /// pass.
        /// </summary>
        private void StartQueueTimer()
        {
            if (worker == null)
            {
                worker = new Worker_LeftDays(this);
                worker.Start();
            }
            else
            {
                worker.Resume();
            }
        }

        public void GetQueue(object state)
        {
            try
            {
                // Each month is dequeued and its count read under the lock, but CalcLeftDay runs
                // after the lock is released. Type 0 reads the trading-day dictionary and any
                // other type reads the calendar one. If the month is missing there, the indexer
                // throws and the empty catch ends the pass, leaving the rest of the queue for the
                // next pass.
                while (true)
                {
                    string month;
                    var leftday = 0;
                    lock (dictLock)
                    {
                        if (calc_left_day_queue.Count == 0)
                            break;
                        month = calc_left_day_queue.Dequeue();
                        if (OptionsMatrixView.gobalSetting.LeftDayType == 0)
                            leftday = dict_month_TDate[month];
                        else
                            leftday = dict_month_CalendarDays[month];
                    }
                    this.CalcLeftDay(month, leftday);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The dictionaries are shared, so months belonging to other views are dropped here. Type 0
        /// passes trading days, any other type calendar days.
        /// </summary>
        private void CalcLeftDay(string _month, int _leftday)
        {
            if (this.OptionInfo.Month == _month)
            {
                if (OptionsMatrixView.gobalSetting.LeftDayType == 0)
                    this.OptionInfo.ExpireDays_TDate = _leftday;
                else
                    this.OptionInfo.ExpireDays = _leftday;
            }
        }
        public void AddOptionSymbolInfos(IEnumerable<OptionSymbolInfo> optionSymbolInfos)
        {
            // Options are split by side, and entries that are neither call nor put are dropped.
            // Each grid reuses its rows, so a shorter list leaves trailing rows blank.
            IList<SymbolInfoBase> callSymbolInfos = new List<SymbolInfoBase>();
            IList<SymbolInfoBase> putSymbolInfos = new List<SymbolInfoBase>();

            foreach (OptionSymbolInfo item in optionSymbolInfos)
            {
                switch (item.CallPutType)
                {
                    case CallPutTypeEnum.Call:
                        callSymbolInfos.Add(item);
                        break;
                    case CallPutTypeEnum.Put:
                        putSymbolInfos.Add(item);
                        break;
                    default:
                        break;
                }
            }

            this.CallItemsSource.InsertOrReplaceSymbolData(callSymbolInfos);
            this.PutItemsSource.InsertOrReplaceSymbolData(putSymbolInfos);
        }
        #endregion
    }

    /// <summary>
    /// Runs the view model's GetQueue on its own thread, one pass each time the pause event is
    /// signalled.
    /// </summary>
    internal class Worker_LeftDays
    {
        private System.Threading.Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so the first pass runs as soon as the thread starts, without a Resume.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private OptionsMatrixQuoteViewModel viewModel;
        public Worker_LeftDays(OptionsMatrixQuoteViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }
        // This method will be called when the thread is started.
        public void Job()
        {

            // Each pass consumes the pause signal, drains the queue, then waits up to one second
            // unless shutdown is signalled. After that it blocks until the next Resume.
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                this.viewModel.GetQueue(null);
                _shutdownEvent.WaitOne(1 * 1000);
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            // A thread created this way is a foreground thread, so the process keeps running until
            // Stop ends it.
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            // An AutoResetEvent holds at most one pending signal. Several Resume calls before the
            // next pass therefore still produce a single pass.
            _pauseEvent.Set();
        }
        /// <summary>
        /// Setting the pause signal as well wakes a waiting Job. Job then completes one more pass,
        /// the shutdown signal cuts its one-second wait short, and Join blocks until it returns.
        /// </summary>
        public void Stop()
        {
            // Signal the shutdown event
            _shutdownEvent.Set();
            _pauseEvent.Set();

            // Wait for the thread to exit
            _thread.Join();
        }
    }
}
