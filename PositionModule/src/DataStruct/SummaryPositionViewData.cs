/*
 * Keeps a summary row that totals a set of PositionViewData entries, recomputing its quantity,
 * profit and margin strings when entries are added, removed or change a tracked property. Add,
 * Remove, Clear and the change handler each run on the thread pool and share a
 * ConcurrentDictionary keyed by position key, plus a queue whose entries only mark that a
 * recompute is pending. Add and property changes do not sum directly: they queue a marker and
 * start or wake one Worker_Position thread, which calls doSum, which waits one second and then
 * runs SumAll. Remove and Clear call SumAll at once, and Dispose stops the worker thread.
 */
using System.Collections.Concurrent;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using PositionModule.Views;
using System;
using System.Linq;
using System.Threading;
using TCoreAPI;

namespace PositionModule.DataStruct
{
    class SummaryPositionViewData : DetailPositionViewData
    {
        #region Private Fields

        /// <summary>
        /// Created by the first Add or tracked property change and reused afterwards; it stays null
        /// until then, so Dispose has nothing to stop.
        /// </summary>
        private Worker_Position worker_Position;

        /// <summary>
        /// Held while worker_Position is checked and created, so tasks that arrive together start one worker.
        /// </summary>
        private readonly object workerLock = new object();

        #endregion Private Fields

        #region Public Properties

        public override bool IsTopMost { get { return true; } }

        #endregion Public Properties

        /// <summary>
        /// Passes an empty key and null to the base, then blanks the text columns so that fields
        /// SumAll never writes, such as bid, ask and prices, show empty in the summary row; SumAll
        /// later replaces some of them with totals.
        /// </summary>
        public SummaryPositionViewData(IQuoteService quoteService, IOrderService orderService) : base(quoteService, orderService, string.Empty, null)
        {

            IsShowDetail = false;

            ShowAccount = "";
            ProductShowName = "";

            ChineseContractName = "";
            SymbolType = SymbolType.UnKnown;
            Exchange = "";
            SumLongQtyString = "";
            SumShortQtyString = "";
            CombLongPositionString = "";
            CombShortPositionString = "";
            TodayQtyString = "";
            TodayBuyQtyString = "";
            TodaySellQtyString = "";
            TodayLongQtyString = "";
            TodayShortQtyString = "";
            YesterdayLongQtyString = "";
            YesterdayShortQtyString = "";
            CoveredString = "";
            AveragePriceString = "";
            BidString = "";
            AskString = "";
            BidVolumeString = "";
            AskVolumeString = "";
            LongAvailableString = "";
            ShortAvailableString = "";
            MidPriceString = "";
            OpenPriceString = "";
            LongAvgPriceString = "";
            ShortAvgPriceString = "";
            FloatProfitByDatePercentString = "";
            FloatProfitByTradePercentString = "";
            MarketPriceString = "";
            TradingPriceString = "";
            ChangePercentString = "";
            UsedMarginString = "";
            FrozenMarginString = "";
            CommissionString = "";
            OpenVolumeString = "";
            CloseVolumeString = "";
            OpenAmountString = "";
            CloseAmountString = "";
            Currency = "";
            TransactionTimeString = "";
            LongOpenPriceString = "";
            ShortOpenPriceString = "";
            HedgeFlag = "";
            YdOrgQtyString = "";
            TheoMktVal = "";


        }
        /// <summary>
        /// Waits for its thread-pool task, so handlers are detached and the dictionary is emptied
        /// before the caller's Adds of a fresh set of positions; the totals are then recomputed, so
        /// they drop the cleared positions at once.
        /// </summary>
        public void Clear()
        {
            // Exceptions are caught and logged inside the task, so Wait does not rethrow them to
            // the caller.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {

                    // Handlers are detached before the dictionary is emptied, so the cleared
                    // positions stop waking the worker.
                    foreach (PositionViewData _view in this.dictionary.Values)
                    {
                        _view.PropertyChanged -= PositionViewData_PropertyChanged;
                    }
                    dictionary.Clear();
                    SumAll();
                }
                catch (Exception ex) { Logger.Exception(this, ex); }
            }).Wait();


        }

        public void Add(PositionViewData positionViewData)
        {
            // Returns before the position is stored, so totals read right after Add may still show
            // the old values.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {


                    // A key already present is ignored, so adding the same position twice neither
                    // replaces the stored entry nor attaches the handler twice.
                    if (!this.dictionary.ContainsKey(positionViewData.Key))
                    {

                        positionViewData.PropertyChanged += PositionViewData_PropertyChanged;

                        this.dictionary[positionViewData.Key] = positionViewData;

                        // The marker is queued before the worker is woken, so the pass it runs
                        // finds an entry and recomputes; a wake with an empty queue does nothing.
                        PositionQueue.Enqueue(positionViewData.Key);



                        // The lock makes concurrent Adds and change handlers create and start a
                        // single worker; its first Start runs a pass at once, and later calls only
                        // Resume it.
                        lock (workerLock)
                        {
                            if (worker_Position == null)
                            {
                                worker_Position = new Worker_Position(this);
                                worker_Position.Start();
                            }
                            else
                            {
                                worker_Position.Resume();
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            });
        }

        public void Remove(PositionViewData positionViewData)
        {
            // Unlike Add, removal recomputes the totals directly in this task instead of going
            // through the worker's delayed pass.
            System.Threading.Tasks.Task.Run(() =>
            {



                try
                {

                    if (this.dictionary.ContainsKey(positionViewData.Key))
                    {
                        // The handler is detached from the object passed in, so for the detach to
                        // take effect this must be the same instance as the one stored under that
                        // key.
                        positionViewData.PropertyChanged -= PositionViewData_PropertyChanged;

                        dictionary.TryRemove(positionViewData.Key, out _);

                        SumAll();
                    }

                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            });
        }

        /// <summary>
        /// Runs for every property change raised by a stored position, and each call starts its own
        /// thread-pool task; only the names listed below lead to a recompute, and all other names
        /// are ignored.
        /// </summary>
        private void PositionViewData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    switch (e.PropertyName)
                {
                    case nameof(YesterdayQty):
                    case nameof(TodaySellQty):
                    case nameof(WorkingShort):
                    case nameof(TodayBuyQty):
                    case nameof(TodayProfit):
                    case nameof(TodayNetQty):
                    case nameof(WorkingLong):
                    case nameof(MarketPrice):
                    case nameof(Quantity):
                    case nameof(YdOrgQty):
                    case nameof(FloatProfitByDate):
                    case nameof(CloseProfitByDate):
                    case nameof(SumShortQtyString):
                    case nameof(FloatProfitByTrade):
                    case nameof(CloseProfitByTrade):
                    case nameof(TdBSPnL):
                    case nameof(TodayTotalQty):
                    case nameof(IsCalculation):
                    case nameof(LongAvailable):
                    case nameof(ShortAvailable):
                    case nameof(UsedMargin):
                    case nameof(SumLongQtyString):
                    case nameof(CombLongPositionString):
                    case nameof(CombShortPositionString):


                        // A marker is queued only when none is pending, so a burst of changes adds
                        // at most one entry, and the worker is woken either way; for example, ten
                        // changes that arrive while a marker is still queued add nothing, and the
                        // SumAll that follows reads all their new values.
                        if (PositionQueue.Count == 0)
                        {
                            PositionQueue.Enqueue(e.PropertyName);
                        }

                            lock (workerLock)
                            {
                                if (worker_Position == null)
                                {
                                    worker_Position = new Worker_Position(this);
                                    worker_Position.Start();
                                }
                                else
                                {
                                    worker_Position.Resume();
                                }
                            }

                            break;
                        default:
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            });
        }

        #region Private Methods

        /// <summary>
        /// Entries, either position keys or property names, are never read; only whether the queue
        /// is empty matters to the change handler and to doSum.
        /// </summary>
        private ConcurrentQueue<string> PositionQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Shared by the thread-pool tasks and the worker thread, hence the concurrent type;
        /// enumerating Values works on a snapshot, so concurrent Adds do not disturb a running sum.
        /// </summary>
        private ConcurrentDictionary<string, PositionViewData> dictionary = new ConcurrentDictionary<string, PositionViewData>();

        //計算匯總
        public void doSum(object state)
        {



            // Called by Worker_Position on its own thread; when nothing is queued, the pass
            // returns at once without summing.
            if (PositionQueue.TryDequeue(out string result))
            {

                // The one-second wait lets more changes from the same burst land before the totals
                // are read, and it is also how long Stop may have to wait for a running pass.
                Thread.Sleep(1000);
                SumAll();
            }

        }

        /// <summary>
        /// Recomputes every total from scratch over the positions whose IsCalculation is true, so a
        /// position switched off drops out of all totals on the next pass; with no such positions,
        /// every quantity total becomes "0".
        /// </summary>
        private void SumAll()
        {

            long yesterdayQtyTotal = 0;
            long todayBuyQtyTotal = 0;
            long todaySellQtyTotal = 0;
            long quantityTotal = 0;
            decimal floatProfitByDateTotal = 0;
            decimal floatProfitByTradeTotal = 0;
            decimal todayProfitTotal = 0;
            decimal tdBSPnLTotal = 0;
            long todayTotalQtyTotal = 0;
            long todayNetQtyTotal = 0;
            long workingLongTotal = 0;
            long workingShortTotal = 0;
            decimal closeProfitByDateTotal = 0;
            decimal closeProfitByTradeTotal = 0;
            long YdOrgQtyTotal = 0;
            long LongAvailableTotal = 0;
            long ShortAvailableTotal = 0;
            decimal MarketPriceTotal = 0.00m;
            decimal UsedMarginTotal = 0.00m;
            long SumLongQty = 0;
            long SumShortQty = 0;
            long CombLongPositionTotal = 0;
            long CombShortPositionTotal = 0;

            // Example: IsCalculation true on two positions with YesterdayQty 3 and 5, and false on
            // a third with 10, gives YesterdayQtyString "8".
            foreach (PositionViewData single in this.dictionary.Values.Where(x => x.IsCalculation == true))
            {
                yesterdayQtyTotal += single.YesterdayQty;
                todayBuyQtyTotal += single.TodayBuyQty;
                todaySellQtyTotal += single.TodaySellQty;
                quantityTotal += single.Quantity;
                floatProfitByDateTotal += single.FloatProfitByDate;
                floatProfitByTradeTotal += single.FloatProfitByTrade;
                todayProfitTotal += single.TodayProfit;
                tdBSPnLTotal += single.TdBSPnL;
                todayTotalQtyTotal += single.TodayTotalQty;
                todayNetQtyTotal += single.TodayNetQty;
                workingLongTotal += single.WorkingLong;
                workingShortTotal += single.WorkingShort;
                closeProfitByDateTotal += single.CloseProfitByDate;
                closeProfitByTradeTotal += single.CloseProfitByTrade;
                YdOrgQtyTotal += single.YdOrgQty;
                LongAvailableTotal += single.LongAvailable;
                ShortAvailableTotal += single.ShortAvailable;
                MarketPriceTotal += single.MarketPrice;
                UsedMarginTotal += single.UsedMargin;
                SumLongQty += single.SumLongQty;
                SumShortQty += single.SumShortQty;

                CombLongPositionTotal += single.CombLongPosition;
                CombShortPositionTotal += single.CombShortPosition;

            }

            // Quantities use plain ToString, without group separators.
            YesterdayQtyString = yesterdayQtyTotal.ToString();
            TodayBuyQtyString = todayBuyQtyTotal.ToString();
            TodaySellQtyString = todaySellQtyTotal.ToString();
            QuantityString = quantityTotal.ToString();
            // TodayProfitString and TdBSPnLString set here are replaced by the formatted values
            // below.
            TodayProfitString = todayProfitTotal.ToString();
            TdBSPnLString = tdBSPnLTotal.ToString();
            TodayTotalQtyString = todayTotalQtyTotal.ToString();
            TodayNetQtyString = todayNetQtyTotal.ToString();
            WorkingLongString = workingLongTotal.ToString();
            WorkingShortString = workingShortTotal.ToString();
            YdOrgQtyString = YdOrgQtyTotal.ToString();
            LongAvailableString = LongAvailableTotal.ToString();
            ShortAvailableString = ShortAvailableTotal.ToString();
            SumLongQtyString = SumLongQty.ToString();
            SumShortQtyString = SumShortQty.ToString();
            CombLongPositionString = CombLongPositionTotal.ToString();
            CombShortPositionString = CombShortPositionTotal.ToString();

            // Money values use the current culture's N format with 0 or 2 decimals, depending on
            // the global margin setting; for example 12345.678 gives "12,346" under Integer and
            // "12,345.68" otherwise, in a culture that groups with commas.
            if (PositionView.gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
            {
                this.FloatProfitByDateString = floatProfitByDateTotal.ToString(@"N" + 0.ToString());
                this.FloatProfitByTradeString = floatProfitByTradeTotal.ToString(@"N" + 0.ToString());
                this.TodayProfitString = todayProfitTotal.ToString(@"N" + 0.ToString());
                this.TdBSPnLString = tdBSPnLTotal.ToString(@"N" + 0.ToString());
                this.CloseProfitByDateString = closeProfitByDateTotal.ToString(@"N" + 0.ToString());
                this.CloseProfitByTradeString = closeProfitByTradeTotal.ToString(@"N" + 0.ToString());
                this.MarketPriceString = MarketPriceTotal.ToString(@"N" + 0.ToString());
                this.UsedMarginString = UsedMarginTotal.ToString(@"N" + 0.ToString());
            }
            else
            {
                this.FloatProfitByDateString = floatProfitByDateTotal.ToString(@"N" + 2.ToString());
                this.FloatProfitByTradeString = floatProfitByTradeTotal.ToString(@"N" + 2.ToString());
                this.TodayProfitString = todayProfitTotal.ToString(@"N" + 2.ToString());
                this.TdBSPnLString = tdBSPnLTotal.ToString(@"N" + 2.ToString());
                this.CloseProfitByDateString = closeProfitByDateTotal.ToString(@"N" + 2.ToString());
                this.CloseProfitByTradeString = closeProfitByTradeTotal.ToString(@"N" + 2.ToString());
                this.MarketPriceString = MarketPriceTotal.ToString(@"N" + 2.ToString());
                this.UsedMarginString = UsedMarginTotal.ToString(@"N" + 2.ToString());
            }
        }

        /// <summary>
        /// Unlike the sums below, this one skips positions whose IsCalculation is false; the others
        /// total every stored position.
        /// </summary>
        private void SumYesterdayQty()
        {
            YesterdayQty = (from x in this.dictionary.Values where x.IsCalculation == true select x.YesterdayQty).Sum();
        }

        private void SumTodayBuyQty()
        {
            TodayBuyQty = (from x in this.dictionary.Values select x.TodayBuyQty).Sum();
        }

        private void SumTodaySellQty()
        {
            TodaySellQty = (from x in this.dictionary.Values select x.TodaySellQty).Sum();
        }

        private void SumQuantity()
        {
            Quantity = (from x in this.dictionary.Values select x.Quantity).Sum();
        }

        private void SumFloatProfitByDate()
        {
            FloatProfitByDate = (from x in this.dictionary.Values select x.FloatProfitByDate).Sum();
        }

        private void SumFloatProfitByTrade()
        {
            FloatProfitByTrade = (from x in this.dictionary.Values select x.FloatProfitByTrade).Sum();
        }

        private void SumTodayProfit()
        {
            TodayProfit = (from x in this.dictionary.Values select x.TodayProfit).Sum();
        }

        private void SumTodayTotalQty()
        {
            TodayTotalQty = (from x in this.dictionary.Values select x.TodayTotalQty).Sum();
        }

        private void SumTodayNetQty()
        {
            TodayNetQty = (from x in this.dictionary.Values select x.TodayNetQty).Sum();
        }

        private void SumWorkingLong()
        {
            WorkingLong = (from x in this.dictionary.Values select x.WorkingLong).Sum();
        }

        private void SumWorkingShort()
        {
            WorkingShort = (from x in this.dictionary.Values select x.WorkingShort).Sum();
        }

        private void SumCloseProfitByDate()
        {
            CloseProfitByDate = (from x in this.dictionary.Values select x.CloseProfitByDate).Sum();
        }

        private void SumCloseProfitByTrade()
        {
            CloseProfitByTrade = (from x in this.dictionary.Values select x.CloseProfitByTrade).Sum();
        }

        /// <summary>
        /// Stops the worker and blocks until its thread exits, which can include a running pass's
        /// one-second wait; it does nothing if no worker was ever started.
        /// </summary>
        public void Dispose()
        {
            if (worker_Position != null)
            {
                worker_Position.Stop();
            }
        }
        #endregion Private Methods
    }
}
