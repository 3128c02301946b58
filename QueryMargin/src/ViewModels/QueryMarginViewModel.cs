/*
 * Shows the margin figures of one selected non-stock trading account as a single row in the view's
 * data grid, with column headers, alignment, visibility and menu order taken from the service
 * response and from a per-user settings file. The account list comes from the order service, and
 * choosing an account clears the grid, marks the headers for rebuilding and starts a margin query.
 * Results come back through the query callback and through the pushed balance-margin event, and
 * both go through UpdateMarginData. The first result after a selection builds the columns and the
 * checkable context menu, and later results only fill the row. Control work is posted to the
 * view's dispatcher, so `view` must be set before SetServiceEvents or any selection setter runs.
 */
using I4Framework;
using Prism.Mvvm;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Prism.Events;
using TCoreAPI;
using QueryMargin.Views;
using System.IO;
using System.Threading;

namespace QueryMargin.ViewModels
{
    public class QueryMarginViewModel : BindableBase
    {
        /// <summary>
        /// Assigned from outside; its Dispatcher and dataGrid are used by the setters and handlers
        /// below, whose columns are addressed by position.
        /// </summary>
        public QueryMarginView view;
        /// <summary>
        /// Taken from QueryMarginModule's static members when this object is constructed, so those
        /// members must already be set by then.
        /// </summary>
        private IOrderService orderServices = QueryMarginModule.OrderService;
        private IGobalSetting gobalSetting = QueryMarginModule.GobalSetting;
        private ICommonLogs commonLogs = QueryMarginModule.CommonLogs;

        private ObservableCollection<ComboBoxItem> _listAccount;
        /// <summary>
        /// Each item's Tag holds the TradingAccount and its Content the display name;
        /// SelectAccountIndex indexes into this list.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount == value)
                    return;

                SetProperty(ref _listAccount, value);
            }
        }
        private TradingAccount _SelectTradingAccount;
        /// <summary>
        /// Derived from SelectAccountIndex; DoQueryMargin, OnBalanceMargin and UpdateMarginData all
        /// use it to decide which account's data is accepted.
        /// </summary>
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value)
                    return;

                SetProperty(ref _SelectTradingAccount, value);
            }
        }

        /// <summary>
        /// Every persisted value below lives in the "QueryMargin" section of this file.
        /// </summary>
        private string user_setting = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// -1 means no account is selected.
        /// </summary>
        private int _selectAccountIndex = -1;
        public int SelectAccountIndex
        {
            get { return _selectAccountIndex; }
            set
            {
                if (_selectAccountIndex == value)
                    return;

                SetProperty(ref _selectAccountIndex, value);

                // The index must lie inside ListAccount; OnAccountUpdate only sets 0 after
                // checking that the list has items.
                if (SelectAccountIndex >= 0)
                {
                    ComboBoxItem cbi = ListAccount[SelectAccountIndex];
                    this.SelectTradingAccount = cbi.Tag as TradingAccount;
                }
                else
                    this.SelectTradingAccount = null;

                // Clearing is only posted, so it can run after the query below has already been
                // sent.
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // Clear DataGrid
                    view.ClearData();
                }));
                // Forces the next UpdateMarginData to rebuild columns and menu, since another
                // account can have a different margin style and header set.
                needSetHeader = true;
                // Runs on every change, including -1; DoQueryMargin then does nothing because
                // SelectTradingAccount is null.
                DoQueryMargin(null);
            }
        }
        /// <summary>
        /// One checkable item per header key, with Tag holding the key and Header the shown text;
        /// its order is the context menu order that SaveUserSetting stores.
        /// </summary>
        private ObservableCollection<MenuItem> _MenuItemList = new ObservableCollection<MenuItem>();
        public ObservableCollection<MenuItem> MenuItemList
        {
            get { return _MenuItemList; }
            set
            {
                if (_MenuItemList == value)
                    return;

                SetProperty(ref _MenuItemList, value);
            }
        }

        private bool _EnableAutoRefresh = false;
        public bool EnableAutoRefresh
        {
            get { return _EnableAutoRefresh; }
            set
            {
                if (_EnableAutoRefresh == value)
                    return;

                SetProperty(ref _EnableAutoRefresh, value);
                // Stored as "1" or "0" before the timer is started or stopped.
                Util.WriteString("QueryMargin", "EnableAutoRefresh", EnableAutoRefresh ? "1" : "0", user_setting, "utf-8");

                SetAutoRefreshTimer();
            }
        }
        /// <summary>
        /// In seconds, and read only when the timer is created, so a change while auto refresh is
        /// on takes effect after it is turned off and on again.
        /// </summary>
        private int _AutoRefreshTime = 5;
        public int AutoRefreshTime
        {
            get { return _AutoRefreshTime; }
            set
            {
                if (_AutoRefreshTime == value)
                    return;

                SetProperty(ref _AutoRefreshTime, value);
            }
        }
        /// <summary>
        /// A System.Threading.Timer calls DoQueryMargin on thread-pool threads, which is why the UI
        /// work further down goes through the dispatcher.
        /// </summary>
        private Timer queryTime;
        public void SetAutoRefreshTimer()
        {
            if (EnableAutoRefresh)
            {
                if (queryTime == null)
                    queryTime = new Timer(DoQueryMargin, null, 0, AutoRefreshTime * 1000);
            }
            else
            {
                if (queryTime != null)
                {
                    // Disposing stops further callbacks, and nulling the field lets a later enable
                    // create a fresh timer with the current interval.
                    queryTime.Dispose();
                    queryTime = null;
                }
            }
        }

        /// <summary>
        /// UpdateMarginData adds a row only while this is empty and always writes into datas[0].
        /// </summary>
        public ObservableCollection<CommonBindingData> datas = new ObservableCollection<CommonBindingData>();

        #region Methods

        /// <summary>
        /// 設定訂閱服務
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                // Each call adds one more subscription and UnSetServiceEvents removes one, so the
                // two calls should be paired.
                orderServices.OnAccountUpdate += OnAccountUpdate;
                orderServices.OnBalanceMargin += OnBalanceMargin;

                // Loads the current accounts at once instead of waiting for the first account
                // event.
                OnAccountUpdate();
            }
            catch (Exception ex)
            {
                // Failures here are only written to the trace output.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 移除訂閱服務
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                orderServices.OnAccountUpdate -= OnAccountUpdate;
                orderServices.OnBalanceMargin -= OnBalanceMargin;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新帳戶下拉
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                // Clearing the selection first sets SelectTradingAccount to null, so results that
                // arrive during the rebuild are dropped by the account checks.
                this.SelectAccountIndex = -1;
                this.ListAccount = new ObservableCollection<ComboBoxItem>();
                // Accounts are fetched on the calling thread, while the combo items are built
                // later on the dispatcher at ContextIdle priority.
                List<TradingAccount> list_acc = QueryMarginModule.OrderService.GetTradingAccount();
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    foreach (var acc in list_acc)
                    {
                        // Only accounts that are not stock accounts and carry a margin style type
                        // are listed.
                        if (acc.AccountGroupType != AccountGroupType.Stock && !string.IsNullOrEmpty(acc.MarginStyleType))
                        {
                            string accName = $"{acc.BrokerId}-{acc.AccountId}";
                            string accDisplayName = acc.DisplayName;
                            bool isExist = false;

                            // Duplicates are found by display name, so when two accounts share a
                            // display name only the first one listed is kept.
                            foreach (var item in ListAccount)
                            {
                                if (item.Content.ToString() == accDisplayName)
                                {
                                    isExist = true;
                                    break;
                                }
                            }

                            if (!isExist)
                            {
                                ComboBoxItem cbi = new ComboBoxItem
                                {
                                    Tag = acc,
                                    Content = accDisplayName
                                };
                                this.ListAccount.Add(cbi);
                            }
                        }
                    }

                    if (ListAccount.Count > 0)
                    {
                        // Setting the index through the property fires the full selection path, so
                        // the first account is queried right away.
                        SelectAccountIndex = 0;
                    }
                    else
                        SelectAccountIndex = -1;
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The signature fits TimerCallback so the timer can call it directly; the selection setter
        /// passes null.
        /// </summary>
        public void DoQueryMargin(object state)
        {
            if (SelectTradingAccount != null)
            {
                commonLogs.Debug($"[DoQueryMargin] {SelectTradingAccount.BrokerId} {SelectTradingAccount.AccountId}");
                // The result is handed to OnQueryCompleted, which goes through the same path as
                // pushed updates.
                orderServices.QueryMargin(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, "", OnQueryCompleted);
            }
        }

        /// <summary>
        /// No account check is done here because UpdateMarginData applies it.
        /// </summary>
        private void OnQueryCompleted(BalanceMargin margin)
        {
            UpdateMarginData(margin);
        }

        /// <summary>
        /// 回報保證金維持率
        /// </summary>
        /// <param name="margin"></param>
        /// <param name="arg2"></param>
        /// <param name="isLast"></param>
        private void OnBalanceMargin(BalanceMargin margin, string arg2, bool isLast)
        {
            // Pushed updates can belong to any account, so only those whose broker and account ids
            // match the selection go further.
            if (SelectTradingAccount == null)
                return;

            if (SelectTradingAccount.BrokerId != margin.BrokerID || SelectTradingAccount.AccountId != margin.AccountID)
                return;

            UpdateMarginData(margin);

        }

        /// <summary>
        /// Set true on each account change and cleared by the first UpdateMarginData that reaches
        /// the header step.
        /// </summary>
        public bool needSetHeader = true;
        /// <summary>
        /// Both styles are looked up once, when this object is constructed.
        /// </summary>
        Style style_left = Func.GetResource("LeftAlignedCellStyle", null) as Style;
        Style style_right = Func.GetResource("RightAlignedCellStyle", null) as Style;
        /// <summary>
        /// Header keys in response order; position i matches grid column i, and MenuItem_Click
        /// finds a column by looking up its key here.
        /// </summary>
        List<string> MarginStyleHeader = new List<string>();
        /// <summary>
        /// Margin style of the last header build; it names the ColumnVisible_ key that
        /// MenuItem_Click writes.
        /// </summary>
        private string m_MarginStyleType = "";
        private void UpdateMarginData(BalanceMargin margin)
        {
            try
            {
                if (SelectTradingAccount == null)
                    return;

                // The same check is repeated here because the query callback path reaches this
                // method without filtering.
                if (margin.BrokerID != SelectTradingAccount.BrokerId || margin.AccountID != SelectTradingAccount.AccountId)
                    return;

                // 處理Header
                if (needSetHeader)
                {
                    // Queued before the build below at the same ContextIdle priority, so the old
                    // items are cleared before the new ones are added.
                    m_MarginStyleType = margin.MarginStyleType;
                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        MenuItemList.Clear();
                    }));

                    // Cleared before the count check, so a response with no header keys returns
                    // without filling data and later responses skip this step until the account
                    // changes again.
                    needSetHeader = false;
                    MarginStyleHeader = margin.MarginStyleHeader.Keys.ToList();
                    int count = margin.MarginStyleHeader.Keys.ToList().Count;

                    if (count == 0)
                        return;

                    string columnVisible = "";
                    // The stored value is a comma list of visible keys; an empty value means every
                    // column is shown.
                    if (File.Exists(user_setting))
                        columnVisible = Util.ReadString("QueryMargin", $"ColumnVisible_{margin.MarginStyleType}", "", user_setting, "utf-8", 1024);
                    // With keys A, B, C and a stored "A,C", columns 0 and 2 are shown and column 1
                    // is collapsed.
                    List<string> list_columnVisible = columnVisible.Split(',').ToList();

                    // view.dataGrid needs at least count columns; an index past its end throws
                    // inside this dispatcher callback, which the surrounding try does not catch.
                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        for (int i = 0; i < count; i++)
                        {
                            string key = margin.MarginStyleHeader.Keys.ToList()[i];
                            string header = margin.MarginStyleHeader[key];
                            
                            // A ",S" suffix marks a left-aligned column and is removed from the
                            // shown text, so "Name,S" shows as "Name" in the left style and
                            // "Total" stays right-aligned.
                            if (header.Contains(",S"))
                            {
                                header = header.Replace(",S", "");
                                view.dataGrid.Columns[i].CellStyle = style_left;
                            }
                            else
                            {
                                view.dataGrid.Columns[i].CellStyle = style_right;
                            }
                            view.dataGrid.Columns[i].Header = header;
                            if (string.IsNullOrEmpty(columnVisible) || list_columnVisible.Contains(key))
                            {
                                view.dataGrid.Columns[i].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                view.dataGrid.Columns[i].Visibility = Visibility.Collapsed;
                            }
                            // Widths go back to Auto on every rebuild so they fit the new headers.
                            view.dataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);

                            MenuItem menuDateGrid = new MenuItem();
                            menuDateGrid.FontSize = 13;
                            // Staying open lets several columns be toggled in one visit to the
                            // menu.
                            menuDateGrid.StaysOpenOnClick = true;
                            menuDateGrid.IsCheckable = true;
                            if (string.IsNullOrEmpty(columnVisible) || list_columnVisible.Contains(key))
                            {
                                menuDateGrid.IsChecked = true;
                            }
                            else
                            {
                                menuDateGrid.IsChecked = false;
                            }
                            menuDateGrid.Header = header;
                            // The key, not the shown text, is what MenuItem_Click matches against
                            // MarginStyleHeader.
                            menuDateGrid.Tag = key;
                            menuDateGrid.Click += MenuItem_Click;
                            MenuItemList.Add(menuDateGrid);
                        }
                        view.dataGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column;
                        // The menu source is set again because MenuItemList may have been replaced
                        // by ReSetMenu.
                        view.dataGrid.ContextMenu.ItemsSource = MenuItemList;
                    }));

                    // Wait blocks until the row exists so the datas[0] writes below have a target;
                    // at Normal priority it can run before the ContextIdle header build.
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // 準備好DataGrid資料
                        if (datas.Count == 0)
                            datas.Add(new CommonBindingData());
                    })).Wait();
                }

                // The i-th data key is written to Col{i}, e.g. the third key goes to Col2 and
                // shows under grid column 2; only positions 0 to 99 have a column, and keys beyond
                // that are skipped.
                for (int i = 0; i < margin.MarginStyleData.Keys.ToList().Count; i++)
                {
                    string key = margin.MarginStyleData.Keys.ToList()[i];
                    string value = margin.MarginStyleData[key];
                    switch (i)
                    {
                        case 0:
                            datas[0].Col0 = value; break;
                        case 1:
                            datas[0].Col1 = value; break;
                        case 2:
                            datas[0].Col2 = value; break;
                        case 3:
                            datas[0].Col3 = value; break;
                        case 4:
                            datas[0].Col4 = value; break;
                        case 5:
                            datas[0].Col5 = value; break;
                        case 6:
                            datas[0].Col6 = value; break;
                        case 7:
                            datas[0].Col7 = value; break;
                        case 8:
                            datas[0].Col8 = value; break;
                        case 9:
                            datas[0].Col9 = value; break;
                        case 10:
                            datas[0].Col10 = value; break;
                        case 11:
                            datas[0].Col11 = value; break;
                        case 12:
                            datas[0].Col12 = value; break;
                        case 13:
                            datas[0].Col13 = value; break;
                        case 14:
                            datas[0].Col14 = value; break;
                        case 15:
                            datas[0].Col15 = value; break;
                        case 16:
                            datas[0].Col16 = value; break;
                        case 17:
                            datas[0].Col17 = value; break;
                        case 18:
                            datas[0].Col18 = value; break;
                        case 19:
                            datas[0].Col19 = value; break;
                        case 20:
                            datas[0].Col20 = value; break;
                        case 21:
                            datas[0].Col21 = value; break;
                        case 22:
                            datas[0].Col22 = value; break;
                        case 23:
                            datas[0].Col23 = value; break;
                        case 24:
                            datas[0].Col24 = value; break;
                        case 25:
                            datas[0].Col25 = value; break;
                        case 26:
                            datas[0].Col26 = value; break;
                        case 27:
                            datas[0].Col27 = value; break;
                        case 28:
                            datas[0].Col28 = value; break;
                        case 29:
                            datas[0].Col29 = value; break;
                        case 30:
                            datas[0].Col30 = value; break;
                        case 31:
                            datas[0].Col31 = value; break;
                        case 32:
                            datas[0].Col32 = value; break;
                        case 33:
                            datas[0].Col33 = value; break;
                        case 34:
                            datas[0].Col34 = value; break;
                        case 35:
                            datas[0].Col35 = value; break;
                        case 36:
                            datas[0].Col36 = value; break;
                        case 37:
                            datas[0].Col37 = value; break;
                        case 38:
                            datas[0].Col38 = value; break;
                        case 39:
                            datas[0].Col39 = value; break;
                        case 40:
                            datas[0].Col40 = value; break;
                        case 41:
                            datas[0].Col41 = value; break;
                        case 42:
                            datas[0].Col42 = value; break;
                        case 43:
                            datas[0].Col43 = value; break;
                        case 44:
                            datas[0].Col44 = value; break;
                        case 45:
                            datas[0].Col45 = value; break;
                        case 46:
                            datas[0].Col46 = value; break;
                        case 47:
                            datas[0].Col47 = value; break;
                        case 48:
                            datas[0].Col48 = value; break;
                        case 49:
                            datas[0].Col49 = value; break;
                        case 50:
                            datas[0].Col50 = value; break;
                        case 51:
                            datas[0].Col51 = value; break;
                        case 52:
                            datas[0].Col52 = value; break;
                        case 53:
                            datas[0].Col53 = value; break;
                        case 54:
                            datas[0].Col54 = value; break;
                        case 55:
                            datas[0].Col55 = value; break;
                        case 56:
                            datas[0].Col56 = value; break;
                        case 57:
                            datas[0].Col57 = value; break;
                        case 58:
                            datas[0].Col58 = value; break;
                        case 59:
                            datas[0].Col59 = value; break;
                        case 60:
                            datas[0].Col60 = value; break;
                        case 61:
                            datas[0].Col61 = value; break;
                        case 62:
                            datas[0].Col62 = value; break;
                        case 63:
                            datas[0].Col63 = value; break;
                        case 64:
                            datas[0].Col64 = value; break;
                        case 65:
                            datas[0].Col65 = value; break;
                        case 66:
                            datas[0].Col66 = value; break;
                        case 67:
                            datas[0].Col67 = value; break;
                        case 68:
                            datas[0].Col68 = value; break;
                        case 69:
                            datas[0].Col69 = value; break;
                        case 70:
                            datas[0].Col70 = value; break;
                        case 71:
                            datas[0].Col71 = value; break;
                        case 72:
                            datas[0].Col72 = value; break;
                        case 73:
                            datas[0].Col73 = value; break;
                        case 74:
                            datas[0].Col74 = value; break;
                        case 75:
                            datas[0].Col75 = value; break;
                        case 76:
                            datas[0].Col76 = value; break;
                        case 77:
                            datas[0].Col77 = value; break;
                        case 78:
                            datas[0].Col78 = value; break;
                        case 79:
                            datas[0].Col79 = value; break;
                        case 80:
                            datas[0].Col80 = value; break;
                        case 81:
                            datas[0].Col81 = value; break;
                        case 82:
                            datas[0].Col82 = value; break;
                        case 83:
                            datas[0].Col83 = value; break;
                        case 84:
                            datas[0].Col84 = value; break;
                        case 85:
                            datas[0].Col85 = value; break;
                        case 86:
                            datas[0].Col86 = value; break;
                        case 87:
                            datas[0].Col87 = value; break;
                        case 88:
                            datas[0].Col88 = value; break;
                        case 89:
                            datas[0].Col89 = value; break;
                        case 90:
                            datas[0].Col90 = value; break;
                        case 91:
                            datas[0].Col91 = value; break;
                        case 92:
                            datas[0].Col92 = value; break;
                        case 93:
                            datas[0].Col93 = value; break;
                        case 94:
                            datas[0].Col94 = value; break;
                        case 95:
                            datas[0].Col95 = value; break;
                        case 96:
                            datas[0].Col96 = value; break;
                        case 97:
                            datas[0].Col97 = value; break;
                        case 98:
                            datas[0].Col98 = value; break;
                        case 99:
                            datas[0].Col99 = value; break;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        public void ReSetMenu()
        {
            try
            {
                // Posted at ContextIdle, so it runs after a header build that was queued earlier
                // at the same priority.
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    // 這邊開始ReSetMenu
                    string columnAll = "";
                    if (File.Exists(user_setting))
                        columnAll = Util.ReadString("QueryMargin", "QueryMargin_UserColumnSetting", "", user_setting, "utf-8", 1024);

                    if (!string.IsNullOrEmpty(columnAll))
                    {
                        ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
                        // Items are matched by shown header text and put in the stored order; with
                        // a stored "B,A" and items A, B, C, the menu becomes B, A and C is left
                        // out.
                        foreach (var item in columnAll.Split(','))
                        {
                            string header = item;
                            MenuItem _mi = MenuItemList.FirstOrDefault(c => c.Header.ToString() == header);
                            if (_mi != null)
                            {
                                menuItems.Add(_mi);
                            }
                        }
                        MenuItemList = menuItems;
                        view.dataGrid.ContextMenu.ItemsSource = MenuItemList;
                    }
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

        }

        public void ColumnReordered()
        {
            try
            {
                // Placeholder slots, one per menu item, so each item can be put at its column's
                // DisplayIndex.
                ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
                for (int i = 0; i < MenuItemList.Count; i++)
                {
                    menuItems.Add(null);
                }

                foreach (var column in view.dataGrid.Columns)
                {
                    int index = column.DisplayIndex;
                    // Columns and menu items are matched by shown header text; each slot must be
                    // filled, since a null slot throws below and only the error is logged.
                    var _mi = MenuItemList.FirstOrDefault(c => c.Header.ToString() == column.Header.ToString());
                    if (_mi != null)
                    {
                        menuItems[index] = _mi;
                    }
                }
                MenuItemList.Clear();
                int visibleIndex = 0;
                // Checked items keep their display order at the front and unchecked ones follow,
                // e.g. B (checked), A (unchecked), C (checked) becomes B, C, A.
                foreach (var item in menuItems)
                {
                    if (!item.IsChecked)
                    {
                        MenuItemList.Add(item);
                    }
                    else
                    {
                        MenuItemList.Insert(visibleIndex, item);
                        visibleIndex++;
                    }
                }
                view.dataGrid.ContextMenu.ItemsSource = MenuItemList;
                // The new order is stored so that ReSetMenu can restore it.
                SaveUserSetting();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            // The key's position in MarginStyleHeader equals the grid column index used when the
            // headers were built.
            int index = MarginStyleHeader.IndexOf(mi.Tag.ToString());
            if (index >= 0)
            {
                if (mi.IsChecked)
                {
                    view.dataGrid.Columns[index].Visibility = Visibility.Visible;
                }
                else
                {
                    view.dataGrid.Columns[index].Visibility = Visibility.Collapsed;
                }
            }

            // The checked keys are gathered in menu order as the visible-columns list for the
            // current margin style.
            string save_value = "";
            foreach (var item in MenuItemList)
            {
                if (save_value.Length > 0)
                    save_value += ",";
                if (item.IsChecked)
                    save_value += item.Tag.ToString();
            }
            // Nothing is written when no item is checked, so the last stored list stays in place.
            if (save_value.Length > 0)
            {
                Util.WriteString("QueryMargin", $"ColumnVisible_{m_MarginStyleType}", save_value, user_setting, "utf-8");
                SaveUserSetting();
            }
        }
        /// <summary>
        /// Stores the shown header text of every menu item in menu order, checked or not, as the
        /// comma list that ReSetMenu reads back.
        /// </summary>
        private void SaveUserSetting()
        {
            List<string> columnList = new List<string>();
            foreach (var item in MenuItemList)
            {
                columnList.Add(string.Format($"{item.Header}"));
            }
            Util.WriteString("QueryMargin", "QueryMargin_UserColumnSetting", string.Join(",", columnList), user_setting, "utf-8");
        }
        private void ClearData()
        {
            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
            })).Wait();
        }
        #endregion Methods
    }
}
