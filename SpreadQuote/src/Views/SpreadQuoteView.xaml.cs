/*
 * Shows a quote grid of option spreads for one class of options, and manages that grid's column
 * layout. A class reaches the view in one of three ways: a saved layout string (SetSettingString),
 * a new-tab parameter, or an AddNewTab platform message. Each path stores m_classtypeinfo, its
 * month list and HOT/HOT2 values, then calls SetSymbol, which builds per-month call and put symbol
 * lists for the view model. Column visibility and display order are kept in two shared app
 * properties, SpreadQuote_ColumnVisible and SpreadQuote_ColumnOrder. Framework messages keep every
 * open instance in step with those properties, and only the first constructed instance saves them
 * on a non-forced save.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using SpreadQuote.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace SpreadQuote.Views
{
    /// <summary>
    /// SpreadQuoteView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadQuoteView : Widget
    {
        /// <summary>
        /// HOT value of the current class as text, handed unchanged to the view model by SetSymbol.
        /// </summary>
        private string m_strHot = "";
        private string m_strHot2 = "";
        /// <summary>
        /// Months of the current class; SetSymbol emits one call list, one put list and one month
        /// entry per element, in this order.
        /// </summary>
        private List<string> m_listMonth = new List<string>();

        private SpreadQuoteViewModel viewModel;
        public IEventPlatformFactory eventPlatformFactory;
        public ICollectionView View;


        /// <summary>
        /// Guarded by m_objResetToDefaultLock; set to false on the first ResetToDefault message and
        /// never set back here, so only that first message is acted on by this instance.
        /// </summary>
        public bool m_bIsFirstResetToDefault = true;
        public object m_objResetToDefaultLock = new object();
        /// <summary>
        /// Shared by every instance. List position decides which view performs non-forced column
        /// saves: only index 0 (the earliest constructed) does.
        /// </summary>
        public IGobalSetting gobalSetting;

        /// <summary>
        /// Registered views, in construction order; read by SaveColumnSetting.
        /// </summary>
        private static List<SpreadQuoteView> all_DataGridColumnsView = new List<SpreadQuoteView>();

        public SpreadQuoteView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            // The view model is taken from DataContext right after InitializeComponent.
            // SetServiceEvents here pairs with UnSetServiceEvents in Dispose.
            InitializeComponent();

            all_DataGridColumnsView.Add(this);

            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;

            // The view model is read from DataContext and used immediately below, so this relies
            // on DataContext already holding a SpreadQuoteViewModel once InitializeComponent
            // returns.
            viewModel = DataContext as SpreadQuoteViewModel;
            viewModel.SetServiceEvents();

            comboMonthBox.ItemsSource = viewModel.listComboBox;
            comboMonthBox.SelectedItem = viewModel.SelectedMonth;
            comboMonthBox.DisplayMemberPath = "Month";
            comboMonthBox.SelectedValuePath = "Month";
            // Setting SelectedIndex here raises the combo SelectionChanged handlers before the
            // view is loaded; comboSortBox_SelectionChanged ignores that call because the box is
            // not yet loaded.
            comboMonthBox.SelectedIndex = 0;
            comboSortBox.SelectedIndex = 0;

            DataGrid_MainDataGrid.ItemsSource = viewModel.listDataGrid;

            // The show/hide and reset channels carry this instance's hash code, so a message on
            // them reaches only this view. The order and restore channels have no suffix and are
            // shared by all instances.
            Func.RegisterMessage(this, "SpreadQuote_ChangeColumnShowHide" + GetHashCode().ToString(), false);
            Func.RegisterMessage(this, "SpreadQuote_RestoreColumnOrder", false);
            Func.RegisterMessage(this, "SpreadQuote_ResetToDefault" + GetHashCode().ToString(), false);
            Func.RegisterMessage(this, "SpreadQuote_RestoreColumnSetting", false);

        }

        private bool m_bIsFirstLoad = true;
        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs only on the first Loaded event, so later Loaded events do not re-apply
                // stored settings or rebuild the menu.
                if (m_bIsFirstLoad)
                {
                    m_bIsFirstLoad = false;

                    // Applies the stored layout before the reorder handler is attached, so these
                    // DisplayIndex changes are made without that handler in place. The -= before
                    // += leaves exactly one subscription.
                    RestoreColumnSetting();

                    DataGrid_MainDataGrid.ColumnReordered -= DataGridColumnReordered;
                    DataGrid_MainDataGrid.ColumnReordered += DataGridColumnReordered;
                    DataGrid_MainDataGrid.ContextMenu = ContextMenu();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Builds a menu with a single "column setting" item. ItemClick recognises the item by its
        /// Tag string, so the Tag and the check in ItemClick must match.
        /// </summary>
        private ContextMenu ContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem settingItem = new MenuItem();
                settingItem.Header = Func.GetResource("SpreadQuote.ColumnSetting", "栏位设定").ToString();
                settingItem.Tag = "Menu_ColumnSetting";
                settingItem.FontSize = 12;
                settingItem.Click += new RoutedEventHandler(ItemClick);
                contextMenu.Items.Add(settingItem);

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return contextMenu;
        }

        private void ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem nowSelect = sender as MenuItem;
                if (!(nowSelect == null))
                {
                    if (nowSelect.Tag != null)
                    {
                        if (nowSelect.Tag.ToString() == "Menu_ColumnSetting")
                        {
                            ShowSettingWindow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        //画面上按右键可以弹出设定视窗
        private ColumnSettingView Setting_Window;
        /// <summary>
        /// Reuses the settings window while it is still loaded and points it back at this view;
        /// otherwise a new one is created. ShowDialog is modal and does not return until the window
        /// closes.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                if (Setting_Window == null || !Setting_Window.IsLoaded)
                {
                    Setting_Window = new ColumnSettingView(this);
                }
                else
                {
                    Setting_Window.MainWindow = this;
                }
                Window ParentWindow = Window.GetWindow(this);
                Setting_Window.Owner = ParentWindow;  // 設定該視窗的 Owner 為 MyWindow
                Setting_Window.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }


        /// <summary>
        /// Detaches the view model's service events and every framework message registered in the
        /// constructor.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                viewModel.UnSetServiceEvents();

                Func.UnRegisterAllMessage(this);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }


        /// <summary>
        /// Produces the layout string that SetSettingString reads back: Tag plus the class and
        /// exchange codes. If no class is resolved yet, the previously received setting string is
        /// returned unchanged, so a pending setting is kept. With neither, the JSON holds only Tag.
        /// On an exception the result is "".
        /// </summary>
        public override string GetSettingString()
        {
            string settingString = "";
            try
            {
                JObject setting = new JObject();
                setting["Tag"] = Tag.ToString();

                if (m_classtypeinfo != null)
                {
                    setting["ClassTypeInfo"] = m_classtypeinfo.Code;
                    setting["ExchangeInfo"] = m_classtypeinfo.ExchangeInfo.Code;
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_strSetting))
                    {
                        return m_strSetting;
                    }
                }

                settingString = setting.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return settingString;
        }


        private ClassTypeInfo m_classtypeinfo;
        private string m_strSetting;
        private string m_ClassTypeInfoCode;
        private string m_ExchangeInfoCode;
        /// <summary>
        /// Runs on a thread-pool task, so the caller returns before anything is applied. The raw
        /// string is kept for GetSettingString. The rest proceeds only when both ClassTypeInfo and
        /// ExchangeInfo are non-empty.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            Task.Run(() =>
            {
                try
                {
                    m_strSetting = setting;

                    SpreadQuoteModule.m_objCommonLogs.Debug(this, "[SpreadQuoteSetSettingString] setting=" + setting);

                    JObject jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(setting) as JObject;

                    string ClassTypeInfoCode = "";
                    string ExchangeInfoCode = "";
                    if (jobj["ClassTypeInfo"] != null)
                    {
                        ClassTypeInfoCode = jobj["ClassTypeInfo"].ToString();
                    }
                    if (jobj["ExchangeInfo"] != null)
                    {
                        ExchangeInfoCode = jobj["ExchangeInfo"].ToString();
                    }

                    if (!string.IsNullOrEmpty(ClassTypeInfoCode) && !string.IsNullOrEmpty(ExchangeInfoCode))
                    {
                        // The codes are stored before the lookup, so if the class is not found
                        // now, OnSymbolClassificationsUpdate can retry with them later.
                        m_ClassTypeInfoCode = ClassTypeInfoCode;
                        m_ExchangeInfoCode = ExchangeInfoCode;

                        // Tag is a UI property, so it is set on the dispatcher thread. Invoke
                        // blocks this task until that is done.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (jobj["Tag"] != null)
                            {
                                Tag = jobj["Tag"].ToString();
                            }
                        });

                        // Blocks this background thread, with no timeout, until the symbol service
                        // reports ready, because GetClassTypeInfo is called right after.
                        SpinWait.SpinUntil(() =>
                        {
                            return SpreadQuoteModule.m_objSymbolInfoService.IsSymbolInfoServiceReady;
                        });


                        // Looked up as an option class (SymbolType.OPT); SetSymbol later keeps
                        // only OPT symbols from it.
                        ClassTypeInfo classTypeInfo = SpreadQuoteModule.m_objSymbolInfoService.GetClassTypeInfo(ExchangeInfoCode, ClassTypeInfoCode, SymbolType.OPT.ToString());
                        if (classTypeInfo != null)
                        {
                            m_classtypeinfo = classTypeInfo;

                            m_listMonth = m_classtypeinfo.MonthList.ToList();
                            m_strHot = m_classtypeinfo.HOT.ToString();
                            m_strHot2 = m_classtypeinfo.HOT2.ToString();

                            SetSymbol();
                        }
                        else
                        {
                            SpreadQuoteModule.m_objCommonLogs.Debug(this, "[SpreadQuoteSetSettingString] classTypeInfo = null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }

        /// <summary>
        /// Receives the object passed when a tab is opened with AddTab; anything other than a
        /// ClassTypeInfo is ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            try
            {
                ClassTypeInfo classTypeInfo = parameter as ClassTypeInfo;

                if (classTypeInfo != null)
                {
                    if (classTypeInfo != null)
                    {
                        m_classtypeinfo = classTypeInfo;

                        m_listMonth = m_classtypeinfo.MonthList.ToList();
                        m_strHot = m_classtypeinfo.HOT.ToString();
                        m_strHot2 = m_classtypeinfo.HOT2.ToString();

                        SetSymbol();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Handles only AddNewTab messages whose Guid equals this widget's channel. Each list item
        /// is either loaded into this view or opened through mdiWindow.AddTab as a new tab.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs args = obj as EventPlatformArgs;
                if (args != null && args.Guid == channel && args.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                {
                    //切換連動商品
                    if (args is AddNewTabEventPlatformArgs addNewTabEventPlatformArgs && addNewTabEventPlatformArgs.IsAddNewTab)
                    {
                        // In this branch, a view that has no class yet (no months and no class
                        // info) takes the first item itself and opens tabs for the rest. A view
                        // that already shows a class opens a tab for every item, with the first
                        // one made active.
                        List<ClassTypeInfo> listClassTypeInfo = args.Args as List<ClassTypeInfo>;

                        if (listClassTypeInfo != null)
                        {
                            for (int i = 0; i < listClassTypeInfo.Count; i++)
                            {
                                ClassTypeInfo classTypeInfo = listClassTypeInfo[i];

                                //第一次新开才要执行此处
                                if (m_listMonth.Count == 0 && m_classtypeinfo == null)
                                {
                                    //非第一个都要新开，同时第一个执行刷新
                                    if (listClassTypeInfo.IndexOf(classTypeInfo) == 0)
                                    {
                                        m_classtypeinfo = classTypeInfo;

                                        m_listMonth = m_classtypeinfo.MonthList.ToList();
                                        m_strHot = m_classtypeinfo.HOT.ToString();
                                        m_strHot2 = m_classtypeinfo.HOT2.ToString();

                                        SetSymbol();
                                    }
                                    else
                                    {
                                        if (i == 0)//第一个新开的索引要为0，active要设置为true，不然会显示白屏
                                        {
                                            mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, true);
                                        }
                                        else
                                        {
                                            mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name);
                                        }
                                    }
                                }
                                else
                                {
                                    if (i == 0)//第一个新开的索引要为0，active要设置为true，不然会显示白屏
                                    {
                                        mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, true);
                                    }
                                    else
                                    {
                                        mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without the IsAddNewTab flag, the first item replaces this view's class
                        // and every other item opens a tab without the active flag.
                        List<ClassTypeInfo> listClassTypeInfo = args.Args as List<ClassTypeInfo>;

                        if (listClassTypeInfo != null)
                        {
                            for (int i = 0; i < listClassTypeInfo.Count; i++)
                            {
                                ClassTypeInfo classTypeInfo = listClassTypeInfo[i];

                                // IndexOf finds the first equal element, so an item counts as
                                // first when it equals element 0, not only at i == 0.
                                if (listClassTypeInfo.IndexOf(classTypeInfo) == 0)
                                {
                                    m_classtypeinfo = classTypeInfo;

                                    if (m_classtypeinfo != null)
                                    {
                                        m_listMonth = m_classtypeinfo.MonthList.ToList();
                                        m_strHot = m_classtypeinfo.HOT.ToString();
                                        m_strHot2 = m_classtypeinfo.HOT2.ToString();

                                        SetSymbol();
                                    }
                                }
                                else
                                {
                                    mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name);
                                }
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
        /// For each month, collects every OPT symbol of the class whose Month matches and which
        /// contains ".C." as a call. The matching put is derived by replacing ".C." with ".P.", so
        /// a call "A.B.C.D" yields put "A.B.P.D". The three lists stay parallel by index; a month
        /// with no matches contributes two empty strings.
        /// </summary>
        public void SetSymbol()
        {
            try
            {
                List<string> listAsk = new List<string>();
                List<string> listBid = new List<string>();
                List<string> listMonth = new List<string>();

                if (m_classtypeinfo != null)
                {
                    foreach (var month in m_listMonth.ToList())
                    {
                        string CallSymbolNames = "";
                        string PutSymbolNames = "";

                        foreach (var classtypeinfo in m_classtypeinfo.SymbolInfoHashSet)
                        {
                            if (classtypeinfo.SymbolType == SymbolType.OPT)
                            {
                                OptionSymbolInfo symInfo = classtypeinfo as OptionSymbolInfo;
                                if (symInfo != null)
                                {
                                    if (symInfo.Symbol.Contains(".C."))
                                    {
                                        string _Month = symInfo.Symbol.Split('.')[4];

                                        if (month == symInfo.Month)
                                        {
                                            if (CallSymbolNames.Length > 0)
                                            {
                                                CallSymbolNames += ",";
                                            }

                                            CallSymbolNames += symInfo.Symbol;

                                            if (PutSymbolNames.Length > 0)
                                            {
                                                PutSymbolNames += ",";
                                            }

                                            PutSymbolNames += symInfo.Symbol.Replace(".C.", ".P.");
                                        }
                                    }
                                }
                            }
                        }

                        // SetSymbol can run on a background task (from SetSettingString), so Tag
                        // is set through the dispatcher at ContextIdle priority rather than
                        // directly.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            Tag = m_classtypeinfo.Name;
                        }));

                        listAsk.Add(CallSymbolNames);
                        listBid.Add(PutSymbolNames);
                        listMonth.Add(month);
                    }

                    // Passes this view so the view model can call back into it.
                    viewModel.EditSpread(listAsk, listBid, listMonth, m_strHot, m_strHot2, this);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Called when symbol classifications change. With no class yet but codes saved from
        /// SetSettingString, it retries the lookup and subscribes. With a class already loaded, it
        /// looks the class up again.
        /// </summary>
        public void OnSymbolClassificationsUpdate()
        {
            try
            {
                if (m_classtypeinfo == null)
                {
                    if (!string.IsNullOrEmpty(m_ExchangeInfoCode) && !string.IsNullOrEmpty(m_ClassTypeInfoCode))
                    {
                        ClassTypeInfo classTypeInfo = SpreadQuoteModule.m_objSymbolInfoService.GetClassTypeInfo(m_ExchangeInfoCode, m_ClassTypeInfoCode, SymbolType.OPT.ToString());

                        if (classTypeInfo != null)
                        {
                            m_classtypeinfo = classTypeInfo;

                            // Unsubscribes the current symbols before SetSymbol subscribes the new
                            // set.
                            viewModel.UnSubSymbol();

                            m_listMonth = m_classtypeinfo.MonthList.ToList();

                            m_strHot = m_classtypeinfo.HOT.ToString();
                            m_strHot2 = m_classtypeinfo.HOT2.ToString();

                            SetSymbol();
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(m_classtypeinfo.ExchangeInfo.Code) && !string.IsNullOrEmpty(m_classtypeinfo.Code))
                {
                    ClassTypeInfo classTypeInfo = SpreadQuoteModule.m_objSymbolInfoService.GetClassTypeInfo(m_classtypeinfo.ExchangeInfo.Code, m_classtypeinfo.Code, SymbolType.OPT.ToString());

                    if (classTypeInfo != null)
                    {
                        // m_classtypeinfo is replaced even when the months turn out unchanged; HOT
                        // and HOT2 are updated only together with a month change.
                        m_classtypeinfo = classTypeInfo;

                        var newMonthList = m_classtypeinfo.MonthList.ToList();

                        var newHot = m_classtypeinfo.HOT.ToString();
                        var newHot2 =m_classtypeinfo.HOT2.ToString();

                        // Resubscription happens only when both month lists are non-empty and
                        // differ as sorted sets. For example, old [M2, M1] and new [M1, M2] both
                        // join to "M1,M2", so nothing is resubscribed.
                        if (m_listMonth.Count > 0 && newMonthList.Count > 0)
                        {
                            m_listMonth.Sort();
                            newMonthList.Sort();

                            if (string.Join(",", m_listMonth) != string.Join(",", newMonthList))
                            {
                                viewModel.UnSubSymbol();

                                m_listMonth = newMonthList;

                                m_strHot = newHot;
                                m_strHot2 = newHot2;

                                SetSymbol();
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

        #region [Combobox]

        /// <summary>
        /// Clears the grid selection first, then asks the view model for the month. An item that is
        /// not a ComboBoxDataViewModel sends an empty month string.
        /// </summary>
        private void comboMonthBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //清除grid指向
                this.DataGrid_MainDataGrid.SelectedIndex = -1;
                if (this.comboMonthBox.SelectedItem != null)
                {
                    string realMonth = "";

                    if (this.comboMonthBox.SelectedItem is ComboBoxDataViewModel selectedComboBoxData)
                    {
                        realMonth = selectedComboBoxData.RealMonth;
                    }

                    viewModel.GetSelectMonth(realMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// The IsLoaded check skips the selection change raised by the constructor's SelectedIndex
        /// = 0.
        /// </summary>
        private void comboSortBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboSortBox.IsLoaded)
                {
                    viewModel.GetSelectSort(comboSortBox.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

        }
        #endregion

        /// <summary>
        /// Queues the work and returns at once; the sort itself runs on the UI thread through
        /// Dispatcher.Invoke. The default view is shared by every control bound to listDataGrid.
        /// </summary>
        public void SortBid()
        {
            Task.Run(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        View = CollectionViewSource.GetDefaultView(viewModel.listDataGrid);

                        View.SortDescriptions.Clear();
                        View.SortDescriptions.Add(new SortDescription("Bid", ListSortDirection.Descending));
                    });
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }

        /// <summary>
        /// Sorts ascending on AskSort, a separate property from the displayed ask, while SortBid
        /// sorts Bid descending.
        /// </summary>
        public void SortAsk()
        {
            Task.Run(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        View = CollectionViewSource.GetDefaultView(viewModel.listDataGrid);

                        View.SortDescriptions.Clear();
                        View.SortDescriptions.Add(new SortDescription("AskSort", ListSortDirection.Ascending));
                    });
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });

        }

        /// <summary>
        /// Clears all sort descriptions, so rows return to the order of listDataGrid.
        /// </summary>
        public void SortSymbol()
        {
            Task.Run(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        View = CollectionViewSource.GetDefaultView(viewModel.listDataGrid);

                        View.SortDescriptions.Clear();
                    });
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }

        #region SpreadQuote Widget Setting 欄位管理

        /// <summary>
        /// Dispatches framework messages by group name. The hash-suffixed groups come only to this
        /// instance; RestoreColumnOrder and RestoreColumnSetting apply to every open SpreadQuote
        /// view.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "SpreadQuote_ChangeColumnShowHide" + GetHashCode().ToString())
                {
                    var settingData = MsgData as ObservableCollection<ColumnSettingDataViewModel>;
                    if (settingData != null)
                    {
                        ChangeGridVisibleByRecord(settingData);
                    }
                    // After applying the new visibility, broadcasts RestoreColumnSetting so other
                    // views re-read the shared properties.
                    Func.SendMessage(this, Define.MessageType.Command, null, "SpreadQuote_RestoreColumnSetting");
                }
                else if (Group.ToString() == "SpreadQuote_RestoreColumnOrder")
                {
                    RestoreColumnOrder();
                }
                else if (Group.ToString().Equals("SpreadQuote_ResetToDefault" + GetHashCode()))
                {
                    // The lock and flag make the reset run once for this instance, even if several
                    // reset messages arrive on different threads.
                    lock (m_objResetToDefaultLock)
                    {
                        if (m_bIsFirstResetToDefault)
                        {
                            m_bIsFirstResetToDefault = false;

                            //切換模式，將byme的系統預設值設定為app的樣板預設值
                            string defaultColumnVisible = Func.GetAppCommonDefaultProperty("SpreadQuote_ColumnVisible", "").ToString();
                            // Copies the app template defaults over the current shared values,
                            // re-applies them here, and then tells all other views to restore from
                            // them.
                            string defaultColumnOrder = Func.GetAppCommonDefaultProperty("SpreadQuote_ColumnOrder", "").ToString();
                            Func.SetAppCommonProperty("SpreadQuote_ColumnVisible", defaultColumnVisible);
                            Func.SetAppCommonProperty("SpreadQuote_ColumnOrder", defaultColumnOrder);

                            RestoreColumnSetting();
                            Func.SendMessage(this, Define.MessageType.Command, null, "SpreadQuote_RestoreColumnSetting");

                            Setting_Window.SetColumnSetting();
                        }
                    }
                }
                else if (Group.ToString() == "SpreadQuote_RestoreColumnSetting")
                {
                    RestoreColumnSetting();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Matches grid columns to settings by header text against Name. A column with no matching
        /// setting keeps its current visibility.
        /// </summary>
        private void ChangeGridVisibleByRecord(ObservableCollection<ColumnSettingDataViewModel> colDatas)
        {
            try
            {
                foreach (var aColumn in DataGrid_MainDataGrid.Columns)
                {
                    foreach (ColumnSettingDataViewModel aSetting in colDatas)
                    {
                        if (aColumn.Header.ToString() == aSetting.Name)
                        {
                            aColumn.Visibility = aSetting.Check ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                }

                // SetColumnOrder(true) forces a save and, if anything changed, broadcasts
                // RestoreColumnOrder. The following non-forced save then finds the stored strings
                // already equal and writes nothing.
                DataGrid_MainDataGrid.ColumnReordered -= DataGridColumnReordered;
                SetColumnOrder(true);
                DataGrid_MainDataGrid.ColumnReordered += DataGridColumnReordered;

                SaveColumnSetting(false);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Applies both shared properties to this grid. Visibility is a comma list of 1/0 per
        /// column index; order is a comma list giving each column index's DisplayIndex.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string visibleStr = Func.GetAppCommonProperty("SpreadQuote_ColumnVisible", "").ToString();
                string orderStr = Func.GetAppCommonProperty("SpreadQuote_ColumnOrder", "").ToString();

                if (visibleStr != "")
                {
                    string[] visibles = visibleStr.Split(',');
                    List<string> tmp_visible = new List<string>(visibles);

                    // Pads a stored list shorter than the grid: each missing column is hidden and
                    // given the next display slot. For example, 5 stored entries and 7 columns add
                    // "0","0" to the visibility list and ",5,6" to the order.
                    if (tmp_visible.Count < DataGrid_MainDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= DataGrid_MainDataGrid.Columns.Count - visibles.Length; i++)
                        {
                            tmp_visible.Add("0");
                            orderStr = orderStr + "," + ((visibles.Length - 1) + i).ToString();
                        }
                    }

                    foreach (var aColumn in DataGrid_MainDataGrid.Columns)
                    {
                        // Only template and text columns are affected, matching the columns
                        // SaveColumnSetting records.
                        if (aColumn is DataGridTemplateColumn || aColumn is DataGridTextColumn)
                        {
                            int columnIndex = DataGrid_MainDataGrid.Columns.IndexOf(aColumn);
                            if (tmp_visible.Count > columnIndex)
                            {
                                aColumn.Visibility = tmp_visible[columnIndex] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }

                if (orderStr != "")
                {
                    string[] orders = orderStr.Split(',');
                    int[] tmp_order = new int[orders.Length];

                    // Inverts the stored map from column index to display index. For example,
                    // "2,0,1" gives tmp_order = [1,2,0], meaning column 1 shows first, then column
                    // 2, then column 0.
                    for (int i = 0; i < orders.Length; i++)
                    {
                        int columnIndex = int.Parse(orders[i]);
                        tmp_order[columnIndex] = i;
                    }

                    // Positions are assigned from 0 upward. Moving a column into slot d only
                    // shifts columns at slot d or later, so columns already placed keep their
                    // slots.
                    for (int displayIndex = 0; displayIndex < tmp_order.Length; displayIndex++)
                    {
                        DataGrid_MainDataGrid.Columns[tmp_order[displayIndex]].DisplayIndex = displayIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// After a user drag, saves the new order with a forced save and broadcast, then refreshes
        /// the settings window's list. The handler is detached meanwhile so those steps do not
        /// re-enter it.
        /// </summary>
        private void DataGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            DataGrid_MainDataGrid.ColumnReordered -= DataGridColumnReordered;

            SetColumnOrder(true);

            SetColumnSetting();

            DataGrid_MainDataGrid.ColumnReordered += DataGridColumnReordered;
        }

        /// <summary>
        /// 判斷設定視窗是否有被開啟，有開啟則更換參考MainWindow，沒有就重new一個視窗進去
        /// </summary>
        private void SetColumnSetting()
        {
            // Only creates or retargets the window and refreshes its contents; unlike
            // ShowSettingWindow, it does not show it.
            if (Setting_Window == null || !Setting_Window.IsLoaded)
            {
                Setting_Window = new ColumnSettingView(this);
            }
            else
            {
                Setting_Window.MainWindow = this;
            }
            Window ParentWindow = Window.GetWindow(this);
            Setting_Window.Owner = ParentWindow;  // 設定該視窗的 Owner 為 MyWindow
            Setting_Window.SetColumnSetting();
        }

        /// <summary>
        /// With doSave false this does nothing; every call in this class passes true.
        /// </summary>
        private void SetColumnOrder(bool doSave = true)
        {
            if (doSave)
            {
                SaveColumnSetting(true);
            }
        }

        /// <summary>
        /// Records visibility (1/0) and DisplayIndex for each template or text column, in column
        /// order. For example, three columns with the second hidden and the first moved last give
        /// "1,0,1" and "2,0,1". A non-forced save is done only by the first registered view.
        /// </summary>
        private void SaveColumnSetting(bool saveAnyway = false)
        {
            try
            {
                if (!saveAnyway && all_DataGridColumnsView.IndexOf(this) != 0)
                    return;

                List<int> visibleList = new List<int>();
                List<int> orderList = new List<int>();

                foreach (var aColumn in DataGrid_MainDataGrid.Columns)
                {
                    if (aColumn is DataGridTemplateColumn || aColumn is DataGridTextColumn)
                    {
                        visibleList.Add(aColumn.Visibility == Visibility.Visible ? 1 : 0);
                        orderList.Add(aColumn.DisplayIndex);
                    }
                }

                string visibleStr = string.Join(",", visibleList.ToArray());
                string orderStr = string.Join(",", orderList.ToArray());

                bool bSaveDone = false;
                //save visible
                if (Func.GetAppCommonProperty("SpreadQuote_ColumnVisible", "").ToString() != visibleStr)
                {
                    bSaveDone = true;
                    Func.SetAppCommonProperty("SpreadQuote_ColumnVisible", visibleStr);
                }
                //save order
                if (Func.GetAppCommonProperty("SpreadQuote_ColumnOrder", "").ToString() != orderStr)
                {
                    bSaveDone = true;
                    Func.SetAppCommonProperty("SpreadQuote_ColumnOrder", orderStr);
                }

                // Only a forced save that actually changed something broadcasts
                // RestoreColumnOrder, so the other views re-apply the order.
                if (bSaveDone && saveAnyway == true)
                {
                    Func.SendMessage(this, Define.MessageType.Command, null, "SpreadQuote_RestoreColumnOrder");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Re-applies only the stored display order, using the same inversion as
        /// RestoreColumnSetting. The reorder handler is detached so these moves do not trigger
        /// another save and broadcast.
        /// </summary>
        private void RestoreColumnOrder()
        {
            try
            {
                DataGrid_MainDataGrid.ColumnReordered -= DataGridColumnReordered;
                string orderStr = Func.GetAppCommonProperty("SpreadQuote_ColumnOrder", "").ToString();

                if (orderStr != "")
                {
                    string[] orders = orderStr.Split(',');
                    int[] tmp_order = new int[orders.Length];

                    for (int i = 0; i < orders.Length; i++)
                    {
                        int columnIndex = int.Parse(orders[i]);
                        tmp_order[columnIndex] = i;
                    }

                    for (int displayIndex = 0; displayIndex < tmp_order.Length; displayIndex++)
                    {
                        DataGrid_MainDataGrid.Columns[tmp_order[displayIndex]].DisplayIndex = displayIndex;
                    }
                }
                DataGrid_MainDataGrid.ColumnReordered += DataGridColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Prefixes every message with the view name before passing it to the module log.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            SpreadQuoteModule.WriteLog("[SpreadQuoteView]" + strMsg, bIsException);
        }

        #endregion
        /// <summary>
        /// When a grid row is selected, sends its SpreadSymbol on the ChangeSpreadSymbol group.
        /// Selections that are not GridDataViewModel rows, or that were cleared, send nothing.
        /// </summary>
        private void DataGrid_MainDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid_MainDataGrid.SelectedValue != null)
            {
                if (DataGrid_MainDataGrid.SelectedValue is GridDataViewModel selectedMonth)
                {
                    Func.SendMessage(this, Define.MessageType.Command, selectedMonth.SpreadSymbol, "ChangeSpreadSymbol");
                }
            }
        }
    }
}
