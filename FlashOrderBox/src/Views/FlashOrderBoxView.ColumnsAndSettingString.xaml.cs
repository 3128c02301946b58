/*
 * Restores and saves the column layout of four grids (account, position, quote and price) through
 * keys in a user setting INI file. It also turns a per-symbol JSON group order-quantity entry into
 * per-subaccount quantity and enable dictionaries, builds the widget's serialized layout string,
 * and sends report queries. RestoreColumnSetting detaches each grid's ColumnDisplayIndexChanged
 * handler while it applies the saved order, then reattaches it. Those handlers write the grid's
 * current DisplayIndex list back to the same keys. GetSettingString writes the group account and
 * the BrokerAccount, OrderQty and Enable entries that ParseSyncOrderQtyData reads back.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Prism.Ioc;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的交互逻辑
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Returns true only if at least one subaccount entry had an OrderQty that parses as an
        /// int. It returns false when the trading account or symbol info is missing, when no JSON
        /// is stored for the symbol, or when a group header names a different account. The symbol
        /// is indexed up to its fourth dot-separated segment, so it must have at least four.
        /// </summary>
        private bool ParseSyncOrderQtyData()
        {
            if (m_tradingAccount == null)
                return false;

            if (m_symbolInfoBase == null)
                return false;

            bool result = false;
            string[] split_symbol = m_symbolInfoBase.Symbol.Split('.');
            // The lookup key keeps only the first four segments and drops anything after them,
            // e.g. "A.B.C.D.E" becomes "A.B.C.D".
            string str_symbol = $"{split_symbol[0]}.{split_symbol[1]}.{split_symbol[2]}.{split_symbol[3]}";
            string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(m_symbolInfoBase.Symbol).SetPRIADJ;
            // When the instrument defines a price-adjust suffix and the fourth segment ends with
            // it, the suffix is cut off so the key matches the stored entry. For example, segment
            // "1234X" with suffix "X" becomes "1234".
            if (!string.IsNullOrEmpty(SetPRIADJ))
            {
                //去除可能多加上的 PRIADJ ex :CME.F.XAK.20221228P48.00f
                if (split_symbol[3].EndsWith(SetPRIADJ))
                {
                    str_symbol = $"{split_symbol[0]}.{split_symbol[1]}.{split_symbol[2]}.{split_symbol[3].Substring(0, split_symbol[3].Length - SetPRIADJ.Length)}";
                }
            }

            // The dictionary value is raw JSON text. If the key is missing, nothing is parsed, the
            // subaccount dictionaries stay as they were, and the method returns false.
            if (dict_SyncOrderQtyData.TryGetValue(str_symbol, out string v))
            {
                // Only a top-level JSON array is handled. Any other JSON shape is ignored and
                // leaves result false.
                if (JsonConvert.DeserializeObject(v) is JArray ja)
                {
                    foreach (JObject jobj in ja)
                    {
                        // An element that has both GroupAccount and Symbol is treated as the group
                        // header. Elements that have only BrokerAccount are subaccount rows.
                        if (jobj["GroupAccount"] != null && jobj["Symbol"] != null)
                        {
                            // m_groupBrokerAcc is overwritten by every header element, so with
                            // several headers the last one processed is kept.
                            m_groupBrokerAcc = jobj["GroupAccount"].ToString();// 取得是否接口
                            // The current account is formatted as "BrokerId-AccountId", e.g.
                            // broker "B1" and account "7" give "B1-7". On a mismatch the method
                            // returns false at once, but subaccount rows parsed before the header
                            // remain in the dictionaries.
                            if ((m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId) != m_groupBrokerAcc)//未啟用此接口 且不為接口內提供單號
                            {
                                return false;
                            }

                        }
                        else if (jobj["BrokerAccount"] != null)
                        {
                            // A quantity is stored only when it parses as an int. A repeated
                            // BrokerAccount overwrites the earlier value through the indexer.
                            if (jobj["OrderQty"] != null && int.TryParse(jobj["OrderQty"].ToString(), out int qty))
                            {
                                result = true;
                                dict_subAcc_qty[jobj["BrokerAccount"].ToString()] = qty;
                            }

                            if (jobj["Enable"] != null)
                            {
                                // The explicit bool cast requires the Enable token to be
                                // convertible to a boolean.
                                dict_subAcc_enable[jobj["BrokerAccount"].ToString()] = (bool)jobj["Enable"];
                            }
                        }
                    }
                }
            }
            return result;
        }
         
        /// <summary>
        /// Applies the saved comma-separated visibility flags to the account grid by column
        /// position. "1" shows the column with auto width, and any other value collapses it to zero
        /// width. Flags past the last column are ignored, and columns past the last flag keep their
        /// current state. Any exception is logged rather than thrown.
        /// </summary>
        public void ChangeGridVisibleByRecord()
        {
            try
            {
                string sOrderColumnVisible = TCoreAPI.Util.ReadString("FlashOrderBox", "ColumnVisible", "", user_setting_file, "utf-8", 1024);
                if (sOrderColumnVisible != "")
                {
                    string[] sNewOrderColumnVisible = sOrderColumnVisible.Split(',');
                    for (int i = 0; i < sNewOrderColumnVisible.Length; i++)
                    {
                        if (dataGrid_account.Columns.Count > i)
                        {
                            if (sNewOrderColumnVisible[i] == "1")
                            {
                                dataGrid_account.Columns[i].Visibility = Visibility.Visible;
                                dataGrid_account.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            else
                            {
                                dataGrid_account.Columns[i].Visibility = Visibility.Collapsed;
                                dataGrid_account.Columns[i].Width = new DataGridLength(0);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < dataGrid_account.Columns.Count; i++)
                    {
                        // Because == is left-associative, this reads as (column ==
                        // col_accountName) == false. Every column except the account-name column
                        // is shown, and the account-name column is left as it is.
                        if (dataGrid_account.Columns[i] == col_accountName == false)
                        {
                            dataGrid_account.Columns[i].Visibility = Visibility.Visible;
                            dataGrid_account.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        }
                    }
                }

                if (m_tradingAccount != null)
                {
                    // These overrides run after the saved flags and take priority over them. For a
                    // non-virtual group, both inner branches require VirtualGroup, so nothing
                    // changes. A virtual group with MultiAccType is excluded here and also keeps
                    // its flags.
                    if (m_tradingAccount.AccountGroupType != AccountGroupType.VirtualGroup ||
                        m_tradingAccount.GrpAcctOrdType != GrpAcctOrdTypeType.MultiAccType)
                    {
                        // A CompID-type virtual group always hides the order quantity column, even
                        // if the saved flag shows it.
                        if (m_tradingAccount.AccountGroupType == AccountGroupType.VirtualGroup &&
                            m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.CompIDType)
                        {
                            col_account_OrderQty.Visibility = Visibility.Collapsed;
                            col_account_OrderQty.Width = new DataGridLength(0);
                        }
                        else if (m_tradingAccount.AccountGroupType == AccountGroupType.VirtualGroup)
                        {
                            // Fixed-ratio virtual groups, rounded up or not, hide the multiplier
                            // column.
                            if (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FixedRatio ||
                                m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FixedRatioRoundUp)
                            {
                                col_account_Multiplier.Visibility = Visibility.Collapsed;
                                col_account_Multiplier.Width = new DataGridLength(0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        // 还原栏位排顺序
        private void RestoreColumnSetting()
        {
            #region 账户表
            // The handler is detached so that each DisplayIndex assignment below does not rewrite
            // ColumnOrder with a half-applied order. It is reattached after the try/catch, so it
            // comes back even when parsing fails.
            dataGrid_account.ColumnDisplayIndexChanged -= DataGrid_account_ColumnDisplayIndexChanged;
            try
            {
                string sOrderColumnOrder = TCoreAPI.Util.ReadString("FlashOrderBox", "ColumnOrder", "", user_setting_file, "utf-8", 1024);
                if (sOrderColumnOrder != "")
                {
                    string[] sNewOrderColumnOrder = sOrderColumnOrder.Split(',');
                    // ColumnOrder holds each column's DisplayIndex in column order, so this maps
                    // display position to column index. For example, "2,0,1" gives {2:0, 0:1,
                    // 1:2}. The loop then gives column 1 display 0, column 2 display 1 and column
                    // 0 display 2. A repeated value makes Add throw, and the exception is caught
                    // and logged.
                    Dictionary<int, int> aColumnDisplayIndex = new Dictionary<int, int>();
                    for (int i = 0; i < sNewOrderColumnOrder.Length; i++)
                    {
                        aColumnDisplayIndex.Add(int.Parse(sNewOrderColumnOrder[i]), i);
                    }
                    for (int i = 0; i < aColumnDisplayIndex.Count; i++)
                    {
                        if (dataGrid_account.Columns.Count > i)
                        {
                            dataGrid_account.Columns[aColumnDisplayIndex[i]].DisplayIndex = i;
                        }
                    }
                }
                else
                {
                    // With no saved order, every column returns to its declared position.
                    for (int i = 0; i < dataGrid_account.Columns.Count; i++)
                    {
                        dataGrid_account.Columns[i].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            dataGrid_account.ColumnDisplayIndexChanged += DataGrid_account_ColumnDisplayIndexChanged;
            #endregion
            #region 持仓表
            // The position grid uses the same inversion, but with an array. Each saved value
            // becomes an array index, so every value must lie between 0 and the number of saved
            // entries minus one. This section is outside the try/catch, so a parse or range
            // failure propagates to the caller.
            dataGrid_position.ColumnDisplayIndexChanged -= DataGrid_position_ColumnDisplayIndexChanged;
            string sPosColumnIndex = TCoreAPI.Util.ReadString("FlashOrderBox", "PositionColumnIndex", "", user_setting_file, "utf-8", 1024).ToString();
            if (sPosColumnIndex != "")
            {
                string[] sNewPosColumnIndex = sPosColumnIndex.Split(',');
                int[] iNewPosColumnIndex = new int[sNewPosColumnIndex.Length];
                for (int i = 0; i < sNewPosColumnIndex.Length; i++)
                {
                    iNewPosColumnIndex[int.Parse(sNewPosColumnIndex[i])] = i;
                }
                for (int i = 0; i < iNewPosColumnIndex.Length; i++)
                {
                    // Entries that point at a column the grid no longer has are skipped.
                    if (dataGrid_position.Columns.Count > iNewPosColumnIndex[i])
                    {
                        dataGrid_position.Columns[iNewPosColumnIndex[i]].DisplayIndex = i;
                    }
                }
            }
            // Visibility flags are matched to columns by position. Each context-menu item whose
            // Tag equals the column position text gets its check mark set to match, so the menu
            // reflects the restored state.
            string sPosColumnVisible = TCoreAPI.Util.ReadString("FlashOrderBox", "PositionColumnVisible", "", user_setting_file, "utf-8", 1024).ToString();
            if (sPosColumnVisible != "")
            {
                string[] sNewPosColumnVisible = sPosColumnVisible.Split(',');
                for (int i = 0; i < sNewPosColumnVisible.Length; i++)
                {
                    dataGrid_position.Columns[i].Visibility = sNewPosColumnVisible[i] == "1" ? Visibility.Visible : Visibility.Collapsed;
                    foreach (MenuItem item in contextMenu_position.Items)
                    {
                        if (item.Tag.ToString() == i.ToString())
                            item.IsChecked = sNewPosColumnVisible[i] == "1" ? true : false;
                    }
                }
            }
            dataGrid_position.ColumnDisplayIndexChanged += DataGrid_position_ColumnDisplayIndexChanged;
            #endregion
            StartSetColumnWidthTimer(dataGrid_position);

            #region 报价表
            // The quote grid follows the same steps as the position grid: detach the handler,
            // restore order from QuoteColumnIndex, restore visibility and menu checks from
            // QuoteColumnVisible, then reattach.
            dataGrid_quote.ColumnDisplayIndexChanged -= DataGrid_quote_ColumnDisplayIndexChanged;
            string sDOMColumnIndex = TCoreAPI.Util.ReadString("FlashOrderBox", "QuoteColumnIndex", "", user_setting_file, "utf-8", 1024).ToString();
            if (sDOMColumnIndex != "")
            {
                string[] sNewDOMColumnIndex = sDOMColumnIndex.Split(',');
                int[] iNewDOMColumnIndex = new int[sNewDOMColumnIndex.Length];
                for (int i = 0; i < sNewDOMColumnIndex.Length; i++)
                {
                    iNewDOMColumnIndex[int.Parse(sNewDOMColumnIndex[i])] = i;
                }
                for (int i = 0; i < iNewDOMColumnIndex.Length; i++)
                {
                    if (dataGrid_quote.Columns.Count > iNewDOMColumnIndex[i])
                    {
                        dataGrid_quote.Columns[iNewDOMColumnIndex[i]].DisplayIndex = i;
                    }
                }
            }
            string sDOMColumnVisible = TCoreAPI.Util.ReadString("FlashOrderBox", "QuoteColumnVisible", "", user_setting_file, "utf-8", 1024).ToString();
            if (sDOMColumnVisible != "")
            {
                string[] sNewDOMColumnVisible = sDOMColumnVisible.Split(',');
                for (int i = 0; i < sNewDOMColumnVisible.Length; i++)
                {
                    dataGrid_quote.Columns[i].Visibility = sNewDOMColumnVisible[i] == "1" ? Visibility.Visible : Visibility.Collapsed;
                    foreach (MenuItem item in contextMenu_quote.Items)
                    {
                        if (item.Tag.ToString() == i.ToString())
                            item.IsChecked = sNewDOMColumnVisible[i] == "1" ? true : false;
                    }
                }
            }
            dataGrid_quote.ColumnDisplayIndexChanged += DataGrid_quote_ColumnDisplayIndexChanged;
            StartSetColumnWidthTimer(dataGrid_quote);
            #endregion

            #region 报价表2
            // For the price grid only the column order is restored. There is no visibility key,
            // and SetPriceBackground is called only when a saved order exists.
            myDataGrid.ColumnDisplayIndexChanged -= MyDataGrid_ColumnDisplayIndexChanged;
            string tDOMColumnIndex = TCoreAPI.Util.ReadString("FlashOrderBox", "PriceColumnIndex", "", user_setting_file, "utf-8", 1024).ToString();
            if (tDOMColumnIndex != "")
            {
                string[] tNewPriceColumnIndex = tDOMColumnIndex.Split(',');
                int[] tPriceColumnIndex = new int[tNewPriceColumnIndex.Length];
                for (int i = 0; i < tNewPriceColumnIndex.Length; i++)
                {
                    tPriceColumnIndex[int.Parse(tNewPriceColumnIndex[i])] = i;
                }
                for (int i = 0; i < tPriceColumnIndex.Length; i++)
                {
                    if (myDataGrid.Columns.Count > tPriceColumnIndex[i])
                    {
                        myDataGrid.Columns[tPriceColumnIndex[i]].DisplayIndex = i;
                    }
                }
                SetPriceBackground();
            }
            myDataGrid.ColumnDisplayIndexChanged += MyDataGrid_ColumnDisplayIndexChanged;
            #endregion
        }


        private void SetPriceBackground()
        {
        }
        /// <summary>
        /// Saves the position grid's order as the DisplayIndex of each column, in column order,
        /// under PositionColumnIndex, which RestoreColumnSetting inverts. Only text and template
        /// columns are listed, and any other column type is left out.
        /// </summary>
        private void DataGrid_position_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                List<int> display = new List<int>();
                foreach (var col in dataGrid_position.Columns)
                {
                    var col2 = col as DataGridTextColumn;
                    if (col2 != null)
                        display.Add(col2.DisplayIndex);
                    else
                    {
                        var col3 = col as DataGridTemplateColumn;
                        if (col3 != null)
                            display.Add(col3.DisplayIndex);
                    }
                }
                // This local path, built from the application root, is used for the write instead
                // of the user_setting_file field.
                string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString("FlashOrderBox", "PositionColumnIndex", string.Join(",", display), user_setting_file, "utf-8");
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does the same for the price grid under PriceColumnIndex, and calls SetPriceBackground
        /// before saving.
        /// </summary>
        private void MyDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                List<int> display = new List<int>();
                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                {
                    var item = myDataGrid.Columns[i];
                    var col2 = item as DataGridTextColumn;
                    if (col2 != null)
                        display.Add(col2.DisplayIndex);
                    else
                    {
                        var col3 = item as DataGridTemplateColumn;
                        if (col3 != null)
                            display.Add(col3.DisplayIndex);
                    }
                }
                SetPriceBackground();

                string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString("FlashOrderBox", "PriceColumnIndex", string.Join(",", display), user_setting_file, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does the same for the quote grid under QuoteColumnIndex, again listing only text and
        /// template columns.
        /// </summary>
        private void DataGrid_quote_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                List<int> display = new List<int>();
                foreach (var col in dataGrid_quote.Columns)
                {
                    var col2 = col as DataGridTextColumn;
                    if (col2 != null)
                        display.Add(col2.DisplayIndex);
                    else
                    {
                        var col3 = col as DataGridTemplateColumn;
                        if (col3 != null)
                            display.Add(col3.DisplayIndex);
                    }
                }
                string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString("FlashOrderBox", "QuoteColumnIndex", string.Join(",", display), user_setting_file, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the account grid's order under ColumnOrder in the user_setting_file field's path.
        /// Unlike the other handlers, every column is listed whatever its type, so the list length
        /// equals the column count that RestoreColumnSetting expects.
        /// </summary>
        private void DataGrid_account_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // 从上到下的顺序改变栏位
                List<int> list = new List<int>();
                foreach (var col in dataGrid_account.Columns)
                {
                    list.Add(col.DisplayIndex);
                }
                TCoreAPI.Util.WriteString("FlashOrderBox", "ColumnOrder", string.Join(",", list), user_setting_file, "utf-8");
                // After saving, it sends a data message tagged "FlashOrderBox_ColumnOrder".
                Func.SendMessage(this, MessageType.Data, null, "FlashOrderBox_ColumnOrder");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }



        /// <summary>
        /// Builds the layout string from the current widget and view-model state. In spread mode it
        /// stores the spread symbol, its guid and both leg symbols; otherwise it stores the symbol
        /// passed through ConvertToHOT. If the resulting symbol is empty, the stored m_setting
        /// string is returned unchanged and no layout is built.
        /// </summary>
        public override string GetSettingString()
        {
            LayoutSave layoutSave = new LayoutSave();
            if (IsSpread)
            {
                layoutSave.Symbol = SpreadSymbol;
                layoutSave.SpreadGuid = SpreadGuid;
                layoutSave.SymbolA = SymbolA;
                layoutSave.SymbolB = SymbolB;
            }
            else
            {
                layoutSave.Symbol = ConvertToHOT(Symbol);
            }

            if (string.IsNullOrEmpty(layoutSave.Symbol))
                return m_setting;

            layoutSave.NumberSetterOperatingType = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType;
            // Falls back to NoSymbolString when this_tag is null, and otherwise stores the Tag
            // property's text.
            layoutSave.Tag = this_tag == null ? NoSymbolString : Tag.ToString();
            layoutSave.LockAcc = viewModel.LockAccount;
            layoutSave.LockBrokerID = lock_brokerID;
            layoutSave.LockAccountID = lock_accountID;
            // SyncSymbol is saved as "1" or "0" rather than as a boolean.
            layoutSave.SyncSymbol = SyncSymbol ? "1" : "0";
            layoutSave.ShowGroupAccountSetting = FlashOrderBox_ShowGroupAccountSetting;
            layoutSave.OrderQty = viewModel.NumberSetterControlViewModel.CurrentNumber;
            layoutSave.FlashOrderBox_ShowQuoteInfo = FlashOrderBox_ShowQuoteInfo;
            layoutSave.FlashOrderBox_ShowMarketBidAskButton = FlashOrderBox_ShowMarketBidAskButton;
            layoutSave.FlashOrderBox_ShowBidAskButton = FlashOrderBox_ShowBidAskButton;
            layoutSave.FlashOrderBox_ShowFlatButton = FlashOrderBox_ShowFlatButton;
            layoutSave.FlashOrderBox_ShowCloseNetButton = FlashOrderBox_ShowCloseNetButton;
            layoutSave.FlashOrderBox_ShowLockNetButton = FlashOrderBox_ShowLockNetButton;
            layoutSave.FlashOrderBox_ShowReverseButton = FlashOrderBox_ShowReverseButton;
            layoutSave.FlashOrderBox_ShowAutoChasing = FlashOrderBox_ShowAutoChasing;
            layoutSave.FlashOrderBox_AutoCenterPrice = FlashOrderBox_AutoCenterPrice;
            layoutSave.FlashOrderBox_ShowATMStrategy = FlashOrderBox_ShowATMStrategy;
            layoutSave.CheckTradeCost = CheckTradeCost;
            layoutSave.EnableStartTime = viewModel.EnableStartTime;
            layoutSave.EnableEndTime = viewModel.EnableEndTime;
            // Times are saved in 24-hour "HH:mm" form, e.g. a 14:05 start becomes "14:05".
            layoutSave.StartTime = viewModel.StartTime.ToString("HH:mm");
            layoutSave.EndTime = viewModel.EndTime.ToString("HH:mm");
            layoutSave.ChaseTimes = viewModel.ChaseTimes;
            layoutSave.MergeTick = viewModel.MergeTick;
            layoutSave.ATM_StopLoss = viewModel.ATM_StopLoss;
            layoutSave.ATM_UpParam = viewModel.ATM_UpParam;
            layoutSave.ATM_DownParam = viewModel.ATM_DownParam;
            layoutSave.ATM_CycleCount = viewModel.ATM_CycleCount;
            layoutSave.ATM_Count = viewModel.ATM_Count;
            layoutSave.ATM_Gear = viewModel.ATM_Gear;
            layoutSave.ATM_AddVolume2 = viewModel.ATM_AddVolume2;
            layoutSave.ModifiedSpreadTickSize = viewModel.ModifiedSpreadTickSize;
            layoutSave.SpreadTickSize = viewModel.SpreadTickSize;
            if (IsSpread)
            {
                // Each SymbolItemView in the spread account combo box with ID "A" to "E" fills the
                // matching BrokerAccount field. Items with other IDs or of other types are
                // ignored, and a repeated ID keeps the last item's account.
                foreach (var item in comboBox_spreadAccount.Items)
                {
                    var symbolItem = item as SymbolItemView;
                    if (symbolItem != null)
                    {
                        string brokerAcc = symbolItem.viewModel.BrokerAcc;
                        if (symbolItem.viewModel.ID == "A")
                        {
                            layoutSave.BrokerAccountA = brokerAcc;
                        }
                        else if (symbolItem.viewModel.ID == "B")
                        {
                            layoutSave.BrokerAccountB = brokerAcc;
                        }
                        else if (symbolItem.viewModel.ID == "C")
                        {
                            layoutSave.BrokerAccountC = brokerAcc;
                        }
                        else if (symbolItem.viewModel.ID == "D")
                        {
                            layoutSave.BrokerAccountD = brokerAcc;
                        }
                        else if (symbolItem.viewModel.ID == "E")
                        {
                            layoutSave.BrokerAccountE = brokerAcc;
                        }
                    }
                }
                layoutSave.FilterPositionReportByAccount = viewModel.FilterPositionReportByAccount ? "1" : "0";
            }
            else
            {
                // Group order quantities are written only for a CompID-type virtual group. For any
                // other account the GroupOrderQty field is never set.
                if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.VirtualGroup && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.CompIDType)
                {

                    // The array starts with a header object holding GroupAccount as
                    // "BrokerId-AccountId", followed by one object per accountDatas entry with
                    // BrokerAccount, OrderQty and Enable. It is stored as compact JSON with no
                    // indentation.
                    JArray ja = new JArray();
                    JObject jobjat = new JObject();
                    jobjat["GroupAccount"] = (m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
                    ja.Add(jobjat);
                    foreach (AccountData account in accountDatas)
                    {
                        JObject jobj = new JObject();
                        jobj["BrokerAccount"] = (account.BrokerID + "-" + account.Account);
                        jobj["OrderQty"] = account.OrderQty;
                        jobj["Enable"] = account.Enable;
                        ja.Add(jobj);
                    }
                    layoutSave.GroupOrderQty = ja.ToString(Formatting.None, null);
                }
            }

            return layoutSave.Serializable();
        }

        /// <summary>
        /// Requests active execution reports for the current symbol and the selected account, with
        /// results passed to Temp_QueryActiveReports. It returns early when the trading account,
        /// symbol or symbol info is missing, and logs any exception.
        /// </summary>
        void QueryExecutionReport()
        {
            try
            {
                if (m_tradingAccount == null)
                    return;

                if (string.IsNullOrEmpty(Symbol))
                    return;

                if (symbolInfo == null) return;


                // The exchange id is the third dot-separated segment of the symbol, e.g. "A.B.C.D"
                // gives "C".
                string exchId = Symbol.Split('.')[2];
                TradeAPI.QueryActiveReports(exchId, symbolInfo.SymbolType, SelectedAccount.BrokerID, SelectedAccount.Account, new HashSet<string> { Symbol }, string.Empty, Temp_QueryActiveReports);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Requests the spread report for the current spread symbol. It does nothing when no spread
        /// symbol is set, and logs any exception.
        /// </summary>
        void QuerySpreadReport()
        {
            try
            {
                if (string.IsNullOrEmpty(SpreadSymbol))
                    return;

                TradeAPI.QuerySpreadReport(SpreadSymbol, string.Empty);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    }
}
