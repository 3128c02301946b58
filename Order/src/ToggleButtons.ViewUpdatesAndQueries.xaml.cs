/*
 * Keeps the order manager's shared in-memory stores in step with incoming trade reports, and sends
 * the account queries that refill those stores. Order reports are merged into
 * Common.dict_reportData by ReportID. The results are then either queued on the UI dispatcher,
 * which inserts them into Common.list_all_report and re-runs each UserControl2 filter, or applied
 * directly to the list on the caller's thread. Position updates are matched against
 * Common.list_all_position or Common.list_all_position2, chosen by symbol prefix, under a lock on
 * that list. Matching rows are overwritten in place and unmatched ones are appended. Lock and
 * combination reports are prepended to their own collections. The query methods walk the accounts
 * of the current groupID, resolve each through Common.accountMap and call TradeAPI, so groupID
 * must already be a key of Common.dict_groupID_showAcc.
 */
using CommonControl;
using FastOrderBox;
using I4Framework;
using Newtonsoft.Json;
using NewOrderBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Merges one order report into the shared report cache and then pushes it toward
        /// list_all_report and the views. With reportType 0, an already cached ReportID is updated
        /// in place (isDuplicate true); otherwise a new ReportData is built and cached. Other
        /// reportType values skip the merge block entirely. All exceptions, including ones raised
        /// inside the dispatcher block setup, are caught and logged by the outer catch, so the
        /// caller never sees a failure.
        /// </summary>
        private void SendMessageToUC2_test(ReportData report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle, int reportType = 0)
        {
            try
            {
                string date = "";
                string time = "";

                // The ReportID-to-symbol map is written before any duplicate or reportType check,
                // so it is refreshed for every report that reaches this method.
                Common.dict_reportID_symbol[report.ReportID] = report.Symbol;

                ReportData reportData = null;
                bool isDuplicate = false;

                int tempSlic = report.SlicedType;

                if (reportType == 0)
                {
                    // A cached ReportID means an update to a known order. The cached object is
                    // mutated rather than replaced, so any list or view already holding that same
                    // instance sees the new values without being re-inserted.
                    if (report.ReportID != null && Common.dict_reportData.ContainsKey(report.ReportID))
                    {
                        isDuplicate = true;

                        reportData = Common.dict_reportData[report.ReportID];

                        // For ExecType 12, only the error code and error text are copied. Every
                        // other field of the cached entry keeps its earlier value, and no refilter
                        // happens on this path.
                        if (report.ExecType == 12)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            // Builds a signature of which status lists the cached ExecType belongs
                            // to. For example, a type found only in list_execType9, and not in
                            // list_canNotCancel, gives "9,6,". The same signature is built below
                            // for the incoming ExecType so the two can be compared.
                            string dictRe = "";
                            if (list_execType9.Contains(reportData.ExecType))
                            {
                                dictRe += "9,";
                            }
                            if (list_execType8.Contains(reportData.ExecType))
                            {
                                dictRe += "8,";
                            }
                            if (list_execType7.Contains(reportData.ExecType))
                            {
                                dictRe += "7,";
                            }
                            // The test is inverted here: the "6," marker is added when the type is
                            // absent from list_canNotCancel.
                            if (!list_canNotCancel.Contains(reportData.ExecType))
                            {
                                dictRe += "6,";
                            }
                            if (list_execType4.Contains(reportData.ExecType))
                            {
                                dictRe += "4,";
                            }
                            if (list_execType3.Contains(reportData.ExecType))
                            {
                                dictRe += "3,";
                            }
                            if (list_execType2.Contains(reportData.ExecType))
                            {
                                dictRe += "2,";
                            }
                            if (list_execType1.Contains(reportData.ExecType))
                            {
                                dictRe += "1,";
                            }
                            string reRe = "";
                            if (list_execType9.Contains(report.ExecType))
                            {
                                reRe += "9,";
                            }
                            if (list_execType8.Contains(report.ExecType))
                            {
                                reRe += "8,";
                            }
                            if (list_execType7.Contains(report.ExecType))
                            {
                                reRe += "7,";
                            }
                            if (!list_canNotCancel.Contains(report.ExecType))
                            {
                                reRe += "6,";
                            }
                            if (list_execType4.Contains(report.ExecType))
                            {
                                reRe += "4,";
                            }
                            if (list_execType3.Contains(report.ExecType))
                            {
                                reRe += "3,";
                            }
                            if (list_execType2.Contains(report.ExecType))
                            {
                                reRe += "2,";
                            }
                            if (list_execType1.Contains(report.ExecType))
                            {
                                reRe += "1,";
                            }
                            bool isReset = false;
                            // isReset is true only when the category signature changes. A new
                            // ExecType that falls into exactly the same lists as the old one
                            // updates the fields but triggers no refilter below.
                            if (dictRe != reRe)
                            {
                                isReset = true;
                            }

                            string pri = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;

                            // The product display name is refreshed only for non-spread rows,
                            // where SpreadType is empty or "0". Spread rows keep the product value
                            // they were built with.
                            if (reportData.SpreadType == "" || reportData.SpreadType == "0")
                            {
                                reportData.Product = TCoreAPI.Util.GetProductShowName(report.Symbol);
                            }
                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = date;
                            reportData.Time = time;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType);
                            // Negative OrderQty, OriginalQty and CumQty values are clamped to 0,
                            // for example -1 becomes 0. SendQty and LeavesQty are copied exactly
                            // as received.
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.SendQty = report.SendQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            reportData.StopPrice = report.StopPrice;
                            reportData.OrderPrice = report.OrderPrice;
                            reportData.AvgPrice = report.AvgPrice;
                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = report.COND;
                            reportData.ItsOdSeq = report.ItsOdSeq;
                            reportData.LeavesQty = report.LeavesQty;
                            reportData.StrikePrice = report.StrikePrice;
                            // CallPut is kept only for symbols starting with "TC.O."; for any
                            // other symbol it is stored as an empty string.
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;
                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = tempSlic;
                            // Strategy is reduced to the third underscore-separated segment when
                            // there are at least three. For example, "a_b_c_d" gives "c", while
                            // "a_b" is kept whole.
                            string Strategy = report.Strategy;
                            string[] temp = Strategy.Split('_');
                            if (temp.Length > 2)
                            {
                                Strategy = temp[2];
                            }
                            reportData.Strategy = Strategy;
                            reportData.UserKey1 = report.UserKey1;
                            reportData.UserKey3 = report.UserKey3;
                            reportData.DayTrade = report.DayTrade;
                            reportData.ChasePrice = report.ChasePrice;
                            // On a category change, only views whose listType is non-empty and not
                            // "0" are refiltered, synchronously on the calling thread. For a
                            // duplicate, the dispatcher block below refilters all views only when
                            // the new ExecType is negative.
                            if (isReset)
                            {
                                foreach (UserControl2 uc in Common.list_uc2)
                                {
                                    if (!String.IsNullOrEmpty(uc.listType) && uc.listType != "0")
                                    {
                                        uc.SetFilter(null, true, reportData);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The missing-ReportID failure is logged only on the dispatcher path. The
                        // non-dispatcher path builds and caches the entry without logging.
                        if (useDispatcher)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, "dict_reportData do not have ReportID=" + report.ReportID + " ExecType=" + report.ExecType);
                        }
                        // An empty SpreadType is stored as "0", which is the same value the update
                        // path treats as a non-spread row.
                        string str_SpreadType = report.SpreadType;
                        if (str_SpreadType == "")
                        {
                            str_SpreadType = "0";
                        }
                        string str_SpreadTypeString = report.SpreadTypeString;
                        string pri = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                        string Strategy = report.Strategy;
                        string[] temp = Strategy.Split('_');
                        if (temp.Length > 2)
                        {
                            Strategy = temp[2];
                        }
                        // The new entry applies the same quantity clamping, CallPut rule and
                        // Strategy reduction as the update path, so a report produces the same
                        // fields whether it arrives first or later.
                        reportData = new ReportData(date, time
                            , report.BrokerID
                            , report.Account
                            , report.ReportID
                            , TCoreAPI.Util.GetProductShowName(report.Symbol)
                            , report.BuySell
                            , report.PositionEffect
                            , report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType)
                            , report.OrderQty < 0 ? 0 : report.OrderQty
                            , report.CumQty < 0 ? 0 : report.CumQty
                            , report.StopPrice
                            , report.OrderPrice
                            , report.AvgPrice
                            , report.ExecType.ToString()
                            , report.ExecTypeText //ExecTypeText
                            , report.UserKey1   //trader
                            , report.OrderType
                            , report.TimeInForce
                            , report.OrderID
                            , report.COND
                            , report.ItsOdSeq
                            , report.ExecType
                            , report.LeavesQty
                            , report.StrikePrice
                            , report.Symbol.StartsWith("TC.O.") ? report.CallPut : ""
                            , report.Symbol
                            , report.SymbolA
                            , report.SymbolB
                            , report.Group
                            , report.TouchCondition
                            , report.OriginalQty < 0 ? 0 : report.OriginalQty
                            , report.ErrorCode
                            , tempSlic
                            , Strategy
                            , report.UserKey1
                            , str_SpreadType
                            , str_SpreadTypeString
                            , pri
                            , report.UserKey3
                            , report.DayTrade
                            , report.SendQty
                            , report.OptCombID);
                        // Side is not among the constructor arguments, so it is assigned
                        // separately after construction.
                        reportData.Side = report.Side;

                        // The symbol-name lookup has its own try block. If it fails, the error is
                        // logged, ProductName keeps whatever the constructor set, and the entry is
                        // still cached below.
                        string name = "";
                        try
                        {
                            name = TCoreAPI.Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        if (name != "")
                        {
                            reportData.ProductName = name;
                        }

                        // For symbols starting with "TC.S", the product show name plus a following
                        // space is removed from ProductName. For example, Product "X" with
                        // ProductName "X Y" leaves "Y".
                        if (reportData.Symbol.StartsWith("TC.S"))
                        {
                            reportData.ProductName = reportData.ProductName.Replace(reportData.Product + " ", "");
                        }

                        // The entry is cached before it reaches any list. A second report with the
                        // same ReportID that arrives before the queued dispatcher work runs
                        // therefore takes the update path instead of being inserted again.
                        Common.dict_reportData[report.ReportID] = reportData;
                    }
                }

                {
                    // Dispatcher path: the list and view work is queued to the UI thread with the
                    // given priority and returns at once. The delegate captures reportData, so it
                    // sees any later in-place changes made for the same ReportID before it runs.
                    if (useDispatcher)
                    {
                        // A negative ExecType refilters every view, duplicate or not, and leaves
                        // list_all_report untouched.
                        if (reportData.ExecType < 0)
                        {
                            this.Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                            {
                                try
                                {
                                    foreach (UserControl2 u in Common.list_uc2)
                                    {
                                        u.SetFilter(null, true, reportData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        else
                        {
                            // Only a new report is inserted, at index 0 so the newest comes first,
                            // and every view is refiltered with it. A duplicate with non-negative
                            // ExecType queues nothing.
                            if (isDuplicate == false)
                            {
                                this.Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        if (reportType == 0)
                                        {
                                            Common.list_all_report.Insert(0, reportData);
                                            foreach (UserControl2 u in Common.list_uc2)
                                            {
                                                u.SetFilter(null, true, reportData);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                    else
                    {
                        // Without the dispatcher, the list is changed on the caller's thread. A
                        // negative ExecType removes the entry if present. A new entry is appended
                        // at the end rather than the front, and no view is refiltered.
                        if (reportData.ExecType < 0)
                        {
                            try
                            {
                                if (Common.list_all_report.Contains(reportData))
                                {
                                    Common.list_all_report.Remove(reportData);
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        else
                        {
                            if (reportType == 0)
                            {
                                if (isDuplicate == false)
                                {
                                    Common.list_all_report.Add(reportData);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges one position update into a shared position list. Symbols containing "TC.F2",
        /// "TC.O2" or "TC.FO" go to list_all_position2, keyed by Account, Symbol, BrokerID,
        /// OptCombID, SpreadTypeString and Side. All other symbols go to list_all_position, keyed
        /// by Account, Symbol and BrokerID only. Matching rows are overwritten field by field, then
        /// a second search decides whether pdata itself must be appended.
        /// </summary>
        private void SendMessageToUC4(PositionData pdata, bool isRealTime)
        {
            try
            {
                int index = -1;
                if (pdata.Symbol.Contains("TC.F2") || pdata.Symbol.Contains("TC.O2") || pdata.Symbol.Contains("TC.FO"))
                {
                    index = -1;
                    // The lock spans both the update loop and the add. Another caller that also
                    // locks this list therefore cannot insert the same key between the search and
                    // the Add.
                    lock (Common.list_all_position2)
                    {
                        // Iterates a ToList copy, so changes to the list itself do not break this
                        // enumeration.
                        foreach (PositionData data in Common.list_all_position2.ToList())
                        {
                            if (pdata.Account == data.Account && pdata.Symbol == data.Symbol
                                && pdata.BrokerID == data.BrokerID && pdata.OptCombID == data.OptCombID
                                && pdata.SpreadTypeString == data.SpreadTypeString && pdata.Side == data.Side)
                            {
                                index = Common.positionDatas2.IndexOf(data);
                                // IsShow is set to true when the existing row still holds quantity
                                // (SumLongQty, SumShortQty or Qty above 0). The check runs before
                                // the new values are copied, and IsShow is never set back to false
                                // here.
                                if (data.SumLongQty > 0 || data.SumShortQty > 0 || data.Qty > 0)
                                {
                                    data.IsShow = true;
                                }
                                data.Time = pdata.Time;
                                data.Product = pdata.Product;
                                // TradeSymbol is taken from the instrument info of the stored
                                // symbol, not copied from pdata.
                                data.TradeSymbol = Util.GetInstrumentInfo(data.Symbol).Instrument;
                                data.Side = pdata.Side;
                                data.Qty = pdata.Qty;
                                data.SumLongQty = pdata.SumLongQty;
                                data.SumShortQty = pdata.SumShortQty;
                                data.TQty = pdata.TQty;
                                data.YQty = pdata.YQty;
                                data.TodayLongQty = pdata.TodayLongQty;
                                data.TodayShortQty = pdata.TodayShortQty;
                                data.YdLongQty = pdata.YdLongQty;
                                data.YdShortQty = pdata.YdShortQty;
                                data.UsedMargin = pdata.UsedMargin;
                                data.FrozenMargin = pdata.FrozenMargin;
                                data.SplitMargin = pdata.SplitMargin;
                                data.AvgPrice = pdata.AvgPrice;
                                data.OpenPrice = pdata.OpenPrice;
                                data.LongAvgPrice = pdata.LongAvgPrice;
                                data.ShortAvgPrice = pdata.ShortAvgPrice;
                                data.OptCombID = pdata.OptCombID;
                                data.OptCombCode = pdata.OptCombCode;
                                data.OptCombEnableAmount = pdata.OptCombEnableAmount;
                                data.SpreadType = pdata.SpreadType;
                                data.SpreadTypeString = pdata.SpreadTypeString;
                                data.HedgeFlag = pdata.HedgeFlag;
                                data.HedgeFlag2 = pdata.HedgeFlag2;
                                // Exchange, month, broker and the other descriptive fields are
                                // copied only when OrderManager_Jalrelor is "1". Otherwise the
                                // existing values are kept.
                                if (OrderManager_Jalrelor == "1")
                                {
                                    data.Exchange = pdata.Exchange;
                                    data.FutureOrOption = pdata.FutureOrOption;
                                    data.BrokerID = pdata.BrokerID;
                                    data.Month = pdata.Month;
                                    data.CallPut = pdata.CallPut;
                                    data.CurrencyToClient = pdata.CurrencyToClient;
                                    data.Time = pdata.Time;
                                    data.TradingPrice = pdata.TradingPrice;
                                    data.StrikePrice = pdata.StrikePrice;
                                }
                                // CurrencyToClient is assigned again after the conditional block,
                                // so it is updated whatever the OrderManager_Jalrelor setting.
                                data.CurrencyToClient = pdata.CurrencyToClient;
                                data.CurrencyToSystem = pdata.CurrencyToSystem;
                                data.DDelta = pdata.DDelta;
                                data.PctDGamma = pdata.PctDGamma;
                                data.DTheta = pdata.DTheta;
                                data.DVega = pdata.DVega;
                                data.DRho = pdata.DRho;
                            }
                        }
                        //----------加入後台有但前台無的---------------------
                        index = -1;
                        foreach (PositionData data in Common.list_all_position2)
                        {
                            if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID && pdata.OptCombID == data.OptCombID && pdata.SpreadTypeString == data.SpreadTypeString
                                && pdata.Side == data.Side)
                            {
                                index = Common.list_all_position2.IndexOf(data);
                                break;
                            }
                        }

                        if (index < 0)
                        {
                            Common.list_all_position2.Add(pdata);
                        }
                    }
                }
                else
                {
                    // For the plain list, rows differing only in Side, OptCombID or
                    // SpreadTypeString share one entry. IsShow is set to true for any match,
                    // whatever its quantity.
                    lock (Common.list_all_position)
                    {
                        foreach (PositionData data in Common.list_all_position.ToList())
                        {
                            if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                            {
                                index = Common.positionDatas.IndexOf(data);
                                data.IsShow = true;
                                data.Time = pdata.Time;
                                data.YQty = pdata.YQty;
                                data.YdLongQty = pdata.YdLongQty;
                                data.YdShortQty = pdata.YdShortQty;
                                data.Side = pdata.Side;
                                data.Qty = pdata.Qty;
                                data.SumLongQty = pdata.SumLongQty;
                                data.SumShortQty = pdata.SumShortQty;
                                data.TQty = pdata.TQty;
                                data.YQty = pdata.YQty;
                                data.TodayLongQty = pdata.TodayLongQty;
                                data.TodayShortQty = pdata.TodayShortQty;
                                data.YdLongQty = pdata.YdLongQty;
                                data.YdShortQty = pdata.YdShortQty;
                                data.OpenVolume = pdata.OpenVolume;
                                data.CloseVolume = pdata.CloseVolume;
                                data.LongAvgPrice = pdata.LongAvgPrice;
                                data.ShortAvgPrice = pdata.ShortAvgPrice;
                                data.AvgPrice = pdata.AvgPrice;
                                data.OpenPrice = pdata.OpenPrice;
                                data.FrozenAmount = pdata.FrozenAmount;
                                data.LongFrozen = pdata.LongFrozen;
                                data.ShortFrozen = pdata.ShortFrozen;
                                data.Covered = pdata.Covered;
                                data.WorkingLong = pdata.WorkingLong;
                                data.WorkingShort = pdata.WorkingShort;
                                data.Lock_ExecFrozen = pdata.Lock_ExecFrozen;
                                data.LongAvailable = pdata.LongAvailable;
                                data.ShortAvailable = pdata.ShortAvailable;
                                data.TodayBuyQty = pdata.TodayBuyQty;
                                data.TodaySellQty = pdata.TodaySellQty;
                                data.TodayTotalQty = pdata.TodayTotalQty;
                                data.LongSelfCloseVolume = pdata.LongSelfCloseVolume;
                                data.ShortSelfCloseVolume = pdata.ShortSelfCloseVolume;
                                data.PositionCost = pdata.PositionCost;
                                data.OpenCost = pdata.OpenCost;
                                data.MarketValue = pdata.MarketValue;
                                data.AbsMarketValue = pdata.AbsMarketValue;
                                data.SumNetMarketValue = pdata.SumNetMarketValue;
                                // long.MinValue in pdata is treated as "no value". DayPL, OpenPL,
                                // LongOpenPrice, ShortOpenPrice and TodayProfit keep their old
                                // values in that case, while every other field is overwritten as
                                // received.
                                if (pdata.DayPL != long.MinValue)
                                {
                                    data.DayPL = pdata.DayPL;
                                }
                                if (pdata.OpenPL != long.MinValue)
                                {
                                    data.OpenPL = pdata.OpenPL;
                                }
                                if (pdata.LongOpenPrice != long.MinValue)
                                {
                                    data.LongOpenPrice = pdata.LongOpenPrice;
                                }
                                if (pdata.ShortOpenPrice != long.MinValue)
                                {
                                    data.ShortOpenPrice = pdata.ShortOpenPrice;
                                }
                                if (pdata.TodayProfit != long.MinValue)
                                {
                                    data.TodayProfit = pdata.TodayProfit;
                                }

                                data.CurrencyToClient = pdata.CurrencyToClient;
                                data.ExchangeRate = pdata.ExchangeRate;
                                data.TdBuyAvgPrice = pdata.TdBuyAvgPrice;
                                data.TdSellAvgPrice = pdata.TdSellAvgPrice;
                                data.Product = pdata.Product;
                                data.Commission = pdata.Commission;
                                data.StrikePrice = pdata.StrikePrice;
                                data.CallPut = pdata.CallPut;
                                data.UsedMargin = pdata.UsedMargin;
                                data.FrozenMargin = pdata.FrozenMargin;
                                data.ColorSide = pdata.ColorSide;
                                data.ColorQty = pdata.ColorQty;
                                data.ColorAvgPrice = pdata.ColorAvgPrice;
                                data.OpenAmount = pdata.OpenAmount;
                                data.CloseAmount = pdata.CloseAmount;
                                data.CloseProfitByDate = pdata.CloseProfitByDate;
                                data.CloseProfitByTrade = pdata.CloseProfitByTrade;
                                data.PreMargin = pdata.PreMargin;
                                data.FrozenCash = pdata.FrozenCash;
                                data.CashIn = pdata.CashIn;
                                data.StrikeFrozen = pdata.StrikeFrozen;
                                data.StrikeFrozenAmount = pdata.StrikeFrozenAmount;
                                data.AbandonFrozen = pdata.AbandonFrozen;
                                data.CombLongPosition = pdata.CombLongPosition;
                                data.CombShortPosition = pdata.CombShortPosition;
                                data.CombLongFrozen = pdata.CombLongFrozen;
                                data.CombShortFrozen = pdata.CombShortFrozen;
                                data.HedgeFlag = pdata.HedgeFlag;
                                data.HedgeFlag2 = pdata.HedgeFlag2;
                                data.CurrencyToClient = pdata.CurrencyToClient;
                                data.CurrencyToSystem = pdata.CurrencyToSystem;
                                data.TdBSPnL = pdata.TdBSPnL;
                                data.DDelta = pdata.DDelta;
                                data.PctDGamma = pdata.PctDGamma;
                                data.DTheta = pdata.DTheta;
                                data.DVega = pdata.DVega;
                                data.DRho = pdata.DRho;
                                data.PosDelta = pdata.PosDelta;
                            }
                        }
                        //----------加入後台有但前台無的---------------------
                        index = -1;
                        // Like the first branch, this checks for an existing row with the same
                        // three-part key before adding; the loop stops at the first match.
                        foreach (PositionData data in Common.list_all_position.ToList())
                        {
                            if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                            {
                                index = Common.list_all_position.IndexOf(data);
                                break;
                            }
                        }

                        // Unlike the first branch, a new row is added only for real-time updates.
                        // When isRealTime is false, an unmatched position is dropped. The
                        // non-short-circuit & evaluates both sides, which has no side effects
                        // here.
                        if (index < 0 & isRealTime)
                        {
                            Common.list_all_position.Add(pdata);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each lock report is prepended so the newest appears first. There is no duplicate check,
        /// so the same report sent twice appears twice.
        /// </summary>
        private void SendMessageToLockReport(LockReportData data)
        {
            try
            {
                Common.lockReportDatas.Insert(0, data);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Real-time combination reports are matched by a key built from trimmed BrokerID, Account,
        /// OrderID and OptCombCode joined with commas, for example "B,A,100,C1". A match updates
        /// status, execution type, colour, times, quantities and OptCombID in place. Otherwise the
        /// report is prepended. Non-real-time reports are always prepended without any search.
        /// </summary>
        private void SendMessageToCombReport(CombReportData data, bool realTime = false)
        {
            try
            {
                if (realTime)
                {
                    string reportKey = data.BrokerID.Trim() + "," + data.Account.Trim() + "," + data.OrderID.Trim() + "," + data.OptCombCode.Trim();
                    bool isHave = false;
                    foreach (CombReportData comData in Common.combReportDatas)
                    {
                        string existingKey = comData.BrokerID.Trim() + "," + comData.Account.Trim() + "," + comData.OrderID.Trim() + "," + comData.OptCombCode.Trim();
                        if (existingKey == reportKey)
                        {
                            isHave = true;
                            comData.StatusMsg = data.StatusMsg;
                            comData.ExecType = data.ExecType;
                            comData.ExecTypeString = data.ExecTypeString;
                            comData.ColorExecType = data.ColorExecType;
                            comData.InsertTime = data.InsertTime;
                            comData.FilledTime = data.FilledTime;
                            comData.FilledID = data.FilledID;
                            comData.Quantity = data.Quantity;
                            comData.FilledQuantity = data.FilledQuantity;
                            comData.OptCombID = data.OptCombID;
                            // Only the first matching row from the front is updated; any later row
                            // with the same key is left as it was.
                            break;
                        }
                    }

                    if (!isHave)
                    {
                        Common.combReportDatas.Insert(0, data);
                    }
                }
                else
                {
                    Common.combReportDatas.Insert(0, data);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a strategy number string to a localized resource text. Numbers are paired onto six
        /// keys (1/3, 2/4, 5/12, 6/11, 7/10, 8/9); for example, "11" returns the text of
        /// Strategy.k03. Any other value, including null, returns an empty string.
        /// </summary>
        public static string GetStrategyName(string strategyNo)
        {
            string ForOrder = "";
            switch (strategyNo)
            {
                case "1":
                case "3":
                    ForOrder = I4Framework.Func.GetResource("Strategy.k00").ToString();
                    break;
                case "2":
                case "4":
                    ForOrder = I4Framework.Func.GetResource("Strategy.k01").ToString();
                    break;
                case "5":
                case "12":
                    ForOrder = I4Framework.Func.GetResource("Strategy.k02").ToString();
                    break;
                case "6":
                case "11":
                    ForOrder = I4Framework.Func.GetResource("Strategy.k03").ToString();
                    break;
                case "7":
                case "10":
                    ForOrder = I4Framework.Func.GetResource("Strategy.k04").ToString();
                    break;
                case "8":
                case "9":
                    ForOrder = I4Framework.Func.GetResource("Strategy.k05").ToString();
                    break;
                default:
                    break;
            }
            return ForOrder;
        }

        private void SendMessageToUC5(PositionData pdata)
        {
        }

        /// <summary>
        /// Clears all three closed-position stores. Then, for each account shown under groupID that
        /// exists in accountMap, it marks the broker-account as loading, sends the
        /// OrderManager_ShowLoadingClosedPosition window message and requests account data type 12
        /// from TradeAPI.
        /// </summary>
        private void GetClosedPositionData()
        {
            try
            {
                Common.closedPositionDatas.Clear();
                Common.closedPositionSummary.Clear();
                Common.dic_closedPositionSummary.Clear();

                // These loops only log the known group IDs and, below, the candidate keys for
                // tracing; they do not change which accounts are queried.
                foreach (string gID in Common.dict_groupID_showAcc.Keys)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetClosedPosition] " + "g_id=" + gID);
                }

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetClosedPosition] " + "groupID=" + groupID);

                // groupID must be a key of dict_groupID_showAcc; otherwise the indexer throws and
                // the catch logs it before any query is sent. The closed-position stores have
                // already been cleared by then.
                foreach (string account in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetClosedPosition] " + "broker_acc=" + account);

                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetClosedPosition] " + "key=" + key);

                        // The inner loop is a linear search for an accountMap key equal to the
                        // shown account. The break stops after the first match, and shown accounts
                        // missing from accountMap are skipped silently.
                        if (key == account)
                        {
                            TCTradeWrapperAPILib.ADIAccount accountInfo = Common.accountMap[key];
                            string broker_acc = accountInfo.BrokerID + "-" + accountInfo.Account;
                            // Loading markers stay unique per broker-account string, but the
                            // show-loading message is sent once for every matched account.
                            if (!list_showLoading_closedPosition.Contains(broker_acc)) list_showLoading_closedPosition.Add(broker_acc);
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.WindowMessage, null, DispatcherPriority.Normal, "OrderManager_ShowLoadingClosedPosition");
                            TradeAPI.QueryAccountData(12, accountInfo.BrokerID, accountInfo.Account);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetClosedPosition] " + "QueryAccountData " + "BrokerID=" + accountInfo.BrokerID + " Account=" + accountInfo.Account);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Collects the broker-account strings of the group's shown accounts into
        /// list_ReQueryOrder. It then sends a ReQueryOrder general query for each one, passing
        /// param through unchanged. Accounts containing "1999_" or "1998_" are skipped.
        /// </summary>
        private void GetReportData(string param)
        {
            try
            {
                // The list is cleared first, so only accounts of the current group are requeried,
                // even if an earlier call stored others.
                list_ReQueryOrder.Clear();
                foreach (string account in Common.dict_groupID_showAcc[groupID].ToList())
                {

                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        if (key == account)
                        {
                            TCTradeWrapperAPILib.ADIAccount accountInfo = Common.accountMap[key];
                            string broker_acc = accountInfo.BrokerID + "-" + accountInfo.Account;
                            list_ReQueryOrder.Add(broker_acc);
                            break;
                        }
                    }
                }

                foreach (string account in list_ReQueryOrder.ToList())
                {
                    // The substring test runs on the combined BrokerID + "-" + Account string, so
                    // a match in either part excludes the account.
                    if (!account.Contains("1999_") && !account.Contains("1998_"))
                    {
                        string queryName = "ReQueryOrder";
                        int queryType = 1;
                        TradeAPI.GeneralQuery(queryType, queryName, param, 1, account);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetReportData] " + "GeneralQuery " + "queryName=" + queryName + " param=" + param + " accMask=" + account);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Full margin refresh. It clears dict_marginData. For each shown account found in
        /// accountMap, it removes that account's rows from list_all_margin and marginDatas, marks
        /// it as loading, sends the OrderManager_ShowLoadingMargin message, resets its log string
        /// and sends an account data query of type 5.
        /// </summary>
        private void GetMarginData()
        {
            try
            {
                bool isQuery = false;
                Common.dict_marginData.Clear();
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetMarginData] " + "dict_marginData Clear");
                foreach (string account in Common.dict_groupID_showAcc[groupID].ToList())
                {

                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        if (key == account)
                        {
                            // Both removal loops iterate a ToList copy so rows can be removed
                            // during the loop. A row matches only when BrokerID + "-" + Account
                            // equals the shown account string exactly, for example "B-123".
                            foreach (MarginData data in Common.list_all_margin.Cast<MarginData>().ToList())
                            {
                                if (data.BrokerID + "-" + data.Account == account)
                                {
                                    Common.list_all_margin.Remove(data);
                                }
                            }

                            foreach (MarginData data in Common.marginDatas.Cast<MarginData>().ToList())
                            {
                                if (data.BrokerID + "-" + data.Account == account)
                                {
                                    // Rows in marginDatas are removed through
                                    // Common.RemoveMarginData, tagged with this method's name,
                                    // rather than by a direct Remove.
                                    Common.RemoveMarginData(data, "GetMarginData");
                                }
                            }


                            TCTradeWrapperAPILib.ADIAccount accountInfo = Common.accountMap[key];
                            string broker_acc = accountInfo.BrokerID + "-" + accountInfo.Account;

                            if (!list_showLoading_margin.Contains(broker_acc))
                            {
                                list_showLoading_margin.Add(broker_acc);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "list_showLoading_margin add acc=" + broker_acc);
                            }
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.WindowMessage, null, DispatcherPriority.Normal, "OrderManager_ShowLoadingMargin");
                            // The account's log string is reset to empty before the query is sent.
                            dict_rt_margin_log_string[accountInfo.BrokerID + "-" + accountInfo.Account] = "";
                            TradeAPI.QueryAccountData(5, accountInfo.BrokerID, accountInfo.Account);
                            isQuery = true;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.RESPONSE, this, "[GetMarginData] " + "QueryAccountData " + "BrokerID=" + accountInfo.BrokerID + " Account=" + accountInfo.Account);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 用於自動更新前台保證金 前參數為5
        /// </summary>
        private void GetMarginData_Auto()
        {
            // Unlike GetMarginData, this leaves dict_marginData, the existing margin rows, the
            // loading markers and the log strings untouched. It only resends the query for each
            // shown account found in accountMap and logs through Logger.Debug.
            try
            {
                foreach (string account in Common.dict_groupID_showAcc[groupID].ToList())
                {

                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        if (key == account)
                        {
                            TCTradeWrapperAPILib.ADIAccount accountInfo = Common.accountMap[key];
                            TradeAPI.QueryAccountData(5, accountInfo.BrokerID, accountInfo.Account);
                            Logger.Debug(this, "[GetMarginData_Auto] " + "GetMarginData_Auto " + 5 + " " + accountInfo.BrokerID + "-" + accountInfo.Account);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
