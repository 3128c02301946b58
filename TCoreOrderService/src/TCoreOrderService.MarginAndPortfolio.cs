/*
 * Handles account-level data from the trade API: it refreshes and publishes the position tracker,
 * rebuilds per-symbol closed-position summaries from detail rows, reloads portfolio groups from
 * settings files, turns margin records into display BalanceMargin rows, and derives spread leg
 * symbols and product display names. Results go out through _orderWorkSet.Feed, and the portfolio
 * reload raises OnPortfolioUpdate instead. Shared state includes m_adiPosTracker, the two
 * closed-position dictionaries, _accounts guarded by _AccountLock, and _portfolios. Raw API
 * numbers are fixed-point: margin figures are divided by 10^6, summed prices by 10^10. In both,
 * long.MinValue marks a missing value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Timers;

using TCTradeWrapperAPILib;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Newtonsoft.Json;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IOrderService, IProcessMessageService
    {
        /// <summary>
        /// Refreshes the shared tracker item from the trade API and publishes its data as one
        /// position-tracker command.
        /// </summary>
        public void TradeApi_OnPositionTracker()
        {
            // The tracker item is created on the first call and reused by every later call. The
            // same object also serves as the lock target below.
            if (m_adiPosTracker == null)
            {
                m_adiPosTracker = GetPositionTrackerItem();
            }
            // The method has no try/catch. If the API call inside the lock throws, the exception
            // reaches the caller and nothing is fed.
            string SubKeys = string.Empty;
            // Filling the tracker and reading its keys share one lock, so the published string
            // matches a single refresh.
            lock (m_adiPosTracker)
            {
                // The API fills the existing tracker item in place instead of returning a new one.
                _tradeApi.GetPositionTracker(m_adiPosTracker);
                // The string read under the "GetAllData" key is passed on unchanged as
                // posTrackerData. No parsing happens here.
                SubKeys = m_adiPosTracker.GetSubKeys("GetAllData");

            }
            // Feeding happens after the lock is released, so the work set's handling does not run
            // while the tracker is locked. Every call uses the fixed key "PositionTracker".
            _orderWorkSet.Feed(new PositionCommandWorkSetContext()
            {
                Key = "PositionTracker",
                Value = new UpdatePositionTrackerCommand()
                {
                    posTrackerData = SubKeys
                }
            });
        }

        /// <summary>
        /// Rebuilds the per-symbol summary for one account mask ("BrokerID-Account") from the
        /// detail rows and feeds one summary record per symbol to the work set. Any earlier summary
        /// list for the mask is dropped first. Any exception is logged and ends the rebuild.
        /// </summary>
        private void CreateClosedPositionSummary(string AccMask)
        {
            // The whole rebuild sits in one try block. Records fed before a failure stay
            // published, later ones are never fed, and the IsLast record may then never be sent.
            try
            {
                List<ClosedPositionData> closedPositionDatas_temp = null;
                // The old summary entry for the mask is removed before the detail list is even
                // checked. If the mask has no detail rows, the method ends with no summary entry
                // and feeds nothing.
                _closedPositionDatas.TryRemove(AccMask, out closedPositionDatas_temp);

                // Holds one summary record per symbol, in the order each symbol first appears in
                // the detail list.
                List<ClosedPositionData> retValue = new List<ClosedPositionData>();
                // Both helper dictionaries live only for this call. They are filled in the first
                // pass and read in the rounding pass.
                Dictionary<string, long> temp_totalVolume = new Dictionary<string, long>();
                Dictionary<string, int> temp_decimals = new Dictionary<string, int>();
                // Only the read of the detail rows is done under this lock. The rounding and
                // feeding loop below runs after the lock is released, on the summary records built
                // here.
                lock (this._closedPositionDatas_detail)
                {
                    if (_closedPositionDatas_detail.ContainsKey(AccMask))
                    {
                        foreach (ClosedPositionData closeData in _closedPositionDatas_detail[AccMask])
                        {
                            ClosedPositionData posItem = null;
                            // Only rows whose "BrokerID-Account" matches the mask are summed, even
                            // though the list is already keyed by that mask.
                            if ((closeData.BrokerID + "-" + closeData.Account) == AccMask)
                            {

                                // This is a linear search over the summaries built so far, so the
                                // work grows with rows times distinct symbols.
                                foreach (ClosedPositionData temp in retValue)
                                {
                                    if ((temp.BrokerID + "-" + temp.Account) == AccMask && temp.Symbol == closeData.Symbol)
                                    {
                                        posItem = temp;
                                        // ToList copies the detail list into a new list on each
                                        // match. The Add below then goes into that copy.
                                        posItem.DetailList = temp.DetailList.ToList<ClosedPositionData>();
                                        break;
                                    }
                                }

                                // The first row seen for a symbol creates its summary. Only the
                                // identity fields are copied, and the amounts start at the new
                                // object's defaults.
                                if (posItem == null)
                                {
                                    posItem = new ClosedPositionData();
                                    posItem.Account = closeData.Account;
                                    posItem.AccountName = closeData.AccountName;
                                    posItem.BrokerID = closeData.BrokerID;
                                    posItem.BrokerName = closeData.BrokerName;
                                    posItem.Symbol = closeData.Symbol;
                                    // Running volume and decimal places are keyed by
                                    // Account+BrokerID+Symbol concatenated with no separator. The
                                    // final loop must build the key the same way.
                                    temp_totalVolume[posItem.Account + posItem.BrokerID + posItem.Symbol] = 0;
                                    retValue.Add(posItem);
                                    temp_decimals[posItem.Account + posItem.BrokerID + posItem.Symbol] = 0;
                                }

                                // The detail row is attached before its amounts are added, so each
                                // summary keeps every row it was built from.
                                posItem.DetailList.Add(closeData);

                                // long.MinValue marks "no value" on these fields. It counts as 0
                                // so that a missing figure does not poison the running sum.
                                decimal posItemCloseProfitByDate = posItem.CloseProfitByDate == long.MinValue ? 0M : posItem.CloseProfitByDate;
                                decimal closeDataCloseProfitByDate = closeData.CloseProfitByDate == long.MinValue ? 0M : closeData.CloseProfitByDate;
                                decimal posItemCloseProfitByTrade = posItem.CloseProfitByTrade == long.MinValue ? 0M : posItem.CloseProfitByTrade;
                                decimal closeDataCloseProfitByTrade = closeData.CloseProfitByTrade == long.MinValue ? 0M : closeData.CloseProfitByTrade;

                                // Each row's profit is added to the running total for its symbol.
                                // The display strings below are rebuilt on every row, so after the
                                // last row they match the final sums.
                                posItem.CloseProfitByDate = posItemCloseProfitByDate + closeDataCloseProfitByDate;
                                posItem.CloseProfitByTrade = posItemCloseProfitByTrade + closeDataCloseProfitByTrade;
                                posItem.CloseProfitByDateString = TCoreConvertToDisplay(posItem.Symbol, posItem.CloseProfitByDate, -3);
                                posItem.CloseProfitByTradeString = TCoreConvertToDisplay(posItem.Symbol, posItem.CloseProfitByTrade, -3);
                                // Lots are added directly, with no long.MinValue check, unlike the
                                // profit, fee and tax fields.
                                posItem.LongLots = posItem.LongLots + closeData.LongLots;
                                posItem.ShortLots = posItem.ShortLots + closeData.ShortLots;

                                decimal posItemFee = posItem.Fee == long.MinValue ? 0M : posItem.Fee;
                                decimal closeDataFee = closeData.Fee == long.MinValue ? 0M : closeData.Fee;
                                posItem.Fee = posItemFee + closeDataFee;
                                posItem.FeeString = TCoreConvertToDisplay(posItem.Symbol, posItem.Fee, -3);

                                decimal posItemTax = posItem.Tax == long.MinValue ? 0M : posItem.Tax;
                                decimal closeDataTax = closeData.Tax == long.MinValue ? 0M : closeData.Tax;
                                posItem.Tax = posItemTax + closeDataTax;
                                posItem.TaxString = TCoreConvertToDisplay(posItem.Symbol, posItem.Tax, -3);

                                // A missing average price becomes 0. That skips the price steps
                                // below, but the row's CloseVolume is still added to the total at
                                // the next step.
                                long closeDataLongAvgPrice = closeData.LongAvgPrice == long.MinValue ? 0 : closeData.LongAvgPrice;
                                long closeDataShortAvgPrice = closeData.ShortAvgPrice == long.MinValue ? 0 : closeData.ShortAvgPrice;
                                long closeDataCloseVolume = closeData.CloseVolume;
                                // Close volumes add up per symbol. For example, rows with 2 and 3
                                // lots leave 5 under that symbol's key.
                                temp_totalVolume[posItem.Account + posItem.BrokerID + posItem.Symbol] = closeDataCloseVolume + temp_totalVolume[posItem.Account + posItem.BrokerID + posItem.Symbol];

                                if (closeDataLongAvgPrice > 0)
                                {
                                    // This counts the digits after the '.' in the display string.
                                    // If the string has no '.', IndexOf returns -1 and the count
                                    // becomes the whole string length.
                                    int pointIndex = closeData.LongAvgPriceString.Length - closeData.LongAvgPriceString.IndexOf('.') - 1;
                                    // Whichever price string was seen last sets the decimal
                                    // places. Long and short prices write the same key, so a short
                                    // price on the same row overrides the long one.
                                    temp_decimals[posItem.Account + posItem.BrokerID + posItem.Symbol] = pointIndex;
                                    long posItemLongAvgPrice = posItem.LongAvgPrice;
                                    // A summary price of zero or less, including a long.MinValue
                                    // start, counts as empty. In that case the first weighted
                                    // product replaces it instead of being added to it.
                                    if (posItemLongAvgPrice > 0)
                                    {
                                        // This adds price times volume, not a price, so the final
                                        // loop must divide by the total volume. The total volume
                                        // includes rows whose price was missing.
                                        posItem.LongAvgPrice = closeDataLongAvgPrice * closeDataCloseVolume + posItemLongAvgPrice;
                                    }
                                    else
                                    {
                                        posItem.LongAvgPrice = closeDataLongAvgPrice * closeDataCloseVolume;
                                    }
                                }

                                // This mirrors the long-side accumulation for short prices, with
                                // the same shared volume and decimal-place keys.
                                if (closeDataShortAvgPrice > 0)
                                {
                                    int pointIndex = closeData.ShortAvgPriceString.Length - closeData.ShortAvgPriceString.IndexOf('.') - 1;
                                    temp_decimals[posItem.Account + posItem.BrokerID + posItem.Symbol] = pointIndex;
                                    long posItemShortAvgPrice = posItem.ShortAvgPrice;
                                    if (posItemShortAvgPrice > 0)
                                    {
                                        posItem.ShortAvgPrice = (closeDataShortAvgPrice) * closeDataCloseVolume + posItemShortAvgPrice;
                                    }
                                    else
                                    {
                                        posItem.ShortAvgPrice = closeDataShortAvgPrice * closeDataCloseVolume;
                                    }
                                }
                            }
                        }
                    }
                }
                // The second pass turns each accumulated price-times-volume sum into a rounded
                // average, then stores and publishes the record.
                for (int j = 0; j < retValue.Count; j++)
                {
                    ClosedPositionData closedPos = retValue[j];
                    // The accumulated prices are volume-weighted sums scaled by 10^10. For
                    // example, 2 lots at 100.5 plus 3 lots at 101.0 sum to (201 + 303) * 10^10,
                    // and dividing by 5 lots gives 100.8.
                    decimal pShort = (decimal)closedPos.ShortAvgPrice / (decimal)10000000000L;
                    decimal pLong = (decimal)closedPos.LongAvgPrice / (decimal)10000000000L;
                    // A summed price of zero or less means no detail row carried a long price, so
                    // the field goes back to the long.MinValue "no value" marker.
                    if (pLong <= 0)
                    {
                        closedPos.LongAvgPrice = long.MinValue;
                    }
                    else
                    {
                        long totalValue = temp_totalVolume[closedPos.Account + closedPos.BrokerID + closedPos.Symbol];
                        int pointIndex = temp_decimals[closedPos.Account + closedPos.BrokerID + closedPos.Symbol];
                        // The average is rounded to the decimal places of the most recently seen
                        // price string for this symbol, then scaled back up by 10^10. A total
                        // close volume of zero here would throw DivideByZeroException, which the
                        // outer catch logs.
                        pLong = decimal.Round(pLong / (decimal)totalValue, pointIndex);
                        // Multiplying back restores the 10^10 scale. The cast to long drops any
                        // fraction left after that.
                        closedPos.LongAvgPrice = (long)(pLong * (decimal)10000000000L);
                    }

                    // The short side uses the same total volume and decimal places as the long
                    // side, because both are keyed only by account, broker and symbol.
                    if (pShort <= 0)
                    {
                        closedPos.ShortAvgPrice = long.MinValue;
                    }
                    else
                    {
                        long totalValue = temp_totalVolume[closedPos.Account + closedPos.BrokerID + closedPos.Symbol];
                        int pointIndex = temp_decimals[closedPos.Account + closedPos.BrokerID + closedPos.Symbol];
                        pShort = decimal.Round(pShort / (decimal)totalValue, pointIndex);

                        closedPos.ShortAvgPrice = (long)(pShort * (decimal)10000000000L);
                    }
                    // The display strings are rebuilt from the final averages. A long.MinValue
                    // price goes to TCoreConvertToDisplay like any other value.
                    closedPos.LongAvgPriceString = TCoreConvertToDisplay(closedPos.Symbol, closedPos.LongAvgPrice, -2);
                    closedPos.ShortAvgPriceString = TCoreConvertToDisplay(closedPos.Symbol, closedPos.ShortAvgPrice, -2);

                    // Only the final record of this batch is flagged IsLast, which lets consumers
                    // tell when the batch is complete. An empty result feeds nothing.
                    bool isLast = false;
                    if (j == (retValue.Count - 1))
                    {
                        isLast = true;
                    }
                    closedPos.IsLast = isLast;
                    // Each record is stored before it is fed, so the stored copy and the fed value
                    // are the same object.
                    StoreClosedPositionData(closedPos, false);
                    // The channel key comes from the record itself, so each symbol's summary is
                    // published under its own key.
                    var wsData = new ClosedPositionDataWorkSetDataContext()
                    {
                        Key = closedPos.ToChannelKey(),
                        Value = closedPos
                    };

                    _orderWorkSet.Feed(wsData);
                }

            }
            catch (Exception ec)
            {
                // The message and stack trace are joined into one log entry at ERROR level.
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ec.Message + Environment.NewLine + ec.StackTrace });
            }
        }

        /// <summary>
        /// Reloads portfolio groups from the settings file and falls back to the default file when
        /// the main one is missing. The reload is skipped while no accounts are loaded. If neither
        /// file exists, the old list stays and no event fires.
        /// </summary>
        private void PortfolioUpdate()
        {
            // Any exception in the reload is logged and then dropped. A failure partway through
            // leaves _portfolios partly rebuilt, and no event is raised.
            try
            {
                // The reader lock covers only the account-count check. It is released on both the
                // early-return path and the normal path. The later _accounts lookups in this
                // method run outside it.
                _AccountLock.AcquireReaderLock(Timeout.Infinite);
                if (_accounts.Count == 0)
                {
                    _AccountLock.ReleaseReaderLock();
                    return;
                }
                _AccountLock.ReleaseReaderLock();
                string curFile = string.Empty;
                // The main settings file is tried first. The default file is used only when the
                // main one does not exist.
                curFile = Path.Combine(Prop.AppManagerPath, PORTFOLIO_FILE_NAME);
                if (!File.Exists(curFile))
                {
                    curFile = Path.Combine(Prop.AppManagerPath, PORTFOLIO_DEFAULT_FILE_NAME);
                }
                if (File.Exists(curFile))
                {
                    // Each section name in the file becomes one portfolio. The ALL section is the
                    // exception and is handled on its own below.
                    string[] Section = TCoreAPI.Util.ReadSections(curFile);
                    // The list is cleared only after a file is known to exist. Each section
                    // replaces the previous contents.
                    _portfolios.Clear();
                    foreach (string sectionName in Section)
                    {
                        // The ALL section is represented by a Portfolio built with the
                        // parameterless constructor, and none of its keys are read.
                        if (sectionName == Portfolio.ALLSection)
                        {
                            _portfolios.Add(new Portfolio());
                        }
                        else
                        {
                            string ChineseName = TCoreAPI.Util.ReadString(sectionName, "Description", "", curFile, "utf-8", 1024);
                            // Accounts are read as one ';'-separated string. An empty value splits
                            // into a single empty entry, which the lookup below then skips.
                            string[] Accounts = TCoreAPI.Util.ReadString(sectionName, "Account", "", curFile, "utf-8", 1024).Split(';');
                            List<TradingAccount> vTemp = new List<TradingAccount>();
                            foreach (string acc in Accounts)
                            {
                                // Account names in the file that are not currently loaded are
                                // silently dropped, and so are empty entries.
                                if (_accounts.ContainsKey(acc))
                                {
                                    vTemp.Add(_accounts[acc]);
                                }
                            }

                            // Product symbols use the same ';' separator. Empty entries, for
                            // example from a trailing ';', are skipped.
                            string[] ProductSymbols = TCoreAPI.Util.ReadString(sectionName, "ProductSymbol", "", curFile, "utf-8", 1024).Split(';');
                            List<string> vTemp1 = new List<string>();
                            foreach (string aco in ProductSymbols)
                            {
                                if (!string.IsNullOrEmpty(aco))
                                {
                                    vTemp1.Add(aco);
                                }
                            }
                            // The section name, its Description text, the resolved accounts and
                            // the symbols go into the portfolio in that order.
                            Portfolio aPortFolio = new Portfolio(sectionName, ChineseName, vTemp, vTemp1);
                            _portfolios.Add(aPortFolio);
                        }
                    }

                    // Handlers receive the _portfolios list itself, so a later reload clears and
                    // refills the same list they were given.
                    OnPortfolioUpdate?.Invoke(_portfolios);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }

        }

        /// <summary>
        /// Turns a raw margin string scaled by 10^6 into display text. For example, "12345000000"
        /// becomes "12345". Unparsable input and the long.MinValue marker both give "-".
        /// </summary>
        private string ConvertMarginDataToString(string strVal)
        {
            // "-" is the result for unparsable text and for the long.MinValue marker alike.
            string retV = "-";
            decimal parseV;
            // Parsing uses the current culture. An empty or null string fails to parse and so
            // gives "-".
            if (decimal.TryParse(strVal, out parseV))
            {
                if (parseV != long.MinValue)
                {
                    // Decimal division keeps the fraction. For example, "1500000" becomes "1.5",
                    // and the text follows the current culture's decimal separator.
                    retV = (parseV / 1000000).ToString();
                }
            }
            return retV;
        }
        /// <summary>
        /// OnMarginUpdate
        /// </summary>
        /// <param name="type">type = 5 模擬保證金數據，其他為即時保證金數據</param>
        /// <param name="accountMask"></param>
        /// <param name="count"></param>
        public void OnMarginUpdate(int type, string accountMask, int count)
        {
            // A count of zero publishes nothing.
            if (count == 0)
            {
                // Any non-zero count, including a negative one, passes this check. A negative
                // count then simply runs no loop iterations.
                return;
            }

            // An exception anywhere below ends the method, and no margin row from this call is
            // published.
            try
            {
                // With no trade API the method ends silently and feeds nothing.
                if (_tradeApi != null)
                {
                    List<BalanceMargin> vBM = new List<BalanceMargin>();
                    // The count is only an upper bound. The loop reads one record per index, from
                    // 0 upward.
                    for (int i = 0; i < count; i++)
                    {
                        // Each index gets a fresh margin item, and it is used only to build this
                        // row's BalanceMargin.
                        ADIMargin oGetMargin = GetMarginItem();
                        // A return value of 0 stops the reading. The rows already read are still
                        // published after the loop.
                        if (_tradeApi.GetAccountData(type, i, accountMask, oGetMargin) == 0)
                        {
                            break;
                        }

                        // The key combines broker, account and client currency, so an account with
                        // several currencies yields one row for each.
                        string oKey = string.Format(BalanceMargin.KeyFormat, oGetMargin.BrokerID, oGetMargin.Account, oGetMargin.CurrencyToClient);
                        // 20181029 取得查保證金數據時使用保證金模式類型子類別使用(Normal,Short,Long)
                        string MarginStyleType = "";
                        // The account is looked up by the same "BrokerID-Account" form used as the
                        // mask elsewhere. An unknown account keeps an empty style type, and the
                        // style-file section below is then skipped.
                        if (_accounts.ContainsKey(oGetMargin.BrokerID + "-" + oGetMargin.Account))
                        {
                            MarginStyleType = _accounts[oGetMargin.BrokerID + "-" + oGetMargin.Account].MarginStyleType;
                        }

                        DateTime temp = DateTime.Now;
                        try
                        {
                            // TransactDate is a packed yyyymmdd and TransactTime a packed hhmmss.
                            // For example, 20240115 and 93005 give 2024-01-15 09:30:05 UTC. An
                            // invalid packing leaves the local current time in place.
                            temp = new DateTime(oGetMargin.TransactDate / 10000, (oGetMargin.TransactDate % 10000) / 100, oGetMargin.TransactDate % 100, oGetMargin.TransactTime / 10000, (oGetMargin.TransactTime % 10000) / 100, oGetMargin.TransactTime % 100, DateTimeKind.Utc);
                        }
                        catch (Exception) { }
                        // add prop beginningbalance and EndingBalance equal 0 convert 
                        long lBeginningBalance = oGetMargin.BeginningBalance;
                        // The ending balance and excess equity follow the same zero fallback as
                        // the beginning balance. Each reads its own "Ori" item.
                        long lEndingBalance = oGetMargin.EndingBalance;
                        long lExcessEquity = oGetMargin.ExcessEquity;
                        string sBeginningBalance = "0";
                        // A balance of zero falls back to the "Ori" item value, so a zero from the
                        // main field is not shown in place of the original figure.
                        if (lBeginningBalance == 0)
                        {
                            sBeginningBalance = ConvertMarginDataToString(oGetMargin.GetItemData("OriBeginningBalance"));
                        }
                        else
                        {
                            sBeginningBalance = ConvertMarginDataToString(lBeginningBalance.ToString());
                        }

                        string sEndingBalance = "0";
                        if (lEndingBalance == 0)
                        {
                            sEndingBalance = ConvertMarginDataToString(oGetMargin.GetItemData("OriEndingBalance"));
                        }
                        else
                        {
                            sEndingBalance = ConvertMarginDataToString(lEndingBalance.ToString());
                        }

                        string sExcessEquity = "0";
                        if (lExcessEquity == 0)
                        {
                            sExcessEquity = ConvertMarginDataToString(oGetMargin.GetItemData("OriExcessEquity"));
                        }
                        else
                        {
                            sExcessEquity = ConvertMarginDataToString(lExcessEquity.ToString());
                        }

                        // Unlike the other figures, a missing risk rate gives an empty string
                        // rather than "-".
                        string sRiskrate = "";
                        string riskRate = oGetMargin.GetItemData("RiskRate");
                        if (string.IsNullOrEmpty(riskRate))
                        {
                            sRiskrate = "";
                        }
                        else
                        {
                            decimal parse_riskRate;
                            if (decimal.TryParse(riskRate, out parse_riskRate))
                            {
                                // The risk rate is also scaled by 10^6, but an empty value stays
                                // empty rather than "-". Unparsable text also leaves it empty.
                                if (parse_riskRate == long.MinValue)
                                {
                                    sRiskrate = "-";
                                }
                                else
                                {
                                    sRiskrate = (parse_riskRate / 1000000).ToString();
                                }
                            }
                        }

                        // These values come through item lookups, so a missing item or unparsable
                        // text gives "-", and everything else is divided by 10^6.
                        string sEstCommission = ConvertMarginDataToString(oGetMargin.GetItemData("EstCommission"));
                        string sGrossOptionPL = ConvertMarginDataToString(oGetMargin.GetItemData("GrossOptionPL"));                                                                         
                        string sOptionPremiumCoin = ConvertMarginDataToString(oGetMargin.GetItemData("OptionPremiumCoin"));
                        string sTryExcessEquity = ConvertMarginDataToString(oGetMargin.GetItemData("TryExcessEquity"));
                        string sMarketPremium = ConvertMarginDataToString(oGetMargin.GetItemData("MarketPremium"));
                        string sDynamicEquity = ConvertMarginDataToString(oGetMargin.GetItemData("DynamicEquity"));
                        string sFloatProfitByTrade = ConvertMarginDataToString(oGetMargin.GetItemData("FloatProfitByTrade"));
                        string sFloatProfitByDate = ConvertMarginDataToString(oGetMargin.GetItemData("FloatProfitByDate"));
                        string sPnL = ConvertMarginDataToString(oGetMargin.GetItemData("PnL"));
                        string sTdBSPnL = ConvertMarginDataToString(oGetMargin.GetItemData("TdBSPnL"));
                        string sTheoMktVal = ConvertMarginDataToString(oGetMargin.GetItemData("TheoMktVal"));
                        string sTheoMktValEquity = ConvertMarginDataToString(oGetMargin.GetItemData("TheoMktValEquity"));                        
                        // The typed long fields below follow the same inline rule: long.MinValue
                        // becomes "-", and anything else is divided by 10^6, so 2500000 gives
                        // "2.5". MarginDataType is Simulated only when type is 5.
                        BalanceMargin oBM = new BalanceMargin()
                        {
                            Key = oKey,
                            LoginID = oGetMargin.LoginID,
                            UserName = oGetMargin.UserName,
                            BrokerID = oGetMargin.BrokerID,
                            BrokerName = oGetMargin.BrokerName,
                            AccountID = oGetMargin.Account,
                            AccountName = oGetMargin.AccountName,
                            MarginDataType = type == 5 ? MarginDataType.Simulated : MarginDataType.RealTime,
                            TransactionTimeUTC = temp,
                            BeginningBalance = sBeginningBalance,
                            Commissions = oGetMargin.Commissions == long.MinValue ? "-" : ((Decimal)oGetMargin.Commissions / 1000000).ToString(),
                            EstCommission = sEstCommission,
                            FrozenCommission = oGetMargin.FrozenCommission == long.MinValue ? "-" : ((Decimal)oGetMargin.FrozenCommission / 1000000).ToString(),
                            ExchangeClearinigFee = oGetMargin.ExchangeClearinigFee == long.MinValue ? "-" : ((Decimal)oGetMargin.ExchangeClearinigFee / 1000000).ToString(),
                            BrokerageFee = oGetMargin.BrokerageFee == long.MinValue ? "-" : ((Decimal)oGetMargin.BrokerageFee / 1000000).ToString(),
                            GrossPL = oGetMargin.GrossPL == long.MinValue ? "-" : ((Decimal)oGetMargin.GrossPL / 1000000).ToString(),
                            GrossOptionPL = sGrossOptionPL,
                            OptionPremium = oGetMargin.OptionPremium == long.MinValue ? "-" : ((Decimal)oGetMargin.OptionPremium / 1000000).ToString(),
                            CashIn = oGetMargin.CashIn == long.MinValue ? "-" : ((Decimal)oGetMargin.CashIn / 1000000).ToString(),
                            NetPL = oGetMargin.NetPL == long.MinValue ? "-" : ((Decimal)oGetMargin.NetPL / 1000000).ToString(),
                            Deposit = oGetMargin.Deposit == long.MinValue ? "-" : ((Decimal)oGetMargin.Deposit / 1000000).ToString(),
                            Withdraw = oGetMargin.Withdraw == long.MinValue ? "-" : ((Decimal)oGetMargin.Withdraw / 1000000).ToString(),
                            CashActivity = oGetMargin.CashActivity == long.MinValue ? "-" : ((Decimal)oGetMargin.CashActivity / 1000000).ToString(),
                            ExcessEquity = sExcessEquity,
                            WithdrawQuota = oGetMargin.WithdrawQuota == long.MinValue ? "-" : ((Decimal)oGetMargin.WithdrawQuota / 1000000).ToString(),
                            EndingBalance = sEndingBalance,
                            OpenTradeEquity = oGetMargin.OpenTradeEquity == long.MinValue ? "-" : ((Decimal)oGetMargin.OpenTradeEquity / 1000000).ToString(),
                            TotalEquity = oGetMargin.TotalEquity == long.MinValue ? "-" : ((Decimal)oGetMargin.TotalEquity / 1000000).ToString(),
                            OptionNetMarketValue = oGetMargin.OptionNetMarketValue == long.MinValue ? "-" : ((Decimal)oGetMargin.OptionNetMarketValue / 1000000).ToString(),
                            OptionPremiumCoin = sOptionPremiumCoin,
                            AccountValueAtMarket = oGetMargin.AccountValueAtMarket == long.MinValue ? "-" : ((Decimal)oGetMargin.AccountValueAtMarket / 1000000).ToString(),
                            InitialMarginRequirement = oGetMargin.InitialMarginRequirement == long.MinValue ? "-" : ((Decimal)oGetMargin.InitialMarginRequirement / 1000000).ToString(),
                            MaintenanceMarginRequirement = oGetMargin.MaintenanceMarginRequirement == long.MinValue ? "-" : ((Decimal)oGetMargin.MaintenanceMarginRequirement / 1000000).ToString(),
                            CurrMargin = oGetMargin.CurrMargin == long.MinValue ? "-" : ((Decimal)oGetMargin.CurrMargin / 1000000).ToString(),
                            MarginDeficit = oGetMargin.MarginDeficit == long.MinValue ? "-" : ((Decimal)oGetMargin.MarginDeficit / 1000000).ToString(),
                            FrozenMargin = oGetMargin.FrozenMargin == long.MinValue ? "-" : ((Decimal)oGetMargin.FrozenMargin / 1000000).ToString(),
                            FrozenCash = oGetMargin.FrozenCash == long.MinValue ? "-" : ((Decimal)oGetMargin.FrozenCash / 1000000).ToString(),
                            ReserveBalance = oGetMargin.ReserveBalance == long.MinValue ? "-" : ((Decimal)oGetMargin.ReserveBalance / 1000000).ToString(),
                            Credit = oGetMargin.Credit == long.MinValue ? "-" : ((Decimal)oGetMargin.Credit / 1000000).ToString(),
                            Mortgage = oGetMargin.Mortgage == long.MinValue ? "-" : ((Decimal)oGetMargin.Mortgage / 1000000).ToString(),
                            PreMortgage = oGetMargin.PreMortgage == long.MinValue ? "-" : ((Decimal)oGetMargin.PreMortgage / 1000000).ToString(),
                            PreCredit = oGetMargin.PreCredit == long.MinValue ? "-" : ((Decimal)oGetMargin.PreCredit / 1000000).ToString(),
                            PreDeposit = oGetMargin.PreDeposit == long.MinValue ? "-" : ((Decimal)oGetMargin.PreDeposit / 1000000).ToString(),
                            PreMargin = oGetMargin.PreMargin == long.MinValue ? "-" : ((Decimal)oGetMargin.PreMargin / 1000000).ToString(),
                            ExchangeMargin = oGetMargin.ExchangeMargin == long.MinValue ? "-" : ((Decimal)oGetMargin.ExchangeMargin / 1000000).ToString(),
                            DeliveryMargin = oGetMargin.DeliveryMargin == long.MinValue ? "-" : ((Decimal)oGetMargin.DeliveryMargin / 1000000).ToString(),
                            ExchangeDeliveryMargin = oGetMargin.ExchangeDeliveryMargin == long.MinValue ? "-" : ((Decimal)oGetMargin.ExchangeDeliveryMargin / 1000000).ToString(),
                            ExerciseIncome = oGetMargin.ExerciseIncome == long.MinValue ? "-" : ((Decimal)oGetMargin.ExerciseIncome / 1000000).ToString(),
                            IncomeBalance = oGetMargin.IncomeBalance == long.MinValue ? "-" : ((Decimal)oGetMargin.IncomeBalance / 1000000).ToString(),
                            InterestBase = oGetMargin.InterestBase == long.MinValue ? "-" : ((Decimal)oGetMargin.InterestBase / 1000000).ToString(),
                            Interest = oGetMargin.Interest == long.MinValue ? "-" : ((Decimal)oGetMargin.Interest / 1000000).ToString(),
                            CurrencyToSystem = oGetMargin.CurrencyToSystem,
                            CurrencyToClient = oGetMargin.CurrencyToClient,
                            CurrencyConversionRate = oGetMargin.CurrencyConversionRate == long.MinValue ? "-" : ((Decimal)oGetMargin.CurrencyConversionRate / 1000000).ToString(),
                            ConvertedAccountValueAtMkt = oGetMargin.ConvertedAccountValueAtMkt == long.MinValue ? "-" : ((Decimal)oGetMargin.ConvertedAccountValueAtMkt / 1000000).ToString(),
                            TryExcessEquity = sTryExcessEquity,
                            MarketPremium = sMarketPremium,
                            DynamicEquity = sDynamicEquity,
                            RiskRate = sRiskrate,
                            // 20181029 保證金模式
                            MarginStyleType = MarginStyleType,
                            FloatProfitByTrade = sFloatProfitByTrade,                            
                            FloatProfitByDate = sFloatProfitByDate,
                            PnL = sPnL,
                            TdBSPnL = sTdBSPnL,
                            TheoMktVal = sTheoMktVal,
                            TheoMktValEquity = sTheoMktValEquity,
                        };

                        // parsePol is reused for both equity fields. TryParse sets it to 0 when
                        // parsing fails.
                        decimal parsePol;

                        // ExcessEquity already holds the unscaled display value here. A zero, or
                        // text such as "-" that fails to parse, is shown as "-".
                        decimal.TryParse(oBM.ExcessEquity, out parsePol);
                        // Because a failed parse leaves 0, the "-" already set for a missing value
                        // stays "-" here.
                        if (parsePol == 0)
                        {
                            oBM.ExcessEquity = "-";
                        }
                        else
                        {
                            // Any other enum value keeps the plain ToString text.
                            switch (_gobalSetting.MarginIsIntegerType)
                            {
                                case MarginIsIntegerTypeEnum.Decimal:
                                    // "N2" gives two decimals with group separators in the current
                                    // culture. For example, 12345.678 becomes "12,345.68" where
                                    // the comma groups digits.
                                    oBM.ExcessEquity = parsePol.ToString("N2");
                                    break;
                                case MarginIsIntegerTypeEnum.Integer:
                                    // The "#" format prints nothing for a value that rounds to
                                    // zero.
                                    oBM.ExcessEquity = parsePol.ToString("#");
                                    break;
                            }
                        }

                        // This parses the local string, not the oBM field. Both hold the same
                        // value, since the field was set from it.
                        decimal.TryParse(sTryExcessEquity, out parsePol);
                        if (parsePol == 0)
                        {
                            oBM.TryExcessEquity = "-";
                        }
                        else
                        {
                            // sTryExcessEquity was already divided by 10^6 in
                            // ConvertMarginDataToString.
                            switch (_gobalSetting.MarginIsIntegerType)
                            {
                                case MarginIsIntegerTypeEnum.Decimal:
                                    oBM.TryExcessEquity = parsePol.ToString("N2");
                                    break;
                                case MarginIsIntegerTypeEnum.Integer:
                                    oBM.TryExcessEquity = parsePol.ToString("#");
                                    break;
                            }
                        }

                        #region MarginStyle每個保證金模式顯示內容
                        // Column titles come from the COLUMN section of the style file. A value
                        // section named after the column key can map a raw value to display text.
                        // Failures here are logged and the row is still added.
                        try
                        {
                            // 20181029 保證金模式類型 (Normal,Short,Long)
                            if (!string.IsNullOrEmpty(oBM.MarginStyleType)
                                && !string.IsNullOrEmpty(Prop.AppManagerPath))
                            {
                                // 20181101 保證金格式檔命名規則 MarginStyleType_類型.ini
                                string curFile = Prop.AppManagerPath + "MarginStyleType_" + oBM.MarginStyleType + ".ini";
                                // AppManagerPath is joined by plain concatenation here, unlike the
                                // Path.Combine in PortfolioUpdate. The file is found only if that
                                // path already ends with a directory separator.
                                if (File.Exists(curFile))
                                {
                                    // Every key in the COLUMN section becomes one header and data
                                    // entry on this row. A null key list adds nothing.
                                    string[] KeysAry = TCoreAPI.Util.ReadKeys("COLUMN", curFile);
                                    if (KeysAry != null)
                                    {
                                        foreach (string aKey in KeysAry)
                                        {
                                            string title = TCoreAPI.Util.ReadString("COLUMN", aKey, "", curFile, "utf-8", 1024);
                                            // The indexer sets the entry, so a repeated key
                                            // replaces the earlier title.
                                            oBM.MarginStyleHeader[aKey] = title;

                                            // The raw value for a column is read from the margin
                                            // item under the column key with the "MG_" prefix.
                                            string wsKey = "MG_" + aKey;
                                            string colValue = oGetMargin.GetItemData(wsKey);
                                            // The section named after the column maps raw values
                                            // to text. If it holds an entry for this raw value,
                                            // that text replaces the value. Otherwise the raw
                                            // value is kept.
                                            string cntxt = TCoreAPI.Util.ReadString(aKey, colValue, "", curFile, "utf-8", 1024);
                                            if (!string.IsNullOrEmpty(cntxt))
                                            {
                                                colValue = cntxt;
                                            }
                                            oBM.MarginStyleData[aKey] = colValue;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        #endregion MarginStyle每個保證金模式顯示內容
                        // The row is kept even when style processing failed, because that failure
                        // was caught inside the region.
                        vBM.Add(oBM);
                    }

                    // Rows are published only after every row has been read, so a read that fails
                    // partway through the loop publishes nothing.
                    for (int i = 0; i < vBM.Count; i++)
                    {
                        BalanceMargin bm = vBM[i];
                        // Each row goes out as its own AddAccountMarginCommand under the row's
                        // channel key.
                        _orderWorkSet.Feed(new MarginCommandWorkSetContext()
                        {
                            Key = bm.ToChannelKey(),
                            Value = new AddAccountMarginCommand() { Margin = bm }
                        });
                    }
                    vBM.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors here are written to Trace, not to _logManager, so they do not show up in
                // the service log.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Splits a "legA^legB" spread symbol into two full leg symbols. It only acts when both
        /// outputs are empty and '^' is not the first character. A leg symbol with too few
        /// dot-separated parts throws, and the exception is logged.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            // Any exception, such as a null symbol or a leg with fewer than three dot parts, is
            // written to Trace, and the outputs keep whatever was set before it.
            try
            {
                // The outputs must both be exactly "". Null outputs fail this test and are left as
                // they are. For example, "TC.F.X.202403^202406" gives "TC.F.X.202403" and
                // "TC.F.X.202406".
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    // Only the first two pieces are used. Anything after a second '^' is ignored.
                    string[] toks = _Symbol.Split('^');
                    // In a TC.FO mix, a first leg marked .C. or .P. is the option and the second
                    // leg is the future. Otherwise the order is reversed. The second leg reuses
                    // the product code of the first.
                    if (toks[0].StartsWith("TC.FO."))
                    {
                        // FI & OP
                        if (toks[0].Contains(".C.") || toks[0].Contains(".P."))
                        {
                            // For example, "TC.FO.X.202403.C.100^202406" gives leg A
                            // "TC.O.X.202403.C.100" and leg B "TC.F.X.202406". The third dot part,
                            // here X, is the shared product code.
                            _SymbolA = toks[0].Replace("TC.FO", "TC.O");
                            string[] toks2 = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + toks2[2] + "." + toks[1];
                        }
                        else
                        {
                            // Here the first leg is the future and the second becomes an option
                            // under the same product code.
                            _SymbolA = toks[0].Replace("TC.FO", "TC.F");
                            string[] toks2 = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + toks2[2] + "." + toks[1];
                        }


                    }
                    else
                    {
                        // The F2 and O2 prefixes collapse to F and O. The second leg takes the
                        // first three dot parts of the first leg.
                        _SymbolA = toks[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        // For example, "TC.F2.X.202403^202406" gives leg A "TC.F.X.202403", and
                        // leg B reuses "TC.F.X" to become "TC.F.X.202406".
                        string[] toks2 = _SymbolA.Split('.');
                        _SymbolB = toks2[0] + "." + toks2[1] + "." + toks2[2] + "." + toks[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the short product text and the long product name for a symbol. A spread type with
        /// display text is shown as a prefix before the leg names. Empty results fall back to the
        /// symbol itself.
        /// </summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            // Any exception is logged, and the outputs may then be left partly set.
            try
            {
                string _SpreadTypeDisplayText = "";
                string[] parts = _Symbol.Split('.');
                // Symbols with fewer than three dot parts have no product code, so the
                // product-specific lookup is skipped.
                if (parts.Length >= 3)
                {
                    string _productCode = parts[2];
                    // A product-specific spread text is looked up first. A non-empty
                    // _SpreadTypeString overrides it, and the generic spread-type text is used
                    // only when both are empty.
                    _SpreadTypeDisplayText = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + _productCode, "").ToString();
                }

                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    _SpreadTypeDisplayText = _SpreadTypeString;
                }

                if (_SpreadTypeDisplayText == "")
                {
                    _SpreadTypeDisplayText = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }

                // With no spread type, or type "0", or no display text, the code shows the leg
                // names joined by " & ", or a single symbol's names.
                if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(_SpreadTypeDisplayText))
                {
                    // A '^' after the first character marks a spread symbol, whose names are built
                    // from both legs.
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            string shortA = TCoreAPI.Util.GetProductShowName(_SymbolA);
                            string shortB = TCoreAPI.Util.GetProductShowName(_SymbolB);
                            _Product = shortA + " & " + shortB;
                            string longA = TCoreAPI.Util.GetSymbolName(_SymbolA);
                            string longB = TCoreAPI.Util.GetSymbolName(_SymbolB);
                            _ProductName = longA + " & " + longB;
                        }
                        else
                        {
                            // When either leg is unknown, the raw symbol becomes the product.
                            // _ProductName keeps its incoming value until the fallback at the end.
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        // A plain symbol takes its names straight from the utility lookups.
                        _Product = TCoreAPI.Util.GetProductShowName(_Symbol);
                        _ProductName = TCoreAPI.Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {
                    // Both outputs start from the spread display text, and the leg names are then
                    // appended to each one separately.
                    _Product = _SpreadTypeDisplayText;
                    _ProductName = _SpreadTypeDisplayText;
                    // The lookups run on the leg symbols even when they are empty. An empty result
                    // sends the code to the raw-symbol path.
                    string shortA = TCoreAPI.Util.GetProductShowName(_SymbolA);
                    string shortB = TCoreAPI.Util.GetProductShowName(_SymbolB);
                    if (shortA != "" && shortB != "")
                    {
                        _Product = _Product + " " + shortA + " & " + shortB;
                    }
                    else
                    {
                        // When leg names cannot be resolved, it builds them from the raw symbol.
                        // Leg A keeps the dot parts from the fourth one onward. For example,
                        // "TC.F.X.202403^202406" gives "202403 & 202406".
                        string[] subToks = _Symbol.Split('^');
                        // Leg B is taken as the raw text after the '^', without any further
                        // splitting.
                        if (subToks.Length > 1)
                        {
                            shortA = subToks[0];
                            string[] toks = shortA.Split('.');
                            // Leg A is shortened only when it has more than three dot parts.
                            // Otherwise it is kept whole.
                            if (toks.Length > 3)
                            {
                                shortA = "";
                                for (int i = 3; i < toks.Length; i++)
                                {
                                    if (shortA.Length > 0)
                                    {
                                        shortA += ".";
                                    }
                                    shortA += toks[i];
                                }
                            }
                            if (shortA == "")
                            {
                                shortA = subToks[0];
                            }
                            shortB = subToks[1];
                            _Product = _Product + " " + shortA + " & " + shortB;
                        }
                        else
                        {
                            //2019/02/27 若_SpreadType不為0，但不屬於價差、牛市、熊市的商品，那應該把商品中文簡稱回傳
                            string _productShortName = TCoreAPI.Util.GetProductShowName(_Symbol);

                            if (_productShortName != "")
                            {
                                _Product = _productShortName;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }
                    // The long names use the same pattern as the short ones: the resolved leg
                    // names if both are found, otherwise text built from the raw symbol, otherwise
                    // the single symbol's name.
                    string longA = TCoreAPI.Util.GetSymbolName(_SymbolA);
                    string longB = TCoreAPI.Util.GetSymbolName(_SymbolB);
                    if (longA != "" && longB != "")
                    {
                        _ProductName = _ProductName + " " + longA + " & " + longB;
                    }
                    else
                    {
                        // This is the same raw-symbol fallback as for the short text, this time
                        // applied to the long product name.
                        string[] subToks = _Symbol.Split('^');
                        if (subToks.Length > 1)
                        {
                            longA = subToks[0];
                            string[] toks = longA.Split('.');
                            if (toks.Length > 3)
                            {
                                longA = "";
                                for (int i = 3; i < toks.Length; i++)
                                {
                                    if (longA.Length > 0)
                                    {
                                        longA += ".";
                                    }
                                    longA += toks[i];
                                }
                            }
                            if (longA == "")
                            {
                                longA = subToks[0];
                            }
                            longB = subToks[1];
                            _ProductName = _ProductName + " " + longA + " & " + longB;
                        }
                        else
                        {
                            //2019/02/27 若_SpreadType不為0，但不屬於價差、牛市、熊市的商品，那應該把商品中文名稱回傳
                            string _productName = TCoreAPI.Util.GetSymbolName(_Symbol);
                            if (_productName != "")
                            {
                                _ProductName = _productName;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }
                // Empty results fall back to the symbol, and the product name then falls back to
                // the product.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }
                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }
            }
            catch (Exception ex)
            {
                // The message names this method and includes the full exception text.
                _logManager.Error(string.Format("TCoreOrderService GetProductAndProductName exception {0}", ex.ToString()));
            }
        }
    }
}
