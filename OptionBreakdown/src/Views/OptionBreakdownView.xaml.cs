/*
 * Hosts an option breakdown widget with twelve pie charts in four groups of call, put and
 * combined, each bound to a two-entry collection that holds a part and a total VolumeClass. The
 * class type to show arrives by one of three routes: a JSON setting string restored through
 * SetSettingString, an AddNewTab message on the subscribed event-platform channel, or
 * SetNewTabParameter when a tab is opened with a ClassTypeInfo. Each route stores m_classTypeInfo,
 * copies its month list into list_month and calls SetMonth. SetMonth groups the class's call
 * symbols by month and hands two parallel lists to viewModel.SetUnderlying.
 * OnSymbolClassificationsUpdate fetches the class type again from the symbol service and rebuilds
 * only when a first lookup succeeds or the month set has changed, first dropping the Greeks
 * subscriptions listed in viewModel.list_sub_symbols. Dispose undoes the subscriptions, message
 * registrations and view-model events set up during construction and channel setup.
 */
namespace OptionBreakdown.Views
{
    using OptionBreakdown.ViewModels;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Predefine.Utilities;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Enum;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Services;
    using ScottLogic.Controls.PieChart;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Option Breakdown 視圖
    /// </summary>
    public partial class OptionBreakdownView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget
    {
        /// <summary>
        /// Shared logger from the module, used for the debug traces of each route that sets the
        /// class type and for errors caught in settings and message handling.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionBreakdownModule.CommonLogs;
        /// <summary>
        /// The brushes are static, so they are resolved once for the type: the first comes from the
        /// "DataGridFG" resource with a null default, and the other two are parsed from hex colour
        /// strings.
        /// </summary>
        public static SolidColorBrush OM_FG_Par = (SolidColorBrush)I4Framework.Func.GetResource("DataGridFG", null);
        public static SolidColorBrush OM_FG_Up = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Down = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        private IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow { get { return this.mdiWindow; } }
        public IGobalSetting gobalSetting;
        public IEventPlatformFactory eventPlatformFactory;
        private IEventPlatform eventPlatform;
        /// <summary>
        /// Guid.Empty means no channel has been chosen yet; UserControl_Loaded checks for it before
        /// asking TryGetChannel for one.
        /// </summary>
        public Guid channel = Guid.Empty;
        public OptionBreakdownViewModel viewModel;
        /// <summary>
        /// The class type currently shown; null until settings, a channel message or a new-tab
        /// parameter supplies one, and several methods use that null to decide what to do.
        /// </summary>
        public ClassTypeInfo m_classTypeInfo = null;
        /// <summary>
        /// Month codes that drive SetMonth; their order is the order of the month and underlying
        /// lists passed to the view model.
        /// </summary>
        public List<string> list_month = new List<string>();
        /// <summary>
        /// Read here only by ChangeTitleString, which swaps the call and put captions when it is
        /// true.
        /// </summary>
        public bool IsSSE = false;
        /// <summary>
        /// Raw setting string saved by SetSettingString so GetSettingString can return it unchanged
        /// while no class type has been resolved.
        /// </summary>
        private string m_setting;
        /// <summary>
        /// Codes taken from the settings even when the lookup fails, so
        /// OnSymbolClassificationsUpdate can retry the lookup once classifications change.
        /// </summary>
        private string m_ClassTypeInfo_code;
        private string m_ExchangeInfo_code;

        #region KDn Vol Bar
        /// <summary>
        /// Each pie chart gets its own collection with two VolumeClass entries, the part first and
        /// the total second, filled in the constructor; these instances are not reassigned anywhere
        /// in this file, so values written to them reach the bound chart.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KDnVol_Call = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KDnVol_Put = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KDnVol = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public VolumeClass class_CKDnVol = new VolumeClass();
        public VolumeClass class_PKDnVol = new VolumeClass();
        public VolumeClass class_CKDnVolTotal = new VolumeClass();
        public VolumeClass class_PKDnVolTotal = new VolumeClass();
        public VolumeClass class_KDnVol = new VolumeClass();
        public VolumeClass class_KDnVolTotal = new VolumeClass();
        #endregion
        #region KUp Vol Bar
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KUpVol_Call = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KUpVol_Put = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KUpVol = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public VolumeClass class_CKUpVol = new VolumeClass();
        public VolumeClass class_PKUpVol = new VolumeClass();
        public VolumeClass class_CKUpVolTotal = new VolumeClass();
        public VolumeClass class_PKUpVolTotal = new VolumeClass();
        public VolumeClass class_KUpVol = new VolumeClass();
        public VolumeClass class_KUpVolTotal = new VolumeClass();
        #endregion
        #region KDn Cnt Bar
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KDnCnt_Call = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KDnCnt_Put = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KDnCnt = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public VolumeClass class_CKDnCnt = new VolumeClass();
        public VolumeClass class_PKDnCnt = new VolumeClass();
        public VolumeClass class_CKDnCntTotal = new VolumeClass();
        public VolumeClass class_PKDnCntTotal = new VolumeClass();
        public VolumeClass class_KDnCnt = new VolumeClass();
        public VolumeClass class_KDnCntTotal = new VolumeClass();
        #endregion
        #region KUp Cnt Bar
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KUpCnt_Call = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KUpCnt_Put = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public System.Collections.ObjectModel.ObservableCollection<VolumeClass> classes_KUpCnt = new System.Collections.ObjectModel.ObservableCollection<VolumeClass>();
        public VolumeClass class_CKUpCnt = new VolumeClass();
        public VolumeClass class_PKUpCnt = new VolumeClass();
        public VolumeClass class_CKUpCntTotal = new VolumeClass();
        public VolumeClass class_PKUpCntTotal = new VolumeClass();
        public VolumeClass class_KUpCnt = new VolumeClass();
        public VolumeClass class_KUpCntTotal = new VolumeClass();
        #endregion

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="eventPlatformFactory"></param>
        /// <param name="gobalSetting"></param>
        public OptionBreakdownView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            // InitializeComponent must run first: the named pie plotters and the DataContext the
            // view model is read from only exist after it.
            this.InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            // The view model comes from the DataContext, so that DataContext has to be an
            // OptionBreakdownViewModel or the next line throws.
            this.viewModel = this.DataContext as OptionBreakdownViewModel;
            this.viewModel.view = this;
            // Dispose pairs this call with UnSetServiceEvents.
            this.viewModel.SetServiceEvents();

            #region KDn Vol
            // The add order fixes the part at index 0 and the total at index 1 for every chart;
            // the same pattern repeats for all twelve plotters below.
            this.classes_KDnVol_Call.Add(class_CKDnVol);
            this.classes_KDnVol_Call.Add(class_CKDnVolTotal);
            piePlotterCKDnVol.DataContext = classes_KDnVol_Call; ;

            this.classes_KDnVol_Put.Add(class_PKDnVol);
            this.classes_KDnVol_Put.Add(class_PKDnVolTotal);
            piePlotterPKDnVol.DataContext = classes_KDnVol_Put;

            this.classes_KDnVol.Add(class_KDnVol);
            this.classes_KDnVol.Add(class_KDnVolTotal);
            piePlotterKDnVol.DataContext = classes_KDnVol;
            #endregion
            #region KUp Vol
            this.classes_KUpVol_Call.Add(class_CKUpVol);
            this.classes_KUpVol_Call.Add(class_CKUpVolTotal);
            piePlotterCKUpVol.DataContext = classes_KUpVol_Call; ;

            this.classes_KUpVol_Put.Add(class_PKUpVol);
            this.classes_KUpVol_Put.Add(class_PKUpVolTotal);
            piePlotterPKUpVol.DataContext = classes_KUpVol_Put;

            this.classes_KUpVol.Add(class_KUpVol);
            this.classes_KUpVol.Add(class_KUpVolTotal);
            piePlotterKUpVol.DataContext = classes_KUpVol;
            #endregion
            #region KDn Cnt
            this.classes_KDnCnt_Call.Add(class_CKDnCnt);
            this.classes_KDnCnt_Call.Add(class_CKDnCntTotal);
            piePlotterCKDnCnt.DataContext = classes_KDnCnt_Call; ;

            this.classes_KDnCnt_Put.Add(class_PKDnCnt);
            this.classes_KDnCnt_Put.Add(class_PKDnCntTotal);
            piePlotterPKDnCnt.DataContext = classes_KDnCnt_Put;

            this.classes_KDnCnt.Add(class_KDnCnt);
            this.classes_KDnCnt.Add(class_KDnCntTotal);
            piePlotterKDnCnt.DataContext = classes_KDnCnt;
            #endregion
            #region KUp Cnt
            this.classes_KUpCnt_Call.Add(class_CKUpCnt);
            this.classes_KUpCnt_Call.Add(class_CKUpCntTotal);
            piePlotterCKUpCnt.DataContext = classes_KUpCnt_Call; ;

            this.classes_KUpCnt_Put.Add(class_PKUpCnt);
            this.classes_KUpCnt_Put.Add(class_PKUpCntTotal);
            piePlotterPKUpCnt.DataContext = classes_KUpCnt_Put;

            this.classes_KUpCnt.Add(class_KUpCnt);
            this.classes_KUpCnt.Add(class_KUpCntTotal);
            piePlotterKUpCnt.DataContext = classes_KUpCnt;
            #endregion
        }

        #region IMasterWidget
        #region GetDataString
        /// <summary>
        /// Serialises the widget state as compact JSON, for example
        /// {"Tag":"t","ClassTypeInfo":"c","ExchangeInfo":"e"}, using the key names that
        /// SetSettingString reads.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            string setting_data = string.Empty;
            try
            {
                JObject settingObj = new JObject();
                // If Tag is null this ToString throws; the catch below logs the error and the
                // method returns an empty string.
                settingObj["Tag"] = this.Tag.ToString();
                if (this.m_classTypeInfo != null)
                {
                    settingObj["ClassTypeInfo"] = m_classTypeInfo.Code;
                    settingObj["ExchangeInfo"] = m_classTypeInfo.ExchangeInfo.Code;
                }
                else
                {
                    // With no resolved class type, the string received earlier is returned as is,
                    // so a widget whose lookup failed still keeps its original codes; with no
                    // saved string either, only the Tag is written.
                    if (!string.IsNullOrEmpty(this.m_setting))
                    {
                        return this.m_setting;
                    }
                }
                setting_data = settingObj.ToString(Newtonsoft.Json.Formatting.None, null as JsonConverter[]);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return setting_data;
        }

        /// <summary>
        /// Saves the string for GetSettingString, reads a class-type code and an exchange code
        /// under several key spellings, then resolves the class type through the symbol service and
        /// builds the month views.
        /// </summary>
        void IMasterWidget.SetSettingString(string setting)
        {
            m_setting = setting;//保存設定字符串，以便連結時使用
            commonLogs.Debug(this, "[SetSettingString] setting=" + setting);
            // The parsed object must be a JSON object; the keys below are checked on it directly.
            JObject settingObj = JsonConvert.DeserializeObject(setting) as JObject;
            string code = "";
            string exchenge = "";
            // Keys are read in a fixed order and a later match overwrites an earlier one: for the
            // code, ClassTypInfo, ClassTypeInfo, _ClassTypInfo, _ClassTypeInfo, then
            // _ClassTypeInfoCode; for the exchange, ExchangeInfo, _ExchangeInfo, then
            // _ExchangeInfoCode. For example, {"ClassTypeInfo":"A","_ClassTypeInfoCode":"B"}
            // yields code B.
            if (settingObj["ClassTypInfo"] != null)
            {
                code = settingObj["ClassTypInfo"].ToString();
            }
            if (settingObj["ClassTypeInfo"] != null)
            {
                code = settingObj["ClassTypeInfo"].ToString();
            }
            if (settingObj["ExchangeInfo"] != null)
            {
                exchenge = settingObj["ExchangeInfo"].ToString();
            }
            if (settingObj["_ClassTypInfo"] != null)
            {
                code = settingObj["_ClassTypInfo"].ToString();
            }
            if (settingObj["_ClassTypeInfo"] != null)
            {
                code = settingObj["_ClassTypeInfo"].ToString();
            }
            if (settingObj["_ExchangeInfo"] != null)
            {
                exchenge = settingObj["_ExchangeInfo"].ToString();
            }
            if (settingObj["_ClassTypeInfoCode"] != null)
            {
                code = settingObj["_ClassTypeInfoCode"].ToString();
            }
            if (settingObj["_ExchangeInfoCode"] != null)
            {
                exchenge = settingObj["_ExchangeInfoCode"].ToString();
            }
            // Nothing more happens unless both codes are present, so a setting that lacks either
            // one leaves the Tag and the retry codes unchanged.
            if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(exchenge))
            {
                // The codes are kept before the lookup so a null result can be retried later by
                // OnSymbolClassificationsUpdate.
                m_ClassTypeInfo_code = code;
                m_ExchangeInfo_code = exchenge;
                if (settingObj["Tag"] != null)
                {
                    this.Tag = settingObj["Tag"].ToString();
                }
                // The lookup is keyed by exchange, code and the Greeks symbol type name.
                ClassTypeInfo classTypeInfo = OptionBreakdownModule.SymbolInfoService.GetClassTypeInfo(exchenge, code, SymbolType.Greeks.ToString());
                if (classTypeInfo != null)
                {
                    m_classTypeInfo = classTypeInfo;
                    list_month = m_classTypeInfo.MonthList.ToList();
                    commonLogs.Debug(this, "1 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);
                    commonLogs.Debug(this, "[SetSettingString] " + m_classTypeInfo.ExchangeInfo.Code + " " + m_classTypeInfo.Code);
                    SetMonth();
                }
                else
                {
                    commonLogs.Debug(this, "[SetSettingString] classTypeInfo is null");
                }
            }
        }
        #endregion
        #endregion

        #region IWidget
        /// <summary>
        /// 析構
        /// </summary>
        public void Dispose()
        {
            // UnSubAll runs first, while viewModel.list_sub_symbols still lists the Greeks
            // subscriptions to release.
            this.UnSubAll();
            I4Framework.Func.UnRegisterAllMessage(this);
            if (this.eventPlatform != null)
            {
                // Detaches the same handler that SetChannelId attached, so no channel message
                // reaches a disposed view.
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
            this.viewModel.UnSetServiceEvents();
        }
        #endregion

        #region IAddNewTabWidget
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }
        #endregion

        #region 頻道連結(IChannelObject)
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only picks a channel when none is set, so an id given through SetChannelId before
            // loading is not replaced.
            if (this.channel == Guid.Empty)
            {
                this.SetChannelId(this.TryGetChannel());
            }
        }

        public Guid GetChannelId()
        {
            return this.channel;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 設定頻道
        /// </summary>
        /// <param name="channel"></param>
        public void SetChannelId(Guid channel)
        {
            // The handler is removed from the previous platform before switching, so it is never
            // attached to two channels at once.
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
            this.channel = channel;
            // Platforms are fetched by the string form of the channel Guid.
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(channel.ToString());
            this.eventPlatform.Subscribe(this.OnEventPlatformMessage);
        }

        /// <summary>
        /// Handles channel messages: it ignores anything that is not EventPlatformArgs for this
        /// channel, and reacts only to AddNewTab, either adopting the first ClassTypeInfo here or
        /// opening tabs for the rest.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs args = obj as EventPlatformArgs;
                if (args != null)
                {
                    // The Guid is compared as well as the platform, so a message carrying another
                    // channel's Guid is ignored.
                    if (args.Guid == this.channel)
                    {
                        switch (args.EventPlatformChannel)
                        {
                            case EventPlatformChannelEnum.AddNewTab:
                                //增加消息報價窗口
                                AddNewTabEventPlatformArgs addNewTabEvent = obj as AddNewTabEventPlatformArgs;
                                // The first branch runs when the message asks for new tabs; any
                                // other AddNewTab message, including one that is not an
                                // AddNewTabEventPlatformArgs, takes the replacing branch below.
                                if (addNewTabEvent != null && addNewTabEvent.IsAddNewTab)
                                {
                                    IList<ClassTypeInfo> infos = args.Args as IList<ClassTypeInfo>;
                                    if (infos != null)
                                    {
                                        for (int i = 0; i < infos.Count; i++)
                                        {
                                            ClassTypeInfo item = infos[i];
                                            // An empty view (no months and no class type) takes
                                            // the first entry for itself and opens the rest as
                                            // tabs; a view already showing something opens every
                                            // entry as a tab, passing true for index 0 and false
                                            // for the others.
                                            if (this.list_month.Count == 0 && this.m_classTypeInfo == null)
                                            {
                                                // An item counts as first when IndexOf returns 0 for
                                                // it.
                                                if (infos.IndexOf(item) == 0)
                                                {
                                                    this.m_classTypeInfo = item;
                                                    commonLogs.Debug(this, "2 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + item.Code);
                                                    this.list_month = this.m_classTypeInfo.MonthList.ToList();
                                                    SetMonth();
                                                }
                                                else
                                                {
                                                    if (i == 0)
                                                    {
                                                        this.mdiWindow.AddTab(item, item.Name, true);
                                                    }
                                                    else
                                                    {
                                                        this.mdiWindow.AddTab(item, item.Name, false);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (i == 0)
                                                {
                                                    this.mdiWindow.AddTab(item, item.Name, true);
                                                }
                                                else
                                                {
                                                    this.mdiWindow.AddTab(item, item.Name, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    IList<ClassTypeInfo> infos = args.Args as IList<ClassTypeInfo>;
                                    if (infos != null)
                                    {
                                        for (int i = 0; i < infos.Count; i++)
                                        {
                                            ClassTypeInfo item = infos[i];
                                            // In this branch the first entry replaces whatever
                                            // this view showed, and every other entry is opened as
                                            // a tab with false.
                                            if (infos.IndexOf(item) == 0)
                                            {
                                                this.m_classTypeInfo = item;
                                                commonLogs.Debug(this, "3 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + item.Code);
                                                if (m_classTypeInfo != null)
                                                {
                                                    // The Tag is set through the Dispatcher at
                                                    // ContextIdle because this handler and SetMonth can
                                                    // run off the UI thread.
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                    {
                                                        this.Tag = this.m_classTypeInfo.Name;
                                                    }));
                                                    this.list_month = this.m_classTypeInfo.MonthList.ToList();
                                                    SetMonth();
                                                }
                                            }
                                            else
                                            {
                                                this.mdiWindow.AddTab(item, item.Name, false);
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
                // Errors are logged with message and stack trace and not rethrown, so one bad
                // message does not break the subscription.
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Accepts only a ClassTypeInfo parameter; any other type is ignored, and the mdiWindow
        /// argument is not stored here.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            ClassTypeInfo classTypeInfo = parameter as ClassTypeInfo;
            if (classTypeInfo != null)
            {
                if (classTypeInfo != null)
                {
                    this.m_classTypeInfo = classTypeInfo;
                    commonLogs.Debug(this, "4 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);
                    // Queued on the Dispatcher so the Tag change happens on the UI thread, after
                    // the month list below has already been set up.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        this.Tag = this.m_classTypeInfo.Name;
                    }));
                    this.list_month = this.m_classTypeInfo.MonthList.ToList();
                    SetMonth();
                }
            }
        }

        /// <summary>
        /// Builds, for each month in list_month, a '|'-joined list of call symbols whose fifth
        /// dot-separated part equals that month, and passes those lists together with the month
        /// list to viewModel.SetUnderlying.
        /// </summary>
        public void SetMonth()
        {
            if (this.m_classTypeInfo != null)
            {
                commonLogs.Debug(this, "[SetMonth] " + this.m_classTypeInfo.ExchangeInfo.Code + " " + this.m_classTypeInfo.Code);
            }
            else
            {
                // Without a class type there is nothing to group, so the view model is left
                // untouched.
                commonLogs.Debug(this, "[SetMonth] classTypeInfo is null");
                return;
            }
            List<string> list_new_underlying = new List<string>();
            List<string> list_new_months = new List<string>();
            if (this.m_classTypeInfo != null)
            {
                // Iterates a copy of list_month, so a reassignment of the field during the loop
                // does not affect this pass.
                foreach (string month in list_month.ToList<string>())
                {
                    int index = 0;
                    string str = "";
                    if (index == 0)
                    {
                        // Collects every Greeks-type OptionSymbolInfo whose Symbol contains ".C.",
                        // comma-joined; put symbols are not gathered here. The scan is repeated
                        // for each month.
                        foreach (SymbolInfoBase item in this.m_classTypeInfo.SymbolInfoHashSet)
                        {
                            if (item.SymbolType == SymbolType.Greeks)
                            {
                                OptionSymbolInfo option = item as OptionSymbolInfo;
                                if (option != null && option.Symbol.Contains(".C."))
                                {
                                    if (str.Length > 0)
                                    {
                                        str += ",";
                                    }
                                    str += option.Symbol;
                                }
                            }
                        }
                        // The Tag update is queued once per month, and each queued update writes
                        // the same class name.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            this.Tag = this.m_classTypeInfo.Name;
                        }));
                    }
                    string[] vs = str.Split(',');
                    string xxx = "";
                    foreach (string item in vs)
                    {
                        // A symbol is split on '.'; one with fewer than five parts is skipped, and
                        // index 4 is compared with the month. For example, with symbols
                        // "a.b.C.d.M1" and "a.b.C.f.M2" and months [M1, M2], the result is
                        // ["a.b.C.d.M1", "a.b.C.f.M2"].
                        string[] parts = item.Split('.');
                        if (parts.Length < 5)
                        {
                            continue;
                        }
                        string item_month = parts[4];
                        if (month == item_month)
                        {
                            if (xxx.Length > 0)
                            {
                                xxx += "|";
                            }
                            xxx += item;
                        }
                    }
                    // A month with no matching symbol still adds an empty string, so both lists
                    // stay the same length and their entries line up by index.
                    list_new_underlying.Add(xxx);
                    list_new_months.Add(month);
                }
            }
            // SetUnderlying is skipped only when list_month was empty.
            if (list_new_underlying.Count > 0)
            {
                viewModel.SetUnderlying(list_new_underlying, list_new_months);
            }
        }
        #endregion

        /// <summary>
        /// 改變抬頭
        /// </summary>
        public void ChangeTitleString()
        {
            // Only the true case changes anything; when IsSSE is false the captions stay as they
            // are.
            if (this.IsSSE)
            {
                // Queued on the Dispatcher so it can be called from any thread; the resources fall
                // back to "CALLS" and "PUTS" when the keys are missing.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {

                    this.text_call.Text = I4Framework.Func.GetResource("OptionBreakdown.Call1", "CALLS").ToString();
                    this.text_put.Text = I4Framework.Func.GetResource("OptionBreakdown.Put1", "PUTS").ToString();
                }));

            }
        }

        /// <summary>
        /// 當幣商分類有更新時執行
        /// </summary>
        public void OnSymbolClassificationsUpdate()
        {
            // Set when a first lookup succeeds or the month set changes; only then are
            // subscriptions dropped and SetMonth called again.
            bool needresetview = false;
            if (this.m_classTypeInfo == null)
            {
                // With no class type yet, the lookup is retried with the codes saved by
                // SetSettingString; it does nothing if either code is empty.
                if (!string.IsNullOrEmpty(m_ExchangeInfo_code) && !string.IsNullOrEmpty(m_ClassTypeInfo_code))
                {
                    ClassTypeInfo classTypeInfo = OptionBreakdownModule.SymbolInfoService.GetClassTypeInfo(m_ExchangeInfo_code, m_ClassTypeInfo_code, SymbolType.Greeks.ToString());
                    if (classTypeInfo != null)
                    {
                        m_classTypeInfo = classTypeInfo;
                        list_month = m_classTypeInfo.MonthList.ToList();
                        commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 1 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);
                        needresetview = true;
                    }
                    else
                    {
                        commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 1 classTypeInfo is null");
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.m_classTypeInfo.ExchangeInfo.Code) && !string.IsNullOrEmpty(this.m_classTypeInfo.Code))
                {
                    ClassTypeInfo classTypeInfo = OptionBreakdownModule.SymbolInfoService.GetClassTypeInfo(this.m_classTypeInfo.ExchangeInfo.Code, this.m_classTypeInfo.Code, SymbolType.Greeks.ToString());
                    if (classTypeInfo != null)
                    {
                        // The fresh object replaces the current one even when the months turn out
                        // the same, so later SetMonth calls see the updated symbol set.
                        this.m_classTypeInfo = classTypeInfo;
                        List<string> aaa = m_classTypeInfo.MonthList.ToList();
                        commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 2 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);
                        // Months are compared as sorted comma-joined strings, so order does not
                        // matter: [M2, M1] against [M1, M2] gives no reset, while [M1, M2] against
                        // [M1, M3] does. Sort also reorders list_month in place, and if either
                        // list is empty no reset happens.
                        if (this.list_month.Count > 0 && aaa.Count > 0)
                        {
                            this.list_month.Sort();
                            aaa.Sort();
                            string a = string.Join(",", this.list_month);
                            string b = string.Join(",", aaa);
                            if (a != b)
                            {
                                // In this case subscriptions are released here and again below;
                                // the second call finds the list already cleared.
                                this.UnSubAll();
                                this.list_month.Clear();
                                this.list_month = aaa.ToList<string>();
                                needresetview = true;
                            }
                        }
                    }
                    else
                    {
                        commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 2 classTypeInfo is null");
                    }
                }
            }
            if (needresetview)
            {
                // Subscriptions are released before SetMonth rebuilds the underlying lists, so
                // symbols of months that are gone are not left subscribed.
                UnSubAll();
                list_month = m_classTypeInfo.MonthList.ToList();
                SetMonth();
            }
        }

        /// <summary>
        /// Cancels each Greeks subscription recorded by the view model, passing an empty second
        /// argument, and then clears the list so a later call does not unsubscribe the same symbols
        /// again.
        /// </summary>
        public void UnSubAll()
        {
            foreach (string symbol in viewModel.list_sub_symbols)
            {
                OptionBreakdownModule.QuoteService.UnSubGreeks(symbol, "");
            }
            viewModel.list_sub_symbols.Clear();
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Runs the classification update on a new thread, so that method and SetMonth execute
            // off the UI thread; that is why their Tag updates go through the Dispatcher.
            new Thread((ThreadStart)(() =>
            {
                this.OnSymbolClassificationsUpdate();
            })).Start();
        }
    }
}
