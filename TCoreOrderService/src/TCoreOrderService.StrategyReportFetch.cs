/*
 * Drains a concurrent queue of report keys and turns each one into a StrategyReport. For each key,
 * the trade API fills one shared report item, and that item is mapped field by field, with account
 * names looked up under a reader lock. UTC transaction times are shifted to local time, and codes
 * are mapped to enums and display text. The result goes to HandleStrategyReport, but only when the
 * API call returns 1 and the item carries a non-empty Strategy. Any exception ends the whole drain
 * and is logged, leaving the remaining keys queued.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using TCoreAPI;
using System.Threading;
using TCTradeWrapperAPILib;
using System.Text.RegularExpressions;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        public void FetchStrategyReport()
        {
            try
            {
                // The loop ends only when TryDequeue finds the queue empty or an exception
                // escapes, so one call handles every key queued before it finishes.
                while (true)
                {
                    if (!queue_strategy_report.TryDequeue(out string key))
                    {
                        break;
                    }

                    // A single report item is created on first use and reused for every later key,
                    // so it is state shared across calls of this method.
                    if (m_RPTExecutionReport_strategy == null)

                    {
                        m_RPTExecutionReport_strategy = GetReportItem();
                    }
                    else
                    {
                        // A reused item is sent the "ClearAllData" request instead of being
                        // rebuilt; the return value of GetItemData is ignored here.
                        m_RPTExecutionReport_strategy.GetItemData("ClearAllData");
                    }

                    // The key has already been removed from the queue, so any result other than 1
                    // drops it without a retry and without a log entry.
                    int r = _tradeApi.GetReportData(0, key, m_RPTExecutionReport_strategy);

                    if (r == 1)
                    {
                        StrategyReport strategyReport = null;
                        // Reports whose Strategy is null or empty are skipped entirely; no
                        // StrategyReport is built or handed on for them.
                        if (!string.IsNullOrEmpty(m_RPTExecutionReport_strategy.Strategy))
                        {
                            strategyReport = new StrategyReport();
                            strategyReport.Account = m_RPTExecutionReport_strategy.Account;
                            strategyReport.BrokerID = m_RPTExecutionReport_strategy.BrokerID;

                            // The lookup key joins broker and account with a hyphen, so broker
                            // "B1" with account "A9" becomes "B1-A9", matching the keys of both
                            // name dictionaries.
                            string bsAccountKey = $"{strategyReport.BrokerID}-{strategyReport.Account}";
                            // The reader lock guards both dictionaries. A missing key gives an
                            // empty AccountName, while ShowAccount falls back to the raw account
                            // number.
                            _AccountLock.AcquireReaderLock(Timeout.Infinite);

                            strategyReport.AccountName = _accountsName.ContainsKey(bsAccountKey) ? _accountsName[bsAccountKey] : string.Empty;
                            strategyReport.ShowAccount = _accountsShowName.ContainsKey(bsAccountKey) ? _accountsShowName[bsAccountKey] : strategyReport.Account;
                            _AccountLock.ReleaseReaderLock();


                            strategyReport.Exchange = m_RPTExecutionReport_strategy.Exchange;
                            strategyReport.ReportID = m_RPTExecutionReport_strategy.ReportID;
                            strategyReport.Key = m_RPTExecutionReport_strategy.ReportID;
                            strategyReport.OrderID = m_RPTExecutionReport_strategy.OrderID;

                            string transactDate = "";
                            string transactTime = "";

                            // A TransactDate of 0 carries no date, so only the time is converted.
                            // Parsing a time-only string gives today's date, and the date shown
                            // comes from that value after conversion to local time.
                            if (m_RPTExecutionReport_strategy.TransactDate == 0)
                            {
                                try
                                {
                                    transactDate = "-";
                                    // TransactTime is an HHMMSS integer: 93015 gives 9, 30 and 15,
                                    // formatted as "09:30:15". The % 100 keeps each part to two
                                    // digits.
                                    transactTime = string.Format("{0:00}:{1:00}:{2:00}"
                                   , (m_RPTExecutionReport_strategy.TransactTime / 10000) % 100
                                   , (m_RPTExecutionReport_strategy.TransactTime / 100) % 100
                                   , m_RPTExecutionReport_strategy.TransactTime % 100);
                                    DateTime utctime = DateTime.SpecifyKind(DateTime.Parse(transactTime), DateTimeKind.Utc);
                                    DateTime localtime = utctime.ToLocalTime();
                                    transactTime = localtime.ToString("HH:mm:ss");
                                    transactDate = localtime.ToString("yyyy'/'MM'/'dd");
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                    // On a parse failure the date keeps "-" unless it was already
                                    // replaced, and the time is blanked.
                                    transactTime = "";
                                }
                            }
                            else
                            {
                                // The date arrives as a yyyyMMdd integer, for example 20221011. It
                                // is split into "2022/10/11" only when it has at least eight
                                // digits; shorter values stay as raw digits.
                                transactDate = m_RPTExecutionReport_strategy.TransactDate.ToString();

                                try
                                {
                                    if (transactDate.Length >= 8)
                                    {
                                        transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                                    }
                                    transactTime = string.Format("{0:00}:{1:00}:{2:00}"
                                    , (m_RPTExecutionReport_strategy.TransactTime / 10000) % 100
                                    , (m_RPTExecutionReport_strategy.TransactTime / 100) % 100
                                    , m_RPTExecutionReport_strategy.TransactTime % 100);

                                    // Only a fully split date of length 10 gets the UTC-to-local
                                    // shift. Otherwise the date stays as raw digits and the time
                                    // stays as the unconverted UTC clock value.
                                    if (transactDate.Length == 10)
                                    {
                                        // Both parts are parsed together and marked UTC before
                                        // conversion, so the local date can roll over. For
                                        // example, 2022/10/11 23:00:00 UTC becomes 2022/10/12
                                        // 07:00:00 at UTC+8.
                                        DateTime utctime = DateTime.SpecifyKind(DateTime.Parse(transactDate + " " + transactTime), DateTimeKind.Utc); //2022-10-11T09:07:00Z
                                        DateTime localtime = utctime.ToLocalTime();
                                        transactDate = localtime.ToString("yyyy'/'MM'/'dd");
                                        transactTime = localtime.ToString("HH:mm:ss");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                    // After a failure the date keeps whatever form it had reached,
                                    // and the time is blanked so it is not shown half-converted.
                                    transactTime = "";
                                }

                            }

                            try
                            {
                                strategyReport.TransactDate = transactDate;
                                strategyReport.TransactTime = transactTime;
                                // TransactDateTime is assigned only when the combined text parses;
                                // otherwise it keeps its default, while the two string fields are
                                // still set.
                                if (DateTime.TryParse(transactDate + " " + transactTime, out DateTime tDate))
                                {
                                    strategyReport.TransactDateTime = tDate;
                                }
                            }
                            catch (Exception)
                            {
                            }

                            strategyReport.Price = m_RPTExecutionReport_strategy.Price;
                            // long.MinValue marks a missing price and is shown as "-". Only Price
                            // gets this check; strike, stop and touch prices are always formatted.
                            if (strategyReport.Price == long.MinValue)
                            {
                                strategyReport.PriceString = "-";
                            }
                            else
                            {
                                strategyReport.PriceString = Util.ConvertToDisplay(m_RPTExecutionReport_strategy.Symbol, strategyReport.Price);
                            }
                            strategyReport.StrikePrice = m_RPTExecutionReport_strategy.StrikePrice;
                            strategyReport.StrikePriceString = Util.ConvertToDisplay(m_RPTExecutionReport_strategy.Symbol, strategyReport.StrikePrice);

                            strategyReport.Symbol = m_RPTExecutionReport_strategy.Symbol;
                            strategyReport.SymbolType = GetSymbolType(m_RPTExecutionReport_strategy.SecurityType);
                            strategyReport.IsMultiLegs = IsMultiLegs(m_RPTExecutionReport_strategy.SecurityType);

                            int sendqty;
                            // SendQty is read from a named item field as text. An empty or
                            // non-numeric value leaves SendQty unassigned.
                            if (int.TryParse(m_RPTExecutionReport_strategy.GetItemData("SendQty"), out sendqty))
                            {
                                strategyReport.SendQty = sendqty;
                            }

                            strategyReport.OrderQty = m_RPTExecutionReport_strategy.OrderQty;
                            // For ExecType 3 with a non-positive order quantity, the filled
                            // quantity is used instead. For example, OrderQty 0 with CumQty 5
                            // gives OrderQty 5.
                            if (strategyReport.OrderQty <= 0 && m_RPTExecutionReport_strategy.ExecType == 3)
                            {
                                strategyReport.OrderQty = m_RPTExecutionReport_strategy.CumQty;
                            }

                            strategyReport.LeavesQty = m_RPTExecutionReport_strategy.LeavesQty;
                            strategyReport.CumQty = m_RPTExecutionReport_strategy.CumQty;
                            strategyReport.LeavesQty = m_RPTExecutionReport_strategy.LeavesQty;
                            strategyReport.OriginalQty = m_RPTExecutionReport_strategy.OriginalQty;

                            // Digits is never changed after this line, so DisplayDigit always ends
                            // up 2.
                            int Digits = -1;
                            strategyReport.AvgPrice = m_RPTExecutionReport_strategy.AvgPrice;
                            // The average price is formatted by TCoreConvertToDisplay with -2,
                            // unlike the other prices, which go through Util.ConvertToDisplay.
                            strategyReport.AvgPriceString = TCoreConvertToDisplay(strategyReport.Symbol, m_RPTExecutionReport_strategy.AvgPrice, -2);
                            strategyReport.StopPrice = m_RPTExecutionReport_strategy.StopPrice;
                            strategyReport.StopPriceString = Util.ConvertToDisplay(strategyReport.Symbol, strategyReport.StopPrice);
                            strategyReport.DisplayDigit = Digits > 0 ? Digits : 2;
                            strategyReport.OrderType = (OrderType)m_RPTExecutionReport_strategy.OrderType;
                            strategyReport.OrderTypeString = Util.GetOrderTypeText(m_RPTExecutionReport_strategy.OrderType);
                            strategyReport.BSType = GetBSType(m_RPTExecutionReport_strategy.Side);
                            strategyReport.OrderState = GetOrderState(m_RPTExecutionReport_strategy.ExecType);
                            strategyReport.ExecType = m_RPTExecutionReport_strategy.ExecType;
                            // Status combines the numeric code with its text, in the form "6: "
                            // followed by the text for code 6.
                            strategyReport.Status = $"{strategyReport.ExecType}: {Trade.GetExecTypeText(strategyReport.ExecType)}";

                            // IsBondType is set only for ExecType 6; for any other type it keeps
                            // its default.
                            if (strategyReport.ExecType == 6)
                            {
                                strategyReport.IsBondType = Util.GetBondsType(strategyReport.Symbol) != String.Empty ? true : false;
                            }
                            strategyReport.TimeInForce = m_RPTExecutionReport_strategy.TimeInForce;
                            strategyReport.TimeInForceString = Util.GetTimeInForceText(m_RPTExecutionReport_strategy.TimeInForce);
                            strategyReport.ErrorCode = m_RPTExecutionReport_strategy.ErrorCode;
                            strategyReport.ExecTypeText = m_RPTExecutionReport_strategy.ExecTypeText;

                            strategyReport.ExecTypeTextString = Util.ExecTypeTextToErrorMessage(m_RPTExecutionReport_strategy.ExecTypeText, m_RPTExecutionReport_strategy.ErrorCode);
                            // 03:開新收性質前的預備單號 00:新倉 10:新倉互抵 04:平倉 11:平倉互抵 05:行使 06:指派 ★17:無倉進場 07值:保證金出清 ★20:有倉進場
                            if (m_RPTExecutionReport_strategy.PositionEffect == 0 || m_RPTExecutionReport_strategy.PositionEffect == 10)
                            {
                                strategyReport.OpenClose = OpenCloseType.Open;
                            }
                            else if (m_RPTExecutionReport_strategy.PositionEffect == 1
                                || m_RPTExecutionReport_strategy.PositionEffect == 02
                                || m_RPTExecutionReport_strategy.PositionEffect == 3
                                || m_RPTExecutionReport_strategy.PositionEffect == 11)
                            {
                                strategyReport.OpenClose = OpenCloseType.Close;
                            }
                            else
                            {
                                // For any other code, stock orders are decided by side: a buy
                                // counts as an open and a sell counts as a close. Codes 4, 5 and 6
                                // apply only to non-stock symbols.
                                if (strategyReport.SymbolType == SymbolType.Stock && strategyReport.BSType.Equals(BSType.Buy))
                                {
                                    strategyReport.OpenClose = OpenCloseType.Open;
                                }
                                else if (strategyReport.SymbolType == SymbolType.Stock && strategyReport.BSType.Equals(BSType.Sell))
                                {
                                    strategyReport.OpenClose = OpenCloseType.Close;
                                }
                                // 預期平倉
                                else if (m_RPTExecutionReport_strategy.PositionEffect == 4)
                                {
                                    strategyReport.OpenClose = OpenCloseType.ExpectedClose;
                                }
                                // 預期行使
                                else if (m_RPTExecutionReport_strategy.PositionEffect == 5)
                                {
                                    strategyReport.OpenClose = OpenCloseType.ExpectedExercise;
                                }
                                // 預期指派
                                else if (m_RPTExecutionReport_strategy.PositionEffect == 6)
                                {
                                    strategyReport.OpenClose = OpenCloseType.ExpectedAssign;
                                }
                                else
                                {
                                    // An unrecognised code is only logged. OpenClose keeps its
                                    // default, and the report is still handed on.
                                    _logManager.Error(string.Format("[{0}] TCoreOrderService Received Undeined PositionEffect: {1}",
                                        this._shortID, m_RPTExecutionReport_strategy.PositionEffect));
                                }

                            }
                            strategyReport.Side = m_RPTExecutionReport_strategy.Side;
                            strategyReport.PositionEffect = m_RPTExecutionReport_strategy.PositionEffect;
                            // These item fields are copied as raw strings with no parsing or
                            // checking.
                            strategyReport.Synthetic = m_RPTExecutionReport_strategy.GetItemData("Synthetic");
                            strategyReport.SlicedType = m_RPTExecutionReport_strategy.GetItemData("SlicedType");
                            strategyReport.DiscloseQty = m_RPTExecutionReport_strategy.GetItemData("DiscloseQty");

                            string touchPrice = m_RPTExecutionReport_strategy.GetItemData("TouchPrice");

                            long touchMainNum = 0;

                            // TouchPrice arrives as text. Empty or non-numeric text leaves 0, and
                            // that 0 is still formatted for display.
                            if (touchPrice != "")
                            {
                                long.TryParse(touchPrice, out touchMainNum);
                            }
                            strategyReport.TouchPrice = touchMainNum;
                            strategyReport.TouchPriceString = Util.ConvertToDisplay(strategyReport.Symbol, strategyReport.TouchPrice);
                            strategyReport.Group = m_RPTExecutionReport_strategy.Group;
                            strategyReport.ProductName = Util.GetSymbolName(m_RPTExecutionReport_strategy.Symbol);

                            // When no symbol name is found, the product's show name is used
                            // instead.
                            if (Utility.IsNullOrEmpty(strategyReport.ProductName))
                            {
                                strategyReport.ProductName = Util.GetProductShowName(m_RPTExecutionReport_strategy.Symbol);
                            }
                            strategyReport.GrpAccOrdType = m_RPTExecutionReport_strategy.GetItemData("GrpAcctOrdType");
                            strategyReport.GrpOrdType = m_RPTExecutionReport_strategy.GetItemData("GrpOrdType");
                            // The display text is looked up under "GrpAccOrdType." plus the raw
                            // group order type, with the raw value as the fallback. For example,
                            // type "1" looks up "GrpAccOrdType.1".
                            strategyReport.GrpOrdTypeString = _gobalSetting.GetResource("GrpAccOrdType." + strategyReport.GrpOrdType, strategyReport.GrpOrdType).ToString();
                            strategyReport.GroupBrokerId = m_RPTExecutionReport_strategy.GetItemData("GroupBrokerId");
                            strategyReport.GroupAccount = m_RPTExecutionReport_strategy.GetItemData("GroupAccount");
                            strategyReport.Strategy = m_RPTExecutionReport_strategy.Strategy;

                            // This is the single hand-off point; a report is built and passed here
                            // once for each dequeued key that passes the checks above.
                            HandleStrategyReport(strategyReport);
                        }
                    }
                }

                // The sleep runs once, after the queue is empty, not once per item. It delays the
                // return by 100 ms.
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                // An exception from any key stops the drain at that point; keys still in the queue
                // stay there for the next call.
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, ex.ToString()));
            }
        }

    }
}
