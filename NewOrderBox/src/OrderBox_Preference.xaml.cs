/*
 * Sets the order panel's slicing controls and trading-preference fields for the current symbol.
 * SlicedSetting looks up a slicing rule in an INI file. It searches the broker-account section, or
 * the ALL section when no section name contains the account or the account is null or "-", trying
 * the full symbol, then a four-part wildcard product, then a product class, and falls back to
 * GetDefauleSlicedSetting. The rule is parsed into the nowenable, nowtype and nowqty fields, which
 * then drive the iceberg panel, disclose spinner and slice combo. GetTradePreferenceSetting
 * applies stored order type, quantity, quantity step and position effect from
 * Util.GetTradePreferenceSetting; both methods log and swallow exceptions.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        #region[切單]
        /// <summary>
        /// 外掛切單(新下單頁面)
        /// </summary>
        /// <param name="broker_acc">保管單位帳號</param>
        /// <param name="symbol">終端商品代號</param>
        private void SlicedSetting(string broker_acc, string symbol)
        {
            // Any exception from file reading, lookup or UI updates lands in the outer catch,
            // which only logs, so the controls may be left partly updated.
            try
            {
                // An empty symbol returns before any file is read, leaving the iceberg panel,
                // spinner and slice combo as they were.
                if (symbol == "")
                {
                    return;
                }

                // The first file holds per-account rules; the second is checked only for
                // existence, and only when the first is absent, before handing off to
                // GetDefauleSlicedSetting.
                string strOrderditFile1 = Prop.AppManagerPath + "SlicedSetting.ini";
                string strOrderditFile2 = Prop.AppManagerPath + "SlicedSetting_default.ini";

                //如果symboltype = 34者先轉換為"TCS_XTAI_201_01_9904"格式
                if (this.symbolType == 34)
                {
                    // The conversion happens before the split below, so the wildcard product and
                    // every key match are computed on the converted form.
                    symbol = ConvertSymbol(symbol, this.symbolType);
                }

                //根據帳號區段(沒有該帳號區段時改用ALL)，依序尋找完整商品代號、商品前四段.*、產品類別是否有設定切單，找到即停止搜尋
                List<string> DeriveList = symbol.Split('.').ToList();
                // Builds the wildcard key from the first four dot-separated parts, e.g.
                // "A.B.C.D.E" gives "A.B.C.D.*"; a symbol with fewer than four parts, such as
                // "A.B", gives "".
                string strProduct = (DeriveList.Count < 4) ? "" : DeriveList[0] + "." + DeriveList[1] + "." + DeriveList[2] + "." + DeriveList[3] + ".*";

                // With fewer than four parts, the wildcard key becomes the symbol itself, so the
                // second lookup repeats the first.
                if (strProduct == "")
                {
                    strProduct = symbol;
                }

                // If neither file exists, no branch runs and the slicing controls keep their
                // previous state.
                if (File.Exists(strOrderditFile1))
                {
                    // The path is made absolute before it is passed to ReadSections, ReadKeys and
                    // ReadValue.
                    strOrderditFile1 = new FileInfo(strOrderditFile1).FullName;
                    string[] sections = ReadSections(strOrderditFile1);
                    string account_branch = "";
                    string brokerid_and_account = broker_acc;

                    // A null section list skips the search, leaves account_branch empty and goes
                    // straight to the default lookup below.
                    if (sections != null)
                    {
                        // A null or "-" account cannot select its own section, so the search uses
                        // the ALL section in the final else branch.
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            // Section names are matched by substring, so account "AB1" also
                            // matches a section named "AB12". The keys are then read from the
                            // section named exactly by the account.
                            if (sections.Any(s => s.Contains(brokerid_and_account)))
                            {
                                // Key matching is also by substring, checked in priority order:
                                // full symbol, wildcard product, then FUTURE, OPTION or the stock
                                // and bond classes chosen by prefix. The first match stops the
                                // search.
                                string[] array1_keys = ReadKeys(brokerid_and_account, strOrderditFile1);
                                if (array1_keys != null)
                                {
                                    // The value read uses the symbol itself as the key, even
                                    // though the match was by substring.
                                    if (array1_keys.Any(s => s.Contains(symbol)))
                                    {
                                        account_branch = ReadValue(brokerid_and_account, symbol, strOrderditFile1);
                                    }
                                    else if (array1_keys.Any(s => s.Contains(strProduct)))
                                    {
                                        // Reached only when no key contains the full symbol; reads
                                        // the four-part wildcard entry.
                                        account_branch = ReadValue(brokerid_and_account, strProduct, strOrderditFile1);
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        // Unlike the ALL-section branches, no key-presence check
                                        // comes before this read or the OPTION read below.
                                        account_branch = ReadValue(brokerid_and_account, "FUTURE", strOrderditFile1);
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        account_branch = ReadValue(brokerid_and_account, "OPTION", strOrderditFile1);
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        // For "TC.S." symbols the result of Util.GetBondsType
                                        // picks the class key: "" reads STOCK, "0" reads BOND, "1"
                                        // reads one of the two fixed prefix keys. Any other value
                                        // leaves account_branch empty.
                                        string bond_type = Util.GetBondsType(symbol);

                                        if (bond_type == "")
                                        {
                                            // The class key is read only when some key contains
                                            // "STOCK"; otherwise account_branch stays empty and
                                            // the default lookup runs.
                                            if (array1_keys.Any(s => s.Contains("STOCK")))
                                            {
                                                account_branch = ReadValue(brokerid_and_account, "STOCK", strOrderditFile1);
                                            }
                                        }
                                        else if (bond_type == "0")
                                        {
                                            if (array1_keys.Any(s => s.Contains("BOND")))
                                            {
                                                account_branch = ReadValue(brokerid_and_account, "BOND", strOrderditFile1);
                                            }
                                        }
                                        else if (bond_type == "1")
                                        {
                                            //債券ETF
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                // Keys here are fixed exchange prefixes, matched by
                                                // substring against the symbol rather than against
                                                // the key list.
                                                account_branch = ReadValue(brokerid_and_account, "TC.S.SSE.204", strOrderditFile1);
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                account_branch = ReadValue(brokerid_and_account, "TC.S.SZSE.131", strOrderditFile1);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same search order as the account branch, but against the ALL
                                // section, and each class key is read only if it appears in the
                                // key list.
                                string[] array1_keys = ReadKeys("ALL", strOrderditFile1);
                                if (array1_keys != null)
                                {
                                    if (array1_keys.Any(s => s.Contains(symbol)))
                                    {
                                        account_branch = ReadValue("ALL", symbol, strOrderditFile1);
                                    }
                                    else if (array1_keys.Any(s => s.Contains(strProduct)))
                                    {
                                        account_branch = ReadValue("ALL", strProduct, strOrderditFile1);
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (array1_keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            account_branch = ReadValue("ALL", "FUTURE", strOrderditFile1);
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (array1_keys.Any(s => s.Contains("OPTION")))
                                        {
                                            account_branch = ReadValue("ALL", "OPTION", strOrderditFile1);
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        string bond_type = Util.GetBondsType(symbol);

                                        if (bond_type == "")
                                        {
                                            if (array1_keys.Any(s => s.Contains("STOCK")))
                                            {
                                                account_branch = ReadValue("ALL", "STOCK", strOrderditFile1);
                                            }
                                        }
                                        else if (bond_type == "0")
                                        {
                                            if (array1_keys.Any(s => s.Contains("BOND")))
                                            {
                                                account_branch = ReadValue("ALL", "BOND", strOrderditFile1);
                                            }
                                        }
                                        else if (bond_type == "1")
                                        {
                                            //債券ETF
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                account_branch = ReadValue("ALL", "TC.S.SSE.204", strOrderditFile1);
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                account_branch = ReadValue("ALL", "TC.S.SZSE.131", strOrderditFile1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // ALL-section search used when no usable account was given; for
                            // "TC.S." symbols it branches on position quantities first.
                            string[] array1_keys = ReadKeys("ALL", strOrderditFile1);
                            if (array1_keys != null)
                            {
                                if (array1_keys.Any(s => s.Contains(symbol)))
                                {
                                    account_branch = ReadValue("ALL", symbol, strOrderditFile1);
                                }
                                else if (array1_keys.Any(s => s.Contains(strProduct)))
                                {
                                    account_branch = ReadValue("ALL", strProduct, strOrderditFile1);
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (array1_keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        account_branch = ReadValue("ALL", "FUTURE", strOrderditFile1);
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (array1_keys.Any(s => s.Contains("OPTION")))
                                    {
                                        account_branch = ReadValue("ALL", "OPTION", strOrderditFile1);
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    //切單需求調整 (台灣券,債券ETF)
                                    string bond_type = Util.GetBondsType(symbol);
                                    // When both m_long_qty and m_short_qty are zero, the STOCK key
                                    // is used whatever the bond type is. Otherwise bond type "0"
                                    // or "1" picks BOND or an ETF prefix key, and bond type ""
                                    // finds nothing here.
                                    if (m_long_qty == 0 && m_short_qty == 0)
                                    {
                                        //無庫存
                                        if (array1_keys.Any(s => s.Contains("STOCK")))
                                        {
                                            account_branch = ReadValue("ALL", "STOCK", strOrderditFile1);
                                        }
                                    }
                                    else if (bond_type == "0")
                                    {
                                        if (array1_keys.Any(s => s.Contains("BOND")))
                                        {
                                            account_branch = ReadValue("ALL", "BOND", strOrderditFile1);
                                        }
                                    }
                                    else if (bond_type == "1")
                                    {
                                        //債券ETF
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            account_branch = ReadValue("ALL", "TC.S.SSE.204", strOrderditFile1);
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            account_branch = ReadValue("ALL", "TC.S.SZSE.131", strOrderditFile1);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //如果沒有找到設定時，改以預設切單設定尋找
                    if (account_branch == "")
                    {
                        // An empty result from every step above is replaced by the default-file
                        // lookup for the original broker account and converted symbol.
                        account_branch = GetDefauleSlicedSetting(broker_acc, symbol);
                    }

                    if (account_branch != "")
                    {
                        try
                        {
                            // The rule is comma-separated fields, each taking the value after its
                            // first colon. For example "a:1,b:2,c:5" gives nowenable 1, nowtype 2,
                            // nowqty 5.
                            string[] result = account_branch.Split(',');
                            // The fields are assigned one at a time, so a malformed later field
                            // keeps the earlier new values and leaves the rest at their previous
                            // values.
                            nowenable = Convert.ToInt32(result[0].Split(':')[1]);
                            nowtype = Convert.ToInt32(result[1].Split(':')[1]);
                            nowqty = Convert.ToInt32(result[2].Split(':')[1]);
                        }
                        catch (Exception ex)
                        {
                            // A parse failure is only logged; the visibility and control updates
                            // below still run with whatever values the fields hold.
                            Func.SystemLogger(Define.LogStatus.LogStatus_ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        // Without any rule, slicing is hidden, the slice type is index 0 and the
                        // disclose quantity is 1.
                        nowenable = 0;
                        nowtype = 0;
                        nowqty = 1;
                    }

                    // Only the exact value 1 shows the iceberg panel; 0 and any other number hide
                    // it.
                    if (nowenable == 1)
                    {
                        stackPanel_iceberg.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_iceberg.Visibility = Visibility.Collapsed;
                    }

                    // The spinner and combo follow the checkbox's current state, which is set
                    // elsewhere. A null (indeterminate) state counts as unchecked.
                    if (checkBox_iceberg.IsChecked == true)
                    {
                        intUpDown_disclose.IsEnabled = true;
                        ComboBox_slice.IsEnabled = true;
                    }
                    else
                    {
                        intUpDown_disclose.IsEnabled = false;
                        ComboBox_slice.IsEnabled = false;
                    }

                    // Values are written even when the controls are disabled, so they are ready if
                    // the checkbox is later ticked. A nowtype outside the combo's item range is
                    // not guarded here.
                    intUpDown_disclose.Value = nowqty;
                    ComboBox_slice.SelectedIndex = nowtype;
                }
                else if (File.Exists(strOrderditFile2))
                {
                    string account_branch = "";
                    // Only the default lookup is used on this path; the per-account search is
                    // skipped because its file is missing.
                    account_branch = GetDefauleSlicedSetting(broker_acc, symbol);

                    if (account_branch != "")
                    {
                        try
                        {
                            // Same field parsing and partial-failure behaviour as the per-account
                            // path above.
                            string[] result = account_branch.Split(',');
                            nowenable = Convert.ToInt32(result[0].Split(':')[1]);
                            nowtype = Convert.ToInt32(result[1].Split(':')[1]);
                            nowqty = Convert.ToInt32(result[2].Split(':')[1]);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.LogStatus_ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        nowenable = 0;
                        nowtype = 0;
                        nowqty = 1;
                    }

                    if (nowenable == 1)
                    {
                        stackPanel_iceberg.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_iceberg.Visibility = Visibility.Collapsed;
                    }

                    if (checkBox_iceberg.IsChecked == true)
                    {
                        intUpDown_disclose.IsEnabled = true;
                        ComboBox_slice.IsEnabled = true;
                    }
                    else
                    {
                        intUpDown_disclose.IsEnabled = false;
                        ComboBox_slice.IsEnabled = false;
                    }

                    intUpDown_disclose.Value = nowqty;
                    ComboBox_slice.SelectedIndex = nowtype;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either file path, including from ReadSections or
                // GetDefauleSlicedSetting, end here and are only logged.
                Func.SystemLogger(Define.LogStatus.LogStatus_ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region[交易偏好設定]
        /// <summary>
        /// 查詢交易偏好設定(新下單頁面)
        /// </summary>
        /// <param name="symbol">交易商品代碼</param>
        /// <param name="change_qty">是否為變更委託書(變更委託書不適用)</param>
        public void GetTradePreferenceSetting(string symbol, int qty, bool change_order_type, bool change_qty)
        {
            try
            {
                // Logs the symbol as passed in, before any conversion, next to the caller's
                // quantity.
                Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] Start symbol=" + symbol + " qty=" + qty);
                //如果symboltype = 34者先轉換為"TCS_XTAI_201_01_9904"格式
                if (this.symbolType == 34)
                {
                    // The converted symbol is the one passed to Util.GetTradePreferenceSetting, so
                    // preferences are keyed on the converted form.
                    symbol = ConvertSymbol(symbol, this.symbolType);
                }

                // The returned fields are copied into locals and logged before any of them is
                // applied to the form.
                Util.TradePreferenceInfo pref_result = Util.GetTradePreferenceSetting(symbol);
                string price = pref_result.PRICE;
                int order_qty = pref_result.ORDER_QTY;
                int change_qty_pref = pref_result.CHANGE_QTY;
                string position_effect = pref_result.POSITION_EFFECT;
                Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] CHANGE_QTY=" + change_qty_pref);
                Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] ORDER_QTY=" + order_qty);
                Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] PRICE=" + price);
                Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] POSITION_EFFECT=" + position_effect);

                //委託類型
                if (change_order_type)
                {
                    // When change_order_type is false, m_OrderTypeSelect is left as it was,
                    // whatever the preference holds.
                    if (price != "")
                    {
                        // A non-numeric PRICE throws here and jumps to the catch, which resets
                        // order type, quantity and step.
                        m_OrderTypeSelect = Convert.ToInt32(price);
                        Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] m_OrderTypeSelect=" + m_OrderTypeSelect);
                    }
                    else
                    {
                        m_OrderTypeSelect = 0;
                        Func.SystemLogger(Define.LogStatus.LogStatus_TRA, this, "[GetTradePreferenceSetting] m_OrderTypeSelect=" + m_OrderTypeSelect);
                    }
                }

                //委託數量
                if (qty > 0)
                {
                    // A positive caller quantity always wins over the stored preference.
                    intUpDown_qty.Value = qty;
                }
                else if (change_qty)
                {
                    // When qty is zero or negative and change_qty is false, the quantity spinner
                    // is left unchanged. When change_qty is true, a missing or non-positive
                    // preference quantity falls back to 1.
                    if (order_qty > 0)
                    {
                        intUpDown_qty.Value = order_qty;
                    }
                    else
                    {
                        intUpDown_qty.Value = 1;
                    }
                }

                //[委託數量-調整下限值、主圖相關]
                if (change_qty_pref > 0)
                {
                    // A positive preference sets the spinner step, e.g. 5 makes each click move by
                    // 5; zero or negative resets the step to 1.
                    intUpDown_qty.Increment = change_qty_pref;
                }
                else
                {
                    intUpDown_qty.Increment = 1;
                }

                //新倉平倉
                if (!string.IsNullOrEmpty(position_effect))
                {
                    // An empty or null preference skips this block and keeps the current
                    // position-effect selection.
                    int ind = -1;
                    string my_limittype = "";
                    // Translates the stored preference code into the Tag string used by the combo
                    // items. A code outside "0"–"6" leaves the tag empty, so only an item whose
                    // Tag is "" could match.
                    switch (position_effect)
                    {
                        case "0": my_limittype = "401"; break;
                        case "1": my_limittype = "4"; break;
                        case "2": my_limittype = "5"; break;
                        case "3": my_limittype = "0"; break;
                        case "4": my_limittype = "1"; break;
                        case "5": my_limittype = "2"; break;
                        case "6": my_limittype = "3"; break;
                    }
                    // Compares by each item's Tag text, not by its position. An item whose Tag is
                    // null would throw and send control to the catch below.
                    foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                    {
                        if (item.Tag.ToString() == my_limittype)
                        {
                            ind = combobox_PositionEffect.Items.IndexOf(item);
                            break;
                        }
                    }
                    // With no matching Tag, the first item is selected rather than leaving the
                    // selection unchanged.
                    if (ind == -1)
                    {
                        ind = 0;
                    }
                    combobox_PositionEffect.SelectedIndex = ind;
                }
            }
            catch (Exception ex)
            {
                // The recovery resets quantity to 1 and the step to 1 even when a valid qty was
                // already applied before the failure.
                intUpDown_qty.Increment = 1;
                intUpDown_qty.Value = 1;
                m_OrderTypeSelect = 0;
                Func.SystemLogger(Define.LogStatus.LogStatus_ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
