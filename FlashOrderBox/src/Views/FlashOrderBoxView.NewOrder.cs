/*
 * Builds one new order from the widget's current settings and submits it. NewOrder reads the
 * quantity and asks AccountAPI for two order-type matrices, normal and synthetic, which it stores
 * in the shared fields dict_orderTypeMatrix and dict_orderTypeMatrix_synthetic. It may turn the
 * requested type into a trailing variant based on OrderSetting, then picks a time in force, a
 * synthetic flag and a list of allowed time-in-force codes for that type. When that list allows
 * ROD, it applies the auto-sliced or iceberg settings and hands everything to
 * NewOrderStockFutureOption. Any exception along the way is logged, and no order is sent.
 */
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using Microsoft.Win32;
using Puzzle.Interfaces.Infrastructure;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using FlashOrderBox.ViewModels;
using FlashOrderBox.DataModels;
using TCoreAPI;
using System.Windows.Documents;


namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// OrderType holds a TypeCode value and side holds a SideType value, both cast to int.
        /// price is passed on unchanged as a string, so a caller that omits it sends "0".
        /// </summary>
        private void NewOrder(int OrderType, int side, string price = "0")
        {
            // Any exception in the body is caught and logged below, and the order is then not
            // sent. This covers a null combo box selection, a non-numeric position-effect tag and
            // a malformed matrix or setting segment.
            try
            {
                // The concatenation is empty only when both Account and BrokerID are empty or
                // null, because string concatenation treats null as empty. If either one has a
                // value, the check passes.
                if (SelectedAccount.AccountDisplay == "" || SelectedAccount.Account + SelectedAccount.BrokerID == "")
                    return;

                // These are defaults that the steps below may overwrite. TimeInForce stays 1
                // whenever no branch assigns it, for example a Limit order whose combo tag is not
                // in the switch. PositionEffect is always replaced from the combo box. synthetic
                // is 0 unless a branch below sets it to 1.
                var qty = 1;
                var TimeInForce = 1;
                var TimeInForce_string = "";
                var PositionEffect = 4;
                int synthetic = 0;
                int SlicedType = 0; //0:單一單 1:Iceberg 4:Slice
                int DiscloseQty = -1; //揭示數量
                int Variance = -1; //波動
                // The -1 values mark "not set". Because SlicedSettingType starts at -1, the
                // negation of DiscloseQty further down only happens when a loaded setting sets
                // TYPE to 1.
                int SlicedSettingType = -1;

                // A group account that splits lots across members takes its quantity from the
                // total-quantity box. Every other account uses the single quantity box.
                // Non-numeric text returns silently without logging. A parsed zero or negative
                // value continues here but is stopped by the qty > 0 check before submission.
                if (m_tradingAccount.AccountGroupType == AccountGroupType.帳號群組 && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.口數分配)
                {
                    if (!int.TryParse(text_totalOrderQty.Text, out qty))
                        return;
                }
                else
                {
                    if (!int.TryParse(textBox_qty.Text, out qty))
                        return;
                }
                //取得下單條件
                dict_orderTypeMatrix.Clear();
                // The reply is parsed as segments separated by ";", each of the form
                // TYPE:CODE,CODE. For example, "LIMIT:ROD,IOC;MARKET:IOC;" gives LIMIT -> [ROD,
                // IOC] and MARKET -> [IOC]. The trailing empty segment is skipped. A repeated TYPE
                // keeps its last list. A non-empty segment without ":" throws and ends the order
                // in the catch block.
                var rtn = AccountAPI.GetTimeInForce(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, 0);
                commonLogs.Debug(this, $"[NewOrder] GetOrderTypeMatrix brokerid={SelectedAccount.BrokerID} account={SelectedAccount.Account} symbol={Symbol} result={rtn}");
                string[] TimeInForces = rtn.Split(';');
                foreach (string forceItem in TimeInForces)
                {
                    if (forceItem != string.Empty)
                    {
                        string[] typeItem = forceItem.Split(':');
                        List<string> codes = typeItem[1].Split(',').ToList<string>();
                        dict_orderTypeMatrix[typeItem[0]] = codes;
                    }
                }
                dict_orderTypeMatrix_synthetic.Clear();
                // The same parse runs with the last argument set to 1 and fills the synthetic
                // matrix. Each branch below falls back to this matrix when the normal one lacks
                // the order type.
                rtn = AccountAPI.GetTimeInForce(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, 1);
                commonLogs.Debug(this, $"[NewOrder] GetOrderTypeMatrix synthetic=1 brokerid={SelectedAccount.BrokerID} account={SelectedAccount.Account} symbol={Symbol} result={rtn}");
                TimeInForces = rtn.Split(';');
                foreach (string item in TimeInForces)
                {
                    if (item != string.Empty)
                    {
                        string[] codeItem = item.Split(':');
                        List<string> codes = codeItem[1].Split(',').ToList<string>();
                        dict_orderTypeMatrix_synthetic[codeItem[0]] = codes;
                    }
                }

                // The switch to a trailing type happens before the branch selection below, because
                // each branch is keyed on the final OrderType. Limit becomes LimitTrailing only
                // with price trailing, while Stop and StopLimit become trailing only with quantity
                // trailing. QuantityPriceCanTrailing enables both.
                if (OrderSetting.EnableTrailing)
                {
                    if (OrderType == (int)TypeCode.Limit)
                    {
                        if (OrderSetting.TrailingType == (int)TrailingType.PriceCanTrailing || OrderSetting.TrailingType == (int)TrailingType.QuantityPriceCanTrailing)
                            OrderType = (int)TypeCode.LimitTrailing;
                    }
                    else if (OrderType == (int)TypeCode.Stop)
                    {
                        if (OrderSetting.TrailingType == (int)TrailingType.QuantityCanTrailing || OrderSetting.TrailingType == (int)TrailingType.QuantityPriceCanTrailing)
                            OrderType = (int)TypeCode.StopTrailing;
                    }
                    else if (OrderType == (int)TypeCode.StopLimit)
                    {
                        if (OrderSetting.TrailingType == (int)TrailingType.QuantityCanTrailing || OrderSetting.TrailingType == (int)TrailingType.QuantityPriceCanTrailing)
                            OrderType = (int)TypeCode.StopLoseTrailing;
                    }
                }
                
                //更新下單屬性
                PositionEffect = int.Parse((combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());

                // The selected item's tag is used as the time-in-force code, and also decides
                // slicing further down. A null selection throws and is caught. The Market, Stop,
                // StopTrailing and StopLoseTrailing branches ignore this value when they choose
                // TimeInForce.
                TimeInForce_string = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();

                // force starts empty, so an order type found in neither matrix fails the ROD check
                // further down and never gets slicing. It also keeps whatever TimeInForce its
                // branch chose or left at the default.
                var force = new List<string>();
                // Limit takes its allowed list from the normal matrix, falling back to the
                // synthetic one. Its time in force comes from the combo tag, and the sliced and
                // iceberg variants map to plain ROD. An unlisted tag leaves TimeInForce at the
                // default 1.
                if (OrderType == (int)TypeCode.Limit)
                {
                    if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        force = dict_orderTypeMatrix["LIMIT"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("LIMIT"))
                        force = dict_orderTypeMatrix_synthetic["LIMIT"];

                    switch (TimeInForce_string)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)TimeInForceType.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)TimeInForceType.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)TimeInForceType.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)TimeInForceType.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)TimeInForceType.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)TimeInForceType.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)TimeInForceType.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)TimeInForceType.TFXQ;
                            break;
                    }
                }
                else if (OrderType == (int)TypeCode.Market)
                {
                    // Market does not read the time-in-force combo box. It uses the checked item
                    // of the buy-side or sell-side market menu instead.
                    if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        force = dict_orderTypeMatrix["MARKET"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("MARKET"))
                        force = dict_orderTypeMatrix_synthetic["MARKET"];

                    // The first item that is both visible and checked wins. A hidden item that is
                    // still checked is ignored, so a hidden selection does not apply.
                    string marketPriceType = "";
                    if (side == (int)SideType.Buy)
                    {
                        foreach (MenuItem menuItem in this.menu_buy_market.Items)
                        {
                            if (menuItem.Visibility == Visibility.Visible && menuItem.IsChecked)
                            {
                                marketPriceType = menuItem.Tag.ToString();
                                break;
                            }
                        }
                    }
                    else if (side == (int)SideType.Sell)
                    {
                        foreach (MenuItem menuItem in this.menu_sell_market.Items)
                        {
                            if (menuItem.Visibility == Visibility.Visible && menuItem.IsChecked)
                            {
                                marketPriceType = menuItem.Tag.ToString();
                                break;
                            }
                        }
                    }

                    // With no menu choice, the normal MARKET list is searched in the order IOC,
                    // ROD, FOK. For example, "MARKET:ROD,FOK" gives ROD. If the list has none of
                    // these, TimeInForce stays at the default. If the normal matrix has no MARKET
                    // entry, IOC is used even when the synthetic matrix has one.
                    if (string.IsNullOrEmpty(marketPriceType))
                    {
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            force = dict_orderTypeMatrix["MARKET"];
                            if (force.Contains("IOC"))
                                TimeInForce = (int)TimeInForceType.IOC;
                            else if (force.Contains("ROD"))
                                TimeInForce = (int)TimeInForceType.ROD;
                            else if (force.Contains("FOK"))
                                TimeInForce = (int)TimeInForceType.FOK;
                        }
                        else
                            TimeInForce = (int)TimeInForceType.IOC;
                    }
                    else if (marketPriceType == "ROD")
                        TimeInForce = (int)TimeInForceType.ROD;
                    else if (marketPriceType == "IOC")
                        TimeInForce = (int)TimeInForceType.IOC;
                    else if (marketPriceType == "FOK")
                        TimeInForce = (int)TimeInForceType.FOK;

                    
                }
                else if (OrderType == (int)TypeCode.JoinMarket)
                {
                    // Join-market orders follow the same pattern as Limit, using the JOIN key and
                    // the combo tag for time in force.
                    if (dict_orderTypeMatrix.ContainsKey("JOIN"))
                        force = dict_orderTypeMatrix["JOIN"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("JOIN"))
                        force = dict_orderTypeMatrix_synthetic["JOIN"];

                    switch (TimeInForce_string)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)TimeInForceType.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)TimeInForceType.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)TimeInForceType.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)TimeInForceType.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)TimeInForceType.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)TimeInForceType.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)TimeInForceType.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)TimeInForceType.TFXQ;
                            break;
                    }
                }
                else if (OrderType == (int)TypeCode.Stop)
                {
                    // The list chosen here is replaced just below by the list from the matrix that
                    // decides the synthetic flag.
                    if (dict_orderTypeMatrix.ContainsKey("STOP"))
                        force = dict_orderTypeMatrix["STOP"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                        force = dict_orderTypeMatrix_synthetic["STOP"];

                    // A Stop missing from the normal matrix is marked synthetic, and its time in
                    // force comes from the synthetic STOP list, preferring ROD, then IOC, then
                    // FOK. If that list is also missing, the default stays. When the normal matrix
                    // has STOP, the same preference runs on the normal list. Note that this order
                    // differs from the Market fallback, which prefers IOC first.
                    if (!dict_orderTypeMatrix.ContainsKey("STOP"))
                    {
                        synthetic = 1;
                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                        {
                            force = dict_orderTypeMatrix_synthetic["STOP"];
                            if (force.Contains("ROD"))
                                TimeInForce = (int)TimeInForceType.ROD;
                            else if (force.Contains("IOC"))
                                TimeInForce = (int)TimeInForceType.IOC;
                            else if (force.Contains("FOK"))
                                TimeInForce = (int)TimeInForceType.FOK;
                        }
                    }
                    else if (dict_orderTypeMatrix.ContainsKey("STOP"))
                    {
                        force = dict_orderTypeMatrix["STOP"];
                        if (force.Contains("ROD"))
                            TimeInForce = (int)TimeInForceType.ROD;
                        else if (force.Contains("IOC"))
                            TimeInForce = (int)TimeInForceType.IOC;
                        else if (force.Contains("FOK"))
                            TimeInForce = (int)TimeInForceType.FOK;
                    }
                   
                }
                else if (OrderType == (int)TypeCode.StopLimit)
                {
                    // Stop-limit orders are marked synthetic only when the normal matrix lacks
                    // STPLMT. Their time in force still comes from the combo tag.
                    if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                        force = dict_orderTypeMatrix["STPLMT"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("STPLMT"))
                        force = dict_orderTypeMatrix_synthetic["STPLMT"];

                    if (!dict_orderTypeMatrix.ContainsKey("STPLMT"))
                    {
                        synthetic = 1;
                    }

                    switch (TimeInForce_string)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)TimeInForceType.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)TimeInForceType.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)TimeInForceType.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)TimeInForceType.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)TimeInForceType.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)TimeInForceType.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)TimeInForceType.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)TimeInForceType.TFXQ;
                            break;
                    }
                }
                else if (OrderType == (int)TypeCode.StopTrailing)
                {
                    // Trailing stops are always marked synthetic, even when the normal matrix
                    // lists TSTOP. Time in force is chosen from the synthetic TSTOP list only. If
                    // that list is absent, force may still hold the normal list while TimeInForce
                    // stays at the default.
                    if (dict_orderTypeMatrix.ContainsKey("TSTOP"))
                        force = dict_orderTypeMatrix["TSTOP"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                        force = dict_orderTypeMatrix_synthetic["TSTOP"];

                    synthetic = 1;
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                    {
                        force = dict_orderTypeMatrix_synthetic["TSTOP"];
                        if (force.Contains("ROD"))
                            TimeInForce = (int)TimeInForceType.ROD;
                        else if (force.Contains("IOC"))
                            TimeInForce = (int)TimeInForceType.IOC;
                        else if (force.Contains("FOK"))
                            TimeInForce = (int)TimeInForceType.FOK;
                    }

                }
                else if (OrderType == (int)TypeCode.StopLoseTrailing)
                {
                    // The trailing stop-limit type uses the same rules as StopTrailing, keyed on
                    // TSTPLMT.
                    if (dict_orderTypeMatrix.ContainsKey("TSTPLMT"))
                        force = dict_orderTypeMatrix["TSTPLMT"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTPLMT"))
                        force = dict_orderTypeMatrix_synthetic["TSTPLMT"];

                    synthetic = 1;
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTPLMT"))
                    {
                        force = dict_orderTypeMatrix_synthetic["TSTPLMT"];
                        if (force.Contains("ROD"))
                            TimeInForce = (int)TimeInForceType.ROD;
                        else if (force.Contains("IOC"))
                            TimeInForce = (int)TimeInForceType.IOC;
                        else if (force.Contains("FOK"))
                            TimeInForce = (int)TimeInForceType.FOK;
                    }
                }
                else if (OrderType == (int)TypeCode.LimitTrailing)
                {
                    // Limit-trailing orders are always synthetic, but unlike the other trailing
                    // types they take their time in force from the combo tag.
                    if (dict_orderTypeMatrix.ContainsKey("TLMT"))
                        force = dict_orderTypeMatrix["TLMT"];
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("TLMT"))
                        force = dict_orderTypeMatrix_synthetic["TLMT"];

                    synthetic = 1;

                    switch (TimeInForce_string)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)TimeInForceType.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)TimeInForceType.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)TimeInForceType.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)TimeInForceType.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)TimeInForceType.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)TimeInForceType.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)TimeInForceType.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)TimeInForceType.TFXQ;
                            break;

                    }
                }

                // Slicing applies only when the chosen allowed list contains ROD and the combo tag
                // asks for AutoSlicedROD or IcebergROD. Since ROD is already known to be present,
                // TimeInForce is set to ROD inside both cases. This replaces whatever the branch
                // above picked, including a Market or Stop choice.
                if (force.Contains("ROD"))
                {
                    if (TimeInForce_string == "AutoSlicedROD")
                    {
                        // SlicedType 4 marks an auto-sliced order, matching the codes in the
                        // comment where the variable is declared.
                        SlicedType = 4;

                        if (force.Contains("ROD"))
                            TimeInForce = (int)TimeInForceType.ROD;
                        else if (force[0] == "IOC")
                            TimeInForce = (int)TimeInForceType.IOC;
                        else if (force[0] == "FOK")
                            TimeInForce = (int)TimeInForceType.FOK;

                        // The setting string is read as comma-separated KEY:VALUE pairs. For
                        // example, "TYPE:1,QTY:5" gives SlicedSettingType 1 and DiscloseQty 5,
                        // which the sign rule below turns into -5. A value that fails to parse
                        // sets its variable to 0, and a pair without ":" throws into the catch
                        // block.
                        string settingValue = Util.GetSlicedSetting(SelectedAccount.BrokerGroup, SelectedAccount.Account, Symbol);
                        if (!string.IsNullOrEmpty(settingValue))
                        {
                            foreach (string item in settingValue.Split(','))
                            {
                                string[] setting = item.Split(':');
                                if (setting[0] == "TYPE")
                                    int.TryParse(setting[1], out SlicedSettingType);
                                else if (setting[0] == "QTY")
                                    int.TryParse(setting[1], out DiscloseQty);
                            }

                            // Only TYPE 1 flips the sign, so the sign of DiscloseQty separates
                            // type 1 from every other type when it is passed on.
                            if (SlicedSettingType == 1)
                                DiscloseQty = -DiscloseQty;
                        }
                    }
                    else if (TimeInForce_string == "IcebergROD")
                    {
                        // SlicedType 1 marks an iceberg order.
                        SlicedType = 1;

                        if (force.Contains("ROD"))
                            TimeInForce = (int)TimeInForceType.ROD;
                        else if (force[0] == "IOC")
                            TimeInForce = (int)TimeInForceType.IOC;
                        else if (force[0] == "FOK")
                            TimeInForce = (int)TimeInForceType.FOK;

                        // The iceberg setting uses the same format plus a RATIO key stored in
                        // Variance. For example, "TYPE:0,QTY:10,RATIO:20" gives DiscloseQty 10 and
                        // Variance 20, with no sign change.
                        string settingValue = Util.GetIcebergSetting(SelectedAccount.BrokerGroup, SelectedAccount.Account, Symbol);
                        if (!string.IsNullOrEmpty(settingValue))
                        {
                            foreach (string item in settingValue.Split(','))
                            {
                                string[] setting = item.Split(':');
                                if (setting[0] == "TYPE")
                                    int.TryParse(setting[1], out SlicedSettingType);
                                else if (setting[0] == "QTY")
                                    int.TryParse(setting[1], out DiscloseQty);
                                else if (setting[0] == "RATIO")
                                    int.TryParse(setting[1], out Variance);

                            }

                            if (SlicedSettingType == 1)
                                DiscloseQty = -DiscloseQty;
                        }
                    }
                }

                // A zero or negative quantity skips submission silently, apart from the matrix
                // debug logs already written.
                if (qty > 0)
                {
                    commonLogs.Debug(this, "NewOrder Symbol=" + Symbol + " qty=" + qty.ToString() + " OrderType=" + OrderType.ToString() + " side=" + side.ToString() + " price=" + price + " TimeInForce=" + TimeInForce.ToString() + " PositionEffect=" + PositionEffect.ToString() + " synthetic=" + synthetic.ToString() + " SlicedType=" + SlicedType.ToString() + " DiscloseQty=" + DiscloseQty.ToString()+ " Variance=" + Variance.ToString());

                    // uid is a field that keeps its value between calls. A GUID is created only
                    // when an ATM strategy is set and no uid exists yet, so later orders reuse the
                    // same uid until something else clears it.
                    if (ATM_Strategy != null && ATM_Strategy != "" && uid == "")
                        uid = GetGUID();

                    // The price string is passed through exactly as the caller supplied it,
                    // whatever the order type.
                    NewOrderStockFutureOption(qty, side, PositionEffect, OrderType, TimeInForce, price, synthetic, SlicedType, DiscloseQty, Variance);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller cannot tell that no
                // order was submitted.
                commonLogs.Error(this, ex);
            }
        }
    }
}
