/*
 * Adds the context-menu options, layout restore, open-parameter handling, group-account quantities
 * and quick position buttons to a lightweight flash order widget. Item_Click reads the clicked
 * menu item's Tag, sets string flags that hold "0" or "1", and saves them to the user setting file
 * through Util.WriteString or to app-common properties through Func.SetAppCommonProperty. It then
 * re-lays out the affected controls. SetSettingString restores those same flags, the group-account
 * sub-account maps, the symbol and the locked account from a serialized LayoutSave, and defers UI
 * updates to ContextIdle dispatcher callbacks that run after pending layout. SetOpenParameter
 * takes symbol, price, lots and account from the opening event and later picks the first matching
 * trading account. The flat and reverse buttons send market orders for the selected account,
 * limited to enabled sub-accounts when it is a group account.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        /// <summary>
        /// Shared Click handler for the settings context menu. The item's Tag string chooses the
        /// option. Senders that are not a MenuItem, or items with a null Tag, do nothing. For
        /// toggle options, the current IsChecked value decides whether the matching flag becomes
        /// "1" or "0".
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem)) return;
            MenuItem item = (MenuItem)sender;
            if (item.Tag != null)
            {
                string strTag = item.Tag.ToString();
                switch (strTag)
                {
                    #region 報價資訊
                    // Quote panel toggle. Its flag is saved as an app-common property, while the
                    // four button flags below are saved under user_setting_section in the user
                    // setting file.
                    case "QuoteInfo":
                        {
                            if(item.IsChecked == true)
                            {
                                dataGrid_quote.Visibility = Visibility.Visible;
                                // When showing the grid, the scroll-button refresh is queued at
                                // ContextIdle. That priority runs after the pending layout pass,
                                // so UpdateQuoteScrollButton measures the grid after it has become
                                // visible. Hiding the grid refreshes at once.
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                {
                                    UpdateQuoteScrollButton();
                                }));
                                FlashOrderBoxLite_ShowQuoteInfo = "1";
                                // Column widths are reset by timer only on the show path. A
                                // collapsed grid is left as it is.
                                StartSetColumnWidthTimer(dataGrid_quote);
                            }
                            else
                            {
                                dataGrid_quote.Visibility = Visibility.Collapsed;
                                UpdateQuoteScrollButton();
                                FlashOrderBoxLite_ShowQuoteInfo = "0";
                            }
                            Func.SetAppCommonProperty("FlashOrderBoxLite_ShowQuoteInfo", FlashOrderBoxLite_ShowQuoteInfo);
                            break;
                        }
                    #endregion
                    #region 委託介面隱藏FlatButton
                    // The FlatButton, CloseNetButton, LockNetButton and ReverseButton cases follow
                    // the same pattern: set the flag, persist it, then call
                    // ChangeGridFlatReverseWidth so the button strip reflects all four flags
                    // together.
                    case "FlatButton":
                        {
                            if (item.IsChecked == true)
                            {
                                FlashOrderBoxLite_ShowFlatButton = "1";
                            }
                            else
                            {
                                FlashOrderBoxLite_ShowFlatButton = "0";
                            }
                            Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowFlatButton", FlashOrderBoxLite_ShowFlatButton, user_setting_file);
                            // Recomputed after every single toggle, because whether the strip is
                            // visible depends on all four flags and not only this one.
                            ChangeGridFlatReverseWidth();
                            break;
                        }
                    #endregion
                    #region 委託介面隱藏CloseNetButton
                    case "CloseNetButton":
                        {
                            if (item.IsChecked == true)
                            {
                                FlashOrderBoxLite_ShowCloseNetButton = "1";
                            }
                            else
                            {
                                FlashOrderBoxLite_ShowCloseNetButton = "0";
                            }
                            Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowCloseNetButton", FlashOrderBoxLite_ShowCloseNetButton, user_setting_file);
                            ChangeGridFlatReverseWidth();
                            break;
                        }
                    #endregion
                    #region 委託介面隱藏LockNetButton
                    case "LockNetButton":
                        {
                            if (item.IsChecked == true)
                            {
                                FlashOrderBoxLite_ShowLockNetButton = "1";
                            }
                            else
                            {
                                FlashOrderBoxLite_ShowLockNetButton = "0";
                            }
                            Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowLockNetButton", FlashOrderBoxLite_ShowLockNetButton, user_setting_file);
                            ChangeGridFlatReverseWidth();
                            break;
                        }
                    #endregion
                    #region 委託介面隱藏ReverseButton
                    case "ReverseButton":
                        {
                            if (item.IsChecked == true)
                            {
                                FlashOrderBoxLite_ShowReverseButton = "1";
                            }
                            else
                            {
                                FlashOrderBoxLite_ShowReverseButton = "0";
                            }
                            Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowReverseButton", FlashOrderBoxLite_ShowReverseButton, user_setting_file);
                            ChangeGridFlatReverseWidth();
                            break;
                        }
                    #endregion
                    #region 自動追單
                    // Checking this item shows the chase checkbox only when the global
                    // EnableChasingSetting is exactly "1". Otherwise the flag is forced to "0" and
                    // OrderSetting.EnableChase is cleared, so "0" is stored even though the menu
                    // item reads as checked.
                    case "AutoChasing":
                        {
                            if (item.IsChecked == true)
                            {
                                if (Func.GetAppGlobalPermanentData("EnableChasingSetting") == "1")
                                {
                                    checkBox_chase.Visibility = Visibility.Visible;
                                    FlashOrderBoxLite_ShowAutoChasing = "1";
                                }
                                else
                                {
                                    checkBox_chase.Visibility = Visibility.Collapsed;
                                    // Hiding the checkbox also turns chasing off, so no hidden
                                    // checkbox leaves chasing active.
                                    OrderSetting.EnableChase = false;
                                    FlashOrderBoxLite_ShowAutoChasing = "0";
                                }
                            }
                            else
                            {
                                checkBox_chase.Visibility = Visibility.Collapsed;
                                OrderSetting.EnableChase = false;
                                FlashOrderBoxLite_ShowAutoChasing = "0";
                            }
                            Func.SetAppCommonProperty("FlashOrderBoxLite_ShowAutoChasing", FlashOrderBoxLite_ShowAutoChasing);
                            break;
                        }
                    #endregion
                    #region 自動中心價
                    // Passes the checked state straight to SetCenterPrice. No flag is written in
                    // this handler.
                    case "AutoCenterMidPrice":
                        if (item.IsChecked == true)
                        {
                            SetCenterPrice(true);
                        }
                        else
                        {
                            SetCenterPrice(false);
                        }
                        break;
                    #endregion
                    #region 自動中心價-當滑鼠在表格上也自動置中
                    // This item and the next form an exclusive pair: each one checks itself and
                    // unchecks the other. The stored key holds the negated meaning, so choosing
                    // "do auto-center" writes "0" to the DoNotAutoCenterPriceWhenCursorInGrid key.
                    case "DoAutoCenterPriceWhenCursorInGrid":
                        FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid = "0";
                        item_DoAutoCenterPriceWhenCursorInGrid.IsChecked = true;
                        item_DoNotAutoCenterPriceWhenCursorInGrid.IsChecked = false;
                        Util.WriteString(user_setting_section, "FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid", FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid, user_setting_file);
                        break;
                    #endregion
                    #region 自動中心價-當滑鼠在表格上不自動置中
                    // Choosing "do not auto-center" writes "1" to the same key that the previous
                    // case sets to "0".
                    case "DoNotAutoCenterPriceWhenCursorInGrid":
                        FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid = "1";
                        item_DoNotAutoCenterPriceWhenCursorInGrid.IsChecked = true;
                        item_DoAutoCenterPriceWhenCursorInGrid.IsChecked = false;
                        Util.WriteString(user_setting_section, "FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid", FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid, user_setting_file);
                        break;
                    #endregion
                    #region 組帳戶委託下單顯示
                    // This flag is not persisted here; it comes back through SetSettingString from
                    // the layout.
                    case "ShowGroupAccountSetting":
                        if (item.IsChecked == true)
                        {
                            FlashOrderBoxLite_ShowGroupAccountSetting = "1";
                        }
                        else
                        {
                            FlashOrderBoxLite_ShowGroupAccountSetting = "0";
                        }
                        if (FlashOrderBoxLite_ShowGroupAccountSetting == "1")
                        {
                            // The group-account panel is shown only when a trading account is
                            // present and it is a group account. If the flag is "1" but the
                            // account is not a group account, the panel's current visibility is
                            // left unchanged rather than collapsed.
                            if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                            {
                                grid_group_account.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            grid_group_account.Visibility = Visibility.Collapsed;
                        }
                        break;
                    #endregion
                    #region 開啟交易成本檢查
                    // Trade-cost checking flag, saved under user_setting_section like the button
                    // flags.
                    case "CheckTradeCost":
                        if (item.IsChecked == true)
                        {
                            CheckTradeCost = "1";
                        }
                        else
                        {
                            CheckTradeCost = "0";
                        }
                        Util.WriteString(user_setting_section, "CheckTradeCost", CheckTradeCost, user_setting_file);
                        break;
                    #endregion
                    #region 設定為預設
                    // Saves the hosting window's current Width and Height under the fixed section
                    // "FlashOrderBoxLite", not under user_setting_section. Nothing is written when
                    // mdiWindow is null or is not a FrameworkElement.
                    case "SetDefault":
                        if (mdiWindow != null)
                        {
                            FrameworkElement _this = mdiWindow as FrameworkElement;
                            if (_this != null)
                            {
                                Util.WriteString("FlashOrderBoxLite", "Width", _this.Width.ToString(), user_setting_file);
                                Util.WriteString("FlashOrderBoxLite", "Height", _this.Height.ToString(), user_setting_file);
                            }
                        }
                        break;
                    #endregion
                    #region 還原為預設
                    // Passes null for the stored size and for each user-file flag key, and resets
                    // the app-common flags to their defaults, using an empty string when no
                    // default exists. The in-memory flag fields and visible controls are not
                    // updated in this case. The ShowGroupAccountSetting, ShowOrderConfirmWindow,
                    // ReplaceChangePriceToNewOrder and auto-center cursor keys are not touched.
                    case "RestoreDefault":
                        Util.WriteString("FlashOrderBoxLite", "Width", null, user_setting_file);
                        Util.WriteString("FlashOrderBoxLite", "Height", null, user_setting_file);
                        Func.SetAppCommonProperty("FlashOrderBoxLite_ShowQuoteInfo", Func.GetAppCommonDefaultProperty("FlashOrderBoxLite_ShowQuoteInfo", "").ToString());
                        Func.SetAppCommonProperty("FlashOrderBoxLite_ShowBidAskButton", Func.GetAppCommonDefaultProperty("FlashOrderBoxLite_ShowBidAskButton", "").ToString());
                        Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowFlatButton", null, user_setting_file);
                        Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowCloseNetButton", null, user_setting_file);
                        Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowLockNetButton", null, user_setting_file);
                        Util.WriteString(user_setting_section, "FlashOrderBoxLite_ShowReverseButton", null, user_setting_file);
                        Func.SetAppCommonProperty("FlashOrderBoxLite_ShowAutoChasing", Func.GetAppCommonDefaultProperty("FlashOrderBoxLite_ShowAutoChasing", "").ToString());
                        Func.SetAppCommonProperty("FlashOrderBoxLite_ShowATMStrategy", Func.GetAppCommonDefaultProperty("FlashOrderBoxLite_ShowATMStrategy", "").ToString());
                        Func.SetAppCommonProperty("FlashOrderBoxLite_AutoCenterPrice", Func.GetAppCommonDefaultProperty("FlashOrderBoxLite_AutoCenterPrice", "").ToString());
                        Util.WriteString(user_setting_section, "CheckTradeCost", null, user_setting_file);
                        break;
                    #endregion
                    #region 強制改價Function為開啟下單視窗
                    // Persists the option, then publishes a pub-sub message with a fixed name so
                    // subscribers can pick up the new value.
                    case "ShowOrderConfirmWindow":
                        if (item.IsChecked == true)
                        {
                            Util.WriteString(user_setting_section, "ShowOrderConfirmWindow", "1", user_setting_file);
                        }
                        else
                        {
                            Util.WriteString(user_setting_section, "ShowOrderConfirmWindow", "0", user_setting_file);
                        }
                        Func.SendMessage(this, MessageType.SendPubSubMessage, null, "FlashOrderBoxLite_ChangeShowOrderConfirmWindow");
                        break;
                    #endregion
                    #region 改價為回補委託Function
                    // Same persist-and-publish pattern as the previous case.
                    case "ReplaceChangePriceToNewOrder":
                        if (item.IsChecked == true)
                        {
                            Util.WriteString(user_setting_section, "ReplaceChangePriceToNewOrder", "1", user_setting_file);
                        }
                        else
                        {
                            Util.WriteString(user_setting_section, "ReplaceChangePriceToNewOrder", "0", user_setting_file);
                        }
                        Func.SendMessage(this, MessageType.SendPubSubMessage, null, "FlashOrderBoxLite_ReplaceChangePriceToNewOrder");
                        // Each quote row then refreshes its change-price cursor and raises a
                        // change notification for EnableDragChangePrice, so bindings re-read
                        // drag-to-change-price after the option flips.
                        foreach (QuoteDataViewModel data in QuoteDataGridItemsSource)
                        {
                            data.SetChangePriceCursor();
                            data.DoNotify("EnableDragChangePrice");
                        }
                        break;
                        #endregion
                }
            }
        }
        /// <summary>
        /// Lays out the four-column strip that holds the flat, close-net, lock-net and reverse
        /// buttons. The whole strip collapses only when all four flags equal "0". Each column from
        /// 0 to 3 gets a 1* width when its flag is "1" and zero width otherwise. For example, with
        /// only the flat and reverse flags set to "1", columns 0 and 3 each take half the width. A
        /// flag holding neither value, such as null, leaves the strip visible but gives that column
        /// zero width. The grid must define at least four columns; any exception is caught and
        /// ignored.
        /// </summary>
        private void ChangeGridFlatReverseWidth()
        {
            // 建立目前視窗的島狀按鈕顯示狀態
            try
            {
                if (FlashOrderBoxLite_ShowFlatButton == "0" &&
                FlashOrderBoxLite_ShowCloseNetButton == "0" &&
                FlashOrderBoxLite_ShowLockNetButton == "0" &&
                FlashOrderBoxLite_ShowReverseButton == "0")
                {
                    grid_flat_reverse.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_flat_reverse.Visibility = Visibility.Visible;
                }

                if (FlashOrderBoxLite_ShowFlatButton == "1")
                {
                    grid_flat_reverse.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    grid_flat_reverse.ColumnDefinitions[0].Width = new GridLength(0);
                }

                if (FlashOrderBoxLite_ShowCloseNetButton == "1")
                {
                    grid_flat_reverse.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    grid_flat_reverse.ColumnDefinitions[1].Width = new GridLength(0);
                }

                if (FlashOrderBoxLite_ShowLockNetButton == "1")
                {
                    grid_flat_reverse.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    grid_flat_reverse.ColumnDefinitions[2].Width = new GridLength(0);
                }

                if (FlashOrderBoxLite_ShowReverseButton == "1")
                {
                    grid_flat_reverse.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    grid_flat_reverse.ColumnDefinitions[3].Width = new GridLength(0);
                }
            }
            catch { }
        }

        // 快速委託視窗設定
        public override void SetSettingString(string setting)
        {
            // Restores the widget from a saved layout string. The raw string is kept in m_setting,
            // and the parsed LayoutSave replaces layoutSave before any field is read.
            m_setting = setting;
            layoutSave = layoutSave.Deserializable<LayoutSave>(setting);
            viewModel.NumberSetterControlViewModel.NumberSetterOperatingType = layoutSave.NumberSetterOperatingType;
            // The locked broker and account are restored only as a pair. If either one is null,
            // both lock fields keep their earlier values.
            if (layoutSave.LockBrokerID != null && layoutSave.LockAccountID != null)
            {
                lock_brokerID = layoutSave.LockBrokerID;
                lock_accountID = layoutSave.LockAccountID;
            }
            if (layoutSave.GroupOrderQty != null)
            {
                // GroupOrderQty is re-serialized and parsed as a JSON array of objects. An element
                // with GroupAccount sets m_groupBrokerAcc, and the last such element wins. An
                // element with BrokerAccount updates the per-sub-account maps keyed by that
                // account string.
                var list_qty = JsonConvert.DeserializeObject(layoutSave.GroupOrderQty.ToString()) as JArray;
                if (list_qty != null)
                {
                    foreach (JObject item in list_qty)
                    {
                        if (item["GroupAccount"] != null)
                        {
                            m_groupBrokerAcc = item["GroupAccount"].ToString();
                        }
                        else if (item["BrokerAccount"] != null)
                        {
                            // OrderQty is stored only when it parses as an int; otherwise the map
                            // keeps any earlier quantity for that account. For example,
                            // {"BrokerAccount":"K","OrderQty":"3","Enable":false} sets the
                            // quantity for "K" to 3 and its enable flag to false.
                            int qty = 1;
                            if (item["OrderQty"] != null && int.TryParse(item["OrderQty"].ToString(), out qty))
                            {
                                dict_subAcc_qty[item["BrokerAccount"].ToString()] = qty;
                            }
                            if (item["Enable"] != null)
                            {
                                dict_subAcc_enable[item["BrokerAccount"].ToString()] = (bool)item["Enable"];
                            }
                        }
                    }
                }
            }
            // The flag keeps its current value when the layout lacks it. The menu item, if it
            // exists yet, is then synced to the flag.
            if (layoutSave.ShowGroupAccountSetting != null)
            {
                FlashOrderBoxLite_ShowGroupAccountSetting = layoutSave.ShowGroupAccountSetting;
            }
            if (item_ShowGroupAccountSetting != null)
            {
                if (FlashOrderBoxLite_ShowGroupAccountSetting == "1")
                {
                    item_ShowGroupAccountSetting.IsChecked = true;
                }
                else
                {
                    item_ShowGroupAccountSetting.IsChecked = false;
                }
            }
            if (!string.IsNullOrEmpty(layoutSave.Symbol))
            {
                // IsTAS is set from the symbol prefix before the symbol is resolved.
                if(layoutSave.Symbol.StartsWith("TC.F.INE.scTAS"))
                {
                    this.IsTAS = true;
                }
                else
                {
                    this.IsTAS = false;
                }
                // Symbol lookup and ApplySymbol are queued at ContextIdle. If the lookup returns
                // null, the symbolInfo the widget already held is still applied.
                // UpdateGroupAccountEnableStatus runs only when the lookup succeeds.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    Puzzle.Predefine.Domains.SymbolInfoBase symbolInfo = this.SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);
                    if (symbolInfo != null)
                    {
                        this.symbolInfo = symbolInfo;
                        UpdateGroupAccountEnableStatus();
                    }
                    if (this.symbolInfo != null)
                    {
                        ApplySymbol(this.symbolInfo);
                    }
                }));
            }
            // Tag is set synchronously on the UI thread through Dispatcher.Invoke, so this_tag
            // holds the restored tag's text before the method continues.
            Dispatcher.Invoke(new Action(() => {
                Tag = layoutSave.Tag;
                this_tag = Tag.ToString();
            }));
            // Only the exact string "1" turns symbol syncing on; any other value, including null,
            // turns it off.
            if (layoutSave.SyncSymbol == "1")
            {
                this.SyncSymbol = true;
            }
            else
            {
                this.SyncSymbol = false;
            }
            this.viewModel.LockAccount = layoutSave.LockAcc;
            // A saved quantity of zero or less leaves the number setter's current value unchanged.
            if(layoutSave.OrderQty > 0)
            {
                this.viewModel.NumberSetterControlViewModel.CurrentNumber = layoutSave.OrderQty;
            }

            // Each display flag is overwritten only when the layout has that field; missing fields
            // keep the values already in memory.
            if (layoutSave.FlashOrderBoxLite_ShowQuoteInfo != null)
            {
                this.FlashOrderBoxLite_ShowQuoteInfo = layoutSave.FlashOrderBoxLite_ShowQuoteInfo;
            }
            if (layoutSave.FlashOrderBoxLite_ShowFlatButton != null)
            {
                this.FlashOrderBoxLite_ShowFlatButton = layoutSave.FlashOrderBoxLite_ShowFlatButton;
            }
            if (layoutSave.FlashOrderBoxLite_ShowCloseNetButton != null)
            {
                this.FlashOrderBoxLite_ShowCloseNetButton = layoutSave.FlashOrderBoxLite_ShowCloseNetButton;
            }
            if (layoutSave.FlashOrderBoxLite_ShowLockNetButton != null)
            {
                this.FlashOrderBoxLite_ShowLockNetButton = layoutSave.FlashOrderBoxLite_ShowLockNetButton;
            }
            if (layoutSave.FlashOrderBoxLite_ShowReverseButton != null)
            {
                this.FlashOrderBoxLite_ShowReverseButton = layoutSave.FlashOrderBoxLite_ShowReverseButton;
            }
            if (layoutSave.FlashOrderBoxLite_ShowAutoChasing != null)
            {
                this.FlashOrderBoxLite_ShowAutoChasing = layoutSave.FlashOrderBoxLite_ShowAutoChasing;
            }
            if (layoutSave.FlashOrderBoxLite_AutoCenterPrice != null)
            {
                this.FlashOrderBoxLite_AutoCenterPrice = layoutSave.FlashOrderBoxLite_AutoCenterPrice;
            }
            if (layoutSave.CheckTradeCost != null)
            {
                this.CheckTradeCost = layoutSave.CheckTradeCost;
            }
            // Applying the flags to the UI and rebuilding the menu are queued at ContextIdle.
            // list_menuItem is cleared first so SetSettingItem starts from an empty list.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                UpdateFunctionVisibilityBySetting();
                list_menuItem.Clear();
                SetSettingItem();
            }));
            // Runs synchronously, so it sees the restored lock fields before the queued callbacks
            // above have run.
            UpdateLockAccountStatus();
        }
        /// <summary>
        /// Applies the loaded flags by hiding controls only. A "1" for the quote panel does not
        /// show it here, so it keeps whatever visibility it already had.
        /// </summary>
        private void UpdateFunctionVisibilityBySetting()
        {
            if (FlashOrderBoxLite_ShowQuoteInfo == "0")
            {
                dataGrid_quote.Visibility = Visibility.Collapsed;
                UpdateQuoteScrollButton();
            }
            ChangeGridFlatReverseWidth();
            if (FlashOrderBoxLite_ShowAutoChasing == "0")
            {
                checkBox_chase.Visibility = Visibility.Collapsed;
                OrderSetting.EnableChase = false;
            }
            // The chase checkbox is hidden and chasing turned off when either the local flag or
            // the global EnableChasingSetting is "0". Unlike Item_Click, which requires the global
            // value to be exactly "1", any other global value, such as empty, does not hide it
            // here.
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting") == "0")
            {
                checkBox_chase.Visibility = Visibility.Collapsed;
                OrderSetting.EnableChase = false;
            }
        }

        /// <summary>
        /// Turns each group sub-account on or off by matching the symbol's prefix against a letter
        /// in the account's AccountType: "TC.S." needs "S", "TC.F." needs "F" and "TC.O." needs
        /// "O". For example, on a "TC.F." symbol, an account whose type contains "F" is enabled,
        /// and the same account becomes disabled on a "TC.S." symbol unless its type also contains
        /// "S". Both IsEnabled and Enable are overwritten. Nothing changes while symbolInfo is
        /// null, and exceptions are logged.
        /// </summary>
        private void UpdateGroupAccountEnableStatus()
        {
            try
            {
                if (symbolInfo != null)
                {
                    foreach(var account in accountDatas)
                    {
                        if (Symbol.StartsWith("TC.S.") && account.AccountType.Contains("S"))
                        {
                            account.IsEnabled = true;
                            account.Enable = true;
                        }
                        else if (Symbol.StartsWith("TC.F.") && account.AccountType.Contains("F"))
                        {
                            account.IsEnabled = true;
                            account.Enable = true;
                        }
                        else if (Symbol.StartsWith("TC.O.") && account.AccountType.Contains("O"))
                        {
                            account.IsEnabled = true;
                            account.Enable = true;
                        }
                        else
                        {
                            account.IsEnabled = false;
                            account.Enable = false;
                        }
                    }
                }
            }
            catch(Exception ex) {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Refreshes the total-quantity text. A positive qty on a fixed-quantity group account is
        /// first copied into every sub-account's QtyOrMultiplier; the default of -1 skips that
        /// step.
        /// </summary>
        public void UpdateGroupAccountOrderQty(int qty = -1) {
            if (qty > 0 && m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.GroupAccount && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FixedQty)
            {
                foreach (var account in accountDatas)
                {
                    account.QtyOrMultiplier = qty;
                }
            }
            // For group accounts, each sub-account recalculates its OrderQty and only enabled ones
            // are summed. For example, with enabled quantities of 2 and 3 and a disabled quantity
            // of 4, the total shown is 5. Other accounts show the number setter's current value
            // instead.
            if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
            {
                int total_qty = 0;
                foreach (var account in accountDatas)
                {
                    account.CalcOrderQty();
                    if (account.Enable)
                    {
                        total_qty = total_qty + account.OrderQty;
                    }
                }
                // The sum is computed now and captured by the queued delegate, which only writes
                // it to the text box at ContextIdle.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    text_totalOrderQty.Text = total_qty.ToString();
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    text_totalOrderQty.Text = viewModel.NumberSetterControlViewModel.CurrentNumber.ToString();
                }));
            }
        }

        // OrderBox2輕量版設定
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // Applies the open request: base handling and column settings first, so they take
            // effect even when no symbol is supplied and the method returns early.
            try
            {
                base.SetOpenParameter(openWidgetEventPlatformArgs);
                RestoreColumnSetting();
                if (string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol))
                {
                    commonLogs.Debug(this, "[SetOpenParameter] Symbol is null");
                    return;
                }
                m_symbol = openWidgetEventPlatformArgs.Symbol;
                Puzzle.Predefine.Domains.SymbolInfoBase symbolInfo = this.SymbolInfoService.GetSymbolInfo(m_symbol);
                if (symbolInfo != null)
                {
                    // Tick size is updated only when the symbol resolves; otherwise m_ticksize
                    // keeps its previous value.
                    m_ticksize = symbolInfo.TickSize;
                }
                m_price = openWidgetEventPlatformArgs.Price;
                // Lots may be negative, and the absolute value is kept, so -2 becomes a quantity
                // of 2.
                m_qty = Math.Abs(openWidgetEventPlatformArgs.Lots);
                string strBroker = openWidgetEventPlatformArgs.BrokerId;
                string strAccount = openWidgetEventPlatformArgs.AccountId;
                // Empty broker or account values do not overwrite values already held in m_broker
                // and m_account.
                if (!string.IsNullOrEmpty(strBroker))
                {
                    m_broker = strBroker;
                }
                if (!string.IsNullOrEmpty(strAccount))
                {
                    m_account = strAccount;
                }
                this.SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
                // Symbol-change events are subscribed to only when syncing is on and the
                // change-symbol platform exists. The sync state is sent to symbol search in either
                // case.
                if (this.SyncSymbol && changeSymbolPlatform != null)
                {
                    changeSymbolPlatform.Subscribe(OnChangeSymbol);
                }
                SendSetSyncSymbolMessageToSymbolSearch();
                if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                {
                    // Account selection is queued at ContextIdle. It takes the first trading
                    // account with the requested broker and account whose OrderExchange equals the
                    // symbol's exchange code or lists it in a colon-separated value, and whose
                    // symbol types include this symbol's type. For example, OrderExchange "A:B"
                    // matches exchange code "B".
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        commonLogs.Debug(this, "[SetOpenParameter] m_broker=" + m_broker + " m_account=" + m_account);
                        if (symbolInfo != null)
                        {
                            foreach (TradingAccount account in TradeAPI.GetTradingAccount())
                            {
                                if (account.BrokerId == m_broker && account.AccountId == m_account)
                                {
                                    if(account.OrderExchange == symbolInfo.ExchangeInfo.Code || account.OrderExchange.Split(':').Contains(symbolInfo.ExchangeInfo.Code))
                                    {
                                        if(account.SymbolTypeHashSet.Contains(symbolInfo.SymbolType))
                                        {
                                            ApplyTradingAccount(account);
                                            commonLogs.Debug(this, "[SetOpenParameter] 1 TradingAccountSelected AcceptTradingAccount" + account.BrokerId + " " + account.AccountId);
                                            AcceptTradingAccount(account);
                                            // m_qty holds the opening lots while
                                            // GetTradePreferenceSetting runs and is zeroed once it
                                            // returns. preference_tradingAccount is cleared
                                            // beforehand.
                                            m_qty = Math.Abs(openWidgetEventPlatformArgs.Lots);
                                            preference_tradingAccount = null;
                                            GetTradePreferenceSetting(m_symbol);
                                            m_qty = 0;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            commonLogs.Debug(this, "[SetOpenParameter] symbolInfo is null");
                        }
                        // The requested broker and account are cleared after the attempt, whether
                        // or not an account matched.
                        m_broker = "";
                        m_account = "";
                    }));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Only a SymbolInfoBase parameter is applied; any other parameter type is ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if(parameter is Puzzle.Predefine.Domains.SymbolInfoBase symbolInfo)
            {
                ApplySymbol(symbolInfo);
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            new Thread(delegate () {
            }).Start();
        }

        /// <summary>
        /// Together with MouseEnter, the horizontal scrollbar is shown only while the pointer is
        /// over the viewer.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The mouse wheel scrolls horizontally: a positive Delta of 120 moves the offset 120 units
        /// toward the left.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            (sender as ScrollViewer).ScrollToHorizontalOffset((sender as ScrollViewer).HorizontalOffset - e.Delta);
        }

        /// <summary>
        /// Reverses the selected account's net position on the current symbol with a market order.
        /// It does nothing without a selected account or symbol, or when SumQty is zero.
        /// </summary>
        private void btn_reverse_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAccount != null && !String.IsNullOrEmpty(this.Symbol) && SelectedAccount.SumQty != 0)
            {
                List<string> list_acc = new List<string>();
                // For group accounts, the enabled sub-accounts are passed as "BrokerID-Account"
                // strings, and nothing is sent when none are enabled. For other accounts, the list
                // is passed empty.
                if (m_tradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                {
                    foreach (var account in accountDatas)
                    {
                        if (account.Enable)
                        {
                            list_acc.Add(account.BrokerID + "-" + account.Account);
                        }
                    }
                    if (list_acc.Count == 0)
                    {
                        return;
                    }
                }
                // The time-in-force tag is read from the combo box's selected item, which the
                // selection handler keeps at index 0.
                string str_tif = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                TimeInForce timeInForce = SwitchTimeInForce(str_tif);
                var jObject = new JObject();
                // UserKey3 marks the order with this widget's name, and the JSON is serialized
                // without indentation.
                jObject["UserKey3"] = "FlashOrderBoxLite";
                
                TradeAPI.ReverseNetPosition(SelectedAccount.BrokerID, SelectedAccount.Account, this.Symbol, OrderType.Market, timeInForce, jObject.ToString(Formatting.None), list_acc);
                // 反轉
            }
        }

        /// <summary>
        /// Closes all positions for the selected account and symbol with a market order. Unlike
        /// reverse, it checks LongQty and ShortQty separately rather than SumQty. Group accounts
        /// are limited to enabled sub-accounts, and nothing is sent when none are enabled.
        /// </summary>
        private void btn_flat_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAccount != null && !String.IsNullOrEmpty(this.Symbol) && (SelectedAccount.LongQty != 0 || SelectedAccount.ShortQty != 0))
            {
                List<string> list_acc = new List<string>();
                if (m_tradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                {
                    foreach (var account in accountDatas)
                    {
                        if (account.Enable)
                        {
                            list_acc.Add(account.BrokerID + "-" + account.Account);
                        }
                    }
                    if (list_acc.Count == 0)
                    {
                        return;
                    }
                }
                string str_tif = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                TimeInForce timeInForce = SwitchTimeInForce(str_tif);
                var jObject = new JObject();
                jObject["UserKey3"] = "FlashOrderBoxLite";
                TradeAPI.CloseAllPosition(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, OrderType.Market, timeInForce, jObject.ToString(Formatting.None), list_acc);
                // 平倉
            }
        }

        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (myDataGrid.SelectedItem != null)
            {
                // The "as" cast leaves m_data null when the selected item is not a
                // QuoteDataViewModel.
                m_data = myDataGrid.SelectedItem as QuoteDataViewModel;
            }
            else
            {
                m_data = null;
            }
        }

        /// <summary>
        /// Index 0 of the time-in-force combo box is a display slot. Picking another entry copies
        /// that entry's Tag and localized label (resource key "FlashOrderBox." plus the tag) into
        /// item 0, then selects index 0 again.
        /// </summary>
        private void combobox_TimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the selection to index 0 raises this handler again, and this early return
            // stops that second pass.
            if (combobox_TimeInForce.SelectedIndex == 0)
            {
                return;
            }
            if (combobox_TimeInForce.SelectedItem != null)
            {
                ComboBoxItem selectedItem = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                ComboBoxItem firstItem = combobox_TimeInForce.Items[0] as ComboBoxItem;
                firstItem.Tag = selectedItem.Tag.ToString();
                firstItem.Content = Func.GetResource("FlashOrderBox." + selectedItem.Tag.ToString(), "").ToString();
                if (combobox_TimeInForce.SelectedIndex != 0)
                {
                    combobox_TimeInForce.SelectedIndex = 0;
                }
                // Records a usage statistic with the chosen tag, once per real choice, because the
                // index-0 pass returns before reaching here.
                SendStatisticsData("ComboBox_combobox_TimeInForce," + selectedItem.Tag?.ToString());
            }
        }

        /// <summary>
        /// Places a buy using the current bid string from QuoteSummary as the price, logs that
        /// price and records a usage statistic.
        /// </summary>
        private void btn_buy_bid_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Bid;
            commonLogs.Debug(this, "[btn_buy_bid_Click] strPrice = " + strPrice);
            NewOrder((int)AskOrBid.Bid, (int)TradeType.Buy, strPrice);
            SendStatisticsData("Button_btn_buy_bid");
        }

        /// <summary>
        /// Same as the buy-at-bid handler but with the sell trade type, still priced at the current
        /// bid.
        /// </summary>
        private void btn_sell_bid_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Bid;
            commonLogs.Debug(this, "[btn_sell_bid_Click] strPrice = " + strPrice);
            NewOrder((int)AskOrBid.Bid, (int)TradeType.Sell, strPrice);
            SendStatisticsData("Button_btn_sell_bid");
        }
    }
}
