/*
 * Turns a raw TCore execution report into the service's ExecutionReport domain object. It keeps
 * one ExecutionReport per ReportID in _executionReport_all_temp, so each later report with the
 * same ID overwrites that object in place. Display names for the account are read from
 * _accountsName and _accountsShowName while holding the reader side of _AccountLock. Packed HHMMSS
 * times, and an optional YYYYMMDD date, are treated as UTC and turned into local-time strings. The
 * method also fills in display strings for prices, a stop price taken from the touch-condition
 * text, the open/close side and the product name; any exception is logged and the caller receives
 * null.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;

using TCoreAPI;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Interfaces;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region Property
        /// <summary>
        /// Returns the cached report for tcoreReport.ReportID after refreshing it from tcoreReport,
        /// or null if any step throws.
        /// </summary>
        protected ExecutionReport FetchExecutionReport(TCTradeWrapperAPILib.RPTExecutionReport tcoreReport)
        {
            ExecutionReport rpt = null;
            try
            {
                // A repeated ReportID reuses the same object, so fields that are only set on a
                // successful parse below keep their earlier value when this report omits them.
                // Examples are SendQty, TransactDateTime, IsBondType, iTouchCondition and
                // iTouchField.
                if (!_executionReport_all_temp.TryGetValue(tcoreReport.ReportID, out rpt))
                {
                    rpt = new ExecutionReport();
                    rpt.ReportID = tcoreReport.ReportID;
                    _executionReport_all_temp[tcoreReport.ReportID] = rpt;
                }

                rpt.Account = tcoreReport.Account;
                rpt.BrokerID = tcoreReport.BrokerID;

                // The lookup key is BrokerID and Account joined by a hyphen; for example, broker
                // "B1" and account "123" give "B1-123".
                string key = string.Format("{0}-{1}", rpt.BrokerID, rpt.Account);
                // A timeout of -1 waits indefinitely for the reader lock, so this call blocks
                // while a writer holds _AccountLock.
                _AccountLock.AcquireReaderLock(-1);
                rpt.AccountName = _accountsName.ContainsKey(key) ? _accountsName[key] : string.Empty;
                // When a name is missing, AccountName falls back to an empty string and
                // ShowAccount falls back to the raw account number.
                rpt.ShowAccount = _accountsShowName.ContainsKey(key) ? _accountsShowName[key] : rpt.Account;
                _AccountLock.ReleaseReaderLock();
                rpt.Exchange = tcoreReport.Exchange;
                rpt.Key = tcoreReport.ReportID;
                rpt.UserKey1 = tcoreReport.UserKey1;
                rpt.OrderID = tcoreReport.OrderID;

                string orderDate = "";
                string orderTime = "";
                string orderTriggered = "";
                string orderFilled = "";
                string strOrderTime = tcoreReport.GetItemData("OrderTime");
                string strFilledTime = tcoreReport.GetItemData("FilledTime");
                Int32 iOrderTime = 0;
                Int32 iFilledTime = 0;
                // An empty or non-numeric OrderTime or FilledTime becomes -1, and that value skips
                // its formatting in both date branches below.
                if (!Int32.TryParse(strOrderTime, out iOrderTime))
                {
                    iOrderTime = -1;
                }
                if (!Int32.TryParse(strFilledTime, out iFilledTime))
                {
                    iFilledTime = -1;
                }
                // A TransactDate of 0 means no date was supplied. The time alone is treated as a
                // UTC time of the current local day, and orderDate is taken from the converted
                // value.
                if (tcoreReport.TransactDate == 0)
                {
                    try
                    {
                        orderDate = "-";
                        // Splits the packed HHMMSS integer into fields; for example, 93005 gives
                        // 93005/10000%100 = 9, 93005/100%100 = 30 and 93005%100 = 5, which formats
                        // as "09:30:05".
                        orderTime = string.Format("{0:00}:{1:00}:{2:00}",
                        tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);
                        // Parsing a time-only string attaches today's date, and SpecifyKind marks
                        // the result as UTC so that ToLocalTime shifts it by the machine's offset.
                        // At UTC+8, "20:00:00" becomes "04:00:00", and orderDate becomes the
                        // following day.
                        DateTime tdt = DateTime.SpecifyKind(DateTime.Parse(orderTime), DateTimeKind.Utc);
                        DateTime ltdt = tdt.ToLocalTime();
                        orderTime = ltdt.ToString("HH:mm:ss");
                        orderDate = ltdt.ToString("yyyy'/'MM'/'dd");

                        if (iOrderTime >= 0)
                        {
                            // The triggered and filled times go through the same UTC-to-local
                            // conversion, but only their time part is kept.
                            orderTriggered = string.Format("{0:00}:{1:00}:{2:00}",
                             iOrderTime / 10000 % 100, iOrderTime / 100 % 100, iOrderTime % 100);
                            tdt = DateTime.SpecifyKind(DateTime.Parse(orderTriggered), DateTimeKind.Utc);
                            ltdt = tdt.ToLocalTime();
                            orderTriggered = ltdt.ToString("HH:mm:ss");
                        }

                        if (iFilledTime >= 0)
                        {
                            orderFilled = string.Format("{0:00}:{1:00}:{2:00}",
                             iFilledTime / 10000 % 100, iFilledTime / 100 % 100, iFilledTime % 100);
                            tdt = DateTime.SpecifyKind(DateTime.Parse(orderFilled), DateTimeKind.Utc);
                            ltdt = tdt.ToLocalTime();
                            orderFilled = ltdt.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                        // An out-of-range field such as hour 25 makes DateTime.Parse throw. Only
                        // orderTime is then cleared, so orderDate can remain "-" and the triggered
                        // and filled strings keep whatever they already held.
                        orderTime = "";
                    }
                }
                else
                {
                    // TransactDate arrives as an integer in YYYYMMDD form and is turned into its
                    // decimal digits here.
                    orderDate = tcoreReport.TransactDate.ToString();
                    try
                    {
                        if (orderDate.Length >= 8)
                        {
                            // Eight or more digits become "YYYY/MM/DD", always ten characters
                            // long. A shorter value keeps its raw digits.
                            orderDate = orderDate.Substring(0, 4) + "/" + orderDate.Substring(4, 2) + "/" + orderDate.Substring(6, 2);
                        }
                        // In this branch the times are first formatted as UTC strings, and they
                        // are converted to local time only when a full date is available.
                        orderTime = string.Format("{0:00}:{1:00}:{2:00}",
                        tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);

                        if (iOrderTime >= 0)
                        {
                            orderTriggered = string.Format("{0:00}:{1:00}:{2:00}",
                             iOrderTime / 10000 % 100, iOrderTime / 100 % 100, iOrderTime % 100);

                        }

                        if (iFilledTime >= 0)
                        {
                            orderFilled = string.Format("{0:00}:{1:00}:{2:00}",
                             iFilledTime / 10000 % 100, iFilledTime / 100 % 100, iFilledTime % 100);

                        }

                        // The length is 10 exactly when the raw date had at least eight digits.
                        // Shorter dates skip the conversion, so the times stay as received.
                        if (orderDate.Length == 10)
                        {
                            // Parsing date and time together lets the conversion roll the date
                            // forward or back when the local offset crosses midnight.
                            DateTime tdt = DateTime.SpecifyKind(DateTime.Parse(orderDate + " " + orderTime), DateTimeKind.Utc);
                            DateTime ltdt = tdt.ToLocalTime();
                            orderDate = ltdt.ToString("yyyy'/'MM'/'dd");
                            orderTime = ltdt.ToString("HH:mm:ss");

                            if (orderTriggered != "")
                            {
                                // Only the converted time part of the triggered and filled values
                                // is kept; the date parsed with it is discarded.
                                tdt = DateTime.SpecifyKind(DateTime.Parse(orderDate + " " + orderTriggered), DateTimeKind.Utc);
                                ltdt = tdt.ToLocalTime();
                                orderTriggered = ltdt.ToString("HH:mm:ss");
                            }

                            if (orderFilled != "")
                            {
                                tdt = DateTime.SpecifyKind(DateTime.Parse(orderDate + " " + orderFilled), DateTimeKind.Utc);
                                ltdt = tdt.ToLocalTime();
                                orderFilled = ltdt.ToString("HH:mm:ss");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A malformed date or time clears only orderTime; orderDate keeps its
                        // formatted or raw value.
                        orderTime = "";
                    }
                }


                DateTime tempDateTime;
                try
                {
                    rpt.TransactDate = orderDate;
                    rpt.TransactTime = orderTime;
                    rpt.OrderTime = orderTriggered;
                    rpt.FilledTime = orderFilled;

                    // TransactDateTime is assigned only when the combined string parses. With a
                    // "-" date or an empty time, it keeps its earlier or default value.
                    if (DateTime.TryParse(orderDate + " " + orderTime, out tempDateTime))
                    {
                        rpt.TransactDateTime = tempDateTime;
                    }
                }
                catch (Exception)
                {

                }
            

                rpt.Price = tcoreReport.Price;
                // Prices arrive as integers, and TCoreAPI.Util turns them into display strings
                // using the rules of their symbol.
                rpt.PriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, rpt.Price);
                rpt.StrikePrice = tcoreReport.StrikePrice;
                rpt.StrikePriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, rpt.StrikePrice);
                rpt.Symbol = tcoreReport.Symbol;
                rpt.TradeSymbol = tcoreReport.GetItemData("Instrument");

                rpt.SymbolType = GetSymbolType(tcoreReport.SecurityType);

                rpt.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);

                // The raw order type is cast straight to the OrderType enum, so a value outside
                // the enum is kept as its number.
                rpt.OrderType = (OrderType)tcoreReport.OrderType;
                rpt.OrderTypeString = TCoreAPI.Util.GetOrderTypeText(tcoreReport.OrderType);

                int iSendQty = 0;
                // SendQty is updated only when the item data parses as an integer.
                if (int.TryParse(tcoreReport.GetItemData("SendQty"), out iSendQty))
                {
                    rpt.SendQty = iSendQty;//送出去的數量
                }

                rpt.OrderQty = tcoreReport.OrderQty;
                // When OrderQty is zero or negative and ExecType is 3, the cumulative filled
                // quantity is used as the order quantity.
                if (rpt.OrderQty <= 0 && tcoreReport.ExecType == 3)
                {
                    rpt.OrderQty = tcoreReport.CumQty;
                }

                rpt.LeavesQty = tcoreReport.LeavesQty;
                rpt.CumQty = tcoreReport.CumQty;
                rpt.LeavesQty = tcoreReport.LeavesQty;
                rpt.OriginalQty = tcoreReport.OriginalQty;
                int iDisplay = -1;
                rpt.AvgPrice = tcoreReport.AvgPrice;
                rpt.AvgPriceString = TCoreConvertToDisplay(rpt.Symbol, tcoreReport.AvgPrice, -2);


                rpt.StopPrice = tcoreReport.StopPrice;
                rpt.StopPriceString = TCoreAPI.Util.ConvertToDisplay(rpt.Symbol, rpt.StopPrice);
                string strCondition = tcoreReport.GetItemData("ConditionString");
                rpt.TouchCondition = strCondition;
                // The condition string is consulted only when no numeric stop price arrived.
                // Otherwise StopPriceString keeps the formatted value from the line above.
                if (rpt.StopPrice == 0 || rpt.StopPrice == long.MinValue) //修正 MinValue 時仍然會去解析...
                {
                    if (!string.IsNullOrEmpty(strCondition))
                    {
                        string strTouchField = tcoreReport.GetItemData("TouchField");
                        int iTouchField = 0;
                        int.TryParse(strTouchField, out iTouchField);
                        // For the listed TouchField values, the condition text itself is shown as
                        // the stop price. Every other TouchField value re-renders a display string
                        // from the parsed number.
                        if (iTouchField == 5 || iTouchField == 6 || iTouchField == 8 || iTouchField == 9  || iTouchField == 10 || iTouchField == 11 || iTouchField == 12 || iTouchField == 13)//成交價格轉為 condition string
                        {
                            rpt.StopPriceString = strCondition;

                            // The condition is split on single spaces and its third token is read
                            // as a number. For example, "A >= 101.5" gives tokens[2] = "101.5",
                            // and StopPrice = 101.5 × 10^10 = 1015000000000.
                            string[] tokens = strCondition.Split(' ');
                            decimal decValue;
                            if (tokens.Length >= 3 && Decimal.TryParse(tokens[2], out decValue))
                            {
                                try
                                {
                                    // The range check keeps the cast to long inside range. A
                                    // decimal product too large to represent throws
                                    // OverflowException instead, and the empty catch absorbs it,
                                    // leaving StopPrice unchanged.
                                    if (decValue * 10000000000 <= long.MaxValue && decValue * 10000000000 >= long.MinValue)
                                    {
                                        rpt.StopPrice = (long)(decValue * 10000000000);
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }

                            // An empty first token means the condition string began with a space.
                            // For TouchField 12 or 13, the matching prefix is then prepended to
                            // TouchCondition.
                            if (iTouchField == 12 || iTouchField == 13) //Vega IV without condition sign
                            {
                                if (string.IsNullOrEmpty(tokens[0]))
                                {
                                    switch (iTouchField)
                                    {
                                        case 12:
                                            rpt.TouchCondition = "BidVegaIV" + rpt.TouchCondition;
                                            break;
                                        case 13:
                                            rpt.TouchCondition = "AskVegaIV" + rpt.TouchCondition;
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Here StopPriceString is rebuilt from the parsed value. If the third
                            // token is missing or not numeric, StopPriceString keeps the formatted
                            // zero or MinValue stop price from above.
                            string[] tokens = strCondition.Split(' ');
                            decimal decValue;
                            if (tokens.Length >= 3 && Decimal.TryParse(tokens[2], out decValue))
                            {
                                try
                                {
                                    if (decValue * 10000000000 <= long.MaxValue && decValue * 10000000000 >= long.MinValue)
                                    {
                                        rpt.StopPrice = (long)(decValue * 10000000000);
                                        rpt.StopPriceString = TCoreAPI.Util.ConvertToDisplay(rpt.Symbol, rpt.StopPrice);
                                    }

                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }

                rpt.DisplayDigit = iDisplay > 0 ? iDisplay : 2;
                rpt.BSType = GetBSType(tcoreReport.Side);
                rpt.OrderState = GetOrderState(tcoreReport.ExecType);
                rpt.ExecType = tcoreReport.ExecType;
                // Status combines the numeric ExecType with its text, for example "6: " followed
                // by the text for 6.
                rpt.Status = rpt.ExecType.ToString() + ": " + TCoreAPI.Trade.GetExecTypeText(rpt.ExecType);
                if (rpt.ExecType == 6) //  ExecType.ExecReplaced 
                {
                    // IsBondType is refreshed only for ExecType 6. For any other ExecType the
                    // cached value stays as it was, which is false on a new object.
                    rpt.IsBondType = TCoreAPI.Util.GetBondsType(rpt.Symbol) != string.Empty ? true : false;
                }

                rpt.TimeInForce = tcoreReport.TimeInForce;
                rpt.TimeInForceString = TCoreAPI.Util.GetTimeInForceText(tcoreReport.TimeInForce);
                rpt.ErrorCode = tcoreReport.ErrorCode;
                rpt.ExecTypeText = tcoreReport.ExecTypeText;
                rpt.ExecTypeTextString = TCoreAPI.Util.ExecTypeTextToErrorMessage(tcoreReport.ExecTypeText, tcoreReport.ErrorCode);

                // PositionEffect 0 or 10 maps to Open, and 1, 2, 3 or 11 maps to Close. Any other
                // value is decided by the chain below.
                if (tcoreReport.PositionEffect == 0 || tcoreReport.PositionEffect == 10)
                {
                    rpt.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == 1 || tcoreReport.PositionEffect == 2 || tcoreReport.PositionEffect == 3 || tcoreReport.PositionEffect == 11)
                {
                    rpt.OpenClose = OpenCloseType.Close;
                }
                else
                {
                    // The futures side test runs before the 4/5/6 checks. So a future with
                    // PositionEffect 4 and side BUY becomes Open, not CloseToday.
                    if (rpt.SymbolType == SymbolType.Future && rpt.BSType.Equals(BSType.BUY))
                    {
                        rpt.OpenClose = OpenCloseType.Open;
                    }
                    else if (rpt.SymbolType == SymbolType.Future && rpt.BSType.Equals(BSType.SELL))
                    {
                        rpt.OpenClose = OpenCloseType.Close;
                    }
                    else if (tcoreReport.PositionEffect == 4)
                    {
                        rpt.OpenClose = OpenCloseType.CloseToday;
                    }
                    else if (tcoreReport.PositionEffect == 5)
                    {
                        rpt.OpenClose = OpenCloseType.CloseYesterday;
                    }
                    else if (tcoreReport.PositionEffect == 6)
                    {
                        rpt.OpenClose = OpenCloseType.CloseHistory;
                    }
                    else
                    {
                        // For an unrecognised PositionEffect, OpenClose keeps its previous or
                        // default value and the value is only logged.
                        _logManager.Error(string.Format("[{0}] TCoreOrderService Received Undeined PositionEffect: {1}", _shortID, tcoreReport.PositionEffect));
                    }
                }

                rpt.Side = tcoreReport.Side;
                rpt.PositionEffect = tcoreReport.PositionEffect;
                rpt.Synthetic = tcoreReport.GetItemData("Synthetic");
                rpt.SlicedType = tcoreReport.GetItemData("SlicedType");
                rpt.DiscloseQty = tcoreReport.GetItemData("DiscloseQty");

                string strTmpTouch = tcoreReport.GetItemData("TouchPrice");
                long tTouchPrice = 0;
                // A missing TouchPrice gives 0. An unparsable one also gives 0, because
                // long.TryParse sets its output to 0 on failure.
                if (strTmpTouch != "")
                {
                    long.TryParse(strTmpTouch, out tTouchPrice);
                }
                rpt.TouchPrice = tTouchPrice;
                rpt.TouchPriceString = TCoreAPI.Util.ConvertToDisplay(rpt.Symbol, rpt.TouchPrice);
                rpt.Group = tcoreReport.Group;

                // Symbols containing "^" get their name from the spread item data and both leg
                // symbols. A missing SpreadType is passed on as "0".
                if (tcoreReport.Symbol.Contains("^"))
                {
                    string lSpreadType = tcoreReport.GetItemData("SpreadType");
                    if (lSpreadType == "")
                    {
                        lSpreadType = "0";
                    }
                    string lSpreadTypeString = tcoreReport.GetItemData("SpreadTypeString");
                    string lProduct = "";
                    string lProductName = "";
                    TCoreAPI.Util.GetProductAndProductName(tcoreReport.Symbol, tcoreReport.SymbolA, tcoreReport.SymbolB, lSpreadType, lSpreadTypeString, ref lProduct, ref lProductName);
                    rpt.ProductName = lProductName;
                }
                else
                {
                    rpt.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                }

                // If the name lookup yields nothing, the product's show name is used as a
                // fallback.
                if (Utility.IsNullOrEmpty(rpt.ProductName))
                {
                    rpt.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                }

                rpt.GrpAccOrdType = tcoreReport.GetItemData("GrpAcctOrdType");
                rpt.GrpOrdType = tcoreReport.GetItemData("GrpOrdType");
                // The resource key is "GrpAccOrdType." followed by the group order type, with the
                // raw value as the default. For example, GrpOrdType "1" looks up "GrpAccOrdType.1"
                // and falls back to "1".
                rpt.GrpOrdTypeString = _gobalSetting.GetResource("GrpAccOrdType." + rpt.GrpOrdType, rpt.GrpOrdType).ToString();
                rpt.GroupBrokerId = tcoreReport.GetItemData("GroupBrokerId");
                rpt.GroupAccount = tcoreReport.GetItemData("GroupAccount");
                rpt.ChasePrice = tcoreReport.GetItemData("ChasePrice");
                rpt.Strategy = tcoreReport.Strategy;
                int touch_condition = 0;
                // iTouchCondition and iTouchField change only when their item data parses, so a
                // non-numeric value leaves the cached integers in place.
                if (int.TryParse(tcoreReport.GetItemData("TouchCondition"), out touch_condition))
                {
                    rpt.iTouchCondition = touch_condition;
                }
                int touch_field = 0;
                if (int.TryParse(tcoreReport.GetItemData("TouchField"), out touch_field))
                {
                    rpt.iTouchField = touch_field;
                }
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, e.ToString()));
                // On failure the caller receives null, but the object created for a new ReportID
                // remains in _executionReport_all_temp with whatever fields were set before the
                // exception.
                rpt = null;
            }

            return rpt;
        }
        #endregion
    }
}
