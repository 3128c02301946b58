/*
 * Shows position totals and Greeks for one monitored symbol in one of two layouts: ColumnGrid,
 * whose month columns and value cells are built in code, or RowDataGrid, whose column order and
 * visibility are restored from settings. On its first load the view takes a channel id and
 * subscribes to three platforms: its own channel for new-tab and account-filter messages, the
 * position service for Greek updates, and the account service for account lists. It then restores
 * both grid layouts. The Greek callback only queues payloads, and DequeuePositionTracker later
 * drains the queue and forwards entries for this view's underlying to the view model. Column order
 * is stored as ColumnIndex in UserSetting.ini, visibility in the PositionMonitor_ColumnVisible app
 * property, and bold and alignment flags as ColumnBold and ColumnAlign. The ModifyColumnSetting
 * overloads rewrite these, while the tab's symbol round-trips through GetSettingString and
 * SetSettingString as JSON with Tag, SelKey, SelName and GridType.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using PositionMonitor.Converter;
using PositionMonitor.DataModels;
using PositionMonitor.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;

namespace PositionMonitor.Views
{
    /// <summary>
    /// PositionMonitorView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionMonitorView : UserControl, IMasterWidget, IChannelObject, IAddNewTabWidget, IWidget
    {
        /// <summary>
        /// MDI 模式的視窗物件。
        /// </summary>
        private IMdiWindow mdiWindow;
        /// <summary>
        /// Platform fetched for this view's channel id in SetChannelId. OnEventPlatformMessage
        /// receives its messages and ignores any whose Guid is not this view's channel.
        /// </summary>
        private IEventPlatform eventPlatform;
        /// <summary>
        /// Position service platform. Its callback SummaryPositionGreeksUpdate only enqueues the
        /// payload and starts or resumes the worker; all filtering happens later in
        /// DequeuePositionTracker.
        /// </summary>
        private IEventPlatform eventPlatformPositionService;
        /// <summary>
        /// Account service platform. Its messages go straight to FilterAccount, the same handler
        /// OnEventPlatformMessage uses for FilterAccount messages on this view's own channel.
        /// </summary>
        private IEventPlatform eventPlatformFilterAccount;

        /// <summary>
        /// MasterWidget 的通道代碼。
        /// </summary>
        private Guid channel = Guid.Empty;
        /// <summary>
        /// Read from the DataContext right after InitializeComponent, so the XAML must supply a
        /// PositionMonitorViewModel. With anything else the as cast yields null and the constructor
        /// throws at its first member access.
        /// </summary>
        private PositionMonitorViewModel viewModel;
        /// <summary>
        /// 是否已寫過 Log
        /// </summary>
        private bool _bLog = false;
        /// <summary>
        /// Both menus are looked up in this control's resources and attached to their grids only
        /// during the first load that obtains a channel.
        /// </summary>
        private ContextMenu RowGridRightButtonMenu;
        private ContextMenu ColumnGridRightButtonMenu;
        /// <summary>
        /// Created on the first Greek update and resumed on later ones. It is given this view,
        /// whose DequeuePositionTracker empties queue_positionTracker.
        /// </summary>
        private PositionTrackerWorker worker;
        /// <summary>
        /// Static, so one flag is shared by every view instance. Once any view has received its
        /// first symbol list or restored a setting string, AddNewTab messages with IsAddNewTab set
        /// take the branch that opens every listed item as a separate tab, in every instance.
        /// </summary>
        private static bool _FirstLoaded = false;
        /// <summary>
        /// INI section and file used for the ColumnIndex order. The file path is built once from
        /// AppRootPath when the type is first used; the methods that handle ColumnBold and
        /// ColumnAlign rebuild the same path themselves.
        /// </summary>
        public static string user_setting_section = "PositionMonitor";
        public static string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// 增加FG 彩色文字顯示-彩色價差
        /// </summary>
        public static SolidColorBrush FG_Par = I4Framework.Func.GetResource("PT_FG_Par", null) as SolidColorBrush;
        /// <summary>
        /// These brushes are resolved once per type from application resources. The as cast leaves
        /// a field null when the resource found is not a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush BG_Par = I4Framework.Func.GetResource("PT_BG_Par", null) as SolidColorBrush;
        public static SolidColorBrush FG_Up = I4Framework.Func.GetResource("PT_FG_Up", null) as SolidColorBrush; //漲
        public static SolidColorBrush FG_Down = I4Framework.Func.GetResource("PT_FG_Down", null) as SolidColorBrush; //跌
        public static SolidColorBrush White = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        public static SolidColorBrush Black = new SolidColorBrush(Color.FromRgb(0, 0, 0));

        /// <summary>
        /// 監控的標的名稱
        /// </summary>
        private string _sMonitorSymbol = "";

        /// <summary>
        /// 設定值
        /// </summary>
        private string _sInitParam = "";

        /// <summary>
        /// 欄位順序
        /// </summary>
        private string _ColumnOrderIdx = "";

        /// <summary>
        /// Read once per type. SetSettingItem compares it with "Dark" to pick which question-mark
        /// icon file to load.
        /// </summary>
        public static string AppExtendedResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        /// <summary>
        /// Maps a ColumnGrid row number to every Border in that row. This includes the column-0
        /// field-name border collected in resetColGrid and each value cell added by setBindValue,
        /// so a whole row can be moved or restyled together.
        /// </summary>
        private Dictionary<int, List<Border>> m_mapColumnTag = new Dictionary<int, List<Border>>();
        /// <summary>
        /// Backing value for IsHScrollVis. It starts as Hidden, which the setter would turn into a
        /// collapsed border_hscroll.
        /// </summary>
        private Visibility _hScrollVis = Visibility.Hidden;
        /// <summary>
        /// Per-field bold flags (1 means bold) read from ColumnBold by RestoreColumnSetting.
        /// setBindValue looks up entry i - 2 for ColumnGrid row i, so entry 0 belongs to row 2.
        /// </summary>
        private List<int> colBoldSetting = new List<int>() { };
        /// <summary>
        /// Per-field alignment codes read from ColumnAlign (0 left, 1 center, 2 right), indexed
        /// like colBoldSetting. Rows past the end of this list are right-aligned in setBindValue.
        /// </summary>
        private List<int> colAlignSetting = new List<int>() { };

        /// <summary>
        /// Per instance, so each view queues every update from the position service for itself.
        /// This instance's worker drains it, and DequeuePositionTracker keeps only the entries whose
        /// SubCode matches that view's Section.
        /// </summary>
        private ConcurrentQueue<object> queue_positionTracker = new ConcurrentQueue<object>();
        /// <summary>
        /// Month list from the last resetColGrid call, copied before the Sum title is appended.
        /// clearColGrid rebuilds ColumnGrid from it.
        /// </summary>
        private List<string> m_list_month = new List<string>();
        /// <summary>
        /// Filled once by SetSettingItem and reused afterwards, so Click handlers are attached only
        /// once even though Loaded may be raised again.
        /// </summary>
        private List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// Value cells grouped under "{month}-{nType}", for example "M1-2".
        /// Border_MouseLeftButtonUp and SetRowColumnIndex walk every entry, and resetColGrid clears
        /// this map and m_dicMonthGridRow before rebuilding.
        /// </summary>
        private Dictionary<string, List<GridDataInfo>> m_dicMonthGridItem = new Dictionary<string, List<GridDataInfo>>();
        /// <summary>
        /// Parallel to m_dicMonthGridItem: for the same key it holds each cell's ColumnGrid row
        /// number, in the same order the cells were added.
        /// </summary>
        private Dictionary<string, List<int>> m_dicMonthGridRow = new Dictionary<string, List<int>>();

        /// <summary>
        /// Public check items for the two Greek display modes. Clicking either one unchecks the
        /// other in Item_Click.
        /// </summary>
        public MenuItem ItemGreekOri = new MenuItem();
        public MenuItem ItemGreeksPer = new MenuItem();

        public PositionMonitorView()
        {
            // InitializeComponent must run first because the DataContext read on the next line
            // only exists once the XAML has been applied.
            InitializeComponent();
            viewModel = this.DataContext as PositionMonitorViewModel;
            // The view reference is handed over before SetService runs.
            viewModel.view = this;
            // Starting at -1 means the first click on any ColumnGrid row always counts as a change
            // in Border_MouseLeftButtonUp.
            viewModel.ColumnGridSelectIndex = -1;
            viewModel.SetService();
        }

        #region 使用者控制項生命週期事件

        // 使用者控制項已被載入。
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the control re-enters the visual tree. The
            // empty-channel check limits channel setup, layout restore, message registration and
            // menu wiring to the first load that obtains a non-empty channel, while SetSettingItem
            // still runs on every load.
            if (this.channel == Guid.Empty)
            {
                // 通道代碼的初始化必須在控制項已被建構後進行，此呼叫才可以取得相關的物件。
                // 底下這個程式碼會藉由控制項的 Data Context 取得 Channel 通道代碼並寫入。
                this.SetChannelId(this.TryGetChannel());
                // RestoreRowColumnSetting sets DisplayIndex values before the
                // ColumnDisplayIndexChanged handler is attached. Restoring the saved order
                // therefore does not immediately write it back through SaveRowColumnSetting.
                RestoreRowColumnSetting();
                RowDataGrid.ColumnDisplayIndexChanged += RowGrid_ColumnDisplayIndexChanged;
                // RestoreColumnSetting detaches and reattaches the same handler itself, so exactly
                // one attachment remains after this call when it completes normally.
                RestoreColumnSetting();
                // Registers for the reset broadcast handled in OnFrameworkMessageEx. Dispose
                // removes this registration.
                Func.RegisterMessage(this, "PositionMonitor_ResetToGridDefault", false);

                RowGridRightButtonMenu = this.Resources["RowGridRightButtonMenu"] as ContextMenu;
                RowDataGrid.ContextMenu = RowGridRightButtonMenu;

                ColumnGridRightButtonMenu = this.Resources["ColumnGridRightButtonMenu"] as ContextMenu;
                ColumnGrid.ContextMenu = ColumnGridRightButtonMenu;
            }
            // Hands the settings menu to the MDI window on every load. While mdiWindow is still
            // null, no menu is attached on that pass.
            SetSettingItem();
        }
        #endregion

        #region IWidget 的成員

        /// <summary>
        /// 收到框架的訊息。
        /// </summary>
        /// <param name="sender">來源端的物件。</param>
        /// <param name="MsgType">訊息類型。</param>
        /// <param name="MsgData">訊息內容。</param>
        /// <param name="group">訊息群組。</param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Only the reset group is acted on; all other framework messages fall through
                // without effect.
                if ((Group as string) == "PositionMonitor_ResetToGridDefault")
                {
                    // RestoreGridDefault restores the default visibility and order. The default
                    // ColumnIndex is then also applied to RowDataGrid, whatever the current grid
                    // type.
                    RestoreGridDefault();
                    string sIdx = Func.GetAppCommonDefaultProperty("PositionMonitor_ColumnIndex", "").ToString();
                    this.SetRowColumnIndex(sIdx);
                }
            }
            catch (Exception ex)
            {
                // The line number comes from the frame where the exception was thrown. It is 0
                // when no symbol file is available, so the logged text may carry 0 there.
                int iLine = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + "  " + iLine + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region IMasterWidget 的成員
        /// <summary>
        /// 取得 MDI 模式的視窗物件。
        /// </summary>
        public IMdiWindow MdiWindow
        {
            get
            {
                return this.mdiWindow;
            }
        }
        #endregion

        /// <summary>
        /// 取得 Master/Filter 元件的通道代碼。
        /// </summary>
        /// <returns>通道代碼。</returns>
        public Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        /// 設定 Master/Filter 元件的通道代碼。
        /// </summary>
        /// <param name="channel">通道代碼。</param>
        public void SetChannelId(Guid channel)
        {
            // Each handler is unsubscribed from the platform fetched by the previous call before
            // the new platform is fetched and subscribed. A second call with the same or a new
            // channel therefore starts from the earlier platforms being released.
            this.channel = channel;

            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }

            // The platform is looked up by the Guid's string form; Guid.Empty is also looked up
            // and subscribed like any other value.
            this.eventPlatform = PositionMonitorModule.EventPlatform.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(this.OnEventPlatformMessage);

            // 訂用PositionService Event Platform，更新SummaryPosition 的 Greeks
            if (this.eventPlatformPositionService != null)
            {
                this.eventPlatformPositionService.Unsubscribe(this.SummaryPositionGreeksUpdate);
            }

            // Fetched by a fixed enum value rather than by channel, so every view instance
            // subscribes through the same key. Each view must filter updates for itself
            // afterwards.
            this.eventPlatformPositionService = PositionMonitorModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.PositionService);
            this.eventPlatformPositionService.Subscribe(this.SummaryPositionGreeksUpdate);
            //訂用AccountService Event Platform，更新帳號選取
            if (this.eventPlatformFilterAccount != null)
            {
                this.eventPlatformFilterAccount.Unsubscribe(this.FilterAccount);
            }
            this.eventPlatformFilterAccount = PositionMonitorModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformAccountService);
            // Also fetched by a fixed enum value, so account lists reach every view regardless of
            // channel.
            this.eventPlatformFilterAccount.Subscribe(this.FilterAccount);
        }

        private void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs args = obj as EventPlatformArgs;
            // Messages that are not EventPlatformArgs, or that belong to another channel, are
            // ignored.
            if (args != null && args.Guid == this.channel)
            {
                switch (args.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        {
                            // The branch below runs only when new_tab_args is non-null,
                            // IsAddNewTab is set and _FirstLoaded is true. Plain
                            // EventPlatformArgs, or any request before the first load, take the
                            // else branch, which binds this view to the first listed item.
                            AddNewTabEventPlatformArgs new_tab_args = args as AddNewTabEventPlatformArgs;
                            //多筆執行方式及，右鍵執行方式
                            if (new_tab_args != null && new_tab_args.IsAddNewTab && _FirstLoaded)//第二次
                            {
                                // This path accepts any IList of ClassTypeInfo, while the
                                // first-load path accepts only a List<ClassTypeInfo>. A payload of
                                // another shape is skipped without any log.
                                IList<ClassTypeInfo> classTypeInfos = args.Args as IList<ClassTypeInfo>;

                                if (classTypeInfos != null)
                                {
                                    for (int i = 0; i < classTypeInfos.Count; i++)
                                    {
                                        ClassTypeInfo classTypeInfo = classTypeInfos[i];
                                        // Only the first item is passed true as the third AddTab
                                        // argument; every later item is passed false.
                                        if (i == 0)
                                        {
                                            this.mdiWindow.AddTab(classTypeInfo, ((ClassificationsGroupInfo)(classTypeInfo)).Name, true);
                                        }
                                        else
                                        {
                                            this.mdiWindow.AddTab(classTypeInfo, ((ClassificationsGroupInfo)(classTypeInfo)).Name, false);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                List<ClassTypeInfo> classTypeInfos = args.Args as List<ClassTypeInfo>;

                                // First-load path: the first listed item becomes this view's
                                // symbol, and any further items are opened as extra tabs.
                                if (classTypeInfos != null)//第一次
                                {
                                    // Set before the loop runs, so any later AddNewTab request on
                                    // any instance takes the tab-opening branch above.
                                    _FirstLoaded = true;
                                    for (int i = 0; i < classTypeInfos.Count; i++)
                                    {
                                        ClassTypeInfo classTypeInfo = classTypeInfos[i];
                                        // Each item and its ExchangeInfo are cast to
                                        // ClassificationsGroupInfo here and below. An item of
                                        // another type throws InvalidCastException, which this
                                        // handler does not catch.
                                        PositionMonitorModule.WriteLog("[OnEventPlatformMessage]" + ((ClassificationsGroupInfo)classTypeInfos[i]).Name + ", " + ((ClassificationsGroupInfo)classTypeInfos[i]).Code + ", " + ((ClassificationsGroupInfo)classTypeInfos[i]).ClissifyName + ", " + ((ClassificationsGroupInfo)classTypeInfos[i].ExchangeInfo).Code, (int)Puzzle.Predefine.Domains.Services.Settings.LogLevel.Updater);
                                        if (i == 0)
                                        {
                                            // The key is the exchange code, a dot, then the symbol
                                            // code: exchange "EX" and code "ABC" give "EX.ABC".
                                            // SetNewTabParameter builds the key the same way.
                                            string keyCode = ((ClassificationsGroupInfo)classTypeInfos[i].ExchangeInfo).Code + "." + ((ClassificationsGroupInfo)classTypeInfos[i]).Code;
                                            viewModel.setSymbolCollect(keyCode, ((ClassificationsGroupInfo)classTypeInfos[i]).Code);
                                            _sMonitorSymbol = ((ClassificationsGroupInfo)classTypeInfo).Name;

                                            // This JSON is what GetSettingString later returns,
                                            // with GridType added, and what SetSettingString
                                            // parses back when the tab is restored.
                                            JObject jobject = new JObject();
                                            jobject["Tag"] = _sMonitorSymbol;
                                            jobject["SelKey"] = keyCode;
                                            jobject["SelName"] = ((ClassificationsGroupInfo)classTypeInfos[i]).Code;
                                            _sInitParam = jobject.ToString(Formatting.None);
                                            
                                            // BeginInvoke only queues the Tag update on the
                                            // control's dispatcher and returns at once. QueryPos
                                            // below can therefore run before the Tag has changed.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                this.Tag = _sMonitorSymbol;
                                            }));

                                            viewModel.QueryPos();
                                        }
                                        else
                                        {
                                            // Items after the first open as separate tabs through
                                            // the MDI window with false, leaving this view bound
                                            // to the first item.
                                            this.mdiWindow.AddTab(classTypeInfo, ((ClassificationsGroupInfo)(classTypeInfo)).Name, false);
                                        }
                                    }
                                }

                            }
                        }
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                        // Same handler that the account service subscription calls directly.
                        FilterAccount(obj);
                        break;
                }
            }
        }

        private void SummaryPositionGreeksUpdate(object obj)
        {
            // May run on whatever thread the position service publishes on. It only enqueues,
            // creating and starting the worker on the first call and resuming it on later ones.
            queue_positionTracker.Enqueue(obj);
            if (null == worker)
            {
                worker = new PositionTrackerWorker(this);
                worker.Start();
            }
            else
            {
                worker.Resume();
            }            
        }

        /// <summary>
        /// Drains entries until TryDequeue fails. An entry that fails any check below is dropped,
        /// not requeued, so updates that arrive before viewModel.IsReady is true are discarded.
        /// </summary>
        public void DequeuePositionTracker()
        {
            try
            {
                object obj;
                while (queue_positionTracker.TryDequeue(out obj))
                {
                    // 接收到的資料可以是這兩種格式 Tuple<string, string, UnderlyingSumPosGreeks> 或 Tuple<string, UnderlyingSumPosGreeks>

                    string SubCode = "";
                    // A two-item tuple leaves the account as "All". An object of neither tuple
                    // shape keeps SubCode empty and is skipped by the checks below.
                    string sAccount = "All";
                    UnderlyingSumPosGreeks underlyingSum = null;

                    // A three-item tuple is (account, SubCode, summary); a two-item tuple is
                    // (SubCode, summary).
                    Tuple<string, string, UnderlyingSumPosGreeks> TupleObjThreePara = obj as Tuple<string, string, UnderlyingSumPosGreeks>;
                    if (TupleObjThreePara != null)
                    {
                        sAccount = TupleObjThreePara.Item1;
                        SubCode = TupleObjThreePara.Item2;
                        underlyingSum = TupleObjThreePara.Item3;
                    }
                    else
                    {
                        Tuple<string, UnderlyingSumPosGreeks> TupleObjTwoPara = obj as Tuple<string, UnderlyingSumPosGreeks>;
                        if (TupleObjTwoPara != null)
                        {
                            SubCode = TupleObjTwoPara.Item1;
                            underlyingSum = TupleObjTwoPara.Item2;
                        }
                    }

                    // A three-item tuple whose account is null or empty is skipped here.
                    if (!string.IsNullOrEmpty(sAccount))
                    {
                        if (!string.IsNullOrEmpty(SubCode))
                        {
                            if (SubCode.Length > 0)
                            {
                                if (underlyingSum != null)
                                {
                                    // This trace line is written for every update until one is
                                    // actually forwarded, because _bLog is only set inside the
                                    // forwarding branch.
                                    if (!_bLog)
                                    {
                                        PositionMonitorModule.WriteLog($"symbol:{ SubCode }-{sAccount}-{ viewModel.Section }-{viewModel.IsReady}-{underlyingSum.dctSummmary.Count()}", (int)Puzzle.Predefine.Domains.Services.Settings.LogLevel.Trace);
                                    }

                                    // An update whose summary dictionary is empty is ignored.
                                    if (underlyingSum.dctSummmary.Count() != 0)
                                    {
                                        if (viewModel.IsReady)
                                        {
                                            // _mapUnderlying maps this view's Section to the
                                            // SubCode it accepts. A Section missing from the map
                                            // is logged at debug level, and the entry is dropped.
                                            if (!PositionMonitorModule._mapUnderlying.ContainsKey(viewModel.Section)) //視窗的 Section 不存在
                                            {
                                                PositionMonitorModule.WriteLog($"SummaryPositionGreeksUpdate:cant find:{viewModel.Section}", (int)Puzzle.Predefine.Domains.Services.Settings.LogLevel.Debug);
                                            }
                                            else
                                            {
                                                string subCode = PositionMonitorModule._mapUnderlying[viewModel.Section];
                                                // The incoming SubCode must equal the value mapped
                                                // from the Section, not the Section itself.
                                                if (SubCode == subCode) //通知的 SubCode = 視窗的 SubCode
                                                {
                                                    if (sAccount.Length > 0)
                                                    {
                                                        // Each key is prefixed with the SubCode: SubCode
                                                        // "ABC" and key "M1" become "ABC-M1". The source
                                                        // keys come from one dictionary, so Add meets no
                                                        // duplicate.
                                                        Dictionary<string, SumPosGreeks> dic = new Dictionary<string, SumPosGreeks>();
                                                        foreach (string key in underlyingSum.dctSummmary.Keys)
                                                        {
                                                            string new_key = string.Format("{0}-{1}", SubCode, key);
                                                            dic.Add(new_key, underlyingSum.dctSummmary[key]);
                                                        }

                                                        if (dic.Count() > 0)
                                                        {
                                                            if (!_bLog)
                                                            {
                                                                PositionMonitorModule.WriteLog($"account:{sAccount}-{list_filter_account.Count}", (int)Puzzle.Predefine.Domains.Services.Settings.LogLevel.Trace);
                                                                _bLog = true;
                                                            }
                                                            // The renamed summaries and the account go to the
                                                            // view model; this method itself changes nothing on
                                                            // screen.
                                                            viewModel.updateMonthGreeks(sAccount, dic);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Entries still queued stay there until the next
                // drain.
                int iLine = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + "  " + iLine + Environment.NewLine + ex.StackTrace });
            }
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            // Stored for AddTab calls and for handing over the settings menu. The menu only
            // reaches this window on the next SetSettingItem call.
            this.mdiWindow = mdiWindow;
        }

        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Binds this view to a single ClassTypeInfo, the same way the first-item path of
            // OnEventPlatformMessage does. A parameter of any other type is ignored.
            ClassTypeInfo classTypeInfo = parameter as ClassTypeInfo;
            if (classTypeInfo != null)
            {
                _sMonitorSymbol = ((ClassificationsGroupInfo)classTypeInfo).Name;                            
                string keyCode = ((ClassificationsGroupInfo)classTypeInfo.ExchangeInfo).Code + "." + ((ClassificationsGroupInfo)classTypeInfo).Code;

                JObject jobject = new JObject();
                jobject["Tag"] = _sMonitorSymbol;
                jobject["SelKey"] = keyCode;
                jobject["SelName"] = ((ClassificationsGroupInfo)classTypeInfo).Code;
                _sInitParam = jobject.ToString(Formatting.None);

                // The hash code tells view instances apart in the log.
                PositionMonitorModule.WriteLog($"SetNewTabParameter:[{ this.GetHashCode() }]" + keyCode, (int)Puzzle.Predefine.Domains.Services.Settings.LogLevel.Info);
                viewModel.setSymbolCollect(keyCode, ((ClassificationsGroupInfo)classTypeInfo).Code);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.Tag = _sMonitorSymbol;
                }));

                // Positions are only queried here when a channel has already been set; before the
                // first load the channel is still empty.
                if (channel != Guid.Empty)
                {
                    viewModel.QueryPos();
                }
            }
        }

        #region 設定
        public string GetSettingString()
        {
            try
            {
                // Adds the current GridType to the stored JSON, keeps the result in _sInitParam
                // and returns it. Returns "" when no symbol has been set or when the stored text
                // cannot be parsed as JSON.
                if (!string.IsNullOrEmpty(_sInitParam))
                {
                    JObject jobject = JsonConvert.DeserializeObject(this._sInitParam) as JObject;
                    jobject["GridType"] = viewModel.GridType;
                    _sInitParam = jobject.ToString(Formatting.None);
                    return _sInitParam;
                }
                return "";
            }
            catch(Exception)
            {
                return "";
            }
        }

        public void SetSettingString(string setting)
        {
            _sInitParam = setting;
            // Accepts either the JSON object or a "SelKey||SelName||Tag" string;
            // "EX.ABC||ABC||Name" becomes {"Tag":"Name","SelKey":"EX.ABC","SelName":"ABC"}. Text
            // that starts with "||", or splits into a count other than three, goes to the JSON
            // parser unchanged.
            if (_sInitParam.IndexOf("||") > 0)
            {
                string[] separator = { "||" };
                string[] values = _sInitParam.Split(separator, StringSplitOptions.None);
                if (values.Count() == 3)
                {
                    JObject jobject = new JObject();
                    jobject["Tag"] = values[2];
                    jobject["SelKey"] = values[0];
                    jobject["SelName"] = values[1];
                    _sInitParam = jobject.ToString(Formatting.None); 
                }
            }
            // Text that is not a JSON object makes this line or the next throw, and nothing in
            // this method catches it.
            JObject tempObj = JsonConvert.DeserializeObject(_sInitParam) as JObject;
            // All three keys are required. Without them the view keeps its current symbol, grid
            // and _FirstLoaded value.
            if (tempObj["Tag"] != null && tempObj["SelKey"] != null && tempObj["SelName"] != null)
            {
                _FirstLoaded = true;

                _sMonitorSymbol = tempObj["Tag"].ToString();
                this.Tag = _sMonitorSymbol;
                viewModel.setSymbolCollect(tempObj["SelKey"].ToString(), tempObj["SelName"].ToString());

                // Only a GridType of 2 switches to the row grid here; any other value leaves the
                // grid visibility as the XAML set it.
                if (Predefine.Utilities.ExtensionMethods.ToDecimal(tempObj["GridType"]) == 2)
                {
                    ColumnGrid.Visibility = Visibility.Collapsed;
                    viewModel.GridType = 2;
                    RowGrid.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region SettingItem
        private void SetSettingItem()
        {
            // Builds the menu once. It holds ChangeType, a Greeks submenu with two modes that
            // uncheck each other, and the checkable items HideNoPos, ShowMonth and ShowToday, all
            // starting checked.
            if (list_menuItem.Count == 0)
            {
                MenuItem item = null;
                #region ChangeType
                item = new MenuItem();
                list_menuItem.Add(item);
                item.Header = I4Framework.Func.GetResource("PositionMonitor.ChangeType", "ChangeType").ToString();
                item.Tag = "ChangeType";
                item.Click += Item_Click;
                // The Greeks parent gets no Click handler; only its two child items react to
                // clicks.
                item = new MenuItem();
                list_menuItem.Add(item);
                item.Header = I4Framework.Func.GetResource("PositionMonitor.Greeks", "Greeks").ToString();
                item.Tag = "Greeks";

                this.ItemGreekOri.IsCheckable = true;
                this.ItemGreekOri.IsChecked = true;
                this.ItemGreekOri.Header = I4Framework.Func.GetResource("PositionMonitor.GreeksOri", "GreeksOri").ToString();
                this.ItemGreekOri.Tag = "GreeksOri";
                this.ItemGreekOri.Click += Item_Click;
                item.Items.Add(this.ItemGreekOri);
                
                this.ItemGreeksPer.IsCheckable = true;
                this.ItemGreeksPer.IsChecked = false;

                ToolTip tip = new ToolTip();
                // The resource key comes with a fallback text, which is used when the resource
                // cannot be found.
                tip.Content = I4Framework.Func.GetResource("PositionMonitor.ToolTip", "$Greeks/市值权益").ToString();
                Style tip_style = new Style(typeof(ToolTip))
                {
                    BasedOn = this.TryFindResource("MenuItemToolTipStyle") as Style
                };
                tip.Style = tip_style;

                // The icon is looked up in the Images folder under AppDictionariesAPath. When the
                // file is missing, the Image stays empty and has no tooltip, but it is still added
                // to the header panel.
                string realPath = Prop.AppDictionariesAPath;                
                string QuestionICON_NAME = "questionicon-black.png";
                if (AppExtendedResources == "Dark")
                {
                    QuestionICON_NAME = "questionicon.png";
                }

                Image QuestionICON = new Image();
                if (File.Exists(realPath + @"Images\" + QuestionICON_NAME))
                {
                    QuestionICON.Source = new BitmapImage(new Uri(realPath + @"Images\" + QuestionICON_NAME, UriKind.Relative));
                    QuestionICON.ToolTip = tip;
                    QuestionICON.Margin = new Thickness(5, 0, 0, 0);
                    QuestionICON.Height = 15;
                    QuestionICON.Width = 15;
                }

                // The GreeksPer header is a panel holding the text and the icon rather than a
                // plain string, so the tooltip is attached to the icon only.
                ContentPresenter name = new ContentPresenter();
                name.Content = I4Framework.Func.GetResource("PositionMonitor.GreeksPer", "GreeksPer").ToString();

                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                panel.Margin = new Thickness(2);
                panel.Children.Add(name);
                panel.Children.Add(QuestionICON);

                this.ItemGreeksPer.Header = panel;
                this.ItemGreeksPer.Tag = "GreeksPer";
                this.ItemGreeksPer.Click += Item_Click;
                item.Items.Add(this.ItemGreeksPer);

                item = new MenuItem();
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.IsChecked = true;
                item.Header = I4Framework.Func.GetResource("PositionMonitor.HideNoPos", "HideNoPos").ToString();
                item.Tag = "HideNoPos";
                item.Click += Item_Click;

                item = new MenuItem();
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.IsChecked = true;
                item.Header = I4Framework.Func.GetResource("PositionMonitor.ShowMonth", "ShowMonth").ToString();
                item.Tag = "ShowMonth";
                item.Click += Item_Click;

                item = new MenuItem();
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.IsChecked = true;
                item.Header = I4Framework.Func.GetResource("PositionMonitor.ShowToday", "ShowToday").ToString();
                item.Tag = "ShowToday";
                item.Click += Item_Click;
                #endregion
            }

            // The same list is handed over on every call; when mdiWindow is null nothing is handed
            // over this time.
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SetSettingItem(list_menuItem);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of the requested type. Each child
        /// is tested before its own subtree is searched, and null means no match.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
        where childItem : DependencyObject
        {
            for (int i =0; i <VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Dispatches on the item's Tag string; items without a Tag are ignored.
            if (item != null && item.Tag != null)
            {
                string sTag = item.Tag.ToString();

                if (sTag == "ShowMonth")
                {
                    // ShowMonth and ShowToday flip the view-model flag on each click instead of
                    // reading IsChecked. chgGridData is then called to apply the new flag.
                    if (viewModel.IsShowMonth)
                        viewModel.IsShowMonth = false;
                    else
                        viewModel.IsShowMonth = true;

                    viewModel.chgGridData();
                }
                else if (sTag == "ShowToday")
                {
                    if (viewModel.IsShowToday)
                        viewModel.IsShowToday = false;
                    else
                        viewModel.IsShowToday = true;

                    viewModel.chgGridData();
                }
                else if (sTag == "HideNoPos")
                {
                    // HideNoPos copies IsChecked, which a checkable MenuItem has already toggled
                    // by the time Click is raised.
                    viewModel.IsHideNoPos = (Boolean)item.IsChecked;
                    viewModel.chgGridData();
                }
                else if (sTag == "ChangeType")
                {
                    // GridType 1 is the column grid and 2 the row grid. The target grid's saved
                    // settings are restored before it is made visible, and the data is refreshed
                    // afterwards.
                    if (viewModel.GridType == 1)
                    {
                        ColumnGrid.Visibility = Visibility.Collapsed;
                        viewModel.GridType = 2;
                        RestoreRowColumnSetting();
                        RowGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ColumnGrid.Visibility = Visibility.Visible;
                        viewModel.GridType = 1;
                        RestoreColumnSetting();
                        RowGrid.Visibility = Visibility.Collapsed;
                    }
                    viewModel.chgGridData();
                }
                else if (sTag == "GreeksOri")
                {
                    // A checkable item also toggles itself, so clicking the mode that is already
                    // checked unchecks it. Both modes can then be unchecked while GreeksClick
                    // still receives the clicked type.
                    this.ItemGreeksPer.IsChecked = false;
                    this.viewModel.GreeksClick(PositionMonitorViewModel.GreeksType.Ori);
                }
                else if (sTag == "GreeksPer")
                {
                    this.ItemGreekOri.IsChecked = false;
                    this.viewModel.GreeksClick(PositionMonitorViewModel.GreeksType.Per);
                }
            }
        }
        #endregion
        private void Meunitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                // Tag "1" opens the column settings for RowDataGrid and "2" for ColumnGrid. A Tag
                // that is not a number throws in int.Parse and is logged below.
                int tag = int.Parse(item.Tag.ToString());

                switch (tag)
                {
                    case 1:
                        {
                            // The pointer position relative to the item is converted to screen
                            // coordinates, which ShowSettingWindow uses to place the dialog.
                            var point = Mouse.GetPosition(item);
                            var cur_pos = item.PointToScreen(point);
                            ShowSettingWindow(cur_pos, RowDataGrid);
                            break;
                        }
                    case 2:
                        {
                            var point = Mouse.GetPosition(item);
                            var cur_pos = item.PointToScreen(point);
                            ShowSettingWindow(cur_pos, ColumnGrid);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                int iLine = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + "  " + iLine + Environment.NewLine + ex.StackTrace });
            }
        }

        private void RowGridScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Copies the computed horizontal scrollbar visibility of the ScrollViewer inside
            // RowDataGrid into IsHScrollVis, assigning only when the value changed.
            Visibility vis = FindVisualChild<ScrollViewer>(RowDataGrid).ComputedHorizontalScrollBarVisibility;
            if (this.IsHScrollVis != vis)
            {
                this.IsHScrollVis = vis;
            }
        }

        private void RowDataGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer rowViewName = sender as ScrollViewer;
            // Only the vScroll viewer is handled. Each wheel event moves 22 units regardless of
            // the size of Delta: an offset of 10 scrolled up becomes -12, which is clamped to 0.
            if (rowViewName == vScroll)
            {
                double vOffset = vScroll.VerticalOffset;
                if (e.Delta > 0)
                {
                    vOffset -= 22;
                    if (vOffset < 0)
                    {
                        vOffset = 0;
                    }
                    vScroll.ScrollToVerticalOffset(vOffset);
                }
                else
                {
                    vOffset += 22;
                    // Downward moves are clamped to vScroll.MaxHeight before the offset is
                    // applied.
                    if (vOffset > vScroll.MaxHeight)
                    {
                        vOffset = vScroll.MaxHeight;
                    }
                }
                vScroll.ScrollToVerticalOffset(vOffset);
            }
        }

        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            ScrollViewer sview = sender as ScrollViewer;
            // The vertical bar is hidden when the pointer leaves and set back to Auto when it
            // enters.
            sview.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            ScrollViewer sview = sender as ScrollViewer;
            sview.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border itemBorder = sender as Border;
                if (null != itemBorder)
                {
                    // The selected index becomes the Grid row of the clicked border. Only when it
                    // changes is every cell's GridDataInfo told the new index.
                    int oldIndex = viewModel.ColumnGridSelectIndex;
                    viewModel.ColumnGridSelectIndex = Grid.GetRow(itemBorder);

                    if (oldIndex != viewModel.ColumnGridSelectIndex)
                    {
                        foreach (var list in m_dicMonthGridItem.Values)
                        {
                            foreach (var info in list)
                            {
                                info.SetColumnGridSelectIndex(viewModel.ColumnGridSelectIndex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public Visibility IsHScrollVis
        {
            get
            {
                return _hScrollVis;
            }
            set
            {
                this._hScrollVis = value;
                // Any value other than Visible, including Hidden, collapses border_hscroll.
                if (_hScrollVis == Visibility.Visible)
                {
                    border_hscroll.Visibility = _hScrollVis;
                }
                else
                {
                    border_hscroll.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void Dispose()
        {
            //釋放訊息
            Func.UnRegisterMessage(this, "PositionMonitor_ResetToGridDefault");
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }

            if (this.eventPlatformPositionService != null)
            {
                this.eventPlatformPositionService.Unsubscribe(this.SummaryPositionGreeksUpdate);
            }

            if (eventPlatformFilterAccount != null)
            {
                eventPlatformFilterAccount.Unsubscribe(FilterAccount);
            }
            viewModel.Dispose();
        }

        public void resetColGrid(List<string> arList)
        {
            // Rebuilds ColumnGrid's month columns from arList. Column 0 keeps the field-name
            // borders and is never removed; position columns, an optional separator and day
            // columns are then added with their value cells. Both cell maps are cleared because
            // setBindValue refills them.
            m_dicMonthGridItem.Clear();
            m_dicMonthGridRow.Clear();

            if (ColumnGrid.ColumnDefinitions.Count > 1)
            {
                // Every child of ColumnGrid is expected to be a Border, since Cast<Border> throws
                // otherwise. The map is cleared only in this branch; in the else branch column-0
                // borders are appended to whatever lists the map already holds.
                m_mapColumnTag.Clear();
                var columnList = ColumnGrid.Children.Cast<Border>().ToList();
                foreach (var column in columnList)
                {
                    if (Grid.GetColumn(column) != 0)
                    {
                        ColumnGrid.Children.Remove(column);
                    }
                    else
                    {
                        var index = Grid.GetRow(column);
                        if (!m_mapColumnTag.ContainsKey(index))
                        {
                            var list = new List<Border>();
                            m_mapColumnTag.Add(index, list);
                        }
                        m_mapColumnTag[index].Add(column);
                    }
                }

                // RemoveRange keeps ColumnDefinitions[0], the field-name column, and drops every
                // month, separator and day column.
                ColumnGrid.ColumnDefinitions.RemoveRange(1, ColumnGrid.ColumnDefinitions.Count - 1);
            }
            else
            {
                var list = ColumnGrid.Children.Cast<Border>().ToList();
                foreach (var column in list)
                {
                    if (Grid.GetColumn(column) == 0)
                    {
                        var index = Grid.GetRow(column);
                        if (!m_mapColumnTag.ContainsKey(index))
                        {
                            var list_border = new List<Border>();
                            m_mapColumnTag.Add(index, list_border);
                        }
                        m_mapColumnTag[index].Add(column);
                    }
                }
            }
            // Row 0 holds the spanning "Position" and "Day" headers and row 1 the per-month
            // headers. Row 0 is 22 high when months are shown and 0 otherwise.
            var firstRow = ColumnGrid.RowDefinitions.First();
            // m_list_month is copied before the Sum title is appended below. arList itself is the
            // caller's list, so it grows by that title.
            m_list_month = arList.ToList();
            var title_sum = I4Framework.Func.GetResource("PositionTracker.TGrid00", "Sum").ToString();
            int offset = 0;
            // With months shown, each month plus Sum gets a position column at mIndex + 1. The
            // header drops a month's first two characters, so "ABCDEF" shows as "CDEF"; Substring
            // throws for values shorter than two characters.
            if (viewModel.IsShowMonth)
            {
                firstRow.Height = new GridLength(22);
                arList.Add(title_sum);
                foreach (var month in arList)
                {
                    // IndexOf returns the first match, so month values are expected to be unique;
                    // duplicates would share one column index.
                    int mIndex = arList.IndexOf(month);
                    Border border = new Border();
                    border.Background = this.Resources["GridHeaderBG"] as SolidColorBrush;
                    border.Tag = month;
                    TextBlock text = new TextBlock();
                    text.Style = this.Resources["ColumnSpanHeaderTextStyle"] as Style;
                    text.Text = (month == title_sum) ? month : month.Substring(2);
                    text.Tag = month;
                    border.Child = text;
                    Grid.SetColumn(border, mIndex + 1);
                    Grid.SetRow(border, 1);

                    var dynamicDefinition = new ColumnDefinition();
                    string mapKey = "";
                    if (month == title_sum)
                    {
                        mapKey = $"Position-Total";
                    }
                    else
                    {
                        mapKey = $"Position-{month}";
                    }
                    PositionSummary summary = viewModel.getColumnSummary(mapKey);
                    // Width is star-sized when HideNoPos is off, and always for Sum. Otherwise it
                    // is 0 when there is no summary for the key, or bound through
                    // IsEnableConverter to TotalQty, TodayFillQty and QtyDelta so it follows those
                    // values.
                    if (!viewModel.IsHideNoPos || month == title_sum)
                    {
                        dynamicDefinition.Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        if (summary == null)
                        {
                            dynamicDefinition.Width = new GridLength(0);
                        }
                        else
                        {
                            MultiBinding binding = new MultiBinding();
                            binding.Converter = new IsEnableConverter();
                            Binding totalQtyBinding = new Binding();
                            totalQtyBinding.Path = new PropertyPath("TotalQty");
                            totalQtyBinding.Source = summary;
                            totalQtyBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Bindings.Add(totalQtyBinding);

                            Binding todayFillQtyBinding = new Binding();
                            todayFillQtyBinding.Path = new PropertyPath("TodayFillQty");
                            todayFillQtyBinding.Source = summary;
                            todayFillQtyBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Bindings.Add(todayFillQtyBinding);

                            Binding qtyDeltaBinding = new Binding();
                            qtyDeltaBinding.Path = new PropertyPath("QtyDelta");
                            qtyDeltaBinding.Source = summary;
                            qtyDeltaBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Bindings.Add(qtyDeltaBinding);

                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            BindingOperations.SetBinding(dynamicDefinition, ColumnDefinition.WidthProperty, binding);
                        }
                    }

                    ColumnGrid.ColumnDefinitions.Add(dynamicDefinition);
                    ColumnGrid.Children.Add(border);

                    // Cells of the first month get nType 1 and later months 2; nType becomes part
                    // of the cell group key in setBindValue.
                    if (mIndex == 0)
                    {
                        setBindValue(month, mapKey, mIndex, 1);
                    }
                    else
                    {
                        setBindValue(month, mapKey, mIndex, 2);
                    }                    
                }
                // offset counts the position columns including Sum, so three months give 4.
                offset = arList.Count;

                var title_pos = I4Framework.Func.GetResource("PositionMonitor.TotalPos", "Position").ToString();
                //https://stackoverflow.com/questions/49274826/wpf-border-not-showing-on-specific-row-column-change-datagrid-view-with-grid
                Border hborder = new Border();
                // The "Position" header sits in row 0, the default row, and spans columns 1
                // through offset.
                hborder.Background = this.Resources["GridHeaderBG"] as SolidColorBrush;
                hborder.Tag = title_pos;
                TextBlock htext = new TextBlock();
                htext.Style = this.Resources["ColumnSpanHeaderTextStyle"] as Style;
                htext.Text = title_pos;
                htext.Tag = title_pos;
                hborder.Child = htext;
                Grid.SetColumn(hborder, 1);
                Grid.SetColumnSpan(hborder, offset);
                ColumnGrid.Children.Add(hborder);

                // When day columns are also shown, a 5-unit separator column is added and offset
                // grows by one. With three months the separator is column 5 and offset becomes 5,
                // matching the ColumnDefinition just added.
                if (viewModel.IsShowToday)
                {
                    Border hborder2 = new Border();
                    hborder2.Tag = "SpreadLine";
                    Rectangle r = new Rectangle();
                    r.StrokeThickness = 5;
                    r.Stroke = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
                    r.Width = 5;
                    r.HorizontalAlignment = HorizontalAlignment.Right;
                    hborder2.Child = r;
                    var dynamicDefinition = new ColumnDefinition();
                    dynamicDefinition.Width = new GridLength(5);
                    ColumnGrid.ColumnDefinitions.Add(dynamicDefinition);
                    offset++;//交易日也要加一個欄
                    Grid.SetColumn(hborder2, offset);
                    Grid.SetRowSpan(hborder2, 100);
                    ColumnGrid.Children.Add(hborder2);
                }
                
            }
            else
            {
                // With months hidden, row 0 collapses and offset stays 0, so the loop below starts
                // at column 1.
                firstRow.Height = new GridLength(0);
            }

            // Second pass: it adds the day columns, or the total columns when months are hidden.
            // count only advances for items that are not skipped by continue.
            int count = 0;
            foreach (var month in arList)
            {
                int mIndex = arList.IndexOf(month);
                // dayIndex + 1 is the grid column. With three months, Sum and the separator
                // (offset 5), the first day column is column 6, the index of the next
                // ColumnDefinition.
                int dayIndex = mIndex + offset;
                Border border = new Border();
                border.Background = this.Resources["GridHeaderBG"] as SolidColorBrush;
                border.Tag = month;

                TextBlock text = new TextBlock();
                text.Style = this.Resources["ColumnSpanHeaderTextStyle"] as Style;

                //dynamic column definition
                var dynamicDefinition = new ColumnDefinition();
                string mapKey = "";
                // With months shown, every day column is skipped when ShowToday is off. Otherwise
                // the keys are "Day-{month}" and "Day-Total", and width follows the same HideNoPos
                // rule as the position columns.
                if (viewModel.IsShowMonth)
                {
                    if (!viewModel.IsShowToday)
                    {
                        continue;
                    }
                    text.Text = month == title_sum ? month : month.Substring(2);
                    if (month == title_sum)
                    {
                        mapKey = $"Day-Total";
                    }
                    else
                    {
                        mapKey = $"Day-{month}";
                    }

                    PositionSummary summary = viewModel.getColumnSummary(mapKey);
                    if (!viewModel.IsHideNoPos || month == title_sum)
                    {
                        dynamicDefinition.Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        if (summary == null)
                        {
                            dynamicDefinition.Width = new GridLength(0);
                        }
                        else
                        {
                            MultiBinding binding = new MultiBinding();
                            binding.Converter = new IsEnableConverter();
                            Binding totalQtyBinding = new Binding();
                            totalQtyBinding.Path = new PropertyPath("TotalQty");
                            totalQtyBinding.Source = summary;
                            totalQtyBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Bindings.Add(totalQtyBinding);

                            Binding todayFillQtyBinding = new Binding();
                            todayFillQtyBinding.Path = new PropertyPath("TodayFillQty");
                            todayFillQtyBinding.Source = summary;
                            todayFillQtyBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Bindings.Add(todayFillQtyBinding);

                            Binding qtyDeltaBinding = new Binding();
                            qtyDeltaBinding.Path = new PropertyPath("QtyDelta");
                            qtyDeltaBinding.Source = summary;
                            qtyDeltaBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Bindings.Add(qtyDeltaBinding);

                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            BindingOperations.SetBinding(dynamicDefinition, ColumnDefinition.WidthProperty, binding);
                        }
                    }
                }
                else
                {
                    // With months hidden, arList items are used as titles, all star-sized. The
                    // first maps to Position-Total; later ones map to Day-Total, or are skipped
                    // when ShowToday is off.
                    dynamicDefinition.Width = new GridLength(1, GridUnitType.Star);
                    text.Text = month;
                    if (count == 0)
                    {
                        mapKey = $"Position-Total";
                    }
                    else
                    {
                        if (!viewModel.IsShowToday)
                        {
                            continue;
                        }
                        mapKey = $"Day-Total";
                    }
                }
                text.Tag = month;
                border.Child = text;

                Grid.SetColumn(border, dayIndex + 1);
                Grid.SetRow(border, 1);
                ColumnGrid.ColumnDefinitions.Add(dynamicDefinition);
                ColumnGrid.Children.Add(border);

                //bind value
                if (count != arList.Count - 1)
                {                    
                    // nType 3 goes to the item whose count reaches arList.Count - 1, such as Sum
                    // at count 3 with three months; every other day cell gets 2.
                    setBindValue(month, mapKey, dayIndex, 2);
                }
                else
                {
                    setBindValue(month, mapKey, dayIndex, 3);
                }
                count++;
            }

            // The "Day" header starts at column 1 + offset and spans offset columns, so with three
            // months it is column 6 spanning 5.
            if (viewModel.IsShowMonth && viewModel.IsShowToday)
            {
                var title_day = I4Framework.Func.GetResource("PositionMonitor.TodayPos", "Day").ToString();
                Border hborder = new Border();
                hborder.Background = this.Resources["GridHeaderBG"] as SolidColorBrush;
                hborder.Tag = title_day;
                TextBlock htext = new TextBlock();
                htext.Style = this.Resources["ColumnSpanHeaderTextStyle"] as Style;
                htext.Text = title_day;
                htext.Tag = title_day;
                hborder.Child = htext;
                Grid.SetColumn(hborder, 1 + offset);
                Grid.SetColumnSpan(hborder, offset);
                ColumnGrid.Children.Add(hborder);
            }
        }

        public void clearColGrid()
        {
            // Works on a copy, so clearing m_list_month does not empty the list being rebuilt
            // from; resetColGrid stores a fresh copy again.
            var arList = m_list_month.ToList();
            m_list_month.Clear();
            resetColGrid(arList);
        }

        private void setBindValue(string month, string mapKey, int index, int nType = 2)
        {
            // Adds one value cell per ColumnGrid field row for the grid column at index + 1, bound
            // to the PositionSummary for mapKey. Each cell is registered in the month maps and in
            // m_mapColumnTag.
            PositionSummary summary = viewModel.getColumnSummary(mapKey);

            var rowCount = ColumnGrid.RowDefinitions.Count;
            var colIndexs = new List<string>();
            // The INI file is read again on every call, so each column is built with the order
            // saved at that moment.
            string colIndex = TCoreAPI.Util.ReadString(user_setting_section, "ColumnIndex", "", user_setting_file, "utf-8", 1024);
            if (colIndex != "")
            {
                colIndexs = colIndex.Split(',').ToList();
            }
            // Rows 0 and 1 are header rows, so value cells start at row 2.
            for (int i = 2; i < rowCount; i++)
            {
                Border border = new Border();
                border.Style = this.Resources["Border_Value"] as Style;
                border.Tag = month;
                TextBlock text = new TextBlock();
                text.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                text.FontSize = 13;
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Margin = new Thickness(5, 0, 5, 0);
                text.Tag = month;
                // columnIndex = row - 2 indexes colBoldSetting and colAlignSetting. Rows past
                // either list stay at normal weight and right alignment.
                int columnIndex = i - 2;
                if (columnIndex < colBoldSetting.Count)
                {
                    if (colBoldSetting[columnIndex] == 1)
                    {
                        text.FontWeight = FontWeights.Bold;
                    }
                }

                Binding myBinding = new Binding();
                var column = i;
                // Row i binds property number colIndexs[i] - 1, or i - 1 when the saved order is
                // shorter. With no saved order, row 2 shows QtyDelta; with "0,1,3,..." row 2 shows
                // QtyDelta2.
                if (colIndexs.Count > i)
                {
                    column = int.Parse(colIndexs[i]);
                }
                column -= 1;
                // Greek values use GreeksToStringConverter, while QtyTimeValue and
                // EstCommissionString use NumToStringConverter; the rest bind unconverted. A
                // number outside 1 to 35 leaves the binding Path unset.
                switch (column)
                {
                    case 1:
                        myBinding.Path = new PropertyPath("QtyDelta");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 2:
                        myBinding.Path = new PropertyPath("QtyDelta2");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 3:
                        myBinding.Path = new PropertyPath("QtyGamma2");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 4:
                        myBinding.Path = new PropertyPath("QtyGamma");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 5:
                        myBinding.Path = new PropertyPath("QtyTheta");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 6:
                        myBinding.Path = new PropertyPath("QtyVega");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 7:
                        myBinding.Path = new PropertyPath("QtyRho");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 8:
                        myBinding.Path = new PropertyPath("QtyCharm");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 9:
                        myBinding.Path = new PropertyPath("QtyVanna");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                        
                    case 10:
                        myBinding.Path = new PropertyPath("PctVanna");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;                        
                    case 11:
                        myBinding.Path = new PropertyPath("QtyVomma");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 12:
                        myBinding.Path = new PropertyPath("QtySpeed");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 13:
                        myBinding.Path = new PropertyPath("QtyZomma");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;

                    case 14:
                        myBinding.Path = new PropertyPath("CallOI");
                        break;
                    case 15:
                        myBinding.Path = new PropertyPath("PutOI");
                        break;
                    case 16:
                        myBinding.Path = new PropertyPath("NetOI");
                        break;
                    case 17:
                        myBinding.Path = new PropertyPath("TodayNetQty");
                        break;
                    case 18:
                        myBinding.Path = new PropertyPath("TodayFillQty");
                        break;
                    case 19:
                        myBinding.Path = new PropertyPath("QtyTimeValue");
                        myBinding.Converter = new NumToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 20:
                        myBinding.Path = new PropertyPath("PNL");
                        break;
                    case 21:
                        myBinding.Path = new PropertyPath("TheoPNL");
                        break;
                    case 22:
                        myBinding.Path = new PropertyPath("RightQty");
                        break;
                    case 23:
                        myBinding.Path = new PropertyPath("YdOrgNetQty");
                        break;
                    case 24:
                        myBinding.Path = new PropertyPath("TotalQty");
                        break;
                    case 25:
                        myBinding.Path = new PropertyPath("OpenQtyString");
                        break;
                    case 26:
                        myBinding.Path = new PropertyPath("PosFillRatio");
                        break;
                    case 27:
                        myBinding.Path = new PropertyPath("OrderNumbers");
                        break;
                    case 28:
                        myBinding.Path = new PropertyPath("DealNumbers");
                        break;
                    case 29:
                        myBinding.Path = new PropertyPath("DeleteNumbers");
                        break;
                    case 30:
                        myBinding.Path = new PropertyPath("CallPosString");
                        break;
                    case 31:
                        myBinding.Path = new PropertyPath("PutPosString");
                        break;
                    case 32:
                        myBinding.Path = new PropertyPath("TotalPosString");
                        break;
                    case 33:
                        myBinding.Path = new PropertyPath("EstCommissionString");
                        myBinding.Converter = new NumToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 34:
                        myBinding.Path = new PropertyPath("UnderlyPctDelta");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                    case 35:
                        myBinding.Path = new PropertyPath("SqrtVega");
                        myBinding.Converter = new GreeksToStringConverter();
                        myBinding.ConverterParameter = "1";
                        break;
                }                
                // The same summary object is the binding source and the text's DataContext, so
                // PropertyChanged on it updates the cell.
                myBinding.Source = summary;
                myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                text.SetBinding(TextBlock.TextProperty, myBinding);
                text.DataContext = summary;
                Viewbox viewbox = new Viewbox();
                // DownOnly lets the Viewbox shrink long text to fit the cell but never enlarge it.
                viewbox.StretchDirection = StretchDirection.DownOnly;
                if (columnIndex < colAlignSetting.Count)
                {
                    // Codes 0, 1 and 2 map to left, center and right. Any other stored code leaves
                    // the Viewbox at its default alignment.
                    if (colAlignSetting[columnIndex] == 0)
                    {
                        viewbox.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                    else if (colAlignSetting[columnIndex] == 1)
                    {
                        viewbox.HorizontalAlignment = HorizontalAlignment.Center;
                    }
                    else if (colAlignSetting[columnIndex] == 2)
                    {
                        viewbox.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                }
                else
                {
                    viewbox.HorizontalAlignment = HorizontalAlignment.Right;
                }
                
                viewbox.Child = text;
                border.Child = viewbox;

                GridDataInfo info = null;
                // Looks for the RowDataGrid column, searching from index 1, that is shown at
                // display position i - 1. Its index is passed to GridDataInfo, and i is passed
                // instead when none matches.
                for (int j = 1; j < RowDataGrid.Columns.Count; j++)
                {
                    if (RowDataGrid.Columns[j].DisplayIndex + 1 == i)
                    {
                        info = new GridDataInfo(i, nType, j);
                        break;
                    }
                }
                if (info == null)
                {
                    info = new GridDataInfo(i, nType, i);
                }

                // The group key joins month and nType, so "M1" with nType 2 gives "M1-2".
                var group_key = $"{month}-{nType}";
                if (!m_dicMonthGridItem.ContainsKey(group_key))
                {
                    var list = new List<GridDataInfo>();
                    m_dicMonthGridItem.Add(group_key, list);

                    var nlist = new List<int>();
                    m_dicMonthGridRow.Add(group_key, nlist);
                }
                m_dicMonthGridItem[group_key].Add(info);
                m_dicMonthGridRow[group_key].Add(i);

                // The border's DataContext is the GridDataInfo, while the TextBlock inside keeps
                // the summary as its DataContext.
                border.DataContext = info;
                if (!m_mapColumnTag.ContainsKey(i))
                {
                    var list = new List<Border>();
                    m_mapColumnTag.Add(i, list);
                }
                // Registered under row i so that ModifyColumnSetting and RestoreGridDefault can
                // move or restyle it together with its row.
                m_mapColumnTag[i].Add(border);

                Grid.SetColumn(border, index + 1);
                Grid.SetRow(border, i);
                ColumnGrid.Children.Add(border);
            }
        }
        
        private void FilterAccount(object obj)
        {
            // Only a List<string> payload is used. A copy is kept in list_filter_account before
            // the view model is asked to refilter.
            EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
            if (eventPlatformArgs != null)
            {
                List<string> filter_account = eventPlatformArgs.Args as List<string>;
                if (filter_account != null)
                {
                    list_filter_account = filter_account.ToList();
                    DoFilterAccount();
                }
            }
        }

        private void DoFilterAccount()
        {
            viewModel.DoFilterAccount();
        }

        /// <summary>
        /// Replaced on every account message rather than modified in place; DequeuePositionTracker
        /// logs its count.
        /// </summary>
        public List<string> list_filter_account = new List<string>();

        #region GridSetting
        private void SaveRowColumnSetting()
        {
            try
            {
                // The visibility list starts with an extra 1, followed by one flag per column in
                // Columns order.
                List<int> boldList = new List<int>() { 1 };

                // Slot 0 is 0, and slot DisplayIndex + 1 holds the column's 1-based position in
                // Columns. With three columns where Columns[1] is shown third and Columns[2]
                // second, the result is "0,1,3,2".
                int[] DisplayIndex = new int[RowDataGrid.Columns.Count + 1];
                DisplayIndex[0] = 0;
                int index = 1;
                foreach (var col in RowDataGrid.Columns)
                {
                    DataGridTextColumn column1 = col as DataGridTextColumn;
                    if(column1 != null)
                    {
                        boldList.Add((column1.Visibility == Visibility.Visible) ? 1 : 0);
                        DisplayIndex[column1.DisplayIndex + 1] = index;
                    }
                    else
                    {
                        DataGridTemplateColumn column2 = col as DataGridTemplateColumn;
                        if(column2 != null)
                        {
                            boldList.Add((column2.Visibility == Visibility.Visible) ? 1 : 0);
                            DisplayIndex[column2.DisplayIndex + 1] = index;
                        }
                    }
                    // A column that is neither a text nor a template column still advances index,
                    // but it adds no visibility flag and fills no slot.
                    index++;
                }

                // Visibility goes to an app common property that SaveColumnSetting also writes.
                // The order goes to ColumnIndex in UserSetting.ini.
                I4Framework.Func.SetAppCommonProperty("PositionMonitor_ColumnVisible", string.Join(",", boldList.ToArray()), false, null);
                TCoreAPI.Util.WriteString(user_setting_section, "ColumnIndex", string.Join(",", DisplayIndex.ToArray()), user_setting_file, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void RestoreRowColumnSetting()
        {
            try
            {
                // Applies saved visibility, bold and alignment, then the order, to RowDataGrid.
                // Only text columns are styled; template columns keep their settings.
                string isShowColumn = Func.GetAppCommonProperty("PositionMonitor_ColumnVisible", "").ToString();
                string ColumnOrder = TCoreAPI.Util.ReadString(user_setting_section, "ColumnIndex", "", user_setting_file, "utf-8", 1024);

                string settingPath = Prop.AppRootPath + "UserSetting.ini";
                string colBold = TCoreAPI.Util.ReadValue("PositionMonitor", "ColumnBold", settingPath, "");
                List<int> colBoldList = new List<int>() { };
                if (colBold != "")
                {
                    // The bold list gets a leading 0, so Columns[0] stays normal weight and saved
                    // entry k applies to Columns[k + 1].
                    colBoldList.Add(0);
                    foreach (string item in colBold.Split(','))
                    {
                        if (item == "1")
                        {
                            colBoldList.Add(1);
                        }
                        else
                        {
                            colBoldList.Add(0);
                        }
                    }
                }

                var colAlign = TCoreAPI.Util.ReadValue("PositionMonitor", "ColumnAlign", settingPath, "");
                List<int> colAlignList = new List<int>() { };
                if (colAlign != "")
                {
                    // The alignment list gets a leading 2 for the same reason, so Columns[0] stays
                    // right-aligned.
                    colAlignList.Add(2);
                    foreach (var item in colAlign.Split(','))
                    {
                        int align = 2;//0:Left, 1:Center, 2:Right
                        // int.TryParse resets align to 0 when parsing fails, so an unreadable
                        // entry becomes left alignment, not the 2 it started with.
                        int.TryParse(item, out align);
                        colAlignList.Add(align);
                    }
                }

                List<string> showList = new List<string>();
                if (isShowColumn != "")
                {
                    string[] list = isShowColumn.Split(',');
                    foreach (var li in list)
                    {
                        showList.Add(li);
                    }
                    // Drops the leading 1 written by SaveRowColumnSetting, so entry k matches
                    // Columns[k]. Missing trailing entries are padded with "0", and columns past
                    // the padded list keep their XAML visibility.
                    showList.RemoveAt(0);
                    if (showList.Count < RowDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= RowDataGrid.Columns.Count - list.Length; i++)
                        {
                            showList.Add("0");
                        }
                    }
                }

                if (colAlignList.Count > 0 || colBoldList.Count > 0 || showList.Count > 0)
                {
                    foreach (DataGridColumn col in RowDataGrid.Columns)
                    {
                        DataGridTextColumn rowColumn = col as DataGridTextColumn;
                        if (rowColumn != null)
                        {
                            int index = RowDataGrid.Columns.IndexOf(rowColumn);
                            if (showList.Count > index)
                            {
                                if (showList[index] == "0")
                                {
                                    rowColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    rowColumn.Visibility = Visibility.Visible;
                                }
                            }
                            if (colBoldList.Count > index)
                            {
                                if (colBoldList[index] == 1)
                                {
                                    rowColumn.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    rowColumn.FontWeight = FontWeights.Normal;
                                }
                            }
                            string aligned = "RightAlignedCellStyle";
                            if (colAlignList.Count > index)
                            {
                                if (colAlignList[index] == 0)
                                {
                                    aligned = "LeftAlignedCellStyle";
                                }
                                else if (colAlignList[index] == 1)
                                {
                                    aligned = "CenterAlignedCellStyle";
                                }
                            }
                            // Once any of the three lists is non-empty, every text column gets a
                            // cell style, defaulting to RightAlignedCellStyle.
                            rowColumn.CellStyle = Func.GetResource(aligned, null) as Style;
                        }

                    }
                }

                // The order is applied even when no other setting exists; an empty order puts
                // every column back at its Columns index.
                SetRowColumnIndex(ColumnOrder);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void RowGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Any drag of a column header saves the whole layout at once. DisplayIndex changes
            // made in code, as in SetRowColumnIndex, also raise this event while the handler is
            // attached.
            SaveRowColumnSetting();
        }
        /// <summary>
        /// 要在設定Dialog 按下確定時呼叫,欄位欄顯示設定 for Row DataGrid
        /// </summary>
        /// <param name="datagrid">RowGrid</param>
        /// <param name="indexParam">欄位順序</param>
        public void ModifyColumnSetting(DataGrid datagrid, string indexParam = "")
        {
            try
            {
                // indexParam holds the order without the two fixed leading slots, so "3,2,4"
                // becomes "0,1,3,2,4". It is applied and written only when it differs from the
                // saved value.
                if (indexParam != "")
                {
                    string currentIndex = TCoreAPI.Util.ReadString(user_setting_section, "ColumnIndex", "", user_setting_file, "utf-8", 1024);
                    string newIndex = string.Format("0,1,{0}", indexParam);
                    if (currentIndex != newIndex)
                    {
                        SetRowColumnIndex(newIndex);
                        TCoreAPI.Util.WriteString(user_setting_section, "ColumnIndex", newIndex, user_setting_file, "utf-8");
                    }
                }

                // Visibility is matched by header text against the Name of each entry in
                // ColumnSettingWindow.colDatas. Columns with no matching name keep their current
                // visibility.
                foreach (DataGridColumn col in datagrid.Columns)
                {
                    DataGridTextColumn textColumn = col as DataGridTextColumn;
                    if (textColumn != null && textColumn.Header != null)
                    {
                        foreach (ColumnData column in ColumnSettingWindow.colDatas)
                        {
                            if (textColumn.Header.ToString() == column.Name)
                            {
                                textColumn.Visibility = column.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn templateColumn = col as DataGridTemplateColumn;
                        if (templateColumn != null && templateColumn.Header != null)
                        {
                            foreach (ColumnData column in ColumnSettingWindow.colDatas)
                            {
                                if (templateColumn.Header.ToString() == column.Name)
                                {
                                    templateColumn.Visibility = column.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The layout is persisted only when the grid passed in is RowDataGrid.
                if (datagrid == RowDataGrid)
                {
                    SaveRowColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 要在設定Dialog按下Tag及AnsiBold事件時呼叫,欄位欄文字顯示設定 for Row DataGrid
        /// </summary>
        /// <param name="dataGrid">RowGrid</param>
        /// <param name="data">欄位資訊</param>
        /// <param name="type">1:Bold 2:Alignment </param>
        public void ModifyColumnSetting(DataGrid datagrid, ColumnData data, int type)
        {
            // Applies one entry's bold (type 1) or alignment (type 2) to the first text column
            // whose header equals data.Name. It then writes the whole bold or alignment list from
            // colDatas, which both Restore methods read back.
            if (datagrid != RowDataGrid)
            {
                return;
            }
            try
            {
                string name = "";
                foreach (DataGridColumn col in datagrid.Columns)
                {
                    DataGridTextColumn textColumn = col as DataGridTextColumn;
                    if (textColumn != null && textColumn.Header != null)
                    {
                        name = textColumn.Header.ToString();
                        if (name == data.Name)
                        {
                            if (type == 1)
                            {
                                if (data.Bold)
                                {
                                    textColumn.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    textColumn.FontWeight = FontWeights.Normal;
                                }
                            }
                            else if (type == 2)
                            {
                                string aligned = "RightAlignedCellStyle";
                                if (data.Alignment == 0)
                                {
                                    aligned = "LeftAlignedCellStyle";
                                }
                                else if (data.Alignment == 1)
                                {
                                    aligned = "CenterAlignedCellStyle";
                                }
                                // The alignment style goes to Columns[data.DisplayIndex], and only
                                // when that index exists in Columns.
                                if (RowDataGrid.Columns.Count > data.DisplayIndex)
                                {
                                    RowDataGrid.Columns[data.DisplayIndex].CellStyle = Func.GetResource(aligned, null) as Style;
                                }
                            }
                            break;
                        }
                    }
                }

                var list = new List<int>();
                foreach (var colData in ColumnSettingWindow.colDatas)
                {
                    if (type == 1)
                    {
                        if (colData.Bold)
                        {
                            list.Add(1);
                        }
                        else
                        {
                            list.Add(0);
                        }
                    }
                    else if (type == 2)
                    {
                        list.Add(colData.Alignment);
                    }
                }

                // A type other than 1 or 2 builds an empty list and writes nothing.
                string settingPath = Prop.AppRootPath + "UserSetting.ini";
                if (type == 1)
                {
                    TCoreAPI.Util.WriteString("PositionMonitor", "ColumnBold", string.Join(",", list.ToArray()), settingPath, "utf-8");
                }
                else if (type == 2)
                {
                    TCoreAPI.Util.WriteString("PositionMonitor", "ColumnAlign", string.Join(",", list.ToArray()), settingPath, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 設定欄位順序
        /// </summary>
        /// <param name="ColumnOrder"></param>
        private void SetRowColumnIndex(string ColumnOrder)
        {
            try
            {
                // Parses "0,a,b,...": slot 0 is skipped, and each entry minus 1 is the Columns
                // index for that display position. "0,1,3,2" gives [0,2,1], so Columns[2] moves to
                // position 1 and Columns[1] to position 2.
                if (ColumnOrder != "")
                {
                    string[] col_order = ColumnOrder.Split(',');
                    int[] DisplayIndex = new int[col_order.Length - 1];
                    for (int i = 1; i < col_order.Length; i++)
                    {
                        DisplayIndex[i - 1] = int.Parse(col_order[i]) - 1;
                    }
                    // Display position 0 is never reassigned. A non-number or an out-of-range
                    // position throws and is logged below, leaving the order partly applied.
                    for (int i = 1; i < DisplayIndex.Length; i++)
                    {
                        if (RowDataGrid.Columns.Count > DisplayIndex[i])
                        {
                            RowDataGrid.Columns[DisplayIndex[i]].DisplayIndex = i;
                        }
                    }
                    if (DisplayIndex.Length < RowDataGrid.Columns.Count)
                    {
                        // Columns past the saved list are set to their own index: with three saved
                        // positions and five columns, Columns[3] goes to 3 and Columns[4] to 4.
                        for (int i = 1; i <= RowDataGrid.Columns.Count - DisplayIndex.Length; i++)
                        {
                            RowDataGrid.Columns[DisplayIndex.Length - 1 + i].DisplayIndex = DisplayIndex.Length - 1 + i;
                        }
                    }
                }
                else
                {
                    // An empty order puts every column back at its Columns index.
                    for (int i = 1; i <= RowDataGrid.Columns.Count; i++)
                    {
                        RowDataGrid.Columns[i - 1].DisplayIndex = i - 1;
                    }
                }

                // Each ColumnGrid cell's GridDataInfo.Row is recomputed as the display position of
                // RowDataGrid column RealRow, plus one.
                foreach (var list in m_dicMonthGridItem.Values)
                {
                    foreach (var info in list)
                    {
                        var row = RowDataGrid.Columns[info.RealRow].DisplayIndex + 1;
                        info.Row = row;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void SaveColumnSetting()
        {
            try
            {
                // One flag per ColumnGrid row, including header rows 0 and 1, set to 1 when the
                // row has a nonzero height. It is written to the same property the row grid uses,
                // so entries mean rows here and columns there.
                List<int> boldList = new List<int>() { };

                foreach (var row in ColumnGrid.RowDefinitions)
                {
                    boldList.Add((row.Height.Value > 0) ? 1 : 0);
                }

                I4Framework.Func.SetAppCommonProperty("PositionMonitor_ColumnVisible", string.Join(",", boldList.ToArray()), false, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        
        private void RestoreColumnSetting()
        {
            try
            {
                // The display-index handler is detached while restoring and reattached at the end;
                // an exception leaves it detached.
                RowDataGrid.ColumnDisplayIndexChanged -= RowGrid_ColumnDisplayIndexChanged;

                var rowCount = ColumnGrid.RowDefinitions.Count;
                string ColumnOrder = TCoreAPI.Util.ReadString(user_setting_section, "ColumnIndex", "", user_setting_file, "utf-8", 1024);
                
                // Rows are reordered only when the saved order differs from the last one applied,
                // which is cached in _ColumnOrderIdx.
                if (ColumnOrder != _ColumnOrderIdx)
                {
                    _ColumnOrderIdx = ColumnOrder;

                    var all_col_order = _ColumnOrderIdx.Split(',').ToList();
                    for (int i = 2; i < rowCount && i < all_col_order.Count; i++)
                    {
                        // Entry i names the field for row i, and the column-0 border whose Tag
                        // converts to that number moves there. "0,1,4,3" puts the border tagged 4
                        // in row 2 and the one tagged 3 in row 3; no match makes First throw,
                        // which is logged below.
                        var index = int.Parse(all_col_order[i]);
                        var border = ColumnGrid.Children.Cast<Border>()
                            .First(x => Convert.ToInt32(x.Tag) == index && Grid.GetColumn(x) == 0);
                        Grid.SetRow(border, i);
                    }

                }

                string settingPath = Prop.AppRootPath + "UserSetting.ini";
                string colBold = TCoreAPI.Util.ReadValue("PositionMonitor", "ColumnBold", settingPath, "");
                // Both lists are replaced only when the file holds a value. Unlike the row grid
                // there is no leading entry, so entry k belongs to row k + 2.
                if (colBold != "")
                {
                    colBoldSetting.Clear();
                    foreach (string item in colBold.Split(','))
                    {
                        if (item == "1")
                        {
                            colBoldSetting.Add(1);
                        }
                        else
                        {
                            colBoldSetting.Add(0);
                        }
                    }
                }


                var colAlign = TCoreAPI.Util.ReadValue("PositionMonitor", "ColumnAlign", settingPath, "");
                if (colAlign != "")
                {
                    colAlignSetting.Clear();
                    foreach (var item in colAlign.Split(','))
                    {
                        int align = 2;//0:Left, 1:Center, 2:Right
                        // As in the row grid, a failed TryParse leaves 0, which means left
                        // alignment.
                        int.TryParse(item, out align);
                        colAlignSetting.Add(align);
                    }
                }
                string show = I4Framework.Func.GetAppCommonProperty("PositionMonitor_ColumnVisible", "").ToString();
                if (show != "")
                {
                    string[] list = show.Split(',');
                    List<string> rowHeightList = new List<string>(list);
                    // A shorter list is padded with "0" up to rowCount, so unlisted rows are
                    // hidden. The loop only hides rows flagged "0"; rows flagged otherwise keep
                    // their current height.
                    if (rowHeightList.Count < rowCount)
                    {
                        for (int i = 1; i <= rowCount - list.Length; i++)
                        {
                            rowHeightList.Add("0");
                        }
                    }
                    for (int i = 0; i < rowCount; i++)
                    {
                        RowDefinition row = ColumnGrid.RowDefinitions.ElementAt(i);
                        if (rowHeightList.Count > i)
                        {
                            if (rowHeightList[i] == "0")
                            {
                                row.Height = new GridLength(0);
                            }
                        }
                    }
                }

                RowDataGrid.ColumnDisplayIndexChanged += RowGrid_ColumnDisplayIndexChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }       
        
        private void RestoreGridDefault()
        {
            // Restores the default visibility and order from the app default properties, comparing
            // each with its current value. It returns at once when both already match.
            string rowHeight = I4Framework.Func.GetAppCommonDefaultProperty("PositionMonitor_ColumnVisible", "").ToString();
            string rowHeightRestore = I4Framework.Func.GetAppCommonProperty("PositionMonitor_ColumnVisible", "").ToString();
            string indexOrder = I4Framework.Func.GetAppCommonDefaultProperty("PositionMonitor_ColumnIndex", "").ToString();
            string resIndex = TCoreAPI.Util.ReadString(user_setting_section, "ColumnIndex", "", user_setting_file, "utf-8", 1024);

            if (rowHeightRestore == rowHeight && indexOrder == resIndex) { return; }
            var rowCount = ColumnGrid.RowDefinitions.Count;
            if (rowHeightRestore != rowHeight)
            {
                // A default list hides ColumnGrid rows flagged "0". The same list then indexes
                // RowDataGrid text columns directly, hiding those flagged "0" and showing the
                // rest.
                if (rowHeight != "")
                {
                    string[] list = rowHeight.Split(',');
                    List<string> rowHeightList = new List<string>(list);
                    if (rowHeightList.Count < rowCount)
                    {
                        for (int i = 1; i <= rowCount - list.Length; i++)
                        {
                            rowHeightList.Add("0");
                        }
                    }
                    for (int i = 0; i < rowCount; i++)
                    {
                        RowDefinition row = ColumnGrid.RowDefinitions.ElementAt(i);
                        if (rowHeightList.Count > i)
                        {
                            if (rowHeightList[i] == "0")
                            {
                                row.Height = new GridLength(0);
                            }
                        }
                    }
                    if (rowHeightList.Count < RowDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= RowDataGrid.Columns.Count - list.Length; i++)
                        {
                            rowHeightList.Add("0");
                        }
                    }
                    foreach (DataGridColumn col in RowDataGrid.Columns)
                    {
                        DataGridTextColumn rowColumn = col as DataGridTextColumn;
                        if (rowColumn != null)
                        {
                            int index = RowDataGrid.Columns.IndexOf(rowColumn);
                            if (rowHeightList.Count > index)
                            {
                                if (rowHeightList[index] == "0")
                                {
                                    rowColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    rowColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With an empty default, every zero-height row is shown at 22 and every text
                    // column is made visible.
                    for (int i = 0; i < rowCount; i++)
                    {
                        RowDefinition row = ColumnGrid.RowDefinitions.ElementAt(i);
                        if (row.Height.Value == 0)
                        {
                            row.Height = new GridLength(22);
                        }
                    }
                    foreach (DataGridColumn col in RowDataGrid.Columns)
                    {
                        DataGridTextColumn rowColumn = col as DataGridTextColumn;
                        if (rowColumn != null)
                        {
                            rowColumn.Visibility = Visibility.Visible;
                        }
                    }
                }
                // ColumnGrid row heights are written back, so the saved visibility matches what
                // was restored.
                SaveColumnSetting();
            }

            if (indexOrder != resIndex)
            {
                if (indexOrder == "")
                {
                    // An empty default order becomes the identity "0,1,...,Count", so four
                    // RowDataGrid columns give "0,1,2,3,4".
                    int[] DisplayIndex = new int[RowDataGrid.Columns.Count + 1];
                    for (int i = 0; i < RowDataGrid.Columns.Count + 1; i++)
                    {
                        DisplayIndex[i] = i;
                    }
                    indexOrder = string.Join(",", DisplayIndex.ToArray());

                    //重置Indexex
                    if (viewModel.GridType == 1)
                    {
                        // For the column grid, every settings entry whose Tag differs from its
                        // DisplayIndex moves the borders keyed by DisplayIndex to row Tag.
                        Dictionary<int, int> re_range = new Dictionary<int, int>();
                        foreach (var column in ColumnSettingWindow.colDatas)
                        {
                            int index = ColumnSettingWindow.colDatas.IndexOf(column) + 2;
                            var border = m_mapColumnTag[index];
                            var tag1 = Convert.ToInt32(border[0].Tag);
                            var text1 = ((TextBlock)border[0].Child).Text;
                            if (column.Tag != column.DisplayIndex)
                            {
                                re_range.Add(column.Tag, column.DisplayIndex);
                            }
                        }

                        var reIndex = new Dictionary<int, List<Border>>();
                        foreach (var kv in re_range)
                        {
                            var list_border = m_mapColumnTag[kv.Value];
                            var child = (TextBlock)list_border[0].Child;
                            var index = Grid.GetRow(list_border[0]);
                            var value = ((TextBlock)child).Text;
                            foreach (var border in list_border)
                            {
                                Grid.SetRow(border, kv.Key);
                            }
                            reIndex.Add(kv.Key, list_border);
                        }

                        // All moves are collected before any old key is removed and the new keys
                        // added, so swapping two rows keeps both border lists.
                        foreach (var kv in re_range)
                        {
                            m_mapColumnTag.Remove(kv.Value);
                        }

                        foreach (var kv in reIndex)
                        {
                            m_mapColumnTag.Add(kv.Key, kv.Value);
                        }
                    }
                    else
                    {
                        // For the row grid, the identity order resets every column's display
                        // position.
                        SetRowColumnIndex(indexOrder);
                    }
                }
                else
                {
                    if (viewModel.GridType == 1)
                    {
                        // With a non-empty default, the column grid reloads its order and styles
                        // from the settings, while the row grid applies the default order
                        // directly.
                        RestoreColumnSetting();
                    }
                    else
                    {
                        SetRowColumnIndex(indexOrder);
                    }
                }
                try
                {
                    // The cache is updated only for the column grid; the default order is written
                    // to ColumnIndex in both cases.
                    if (viewModel.GridType == 1)
                        _ColumnOrderIdx = indexOrder;
                    TCoreAPI.Util.WriteString(user_setting_section, "ColumnIndex", indexOrder, user_setting_file, "utf-8");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }
        /// <summary>
        /// 要在設定Dialog 按下確定時呼叫,欄位欄顯示設定 for Column Grid
        /// </summary>
        /// <param name="datagrid"></param>
        /// <param name="indexParam"></param>
        public void ModifyColumnSetting(Grid datagrid, string indexParam = "")
        {
            try
            {
                // A non-empty indexParam reorders ColumnGrid rows, while an empty one applies
                // visibility, bold and alignment from colDatas.
                if (indexParam != "")
                {
                    string currentIndex = TCoreAPI.Util.ReadString(user_setting_section, "ColumnIndex", "", user_setting_file, "utf-8", 1024);
                    string newIndex = string.Format("0,1,{0}", indexParam);
                    if (currentIndex != newIndex)
                    {
                        // indexParam lists DisplayIndex values without the two leading slots; each
                        // must parse as a number, or the outer catch logs the error.
                        string[] col_order = indexParam.Split(',');
                        int[] DisplayIndex = new int[col_order.Length];
                        for (int j = 0; j < col_order.Length; j++)
                        {
                            DisplayIndex[j] = int.Parse(col_order[j]);
                        }
                        var rerange = new Dictionary<int, int>();
                        var i = 0;
                        while (i < DisplayIndex.Length)
                        {
                            // Each listed value finds the settings entry with that DisplayIndex
                            // (First throws if there is none), and its position in colDatas plus 2
                            // is its target row. When that differs from DisplayIndex, the borders
                            // of row DisplayIndex are recorded to move there, and the row height
                            // follows Check; entries already in place keep their height.
                            var column = ColumnSettingWindow.colDatas.Cast<ColumnData>().First(p => p.DisplayIndex == DisplayIndex[i]);
                            var tag = ColumnSettingWindow.colDatas.IndexOf(column) + 2;
                            var text_tag = ((TextBlock)m_mapColumnTag[column.DisplayIndex][0].Child).Text;
                            var border_tag = column.DisplayIndex;
                            if (border_tag != tag)
                            {
                                var text_next = ((TextBlock)m_mapColumnTag[tag][0].Child).Text;
                                rerange.Add(tag, border_tag);
                                datagrid.RowDefinitions.ElementAt(tag).Height = (column.Check) ? new GridLength(22) : new GridLength(0);
                            }
                            i++;
                        }

                        // Moves are collected before old keys are removed and new ones added, the
                        // same ordering RestoreGridDefault relies on for swaps.
                        var reIndex = new Dictionary<int, List<Border>>();
                        foreach (var kv in rerange)
                        {
                            var list_border = m_mapColumnTag[kv.Value];
                            foreach (var border in list_border)
                            {
                                Grid.SetRow(border, kv.Key);
                            }
                            reIndex.Add(kv.Key, list_border);
                        }

                        foreach (var kv in rerange)
                        {
                            m_mapColumnTag.Remove(kv.Value);
                        }

                        foreach (var kv in reIndex)
                        {
                            m_mapColumnTag.Add(kv.Key, kv.Value);
                        }

                        try
                        {
                            // The new order is cached, applied to RowDataGrid as well, then
                            // written to ColumnIndex.
                            _ColumnOrderIdx = newIndex;
                            SetRowColumnIndex(newIndex);
                            TCoreAPI.Util.WriteString(user_setting_section, "ColumnIndex", newIndex, user_setting_file, "utf-8");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        //設定儲存
                        SaveColumnSetting();
                    }
                }
                else
                {
                    // Walks column-0 borders in Children order and stops at the first border in
                    // another column. Only name borders that precede every value cell are
                    // examined.
                    var list = datagrid.Children.Cast<Border>().ToList();
                    foreach (var column in list)
                    {
                        if (Grid.GetColumn(column) != 0)
                        {
                            break;
                        }
                        var index = Grid.GetRow(column);
                        var child = column.Child;
                        var value = ((TextBlock)child).Text;
                        if (!string.IsNullOrEmpty(value))
                        {
                            foreach (ColumnData colum in ColumnSettingWindow.colDatas)
                            {
                                if (value == colum.Name)
                                {
                                    var row = datagrid.RowDefinitions.ElementAt(index);
                                    // A checked field gets height 22, and every value cell in its
                                    // row takes the entry's bold and alignment. An unchecked field
                                    // collapses to height 0.
                                    if (colum.Check)
                                    {
                                        row.Height = new GridLength(22);
                                        foreach (var border in m_mapColumnTag[index])
                                        {
                                            if (column != border)
                                            {
                                                var box = border.Child as Viewbox;
                                                if (box != null)
                                                {
                                                    var text = box.Child as TextBlock;
                                                    if (text != null)
                                                    {
                                                        if (colum.Bold)
                                                        {
                                                            text.FontWeight = FontWeights.Bold;
                                                        }
                                                        else
                                                        {
                                                            text.FontWeight = FontWeights.Normal;
                                                        }
                                                        if (colum.Alignment == 0)
                                                        {
                                                            box.HorizontalAlignment = HorizontalAlignment.Left;
                                                        }
                                                        else if (colum.Alignment == 1)
                                                        {
                                                            box.HorizontalAlignment = HorizontalAlignment.Center;
                                                        }
                                                        else if (colum.Alignment == 2)
                                                        {
                                                            box.HorizontalAlignment = HorizontalAlignment.Right;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        row.Height = new GridLength(0);
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // Visibility is persisted only when the grid passed in is ColumnGrid.
                    if (datagrid == ColumnGrid)
                    {
                        SaveColumnSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 要在設定Dialog按下Tag及AnsiBold事件時呼叫,欄位欄文字顯示設定 for Column Grid
        /// </summary>
        /// <param name="dataGrid"></param>
        /// <param name="data"></param>
        /// <param name="type"></param>
        public void ModifyColumnSetting(Grid datagrid, ColumnData data, int type)
        {
            // Applies one entry's bold (type 1) or alignment (type 2) to the value cells in the
            // row whose name border text equals data.Name. Like the row-grid overload, it stops at
            // the first border outside column 0.
            if (datagrid != ColumnGrid)
            {
                return;
            }
            var list = ColumnGrid.Children.Cast<Border>().ToList();
            foreach (var column in list)
            {
                if (Grid.GetColumn(column) != 0)
                {
                    break;
                }
                var index = Grid.GetRow(column);
                var child = column.Child;
                var value = ((TextBlock)child).Text;
                if (!string.IsNullOrEmpty(value))
                {
                    if (value == data.Name)
                    {
                        foreach (var border in m_mapColumnTag[index])
                        {
                            if (column != border)
                            {
                                var box = border.Child as Viewbox;
                                if (box != null)
                                {
                                    var text = box.Child as TextBlock;
                                    if (text != null)
                                    {
                                        if (type == 1)
                                        {
                                            if (data.Bold)
                                            {
                                                text.FontWeight = FontWeights.Bold;
                                            }
                                            else
                                            {
                                                text.FontWeight = FontWeights.Normal;
                                            }
                                        }
                                        else if (type == 2)
                                        {
                                            if (data.Alignment == 0)
                                            {
                                                box.HorizontalAlignment = HorizontalAlignment.Left;
                                            }
                                            else if (data.Alignment == 1)
                                            {
                                                box.HorizontalAlignment = HorizontalAlignment.Center;
                                            }
                                            else if (data.Alignment == 2)
                                            {
                                                box.HorizontalAlignment = HorizontalAlignment.Right;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }

            // The whole bold or alignment list from colDatas is then written. Any other type
            // builds an empty list and writes nothing.
            var listIndex = new List<int>();
            foreach (var colData in ColumnSettingWindow.colDatas)
            {
                if (type == 1)
                {
                    if (colData.Bold)
                    {
                        listIndex.Add(1);
                    }
                    else
                    {
                        listIndex.Add(0);
                    }
                }
                else if (type == 2)
                {
                    listIndex.Add(colData.Alignment);
                }
            }

            try
            {
                string settingPath = Prop.AppRootPath + "UserSetting.ini";
                if (type == 1)
                {
                    TCoreAPI.Util.WriteString("PositionMonitor", "ColumnBold", string.Join(",", listIndex.ToArray()), settingPath, "utf-8");
                }
                else if (type == 2)
                {
                    TCoreAPI.Util.WriteString("PositionMonitor", "ColumnAlign", string.Join(",", listIndex.ToArray()), settingPath, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // 开启报价栏设定页面
        private void ShowSettingWindow(Point point, Object datagrid)
        {
            try
            {
                // The dialog receives this view and the grid to configure, and opens 100 units
                // above and 70 units left of the click point. ShowDialog blocks until it closes.
                ColumnSettingWindow window = new ColumnSettingWindow(this, datagrid);
                window.Top = point.Y - 100;
                window.Left = point.X - 70;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
    }
}
