/*
 * Runs a quote grid widget. Order-service events for working order quantities and positions go
 * into the view model's per-account dictionaries. Event-platform messages add tabs, filter
 * accounts, change or lock the account, and mark account choices made by the user. Column
 * visibility and display order are kept in app common properties and re-applied when framework
 * messages arrive, so open instances follow one layout. Grid clicks and the right-click menu open
 * order, chart and time-and-sales widgets for the selected row, but not for symbols whose
 * class-type name contains 指数. GetSettingString and SetSettingString save and rebuild the tab's
 * products, lock state and account mask as JSON.
 */
using I4Framework;
using Prism.Mvvm;
using CommonServiceLocator;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using StockQuote.ViewModels;
using StockQuote.Infrastructure;
using StockQuote;

namespace StockQuote.Views
{
    /// <summary>
    /// StockQuoteView.xaml 的交互逻辑
    /// </summary>
    public partial class StockQuoteView : Puzzle.Predefine.Domains.Widget
    {
        #region ====================公共属性====================
        /// <summary>
        /// Taken from the DataContext that the XAML sets. The constructor assumes it is a
        /// StockQuoteViewModel and sets its parent back to this view, so the view model can call
        /// into the view.
        /// </summary>
        private StockQuoteViewModel m_objViewModel = null;
        public ISymbolInfoService m_objSymbolInfoService = null;
        private IRTDService m_objRTDService = null;
        private IOrderService m_objOrderService = null;
        private IEventPlatformFactory m_objEventPlatformFactory = null;
        /// <summary>
        /// Static, so each construction overwrites it for every instance. The grid click handlers
        /// read OrderBoxClickType from it to decide between single-click and double-click
        /// behaviour.
        /// </summary>
        public static IGobalSetting gobalSetting = null;
        /// <summary>
        /// Maps a menu header to the display name read from widget_menu.txt in the culture folder.
        /// The constructor renames menu items tagged OpenWidget that have an entry here and removes
        /// those that do not.
        /// </summary>
        public Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();
        private System.Windows.Controls.ContextMenu DataGridRightButtonMenu;
        #endregion
        /// <summary>
        /// The account that order widgets open with. It is null when no account is known, and the
        /// click handlers then pass empty broker and account ids. Loaded sets it from the MDI
        /// window's default account, and the account-change message sets or clears it.
        /// </summary>
        public TradingAccount m_tradingAcc;
        /// <summary>
        /// The product used to register this widget for a default account with the MDI window.
        /// InitialTab sets it to the first class it receives; SetSettingString sets it to each
        /// class it finds in turn.
        /// </summary>
        public ClassTypeInfo m_classTypeInfo;
        /// <summary>
        /// The ini file that holds the default account. The StockQuote section's DefaultAccount key
        /// is written as BrokerId-AccountId, and the FuturesMarketGrid section is read on Loaded
        /// with an exchange-specific key.
        /// </summary>
        private static string user_setting = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Lock-account state keyed by the MDI window's hash code. It is static so every instance
        /// in the same window can read the value after a StockQuote_UpdateLockAccount message names
        /// that hash code.
        /// </summary>
        public static Dictionary<int, bool> dict_mdiWindow_isLockAccount = new Dictionary<int, bool>();
        /// <summary>
        /// One columns-settings dialog shared by all instances. A handler reuses it while it is
        /// still loaded, points its parent at the calling view, and otherwise creates a new one.
        /// </summary>
        public static DataGridColumnsView setting_win = null;

        /// <summary>
        /// 建构
        /// </summary>
        public StockQuoteView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting, ISymbolInfoService symbolInfoService, IRTDService objRTDService, IOrderService orderService)
        {
            // InitializeComponent has to run before the DataContext is read, because the XAML is
            // what creates the view model.
            InitializeComponent();
            m_objViewModel = this.DataContext as StockQuoteViewModel;
            m_objViewModel.parent = this;
            m_objSymbolInfoService = symbolInfoService;
            m_objRTDService = objRTDService;
            m_objOrderService = orderService;
            m_objEventPlatformFactory = eventPlatformFactory;
            StockQuoteView.gobalSetting = gobalSetting;

            // The handlers are attached before the queries that follow, so the initial
            // working-quantity and position replies arrive through them and fill the view model
            // dictionaries.
            m_objOrderService.OnWorgingOrderQty += OrderService_OnWorgingOrderQty;
            m_objOrderService.OnPosition += OrderService_OnPosition;
            m_objOrderService.OnPositionRemove -= OnPositionRemove;
            m_objOrderService.QueryWorkingOrderQty("");
            m_objOrderService.QueryPosition("", "", "", null, "");

            // Stored column visibility and order are applied once here. The three message groups
            // registered next bring later changes made by other instances through
            // OnFrameworkMessageEx, and Dispose unregisters the same three groups.
            ChangeGridVisibleByRecord();
            RestoreColumnSetting();
            Func.RegisterMessage(this, "StockQuote_ColumnVisible", false);
            Func.RegisterMessage(this, "StockQuote_ColumnOrder", false);
            Func.RegisterMessage(this, "StockQuote_UpdateLockAccount", false);

            // The context menu comes from the view's resources and is attached to the grid. The
            // opening and selection handlers then show or hide its items according to the selected
            // row.
            DataGridRightButtonMenu = this.Resources["DataGridRightButtonMenu"] as System.Windows.Controls.ContextMenu;
            PART_DataGrid.ContextMenu = DataGridRightButtonMenu;
            PART_DataGrid.ContextMenuOpening += PART_DataGrid_ContextMenuOpening;
            PART_DataGrid.SelectionChanged += PART_DataGrid_SelectionChanged;

            //未开启RTD时隐藏RTD菜单
            if (Func.GetAppGlobalPermanentData("EnableRTD", "0", false) != "1")
            {
                // The RTD entry is found by comparing each header with the localized
                // FuturesMarketGridView.RTD text, so matching depends on that resource string. The
                // entry is collapsed unless the EnableRTD global value is exactly "1"; the value
                // defaults to "0".
                foreach (object objItem in DataGridRightButtonMenu.Items)
                {
                    MenuItem objMenu = objItem as MenuItem;
                    if (objMenu != null && objMenu.Header.ToString() == Func.GetResource("FuturesMarketGridView.RTD", "").ToString())
                    {
                        objMenu.Visibility = Visibility.Collapsed;
                    }
                }
            }

            //依语系档设定开启组件的菜单名称
            try
            {
                // Each line is split on commas. The first field is the current header and the
                // second is the replacement name, for example "A,B" maps header A to B. Extra
                // fields are ignored, lines without a comma are skipped, and a later line with the
                // same key overwrites an earlier one. When the file is missing, no item is renamed
                // or removed.
                string menuFile = Prop.AppCulturePath + "widget_menu.txt";
                if (File.Exists(menuFile) && DataGridRightButtonMenu != null)
                {
                    using (StreamReader reader = new StreamReader(menuFile))
                    {
                        string line = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] parts = line.Split(new char[] { ',' });
                            if (parts.Length > 1)
                            {
                                dict_widget_name[parts[0]] = parts[1];
                            }
                        }
                    }

                    // The items are copied into a list first because entries are removed inside
                    // the loop, and removing from the live collection while enumerating it would
                    // throw.
                    foreach (object objItem in DataGridRightButtonMenu.Items.Cast<object>().ToList())
                    {
                        MenuItem objMenu = objItem as MenuItem;
                        if (objMenu != null && objMenu.Tag != null && objMenu.Tag.ToString() == "OpenWidget")
                        {
                            if (dict_widget_name.ContainsKey(objMenu.Header.ToString()))
                            {
                                objMenu.Header = dict_widget_name[objMenu.Header.ToString()];
                            }
                            else
                            {
                                DataGridRightButtonMenu.Items.Remove(objMenu);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the file or editing the menu is logged and
                // construction continues. The menu may then be left partly renamed.
                StockQuoteModule.WriteLog(ex.ToString(), true);
            }
        }

        #region ====================自定义函式====================
        private QuoteItemModel objQuoteItemModel = null;

        #region 右键菜单监控
        /// <summary>
        /// 右键菜单选择变更
        /// </summary>
        private void PART_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // It is cleared first, so an empty selection or a selection of a non-quote row leaves
            // it null instead of keeping the previous row.
            objQuoteItemModel = null;
            if (PART_DataGrid.SelectedItem != null)
            {
                QuoteItemModel objItem = PART_DataGrid.SelectedItem as QuoteItemModel;
                if (objItem != null)
                {
                    objQuoteItemModel = objItem;
                }
            }
        }

        /// <summary>
        /// 右键菜单开启
        /// </summary>
        private void PART_DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
                // With no quote row selected, every separator is collapsed, and so is every item
                // whose header is neither the column-settings text nor the add-indicator text.
                // Those two items are not touched and keep whatever visibility they already had.
                if (objQuoteItemModel == null)
                {
                    //显示设定栏位，其他藏起来
                    foreach (object objItem in DataGridRightButtonMenu.Items)
                    {
                        MenuItem objMenu = objItem as MenuItem;
                        if (objMenu != null)
                        {
                            string header = objMenu.Header.ToString();
                            string setCloumn = Func.GetResource("FuturesMarketGridView.ColumnsSetting", "").ToString();
                            string indicator = Func.GetResource("StockQuote.AddIndicator", "").ToString();
                            if (header != setCloumn && header != indicator)
                            {
                                objMenu.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            Separator objSep = objItem as Separator;
                            if (objSep != null)
                            {
                                objSep.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                else
                {
                    //特殊契约隐藏
                    var symbolInfo = m_objSymbolInfoService.GetSymbolInfo(objQuoteItemModel.Symbol);
                    // A symbol counts as special when its class-type name contains 指数. An unknown
                    // symbol, or an empty class-type name, leaves it treated as normal.
                    bool isSpecialCont = false;
                    if (symbolInfo != null && !string.IsNullOrEmpty(symbolInfo.ClassTypeInfo.Name))
                    {
                        if (symbolInfo.ClassTypeInfo.Name.Contains("指数"))
                        {
                            isSpecialCont = true;
                        }
                    }

                    //显示所有的菜单项
                    foreach (object objItem in DataGridRightButtonMenu.Items)
                    {
                        MenuItem objMenu = objItem as MenuItem;
                        if (objMenu != null)
                        {
                            // For a special symbol, the flash order box, order box and
                            // time-and-sales items are collapsed, and the continue keeps them from
                            // being made visible again below. Every other item and separator is
                            // set visible.
                            if (isSpecialCont)
                            {
                                if (objMenu.Name == "menuItem_FlashOrderBox" || 
                                    objMenu.Name == "menuItem_OrderBox" || 
                                    objMenu.Name == "menuItem_TimeAndSales")
                                {
                                    objMenu.Visibility = Visibility.Collapsed;
                                    continue;
                                }
                            }
                            objMenu.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Separator objSep = objItem as Separator;
                            if (objSep != null)
                            {
                                objSep.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
        }
        #endregion

        #region 监控通道
        /// <summary>
        /// 市场过滤帐号
        /// </summary>
        private void FilterAccount(object obj)
        {
            // Expects EventPlatformArgs whose Args is a List<string> of accounts. Any other
            // payload is ignored. ToList stores a new list, so later changes to the sender's list
            // do not affect the filter.
            EventPlatformArgs eventArgs = obj as EventPlatformArgs;
            if (eventArgs != null)
            {
                List<string> accounts = eventArgs.Args as List<string>;
                if (accounts != null)
                {
                    m_objViewModel.list_filter_account = accounts.ToList<string>();
                    DoFilterAccount();
                }
            }
        }

        private void DoFilterAccount()
        {
            // After the filter changes, both the position and the working-quantity displays are
            // refreshed. Null is passed instead of a specific position or symbol.
            m_objViewModel.UpdatePosition(null);
            m_objViewModel.UpdateWorkingOrderQty(null);
        }

        /// <summary>
        /// 委托量变更
        /// </summary>
        private void OrderService_OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // A report with an empty account is dropped without a refresh. The quantity is stored
            // as dictionary[account][symbol], and a later report replaces the earlier value. For
            // example, account "A", symbol "X", Buy, 3 stores 3, and a later Buy report of 0 for
            // the same pair overwrites it with 0.
            if (string.IsNullOrEmpty(acct))
            {
                return;
            }
            // An empty symbol, or a BSType that is neither Buy nor Sell, stores nothing, but the
            // update call at the end still runs with that symbol.
            if (!string.IsNullOrEmpty(symbol))
            {
                if (BSType == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                {
                    if (!m_objViewModel.dict_workingBuyQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> objAct = new Dictionary<string, int>();
                        m_objViewModel.dict_workingBuyQty[acct] = objAct;
                    }
                    m_objViewModel.dict_workingBuyQty[acct][symbol] = workingQty;
                }
                else if (BSType == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Sell)
                {
                    if (!m_objViewModel.dict_workingSellQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> objAct = new Dictionary<string, int>();
                        m_objViewModel.dict_workingSellQty[acct] = objAct;
                    }
                    m_objViewModel.dict_workingSellQty[acct][symbol] = workingQty;
                }
            }
            m_objViewModel.UpdateWorkingOrderQty(symbol);
        }

        /// <summary>
        /// 部位变更时。
        /// </summary>
        /// <param name="position"></param>
        /// <param name="txId"></param>
        /// <param name="isLast">true：此次送的Position为最后一笔。</param>
        private void OrderService_OnPosition(Position position, string txId, bool isLast)
        {
            // Positions are keyed by broker and account joined with a dash, for example broker
            // "B1" and account "123" give "B1-123", and then by symbol. Each report replaces the
            // stored quantity instead of adding to it. txId and isLast are not used here.
            string brk_act = position.BrokerID + "-" + position.AccountID;
            if (!m_objViewModel.dict_acc_position.ContainsKey(brk_act))
            {
                m_objViewModel.dict_acc_position[brk_act] = new Dictionary<string, int>();
            }
            m_objViewModel.dict_acc_position[brk_act][position.Symbol] = position.Quantity;
            m_objViewModel.UpdatePosition(position);
        }

        /// <summary>
        /// 部位被清除时。
        /// </summary>
        private void OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
        }
        #endregion

        /// <summary>
        /// 组件载入
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Start runs on every Loaded, paired with Stop on Unloaded, since WPF can raise both
            // more than once as the control is detached and re-attached. The default account comes
            // from the MDI window and stays null when there is no window.
            m_objViewModel.Start();
            m_tradingAcc = mdiWindow?.GetDefaultAccount();
            SetProductForDefaultAccount();
            if (this.mdiWindow != null && m_classTypeInfo != null)
            {
                // The section name combines "DefaultAccount_" with the product's exchange code and
                // is read from the FuturesMarketGrid section. An empty result leaves the window's
                // account selection unchanged.
                string sec = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code;
                string acct = TCoreAPI.Util.ReadString("FuturesMarketGrid", sec, "", StockQuoteView.user_setting);
                if (!string.IsNullOrEmpty(acct))
                {
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.SetSelectedAccount(acct, m_objViewModel.IsLockAccount);
                    }
                }
            }
        }

        /// <summary>
        /// 组件卸载
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the view model is stopped here. Event subscriptions and message registrations
            // are released in Dispose.
            m_objViewModel.Stop();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // Unregisters the three groups registered in the constructor and detaches the
            // order-service handlers. Otherwise the service and the message bus would keep calling
            // into a disposed view.
            Func.UnRegisterMessage(this, "StockQuote_ColumnVisible");
            Func.UnRegisterMessage(this, "StockQuote_ColumnOrder");
            Func.UnRegisterMessage(this, "StockQuote_UpdateLockAccount");
            m_objOrderService.OnWorgingOrderQty -= OrderService_OnWorgingOrderQty;
            m_objOrderService.OnPosition -= OrderService_OnPosition;
            m_objOrderService.OnPositionRemove -= OnPositionRemove;
        }

        #endregion

        #region ====================讯息传递====================

        #region MessagePublish
        /// <summary>
        /// FrameworkMessage
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Group must not be null, because ToString is called on it. Visibility and order
            // changes re-read the shared properties instead of using MsgData.
            if(Group.ToString() == "StockQuote_ColumnVisible")
            {
                //是否要显示字段
                ChangeGridVisibleByRecord();
            }
            else if(Group.ToString() == "StockQuote_ColumnOrder")
            {
                RestoreColumnSetting();
            }
            else if (Group.ToString() == "StockQuote_UpdateLockAccount")
            {
                // MsgData carries the hash code of the MDI window whose lock changed, so only
                // instances in that same window apply it. The value itself is read from the static
                // dictionary, not from the message.
                if (this.MdiWindow != null && MsgData.ToString() == this.MdiWindow.GetHashCode().ToString())
                {
                    bool isLock;
                    if (dict_mdiWindow_isLockAccount.TryGetValue(this.MdiWindow.GetHashCode(), out isLock))
                    {
                        m_objViewModel.IsLockAccount = isLock;
                    }
                }
            }
        }

        /// <summary>
        /// 显示列位设定
        /// </summary>
        public void ChangeGridVisibleByRecord()
        {
            try
            {
                // The value is a comma list of "1" or "0" per column, in Columns order rather than
                // display order. For example "1,0,1" shows columns 0 and 2 and hides column 1. Any
                // entry other than "1" hides its column, entries beyond the column count are
                // ignored, and columns past the end of the list are left as they are.
                string value = Func.GetAppCommonProperty("StockQuote_ColumnVisible", "").ToString();
                if (value != "")
                {
                    string[] visibles = value.Split(new char[] { ',' });
                    for (int i = 0; i < visibles.Length; i++)
                    {
                        if (PART_DataGrid.Columns.Count > i)
                        {
                            PART_DataGrid.Columns[i].Visibility = visibles[i] == "1" ? 
                                Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ChangeGridVisibleByRecord() {0}", ex), true);
            }
        }
        #endregion

        #region 本地讯息
        /// <summary>
        /// Only messages whose Guid equals this widget's channel are handled. Messages for other
        /// widgets on the same platform pass through untouched.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs eventArgs = obj as EventPlatformArgs;
            if (eventArgs != null && eventArgs.Guid == channel)
            {
                switch (eventArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        // The message is cast to AddNewTabEventPlatformArgs only to read
                        // IsAddNewTab. The class list must be a List<ClassTypeInfo>, otherwise
                        // nothing happens.
                        AddNewTabEventPlatformArgs addArgs = obj as AddNewTabEventPlatformArgs;
                        List<ClassTypeInfo> arrClassTypeInfo = eventArgs.Args as List<ClassTypeInfo>;
                        if (arrClassTypeInfo != null)
                        {
                            ApplyClass(arrClassTypeInfo, addArgs.IsAddNewTab);
                            SetSelectedAccountToMdiWindow();
                        }
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                        FilterAccount(obj);
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:
                        // A null payload clears the current account. A payload of any type other
                        // than TradingAccount leaves the account unchanged, but the save below
                        // still runs.
                        if (eventArgs.Args == null)
                        {
                            m_tradingAcc = null;
                        }
                        else if (eventArgs.Args is Puzzle.Predefine.Domains.Services.Order.TradingAccount)
                        {
                            m_tradingAcc = eventArgs.Args as Puzzle.Predefine.Domains.Services.Order.TradingAccount;
                        }
                        SaveDefaultAccountByProduct();
                        // The flag is set by EventPlatformChannel_SelectAccountByUser. It is cleared after one
                        // assignment, so a later automatic assignment cannot overwrite the saved
                        // default.
                        m_objViewModel.SelectAccountByUser = false;
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_LockAccount:
                        // A payload that is not a bool is ignored. When the widget sits in an MDI
                        // window, the new state is stored under the window's hash code and
                        // broadcast with that hash code, so sibling instances in the window can
                        // pick it up in OnFrameworkMessageEx.
                        if (eventArgs.Args != null)
                        {
                            object args = eventArgs.Args;
                            if (args is bool)
                            {
                                bool isLocked = (bool)args;
                                m_objViewModel.IsLockAccount = isLocked;
                                if (this.MdiWindow != null)
                                {
                                    dict_mdiWindow_isLockAccount[this.MdiWindow.GetHashCode()] = isLocked;
                                    Func.SendMessage(this, Define.MessageType.MsgID, this.MdiWindow.GetHashCode().ToString(), "StockQuote_UpdateLockAccount");
                                }
                            }
                        }
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_SelectAccountByUser:
                        // The flag is consumed by the next account-change message, which then
                        // saves that account as the default even if one was already stored.
                        m_objViewModel.SelectAccountByUser = true;
                        break;
                }
            }
        }

        /// <summary>
        /// 将记录的帐号设定到MdiWindow
        /// </summary>
        public void SetSelectedAccountToMdiWindow()
        {
            // Reads the StockQuote DefaultAccount entry that SaveDefaultAccountByProduct writes as
            // BrokerId-AccountId. When nothing is stored or there is no window, nothing happens.
            // The current lock flag goes along with the selection.
            string sec = "DefaultAccount";
            string acct = TCoreAPI.Util.ReadString("StockQuote", sec, "", StockQuoteView.user_setting);
            if (!string.IsNullOrEmpty(acct))
            {
                if (this.mdiWindow != null)
                {
                    this.mdiWindow.SetSelectedAccount(acct, m_objViewModel.IsLockAccount);
                }
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 加入行情页
        /// </summary>
        /// <param name="arrVariety"></param>
        /// <param name="bIsAddNewTab"></param>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            // Classes are grouped by exchange, and only futures are kept. While CategoryName is
            // still empty, this widget takes the group itself through InitialTab. Otherwise each
            // group goes to the MDI window as a new tab, and only the first group in the loop gets
            // true. For example, two exchanges on an initialised widget produce AddTab(…, true)
            // and then AddTab(…, false).
            Dictionary<string, List<ClassTypeInfo>> arrExchangeGroup = GetExchangeGroup(arrVariety);
            int nIndex = 0;
            foreach (var exchange in arrExchangeGroup)
            {
                WriteLog($"ApplyClass() AddTab. ExchangeName:{exchange.Key}, Count:{nIndex}, IsAddNewTab:{bIsAddNewTab}");

                if (this.m_objViewModel.CategoryName == "")
                {
                    InitialTab(exchange.Value);
                }
                else
                {
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.AddTab(exchange.Value, exchange.Key, (nIndex == 0));
                    }
                }

                nIndex++;
            }
        }

        /// <summary>
        /// 初始化组件
        /// 1、变更标题
        /// 2、更新资料与画面
        /// </summary>
        /// <param name="arrClassTypeInfo">classifyId分类类别码{合约大类}</param>
        private void InitialTab(List<ClassTypeInfo> arrClassTypeInfo)
        {
            // Invoke runs the body on the UI thread and waits for it to finish, so callers on
            // other threads, such as SetSettingString, continue only after the tab is set up. The
            // list must not be empty because index 0 is read.
            this.Dispatcher.Invoke(() =>
            {
                // The view model is initialised before the Tag is read, because Initial is what
                // supplies the CategoryName shown as the tag. The position query afterwards lets
                // the new rows receive their positions.
                this.m_objViewModel.Initial(arrClassTypeInfo);
                this.Tag = this.m_objViewModel.CategoryName;

                m_objOrderService.QueryPosition("", "", "", null, "");

                // m_classTypeInfo must be set before SetProductForDefaultAccount, which does
                // nothing while it is null. The stored default account is then pushed to the
                // window.
                m_classTypeInfo = arrClassTypeInfo[0];
                SetProductForDefaultAccount();
                SetSelectedAccountToMdiWindow();
            });
        }

        /// <summary>
        /// 交易所排群组
        /// </summary>
        private Dictionary<string, List<ClassTypeInfo>> GetExchangeGroup(List<ClassTypeInfo> arrClassTypeInfo)
        {
            // Entries whose SymbolType is not Future are dropped, and entries are keyed by
            // exchange name in the order they appear. For example, futures A on exchange X, B on Y
            // and C on X give {X: [A, C], Y: [B]}.
            Dictionary<string, List<ClassTypeInfo>> arrExchangeGroup = new Dictionary<string, List<ClassTypeInfo>>();
            for (int i = 0; i < arrClassTypeInfo.Count; i++)
            {
                if (arrClassTypeInfo[i].SymbolType == SymbolType.Future)
                {
                    if (!arrExchangeGroup.ContainsKey(arrClassTypeInfo[i].ExchangeInfo.Name))
                    {
                        arrExchangeGroup.Add(arrClassTypeInfo[i].ExchangeInfo.Name, new List<ClassTypeInfo>());
                    }
                    arrExchangeGroup[arrClassTypeInfo[i].ExchangeInfo.Name].Add(arrClassTypeInfo[i]);
                }
            }
            return arrExchangeGroup;
        }

        /// <summary>
        /// 组件开户次数大于1时设定ViewModel
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Used when the widget is opened again with a parameter. A payload that is not a
            // List<ClassTypeInfo> is ignored, and otherwise it takes the same path as a first
            // initialisation.
            List<ClassTypeInfo> arrClassTypeInfo = parameter as List<ClassTypeInfo>;
            if (arrClassTypeInfo == null)
            {
                return;
            }
            InitialTab(arrClassTypeInfo);
        }
        #endregion

        #region Setting相关讯息
        /// <summary>
        /// 取得设定
        /// </summary>
        /// <returns>资料是用Dictionary。Key/Value是Conponent的属性名称/属性值， Value都要是string。</returns>
        public override string GetSettingString()
        {
            // The JSON object holds Tag, CategoryCode, VarietyName, IsLockAccount and, when
            // present, LockAccMask. All values are strings, as SetSettingString expects.
            Dictionary<string, string> setting = new Dictionary<string, string>();
            string VarietyName = "";
            WriteLog("GetSettingString()");

            // Names are joined with '|' and the trailing separator is trimmed. For example, P1 and
            // P2 give "P1|P2", and an empty list gives "".
            for (int i = 0; i < m_objViewModel.VarietyName.Count; i++)
            {
                VarietyName += m_objViewModel.VarietyName[i] + "|";
            }
            VarietyName = VarietyName.TrimEnd('|');

            setting.Add("Tag", this.m_objViewModel.CategoryName);
            setting.Add("CategoryCode", this.m_objViewModel.CategoryCode);
            setting.Add("VarietyName", VarietyName);
            setting.Add("IsLockAccount", m_objViewModel.IsLockAccount? "1" : "0");
            if (this.MdiWindow != null)
            {
                // The lock-account mask is taken from the window for its own hash code and is only
                // saved when non-empty. SetSettingString writes it back to the tab.
                string mask = this.MdiWindow.GetLockAccount(this.MdiWindow.GetHashCode());
                if (!string.IsNullOrEmpty(mask))
                {
                    setting.Add("LockAccMask", mask);//记录对应此Tab的帐号
                }
            }
            return Utility.SerializableToJson(setting);
        }

        /// <summary>
        /// 设定
        /// </summary>
        /// <param name="setting">取得设定时存入的资料。</param>
        public override void SetSettingString(string setting)
        {
            try
            {
                if (string.IsNullOrEmpty(setting))
                {
                    return;
                }

                WriteLog("SetSettingString()");
                // Blocks the calling thread, with no timeout, until the symbol info service
                // reports ready, because class lookups below need it.
                SpinWait.SpinUntil(() => (m_objSymbolInfoService.IsSymbolInfoServiceReady));
                WriteLog("SetSettingString() SymbolInfoServiceReady ok");

                Dictionary<string, string> mapSetting = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                if (mapSetting != null)
                {
                    // A missing VarietyName key yields "", which splits into a single empty entry
                    // and is skipped by the check below. Each remaining name is looked up under
                    // the saved CategoryCode as a Future class.
                    string[] VarietyNames = Global.GetSafeMapData(mapSetting, "VarietyName", "").Split('|');
                    List<ClassTypeInfo> arrClassTypeInfo = new List<ClassTypeInfo>();

                    for (int i = 0; i < VarietyNames.Length; i++)
                    {
                        if (VarietyNames[i]!="")
                        {
                            // Every class that is found becomes m_classTypeInfo and immediately
                            // re-registers the product and default account. After the loop, the
                            // last class found is the one kept. Names that are not found are
                            // logged and dropped.
                            ClassTypeInfo objItem = this.m_objSymbolInfoService.GetClassTypeInfo(Global.GetSafeMapData(mapSetting, "CategoryCode", ""), VarietyNames[i], SymbolType.Future.ToString());
                            if (objItem != null)
                            {
                                arrClassTypeInfo.Add(objItem);
                                this.m_classTypeInfo = objItem;
                                SetProductForDefaultAccount();
                                SetSelectedAccountToMdiWindow();
                            }
                            else
                            {
                                WriteLog(string.Format("SetSettingString() ClassTypeInfo is null, {0}, {1}",
                                    Global.GetSafeMapData(mapSetting, "CategoryCode", ""), VarietyNames[i]));
                            }
                        }
                    }
                    // InitialTab takes its product from the first class, so with none it is
                    // skipped and the view stays empty as on a first start.
                    if (arrClassTypeInfo.Count > 0)
                    {
                        InitialTab(arrClassTypeInfo);
                    }
                    // When no saved variety could be restored, the window's search mask is shown
                    // instead, so a product can be picked.
                    if (arrClassTypeInfo.Count == 0)
                    {
                        this.mdiWindow.ShowSearchMask();
                    }

                    // The lock handling is queued on the dispatcher rather than run now. A lock
                    // status the window already holds wins. Otherwise the saved IsLockAccount is
                    // applied, or the current value is kept when the key is missing, and the
                    // result is pushed to the window.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        if (this.MdiWindow != null)
                        {
                            var lockStatus = this.MdiWindow.GetLockAccountStatus(this.MdiWindow.GetHashCode());
                            if (!lockStatus.HasValue)
                            {
                                if (mapSetting.ContainsKey("IsLockAccount") && !string.IsNullOrEmpty(mapSetting["IsLockAccount"]))
                                {
                                    if (mapSetting["IsLockAccount"] == "1")
                                    {
                                        m_objViewModel.IsLockAccount = true;
                                    }
                                    else
                                    {
                                        m_objViewModel.IsLockAccount = false;
                                    }
                                }
                                this.MdiWindow.SetLockAccountStatus(m_objViewModel.IsLockAccount);
                            }
                            else
                            {
                                m_objViewModel.IsLockAccount = lockStatus.Value;
                            }

                            // A saved mask replaces the view model's mask. Whatever mask is then
                            // non-empty is written back to the tab.
                            if (mapSetting.ContainsKey("LockAccMask") && !string.IsNullOrEmpty(mapSetting["LockAccMask"]))
                            {
                                m_objViewModel.LockAccMask = mapSetting["LockAccMask"];
                            }

                            //将对应此Tab的帐号写回Tab
                            if (!string.IsNullOrEmpty(m_objViewModel.LockAccMask))
                            {
                                this.MdiWindow.SetLockAccount(m_objViewModel.LockAccMask);
                            }
                        }
                    }));
                    // This call does not wait for the queued block, so the lock flag it passes can
                    // be the one from before the saved IsLockAccount is applied.
                    SetSelectedAccountToMdiWindow();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the restore stops at the point it reached.
                WriteLog(string.Format("SetSettingString() {0}", ex), true);
            }
        }

        /// <summary>
        /// 记录用户时没有设定过default帐号时，记入这次交易的帐号为defalt
        /// </summary>
        private void SaveDefaultAccountByProduct()
        {
            // Without an account nothing is saved. Otherwise it saves when the user explicitly
            // picked the account, or when the ini file exists and has no default yet. If the file
            // does not exist, only a user choice writes the default.
            if (m_tradingAcc == null)
            {
                return;
            }

            string sec = "DefaultAccount";
            bool bUpdateDefalt = false;
            if (m_objViewModel.SelectAccountByUser)
            {
                bUpdateDefalt = true;
            }
            else if (File.Exists(user_setting) && string.IsNullOrEmpty(TCoreAPI.Util.ReadString("StockQuote", sec, "", user_setting)))
            {
                bUpdateDefalt = true;
            }

            if (bUpdateDefalt)
            {
                // Stored as BrokerId-AccountId, for example "B1-123". The value is read back and
                // selected in the window only once a product is known.
                TCoreAPI.Util.WriteString("StockQuote", sec, m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId, user_setting);

                if (this.mdiWindow!=null)
                {
                    if (m_classTypeInfo != null)
                    {
                        string acct = TCoreAPI.Util.ReadString("StockQuote", sec, "", user_setting);
                        if (!string.IsNullOrEmpty(acct))
                        {
                            if (this.mdiWindow != null)
                            {
                                this.mdiWindow.SetSelectedAccount(acct, m_objViewModel.IsLockAccount);
                            }
                        }
                    }
                }
            }
        }

        #region fix datagrid column width問題

        /// <summary>
        /// Setting each column to a width of 1 and then back to Auto on every resize makes the grid
        /// size the columns again, instead of keeping widths they had already grown to.
        /// </summary>
        private void PART_DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (var column in PART_DataGrid.Columns)
            {
                column.Width = new DataGridLength(1);
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="strMsg">日志内容</param>
        /// <param name="bIsException">true：异常，需要产生异常日志</param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Every log line is prefixed with the category name in brackets. It prints "[]" while
            // the view model or its name is absent.
            StockQuoteModule.WriteLog("[" + this.m_objViewModel?.CategoryName + "]" + strMsg, bIsException);
        }

        private void border_Variety_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The border's Tag holds the group name, and only the first GroupItemModel with
                // that name is toggled. The local named ArrowDown holds img_ArrowUp and ArrowUp
                // holds img_ArrowDown, so an expanded group shows img_ArrowUp and a collapsed one
                // shows img_ArrowDown.
                Border border = sender as Border;
                string strGroup = border.Tag.ToString();

                foreach (BindableBase item in m_objViewModel.ItemsSource)
                {
                    GroupItemModel group = item as GroupItemModel;
                    if (group != null && group.GroupName == strGroup)
                    {
                        System.Windows.Shapes.Path ArrowDown = border.FindName("img_ArrowUp") as System.Windows.Shapes.Path;
                        System.Windows.Shapes.Path ArrowUp = border.FindName("img_ArrowDown") as System.Windows.Shapes.Path;

                        group.IsExpanded = !group.IsExpanded;
                        if (group.IsExpanded)
                        {
                            ArrowDown.Visibility = Visibility.Visible;
                            ArrowUp.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ArrowDown.Visibility = Visibility.Collapsed;
                            ArrowUp.Visibility = Visibility.Visible;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("border_Variety_MouseLeftButtonUp() " + ex.ToString(), true);
            }
        }

        private void BuySell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 打开极速下单窗
        /// </summary>
        private void OpenFlashOrderBoxButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Special symbols return silently. Otherwise the flash order box opens with "0"
                // and "0", the current account (empty ids when none), and the view model's
                // SyncSymbol flag.
                var symbolInfo = m_objSymbolInfoService.GetSymbolInfo(objQuoteItemModel.Symbol);
                bool isSpecialCont = false;
                if (symbolInfo != null && !string.IsNullOrEmpty(symbolInfo.ClassTypeInfo.Name))
                {
                    if (symbolInfo.ClassTypeInfo.Name.Contains("指数"))
                    {
                        isSpecialCont = true;
                    }
                }
                if (isSpecialCont)
                {
                    return;
                }

                if (objQuoteItemModel != null)
                {
                    string brokerid = "";
                    string accountid = "";
                    if (m_tradingAcc != null)
                    {
                        brokerid = m_tradingAcc.BrokerId;
                        accountid = m_tradingAcc.AccountId;
                    }
                    WriteLog("OpenFlashOrderBoxButton_Click() Contract:" + objQuoteItemModel.Symbol);
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.FlashOrderBoxView, "0", "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                }
                else
                {
                    WriteLog("OpenFlashOrderBoxButton_Click() failed");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 打开下单
        /// </summary>
        private void OpenOrderTicketButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same special-symbol check and arguments as the flash order box, but
                // opens the order ticket.
                var symbolInfo = m_objSymbolInfoService.GetSymbolInfo(objQuoteItemModel.Symbol);
                bool isSpecialCont = false;
                if (symbolInfo != null && !string.IsNullOrEmpty(symbolInfo.ClassTypeInfo.Name))
                {
                    if (symbolInfo.ClassTypeInfo.Name.Contains("指数"))
                    {
                        isSpecialCont = true;
                        
                    }
                }
                if (isSpecialCont)
                {
                    return;
                }

                if (objQuoteItemModel != null)
                {
                    string brokerid = "";
                    string accountid = "";
                    if (m_tradingAcc != null)
                    {
                        brokerid = m_tradingAcc.BrokerId;
                        accountid = m_tradingAcc.AccountId;
                    }
                    WriteLog("OpenOrderTicketButton_Click() Contract:" + objQuoteItemModel.Symbol);
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.OrderTicket, "0", "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                }
                else
                {
                    WriteLog("OpenOrderTicketButton_Click() failed");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 打开TrendChart
        /// </summary>
        private void OpenTrendChartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Chart widgets open with "1" as the fourth argument, no account and symbol sync
                // off. This handler has no special-symbol check.
                if (objQuoteItemModel != null)
                {
                    WriteLog("OpenTrendChartButton_Click() Contract:" + objQuoteItemModel.Symbol);
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.TrendChartMenu, "0", "1", "", "", "", SymbolType.Future, false);
                }
                else
                {
                    WriteLog("OpenTrendChartButton_Click() failed");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 打开KLine
        /// </summary>
        private void OpenCandlestickChartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (objQuoteItemModel != null)
                {
                    WriteLog("OpenCandlestickChartButton_Click() Contract:" + objQuoteItemModel.Symbol);
                    // Same call as the trend chart, with the preset candle chart widget.
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.PresetCandleChart, "0", "1", "", "", "", SymbolType.Future, false);
                }
                else
                {
                    WriteLog("OpenCandlestickChartButton_Click() failed");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 打开TimeAndSales
        /// </summary>
        private void OpenTimeAndSalesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (objQuoteItemModel != null)
                {
                    WriteLog("OpenTimeAndSalesButton_Click() Contract:" + objQuoteItemModel.Symbol);
                    // This handler has no special-symbol check. For those symbols, the context
                    // menu opening handler hides the menu entry instead.
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.TimeAndSales, "0", "1", "", "", "", SymbolType.Future, false);
                }
                else
                {
                    WriteLog("OpenTimeAndSalesButton_Click() failed");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 产生当前RTD并复制到剪贴簿
        /// </summary>
        private void CurrentRTDButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (objQuoteItemModel != null)
                {
                    WriteLog("CurrentRTDButton_Click() Contract:" + objQuoteItemModel.Symbol);

                    // The RTD fields are the headers of the visible text columns in Columns order,
                    // not display order, and empty headers are skipped. They go to the RTD service
                    // with the selected symbol for the clipboard.
                    List<string> arrRTDItem = new List<string>();
                    foreach (var column in PART_DataGrid.Columns)
                    {
                        DataGridTextColumn objCol = column as DataGridTextColumn;
                        if (objCol != null)
                        {
                            if (objCol.Visibility == Visibility.Visible && objCol.Header != null)
                            {
                                string header = objCol.Header.ToString();
                                if (!string.IsNullOrEmpty(header))
                                {
                                    arrRTDItem.Add(header);
                                }
                            }
                        }
                    }
                    m_objRTDService.SetRTDToClipboard(objQuoteItemModel.Symbol, arrRTDItem);
                }
                else
                {
                    WriteLog("CurrentRTDButton_Click() failed");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 显示/隐藏字段
        /// </summary>
        private void MenuItemHV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu item's Tag must equal a column's header text. IsChecked is read as the
                // new state of the item that was just clicked.
                MenuItem objMenuItem = sender as MenuItem;
                if (objMenuItem == null)
                {
                    return;
                }

                //找出栏位
                foreach (var column in PART_DataGrid.Columns)
                {
                    DataGridTextColumn objCol = column as DataGridTextColumn;
                    if (objCol != null && objCol.Header != null)
                    {
                        if (objCol.Header.ToString() == objMenuItem.Tag.ToString())
                        {
                            if (objMenuItem.IsChecked)
                            {
                                objCol.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                objCol.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                
                //记录栏位是否显示
                List<int> visibles = new List<int>();
                // Only text columns are counted, so entry i is the i-th DataGridTextColumn.
                // ChangeGridVisibleByRecord applies entry i to Columns[i], and the two line up
                // while every column is a text column.
                foreach (var column in PART_DataGrid.Columns)
                {
                    DataGridTextColumn objCol = column as DataGridTextColumn;
                    if (objCol != null)
                    {
                        if (objCol.Visibility == Visibility.Visible)
                        {
                            visibles.Add(1);
                        }
                        else
                        {
                            visibles.Add(0);
                        }
                    }
                }
                Func.SetAppCommonProperty("StockQuote_ColumnVisible", string.Join(",", visibles), false);

                //记录设定档的栏位
                List<string> colums = new List<string>();
                // Each column is recorded as Header:True or Header:False. For example, a hidden
                // "Bid" column followed by a visible "Ask" column gives "Bid:False,Ask:True",
                // saved in the same UserSetting.ini.
                foreach (var column in PART_DataGrid.Columns)
                {
                    DataGridTextColumn objCol = column as DataGridTextColumn;
                    bool ischeck = true;
                    if (objCol.Visibility == Visibility.Visible)
                    {
                        ischeck = true;
                    }
                    else
                    {
                        ischeck = false;
                    }
                    colums.Add(string.Format("{0}:{1}", objCol.Header.ToString(), ischeck));
                }
                string AppSettingUserPath = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString("StockQuote", "StockQuote_UserColumnSetting", string.Join(",", colums), AppSettingUserPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 产生ALL RTD并复制到剪贴簿 
        /// </summary>
        private void AllRTDButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collects every quote row in ItemsSource and skips group rows. All of them are
                // sent with the visible column headers as one clipboard block.
                List<string> arrSymbol = new List<string>();
                foreach (BindableBase item in m_objViewModel.ItemsSource)
                {
                    QuoteItemModel objItem = item as QuoteItemModel;
                    if (objItem != null)
                    {
                        arrSymbol.Add(objItem.Symbol);
                    }
                }
                WriteLog("AllRTDButton_Click() count:" + arrSymbol.Count.ToString());

                List<string> arrRTDItem = new List<string>();
                foreach (var column in PART_DataGrid.Columns)
                {
                    DataGridTextColumn objCol = column as DataGridTextColumn;
                    if (objCol != null)
                    {
                        if (objCol.Visibility == Visibility.Visible && objCol.Header!=null)
                        {
                            string header = objCol.Header.ToString();
                            if (!string.IsNullOrEmpty(header))
                            {
                                arrRTDItem.Add(header);
                            }
                        }
                    }
                }
                m_objRTDService.SetRTDToClipboard(arrSymbol.ToArray(), arrRTDItem);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 设定字段
        /// </summary>
        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog is modal, and its owner is the window that contains this view.
                if (setting_win == null || !setting_win.IsLoaded)
                {
                    setting_win = new DataGridColumnsView(this);
                }
                else
                {
                    setting_win.parent = this;
                }

                Window window = Window.GetWindow(this);
                setting_win.Owner = window;
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ColumnsButton_Click() {0}", ex), true);
            }
        }

        private void PART_DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // After a column is dragged, the shared dialog is brought up to date through
            // SetColumnSetting without being shown.
            if(setting_win == null || !setting_win.IsLoaded)
            {
                setting_win = new DataGridColumnsView(this);
            }
            else
            {
                setting_win.parent = this;
            }
            Window window = Window.GetWindow(this);
            setting_win.Owner = window;
            setting_win.SetColumnSetting();
        }

        private void PART_DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // CurrentItem and CurrentColumn are the cell that was clicked. The column headers
                // are compared with localized resource texts, and the resource name itself is used
                // when a text is missing.
                QuoteItemModel objItem = PART_DataGrid.CurrentItem as QuoteItemModel;
                if (objItem != null)
                {
                    string bidQty_ColumnTag = ((string)Func.GetResource(ResourceName.BidQtyColumnTag, ResourceName.BidQtyColumnTag)).ToString();
                    string askQty_ColumnTag = ((string)Func.GetResource(ResourceName.AskQtyColumnTag, ResourceName.AskQtyColumnTag)).ToString();
                    string bid_ColumnTag = ((string)Func.GetResource(ResourceName.BidColumnTag, ResourceName.BidColumnTag)).ToString();
                    string ask_ColumnTag = ((string)Func.GetResource(ResourceName.AskColumnTag, ResourceName.AskColumnTag)).ToString();
                    string position_ColumnTag = ((string)Func.GetResource(ResourceName.PositionColumnTag, ResourceName.PositionColumnTag)).ToString();
                    string lastPrice_ColumnTag = ((string)Func.GetResource(ResourceName.LastPriceColumnTag, ResourceName.LastPriceColumnTag)).ToString();
                    string workingBuys_ColumnTag = ((string)Func.GetResource(ResourceName.WorkBuysColumnTag, ResourceName.WorkBuysColumnTag)).ToString();
                    string workingSells_ColumnTag = ((string)Func.GetResource(ResourceName.WorkSellsColumnTag, ResourceName.WorkSellsColumnTag)).ToString();

                    var curCol = PART_DataGrid.CurrentColumn;

                    //特殊契约不带SendWidget
                    var symbolInfo = m_objSymbolInfoService.GetSymbolInfo(objItem.Symbol);
                    bool isSpecialCont = false;
                    if (symbolInfo != null && !string.IsNullOrEmpty(symbolInfo.ClassTypeInfo.Name))
                    {
                        if (symbolInfo.ClassTypeInfo.Name.Contains("指数"))
                        {
                            isSpecialCont = true;
                        }
                    }
                    if (isSpecialCont)
                    {
                        return;
                    }

                    // In single-click mode the clicked column chooses the opening value: position
                    // quantity, bid side, ask side, or last price. Any other column publishes
                    // the symbol info on ChangeSymbol, which the symbol-synced widgets follow.
                    if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.SingleClick)
                    {
                        string brokerid = "";
                        string accountid = "";
                        if (m_tradingAcc != null)
                        {
                            brokerid = m_tradingAcc.BrokerId;
                            accountid = m_tradingAcc.AccountId;
                        }
                        // Example: clicking the Bid column of a row whose Bid is "100.5" opens the
                        // configured order box with "100.5". Clicking the Position column passes
                        // the row's position quantity as text instead.
                        if (curCol.Header.ToString() == position_ColumnTag)
                        {
                            this.SendOpenWidget(objItem.Symbol, base.GobalSetting.OrderBoxType, objItem.Position.ToString(), "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                        }
                        else if (curCol.Header.ToString() == bidQty_ColumnTag || curCol.Header.ToString() == bid_ColumnTag || curCol.Header.ToString() == workingBuys_ColumnTag)
                        {
                            this.SendOpenWidget(objItem.Symbol, base.GobalSetting.OrderBoxType, objItem.Bid, "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                        }
                        else if (curCol.Header.ToString() == askQty_ColumnTag || curCol.Header.ToString() == ask_ColumnTag || curCol.Header.ToString() == workingSells_ColumnTag)
                        {
                            this.SendOpenWidget(objItem.Symbol, base.GobalSetting.OrderBoxType, objItem.Ask, "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                        }
                        else if (curCol.Header.ToString() == lastPrice_ColumnTag)
                        {
                            this.SendOpenWidget(objItem.Symbol, base.GobalSetting.OrderBoxType, objItem.LastPrice, "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                        }
                        else
                        {
                            // The payload is the symbol info looked up above, which is null when
                            // the symbol is unknown. It goes out under a fixed Guid.
                            EventPlatformArgs eventArgs = new EventPlatformArgs(this, Guid.Parse("50aa185b-02f9-489f-8365-92a4533dd2e6"));
                            eventArgs.Args = symbolInfo;
                            m_objEventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(eventArgs);
                        }
                    }
                    else
                    {
                        // When the single-click setting is not active, a click only publishes
                        // the symbol info on ChangeSymbol.
                        EventPlatformArgs eventArgs = new EventPlatformArgs(this, Guid.Parse("50aa185b-02f9-489f-8365-92a4533dd2e6"));
                        eventArgs.Args = symbolInfo;
                        m_objEventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(eventArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("PART_DataGrid_MouseLeftButtonUp() {0}", ex), true);
            }
        }

        private void PART_DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // On a double-click, MouseLeftButtonUp also fires for the clicks. In double-click
                // mode it publishes ChangeSymbol, and this handler then opens the order box.
                QuoteItemModel objItem = PART_DataGrid.CurrentItem as QuoteItemModel;
                if (objItem != null)
                {
                    var symbolInfo = m_objSymbolInfoService.GetSymbolInfo(objItem.Symbol);
                    bool isSpecialCont = false;
                    if (symbolInfo != null)
                    {
                        if (!string.IsNullOrEmpty(symbolInfo.ClassTypeInfo.Name))
                        {
                            // This check also treats a class-type name containing Index as
                            // special, which the other handlers do not.
                            if (symbolInfo.ClassTypeInfo.Name.Contains("指数") || symbolInfo.ClassTypeInfo.Name.Contains("Index"))
                            {
                                isSpecialCont = true;
                            }
                        }
                    }
                    if (isSpecialCont)
                    {
                        return;
                    }
                    // Only the DoubleClick setting opens the order box, and it always starts from
                    // the row's Bid regardless of the column clicked.
                    if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.DoubleClick)
                    {
                        string brokerid = "";
                        string accountid = "";
                        if (m_tradingAcc != null)
                        {
                            brokerid = m_tradingAcc.BrokerId;
                            accountid = m_tradingAcc.AccountId;
                        }
                        this.SendOpenWidget(objItem.Symbol, base.GobalSetting.OrderBoxType, objItem.Bid, "0", brokerid, accountid, "", SymbolType.Future, m_objViewModel.SyncSymbol);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("PART_DataGrid_MouseLeftButtonUp() {0}", ex), true);
            }
        }

        private void PART_DataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Records each column's DisplayIndex in Columns order. For example, swapping the
                // first two of three columns gives "1,0,2". The message makes other instances
                // re-apply the order through RestoreColumnSetting.
                List<int> display = new List<int>();
                foreach(var column in PART_DataGrid.Columns)
                {
                    display.Add(column.DisplayIndex);
                }
                Func.SetAppCommonProperty("StockQuote_ColumnOrder", string.Join(",", display), false);
                Func.SendMessage(this, Define.MessageType.MsgID, null, "StockQuote_ColumnOrder");
            }
            catch(Exception ex)
            {
                WriteLog(string.Format("PART_DataGrid_ColumnDisplayIndexChanged() {0}", ex), true);
            }
        }

        private void RestoreColumnSetting()
        {
            // The handler is detached while indexes are applied, so these changes are not saved
            // and broadcast again. Without that, every restore would send another ColumnOrder
            // message. It is re-attached after the try block, even when parsing fails.
            PART_DataGrid.ColumnDisplayIndexChanged -= PART_DataGrid_ColumnDisplayIndexChanged;
            try
            {
                string value = Func.GetAppCommonProperty("StockQuote_ColumnOrder", "").ToString();
                if (value != "")
                {
                    // The stored list is turned into a map from display index to column. For
                    // example, "1,0,2" becomes {1:0, 0:1, 2:2}, and the loop then sets Columns[1]
                    // to display 0, Columns[0] to 1 and Columns[2] to 2. A duplicate or
                    // non-numeric entry throws, is logged, and leaves the order unchanged.
                    string[] displays = value.Split(new char[] { ',' });
                    Dictionary<int, int> columnIndex = new Dictionary<int, int>();
                    for (int i = 0; i < displays.Length; i++)
                    {
                        columnIndex.Add(int.Parse(displays[i]), i);
                    }
                    for (int i = 0; i < columnIndex.Count; i++)
                    {
                        if (PART_DataGrid.Columns.Count > i)
                        {
                            PART_DataGrid.Columns[columnIndex[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                WriteLog(string.Format("RestoreColumnSetting() {0}", ex), true);
            }
            PART_DataGrid.ColumnDisplayIndexChanged += PART_DataGrid_ColumnDisplayIndexChanged;
        }

        private void MenuItem_HV_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem objMI = sender as MenuItem;
                if (objMI == null)
                {
                    return;
                }

                // Sets each submenu item's check mark from the current column visibility every
                // time the submenu opens, so it reflects changes made by other instances. The
                // first column with a matching header decides.
                foreach (MenuItem item in objMI.Items)
                {
                    //找出栏位
                    foreach (var column in PART_DataGrid.Columns)
                    {
                        DataGridTextColumn objCol = column as DataGridTextColumn;
                        if (objCol != null && objCol.Header != null)
                        {
                            if (item.Tag.ToString() == objCol.Header.ToString())
                            {
                                if (objCol.Visibility == Visibility.Visible)
                                {
                                    item.IsChecked = true;
                                }
                                else
                                {
                                    item.IsChecked = false;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 打开技术图
        /// </summary>
        private void OpenTechChartViewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the technical chart widget with the same chart arguments as the other
                // chart handlers.
                if (objQuoteItemModel != null)
                {
                    WriteLog("OpenTechChartViewButton_Click() Contract:" + objQuoteItemModel.Symbol, false);
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.TechChartView, "0", "1", "", "", "", SymbolType.Future, false);
                }
                else
                {
                    WriteLog("OpenTechChartViewButton_Click() failed", false);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 打开TradingView
        /// </summary>
        private void OpenTVChartViewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the TVChartView widget in the same way, with no account and symbol sync
                // off.
                if (objQuoteItemModel != null)
                {
                    WriteLog("OpenTVChartViewButton_Click() Contract:" + objQuoteItemModel.Symbol, false);
                    this.SendOpenWidget(objQuoteItemModel.Symbol, MenuGroupItems.TVChartView, "0", "1", "", "", "", SymbolType.Future, false);
                }
                else
                {
                    WriteLog("OpenTVChartViewButton_Click() failed", false);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 设置点击行情表的点击行为
        /// </summary>
        public void SetOrderBoxClickType()
        {
            try
            {
                // Walks every list in the view model's m_mapQuoteInfo and calls UpdateCursor on
                // each entry. Any error is logged and stops the walk.
                foreach (var key in m_objViewModel.m_mapQuoteInfo.Keys)
                {
                    var listInfo = m_objViewModel.m_mapQuoteInfo[key];
                    for (int i = 0; i < listInfo.Count; i++)
                    {
                        listInfo[i].UpdateCursor();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetOrderBoxClickType() {0}", ex), true);
            }
        }

        /// <summary>
        /// 设置DefaultAccount的账户
        /// </summary>
        public void SetProductForDefaultAccount()
        {
            try
            {
                // Needs both a product and an MDI window, and otherwise does nothing. The window
                // registers this product together with this view for its default-account handling.
                if (this.m_classTypeInfo != null)
                {
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.SetProductForDefaultAccount(this.m_classTypeInfo, this);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetProductForDefaultAccount() {0}", ex), true);
            }
        }
        #endregion
    }
}
