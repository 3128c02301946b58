/*
 * Event handlers for an order-entry control keep the shared orderData model, the control's own
 * fields (m_symbol, m_brokerid, m_account, IsTAS, the remembered slice quantities) and the
 * visibility of its panels in step with the user's input. Changing the account resolves broker and
 * account through the MutilControl maps, then refreshes positions, sliced and iceberg settings,
 * order types and the TAS flag. The price spinner later reads that TAS flag to keep prices between
 * the price limits. The time-in-force, iceberg and stop-profit/loss handlers all read the same
 * config flags to decide whether the stop grid and the slice panels are shown. Every handler logs
 * an exception through Func.SystemLogger and swallows it, so a failure leaves the control in
 * whatever state it had reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Xml.Serialization;

// TCore
using I4Framework;
using TCoreAPI;
using System.Windows.Media.Animation;
using System.Diagnostics.Eventing.Reader;
using Xceed.Wpf.Toolkit;
using static NewOrderBox.OrderBox;


namespace NewOrderBox
{
    /// <summary>
    /// Interaction logic for OrderBox.xaml
    /// </summary>
    public partial class OrderBox : UserControl
    {
        #region 下單box右上角symbol icon鈕
        /// <summary>
        /// 下單box右上角symbol icon 按下加上Lock
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SymbolImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Each click flips symbollock. The flip comes before the next two lines, so the
                // contract textbox and MutilControl.ChangeStateWin both get the new state: locking
                // disables symbol entry and passes true, and unlocking enables it again and passes
                // false.
                if (!symbollock)
                {
                    // The red lock icon is loaded from under Prop.AppDictionariesAPath when the
                    // box becomes locked. If loading it throws, the flag and the textbox keep
                    // their old state, because the flip comes after the load.
                    symbolockimage.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/lock_red22.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    symbollock = !symbollock;
                    textBox_contract.IsEnabled = !symbollock;
                    MutilControl.ChangeStateWin(this, symbollock);
                }
                else
                {
                    // This is the unlock path, with the blue unlocked icon. The same order holds
                    // here: the icon is loaded first and the flag is flipped after it.
                    symbolockimage.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/unlock_blue22.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    symbollock = !symbollock;
                    textBox_contract.IsEnabled = !symbollock;
                    MutilControl.ChangeStateWin(this, symbollock);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with its message and stack trace and not rethrown, so a
                // missing icon file does not break the window.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 委託數量輸入框 控制用 20181234 使用者輸入時 改成手動輸入限定只能輸入整數
        private void intUpDown_qty_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // int.TryParse leaves qty at 0 when parsing fails. Empty or non-numeric text such
                // as "abc" is therefore treated like "0" or "-3" and replaced by qtymin. Any
                // positive number passes unchanged, even one below qtymin.
                int qty = 0;
                int.TryParse(intUpDown_qty.Text, out qty);
                if (qty <= 0)
                {
                    qty = qtymin;
                    // The model and the visible text are set together so they agree after the
                    // reset. Marking the key event handled stops it from travelling on to other
                    // handlers.
                    orderData.Qty = qty;
                    intUpDown_qty.Text = qty.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 20181223 切換委託方式batch畫面時 套用combobox visbility        
        /// <summary>
        /// 切換委託方式batch畫面時 套用combobox visbility
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_sliced_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 makes the disclose box step by sliceqtymin, and index 1 makes it step by
                // 1. For example, with sliceqtymin 5 the box gets increment 5, minimum 5 and value
                // 5. Minimum is set before Value so the new value is not pulled back to the old
                // minimum. Any other index, such as -1 when nothing is selected, leaves the box
                // and combobox_slice_selectindex unchanged.
                if (ComboBox_slice.SelectedIndex == 0)
                {
                    combobox_slice_selectindex = 0;
                    intUpDown_disclose.Increment = sliceqtymin;
                    intUpDown_disclose.Minimum = sliceqtymin;
                    intUpDown_disclose.Value = sliceqtymin;
                }
                else if (ComboBox_slice.SelectedIndex == 1)
                {
                    combobox_slice_selectindex = 1;
                    intUpDown_disclose.Increment = 1;
                    intUpDown_disclose.Minimum = 1;
                    intUpDown_disclose.Value = 1;
                }

                ComboBoxItem item;
                item = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                // After the reset to the default, a remembered quantity is put back, but only when
                // the chosen slice type matches the remembered one. Under a visible Iceberg
                // time-in-force the pair now_iceberg_type/now_iceberg_qty is used; in every other
                // case, including a hidden Iceberg item, nowtype/nowqty is used. For example, with
                // now_iceberg_type 1 and now_iceberg_qty 20, picking index 1 sets the value to 1
                // and then to 20, while picking index 0 keeps sliceqtymin.
                if (item.Tag.ToString() == "Iceberg" && item.Visibility == Visibility.Visible)//切換委託方式batch畫面時
                {
                    if (ComboBox_slice.SelectedIndex == now_iceberg_type)
                    {
                        intUpDown_disclose.Value = now_iceberg_qty;
                    }
                }
                else
                {
                    if (ComboBox_slice.SelectedIndex == nowtype)//進行選擇之畫面時
                    {
                        intUpDown_disclose.Value = nowqty;
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 直接選擇所要交易的帳號 由帳號來查詢出對應的帳號群組 來對應是哪個Broker與哪個Account 
        /// <summary>
        /// 20181211 直接選擇所要交易的帳號
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //20181218 當combobox_account清空時
                if (combobox_account.SelectedItem == null)
                {
                    // A cleared selection blanks the broker, account and name, and clears the
                    // position quantity. This branch skips every refresh step further down, so the
                    // lock icon, the buttons, the order types and the position-effect items keep
                    // their previous state.
                    orderData.BrokerID = "";
                    orderData.Account = "";
                    orderData.AccountName = "";
                    UpdatePositionQty("");
                }
                else
                {
                    // 判斷是選帳號群組列表或是帳號列表
                    ComboBoxItem item = combobox_account.SelectedItem as ComboBoxItem;
                    // A selected item that is not a ComboBoxItem is cleared like an unknown tag.
                    // Unlike a null selection, it still runs the refresh steps that follow.
                    if (item != null)
                    {
                        string tag = item.Tag.ToString();
                        // There are two modes here. While the dropdown is open or acclock is set,
                        // the tag is resolved to a broker and an account and pushed through
                        // SetData. Otherwise, when the selection was set without the dropdown,
                        // SetData is not called: only positions and settings are refreshed, and an
                        // unknown tag clears the account fields.
                        if (isComboboxAccountDropDown || acclock) //20181221 避免設定儲存使用
                        {
                            // 判斷是選帳號群組列表或是帳號列表
                            if (MutilControl.accountGroupMap.ContainsKey(tag))
                            {
                                // m_brokerid and m_account are kept in fields because the later
                                // SetData call and the refresh steps read them together with
                                // m_symbol.
                                m_brokerid = MutilControl.accountGroupMap[tag].BrokerID;
                                m_account = MutilControl.accountGroupMap[tag].Account;
                                //將帳號群組的terms來更新除表單的terms
                                int terms = 0;
                                // OrderType is parsed as the terms value; a non-numeric OrderType
                                // gives 0 terms.
                                int.TryParse(OrderType, out terms);
                                SetData(0, m_account, m_brokerid, m_symbol, 0, terms, "", null, 0, "0", false);
                            }

                            // 判斷是選帳號群組列表或是帳號列表
                            if (MutilControl.accountMap.ContainsKey(tag))
                            {
                                // The two maps are checked one after the other, not as
                                // alternatives. A tag found in both ends up with the account-map
                                // broker and account, and SetData runs twice.
                                m_brokerid = MutilControl.accountMap[tag].BrokerID;
                                m_account = MutilControl.accountMap[tag].Account;
                                int terms = 0;
                                int.TryParse(OrderType, out terms);
                                SetData(0, m_account, m_brokerid, m_symbol, 0, terms, "", null, 0, "0", false);
                            }
                            // The settings key is built from orderData after SetData has run, as
                            // BrokerGroup, a hyphen and Account, for example "G1-A100". The same
                            // key and m_symbol go to both the sliced and the iceberg setting
                            // loaders.
                            UpdatePositionQty(tag);
                            // 套用最新設定
                            SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                            IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                        }
                        else
                        {
                            // 20181218 當改變 combobox_account combobox會讀取群組裡帳號的india 進行更改turnover 所以limit order兩個combo box會馬上改變 
                            if (MutilControl.accountGroupMap.ContainsKey(tag)) // 判斷是選帳號群組列表或是帳號列表
                            {
                                // In this mode the group and account maps only decide whether the
                                // tag is known. Broker and account come from whatever orderData
                                // already holds, because SetData is not called.
                                UpdatePositionQty(tag);
                                // 套用最新設定
                                SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                                IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                            }
                            // 判斷是選帳號群組列表或是帳號列表
                            else if (MutilControl.accountMap.ContainsKey(tag))
                            {
                                UpdatePositionQty(tag);
                                // 套用最新設定
                                SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                                IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                            }
                            else
                            {
                                // The tag matches neither map, so the account fields are blanked,
                                // just as for a cleared selection.
                                UpdatePositionQty("");
                                orderData.Account = "";
                                orderData.AccountName = "";
                                orderData.BrokerID = "";
                            }
                        }
                    }
                    else
                    {
                        UpdatePositionQty("");
                        orderData.Account = "";
                        orderData.AccountName = "";
                        orderData.BrokerID = "";
                    }
                    
                    // The remaining steps run for every selection that is not null, whichever
                    // branch ran above. They refresh the lock icon, the buy/sell/market buttons,
                    // the cover setting and the order-type matrix for the current symbol and side.
                    ShowHideLock(orderData.BrokerID, orderData.Account, m_symbol);
                    SetBuySellMarketButton();
                    ChangeCoverSetting(m_symbol, m_side); // 新功能:Cover下單，切換下單帳戶
                    // 20181224 當combobox_account改變會迴圈所有的 OrderType 以判斷要開啟Market或者Limit 的combobox
                    GetOrderTypeMatrix();


                    // IsTAS depends only on the symbol prefix. buttonSpinner_price_Spin reads it
                    // to decide whether to keep a stepped price between the price limits.
                    if (m_symbol.StartsWith("TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }

                    // 上海 & 上能 開啟新倉與平倉
                    string brokerGroup = "";
                    if (item != null)
                    {
                        // When the item is null, brokerGroup stays empty and matches neither map,
                        // so SubjoinType is read as empty.
                        brokerGroup = item.Tag.ToString();
                    }
                    // This test reads symbolData.Symbol, not m_symbol, and treats any symbol
                    // containing ".SHFE." or ".INE." as eligible for the extra position-effect
                    // items.
                    if (symbolData.Symbol.Contains(".SHFE.") || symbolData.Symbol.Contains(".INE."))
                    {
                        string BrokerGroup = "";
                        if (MutilControl.accountMap.ContainsKey(brokerGroup))
                        {
                            BrokerGroup = MutilControl.accountMap[brokerGroup].GetStringItem("SubjoinType");
                        }
                        else if (MutilControl.accountGroupMap.ContainsKey(brokerGroup))
                        {
                            BrokerGroup = MutilControl.accountGroupMap[brokerGroup].GetStringItem("SubjoinType");
                        }
                                                
                        //SubjoinType 為 ChinaNature 表示為上期所否則為上能
                        if (BrokerGroup == "")
                        {
                            // An empty SubjoinType, including a tag found in neither map, shows
                            // the sixth and seventh position-effect items; any non-empty value
                            // hides them. The items are picked by position, so their order in the
                            // list must not change. Hidden, unlike Collapsed, keeps their layout
                            // space.
                            ComboBoxItem CBItemOpen;
                            CBItemOpen = combobox_PositionEffect.Items[5] as ComboBoxItem;
                            CBItemOpen.Visibility = Visibility.Visible;
                            ComboBoxItem CBItemClose;
                            CBItemClose = combobox_PositionEffect.Items[6] as ComboBoxItem;
                            CBItemClose.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ComboBoxItem CBItemOpen;
                            CBItemOpen = combobox_PositionEffect.Items[5] as ComboBoxItem;
                            CBItemOpen.Visibility = Visibility.Hidden;
                            ComboBoxItem CBItemClose;
                            CBItemClose = combobox_PositionEffect.Items[6] as ComboBoxItem;
                            CBItemClose.Visibility = Visibility.Hidden;
                        }
                    }
                    else // 當symbol非上期所/上能時，將新開/平倉 的combobox選項從列表中去掉
                    {
                        // For any other exchange the same two items are hidden, whatever the
                        // account is.
                        ComboBoxItem CBItemOpen;
                        CBItemOpen = combobox_PositionEffect.Items[5] as ComboBoxItem;
                        CBItemOpen.Visibility = Visibility.Hidden;
                        ComboBoxItem CBItemClose;
                        CBItemClose = combobox_PositionEffect.Items[6] as ComboBoxItem;
                        CBItemClose.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 20190927-J-MK-003 委託條件、TIF三項選單關聯性 
        private void combobox_TimeInForce_DropDownOpened(object sender, EventArgs e)
        {
        }
        #endregion
        #region combobox_TimeInForce選項改變時  判斷是否要展開iceberg
        /// <summary>
        /// combobox_TimeInForce選項改變時  判斷是否要展開iceberg
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_TimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The retry inputs are collapsed first, so they stay hidden unless the RETRY_IOC
                // or RETRY_FOK branch below turns them on again.
                orderData.RetrySettingVisibility = Visibility.Collapsed;
                // When NewOrderBox_Jalrelor is "1", all layout driven by time-in-force is skipped
                // and only the EnableSlicedSetting check at the end runs.
                if (NewOrderBox_Jalrelor != "1")
                {
                    ComboBoxItem item;
                    item = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                    // Iceberg means a sliced order. The panels are shown and the iceberg checkbox
                    // is hidden, because the slicing inputs are always active in this mode.
                    if (item.Tag.ToString() == "Iceberg")
                    {
                        labelqty.Text = Func.GetResource("NewOrderBox.k381", "逐笔委托数量").ToString();
                        checkBox_iceberg.Visibility = Visibility.Hidden;
                        intUpDown_disclose.IsEnabled = true;
                        ComboBox_slice.IsEnabled = true;
                        stackPanel_Variance.Visibility = Visibility.Visible;
                        stackPanel_iceberg.Visibility = Visibility.Visible;
                        // The value is set before the slice index. If changing the index raises
                        // combobox_sliced_SelectionChanged, that handler resets the value to the
                        // type's minimum and then puts now_iceberg_qty back when the index equals
                        // now_iceberg_type, so the result comes out the same.
                        intUpDown_disclose.Value = now_iceberg_qty;
                        ComboBox_slice.SelectedIndex = now_iceberg_type;

                        // Sliced 下單不可使用 OCO 出場 - 方法1：AppConfig.xml 新增 SlicedCanOTOCO item
                        if (m_symbol.StartsWith("TC.S."))
                        {
                            // Symbols starting with "TC.S." only hide the stop grid and keep its
                            // values. When SlicedCanOTOCO is "0", the grid is hidden and the stop
                            // inputs are also unchecked, disabled and zeroed, so no offsets go out
                            // with a sliced order. Its default "1" leaves the grid untouched.
                            grid_stopLossProfit.Visibility = Visibility.Hidden;
                        }
                        else if (Func.GetAppGlobalPermanentData("SlicedCanOTOCO", "1", false) == "0")
                        {
                            grid_stopLossProfit.Visibility = Visibility.Hidden;
                            intUpDown_stopLoss.IsEnabled = false;
                            checkBox_stopLoss.IsChecked = false;
                            intUpDown_stopLoss.Value = 0;
                            intUpDown_stopProfit.IsEnabled = false;
                            checkBox_stopProfit.IsChecked = false;
                            intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else
                    {
                        // For any other time-in-force, the disclose quantity and slice type switch
                        // to the nowqty/nowtype pair. The slicing inputs are enabled only while
                        // the iceberg checkbox is checked.
                        labelqty.Text = Func.GetResource("NewOrderBox.k38", "逐笔委托最大数量").ToString();
                        checkBox_iceberg.Visibility = Visibility.Visible;
                        intUpDown_disclose.Value = nowqty;
                        ComboBox_slice.SelectedIndex = nowtype;
                        stackPanel_Variance.Visibility = Visibility.Hidden;
                        // nowenable equal to 1 shows the iceberg panel; any other value hides it.
                        if (nowenable == 1)
                        {
                            stackPanel_iceberg.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            stackPanel_iceberg.Visibility = Visibility.Hidden;
                        }
                        if (checkBox_iceberg.IsChecked == true)
                        {
                            ComboBox_slice.IsEnabled = true;
                            intUpDown_disclose.IsEnabled = true;
                        }
                        else
                        {
                            ComboBox_slice.IsEnabled = false;
                            intUpDown_disclose.IsEnabled = false;
                        }

                        // 新增兩項 “Retry IOC, Retry FOK” 的輸入框之一 "Limit when submitting"
                        if (item.Tag.ToString() == "RETRY_IOC" || item.Tag.ToString() == "RETRY_FOK")
                        {
                            // The retry labels share one resource text with a [TYPE] placeholder.
                            // For example, the tag RETRY_IOC gives TIFString "IOC", which replaces
                            // [TYPE] in both the times-limit label and the interval label.
                            string TIFString = "";
                            if (item.Tag.ToString().Contains("IOC"))
                            {
                                TIFString = "IOC";
                            }
                            else if (item.Tag.ToString().Contains("FOK"))
                            {
                                TIFString = "FOK";
                            }

                            text_retryTimeLimit.Text = Func.GetResource("NewOrderBox.RetryTimesLimit", "连续[TYPE]下单次数上限").ToString().Replace("[TYPE]", TIFString);
                            text_retryTimeInterval.Text = Func.GetResource("NewOrderBox.RetryTimeInterval", "连续[TYPE]下单间隔时间").ToString().Replace("[TYPE]", TIFString);
                            orderData.RetrySettingVisibility = Visibility.Visible;
                        }

                        // Sliced 下單不可使用 OCO 出場，顯示為灰色
                        if (m_symbol.StartsWith("TC.S."))
                        {
                            // Outside Iceberg, the stop grid is hidden for "TC.S." symbols. For
                            // other symbols it is shown only when EnableStopLossProfit is "1", its
                            // default.
                            grid_stopLossProfit.Visibility = Visibility.Hidden;
                        }
                        else if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                        {
                            grid_stopLossProfit.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            grid_stopLossProfit.Visibility = Visibility.Hidden;
                        }
                    }
                }

                // This check runs after both branches, and also when Jalrelor is "1", so an
                // EnableSlicedSetting of "0" overrides any visibility set above. The loop stops at
                // the first item tagged Iceberg, so only that one item is hidden.
                if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "0")
                {
                    foreach (ComboBoxItem comboBoxItem in combobox_TimeInForce.Items)
                    {
                        if (comboBoxItem.Tag.ToString() == "Iceberg")
                        {
                            comboBoxItem.Visibility = Visibility.Hidden;
                            break;
                        }
                    }

                    stackPanel_iceberg.Visibility = Visibility.Hidden;
                    stackPanel_Variance.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion
        #region combobox_TimeInForce  是否展開iceberg【CheckBox 事件】
        /// <summary>
        /// combobox_TimeInForce  是否展開iceberg【CheckBox 事件】
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_iceberg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The disclose and slice inputs follow the checkbox. IsChecked is nullable and is
                // cast here to a plain bool.
                intUpDown_disclose.IsEnabled = (bool)checkBox_iceberg.IsChecked;
                ComboBox_slice.IsEnabled = (bool)checkBox_iceberg.IsChecked;

                // Symbols starting with "TC.S." never show the stop grid, whichever way the
                // checkbox is set.
                if (m_symbol.StartsWith("TC.S."))
                {
                    grid_stopLossProfit.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Sliced 下單不可使用 OCO 出場 - 方法1：AppConfig.xml 新增 SlicedCanOTOCO item
                    if (checkBox_iceberg.IsChecked == true)
                    {
                        // When the box is checked and SlicedCanOTOCO is not "0", the grid
                        // visibility is left as it was.
                        if (Func.GetAppGlobalPermanentData("SlicedCanOTOCO", "1", false) == "0")
                        {
                            grid_stopLossProfit.Visibility = Visibility.Hidden;
                            intUpDown_stopLoss.IsEnabled = false;
                            checkBox_stopLoss.IsChecked = false;
                            intUpDown_stopLoss.Value = 0;
                            intUpDown_stopProfit.IsEnabled = false;
                            checkBox_stopProfit.IsChecked = false;
                            intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                    {
                        // Unchecking brings the stop grid back, but only when EnableStopLossProfit
                        // is "1".
                        grid_stopLossProfit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grid_stopLossProfit.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 數量可過月
        private void intUpDown_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // With a step of 1 the handler returns at once. For any other step it detaches itself
            // and attaches itself again, and it changes no value.
            if (intUpDown_qty.Increment == 1)
            {
                return;
            }

            intUpDown_qty.ValueChanged -= intUpDown_qty_ValueChanged;
            intUpDown_qty.ValueChanged += intUpDown_qty_ValueChanged;
        }
        #endregion

        #region 使用Default Stop Loss / Profit Offset IV *爐石，根據Symbol換算
        /// <summary>
        /// Estimates a stop offset from the implied volatility and the underlying price, and
        /// returns it cut to a whole number: 0 for symbols that are neither futures nor options,
        /// and 0 on any error.
        /// </summary>
        private int GetDefaultTick()
        {
            try
            {
                // t = (IV% / 100) / Sqrt(365)
                // Ｆutures: 波動點數 x = x * t
                // Option: 波動點數 x = x * t * abs(Delta) + 0.5 * (x * t) ^ 2 * gamma
                double dIVPrc = 0;
                // The percent sign is removed before parsing, so "20%" and "20" both give 20. An
                // IV that cannot be parsed gives 0, and then every result is 0.
                double.TryParse(orderData.IV.Replace("%", ""), out dIVPrc);
                dIVPrc = dIVPrc / 100;
                // t is the daily fraction of the yearly volatility. For example, IV 20% gives 0.2
                // divided by √365 ≈ 19.105, so t ≈ 0.010468.
                double t = dIVPrc / Math.Sqrt(365);

                double price = 0;
                double.TryParse(this.price_underlying, out price);
                // x is the expected one-day move in price units. For example, an underlying of
                // 10000 gives x ≈ 104.68. An underlying price that cannot be parsed gives 0.
                double x = price * t;

                if (orderData.Symbol.StartsWith("TC.F"))
                {
                    // For futures the move is returned as it is, and the int cast cuts off the
                    // fraction: 104.68 becomes 104.
                    return (int)x;
                }
                else if (orderData.Symbol.StartsWith("TC.O"))
                {
                    double Delta = 0;
                    double.TryParse(orderData.Delta, out Delta);
                    Delta = Math.Abs(Delta);
                    double Gamma = 0;
                    double.TryParse(orderData.Gamma, out Gamma);
                    // For options the move is scaled by |Delta|, plus a gamma term on x squared.
                    // For example, with x 104.68, Delta -0.5 and Gamma 0.001: 52.34 + 0.5 × 10958
                    // × 0.001 ≈ 52.34 + 5.48 = 57.82, which becomes 57. Delta or Gamma values that
                    // cannot be parsed count as 0.
                    return (int)((x * Delta) + (0.5 * Math.Pow(x, 2) * Gamma));
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return 0;
            }
        }
        #endregion

        #region stopProfit, stopLoss 新增停利/損key-in框停用時，Tick數填0
        /// <summary>
        /// Checking the box fills the stop-profit offset from GetDefaultTick, and unchecking it
        /// zeroes the offset. A confirmation dialog comes first unless the user has turned it off.
        /// </summary>
        private void checkBox_stopProfit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                intUpDown_stopProfit.IsEnabled = (bool)checkBox_stopProfit.IsChecked;

                if (checkBox_stopProfit.IsChecked == true)
                { if (Func.GetAppCommonProperty("DontShowStopLossProfimeltaZolert", "0").ToString() == "0")
                    {
                        // 停利、停損勾選時跳出視窗提醒是否繼續
                        DialogWindow messagebox = new DialogWindow(false);
                        messagebox.Width = 450; messagebox.Height = 250;
                        messagebox.Owner = (Window)this.Parent;
                        // Resource text cannot hold real line breaks, so the literal backslash-n
                        // pairs in the message are turned into CRLF. The default for this key is
                        // empty.
                        messagebox.txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "").ToString().Replace("\\n", "\r\n");
                        messagebox.checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
                        messagebox.checkBox.Visibility = Visibility.Visible;
                        messagebox.checkBox.Margin = new Thickness(22, -5, 0, 20);
                        messagebox.ShowDialog();
                        // On confirm the default offset is filled in. If "don't show" was ticked,
                        // the property is saved as "1", and later checks go straight to the branch
                        // without the dialog.
                        if (messagebox.DialogResult == true)
                        {
                            intUpDown_stopProfit.Value = GetDefaultTick();

                            if (messagebox.checkBox.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("DontShowStopLossProfimeltaZolert", "1", false);
                            }
                        }
                        else
                        {
                            // Cancelling undoes the check: the box is unchecked, the input
                            // disabled and the offset zeroed, as if it had never been ticked.
                            intUpDown_stopProfit.IsEnabled = false;
                            checkBox_stopProfit.IsChecked = false;
                            intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else
                    {
                        intUpDown_stopProfit.Value = GetDefaultTick();
                    }
                }
                else
                {
                    // An unchecked box always sends an offset of 0.
                    intUpDown_stopProfit.Value = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works like the stop-profit handler, but on the stop-loss checkbox and input. It uses the
        /// same dialog text and preference key, and fills the offset from GetDefaultTick.
        /// </summary>
        private void checkBox_stopLoss_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                intUpDown_stopLoss.IsEnabled = (bool)checkBox_stopLoss.IsChecked;

                if (checkBox_stopLoss.IsChecked == true)
                { 
                    if (Func.GetAppCommonProperty("DontShowStopLossProfimeltaZolert", "0").ToString() == "0")
                    {
                        // 停利、停損勾選時跳出視窗提醒是否繼續
                        DialogWindow messagebox = new DialogWindow(false);
                        messagebox.Width = 450; messagebox.Height = 250;
                        messagebox.Owner = (Window)this.Parent;
                        messagebox.txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "").ToString().Replace("\\n", "\r\n");
                        messagebox.checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
                        messagebox.checkBox.Visibility = Visibility.Visible;
                        messagebox.checkBox.Margin = new Thickness(22, -5, 0, 20);
                        messagebox.ShowDialog();
                        // Confirm fills the stop-loss offset and may save the preference; cancel
                        // unchecks, disables and zeroes the input.
                        if (messagebox.DialogResult == true)
                        {
                            intUpDown_stopLoss.Value = GetDefaultTick();

                            if (messagebox.checkBox.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("DontShowStopLossProfimeltaZolert", "1", false);
                            }
                        }
                        else
                        {
                            intUpDown_stopLoss.IsEnabled = false;
                            checkBox_stopLoss.IsChecked = false;
                            intUpDown_stopLoss.Value = 0;
                        }
                    }
                    else
                    {
                        intUpDown_stopLoss.Value = GetDefaultTick();
                    }
                }
                else
                {
                    intUpDown_stopLoss.Value = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region buttonSpinner_qty_Spin
        private void buttonSpinner_qty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // Each spin moves the quantity by one Increment, either way. For example, with
                // Increment 5 and value 3, a decrease gives -2, which the check below raises to
                // qtymin.
                int direction = (e.Direction == SpinDirection.Increase) ? 1 : -1;
                intUpDown_qty.Value += (intUpDown_qty.Increment * direction);
                //20181220 委託數量最少可以為1 不能輸入0 或負數
                if (intUpDown_qty.Value < qtymin)
                {
                    intUpDown_qty.Value = qtymin;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 調整 委託價輸入框 ~ 上+ 下-
        private void buttonSpinner_limitPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int direction;
                if (e.Direction == SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }

                decimal price = 0;
                // Prices are handled as integers scaled by 10^10. For example, "123.45" becomes
                // 1234500000000; dividing by 10^10 gives 123.45 again as a decimal. GetPriceByTick
                // moves it by one tick of the symbol, and the result is scaled back up and shown
                // in the symbol's display format.
                long iPrice = Util.ConvertToTrade(m_symbol, textBox_limitPrice.Text); //20201013 使用最精準的price 下訂，後續由後台自行四捨五入
                decimal.TryParse((iPrice / Math.Pow(10, 10)).ToString(), out price);
                iPrice = (long)(Util.GetPriceByTick(m_symbol, price, direction) * (decimal)Math.Pow(10, 10));
                textBox_limitPrice.Text = Util.ConvertToDisplay(m_symbol, iPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region  調整 觸發價輸入框 ~ 上+ 下-
        private void buttonSpinner_stopPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int direction;
                if (e.Direction == SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }

                decimal price = 0;
                // This is the same tick-step round trip as the limit-price spinner, applied to the
                // stop price box. No price-limit clamp is applied here.
                long iPrice = Util.ConvertToTrade(m_symbol, textBox_stopPrice.Text); //20201013 使用最精準的price 下訂，後續由後台自行四捨五入
                decimal.TryParse((iPrice / Math.Pow(10, 10)).ToString(), out price);
                iPrice = (long)(Util.GetPriceByTick(m_symbol, price, direction) * (decimal)Math.Pow(10, 10));
                textBox_stopPrice.Text = Util.ConvertToDisplay(m_symbol, iPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 調整 委託價輸入框 ~ 上+ 下- : 添加T Ssymbol 找到岬處漲跌幅
        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int direction;
                if (e.Direction == SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }

                decimal price = 0;
                // The same scaled round trip is used here, but the result may then be clamped to
                // the price limits.
                long iPrice = Util.ConvertToTrade(m_symbol, textBox_price.Text); //20201013 使用最精準的price 下訂，後續由後台自行四捨五入
                decimal.TryParse((iPrice / Math.Pow(10, 10)).ToString(), out price);
                iPrice = (long)(Util.GetPriceByTick(m_symbol, price, direction) * (decimal)Math.Pow(10, 10));

                // 傳統期權：限制交易價格不得高於漲停價格與低於跌停價格
                if (IsTAS && PriceUpLimit != long.MinValue && PriceDnLimit != long.MinValue)
                {
                    iPrice = Math.Min(iPrice, PriceUpLimit);
                    iPrice = Math.Max(iPrice, PriceDnLimit);
                }

                textBox_price.Text = Util.ConvertToDisplay(m_symbol, iPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region OCO的TICK輸入框防呆 20191004-J-CM-001 改為增減按鈕
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // m_tick is updated only when the box holds a value. Clearing the box keeps the
                // last tick count.
                if (intUpDown_tick.Value.HasValue)
                {
                    m_tick = intUpDown_tick.Value.Value;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
