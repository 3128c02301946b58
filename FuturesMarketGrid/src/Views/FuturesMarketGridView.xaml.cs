/*
 * Shows a futures quote grid inside a widget. The grid is bound to FuturesMarketGridViewModel,
 * whose ItemsSource mixes group header rows with per-symbol quote rows, and a right-click menu
 * opens other widgets, copies RTD labels, edits columns and zooms the font. Column visibility and
 * display order live in two app-wide common properties shared by every instance. I4Framework
 * messages replay a change made in one grid into the others. Event-platform messages on this
 * widget's channel drive account choice, account filtering, account locking and the splitting of a
 * class list into one tab per exchange group. Layout strings persist the chosen classification,
 * tag and lock state, and UserSetting.ini keeps a default account per exchange group code.
 */
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FuturesMarketGrid.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Enum.Services.Quote;
using I4Framework;
using static I4Framework.Define;
using System.Windows.Input;
using Puzzle.Predefine.Interfaces;
using System.Collections.ObjectModel;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using System.Security.Cryptography;
using Puzzle.Predefine.Interfaces.Services;
using Predefine.Domains.Infrastructure.ConfigData;
using Predefine.Interfaces.Infrastructure.Config;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;
using Puzzle.Predefine.Interfaces.Services;
using Prism.Mvvm;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Enum.Services;
using Newtonsoft.Json.Linq;
using System.Windows.Controls.Primitives;
using System.Threading;
namespace FuturesMarketGrid.Views
{
    public partial class FuturesMarketGridView : Puzzle.Predefine.Domains.Widget
    {
        /// <summary>
        /// Logger taken from the module and shared by all instances; used where the code logs
        /// through a static path instead of the widget's own Logger.
        /// </summary>
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = FuturesMarketGrid.FuturesMarketGridModule.Logger;
        /// <summary>
        /// Registry of every constructed view in construction order. SaveColumnSetting lets only
        /// the instance at index 0 write the shared column properties unless a save is forced, so
        /// one grid acts as the writer for routine saves.
        /// </summary>
        private static List<FuturesMarketGrid.Views.FuturesMarketGridView> all_DataGridColumnsView = new List<FuturesMarketGrid.Views.FuturesMarketGridView>();
        private const string NoSymbolString = "Select Symbol";
        private FuturesMarketGridViewModel viewModel;
        private readonly Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore;
        private readonly IRTDService rTDService;
        public Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Static, so each new instance overwrites it with the setting it was constructed with; the
        /// click handlers read OrderBoxClickType from here.
        /// </summary>
        public static Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting = null;
        /// <summary>
        /// Filled from widget_menu.txt, mapping a menu header (first comma field) to the label
        /// shown (second field); later lines with the same key overwrite earlier ones.
        /// </summary>
        public Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();
        private ContextMenu DataGridRightButtonMenu;
        /// <summary>
        /// Guards isFirstResetToDefault so two ResetToDefault messages arriving together cannot
        /// both pass the one-shot check.
        /// </summary>
        public object ResetToDefaultLockObj = new object();
        private QuoteItemModel quoteItemModel;
        /// <summary>
        /// Cleared by the first ResetToDefault message for this instance; later reset messages for
        /// this instance are then ignored.
        /// </summary>
        public bool isFirstResetToDefault = true;
        /// <summary>
        /// Starts at 13, the same default used when FontSize is read from UserSetting.ini, so a
        /// stored 13 causes no change.
        /// </summary>
        public int m_intFontSize = 13;
        /// <summary>
        /// Account the host window currently reports. It is null when the host sends no account,
        /// and the click handlers then pass empty broker and account ids.
        /// </summary>
        public TradingAccount m_tradingAcc;
        /// <summary>
        /// Quote row under the last mouse click. It is reset at the start of each click handler, so
        /// header or group-row clicks leave it null.
        /// </summary>
        private QuoteItemModel _qSelectposData;
        /// <summary>
        /// First entry of the class list most recently applied; its exchange group Code forms the
        /// DefaultAccount_ key in UserSetting.ini.
        /// </summary>
        public ClassTypeInfo m_classTypeInfo;
        /// <summary>
        /// String copy of Tag, written into the layout by GetSettingString.
        /// </summary>
        private string this_tag = "";
        /// <summary>
        /// Loaded can fire more than once for the same control, so column restore and the reorder
        /// hook run only on the first one.
        /// </summary>
        private bool isFirstLoad = true;


        /// <summary>
        /// Path of the ini file holding the per-exchange default account (and, in
        /// OnFrameworkMessageEx, the font size).
        /// </summary>
        private static string user_setting = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Lock flag per host window, keyed by the window's hash code. It is static so every grid
        /// hosted in that window can read what one grid stored before broadcasting
        /// FuturesMarketGrid_UpdateLockAccount.
        /// </summary>
        public static Dictionary<int, bool> dict_mdiWindow_isLockAccount = new Dictionary<int, bool>();

        /// <summary>
        /// Wires the view to its XAML-created view model, registers for framework messages, builds
        /// the context menu, and relabels or drops the OpenWidget menu entries from
        /// widget_menu.txt.
        /// </summary>
        public FuturesMarketGridView(Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory
            , Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting
            , Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore
            , Puzzle.Predefine.Interfaces.IRTDService rTDService)
        {
            // Must come first: DataContext, PART_DataGrid, col_amount and the menu resource all
            // come from the XAML it loads.
            InitializeComponent();

            // Added before any other setup, so the first grid ever constructed stays at index 0
            // for SaveColumnSetting.
            all_DataGridColumnsView.Add(this);


            // The view model is the DataContext created by XAML; it gets a back-reference to this
            // view.
            this.viewModel = this.DataContext as FuturesMarketGridViewModel;
            this.viewModel.parent = this;


            FuturesMarketGridView.gobalSetting = gobalSetting;
            this.configStore = configStore;
            this.rTDService = rTDService;
            this.PART_DataGrid.MouseLeftButtonUp += PART_DataGrid_MouseLeftButtonUp;
            this.PART_DataGrid.MouseDoubleClick += PART_DataGrid_MouseDoubleClick;

            // Groups suffixed with this instance's hash code reach only this grid. The unsuffixed
            // groups are shared by all grids, and OnFrameworkMessageEx compares against exactly
            // these strings.
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_ChangeColumnShowHide" + this.GetHashCode().ToString(), false);
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_RestoreColumnOrder", false);
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_ResetToDefault" + this.GetHashCode().ToString(), false);
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_RestoreColumnSetting", false);
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_ChangeFontSize", false);
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_UpdateLockAccount", false);
            this.eventPlatformFactory = eventPlatformFactory;
            // SetMenuItem appends to this menu, so the menu must be fetched before it runs and
            // before it is attached to the grid.
            DataGridRightButtonMenu = this.Resources["DataGridRightButtonMenu"] as ContextMenu;
            SetMenuItem();
            this.PART_DataGrid.ContextMenu = DataGridRightButtonMenu;
            // Hides row-specific entries when no quote row is selected.
            this.PART_DataGrid.ContextMenuOpening += PART_DataGrid_ContextMenuOpening;
            this.PART_DataGrid.SelectionChanged += PART_DataGrid_SelectionChanged;

            try
            {
                // Each line is read as "header,label"; a line with one field is skipped and fields
                // after the second are ignored. For example "A,B,C" stores B under A.
                string filePath = I4Framework.Prop.AppCulturePath + "widget_menu.txt";
                if (System.IO.File.Exists(filePath) && DataGridRightButtonMenu != null)
                {
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        string s = null;
                        while ((s = sr.ReadLine()) != null)
                        {
                            String[] fields = s.Split(',');
                            if (fields.Length > 1)
                            {
                                dict_widget_name[fields[0]] = fields[1];
                            }
                        }
                    }

                    // Items is copied to a list because removing from Items while enumerating it
                    // directly would throw.
                    List<object> lstMenuItems = DataGridRightButtonMenu.Items.Cast<object>().ToList();
                    foreach (object ob in lstMenuItems)
                    {
                        MenuItem mi = ob as MenuItem;
                        // Only entries tagged OpenWidget are touched. A header found in the file
                        // is replaced by its label, and a header not in the file is removed. If
                        // the file is missing, every entry keeps its XAML header.
                        if (mi != null && mi.Tag != null && mi.Tag.ToString() == "OpenWidget")
                        {
                            if (dict_widget_name.ContainsKey(mi.Header.ToString()))
                            {
                                mi.Header = dict_widget_name[mi.Header.ToString()];
                            }
                            else
                            {
                                this.DataGridRightButtonMenu.Items.Remove(mi);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }

            // Localized header for the amount column, with the resource fallback used when the key
            // is missing.
            this.col_amount.Header = I4Framework.Func.GetResource("FuturesMarketGridView.Amount", "成交金额").ToString();
        }


        /// <summary>
        /// Appends items after those defined in XAML: an RTD submenu only when the EnableRTD app
        /// setting is "1", then the column-settings entry, a separator and the font zoom control.
        /// Failures are logged and leave the items added so far.
        /// </summary>
        private void SetMenuItem()
        {
            try
            {
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableRTD", "0", false) == "1")
                {

                    // The parent RTD item has no click handler; its two children copy labels for
                    // the selected symbol or for every listed symbol.
                    var RTDMi = new MenuItem();
                    RTDMi.Header = I4Framework.Func.GetResource("FuturesMarketGridView.RTD", "复制 RTD 标签").ToString();//复制 RTD 標籤
                    RTDMi.Tag = "CopyRTD";
                    RTDMi.FontSize = 13;
                    DataGridRightButtonMenu.Items.Add(RTDMi);
                    var CurrentMi = new MenuItem();
                    CurrentMi.Header = I4Framework.Func.GetResource("FuturesMarketGridView.RTDCurrent", "复制当前合约 RTD 标签").ToString();//複製當前合約 RTD 標籤
                    CurrentMi.Tag = "CopyRTDOne";
                    CurrentMi.FontSize = 13;
                    CurrentMi.Click += CurrentRTDButton_Click;
                    RTDMi.Items.Add(CurrentMi);
                    var AllMi = new MenuItem();
                    AllMi.Header = I4Framework.Func.GetResource("FuturesMarketGridView.RTDAll", "复制全部合约 RTD 标签").ToString();//複製全部合約 RTD 標籤
                    AllMi.Tag = "CopyRTDAll";
                    AllMi.FontSize = 13;
                    AllMi.Click += AllRTDButton_Click;
                    RTDMi.Items.Add(AllMi);
                }
                var iMenuItem = new MenuItem();
                // ContextMenuOpening keeps this item visible by comparing its header with this
                // same resource string, so the two must stay equal.
                iMenuItem.Header = I4Framework.Func.GetResource("FuturesMarketGridView.ColumnsSetting", "栏位设定").ToString();//欄位設置
                iMenuItem.Tag = "ColumnSetting";
                iMenuItem.FontSize = 13;
                iMenuItem.Click += ColumnsButton_Click;
                DataGridRightButtonMenu.Items.Add(iMenuItem);


                DataGridRightButtonMenu.Items.Add(new System.Windows.Controls.Separator());


                // FontZoomView is neither a MenuItem nor a Separator, so the visibility loops in
                // ContextMenuOpening never hide it.
                var fontZoomView = new FontZoomView();
                DataGridRightButtonMenu.Items.Add(fontZoomView);

            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }


        /// <summary>
        /// Keeps quoteItemModel in step with the selection. It is cleared first, so selecting a
        /// group header row or clearing the selection leaves it null, which disables the Open and
        /// RTD actions.
        /// </summary>
        private void PART_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                quoteItemModel = null;
                if (PART_DataGrid.SelectedItem != null)
                {
                    QuoteItemModel ob = PART_DataGrid.SelectedItem as QuoteItemModel;
                    if (ob != null)
                    {
                        quoteItemModel = ob;
                    }
                }
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }
        /// <summary>
        /// With no quote row selected, every MenuItem except column settings and every Separator is
        /// collapsed. Otherwise all of them are made visible again, undoing the previous collapse.
        /// </summary>
        private void PART_DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (quoteItemModel == null)
                {
                    foreach (object ob in DataGridRightButtonMenu.Items)
                    {
                        MenuItem mi = ob as MenuItem;
                        if (mi != null)
                        {
                            // Header text is compared with the resource looked up with an empty
                            // fallback; an item whose header matches it stays visible.
                            if (mi.Header.ToString() != I4Framework.Func.GetResource("FuturesMarketGridView.ColumnsSetting", "").ToString())
                            {
                                mi.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            Separator mi2 = ob as Separator;
                            if (mi2 != null)
                            {
                                mi2.Visibility = Visibility.Collapsed;
                            }
                        }

                    }
                    // Return here so the show-all loop below does not undo the collapse.
                    return;
                }

                foreach (object ob in DataGridRightButtonMenu.Items)
                {
                    MenuItem mi = ob as MenuItem;
                    if (mi != null)
                    {
                        mi.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Separator mi2 = ob as Separator;
                        if (mi2 != null)
                        {
                            mi2.Visibility = Visibility.Visible;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Unregisters every message group from the constructor so the framework stops calling back
        /// into this disposed widget.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
                I4Framework.Func.UnRegisterAllMessage(this);

            }
            catch (Exception e)
            {
                FuturesMarketGridModule.Logger.Error(this, e);
            }
        }

        /// <summary>
        /// Handles a FilterAccount message whose Args is a List&lt;string&gt; of accounts. Any
        /// other Args type is ignored.
        /// </summary>
        private void FilterAccount(object obj)
        {
            try
            {

                Puzzle.Predefine.Domains.EventPlatformArgs _EventPlatformArgs = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                if (_EventPlatformArgs != null)
                {
                    List<string> List_Accounts = _EventPlatformArgs.Args as List<string>;
                    if (List_Accounts != null)
                    {
                        // ToList stores a separate copy, so later changes to the publisher's list
                        // do not reach the view model.
                        viewModel.list_filter_account = List_Accounts.ToList();
                        DoFilterAccount();

                    }
                }
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Recomputes position and working-order quantities after the account filter changes,
        /// passing an empty string to both updates.
        /// </summary>
        private void DoFilterAccount()
        {
            try
            {
                viewModel.UpdatePositionQty("");
                viewModel.UpdateWorkingOrderQty("");
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Only messages whose Guid equals this widget's channel are handled. Each case reads Args
        /// in the shape that channel sends, and any exception is logged.
        /// </summary>
        protected override void OnEventPlatformMessage(Object obj)
        {
            try
            {
                Puzzle.Predefine.Domains.EventPlatformArgs _EventPlatformArgs = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                if (_EventPlatformArgs != null && _EventPlatformArgs.Guid == channel)
                {

                    Puzzle.Predefine.Enum.EventPlatformChannelEnum ChannelEnum = _EventPlatformArgs.EventPlatformChannel;
                    switch (ChannelEnum)
                    {
                        // A null Args clears the account. Args of any type other than
                        // TradingAccount leaves the previous account in place.
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:
                            if (_EventPlatformArgs.Args == null)
                            {
                                m_tradingAcc = null;
                            }
                            else if (_EventPlatformArgs.Args is TradingAccount)
                            {
                                m_tradingAcc = _EventPlatformArgs.Args as TradingAccount;

                            }
                            // Must run before SelectAccountByUser is reset below, because it reads
                            // that flag to decide whether the new account becomes the stored
                            // default.
                            SaveDefaultAccountByProduct();
                            viewModel.SelectAccountByUser = false;
                            break;

                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                            FilterAccount(obj);
                            break;

                        // Only a bool Args is applied. With a host window, the flag is stored
                        // under the window's hash code and the hash is broadcast, so every grid in
                        // the same window adopts it through OnFrameworkMessageEx.
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_LockAccount:
                            if (_EventPlatformArgs.Args != null)
                            {
                                bool isLockAccount;

                                var _lock = _EventPlatformArgs.Args;
                                if (_lock is bool)
                                {
                                    isLockAccount = (bool)_lock;
                                    viewModel.IsLockAccount = isLockAccount;
                                    if (this.MdiWindow != null)
                                    {
                                        dict_mdiWindow_isLockAccount[this.MdiWindow.GetHashCode()] = isLockAccount;
                                        Func.SendMessage(this, MessageType.Data, this.MdiWindow.GetHashCode().ToString(), "FuturesMarketGrid_UpdateLockAccount");
                                    }
                                }

                            }

                            break;

                        // Set before the account-change message arrives, so the next account
                        // change is saved as the default for this exchange group.
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_SelectAccountByUser:
                            viewModel.SelectAccountByUser = true;
                            break;


                        // Splits the class list into exchange groups. If a new tab is requested
                        // after a class was already applied, every group opens in a new tab.
                        // Otherwise the first group replaces this grid's content and the rest open
                        // as tabs.
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab:
                            {
                                bool isAddNewTab = false;
                                var addNewTabArgs = _EventPlatformArgs as AddNewTabEventPlatformArgs;
                                if (addNewTabArgs != null)
                                {
                                    // The flag exists only on the AddNewTabEventPlatformArgs
                                    // subclass; plain args leave it false.
                                    isAddNewTab = addNewTabArgs.IsAddNewTab == true;

                                }

                                var list = _EventPlatformArgs.Args as List<ClassTypeInfo>;
                                if (list != null)
                                {
                                    var exchangeGroups = GetExchangeGroup(list);
                                    // Example: three futures classes, two in group X and one in
                                    // group Y. Here the new-tab path opens tabs X and Y, and only
                                    // X gets true as its last argument. The else path applies X to
                                    // this grid and opens Y as one tab.
                                    if (isAddNewTab && viewModel.IsFirstApplyClassType == false)
                                    {
                                        // The host-window check guards only the task start;
                                        // without a host window, nothing happens on this path.
                                        if (this.mdiWindow != null)
                                            Task.Run(() =>   //開啟時若新增多個視窗(分組)，在背景等上一個視窗UI 初始化完成再新增
                                            {
                                                try
                                                {
                                                    int tag_index1 = 0;
                                                    foreach (var ob in exchangeGroups)
                                                    {
                                                        mdiWindow.AddTab(ob.Value, ob.Key, tag_index1 == 0);
                                                        tag_index1++;
                                                    }
                                                }
                                                catch (Exception ex1)
                                                {
                                                    FuturesMarketGridModule.Logger.Error(this, ex1);
                                                }
                                                return;
                                            });
                                    }
                                    else
                                    {
                                        //重置第一個視窗
                                        //依照其他分類，新增視窗
                                        int tag_index = 0;
                                        // Groups are processed in the order the dictionary
                                        // enumerates them; the first one is the group this grid
                                        // keeps.
                                        foreach (var ob in exchangeGroups)
                                        {
                                            List<ClassTypeInfo> groupClasses = ob.Value.ToList();
                                            string tag = ob.Key;
                                            if (tag_index == 0)
                                            {
                                                ApplyClass(groupClasses);
                                                SetSelectedAccountToMdiWindow();
                                            }
                                            else
                                                mdiWindow.AddTab(groupClasses, tag, tag_index == 0);
                                            tag_index++;

                                        }

                                    }
                                }
                                break;
                            }

                    }
                }
            }

            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Builds a map from exchange group Name to the futures classes in that group, keeping list
        /// order within each group. Non-futures entries are skipped and an empty input gives an
        /// empty map. On an exception, the map built so far is returned after logging.
        /// </summary>
        private Dictionary<string, List<ClassTypeInfo>> GetExchangeGroup(List<ClassTypeInfo> list)
        {
            Dictionary<string, List<ClassTypeInfo>> dict_exchange_classTypeInfo_list = new Dictionary<string, List<ClassTypeInfo>>();
            try
            {
                for (int n = 0; n < list.Count; n++)
                {
                    if (list[n].SymbolType == SymbolType.Futures)
                    {
                        // ExchangeInfo is cast to ClassificationsGroupInfo; a different type
                        // throws InvalidCastException, which the catch logs.
                        if (!dict_exchange_classTypeInfo_list.ContainsKey(((ClassificationsGroupInfo)list[n].ExchangeInfo).Name))
                        {
                            dict_exchange_classTypeInfo_list[((ClassificationsGroupInfo)list[n].ExchangeInfo).Name] = new List<ClassTypeInfo>();
                        }
                        dict_exchange_classTypeInfo_list[((ClassificationsGroupInfo)list[n].ExchangeInfo).Name].Add(list[n]);
                    }
                }
            }
            catch (Exception ex)
            {

                FuturesMarketGridModule.Logger.Error(this, ex);
            }
            return dict_exchange_classTypeInfo_list;

        }
        /// <summary>
        /// Hands the classes to the view model and queues the title and tag update on the UI
        /// thread. It then records the first class and pushes that product and its stored default
        /// account to the host window.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> list)
        {
            try
            {
                viewModel.SetClass(list);
                // BeginInvoke queues the title change and returns without waiting, so it runs on
                // the UI thread even when ApplyClass is called from elsewhere.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                   new ThreadStart(() =>
                   {
                       this.ChangeTitle(viewModel.Title);
                       if (this.Tag != null)
                           this_tag = this.Tag.ToString();
                   }));

                // On a null or empty list m_classTypeInfo keeps its previous value and no account
                // work is done, although the view model has already been called.
                if (list != null && list.Count > 0)
                {
                    m_classTypeInfo = list[0];
                    SetProductForDefaultAccount();
                    SetSelectedAccountToMdiWindow();
                }
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }


        /// <summary>
        /// Looks up the stored default for the current class's exchange group and selects it in the
        /// host window with the current lock flag. The value is "BrokerId-AccountId", as written by
        /// SaveDefaultAccountByProduct, for example "B1-1001". Nothing happens with no class, no
        /// host or no stored value.
        /// </summary>
        public void SetSelectedAccountToMdiWindow()
        {

            if (m_classTypeInfo != null)
            {
                string _key = "DefaultAccount_" + ((ClassificationsGroupInfo)m_classTypeInfo.ExchangeInfo).Code;
                string account = Util.ReadString("FuturesMarketGrid", _key, "", user_setting);
                if (!string.IsNullOrEmpty(account))
                {
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.SetSelectedAccount(account, viewModel.IsLockAccount);
                    }
                }
            }
        }

        /// <summary>
        /// Packs the current class as JSON in Data, plus the tag, the lock flag as "1" or "0" and
        /// the host window's locked account. If a step throws, what was filled so far is still
        /// serialized and returned.
        /// </summary>
        public override string GetSettingString()
        {
            //讀檔使用類別，存的編號分類
            LayoutSave ls = new LayoutSave();
            try
            {
                if (viewModel.CurrentClass != null)
                {
                    ls.Data = Puzzle.Predefine.Utilities.Utility.SerializableToJson(viewModel.CurrentClass);
                }

                ls.Tag = this_tag;
                // Stored as a string; SetSettingString treats "1" as locked and any other
                // non-empty value as unlocked.
                ls.IsLockAccount = viewModel.IsLockAccount ? "1" : "0";
                if (this.MdiWindow != null)
                {
                    string account = MdiWindow.GetLockAccount(this.MdiWindow.GetHashCode());
                    if (!string.IsNullOrEmpty(account))
                    {
                        ls.LockAccMask = account;
                    }
                }
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }

            return ls.Serializable();

        }

        /// <summary>
        /// Restores a layout. An empty setting shows the host's search mask. Otherwise Data is read
        /// as a two-item or three-item tuple, or, when Data is empty, the raw JSON is read as three
        /// comma lists. Then the tag, lock state and default account are applied.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {

                base.Logger.Debug(this, "[SetSettingString] setting=" + setting);
                if (string.IsNullOrEmpty(setting))
                {
                    if (this.mdiWindow != null)
                        mdiWindow.ShowSearchMask();
                    return;
                }

                LayoutSave ls = new LayoutSave();
                ls = ls.Deserializable<LayoutSave>(setting);
                if (!string.IsNullOrEmpty(ls.Data))
                {
                    // The two-item shape is tried first and the three-item shape only when that
                    // yields null; the two-item form passes an empty string as the view model's
                    // first argument.
                    var twoItemData = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<System.Tuple<string, HashSet<string>>>(ls.Data);
                    if (twoItemData != null)
                    {
                        viewModel.SetClass("", twoItemData.Item1, twoItemData.Item2);
                    }
                    else
                    {
                        var threeItemData = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<System.Tuple<string, string, HashSet<string>>>(ls.Data);
                        if (threeItemData != null)
                        {
                            viewModel.SetClass(threeItemData.Item1, threeItemData.Item2, threeItemData.Item3);
                        }
                        else
                        {
                            if (this.mdiWindow != null)
                                mdiWindow.ShowSearchMask();
                        }
                    }
                }
                else
                {
                    // Here the setting is parsed as a bare JSON object. All three keys must be
                    // present, or the search mask is shown instead.
                    JObject layoutObj = JsonConvert.DeserializeObject(setting) as JObject;
                    if (layoutObj["_SymbolTypeList"] != null && layoutObj["_ExchangeInfoCodeList"] != null && layoutObj["_ClassTypeInfoCodeList"] != null)
                    {
                        // The lists are paired by position and the symbol type list sets the
                        // count. For example, two entries in each list give two lookups, (exchange
                        // 1, class 1, type 1) and (exchange 2, class 2, type 2).
                        List<string> _SymbolTypeList = layoutObj["_SymbolTypeList"].ToString().Split(',').ToList();
                        List<string> _ExchangeInfoCodeList = layoutObj["_ExchangeInfoCodeList"].ToString().Split(',').ToList();
                        List<string> _ClassTypeInfoCodeList = layoutObj["_ClassTypeInfoCodeList"].ToString().Split(',').ToList();
                        List<ClassTypeInfo> list = new List<ClassTypeInfo>();
                        for (int i = 0; i < _SymbolTypeList.Count; i++)
                        {
                            var _SymbolType = _SymbolTypeList[i];
                            var _ExchangeInfoCode = _ExchangeInfoCodeList[i];
                            var _ClassTypeInfoCode = _ClassTypeInfoCodeList[i];
                            var _ClassTypeInfo = viewModel.symbolInfoService.GetClassTypeInfo(_ExchangeInfoCode, _ClassTypeInfoCode, _SymbolType);
                            // Entries the symbol service cannot resolve are skipped; if none
                            // resolve, nothing is applied and no search mask is shown.
                            if (_ClassTypeInfo != null)
                                list.Add(_ClassTypeInfo);
                        }
                        if (list.Count > 0)
                            ApplyClass(list);
                    }
                    else
                    {
                        if (this.mdiWindow != null)
                            mdiWindow.ShowSearchMask();
                    }
                }

                this.ChangeTitle(viewModel.Title);

                if (ls.Tag != null && !string.IsNullOrEmpty(ls.Tag))
                {
                    // Invoke waits for the UI thread, so this_tag is set before the method
                    // continues.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Tag = ls.Tag;
                        if (this.Tag != null)
                            this_tag = this.Tag.ToString();
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.Tag != null)
                            this_tag = this.Tag.ToString();
                    }));
                }

                // Queued on the UI thread. A lock status the host window already holds wins. When
                // the host has none, the saved "1" or "0" is applied and pushed to the host, so
                // later tabs in that window see it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                  new ThreadStart(() =>
                  {
                      if (this.MdiWindow != null)
                      {
                          bool? islock = this.MdiWindow.GetLockAccountStatus(this.MdiWindow.GetHashCode());
                          if (islock == null)
                          {
                              if (ls.IsLockAccount != null && !string.IsNullOrEmpty(ls.IsLockAccount))
                              {
                                  if (ls.IsLockAccount == "1")
                                  {
                                      viewModel.IsLockAccount = true;
                                  }
                                  else
                                  {
                                      viewModel.IsLockAccount = false;
                                  }
                              }
                              this.mdiWindow.SetLockAccountStatus(viewModel.IsLockAccount);

                          }
                          else
                          {
                              viewModel.IsLockAccount = (bool)islock;
                          }



                          // A saved mask replaces the view model's mask only when non-empty; the
                          // mask is then sent to the host if the view model has one.
                          if (ls.LockAccMask != null && !string.IsNullOrEmpty(ls.LockAccMask))
                          {
                              viewModel.LockAccMask = ls.LockAccMask;
                          }

                          if (!string.IsNullOrEmpty(viewModel.LockAccMask))
                          {
                              this.MdiWindow.SetLockAccount(viewModel.LockAccMask);
                          }

                      }
                  }));
                // This runs before the queued lock block above, so it passes the view model's lock
                // flag as it stands at this point.
                this.SetSelectedAccountToMdiWindow();

            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }


        }

        /// <summary>
        /// Stores the current account as the default for the current class's exchange group and
        /// selects it in the host window. Both class and account must be set.
        /// </summary>
        private void SaveDefaultAccountByProduct()
        {

            if (m_classTypeInfo == null)
                return;

            if (m_tradingAcc == null)
                return;

            string _key = "DefaultAccount_" + ((ClassificationsGroupInfo)m_classTypeInfo.ExchangeInfo).Code;
            bool saveDefault = false;
            // An explicit user choice always overwrites. Otherwise the account is stored only when
            // the ini file exists and holds no value for this key yet, so the first account seen
            // becomes the default. With no file, nothing is written.
            if (viewModel.SelectAccountByUser)
            {
                saveDefault = true;
            }
            else
            {

                if (File.Exists(user_setting))
                {
                    if (string.IsNullOrEmpty(Util.ReadString("FuturesMarketGrid", _key, "", user_setting)))
                    {
                        saveDefault = true;
                    }
                }
            }

            if (saveDefault)
            {
                // Value format is "BrokerId-AccountId", keyed by "DefaultAccount_" plus the
                // exchange group code, under the FuturesMarketGrid section.
                Util.WriteString("FuturesMarketGrid", _key, m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId, user_setting);
                if (this.mdiWindow != null && m_classTypeInfo != null)
                {
                    // The value is read back from the file before being sent to the host, so the
                    // host receives exactly what was stored.
                    string account = Util.ReadString("FuturesMarketGrid", _key, "", user_setting);
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (this.mdiWindow != null)
                        {
                            this.mdiWindow.SetSelectedAccount(account, viewModel.IsLockAccount);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// On the first load, restores shared column settings and hooks column reordering. On every
        /// load, refreshes the account from the host and reapplies the product and the stored
        /// default account.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    RestoreColumnSetting();
                    // Removing before adding keeps the handler attached once even if this block
                    // ever runs again.
                    this.PART_DataGrid.ColumnReordered -= DataGridColumnReordered;
                    this.PART_DataGrid.ColumnReordered += DataGridColumnReordered;
                }

                // Without a host window yet there is no default account, as in the lines below.
                m_tradingAcc = mdiWindow?.GetDefaultAccount();
                SetProductForDefaultAccount();
                if (this.mdiWindow != null && m_classTypeInfo != null)
                {
                    string _key = "DefaultAccount_" + ((ClassificationsGroupInfo)m_classTypeInfo.ExchangeInfo).Code;
                    string account = Util.ReadString("FuturesMarketGrid", _key, "", user_setting);
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (this.mdiWindow != null)
                        {
                            this.mdiWindow.SetSelectedAccount(account, viewModel.IsLockAccount);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Receives the class list for a newly opened tab, such as those created by AddTab in
        /// OnEventPlatformMessage; a parameter of any other type is ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            try
            {


                List<ClassTypeInfo> list = parameter as List<ClassTypeInfo>;
                if (list != null)
                {
                    ApplyClass(list);
                    // Called even for an empty list, where ApplyClass skips its own account
                    // selection.
                    SetSelectedAccountToMdiWindow();
                }
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }


        /// <summary>
        /// Setting width 1 and then Auto makes each column re-measure to its content after a
        /// resize. Assigning Auto alone would not register as a change when the width is already
        /// Auto.
        /// </summary>
        private void PART_DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                foreach (var ob in PART_DataGrid.Columns)
                {
                    ob.Width = 1;
                    ob.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Expands or collapses a group. The clicked border's Tag holds the group name, and two
        /// named paths in it show the expanded or collapsed arrow. Only the first group with a
        /// matching name is toggled.
        /// </summary>
        private void border_month_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border bd = (Border)sender;
                string contract = bd.Tag.ToString();


                foreach (BindableBase ob in viewModel.ItemsSource)
                {

                    GroupItemModel gmodel = ob as GroupItemModel;
                    if (gmodel != null)
                    {
                        if (gmodel.GroupName == contract)
                        {
                            gmodel.IsExpanded = !gmodel.IsExpanded;
                            System.Windows.Shapes.Path path1 = bd.FindName("path1") as System.Windows.Shapes.Path;
                            System.Windows.Shapes.Path path2 = bd.FindName("path2") as System.Windows.Shapes.Path;
                            if (gmodel.IsExpanded)
                            {
                                path1.Visibility = Visibility.Visible;
                                path2.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                path1.Visibility = Visibility.Collapsed;
                                path2.Visibility = Visibility.Visible;
                            }

                            // Rows are inserted right after the group header, so the group keeps
                            // its quote rows directly beneath it.
                            int index = viewModel.ItemsSource.IndexOf(gmodel);
                            if (gmodel.IsExpanded)
                            {
                                // Keys are sorted so rows come back in key order. For each key
                                // whose list's last item belongs to this group, that last item is
                                // inserted. For example, keys B and A give A at header+1 and B at
                                // header+2.
                                var Keys = viewModel.updateMap.Keys.ToList();
                                Keys.Sort();
                                foreach (var key in Keys)
                                {
                                    if (viewModel.updateMap[key].Last().parent == gmodel)
                                    {
                                        viewModel.ItemsSource.Insert(++index, viewModel.updateMap[key].Last());
                                    }
                                }
                            }
                            else
                            {
                                // A copy is enumerated because rows are removed from ItemsSource
                                // inside the loop. Every quote row whose parent is this group is
                                // removed.
                                List<object> lstMenuItems = viewModel.ItemsSource.Cast<object>().ToList();
                                foreach (object ob1 in lstMenuItems)
                                {
                                    QuoteItemModel qmodel = ob1 as QuoteItemModel;
                                    if (qmodel != null)
                                    {
                                        if (qmodel.parent == gmodel)
                                        {
                                            viewModel.ItemsSource.Remove(qmodel);

                                        }
                                    }
                                }

                            }



                            break;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }


        /// <summary>
        /// Reuses the static columns window while it is still loaded, pointing it at this grid, or
        /// creates a new one. It is then shown modally, owned by this grid's window.
        /// </summary>
        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                if (setting_win == null || !setting_win.IsLoaded)
                {
                    setting_win = new DataGridColumnsView(this, this.PART_DataGrid);
                }
                else
                {
                    setting_win.parent = this;
                }
                Window mainWin = Window.GetWindow(this);
                setting_win.Owner = mainWin;
                setting_win.ShowDialog();


            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// Finds the quote row under the click and, when a column is current, acts on it by click
        /// type. With single-click type, the position column opens the order widget with the
        /// position as quantity; price, size and working-order columns open it with quantity "1";
        /// other columns publish the symbol. With any other click type, a click always publishes
        /// the symbol.
        /// </summary>
        private void PART_DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _qSelectposData = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // Walks up the visual tree from the clicked element until it reaches a cell, row
                // or column header. A header click ends with no row, so nothing is opened.
                while ((dep != null) &&
                       !(dep is DataGridCell) &&
                       !(dep is DataGridColumnHeader) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;


                if (dep is DataGridRow)
                {
                    DataGridRow row = dep as DataGridRow;
                    int index = FindRowIndex(row);

                    var obj = this.PART_DataGrid.Items[index] as QuoteItemModel;
                    if (obj != null)
                    {
                        _qSelectposData = obj;

                    }
                }
                else
                {
                    if (dep is DataGridCell)
                    {
                        // A cell is walked further up to its row, so both cases use the row's
                        // index in the grid's items.
                        while ((dep != null) && !(dep is DataGridRow))
                        {
                            dep = VisualTreeHelper.GetParent(dep);
                        }

                        DataGridRow row = dep as DataGridRow;
                        if (row != null)
                        {
                            int index = FindRowIndex(row);

                            var obj = this.PART_DataGrid.Items[index] as QuoteItemModel;
                            if (obj != null)
                            {
                                _qSelectposData = obj;
                            }
                        }
                    }
                }
                var currentCell = this.PART_DataGrid.CurrentCell;

                string header_position = I4Framework.Func.GetResource("FuturesMarketGridView.Position", "净仓").ToString();
                string header_last = I4Framework.Func.GetResource("FuturesMarketGridView.Last", "最新价").ToString();
                string header_bid_qty = I4Framework.Func.GetResource("FuturesMarketGridView.BidQty", "买量").ToString();
                string header_ask_qty = I4Framework.Func.GetResource("FuturesMarketGridView.AskQty", "卖量").ToString();
                string header_bid_price = I4Framework.Func.GetResource("FuturesMarketGridView.Bid", "买价").ToString();
                string header_ask_price = I4Framework.Func.GetResource("FuturesMarketGridView.Ask", "买价").ToString();
                string header_wrk_qty_buy = I4Framework.Func.GetResource("FuturesMarketGridView.WrkBuys", "委买").ToString();
                string header_wrk_qty_sell = I4Framework.Func.GetResource("FuturesMarketGridView.WrkSells", "委卖").ToString();

                var fel = new FrameworkElement();
                fel.DataContext = currentCell.Item;
                double vtag = 0.0;
                if (fel.Tag != null)
                    double.TryParse(fel.Tag.ToString(), out vtag);

                if (this.PART_DataGrid.CurrentCell.Column != null && _qSelectposData != null)
                {

                    if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.Single) //屬性不是property是GlobalSettings
                    {

                        string brokerId = "";
                        string accountId = "";
                        if (m_tradingAcc != null)
                        {
                            brokerId = m_tradingAcc.BrokerId;
                            accountId = m_tradingAcc.AccountId;
                        }
                        // Matching uses Contains on the header text, so a header that includes one
                        // of these labels counts as that column. The position label is checked
                        // before the others.
                        if (this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_position))
                        {
                            // Example: a click on the position cell of a row holding 3 opens the
                            // configured order box at the last price with quantity "3" and the
                            // current account's ids.
                            this.SendOpenWidget(_qSelectposData.Symbol, base.GobalSetting.OrderBoxType, _qSelectposData.Last, _qSelectposData.Position.ToString(), brokerId, accountId, "");
                        }
                        else if (this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_last)
                            || this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_bid_price)
                            || this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_bid_qty)
                            || this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_ask_price)
                            || this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_ask_qty)
                            || this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_wrk_qty_buy)
                            || this.PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(header_wrk_qty_sell))
                        {
                            this.SendOpenWidget(_qSelectposData.Symbol, base.GobalSetting.OrderBoxType, _qSelectposData.Last, "1", brokerId, accountId);
                        }
                        else
                        {
                            if (this.eventPlatformFactory != null)
                            {
                                // Publishes the clicked symbol's info on SymbolClickedByGrid for
                                // any widget listening to grid clicks; this needs the event
                                // platform factory.
                                SymbolInfoBase symbolInfoBase = viewModel.symbolInfoService.GetSymbolInfo(_qSelectposData.Symbol);
                                EventPlatformArgs clickArgs = new EventPlatformArgs(this);
                                clickArgs.Args = symbolInfoBase;
                                var symbolClicked = this.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SymbolClickedByGrid);
                                symbolClicked.Publish(clickArgs);
                            }
                        }
                    }
                    else
                    {
                        if (this.eventPlatformFactory != null)
                        {
                            SymbolInfoBase symbolInfoBase = viewModel.symbolInfoService.GetSymbolInfo(_qSelectposData.Symbol);
                            EventPlatformArgs clickArgs = new EventPlatformArgs(this);
                            clickArgs.Args = symbolInfoBase;
                            var symbolClicked = this.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SymbolClickedByGrid);
                            symbolClicked.Publish(clickArgs);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Uses the same hit test as the single-click handler. Only with double-click type does it
        /// open the configured order box at the last price with quantity "1", whatever the column,
        /// passing the view model's SyncSymbol flag.
        /// </summary>
        private void PART_DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _qSelectposData = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) &&
                       !(dep is DataGridCell) &&
                       !(dep is DataGridColumnHeader) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;


                if (dep is DataGridRow)
                {
                    DataGridRow row = dep as DataGridRow;
                    int index = FindRowIndex(row);

                    var obj = this.PART_DataGrid.Items[index] as QuoteItemModel;
                    if (obj != null)
                    {
                        _qSelectposData = obj;

                    }
                }
                else
                {
                    if (dep is DataGridCell)
                    {
                        while ((dep != null) && !(dep is DataGridRow))
                        {
                            dep = VisualTreeHelper.GetParent(dep);
                        }

                        DataGridRow row = dep as DataGridRow;
                        if (row != null)
                        {
                            int index = FindRowIndex(row);

                            var obj = this.PART_DataGrid.Items[index] as QuoteItemModel;
                            if (obj != null)
                            {
                                _qSelectposData = obj;
                            }
                        }
                    }
                }
                var currentCell = this.PART_DataGrid.CurrentCell;



                var fel = new FrameworkElement();
                fel.DataContext = currentCell.Item;
                double vtag = 0.0;
                if (fel.Tag != null)
                    double.TryParse(fel.Tag.ToString(), out vtag);

                if (this.PART_DataGrid.CurrentCell.Column != null && _qSelectposData != null)
                {

                    if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.Double)//屬性不是property是GlobalSettings
                    {
                        string brokerId = "";
                        string accountId = "";
                        if (m_tradingAcc != null)
                        {
                            brokerId = m_tradingAcc.BrokerId;
                            accountId = m_tradingAcc.AccountId;
                        }

                        this.SendOpenWidget(_qSelectposData.Symbol, base.GobalSetting.OrderBoxType, _qSelectposData.Last, "1", brokerId, accountId, "", default(SymbolType), viewModel.SyncSymbol);
                    }
                }


            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Index of the row within the items of the DataGrid that owns it, which the click handlers
        /// use to index PART_DataGrid.Items. A row the generator does not own gives -1.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            var dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// Menu action on the selected quote row, opening the flash order box at the last price
        /// with quantity "1" and the view model's SyncSymbol flag. It does nothing when no quote
        /// row is selected.
        /// </summary>
        private void OpenFlashOrderBoxButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.FlashOrderBoxView, this.quoteItemModel.Last, "1", "", "", "", default(SymbolType), viewModel.SyncSymbol);
        }

        /// <summary>
        /// Opens the chart widget with only the symbol and widget type, leaving every other
        /// argument at its default.
        /// </summary>
        private void OpenTechnologyChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.TechnologyChart);
        }

        /// <summary>
        /// Opens the order ticket with the same price, quantity and sync arguments as the flash
        /// order box.
        /// </summary>
        private void OpenOrderTicketButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.OrderTicket, this.quoteItemModel.Last, "1", "", "", "", default(SymbolType), viewModel.SyncSymbol);
        }
        /// <summary>
        /// Time and sales opens with sync off, unlike the order widgets above, which pass the view
        /// model's flag.
        /// </summary>
        private void OpenTimeAndSalesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.TimeAndSales, this.quoteItemModel.Last, "1", "", "", "", default(SymbolType), false);
        }
        /// <summary>
        /// Copies RTD labels for the selected symbol, one per visible text column with a non-empty
        /// header. Columns are taken in collection order, not display order, and template columns
        /// are left out.
        /// </summary>
        private void CurrentRTDButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.quoteItemModel != null)
                {
                    List<string> lst_headers = new List<string>();
                    foreach (var col in this.PART_DataGrid.Columns)
                    {
                        DataGridTextColumn DataGridTextColumn = col as DataGridTextColumn;
                        if (DataGridTextColumn != null)
                        {
                            if (DataGridTextColumn.Visibility == Visibility.Visible && DataGridTextColumn.Header != null)
                            {
                                string headerText = DataGridTextColumn.Header.ToString();

                                if (!string.IsNullOrEmpty(headerText))
                                {
                                    lst_headers.Add(headerText);
                                }

                            }
                        }
                    }

                    rTDService.SetRTDToClipboard(this.quoteItemModel.Symbol, lst_headers);
                }

            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }
        }


        /// <summary>
        /// Copies RTD labels for every quote row currently in ItemsSource. Rows of a collapsed
        /// group have been removed from ItemsSource, so they are not included.
        /// </summary>
        private void AllRTDButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> lst_symbols = new List<string>();
                foreach (BindableBase ob in viewModel.ItemsSource)
                {
                    QuoteItemModel qmodel = ob as QuoteItemModel;
                    if (qmodel != null)
                    {
                        lst_symbols.Add(qmodel.Symbol);
                    }

                }

                List<string> lst_headers = new List<string>();
                foreach (var col in this.PART_DataGrid.Columns)
                {
                    DataGridTextColumn DataGridTextColumn = col as DataGridTextColumn;
                    if (DataGridTextColumn != null)
                    {
                        if (DataGridTextColumn.Visibility == Visibility.Visible && DataGridTextColumn.Header != null)
                        {
                            string headerText = DataGridTextColumn.Header.ToString();

                            if (!string.IsNullOrEmpty(headerText))
                            {
                                lst_headers.Add(headerText);
                            }

                        }
                    }
                }

                rTDService.SetRTDToClipboard(lst_symbols.ToArray(), lst_headers);
            }
            catch (Exception ex)
            {
                FuturesMarketGridModule.Logger.Error(this, ex);
            }

        }


        private void OpenCandlestickChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.PresetCandleChart, this.quoteItemModel.Last, "1", "", "", "", default(SymbolType), false);
        }

        /// <summary>
        /// Dispatches framework messages by group name. Suffixed groups are for this instance only;
        /// the unsuffixed ones reach every grid, so one grid's change is replayed in all of them.
        /// Errors are logged with their stack trace.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "FuturesMarketGrid_ChangeColumnShowHide" + this.GetHashCode().ToString())
                {
                    ObservableCollection<ColumnData> colDatas = MsgData as ObservableCollection<ColumnData>;
                    if (colDatas != null)
                    {
                        // The new visibility is applied and saved here, then RestoreColumnSetting
                        // is broadcast so every grid, this one included, reapplies the shared
                        // settings.
                        ChangeGridVisibleByRecord(colDatas);
                    }
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "FuturesMarketGrid_RestoreColumnSetting");
                }
                else if (Group.ToString() == "FuturesMarketGrid_RestoreColumnOrder")
                {
                    RestoreColumnOrder();
                }

                else if (Group.ToString() == "FuturesMarketGrid_ResetToDefault" + this.GetHashCode().ToString())
                {
                    // Only the first reset message for this instance does anything. It copies the
                    // default visibility and order into the current properties, reapplies them
                    // here, tells every grid to reapply, and refreshes the columns window.
                    lock (ResetToDefaultLockObj)
                    {
                        if (isFirstResetToDefault)
                        {
                            isFirstResetToDefault = false;
                            string ColumnVisible = I4Framework.Func.GetAppCommonDefaultProperty("FuturesMarketGrid_ColumnVisible", "").ToString();
                            string ColumnOrder = I4Framework.Func.GetAppCommonDefaultProperty("FuturesMarketGrid_ColumnOrder", "").ToString();
                            I4Framework.Func.SetAppCommonProperty("FuturesMarketGrid_ColumnVisible", ColumnVisible, false);
                            I4Framework.Func.SetAppCommonProperty("FuturesMarketGrid_ColumnOrder", ColumnOrder, false);
                            RestoreColumnSetting();
                            I4Framework.Func.SendMessage(this, MessageType.Data, null, "FuturesMarketGrid_RestoreColumnSetting");
                            setting_win.SetColumnSetting();
                        }
                    }

                }
                else if (Group.ToString() == "FuturesMarketGrid_RestoreColumnSetting")
                {
                    RestoreColumnSetting();
                }
                else if (Group.ToString() == "FuturesMarketGrid_ChangeFontSize")
                {
                    // Same path as the static field, read again here.
                    string user_setting = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                    int font_size;
                    // The font size comes from UserSetting.ini, defaulting to "13". It is applied
                    // only when it is positive and differs from the current size; group header
                    // rows take it too, while menu items are held at 13.
                    if (System.IO.File.Exists(user_setting) && int.TryParse(TCoreAPI.Util.ReadString("FuturesMarketGrid", "FontSize", "13", user_setting), out font_size))
                    {
                        if (font_size > 0 && font_size != m_intFontSize)
                        {
                            m_intFontSize = font_size;
                            this.PART_DataGrid.FontSize = m_intFontSize;

                            foreach (BindableBase ob in viewModel.ItemsSource)
                            {
                                if (ob is GroupItemModel)
                                {
                                    (ob as GroupItemModel).FontSize = m_intFontSize;
                                }
                            }

                            foreach (var menu in DataGridRightButtonMenu.Items)
                            {
                                MenuItem menuItem = menu as MenuItem;
                                if (menuItem != null)
                                    menuItem.FontSize = 13;
                            }
                        }
                    }

                }
                else if (Group.ToString() == "FuturesMarketGrid_UpdateLockAccount" && this.MdiWindow != null)
                {
                    bool isLockAccount;
                    // MsgData carries the host window's hash code, so only grids in the same host
                    // window take the flag stored in the shared dictionary.
                    if (MsgData.ToString() == this.MdiWindow.GetHashCode().ToString())
                    {
                        if (dict_mdiWindow_isLockAccount.TryGetValue(this.MdiWindow.GetHashCode(), out isLockAccount))
                        {
                            viewModel.IsLockAccount = isLockAccount;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }

        /// <summary>
        /// Applies the shared column properties. Visibility is a comma list of "1" or "0" per
        /// column in collection order. Order is a comma list whose i-th value is column i's
        /// DisplayIndex. Both are written this way by SaveColumnSetting.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string ColumnVisible = I4Framework.Func.GetAppCommonProperty("FuturesMarketGrid_ColumnVisible", "").ToString();
                string ColumnOrder = I4Framework.Func.GetAppCommonProperty("FuturesMarketGrid_ColumnOrder", "").ToString();
                if (ColumnVisible != "")
                {
                    string[] vs = ColumnVisible.Split(',');
                    List<string> lstvs = new List<string>(vs);
                    // When fewer flags were saved than the grid has columns, each extra column is
                    // added hidden and placed after the saved ones. For example, 3 saved entries
                    // and 5 columns append "0","0" to visibility and ",3,4" to the order.
                    if (lstvs.Count < this.PART_DataGrid.Columns.Count)
                    {
                        for (int k = 1; k <= this.PART_DataGrid.Columns.Count - vs.Length; k++)
                        {
                            lstvs.Add("0");
                            ColumnOrder = ColumnOrder + "," + ((vs.Length - 1) + k).ToString();
                        }
                    }

                    foreach (var dataGridColumn in this.PART_DataGrid.Columns)
                    {
                        if ((dataGridColumn is DataGridTemplateColumn) || (dataGridColumn is DataGridTextColumn))
                        {
                            int index = this.PART_DataGrid.Columns.IndexOf(dataGridColumn);
                            if (lstvs.Count > index)
                            {
                                // Only template and text columns are changed, each by its position
                                // in Columns; a missing flag leaves the column as it is.
                                dataGridColumn.Visibility = lstvs[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }

                if (ColumnOrder != "")
                {
                    string[] vs = ColumnOrder.Split(',');
                    int[] DisplayIndexList = new int[vs.Length];
                    for (int i = 0; i < vs.Length; i++)
                    {
                        // Inverts the list into display slot to column index. For example, order
                        // "2,0,1" gives [1,2,0], so column 1 goes to slot 0, column 2 to slot 1
                        // and column 0 to slot 2.
                        DisplayIndexList[int.Parse(vs[i])] = i;
                    }
                    // Slots are assigned from 0 upward. The column being placed always sits at or
                    // beyond slot i, so the shifting caused by each assignment never moves a
                    // column already placed.
                    for (int i = 0; i < DisplayIndexList.Length; i++)
                    {
                        this.PART_DataGrid.Columns[DisplayIndexList[i]].DisplayIndex = i;
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets each column's visibility from the record whose Name equals its header text; columns
        /// without a matching record keep their visibility. It then saves the result.
        /// </summary>
        private void ChangeGridVisibleByRecord(ObservableCollection<ColumnData> colDatas)
        {
            try
            {
                foreach (var dataGridColumn in this.PART_DataGrid.Columns)
                {
                    foreach (var col in colDatas)
                    {
                        if (dataGridColumn.Header.ToString() == col.Name)
                        {
                            dataGridColumn.Visibility = col.BVisible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                }

                // The reorder handler is detached around the save so a reorder event raised
                // meanwhile does not run DataGridColumnReordered again.
                this.PART_DataGrid.ColumnReordered -= DataGridColumnReordered;
                SetColumnOrder(true);
                this.PART_DataGrid.ColumnReordered += DataGridColumnReordered;

                // SetColumnOrder(true) has already forced a save; this unforced save writes only
                // from the first registered grid and, unlike a forced save, broadcasts nothing.
                SaveColumnSetting(false);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies only the shared display order, using the same inversion as RestoreColumnSetting.
        /// It is the receiver of the RestoreColumnOrder broadcast sent after a forced save.
        /// </summary>
        private void RestoreColumnOrder()
        {
            try
            {
                // The reorder handler is detached while DisplayIndex values are assigned, so those
                // changes are not saved and broadcast again.
                this.PART_DataGrid.ColumnReordered -= DataGridColumnReordered;
                string ColumnOrder = I4Framework.Func.GetAppCommonProperty("FuturesMarketGrid_ColumnOrder", "").ToString();
                if (ColumnOrder != "")
                {
                    string[] vs = ColumnOrder.Split(',');
                    int[] DisplayIndexList = new int[vs.Length];
                    for (int i = 0; i < vs.Length; i++)
                    {
                        DisplayIndexList[int.Parse(vs[i])] = i;
                    }
                    for (int i = 0; i < DisplayIndexList.Length; i++)
                    {
                        this.PART_DataGrid.Columns[DisplayIndexList[i]].DisplayIndex = i;
                    }
                }
                this.PART_DataGrid.ColumnReordered += DataGridColumnReordered;

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// After a user drags a column, forces a save, which broadcasts RestoreColumnOrder to the
        /// other grids when the stored values change, then refreshes the columns window. The
        /// handler stays detached meanwhile to avoid re-entry.
        /// </summary>
        private void DataGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            this.PART_DataGrid.ColumnReordered -= DataGridColumnReordered;

            SetColumnOrder(true);

            SetColumnSetting();

            this.PART_DataGrid.ColumnReordered += DataGridColumnReordered;
        }
        /// <summary>
        /// Saving is its only effect; passing false does nothing.
        /// </summary>
        private void SetColumnOrder(bool doSave = true)
        {
            if (doSave)
            {
                SaveColumnSetting(true);
            }
        }

        /// <summary>
        /// One column-settings window shared by every grid; its parent is repointed to whichever
        /// grid last opened or refreshed it.
        /// </summary>
        public static DataGridColumnsView setting_win = null;
        /// <summary>
        /// Same reuse rule as ColumnsButton_Click, but it only refreshes the window's settings
        /// without showing it.
        /// </summary>
        private void SetColumnSetting()
        {
            if (setting_win == null || !setting_win.IsLoaded)
            {
                setting_win = new DataGridColumnsView(this, this.PART_DataGrid);
            }
            else
            {
                setting_win.parent = this;
            }
            Window mainWin = Window.GetWindow(this);
            setting_win.Owner = mainWin;
            setting_win.SetColumnSetting();
        }


        /// <summary>
        /// Writes this grid's visibility flags and display indexes into the shared properties. An
        /// unforced call writes only from the first registered grid. Only a changed property is
        /// written, and only a forced call that changed something broadcasts RestoreColumnOrder.
        /// </summary>
        private void SaveColumnSetting(bool saveAnyway = false)
        {
            try
            {



                if (!saveAnyway && all_DataGridColumnsView.IndexOf(this) != 0)
                    return;

                // Example: four text columns with the second hidden and the last two swapped give
                // visibility "1,0,1,1" and order "0,1,3,2".
                List<Int32> visibleFlags = new List<int>();
                List<Int32> displayIndexes = new List<int>();
                foreach (var dataGridColumn in this.PART_DataGrid.Columns)
                {
                    if ((dataGridColumn is DataGridTemplateColumn) || (dataGridColumn is DataGridTextColumn))
                    {
                        visibleFlags.Add(dataGridColumn.Visibility != Visibility.Visible ? 0 : 1);
                        displayIndexes.Add(dataGridColumn.DisplayIndex);
                    }
                }
                string ColumnVisible = string.Join(",", visibleFlags.ToArray());
                string ColumnOrder = string.Join(",", displayIndexes.ToArray());

                bool bSaveAll = false;
                if (I4Framework.Func.GetAppCommonProperty("FuturesMarketGrid_ColumnVisible", "").ToString() != ColumnVisible)
                {
                    bSaveAll = true;
                    I4Framework.Func.SetAppCommonProperty("FuturesMarketGrid_ColumnVisible", ColumnVisible, false);
                }
                if (I4Framework.Func.GetAppCommonProperty("FuturesMarketGrid_ColumnOrder", "").ToString() != ColumnOrder)
                {
                    bSaveAll = true;
                    I4Framework.Func.SetAppCommonProperty("FuturesMarketGrid_ColumnOrder", ColumnOrder, false);
                }
                if (bSaveAll && saveAnyway)
                {

                    I4Framework.Func.SendMessage(this, MessageType.Data, null, "FuturesMarketGrid_RestoreColumnOrder");
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void BuySellGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Runs the view model's symbol info update on demand.
            viewModel.SymbolInfoService_SymbolInfoUpdate();
        }

        private void OpenTechChartViewButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.TechChartView, this.quoteItemModel.Last, "1", "", "", "", default(SymbolType), false);
        }

        private void OpenTVChartViewButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.quoteItemModel != null)
                this.SendOpenWidget(this.quoteItemModel.Symbol, MenuGroupItems.TVChartView, this.quoteItemModel.Last, "1", "", "", "", default(SymbolType), false);
        }

        /// <summary>
        /// Asks every row model in every updateMap list to refresh its cursor, so the rows can
        /// reflect the current order box click type.
        /// </summary>
        public void SetOrderBoxClickType()
        {
            try
            {
                foreach (var symbol in viewModel.updateMap.Keys)
                {
                    var list = viewModel.updateMap[symbol];
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].UpdateCursor();
                    }
                }


            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }
        private void btn_test_Click_1(object sender, RoutedEventArgs e)
        {
            // Broadcasts a Do_OnSymbolClassificationsUpdate message through the framework.
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "Do_OnSymbolClassificationsUpdate");
        }


        /// <summary>
        /// Tells the host window which product this grid shows, passing this view along with it. It
        /// does nothing without a class or a host window.
        /// </summary>
        public void SetProductForDefaultAccount()
        {
            if (m_classTypeInfo != null)
            {

                if (this.mdiWindow != null)
                {
                    this.mdiWindow.SetProductForDefaultAccount(m_classTypeInfo, this);
                }
            }
        }
    }
}
