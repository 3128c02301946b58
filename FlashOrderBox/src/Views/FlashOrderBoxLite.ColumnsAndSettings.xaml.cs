/*
 * Saves and restores the column order and column visibility of the account, position, quote and
 * price grids in the user settings ini file, builds the widget's settings context menu, and
 * serializes the widget layout. Each ColumnDisplayIndexChanged handler writes, at position i, the
 * DisplayIndex of column i whenever the user drags a column. RestoreColumnSetting reads that list
 * back and inverts it, detaching each grid's handler while it assigns DisplayIndex.
 * ChangeGridVisibleByRecord applies saved account column flags and then hides one column depending
 * on the group account's order type. SetSettingItem builds the menu items once and hands them to
 * the MDI window, UpdateSettingItem later re-shows items and panels from the same string flags,
 * and GetSettingString packs those flags and the group order quantities into a LayoutSave string.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using Predefine.Domains.Infrastructure.ConfigData;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Regions;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        #region 加载面板及初始化
        /// <summary>
        /// Applies the saved ColumnVisible flags to the account grid, then hides one column
        /// depending on the group account's order type. The account-type step runs last, so it
        /// overrides the saved flag for that column.
        /// </summary>
        public void ChangeGridVisibleByRecord()
        {
            try
            {
                string columData = TCoreAPI.Util.ReadString(user_setting_section, "ColumnVisible", "", user_setting_file, "utf-8");
                if (columData != "")
                {
                    // Each comma-separated entry is the flag for the column at the same position:
                    // "1" shows it at auto width, and any other text collapses it with zero width.
                    // For "1,0,1", columns 0 and 2 are shown and column 1 is hidden; columns past
                    // the third keep their current state, and entries beyond the column count are
                    // skipped by the bound check.
                    string[] strSplit = columData.Split(',');
                    for (int index = 0; index < strSplit.Length; index++)
                    {
                        if (dataGrid_account.Columns.Count > index)
                        {
                            if (strSplit[index] == "1")
                            {
                                dataGrid_account.Columns[index].Visibility = Visibility.Visible;
                                dataGrid_account.Columns[index].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            else
                            {
                                dataGrid_account.Columns[index].Visibility = Visibility.Collapsed;
                                dataGrid_account.Columns[index].Width = new DataGridLength(0);
                            }
                        }
                    }
                }
                else
                {
                    // With no saved value, every account column is shown at auto width.
                    for (int index = 0; index < dataGrid_account.Columns.Count; index++)
                    {
                        dataGrid_account.Columns[index].Visibility = Visibility.Visible;
                        dataGrid_account.Columns[index].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                    }
                }
                if (m_tradingAccount != null)
                {
                    // Group accounts with the AmountRate order type keep every column as restored;
                    // non-group accounts also skip both inner branches.
                    if (!(m_tradingAccount.AccountGroupType == AccountGroupType.Group && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.AmountRate))
                    {
                        if (m_tradingAccount.AccountGroupType == AccountGroupType.Group && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FixedAmount)
                        {
                            // FixedAmount groups hide column 3, with visibility and width set the
                            // same way as in the loop above.
                            dataGrid_account.Columns[3].Visibility = Visibility.Collapsed;
                            dataGrid_account.Columns[3].Width = new DataGridLength(0);
                        }
                        else if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {
                            // FixedRatio and ManualRatio groups hide column 4 instead; any other
                            // group order type leaves both columns as restored.
                            if (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FixedRatio ||
                                m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.ManualRatio)
                            {
                                dataGrid_account.Columns[4].Visibility = Visibility.Collapsed;
                                dataGrid_account.Columns[4].Width = new DataGridLength(0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the grid keeps whatever was applied
                // before the failure.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Restores column order for the account, position, quote and price grids, and column
        /// visibility for the position and quote grids. Each grid's ColumnDisplayIndexChanged
        /// handler is detached while DisplayIndex is assigned and re-attached afterwards. Otherwise
        /// every assignment would fire the handler and rewrite the saved order halfway through the
        /// restore.
        /// </summary>
        private void RestoreColumnSetting()
        {
            dataGrid_account.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(this.DataGrid_account_ColumnDisplayIndexChanged);
            try
            {
                // ColumnOrder holds, at position i, the DisplayIndex of column i, in the form
                // written by DataGrid_account_ColumnDisplayIndexChanged.
                string columOrder = TCoreAPI.Util.ReadString(user_setting_section, "ColumnOrder", "", user_setting_file, "utf-8");
                if (columOrder != "")
                {
                    string[] strSplit = columOrder.Split(',');
                    // The dictionary inverts that list into display slot → column index. For
                    // "2,0,1" it becomes {2→0, 0→1, 1→2}, so slot 0 gets column 1, slot 1 gets
                    // column 2 and slot 2 gets column 0. A repeated number makes Add throw, and a
                    // missing slot makes the lookup throw; both go to the catch below and end the
                    // account restore there.
                    Dictionary<int, int> Index = new Dictionary<int, int>();
                    for (int j = 0; j < strSplit.Length; j++)
                    {
                        Index.Add(int.Parse(strSplit[j]), j);
                    }
                    // Slots are assigned in ascending order. Moving a column into slot k only
                    // shifts the columns at slot k and above, so the slots already set stay in
                    // place.
                    for (int index = 0; index < Index.Count; index++)
                    {
                        // The bound check compares the display slot with the grid's column count,
                        // so saved slots past the current column count are skipped.
                        if (dataGrid_account.Columns.Count > index)
                        {
                            dataGrid_account.Columns[Index[index]].DisplayIndex = index;
                        }
                    }
                }
                else
                {
                    // With no saved order, the columns are placed in their declaration order.
                    for (int j = 0; j < dataGrid_account.Columns.Count; j++)
                    {
                        dataGrid_account.Columns[j].DisplayIndex = j;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // The handler is re-attached after the try/catch, so it is subscribed again even when
            // the account restore failed.
            dataGrid_account.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.DataGrid_account_ColumnDisplayIndexChanged);
            dataGrid_position.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(this.DataGrid_position_ColumnDisplayIndexChanged);
            // The position, quote and price blocks below are not inside a try block. A non-numeric
            // or out-of-range saved value throws to the caller and leaves that grid's handler
            // detached.
            string columOrderPosition = TCoreAPI.Util.ReadString(user_setting_section, "PositionColumnIndex", "", user_setting_file, "utf-8").ToString();
            if (columOrderPosition != "")
            {
                string[] strSplit = columOrderPosition.Split(',');
                // Uses the same inversion with an array, Index[slot] = column. For "1,2,0" the
                // array becomes [2,0,1], so slot 0 gets column 2, slot 1 gets column 0 and slot 2
                // gets column 1. Any number equal to or above the entry count throws
                // IndexOutOfRangeException.
                int[] Index = new int[strSplit.Length];
                for (int j = 0; j < strSplit.Length; j++)
                {
                    Index[int.Parse(strSplit[j])] = j;
                }
                for (int index = 0; index < Index.Length; index++)
                {
                    // Here the bound check is on the column index, so saved columns the grid no
                    // longer has are skipped.
                    if (dataGrid_position.Columns.Count > Index[index])
                    {
                        dataGrid_position.Columns[Index[index]].DisplayIndex = index;
                    }
                }
            }
            string columVisiblePosition = TCoreAPI.Util.ReadString(user_setting_section, "PositionColumnVisible", "", user_setting_file, "utf-8").ToString();
            if (columVisiblePosition != "")
            {
                // PositionColumnVisible holds one "1"/other flag per column, by column position,
                // with no bound check against the column count.
                string[] strSplit = columVisiblePosition.Split(',');

                for (int index = 0; index < strSplit.Length; index++)
                {
                    switch (index)
                    {
                        // Columns 0, 8 and 9 are always shown whatever their saved flag; every
                        // other column follows its flag.
                        case 0:
                        case 8:
                        case 9:
                            dataGrid_position.Columns[index].Visibility = Visibility.Visible;
                            break;
                        default:
                            dataGrid_position.Columns[index].Visibility = strSplit[index] == "1" ? Visibility.Visible : Visibility.Collapsed;
                            break;
                    }

                    // The menu item whose Tag text equals the column index takes its check mark
                    // from the raw flag. For columns 0, 8 and 9 the check mark can therefore show
                    // unchecked while the column stays visible.
                    foreach (MenuItem menu in contextMenu_position.Items)
                    {
                        if (menu.Tag.ToString() == index.ToString())
                        {
                            menu.IsChecked = strSplit[index] == "1" ? true : false;
                        }
                    }
                }
            }

            dataGrid_position.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.DataGrid_position_ColumnDisplayIndexChanged);

            // Called only after the saved order and visibility have been applied to the position
            // grid.
            this.StartSetColumnWidthTimer(dataGrid_position);

            dataGrid_quote.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(this.DataGrid_quote_ColumnDisplayIndexChanged);
            // The quote grid uses the same order format and inversion, stored under
            // QuoteColumnIndex.
            Object columOrderQuote = TCoreAPI.Util.ReadString(user_setting_section, "QuoteColumnIndex", "", user_setting_file, "utf-8").ToString();
            if (columOrderQuote.ToString() != "")
            {
                string[] strSplit = columOrderQuote.ToString().Split(',');
                int[] Index = new int[strSplit.Length];
                for (int j = 0; j < strSplit.Length; j++)
                {
                    Index[int.Parse(strSplit[j])] = j;
                }
                for (int index = 0; index < Index.Length; index++)
                {
                    if (dataGrid_quote.Columns.Count > Index[index])
                    {
                        dataGrid_quote.Columns[Index[index]].DisplayIndex = index;
                    }
                }
            }

            string columVisibleQuote = TCoreAPI.Util.ReadString(user_setting_section, "QuoteColumnVisible", "", user_setting_file, "utf-8").ToString();
            if (columVisibleQuote != "")
            {
                // Unlike the position grid, no quote column is forced visible; each one follows
                // its flag, and menu items are matched by Tag the same way.
                string[] strSplit = columVisibleQuote.ToString().Split(',');

                for (int index = 0; index < strSplit.Length; index++)
                {
                    dataGrid_quote.Columns[index].Visibility = strSplit[index] == "1" ? Visibility.Visible : Visibility.Collapsed;

                    foreach (MenuItem menu in contextMenu_quote.Items)
                    {
                        if (menu.Tag.ToString() == index.ToString())
                        {
                            menu.IsChecked = strSplit[index] == "1" ? true : false;
                        }
                    }
                }
            }

            dataGrid_quote.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.DataGrid_quote_ColumnDisplayIndexChanged);
            this.StartSetColumnWidthTimer(dataGrid_quote);

            myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(this.MyDataGrid_ColumnDisplayIndexChanged);

            // The price grid restores only its order, because no visibility value is read for it.
            // SetPriceBackground runs only when a saved order exists.
            Object _BidAskColumnIndex = TCoreAPI.Util.ReadString(user_setting_section, "PriceColumnIndex", "", user_setting_file, "utf-8").ToString();
            if (_BidAskColumnIndex.ToString() != "")
            {
                string[] strSplit = _BidAskColumnIndex.ToString().Split(',');
                int[] Index = new int[strSplit.Length];
                for (int j = 0; j < strSplit.Length; j++)
                {
                    Index[int.Parse(strSplit[j])] = j;
                }
                for (int index = 0; index < Index.Length; index++)
                {
                    if (myDataGrid.Columns.Count > Index[index])
                    {
                        myDataGrid.Columns[Index[index]].DisplayIndex = index;
                    }
                }
                SetPriceBackground();
            }

            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.MyDataGrid_ColumnDisplayIndexChanged);
        }

        private void SetPriceBackground()
        {
        }

        /// <summary>
        /// Rebuilds the whole position order list on each drag, with one entry per text or template
        /// column in Columns order holding its DisplayIndex. That is the format
        /// RestoreColumnSetting inverts, and columns of any other type get no entry.
        /// </summary>
        private void DataGrid_position_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            try
            {
                List<int> Index = new List<int>();
                foreach (DataGridColumn col in dataGrid_position.Columns)
                {
                    DataGridColumn value = col as System.Windows.Controls.DataGridTextColumn;
                    if (value != null)
                    {
                        Index.Add(((System.Windows.Controls.DataGridTextColumn)value).DisplayIndex);
                    }
                    else
                    {
                        DataGridColumn value1 = col as System.Windows.Controls.DataGridTemplateColumn;
                        if (value1 != null)
                            Index.Add(((System.Windows.Controls.DataGridTemplateColumn)value1).DisplayIndex);
                    }
                }
                // The target path is built from the application root plus UserSetting.ini rather
                // than taken from user_setting_file.
                string userSetting = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(user_setting_section, "PositionColumnIndex", string.Join(",", Index), userSetting, "utf-8");
            }
            catch (Exception ex)
            {
                // Failures go to the system logger and are not rethrown, so a drag never fails
                // because of the save.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the same scheme for the price grid under PriceColumnIndex. It also calls
        /// SetPriceBackground before saving, so that call follows every reorder as well as the
        /// restore.
        /// </summary>
        private void MyDataGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            try
            {
                List<int> Index = new List<int>();
                for (int index = 0; index < myDataGrid.Columns.Count; index++)
                {
                    var value = myDataGrid.Columns[index];
                    if (value is System.Windows.Controls.DataGridTextColumn)
                    {
                        Index.Add(((System.Windows.Controls.DataGridTextColumn)value).DisplayIndex);
                    }
                    else if (value is System.Windows.Controls.DataGridTemplateColumn)
                    {
                        Index.Add(((System.Windows.Controls.DataGridTemplateColumn)value).DisplayIndex);
                    }
                }
                SetPriceBackground();
                string userSetting = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(user_setting_section, "PriceColumnIndex", string.Join(",", Index), userSetting, "utf-8");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the same scheme as the position handler, saved under QuoteColumnIndex.
        /// </summary>
        private void DataGrid_quote_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            try
            {
                List<int> Index = new List<int>();
                foreach (DataGridColumn col in dataGrid_quote.Columns)
                {
                    DataGridColumn value = col as System.Windows.Controls.DataGridTextColumn;
                    if (value != null)
                    {
                        Index.Add(((System.Windows.Controls.DataGridTextColumn)value).DisplayIndex);
                    }
                    else
                    {
                        DataGridColumn value1 = col as System.Windows.Controls.DataGridTemplateColumn;
                        if (value1 != null)
                            Index.Add(((System.Windows.Controls.DataGridTemplateColumn)value1).DisplayIndex);
                    }
                }
                string userSetting = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(user_setting_section, "QuoteColumnIndex", string.Join(",", Index), userSetting, "utf-8");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one includes every account column whatever its type, so
        /// the list length always equals the column count. The list is written under ColumnOrder to
        /// user_setting_file, and then an UpdateUI message tagged FlashOrderBoxLite_ColumnOrder is
        /// sent. It does not run during RestoreColumnSetting, which detaches it first.
        /// </summary>
        private void DataGrid_account_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            try
            {
                List<int> Index = new List<int>();
                foreach (DataGridColumn gridCol in dataGrid_account.Columns)
                {
                    Index.Add(gridCol.DisplayIndex);
                }
                TCoreAPI.Util.WriteString(user_setting_section, "ColumnOrder", string.Join(",", Index), user_setting_file, "utf-8");
                Func.SendMessage(this, I4Framework.Define.MessageType.UpdateUI, null, "FlashOrderBoxLite_ColumnOrder");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion

        /// <summary>
        /// Serializes the widget's layout through LayoutSave. When the symbol converts to an empty
        /// value, m_setting is returned unchanged, so a widget without a symbol reports the setting
        /// string it already holds instead of a new one.
        /// </summary>
        public override string GetSettingString()
        {
            LayoutSave layout = new LayoutSave();
            layout.Symbol = ConvertToHOT(Symbol);
            if (string.IsNullOrEmpty(layout.Symbol))
            {
                return m_setting;
            }
            layout.NumberSetterOperatingType = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType;
            // When this_tag is null, NoSymbolString is stored instead of the Tag text.
            layout.Tag = this_tag == null ? NoSymbolString : this.Tag.ToString();
            layout.LockAcc = viewModel.LockAccount;
            layout.LockBrokerID = lock_brokerID;
            layout.LockAccountID = lock_accountID;
            // The bool is stored as "1"/"0", the same string form as the other flags.
            layout.SyncSymbol = this.SyncSymbol ? "1" : "0";
            layout.ShowGroupAccountSetting = FlashOrderBoxLite_ShowGroupAccountSetting;
            layout.OrderQty = viewModel.NumberSetterControlViewModel.CurrentNumber;
            layout.FlashOrderBoxLite_ShowQuoteInfo = FlashOrderBoxLite_ShowQuoteInfo;
            layout.FlashOrderBoxLite_ShowFlatButton = FlashOrderBoxLite_ShowFlatButton;
            layout.FlashOrderBoxLite_ShowCloseNetButton = FlashOrderBoxLite_ShowCloseNetButton;
            layout.FlashOrderBoxLite_ShowLockNetButton = FlashOrderBoxLite_ShowLockNetButton;
            layout.FlashOrderBoxLite_ShowReverseButton = FlashOrderBoxLite_ShowReverseButton;
            layout.FlashOrderBoxLite_ShowAutoChasing = FlashOrderBoxLite_ShowAutoChasing;
            layout.FlashOrderBoxLite_AutoCenterPrice = FlashOrderBoxLite_AutoCenterPrice;
            layout.CheckTradeCost = CheckTradeCost;
            // Only fixed-amount group accounts get GroupOrderQty; for every other account it stays
            // unset on the new LayoutSave.
            if (m_tradingAccount != null
                && m_tradingAccount.AccountGroupType == AccountGroupType.Group
                && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FixedAmount)
            {
                // The first array element names the group as broker-account, followed by one
                // object per accountDatas row, giving roughly
                // [{"GroupAccount":"B-G"},{"BrokerAccount":"B-A1","OrderQty":…,"Enable":…},…].
                // Formatting.None keeps it on one compact line.
                JArray jarray = new JArray();
                JObject jobj = new JObject();
                jobj["GroupAccount"] = m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId;
                jarray.Add(jobj);
                foreach (var item in accountDatas)
                {
                    jobj = new JObject();
                    jobj["BrokerAccount"] = item.BrokerID + "-" + item.Account;
                    jobj["OrderQty"] = item.OrderQty;
                    jobj["Enable"] = item.Enable;
                    jarray.Add(jobj);
                }
                layout.GroupOrderQty = jarray.ToString(Formatting.None);
            }

            return layout.Serializable();
        }

        /// <summary>
        /// Requests the active order reports for the current symbol and account, with results
        /// arriving through the Temp_QueryActiveReports callback. It returns without a request when
        /// the account, the symbol or symbolInfo is missing.
        /// </summary>
        private void QueryExecutionReport()
        {
            try
            {
                if (m_tradingAccount == null) return;
                if (string.IsNullOrEmpty(Symbol)) return;
                if (symbolInfo == null) return;
                // The exchange ID is the third dot-separated segment, so "A.B.C.D" gives "C". A
                // symbol with fewer than three segments throws IndexOutOfRangeException, which the
                // catch below logs.
                string exchangeID = Symbol.Split('.')[2];
                // Broker and account come from SelectedAccount rather than the m_tradingAccount
                // checked above. The symbol filter holds only the current symbol.
                TradeAPI.QueryActiveReports(exchangeID, symbolInfo.SymbolType, SelectedAccount.BrokerID, SelectedAccount.Account, new HashSet<string>() { Symbol }, string.Empty, Temp_QueryActiveReports);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #region 右键菜单
        /// <summary>
        /// Builds the settings menu items only when list_menuItem is empty. Later calls skip
        /// construction and hand the existing items, with their current check states, to mdiWindow
        /// again.
        /// </summary>
        private void SetSettingItem()
        {
            if (this.list_menuItem.Count == 0)
            {
                MenuItem item = null;
                item = new MenuItem();
                this.list_menuItem.Add(item);
                // Checkable items use StaysOpenOnClick so several options can be toggled without
                // the menu closing. The initial check comes from the matching string flag being
                // exactly "1", and every item sends clicks to Item_Click with its own Tag.
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_ShowQuoteInfo == "1")
                    item.IsChecked = true;
                item.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu2", @"显示行情总列").ToString();// "显示行情总列";
                item.Tag = "QuoteInfo";
                item.Click += Item_Click;

                #region 交易按钮
                // The flat/reverse parent is neither checkable nor wired to Item_Click; it only
                // groups four checkable sub-items, which go into its Items rather than
                // list_menuItem.
                MenuItem flatReverseItem = new MenuItem();
                this.list_menuItem.Add(flatReverseItem);
                flatReverseItem.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu4", @"显示全平反向按钮").ToString(); ;
                flatReverseItem.Tag = "FlatReverseButton";

                #region 全平
                MenuItem subItem = new MenuItem();
                subItem.IsCheckable = true;
                subItem.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_ShowFlatButton == "1")
                    subItem.IsChecked = true;
                subItem.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Flat", @"全平").ToString();
                subItem.Tag = "FlatButton";
                subItem.Click += Item_Click;
                flatReverseItem.Items.Add(subItem);
                #endregion

                #region 平净仓
                subItem = new MenuItem();
                subItem.IsCheckable = true;
                subItem.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_ShowCloseNetButton == "1")
                    subItem.IsChecked = true;
                subItem.Header = I4Framework.Func.GetResource(@"FlashOrderBox.CloseNet", @"平净仓").ToString();
                subItem.Tag = "CloseNetButton";
                subItem.Click += Item_Click;
                flatReverseItem.Items.Add(subItem);
                #endregion

                #region 锁净仓
                subItem = new MenuItem();
                subItem.IsCheckable = true;
                subItem.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_ShowLockNetButton == "1")
                    subItem.IsChecked = true;
                subItem.Header = I4Framework.Func.GetResource(@"FlashOrderBox.LockNet", @"锁净仓").ToString();
                subItem.Tag = "LockNetButton";
                subItem.Click += Item_Click;
                flatReverseItem.Items.Add(subItem);
                #endregion

                #region 反向
                subItem = new MenuItem();
                subItem.IsCheckable = true;
                subItem.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_ShowReverseButton == "1")
                    subItem.IsChecked = true;
                subItem.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Reverse", @"反向").ToString();
                subItem.Tag = "ReverseButton";
                subItem.Click += Item_Click;
                flatReverseItem.Items.Add(subItem);
                #endregion
                #endregion

                #region 自动追价
                // The auto-chasing item is created only when the global EnableChasingSetting value
                // is "1"; otherwise it is absent from the list entirely.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
                {
                    item = new MenuItem();
                    this.list_menuItem.Add(item);
                    item.IsCheckable = true;
                    item.StaysOpenOnClick = true;
                    if (FlashOrderBoxLite_ShowAutoChasing == "1")
                        item.IsChecked = true;
                    item.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu10", @"显示自动追价").ToString(); ;
                    item.Tag = "AutoChasing";
                    item.Click += Item_Click;
                }
                #endregion

                #region 中间价自动至中设定
                // This parent only groups the auto-center options and has no Click handler of its
                // own.
                item = new MenuItem();
                this.list_menuItem.Add(item);
                item.IsCheckable = false;
                item.StaysOpenOnClick = true;

                item.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu9", @"中间价自动至中").ToString();

                // The enable item and both cursor items are kept in fields rather than locals.
                item_autoCenterPrice = new MenuItem();
                item.Items.Add(item_autoCenterPrice);
                item_autoCenterPrice.IsCheckable = true;
                item_autoCenterPrice.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_AutoCenterPrice == "1")
                {
                    item_autoCenterPrice.IsChecked = true;
                }
                item_autoCenterPrice.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu9.1", @"启用").ToString(); //"启用";
                item_autoCenterPrice.Tag = "AutoCenterMidPrice";
                item_autoCenterPrice.Click += Item_Click;

                item.Items.Add(new Separator());

                // Both cursor options follow the single flag
                // FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid: "0" checks this one and
                // "1" checks the next, while any other value leaves both unchecked. Both are
                // disabled only when FlashOrderBoxLite_AutoCenterPrice is exactly "0".
                item_DoAutoCenterPriceWhenCursorInGrid = new MenuItem();
                item.Items.Add(item_DoAutoCenterPriceWhenCursorInGrid);
                item_DoAutoCenterPriceWhenCursorInGrid.IsCheckable = true;
                item_DoAutoCenterPriceWhenCursorInGrid.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_AutoCenterPrice == "0")
                {
                    item_DoAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
                }
                if (FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid == "0")
                {
                    item_DoAutoCenterPriceWhenCursorInGrid.IsChecked = true;
                }
                item_DoAutoCenterPriceWhenCursorInGrid.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu9.2", @"鼠标停留在买/卖/买单/卖单栏位中，价格序列照样变动").ToString();//"鼠标停留在买/卖/买单/卖单栏位中，价格序列照样变动";
                item_DoAutoCenterPriceWhenCursorInGrid.Tag = "DoAutoCenterPriceWhenCursorInGrid";
                item_DoAutoCenterPriceWhenCursorInGrid.Click += Item_Click;

                item_DoNotAutoCenterPriceWhenCursorInGrid = new MenuItem();
                item.Items.Add(item_DoNotAutoCenterPriceWhenCursorInGrid);
                item_DoNotAutoCenterPriceWhenCursorInGrid.IsCheckable = true;
                item_DoNotAutoCenterPriceWhenCursorInGrid.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_AutoCenterPrice == "0")
                {
                    item_DoNotAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
                }
                if (FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid == "1")
                {
                    item_DoNotAutoCenterPriceWhenCursorInGrid.IsChecked = true;
                }
                item_DoNotAutoCenterPriceWhenCursorInGrid.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu9.3", @"鼠标停留在买/卖/买单/卖单栏位中，价格序列不变动").ToString();// "鼠标停留在买/卖/买单/卖单栏位中，价格序列不变动";
                item_DoNotAutoCenterPriceWhenCursorInGrid.Tag = "DoNotAutoCenterPriceWhenCursorInGrid";
                item_DoNotAutoCenterPriceWhenCursorInGrid.Click += Item_Click;
                #endregion

                #region 群组帐号下单设置
                // The group account item is added to the list but starts collapsed, and
                // UpdateSettingItem does not change its visibility.
                item_ShowGroupAccountSetting = new MenuItem();
                this.list_menuItem.Add(item_ShowGroupAccountSetting);
                item_ShowGroupAccountSetting.IsCheckable = true;
                item_ShowGroupAccountSetting.StaysOpenOnClick = true;
                if (FlashOrderBoxLite_ShowGroupAccountSetting == "1")
                {
                    item_ShowGroupAccountSetting.IsChecked = true;
                }
                item_ShowGroupAccountSetting.Header = I4Framework.Func.GetResource(@"FlashOrderBox.Menu12", @"显示群组帐号设置").ToString(); //"显示群组帐号设置";
                item_ShowGroupAccountSetting.Tag = "ShowGroupAccountSetting";
                item_ShowGroupAccountSetting.Click += Item_Click;
                item_ShowGroupAccountSetting.Visibility = Visibility.Collapsed;
                #endregion

                #region 下单检查交易成本
                // The trade-cost item is created only when the global EnableCheckTradeCost value
                // is "1".
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
                {
                    item = new MenuItem();
                    this.list_menuItem.Add(item);
                    item.IsCheckable = true;
                    item.StaysOpenOnClick = true;
                    if (CheckTradeCost == "1")
                        item.IsChecked = true;
                    item.Header = I4Framework.Func.GetResource(@"FlashOrderBox.CheckTradeCost", @"卖出平仓检查交易成本").ToString(); ;
                    item.Tag = "CheckTradeCost";
                    item.Click += Item_Click;
                }
                #endregion

                #region 显示下单确认视窗
                // item_showOrderConfirm is an existing field that is not created here, and this
                // method does not set its check state.
                this.list_menuItem.Add(item_showOrderConfirm);
                item_showOrderConfirm.IsCheckable = true;
                item_showOrderConfirm.StaysOpenOnClick = true;
                item_showOrderConfirm.Header = I4Framework.Func.GetResource(@"FlashOrderBox.ShowOrderConfirmWindow", @"显示下单确认视窗").ToString();
                item_showOrderConfirm.Tag = "ShowOrderConfirmWindow";
                item_showOrderConfirm.Click += Item_Click;
                #endregion

                // After the separator come two action items whose StaysOpenOnClick is false, so
                // the menu closes after either is chosen.
                this.list_menuItem.Add(new Separator());

                item = new MenuItem();
                this.list_menuItem.Add(item);
                item.IsCheckable = false;
                item.StaysOpenOnClick = false;
                item.Header = I4Framework.Func.GetResource(@"FlashOrderBox.SetDefault", @"设置为默认").ToString(); //"设置为默认";
                item.Tag = "SetDefault";
                item.Click += Item_Click;

                item = new MenuItem();
                this.list_menuItem.Add(item);
                item.IsCheckable = false;
                item.StaysOpenOnClick = false;
                item.Header = I4Framework.Func.GetResource(@"FlashOrderBox.RestoreDefault", @"还原默认").ToString();//"还原默认";
                item.Tag = "RestoreDefault";
                item.Click += Item_Click;
            }
            // This hand-off runs on every call, whether or not the items were built in this call.
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SetSettingItem2(this.list_menuItem);
            }
        }

        /// <summary>
        /// Re-shows menu items by Tag and then reapplies grid and checkbox visibility from the
        /// string flags. It only ever sets menu items to Visible, never Collapsed. Separators are
        /// skipped because the cast to MenuItem gives null, and tags not listed here, such as
        /// ShowGroupAccountSetting, keep their current visibility.
        /// </summary>
        public void UpdateSettingItem()
        {
            try
            {
                foreach (var menuItem in list_menuItem)
                {
                    MenuItem item = (menuItem as MenuItem);
                    if (item != null && item.Tag != null)
                    {
                        if (item.Tag.ToString() == "QuoteInfo" ||
                            item.Tag.ToString() == "MarketBidAskButton" ||
                            item.Tag.ToString() == "BidAskButton" ||
                            item.Tag.ToString() == "FlatReverseButton" ||
                            item.Tag.ToString() == "ATMStrategy")
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else if (item.Tag.ToString() == "AutoChasing")
                        {
                            // The global flag is checked again, so an auto-chasing item is shown
                            // only while EnableChasingSetting is still "1".
                            if (I4Framework.Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                        else if (item.Tag.ToString() == "CheckTradeCost")
                        {
                            if (I4Framework.Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                // The position grid is always made visible. The quote grid is only collapsed when
                // its flag is "0" and is never shown again by this method.
                dataGrid_position.Visibility = Visibility.Visible;
                UpdatePositionScrollButton();
                if (FlashOrderBoxLite_ShowQuoteInfo == "0")
                {
                    dataGrid_quote.Visibility = Visibility.Collapsed;
                    UpdateQuoteScrollButton();
                }
                ChangeGridFlatReverseWidth();
                // The chase checkbox is shown only when both the widget flag and the global
                // EnableChasingSetting are "1"; this method never hides it.
                if (FlashOrderBoxLite_ShowAutoChasing == "1")
                {
                    if (I4Framework.Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
                    {
                        checkBox_chase.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion
    }
}
