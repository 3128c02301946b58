/*
 * Handles the order ticket's buttons and the checks around sending an order. The buy and sell
 * handlers write the shared m_side field, and the market variants also set m_orderType to 1 for a
 * single call; all of them then run btn_ok_Click. btn_ok_Click rejects a missing account or a bad
 * price, and otherwise calls NewOrder. NewOrder turns the combo boxes and numeric inputs into
 * order type, time in force and iceberg values, then hands them to NewOrderStock or
 * NewOrderFutureOption according to the symbol prefix. ChangeCoverSetting shows or hides the
 * position-effect choices, and auto_close_order_window tells btn_ok_Click whether to close the
 * window afterward.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using I4Framework;
using System.Diagnostics;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的交互逻辑
    /// </summary>
    public partial class OrderBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Decides which entries of combobox_PositionEffect are visible for the given symbol and
        /// the selected account, then moves the selection off an entry that became hidden. Every
        /// item is reached by index, so the combo box must hold at least seven items in a fixed
        /// order.
        /// </summary>
        private void ChangeCoverSetting(string symbol, int side)
        {
            try
            {
                Func.SystemLogger(LogLevelShortcut.M.ModuleAppSpecial, this, $"[ChangeCoverSetting] m_type={m_type} m_covered={m_covered}");

                // PositionEffect is a semicolon-separated list of codes. For example "O;C" splits
                // into ["O","C"], which makes items 1 and 2 visible below. Splitting an empty
                // string yields one empty element, so the explicit empty-string tests further down
                // are what show items 1 and 2 in that case.
                string PositionEffect = TCoreAPI.Util.GetInstrumentInfo(symbol).PositionEffect;

                Func.SystemLogger(LogLevelShortcut.M.ModuleAppSpecial, this, "symbol=" + symbol + " info.PositionEffect=" + PositionEffect);

                string[] positionEffectList = PositionEffect.Split(new char[] { ';' });

                // Items 0 to 4 are collapsed first, so each call starts from a clean state and
                // only the rules below can turn them back on. Items 5 and 6 are not reset here
                // because every branch of the exchange test sets them explicitly.
                System.Windows.Controls.ComboBoxItem cmbItm = null;

                //A部分
                cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[0];
                cmbItm.Visibility = Visibility.Collapsed;

                //O部分
                cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[1];
                cmbItm.Visibility = Visibility.Collapsed;

                //C部分
                cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[2];
                cmbItm.Visibility = Visibility.Collapsed;

                //T部分
                cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[3];
                cmbItm.Visibility = Visibility.Collapsed;

                //总担
                cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[4];
                cmbItm.Visibility = Visibility.Collapsed;



                // Contains on the split array compares whole elements, not substrings, so item 0
                // appears only for an exact "A" or "AC" entry.
                if (positionEffectList.Contains("A") || positionEffectList.Contains("AC"))
                {
                    cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[0];
                    cmbItm.Visibility = Visibility.Visible;
                }

                // Items 1 and 2 also appear when PositionEffect is empty, so an instrument without
                // codes still offers both; item 0 has no such fallback.
                if (positionEffectList.Contains("O") || PositionEffect == "")
                {
                    cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[1];
                    cmbItm.Visibility = Visibility.Visible;
                }

                if (positionEffectList.Contains("C") || PositionEffect == "")
                {
                    cmbItm = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[2];
                    cmbItm.Visibility = Visibility.Visible;
                }



                // accountId stays empty when no account is selected. A selected item whose Tag is
                // null throws here and ends in the catch below.
                var account = combobox_account.SelectedItem as System.Windows.Controls.ComboBoxItem;
                string accountId = "";
                if (account != null)
                {
                    accountId = account.Tag.ToString();
                }

                string sHideCoverOpen = Func.GetAppGlobalPermanentData("NewOrderBoxHideCoverOpen", "0");
                string sHideCoverClose = Func.GetAppGlobalPermanentData("NewOrderBoxHideCoverClose", "0");

                // Items 3 and 4 become visible only for symbols under these two option prefixes
                // that contain ".C.", and only while EnableCoverage reads "1", which is also the
                // value used when the setting is missing. For every other symbol they keep the
                // collapsed state from the reset above.
                if (symbol.StartsWith("TC.O.SSE.") || symbol.StartsWith("TC.O.SZSE."))
                {
                    if (symbol.Contains(".C."))
                    {
                        if (Func.GetAppGlobalPermanentData("EnableCoverage", "1") == "1")
                        {
                            //如果是上市期权的行权 则显示 T部分 和 总担
                            ((System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[3]).Visibility = Visibility.Visible;
                            ((System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[4]).Visibility = Visibility.Visible;
                        }
                        else
                        {
                            //如果是上市期权的行权 则隐藏 T部分 和 总担
                            ((System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[3]).Visibility = Visibility.Collapsed;
                            ((System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[4]).Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // SubjoinType is read from accountMap first, and from accountGroupMap only when
                // the id is not found as a single account. If the id is in neither map the type
                // stays empty, and items 5 and 6 are shown just as for an account without a
                // subjoin type.
                if (symbol.Contains(".SHFE.") || symbol.Contains(".INE.") )
                {
                    string ComComType = "";
                    if (MutilControl.accountMap.ContainsKey(accountId))
                    {
                        ComComType = MutilControl.accountMap[accountId].GetStringItem("SubjoinType");
                    }
                    else if (MutilControl.accountGroupMap.ContainsKey(accountId))
                    {
                        ComComType = MutilControl.accountGroupMap[accountId].GetStringItem("SubjoinType");
                    }

                    // All three branches set items 5 and 6 to the same state, so the two are
                    // always shown or hidden as a pair.
                    if (ComComType == "")
                    {
                        //如果是上期所的交易 则显示 T_中担保与T_多个品种 和 T_单品种
                        var cmbItmZD = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[5];
                        var cmbItmSP = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[6];
                        cmbItmZD.Visibility = Visibility.Visible;
                        cmbItmSP.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        //如果是上期所的交易 但有附加类型 则不显示 T_中担保与T_多个品种 和 T_单品种
                        var cmbItmZD = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[5];
                        var cmbItmSP = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[6];
                        cmbItmZD.Visibility = Visibility.Collapsed;
                        cmbItmSP.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    //如果不是上期所的交易 则不显示 T_中担保与T_多个品种 和 T_单品种
                    var cmbItmZD = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[5];
                    var cmbItmSP = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.Items[6];
                    cmbItmZD.Visibility = Visibility.Collapsed;
                    cmbItmSP.Visibility = Visibility.Collapsed;
                }




                // If the entry selected before this call is now collapsed, the selection is
                // cleared and then set to the first visible entry in item order. If no entry is
                // visible, the selection stays at -1. A visible selection, or no selection at all,
                // is left as it is.
                System.Windows.Controls.ComboBoxItem comboboxItem = (System.Windows.Controls.ComboBoxItem)combobox_PositionEffect.SelectedItem;
                if (comboboxItem != null)
                {
                    if (comboboxItem.Visibility == Visibility.Collapsed)
                    {
                        combobox_PositionEffect.SelectedIndex = -1;

                        foreach (System.Windows.Controls.ComboBoxItem item in combobox_PositionEffect.Items)
                        {
                            //避免未选择的下拉项会自动绑定
                            if (item.Visibility == Visibility.Visible)
                            {
                                combobox_PositionEffect.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Visibility changes made before a failure stay in effect, so an exception part
                // way through, such as an index beyond the item count, leaves the list partly
                // updated.
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }


        }

        /// <summary>
        /// m_orderType is 1 only while btn_ok_Click runs and is set back to 0 afterward, because
        /// NewOrder reads combobox_OrderType only when the field is 0. Unlike the limit buttons,
        /// this handler does not call ChangeCoverSetting first, so the position-effect list is used
        /// as it stands.
        /// </summary>
        private void btn_sellMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_SELL;
                m_orderType = 1;
                btn_ok_Click(null, null);
                m_orderType = 0;
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{err.Message}" + Environment.NewLine + $"{err.StackTrace}");
            }
        }

        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_SELL;
                // The position-effect choices are refreshed before sending because NewOrder reads
                // combobox_PositionEffect.SelectedItem, and ChangeCoverSetting may move that
                // selection to the first visible entry.
                ChangeCoverSetting(orderData.Symbol, m_side);
                btn_ok_Click(null, null);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{err.Message}" + Environment.NewLine + $"{err.StackTrace}");
            }
        }

        /// <summary>
        /// Same flow as the market sell handler, with the buy side.
        /// </summary>
        private void btn_buyMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_BUY;
                m_orderType = 1;
                btn_ok_Click(null, null);
                m_orderType = 0;
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{err.Message}" + Environment.NewLine + $"{err.StackTrace}");
            }
        }

        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_BUY;
                // Same flow as btn_sell_Click, with the buy side.
                ChangeCoverSetting(orderData.Symbol, m_side);
                btn_ok_Click(null, null);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{err.Message}" + Environment.NewLine + $"{err.StackTrace}");
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing does nothing unless the control's parent is an OrderBoxWindow. Both
            // unsubscribe calls run before WindowClose.
            OrderBoxWindow win = this.Parent as OrderBoxWindow;
            if (win != null)
            {
                UnSubProduct();
                UnSubAll();
                
                
                win.WindowClose();

                // The main window is reactivated only when it is visible, after a 10 ms sleep on
                // the calling thread.
                if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                {
                    Thread.Sleep(10);
                    Application.Current.MainWindow.Activate();
                }
            }
        }


        //检查是否可下单
        private bool checkBondCanOrder()
        {
            // Lot check for bonds only: symbols without the "TC.S." prefix, or with an empty bond
            // type, pass at once. Reading intUpDown_qty.Value.Value throws when the control holds
            // no value.
            int qty = intUpDown_qty.Value.Value;
            if (m_symbol.StartsWith("TC.S."))
            {
                if (TCoreAPI.Util.GetBondsType(m_symbol) != "")
                {
                    if (m_side == (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_BUY)
                    {
                        // A buy passes only when the quantity is a whole multiple of m_long_qty;
                        // with m_long_qty 10, qty 30 passes and 25 fails. A zero m_long_qty makes
                        // the modulo throw, and this method has no catch.
                        if (qty % m_long_qty == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (m_side == (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_SELL)
                    {
                        bool lotRulePassed = false;
                        int availQty = 0;
                        // When the BrokerID-Account key names an account group, the available
                        // quantity is summed over every member account, using the first matching
                        // position in each. Otherwise it is the first matching position of that
                        // single account. It is 0 when no position matches.
                        if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            foreach (string account in MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account])
                            {
                                if (MutilControl.dict_position.ContainsKey(account))
                                {
                                    // ToList iterates a copy, so the loop does not enumerate the
                                    // shared position list itself.
                                    foreach (PositionData item in MutilControl.dict_position[account].ToList())
                                    {
                                        if (item.Symbol == orderData.Symbol)
                                        {
                                            // Here += builds a total across group members, while
                                            // the single-account branch below assigns only its
                                            // first match.
                                            availQty += item.Available;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            foreach (PositionData item in MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                            {
                                if (item.Symbol == orderData.Symbol)
                                {
                                    availQty = item.Available;
                                    break;
                                }
                            }
                        }
                        // A sell passes in three cases: it sells exactly the odd remainder, it is
                        // a whole multiple of the lot, or its remainder equals the remainder of
                        // the available quantity. With m_short_qty 10 and 125 available, qty 5
                        // passes (125 % 10 = 5), qty 20 passes, qty 15 passes (5 equals 5), and
                        // qty 7 fails. A zero m_short_qty throws.
                        if (availQty % m_short_qty == qty || qty % m_short_qty == 0 || availQty % m_short_qty == qty % m_short_qty)
                        {
                            lotRulePassed = true;
                        }
                        if (lotRulePassed)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Any side other than buy or sell is rejected.
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        //检查是否可下单
        private bool checkStockCanOrder()
        {
            // Counterpart of checkBondCanOrder for shares. Symbols without the "TC.S." prefix, and
            // bonds, pass at once, and the lot size is fixed at 100 instead of using m_long_qty or
            // m_short_qty.
            int qty = intUpDown_qty.Value.Value;
            if (m_symbol.StartsWith("TC.S."))
            {
                if (TCoreAPI.Util.GetBondsType(m_symbol) != "") //债券不需要检查可下单数量
                {
                    return true;
                }
                else
                {
                    if (m_side == (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_BUY)
                    {
                        // A buy must be in whole lots: 300 passes, 250 fails.
                        if (qty % 100 == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (m_side == (int)TCQuoteWrapperAPILib.TORDERSIDE.TORDER_SIDE_SELL)
                    {
                        bool lotRulePassed = false;
                        int availQty = 0;
                        // The available quantity is gathered exactly as in checkBondCanOrder:
                        // keyed by BrokerID-Account and summed over group members.
                        if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            foreach (string account in MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account])
                            {
                                if (MutilControl.dict_position.ContainsKey(account))
                                {
                                    foreach (PositionData item in MutilControl.dict_position[account].ToList())
                                    {
                                        if (item.Symbol == orderData.Symbol)
                                        {
                                            availQty += item.Available;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            foreach (PositionData item in MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                            {
                                if (item.Symbol == orderData.Symbol)
                                {
                                    availQty = item.Available;
                                    break;
                                }
                            }
                        }
                        // With 250 available, selling 50 passes as the odd remainder, 200 passes
                        // as whole lots, 150 passes because 150 % 100 equals 250 % 100, and 30
                        // fails.
                        if (availQty % 100 == qty || qty % 100 == 0 || availQty % 100 == qty % 100)
                        {
                            lotRulePassed = true;
                        }
                        if (lotRulePassed)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Chooses the warning code that EndDataNSetPRIADJString turns into text. Three flags feed
        /// it: bSetAdj, the near-expiry test (0 &lt;= m_left_day &lt;= min_left_day and the symbol
        /// not containing "TC.F2."), and whether stackPanel_msg2 is visible. Codes 1, 2, 6 and 7
        /// carry the expiry section. Codes 1, 3, 5 and 7 carry the adjustment section. Codes 4, 5,
        /// 6 and 7 carry the Delta section.
        /// </summary>
        private int checkEndDataNSetPRIADJ(string symbol, int PositionEffect)
        {
            int type = 0;
            //type=0: 一切正常
            //type=1: 即将到期，但有调整。
            //type=2: 即将到期，且无调整。
            //type=3: 有调整，但不即将到期。
            //type=4: 有警示，不设置PRIADJ。

            bool bSetAdj = false;
            // bSetAdj needs both a non-empty SetPRIADJ and an exchange segment of SSE or SZSE. The
            // exchange is the third dot-separated part, so "TC.O.SSE.X" gives "SSE", while a
            // symbol with fewer than three parts leaves exch empty.
            if (!string.IsNullOrEmpty(TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ))
            {
                string exch = "";
                string[] symbolinfo = symbol.Split(new char[] { '.' });
                if (symbolinfo.Length > 2)
                {
                    exch = symbolinfo[2];
                }

                if ((exch == "SSE" || exch == "SZSE"))
                {
                    bSetAdj = true;
                }
            }

            // These PositionEffect values return 0 before any flag is checked, so they never
            // produce a warning. The remaining branches go from the most flags to the fewest, and
            // the first true test decides, so each combination of the three flags maps to exactly
            // one code.
            if (PositionEffect == 1 || PositionEffect == 2 || PositionEffect == 3 || PositionEffect == 11)
            {
                type = 0;
            }
            else if (stackPanel_msg2.Visibility == Visibility.Visible && bSetAdj && m_left_day <= min_left_day && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 7;
            }
            else if (stackPanel_msg2.Visibility == Visibility.Visible && bSetAdj)
            {
                type = 5;
            }
            else if (bSetAdj && m_left_day <= min_left_day && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 1;
            }
            else if (stackPanel_msg2.Visibility == Visibility.Visible && m_left_day <= min_left_day && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 6;
            }
            else if (m_left_day <= min_left_day && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 2;
            }
            else if (bSetAdj)
            {
                type = 3;
            }
            else if (stackPanel_msg2.Visibility == Visibility.Visible)
            {
                type = 4;
            }
            else
            {
                type = 0;
            }

            return type;
        }

        private string EndDataNSetPRIADJString(string symbol, int type, bool bBreakRefPrice, bool bOrderPriceShift)
        {
            // Builds the confirmation text from a warning code and two price flags. Each active
            // section adds a ⚠️ heading, the symbol name and a tip, followed by a blank line, and
            // the text then ends with the continue question. An empty symbol or a null QuoteAPI
            // returns an empty string instead.
            if (symbol == "" || QuoteAPI == null)
            {
                return "";
            }
            string retStr = "";
            if (type == 1 || type == 2 || type == 6 || type == 7)
            {
                string tips;
                string name;
                string tip;
                {
                    tips = I4Framework.Func.GetResource("NewOrderBox.k81", "合约到期提醒").ToString();
                    // QuoteAPI was checked for null at the top, so the name lookup in each section
                    // can rely on it.
                    name = QuoteAPI.GetSymbolName(symbol);
                    tip = I4Framework.Func.GetResource("NewOrderBox.k82", "合约将在n天后到期").ToString();
                    // The letter n in the localized tip is the placeholder; with m_left_day 3 the
                    // default text becomes 合约将在3天后到期.
                    tip = tip.Replace("n", m_left_day.ToString());
                }
                retStr = $"⚠️{tips}" + "\n" + $"{name} {tip}";

                retStr += "\n\n";
            }
            if (type == 1 || type == 3 || type == 5 || type == 7)
            {
                string tips;
                string name;
                string tip;
                {
                    tips = I4Framework.Func.GetResource("NewOrderBox.k83", "合约调整提醒").ToString();
                    name = QuoteAPI.GetSymbolName(symbol);
                    tip = I4Framework.Func.GetResource("NewOrderBox.k84", "合约经过调整，合约单位为n").ToString();
                    // The adjustment tip shows the instrument's PointValue in place of n.
                    tip = tip.Replace("n", TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue);
                }
                retStr += $"⚠️{tips}" + "\n" + $"{name} {tip}";

                retStr += "\n\n";
            }
            if (type == 4 || type == 5 || type == 6 || type == 7)
            {
                string tips;
                string name;
                string tip;
                {
                    tips = I4Framework.Func.GetResource("NewOrderBox.k87", "严重价外提醒").ToString();
                    name = QuoteAPI.GetSymbolName(symbol);
                    tip = I4Framework.Func.GetResource("NewOrderBox.k88", "合约Delta=n,严重价外").ToString();
                    // m_delta is inserted with its default ToString formatting.
                    tip = tip.Replace("n", m_delta.ToString());
                }
                retStr += $"⚠️{tips}" + "\n" + $"{name} {tip}";

                retStr += "\n\n";
            }
            // The two price flags add plain tips without a symbol name and can appear with any
            // code, including 0.
            if (bBreakRefPrice)
            {
                {
                    string strTip = I4Framework.Func.GetResource("NewOrderBox.CheckBreakRefPrice", "下单价格可能会触发熔断").ToString();
                    retStr += $"⚠️{strTip}";
                }
                retStr += "\n\n";
            }
            if (bOrderPriceShift)
            {
                {
                    string strTip = I4Framework.Func.GetResource("NewOrderBox.OrderPriceShift", "委托价格可能偏移较大").ToString();
                    retStr += $"⚠️{strTip}";
                }
                retStr += "\n\n";
            }

            // With code 0 and both flags false, the result is just this question.
            retStr += I4Framework.Func.GetResource("NewOrderBox.k85", "是否继续下单?").ToString();
            return retStr;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Entry point for every order button. These reads happen before the try block, so an
            // exception from them, such as an empty quantity box, is not caught by this method.
            // The buy and sell handlers that call it catch it themselves.
            decimal price = 0;
            decimal.TryParse(textBox_price.Text, out price);
            int qty = intUpDown_qty.Value.Value;
            // dPrice and the two limits are converted by ConvertToTrade for the symbol, and these
            // converted values, not the raw text, feed the limit-band check below.
            decimal dPrice = TCoreAPI.Util.ConvertToTrade(m_symbol, textBox_price.Text);
            decimal dUpperLimit = TCoreAPI.Util.ConvertToTrade(m_symbol, orderData.UpperLimitPrice);
            decimal dLowerLimit = TCoreAPI.Util.ConvertToTrade(m_symbol, orderData.LowerLimitPrice);
            Func.SystemLogger(LogLevelShortcut.M.ModuleAppSpecial, this, $"[btn_ok_Click] qty={qty} dPrice={dPrice} upperlimitprice={dUpperLimit} lowerlimitprice={dLowerLimit}");
            try
            {
                // && binds tighter than ||, so login is required when orderData.Account is empty,
                // or when no account is selected and the account-name box is also empty. After the
                // notice the window is closed only if its parent is an OrderBoxWindow, and no
                // order is sent either way.
                if (orderData.Account == "" || combobox_account.SelectedItem == null && textBox_accountname.Text == "") //需要登录
                {
                    // This dialog setup, with only the OK button and no checkbox, is repeated for
                    // each blocking message below.
                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.Height = 150;
                    dialog.Width = 300;
                    dialog.checkBox.Visibility = Visibility.Collapsed;
                    var owner = this.Parent as OrderBoxWindow;
                    if (owner != null)
                    {
                        dialog.Owner = owner;
                    }
                    else
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    dialog.ShowDialog();

                    if (owner != null)
                    {
                        UnSubAll();
                        owner.WindowClose();
                    }
                    return;

                }

                // Price checks are skipped for market orders, when the market price box is shown,
                // and when TCSystemName contains JALRELOR in any letter case.
                if (m_orderType != (int)TCQuoteWrapperAPILib.TORDERTYPE.TORDER_TYPE_MARKET && textBox_price_market.Visibility == Visibility.Collapsed && !Func.GetAppGlobalPermanentData("TCSystemName", "").ToUpper().Contains("JALRELOR"))
                {
                    //限价单不能为0或者负数
                    bool priceNotPositive = false;

                    //期权和股票的产品限价单不能为0或者负数
                    if (orderData.Symbol.StartsWith("TC.S") || orderData.Symbol.StartsWith("TC.O"))
                    {
                        // Zero or negative prices block only stock and option symbols outside TAS
                        // mode. A price row counts only when its grid height is not zero. Text
                        // that fails to parse stays 0 and is rejected as well.
                        if (!IsTAS)
                        {
                            if (grid_price.Height != new GridLength(0))
                            {
                                decimal dRealPrice = 0;
                                decimal.TryParse(textBox_price.Text, out dRealPrice);
                                if (dRealPrice <= 0)
                                {
                                    priceNotPositive = true;
                                }
                            }

                            if (grid_limitPrice.Height != new GridLength(0))
                            {
                                decimal dRealLimitPrice = 0;
                                decimal.TryParse(textBox_limitPrice.Text, out dRealLimitPrice);
                                if (dRealLimitPrice <= 0)
                                {
                                    priceNotPositive = true;
                                }
                            }
                            if (grid_stopPrice.Height != new GridLength(0))
                            {
                                decimal dRealStopPrice = 0;
                                decimal.TryParse(textBox_stopPrice.Text, out dRealStopPrice);
                                if (dRealStopPrice <= 0)
                                {
                                    priceNotPositive = true;
                                }
                            }

                            if (priceNotPositive)
                            {
                                TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                dialog.SizeToContent = SizeToContent.Manual;
                                dialog.Height = 170;
                                dialog.Width = 300;
                                dialog.checkBox.Visibility = Visibility.Collapsed;
                                // Here the owner may be any parent Window, not only an
                                // OrderBoxWindow.
                                var owner = this.Parent as Window;
                                if (owner != null)
                                {
                                    dialog.Owner = owner;
                                }
                                else
                                {
                                    dialog.Owner = Application.Current.MainWindow;
                                }
                                dialog.btn_no.Visibility = Visibility.Collapsed;
                                dialog.txtBlock1.Text = "价格不能为 0 或负数，请重新输入";
                                dialog.ShowDialog();

                                // Returning here skips NewOrder, so nothing is sent, and the flag
                                // is left cleared.
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }

                    if (orderData.Symbol.StartsWith("TC.S") || orderData.Symbol.StartsWith("TC.O") || IsTAS)
                    {
                        // The band check also covers TAS orders for any symbol prefix. It blocks
                        // only when both limits are positive, so a price passes whenever either
                        // limit is 0 or below. With limits 9.0 and 11.0, a price of 11.5 is
                        // refused.
                        if (dPrice < dLowerLimit || dPrice > dUpperLimit)
                        {
                            if (dLowerLimit > 0 && dUpperLimit > 0)
                            {
                                //超出涨跌停价格，请重新输入。
                                TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                dialog.SizeToContent = SizeToContent.Manual;
                                dialog.Height = 170;
                                dialog.Width = 300;
                                dialog.checkBox.Visibility = Visibility.Collapsed;
                                var owner = this.Parent as Window;
                                if (owner != null)
                                {
                                    dialog.Owner = owner;
                                }
                                else
                                {
                                    dialog.Owner = Application.Current.MainWindow;
                                }
                                dialog.btn_no.Visibility = Visibility.Collapsed;
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k76", "超出涨跌停价格，请重新输入。").ToString();
                                dialog.ShowDialog();

                                auto_close_order_window = false;
                                return;
                            }

                        }
                    }
                }

                // NewOrder sets auto_close_order_window to true on entry and back to false if it
                // throws. The window is therefore closed below only after a send that did not
                // fail, only when AutoHide is on, and only when the parent is an OrderBoxWindow.
                NewOrder();

                if (AutoHide)
                {
                    if (auto_close_order_window)
                    {
                        OrderBoxWindow win = this.Parent as OrderBoxWindow;
                        if (win != null)
                        {
                            UnSubAll();
                            win.WindowClose();

                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Turns the ticket's controls into order parameters and sends one order. The order type
        /// comes from m_orderType, or from combobox_OrderType's Tag when that field is 0. Time in
        /// force comes from the TIF combo box or, for market orders, from the broker's order-type
        /// matrix, and the iceberg settings may override both.
        /// </summary>
        void NewOrder()
        {
            try
            {
                auto_close_order_window = true;
                int qty = intUpDown_qty.Value.Value;
                var positionEffect = combobox_PositionEffect.SelectedItem as System.Windows.Controls.ComboBoxItem;

                // 4 is used as the position effect when no entry is selected. A Tag that is not an
                // integer throws and ends in the catch.
                int iPositionEffect = 4;
                if (positionEffect != null)
                {
                    iPositionEffect = Int32.Parse(positionEffect.Tag.ToString());
                }
                int orderType = m_orderType;
                int icbType = 0;//冰山单触发方式
                int disclosedQty = 0;//冰山单显示（非）数量
                int timeInForce = 0;//附加订单指定
                string TimeInForceStr = "";//TimeInForce界面下拉框值

                int tick = intUpDown_tick.Value.Value;
                int variance = intUpDown_Variance.Value.Value;

                // A missing TIF selection throws here; the catch logs it and leaves
                // auto_close_order_window false.
                TimeInForceStr = (combobox_TimeInForce.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag.ToString();

                if (orderType == 0)
                {
                    // A null selection in combobox_OrderType throws into the catch in the same
                    // way.
                    orderType = Int32.Parse((combobox_OrderType.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag.ToString());
                    // Each TIF name maps to a fixed code. Any other Tag, including "Iceberg",
                    // leaves timeInForce at 0 for the iceberg logic below.
                    switch (TimeInForceStr)
                    {
                        case "ROD":
                            timeInForce = 1;
                            break;
                        case "IOC":
                            timeInForce = 2;
                            break;
                        case "FOK":
                            timeInForce = 3;
                            break;
                        case "GTC":
                            timeInForce = 4;
                            break;
                        case "GTD":
                            timeInForce = 5;
                            break;
                        case "OPG":
                            timeInForce = 6;
                            break;
                        case "GIS":
                            timeInForce = 7;
                            break;
                        case "TFXQ":
                            timeInForce = 8;
                            break;
                        case "RETRY_IOC":
                            timeInForce = 200;
                            break;
                        case "RETRY_FOK":
                            timeInForce = 300;
                            break;
                        default:
                            break;
                    }
                }
                else if (orderType == (int)TCQuoteWrapperAPILib.TORDERTYPE.TORDER_TYPE_MARKET)
                {
                    // The matrix is an upper-cased string of KEY:V1,V2 pairs separated by
                    // semicolons. For "LIMIT:ROD,IOC;MARKET:IOC,FOK", the MARKET list is [IOC,
                    // FOK], so timeInForce becomes 2. Entries overwrite dict_orderTypeMatrix by
                    // key, but the dictionary is not cleared here, so keys from an earlier call
                    // remain. A pair without a colon throws at item[1].
                    string matrixStr = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 0).ToUpper();
                    Func.SystemLogger(LogLevelShortcut.M.ModuleAppSpecial, this, $"[GetOrderTypeMatrix] brokerid={orderData.BrokerID} account={orderData.Account} symbol={orderData.Symbol} result={matrixStr}");

                    string[] keyvalueList = matrixStr.Split(new char[] { ';' });
                    foreach (string keyvalue in keyvalueList)
                    {
                        if (keyvalue != "")
                        {
                            string[] item = keyvalue.Split(new char[] { ':' });
                            List<string> values = item[1].Split(new char[] { ',' }).ToList();
                            dict_orderTypeMatrix[item[0]] = values;
                        }
                    }
                    //市价：ROD->IOC->FOK
                    if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                    {
                        // A MARKET entry that lists none of ROD, IOC or FOK leaves timeInForce at
                        // 0; only a missing MARKET key falls back to 2.
                        List<string> m_value = dict_orderTypeMatrix["MARKET"];
                        if (m_value.Contains("ROD"))
                        {
                            timeInForce = 1;
                        }
                        else if (m_value.Contains("IOC"))
                        {
                            timeInForce = 2;
                        }
                        else if (m_value.Contains("FOK"))
                        {
                            timeInForce = 3;
                        }
                    }
                    else //都没有 默认IOC
                    {
                        timeInForce = 2;
                    }
                }

                // The Iceberg TIF choice gives icbType 1, with TIF forced to 1, but only for
                // non-market orders while comboBox_iceberg is visible; if those conditions fail,
                // icbType stays 0. Any other TIF choice uses the checkbox path instead, which
                // gives icbType 4 when the box is checked and its panel is visible.
                if (TimeInForceStr == "Iceberg") //冰山单
                {
                    if (orderType != (int)TCQuoteWrapperAPILib.TORDERTYPE.TORDER_TYPE_MARKET && comboBox_iceberg.Visibility == Visibility.Visible)
                    {
                        icbType = 1;
                        // intUpDown_disclose.Value.Value throws when the box is empty, which ends
                        // in the catch with no order sent.
                        disclosedQty = intUpDown_disclose.Value.Value;
                        timeInForce = 1; //TIF=ROD
                    }
                }
                else
                {
                    if (checkBox_iceberg.IsChecked == true && stackPanel_iceberg.Visibility == Visibility.Visible)
                    {
                        icbType = 4;
                        disclosedQty = intUpDown_disclose.Value.Value;
                    }
                }

                // Nothing is sent when qty is not positive or the symbol has none of the handled
                // prefixes. TC.S is tested before TC.F and TC.O, and only the futures and options
                // path passes iPositionEffect.
                if (qty > 0)
                {
                    if (orderData.Symbol.StartsWith("TC.S"))
                    {
                        if (icbType == 4)
                        {
                            // ComboBox_slice index 1 sends disclosedQty negated, so 20 becomes
                            // -20. For an iceberg order, a slice index other than 0 or 1 sends
                            // nothing.
                            if (ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderStock(qty, m_side, orderType, timeInForce, tick, icbType, disclosedQty, 0);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1) //净
                            {
                                int _disclosedQty = -disclosedQty;
                                NewOrderStock(qty, m_side, orderType, timeInForce, tick, icbType, _disclosedQty, 0);
                            }
                        }
                        else if (icbType == 1)
                        {
                            if (ComboBox_slice.SelectedIndex == 0)
                            {
                                // variance is passed only with icbType 1; every other case sends
                                // 0.
                                NewOrderStock(qty, m_side, orderType, timeInForce, tick, icbType, disclosedQty, variance);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1) //净
                            {
                                int _disclosedQty = -disclosedQty;
                                NewOrderStock(qty, m_side, orderType, timeInForce, tick, icbType, _disclosedQty, variance);
                            }
                        }
                        else
                        {
                            // Without an iceberg type, disclosedQty is still 0 here, so the order
                            // carries no displayed quantity.
                            NewOrderStock(qty, m_side, orderType, timeInForce, tick, icbType, disclosedQty, 0);
                        }
                    }
                    else if (orderData.Symbol.StartsWith("TC.F") || orderData.Symbol.StartsWith("TC.O"))
                    {
                        if (icbType == 4)
                        {
                            if (ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderFutureOption(qty, m_side, iPositionEffect, orderType, timeInForce, tick, icbType, disclosedQty, 0);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1) //净
                            {
                                int _disclosedQty = -disclosedQty;
                                NewOrderFutureOption(qty, m_side, iPositionEffect, orderType, timeInForce, tick, icbType, _disclosedQty, 0);
                            }
                        }
                        else if (icbType == 1)
                        {
                            if (ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderFutureOption(qty, m_side, iPositionEffect, orderType, timeInForce, tick, icbType, disclosedQty, variance);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1) //净
                            {
                                int _disclosedQty = -disclosedQty;
                                NewOrderFutureOption(qty, m_side, iPositionEffect, orderType, timeInForce, tick, icbType, _disclosedQty, variance);
                            }
                        }
                        else
                        {
                            NewOrderFutureOption(qty, m_side, iPositionEffect, orderType, timeInForce, tick, icbType, disclosedQty, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag keeps btn_ok_Click from closing the window after a failed
                // send.
                auto_close_order_window = false;
                Func.SystemLogger(LogLevelShortcut.H.ModuleOrderBox, this, $"{ex.Message}" + Environment.NewLine + $"{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 获取GUID
        /// </summary>
        /// <returns></returns>
        string GetGUID()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }


        /// <summary>
        /// 检查产品是否是指数产品
        /// </summary>
        /// <returns></returns>
        private bool IsIndexProduct(string Symbol)
        {
            bool bIndexProduct = false;
            try
            {
                // For TC.F symbols with more than four dot-separated parts, the fifth part
                // decides: "000000" or "008888" count, anything else does not. A TC.F symbol with
                // four or fewer parts always counts, so "TC.F.X.Y" is true, as is
                // "TC.F.X.Y.000000".
                if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.S"))
                {
                    if (Symbol.StartsWith("TC.F"))
                    {
                        string[] info = Symbol.Split(new char[] { '.' });
                        if (info.Length > 4)
                        {
                            if (info[4] == "000000" || info[4] == "008888")
                            {
                                bIndexProduct = true;
                            }
                        }
                        else
                        {
                            bIndexProduct = true;
                        }
                    }
                    else if (Symbol.StartsWith("TC.S"))
                    {
                        // TC.S symbols are matched by substring, so "SSE.000" or "SZSE.399"
                        // anywhere in the symbol counts.
                        if (Symbol.Contains("SSE.000") || Symbol.Contains("SZSE.399"))
                        {
                            bIndexProduct = true;
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Any exception, such as from a null Symbol, makes the method report false.
                bIndexProduct = false;
            }

            return bIndexProduct;
        }


    }
}
