/*
 * Receives quote callbacks for StrategyOrder and copies their values into the OrderData rows of
 * Common.orderDatas and, for plain quotes, into OptionOrderBox.self.orderDatas. A custom-Greeks
 * message whose GreeksType is currently subscribed is unpacked into a large per-row GreeksList.
 * Those lists are then checked against the TCore price range, and when every row agrees the chart
 * redraw is requested. Any other Greeks message is formatted into display strings for rows with a
 * matching symbol. Quote messages for futures, options and stocks are filtered by symbol and
 * copied into the price fields. Row updates run under a lock on Common.orderDatas, and exceptions
 * are caught and logged instead of reaching the caller.
 */
using Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;




namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// SecurityType selects the product branch and DataType chooses between Greeks and quote
        /// handling. QuoteData is cast to the wrapper type matching both, so a mismatched pair
        /// fails the cast and lands in the catch. Incoming values are fixed-point longs in which
        /// long.MinValue marks a missing value.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // The catch logs and returns normally, so a failure part way through leaves rows that
            // were already updated in their new state while later rows keep their old values.
            try
            {
                #region 自定義Greeks
                if (DataType == (int)TCQuoteWrapperAPILib.DataType.GREEKS)
                {
                    var QData = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                    // Only a non-null GreeksType found among the values of
                    // Common.dict_symbol_greeksType_subbed takes the custom path. That block
                    // returns in every outcome, so such messages never reach the standard Greeks
                    // formatting further down.
                    if (QData.GreeksType != null && Common.dict_symbol_greeksType_subbed.Values.ToList().Contains(QData.GreeksType))
                    {
                        #region 檢查訂閱Greeks是否合法
                        // The check works on a ToList copy of the rows and runs before the lock is
                        // taken; it only asks whether any row still uses this GreeksType.
                        bool has_Exist = false;
                        string GreeksType = QData.GreeksType;
                        foreach (OrderData item in Common.orderDatas.ToList())
                        {
                            if (item.GreeksType == GreeksType)
                            {
                                has_Exist = true;
                                break;
                            }
                        }
                        // When no row uses this GreeksType any more, the subscription is dropped
                        // through UnSubCustomGreeksByGreeksType and the message is discarded
                        // without touching any row.
                        if (has_Exist == false)
                        {
                            UnSubCustomGreeksByGreeksType(GreeksType);
                            return;
                        }
                        #endregion

                        // Each accepted custom message is logged with its symbol and GreeksType
                        // before any row is changed.
                        Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] Symbol=" + QData.Symbol + " GreeksType=" + QData.GreeksType);
                        foreach (string key in Common.dict_symbol_greeksType_subbed.Keys.ToList())
                        {
                            if (Common.dict_symbol_greeksType_subbed[key] == QData.GreeksType)
                            {
                                break;
                            }
                        }

                        // Get Greeks
                        lock (Common.orderDatas)
                        {
                            // has_all stays true unless some row has no GreeksList or has one
                            // whose positive TCore levels disagree with the rounded
                            // Common.min_TCore and Common.max_TCore; it gates the chart redraw
                            // below.
                            bool has_all = true;

                            // Every row sharing this GreeksType receives its own list built from
                            // the same message, so legs subscribed under one GreeksType end up
                            // with equal contents.
                            foreach (OrderData item in Common.orderDatas.ToList())
                            {
                                if (item.GreeksType == QData.GreeksType)
                                {
                                    // GreeksList is a flat decimal list of 2801 entries: 11 header
                                    // slots, then 990 values from source indices 1 to 990 stored
                                    // at list indices 11 to 1000, then 1800 values from source
                                    // indices 1001 to 2800 stored at the same list indices.
                                    List<decimal> newList = new List<decimal>();
                                    // Header slots 0, 5, 7 and 10 are always zero, and slot 8
                                    // carries Common.target_price rather than a value from the
                                    // message.
                                    newList.Add(0.0000m);//0
                                    // Raw values carry ten decimal places, so a raw 12345678901
                                    // becomes 1.2345678901. Delta, and every value at a position
                                    // ending in 1, is divided by a further 100, so a raw Delta of
                                    // 5000000000000 becomes 500 / 100 = 5. A missing value becomes
                                    // 0, so later readers cannot tell it from a true zero.
                                    newList.Add(QData.Delta == long.MinValue ? 0.0000m : (decimal)QData.Delta / 10000000000 / 100);//1
                                    newList.Add(QData.Gamma == long.MinValue ? 0.0000m : (decimal)QData.Gamma / 10000000000);
                                    newList.Add(QData.Vega == long.MinValue ? 0.0000m : (decimal)QData.Vega / 10000000000);
                                    newList.Add(QData.Theta == long.MinValue ? 0.0000m : (decimal)QData.Theta / 10000000000);
                                    newList.Add(0.0000m); //5
                                    // Slots 6 and 9 read source indices 6 and 9. The loop below
                                    // copies the same two values again, to list indices 16 and 19.
                                    newList.Add(QData.GetValueFromIndex(6) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(6) / 10000000000);//HV
                                    newList.Add(0.0000m);//7
                                    newList.Add(Common.target_price);
                                    long LevelOrderCount = QData.GetValueFromIndex(8);
                                    newList.Add(QData.GetValueFromIndex(9) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(9) / 10000000000);
                                    newList.Add(0.0000m);
                                    // Each source index i from 1 to 990 lands at list index i +
                                    // 10, so a reader of this block must subtract 10; source index
                                    // 88, for example, ends up at list index 98. Only the branch
                                    // for i % 10 == 1 differs, and all other branches divide by
                                    // 10^10 alone.
                                    for (int i = 1; i <= 990; i++)
                                    {
                                        if (i % 10 == 1)
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000 / 100);
                                        else if (i % 10 == 2)
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                        else if (i % 10 == 3)
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                        else if (i % 10 == 4)
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                        else if (i % 10 == 6)
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                        else if (i % 10 == 8)
                                        {
                                            long Level_OrderQty_Change = QData.GetValueFromIndex(i);

                                            // For symbols starting with the prefix tested here, a
                                            // zero at source index 88 ends the whole method. The
                                            // lock is released and no chart update is sent. This
                                            // row keeps its previous GreeksList, while rows
                                            // handled earlier in this loop keep their new lists.
                                            if (QData.Symbol.StartsWith("TC.O") && i == 88 && Level_OrderQty_Change == 0)
                                            {
                                                return;
                                            }

                                            // Any other value at a position ending in 8, including
                                            // a zero for other symbols, is stored after the usual
                                            // scaling.
                                            newList.Add(Level_OrderQty_Change == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                        }
                                        else if (i % 10 == 9)
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                        else
                                            newList.Add(QData.GetValueFromIndex(i) == long.MinValue ? 0.0000m : (decimal)QData.GetValueFromIndex(i) / 10000000000);
                                    }

                                    // Source indices 1001 to 2800 are stored at the same list
                                    // index, because the header and the first block fill exactly
                                    // indices 0 to 1000. i2 restarts the position count so the
                                    // rule matches the first block: positions ending in 1 get the
                                    // extra division by 100.
                                    for (int i = 1001; i <= 2800; i++)
                                    {
                                        long Level = QData.GetValueFromIndex(i);
                                        int i2 = i - 1000;
                                        if (i2 % 10 == 1)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000 / 100);
                                        else if (i2 % 10 == 2)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                        else if (i2 % 10 == 3)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                        else if (i2 % 10 == 4)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                        else if (i2 % 10 == 6)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                        else if (i2 % 10 == 8)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                        else if (i2 % 10 == 9)
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                        else
                                            newList.Add(Level == long.MinValue ? 0.0000m : (decimal)Level / 10000000000);
                                    }
                                    // The row's list and the dict_greeksList entry are separate
                                    // lists because ToList copies. When several rows share this
                                    // GreeksType, the dictionary keeps the list built for the last
                                    // of them.
                                    item.GreeksList = newList;

                                    dict_greeksList[QData.GreeksType] = newList.ToList();
                                }
                            }

                            // 找出TCore
                            #region 畫TCore
                            var max_price = Math.Round(Common.max_TCore, Common.tick_size_len_underlying);
                            // Common.min_TCore and Common.max_TCore are rounded to the
                            // underlying's tick precision. This lets them compare exactly with the
                            // rounded minimum and maximum of each row's levels below.
                            var min_price = Math.Round(Common.min_TCore, Common.tick_size_len_underlying);

                            // tmplist_S2 ends up holding the level list of the last row whose
                            // range matched, and stays empty if none did.
                            List<decimal> tmplist_S2 = new List<decimal>();
                            // This pass walks the live collection under the same lock and covers
                            // every row, not only those with the GreeksType of this message.
                            foreach (OrderData item in Common.orderDatas)
                            {
                                // A row that has not yet received custom Greeks blocks the redraw
                                // and stops the scan at once, so rows after it are neither checked
                                // nor unsubscribed.
                                if (item.GreeksList == null)
                                {
                                    has_all = false;
                                    break;
                                }

                                if (item.GreeksList != null)
                                {
                                    List<decimal> tmplist = new List<decimal>();
                                    // The loop reads list indices 1008, 1018 and so on up to 2798,
                                    // which are the second-block values at positions ending in 8,
                                    // scaled by 10^10 only. Only positive values are kept, each
                                    // distinct value once.
                                    for (int i = 1008; i <= 2800; i = i + 10)
                                    {
                                        // The guard skips indices past the end of the list; a list
                                        // built above has 2801 entries, so all of these indices
                                        // exist.
                                        if (item.GreeksList.Count - 1 >= i)
                                        {
                                            var Delta_New_Upper = item.GreeksList[i];
                                            if (Delta_New_Upper > 0)
                                            {
                                                if (!tmplist.Contains(Delta_New_Upper))
                                                {
                                                    tmplist.Add(Delta_New_Upper);
                                                }
                                            }
                                        }
                                    }
                                    // A row whose block yields no positive level is only logged.
                                    // It neither blocks the redraw nor supplies the levels for it.
                                    if (tmplist.Count > 0)
                                    {
                                        var tmp_min_price1 = Math.Round(tmplist.Min<decimal>(), Common.tick_size_len_underlying);
                                        var tmp_max_price1 = Math.Round(tmplist.Max<decimal>(), Common.tick_size_len_underlying);
                                        // With a tick precision of 2, levels 101.004 and 115.996
                                        // round to 101.00 and 116.00. They match a min_TCore of
                                        // 101 and a max_TCore of 116, because decimal equality
                                        // ignores trailing zeros.
                                        if (tmp_min_price1 == min_price && tmp_max_price1 == max_price)
                                        {
                                            // A matching row replaces tmplist_S2, and its custom
                                            // Greeks subscription is dropped through
                                            // UnSubCustomGreeks using the row's symbol and side.
                                            tmplist_S2 = tmplist;

                                            if (item.GreeksList == null)
                                            {
                                                Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] 有問題，不應該是 null --> GreeksList is null " + item.Symbol);
                                            }
                                            else
                                            {
                                                UnSubCustomGreeks(item.Symbol, item.Side);
                                            }

                                        }
                                        else
                                        {
                                            Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] price not match!! " + item.Symbol);
                                            Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] tmplist_S2.Min=" + tmplist.Min().ToString());
                                            Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] min_price=" + min_price.ToString());
                                            Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] tmplist_S2.Max=" + tmplist.Max().ToString());
                                            Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] max_price=" + max_price.ToString());
                                            // A row whose range disagrees loses its GreeksList.
                                            // Later scans then stop at this row until a message
                                            // for its GreeksType rebuilds it, while this scan
                                            // carries on with the remaining rows.
                                            item.GreeksList = null;
                                            Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] 清除 GreeksList " + item.Symbol);
                                            has_all = false;
                                        }
                                    }
                                    else
                                    {
                                        Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] tmplist_S2.Count=0");
                                    }
                                }
                            }

                            // The redraw needs both conditions: no row cleared has_all, and at
                            // least one row matched the TCore range.
                            if (has_all == true)
                            {
                                if (tmplist_S2.Count > 0)
                                {
                                    Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnQuoteData] ReDrawOrderPLChart");
                                    // A copy of the matched levels is published to
                                    // Common.list_TCoreS. Two UI control messages then ask for the
                                    // P&L chart redraw and, at ContextIdle dispatcher priority,
                                    // for the TCore Greeks update.
                                    Common.list_TCoreS = tmplist_S2.ToList();
                                    Func.SendMessage(this, MessageType.UI_Control, null, "OptionTrader_ReDrawOrderPLChart");
                                    Func.SendMessage(this, MessageType.UI_Control, null, DispatcherPriority.ContextIdle, "OptionTrader_TCoreGreeksUpdate");
                                }
                            }
                            else
                            {
                                return;
                            }
                            #endregion
                        } // end lock
                        return;
                    }

                    // On the standard path each Greek becomes a display string rounded half away
                    // from zero to the matching Common.frac_* precision, with "-" for a missing
                    // value. Delta is also divided by Common.delta_multiple and the implied
                    // volatilities by Common.iv_multiple. For example, a raw Gamma of 12345678901
                    // with frac_Gamma 4 gives "1.2346".
                    string str_Delta = QData.Delta == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Delta + "}", Math.Round((decimal)QData.Delta / 10000000000 / Common.delta_multiple, Common.frac_Delta, MidpointRounding.AwayFromZero));
                    string str_Gamma = QData.Gamma == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round((decimal)QData.Gamma / 10000000000, Common.frac_Gamma, MidpointRounding.AwayFromZero));
                    string str_Theta = QData.Theta == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Theta + "}", Math.Round((decimal)QData.Theta / 10000000000, Common.frac_Theta, MidpointRounding.AwayFromZero));
                    string str_Vega = QData.Vega == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Vega + "}", Math.Round((decimal)QData.Vega / 10000000000, Common.frac_Vega, MidpointRounding.AwayFromZero));
                    string str_HV = QData.HV_W4 == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_HV + "}", Math.Round((decimal)QData.HV_W4 / 10000000000, Common.frac_HV, MidpointRounding.AwayFromZero));
                    string str_IV = QData.ImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)QData.ImpVol / 10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string str_BIV = QData.BIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)QData.BIV / 10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string str_SIV = QData.SIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)QData.SIV / 10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string str_PIV = QData.PreImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)QData.PreImpVol / 10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));

                    // The theoretical value is not rounded, and when missing it becomes an empty
                    // string rather than "-".
                    string str_Theo = QData.TheoVal == long.MinValue ? "" : ((decimal)QData.TheoVal / 10000000000).ToString();

                    // Raw SecurityType codes 2 and 1 force Delta to "1", whatever Delta the
                    // message carried.
                    if (SecurityType == 2 /* futures */|| SecurityType == 1 /* stocks */)
                    {
                        str_Delta = "1";
                    }

                    lock (Common.orderDatas)
                    {
                        // The StrategyAnalysis app setting, default "0", is read once per message.
                        // When it is "1" only rows of OrderType SEAGLE are updated; with any other
                        // value every row with this symbol is updated.
                        string AppCommonAnalysis = Func.GetAppCommonProperty("StrategyAnalysis","0").ToString();
                        // Every matching row is updated, so a contract that appears in several
                        // legs receives the same values in each.
                        foreach (OrderData item in Common.orderDatas.ToList())
                        {
                            if (item.Symbol == QData.Symbol)
                            {
                                bool canEdit = false;
                                if (AppCommonAnalysis == "1")
                                {
                                    if (item.OrderType == (short)OrderType.SEAGLE)
                                    {
                                        canEdit = true;
                                    }
                                }
                                else
                                {
                                    canEdit = true;
                                }
                                

                                if (canEdit)
                                {
                                    // Only options get the point-value adjustment. Futures and
                                    // stock rows take str_Delta as it is and keep their Gamma.
                                    // Other product types keep both Delta and Gamma but still
                                    // receive Theta, Vega, the volatilities and the theoretical
                                    // value below.
                                    if (SecurityType == (int)TCoreAPI.ProdType.OPTION)
                                    {
                                        // Under the system name tested here, Delta is stored as a
                                        // plain decimal string without re-rounding and Gamma as
                                        // the formatted string. No Ori_* field is set on this
                                        // branch.
                                        if (Common.TCSystemName == "GALAXY")
                                        {
                                            decimal Delta = 0.0m;
                                            // A "-" fails to parse and leaves Delta at 0, so a
                                            // missing Delta shows as 0 rather than "-". With
                                            // Common.DeltaDisplayType equal to "1", the parsed
                                            // value is further divided by 100.
                                            Decimal.TryParse(str_Delta, out Delta);
                                            if (Common.DeltaDisplayType == "1")
                                            {
                                                Delta = Delta / 100;
                                            }

                                            item.Delta = Delta.ToString();
                                            item.Gamma = str_Gamma;
                                        }
                                        else
                                        {
                                            #region Int 與 Greek字串之計算
                                            //以商品的PointValue為Factor計算Greeks
                                            decimal point_values = 0.0m;
                                            // The row's own PointValue is used when it parses as a
                                            // decimal; otherwise Common.point_value is used.
                                            if (!Decimal.TryParse(item.PointValue, out point_values))
                                            {
                                                point_values = Common.point_value;
                                            }
                                            // If either point value is zero the ratio below would
                                            // divide by zero. In that case Delta, Gamma and all
                                            // Ori_* fields keep their previous values.
                                            if (Common.target_point_value != 0.0m && point_values != 0.0m)
                                            {
                                                decimal Delta = 0.0m;
                                                Decimal.TryParse(str_Delta, out Delta);
                                                if (Common.DeltaDisplayType == "1")
                                                {
                                                    Delta = Delta / 100;
                                                }

                                                // Dividing by target_point_value / point_values
                                                // rescales the Greek to the target. With a target
                                                // point value of 50, a row point value of 10 and a
                                                // Delta of 0.5, the ratio is 5 and the stored Delta
                                                // is 0.1. Gamma uses the same ratio. Math.Round here
                                                // uses its default to-even rule, unlike the
                                                // away-from-zero rule used for the strings above.
                                                decimal _ratio = Delta / (Common.target_point_value / point_values);
                                                item.Delta = string.Format("{0:F" + Common.frac_Delta + "}", Math.Round(_ratio, Common.frac_Delta));

                                                decimal Gamma = 0.0m;
                                                Decimal.TryParse(str_Gamma, out Gamma);
                                                decimal _ratio2 = Gamma / (Common.target_point_value / point_values);
                                                item.Gamma = string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round(_ratio2, Common.frac_Gamma));

                                                // The Ori_* fields hold the unscaled Greeks,
                                                // independent of point values and display settings.
                                                // Ori_Delta gets the same extra division by 100 as
                                                // slot 1 of GreeksList, and a missing value is
                                                // stored as 0.
                                                if (QData.Delta != long.MinValue)
                                                {
                                                    item.Ori_Delta = (decimal)QData.Delta / 10000000000 / 100;
                                                }
                                                else
                                                {
                                                    item.Ori_Delta = 0.0m;
                                                }

                                                if (QData.Gamma != long.MinValue)
                                                {
                                                    item.Ori_Gamma = (decimal)QData.Gamma / 10000000000;
                                                }
                                                else
                                                {
                                                    item.Ori_Gamma = 0.0m;
                                                }

                                                if (QData.Theta != long.MinValue)
                                                {
                                                    item.Ori_Theta = (decimal)QData.Theta / 10000000000;
                                                }
                                                else
                                                {
                                                    item.Ori_Theta = 0.0m;
                                                }

                                                if (QData.Vega != long.MinValue)
                                                {
                                                    item.Ori_Vega = (decimal)QData.Vega / 10000000000;
                                                }
                                                else
                                                {
                                                    item.Ori_Vega = 0.0m;
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                    else if (SecurityType == (int)TCoreAPI.ProdType.FUTURES || SecurityType == (int)TCoreAPI.ProdType.STOCK)
                                    {
                                        // Here str_Delta is either the formatted Delta or the "1"
                                        // forced above for the raw codes 1 and 2.
                                        item.Delta = str_Delta;
                                    }

                                    // These fields are written for every editable row, whatever
                                    // its product type.
                                    item.Theta = str_Theta;
                                    item.Vega = str_Vega;
                                    item.HV20 = str_HV;
                                    item.IV = str_IV;
                                    item.BIV = str_BIV;
                                    item.SIV = str_SIV;
                                    item.PIV = str_PIV;
                                    item.Theory = str_Theo;
                                }
                            }
                        }

                        
                    }
                }
                #endregion

                #region 報價(期貨)
                if (DataType == (int)TCQuoteWrapperAPILib.DataType.QUOTE)
                {
                    // Each product branch accepts only its own symbols and ignores everything
                    // else. Futures accept only Common.target_symbol_future, options only entries
                    // of list_sub_symbols, and stocks only Common.target_symbol_underlying.
                    if (SecurityType == (int)TCoreAPI.ProdType.FUTURES)
                    {
                        var QData = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                        if (Common.target_symbol_future != QData.Symbol)
                        {
                            return;
                        }
                        // Prices become display strings through TCoreAPI.Util.ConvertToDisplay for
                        // the symbol, with an empty string for a missing value. The mid price is
                        // read from source index 1001.
                        string strAsk = QData.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.Ask);
                        string strBid = QData.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.Bid);
                        string strMid = QData.GetValueFromIndex(1001) == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.GetValueFromIndex(1001));
                        string strTradingPrice = QData.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.TradingPrice);
                        string strUp = QData.UpperLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.UpperLimitPrice);
                        string strDown = QData.LowerLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.LowerLimitPrice);

                        // 更新數量
                        lock (Common.orderDatas)
                        {
                            // All rows with this symbol in Common.orderDatas receive prices and
                            // volumes. SetShowPrice is then called with (true, true) for futures
                            // and stocks but with (true, false) for options.
                            foreach (OrderData item in Common.orderDatas)
                            {
                                if (item.Symbol == QData.Symbol)
                                {
                                    item.Mid = strMid;
                                    item.Ask = strAsk;
                                    item.Bid = strBid;
                                    item.TradingPrice = strTradingPrice;
                                    item.UpperLimitPrice = strUp;
                                    item.LowerLimitPrice = strDown;
                                    item.AskVolume = QData.AskVolume;
                                    item.BidVolume = QData.BidVolume;
                                    item.SetShowPrice(true, true);
                                }
                            }
                        }

                        // The rows in OptionOrderBox.self.orderDatas get the same price strings
                        // but not the volumes. Only the first matching row there is updated, and
                        // this loop runs without the lock.
                        if (OptionOrderBox.self != null && OptionOrderBox.self.orderDatas.Count() > 0)
                        {
                            foreach (OrderData item in OptionOrderBox.self.orderDatas)
                            {
                                if (item.Symbol == QData.Symbol)
                                {
                                    item.Mid = strMid;
                                    item.Ask = strAsk;
                                    item.Bid = strBid;
                                    item.TradingPrice = strTradingPrice;
                                    item.UpperLimitPrice = strUp;
                                    item.LowerLimitPrice = strDown;
                                    break;
                                }
                            }
                        }
                    }
                    #region 報價(選擇權)
                    else if (SecurityType == (int)TCoreAPI.ProdType.OPTION)
                    {
                        var QData = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                        if (!list_sub_symbols.Contains(QData.Symbol))
                        {
                            return;
                        }

                        string strAsk = QData.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.Ask);
                        string strBid = QData.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.Bid);
                        string strMid = QData.GetValueFromIndex(1001) == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.GetValueFromIndex(1001));
                        string strTradingPrice = QData.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.TradingPrice);
                        string strUp = QData.UpperLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.UpperLimitPrice);
                        string strDown = QData.LowerLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.LowerLimitPrice);

                        string AppCommonAnalysis = Func.GetAppCommonProperty("StrategyAnalysis", "0").ToString();
                        // 更新數量
                        lock (Common.orderDatas)
                        {
                            foreach (OrderData item in Common.orderDatas)
                            {
                                if (item.Symbol == QData.Symbol)
                                {
                                    item.Mid = strMid;
                                    item.Ask = strAsk;
                                    item.Bid = strBid;
                                    item.TradingPrice = strTradingPrice;
                                    item.UpperLimitPrice = strUp;
                                    item.LowerLimitPrice = strDown;

                                    // An option row with no limit price yet is seeded from the
                                    // book: a Buy row takes the ask, any other side the bid. If
                                    // that side is missing, the empty string is stored and the
                                    // next quote tries again.
                                    if (item.LimitPrice == null || item.LimitPrice == "")
                                    {
                                        if (item.Side == (int)TCoreAPI.Side.Buy)
                                        {
                                            item.LimitPrice = strAsk;
                                        }
                                        else
                                        {
                                            item.LimitPrice = strBid;
                                        }
                                    }
                                    item.AskVolume = QData.AskVolume;
                                    item.BidVolume = QData.BidVolume;
                                    item.SetShowPrice(true, false);
                                }
                            }
                        }

                        // Same rules as in the futures branch: prices only, first matching row
                        // only, no lock.
                        if (OptionOrderBox.self != null && OptionOrderBox.self.orderDatas.Count() > 0)
                        {
                            foreach (OrderData item in OptionOrderBox.self.orderDatas)
                            {
                                if (item.Symbol == QData.Symbol)
                                {
                                    item.Mid = strMid;
                                    item.Ask = strAsk;
                                    item.Bid = strBid;
                                    item.TradingPrice = strTradingPrice;
                                    item.UpperLimitPrice = strUp;
                                    item.LowerLimitPrice = strDown;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion

                    #region 報價(證券)
                    else if (SecurityType == (int)TCoreAPI.ProdType.STOCK)
                    {
                        var QData = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                        if (Common.target_symbol_underlying != QData.Symbol)
                        {
                            return;
                        }
                        string strAsk = QData.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.Ask);
                        string strBid = QData.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.Bid);
                        string strMid = QData.GetValueFromIndex(1001) == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.GetValueFromIndex(1001));
                        string strTradingPrice = QData.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.TradingPrice);
                        string strUp = QData.UpperLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.UpperLimitPrice);
                        string strDown = QData.LowerLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QData.Symbol, QData.LowerLimitPrice);

                        // 更新數量
                        lock (Common.orderDatas)
                        {
                            foreach (OrderData item in Common.orderDatas)
                            {
                                if (item.Symbol == QData.Symbol)
                                {
                                    item.Mid = strMid;
                                    item.Ask = strAsk;
                                    item.Bid = strBid;
                                    item.TradingPrice = strTradingPrice;
                                    item.UpperLimitPrice = strUp;
                                    item.LowerLimitPrice = strDown;
                                    item.AskVolume = QData.AskVolume;
                                    item.BidVolume = QData.BidVolume;
                                    // Stock rows are handled as in the futures branch, including
                                    // the volumes and the (true, true) SetShowPrice call.
                                    item.SetShowPrice(true, true);
                                }
                            }
                        }

                        if (OptionOrderBox.self != null && OptionOrderBox.self.orderDatas.Count() > 0)
                        {
                            foreach (OrderData item in OptionOrderBox.self.orderDatas)
                            {
                                if (item.Symbol == QData.Symbol)
                                {
                                    item.Mid = strMid;
                                    item.Ask = strAsk;
                                    item.Bid = strBid;
                                    item.TradingPrice = strTradingPrice;
                                    item.UpperLimitPrice = strUp;
                                    item.LowerLimitPrice = strDown;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged at ERROR level with its stack trace and nothing is
                // rethrown.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


    }
}
