/*
 * Builds and fills a grid of option Greeks and position totals for one section, with one row or
 * column per month plus a total, summed over trading accounts. setSymbolCollect, or
 * OnFrameworkMessageEx once the month list arrives, fixes the section, marks the instance ready
 * and builds the summary rows with setGridData. updateMonthGreeks stores each account's month
 * figures in _mapAccToMonthGreeks. DoUpdateMonthGreeks then merges the accounts that pass the
 * view's account filter, can scale Greeks by each account's market premium, and writes the result
 * through setMonthData. The view field must be assigned before readiness, because most paths
 * dispatch work onto its controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using PositionMonitor.Views;

using Prism.Mvvm;
using Prism.Commands;
using Prism.Regions;

using I4Framework;
using static I4Framework.Define;

using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;

using PositionMonitor.DataModels;
using System.Windows.Media.Animation;
using System.Globalization;

namespace PositionMonitor.ViewModels
{
    /// <summary>
    /// Prism's BindableBase supplies SetProperty. The properties at the end of the class use it to
    /// store a value and raise PropertyChanged only when the value actually changes.
    /// </summary>
    public class PositionMonitorViewModel : BindableBase
    {
        /// <summary>
        /// Assigned from outside this class. setSymbolCollect, OnFrameworkMessageEx,
        /// OnAccountUpdate, setGridData and DoUpdateMonthGreeks all dereference it, so it has to be
        /// set before the section becomes ready or before any margin reply triggers a recompute.
        /// </summary>
        public PositionMonitor.Views.PositionMonitorView view;
        /// <summary>
        /// Backing field of Section. It is the key into _mapMonList and _mapSelect. The queued
        /// header update reads its prefix to choose the open-interest column texts.
        /// </summary>
        string _strSection;
        /// <summary>
        /// Backing field of IsReady. It stays false until a non-empty month list has been stored
        /// for the section.
        /// </summary>
        bool _isInitEnd = false;
        /// <summary>
        /// Set by QueryPos when it sends a request, so the readiness paths in setSymbolCollect and
        /// OnFrameworkMessageEx do not send a second one. Nothing in this class resets it.
        /// </summary>
        bool _isQueryPos = false;
        /// <summary>
        /// Selects how Greeks are merged and shown. Ori keeps the summed values and formats them as
        /// numbers. Per divides each account's Greeks by that account's market premium and formats
        /// the result as a percentage.
        /// </summary>
        public enum GreeksType
        {
            Ori,
            Per
        }
        /// <summary>
        /// Static, so the mode is shared by every instance and read by the static GreeksToDisplay.
        /// </summary>
        public static GreeksType m_GreeksType = GreeksType.Ori;
        /// <summary>
        /// Holds each section registered through setSymbolCollect. OnFrameworkMessageEx only
        /// completes the setup for a Section it finds here. Add throws if the same section is
        /// registered twice.
        /// </summary>
        Dictionary<string, string> _mapSelect = new Dictionary<string, string>();//Section,SymbolCollect(期权根产品代码)(md.SSE.510050)
        /// <summary>
        /// Maps a section to its month list. A section gets an entry only once its list is
        /// non-empty, and Add throws if the same section is added a second time.
        /// </summary>
        Dictionary<string, List<string>> _mapMonList = new Dictionary<string, List<string>>();
        /// <summary>
        /// The outer key is an account key, matched against the view's account filter and against
        /// the premium map. DoUpdateMonthGreeks looks up the inner keys as
        /// "&lt;underlying&gt;-&lt;month&gt;" and "&lt;underlying&gt;-Total". Every read and write
        /// in this class takes a lock on this dictionary.
        /// </summary>
        Dictionary<string, Dictionary<string, SumPosGreeks>> _mapAccToMonthGreeks = new Dictionary<string, Dictionary<string, SumPosGreeks>>(); //MonthOrDay,Account-SumPosGreeks
        /// <summary>
        /// Keys are "&lt;Section&gt;-&lt;Security&gt;", for example "Day-Total" or
        /// "Position-&lt;month&gt;", as built in setGridData.
        /// </summary>
        Dictionary<string, PositionSummary> _mapGreeksBinding = new Dictionary<string, PositionSummary>();//(month)-position,(month)-today,(Sum-position),(Sum-today)
        /// <summary>
        /// Backing collection of RowGreekSummaries. setGridData fills it only when the grid type is
        /// 2.
        /// </summary>
        ObservableCollection<PositionSummary> _positionSummariesByRow = new ObservableCollection<PositionSummary>();
        /// <summary>
        /// Type 1 binds columns through _mapGreeksBinding. Type 2 fills rows in RowGreekSummaries.
        /// </summary>
        int _nGridType = 1;//1,2
        /// <summary>
        /// When false, setGridData builds only total rows, and DoUpdateMonthGreeks and
        /// DoFilterAccount stop before they touch any month row.
        /// </summary>
        bool _isShowMonth = true;
        /// <summary>
        /// Decides whether Day rows are added to the grid-type-2 collection, and whether a Day
        /// total exists at all when months are hidden.
        /// </summary>
        bool _isShowToday = true;
        /// <summary>
        /// Chooses the total titles in setGridData. For grid type 2 with months shown, a true value
        /// hides the position row header.
        /// </summary>
        bool _isHideNoPos = true;
        /// <summary>
        /// While true, the position query waits until DoFilterAccount runs for the first time.
        /// After that, readiness triggers the query directly.
        /// </summary>
        bool _isFiistFilter = true;
        /// <summary>
        /// Maps "BrokerID-AccountID" to a market premium. The two margin callbacks write it and Per
        /// mode reads it. Only parsed, non-zero values are stored, and no entry is ever removed in
        /// this class.
        /// </summary>
        Dictionary<string, decimal> m_dicAccountMarketPremium = new Dictionary<string, decimal>();

        /// <summary>
        /// Does nothing. Event wiring happens in SetService, and the section setup happens in
        /// setSymbolCollect.
        /// </summary>
        public PositionMonitorViewModel()
        {
        }

        /// <summary>
        /// Detaches the two order-service handlers added in SetService. Each -= builds a new
        /// delegate, but it still removes the earlier one because delegate equality compares the
        /// target and the method.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Unsubscribing a delegate that was never added is a no-op for the event.
                PositionMonitorModule.OrderService.OnAccountUpdate -= new Action(OnAccountUpdate);
                PositionMonitorModule.OrderService.OnBalanceMargin -= new Action<BalanceMargin, string, bool>(OnBalanceMargin);
            }
            catch (Exception ex)
            {
                // Any exception is logged with its message only, at level 3, and is not rethrown.
                PositionMonitorModule.WriteLog(string.Format("{0}", ex.Message), 3);
            }
        }

        /// <summary>
        /// Margin queries are sent right away through OnAccountUpdate, before any section is ready.
        /// </summary>
        public void SetService()
        {
            PositionMonitorModule.OrderService.OnAccountUpdate += new Action(OnAccountUpdate);
            PositionMonitorModule.OrderService.OnBalanceMargin += new Action<BalanceMargin, string, bool>(OnBalanceMargin);
            // A direct call sends margin queries for the accounts known now, without waiting for
            // the event. Unless setSymbolCollect has already made the instance ready,
            // OnAccountUpdate returns right after those queries.
            OnAccountUpdate();
            // The OnSetTopic handler attached below reacts only to these two topic names. It
            // re-notifies every row so the values are formatted again.
            PositionMonitorModule.QuoteService.TopicSub("App_MarginIsInteger");
            PositionMonitorModule.QuoteService.TopicSub("App_ShortDollarGreeks");
            PositionMonitorModule.QuoteService.OnSetTopic += new Action<string, int, string, object>(QuoteService_OnSetTopic);
        }

        /// <summary>
        /// Handles the account-update event and is also called once from SetService. It re-queries
        /// margin for every current account. Once the instance is ready, it also drops the stored
        /// per-account Greeks and resets the grid, so totals are rebuilt only from updates that
        /// arrive afterwards.
        /// </summary>
        private void OnAccountUpdate()
        {
            List<TradingAccount> tradingAccounts = PositionMonitorModule.OrderService.GetTradingAccount(false);

            // Each reply comes back through OnQueryCompleted, which stores the premium and
            // triggers a recompute.
            foreach (TradingAccount current in tradingAccounts)
                PositionMonitorModule.OrderService.QueryMargin(current.BrokerId, current.AccountId, "", OnQueryCompleted);

            // Margin queries go out even before the section is ready. Everything after this line
            // needs the view and the month list, so it waits for IsReady.
            if (!IsReady)
                return;

            // Dropping the per-account Greeks forces a rebuild from fresh updateMonthGreeks calls
            // after an account change.
            lock (_mapAccToMonthGreeks)
            {
                _mapAccToMonthGreeks.Clear();
            }
            // With no accounts, the row bindings are dropped. When accounts exist but the bindings
            // are empty, the grid is rebuilt on the UI thread.
            if (tradingAccounts.Count == 0)
                _mapGreeksBinding.Clear();
            else if (_mapGreeksBinding.Count == 0)
            {
                // BeginInvoke queues chgGridData on the UI thread at Background priority and
                // returns at once, so the rebuild runs after this method has finished.
                view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { chgGridData(); });
            }
            // Runs only when the view's row grid has an ItemsSource. The column grid clear is
            // queued for the UI thread, while each row's ClearAll runs right here on the calling
            // thread.
            if (view.RowDataGrid.ItemsSource != null)
            {
                view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { view.clearColGrid(); });
                RowGreekSummaries.ForEach(x => x.ClearAll());
            }

        }

        //查询保证金
        private void OnQueryCompleted(BalanceMargin margin)
        {
            try
            {
                string strTopic = margin.BrokerID + "-" + margin.AccountID;
                // Only the base-currency row with a parseable, non-zero premium is stored. Any
                // other reply leaves the previous premium for the account in place. The key
                // "BrokerID-AccountID" has to match the account keys of _mapAccToMonthGreeks,
                // because the Per scaling looks the premium up by those keys.
                if (margin.CurrencyToClient == "BaseCurrency")
                {
                    decimal marketPremium;
                    if (decimal.TryParse(margin.MarketPremium, out marketPremium))
                    {
                        if (marketPremium != 0m)
                        {
                            lock (m_dicAccountMarketPremium)
                            {
                                m_dicAccountMarketPremium[strTopic] = marketPremium;

                                // The recompute runs while m_dicAccountMarketPremium is still
                                // locked. DoUpdateMonthGreeks takes the same lock again, which
                                // Monitor allows on the same thread. It also takes
                                // _mapAccToMonthGreeks.
                                DoUpdateMonthGreeks(null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // GetFrame(0) is the frame where the exception was thrown. GetFileLineNumber
                // returns 0 when no debug symbols are available, so the logged number can be 0.
                int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new String[] { ex.Message + "  " + line + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Handler for the OnBalanceMargin event attached in SetService. Only the BalanceMargin
        /// argument is read.
        /// </summary>
        public void OnBalanceMargin(BalanceMargin balanceMargin, string s, bool b)
        {
            try
            {
                // Pushed margin updates follow the same storage rules as the reply to QueryMargin
                // in OnQueryCompleted.
                string strTopic = balanceMargin.BrokerID + "-" + balanceMargin.AccountID;
                if (balanceMargin.CurrencyToClient == "BaseCurrency")
                {
                    decimal marketPremium;
                    if (decimal.TryParse(balanceMargin.MarketPremium, out marketPremium))
                    {
                        if (marketPremium != 0m)
                        {
                            lock (m_dicAccountMarketPremium)
                            {
                                m_dicAccountMarketPremium[strTopic] = marketPremium;

                                DoUpdateMonthGreeks(null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new String[] { ex.Message + "  " + line + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handler for OnSetTopic attached in SetService. Only the topic name is examined.
        /// </summary>
        void QuoteService_OnSetTopic(string strTopic, int arg2, string arg3, object arg4)
        {
            // A change to either display setting only re-formats the rows. The totals themselves
            // are not recomputed.
            if (strTopic == "App_MarginIsInteger" || strTopic == "App_ShortDollarGreeks")
            {
                // Both grid types are refreshed. Grid-type-2 rows are reached through
                // RowGreekSummaries and grid-type-1 columns through _mapGreeksBinding.
                RowGreekSummaries.ForEach(x => x.NotifyUpdate());
                foreach (var kv in _mapGreeksBinding)
                {
                    kv.Value.NotifyUpdate();
                }
            }
        }
        /// <summary>
        /// Second half of the setup that setSymbolCollect starts. When the section had no months
        /// yet, setSymbolCollect registered for this message group, and this handler finishes the
        /// same steps once the months appear.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The type test comes first, so a Group that is not a string is ignored instead of
                // failing on the cast.
                if (Group is string && ((string)Group) == "PositionMonitor_SymbolCollect")
                {
                    // Only a section already registered through setSymbolCollect is completed
                    // here, once its month list becomes available.
                    if (_mapSelect.ContainsKey(Section))
                    {
                        List<string> monList = PositionMonitorModule.getSymbolMonthList(Section);
                        // An empty list leaves the instance not ready and still registered for the
                        // group, so a later message can try again.
                        if (monList.Count > 0)
                        {
                            // IsReady must be set before QueryPos, because QueryPos does nothing
                            // while not ready.
                            IsReady = true;

                            PositionMonitorModule.WriteLog("OnFrameworkMessageEx:Ready", 0);

                            Func.UnRegisterMessage(this, "PositionMonitor_SymbolCollect");
                            // The position query waits for the first call to DoFilterAccount. If
                            // that call has already happened without sending a query, the query is
                            // sent now.
                            if (!_isQueryPos && !_isFiistFilter)
                                QueryPos();
                            // Dictionary.Add throws on a section that is already present, and the
                            // catch below logs it.
                            _mapMonList.Add(Section, monList);

                            // The headers and text blocks belong to the view, so this part is
                            // queued on the UI thread at Background priority. An exception inside
                            // the queued delegate, such as a missing column 14 to 16, is raised on
                            // the UI thread and does not reach the catch of this method.
                            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Threading.ThreadStart)delegate
                            {

                                // A section starting with "SSE." or "SZSE." uses a different set
                                // of resource texts for the open-interest columns 14 to 16 (CallOI,
                                // PutOI, NetOI: the same index as the property's case in the view's
                                // setBindValue).
                                if (_strSection.IndexOf("SSE.") == 0 || _strSection.IndexOf("SZSE.") == 0)
                                {
                                    view.RowDataGrid.Columns[14].Header = Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                                    view.RowDataGrid.Columns[15].Header = Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                                    view.RowDataGrid.Columns[16].Header = Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();
                                    view.txtCallOI.Text = Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                                    view.txtPutOI.Text = Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                                    view.txtNetOI.Text = Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();
                                }
                                else
                                {
                                    view.RowDataGrid.Columns[14].Header = Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                                    view.RowDataGrid.Columns[15].Header = Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                                    view.RowDataGrid.Columns[16].Header = Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                                    view.txtCallOI.Text = Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                                    view.txtPutOI.Text = Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                                    view.txtNetOI.Text = Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                                }

                                // The rows are rebuilt before the recompute, so
                                // DoUpdateMonthGreeks writes into the new row objects and not the
                                // discarded ones.
                                this.setGridData();
                                DoUpdateMonthGreeks(null);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, new String[] { ex.Message + "  " + line + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Formats the P&amp;L totals built in DoUpdateMonthGreeks. When ShortDollarGreeks is 1,
        /// the order service converts the number. Otherwise, under an en-US culture, 1234.56 gives
        /// "1,235" for the normal type and "1,234.56" for any other type.
        /// </summary>
        public static string DecimalToDisplay(decimal dval)
        {
            if (PositionMonitorModule.GobalSetting.ShortDollarGreeks == 1)
                return PositionMonitorModule.OrderService.ConvertToDollarGreeksString(dval);
            else
            {
                // N0 shows whole numbers and N2 shows two decimals. Both use the current culture's
                // group separator.
                if (PositionMonitorModule.GobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.IsNormalType)
                    return dval.ToString("N0");
                else
                    return dval.ToString("N2");
            }
        }
        /// <summary>
        /// Formats a Greek value according to the static m_GreeksType, so the same number is shown
        /// differently after GreeksClick changes the mode. The Ori branch follows exactly the same
        /// rules as DecimalToDisplay.
        /// </summary>
        public static string GreeksToDisplay(decimal greeks)
        {
            if (GreeksType.Ori  == m_GreeksType)
            {
                if (PositionMonitorModule.GobalSetting.ShortDollarGreeks == 1)
                    return PositionMonitorModule.OrderService.ConvertToDollarGreeksString(greeks);
                else
                {
                    if (PositionMonitorModule.GobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.IsNormalType)
                        return greeks.ToString("N0");
                    else
                        return greeks.ToString("N2");
                }
            }
            else
            {
                // With pattern 1 the percent sign follows the number directly. For example, 0.0512
                // gives "5.12%" and -0.0512 gives "-5.12%".
                NumberFormatInfo numFmt = new NumberFormatInfo();
                numFmt.PercentNegativePattern = 1;
                numFmt.PercentPositivePattern = 1;
                return greeks.ToString("P2", numFmt);
            }
        }

        /// <summary>
        /// Requests positions once the instance is ready. Before that it sends nothing and leaves
        /// _isQueryPos false, so a readiness path can still send the request later.
        /// </summary>
        public void QueryPos()
        {
            if (IsReady)
            {
                // The flag is raised before the request goes out, so it stays set even if
                // QueryPosition throws.
                _isQueryPos = true;
                // The request is tagged with this instance's hash code, so replies can be told
                // apart per monitor.
                PositionMonitorModule.OrderService.QueryPosition("", "", "",null, "monitor-" + this.GetHashCode());
            }
        }

        /// <summary>
        /// Starts the section setup. key becomes Section and its month list is fetched, and value
        /// is only stored in _mapSelect. With months present, the instance becomes ready at once.
        /// Otherwise OnFrameworkMessageEx completes the setup later.
        /// </summary>
        public void setSymbolCollect(string key, string value)
        {
            List<string> monList = PositionMonitorModule.getSymbolMonthList(key);
            // Section is set before the early return below, so OnFrameworkMessageEx can later find
            // it in _mapSelect.
            this.Section = key;
            // Add throws if the same key is registered twice.
            _mapSelect.Add(key, value);
            if (monList.Count > 0)
                _mapMonList.Add(key, monList);
            else
            {
                // With no months yet, the method waits for the framework message and IsReady stays
                // false. OnFrameworkMessageEx then finishes the setup.
                I4Framework.Func.RegisterMessage(this, "PositionMonitor_SymbolCollect", false);
                return;
            }

            // The instance becomes ready only here or in OnFrameworkMessageEx, and in both places
            // only after the month list has been stored.
            IsReady = true;

            PositionMonitorModule.WriteLog("setSymbolCollect:Ready", 0);

            // The same rule as in OnFrameworkMessageEx. The query is sent here only if
            // DoFilterAccount has already run once without sending it.
            if (!_isQueryPos && !_isFiistFilter)
                QueryPos();
            
            // Queued on the UI thread because it touches the view. The delegate reads _strSection
            // when it runs, not when it is queued.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Threading.ThreadStart)delegate
            {
                if (_strSection.IndexOf("SSE.") == 0 || _strSection.IndexOf("SZSE.") == 0)
                {
                    view.RowDataGrid.Columns[14].Header = Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                    view.RowDataGrid.Columns[15].Header = Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                    view.RowDataGrid.Columns[16].Header = Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();
                    view.txtCallOI.Text = Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                    view.txtPutOI.Text = Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                    view.txtNetOI.Text = Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();
                    
                }
                else
                {
                    view.RowDataGrid.Columns[14].Header = Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                    view.RowDataGrid.Columns[15].Header = Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                    view.RowDataGrid.Columns[16].Header = Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                    view.txtCallOI.Text = Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                    view.txtPutOI.Text = Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                    view.txtNetOI.Text = Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                    
                }

                this.setGridData();
                DoUpdateMonthGreeks(null);
            });
        }

        /// <summary>
        /// Rebuilds the rows and then refills them. The order matters: setGridData replaces the row
        /// objects and, for grid type 1, clears _mapGreeksBinding. Without the refill after it, the
        /// new rows would keep only what their constructors set.
        /// </summary>
        public void chgGridData()
        {
            setGridData();
            DoUpdateMonthGreeks(null);
        }

        
        /// <summary>
        /// Switching the mode does not recompute directly. The totals refresh when the margin
        /// replies arrive and reach DoUpdateMonthGreeks. A reply whose premium is zero or cannot be
        /// parsed triggers no refresh.
        /// </summary>
        public void GreeksClick(GreeksType greeksType)
        {
            // The field is static, so this switch applies to every instance and to both static
            // formatters.
            m_GreeksType = greeksType;
            // Re-querying margin for each account is what leads to the recompute, through
            // OnQueryCompleted.
            List<TradingAccount> tradingAccounts = PositionMonitorModule.OrderService.GetTradingAccount(false);
            foreach (TradingAccount current in tradingAccounts)
                PositionMonitorModule.OrderService.QueryMargin(current.BrokerId, current.AccountId, "", OnQueryCompleted);
        }

        /// <summary>
        /// Creates fresh PositionSummary rows for the section. With months shown, there is a Day
        /// row and a Position row per month plus the two totals. With months hidden, there are
        /// totals only. Grid type 1 registers the rows in _mapGreeksBinding and rebuilds the view's
        /// columns. Grid type 2 puts them in RowGreekSummaries and adjusts the row headers. The new
        /// rows are not filled here, so callers follow with DoUpdateMonthGreeks.
        /// </summary>
        private void setGridData()
        {
            string posTitle = Func.GetResource("PositionMonitor.TotalPos", "Position").ToString();
            string todayTitle = Func.GetResource("PositionMonitor.TodayPos", "Day").ToString();
            List<PositionSummary> positionSummaries = new List<PositionSummary>();
            List<PositionSummary> positionSummaries_Day = new List<PositionSummary>();
           
            if (_isShowMonth)
            {
                // A section with no stored months yields no rows at all here, so both lists stay
                // empty and the grid ends up with no rows.
                if (_mapMonList.ContainsKey(_strSection))
                {
                    foreach (string mon in _mapMonList[_strSection])
                    {
                        // The Day row and the Position row of one month are built on this same
                        // Position instance.
                        var item = new Position();
                        // The label drops the first two characters of the month, so a month string
                        // shorter than two characters throws here.
                        PositionSummary summary = new PositionSummary(item, 0, mon.Substring(2));
                        // Security keeps the full month string, which DoUpdateMonthGreeks,
                        // DoFilterAccount and getColumnSummary use as part of their lookup keys.
                        // The label drops its first two characters.
                        summary.Security = mon;
                        summary.Section = "Day";
                        summary.isBlock = true;
                        positionSummaries_Day.Add(summary);

                        PositionSummary sposmm = new PositionSummary(item, 0, mon.Substring(2));
                        sposmm.Security = mon;
                        sposmm.Section = "Position";
                        sposmm.isBlock = true;
                        positionSummaries.Add(sposmm);
                    }

                    string title;
                    // With IsHideNoPos, the Position total title is the position text followed by
                    // the sum text. Otherwise it is the sum text alone.
                    if (IsHideNoPos)
                        title = string.Format("{0}{1}", Func.GetResource("PositionMonitor.TotalPos", "Position"), Func.GetResource("PositionTracker.TGrid00", "Sum"));
                    else
                        title = Func.GetResource("PositionTracker.TGrid00", "Sum").ToString();
                    // Each total gets its own empty Position and the Security "Total", which is
                    // what the "-Total" lookups in DoUpdateMonthGreeks and DoFilterAccount match.
                    PositionSummary summaryPos_month = new PositionSummary(new Position(), 0, title);
                    summaryPos_month.Security = "Total";
                    summaryPos_month.Section = "Position";
                    summaryPos_month.isBlock = false;
                    positionSummaries.Add(summaryPos_month);

                    
                    // When IsHideNoPos is false, the Day total reuses the plain "Sum" title set
                    // above. Substring(0, 2) needs a resource text of at least two characters.
                    if (IsHideNoPos)
                        title = string.Format("{0}{1}", Func.GetResource("PositionMonitor.TodayPos", "Today").ToString().Substring(0, 2), Func.GetResource("PositionTracker.TGrid00", "Sum"));
                    // In month mode this Day total is created even when IsShowToday is false. Grid
                    // type 2 then leaves it out of RowGreekSummaries, while grid type 1 still
                    // binds it under "Day-Total".
                    PositionSummary summaryDay_month = new PositionSummary(new Position(), 0, title);
                    summaryDay_month.Security = "Total";
                    summaryDay_month.Section = "Day";
                    summaryDay_month.isBlock = false;
                    positionSummaries_Day.Add(summaryDay_month);

                    // Only the last position row, the total, is marked visible.
                    positionSummaries[positionSummaries.Count - 1].IsVisibility = true;
                }
            }
            else
            {
                // With months hidden, there is one Position total titled with the position text. A
                // Day total exists only when IsShowToday is true, and unlike the month-mode totals
                // it is marked isBlock true.
                PositionSummary summaryNone = new PositionSummary(new Position(), 0, posTitle);
                summaryNone.Security = "Total";
                summaryNone.Section = "Position";
                summaryNone.isBlock = false;
                positionSummaries.Add(summaryNone);

                if (IsShowToday)
                {
                    PositionSummary summaryNone2 = new PositionSummary(new Position(), 0, todayTitle);
                    summaryNone2.Security = "Total";
                    summaryNone2.Section = "Day";
                    summaryNone2.isBlock = true;
                    positionSummaries_Day.Add(summaryNone2);
                }
            }

            // Only grid types 1 and 2 are handled. Any other value leaves both the bindings and
            // the row collection as they were.
            if (_nGridType == 1)
            {
                // The bindings are cleared first because the old row objects are being replaced.
                // Otherwise the Add calls below would throw on the old keys.
                _mapGreeksBinding.Clear();
                foreach (PositionSummary item in positionSummaries)
                {
                    string key = string.Format("{0}-{1}", item.Section, item.Security);
                    // Add throws if a key repeats, for example a duplicated month in the month
                    // list.
                    _mapGreeksBinding.Add(key, item);
                }
                // Day rows are bound after the position rows, under keys such as "Day-Total" or
                // "Day-<month>".
                foreach (PositionSummary item in positionSummaries_Day)
                {
                    string key = string.Format("{0}-{1}", item.Section, item.Security);
                    _mapGreeksBinding.Add(key, item);
                }

                // Column names are the section's months when months are shown, and otherwise the
                // two resource texts for position and today. An absent month list gives an empty
                // column list.
                List<string> ColumnGridList = new List<string>();

                if (_isShowMonth)
                {
                    if (_mapMonList.ContainsKey(_strSection))
                        ColumnGridList = _mapMonList[_strSection].ToList();
                }
                else
                {
                    string resInfo = Func.GetResource("PositionMonitor.TotalPos", "Position").ToString();
                    string _strTodayPos = Func.GetResource("PositionMonitor.TodayPos", "Position").ToString();
                    ColumnGridList.Add(resInfo);
                    ColumnGridList.Add(_strTodayPos);
                }

                view.resetColGrid(ColumnGridList);
            }
            else if (_nGridType == 2)
            {
                // The same collection object is cleared and refilled instead of replaced, so the
                // RowGreekSummaries property raises no change notification. The collection raises
                // its own change events instead.
                RowGreekSummaries.Clear();

                // The position row header is visible only when months are shown and IsHideNoPos is
                // false. Otherwise it is Hidden, which still keeps its layout space.
                if (IsShowMonth && !IsHideNoPos)
                    view.RowGridHeader.Visibility = Visibility.Visible;
                else
                    view.RowGridHeader.Visibility = Visibility.Hidden;

                foreach (PositionSummary item in positionSummaries)
                {
                    RowGreekSummaries.Add(item);
                }
                // Day rows are appended after all position rows, so the position block always
                // comes first in the collection.
                if (IsShowToday)
                {
                    view.DayRowHeader.Visibility = Visibility.Visible;
                    foreach (PositionSummary item in positionSummaries_Day)
                    {
                        RowGreekSummaries.Add(item);
                    }
                }
                else view.DayRowHeader.Visibility = Visibility.Hidden;

                {
                    // The header height grows 22 per position row. For example, 3 rows give 25 +
                    // 66 - 40 = 51.
                    double ddd = 25 + (positionSummaries.Count) * 22 - 40;
                    // The (int) cast truncates toward zero before the value is assigned.
                    view.PosRowHeader.Height = (int)ddd;
                }

            }
        }

        /// <summary>
        /// Stores one account's latest month figures and then recomputes. sAccount becomes the
        /// outer key, which is matched against the account filter and the premium map. Incoming
        /// inner keys replace earlier entries with the same key. Earlier keys that are absent from
        /// mapMonthGreeks stay as they were until OnAccountUpdate clears everything.
        /// </summary>
        public void updateMonthGreeks(string sAccount, Dictionary<string, SumPosGreeks> mapMonthGreeks)
        {
            lock (_mapAccToMonthGreeks)
            {
                try
                {
                    Dictionary<string, SumPosGreeks> dictionary = null;
                    if (_mapAccToMonthGreeks.ContainsKey(sAccount))
                    {
                        dictionary = _mapAccToMonthGreeks[sAccount];
                    }
                    else
                    {
                        dictionary = new Dictionary<string, SumPosGreeks>();
                        // The inner dictionary is created on the first update for an account.
                        _mapAccToMonthGreeks[sAccount] = dictionary;
                    }
                    foreach (var keyValuePair in mapMonthGreeks)
                    {
                        // The SumPosGreeks objects are stored as given, not copied, so any later
                        // change the caller makes to them shows up in the next recompute.
                        if (!dictionary.ContainsKey(keyValuePair.Key))
                            dictionary.Add(keyValuePair.Key, keyValuePair.Value);
                        else
                            dictionary[keyValuePair.Key] = keyValuePair.Value;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here, for example a null sAccount or a null mapMonthGreeks, is
                    // logged, and the recompute after the lock still runs.
                    int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new String[] { ex.Message + "  " + line + Environment.NewLine + ex.StackTrace });
                }
            }
            // The recompute runs after the lock is released. DoUpdateMonthGreeks takes the lock
            // again on its own.
            DoUpdateMonthGreeks(null);
        }

        /// <summary>
        /// Merges the stored per-account figures into one SumPosGreeks per key and writes them into
        /// the rows. mapMonth maps each month to its section, and null stands for every month of
        /// Section. After the rows are filled, it brings the menu check marks in line on the UI
        /// thread. Exceptions are logged and not thrown.
        /// </summary>
        private void DoUpdateMonthGreeks(Dictionary<string, string> mapMonth)
        {
            try
            {
                if (mapMonth == null)
                {
                    // With no explicit months, every month of the current section is used. If
                    // Section is null, mapMonth stays null and nothing is updated.
                    if (this.Section != null)
                    {
                        mapMonth = new Dictionary<string, string>();
                        if (this._mapMonList.ContainsKey(this.Section))
                        {
                            foreach (string month in this._mapMonList[this.Section])
                            {
                                mapMonth.Add(month, this.Section);
                            }
                        }
                    }
                }
                // A section with no months, or a null Section, ends the call here without touching
                // any row or menu.
                if (mapMonth != null && mapMonth.Count > 0)
                {
                    // A new combined dictionary is built on each call, so every total is rebuilt
                    // from the stored account data and nothing accumulates from one call to the
                    // next.
                    Dictionary<string, SumPosGreeks> dictionary = new Dictionary<string, SumPosGreeks>();
                    lock (this._mapAccToMonthGreeks)
                    {
                        try
                        {
                            // The iteration runs inside the lock, so updateMonthGreeks and
                            // OnAccountUpdate cannot change the dictionary during the loop. Such a
                            // change would make the enumeration throw.
                            foreach (KeyValuePair<string, Dictionary<string, SumPosGreeks>> item in this._mapAccToMonthGreeks)
                            {
                                // An empty account filter means every account counts. Otherwise
                                // only the listed account keys are merged into the totals.
                                if (this.view.list_filter_account.Count == 0 || this.view.list_filter_account.IndexOf(item.Key) >= 0)
                                {
                                    foreach (KeyValuePair<string, SumPosGreeks> keyValuePair in item.Value)
                                    {
                                        if (!dictionary.ContainsKey(keyValuePair.Key))
                                        {
                                            // The first account that supplies a key seeds the
                                            // combined entry with the object returned by Clone.
                                            // Every later account for the same key goes to the
                                            // else branch and is added onto that object. So the
                                            // loop never writes through keyValuePair.Value into
                                            // _mapAccToMonthGreeks, except through whatever Clone
                                            // returns.
                                            dictionary[keyValuePair.Key] = keyValuePair.Value.Clone();
                                            // In Ori mode the Greeks are copied back unchanged
                                            // from the source. In Per mode each Greek is divided
                                            // by the market premium of this account (item.Key), so
                                            // the result is a fraction of that premium. For
                                            // example, D_Delta 50000 with a premium of 1000000
                                            // gives 0.05, shown as "5.00%". If the account has no
                                            // stored premium, the seeded entry keeps whatever
                                            // values Clone produced.
                                            if (PositionMonitorViewModel.GreeksType.Ori == m_GreeksType)
                                            {
                                                dictionary[keyValuePair.Key].D_Delta = keyValuePair.Value.D_Delta;
                                                dictionary[keyValuePair.Key].D_Gamma = keyValuePair.Value.D_Gamma;
                                                dictionary[keyValuePair.Key].D_1PctGamma = keyValuePair.Value.D_1PctGamma;
                                                dictionary[keyValuePair.Key].D_Theta = keyValuePair.Value.D_Theta;
                                                dictionary[keyValuePair.Key].D_Vega = keyValuePair.Value.D_Vega;
                                                dictionary[keyValuePair.Key].D_Rho = keyValuePair.Value.D_Rho;
                                                dictionary[keyValuePair.Key].D_Charm = keyValuePair.Value.D_Charm;
                                                dictionary[keyValuePair.Key].D_Vanna = keyValuePair.Value.D_Vanna;
                                                dictionary[keyValuePair.Key].D_1PctVanna = keyValuePair.Value.D_1PctVanna;
                                                dictionary[keyValuePair.Key].D_1PctTdVanna = keyValuePair.Value.D_1PctTdVanna;
                                                dictionary[keyValuePair.Key].D_Vomma = keyValuePair.Value.D_Vomma;
                                                dictionary[keyValuePair.Key].D_Speed = keyValuePair.Value.D_Speed;
                                                dictionary[keyValuePair.Key].D_Zomma = keyValuePair.Value.D_Zomma;
                                                dictionary[keyValuePair.Key].D_SqrtVega = keyValuePair.Value.D_SqrtVega;
                                                dictionary[keyValuePair.Key].D_TdSqrtVega = keyValuePair.Value.D_TdSqrtVega;
                                                // An underlying delta equal to long.MinValue is not
                                                // copied, so the seeded entry keeps the value
                                                // produced by Clone.
                                                if (keyValuePair.Value.Underlying_D_Delta != long.MinValue)
                                                    dictionary[keyValuePair.Key].Underlying_D_Delta = keyValuePair.Value.Underlying_D_Delta;
                                                dictionary[keyValuePair.Key].D_TdDelta = keyValuePair.Value.D_TdDelta;
                                                dictionary[keyValuePair.Key].D_TdGamma = keyValuePair.Value.D_TdGamma;
                                                dictionary[keyValuePair.Key].D_1PctTdGamma = keyValuePair.Value.D_1PctTdGamma;
                                                dictionary[keyValuePair.Key].D_TdVega = keyValuePair.Value.D_TdVega;
                                                dictionary[keyValuePair.Key].D_TdTheta = keyValuePair.Value.D_TdTheta;
                                                dictionary[keyValuePair.Key].D_TdRho = keyValuePair.Value.D_TdRho;
                                                dictionary[keyValuePair.Key].D_TdCharm = keyValuePair.Value.D_TdCharm;
                                                dictionary[keyValuePair.Key].D_TdVanna = keyValuePair.Value.D_TdVanna;
                                                dictionary[keyValuePair.Key].D_TdVomma = keyValuePair.Value.D_TdVomma;
                                                dictionary[keyValuePair.Key].D_TdSpeed = keyValuePair.Value.D_TdSpeed;
                                                dictionary[keyValuePair.Key].D_TdZomma = keyValuePair.Value.D_TdZomma;
                                                if (keyValuePair.Value.Underlying_D_TdDelta != long.MinValue)
                                                    dictionary[keyValuePair.Key].Underlying_D_TdDelta = keyValuePair.Value.Underlying_D_TdDelta;
                                            }
                                            else if (PositionMonitorViewModel.GreeksType.Per == m_GreeksType)
                                            {
                                                lock (m_dicAccountMarketPremium) // m_dicAccountMarketPremium在多线程修改，这里加锁
                                                {
                                                    decimal dMarketPremium;
                                                    if (m_dicAccountMarketPremium.TryGetValue(item.Key, out dMarketPremium))
                                                    {
                                                        // Zero is excluded because decimal division by zero
                                                        // throws DivideByZeroException. The callbacks that
                                                        // fill the premium map already skip zero values.
                                                        if ((dMarketPremium != long.MinValue) && dMarketPremium != 0m)
                                                        {
                                                            dictionary[keyValuePair.Key].D_Delta = keyValuePair.Value.D_Delta / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Gamma = keyValuePair.Value.D_Gamma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_1PctGamma = keyValuePair.Value.D_1PctGamma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Theta = keyValuePair.Value.D_Theta / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Vega = keyValuePair.Value.D_Vega / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Rho = keyValuePair.Value.D_Rho / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Charm = keyValuePair.Value.D_Charm / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Vanna = keyValuePair.Value.D_Vanna / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_1PctVanna = keyValuePair.Value.D_1PctVanna / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_1PctTdVanna = keyValuePair.Value.D_1PctTdVanna / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Vomma = keyValuePair.Value.D_Vomma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Speed = keyValuePair.Value.D_Speed / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_Zomma = keyValuePair.Value.D_Zomma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_SqrtVega = keyValuePair.Value.D_SqrtVega / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdSqrtVega = keyValuePair.Value.D_TdSqrtVega / dMarketPremium;

                                                            // Both underlying deltas follow the same
                                                            // long.MinValue rule as in Ori mode before they are
                                                            // divided.
                                                            if (keyValuePair.Value.Underlying_D_Delta != long.MinValue)
                                                                dictionary[keyValuePair.Key].Underlying_D_Delta = keyValuePair.Value.Underlying_D_Delta / dMarketPremium;

                                                            dictionary[keyValuePair.Key].D_TdDelta = keyValuePair.Value.D_TdDelta / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdGamma = keyValuePair.Value.D_TdGamma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_1PctTdGamma = keyValuePair.Value.D_1PctTdGamma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdVega = keyValuePair.Value.D_TdVega / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdTheta = keyValuePair.Value.D_TdTheta / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdRho = keyValuePair.Value.D_TdRho / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdCharm = keyValuePair.Value.D_TdCharm / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdVanna = keyValuePair.Value.D_TdVanna / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdVomma = keyValuePair.Value.D_TdVomma / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdSpeed = keyValuePair.Value.D_TdSpeed / dMarketPremium;
                                                            dictionary[keyValuePair.Key].D_TdZomma = keyValuePair.Value.D_TdZomma / dMarketPremium;
                                                            if (keyValuePair.Value.Underlying_D_TdDelta != long.MinValue)
                                                                dictionary[keyValuePair.Key].Underlying_D_TdDelta = keyValuePair.Value.Underlying_D_TdDelta / dMarketPremium;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            SumPosGreeks sumPosGreeks = dictionary[keyValuePair.Key];
                                            // Each account is scaled by its own premium before the
                                            // addition. In Per mode the total is therefore a sum
                                            // of per-account fractions, not the combined Greeks
                                            // divided by a combined premium. For example, 0.05
                                            // plus 0.02 gives 0.07. An account with no usable
                                            // premium adds nothing to the Greeks in Per mode.
                                            if (PositionMonitorViewModel.GreeksType.Ori == m_GreeksType)
                                            {
                                                sumPosGreeks.D_Delta += keyValuePair.Value.D_Delta;
                                                sumPosGreeks.D_Gamma += keyValuePair.Value.D_Gamma;
                                                sumPosGreeks.D_1PctGamma += keyValuePair.Value.D_1PctGamma;
                                                sumPosGreeks.D_Theta += keyValuePair.Value.D_Theta;
                                                sumPosGreeks.D_Vega += keyValuePair.Value.D_Vega;
                                                sumPosGreeks.D_Rho += keyValuePair.Value.D_Rho;
                                                sumPosGreeks.D_Charm += keyValuePair.Value.D_Charm;
                                                sumPosGreeks.D_Vanna += keyValuePair.Value.D_Vanna;
                                                sumPosGreeks.D_1PctVanna += keyValuePair.Value.D_1PctVanna;
                                                sumPosGreeks.D_1PctTdVanna += keyValuePair.Value.D_1PctTdVanna;
                                                sumPosGreeks.D_Vomma += keyValuePair.Value.D_Vomma;
                                                sumPosGreeks.D_Speed += keyValuePair.Value.D_Speed;
                                                sumPosGreeks.D_Zomma += keyValuePair.Value.D_Zomma;
                                                // long.MinValue marks an underlying delta with no
                                                // value, and such an entry is skipped rather than
                                                // added.
                                                if (keyValuePair.Value.Underlying_D_Delta != long.MinValue) sumPosGreeks.Underlying_D_Delta += keyValuePair.Value.Underlying_D_Delta;
                                                sumPosGreeks.D_SqrtVega += keyValuePair.Value.D_SqrtVega;
                                                sumPosGreeks.D_TdSqrtVega += keyValuePair.Value.D_TdSqrtVega;

                                                sumPosGreeks.D_TdDelta += keyValuePair.Value.D_TdDelta;
                                                sumPosGreeks.D_TdGamma += keyValuePair.Value.D_TdGamma;
                                                sumPosGreeks.D_1PctTdGamma += keyValuePair.Value.D_1PctTdGamma;
                                                sumPosGreeks.D_TdVega += keyValuePair.Value.D_TdVega;
                                                sumPosGreeks.D_TdTheta += keyValuePair.Value.D_TdTheta;
                                                sumPosGreeks.D_TdRho += keyValuePair.Value.D_TdRho;
                                                sumPosGreeks.D_TdCharm += keyValuePair.Value.D_TdCharm;
                                                sumPosGreeks.D_TdVanna += keyValuePair.Value.D_TdVanna;
                                                sumPosGreeks.D_TdVomma += keyValuePair.Value.D_TdVomma;
                                                sumPosGreeks.D_TdSpeed += keyValuePair.Value.D_TdSpeed;
                                                sumPosGreeks.D_TdZomma += keyValuePair.Value.D_TdZomma;
                                                if (keyValuePair.Value.Underlying_D_TdDelta != long.MinValue) sumPosGreeks.Underlying_D_TdDelta += keyValuePair.Value.Underlying_D_TdDelta;
                                            }
                                            else if (PositionMonitorViewModel.GreeksType.Per == m_GreeksType)
                                            {
                                                lock (m_dicAccountMarketPremium) // m_dicAccountMarketPremium在多线程修改，这里加锁
                                                {
                                                    decimal dMarketPremium;
                                                    if (m_dicAccountMarketPremium.TryGetValue(item.Key, out dMarketPremium))
                                                    {
                                                        if ((dMarketPremium != long.MinValue) && dMarketPremium != 0m)
                                                        {
                                                            sumPosGreeks.D_Delta += keyValuePair.Value.D_Delta / dMarketPremium;
                                                            sumPosGreeks.D_Gamma += keyValuePair.Value.D_Gamma / dMarketPremium;
                                                            sumPosGreeks.D_1PctGamma += keyValuePair.Value.D_1PctGamma / dMarketPremium;
                                                            sumPosGreeks.D_Theta += keyValuePair.Value.D_Theta / dMarketPremium;
                                                            sumPosGreeks.D_Vega += keyValuePair.Value.D_Vega / dMarketPremium;
                                                            sumPosGreeks.D_Rho += keyValuePair.Value.D_Rho / dMarketPremium;
                                                            sumPosGreeks.D_Charm += keyValuePair.Value.D_Charm / dMarketPremium;
                                                            sumPosGreeks.D_Vanna += keyValuePair.Value.D_Vanna / dMarketPremium;
                                                            sumPosGreeks.D_1PctVanna += keyValuePair.Value.D_1PctVanna / dMarketPremium;
                                                            sumPosGreeks.D_1PctTdVanna += keyValuePair.Value.D_1PctTdVanna / dMarketPremium;
                                                            sumPosGreeks.D_Vomma += keyValuePair.Value.D_Vomma / dMarketPremium;
                                                            sumPosGreeks.D_Speed += keyValuePair.Value.D_Speed / dMarketPremium;
                                                            sumPosGreeks.D_Zomma += keyValuePair.Value.D_Zomma / dMarketPremium;
                                                            sumPosGreeks.D_SqrtVega += keyValuePair.Value.D_SqrtVega / dMarketPremium;
                                                            sumPosGreeks.D_TdSqrtVega += keyValuePair.Value.D_TdSqrtVega / dMarketPremium;

                                                            if (keyValuePair.Value.Underlying_D_Delta != long.MinValue)
                                                                sumPosGreeks.Underlying_D_Delta += keyValuePair.Value.Underlying_D_Delta / dMarketPremium;

                                                            sumPosGreeks.D_TdDelta += keyValuePair.Value.D_TdDelta / dMarketPremium;
                                                            sumPosGreeks.D_TdGamma += keyValuePair.Value.D_TdGamma / dMarketPremium;
                                                            sumPosGreeks.D_1PctTdGamma += keyValuePair.Value.D_1PctTdGamma / dMarketPremium;
                                                            sumPosGreeks.D_TdVega += keyValuePair.Value.D_TdVega / dMarketPremium;
                                                            sumPosGreeks.D_TdTheta += keyValuePair.Value.D_TdTheta / dMarketPremium;
                                                            sumPosGreeks.D_TdRho += keyValuePair.Value.D_TdRho / dMarketPremium;
                                                            sumPosGreeks.D_TdCharm += keyValuePair.Value.D_TdCharm / dMarketPremium;
                                                            sumPosGreeks.D_TdVanna += keyValuePair.Value.D_TdVanna / dMarketPremium;
                                                            sumPosGreeks.D_TdVomma += keyValuePair.Value.D_TdVomma / dMarketPremium;
                                                            sumPosGreeks.D_TdSpeed += keyValuePair.Value.D_TdSpeed / dMarketPremium;
                                                            sumPosGreeks.D_TdZomma += keyValuePair.Value.D_TdZomma / dMarketPremium;
                                                            if (keyValuePair.Value.Underlying_D_TdDelta != long.MinValue)
                                                                sumPosGreeks.Underlying_D_TdDelta += keyValuePair.Value.Underlying_D_TdDelta / dMarketPremium;
                                                        }
                                                    }
                                                }
                                            }
                                            // The fields from here on are added in both Greek
                                            // modes and are never scaled by premium. Only accounts
                                            // after the first come through this branch; the first
                                            // account's values arrive through the clone.
                                            sumPosGreeks.TdTimeValue += keyValuePair.Value.TdTimeValue;
                                            sumPosGreeks.TotalTimeValue += keyValuePair.Value.TotalTimeValue;
                                            sumPosGreeks.D_BSFill += keyValuePair.Value.D_BSFill;
                                            sumPosGreeks.D_BuyFill += keyValuePair.Value.D_BuyFill;
                                            sumPosGreeks.D_SellFill += keyValuePair.Value.D_SellFill;
                                            // int.MinValue marks an open-interest field with no
                                            // value. Two real values are added together. If the
                                            // running total has no value yet, it takes the
                                            // incoming value. An incoming field with no value is
                                            // ignored. For example, MinValue then 5 gives 5, 5
                                            // then MinValue stays 5, and 5 then 3 gives 8. A plain
                                            // += would add to int.MinValue and the result would
                                            // wrap around.
                                            if (sumPosGreeks.D_CallOI != int.MinValue && keyValuePair.Value.D_CallOI != int.MinValue)
                                                sumPosGreeks.D_CallOI += keyValuePair.Value.D_CallOI;
                                            else if (keyValuePair.Value.D_CallOI != int.MinValue)
                                                sumPosGreeks.D_CallOI = keyValuePair.Value.D_CallOI;
                                            if (sumPosGreeks.D_PutOI != int.MinValue && keyValuePair.Value.D_PutOI != int.MinValue)
                                                sumPosGreeks.D_PutOI += keyValuePair.Value.D_PutOI;
                                            else if (keyValuePair.Value.D_PutOI != int.MinValue)
                                                sumPosGreeks.D_PutOI = keyValuePair.Value.D_PutOI;
                                            if (sumPosGreeks.D_TdCallOI != int.MinValue && keyValuePair.Value.D_TdCallOI != int.MinValue)
                                                sumPosGreeks.D_TdCallOI += keyValuePair.Value.D_TdCallOI;
                                            else if (keyValuePair.Value.D_TdCallOI != int.MinValue)
                                                sumPosGreeks.D_TdCallOI = keyValuePair.Value.D_TdCallOI;
                                            if (sumPosGreeks.D_TdPutOI != int.MinValue && keyValuePair.Value.D_TdPutOI != int.MinValue)
                                                sumPosGreeks.D_TdPutOI += keyValuePair.Value.D_TdPutOI;
                                            else if (keyValuePair.Value.D_TdPutOI != int.MinValue)
                                                sumPosGreeks.D_TdPutOI = keyValuePair.Value.D_TdPutOI;
                                            // P&L totals and order, deal and delete counts are
                                            // plain sums with no missing-value marker.
                                            sumPosGreeks.TotalPnL += keyValuePair.Value.TotalPnL;
                                            // Each display string is rebuilt right after its
                                            // number changes, so the text always matches the
                                            // running total in the current display format.
                                            sumPosGreeks.TotalPnLString = PositionMonitorViewModel.DecimalToDisplay(sumPosGreeks.TotalPnL);
                                            sumPosGreeks.TotalTheoPnL += keyValuePair.Value.TotalTheoPnL;
                                            sumPosGreeks.TotalTheoPnLString = PositionMonitorViewModel.DecimalToDisplay(sumPosGreeks.TotalTheoPnL);
                                            sumPosGreeks.D_LongOI += keyValuePair.Value.D_LongOI;
                                            sumPosGreeks.D_ShortOI += keyValuePair.Value.D_ShortOI;
                                            sumPosGreeks.D_TdOpenQty += keyValuePair.Value.D_TdOpenQty;
                                            sumPosGreeks.OrderNumbers += keyValuePair.Value.OrderNumbers;
                                            sumPosGreeks.DealNumbers += keyValuePair.Value.DealNumbers;
                                            sumPosGreeks.DeleteNumbers += keyValuePair.Value.DeleteNumbers;
                                            // Call and put positions are added without any marker
                                            // check.
                                            sumPosGreeks.D_CallPos += keyValuePair.Value.D_CallPos;
                                            sumPosGreeks.D_PutPos += keyValuePair.Value.D_PutPos;
                                            // decimal.MinValue plays the same "no value" role for
                                            // commission, following the same add, take-over or
                                            // skip rule as the open-interest fields above.
                                            if (sumPosGreeks.EstCommission != decimal.MinValue && keyValuePair.Value.EstCommission != decimal.MinValue)
                                                sumPosGreeks.EstCommission += keyValuePair.Value.EstCommission;
                                            else if (keyValuePair.Value.EstCommission != decimal.MinValue)
                                                sumPosGreeks.EstCommission = keyValuePair.Value.EstCommission;

                                            sumPosGreeks.TdBSPnL += keyValuePair.Value.TdBSPnL;
                                            sumPosGreeks.TdBSPnLString = PositionMonitorViewModel.DecimalToDisplay(sumPosGreeks.TdBSPnL);
                                            sumPosGreeks.TdBSTheoPnL += keyValuePair.Value.TdBSTheoPnL;
                                            sumPosGreeks.TdBSTheoPnLString = PositionMonitorViewModel.DecimalToDisplay(sumPosGreeks.TdBSTheoPnL);

                                            // The start-of-day Greeks are plain sums in both
                                            // modes, so they are never scaled by premium, not even
                                            // in Per mode.
                                            sumPosGreeks.D_YdOrgDelta += keyValuePair.Value.D_YdOrgDelta;
                                            sumPosGreeks.D_YdOrgGamma += keyValuePair.Value.D_YdOrgGamma;
                                            sumPosGreeks.D_1PctYdOrgGamma += keyValuePair.Value.D_1PctYdOrgGamma;
                                            sumPosGreeks.D_YdOrgVega += keyValuePair.Value.D_YdOrgVega;
                                            sumPosGreeks.D_YdOrgTheta += keyValuePair.Value.D_YdOrgTheta;
                                            sumPosGreeks.D_YdOrgRho += keyValuePair.Value.D_YdOrgRho;
                                            sumPosGreeks.YdOrgTimeValue += keyValuePair.Value.YdOrgTimeValue;

                                            if (sumPosGreeks.D_YdOrgCallOI != int.MinValue && keyValuePair.Value.D_YdOrgCallOI != int.MinValue)
                                                sumPosGreeks.D_YdOrgCallOI += keyValuePair.Value.D_YdOrgCallOI;
                                            else if (keyValuePair.Value.D_YdOrgCallOI != int.MinValue)
                                                sumPosGreeks.D_YdOrgCallOI = keyValuePair.Value.D_YdOrgCallOI;
                                            if (sumPosGreeks.D_YdOrgPutOI != int.MinValue && keyValuePair.Value.D_YdOrgPutOI != int.MinValue)
                                                sumPosGreeks.D_YdOrgPutOI += keyValuePair.Value.D_YdOrgPutOI;
                                            else if (keyValuePair.Value.D_YdOrgPutOI != int.MinValue)
                                                sumPosGreeks.D_YdOrgPutOI = keyValuePair.Value.D_YdOrgPutOI;
                                            // The ratio is summed across accounts like a quantity,
                                            // and its display string is rebuilt after every merge.
                                            // The string is "-" while no account has supplied a
                                            // value.
                                            if (sumPosGreeks.PosFillRatio != decimal.MinValue && keyValuePair.Value.PosFillRatio != decimal.MinValue)
                                                sumPosGreeks.PosFillRatio += keyValuePair.Value.PosFillRatio;
                                            else if (keyValuePair.Value.PosFillRatio != decimal.MinValue)
                                                sumPosGreeks.PosFillRatio = keyValuePair.Value.PosFillRatio;
                                            if (sumPosGreeks.PosFillRatio != decimal.MinValue)
                                                sumPosGreeks.PosFillRatioString = sumPosGreeks.PosFillRatio.ToString("N0");
                                            else
                                                sumPosGreeks.PosFillRatioString = "-";
                                            sumPosGreeks.YdOrgPnL += keyValuePair.Value.YdOrgPnL;
                                            sumPosGreeks.YdOrgPnLString = PositionMonitorViewModel.DecimalToDisplay(sumPosGreeks.YdOrgPnL);
                                            sumPosGreeks.YdOrgTheoPnL += keyValuePair.Value.YdOrgTheoPnL;
                                            sumPosGreeks.YdOrgTheoPnLString = PositionMonitorViewModel.DecimalToDisplay(sumPosGreeks.YdOrgTheoPnL);
                                            sumPosGreeks.D_YdOrgLongOI += keyValuePair.Value.D_YdOrgLongOI;
                                            sumPosGreeks.D_YdOrgShortOI += keyValuePair.Value.D_YdOrgShortOI;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new String[] { ex.Message + "  " + line + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    // Combined entries are looked up as "<underlying>-<month>" and
                    // "<underlying>-Total". The underlying comes from the first month's section,
                    // and every value in mapMonth is that same Section. When months are hidden,
                    // the loop stops right after reading the underlying, so only the Total rows
                    // are filled.
                    if (dictionary.Count > 0)
                    {
                        string underlying = null;
                        foreach (KeyValuePair<string, string> monthEntry in mapMonth)
                        {
                            if (Utility.IsNullOrEmpty(underlying))
                            {
                                // An indexer lookup: a section missing from _mapUnderlying throws
                                // KeyNotFoundException, which the outer catch logs. In that case
                                // no rows and no menu check marks are updated.
                                underlying = PositionMonitorModule._mapUnderlying[monthEntry.Value];
                            }
                            if (!_isShowMonth)
                                break;
                            SumPosGreeks sumPosGreeks2 = null;
                            // For example, month "M" under underlying "U" is looked up as "U-M".
                            // If that key is missing, the rows of that month keep their current
                            // values.
                            string key = string.Format("{0}-{1}", underlying, monthEntry.Key);
                            if (dictionary.ContainsKey(key))
                            {
                                sumPosGreeks2 = dictionary[key];
                            }
                            if(null != sumPosGreeks2)
                            {
                                // For grid type 1, the Day row is written with setMonthData type 2
                                // and the Position row with type 1, both found through their
                                // binding keys.
                                if (this._nGridType == 1)
                                {
                                    key = string.Format("Day-{0}", monthEntry.Key);
                                    if (_mapGreeksBinding.ContainsKey(key))
                                    {
                                        setMonthData(this._mapGreeksBinding[key], sumPosGreeks2, 2);
                                    }
                                    key = string.Format("Position-{0}", monthEntry.Key);
                                    if (_mapGreeksBinding.ContainsKey(key))
                                    {
                                        setMonthData(this._mapGreeksBinding[key], sumPosGreeks2, 1);
                                    }
                                }
                                else if (this._nGridType == 2)
                                {
                                    // For grid type 2, the row collection is searched. A row that
                                    // is not there comes back as null, and setMonthData ignores
                                    // it.
                                    PositionSummary positionSummaryDay = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == monthEntry.Key && p.Section == "Day");
                                    setMonthData(positionSummaryDay, sumPosGreeks2, 2);
                                    PositionSummary positionSummaryPos = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == monthEntry.Key && p.Section == "Position");
                                    setMonthData(positionSummaryPos, sumPosGreeks2, 1);
                                }
                            }
                        }
                        // Totals are written even when months are hidden, because underlying is
                        // read before the month loop breaks.
                        if (!Utility.IsNullOrEmpty(underlying))
                        {
                            SumPosGreeks sumPosGreeks3 = null;
                            string key = string.Format("{0}-Total", underlying);
                            if (dictionary.ContainsKey(key))
                            {
                                sumPosGreeks3 = dictionary[key];
                            }
                            if (null != sumPosGreeks3)
                            {
                                if (this._nGridType == 1)
                                {
                                    key = "Day-Total";
                                    if (this._mapGreeksBinding.ContainsKey(key))
                                    {
                                        setMonthData(this._mapGreeksBinding[key], sumPosGreeks3, 2);
                                    }
                                    key = "Position-Total";
                                    if (this._mapGreeksBinding.ContainsKey(key))
                                    {
                                        setMonthData(this._mapGreeksBinding[key], sumPosGreeks3, 1);
                                    }
                                }
                                else if (this._nGridType == 2)
                                {
                                    PositionSummary positionSummaryDay = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == "Total" && p.Section == "Day");
                                    setMonthData(positionSummaryDay, sumPosGreeks3, 2);
                                    PositionSummary positionSummaryPos = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == "Total" && p.Section == "Position");
                                    setMonthData(positionSummaryPos, sumPosGreeks3, 1);
                                }
                            }
                        }
                    }
                    // Dispatcher.Invoke is synchronous, so the calling thread waits until the UI
                    // thread has run this block. When the caller is already on the UI thread, the
                    // block runs inline. The block keeps the two menu check marks in step with the
                    // static m_GreeksType, which GreeksClick can change without touching the view.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        if (PositionMonitorViewModel.GreeksType.Ori == m_GreeksType)
                        {
                            // Each check mark is written only when the wanted item is not already
                            // checked, and the other item is unchecked at the same time.
                            if (!this.view.ItemGreekOri.IsChecked)
                            {
                                this.view.ItemGreekOri.IsChecked = true;
                                this.view.ItemGreeksPer.IsChecked = false;
                            }
                        }
                        else if (PositionMonitorViewModel.GreeksType.Per == m_GreeksType && !this.view.ItemGreeksPer.IsChecked)
                        {
                            this.view.ItemGreekOri.IsChecked = false;
                            this.view.ItemGreeksPer.IsChecked = true;
                        }
                    });
                }
            }
            catch (Exception ex2)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[]
                {
                    ex2.Message + "  " + Environment.NewLine + ex2.StackTrace
                });
            }
        }

        /// <summary>
        /// Applies a changed account filter. It blanks every month and total row and then
        /// recomputes with only the accounts that pass the filter. The first call also sends the
        /// deferred position query.
        /// </summary>
        public void DoFilterAccount()
        {
            PositionMonitorModule.WriteLog("DoFilterAccount:" + this.Section, 1);
            // Without a section there is nothing to filter, and the first-filter flag stays set.
            if (Utility.IsNullOrEmpty(this.Section))
                return;

            // If the instance is not ready yet, QueryPos sends nothing, but the flag below is
            // still cleared. The query is then sent by setSymbolCollect or OnFrameworkMessageEx
            // when the instance becomes ready, because _isQueryPos is still false.
            if (_isFiistFilter)
                QueryPos();
            _isFiistFilter = false;

            // The month map is built the same way as the null case in DoUpdateMonthGreeks. An
            // empty month list leaves it empty, so no row is blanked and the final call does
            // nothing.
            Dictionary<string, string> mapMonth = new Dictionary<string, string>();
            if (this._mapMonList.ContainsKey(this.Section))
            {
                foreach (string month in this._mapMonList[this.Section])
                {
                    mapMonth.Add(month, this.Section);
                }
            }

            // A fresh, empty SumPosGreeks blanks every month and total row before the recompute.
            // This way rows of accounts that were filtered out do not keep their old numbers.
            SumPosGreeks sumPosGreeks3 = new SumPosGreeks();

            string _strUnderlyingSymbol = null;
            foreach (KeyValuePair<string, string> keyValuePair2 in mapMonth)
            {
                if (Utility.IsNullOrEmpty(_strUnderlyingSymbol))
                {
                    // This method has no catch, unlike DoUpdateMonthGreeks. A section missing from
                    // _mapUnderlying therefore throws out to the caller before any row is blanked.
                    _strUnderlyingSymbol = PositionMonitorModule._mapUnderlying[keyValuePair2.Value];
                }
                if (!_isShowMonth)
                    break;
                if (null != sumPosGreeks3)
                {
                    // The row lookups are the same as in DoUpdateMonthGreeks, with the blank
                    // totals in place of real ones.
                    if (this._nGridType == 1)
                    {
                        string key = string.Format("Day-{0}", keyValuePair2.Key);
                        if (_mapGreeksBinding.ContainsKey(key))
                        {
                            setMonthData(this._mapGreeksBinding[key], sumPosGreeks3, 2);
                        }
                        key = string.Format("Position-{0}", keyValuePair2.Key);
                        if (_mapGreeksBinding.ContainsKey(key))
                        {
                            setMonthData(this._mapGreeksBinding[key], sumPosGreeks3, 1);
                        }
                    }
                    else if (this._nGridType == 2)
                    {
                        PositionSummary positionSummaryDay = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == keyValuePair2.Key && p.Section == "Day");
                        setMonthData(positionSummaryDay, sumPosGreeks3, 2);
                        PositionSummary positionSummaryPos = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == keyValuePair2.Key && p.Section == "Position");
                        setMonthData(positionSummaryPos, sumPosGreeks3, 1);
                    }
                }
            }
            if (!Utility.IsNullOrEmpty(_strUnderlyingSymbol))
            {
                if (this._nGridType == 1)
                {
                    string key = "Day-Total";
                    if (this._mapGreeksBinding.ContainsKey(key))
                    {
                        setMonthData(this._mapGreeksBinding[key], sumPosGreeks3, 2);
                    }
                    key = "Position-Total";
                    if (this._mapGreeksBinding.ContainsKey(key))
                    {
                        setMonthData(this._mapGreeksBinding[key], sumPosGreeks3, 1);
                    }
                }
                else if (this._nGridType == 2)
                {
                    PositionSummary positionSummaryDay = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == "Total" && p.Section == "Day");
                    setMonthData(positionSummaryDay, sumPosGreeks3, 2);
                    PositionSummary positionSummaryPos = this.RowGreekSummaries.FirstOrDefault<PositionSummary>((PositionSummary p) => p.Security == "Total" && p.Section == "Position");
                    setMonthData(positionSummaryPos, sumPosGreeks3, 1);
                }
            }

            // The real totals for the new filter are written over the blank rows right after.
            DoUpdateMonthGreeks(mapMonth);
        }

        /// <summary>
        /// Copies one SumPosGreeks into a row. nType picks the figures: 1 writes the position
        /// figures, 2 the Day figures, and 3 the start-of-day figures. This class passes only 1 and
        /// 2. A null row does nothing.
        /// </summary>
        private void setMonthData(PositionSummary greekRow, SumPosGreeks sumGreeks, int nType)
        {
            if (null != greekRow)
            {
                // The underlying symbol is looked up from the section on every call, not from the
                // row.
                string _strUnderlyingSymbol = PositionMonitorModule.GetUnderlying(this._strSection);
                bool bVal;
                int nVal;
                // bVal is true when Security parses as an integer. This is never the case for
                // "Total".
                bVal = int.TryParse(greekRow.Security, out nVal);
                int nCall = 0;

                switch (nType)
                {
                    case 1:
                        {
                            // Case 1 takes each Greek from the position-wide fields. The
                            // one-percent delta is derived from the value just set.
                            greekRow.QtyDelta = sumGreeks.D_Delta;
                            // QtyDelta2 is one percent of the delta. For example, 5000 gives 50.
                            greekRow.QtyDelta2 = greekRow.QtyDelta * 0.01m;
                            // Gamma is split across two fields. QtyGamma2 takes the raw D_Gamma
                            // and QtyGamma takes the one-percent gamma.
                            greekRow.QtyGamma2 = sumGreeks.D_Gamma;
                            greekRow.QtyGamma = sumGreeks.D_1PctGamma;
                            greekRow.QtyVega = sumGreeks.D_Vega;
                            greekRow.QtyTheta = sumGreeks.D_Theta;
                            greekRow.QtyRho = sumGreeks.D_Rho;
                            greekRow.QtyCharm = sumGreeks.D_Charm;
                            greekRow.QtyVanna = sumGreeks.D_Vanna;
                            greekRow.PctVanna = sumGreeks.D_1PctVanna;
                            greekRow.QtyVomma = sumGreeks.D_Vomma;
                            greekRow.QtySpeed = sumGreeks.D_Speed;
                            greekRow.QtyZomma = sumGreeks.D_Zomma;
                            greekRow.SqrtVega = sumGreeks.D_SqrtVega;
                            greekRow.QtyTimeValue = sumGreeks.TotalTimeValue;
                            greekRow.TodayNetQty = sumGreeks.D_BSFill;
                            // The filled quantity adds buys and sells, for example 5 bought and 3
                            // sold give 8. The net quantity comes straight from D_BSFill.
                            greekRow.TodayFillQty = sumGreeks.D_BuyFill + sumGreeks.D_SellFill;

                            // Missing call or put open interest shows as "-" and adds nothing to
                            // nCall.
                            if (sumGreeks.D_CallOI != int.MinValue)
                            {
                                nCall += sumGreeks.D_CallOI;
                                greekRow.CallOI = sumGreeks.D_CallOI.ToString();
                            }
                            else
                                greekRow.CallOI = "-";
                            if (sumGreeks.D_PutOI != int.MinValue)
                            {
                                nCall -= sumGreeks.D_PutOI;
                                greekRow.PutOI = sumGreeks.D_PutOI.ToString();
                            }
                            else
                                greekRow.PutOI = "-";

                            // Net OI is calls minus puts, and a side with no value counts as 0.
                            // For example, 120 calls and 80 puts give 40.
                            greekRow.NetOI = nCall.ToString();

                            // The quantity held at the start of the day is the sum of the absolute
                            // long and short quantities. For example, long 10 and short -4 give
                            // 14.
                            int yesitdayQty = 0;
                            if (sumGreeks.D_YdOrgLongOI != int.MinValue)
                                yesitdayQty += Math.Abs(sumGreeks.D_YdOrgLongOI);
                            if (sumGreeks.D_YdOrgShortOI != int.MinValue)
                                yesitdayQty += Math.Abs(sumGreeks.D_YdOrgShortOI);

                            greekRow.YdOrgNetQty = yesitdayQty.ToString();

                            // The P&L fields take the display strings rather than the numbers.
                            // Those strings were built during the merge or were carried over by
                            // Clone for a single account.
                            greekRow.PNL = sumGreeks.TotalPnLString;
                            greekRow.TheoPNL = sumGreeks.TotalTheoPnLString;
                            // Quantities with no value count as 0, so the totals never wrap around
                            // from int.MinValue.
                            int nLong = (sumGreeks.D_LongOI == int.MinValue ? 0 : sumGreeks.D_LongOI);
                            int nShort = (sumGreeks.D_ShortOI == int.MinValue ? 0 : sumGreeks.D_ShortOI);
                            // RightQty is the long quantity alone, and TotalQty adds the short
                            // quantity. For example, long 10 and short 4 give 10 and 14.
                            greekRow.RightQty = nLong;
                            greekRow.TotalQty = nLong + nShort;
                            greekRow.OpenQty = sumGreeks.D_TdOpenQty;
                            greekRow.OrderNumbers = sumGreeks.OrderNumbers;
                            greekRow.DealNumbers = sumGreeks.DealNumbers;
                            greekRow.DeleteNumbers = sumGreeks.DeleteNumbers;
                            greekRow.CallPos = sumGreeks.D_CallPos;
                            greekRow.PutPos = sumGreeks.D_PutPos;
                            // TotalPos is calls plus puts, for example 3 and 2 give 5.
                            greekRow.TotalPos = sumGreeks.D_CallPos + sumGreeks.D_PutPos;
                            greekRow.EstCommission = sumGreeks.EstCommission;
                            // A numeric Security on a ".S." underlying gets decimal.MinValue,
                            // which is the "no value" marker, instead of the underlying delta.
                            if (_strUnderlyingSymbol.Contains(".S.") && bVal)
                                greekRow.UnderlyPctDelta = decimal.MinValue;
                            else if (sumGreeks.Underlying_D_Delta != long.MinValue)
                                greekRow.UnderlyPctDelta = sumGreeks.Underlying_D_Delta;
                            break;
                        }
                    case 2:
                        {
                            // Case 2 takes the Day Greeks from the Td fields, with the same
                            // one-percent delta and the same gamma split as case 1.
                            greekRow.QtyDelta = sumGreeks.D_TdDelta;
                            greekRow.QtyDelta2 = greekRow.QtyDelta * 0.01m;
                            greekRow.QtyGamma2 = sumGreeks.D_TdGamma;
                            greekRow.QtyGamma = sumGreeks.D_1PctTdGamma;
                            greekRow.PctVanna = sumGreeks.D_1PctTdVanna;
                            greekRow.QtyVega = sumGreeks.D_TdVega;
                            greekRow.QtyTheta = sumGreeks.D_TdTheta;
                            greekRow.QtyRho = sumGreeks.D_TdRho;
                            greekRow.QtyTimeValue = sumGreeks.TdTimeValue;
                            greekRow.QtyCharm = sumGreeks.D_TdCharm;
                            greekRow.QtyVanna = sumGreeks.D_TdVanna;
                            greekRow.QtyVomma = sumGreeks.D_TdVomma;
                            greekRow.QtySpeed = sumGreeks.D_TdSpeed;
                            greekRow.QtyZomma = sumGreeks.D_TdZomma;
                            greekRow.SqrtVega = sumGreeks.D_TdSqrtVega;
                            greekRow.TodayNetQty = sumGreeks.D_BSFill;
                            greekRow.TodayFillQty = sumGreeks.D_BuyFill + sumGreeks.D_SellFill;
                            // The Day view shows "0" for missing open interest where the position
                            // view shows "-". The Day view leaves Net OI and start-of-day quantity
                            // as "-".
                            greekRow.CallOI = sumGreeks.D_TdCallOI != int.MinValue ? sumGreeks.D_TdCallOI.ToString() : "0";
                            greekRow.PutOI = sumGreeks.D_TdPutOI != int.MinValue ? sumGreeks.D_TdPutOI.ToString() : "0";
                            greekRow.NetOI = "-";
                            greekRow.YdOrgNetQty = "-";

                            int nLong = (sumGreeks.D_LongOI == int.MinValue ? 0 : sumGreeks.D_LongOI);
                            int nLongYd = (sumGreeks.D_YdOrgLongOI == int.MinValue ? 0 : sumGreeks.D_YdOrgLongOI);
                            int nShort = (sumGreeks.D_ShortOI == int.MinValue ? 0 : sumGreeks.D_ShortOI);
                            int nShortYd = (sumGreeks.D_YdOrgShortOI == int.MinValue ? 0 : sumGreeks.D_YdOrgShortOI);
                            // Day quantities are current minus start of day. For example, long 10
                            // against 4 at the start of the day gives 6.
                            greekRow.RightQty = nLong - nLongYd;
                            greekRow.TotalQty = (nLong + nShort) - (nLongYd + nShortYd);
                            greekRow.OpenQty = sumGreeks.D_TdOpenQty;
                            // Day P&L uses the TdBS display strings.
                            greekRow.PNL = sumGreeks.TdBSPnLString;
                            greekRow.TheoPNL = sumGreeks.TdBSTheoPnLString;
                            greekRow.OrderNumbers = sumGreeks.OrderNumbers;
                            greekRow.DealNumbers = sumGreeks.DealNumbers;
                            greekRow.DeleteNumbers = sumGreeks.DeleteNumbers;
                            // Day call and put counts come from the Day open interest, not from
                            // D_CallPos and D_PutPos.
                            int nCal = 0;
                            int nPu = 0;
                            if (sumGreeks.D_TdCallOI != int.MinValue)
                                nCal = sumGreeks.D_TdCallOI;
                            if (sumGreeks.D_TdPutOI != int.MinValue)
                                nPu = sumGreeks.D_TdPutOI;
                            
                            // Day call and put counts are shown as absolute values. For example,
                            // -3 calls and 2 puts give a total of 5.
                            greekRow.CallPos = Math.Abs(nCal);
                            greekRow.PutPos = Math.Abs(nPu);
                            greekRow.TotalPos = Math.Abs(nCal) + Math.Abs(nPu);
                            greekRow.EstCommission = sumGreeks.EstCommission;
                            if (_strUnderlyingSymbol.Contains(".S.") && bVal)
                                greekRow.UnderlyPctDelta = decimal.MinValue;
                            else if (sumGreeks.Underlying_D_TdDelta != long.MinValue)
                                greekRow.UnderlyPctDelta = sumGreeks.Underlying_D_TdDelta;
                            break;
                        }
                    // Case 3 fills the row from the start-of-day YdOrg fields, with the same
                    // derived one-percent delta.
                    case 3:
                        {
                            greekRow.QtyDelta = sumGreeks.D_YdOrgDelta;
                            greekRow.QtyDelta2 = greekRow.QtyDelta * 0.01m;
                            greekRow.QtyGamma2 = sumGreeks.D_YdOrgGamma;
                            greekRow.QtyGamma = sumGreeks.D_1PctYdOrgGamma;
                            greekRow.PctVanna = sumGreeks.D_1PctVanna;
                            greekRow.QtyVega = sumGreeks.D_YdOrgVega;
                            greekRow.QtyTheta = sumGreeks.D_YdOrgTheta;
                            greekRow.QtyRho = sumGreeks.D_YdOrgRho;
                            greekRow.QtyTimeValue = sumGreeks.YdOrgTimeValue;

                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                nCall += sumGreeks.D_YdOrgCallOI;
                                greekRow.CallOI = sumGreeks.D_YdOrgCallOI.ToString();
                            }
                            else
                                greekRow.CallOI = "-";
                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                nCall -= sumGreeks.D_YdOrgPutOI;
                                greekRow.PutOI = sumGreeks.D_YdOrgPutOI.ToString();
                            }
                            else
                                greekRow.PutOI = "-";

                            // Net open interest is calls minus puts as in case 1, for example 7
                            // and 2 give 5.
                            greekRow.NetOI = nCall.ToString();
                            int nLong = (sumGreeks.D_YdOrgLongOI == int.MinValue ? 0 : sumGreeks.D_YdOrgLongOI);
                            int nShort = (sumGreeks.D_YdOrgShortOI == int.MinValue ? 0 : sumGreeks.D_YdOrgShortOI);
                            greekRow.RightQty = nLong;
                            greekRow.TotalQty = nLong + nShort;
                            greekRow.PNL = sumGreeks.YdOrgPnLString;
                            greekRow.TheoPNL = sumGreeks.YdOrgTheoPnLString;
                            int yesitdayQty = 0;
                            if (sumGreeks.D_YdOrgLongOI != int.MinValue)
                                yesitdayQty += Math.Abs(sumGreeks.D_YdOrgLongOI);
                            if (sumGreeks.D_YdOrgShortOI != int.MinValue)
                                yesitdayQty += Math.Abs(sumGreeks.D_YdOrgShortOI);

                            greekRow.YdOrgNetQty = yesitdayQty.ToString();

                            // The start-of-day view has no open, position or commission figures,
                            // so they are set to the "no value" markers.
                            greekRow.OpenQty = int.MinValue;
                            greekRow.CallPos = int.MinValue;
                            greekRow.PutPos = int.MinValue;
                            greekRow.TotalPos = int.MinValue;
                            greekRow.EstCommission = decimal.MinValue;
                            greekRow.SqrtVega = sumGreeks.D_YdSqrtVega;
                            if (_strUnderlyingSymbol.Contains(".S.") && bVal)
                                greekRow.UnderlyPctDelta = decimal.MinValue;
                            else if (sumGreeks.Underlying_D_Delta != long.MinValue)
                                greekRow.UnderlyPctDelta = sumGreeks.Underlying_D_Delta;
                            break;
                        }
                }

                // A single notification after all fields are set refreshes the bound row once.
                greekRow.NotifyUpdate();
            }
        }

        /// <summary>
        /// Returns the grid-type-1 row bound under a key built as
        /// "&lt;Section&gt;-&lt;Security&gt;", such as "Position-Total" or "Day-&lt;month&gt;". The
        /// bindings exist only after setGridData has run for grid type 1.
        /// </summary>
        public PositionSummary getColumnSummary(string key)
        {
            if (_mapGreeksBinding.ContainsKey(key))
            {
                return _mapGreeksBinding[key];
            }
            // Returns null for an unknown key, after logging it, so callers have to check the
            // result.
            PositionMonitorModule.WriteLog(string.Format("Cant find {0}", key), 2);
            return null;
        }

        /// <summary>
        /// The setter replaces the collection and notifies bindings. setGridData does not use it;
        /// it clears and refills the existing collection instead.
        /// </summary>
        public ObservableCollection<PositionSummary> RowGreekSummaries
        {
            get { return this._positionSummariesByRow; }
            set { this.SetProperty(ref this._positionSummariesByRow, value, "RowGreekSummaries"); }
        }

        /// <summary>
        /// Set by setSymbolCollect. Changing it later does not rebuild the rows or the month lists.
        /// </summary>
        public string Section
        {
            get { return _strSection; }
            set { this.SetProperty(ref this._strSection, value, "Section"); }
        }

        /// <summary>
        /// Gates QueryPos and the grid part of OnAccountUpdate. Only setSymbolCollect and
        /// OnFrameworkMessageEx set it to true, and nothing in this class resets it.
        /// </summary>
        public bool IsReady
        {
            get { return _isInitEnd; }
            set { this.SetProperty(ref this._isInitEnd, value, "IsReady"); }
        }

        /// <summary>
        /// Changing the grid type only stores the value. setGridData and DoUpdateMonthGreeks read
        /// it the next time they run.
        /// </summary>
        public int GridType
        {
            get { return _nGridType; }
            set { this.SetProperty(ref this._nGridType, value, "GridType"); }
        }

        /// <summary>
        /// Like the other two display flags below, a change takes effect only when setGridData,
        /// DoUpdateMonthGreeks or DoFilterAccount next runs.
        /// </summary>
        public bool IsShowMonth
        {
            get { return _isShowMonth; }
            set { this.SetProperty(ref this._isShowMonth, value, "IsShowMonth"); }
        }

        public bool IsShowToday
        {
            get { return _isShowToday; }
            set { this.SetProperty(ref this._isShowToday, value, "IsShowToday"); }
        }

        public bool IsHideNoPos
        {
            get { return _isHideNoPos; }
            set { this.SetProperty(ref this._isHideNoPos, value, "IsHideNoPos"); }
        }
        int _ColumnGridSelectIndex = -1;
        /// <summary>
        /// Stores a selection index with change notification. Its starting value is -1.
        /// </summary>
        public int ColumnGridSelectIndex
        {
            get { return _ColumnGridSelectIndex; }
            set { this.SetProperty(ref this._ColumnGridSelectIndex, value, "ColumnGridSelectIndex"); }
        }

    }
}
