/*
 * A WPF MDI child window control whose static constructor registers its dependency properties and
 * its Closing and Closed routed events, and sets up static state that every child shares. The
 * instance constructor picks focus brushes from the app theme, creates the ItemsSource collection,
 * hooks lifecycle and input events, and wires four relay commands. When the order service factory
 * yields a service, it subscribes OnAccountUpdate and calls it once at once. OnAccountUpdate
 * rebuilds the account filter menu and the account combo box on the UI thread, restores the
 * checked and selected accounts, and keeps the account filter keys in step with the accounts that
 * still exist.
 */
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        #region custom tabitem
        /// <summary>
        /// Starts empty and is public, so code outside the class fills it; the key is the element
        /// itself, so a given element can have at most one header string.
        /// </summary>
        public Dictionary<FrameworkElement, string> dict_customHeader { get; set; } = new Dictionary<FrameworkElement, string>();
        public Dictionary<FrameworkElement, TabItemColorStatus> dict_tabItemColorStatus { get; set; } = new Dictionary<FrameworkElement, TabItemColorStatus>();
        #endregion

        public List<Type> ParentRegionTypeList { get; set; } = new List<Type>();
        public string MdiChildGroupId { get; set; } = "";

        private Point minimizedPosition = new Point(-1.0, -1.0);
        private HashSet<MdiChild> coResizableChildren = new HashSet<MdiChild>();
        private List<MdiChild> dragStartLeftSticky = new List<MdiChild>();
        private List<MdiChild> dragStartTopSticky = new List<MdiChild>();
        private List<MdiChild> dragStartRightSticky = new List<MdiChild>();
        private List<MdiChild> dragStartBottomSticky = new List<MdiChild>();
        private String widgetTitle = "";


        /// <summary>
        /// Set once per instance at construction and never reassigned, so each child keeps a
        /// distinct random id for its lifetime.
        /// </summary>
        private readonly Guid guid = Guid.NewGuid();


        private readonly Object subscribedHashSetLockObject = new Object();
        private readonly Object filterAccountLockObject = new Object();

        public int GroupID = -1;

        /// <summary>
        /// Read once per instance from permanent app data; it falls back to "0" when the key is
        /// absent.
        /// </summary>
        string Master2_MenuStyle = I4Framework.Func.GetAppGlobalPermanentData("Master2_MenuStyle", "0");
        string UserSettingINI = "";

        string[] ToolWindowRegionTypes = new string[] { "SymbolPicker", "SymbolPicker2", "SpreadEditor" };

        #region 帳號
        /// <summary>
        /// Holds the checkable menu items built by OnAccountUpdate, one per account display name;
        /// OnAccountUpdate reads their IsChecked states back before each rebuild so the user's
        /// ticks carry over.
        /// </summary>
        List<MenuItem> list_account_menuItem = new List<MenuItem>();
        /// <summary>
        /// The latest account list from the order service; OnAccountUpdate clears it and replaces
        /// it with a fresh list on every account update.
        /// </summary>
        List<TradingAccount> list_all_tradingAccount = new List<TradingAccount>();
        /// <summary>
        /// Groups accounts by DisplayName, so accounts that share a name appear as one menu item
        /// and one combo entry; OnAccountUpdate also locks on this object for its whole rebuild.
        /// </summary>
        Dictionary<string, List<TradingAccount>> dict_show_acc = new Dictionary<string, List<TradingAccount>>();
        /// <summary>
        /// Active filter keys in the form BrokerId + "-" + AccountId, e.g. broker "B1" and account
        /// "123" give "B1-123"; OnAccountUpdate reads and changes it only under
        /// filterAccountLockObject.
        /// </summary>
        List<String> list_filter_broker_acc = new List<String>();
        /// <summary>
        /// Filter keys whose accounts vanished in an update; OnAccountUpdate moves a key here out
        /// of the active list and moves it back, re-checking its menu item, once an account with
        /// that key appears again.
        /// </summary>
        List<String> list_filter_broker_acc_offline = new List<String>();
        #endregion

        public bool isTabSingleLine = true;

        private bool ori_drag_enable = true;
        private Point ori_mdichild_position = new Point(0, 0);
        private Dictionary<int, bool> dict_mdi_lockAccount = new Dictionary<int, bool>();
        /// <summary>
        /// Saved account key for this child, keyed by this.GetHashCode() and compared in
        /// OnAccountUpdate against BrokerId + "-" + AccountId of each combo item.
        /// </summary>
        private Dictionary<int, string> dict_mdi_account = new Dictionary<int, string>();
        /// <summary>
        /// Saved account key keyed by m_fromWidget.GetHashCode(); OnAccountUpdate tries it before
        /// or after the per-child key, depending on IsLockAccount.
        /// </summary>
        private Dictionary<int, string> dict_widget_account = new Dictionary<int, string>();
        private List<FrameworkElement> list_select_view = new List<FrameworkElement>();
        private int last_selectedIndex = -1;
        private int old_SelectedIndex = -1;
        private Boolean needRestoreMdiChild = true;
        private List<double> list_alignmentHeightList = new List<double>();
        private List<double> list_alignmentWidthList = new List<double>();

        public Point jump_out_maximized_offset = new Point(double.NaN, double.NaN);

        private List<string> list_process_exist_section = new List<string>();
        private List<System.Windows.Controls.Border> previewBoxes = new List<System.Windows.Controls.Border>();

        /// <summary>
        /// Runs once per type, before the first MdiChild is built: it loads shared brushes and
        /// colours, registers every dependency property and routed event, and sets the static
        /// fields that all children share.
        /// </summary>
        static MdiChild()
        {
            // The cast uses as, so brush_menuItem is null if the "DataGridFG" resource is missing
            // or is not a SolidColorBrush; account menu items then get a null Foreground.
            brush_menuItem = I4Framework.Func.GetResource("DataGridFG") as SolidColorBrush;
            brush_menuItem_red = new BrushConverter().ConvertFromString("#FF503E") as SolidColorBrush;

            default_tabItem_fg = System.Windows.Media.Colors.White;
            default_tabItem_bg = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#3F3F46");
            default_tabItem_unselected_bg = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#666666");

            browserMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0");
            // Makes WPF look up the default template under the MdiChild type key rather than under
            // Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MdiChild), new FrameworkPropertyMetadata(typeof(MdiChild)));
            StickyDistance = 15;
            // Properties registered without metadata, such as Content, ItemsSource, Title and
            // Icon, take the type's default value and have no change callback.
            ContentProperty = DependencyProperty.Register(
                "Content", typeof(UIElement), typeof(MdiChild));

            ItemsSourceProperty = DependencyProperty.Register(
                "ItemsSource", typeof(ObservableCollection<FrameworkElement>), typeof(MdiChild));

            TitleProperty = DependencyProperty.Register(
                "Title", typeof(string), typeof(MdiChild));

            IconProperty = DependencyProperty.Register(
                "Icon", typeof(ImageSource), typeof(MdiChild));

            ShowIconProperty = DependencyProperty.Register(
                "ShowIcon", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true));

            IsMaskProperty = DependencyProperty.Register(
               "IsMask", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsMaskSearchProperty = DependencyProperty.Register(
               "IsMaskSearch", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsGroupingProperty = DependencyProperty.Register(
               "IsGrouping", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsGrouping2Property = DependencyProperty.Register(
               "IsGrouping2", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsLockAccountProperty = DependencyProperty.Register(
               "IsLockAccount", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsEnableSelectAccountProperty = DependencyProperty.Register(
               "IsEnableSelectAccount", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));


            IsDragMoveingProperty = DependencyProperty.Register(
                "IsDragMoveing", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            IsDragMoveingTabProperty = DependencyProperty.Register(
                "IsDragMoveingTab", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            IsDragOverProperty = DependencyProperty.Register(
                "IsDragOver", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            IsDragOverDockAsDocumentProperty = DependencyProperty.Register(
                "IsDragOverDockAsDocument", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            ResizableProperty = DependencyProperty.Register(
                "Resizable", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true));

            CanSplitProperty = DependencyProperty.Register(
                "CanSplit", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true));

            IsMouseCaptureProperty = DependencyProperty.Register(
                "IsMouseCapture", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            // Focused, MinimizeBox, MaximizeBox, CloseBox, WindowState and Position each register
            // a change callback, so setting them runs a handler and does more than store the
            // value.
            FocusedProperty = DependencyProperty.Register(
                "Focused", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(false, FocusedValueChanged));

            MinimizeBoxProperty = DependencyProperty.Register(
                "MinimizeBox", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(true, MinimizeBoxValueChanged));

            MaximizeBoxProperty = DependencyProperty.Register(
                "MaximizeBox", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(true, MaximizeBoxValueChanged));

            CloseBoxProperty = DependencyProperty.Register(
                "CloseBox", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(true, CloseBoxValueChanged));

            WindowStateProperty = DependencyProperty.Register(
                "WindowState", typeof(WindowState), typeof(MdiChild),
                new UIPropertyMetadata(WindowState.Normal, WindowStateValueChanged));

            // Position defaults to (-1, -1) rather than the origin, and every change goes through
            // PositionValueChanged.
            PositionProperty = DependencyProperty.Register(
                "Position", typeof(Point), typeof(MdiChild),
                new UIPropertyMetadata(new Point(-1, -1), PositionValueChanged));

            // TitleContent and MaskContent share the AppendContentValueChanged callback and have
            // no default value, so they start as null.
            TitleContentProperty = DependencyProperty.Register(
                 "TitleContent", typeof(object), typeof(MdiChild), new PropertyMetadata(AppendContentValueChanged));

            MaskContentProperty = DependencyProperty.Register(
                 "MaskContent", typeof(object), typeof(MdiChild), new PropertyMetadata(AppendContentValueChanged));

            CancelMaskCommandProperty = DependencyProperty.Register(
                "CancelMaskCommand", typeof(ICommand), typeof(MdiChild));

            TopmostCommandProperty = DependencyProperty.Register(
                "TopmostCommand", typeof(ICommand), typeof(MdiChild));

            TopmostProperty = DependencyProperty.Register(
                "Topmost", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(false));

            AutoHideTitleCommandProperty = DependencyProperty.Register(
                "AutoHideTitleCommand", typeof(ICommand), typeof(MdiChild));

            AutoHideTitleProperty = DependencyProperty.Register(
                "AutoHideTitle", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(false));

            IsChildWindowProperty = DependencyProperty.Register(
                "IsChildWindow", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(false));

            GroupingProperty = DependencyProperty.Register(
                "Grouping", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(false));

            IsGroupingSelectedProperty = DependencyProperty.Register(
                "IsGroupingSelected", typeof(bool), typeof(MdiChild),
                new UIPropertyMetadata(false));

            IsGroupingSelectedCommandProperty = DependencyProperty.Register(
                "IsGroupingSelectedCommand", typeof(ICommand), typeof(MdiChild));

            // Both events bubble, so a container further up the visual tree can handle Closing and
            // Closed raised by any child.
            ClosingEvent = EventManager.RegisterRoutedEvent(
                "Closing", RoutingStrategy.Bubble,
                typeof(ClosingEventArgs), typeof(MdiChild));

            ClosedEvent = EventManager.RegisterRoutedEvent(
                "Closed", RoutingStrategy.Bubble,
                typeof(RoutedEventArgs), typeof(MdiChild));

            // These static fields are shared by every MdiChild, so the values set here are
            // starting values for the whole process, not for one window.
            dict_mdi_winState = new Dictionary<int, WindowState>();
            // AutoLoadWiget is read once for the whole type; a non-empty value makes each later
            // constructor set bSingleWidgetApp.
            AutoLoadWiget = I4Framework.Func.GetAppCommonProperty("AutoLoadWiget", "").ToString();
            bSingleWidgetApp = false;
            sendProfileDataPlatform = null;
            startPointInMidChild_X = 0;
            startPointInMidChild_Y = 0;
            drag_content = null;
            drawing_image = null;
            drawing_image_arrow = null;
            ori_mdiContainer = null;
            lastPosition = new Point(-1, -1);
            positionShift = 25;
            list_all_detachWindow = new List<DetachWindow>();
            brush_focus = new BrushConverter().ConvertFromString("#ffffff") as SolidColorBrush;
            brush_no_focus = new BrushConverter().ConvertFromString("#686868") as SolidColorBrush;
            // The current process id, kept as a string.
            pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            // The file name is appended straight to AppRootPath, so AppRootPath must end with a
            // path separator for the file to land inside that folder.
            win_position_file = I4Framework.Prop.AppRootPath + @"DetachWindowList.ini";
            prev_drag_win = "";
            ori_MinWidth = 0;
            ori_MinHeight = 0;
            ori_selectedInedx = -1;
            workingArea_left = 0;
            workingArea_right = 0;
            workingArea_top = 0;
            workingArea_bottom = 0;
            list_workingArea_h = new List<double>();
            list_workingArea_v = new List<double>();
        }

        private static SolidColorBrush brush_menuItem;
        private static SolidColorBrush brush_menuItem_red;

        private static Color default_tabItem_fg;
        private static Color default_tabItem_bg;
        private static Color default_tabItem_unselected_bg;
        /// <summary>
        /// doDrag is stored before the Loaded handler is attached, so it is already set when
        /// MdiChild_Loaded runs. The account part needs the order service factory to be registered
        /// with the ServiceLocator.
        /// </summary>
        public MdiChild(Boolean doDrag)
        {
            #region check theme
            // brush_focus and brush_no_focus are static, so every new child overwrites them for
            // all children: "Dark" restores the values the static constructor set, and any other
            // value switches to black and gray.
            String AppExtendedResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
            if (AppExtendedResources == "Dark")
            {
                brush_focus = new BrushConverter().ConvertFromString("#ffffff") as SolidColorBrush;
                brush_no_focus = new BrushConverter().ConvertFromString("#686868") as SolidColorBrush;
            }
            else
            {
                brush_focus = Brushes.Black;
                brush_no_focus = Brushes.Gray;
            }
            #endregion
            // The settings file path is built beside the entry executable, not from the working
            // directory.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);
            UserSettingINI = fileInfo.Directory.FullName + "\\" + "UserSetting.ini";

            // bSingleWidgetApp is static and this code only ever sets it to true, so one non-empty
            // AutoLoadWiget leaves it true for every child built later.
            if (!String.IsNullOrEmpty(AutoLoadWiget))
            {
                bSingleWidgetApp = true;
            }

            // The collection is created before its CollectionChanged handler is attached, so only
            // items added after construction reach ItemsSource_CollectionChanged.
            ItemsSource = new ObservableCollection<FrameworkElement>();
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
            // The child itself takes neither keyboard focus nor a tab stop; focus goes to elements
            // inside it.
            Focusable = IsTabStop = false;
            this.doDrag = doDrag;
            Loaded += MdiChild_Loaded;
            Unloaded += MdiChild_Unloaded;
            GotFocus += MdiChild_GotFocus;
            LostFocus += MdiChild_LostFocus;
            KeyDown += MdiChild_KeyDown;
            Closed += MdiChild_Closed;
            RequestBringIntoView += MdiChild_RequestBringIntoView;

            // Each command wraps an instance method, so the template can bind its buttons to these
            // properties.
            CancelMaskCommand = new RelayCommand(CancelMaskCommandExecute);

            TopmostCommand = new RelayCommand(TopmostCommandExecute);

            AutoHideTitleCommand = new RelayCommand(AutoHideTitleCommandExecute);

            IsGroupingSelectedCommand = new RelayCommand(IsGroupingSelectedCommandExecute);

            InitializeEventPlatform();



            #region 帳號

            // If FetchOrderService returns null, no account update is subscribed and the account
            // lists stay empty, but the two account flags below are still set.
            var ctrl = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = ctrl.FetchOrderService();
            if (_orderService != null)
            {
                _orderService.OnAccountUpdate += OnAccountUpdate;
                // Called once straight away so the menus reflect the accounts that already exist,
                // without waiting for the first update event.
                OnAccountUpdate();
            }
            // These run after the first OnAccountUpdate. That call reads IsLockAccount only inside
            // a queued UI operation, which runs later when the constructor is on the UI thread.
            IsEnableSelectAccount = true;
            IsLockAccount = false;
            #endregion
        }

        /// <summary>
        /// Rebuilds the account UI whenever the order service reports an account change. It saves
        /// the checked keys, refetches and groups accounts by display name, queues the menu and
        /// combo rebuild on the UI thread, and then, without waiting for that rebuild, moves filter
        /// keys whose accounts disappeared to the offline list. Errors are logged, never rethrown.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                #region 將原本已經勾選的紀錄下來，帳號改變後再重設
                List<string> list_checked_item;
                // The whole rebuild runs under this lock, so two overlapping account updates
                // cannot clear and refill the shared lists at the same time.
                lock (dict_show_acc)
                {
                    list_checked_item = new List<string>();
                    // Waits for the UI thread to finish reading the checked menu items. The items
                    // are cleared right after this, so the snapshot must be taken first.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                    {
                        try
                        {
                            foreach (var item in list_account_menuItem)
                            {
                                if (item.IsChecked)
                                {
                                    list_checked_item.Add(item.Tag.ToString());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();
                    #endregion


                    // The old lists are cleared here, on the calling thread, while the new menu
                    // items are added later by the queued UI operation.
                    list_account_menuItem.Clear();
                    list_all_tradingAccount.Clear();
                    dict_show_acc.Clear();

                    list_all_tradingAccount = _orderService.GetTradingAccount().ToList();

                    // Example: accounts X and Y that both have DisplayName "Main" end up in one
                    // list under "Main", and become one menu item and one combo entry.
                    foreach (var acc in list_all_tradingAccount)
                    {
                        if (!dict_show_acc.ContainsKey(acc.DisplayName))
                        {
                            dict_show_acc[acc.DisplayName] = new List<TradingAccount>();
                        }
                        dict_show_acc[acc.DisplayName].Add(acc);
                    }

                    // This rebuild is queued and not awaited, so the code after it may finish
                    // before the menus are rebuilt; the filter lists are changed on both sides
                    // only under filterAccountLockObject.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                    {
                        try
                        {
                            #region 移除原本的
                            // Only checkable items are removed, so any fixed non-checkable entries
                            // in the filter menu stay in place.
                            if (menuItem_filterAccount != null)
                            {
                                foreach (var obj in menuItem_filterAccount.Items.Cast<object>().ToList())
                                {
                                    MenuItem item = obj as MenuItem;
                                    if (item != null && item.IsCheckable)
                                    {
                                        menuItem_filterAccount.Items.Remove(obj);
                                    }
                                }
                            }

                            // Only items with a Tag are removed; account entries always get a
                            // TradingAccount tag, so untagged entries survive the rebuild.
                            if (comboBox_account != null)
                            {
                                foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    if (item.Tag != null)
                                    {
                                        comboBox_account.Items.Remove(item);
                                    }
                                }
                            }
                            #endregion

                            bool bUpdateAccountFilter = false;
                            #region 依Displayname顯示帳號
                            // Keys are sorted with the default string comparer, which sets the
                            // order of the menu items and combo entries.
                            List<String> list_show_keys = dict_show_acc.Keys.ToList<String>();
                            list_show_keys.Sort();
                            foreach (var key in list_show_keys)
                            {
                                MenuItem item = new MenuItem();
                                item.Click += AccountItem_Click;
                                item.IsCheckable = true;
                                item.StaysOpenOnClick = true;
                                item.FontSize = 13;
                                TextBlock tb = new TextBlock();
                                tb.Text = key;
                                item.Header = tb;
                                item.Tag = key;
                                item.Foreground = brush_menuItem;
                                list_account_menuItem.Add(item);

                                // The filter key uses only the first account in the display-name
                                // group, so other accounts that share the name are not matched
                                // here.
                                String truest_key = dict_show_acc[key][0].BrokerId + "-" + dict_show_acc[key][0].AccountId;
                                // A name is re-checked if it was ticked before the rebuild or if
                                // its key is already an active filter key.
                                lock (filterAccountLockObject)
                                if (list_checked_item.Contains(key) || list_filter_broker_acc.Contains(truest_key))
                                {
                                    item.IsChecked = true;
                                }


                                // An offline key whose account is back is moved to the active
                                // list, its item is checked, and a filter event is flagged for
                                // after the loop.
                                lock (filterAccountLockObject)
                                if (list_filter_broker_acc_offline.Contains(truest_key))
                                {
                                    bUpdateAccountFilter = true;
                                    list_filter_broker_acc.Add(truest_key);
                                    list_filter_broker_acc_offline.Remove(truest_key);
                                    item.IsChecked = true;
                                }

                                if (menuItem_filterAccount != null)
                                {
                                    menuItem_filterAccount.Items.Add(item);
                                }

                                //下拉清單
                                ComboBoxItem cbi = new ComboBoxItem();
                                cbi.Content = key;
                                var acctemp = dict_show_acc[key][0];
                                cbi.Tag = acctemp;
                                cbi.PreviewMouseDown += CbItem_PreviewMouseDown;
                                // With a class type set, an entry is visible only when its
                                // exchange matches and its symbol types include the class's one.
                                // Example: OrderExchange "A:B" with exchange code "B" matches
                                // through the colon split, then still needs SymbolType in
                                // SymbolTypeHashSet. With no class type, every entry is visible.
                                if (m_classTypeInfo != null)
                                {
                                    if (acctemp.OrderExchange == m_classTypeInfo.ExchangeInfo.Code ||
                                        acctemp.OrderExchange.Split(':').Contains(m_classTypeInfo.ExchangeInfo.Code))
                                    {
                                        if (acctemp.SymbolTypeHashSet.Contains(m_classTypeInfo.SymbolType))
                                        {
                                            cbi.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            cbi.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        cbi.Visibility = Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    cbi.Visibility = Visibility.Visible;
                                }
                                if (comboBox_account != null)
                                {
                                    comboBox_account.Items.Add(cbi);
                                }

                            }

                            // Only visible entries with a tag can be chosen, and every successful
                            // choice raises SendChangeAccountEvent once, then stops the search.
                            if (comboBox_account != null)
                            {
                                bool select_matched = false;
                                // When the account is locked, this child's saved account is tried
                                // first and the source widget's saved account second.
                                if (IsLockAccount)
                                {
                                    string savedAccountKey;
                                    if (!select_matched && dict_mdi_account.TryGetValue(this.GetHashCode(), out savedAccountKey))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount tradingAccount = item.Tag as TradingAccount;
                                                if (tradingAccount != null && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == savedAccountKey)
                                                {
                                                    select_matched = true;
                                                    comboBox_account.SelectedItem = item;
                                                    SendChangeAccountEvent();
                                                    break;
                                                }
                                            }
                                        }

                                    }

                                    if (!select_matched && m_fromWidget != null && dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out savedAccountKey))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount tradingAccount = item.Tag as TradingAccount;
                                                if (tradingAccount != null && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == savedAccountKey)
                                                {
                                                    select_matched = true;
                                                    comboBox_account.SelectedItem = item;
                                                    SendChangeAccountEvent();
                                                    break;
                                                }
                                            }
                                        }

                                    }

                                }
                                else
                                {
                                    // When the account is not locked, the order is reversed: the
                                    // source widget's saved account first, then this child's.
                                    string savedAccountKey;
                                    if (!select_matched && m_fromWidget != null && dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out savedAccountKey))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount tradingAccount = item.Tag as TradingAccount;
                                                if (tradingAccount != null && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == savedAccountKey)
                                                {
                                                    select_matched = true;
                                                    comboBox_account.SelectedItem = item;
                                                    SendChangeAccountEvent();
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                    if (!select_matched && dict_mdi_account.TryGetValue(this.GetHashCode(), out savedAccountKey))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount tradingAccount = item.Tag as TradingAccount;
                                                if (tradingAccount != null && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == savedAccountKey)
                                                {
                                                    select_matched = true;
                                                    comboBox_account.SelectedItem = item;
                                                    SendChangeAccountEvent();
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                }






                                // If no saved key matched a visible entry, the first visible
                                // account is selected; if none is visible, nothing is selected and
                                // no change event is raised.
                                if (!select_matched)
                                {
                                    foreach (ComboBoxItem item in comboBox_account.Items)
                                    {
                                        if (item.Tag != null && item.Visibility == Visibility.Visible)
                                        {
                                            comboBox_account.SelectedItem = item;
                                            SendChangeAccountEvent();
                                            break;
                                        }
                                    }
                                }


                            }

                            // Raised once after the loop, however many offline keys came back.
                            if (bUpdateAccountFilter)
                            {
                                SendFilterAccountEvent();
                            }

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));



                    // 建立broker & account full code
                    List<string> all_tradeaccount = new List<string>();
                    // Builds the set of keys that still exist: a Sub group adds one key per
                    // sub-account instead of its own key, other accounts add their own BrokerId +
                    // "-" + AccountId.
                    foreach (var acc in list_all_tradingAccount)
                    {
                        if (acc.AccountGroupType == AccountGroupType.Sub)
                        {
                            foreach (var s_acc in acc.SubAccounts)
                            {
                                string full_code = s_acc.BrokerId + "-" + s_acc.AccountId;
                                all_tradeaccount.Add(full_code);
                            }
                        }
                        else
                        {
                            string full_code = acc.BrokerId + "-" + acc.AccountId;
                            all_tradeaccount.Add(full_code);
                        }
                    }

                    //檢查是否已經不存在，要取消勾選
                    bool update_account_filter = false;
                    // Iterates over a copy of the list, so removing keys inside the loop is
                    // allowed; a missing key goes to the offline list only once, even across
                    // repeated updates.
                    lock (filterAccountLockObject)
                    foreach (var account_selected in list_filter_broker_acc.ToList())
                    {
                        if (!all_tradeaccount.Contains(account_selected))
                        {

                            if (!list_filter_broker_acc_offline.Contains(account_selected))
                            {
                                list_filter_broker_acc_offline.Add(account_selected);
                            }
                            update_account_filter = true;
                            list_filter_broker_acc.Remove(account_selected);
                        }
                    }

                    // One filter event covers every key moved offline in this update.
                    if (update_account_filter)
                    {
                        SendFilterAccountEvent();
                    }

                    //狀態欄帳號顯示
                    ShowTitleAccounts();
                }
            }
            catch (Exception ex)
            {
                // Failures outside the UI callbacks are logged and swallowed, so a failing account
                // update never reaches the order service's event caller.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raises the user-selection event only while b_click_ComboBox_account is set, so a mouse
        /// press on an entry counts as a user choice only in that state.
        /// </summary>
        private void CbItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (b_click_ComboBox_account)
                SendSelectAccountByUserEvent();
        }
    }
}
