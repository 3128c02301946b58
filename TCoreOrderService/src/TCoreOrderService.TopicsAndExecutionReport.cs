/*
 * Handles the trade API's topic callbacks and execution reports for the order service.
 * TradeApi_OnSetTopic dispatches on the topic string. Some topics clear a cached setting in
 * _gobalSetting, rebuild the display strings of every cached position under _PositionLock, and
 * re-raise OnPosition or OnCombPosition. Others re-query positions and margin, or turn a margin
 * reply into "can open" volumes. RecoveringReport replays the history of reports into
 * _orderWorkSet, and each report's fills go through RecoveringFilledReport.
 * TradeAPI_OnExecutionReport does the same for one live report. Both paths record leaves
 * quantities in _dctLeavesQty and queue report IDs for the shared StrategyReportWorker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Utility = Puzzle.Predefine.Utilities.Utility;

using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : Puzzle.Predefine.Interfaces.Services.Order.IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        /// <summary>
        /// Topics are compared by exact string equality, and each handled topic returns after its
        /// branch, so at most one branch runs per call; an unknown topic does nothing.
        /// </summary>
        private void TradeApi_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // The payload in strParam is passed on unchanged to the process-message event
            // platform.
            if (strTopic == "ProcessMessageServiceTopicName")
            {
                EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EnumPlatformProcessMessage)
                    .Publish(strParam);

                return;
            }

            // The cached digit-length setting is cleared first, so the TCoreConvertToDisplay calls
            // below format with the new value rather than the old one.
            if (strTopic == "App_AvgPriceShowDigitLength")
            {
                // Clearing the cache is the step that makes the new value take effect.
                _gobalSetting.ClearAvgPriceShowDigitLength();
                List<Position> pos = new List<Position>();
                List<Position> posCOMB = new List<Position>();

                // A writer lock is taken because the string fields of shared Position objects are
                // rewritten in place, and readers of _positions could otherwise see half-updated
                // positions.
                _PositionLock.AcquireWriterLock(-1);
                try
                {
                    //foreach position, convert the price to new decimal length.
                    foreach (var pg in _positions.Values)
                    {
                        foreach (Position p in pg.Values)
                        {
                            // Only the average- and open-price strings are rebuilt here, from the
                            // stored long values; the money fields are rebuilt by the
                            // App_MarginIsInteger branch instead.
                            p.AveragePriceString = this.TCoreConvertToDisplay(p.Symbol, p.lAveragePrice, -2);
                            p.OpenPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lOpenPrice, -2);
                            p.LongAvgPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lLongAvgPrice, -2);//Position.LongAvgPriceString
                            p.ShortAvgPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lShortAvgPrice, -2);//Position.ShortAvgPriceString
                            p.TodayBuyAvgPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lTodayBuyAvgPrice, -2);//Position.TodayBuyAvgPriceString
                            p.TodaySellAvgPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lTodaySellAvgPrice, -2);//Position.TodaySellAvgPriceString
                            p.TodayNetAvgPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lTodayNetAvgPrice, -2);//Position.TodayNetAvgPriceString
                            p.LongOpenPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lLongOpenPrice, -2);//Position.LongOpenPriceString
                            p.ShortOpenPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lShortOpenPrice, -2);//Position.ShortOpenPriceString

                            // In this branch, multi-leg positions are taken from _positions by
                            // their IsMultiLegs flag and routed to the combination event, not from
                            // _positions_comb.
                            if (p.IsMultiLegs)
                            {
                                posCOMB.Add(p);
                                continue;
                            }

                            pos.Add(p);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }

                // The events below are raised only after the lock is released, so handlers that
                // read positions do not run while the writer lock is held.
                _PositionLock.ReleaseWriterLock();

                // The third argument flags the last item of the batch. With three positions the
                // calls get false, false, true; an empty list raises nothing.
                if (OnPosition != null)
                {
                    for (int i = 0; i < pos.Count; i++)
                    {
                        Position position = pos[i];
                        // Only the final index gets true, so subscribers can tell when a full
                        // refresh batch has ended.
                        if (i == pos.Count - 1)
                        {
                            OnPosition(position, string.Empty, true);
                        }
                        else
                        {
                            OnPosition(position, string.Empty, false);
                        }
                    }
                }
                pos.Clear();

                // Multi-leg positions are sent in a separate batch with their own last-item flag.
                // An empty single-leg list does not stop this batch.
                if (OnCombPosition != null)
                {
                    for (int i = 0; i < posCOMB.Count; i++)
                    {
                        Position position = posCOMB[i];
                        if (i == posCOMB.Count - 1)
                        {
                            OnCombPosition(position, string.Empty, true);
                        }
                        else
                        {
                            OnCombPosition(position, string.Empty, false);
                        }
                    }
                }
                posCOMB.Clear();
                return;
            }

            // The new setting is read from the user setting file under the app root: section
            // "Common", key "ShortDollarGreeks", default empty. Then the cached copy is cleared
            // and all positions are queried again.
            if (strTopic == "App_ShortDollarGreeks")
            {
                // The read result is stored in the ShortDollarGreeks member before the cache is
                // cleared, so the cleared cache is refilled from this value.
                ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024);
                _gobalSetting.ClearShortDollarGreeks();
                // Empty filters and a null argument ask for positions across all accounts and
                // symbols, so every position is rebuilt with the new setting.
                QueryPosition(string.Empty, string.Empty, string.Empty, null, string.Empty);
                return;
            }

            if (strTopic == "App_OrderBoxClickType")
            {
                _gobalSetting.ClearOrderBoxClickType();
                return;
            }

            // The margin-integer display setting is cleared, and then every money, profit and
            // margin string is rebuilt. Unlike the price branch above, positions are re-queried
            // and margin is queried again afterwards.
            if (strTopic == "App_MarginIsInteger")
            {
                _gobalSetting.ClearMarginIsIntegerType();
                List<Position> pos = new List<Position>();
                List<Position> posCOMB = new List<Position>();

                // The same write-lock pattern as the price branch applies: all strings are
                // rewritten in place on shared objects.
                _PositionLock.AcquireWriterLock(-1);
                try
                {
                    foreach (var pg in _positions.Values)
                    {
                        foreach (Position p in pg.Values)
                        {
                            p.OpenCostString = this.TCoreConvertToDisplay(p.Symbol, p.lOpenCost, -3);
                            p.PositionCostString = this.TCoreConvertToDisplay(p.Symbol, p.lPositionCost, -3);
                            p.FloatProfitByDateString = this.TCoreConvertToDisplay(p.Symbol, p.lFloatProfitByDate, -3);
                            p.FloatProfitByTradeString = this.TCoreConvertToDisplay(p.Symbol, p.lFloatProfitByTrade, -3);
                            p.LongFloatProfitByDateString = this.TCoreConvertToDisplay(p.Symbol, p.lLongFloatProfitByDate, -3);
                            p.ShortFloatProfitByDateString = this.TCoreConvertToDisplay(p.Symbol, p.lShortFloatProfitByDate, -3);
                            p.LongFloatProfitByTradeString = this.TCoreConvertToDisplay(p.Symbol, p.lLongFloatProfitByTrade, -3);
                            p.ShortFloatProfitByTradeString = this.TCoreConvertToDisplay(p.Symbol, p.lShortFloatProfitByTrade, -3);
                            p.CloseProfitByDateString = this.TCoreConvertToDisplay(p.Symbol, p.lCloseProfitByDate, -3);
                            p.CloseProfitByTradeString = this.TCoreConvertToDisplay(p.Symbol, p.lCloseProfitByTrade, -3);
                            p.TodayProfitString = this.TCoreConvertToDisplay(p.Symbol, p.lTodayProfit, -3);
                            p.TotalProfitString = this.TCoreConvertToDisplay(p.Symbol, p.lTotalProfit, -3);
                            // Delta and gamma strings are built through Normalize rather than
                            // TCoreConvertToDisplay.
                            p.PosDeltaString = Normalize(p.PosDelta).ToString();
                            p.PosGammaString = Normalize(p.PosGamma).ToString();
                            // The dollar-greek strings are rebuilt by the helper, which reads the
                            // same position.
                            this.UpdateDollarGreeksString(p);
                            p.MarketPriceString = this.TCoreConvertToDisplay(p.Symbol, p.lMarketPrice, -3);
                            p.TheoMktValString = this.TCoreConvertToDisplay(p.Symbol, p.lTheoMktVal, -3);
                            p.UsedMarginString = this.TCoreConvertToDisplay(p.Symbol, p.lUsedMargin, -3);
                            p.CommissionString = this.TCoreConvertToDisplay(p.Symbol, p.lCommission, -3);
                            p.EstCommissionString = this.TCoreConvertToDisplay(p.Symbol, p.lEstCommission, -3);
                            p.FrozenMarginString = this.TCoreConvertToDisplay(p.Symbol, p.lFrozenMargin, -3);
                            p.OpenAmountString = this.TCoreConvertToDisplay(p.Symbol, p.lOpenAmount, -3);
                            p.CloseAmountString = this.TCoreConvertToDisplay(p.Symbol, p.lCloseAmount, -3);

                            pos.Add(p);
                        }
                    }

                    // Combination positions come from _positions_comb here. Only their
                    // split-margin and used-margin strings are refreshed before they join the
                    // combination batch.
                    foreach (var v in _positions_comb.Values)
                    {
                        foreach (Position p in v.Values)
                        {
                            p.SplitMarginString = this.TCoreConvertToDisplay(p.Symbol, p.lSplitMargin, -3);
                            p.UsedMarginString = this.TCoreConvertToDisplay(p.Symbol, p.lUsedMargin, -3);

                            posCOMB.Add(p);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }

                // The lock is released before the events are raised, as in the price branch.
                _PositionLock.ReleaseWriterLock();

                if (OnPosition != null)
                {
                    for (int i = 0; i < pos.Count; i++)
                    {
                        Position position = pos[i];
                        if (i == pos.Count - 1)
                        {
                            OnPosition(position, string.Empty, true);
                        }
                        else
                        {
                            OnPosition(position, string.Empty, false);
                        }
                    }
                }
                pos.Clear();

                if (OnCombPosition != null)
                {
                    for (int i = 0; i < posCOMB.Count; i++)
                    {
                        Position position = posCOMB[i];
                        if (i == posCOMB.Count - 1)
                        {
                            OnCombPosition(position, string.Empty, true);
                        }
                        else
                        {
                            OnCombPosition(position, string.Empty, false);
                        }
                    }
                }
                posCOMB.Clear();

                // After the cached strings are pushed, fresh position and margin queries are
                // issued so values computed from the server use the new setting.
                QueryPosition(string.Empty, string.Empty, string.Empty, null, string.Empty);
                QueryMargin(string.Empty, string.Empty, string.Empty);
                return;
            }


            // The payload is "symbol@account-part@margin". The account part is colon-separated,
            // with the broker first and the trade account type third. A reply that does not split
            // into exactly three parts is ignored.
            if (strTopic == "RETURN_USEDMARGIN")
            {
                // Example: "SYM@B1:X:T1@25000000000" splits into "SYM", "B1:X:T1" and
                // "25000000000".
                string[] parms = strParam.Split(new[] { '@' });
                if (parms.Count() == 3)
                {
                    // The key is rebuilt from the first two parts, "SYM@B1:X:T1" in the example,
                    // to match a pending request stored in _WaitMarginTopic.
                    string key = string.Format("{0}@{1}", parms[0], parms[1]);
                    string Margin = parms[2];
                    string symbol = parms[0];

                    // In the example, BrokerID is "B1" and TradeAccountType is "T1"; with fewer
                    // than three colon parts the account type stays empty.
                    string[] parms2 = parms[1].Split(':');
                    string BrokerID = "";
                    string TradeAccountType = "";

                    if (parms2.Length > 0)
                    {
                        BrokerID = parms2[0];
                    }

                    // The index 2 check guards payloads whose account part has only one or two
                    // colon-separated fields.
                    if (parms2.Length > 2)
                    {
                        TradeAccountType = parms2[2];
                    }

                    
                    long lMargin;
                    // If parsing fails, lMargin is 0, so margin stays 0 and the final else branch
                    // reports -1 volumes.
                    long.TryParse(Margin, out lMargin);
                    decimal margin = 0;

                    // long.MinValue is carried through unscaled as a sentinel, so the later
                    // comparison with long.MinValue still matches after conversion to decimal.
                    if (lMargin == long.MinValue)
                    {
                        margin = long.MinValue;
                    }
                    else
                    {
                        // Any other value is divided by 10,000,000,000; in the example,
                        // 25,000,000,000 becomes 2.5.
                        margin = (decimal)lMargin / 10000000000;
                    }

                    
                    string clientReportID = "";

                    _logManager.Debug(this, "[TradeApi_OnSetTopic] topic=RETURN_USEDMARGIN strParam=" + strParam);

                    // The pending entry with the exact same key is found and removed, so each
                    // waiting request is answered at most once; a reply with no waiter leaves
                    // clientReportID empty and does nothing.
                    foreach (var k in _WaitMarginTopic.Keys)
                    {
                        if (k == key)
                        {
                            clientReportID = _WaitMarginTopic[k];
                            _WaitMarginTopic.TryRemove(k, out var outparm);
                            break;
                        }
                    }
                    
                    // Volumes are updated only when a waiting request exists, identified by its
                    // client report ID.
                    if(!Utility.IsNullOrEmpty(clientReportID))
                    {
                        SimpleTCSymbol TCsymbol = new SimpleTCSymbol(symbol);
                        // The balance lookup key is "BrokerID-TradeAccountType", for example
                        // "B1-T1".
                        string acckey = string.Format("{0}-{1}", BrokerID, TradeAccountType);

                        _MarginLock.AcquireReaderLock(-1);
                        // Only the lookup is done under the reader lock. The returned dictionary
                        // is then read after the lock is released.
                        Dictionary<string, BalanceMargin> dctBalMargin = _balMargins.FirstOrDefault(p => p.Key == acckey).Value;
                        _MarginLock.ReleaseReaderLock();

                        if (dctBalMargin != null)
                        {
                            try
                            {
                                decimal ExcessEquity = 0;
                                // ExcessEquity is taken from the first entry of the account's
                                // balance dictionary. A value that does not parse leaves 0, which
                                // skips the quantity calculation.
                                decimal.TryParse(dctBalMargin.FirstOrDefault().Value.ExcessEquity, out ExcessEquity);

                                // A quantity is computed only when both excess equity and margin
                                // are positive.
                                if (ExcessEquity > 0 && margin > 0)
                                {
                                    // The cast to long truncates: with ExcessEquity 100 and margin
                                    // 2.5, qty is 40; with margin 3 it would be 33.
                                    long qty = (long)(ExcessEquity / margin);
                                    _logManager.Debug(this, "[TradeApi_OnSetTopic] UpdateCanOpenVolume BSType.Sell ExcessEquity=" + ExcessEquity.ToString() + " Margin=" + margin.ToString() + " qty=" + qty.ToString());
                                    UpdateCanOpenVolume(BSType.Sell, qty, clientReportID);

                                    // The sell side is always updated. The buy side gets the same
                                    // quantity only when the parsed symbol is a stock.
                                    if (TCsymbol.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock)
                                    {
                                        _logManager.Debug(this, "[TradeApi_OnSetTopic] UpdateCanOpenVolume BSType.Buy ExcessEquity=" + ExcessEquity.ToString() + " Margin=" + margin.ToString() + " qty=" + qty.ToString());
                                        UpdateCanOpenVolume(BSType.Buy, qty, clientReportID);
                                    }
                                }
                                else if (margin == long.MinValue)
                                {
                                    // The long.MinValue sentinel from the margin reply is passed
                                    // on as the volume unchanged.
                                    UpdateCanOpenVolume(BSType.Sell, long.MinValue, clientReportID);

                                    if (TCsymbol.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock)
                                    {
                                        UpdateCanOpenVolume(BSType.Buy, long.MinValue, clientReportID);
                                    }
                                }
                                else
                                {
                                    // Zero, negative or unparsable margin, or no positive excess
                                    // equity, is reported as -1 volume on the same sides.
                                    UpdateCanOpenVolume(BSType.Sell, -1, clientReportID);

                                    if (TCsymbol.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock)
                                    {
                                        UpdateCanOpenVolume(BSType.Buy, -1, clientReportID);
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                _logManager.Error(this, ex1);
                            }
                        }
                    }
                }

                return;
            }

            // An investment-group setting change triggers a portfolio rebuild and nothing else.
            if (strTopic == "InvestGroupSettingChange")
            {
                this.PortfolioUpdate();
                return ;
            }

            // The topic is logged for every lParam, but the reset only runs when lParam is 1.
            if (strTopic == "PAPER.TRADE.RESET.POSITION")
            {
                _logManager.Debug("[TradeApi_OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam.ToString());
                // The clear-position event is published before the query, so listeners drop their
                // cached positions before fresh ones arrive from the re-query.
                if (lParam == 1)
                {
                    _logManager.Debug("[TradeApi_OnSetTopic] send ClearPositionPlatform message");
                    EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EnumPlatformClearPosition)
                        .Publish("");

                    _logManager.Debug("[TradeApi_OnSetTopic] do QueryPosition by " + strTopic);
                    // The trailing true is the only difference from the other QueryPosition calls
                    // in this method.
                    QueryPosition(string.Empty, string.Empty, string.Empty, null, "", true);
                }

            }
        }

        /// <summary>
        /// Logs the query key and app config it receives; it changes no state.
        /// </summary>
        public void TradeAPI_OnUserAppConfig(string queryKey, string appConfig)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnUserAppConfig[{1},{2}] ", _shortID,queryKey,appConfig));
        }

        /// <summary>
        /// Reads each fill of an execution report by the key "ReportID-index", for example "R1-0"
        /// and "R1-1". Each fill is fed into _orderWorkSet one step behind: a fill is held in
        /// lastFillReport and fed only when the next fill arrives. The caller can then mark the
        /// final fill IsLast.
        /// </summary>
        protected void RecoveringFilledReport(
            TCTradeWrapperAPILib.RPTExecutionReport executionReport,
            bool isGroupHeader,
            bool bReportReset)
        {
            // A FilledOrdersCount of zero or less reads no fills.
            for (int i = 0; i < executionReport.FilledOrdersCount; i++)
            {
                string strFillKey = string.Format("{0}-{1}", executionReport.ReportID, i);
                // A single report item is reused across calls. It is created once and otherwise
                // cleared through GetItemData("ClearAllData") so no fields carry over from the
                // previous fill.
                if (m_RptFilledOrder2 == null)
                    m_RptFilledOrder2 = GetFilledReportItem();
                else
                    m_RptFilledOrder2.GetItemData("ClearAllData");

                // A return value other than 1 skips that fill silently. The loop goes on to the
                // next index.
                if (_tradeApi.GetReportData(0, strFillKey, m_RptFilledOrder2) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData recovering filled[{1}]", _shortID, strFillKey));

                    FilledReport filledReport = FetchFilledReport(m_RptFilledOrder2);
                    if (filledReport != null)
                    {
                        bool bLast = false;
                        // When bReportReset is true, IsLast is always false. RecoveringReport
                        // passes true and sets IsLast itself on the final held fill.
                        if (bReportReset == false)
                        {
                            if (i == executionReport.FilledOrdersCount - 1)
                            {
                                bLast = true;
                            }
                        }
                        filledReport.IsLast = bLast;

                        // Group-header fills get a key prefixed with "GR" plus the report ID.
                        if (isGroupHeader)
                        {
                            filledReport.Key = "GR" + filledReport.ReportID;
                        }

                        filledReport.IsRecoveredReport = true;

                        // The previously held fill is fed now, before the current one replaces it.
                        // The first fill in a recovery pass has nothing to feed yet.
                        if (lastFillReport != null)
                        {
                            FilledReportWorkSetDataContext filledReportWorkSetDataContext
                                = new FilledReportWorkSetDataContext
                                {
                                    Key = lastFillReport.ToChannelKey(),
                                    Value = lastFillReport
                                };

                            _orderWorkSet.Feed(filledReportWorkSetDataContext);
                        }

                        // A clone is held, so later changes to filledReport do not alter the
                        // pending item.
                        lastFillReport = filledReport.GetClone();
                    }
                    else
                    {
                        _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringFilledReport[{1}] Execution Report Error",
                            _shortID,
                            strFillKey
                        ));
                    }
                }
            }
        }

        /// <summary>
        /// Replays the history of reports from the trade API into _orderWorkSet. It seeds
        /// _dctLeavesQty, recovers fills once per report ID, and queues every fetched report ID for
        /// the strategy worker. The held fill left over from RecoveringFilledReport is fed at the
        /// end with IsLast set.
        /// </summary>
        protected void RecoveringReport()
        {
            // The held fill is reset so a fill from an earlier pass is not fed in this one.
            lastFillReport = null;
            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport Start", _shortID));

            // Without a work set, nothing is recovered and only a warning is logged; with a null
            // _tradeApi, the method only logs start and end.
            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService RecoveringReport fail, _orderWorkSet is null",
                    _shortID));
            }
            else if (_tradeApi != null)
            {
                // The report list is filled by the request type 3 call, and Count and
                // GetReportID(i) then walk it in order.
                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                _tradeApi.GetReportData(3, "", reports);  //3: GET_REPORTS_HISTORY取得歷史回報

                _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport _tradeApi.GetReportData  reports.Count[{1}]"
                    , _shortID
                    , reports.Count));


                if (reports.Count > 0)
                {
                    reports.GetReportID(reports.Count - 1);
                }


                // This set tracks report IDs whose fills have already been recovered in this pass,
                // so duplicate IDs in the history do not replay their fills twice.
                Dictionary<string, string> dicStrategyReports = new Dictionary<string, string>();
                for (int i = 0; i < reports.Count; i++)
                {
                    string a_reportId = reports.GetReportID(i);

                    // This buffer is separate from the m_RPTExecutionReport used by live reports,
                    // and it is cleared the same way before each fetch.
                    if (m_RPTExecutionReport2 == null)
                        m_RPTExecutionReport2 = GetReportItem();
                    else
                        m_RPTExecutionReport2.GetItemData("ClearAllData");

                    if (_tradeApi.GetReportData(0, a_reportId, m_RPTExecutionReport2) == 1)
                    {
                        bool bLast = false;

                        // Only the last index in the history is marked IsLast on its execution
                        // report.
                        if (i == reports.Count - 1)
                        {
                            bLast = true;
                        }

                        ExecutionReport executionReport = FetchExecutionReport(m_RPTExecutionReport2);

                        _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport FetchExecutionReport done... i=[{1}]", _shortID, i));

                        if (executionReport != null)
                        {                            
                            executionReport.IsLast = bLast;

                            // The leaves-quantity map is keyed by
                            // "BrokerID-Account:Exchange-Symbol-BSType", then by OrderID. Recovery
                            // overwrites the value without waking the leaves-quantity worker.
                            if (!Utility.IsNullOrEmpty(executionReport.OrderID))
                            {
                                // Reports without an OrderID skip this bookkeeping but are still
                                // fed below.
                                string brokeraccout = string.Format("{0}-{1}:{2}-{3}-{4}", executionReport.BrokerID, executionReport.Account, executionReport.Exchange, executionReport.Symbol, executionReport.BSType);
                                ConcurrentDictionary<string, int> leavesQty = null;

                                try
                                {
                                    if (_dctLeavesQty.ContainsKey(brokeraccout))
                                    {
                                        leavesQty = _dctLeavesQty[brokeraccout];
                                    }
                                    else
                                    {
                                        leavesQty = new ConcurrentDictionary<string, int>();
                                        _dctLeavesQty[brokeraccout] = leavesQty;
                                    }

                                    // A later report for the same order overwrites an earlier one,
                                    // so the map ends with the last LeavesQty seen in history
                                    // order.
                                    leavesQty[executionReport.OrderID] = executionReport.LeavesQty;
                                }
                                catch (Exception eee1)
                                {
                                    _logManager.Error(string.Format("[{0}] TCoreOrderService RecoveringReport exception {1}", _shortID, eee1.ToString()));
                                }

                            }

                            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport _tradeApi.GetReportData [{1}][{3}] recovering execution[{2}] TransactTime={4} Symbol={5} OrderQty={6} LeavesQty={7} ExecType={8} BrokerID={9} Account={10}"
                                , _shortID
                                , i
                                , a_reportId
                                , executionReport.ToChannelKey()
                                , executionReport.TransactTime
                                , executionReport.Symbol
                                , executionReport.OrderQty
                                , executionReport.LeavesQty
                                , executionReport.ExecType
                                , executionReport.BrokerID
                                , executionReport.Account
                                ));

                            executionReport.IsRecoveredReport = true;
                            ExecutionReportWorkSetDataContext executionReportWorkSetDataContext
                                = new ExecutionReportWorkSetDataContext
                                {
                                    Key = executionReport.ToChannelKey(),
                                    Value = executionReport
                                };

                            _orderWorkSet.Feed(executionReportWorkSetDataContext);

                            // Fills are recovered right after the execution report is fed, using
                            // the same buffer, so they follow their report in the work set.
                            if (!dicStrategyReports.ContainsKey(a_reportId))
                            {
                                dicStrategyReports.Add(a_reportId, a_reportId);
                                RecoveringFilledReport(m_RPTExecutionReport2, false, true);
                            }
                        }
                        else
                        {
                            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport[{1}] Execution Report Error",
                           _shortID,
                           a_reportId
                       ));
                        }
                        
                        // The report ID is queued even when the conversion returned null, but
                        // never twice while it is still in the queue.
                        if(!queue_strategy_report.Contains(a_reportId))
                        {
                            queue_strategy_report.Enqueue(a_reportId);
                        }

                        // The worker is created and started on first use and resumed afterwards.
                        // The same instance is shared with the live report path.
                        if (strategyReportWorker == null)
                        {
                            strategyReportWorker = new StrategyReportWorker(this);
                            strategyReportWorker.Start();
                        }
                        else
                        {
                            strategyReportWorker.Resume();
                        }
                    }
                }


                // The last fill held back by RecoveringFilledReport is fed here, marked IsLast, so
                // the final recovered fill closes the batch.
                if (lastFillReport != null)
                {
                    lastFillReport.IsLast = true;
                    FilledReportWorkSetDataContext filledReportWorkSetDataContext
                        = new FilledReportWorkSetDataContext
                        {
                            Key = lastFillReport.ToChannelKey(),
                            Value = lastFillReport
                        };

                    _orderWorkSet.Feed(filledReportWorkSetDataContext);
                }
            }


            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport End", _shortID));
        }

        /// <summary>
        /// Handles one live report: it fetches the report by ID, logs its raw fields, and records
        /// its leaves quantity. It then feeds it into _orderWorkSet as a strategy leg and queues
        /// its ID for the strategy worker. The leaves-quantity worker is resumed only when that
        /// order's LeavesQty is new or has changed.
        /// </summary>
        public void TradeAPI_OnExecutionReport(string reportId)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[reportId={1}] Start", _shortID, reportId));
            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[reportId={1}] fail, _orderWorkSet is null"
                    , _shortID
                    , reportId));
            }
            else if (_tradeApi != null)
            {

                // This reusable buffer is cleared through GetItemData("ClearAllData") before each
                // fetch, so fields from the previous report do not leak into this one.
                if (m_RPTExecutionReport == null)
                    m_RPTExecutionReport = GetReportItem();
                else
                    m_RPTExecutionReport.GetItemData("ClearAllData");

                // This flag stays false unless the report's leaves quantity changes the map, which
                // also keeps it false when the fetch fails.
                bool bQueueLeavesQty = false;
                if (_tradeApi.GetReportData(0, reportId, m_RPTExecutionReport) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport _tradeApi.GetReportData update execution" +
                        "[ReportID={1}][OrderID={2}][ExecType={3}]" +
                        "[OrderType={4}][OrderQty={5}][SendQty={6}]" +
                        "[CumQty={7}][LeavesQty={8}][PositionEffect={9}]" +
                        "[TimeInForce={10}][Price={11}][StopPrice={12}]" +
                        "[UserKey1={13}][Side={14}][TouchPrice={15}]" +
                        "[ConditionString={16}][Symbol={17}][AvgPrice={18}]" +
                        "[OrderTime={19}][FilledTimer={20}]]]"
                        , _shortID
                        , m_RPTExecutionReport.ReportID
                        , m_RPTExecutionReport.OrderID
                        , m_RPTExecutionReport.ExecType

                        , m_RPTExecutionReport.OrderType
                        , m_RPTExecutionReport.OrderQty
                        , m_RPTExecutionReport.GetItemData("SendQty")

                        , m_RPTExecutionReport.CumQty
                        , m_RPTExecutionReport.LeavesQty
                        , m_RPTExecutionReport.PositionEffect

                        , m_RPTExecutionReport.TimeInForce
                        , m_RPTExecutionReport.Price
                        , m_RPTExecutionReport.StopPrice

                        , m_RPTExecutionReport.UserKey1
                        , m_RPTExecutionReport.Side
                        , m_RPTExecutionReport.GetItemData("TouchPrice")
                        , m_RPTExecutionReport.GetItemData("ConditionString")
                        , m_RPTExecutionReport.Symbol
                        , m_RPTExecutionReport.AvgPrice
                        , m_RPTExecutionReport.GetItemData("OrderTime")
                        , m_RPTExecutionReport.GetItemData("FilledTime")
                        ));

                    ExecutionReport executionReport = FetchExecutionReport(m_RPTExecutionReport);
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport FetchExecutionReport done... ReportID=[{1}]", _shortID, reportId));


                    // The key has the same format as in RecoveringReport, so live updates compare
                    // against the values seeded during recovery.
                    if (executionReport != null && !Utility.IsNullOrEmpty(executionReport.OrderID))
                    {
                        string brokeraccout = string.Format("{0}-{1}:{2}-{3}-{4}", executionReport.BrokerID, executionReport.Account, executionReport.Exchange, executionReport.Symbol, executionReport.BSType);
                        ConcurrentDictionary<string, int> leavesQty = null;

                        try
                        {
                            if (_dctLeavesQty.ContainsKey(brokeraccout))
                            {
                                leavesQty = _dctLeavesQty[brokeraccout];
                            }
                            else
                            {
                                leavesQty = new ConcurrentDictionary<string, int>();
                                _dctLeavesQty[brokeraccout] = leavesQty;
                            }                            

                            // Example: if the stored LeavesQty for the order is 5, a report with 3
                            // updates it and sets the flag, while a report with 5 changes nothing.
                            // An unseen OrderID is always stored and flagged.
                            if (leavesQty.ContainsKey(executionReport.OrderID))
                            {
                                if (leavesQty[executionReport.OrderID] != executionReport.LeavesQty)
                                {
                                    leavesQty[executionReport.OrderID] = executionReport.LeavesQty;
                                    bQueueLeavesQty = true;
                                }
                            }
                            else
                            {
                                leavesQty[executionReport.OrderID] = executionReport.LeavesQty;
                                bQueueLeavesQty = true;
                            }

                        }
                        catch (Exception eee1)
                        {
                            _logManager.Error(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport exception {1}", _shortID, eee1.ToString()));
                        }

                    }


                    // A null conversion is not fed, but its report ID is still queued below.
                    if (executionReport != null)
                    {
                        // Every live report is tagged as a strategy leg before it is fed;
                        // recovered reports are not tagged here.
                        executionReport.GroupOrderType = GroupOrderType.StrategyLeg;

                        ExecutionReportWorkSetDataContext executionReportWorkSetDataContext
                            = new ExecutionReportWorkSetDataContext
                            {
                                Key = executionReport.ToChannelKey(),
                                Value = executionReport
                            };


                        _orderWorkSet.Feed(executionReportWorkSetDataContext);
                    }

                    // The Contains check keeps a report ID from being queued twice while it is
                    // still waiting.
                    if(!queue_strategy_report.Contains(reportId))
                    {
                        queue_strategy_report.Enqueue(reportId);
                    }

                    if (strategyReportWorker == null)
                    {
                        strategyReportWorker = new StrategyReportWorker(this);
                        strategyReportWorker.Start();
                    }
                    else
                    {
                        strategyReportWorker.Resume();
                    }
                }

                // The leaves-quantity worker is woken only after the map has really changed, so
                // repeated reports with unchanged quantities do not wake it.
                if (bQueueLeavesQty)
                {
                    leavesqtyWorker.Resume();
                }
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] End", _shortID, reportId));
        }
    }
}
