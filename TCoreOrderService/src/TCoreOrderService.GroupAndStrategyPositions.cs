/*
 * Turns position records from the trade API into Position objects and feeds them to _orderWorkSet
 * as position commands. Three callbacks (group account, strategy and spread positions) each read
 * records one index at a time into their own reused ADIPosition buffer. Each converts the fields,
 * drops incomplete rows and feeds the rest in order, marking the final one with isLast and pausing
 * every 50 items. The strategy and spread callbacks also request index -1, a summary row whose
 * values use a fixed 10^10 scale. GetWorkingQty and SetWorkingQty derive working quantities for
 * flat positions from _dctLeavesQty and feed those positions again.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows;
using TCoreAPI;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService: IAccountService
    {
        /// <summary>
        /// Handles a group-account position notification by fetching up to count records for the
        /// given type and account mask. Each record that passes the IsMultiLegs check as single-leg
        /// becomes a Position, and the results are then fed to _orderWorkSet in index order.
        /// Nothing is read or fed when _tradeApi is null. The calling thread is blocked by the
        /// pacing sleeps for at least 100 ms per batch, even when no record is kept.
        /// </summary>
        public void OnGrpAcctPositionUpdate(int type, string accountMask, int count)
        {
            // Zero records means nothing to fetch; returning here also skips the closing sleep.
            if (count == 0)
            {
                return;
            }

            // An exception from the API or a conversion ends the whole batch: positions already
            // built but not yet fed are dropped, and the error is logged below.
            try
            {
                if (_tradeApi != null)
                {

                    // Positions are collected in full before any is fed, so the final element can
                    // be flagged with isLast.
                    List<Position> _dgPosition = new List<Position>();
                    // Fed after the single-leg list, with the comb-position command type instead
                    // of the plain one.
                    List<Position> _dgCombPosition = new List<Position>();
                    for (int i = 0; i < count; i++)
                    {
                        TCTradeWrapperAPILib.ADIPosition ADIPosition = null;
                        // One buffer, m_adiGroupPosition, is reused for every record of every
                        // call. It is created by GetPositionItem on first use and otherwise reset
                        // through the ClearAllData item before the next fetch. The strategy and
                        // spread callbacks keep separate buffers.
                        if (m_adiGroupPosition == null)
                            m_adiGroupPosition = GetPositionItem();
                        else
                            m_adiGroupPosition.GetItemData("ClearAllData");
                        ADIPosition = m_adiGroupPosition;

                        // A zero return from GetAccountData stops the loop early, so fewer than
                        // count records may be processed.
                        if (_tradeApi.GetAccountData(type, i, accountMask, ADIPosition) == 0)
                            break;
                        
                        string key = string.Empty;
                        string product = "";
                        string productShowName = "";
                        bool isMultiLegs = IsMultiLegs(ADIPosition.SecurityType);
                        string spreadTypeStr = ADIPosition.GetItemData("SpreadType");
                        if (spreadTypeStr == "")
                            spreadTypeStr = "0";
                        string SpreadStr = ADIPosition.GetItemData("SpreadTypeString");
                        if (!isMultiLegs)
                        {
                            // The key joins exchange, symbol, broker and account through
                            // Position.KeyFormat, so the same symbol held in two accounts yields
                            // two distinct keys.
                            key = string.Format(Position.KeyFormat, ADIPosition.Exchange, ADIPosition.Symbol, ADIPosition.BrokerID, ADIPosition.Account);

                            // Product and display name are cached per symbol in two dictionaries
                            // that this method and OnStrategyPositionUpdate write together. That
                            // is why a hit in the show-name cache is enough to read both, and the
                            // Util lookup runs only on a symbol's first sighting.
                            if (!_productShowNameDict_.ContainsKey(ADIPosition.Symbol))
                            {
                                TCoreAPI.Util.GetProductAndProductName(ADIPosition.Symbol, ADIPosition.SymbolA, ADIPosition.SymbolB, spreadTypeStr, SpreadStr, ref product, ref productShowName);
                                _productDict_[ADIPosition.Symbol] = product;
                                _productShowNameDict_[ADIPosition.Symbol] = productShowName;
                            }
                            else
                            {
                                product = _productDict_[ADIPosition.Symbol];
                                productShowName = _productShowNameDict_[ADIPosition.Symbol];
                            }

                            // The shown account has the form "BrokerID-Account": broker B and
                            // account A give "B-A". GetWorkingQty builds the same form to match
                            // leaves-quantity keys.
                            string strShowAccount = string.Format("{0}-{1}", ADIPosition.BrokerID, ADIPosition.Account);
                            Position pos = new Position();
                            pos.IsMultiLegs = isMultiLegs;
                            pos.iUpdateType = type;
                            pos.Key = key;
                            pos.BrokerID = ADIPosition.BrokerID;
                            pos.AccountID = ADIPosition.Account;


                            pos.ShowAccount = strShowAccount;

                            pos.Exchange = ADIPosition.Exchange;
                            pos.Security = ADIPosition.Security;
                            pos.Symbol = ADIPosition.Symbol;

                            pos.TradeSymbol = ADIPosition.GetItemData("Instrument");


                            pos.Product = product;
                            pos.ProductShowName = productShowName;
                            pos.SymbolType = GetSymbolType(ADIPosition.SecurityType);
                            pos.Quantity = ADIPosition.Quantity;
                            pos.SumLongQty = ADIPosition.SumLongQty;
                            pos.SumShortQty = ADIPosition.SumShortQty;


                            // Comb long and short counts arrive as strings; a missing or
                            // non-numeric value leaves the TryParse result at 0.
                            string CombLongPosition = ADIPosition.GetItemData("CombLongPosition");
                            string CombShortPosition = ADIPosition.GetItemData("CombShortPosition");
                            int combLongPosition = 0;
                            int combShortPosition = 0;
                            Int32.TryParse(CombLongPosition, out combLongPosition);
                            Int32.TryParse(CombShortPosition, out combShortPosition);

                            pos.CombLongPosition = combLongPosition;
                            pos.CombShortPosition = combShortPosition;


                            pos.TodayBuyQty = ADIPosition.TdBuyQty;
                            pos.TodaySellQty = ADIPosition.TdSellQty;

                            pos.Exchange = ADIPosition.Exchange;
                            pos.Security = ADIPosition.Security;
                            pos.Security2 = ADIPosition.Security2;
                            pos.Month = ADIPosition.Month;
                            pos.Month2 = ADIPosition.Month2;
                            pos.CallPut = ADIPosition.CallPut;
                            pos.CallPut2 = ADIPosition.CallPut2;

                            pos.StrikeString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.StrikePrice);
                            pos.Strike2String = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.StrikePrice2);

                            // Each money field is stored twice: a decimal from
                            // TCoreConvertToDecimal for arithmetic and a display string from
                            // TCoreConvertToDisplay with the -3 argument. Average prices use -2
                            // and also keep the raw long in lLongAvgPrice and lShortAvgPrice.
                            pos.PnL = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("PnL"));
                            pos.TdBSPnL = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("TdBSPnL"));
                            pos.FloatProfitByDate = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("FloatProfitByDate"));
                            pos.lLongAvgPrice = ADIPosition.LongAvgPrice;
                            pos.LongAvgPrice = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.LongAvgPrice);
                            pos.lShortAvgPrice = ADIPosition.ShortAvgPrice;
                            pos.ShortAvgPrice = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.ShortAvgPrice);

                            pos.PnLString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.GetItemData("PnL"), -3);
                            pos.TdBSPnLString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.GetItemData("TdBSPnL"), -3);
                            pos.FloatProfitByDateString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.GetItemData("FloatProfitByDate"), -3);
                            pos.LongAvgPriceString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.LongAvgPrice, -2);
                            pos.ShortAvgPriceString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.ShortAvgPrice, -2);


                            pos.TodayProfit = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("TodayProfit"));
                            pos.TodayProfitString = TCoreConvertToDisplay(pos.Symbol, ADIPosition.GetItemVal("TodayProfit"), -3);


                            //gamma delta除以1^e10(=10,000,000,000)		
                            //帶原始字串進level1 轉數值並四捨五入到小數第四位
                            long lTmpOut = 0;
                            // Example of the scaling: raw "25000000000" becomes 2.5, and
                            // "12345678901234" becomes 1234.5678901234, rounded away from zero to
                            // 1234.5679. Text that does not parse as a long sets 0.
                            if (long.TryParse(ADIPosition.GetItemData("PosDelta"), out lTmpOut))
                            {
                                pos.PosDelta = Math.Round((decimal)lTmpOut / 10000000000M, 4, MidpointRounding.AwayFromZero);
                            }
                            else
                                pos.PosDelta = 0;
                            if (long.TryParse(ADIPosition.GetItemData("PosGamma"), out lTmpOut))
                            {
                                pos.PosGamma = Math.Round((decimal)lTmpOut / 10000000000M, 4, MidpointRounding.AwayFromZero);
                            }
                            else
                                pos.PosGamma = 0;
                            // Dollar greeks here go through the symbol-aware converter, unlike the
                            // summary rows of the strategy and spread callbacks, which divide by
                            // 10^10 through GreeksStringToDecimal.
                            pos.DDelta = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("$Delta"));
                            pos.DSkewDelta = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("$SkewDelta"));
                            pos.DGamma = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("$Gamma"));
                            pos.DVega = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("$Vega"));
                            pos.DTheta = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("$Theta"));
                            pos.DRho = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("$Rho"));
                            
                            
                            // Normalize is applied to values already rounded to four decimals, so
                            // the display text never shows more than four decimal places.
                            pos.PosDeltaString = Normalize(pos.PosDelta).ToString();
                            pos.PosGammaString = Normalize(pos.PosGamma).ToString();

                            // Display strings for the dollar greeks are built from the raw item
                            // text, not from the decimals converted above; DSkewDelta gets no
                            // display string here.
                            pos.DDeltaString = ConvertToDollarGreeksString(ADIPosition.GetItemData("$Delta"));
                            pos.DGammaString = ConvertToDollarGreeksString(ADIPosition.GetItemData("$Gamma"));
                            pos.DVegaString = ConvertToDollarGreeksString(ADIPosition.GetItemData("$Vega"));

                            pos.DThetaString = ConvertToDollarGreeksString(ADIPosition.GetItemData("$Theta"));
                            pos.DRhoString = ConvertToDollarGreeksString(ADIPosition.GetItemData("$Rho"));



                            pos.EndTheoryByTrade = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("EndTheoryByTrade"));
                            pos.TheoPnLByTrade = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("TheoPnLByTrade"));
                            pos.Theory = TCoreConvertToDecimal(ADIPosition.Symbol, ADIPosition.GetItemData("Theory"));

                            pos.EndTheoryByTradeString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.GetItemData("EndTheoryByTrade"), -3);
                            pos.TheoPnLByTradeString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.GetItemData("TheoPnLByTrade"), -3);
                            pos.TheoryString = TCoreConvertToDisplay(ADIPosition.Symbol, ADIPosition.GetItemData("Theory"), -3);
                            // A record missing exchange, broker or account is dropped and never
                            // fed.
                            if (!string.IsNullOrEmpty(pos.Exchange) && !string.IsNullOrEmpty(pos.BrokerID) && !string.IsNullOrEmpty(pos.AccountID))
                            {
                                if (pos.IsMultiLegs)
                                {
                                    _dgCombPosition.Add(pos);
                                }
                                else
                                {
                                    _dgPosition.Add(pos);
                                }
                            }
                        }
                    }

                    // Pacing: the loop sleeps 100 ms whenever i is 0, 50, 100 and so on. For
                    // example, 120 positions cost three pauses, 300 ms, on top of the work-set
                    // calls.
                    int iTradeInterval = 50;
                    for (int i = 0; i < _dgPosition.Count; i++)
                    {
                        Position pos = _dgPosition[i];

                        // Each Position is fed under its channel key; isLast is true only for the
                        // final element of this list.
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext
                        {
                            Key = pos.ToChannelKey(),
                            Value = new AddAccountPositionCommand
                            {
                                Position = pos,
                                isLast = (i == (_dgPosition.Count - 1))
                            }
                        });

                        //(有時候傳太多次會無法動)
                        if ((i % iTradeInterval) == 0)
                            Thread.Sleep(iTradeInterval * 2);
                    }
                    // The list is local, so Clear only releases the references before the method
                    // ends.
                    _dgPosition.Clear();

                    // Same pacing and isLast rule as above, counted separately for this list, with
                    // AddAccountCombPositionCommand as the command.
                    for (int i = 0; i < _dgCombPosition.Count; i++)
                    {
                        Position pos = _dgCombPosition[i];
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext
                        {
                            Key = pos.ToChannelKey(),
                            Value = new AddAccountCombPositionCommand
                            {
                                Position = pos,
                                isLast = (i == (_dgCombPosition.Count - 1))
                            }
                        });

                        //(有時候傳太多次會無法動)
                        if ((i % iTradeInterval) == 0)
                            Thread.Sleep(iTradeInterval * 2);
                    }
                    _dgCombPosition.Clear();
                    // This final 100 ms pause runs after every batch, including one where no
                    // record was kept.
                    Thread.Sleep(iTradeInterval * 2);
                }
            }
            catch (Exception ex)
            {
                // Logged with the short ID and code 10051. The exception is not rethrown, so the
                // caller sees a normal return.
                _logManager.Error(String.Format("[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()),
                    10051);
            }
        }

        /// <summary>
        /// Converts a raw integer string scaled by 10^10 into a decimal, and writes its display
        /// form to strOut. For example, "-30000000000" yields -3, with strOut set to whatever
        /// ConvertToDollarGreeksString makes of the long. Non-numeric input and the Int64.MinValue
        /// value both yield 0 with an empty strOut. Unlike the PosDelta path in the callbacks, the
        /// decimal is not rounded.
        /// </summary>
        public decimal GreeksStringToDecimal(string strIn, ref string strOut)
        {
            decimal d = 0;
            long l = 0;
            if (Int64.TryParse(strIn, out l))
            {
                if (l == Int64.MinValue)
                    strOut = "";
                else
                {
                    // The division is done in decimal, so all ten scaled digits survive:
                    // 12345678901 gives 1.2345678901.
                    d = (decimal)l / 10000000000M;
                    strOut = ConvertToDollarGreeksString(l);
                }
            }
            else
                strOut = "";
            return d;
        }

        /// <summary>
        /// 17.08	OnStrategyPositionUpdate     :群組帳戶價差商品部位改變
        /// </summary>
        public void OnStrategyPositionUpdate(int type, string accountMask, int count)
        {
            if (count == 0)
            {
                return;
            }

            try
            {

                if (_tradeApi != null)
                {
                    List<Position> _dgPosition = new List<Position>();
                    // Guards the fetch loop against a negative count; the feed loop and closing
                    // sleep still run on an empty list.
                    if (count > 0)
                    {
                        // Starting at -1 makes the first GetAccountData call use index -1,
                        // followed by count indexed records, so up to count+1 fetches are made.
                        for (int i = -1; i < count; i++)

                        {
                            TCTradeWrapperAPILib.ADIPosition ADIPosition = null;
                            // Uses its own buffer, m_adiStrategyPosition, with the same
                            // create-or-clear reuse as the group callback.
                            if (m_adiStrategyPosition == null)
                                m_adiStrategyPosition = GetPositionItem();
                            else
                                m_adiStrategyPosition.GetItemData("ClearAllData");
                            ADIPosition = m_adiStrategyPosition;
                            if (_tradeApi.GetAccountData(type, i, accountMask, ADIPosition) == 0)
                            {
                                break;
                            }

                            string key = string.Empty;
                            string product = string.Empty;
                            string productShowName = string.Empty;
                            string spreadTypeStr = ADIPosition.GetItemData("SpreadType");
                            if (spreadTypeStr == "")
                                spreadTypeStr = "0";
                            string SpreadStr = ADIPosition.GetItemData("SpreadTypeString");
                            // Keys differ by row: account A and symbol S give "A-S", while the -1
                            // row gives "Total-S".
                            if (i == -1)
                            {
                                key = string.Format("Total-{0}", ADIPosition.Symbol);
                            }
                            else
                            {
                                key = string.Format("{0}-{1}", ADIPosition.Account, ADIPosition.Symbol);
                                // The product lookup is skipped for the -1 row, so its Product
                                // fields stay unset. If Util returns an empty display name,
                                // GetProductShowName is tried before caching, and the result is
                                // cached even if it is still empty.
                                if (!_productShowNameDict_.ContainsKey(ADIPosition.Symbol))
                                {
                                    TCoreAPI.Util.GetProductAndProductName(ADIPosition.Symbol, 
                                        ADIPosition.SymbolA, ADIPosition.SymbolB, spreadTypeStr, SpreadStr,
                                        ref product, ref productShowName);
                                    if (Utility.IsNullOrEmpty(productShowName))
                                        productShowName = TCoreAPI.Util.GetProductShowName(ADIPosition.Symbol);
                                    _productDict_[ADIPosition.Symbol] = product;
                                    _productShowNameDict_[ADIPosition.Symbol] = productShowName;
                                }
                                else
                                {
                                    product = _productDict_[ADIPosition.Symbol];
                                    productShowName = _productShowNameDict_[ADIPosition.Symbol];
                                }
                            }

                            Position pos = new Position();
                            pos.iUpdateType = type;
                            pos.Key = key;
                            pos.Symbol = ADIPosition.Symbol;
                            pos.Quantity = ADIPosition.Quantity;


                            pos.Exchange = ADIPosition.Exchange;
                            pos.Security = ADIPosition.Security;
                            // TodayNetQty is filled from the Covered field of the API record.
                            pos.TodayNetQty = ADIPosition.Covered;

                            // All item strings are read once up front, because both branches below
                            // convert the same raw values in different ways.
                            string pnl = ADIPosition.GetItemData("PnL");
                            string float_profit_by_date = ADIPosition.GetItemData("FloatProfitByDate");
                            string theoMktVal = ADIPosition.GetItemData("TheoMktVal");
                            string position_delta = ADIPosition.GetItemData("PosDelta");
                            string position_gamma = ADIPosition.GetItemData("PosGamma");
                            string delta = ADIPosition.GetItemData("$Delta");
                            string SkewDelta = ADIPosition.GetItemData("$SkewDelta");
                            string gamma = ADIPosition.GetItemData("$Gamma");
                            string PctGamma = ADIPosition.GetItemData("1Pct$Gamma");
                            string vega = ADIPosition.GetItemData("$Vega");
                            string theta = ADIPosition.GetItemData("$Theta");
                            string rho = ADIPosition.GetItemData("$Rho");
                            string charm = ADIPosition.GetItemData("$Charm");
                            string vanna = ADIPosition.GetItemData("$Vanna");
                            string pctVanna = ADIPosition.GetItemData("1Pct$Vanna");
                            string vomma = ADIPosition.GetItemData("$Vomma");
                            string speed = ADIPosition.GetItemData("$Speed");
                            string zomma = ADIPosition.GetItemData("$Zomma");
                            string theoPnL = ADIPosition.GetItemData("TheoPnL");
                            string timeValue = ADIPosition.GetItemData("TimeValue");
                            // For the -1 row, account name and shown account are fixed to "Total",
                            // and Covered holds the parsed Complete item (0 if missing or
                            // non-numeric). Every money or greek value goes through
                            // GreeksStringToDecimal, so it is divided by 10^10 whatever the
                            // symbol.
                            if (i == -1)
                            {

                                pos.AccountID = ADIPosition.Account;
                                pos.AccountName = "Total";
                                pos.ShowAccount = "Total";

                                int complete = 0;
                                Int32.TryParse(ADIPosition.GetItemData("Complete"), out complete);
                                pos.Covered = complete;

                                // strOut is reused for every field; GreeksStringToDecimal
                                // overwrites it on every path, so no text carries over from one
                                // field to the next.
                                string strOut = "";
                                pos.PnL = GreeksStringToDecimal(pnl, ref strOut);
                                pos.PnLString = strOut;
                                pos.FloatProfitByDate = GreeksStringToDecimal(float_profit_by_date, ref strOut);
                                pos.FloatProfitByDateString = strOut;
                                pos.TheoMktVal = GreeksStringToDecimal(theoMktVal, ref strOut);
                                pos.TheoMktValString = strOut;
                                pos.PosDelta = GreeksStringToDecimal(position_delta, ref strOut);
                                pos.PosDeltaString = strOut;
                                pos.PosGamma = GreeksStringToDecimal(position_gamma, ref strOut);
                                pos.PosGammaString = strOut;
                                pos.DDelta = GreeksStringToDecimal(delta, ref strOut);
                                pos.DDeltaString = strOut;
                                pos.DSkewDelta = GreeksStringToDecimal(SkewDelta, ref strOut);
                                pos.DSkewDeltaString = strOut;
                                pos.DGamma = GreeksStringToDecimal(gamma, ref strOut);
                                pos.DGammaString = strOut;
                                pos.PctDGamma = GreeksStringToDecimal(PctGamma, ref strOut);
                                pos.PctDGammaString = strOut;
                                pos.DVega = GreeksStringToDecimal(vega, ref strOut);
                                pos.DVegaString = strOut;
                                pos.DTheta = GreeksStringToDecimal(theta, ref strOut);
                                pos.DThetaString = strOut;
                                pos.DRho = GreeksStringToDecimal(rho, ref strOut);
                                pos.DRhoString = strOut;
                                pos.DCharm = GreeksStringToDecimal(charm, ref strOut);
                                pos.DCharmString = strOut;
                                pos.DVanna = GreeksStringToDecimal(vanna, ref strOut);
                                pos.DVannaString = strOut;
                                pos.PctDVanna = GreeksStringToDecimal(pctVanna, ref strOut);
                                pos.PctDVannaString = strOut;
                                pos.PctDVanna = GreeksStringToDecimal(pctVanna, ref strOut);
                                pos.PctDVannaString = strOut;
                                pos.DVomma = GreeksStringToDecimal(vomma, ref strOut);
                                pos.DVommaString = strOut;
                                // Speed is cut to one hundredth by integer division, truncating
                                // toward zero, before conversion. Raw 12345 becomes 123, which the
                                // 10^10 scale turns into 0.0000000123. Int64.MinValue is left as
                                // it is, so GreeksStringToDecimal still returns 0 and an empty
                                // string for it.
                                long l = 0;
                                if (Int64.TryParse(speed, out l))
                                {
                                    if (l != Int64.MinValue)
                                        speed = (l / 100).ToString();
                                }
                                pos.DSpeed = GreeksStringToDecimal(speed, ref strOut);
                                pos.DSpeedString = strOut;
                                pos.DZomma = GreeksStringToDecimal(zomma, ref strOut);
                                pos.DZommaString = strOut;
                                pos.TheoPnL = GreeksStringToDecimal(theoPnL, ref strOut);
                                pos.TheoPnLString = strOut;
                                pos.TimeValue = GreeksStringToDecimal(timeValue, ref strOut);
                                pos.TimeValueString = strOut;
                            }
                            else
                            {
                                // Account rows carry the account name, product and contract fields
                                // that the -1 row does not set.
                                pos.AccountID = ADIPosition.Account;
                                pos.AccountName = ADIPosition.AccountName;
                                pos.ShowAccount = ADIPosition.AccountName;
                                pos.Product = product;
                                pos.ProductShowName = productShowName;
                                pos.SymbolType = GetSymbolType(ADIPosition.SecurityType);
                                pos.Month = ADIPosition.Month;
                                pos.CallPut = ADIPosition.CallPut;
                                pos.StrikeString = TCoreConvertToDisplay(pos.Symbol, ADIPosition.StrikePrice);

                                // The average price keeps its raw long in lAveragePrice beside its
                                // decimal form and its -2 display form.
                                long lPrice = ADIPosition.AvgPrice;
                                pos.lAveragePrice = lPrice;
                                pos.AveragePrice = TCoreConvertToDecimal(pos.Symbol, lPrice);
                                pos.AveragePriceString = TCoreConvertToDisplay(pos.Symbol, lPrice, -2);

                                pos.PnL = TCoreConvertToDecimal(ADIPosition.Symbol, pnl);
                                pos.PnLString = TCoreConvertToDisplay(ADIPosition.Symbol, pnl, -3);

                                pos.FloatProfitByDate = TCoreConvertToDecimal(ADIPosition.Symbol, float_profit_by_date);
                                pos.FloatProfitByDateString = TCoreConvertToDisplay(ADIPosition.Symbol, float_profit_by_date, -3);

                                pos.TheoMktVal = TCoreConvertToDecimal(ADIPosition.Symbol, theoMktVal);
                                pos.TheoMktValString = TCoreConvertToDisplay(ADIPosition.Symbol, theoMktVal, -3);

                                //PosDelta PosGamma除以1^e10(=10,000,000,000)		
                                long lTmpOut = 0;
                                // Same 10^10 scaling and four-decimal rounding as the group
                                // callback; text that does not parse sets 0.
                                if (long.TryParse(position_delta, out lTmpOut))
                                {
                                    pos.PosDelta = Math.Round((decimal)lTmpOut / 10000000000M, 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                    pos.PosDelta = 0;
                                pos.PosDeltaString = Normalize(pos.PosDelta).ToString();

                                if (long.TryParse(position_gamma, out lTmpOut))
                                {
                                    pos.PosGamma = Math.Round((decimal)lTmpOut / 10000000000M, 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                    pos.PosGamma = 0;
                                pos.PosGammaString = Normalize(pos.PosGamma).ToString();

                                // The remaining greeks use the symbol-aware decimal converter,
                                // while their display strings below are built from the raw text.
                                pos.DDelta = TCoreConvertToDecimal(pos.Symbol, delta);
                                pos.DSkewDelta = TCoreConvertToDecimal(pos.Symbol, SkewDelta);
                                pos.DGamma = TCoreConvertToDecimal(pos.Symbol, gamma);
                                pos.PctDGamma = TCoreConvertToDecimal(pos.Symbol, PctGamma);

                                pos.DVega = TCoreConvertToDecimal(pos.Symbol, vega);
                                pos.DTheta = TCoreConvertToDecimal(pos.Symbol, theta);
                                pos.DRho = TCoreConvertToDecimal(pos.Symbol, rho);
                                pos.DCharm = TCoreConvertToDecimal(pos.Symbol, charm);

                                pos.DVanna = TCoreConvertToDecimal(pos.Symbol, vanna);
                                pos.PctDVanna = TCoreConvertToDecimal(pos.Symbol, pctVanna);

                                pos.DVomma = TCoreConvertToDecimal(pos.Symbol, vomma);
                                pos.DSpeed = TCoreConvertToDecimal(pos.Symbol, speed);

                                pos.DZomma = TCoreConvertToDecimal(pos.Symbol, zomma);
                                pos.TheoPnL = TCoreConvertToDecimal(pos.Symbol, theoPnL);
                                pos.TimeValue = TCoreConvertToDecimal(pos.Symbol, timeValue);


                                pos.DDeltaString = ConvertToDollarGreeksString(delta);
                                pos.DGammaString = ConvertToDollarGreeksString(gamma);
                                pos.PctDGammaString = ConvertToDollarGreeksString(PctGamma);

                                pos.DVegaString = ConvertToDollarGreeksString(vega);
                                pos.DThetaString = ConvertToDollarGreeksString(theta);
                                pos.DRhoString = ConvertToDollarGreeksString(rho);
                                pos.DCharmString = ConvertToDollarGreeksString(charm);

                                pos.DVannaString = ConvertToDollarGreeksString(vanna);
                                pos.PctDVannaString = ConvertToDollarGreeksString(pctVanna);

                                pos.DVommaString = ConvertToDollarGreeksString(vomma);
                                // Speed's raw value is divided by 100, truncating, before its
                                // display string is built; Int64.MinValue is kept unchanged.
                                long l = 0;
                                if (Int64.TryParse(speed, out l))
                                {
                                    if (l != Int64.MinValue)
                                        speed = (l / 100).ToString();
                                }
                                pos.DSpeedString = ConvertToDollarGreeksString(speed);

                                pos.DZommaString = ConvertToDollarGreeksString(zomma);
                                // TheoPnL is displayed through TCoreConvertToDisplay with -3, like
                                // PnL, while TimeValue uses the dollar-greek formatter.
                                pos.TheoPnLString = TCoreConvertToDisplay(ADIPosition.Symbol, theoPnL, -3);
                                pos.TimeValueString = ConvertToDollarGreeksString(timeValue);
                            }
                            // Side maps through GetBSType. Buy and sell get resource text from
                            // TradeReport.k30 and TradeReport.k31, and any other side gets an
                            // empty string.
                            pos.BSType = GetBSType(ADIPosition.Side);
                            if (pos.BSType == BSType.Buy)
                            {
                                pos.BuySell = I4Framework.Func.GetResource("TradeReport.k30", "买").ToString();
                            }
                            else if (pos.BSType == BSType.Sell)
                            {
                                pos.BuySell = I4Framework.Func.GetResource("TradeReport.k31", "卖").ToString();
                            }
                            else
                            {
                                pos.BuySell = string.Empty;
                            }
                            // A row is kept when AccountID equals "Total" or when both Exchange
                            // and AccountID are non-empty; other rows are dropped before feeding.
                            if (pos.AccountID == "Total" || (!string.IsNullOrEmpty(pos.Exchange) && !string.IsNullOrEmpty(pos.AccountID)))
                                _dgPosition.Add(pos);

                        }
                    }
                    // Feeding mirrors the group callback: one AddAccountPositionCommand per row,
                    // isLast on the final one, and a 100 ms pause at indices 0, 50, 100 and so on.
                    int iTradeInterval = 50;
                    for (int i = 0; i < _dgPosition.Count; i++)
                    {
                        Position pos = _dgPosition[i];

                        _orderWorkSet.Feed(new PositionCommandWorkSetContext
                        {
                            Key = pos.ToChannelKey(),
                            Value = new AddAccountPositionCommand
                            {
                                Position = pos,
                                isLast = (i == (_dgPosition.Count - 1))
                            }
                        });
                        //(有時候傳太多次會無法動)
                        if ((i % iTradeInterval) == 0)
                            Thread.Sleep(iTradeInterval * 2);
                    }
                    _dgPosition.Clear();
                    // The closing pause is 150 ms here, against 100 ms in the group callback.
                    Thread.Sleep(iTradeInterval * 3);
                }
            }
            catch (Exception ex)
            {
                // Logged with code 10364. The message text names OnGrpAcctPositionUpdate, so the
                // code is what distinguishes this source in the log.
                _logManager.Error(String.Format("[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()),
                    10364);
            }
        }

        /// <summary>
        /// Handles spread positions with the same fetch pattern as the strategy callback: index -1
        /// first, then 0 to count-1, into its own buffer m_adiSpreadPosition. Only quantity, side,
        /// SymbolType and three profit fields are filled. Rows with a non-empty symbol are fed as
        /// AddAccountPositionCommand, and every batch ends with a 150 ms pause.
        /// </summary>
        private void OnSpreadPositionUpdate(int type, string accountMask, int count)
        {
            if (count == 0)
            {
                return;
            }

            try
            {

                if (_tradeApi != null)
                {
                    List<Position> _dgPosition = new List<Position>();
                    if (count > 0)
                    {
                        for (int i = -1; i < count; i++)
                        {
                            TCTradeWrapperAPILib.ADIPosition ADIPosition = null;
                            if (m_adiSpreadPosition == null)
                                m_adiSpreadPosition = GetPositionItem();
                            else
                                m_adiSpreadPosition.GetItemData("ClearAllData");
                            ADIPosition = m_adiSpreadPosition;
                            if (_tradeApi.GetAccountData(type, i, accountMask, ADIPosition) == 0)
                            {
                                break;
                            }


                            Position pos = new Position();
                            // Every row, including the -1 row, is keyed "{Account}-{Symbol}";
                            // there is no Total prefix here.
                            pos.Key = string.Format("{0}-{1}", ADIPosition.Account, ADIPosition.Symbol);
                            pos.iUpdateType = type;
                            pos.Symbol = ADIPosition.Symbol;
                            pos.Quantity = ADIPosition.Quantity;

                            pos.SumLongQty = ADIPosition.SumLongQty;
                            pos.SumShortQty = ADIPosition.SumShortQty;

                            pos.Exchange = ADIPosition.Exchange;
                            pos.Security = ADIPosition.Security;

                            string float_profit_by_date = ADIPosition.GetItemData("FloatProfitByDate");
                            // The FloatProfitByTrade item is read into a local named for
                            // liquidation and stored in FloatProfitByTrade.
                            string FloatProfitByLiquidation = ADIPosition.GetItemData("FloatProfitByTrade");
                            string theoPnL = ADIPosition.GetItemData("TheoPnL");
                            // On the -1 row, Covered comes from the Complete item and the three
                            // profit values go through GreeksStringToDecimal, so they are divided
                            // by 10^10. Account rows use the symbol-aware converters and also set
                            // SymbolType.
                            if (i == -1)
                            {
                                int complete = 0;
                                Int32.TryParse(ADIPosition.GetItemData("Complete"), out complete);
                                pos.Covered = complete;

                                string strOut = "";
                                pos.TheoPnL = GreeksStringToDecimal(theoPnL, ref strOut);
                                pos.TheoPnLString = strOut;
                                pos.FloatProfitByDate = GreeksStringToDecimal(float_profit_by_date, ref strOut);
                                pos.FloatProfitByDateString = strOut;
                                pos.FloatProfitByTrade = GreeksStringToDecimal(FloatProfitByLiquidation, ref strOut);
                                pos.FloatProfitByTradeString = strOut;
                            }
                            else
                            {
                                pos.SymbolType = GetSymbolType(ADIPosition.SecurityType);
                                pos.TheoPnL = TCoreConvertToDecimal(ADIPosition.Symbol, theoPnL);
                                pos.TheoPnLString = TCoreConvertToDisplay(ADIPosition.Symbol, theoPnL, -3);

                                pos.FloatProfitByDate = TCoreConvertToDecimal(ADIPosition.Symbol, float_profit_by_date);
                                pos.FloatProfitByDateString = TCoreConvertToDisplay(ADIPosition.Symbol, float_profit_by_date, -3);

                                pos.FloatProfitByTrade = TCoreConvertToDecimal(ADIPosition.Symbol, FloatProfitByLiquidation);
                                pos.FloatProfitByTradeString = TCoreConvertToDisplay(ADIPosition.Symbol, FloatProfitByLiquidation, -3);
                            }
                            pos.BSType = GetBSType(ADIPosition.Side);
                            if (pos.BSType == BSType.Buy)
                            {
                                pos.BuySell = I4Framework.Func.GetResource("TradeReport.k30", "买").ToString();
                            }
                            else if (pos.BSType == BSType.Sell)
                            {
                                pos.BuySell = I4Framework.Func.GetResource("TradeReport.k31", "卖").ToString();
                            }
                            else
                            {
                                pos.BuySell = string.Empty;
                            }

                            // Only an empty symbol drops a row; exchange and account are not
                            // checked here, unlike in the other two callbacks.
                            if (!string.IsNullOrEmpty(pos.Symbol))
                                _dgPosition.Add(pos);

                        }
                    }
                    // Same pacing as the other callbacks: a 100 ms pause at indices 0, 50, 100 and
                    // so on, with isLast on the final row.
                    int iTradeInterval = 50;
                    for (int i = 0; i < _dgPosition.Count; i++)
                    {
                        Position pos = _dgPosition[i];
                        
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext
                        {
                            Key = pos.ToChannelKey(),
                            Value = new AddAccountPositionCommand
                            {
                                Position = pos,
                                isLast = (i == (_dgPosition.Count - 1))
                            }
                        });

                        //(有時候傳太多次會無法動)
                        if ((i % iTradeInterval) == 0)
                            Thread.Sleep(iTradeInterval * 2);
                    }
                    _dgPosition.Clear();
                    Thread.Sleep(iTradeInterval * 3);
                }
            }
            catch (Exception ex)
            {
                // Logged with code 10483, under the same message text as the other two callbacks.
                _logManager.Error(String.Format("[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()),
                    10483);
            }
        }

        /// <summary>
        /// Recomputes pos.WorkingLong and pos.WorkingShort from _dctLeavesQty, writing directly
        /// into pos. Returns true once at least one order entry has matched. Both totals are reset
        /// to 0 first, so a position with no matching key ends with zero working quantity and a
        /// false result.
        /// </summary>
        private bool GetWorkingQty(Position pos)
        {
            bool bFound = false;

            pos.WorkingLong = 0;
            pos.WorkingShort = 0;

            try
            {
                // The account part of each key is compared with "BrokerID-AccountID", the same
                // form the group callback uses for ShowAccount.
                string sBrokerID_AcctID = string.Format("{0}-{1}", pos.BrokerID, pos.AccountID);
                string sSymbol = pos.Symbol;

                // Iterates a copied key list. Each key is parsed as an account part and a rest,
                // split on ':', and the rest is then split on '-'. For example, "B-A:P-S-Sell"
                // gives account "B-A" and pieces P, S and Sell, so the symbol is S and the side is
                // Sell.
                foreach (string sTmpKey in _dctLeavesQty.Keys.ToList())
                {
                    string[] sParam = sTmpKey.Split(':');
                    // Keys that do not split into exactly two parts on ':' are skipped.
                    if (sParam.Count() == 2)
                    {
                        string sKeyBrokerID_AcctID = sParam[0];
                        sParam = sParam[1].Split('-');
                        // iBSType starts at 0. A key whose rest has no third piece, or whose third
                        // piece names neither Buy nor Sell, therefore adds to WorkingLong.
                        int iBSType = 0;
                        string sKeySymbol = sParam[1];

                        if (sParam.Count() == 3)
                        {
                            if (sParam[2] == BSType.Buy.ToString())
                                iBSType = 0;
                            else if (sParam[2] == BSType.Sell.ToString())
                                iBSType = 1;
                        }

                        ConcurrentDictionary<string, int> dctLeavesQty = null;
                        // Account and symbol must both match exactly; TryGetValue also covers a
                        // key that has disappeared since the key list was copied.
                        if (sBrokerID_AcctID == sKeyBrokerID_AcctID && sSymbol == sKeySymbol && _dctLeavesQty.TryGetValue(sTmpKey, out dctLeavesQty))
                        {
                            // Sums the leaves quantity of every order under the matched key;
                            // bFound becomes true only if that inner dictionary holds at least one
                            // order.
                            foreach (string sOrderKey in dctLeavesQty.Keys.ToList())
                            {
                                if (iBSType == 0)
                                {
                                    pos.WorkingLong += dctLeavesQty[sOrderKey];
                                    bFound = true;
                                }
                                else if (iBSType == 1)
                                {
                                    pos.WorkingShort += dctLeavesQty[sOrderKey];
                                    bFound = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with code 10576; any totals accumulated before the exception stay in pos,
                // and the return value reflects them.
                _logManager.Error(String.Format("[{0}] TCoreOrderService GetWorkingQty exception {1}", _shortID, ex.ToString()),
                    10576);
            }

            return bFound;
        }

        #region PositionTraceHelper
        /// <summary>
        /// Scans every held position for ones that are flat (Quantity, SumLongQty and SumShortQty
        /// all 0) and have working orders according to GetWorkingQty. Each of these is fed as an
        /// AddAccountPositionCommand so its working quantities are published. Flat positions
        /// without working orders still have their working fields reset to 0 by GetWorkingQty, but
        /// they are not fed.
        /// </summary>
        private void SetWorkingQty()
        {
            List<Position> _dgPosition = new List<Position>();
            // The reader lock waits with no timeout (-1) and covers only the scan of _positions, a
            // nested map of accounts to symbols to Position objects.
            _PositionLock.AcquireReaderLock(-1);
            try
            {
                Position pos = null;
                foreach (var account in _positions)
                {
                    foreach (var symbol in account.Value)
                    {
                        pos = symbol.Value;
                        // The && chain calls GetWorkingQty only for flat, non-null positions, so
                        // other positions keep their working fields untouched.
                        if (pos != null && pos.Quantity == 0 && pos.SumLongQty == 0 && pos.SumShortQty == 0 && GetWorkingQty(pos))
                        {
                            _dgPosition.Add(pos);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            // The release comes after the catch, so a scan exception is logged and the lock is
            // still released; feeding happens outside the lock.
            _PositionLock.ReleaseReaderLock();
            int count = _dgPosition.Count;
            // Unlike the three callbacks, this loop feeds without pacing sleeps; isLast uses the
            // count taken before the loop.
            for (int i = 0; i < _dgPosition.Count; i++)
            {
                Position pos = _dgPosition[i];

                _orderWorkSet.Feed(new PositionCommandWorkSetContext
                {
                    Key = pos.ToChannelKey(),
                    Value = new AddAccountPositionCommand
                    {
                        Position = pos,
                        isLast = (i == (count - 1))
                    }
                });
            }
            _dgPosition.Clear();
        }
        #endregion
    }
}
