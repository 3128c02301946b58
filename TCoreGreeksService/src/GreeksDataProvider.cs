/*
 * Requests option Greeks and profit-and-loss figures for a set of symbols from a quote API, and
 * gathers them into a table keyed by symbol and then by price offset. Callers add symbols, then
 * call GetGreeksAndPnlAsync. That call sends one JSON settings string, creates a fresh result
 * table, subscribes each symbol, waits up to ten seconds and then unsubscribes every symbol.
 * Replies arrive through the callback methods, which keep only option-Greeks data of the
 * configured Greeks type and decode each reply into rows of ten indexed values. The callback side
 * writes into m_mapResult while the waiting caller polls its count, so that field is the state
 * both paths share.
 */
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;
using TCQuoteAdvAPILib;
using TCQuoteWrapperAPILib;
using System;
using System.Threading;
using System.Collections.Generic;

namespace TCoreGreeksService
{
    internal partial class GreeksDataProvider : IGreeksDataProvider, IDisposable
    {
        private readonly QuoteAdvAPI m_objQuoteAdvAPI;
        private readonly TCQuoteAPIEx m_objQuoteAPIEx;
        private readonly int m_iCount;
        private readonly decimal m_dTargetPrice;
        private readonly decimal m_dInterval;
        private readonly decimal m_dChgIV;
        private readonly double m_dIV;

        /// <summary>
        /// Sent in the settings and also used as a filter: replies whose GreeksType differs from
        /// this value are dropped.
        /// </summary>
        private string m_strGreeksType;
        private string m_strEndDate;
        private string m_strCurrentDate;
        private string m_strTargetSymbol;
        /// <summary>
        /// Symbols to request on the next call; AddSymbol rejects duplicates, and the wait compares
        /// this count with the result count.
        /// </summary>
        private List<string> m_arrSymbol;
        /// <summary>
        /// Symbols currently subscribed, kept so each is subscribed at most once and all can be
        /// unsubscribed together.
        /// </summary>
        private List<string> m_arrSubSymbol;
        /// <summary>
        /// One table per symbol, mapping a price offset (0, +Interval, -Interval, +2·Interval, ...)
        /// to its decoded row; replaced on each request.
        /// </summary>
        private Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> m_mapResult;

        public string CurrentDate
        {
            get { return m_strCurrentDate; }
        }
        public string EndDate
        {
            get { return m_strEndDate; }
        }
        public int Count
        {
            get { return m_iCount; }
        }
        public decimal ChgIV
        {
            get { return m_dChgIV; }
        }
        public decimal TargetPrice
        {
            get { return m_dTargetPrice; }
        }
        public decimal Interval
        {
            get { return m_dInterval; }
        }
        public double IV
        {
            get { return m_dIV; }
        }

        /// <summary>
        /// Chains to the other constructor overload, then keeps a target symbol, which
        /// SetGreeksSetting adds to the JSON only when it is non-empty.
        /// </summary>
        public GreeksDataProvider(decimal dTargetPrice, string strCurrentDate, string strEndDate, int iCount, decimal dInterval,
        decimal iChgIV, double dIV, QuoteAdvAPI objQuoteAdvAPI, TCQuoteAPIEx objQuoteAPIEx, string strTargetSymbol) : this(dTargetPrice, strCurrentDate, strEndDate, iCount, dInterval, iChgIV, dIV, objQuoteAdvAPI, objQuoteAPIEx)
        {
            m_strTargetSymbol = strTargetSymbol;
        }

        /// <summary>
        /// Forwards to OnQuoteData; the modified-fields string is not used.
        /// </summary>
        private void OnQuoteDataSyn(int lSymbolType, int lDataType, object lpDispData, string bstrModifiedFields)
        {
            OnQuoteData(lSymbolType, lDataType, lpDispData);
        }

        private void OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            // Every other callback data type is ignored, so only option-Greeks payloads reach the
            // cast below.
            if (DataType != (int)Quote.CallBackDataType.DT_OPTION_GREEKS) return;
            OptionGreeks objQuote = (OptionGreeks)QuoteData;

            // Replies with an empty Greeks type, or with a type other than the one this provider
            // requested, are dropped.
            if (String.IsNullOrEmpty(objQuote.GreeksType)) return;
            if (objQuote.GreeksType != m_strGreeksType) return;

            WriteLog("OnQuoteData() Symbol:" + objQuote.Symbol + ", GreeksType:" + objQuote.GreeksType);

            QuoteDataHandler(objQuote);
        }

        /// <summary>
        /// Each block of ten values, starting at index 0, becomes one row. Slot 0 only marks the
        /// row, slots 1 to 6 and 9 hold figures, and slot 8 holds the underlying price. Main values
        /// come from the block itself and secondary ones from index 3000 plus the slot. Rows are
        /// added until the underlying-price slot of the next block is zero.
        /// </summary>
        private void QuoteDataHandler(OptionGreeks objQuote)
        {
            //先創建個用來裝Greeks的
            Dictionary<decimal, PositionAnalyzerData> map = new Dictionary<decimal, PositionAnalyzerData>();

            //先設第一個，值為0
            decimal dOffEst = 0;

            int iDeltaIndex = 0;
            int iGammaIndex = 3000;

            //這邊把資料取出來，放進Map裡
            do
            {
                PositionAnalyzerData objData = new PositionAnalyzerData();
                objData.Symbol = objQuote.Symbol;
                objData.GapPercent = dOffEst;

                //上面這些不會直接拿到，而是在下面這些詳細資料計算時跟著算，10筆一組
                for (int i = 0; i < 10; i++)
                {
                    //第一個為GreeksOffEst
                    if (i == 0)
                    {
                        // The row goes into the map before its fields are set; the map holds the
                        // same object, so the later assignments still show in it.
                        map.Add(dOffEst, objData);
                        //改每次累加的數字
                        if (dOffEst == 0)
                        {
                            // Offsets run 0, +I, -I, +2I, -2I: with Interval 0.5 the keys are 0,
                            // 0.5, -0.5, 1.0, -1.0. A nonzero Interval keeps each key distinct, as
                            // Add requires.
                            dOffEst = (m_dInterval);
                        }
                        else if (dOffEst > 0)
                        {
                            dOffEst *= -1;
                        }
                        else
                        {
                            dOffEst = (dOffEst * -1) + (m_dInterval);
                        }
                        continue;
                    }

                    // Both values are read for every slot from 1 to 9, though slot 7 matches no
                    // case and slots 6, 8 and 9 use only the main value.
                    long lMain = objQuote.GetValueFromIndex(iDeltaIndex + i);
                    long lSub = objQuote.GetValueFromIndex(iGammaIndex + i);

                    switch (i)
                    {
                        case 8:
                            //underline
                            if (lMain == 0)
                            {
                                // A zero underlying price in the first block leaves the handler
                                // without storing anything, so this symbol stays missing from
                                // m_mapResult and the caller's wait goes on.
                                if (iDeltaIndex == 0)
                                {
                                    //找到最後B1 == 0，不然會多包狀況
                                    return;
                                }
                                // In later blocks the price is simply left unset, and slot 9 is
                                // still decoded.
                                continue;
                            }
                            // Scaled by 10^10: a raw value of 175250000000000 gives 17525.
                            objData.UnderlyingPrice = GetGoodNumber(lMain, 10000000000L);
                            break;
                        case 1:
                            //這按第一個Greek回來的狀況會是Delta+Charm
                            objData.Delta = GetGoodNumber(lMain, 1000000000000L);
                            objData.Charm = GetGoodNumber(lSub, 10000000000L);
                            break;
                        case 2:
                            //這按第二個Greek回來的狀況會是Gamma+Vanna
                            objData.Gamma = GetGoodNumber(lMain, 10000000000L);
                            objData.Vanna = GetGoodNumber(lSub, 10000000000L);
                            break;
                        case 3:
                            //這按第三個Greek回來的狀況會是(Vega)+Vomma
                            objData.Vega = GetGoodNumber(lMain, 10000000000L);
                            objData.Vomma = GetGoodNumber(lSub, 10000000000L);
                            break;
                        case 4:
                            //這按第四個Greek回來的狀況會是Theta+Speed
                            objData.Theta = GetGoodNumber(lMain, 10000000000L);
                            objData.Speed = GetGoodNumber(lSub, 10000000000L);
                            break;
                        case 5:
                            //這按第五個Greek回來的狀況會是(Rho)+Zomma
                            objData.Rho = GetGoodNumber(lMain, 10000000000L);
                            objData.Zomma = GetGoodNumber(lSub, 10000000000L);
                            break;
                        case 6:
                            //這按第六個Greek回來的狀況會是CurrentPNL
                            objData.CurrentPNL = GetGoodNumber(lMain, 10000000000L);
                            break;
                        case 9:
                            //這按第十個Greek回來的狀況會是ForwardPNL
                            objData.ForwardPNL = GetGoodNumber(lMain, 10000000000L);
                            break;
                    }
                }

                //下跌的部分下一組的Index，正好是iDeltaIndex+10（10筆一次也是固定量）
                iDeltaIndex += 10;
            } while (objQuote.GetValueFromIndex(iDeltaIndex + 8) != 0);

            //若有拿到值，可以用
            WriteLog("QuoteDataHandler() obtain data");
            // Indexing assigns rather than adds, so a later reply for the same symbol replaces its
            // table and the symbol is counted only once in the wait.
            m_mapResult[objQuote.Symbol] = map;
        }

        private void SubGreeks(string strSymbol)
        {
            // Checking first keeps a symbol from being subscribed twice while it is still in the
            // list.
            if (!m_arrSubSymbol.Contains(strSymbol))
            {
                m_arrSubSymbol.Add(strSymbol);
                WriteLog("SubGreeks() symbol:" + strSymbol + ", greeksType:" + m_strGreeksType);
                Quote.SubGreeks(m_objQuoteAPIEx, strSymbol, m_strGreeksType);
            }
        }

        private void UnSubAllGreeks()
        {
            foreach (var strSymbol in m_arrSubSymbol)
            {
                WriteLog("UnSubAllGreeks() symbol:" + strSymbol + ", greeksType:" + m_strGreeksType);
                Quote.UnSubGreeks(m_objQuoteAPIEx, strSymbol, m_strGreeksType);
            }
            // Emptying the list lets the next request subscribe the same symbols again.
            m_arrSubSymbol.Clear();
        }
        
        private decimal GetGoodNumber(long number, long factor)
        {
            // long.MinValue and 0 both decode as 0, so an empty slot reads the same as a real
            // zero.
            if (number == long.MinValue || number == 0) return 0.0m;

            return (decimal)number / (decimal)factor;
        }

        private void SetGreeksSetting(List<string> arrSymbol)
        {
            var obj = new JObject();
            obj.Add("RequestFunc", new JValue("Position"));
            obj.Add("GreeksType", new JValue(m_strGreeksType));
            obj.Add("ChgIV", new JValue(m_dChgIV));
            obj.Add("IV", new JValue(m_dIV));
            obj.Add("TargetPrice", new JValue(m_dTargetPrice));
            obj.Add("CurrentDate", new JValue(m_strCurrentDate));
            obj.Add("EndDate", new JValue(m_strEndDate));
            obj.Add("Count", new JValue(m_iCount));
            obj.Add("Interval", new JValue(m_dInterval));
            // Symbols are joined with semicolons: a list of A and B gives "A;B", and an empty list
            // gives an empty string.
            obj.Add("SubSymbol", new JValue(String.Join(";", arrSymbol)));

            if (!string.IsNullOrEmpty(m_strTargetSymbol))
            {
                obj.Add("TargetSymbol", new JValue(m_strTargetSymbol));
            }

            string strJson = obj.ToString(Newtonsoft.Json.Formatting.None);
            m_objQuoteAdvAPI.SetCustomGreeksSetting(strJson);

            WriteLog("SetGreeksSetting() " + strJson);
        }

        public void AddSymbol(string strSymbol)
        {
            // Repeated symbols are ignored, which keeps the list count equal to the number of
            // distinct result entries the wait expects.
            if (!m_arrSymbol.Contains(strSymbol))
            {
                m_arrSymbol.Add(strSymbol);
            }
        }

        public void Clear()
        {
            // Only the request list is emptied; subscriptions and the last result table are left
            // as they are.
            m_arrSymbol.Clear();
        }

        public Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> GetGreeksAndPnlAsync()
        {
            // The settings go out before any subscription is made.
            SetGreeksSetting(m_arrSymbol);

            // The new table exists before subscribing, so a reply that arrives as soon as a symbol
            // is subscribed already has a table to go into. The table returned by an earlier call
            // is not reused.
            m_mapResult = new Dictionary<string, Dictionary<decimal, PositionAnalyzerData>>();

            for (int i = 0; i < m_arrSymbol.Count; i++)
            {
                SubGreeks(m_arrSymbol[i]);
            }

            // This blocks the caller until the count of result entries equals the count of
            // symbols, or for at most 10 seconds: a symbol that never gets a stored reply (none
            // arrives, or each has no underlying price) is then left out of the result.
            SpinWait.SpinUntil(() =>
            {
                // With no symbols both counts are 0, so the wait ends at once and an empty table
                // is returned.
                return m_arrSymbol.Count == m_mapResult.Count;
            }, 10000);

            // Unsubscribing happens once every reply has arrived or the wait has run out.
            UnSubAllGreeks();

            return m_mapResult;
        }

        public static bool operator ==(GreeksDataProvider greeksDataProvider, GreeksDataProvider other)
        {
            // The static object.Equals treats two nulls as equal and a single null as unequal, and
            // otherwise defers to the first argument's Equals.
            return Equals(greeksDataProvider, other);
        }

        public static bool operator !=(GreeksDataProvider greeksDataProvider, GreeksDataProvider other)
        {
            // Defined as the negation of ==, so the two operators always agree.
            return !(greeksDataProvider == other);
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Exception messages go out at Fatal level and all others at Info, both with the
            // class-name prefix.
            if (bIsException == true)
            {
                TCoreGreeksServiceModule.Logger.Fatal("[GreeksDataProvider]" + strMsg);
            }
            else
            {
                TCoreGreeksServiceModule.Logger.Info("[GreeksDataProvider]" + strMsg);
            }
        }
    }
}
