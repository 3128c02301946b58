/*
 * Turns trade execution reports into cached ReportData rows for the order views, and keeps
 * per-account working-quantity tallies for buys and sells. SendMessageToUC2 takes a raw
 * RPTExecutionReport. It converts the report's UTC date and time to local display strings and
 * formats prices and quantities. When reportType is 0, it either refreshes the row already cached
 * under the same ReportID in Common.dict_reportData or builds and caches a new one.
 * SendMessageToUC2_New does the same merge for a ReportData that is already built. Both feed
 * Common.list_all_report and call SetFilter on each UserControl2 in Common.list_uc2; only the
 * first can post that work to the UI dispatcher.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Merges one raw execution report into the shared caches. With useDispatcher set, the list
        /// and view changes are queued asynchronously on the UI thread at the given priority;
        /// otherwise Common.list_all_report is changed directly. The cached ReportData is looked up
        /// or built only when reportType is 0. Every exception raised here, including parse
        /// failures in the steps below, is caught by the outer handler and logged rather than
        /// passed to the caller.
        /// </summary>
        private void SendMessageToUC2(TCTradeWrapperAPILib.RPTExecutionReport report, bool useDispatcher, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.ContextIdle, int reportType = 0)
        {
            try
            {
                string Date = "";
                string Time = "";

                // A TransactDate of 0 means the report carries no date. Date shows "-", and the
                // time alone is treated as UTC on the current day, because DateTime.Parse fills
                // today's date into a time-only string. It is then converted to local HH:mm:ss.
                if (report.TransactDate == 0)
                {
                    try
                    {
                        Date = "-";
                        // TransactTime packs hours, minutes and seconds as HHMMSS digits. For
                        // example, 93005 gives 93005/10000%100 = 9, 93005/100%100 = 30 and
                        // 93005%100 = 5, which is formatted as "09:30:05".
                        Time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        Time = DateTime.SpecifyKind(DateTime.Parse(Time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        // If the time cannot be parsed, for instance an hour field above 23, the
                        // time is blanked and the report is still processed.
                        Time = "";
                    }
                }
                else
                {
                    // TransactDate is read as yyyyMMdd digits, and the first eight characters are
                    // re-cut into yyyy/MM/dd so they can be parsed together with the time.
                    Date = report.TransactDate.ToString();
                    try
                    {
                        if (Date.Length >= 8)
                        {
                            Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                        }
                        Time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        // Only a date that became exactly ten characters is converted from UTC to
                        // local. A shorter date string is shown as received, and Time then stays
                        // in UTC. The conversion can move the date as well, since a UTC time near
                        // midnight can land on the neighbouring local day.
                        if (Date.Length == 10)
                        {
                            DateTime getUTCDate = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                            DateTime dtLocal = getUTCDate.ToLocalTime();
                            Date = dtLocal.ToString("yyyy/MM/dd");
                            Time = dtLocal.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                        // On a parse failure Date keeps whatever form it had reached, and only
                        // Time is cleared.
                        Time = "";
                    }
                }

                // Records the symbol for every ReportID seen, whatever the reportType, before any
                // of the later steps that might throw.
                Common.dict_reportID_symbol[report.ReportID] = report.Symbol;

                // Working quantities are kept per side in Common.dict_acc_reportID_workBuyQty or
                // Common.dict_acc_reportID_workSellQty. Each is keyed by "BrokerID-Account" and
                // holds a ReportID-to-LeavesQty map, which is created on first use for that
                // account.
                Dictionary<string, int> dict_workQty = null;
                if (report.Side == Define.SIDE.Buy)
                {
                    //買進
                    if (!Common.dict_acc_reportID_workBuyQty.ContainsKey(report.BrokerID + "-" + report.Account))
                    {
                        dict_workQty = new Dictionary<string, int>();
                        Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                    else
                    {
                        dict_workQty = Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account];
                    }
                }
                else if (report.Side == Define.SIDE.Sell)
                {
                    //賣出
                    if (!Common.dict_acc_reportID_workSellQty.ContainsKey(report.BrokerID + "-" + report.Account))
                    {
                        dict_workQty = new Dictionary<string, int>();
                        Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                    else
                    {
                        dict_workQty = Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account];
                    }
                }

                // This block runs only for a side other than Buy or Sell, because both branches
                // above always leave dict_workQty non-null. Neither inner test then matches, so
                // the new map stays local and the quantity update below has no lasting effect.
                if (dict_workQty == null)
                {
                    dict_workQty = new Dictionary<string, int>();

                    if (report.Side == Define.SIDE.Buy)
                    {
                        //買進
                        Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                    else if (report.Side == Define.SIDE.Sell)
                    {
                        //賣出
                        Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                }

                // A positive LeavesQty records or overwrites the order's remaining quantity, while
                // zero or a negative value removes the ReportID. Each inner map therefore lists
                // only orders with quantity still working. For example, LeavesQty 3 stores 3, and
                // a later report with LeavesQty 0 deletes the entry.
                if (report.LeavesQty > 0)
                {
                    dict_workQty[report.ReportID] = report.LeavesQty;
                }
                else
                {
                    if (dict_workQty.ContainsKey(report.ReportID))
                    {
                        dict_workQty.Remove(report.ReportID);
                    }
                }

                string COND = "";
                // COND is filled only for order types 5 and 6 and then holds just the trailing
                // amount. COND starts empty, so the comma branch is never taken here.
                if (report.OrderType == 5 || report.OrderType == 6)
                {
                    if (COND != "")
                    {
                        COND += ",";
                    }
                    COND += report.TrailingAmount.ToString();
                }

                ReportData reportData = null;
                bool isAdded = false;
                // stopPrice starts from the report's own StopPrice and is replaced below only when
                // that field is 0 or long.MinValue; both values are treated as unset.
                long stopPrice = report.StopPrice;
                string condString = report.GetItemData("ConditionString");
                if (report.StopPrice == 0 || report.StopPrice == long.MinValue)
                {
                    //收單回報
                    if (!string.IsNullOrEmpty(condString) && report.OrderType != 2)
                    {
                        // With no stop price, a non-empty ConditionString on an order type other
                        // than 2 can supply one. It must split on spaces into exactly three parts
                        // whose third parses as a decimal. For example, "A B 12.5" yields 12.5 ×
                        // 10^10 = 125000000000, the scaled long form the display conversions below
                        // receive. Any other shape leaves stopPrice unset.
                        var condStrArr = condString.Split(' ');
                        decimal condQty;
                        if (condStrArr.Length == 3 && decimal.TryParse(condStrArr[2], out condQty))
                        {
                            stopPrice = (long)(condQty * 10000000000);
                        }
                    }
                }

                int slicedType = 0;
                // A missing or non-numeric SlicedType leaves slicedType at 0, since int.TryParse
                // writes 0 on failure.
                int.TryParse(report.GetItemData("SlicedType"), out slicedType);

                // ExecType 13 reports get extra debug lines along this path, here and at the
                // lookup and add steps below, so a single report can be followed in the log.
                if (report.ExecType == 13)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[SendMessageToUC2] ReportID=" + report.ReportID + " ExecType=" + report.ExecType + " reportType=" + reportType);
                }
                
                // Only reportType 0 builds or refreshes reportData and the cache entry; other
                // values skip this whole block.
                if (reportType == 0)
                {
                    // A ReportID that is already cached updates that same ReportData object in
                    // place, so every list and view holding it sees the new values. isAdded
                    // records this so the insert step below does not add the row a second time.
                    if (report.ReportID != null && Common.dict_reportData.ContainsKey(report.ReportID))
                    {
                        if (useDispatcher || report.ExecType == 13)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "dict_reportData has ReportID=" + report.ReportID + " ExecType=" + report.ExecType);
                        }                        
                        isAdded = true;
                        reportData = Common.dict_reportData[report.ReportID];

                        // ExecType 12 updates only the error code and text and leaves every other
                        // field, including ExecType, as it was.
                        if (report.ExecType == 12)
                        {
                            //改單失敗回報
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            // Builds a signature of which category lists the cached ExecType
                            // belongs to, where "6," means it is not in list_canNotCancel. For
                            // example, an old type that is in list_execType9, in no other numbered
                            // list and not in list_canNotCancel gives "9,6,".
                            string execType_before = "";
                            if (list_execType9.Contains(reportData.ExecType)) { execType_before += "9,"; }
                            if (list_execType8.Contains(reportData.ExecType)) { execType_before += "8,"; }
                            if (list_execType7.Contains(reportData.ExecType)) { execType_before += "7,"; }
                            if (!list_canNotCancel.Contains(reportData.ExecType)) { execType_before += "6,"; }
                            if (list_execType4.Contains(reportData.ExecType)) { execType_before += "4,"; }
                            if (list_execType3.Contains(reportData.ExecType)) { execType_before += "3,"; }
                            if (list_execType2.Contains(reportData.ExecType)) { execType_before += "2,"; }
                            if (list_execType1.Contains(reportData.ExecType)) { execType_before += "1,"; }

                            // Builds the same signature for the incoming ExecType. Views are
                            // refreshed below only when the two signatures differ, so a report
                            // that keeps the order in the same categories updates fields silently.
                            string execType_after = "";
                            if (list_execType9.Contains(report.ExecType)) { execType_after += "9,"; }
                            if (list_execType8.Contains(report.ExecType)) { execType_after += "8,"; }
                            if (list_execType7.Contains(report.ExecType)) { execType_after += "7,"; }
                            if (!list_canNotCancel.Contains(report.ExecType)) { execType_after += "6,"; }
                            if (list_execType4.Contains(report.ExecType)) { execType_after += "4,"; }
                            if (list_execType3.Contains(report.ExecType)) { execType_after += "3,"; }
                            if (list_execType2.Contains(report.ExecType)) { execType_after += "2,"; }
                            if (list_execType1.Contains(report.ExecType)) { execType_after += "1,"; }
                            
                            //判斷工作量是否變動
                            bool isExecTypeChange = false;
                            if (execType_before != execType_after)
                            {
                                isExecTypeChange = true;
                            }

                            string prismij = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                            // Product is overwritten only for rows with no spread type (empty or
                            // "0"), so a spread row keeps the name it was created with.
                            if (reportData.SpreadType == "" || reportData.SpreadType == "0")
                            {
                                reportData.Product = TCoreAPI.Util.GetProductShowName(report.Symbol);
                            }
                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = Date;
                            reportData.Time = Time;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType);
                            // Negative quantities from the report are clamped to 0 for display.
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            // SendQty comes from the report's item data rather than a typed field,
                            // and a missing or non-numeric value gives 0.
                            int sendQty = 0;
                            //20220803 注意!! 如果改用CLR.dll, 要另外取出sendQty
                            if (!int.TryParse(report.GetItemData("SendQty"), out sendQty))
                            {
                                sendQty = 0;
                            }
                            reportData.SendQty = sendQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;

                            // An unset stop price (0 or long.MinValue), checked after the
                            // ConditionString fallback above, shows as "-".
                            if (stopPrice == long.MinValue || stopPrice == 0)
                            {
                                reportData.StopPrice = "-";
                            }
                            else
                            {
                                reportData.StopPrice = TCoreAPI.Util.ConvertToDisplay2(report.Symbol, stopPrice, true, 0);
                            }

                            reportData.OrderPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price);

                            // The average price gets one more decimal place than the instrument's
                            // tick size has. token counts the digits after the point in the parsed
                            // tick size: "0.25" gives token 2 and so 3 places, while a whole tick
                            // such as "1" gives token 0 and 1 place. An unparsable TickSize falls
                            // back to plain ConvertToDisplay, and an AvgPrice of long.MinValue
                            // shows "-" either way.
                            TCoreAPI.Util.InstrumentInfo ins = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                            int token = -1;
                            decimal tickSize = 0;
                            string avgPrice = "";
                            if (decimal.TryParse(ins.TickSize, out tickSize))
                            {
                                string aString = tickSize.ToString();
                                if (aString.IndexOf('.') > 0)
                                {
                                    token = aString.Length - aString.IndexOf('.') - 1;
                                }
                                else
                                {
                                    token = 0;
                                }
                                avgPrice = report.AvgPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, token + 1);
                            }
                            else
                            {
                                avgPrice = report.AvgPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                            }
                            reportData.AvgPrice = avgPrice;

                            // C13 holds the bare ExecType number as text, while Status above joins
                            // that number with its text from TCoreAPI.Trade.GetExecTypeText as
                            // "number: text".
                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = COND;
                            reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            reportData.LeavesQty = report.LeavesQty;
                            // Strike price and call/put are filled only for symbols starting with
                            // "TC.O.", and a negative strike shows as empty text.
                            reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                            reportData.Symbol = report.Symbol;
                            //按價差類型合併單據
                            reportData.Group = report.Group;
                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = slicedType;//0:一般單 1:大單 2:分單
                            // Strategy is cut on underscores, and when there are more than two
                            // parts only the third is kept. For example, "a_b_c_d" becomes "c",
                            // while "a_b" is kept whole.
                            string strategy = report.Strategy;
                            string[] strArr = strategy.Split('_');
                            if (strArr.Length > 2)
                            {
                                strategy = strArr[2];
                            }
                            reportData.Strategy = strategy;

                            reportData.UserKey1 = report.UserKey1;
                            reportData.UserKey3 = report.UserKey3;
                            reportData.DayTrade = report.DayTrade;
                            reportData.TradeSymbol = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).Instrument;
                            reportData.ChasePrice = report.GetItemData("ChasePrice");

                            // When the category signature changed, each view whose listType is set
                            // and not "0" is refiltered at once with this row. Views with an empty
                            // or "0" listType start their active-park refresh timer with 500
                            // instead.
                            if (isExecTypeChange)
                            {
                                foreach (Order.UserControl2 uc2 in Common.list_uc2)
                                {
                                    //20220427 For 活動單使用 TimerTrigger (因為TradeLibAPP確認報價停泊收單失敗後, 不一定有收到活動單的改功回報 (可能會因為ECS更新, 重置了shm))
                                    if (!string.IsNullOrEmpty(uc2.listType) && uc2.listType != "0")
                                    {
                                        uc2.SetFilter(null, true, reportData, false);
                                    }
                                    else
                                    {
                                        uc2.StartActiveParkRefreshTimer(500);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (useDispatcher || report.ExecType == 13)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "dict_reportData do not have ReportID=" + report.ReportID + " ExecType=" + report.ExecType);
                        }

                        // A ReportID not yet cached gets a new ReportData built from scratch.
                        // spreadType defaults to "0" when the item data is empty, which matches
                        // the no-spread test applied when an existing row is updated.
                        string spreadType = report.GetItemData("SpreadType");
                        if (spreadType == "")
                        {
                            spreadType = "0";
                        }
                        string spreadTypeString = report.GetItemData("SpreadTypeString");
                        TCoreAPI.Util.InstrumentInfo ins = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                        int token = -1;
                        decimal tickSize = 0;
                        string avgPrice = "";
                        // Same rule as the update path: the average price gets one decimal place
                        // more than the tick size has, with a plain fallback when TickSize does
                        // not parse.
                        if (decimal.TryParse(ins.TickSize, out tickSize))
                        {
                            string aString = tickSize.ToString();
                            if (aString.IndexOf('.') > 0)
                            {
                                token = aString.Length - aString.IndexOf('.') - 1;
                            }
                            else
                            {
                                token = 0;
                            }
                            avgPrice = report.AvgPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, token + 1);
                        }
                        else
                        {
                            avgPrice = report.AvgPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }
                        string prismij = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                        int sendQty = 0;
                        //20220803 注意!! 如果改用CLR.dll, 要另外取出sendQty
                        if (!int.TryParse(report.GetItemData("SendQty"), out sendQty))
                        {
                            sendQty = 0;
                        }
                        string strategy1 = report.Strategy;
                        string[] strArr1 = strategy1.Split('_');
                        if (strArr1.Length > 2)
                        {
                            strategy1 = strArr1[2];
                        }
                        // Here the stop price is formatted with ConvertToDisplay and replaced by
                        // "-" while it is still 0 or long.MinValue.
                        string tempStopPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, stopPrice);
                        if (stopPrice == long.MinValue || stopPrice == 0)
                        {
                            tempStopPrice = "-";
                        }
                        // The constructor takes its values by position, so any added or reordered
                        // argument must match the ReportData constructor's parameter order
                        // exactly. Side and ChasePrice are set after construction.
                        reportData = new ReportData(Date, Time, report.BrokerID, report.Account, report.ReportID, TCoreAPI.Util.GetProductShowName(report.Symbol), report.Side.ToString(), report.PositionEffect,
                            report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType),
                            report.OrderQty < 0 ? 0 : report.OrderQty,
                            report.CumQty < 0 ? 0 : report.CumQty,
                            tempStopPrice,
                            TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price),
                            avgPrice,
                            report.ExecType.ToString(),
                            report.ExecTypeText,
                            report.UserKey1,
                            report.OrderType,
                            report.TimeInForce,
                            report.OrderID,
                            COND,
                            report.GetItemData("ItsOdSeq"),
                            report.ExecType,
                            report.LeavesQty,
                            report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                            report.Symbol.StartsWith("TC.O.") ? report.CallPut : "",
                            report.Symbol,
                            report.SymbolA,
                            report.SymbolB,
                            report.Group,
                            report.TouchCondition,
                            report.OriginalQty < 0 ? 0 : report.OriginalQty,
                            report.ErrorCode,
                            slicedType,
                            strategy1,
                            report.UserKey1,
                            spreadType,
                            spreadTypeString,
                            prismij,
                            report.UserKey3,
                            report.DayTrade,
                            sendQty,
                            report.GetItemData("OptCombID")
                            );
                        reportData.Side = report.Side;
                        reportData.ChasePrice = report.GetItemData("ChasePrice");

                        string productName = "";
                        // A failure looking up the symbol name is logged and ignored, and
                        // ProductName is overwritten only with a non-empty name.
                        try
                        {
                            productName = TCoreAPI.Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (productName != "")
                        {
                            reportData.ProductName = productName;
                        }
                        // For symbols starting with "TC.S", the product code and the space after
                        // it are removed from ProductName. For example, ProductName "ABC Widget"
                        // with Product "ABC" becomes "Widget".
                        if (reportData.Symbol.StartsWith("TC.S"))
                        {
                            reportData.ProductName = reportData.ProductName.Replace(reportData.Product + " ", "");
                        }

                        // Caching the new row here is what sends a later report with the same
                        // ReportID down the in-place update path.
                        Common.dict_reportData[report.ReportID] = reportData;

                        if (report.ExecType == 13)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "dict_reportData add ReportID=" + report.ReportID);
                        }
                    }//end.else
                }


                // The delegates below run later on the UI thread and hold the same reportData
                // object. Any in-place update made by a later report before a delegate runs is
                // therefore what that delegate sees.
                if (useDispatcher)
                {
                    //在查歷史資料 or 處理實時回報
                    if (reportData.ExecType < 0)
                    {
                        //delete
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                        {
                            // A negative ExecType is handled as a removal: each view is refiltered
                            // with the row, and Common.list_all_report is left unchanged on this
                            // path.
                            try
                            {
                                foreach (Order.UserControl2 i in Common.list_uc2)
                                {
                                    i.SetFilter(null, true, reportData, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else
                    {
                        //insert
                        if (!isAdded)
                        {
                            // Only a row new to the cache is inserted. It goes in at index 0 so
                            // the newest rows come first and is then offered to every view through
                            // SetFilter; an updated row is not inserted again.
                            this.Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                            {
                                try
                                {
                                    if (reportType == 0)
                                    {
                                        Common.list_all_report.Insert(0, reportData);
                                        foreach (Order.UserControl2 i in Common.list_uc2)
                                        {
                                            i.SetFilter(null, true, reportData, false);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                    }
                }
                else
                {
                    //在查本地資料
                    if (reportData.ExecType < 0)
                    {
                        //delete
                        try
                        {
                            // Without the dispatcher, the shared list is changed directly on the
                            // calling thread and this step refilters no view. A negative ExecType
                            // removes the row if the list holds it.
                            if (Common.list_all_report.Contains(reportData))
                            {
                                Common.list_all_report.Remove(reportData);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        //insert
                        if (reportType == 0)
                        {
                            // Rows handled this way are appended at the end, unlike the dispatcher
                            // path, which inserts at index 0. A ReportID that was already cached
                            // is only logged.
                            if (!isAdded)
                            {
                                Common.list_all_report.Add(reportData);
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "isAdded=true ReportID=" + report.ReportID + " reportType=" + reportType);
                            }
                        }
                        else if (reportType == 1)
                        {
                            //讀活動單歷史
                            if (isAdded)
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "isAdded=true ReportID=" + report.ReportID + " reportType=" + reportType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges an already-built ReportData into the same caches and views as SendMessageToUC2
        /// and takes its display fields as given, with no date, price or strategy formatting. All
        /// work runs on the calling thread, with no dispatcher. A null report is ignored, and
        /// exceptions are logged through TCoreAPI.Logger.Exception.
        /// </summary>
        private void SendMessageToUC2_New(ReportData report)
        {
            try
            {
                if (report == null)
                {
                    return;
                }

                Common.dict_reportID_symbol[report.ReportID] = report.Symbol;

                // Uses the same per-side, per-account working-quantity bookkeeping as
                // SendMessageToUC2, keyed by "BrokerID-Account" and then by ReportID.
                Dictionary<string, int> dict_workQty = null;
                if (report.Side == Define.SIDE.Buy)
                {
                    //買進
                    if (!Common.dict_acc_reportID_workBuyQty.ContainsKey(report.BrokerID + "-" + report.Account))
                    {
                        dict_workQty = new Dictionary<string, int>();
                        Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                    else
                    {
                        dict_workQty = Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account];
                    }
                }
                else if (report.Side == Define.SIDE.Sell)
                {
                    //賣出
                    if (!Common.dict_acc_reportID_workSellQty.ContainsKey(report.BrokerID + "-" + report.Account))
                    {
                        dict_workQty = new Dictionary<string, int>();
                        Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                    else
                    {
                        dict_workQty = Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account];
                    }
                }

                // As above, this runs only for a side other than Buy or Sell, and the resulting
                // map is not stored anywhere.
                if (dict_workQty == null)
                {
                    dict_workQty = new Dictionary<string, int>();

                    if (report.Side == Define.SIDE.Buy)
                    {
                        //買進
                        Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                    else if (report.Side == Define.SIDE.Sell)
                    {
                        //賣出
                        Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account] = dict_workQty;
                    }
                }

                //20221004 For TradeLibAPP交易台 報價停泊其他欄位無法更新-原因是report.LeavesQty一直是0
                if (report.LeavesQty > 0)
                {
                    // A positive LeavesQty stores the remaining quantity, and anything else drops
                    // the ReportID from the account's map.
                    dict_workQty[report.ReportID] = report.LeavesQty;
                }
                else
                {
                    if (dict_workQty.ContainsKey(report.ReportID))
                    {
                        dict_workQty.Remove(report.ReportID);
                    }
                }

                bool isAdded = false;
                ReportData reportData = null;
                // An existing ReportID keeps its cached object and sets isAdded. ExecType 12 again
                // changes only the error code and text.
                if (report.ReportID != null && Common.dict_reportData.ContainsKey(report.ReportID))
                {
                    Func.SystemLogger(LogStatus.Debug, this, "dict_reportData has ReportID=" + report.ReportID + " ExecType=" + report.ExecType);
                    isAdded = true;
                    reportData = Common.dict_reportData[report.ReportID];

                    if (report.ExecType == 12)
                    {
                        //改單失敗回報
                        reportData.ErrorCode = report.ErrorCode;
                        reportData.ExecTypeText = report.ExecTypeText;
                    }
                    else
                    {
                        // Category signatures are built before and after and compared exactly as
                        // in SendMessageToUC2, to decide whether views are refiltered or start the
                        // active-park timer.
                        string execType_before = "";
                        if (list_execType9.Contains(reportData.ExecType)) { execType_before += "9,"; }
                        if (list_execType8.Contains(reportData.ExecType)) { execType_before += "8,"; }
                        if (list_execType7.Contains(reportData.ExecType)) { execType_before += "7,"; }
                        if (!list_canNotCancel.Contains(reportData.ExecType)) { execType_before += "6,"; }
                        if (list_execType4.Contains(reportData.ExecType)) { execType_before += "4,"; }
                        if (list_execType3.Contains(reportData.ExecType)) { execType_before += "3,"; }
                        if (list_execType2.Contains(reportData.ExecType)) { execType_before += "2,"; }
                        if (list_execType1.Contains(reportData.ExecType)) { execType_before += "1,"; }

                        string execType_after = "";
                        if (list_execType9.Contains(report.ExecType)) { execType_after += "9,"; }
                        if (list_execType8.Contains(report.ExecType)) { execType_after += "8,"; }
                        if (list_execType7.Contains(report.ExecType)) { execType_after += "7,"; }
                        if (!list_canNotCancel.Contains(report.ExecType)) { execType_after += "6,"; }
                        if (list_execType4.Contains(report.ExecType)) { execType_after += "4,"; }
                        if (list_execType3.Contains(report.ExecType)) { execType_after += "3,"; }
                        if (list_execType2.Contains(report.ExecType)) { execType_after += "2,"; }
                        if (list_execType1.Contains(report.ExecType)) { execType_after += "1,"; }

                        //判斷工作量是否變動
                        bool isExecTypeChange = false;
                        if (execType_before != execType_after)
                        {
                            isExecTypeChange = true;
                        }

                        // The existing row is refreshed field by field from the incoming object.
                        // Only CumQty is clamped to 0, and Product is copied without the
                        // spread-type check used in SendMessageToUC2.
                        reportData.Product = report.Product;
                        reportData.PositionEffect = report.PositionEffect;
                        reportData.ExecType = report.ExecType;
                        reportData.Date = report.Date;
                        reportData.Time = report.Time;
                        reportData.Account = report.Account;
                        reportData.ReportID = report.ReportID;
                        reportData.Status = report.Status;
                        reportData.OrderQty = report.OrderQty;
                        reportData.OriginalQty = report.OriginalQty;
                        reportData.SendQty = report.SendQty;
                        reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                        reportData.StopPrice = report.StopPrice;
                        reportData.OrderPrice = report.OrderPrice;
                        reportData.AvgPrice = report.AvgPrice;
                        reportData.C13 = report.C13;
                        reportData.ErrorCode = report.ErrorCode;
                        reportData.ExecTypeText = report.ExecTypeText;
                        reportData.Trader = report.Trader;
                        reportData.OrderType = report.OrderType;
                        reportData.TimeInForce = report.TimeInForce;
                        reportData.OrderID = report.OrderID;
                        reportData.COND = report.COND;
                        reportData.ItsOdSeq = report.ItsOdSeq;
                        reportData.LeavesQty = report.LeavesQty;
                        reportData.StrikePrice = report.StrikePrice;
                        reportData.CallPut = report.CallPut;
                        reportData.Symbol = report.Symbol;
                        reportData.Group = report.Group;
                        reportData.TouchCondition = report.TouchCondition;
                        reportData.SlicedType = report.SlicedType;
                        reportData.Strategy = report.Strategy;
                        reportData.UserKey1 = report.UserKey1;
                        reportData.UserKey3 = report.UserKey3;
                        reportData.DayTrade = report.DayTrade;
                        reportData.TradeSymbol = report.TradeSymbol;
                        reportData.ChasePrice = report.ChasePrice;

                        if (isExecTypeChange)
                        {
                            foreach (Order.UserControl2 uc2 in Common.list_uc2)
                            {
                                //20220427 For 活動單使用 TimerTrigger (因為TradeLibAPP確認報價停泊收單失敗後, 不一定有收到活動單的改功回報 (可能會因為ECS更新, 重置了shm))
                                if (!string.IsNullOrEmpty(uc2.listType) && uc2.listType != "0")
                                {
                                    uc2.SetFilter(null, true, reportData, false);
                                }
                                else
                                {
                                    uc2.StartActiveParkRefreshTimer(500);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(LogStatus.Debug, this, "dict_reportData do not have ReportID=" + report.ReportID + " ExecType=" + report.ExecType);
                    // A new ReportID caches the incoming object itself, so later changes the
                    // caller makes to that object also appear in the cached row.
                    reportData = report;
                    Common.dict_reportData[report.ReportID] = reportData;
                }

                // A negative ExecType refilters every view with the row and leaves
                // Common.list_all_report unchanged. Otherwise a new row is inserted at index 0 and
                // offered to every view, and an updated row is not inserted again.
                if (reportData.ExecType < 0)
                {
                    //delete
                    foreach (Order.UserControl2 i in Common.list_uc2)
                    {
                        i.SetFilter(null, true, reportData, false);
                    }
                }
                else
                {
                    //insert
                    if (!isAdded)
                    {
                        Common.list_all_report.Insert(0, reportData);
                        foreach (Order.UserControl2 i in Common.list_uc2)
                        {
                            i.SetFilter(null, true, reportData, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
    }
}
