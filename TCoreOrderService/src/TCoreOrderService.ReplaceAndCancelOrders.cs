/*
 * Sends replace and cancel requests for existing orders through _tradeApi, turns prices and
 * amounts stored as integers scaled by 10^10 into display strings and decimals, and obtains trade
 * API and report COM objects. The replace methods fill an NOPReplaceOrder, call ReplaceOrder and
 * log the result; on a negative result they log an error and post a modal error dialog to the WPF
 * UI thread. The display converters read instrument info through TCoreAPI.Util and share the
 * caches dict_display_price, dict_display_money and dict_digit, whose keys start with the symbol
 * prefix from ConvertSymbolToProduct. CancelOrder keeps a per-report timestamp map so that
 * repeated cancels within CancelTimerWaitTime are suppressed. The object factories find an install
 * path in the registry and use a loader DLL when one is present, otherwise they create the COM
 * object directly.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Sends a price-only replace (ReplaceExecType 0) for ordData.ReportID without setting a
        /// quantity. Exceptions are logged and swallowed, so the caller gets no signal of failure.
        /// A negative API return is shown to the user in a dialog instead.
        /// </summary>
        protected void ReplacePriceOrder(OrderData ordData)
        {
            try
            {
                NOPReplaceOrder arg = new NOPReplaceOrder();
                arg.ReplaceExecType = 0;
                arg.ReportID = ordData.ReportID;
                // The stop price takes precedence over the display price, and only one of the two
                // fields is ever set. If neither string parses, no price is sent. TryParse only
                // validates the text; the raw string is what goes to Util.ConvertToTrade.
                if (!string.IsNullOrEmpty(ordData.StopPrice) && decimal.TryParse(ordData.StopPrice, out _))
                {
                    arg.StopPrice = Util.ConvertToTrade(ordData.Symbol, ordData.StopPrice);
                }
                else if (!string.IsNullOrEmpty(ordData.DisplayPrice) && decimal.TryParse(ordData.DisplayPrice, out _))
                {
                    arg.Price = Util.ConvertToTrade(ordData.Symbol, ordData.DisplayPrice);
                }
                // TimeInForce is copied only when its enum value is 1 or more. For 0 or a negative
                // value the field keeps whatever default NOPReplaceOrder has.
                int timeInForce = (int)ordData.TimeInForce;
                if (timeInForce >= 1)
                {
                    arg.TimeInForce = timeInForce;
                }
                int result = _tradeApi.ReplaceOrder(arg);
                _logManager.Debug("[ReplacePriceOrder] ReportID=" + ordData.ReportID + " OrderAction=" + ordData.OrderAction.ToString() + " OrderQty=" + ordData.OrderQty.ToString() + " ret=" + result);
                // The trade API signals failure with a negative return code.
                // Util.GetNewOrderErrorMsg turns that code into the text that is logged and shown.
                if (result < 0)
                {
                    string newOrderErrorMsg = Util.GetNewOrderErrorMsg(result);
                    Func.SystemLogger(LogStatus.ERROR, this, "[ReplacePriceOrder] error message = " + newOrderErrorMsg + " ReportID = " + arg.ReportID);
                    // BeginInvoke queues the dialog on the UI thread and returns at once, so this
                    // method does not wait while the modal dialog is open. The No button is
                    // collapsed and the OK margin cleared, which leaves a single OK button.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        DialogWindow dialogWindow = new DialogWindow(executeWindowCenter: false);
                        dialogWindow.Owner = Application.Current.MainWindow;
                        dialogWindow.txtBlock1.Text = newOrderErrorMsg;
                        dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Margin = new Thickness(0.0);
                        dialogWindow.ShowDialog();
                    });
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends a quantity-only replace (ReplaceExecType 1) with OrderQty and no price fields.
        /// TimeInForce, logging, error dialog and exception handling follow the same rules as
        /// ReplacePriceOrder.
        /// </summary>
        protected void ReplaceQtyOrder(OrderData ordData)
        {
            try
            {
                NOPReplaceOrder nOPReplaceOrder = new NOPReplaceOrder();
                nOPReplaceOrder.ReplaceExecType = 1;
                nOPReplaceOrder.ReportID = ordData.ReportID;
                nOPReplaceOrder.OrderQty = ordData.OrderQty;
                int timeInForce = (int)ordData.TimeInForce;
                if (timeInForce >= 1)
                {
                    nOPReplaceOrder.TimeInForce = timeInForce;
                }
                int result = _tradeApi.ReplaceOrder(nOPReplaceOrder);
                _logManager.Debug("[ReplaceQtyOrder] ReportID=" + ordData.ReportID + " OrderAction=" + ordData.OrderAction.ToString() + " OrderQty=" + ordData.OrderQty.ToString() + " ret=" + result);
                if (result < 0)
                {
                    string newOrderErrorMsg = Util.GetNewOrderErrorMsg(result);
                    Func.SystemLogger(LogStatus.ERROR, this, "[ReplaceQtyOrder] error message = " + newOrderErrorMsg +" ReportID = "+nOPReplaceOrder.ReportID);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        DialogWindow dialogWindow = new DialogWindow(executeWindowCenter: false);
                        dialogWindow.Owner = Application.Current.MainWindow;
                        dialogWindow.txtBlock1.Text = newOrderErrorMsg;
                        dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Margin = new Thickness(0.0);
                        dialogWindow.ShowDialog();
                    });
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends a combined replace (ReplaceExecType 2) with OrderQty plus either the stop price or
        /// the display price, using the same precedence as ReplacePriceOrder. Unlike the two
        /// single-field methods, it never sets TimeInForce.
        /// </summary>
        protected void ReplacePriceAndQtyOrder(OrderData ordData)
        {
            try
            {
                NOPReplaceOrder nOPReplaceOrder = new NOPReplaceOrder();
                nOPReplaceOrder.ReplaceExecType = 2;
                nOPReplaceOrder.ReportID = ordData.ReportID;
                nOPReplaceOrder.OrderQty = ordData.OrderQty;
                // As in ReplacePriceOrder, a parsable stop price suppresses the display price, and
                // when neither parses only the quantity changes.
                if (!string.IsNullOrEmpty(ordData.StopPrice) && decimal.TryParse(ordData.StopPrice, out _))
                {
                    nOPReplaceOrder.StopPrice = Util.ConvertToTrade(ordData.Symbol, ordData.StopPrice);
                }
                else if (!string.IsNullOrEmpty(ordData.DisplayPrice) && decimal.TryParse(ordData.DisplayPrice, out _))
                {
                    nOPReplaceOrder.Price = Util.ConvertToTrade(ordData.Symbol, ordData.DisplayPrice);
                }
                int result = _tradeApi.ReplaceOrder(nOPReplaceOrder);
                _logManager.Debug("[ReplacePriceAndQtyOrder] ReportID=" + ordData.ReportID + " OrderAction=" + ordData.OrderAction.ToString() + " OrderQty=" + ordData.OrderQty.ToString() + " ret=" + result);
                if (result < 0)
                {
                    string newOrderErrorMsg = Util.GetNewOrderErrorMsg(result);
                    Func.SystemLogger(LogStatus.ERROR, this, "[ReplacePriceAndQtyOrder] error message = " + newOrderErrorMsg + " ReportID = " + nOPReplaceOrder.ReportID);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        DialogWindow dialogWindow = new DialogWindow(executeWindowCenter: false);
                        dialogWindow.Owner = Application.Current.MainWindow;
                        dialogWindow.txtBlock1.Text = newOrderErrorMsg;
                        dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Margin = new Thickness(0.0);
                        dialogWindow.ShowDialog();
                    });
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Formats a long scaled by 10^10 as text. The value long.MinValue is shown as "-". With
        /// ShortDollarGreeks equal to "1", large magnitudes get a unit suffix; otherwise the full
        /// number is shown with group separators. Decimal places come from the margin setting. If
        /// an exception occurs, the method returns an empty string, because result starts empty.
        /// </summary>
        public string ConvertToDollarGreeksString(long val)
        {
            string result = string.Empty;
            try
            {
                if (val != long.MinValue)
                {
                    if(ShortDollarGreeks == "1")
                    {
                        // Example: val = 12,345,000,000,000,000 gives aa = 1,234,500. That is
                        // below 100,000,000 but at least 100,000, so the next branch applies.
                        decimal aa = (decimal)val / (decimal)10000000000;
                        if (Math.Abs(aa) >= 100000000m)
                        {
                            // Example: aa = 250,000,000 gives 2.5 here, so the result is "2.5"
                            // followed by DisplayUnitString_100000000.
                            decimal aaa = Math.Round(aa / 100000000m, 2);
                            result = $"{aaa.ToString()} {DisplayUnitString_100000000}";
                        }
                        else if (Math.Abs(aa) >= 100000m)
                        {
                            // This branch is chosen at 100,000 or more but divides by 10,000.
                            // Example: aa = 1,234,500 gives 123.45, rounded to 0 places as 123, so
                            // the result is "123" followed by DisplayUnitString_10000.
                            decimal aaa = Math.Round(aa / 10000, 0);
                            result = $"{aaa.ToString()} {DisplayUnitString_10000}";
                        }
                        else
                        {
                            // Below 100,000 no unit is added. F formats have no group separators:
                            // 12345.678 becomes "12346" in integer mode or "12345.68" otherwise.
                            if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                            {
                                result = $"{aa.ToString("F0")}";
                            }
                            else
                            {
                                result = $"{aa.ToString("F2")}";
                            }

                        }
                    }
                    else
                    {
                        // The full mode uses N formats, which add group separators from the
                        // current culture. Example: 1,234,500 becomes "1,234,500" in integer mode
                        // or "1,234,500.00" otherwise.
                        decimal aa = (decimal)val / (decimal)10000000000;
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                        {
                            result = $"{aa.ToString("N0")}";
                        }
                        else
                        {
                            result = $"{aa.ToString("N2")}";
                        }
                    }
                    
                }
                else
                {
                    result = "-";
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return result;
        }

        /// <summary>
        /// Decimal overload that treats val as already unscaled, so it applies no division by
        /// 10^10. The thresholds and formats are the same as the long overload. The long.MinValue
        /// check compares against the converted decimal. On an exception it returns "".
        /// </summary>
        public string ConvertToDollarGreeksString(decimal val)
        {
            try
            {
                if (val != long.MinValue)
                {
                    if (ShortDollarGreeks == "1")
                    {
                        if (Math.Abs(val) >= 100000000m)
                        {
                            decimal aaa = Math.Round(val / 100000000m, 2);
                            return $"{aaa.ToString()} {DisplayUnitString_100000000}";
                        }
                        else if (Math.Abs(val) >= 100000m)
                        {
                            // Example: val = 500,000 gives 50 here, so the result is "50" followed
                            // by DisplayUnitString_10000.
                            decimal aaa = Math.Round(val / 10000, 0);
                            return $"{aaa.ToString()} {DisplayUnitString_10000}";
                        }
                        else
                        {
                            if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                            {
                                return $"{val.ToString("F0")}";
                            }
                            else
                            {
                                return $"{val.ToString("F2")}";
                            }
                        }
                    }
                    else
                    {
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                        {
                            return $"{val.ToString("N0")}";
                        }
                        else
                        {
                            return $"{val.ToString("N2")}";
                        }
                    }

                }
                else
                {
                    return "-";
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return "";

        }

        /// <summary>
        /// String overload that parses val as a scaled long. Null or empty input gives "-". Text
        /// that is not a long, or equals long.MinValue, skips every branch and returns "".
        /// Otherwise the output matches the long overload.
        /// </summary>
        public string ConvertToDollarGreeksString(string val)
        {
            try
            {
                if (string.IsNullOrEmpty(val))
                {
                    return "-";
                }
                if(long.TryParse(val,out long valValue))
                {
                    if (valValue != long.MinValue)
                    {
                        if (ShortDollarGreeks == "1")
                        {
                            // The scaled long is divided by 10^10 here, so "12345000000000000"
                            // produces the same output as the long 12,345,000,000,000,000.
                            decimal aa = (decimal)valValue / (decimal)10000000000;
                            if (Math.Abs(aa) >= 100000000m)
                            {
                                decimal aaa = Math.Round(aa / 100000000m, 2);
                                return $"{aaa.ToString()} {DisplayUnitString_100000000}";
                            }
                            else if (Math.Abs(aa) >= 100000m)
                            {
                                decimal aaa = Math.Round(aa / 10000, 0);
                                return $"{aaa.ToString()} {DisplayUnitString_10000}";
                            }
                            else
                            {
                                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                                {
                                    return $"{aa.ToString("F0")}";
                                }
                                else
                                {
                                    return $"{aa.ToString("F2")}";
                                }
                            }
                        }
                        else
                        {
                            decimal aa = (decimal)valValue / (decimal)10000000000;
                            if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                            {
                                return $"{aa.ToString("N0")}";
                            }
                            else
                            {
                                return $"{aa.ToString("N2")}";
                            }
                        }

                    }
                }                
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return "";

        }

        /// <summary>
        /// Scales price back up by 10^10 and truncates it toward zero to a long, then formats it
        /// with the long overload. Example: 12.3456 becomes 123,456,000,000. A price outside the
        /// long range after scaling throws OverflowException, which is caught and gives "". The
        /// default digit of -3 selects money formatting.
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, decimal price, int digit = -3)
        {
            try
            {
                
                return price != long.MinValue ? TCoreConvertToDisplay(symbolkey, (long)(price * (decimal)10000000000), digit) : "-";
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            return "";

        }

        /// <summary>
        /// Returns "" when symbolkey or val is empty or val is not a whole number, unlike the long
        /// overload, which shows "-" for a missing symbol. Valid text is parsed again and passed to
        /// the long overload with digit unchanged.
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, string val, int digit)
        {
            var result = "";
            if (string.IsNullOrEmpty(symbolkey))
            {
                return result;
            }
            if (string.IsNullOrEmpty(val))
            {
                return result;
            }

            var valInt = 0L;
            if (Int64.TryParse(val, out valInt))
            {
                return TCoreConvertToDisplay(symbolkey, Int64.Parse(val), digit);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Formats a 10^10-scaled long for display. digit values -1 and -2 are derived from the
        /// instrument tick size, and -3 selects money formatting with 0 or 2 places. Any other
        /// value is used as the number of decimal places. Results are cached per symbol prefix, raw
        /// value and resolved digit, so repeated calls skip the instrument lookups. A missing
        /// symbol, long.MinValue or any failure gives "-".
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, long lng, int digit = -3)
        {
            string result;
            try
            {
                // digit is overwritten below, so the caller's original code is kept here. The TW
                // trimming later needs to know whether -2 was requested.
                int digitReserve = digit;
                if (string.IsNullOrEmpty(symbolkey))
                {
                    result = "-";
                    return result;
                }
                else if (lng == long.MinValue)
                {
                    result = "-";
                    return result;
                }
                else
                {
                    bool isMI = false;
                    if (digit == -1 || digit == -2)//-1為最小升降,-2為最小升降再加均價顯示位數(均價用)
                    {
                        // The instrument info read with key "2" is passed to GetTickSizeDigit as
                        // the tick-size text, whose decimal places set the precision.
                        var getItemData = TCoreAPI.Util.GetSingleInstrumentInfo("2", symbolkey);
                        var TickSizeDigit = GetTickSizeDigit(symbolkey, getItemData);
                        if (digit == -1)
                        {
                            digit = TickSizeDigit;
                        }
                        if (digit == -2)
                        {
                            // Example: a tick size of "0.05" gives 2 places. With
                            // AvgPriceShowDigitLength at 2, the average price shows 4 places.
                            digit = TickSizeDigit + _gobalSetting.AvgPriceShowDigitLength;
                        }
                    }
                    else if (digit == -3) //-3為保證金小數位數顯示
                    {
                        isMI = true;
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.INTEGER)
                        {
                            digit = 0;
                        }
                        else
                        {
                            digit = 2;
                        }
                    }
                    string buffDisplay = "";
                    // Example: symbol "A.B.C.D.E", lng 123456000000 and resolved digit 2 give the
                    // key "A.B.C.D,123456000000,2". Money and price results use separate caches,
                    // so the same key can hold different strings in each.
                    var symbolProduct = this.ConvertSymbolToProduct(symbolkey);
                    var cacheKey = symbolProduct + "," + lng.ToString() + "," + digit.ToString();
                    if (isMI)
                    {
                        if (dict_display_money.TryGetValue(cacheKey, out buffDisplay))
                        {
                            result = buffDisplay;
                            return result;
                        }
                    }
                    else if (dict_display_price.TryGetValue(cacheKey, out buffDisplay))
                    {
                        result = buffDisplay;
                        return result;
                    }
                    try
                    {
                        if (!isMI)
                        {
                            // When either the quote multiplier or the quote denominator parses to
                            // more than 1, formatting is handed to TCoreAPI.Util.ConvertToDisplay
                            // and the resolved digit is not used. Missing or unparsable text
                            // leaves the value at 0, which does not trigger this path.
                            bool needDoubleCalc = false;
                            var quoteMultiplier_text = TCoreAPI.Util.GetSingleInstrumentInfo(QuoteMultiplier, symbolkey);
                            var quoteDenominator_text = TCoreAPI.Util.GetSingleInstrumentInfo(QuoteDenominator, symbolkey);

                            if (quoteMultiplier_text != null)
                            {
                                decimal quoteMultiplier = 0;
                                decimal.TryParse(quoteMultiplier_text, out quoteMultiplier);
                                if (quoteMultiplier > 1m)
                                {
                                    needDoubleCalc = true;
                                }
                            }

                            if (quoteDenominator_text != null)
                            {
                                decimal quoteDenominator = 0;
                                decimal.TryParse(quoteDenominator_text, out quoteDenominator);
                                if (quoteDenominator > 1m)
                                {
                                    needDoubleCalc = true;
                                }
                            }

                            if (needDoubleCalc)
                            {
                                buffDisplay = TCoreAPI.Util.ConvertToDisplay(symbolkey, lng);
                                dict_display_price[cacheKey] = buffDisplay;
                            }
                            else
                            {
                                // Example: lng 123456000000 with digit 2 gives 12.3456, formatted
                                // as "12.35". F formats never add group separators.
                                buffDisplay = ((decimal)lng / (decimal)10000000000).ToString("F" + digit);
                                // Only in TW mode with the original code -2, trailing zeros and
                                // then a bare point are removed. Example: "12.5000" becomes "12.5"
                                // and "12.000" becomes "12". The trimmed text is what gets cached.
                                if (VersionType == "TW" && digitReserve==-2 && buffDisplay.Contains("."))//TW最小顯示模式均價
                                {
                                    buffDisplay = buffDisplay.TrimEnd('0').TrimEnd('.');
                                }
                                dict_display_price[cacheKey] = buffDisplay;
                            }

                            result = buffDisplay;
                            return result;
                        }
                        else
                        {
                            // Money path. Example: lng 12,345,678,900,000,000 gives 1,234,567.89,
                            // formatted with N2 as "1,234,567.89" under a culture that uses comma
                            // grouping. The result is cached in dict_display_money.
                            buffDisplay = (decimal.Parse(lng.ToString()) / 10000000000).ToString("N" + digit);
                            dict_display_money[cacheKey] = buffDisplay;
                            result = buffDisplay;
                            return result;
                        }

                    }
                    catch (Exception)
                    {
                    }

                }
            }
            catch
            {
                result = "-";
                return result;
            }
            // Reached only when the inner try threw and its empty catch swallowed the error, so
            // the caller sees "-" and nothing is cached.
            return "-";
        }


        /// <summary>
        /// Returns the symbol up to, but not including, its fourth '.'. Example: "A.B.C.D.E" gives
        /// "A.B.C.D". A symbol with fewer than four points is returned whole, and null or empty
        /// gives "". This prefix is the cache key part shared by all symbols that differ only after
        /// the fourth point.
        /// </summary>
        private string ConvertSymbolToProduct(string symbol)
        {            
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            var result = "";
            try
            {
                var buffStrEnty = new List<char>();
                var pointCount = 0;
                foreach (var item in symbol)
                {
                    if (item == '.')
                    {
                        pointCount++;
                    }
                    if (pointCount == 4)
                    {
                        break;
                    }
                    buffStrEnty.Add(item);
                }
                result = new string(buffStrEnty.ToArray());
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns the number of decimal places in the tick-size text, cached per symbol prefix in
        /// dict_digit. Example: "0.05" gives 2 and "5" gives 0. Only the part between the first and
        /// second '.' is counted.
        /// </summary>
        private int GetTickSizeDigit(string symbolkey, string TickSize)
        {
            int result = -1;
            string symbolProduct = ConvertSymbolToProduct(symbolkey);

            try
            {
                int valInt;
                // A cached prefix returns immediately, even if the TickSize passed this time
                // differs, so the first tick size seen for a prefix decides its precision.
                if (dict_digit.TryGetValue(symbolProduct, out valInt))
                {
                    result = valInt;
                    return result;
                }
                if (TickSize != null && TickSize != "")
                {
                    if (TickSize.Contains("."))
                    {
                        result = TickSize.Split('.')[1].Length;
                    }
                    else
                    {
                        result = 0;
                    }
                }

            }
            catch (Exception)
            {
            }

            // Null or empty tick text, or an exception, leaves -1, which falls back to 4 places.
            // That fallback is cached too, so later calls for the same prefix also get 4.
            if (result < 0)
            {
                result = 4;
            }
            dict_digit[symbolProduct] = result;
            return result;
        }

        /// <summary>
        /// Parses getitemdata as a 10^10-scaled long and converts it with the long overload. Empty
        /// arguments, non-numeric text or any exception give 0 rather than an error.
        /// </summary>
        public decimal TCoreConvertToDecimal(string symbolkey, string getitemdata)
        {
            try
            {
                if (string.IsNullOrEmpty(symbolkey))
                {
                    return 0;
                }
                if (string.IsNullOrEmpty(getitemdata))
                {
                    return 0;
                }

                var outValue = 0L;
                if (Int64.TryParse(getitemdata, out outValue))
                {
                    return TCoreConvertToDecimal(symbolkey, outValue);
                }
                else
                {
                    return 0;
                }

            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// Convenience overload that discards the digit count reported by the three-argument
        /// version.
        /// </summary>
        public decimal TCoreConvertToDecimal(string symbolkey, long lng)
        {
            int outDigit;
            return this.TCoreConvertToDecimal(symbolkey, lng, out outDigit);
        }

        /// <summary>
        /// Converts a 10^10-scaled long to a decimal and reports through digit the tick-size
        /// decimal places, or -1 when no tick info is found. The digit count is only reported and
        /// does not round the result. An empty symbol, long.MinValue, 0 and exceptions all yield 0.
        /// </summary>
        public decimal TCoreConvertToDecimal(string symbolkey, long lng, out int digit)
        {
            digit = -1;
            try
            {
                if (string.IsNullOrEmpty(symbolkey))
                {
                    return 0;
                }
                else if (lng == long.MinValue)
                {
                    return 0;
                }
                else if (lng == 0)
                {
                    return decimal.Zero;
                }
                else
                {
                    var getItemData = TCoreAPI.Util.GetSingleInstrumentInfo("2", symbolkey);
                    if (!string.IsNullOrEmpty(getItemData))
                    {
                        // Same counting as GetTickSizeDigit, but uncached and without the fallback
                        // to 4: "0.25" gives 2, and "1" gives 0.
                        if (getItemData.Contains("."))
                        {
                            var sizeArr = getItemData.Split('.');
                            digit = sizeArr[1].Length;
                        }
                        else
                        {
                            digit = 0;
                        }
                    }

                    try
                    {
                        bool needDoubleCalc = false;
                        decimal quoteMultiplier = 0;
                        decimal quoteDenominator = 0;
                        var quoteMultiplier_text = TCoreAPI.Util.GetSingleInstrumentInfo(QuoteMultiplier, symbolkey);
                        var quoteDenominator_text = TCoreAPI.Util.GetSingleInstrumentInfo(QuoteDenominator, symbolkey);

                        if (quoteMultiplier_text != null)
                        {
                            decimal.TryParse(quoteMultiplier_text, out quoteMultiplier);

                            if (quoteMultiplier > 1m)
                            {
                                needDoubleCalc = true;
                            }
                        }

                        if (quoteDenominator_text != null)
                        {
                            decimal.TryParse(quoteDenominator_text, out quoteDenominator);

                            if (quoteDenominator > 1m)
                            {
                                needDoubleCalc = true;
                            }
                        }

                        // When either factor exceeds 1, the value is multiplied by the quote
                        // multiplier before scaling. The denominator only selects this branch and
                        // takes no part in the arithmetic. Example: lng 25,000,000,000 with
                        // multiplier 2 gives 5.
                        if (needDoubleCalc)
                        {
                            return Normalize((decimal)lng * quoteMultiplier / (decimal)10000000000);
                        }
                        else
                        {
                            // Example: lng 123,400,000,000 gives 12.34. Normalize then removes
                            // trailing zeros from the decimal's scale.
                            return Normalize((decimal)lng / (decimal)10000000000);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            catch
            {
                return decimal.Zero;
            }
            return 0;
        }

        /// <summary>
        /// Dividing by 1 written with 28 zeros after the point leaves the numeric value unchanged
        /// but reduces the decimal scale to the minimum. For example, 12.3400000000m becomes
        /// 12.34m, so later ToString calls print no trailing zeros.
        /// </summary>
        private decimal Normalize(decimal value)
        {
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// Sends a cancel for reportID unless one was sent for the same ID within
        /// CancelTimerWaitTime milliseconds, in which case the repeat is only logged. Exceptions go
        /// to Trace only, and the API return value is logged, not returned.
        /// </summary>
        public void CancelOrder(string reportID, string param = "")
        {
            try
            {
                _logManager.Debug(this, "[CancelOrder] reportID=" + reportID + " param=" + param);

                int result = 0;
                bool isDoingCancel = false;
                DateTime cancelTime;
                if (this.dict_reportID_cancelTime.TryGetValue(reportID, out cancelTime))
                {
                    System.DateTime dtNow = System.DateTime.Now;
                    // Example: with a wait time of 3000, a second call 1200 ms after the first is
                    // suppressed, while one 3500 ms later removes the stale entry and sends again.
                    if ((dtNow - cancelTime).TotalMilliseconds <= CancelTimerWaitTime)
                    {
                        isDoingCancel = true;
                    }
                    else
                    {
                        // TryRemove reuses dtNow as its out variable, so dtNow is overwritten, but
                        // it is not read again.
                        this.dict_reportID_cancelTime.TryRemove(reportID, out dtNow);
                    }
                }

                if (isDoingCancel)
                {
                    _logManager.Debug(this, "[CancelOrder] reportID=" + reportID + " param=" + param + " --> already doing CancelOrder");
                }
                else
                {
                    result = this._tradeApi.CancelOrder(reportID, param);
                    // The timestamp is recorded after every API call, whatever its return code, so
                    // a failed cancel also blocks retries until the wait time passes.
                    this.dict_reportID_cancelTime[reportID] = System.DateTime.Now;
                    _logManager.Debug(this, "[CancelOrder] reportID=" + reportID + " param=" + param + " --> return=" + result.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards a spread cancel and ignores the API return value. The debug line is written
        /// only if the call does not throw.
        /// </summary>
        public void CancelSpreadOrder(string reportID)
        {
            try
            {
                _tradeApi.CancelSpreadOrder(reportID);
                _logManager.Debug(this, "[CancelSpreadOrder] reportID=" + reportID);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// General replace whose fields depend on replaceExecType. Quantity is sent for types 1 and
        /// 2. The converted price is sent for 0 and 2, and the raw price for 8 and 9. Touch fields
        /// are sent for 3 and 55, and a stop price for any type when stop_price is set.
        /// long.MinValue in price or stop_price means the field is left unset. Failure handling
        /// matches ReplacePriceOrder.
        /// </summary>
        public void ReplaceOrder(int replaceExecType, string report_id, int qty, string symbol, decimal price, decimal stop_price, int time_in_force = -1, int touch_field = 0, int touch_condition = 0)
        {
            try
            {
                _logManager.Debug(this, "[ReplaceOrder] replaceExecType=" + replaceExecType.ToString() + " report_id=" + report_id + " qty=" + qty.ToString() + " symbol=" + symbol + " price=" + price.ToString() + " stop_price=" + stop_price.ToString());
                NOPReplaceOrder nOPReplaceOrder = new NOPReplaceOrder();
                nOPReplaceOrder.ReplaceExecType = replaceExecType;
                nOPReplaceOrder.ReportID = report_id;
                if (replaceExecType == 1 || replaceExecType == 2)
                {
                    nOPReplaceOrder.OrderQty = qty;
                }
                if (replaceExecType == 0 || replaceExecType == 2)
                {
                    if (price != long.MinValue)
                    {
                        nOPReplaceOrder.Price = Util.ConvertToTrade(symbol, price.ToString());
                    }
                }
                if (replaceExecType == 8 || replaceExecType == 9)
                {
                    if (price != long.MinValue)
                    { 
                        // For types 8 and 9 the price is not passed through ConvertToTrade but
                        // truncated straight to a long. Example: 12.7 becomes 12, so callers pass
                        // a value already in trade units.
                        nOPReplaceOrder.Price = (long)price;
                    }
                }
                // Zero also counts as no stop price here, for every exec type.
                if (stop_price != 0 && stop_price != long.MinValue)
                {
                    nOPReplaceOrder.StopPrice = Util.ConvertToTrade(symbol, stop_price.ToString());
                }
                // For types 3 and 55, stop_price supplies the touch price as converted trade units
                // in string form. A stop_price of 0 still sets the touch fields, because only
                // long.MinValue is excluded.
                if (replaceExecType == 3 || replaceExecType == 55)
                {
                    if(stop_price != long.MinValue)
                    {
                        nOPReplaceOrder.TouchPrice = Util.ConvertToTrade(symbol, stop_price.ToString()).ToString();
                        nOPReplaceOrder.TouchField = touch_field;
                        nOPReplaceOrder.TouchCondition = touch_condition;
                    }
                }
                // The default of -1 leaves TimeInForce unset, and only values of 1 or more are
                // sent.
                int timeInForce = time_in_force;
                if (timeInForce >= 1)
                {
                    nOPReplaceOrder.TimeInForce = timeInForce;

                }
                int result = _tradeApi.ReplaceOrder(nOPReplaceOrder);
                _logManager.Debug(this, "[ReplaceOrder] ReportID=" + nOPReplaceOrder.ReportID + " ReplaceExecType=" + nOPReplaceOrder.ReplaceExecType.ToString() + " OrderQty=" + nOPReplaceOrder.OrderQty.ToString() + " Price=" + nOPReplaceOrder.Price.ToString() + " StopPrice=" + nOPReplaceOrder.StopPrice.ToString() + " TimeInForce=" + nOPReplaceOrder.TimeInForce.ToString() + " TouchPrice=" + nOPReplaceOrder.TouchPrice + " TouchField=" + nOPReplaceOrder.TouchField.ToString() + " TouchCondition=" + nOPReplaceOrder.TouchCondition.ToString() + " ret=" + result);
                if (result < 0)
                {
                    string newOrderErrorMsg = Util.GetNewOrderErrorMsg(result);
                    Func.SystemLogger(LogStatus.ERROR, this, "[ReplaceOrder] error message = " + newOrderErrorMsg + " ReportID = " + nOPReplaceOrder.ReportID);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        DialogWindow dialogWindow = new DialogWindow(executeWindowCenter: false);
                        dialogWindow.Owner = Application.Current.MainWindow;
                        dialogWindow.txtBlock1.Text = newOrderErrorMsg;
                        dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Margin = new Thickness(0.0);
                        dialogWindow.ShowDialog();
                    });
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// Creates the trade API object, preferring the loader DLL in the install's Components
        /// folder. The work runs on a new thread that is joined at once, so the caller blocks until
        /// it finishes, and the local set inside the lambda is read only after Join. If anything
        /// fails or the loader is absent, a directly created TradeAdvAPI is returned, so the result
        /// is never null.
        /// </summary>
        private TCTradeAdvAPILib.TradeAdvAPI GetTradeAdvAPI()
        {
            TCTradeAdvAPILib.TradeAdvAPI __IDispatch = null;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    // The install path is read from the native registry view first, then from
                    // WOW6432Node. GetValue returns null for a missing key and "" for a missing
                    // value, so a missing entry leaves apiPath empty and File.Exists fails.
                    var regValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    var apiPath = "";
                    if (regValue != null)
                    {
                        apiPath = regValue.ToString();
                    }
                    else
                    {
                        regValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (regValue != null)
                        {
                            apiPath = regValue.ToString();
                        }
                    }
                    if (File.Exists(apiPath))
                    {
                        FileInfo fi = new FileInfo(apiPath);
                        // ML008 ADD ApiLoader.dll is exists then use ApiLoader.dll Start
                        if (File.Exists(fi.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            // SetDllDirectory changes the DLL search path for the whole process,
                            // and that change stays in effect after this call, so the loader's
                            // dependencies in Components can be resolved.
                            SetDllDirectory(fi.DirectoryName + @"\Components");

                            var t = LoadApi(fi.DirectoryName, "TCTradeAdvAPI.dll");
                            // A failed cast throws, which the catch logs. __IDispatch then stays
                            // null, so the direct-creation fallback below is used.
                            __IDispatch = (TCTradeAdvAPILib.TradeAdvAPI)t;

                            _logManager.Debug($"[{_shortID}] GetTradeAdvAPI use ApiLoader.dll");
                        }

                        // ML008 END
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
            });
            thread.Start();
            thread.Join();
            if (__IDispatch == null)
            {
                __IDispatch = new TCTradeAdvAPILib.TradeAdvAPI();
                _logManager.Debug($"[{_shortID}] GetTradeAdvAPI use new api");
            }
            return __IDispatch;
        }

        /// <summary>
        /// Builds an execution-report object with the same registry lookup and loader path as
        /// GetTradeAdvAPI. The loader path is tried only when ApiLoader_is_ready is set; otherwise
        /// the object is created directly. The method is static, so it logs through
        /// Func.SystemLogger instead of the instance log manager.
        /// </summary>
        private static TCTradeWrapperAPILib.RPTExecutionReport GetReportItem()
        {
            TCTradeWrapperAPILib.RPTExecutionReport __IDispatch = null;
            if (ApiLoader_is_ready)
            {
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        var regValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                        var apiPath = "";
                        if (regValue != null)
                        {
                            apiPath = regValue.ToString();
                        }
                        else
                        {
                            regValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                            if (regValue != null)
                            {
                                apiPath = regValue.ToString();
                            }
                        }
                        if (File.Exists(apiPath))
                        {
                            FileInfo fi = new FileInfo(apiPath);
                            if (File.Exists(fi.DirectoryName + @"\Components\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");

                                // The loader receives the install folder and this class identifier
                                // string, and its result is cast to the report wrapper type.
                                var t = LoadApi(fi.DirectoryName, "TCore.TradeRptExecutionReportItem.1");
                                __IDispatch = (TCTradeWrapperAPILib.RPTExecutionReport)t;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Loader failures are logged at INFO level under "Common" and then fall
                        // through to direct creation.
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, $"Common", $"{ex.Message + Environment.NewLine + ex.StackTrace}");
                    }

                });
                thread.Start();
                thread.Join();
            }
            // Fallback when the loader is not ready, absent or failed, so callers always get a
            // usable object.
            if (__IDispatch == null)
            {
                __IDispatch = new TCTradeWrapperAPILib.RPTExecutionReport();
            }
            return __IDispatch;
        }

        /// <summary>
        /// Builds a filled-order report object in the same way as GetReportItem, with its own class
        /// identifier. It uses the loader only when ApiLoader_is_ready is set and falls back to
        /// direct creation.
        /// </summary>
        private static TCTradeWrapperAPILib.RptFilledOrder GetFilledReportItem()
        {
            TCTradeWrapperAPILib.RptFilledOrder __IDispatch = null;
            if (ApiLoader_is_ready)
            {
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        #region  ML016 MODIFY 使用對應版本ApiLoader.dll Start
                        var regValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                        var apiPath = "";
                        if (regValue != null)
                        {
                            apiPath = regValue.ToString();
                        }
                        else
                        {
                            regValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                            if (regValue != null)
                            {
                                apiPath = regValue.ToString();
                            }
                        }
                        if (File.Exists(apiPath))
                        {
                            FileInfo fi = new FileInfo(apiPath);
                            if (File.Exists(fi.DirectoryName + @"\Components\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");

                                // As with the other factories, the loader is called with the
                                // install folder and a class identifier, and the result is cast to
                                // RptFilledOrder. A failed cast falls back to direct creation.
                                var t = LoadApi(fi.DirectoryName, "TCore.TradeFilledOrderItem.1");
                                __IDispatch = (TCTradeWrapperAPILib.RptFilledOrder)t;
                            }
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, $"Common", $"{ex.Message + Environment.NewLine + ex.StackTrace}");
                    }

                });
                thread.Start();
                thread.Join();
            }
            if (__IDispatch == null)
            {
                __IDispatch = new TCTradeWrapperAPILib.RptFilledOrder();
            }
            return __IDispatch;
        }
    }
}
