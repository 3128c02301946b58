/*
 * Keeps the strategy's legs in Common.orderDatas in step with quote subscriptions, margin requests
 * and the summary figures shown above the grid. AddOrder merges a picked option into an existing
 * leg or builds a new one. SubSymbol then subscribes the leg's quotes and Greeks and publishes a
 * TRADE.USEDMARGIN request, and the RETURN_USEDMARGIN reply arrives in QuoteAPI_OnSetTopic, which
 * raises the leg's margin. After such changes UpdatePointAndMargin and UpdateGreeksTotal recompute
 * the totals in sodata. ReSendOrder replays the legs to other modules by system messages, and the
 * subscribe methods share list_sub_symbols, list_sub_symbols_custom_greeks and
 * Common.dict_symbol_greeksType_subbed.
 */
using I4Framework;
using Newtonsoft.Json;
using NewOrderBox;
using Order;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using TechApp;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Sends the delete-all message, then one add message per leg, and collects the legs that
        /// qualify for the profit-and-loss chart. It then switches the end date between the future
        /// and option values, recomputes the position profit-and-loss for strategy analysis and
        /// refreshes the totals. An exception is logged and skips the rest of the work.
        /// </summary>
        private void ReSendOrder()
        {
            try
            {
                // Nothing is sent while the control is not registered for messages, so none of the
                // downstream views change.
                if (!m_registerMessage)
                    return;

                // The delete-all message is sent before any per-leg add message, so receivers get
                // it ahead of the legs.
                Func.SendMessage(this, Define.MessageType.System, "", "OptionTrader_DeleteAllOrder");

                // Starts at the future remaining-day count. A leg with a non-empty CallPut
                // switches it to the option count, and it is never switched back, so day ends as
                // the option value when any leg is an option and as the future value otherwise.
                int day = Common.left_day_future;

                // df collects the legs for the chart message: only analysis detail legs that pass
                // the price and quantity checks below.
                List<OrderData> df = new List<OrderData>();
                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.CallPut != "")
                        day = Common.left_day_option;

                    // Each leg is copied into a fresh OptionData that carries its Greeks and
                    // position; dataobj points back at the object itself.
                    OptionData so = new OptionData(od.Symbol, od.GetStrikePrice());
                    so.dataobj = so;
                    so.CallPut = od.CallPut;
                    so.Delta = od.Delta;
                    so.Gamma = od.Gamma;
                    so.Theta = od.Theta;
                    so.Vega = od.Vega;
                    so.Position = od.Position;

                    int nSide = od.Side;

                    // The payload holds the option data, then the side, then a fixed 1; this is
                    // the same layout AddOrder reads (option at index 0, side at index 1).
                    List<object> list_obj = new List<object>();
                    list_obj.Add(so);
                    list_obj.Add(nSide);
                    list_obj.Add(1);

                    // This send comes before the analysis filter below, so legs that the continue
                    // statements skip still get this message.
                    Func.SendMessage(this, Define.MessageType.System, list_obj, "OptionTrader_AddOrderToTQuote");                                        

                    #region 更新交易策略分析 & 時間價值衰減 & 交易策略損益平衡試算
                    //交易策略明細單才做
                    if (od.IsAnalysis && od.IsDetail)
                    {
                        //做多的部位，沒有Ask也沒有參考價 則不包含在StrategyAnalysis內
                        if (od.Side == (int)Order.Define.uiBidAskSide.bsBuy && od.Ask == "" && od.ReferencePrice == "")
                        {
                            continue;
                        }
                        //做空的部位，沒有Bid也沒有參考價 則不包含在StrategyAnalysis內
                        if (od.Side == (int)Order.Define.uiBidAskSide.bsSell && od.Bid == "" && od.ReferencePrice == "")
                        {
                            continue;
                        }

                        // A leg counts only when it has a position or a quantity. For example,
                        // Position 0 with Qty 0 leaves it out, while Position 0 with Qty 2 adds
                        // it.
                        bool isPositionZero = true;
                        bool isQtyZero = true;
                        if (od.Position != 0)
                            isPositionZero = false;
                        if (od.Qty != 0)
                            isQtyZero = false;

                        if (!(isPositionZero && isQtyZero))
                        {
                            df.Add(od);
                        }
                    }
                    #endregion
                }

                // The end date and its change message change only when the derived day count
                // differs from the current one, so repeated calls with the same legs send nothing
                // here.
                if (day != Common.left_day)
                {
                    Common.left_day = day;

                    // When the future and option counts are equal, this comparison picks the
                    // future end date.
                    if (Common.left_day == Common.left_day_future)
                    {
                        Common.end_date = Common.end_date_future;
                        Func.SendMessage(this, Define.MessageType.System, Common.end_date_future, "OptionTrader_ChangeEndDate");
                    }
                    else
                    {
                        Common.end_date = Common.end_date_option;
                        Func.SendMessage(this, Define.MessageType.System, Common.end_date_option, "OptionTrader_ChangeEndDate");
                    }
                }


                // The chart list is sent with ContextIdle dispatcher priority, unlike the earlier
                // messages, which are sent without a priority.
                Func.SendMessage(this, Define.MessageType.System, df, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_AddOrderPLChart");

                #region 更新交易策略分析

                // The shared analysis data and the analysis instance are created on first use, so
                // the reset and ClearData below always have a target.
                if (StrategyAnalysis.analysisData == null)
                    StrategyAnalysis.analysisData = new AnalysisData();

                // PositionPL is zeroed before the sum below; without this, each call would add the
                // day profit-and-loss on top of the previous total.
                StrategyAnalysis.analysisData.PositionPL = 0;

                if (StrategyAnalysis.self == null)
                    StrategyAnalysis.self = new StrategyAnalysis();

                StrategyAnalysis.self.ClearData();

                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.IsAnalysis && od.IsDetail)
                    {
                        // The position list is locked and copied with ToList, so the loop walks a
                        // snapshot taken under the lock.
                        lock (Order.Common.positionDatas)
                        {
                            foreach (Order.PositionData posData in Order.Common.positionDatas.ToList())
                            {
                                // A position adds its DayPL only when it is shown and marked for
                                // analysis, has the leg's symbol and belongs to the selected trade
                                // account's broker and account, and only when the leg itself holds
                                // a nonzero position. With no selected account nothing is added.
                                if (posData.IsShow && posData.IsAnalysis && posData.Symbol == od.Symbol && Common.m_trade_account != null && posData.BrokerID == Common.m_trade_account.BrokerID && posData.Account == Common.m_trade_account.Account && od.Position != 0)
                                {
                                    StrategyAnalysis.analysisData.PositionPL += posData.DayPL;
                                }
                            }
                        }
                    }
                }

                // The analysis recalculation request is sent only after PositionPL has been
                // summed.
                Func.SendMessage(this, Define.MessageType.System, "", System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_CalcStrategyAnalysys");
                #endregion

                // Totals are refreshed last, after all messages have gone out.
                UpdatePointAndMargin();
                UpdateGreeksTotal();
            }
            catch (System.Exception e)
            {
                // On an exception the message and stack trace are logged, and the totals are not
                // refreshed.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Handles topics pushed by the quote API. Margin replies update the matching legs, and two
        /// settings topics reload a display setting and re-notify the dollar Greek text of every
        /// leg. The topic and its parameter are logged on entry, before the try block.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " strParam=" + strParam });
            try
            {
                // The parameter has the form symbol@dataKey@margin. With fewer than three parts
                // the indexing throws, and the catch logs it without touching any leg.
                if (strTopic == "RETURN_USEDMARGIN")
                {
                    string[] param = strParam.Split('@');
                    string symbol = param[0];
                    string dataKey = param[1];
                    string margin = param[2];

                    // A key other than EMPTY arrives as broker:login:account and is reduced to
                    // broker-account, the same form built from the selected account below; for
                    // example, "B1:L1:A1" becomes "B1-A1". A key with fewer parts leaves the
                    // missing pieces empty.
                    if (dataKey != "EMPTY")
                    {
                        string[] keys = dataKey.Split(':');
                        string brokerID = "";
                        string loginID = "";
                        string account = "";
                        if (keys.Length > 0) brokerID = keys[0];
                        if (keys.Length > 1) loginID = keys[1];
                        if (keys.Length > 2) account = keys[2];

                        dataKey = string.Format("{0}-{1}", brokerID, account);
                    }

                    // An unparseable margin stays 0, and a value equal to Int64.MinValue is also
                    // treated as 0. Any other value is divided by 10^10, so a raw 25000000000000
                    // becomes 2500.
                    decimal margin2 = 0;
                    decimal.TryParse(margin, out margin2);

                    if (margin2 == Int64.MinValue)
                        margin2 = 0;
                    else
                        margin2 /= 10000000000;

                    // The leg list is locked while margins are written; AddOrder takes the same
                    // lock when it appends a leg.
                    lock (Common.orderDatas)
                    {
                        foreach (OrderData od in Common.orderDatas)
                        {
                            if (od.Symbol == symbol)
                            {
                                //目前帳號沒有選或是沒有選帳號群組
                                //目前帳號群組收到此帳號的保證金
                                //目前帳號收到此帳號的保證金
                                bool isExec = false;
                                // A reply applies to the leg when no account was attached to the
                                // request ("EMPTY"), when no trade account is selected, or when
                                // the reply's broker-account pair matches the selected account
                                // or a member account of the selected account group.
                                if (dataKey == "EMPTY" || Common.m_trade_account == null)
                                    isExec = true;
                                else if (Common.m_trade_account != null && (Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account) == dataKey)
                                    isExec = true;
                                else if (AccountSelector.accountGroupMap.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account)
                                    && AccountSelector.accountGroupDetail.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account)
                                    && AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account].Any(s => AccountSelector.accountMap.ContainsKey(s) && (AccountSelector.accountMap[s].BrokerID + "-" + AccountSelector.accountMap[s].Account) == dataKey))
                                    isExec = true;

                                // The leg keeps the larger of its current margin and the reply, so
                                // after SubSymbol resets it to "0" the leg ends with the largest
                                // margin among the accounts that replied. For example, replies of
                                // 1000 then 2500, or of 2500 then 1000, both leave "2500".
                                if (isExec)
                                {
                                    decimal oldmargin = 0;
                                    // An empty or unparseable current margin counts as 0, so any
                                    // positive reply replaces it.
                                    decimal.TryParse(od.Margin, out oldmargin);
                                    if (margin2 > oldmargin)
                                        od.Margin = margin2.ToString();
                                }
                            }
                        }
                    }

                    // Totals are recomputed once per reply, after all legs with that symbol have
                    // been updated.
                    UpdatePointAndMargin();
                    UpdateGreeksTotal();
                }
                else if (strTopic == "App_ShortDollarGreeks")
                {
                    // The setting is re-read from the user settings file. Each leg then raises
                    // change notifications for its four dollar Greek strings, so bound cells
                    // format again under the new setting.
                    Common.ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", Common.user_setting, "utf-8", 1024);

                    foreach (OrderData data in Common.orderDatas)
                    {
                        data.Notify("DDeltaString");
                        data.Notify("PctDGammaString");
                        data.Notify("DThetaString");
                        data.Notify("DVegaString");
                    }
                    UpdateGreeksTotal();
                }
                else if (strTopic == "App_MarginIsInteger")
                {
                    // Same refresh as above, except the value comes from the application's global
                    // data, with "0" as the default.
                    Common.MarginIsInteger = Func.GetAppGlobalPermanentData("MarginIsInteger", "0", true);
                    foreach (OrderData data in Common.orderDatas)
                    {
                        data.Notify("DDeltaString");
                        data.Notify("PctDGammaString");
                        data.Notify("DThetaString");
                        data.Notify("DVegaString");
                    }
                    UpdateGreeksTotal();
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        #region 訂閱選擇權自訂Greeks值
        /// <summary>
        /// 訂閱選擇權自訂Greek值
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="side"></param>
        public void SubCustomGreeks(string symbol, int side)
        {
            DataParameters para = new DataParameters();
            try
            {
                // Subscriptions are tracked per symbol and side under the key "symbol,side", for
                // example "X,1". When neither dictionary has the key, TryGetValue leaves both
                // types null, they compare equal, and nothing is subscribed.
                string key = string.Format("{0},{1}", symbol, side);
                string oldGreekType = "";
                Common.dict_symbol_greeksType_subbed.TryGetValue(key, out oldGreekType);

                string newGreekType = "";
                Common.dict_symbol_greeksType.TryGetValue(key, out newGreekType);


                // An unchanged type returns early, so repeated calls for the same symbol and side
                // do not resubscribe.
                if (newGreekType == oldGreekType)
                    return;

                // An existing subscription for this key is first cancelled with its recorded type,
                // which also drops the key from the list and from the subscribed map; the key is
                // then added back for the new type.
                if (list_sub_symbols_custom_greeks.Contains(key))
                    UnSubCustomGreeks(symbol, side);

                if (!list_sub_symbols_custom_greeks.Contains(key))
                    list_sub_symbols_custom_greeks.Add(key);

                // The tick request uses security type 9, with the symbol and the wanted Greeks
                // type.
                para.SecurityType = 9;
                para.Symbol = symbol;
                para.GreeksType = newGreekType;
                QuoteAPI.SubQuote((int)TC.QuoteQueryType.Tick, para);

                Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "[SubCustomGreeks] symbol=" + symbol + " GreeksType="  + newGreekType });

                // The type is recorded only after SubQuote returns, and this record is what the
                // early-return check compares against on the next call.
                Common.dict_symbol_greeksType_subbed[key] = newGreekType;
            }
            catch (System.Exception e)
            {
                // Failures are logged under the quote API source name rather than under this
                // control.
                Func.SystemLogger(Define.LogStatus.ERROR, "TCoreAPI.Quote", new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Sends a tick unsubscribe for every recorded key whose subscribed type equals GreeksType,
        /// splitting each key back into symbol and side. It changes neither the list nor the
        /// subscribed map, and it has no try block, so exceptions reach the caller.
        /// </summary>
        public void UnSubCustomGreeksByGreeksType(string GreeksType)
        {
            foreach(string key in Common.dict_symbol_greeksType_subbed.Keys)
            {
                if (Common.dict_symbol_greeksType_subbed[key] == GreeksType)
                {
                    string[] tems = key.Split(',');
                    string symbol = tems[0];
                    string side = tems[1];

                    DataParameters para = new DataParameters();
                    para.SecurityType = 9;
                    para.Symbol = symbol;
                    para.GreeksType = GreeksType;
                    QuoteAPI.UnsubQuote((int)TC.QuoteQueryType.Tick, para);

                    Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "[UnSubCustomGreeksByGreeksType] symbol=" + symbol + " GreeksType=" + GreeksType });
                }
            }
        }

        /// <summary>
        /// 取消訂閱選擇權自訂Greek值
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="side"></param>
        public void UnSubCustomGreeks(string symbol, int side)
        {
            DataParameters para = new DataParameters();
            try
            {
                // Side 0 means every side of the symbol, so all keys beginning with "symbol," are
                // cancelled; any other side cancels only the single "symbol,side" key.
                if (side == 0)
                {
                    // Matching keys are gathered into a separate list first, because removing from
                    // list_sub_symbols_custom_greeks while enumerating it would throw.
                    List<string> tems = new List<string>();
                    foreach (string key2 in list_sub_symbols_custom_greeks)
                    {
                        if(key2.StartsWith(symbol + ","))
                        {
                            tems.Add(key2);
                        }
                    }

                    foreach (string key2 in tems)
                    {
                        if (list_sub_symbols_custom_greeks.Contains(key2))
                        {
                            list_sub_symbols_custom_greeks.Remove(key2);

                            para.SecurityType = 9;
                            para.Symbol = symbol;
                            // Each key is unsubscribed with the type it was recorded under and
                            // then removed from the map. TryRemove writes the removed type back
                            // into GreeksType, which is the value the log shows.
                            string GreeksType = Common.dict_symbol_greeksType_subbed[key2];
                            para.GreeksType = GreeksType;
                            QuoteAPI.UnsubQuote((int)TC.QuoteQueryType.Tick, para);
                            Common.dict_symbol_greeksType_subbed.TryRemove(key2, out GreeksType);

                            Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "[UnSubCustomGreeks] 1 symbol=" + symbol + " GreeksType=" + GreeksType });
                        }
                    }
                }
                else
                {
                    string key = string.Format("{0},{1}", symbol, side);
                    // A key that is not in the list is ignored, so a second call for the same key
                    // does nothing.
                    if (list_sub_symbols_custom_greeks.Contains(key))
                    {
                        list_sub_symbols_custom_greeks.Remove(key);

                        para.SecurityType = 9;
                        para.Symbol = symbol;
                        string GreeksType = Common.dict_symbol_greeksType_subbed[key];
                        para.GreeksType = GreeksType;
                        QuoteAPI.UnsubQuote((int)TC.QuoteQueryType.Tick, para);
                        Common.dict_symbol_greeksType_subbed.TryRemove(key, out GreeksType);

                        Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "[UnSubCustomGreeks] 2 symbol=" + symbol + " GreeksType=" + GreeksType });
                    }
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "TCoreAPI.Quote", new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }
        #endregion



        /// <summary>
        /// 訂閱商品最新報價
        /// </summary>
        /// <param name="od"></param>
        public void SubSymbol(OrderData od)
        {
            try
            {
                // An already tracked symbol is unsubscribed and then subscribed again, so it is
                // subscribed anew while the list still holds it only once.
                if (list_sub_symbols.Contains(od.Symbol))
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, od.Symbol);
                    Quote.UnSubGreeks(QuoteAPI, od.Symbol, "");
                }
                
                if (!list_sub_symbols.Contains(od.Symbol))
                {
                    list_sub_symbols.Add(od.Symbol);
                }
                    
                Quote.SubSymbol(QuoteAPI, 1, od.Symbol);
                Quote.SubGreeks(QuoteAPI, od.Symbol, "");

                Func.SystemLogger(Define.LogStatus.INFO, this, new String[] {"SubSymbol = " + od.Symbol});

                #region 訂閱保證金
                // The leg's margin is reset to "0" and the totals are refreshed before the
                // request, so the old figure drops out until a RETURN_USEDMARGIN reply raises it
                // again in QuoteAPI_OnSetTopic.
                od.Margin = "0";
                UpdatePointAndMargin();
                UpdateGreeksTotal();

                // Requests carry "symbol@" followed by broker:login:account or "EMPTY", which is
                // the form QuoteAPI_OnSetTopic splits apart in the reply.
                string strSymbol = od.Symbol + "@";

                // For a selected account group, one request is sent per member found in
                // accountMap; members missing from accountMap are skipped.
                if (Common.m_trade_account != null && AccountSelector.accountGroupMap.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                {
                    bool issub = false;
                    List<string> list_sub_dataKey = AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account];
                    foreach (string subStr in list_sub_dataKey)
                    {
                        if (AccountSelector.accountMap.ContainsKey(subStr))
                        {
                            object temp = null;
                            QuoteAPI.TopicPublish("TRADE.USEDMARGIN", 1, strSymbol + AccountSelector.accountMap[subStr].BrokerID + ":" + AccountSelector.accountMap[subStr].LoginID + ":" + AccountSelector.accountMap[subStr].Account, ref temp);
                            issub = true;
                            Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "TopicPublish TRADE.USEDMARGIN " + strSymbol + AccountSelector.accountMap[subStr].BrokerID + ":" + AccountSelector.accountMap[subStr].LoginID + ":" + AccountSelector.accountMap[subStr].Account });

                        }
                    }

                    // When no member was found, no request is sent and only a log line is written,
                    // so the leg's margin stays "0".
                    if (!issub)
                        Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "TopicPublish TRADE.USEDMARGIN " + Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account + "EMPTY" });
                }
                else
                {
                    // Without a group, the selected account is used, or "EMPTY" when none is
                    // selected. An EMPTY reply applies to the leg whatever account is selected.
                    if (Common.m_trade_account != null)
                        strSymbol += Common.m_trade_account.BrokerID + ":" + Common.m_trade_account.LoginID + ":" + Common.m_trade_account.Account;
                    else
                        strSymbol += "EMPTY";

                    object temp = null;
                    QuoteAPI.TopicPublish("TRADE.USEDMARGIN", 1, strSymbol, ref temp);
                    Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "TopicPublish TRADE.USEDMARGIN " + strSymbol });
                }
                #endregion
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        public void UnSubSymbol(OrderData od)
        {
            try
            {
                // As in ReSendOrder, nothing happens while the control is not registered for
                // messages.
                if (!m_registerMessage)
                    return;

                if (od == null)
                {
                    // A null leg means every tracked symbol. The quote calls run on a new thread,
                    // so this method returns before they finish.
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            foreach (string key in list_sub_symbols)
                            {
                                Quote.UnSubSymbol(QuoteAPI, 1, key);
                                Quote.UnSubGreeks(QuoteAPI, key, "");

                                // Side 0 cancels the custom Greeks subscriptions for every side of
                                // the symbol.
                                UnSubCustomGreeks(key, 0);
                            }
                        }
                        catch (System.Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
                        }

                        // The list is cleared outside the try block, so it is emptied even when an
                        // unsubscribe call throws part way through.
                        list_sub_symbols.Clear();

                    }).Start();
                }
                else
                {
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // For a single leg, the symbol is unsubscribed only if it is tracked,
                            // and it is removed from the list so a later SubSymbol treats it as
                            // new. Custom Greeks subscriptions are not touched on this path.
                            if (list_sub_symbols.Contains(od.Symbol))
                            {
                                list_sub_symbols.Remove(od.Symbol);

                                Quote.UnSubSymbol(QuoteAPI, 1, od.Symbol);
                                Quote.UnSubGreeks(QuoteAPI, od.Symbol, "");
                            }
                        }
                        catch (System.Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
                        }
                    }).Start();
                }                
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        private void UpdatePointAndMargin()
        {
            try
            {
                #region   
                // The cost total is shown as an absolute value in "N" format, and its sign picks
                // the title. For example, -1234.5 displays as 1,234.50 under comma-grouping
                // cultures, with the negative-case title; 0 counts as the non-negative case.
                decimal point = Common.CalcCost(Common.orderDatas);
                sodata.Point = Math.Abs((double)(point)).ToString("N");

                if (point >= 0)
                {
                    sodata.PointTitle = Func.GetResource("OptionTrader.k1802").ToString();
                }
                else
                {
                    sodata.PointTitle = Func.GetResource("OptionTrader.k18021").ToString();
                }


                // The used margin across all legs goes to Equity, also in "N" format.
                decimal margin = Common.CalcUsedMargin(Common.orderDatas);
                sodata.Equity = margin.ToString("N");


                // The market value row appears only when at least one leg symbol starts with
                // "TC.S."; the loop stops at the first such leg.
                bool hasstock = false;
                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.Symbol.StartsWith("TC.S."))
                    {
                        hasstock = true;
                        break;
                    }
                }
                #endregion

                if (hasstock)
                {
                    sodata.MarketValueVisibility = Visibility.Visible;

                    // Market value is computed on a copy of the list. As with the point figure,
                    // the sign selects the title and the absolute value is shown.
                    decimal mv = Common.CalcMarketValue(Common.orderDatas.ToList());
                    if (mv >= 0)
                    {
                        sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1036").ToString();
                    }
                    else
                    {
                        sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1037").ToString();
                    }
                    sodata.MarketValue = Math.Abs(mv).ToString("N");
                }
                else
                {
                    sodata.MarketValueVisibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }


        private void GetGridCheckbox()
        {
            try
            {
                foreach (OrderData od in Common.orderDatas)
                {
                    // A leg is matched to a price row by the text after the last dot of its
                    // symbol, for example "18000" from "A.B.18000". A symbol with no dot uses the
                    // whole symbol, and a leg with no matching row is skipped.
                    PriceData pd = Common.priceDatas.FirstOrDefault(x => x.PriceString == od.Symbol.Substring(od.Symbol.LastIndexOf(".") + 1));

                    if (pd != null)
                    {
                        // Symbols containing ".C." mark the call columns and all others mark the
                        // put columns, while the side picks buy or sell. The flags are only ever
                        // set to true here.
                        if (od.Symbol.Contains(".C."))
                        {
                            if (od.Side == (int)Order.Define.uiBidAskSide.bsBuy)
                                pd.CheckBuyCall = true;
                            else
                                pd.CheckSellCall = true;
                        }
                        else
                        {
                            if (od.Side == (int)Order.Define.uiBidAskSide.bsBuy)
                                pd.CheckBuyPut = true;
                            else
                                pd.CheckSellPut = true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        private void AddOrder(List<object> list_obj)
        {
            try
            {
                // list_obj holds the option at index 0 and the side at index 1. The side is parsed
                // from its text, so an int or a numeric string both work; anything else throws and
                // is logged. If index 0 is not an OptionData, od is null and nothing happens.
                OptionData od = list_obj[0] as OptionData;
                int side = int.Parse(list_obj[1].ToString());

                if (od != null)
                {
                    #region 數量++
                    int index = -1;
                    // A leg with the same symbol and side and no position only has its quantity
                    // raised by one. Legs that hold a position are never merged into, so a new leg
                    // is added beside them.
                    OrderData data = Common.orderDatas.FirstOrDefault(x => x.Symbol == od.Symbol && x.Side == side && x.Position == 0);

                    if (data != null)
                    {
                        index = Common.orderDatas.IndexOf(data);
                        Common.orderDatas[index].Qty += 1;
                    }
                    #endregion
                    else
                    {

                        #region 新增一筆部位試算明細

                        #region 取得Vega & PctGamma
                        string pctgamma = "";
                        string vega = "";

                        // Under the GALAXY system name, the option's Delta and Gamma text is
                        // passed on as is. Otherwise both are parsed and divided by
                        // target_point_value / point_value; for example, with 200 and 50 the ratio
                        // is 4 and a delta of "0.5" becomes 0.125.
                        if (Common.TCSystemName == "GALAXY")
                        {
                            pctgamma = od.Delta;
                            vega = od.Gamma;
                        }
                        else
                        {
                            #region option_PriceStepAmount
                            double price = 0;
                            double m_gamma = 0;

                            // If either point value is zero, the division is skipped and both
                            // values stay 0, giving "0".
                            if (Common.target_point_value != 0 && Common.point_value != 0)
                            {
                                double.TryParse(od.Delta, out price);
                                double.TryParse(od.Gamma, out m_gamma);

                                price = price / (double)(Common.target_point_value / Common.point_value);
                                m_gamma = m_gamma / (double)(Common.target_point_value / Common.point_value);
                            }

                            pctgamma = price.ToString();
                            vega = m_gamma.ToString();
                            #endregion
                        }
                        #endregion

                        #region 轉成競價資料
                        string NewPrice = "";

                        // A strike with no entry in the map leaves NewPrice null.
                        Common.strike_strikePrice_map.TryGetValue(od.StrikePrice, out NewPrice);
                        #endregion

                        // price_adj is the first suffix from Common.SetPRIADJ that the fourth
                        // dot-separated part of the symbol ends with, or empty when none matches.
                        // A symbol with fewer than four parts throws here, and no leg is added.
                        string price_adj = "";

                        string[] syms = od.Symbol.Split('.');
                        foreach (string adj in Common.SetPRIADJ)
                        {
                            if (syms[3].EndsWith(adj))
                            {
                                price_adj = adj;
                                break;
                            }
                        }

                        OrderData newOrder = new OrderData(od.Symbol, Util.GetProductShowNameWithSetPRIADJ(od.Symbol, price_adj), od.SecurityName, side, od.TradingPrice, "", od.StrikePrice, NewPrice, od.CallPut, od.EndDate, od.IV,
                            od.BIV, od.SIV, pctgamma, vega, od.Theta, od.Vega, od.Bid, od.Ask, od.TradingPrice, od.BidVolume, od.AskVolume, 0, od.ReferencePrice, true, "", od.HV20, od.PreIV);
                        // As in ReSendOrder, dataobj points to the new leg itself.
                        newOrder.dataobj = newOrder;

                        #region 複製交易偏好設定                        

                        Util.TradePreferenceInfo tradePefConfig = Util.GetTradePreferenceSetting(od.Symbol);

                        // PRICE values "0" to "3" map to limit, market, pre-market and
                        // after-market. Any other value leaves OrderType2 at whatever the
                        // constructor set.
                        switch (tradePefConfig.PRICE)
                        {
                            //TC 說是取PRICE欄位
                            case "1":
                                newOrder.OrderType2 = (int)Order.Define.uiPriceKind2.OrderType2_Market;
                                break;
                            case "2":
                                newOrder.OrderType2 = (int)Order.Define.uiPriceKind2.OrderType2_PreMarket;
                                break;
                            case "3":
                                newOrder.OrderType2 = (int)Order.Define.uiPriceKind2.OrderType2_AfterMarket;
                                break;
                            case "0":
                                newOrder.OrderType2 = (int)Order.Define.uiPriceKind2.OrderType2_Limit;
                                break;
                        }

                        newOrder.Qty = tradePefConfig.ORDER_QTY;
                        newOrder.QtyIncrement = tradePefConfig.CHANGE_QTY;
                        // ChangeOrderTypeByOrderType2 runs after OrderType2 is set above, and the
                        // time in force is then fixed to ROD whatever the preference says.
                        newOrder.ChangeOrderTypeByOrderType2();
                        newOrder.TimeInForce = (int)Order.Define.uiTIF.TIF_ROD;
                        #endregion                                                            
                        

                        // In scenario mode the new leg takes the selected strategy number.
                        // Strategy "205" on SSE or SZSE option symbols also sets PositionIndex to
                        // 3.
                        if (Common.scenarioType == 1)
                        {
                            newOrder.StrategyNo = Common.scenarioSelect;

                            if (newOrder.StrategyNo == "205")
                            {
                                if (newOrder.Symbol.StartsWith("TC.O.SSE.") || newOrder.Symbol.StartsWith("TC.O.SZSE."))
                                {
                                    newOrder.PositionIndex = 3;
                                }
                            }

                            
                            #region 取得交易策略 & 設定合約乘數
                            // Each option detail leg already in the list is linked with the new
                            // leg. The new leg copies that leg's quantity, group and strategy
                            // number, and each points at the other through a one-element dataobj2
                            // list. When several option legs exist, the last one processed wins.
                            foreach (OrderData data3 in Common.orderDatas)
                            {
                                #region 交易策略
                                if (data3.IsDetail && data3.Symbol.Contains("TC.O."))
                                {
                                    newOrder.Qty = data3.Qty;
                                    List<OrderData> list = new List<OrderData>();
                                    List<OrderData> list2 = new List<OrderData>();

                                    list.Add(data3);
                                    list2.Add(newOrder);

                                    newOrder.dataobj2 = list;
                                    newOrder.Group = data3.Group;
                                    newOrder.StrategyNo = data3.StrategyNo;

                                    data3.dataobj2 = list2;

                                    // For strategies "5" and "12", dataobj2[0] is data3 itself, so
                                    // this copies the new leg's adjusted strike onto the existing
                                    // leg.
                                    switch (data3.StrategyNo)
                                    {
                                        case "5":
                                            ((List<OrderData>)newOrder.dataobj2)[0].StrikePrice_SetPRIADJ = newOrder.StrikePrice_SetPRIADJ;
                                            break;
                                        case "12":
                                            ((List<OrderData>)newOrder.dataobj2)[0].StrikePrice_SetPRIADJ = newOrder.StrikePrice_SetPRIADJ;
                                            break;
                                        default:
                                            break;
                                    }
                                    continue;
                                }
                                #endregion

                                #region 設定合約乘數
                                // A stock detail leg gets its quantity and increment from the new
                                // option's point value, rounded up to a multiple of 100. For
                                // example, 1250 becomes 1300 and 1000 stays 1000; an unparseable
                                // value gives 0.
                                if (data3.IsDetail && data3.Symbol.Contains("TC.S."))
                                {
                                    string pointvalue = Util.GetInstrumentInfo(od.Symbol).PointValue;
                                    Func.SystemLogger(Define.LogStatus.INFO, null, new String[] { " Symbol=" + od.Symbol + " PointValue=" + pointvalue });
                                    decimal temp = 0;
                                    decimal.TryParse(pointvalue, out temp);

                                    if (temp % 100 != 0)
                                        temp = (long)(temp / 100 + 1) * 100;

                                    int pointvalue2 = (int)temp;
                                    data3.QtyIncrement = pointvalue2;
                                    data3.Qty = pointvalue2;
                                }
                                #endregion
                            }
                            #endregion
                        }

                        // The new leg is appended under the same lock that QuoteAPI_OnSetTopic
                        // holds while writing margins.
                        lock (Common.orderDatas)
                        {
                            Common.orderDatas.Add(newOrder);
                        }
                        
                        // Subscribing after the append means SubSymbol's margin reset and its
                        // total refresh already include the new leg.
                        SubSymbol(newOrder);

                        #region 修改PricePLList       
                        PricePLList.oldparam = String.Empty;
                        #endregion

                        #region 策略
                        //部位試算
                        OrderData other = Common.orderDatas.FirstOrDefault(x => x.Group == newOrder.Group && !x.IsDetail);

                        // The group's summary row, which is the non-detail leg with the same
                        // Group, is told to re-read its strike text.
                        if (other != null)
                        {
                            other.Notify("StrikePriceString");
                        }
                        #endregion
                        #endregion
                    }
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        private void ShowHidePriceColumn()
        {
            // 單價是否需要顯示
            try
            {
                // Column 11 becomes visible when any leg has order type 3, 4, 300 or 400, and is
                // collapsed otherwise; isHide is true in the visible case.
                bool isHide = false;
                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.OrderType == 3 || od.OrderType == 4 || od.OrderType == 300 || od.OrderType == 400)
                    {
                        isHide = true;
                    }
                }

                if (isHide)
                {
                    myDataGrid.Columns[11].Visibility = Visibility.Visible;
                }
                else
                {
                    myDataGrid.Columns[11].Visibility = Visibility.Collapsed;
                }

                //重整Layout才可以自動調整欄寬
                myDataGrid.Columns[9].Width = 0;                
                // Column 9 is set to zero width, the layout is updated and then Auto is restored,
                // so its automatic width is measured again for the current content. Indexing
                // assumes the grid has at least twelve columns.
                myDataGrid.UpdateLayout();
                myDataGrid.Columns[9].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        public void UpdateGreeksTotal()
        {
            try
            {
                // Only legs with IsAnalysis are summed.
                decimal Delta = 0;
                decimal Gamma = 0;
                decimal Theta = 0;
                decimal Vega = 0;

                #region Greek值Total
                foreach (OrderData data in Common.orderDatas)
                {
                    if (data.IsAnalysis)
                    {
                        // Column type "1" sums the numeric dollar Greeks. Any other type parses
                        // the displayed text, where an empty or unparseable string adds 0.
                        if (m_greeksColumnType == "1")
                        {
                            Delta += data.DDelta;
                            Gamma += data.PctDGamma;
                            Theta += data.DTheta;
                            Vega += data.DVega;
                        }
                        else
                        {
                            decimal tempDelta = 0;
                            decimal tempGamma = 0;
                            decimal tempTheta = 0;
                            decimal tempVega = 0;

                            decimal.TryParse(data.ShowDelta, out tempDelta);
                            decimal.TryParse(data.ShowGamma, out tempGamma);
                            decimal.TryParse(data.ShowTheta, out tempTheta);
                            decimal.TryParse(data.ShowVega, out tempVega);
                            

                            Delta += tempDelta;
                            Gamma += tempGamma;
                            Theta += tempTheta;
                            Vega += tempVega;
                        }
                    }
                }
                #endregion
                // Formatting follows the column type. For "1", ShortDollarGreeks "1" uses the
                // shortened form; otherwise MarginIsInteger "0" rounds to two places away from
                // zero (1.005 becomes 1.01), and any other value shows whole numbers with N0.
                if (m_greeksColumnType == "1")
                {
                    if (Common.ShortDollarGreeks == "1")
                    {
                        sodata.Delta = Common.GetShortDollarGreeksString(Delta);
                        sodata.Gamma = Common.GetShortDollarGreeksString(Gamma);
                        sodata.Theta = Common.GetShortDollarGreeksString(Theta);
                        sodata.Vega = Common.GetShortDollarGreeksString(Vega);
                    }
                    else
                    {
                        if (Common.MarginIsInteger == "0")
                        {
                            sodata.Delta = string.Format("{0:N2}", Math.Round(Delta, 2, MidpointRounding.AwayFromZero));
                            sodata.Gamma = string.Format("{0:N2}", Math.Round(Gamma, 2, MidpointRounding.AwayFromZero));
                            sodata.Theta = string.Format("{0:N2}", Math.Round(Theta, 2, MidpointRounding.AwayFromZero));
                            sodata.Vega = string.Format("{0:N2}", Math.Round(Vega, 2, MidpointRounding.AwayFromZero));
                        }
                        else 
                        {
                            sodata.Delta = string.Format("{0:N0}", Delta);  
                            sodata.Gamma = string.Format("{0:N0}", Gamma);  
                            sodata.Theta = string.Format("{0:N0}", Theta); 
                            sodata.Vega = string.Format("{0:N0}", Vega);  
                        }
                    }
                }
                else
                {
                    // Other column types show Delta and Gamma through Util.Normalize, and Theta
                    // and Vega with frac_Theta and frac_Vega decimals; for example, a frac_Theta
                    // of 3 turns 2.0005 into "2.001".
                    sodata.Delta = Util.Normalize(Delta).ToString();
                    sodata.Gamma = Util.Normalize(Gamma).ToString();
                    sodata.Theta = string.Format("{0:F" + Common.frac_Theta.ToString() + "}", Math.Round(Theta, Common.frac_Theta, MidpointRounding.AwayFromZero));
                    sodata.Vega = string.Format("{0:F" + Common.frac_Vega.ToString() + "}", Math.Round(Vega, Common.frac_Vega, MidpointRounding.AwayFromZero));
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new String[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }
    }
}
