/*
 * Hosts a position-analysis widget that ties a chart, a risk matrix, a real-position grid and a
 * set of simulated-position pages to one PositionAnalyzerViewModel. A class type arrives through
 * SetNewTabParameter, SetOpenParameter, an AddNewTab message or a saved layout. ApplyClassTypeInfo
 * then resolves the underlying, fills the shared query-symbol set, hands both to every filter page
 * and starts the order-service queries. Saved layouts go through SetSettingString, which applies
 * them at once when the symbol-info service is ready and otherwise holds the string until
 * ServiceReady fires. Menu switches, grid column order and column visibility are stored in the
 * user-setting file under the "PositionAnalyzer" section, and changes are published on named event
 * channels so that every subscriber reloads them.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Events;
using PositionAnalyzer.Converter;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Model;
using PositionAnalyzer.Utilities;
using PositionAnalyzer.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace PositionAnalyzer.Views
{
    public partial class PositionAnalyzerView : SimpleSymbolWidget
    {
        #region 表格欄位Db

        /// <summary>
        /// Set only by ApplyClassTypeInfo. OnSetTopic, OnOpenSymbolSelector and GetSettingString
        /// read it, and OnSetTopic dereferences it without a null check.
        /// </summary>
        public ClassTypeInfo? m_objClassTypeInfo;

        #endregion 表格欄位Db

        /// <summary>
        /// These are read from static module fields when the view is constructed, so the module
        /// must have set them before any view is created.
        /// </summary>
        private readonly ISymbolInfoService m_objSymbolInfoService = PositionAnalyzerModule.m_objSymbolInfoService!;
        private readonly ILanguageSupport m_objLanguageSupport = PositionAnalyzerModule.m_objLanguageSupport!;
        private readonly IQuoteService m_objQuoteService = PositionAnalyzerModule.m_objQuoteService!;

        private readonly PositionAnalyzerViewModel viewModel;
        /// <summary>
        /// Holds one filter view model per simulated-position page, in page order. Entry 0 is the
        /// page selected at construction, and every entry gets the class type and query id each
        /// time ApplyClassTypeInfo runs.
        /// </summary>
        private readonly ObservableCollection<PositionsFilterViewModel> m_arrPositionsFilterViewModels = new ObservableCollection<PositionsFilterViewModel>();

        /// <summary>
        /// Found inside simTabControl's visual tree on Loaded, so it stays null until then. The
        /// column refresh methods skip it while it is null.
        /// </summary>
        public DataGrid? dataGrid_SimPosition;

        // 反向指數不找指數，直接找期貨
        private ClassTypeInfo? m_objClassTypeInfoForFuture;

        /// <summary>
        /// Holds a layout string that arrived through SetSettingString before the symbol-info
        /// service was ready. SymbolInfoService_ServiceReady applies it and then resets it to
        /// empty.
        /// </summary>
        private string settings = string.Empty;

        /// <summary>
        /// Holds the exchange code and the class code joined with a dot; for example, exchange "X"
        /// and code "Y" give "X.Y". OnSetTopic compares the topic parameter against this value.
        /// </summary>
        private string m_strClassTypeInfoCode = "";
        /// <summary>
        /// Collects the symbols to query. ProcessUnderlyingSymbol and AddSymbolToHashSet add to it,
        /// and the same instance is passed to every filter page and to QueryPosition. Nothing here
        /// clears it, so later class types add to the symbols of earlier ones.
        /// </summary>
        private readonly HashSet<string> m_arrQuerySymbolHashSet = new HashSet<string>();

        /// <summary>
        /// Taken once in the constructor. It serves as the view's identity in log lines and is
        /// handed to the view model and to each filter page.
        /// </summary>
        private int hashCode;

        /// <summary>
        /// Holds the two checkable setting-menu items built by SetMenuItem, told apart by their
        /// Tag: "PositionAndSimPosition" or "RiskMatrix".
        /// </summary>
        private readonly List<MenuItem> m_arrMenuItem = new List<MenuItem>();

        /// <summary>
        /// Set by the first UpdateComponent call, so the menu is built and the stored switches are
        /// applied only once per view.
        /// </summary>
        private bool m_bIsChangedComponent;

        /// <summary>
        /// Keeps the DG_Main children that IsShowPositionUI detaches, so that they can be added
        /// back in their original order.
        /// </summary>
        private readonly Dictionary<string, UIElement> m_mapBackComponent = new Dictionary<string, UIElement>();

        private readonly BooleanToVisibilityConverter booleanToVisibilityConverter = new BooleanToVisibilityConverter();
        private readonly IEventPlatform m_objSelectSymbolEventPlatform;
        private readonly IEventPlatform m_objColumnDisplayIndexChangedEventPlatform;
        private readonly IEventPlatform m_objColumnVisibleEventPlatform;

        /// <summary>
        /// Found on Loaded. simTabControl_PreviewMouseWheel scrolls it sideways and does nothing
        /// while it is null.
        /// </summary>
        private ScrollViewer? simTabControlScrollViewer;

        public PositionAnalyzerView()
        {
            InitializeComponent();
            hashCode = GetHashCode();
            // Both column channels are subscribed before the view model and the pages exist. Their
            // handlers only queue grid work on the dispatcher.
            m_objColumnDisplayIndexChangedEventPlatform = PositionAnalyzerModule.m_objEventPlatformFactory!.FetchEventPlatform("PositionAnalyzer.ColumnDisplayIndexChanged");
            m_objColumnDisplayIndexChangedEventPlatform.Subscribe(OnRefreshColumnDisplayIndex);
            m_objColumnVisibleEventPlatform = PositionAnalyzerModule.m_objEventPlatformFactory!.FetchEventPlatform("PositionAnalyzer.ColumnVisibleChanged");
            m_objColumnVisibleEventPlatform.Subscribe(OnRefreshColumnVisible);
            viewModel = new PositionAnalyzerViewModel(this, hashCode);

            // 產生PositionFilterViewModel
            // 增加設定數量
            if (!int.TryParse(PositionAnalyzerModule.m_objII4FrameworkService!.GetAppCommonProperty("SimPositionPageCount", "3"), out int iCount))
            {
                // A stored value that is not an integer falls back to three pages.
                iCount = 3;
            }
            // Each pass adds one page with a 1-based index. The selection below reads entry 0, so
            // the configured count must be at least one.
            for (int i = 0; i < iCount; i++)
            {
                AddSimPositionFilter();
            }

            // Page 0 is both the selected tab index and the filter view model that
            // OnSymbolSelected adds new simulated positions to.
            viewModel.SimPageSelectedIndex = 0;
            viewModel.SelectedPositionsFilterViewModel = m_arrPositionsFilterViewModels[0];

            // 設定ViewModel
            DataContext = viewModel;

            // Product-selector picks come back on the quote-search channel. OnSymbolSelected keeps
            // only those whose Guid matches this widget's channel.
            m_objSelectSymbolEventPlatform = PositionAnalyzerModule.m_objEventPlatformFactory!.FetchEventPlatform(EventPlatformChannelEnum.QuoteSearch);
            m_objSelectSymbolEventPlatform.Subscribe(OnSymbolSelected);

            // 監聽SymbolInfoService是否有啟動
            m_objSymbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;

            // 增加R3-Gamma與Theta輸出開關
            m_objQuoteService.OnSetTopic += OnSetTopic;
            // Only this topic is subscribed here. OnSetTopic also reacts to App_ShortDollarGreeks
            // whenever the quote service raises that topic.
            m_objQuoteService.TopicSub("App_UpdateGreeksSetting");

            // Only the real-position grid gets the reorder handler at this point. The simulated
            // grid sits in the tab template and gets the handler from
            // ProcessRefreshColumnDisplayIndex after Loaded.
            dataGrid_Position.ColumnReordered += DataGrid_ColumnReordered;
            // Children 2 and 1 of DG_Main are stored by key before anything removes them, so
            // IsShowPositionUI can add them back. These indices follow the child order declared
            // for DG_Main.
            m_mapBackComponent["PositionAndSimPosition"] = DG_Main.Children[2];
            m_mapBackComponent["MainSplit"] = DG_Main.Children[1];
            // Loaded is where the simulated grid and the tab scroll viewer become reachable.
            Loaded += PositionAnalyzerView_Loaded;

            // 語言
            col_EndTheoryByTrade.Header = ((string)I4Framework.Func.GetResource("PositionAnalyzer.EndTheoryByTrade", "逐笔到期")).ToString();
            // Each header comes from the resource lookup, with the given text used as the
            // fallback.
            col_TheoPnLByTrade.Header = ((string)I4Framework.Func.GetResource("PositionAnalyzer.TheoPnLByTrade", "理论盈亏(逐笔)")).ToString();
            col_Theory.Header = ((string)I4Framework.Func.GetResource("PositionAnalyzer.Theory", "理论盈亏")).ToString();
            col_FloatProfitByDate.Header = ((string)I4Framework.Func.GetResource("PositionAnalyzer.FloatProfitByDate", "逐日浮盈")).ToString();
        }

        /// <summary>
        /// 新增模擬部位
        /// </summary>
        private void AddSimPositionFilter()
        {
            try
            {
                // The page index is 1-based: with two pages already present, the new page gets
                // index 3.
                int iPageIndex = m_arrPositionsFilterViewModels.Count + 1;
                // Row names for this index are created before the filter view model that is built
                // with the same index.
                RowName.CreateNewSimPage(iPageIndex);
                var newSimPositionFilter = new PositionsFilterViewModel(iPageIndex, viewModel, hashCode);
                // A page's request to open the product selector is routed to OnOpenSymbolSelector,
                // which needs a class type to have been applied first.
                newSimPositionFilter.OpenSymbolSelector += OnOpenSymbolSelector;
                m_arrPositionsFilterViewModels.Add(newSimPositionFilter);

                // If this call throws, the exception is logged and the page stays in the local
                // list without being registered with the view model.
                viewModel.AddPositionsFilter(newSimPositionFilter);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void PositionAnalyzerView_Loaded(object sender, RoutedEventArgs e)
        {
            // The simulated grid lives in simTabControl's template, so it can only be found after
            // load. FindChild returns the first DataGrid with that name in depth-first order.
            dataGrid_SimPosition = FindChild<DataGrid>(simTabControl, "dataGrid_SimPosition")!;

            try
            {
                // If no scroll viewer is found, the failure is logged and the wheel handler stays
                // inert.
                simTabControlScrollViewer = GetScrollViewer(simTabControl)!;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // Passing null reapplies the stored column order and visibility to both grids, now
            // that the simulated grid exists.
            OnRefreshColumnDisplayIndex(null);
            OnRefreshColumnVisible(null);
        }

        // 增加R3-Gamma與Theta輸出開關
        private void OnSetTopic(string strTopic, int iParam, string strParam, object objParam)
        {
            // 當TCore有重新取greeks設定值時
            if (strTopic == "App_UpdateGreeksSetting")
            {
                // An empty parameter applies to every widget. Otherwise, only the widget whose
                // m_strClassTypeInfoCode equals the parameter rebuilds its month list and
                // re-queries.
                if (strParam == "" || strParam == m_strClassTypeInfoCode)
                {
                    WriteLog("App_UpdateGreeksSetting");
                    // The month list is rebuilt before the delayed query, so the query sees the
                    // new greeks settings.
                    viewModel.CreateSymbolMonthList(m_objClassTypeInfo!);
                    viewModel.RunDelayQuery();
                }
            }

            // 當TCore短天期短美金有改變時
            if (strTopic == "App_ShortDollarGreeks")
            {
                // Any parameter on this topic triggers the view model's delayed query.
                viewModel.RunDelayQuery();
            }
        }

        private void SymbolInfoService_ServiceReady()
        {
            // 為解決先呼叫SetSettingString，再呼叫此事件，導致移項錯誤問題
            if (!string.IsNullOrEmpty(settings))
            {
                // Runs on the UI thread because ApplySettingString touches controls. The pending
                // string is cleared only after a successful apply, so a failure leaves it in
                // place.
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        WriteLog();
                        ApplySettingString(settings);
                        settings = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                });
            }
        }

        /// <summary>
        /// Packs the view-model state, the current class-type codes, the what-if table, the two
        /// menu switches and the Tag into a LayoutSetting, then serializes it. ApplySettingString
        /// reads the same fields back.
        /// </summary>
        public override string GetSettingString()
        {
            // 取得視窗的設定
            var setting = new LayoutSetting();
            // Row 0 of the what-if table holds titles and row 1 holds day counts. Each later row
            // holds one decimal per column, and the row is named by its Header.
            var table = viewModel.ChartParameters!.WhatIfSetting!.SettingTable;
            setting.ChartParameters = viewModel.ChartParameters;
            // If no class type has been applied yet, the exchange, the code and the type are saved
            // empty, and the layout needs them to restore it.
            setting.ExchangeCode = m_objClassTypeInfo?.ExchangeInfo.Code ?? string.Empty;
            setting.ClassTypeCode = m_objClassTypeInfo?.Code ?? string.Empty;
            setting.SymbolType = m_objClassTypeInfo?.SymbolType.ToString() ?? string.Empty;
            setting.IsAutoRefresh = viewModel.IsAutoRefresh;
            setting.AutoRefreshSecond = viewModel.AutoRefreshSecond;
            setting.LineStyleManager = viewModel.LineStyleManager;
            setting.SelectedSymbol = viewModel.SelectedSymbol;
            setting.TopBarSelectedSymbol = viewModel.TopBarSelectedSymbol;
            setting.SimPageSelectedIndex = viewModel.SimPageSelectedIndex;

            // A non-empty table must have both the title row and the day row. Each column i
            // becomes one JSON object with Title and Day from rows 0 and 1, plus one property per
            // later row named by that row's Header. For example, rows A and B over two columns
            // yield an array of two objects, each with Title, Day, A and B.
            if (table.Count != 0)
            {
                var rowTitle = table[0];
                var rowDay = table[1];
                JArray? arrJson = new JArray();
                for (int i = 0; i < rowTitle.Content.Count; i++)
                {
                    JObject? monthJson = new JObject();
                    // The casts assume one cell type per row: titles, then integer days, then
                    // decimals. Any other type gives null, and the dereference below throws.
                    var titleContent = rowTitle.Content[i] as TitleCellViewModel;
                    var dayContent = rowDay.Content[i] as IntegerUpDownCellViewModel;
                    monthJson["Title"] = titleContent!.Value;
                    monthJson["Day"] = dayContent!.Value;
                    for (int j = 2; j < table.Count; j++)
                    {
                        var rowCellContent = table[j].Content[i] as DecimalUpDownCellViewModel;
                        monthJson[table[j].Header] = rowCellContent!.Value;
                    }
                    arrJson.Add(monthJson);
                }
                // 以每個月份為單位的歷史資訊
                setting.WhatIfSettingByMonth = arrJson.ToString(Newtonsoft.Json.Formatting.None);
            }

            // Menu switches are saved from the current check state. Before UpdateComponent has
            // built the items the list is empty, and both flags keep whatever LayoutSetting starts
            // them with.
            for (int i = 0; i < m_arrMenuItem.Count; i++)
            {
                switch (m_arrMenuItem[i].Tag.ToString())
                {
                    case "PositionAndSimPosition":
                        setting.IsShowPosition = m_arrMenuItem[i].IsChecked;
                        break;

                    case "RiskMatrix":
                        setting.IsShowRiskMatrix = m_arrMenuItem[i].IsChecked;
                        break;
                }
            }
            try
            {
                // Tag holds the class-type name set by ApplyClassTypeInfo, and ApplySettingString
                // passes it to ChangeTitle.
                setting.Tag = Tag == null ? string.Empty : Tag.ToString()!;
            }
            catch (Exception ex)
            {
                setting.Tag = string.Empty;
                WriteLog($"{ex}");
            }

            var strSetting = setting.Serializable();
            WriteLog(strSetting);
            return strSetting;
        }

        public override void SetSettingString(string setting)
        {
            WriteLog(setting);
            // Empty input is ignored and the current state is left untouched.
            if (string.IsNullOrEmpty(setting)) return;

            // Until the service is ready the class type cannot be looked up. The string is stored
            // instead, and only the most recent one is kept for ServiceReady.
            if (m_objSymbolInfoService.IsSymbolInfoServiceReady)
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ApplySettingString(setting);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                });
            }
            else
            {
                settings = setting;
            }
        }

        /// <summary>
        /// Restores a layout in a fixed order. It resolves the class type, rebuilds the what-if
        /// table inside the deserialized ChartParameters and hands parameters and symbols to the
        /// view model. It then applies the class type, followed by the menu switches, line styles,
        /// refresh options, page index and title.
        /// </summary>
        private void ApplySettingString(string strSetting)
        {
            var setting = new LayoutSetting().Deserializable<LayoutSetting>(strSetting);
            var objClassTypeInfo = m_objSymbolInfoService.GetClassTypeInfo(setting.ExchangeCode, setting.ClassTypeCode, setting.SymbolType);
            // If the exchange, class code and type do not resolve, the restore stops before
            // anything changes.
            if (objClassTypeInfo is null)
            {
                WriteLog("ClassTypeInfo is null, ExchangeCode:" + setting.ExchangeCode + ", ClassTypeCode:" + setting.ClassTypeCode + ", SymbolType:" + setting.SymbolType);
                return;
            }
            WriteLog($"ClassTypeInfo:{objClassTypeInfo}, setting:{strSetting}");

            if (!string.IsNullOrEmpty(setting.WhatIfSettingByMonth))
            {
                var jsonArray = JsonHelper.TryParseJArray(setting.WhatIfSettingByMonth);
                var table = setting.ChartParameters.WhatIfSetting!.SettingTable;
                // Holds one row per month, keyed by the month string without its first two
                // characters; for example, "AB1234" gives "1234". The SortedDictionary keeps the
                // keys in default string sort order, and the rows are added to the table in that
                // order.
                var monthContentDic = new SortedDictionary<string, WhatIfRow>();
                var rowTitle = new WhatIfRow();
                var rowDay = new WhatIfRow();

                // Two months whose trimmed strings match share one row, because the later
                // assignment replaces the earlier entry.
                foreach (var symbol in objClassTypeInfo!.MonthList)
                {
                    string titleStr = symbol.Substring(2);
                    monthContentDic[titleStr] = new WhatIfRow()
                    {
                        Header = titleStr,
                        Content = new ObservableCollection<BaseCellViewModel>(),
                    };
                }

                // The table is cleared and rebuilt as the title row, the day row and then the
                // month rows, which is the layout GetSettingString reads.
                table.Clear();
                table.Add(rowTitle);

                rowTitle.Content = new ObservableCollection<BaseCellViewModel>();
                rowDay.Header = m_objLanguageSupport.GetString(new string[] { "PositionAnalyzer.Day" }) ?? "";
                rowDay.Content = new ObservableCollection<BaseCellViewModel>();

                table.Add(rowDay);
                // Each saved JSON object adds one column: a title cell, a day cell and one cell in
                // every month row, so all rows keep the same length. A month missing from the
                // object gets 0. For example, an object holding only "1234": 2.5 over months 1234
                // and 1235 fills 2.5 and 0.
                foreach (JObject setTmp in jsonArray)
                {
                    var title = new TitleCellViewModel();
                    var day = new IntegerUpDownCellViewModel();

                    rowTitle.Content.Add(title);
                    title.Value = JsonHelper.GetSafeJsonStringData(setTmp, "Title", "");

                    rowDay.Content.Add(day);
                    day.Value = JsonHelper.GetSafeJsonIntegerData(setTmp, "Day");

                    foreach (var month in monthContentDic)
                    {
                        var percent = new DecimalUpDownCellViewModel();
                        string strMonth = month.Key;
                        if (setTmp[strMonth] != null)
                        {
                            // The explicit conversion throws if the stored token cannot be
                            // converted to decimal, and the exception leaves this method.
                            percent.Value = (decimal)setTmp[strMonth]!;
                            month.Value.Content.Add(percent);
                        }
                        else
                        {
                            percent.Value = 0m;
                            month.Value.Content.Add(percent);
                        }
                    }
                }

                foreach (var month in monthContentDic)
                {
                    table.Add(month.Value);
                }
            }

            // The rows were rebuilt inside this ChartParameters object, which then becomes the
            // view model's.
            if (setting.ChartParameters != null)
            {
                viewModel.ChartParameters = setting.ChartParameters;
            }

            if (setting.SelectedSymbol is not null)
            {
                viewModel.SelectedSymbol = setting.SelectedSymbol;
            }

            if (setting.TopBarSelectedSymbol is not null)
            {
                viewModel.TopBarSelectedSymbol = setting.TopBarSelectedSymbol;
            }

            // ApplyClassTypeInfo runs UpdateComponent, which on its first call builds the menu
            // items from the user-setting file. The loop below overrides those checks with the
            // layout's values, so it must come after this call.
            ApplyClassTypeInfo(objClassTypeInfo);

            for (int i = 0; i < m_arrMenuItem.Count; i++)
            {
                switch (m_arrMenuItem[i].Tag.ToString())
                {
                    case "PositionAndSimPosition":
                        m_arrMenuItem[i].IsChecked = setting.IsShowPosition;
                        break;

                    case "RiskMatrix":
                        m_arrMenuItem[i].IsChecked = setting.IsShowRiskMatrix;
                        break;
                }

                // OnMenuClick applies each check to the layout grids and writes it back to the
                // user-setting file.
                OnMenuClick(m_arrMenuItem[i], null!);
            }

            // Display types above PositionAndSIMs are clamped to it on the deserialized
            // parameters, after those parameters were assigned to the view model.
            if (setting.ChartParameters.DisplayType > DisplayTypeEnum.PositionAndSIMs)
            {
                setting.ChartParameters.DisplayType = DisplayTypeEnum.PositionAndSIMs;
            }

            if (setting.LineStyleManager != null)
            {
                viewModel.LineStyleManager = setting.LineStyleManager;
            }

            viewModel.IsAutoRefresh = setting.IsAutoRefresh;
            viewModel.AutoRefreshSecond = setting.AutoRefreshSecond;

            // The page index is restored after the class type has reached every page.
            viewModel.SimPageSelectedIndex = setting.SimPageSelectedIndex;

            ChangeTitle(setting.Tag);
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Any other parameter type is only logged.
            if (parameter is ClassTypeInfo objClassTypeInfo)
            {
                ApplyClassTypeInfo(objClassTypeInfo);
            }
            else
            {
                WriteLog("parameter is not ClassTypeInfo.");
            }
        }

        protected override void OnEventPlatformMessage(object? obj)
        {
            // Handles only AddNewTab messages for this widget's channel that carry a non-empty
            // class-type list. If no class type is shown yet, or the message is not marked as a
            // new tab, the first entry is applied here and the rest open as extra tabs. Otherwise
            // every entry opens in its own tab, with true passed only for the first; for example,
            // three entries give three tabs flagged true, false, false.
            if (obj is EventPlatformArgs evt)
            {
                if (evt.Guid != channel) return;

                if (evt is AddNewTabEventPlatformArgs addNewTabEventPlatformArgs)
                {
                    bool bIsAddNewTab = addNewTabEventPlatformArgs.IsAddNewTab;

                    if (evt.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                    {
                        var arrClassTypeInfo = evt.Args as List<ClassTypeInfo>;

                        if (arrClassTypeInfo != null && arrClassTypeInfo.Count > 0)
                        {
                            if (m_objClassTypeInfo == null || !bIsAddNewTab)
                            {
                                ApplyClassTypeInfo(arrClassTypeInfo[0]);

                                for (int i = 1; i < arrClassTypeInfo.Count; i++)
                                {
                                    MdiWindow!.AddTab(arrClassTypeInfo[i], arrClassTypeInfo[i].Name, false);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < arrClassTypeInfo.Count; i++)
                                {
                                    MdiWindow!.AddTab(arrClassTypeInfo[i], arrClassTypeInfo[i].Name, i == 0);
                                }
                            }

                            return;
                        }
                    }
                }
            }
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            var objClassTypeInfo = openWidgetEventPlatformArgs.ClassTypeInfo;
            // A missing class type is only logged, and the widget keeps its current state.
            if (objClassTypeInfo != null)
            {
                ApplyClassTypeInfo(objClassTypeInfo);
            }
            else
            {
                WriteLog("ClassTypeInfo is null");
            }
        }

        private void ApplyClassTypeInfo(ClassTypeInfo? objClassTypeInfo)
        {
            // A null class type is logged and shown in a message box, and nothing else changes.
            if (objClassTypeInfo is null)
            {
                WriteLog("ClassTypeInfo is null.");
                MessageBox.Show("ClassTypeInfo is null.");
                return;
            }

            m_objClassTypeInfo = objClassTypeInfo;
            m_strClassTypeInfoCode = objClassTypeInfo.ExchangeInfo.Code + "." + objClassTypeInfo.Code;

            // 針對代現貨代號轉換
            string strSymbolUnderlying = ProcessUnderlyingSymbol(objClassTypeInfo!);
            // Every page and the QueryPosition call share this fresh id.
            var queryId = Guid.NewGuid().ToString();
            foreach (var filterViewModel in m_arrPositionsFilterViewModels)
            {
                filterViewModel.RegisterAll();
                filterViewModel.SetClassTypeInfo(m_objClassTypeInfo, m_objClassTypeInfoForFuture, strSymbolUnderlying);
                filterViewModel.SetQueryInfo(queryId, m_arrQuerySymbolHashSet);
            };

            // Runs on a pool thread, and the two queries run one after the other within it.
            Task.Run(() =>
            {
                // 一定要先輸出明細
                PositionAnalyzerModule.m_objOrderService!.QuerySimPosition();

                PositionAnalyzerModule.m_objOrderService!.QueryPosition("", "", "", m_arrQuerySymbolHashSet, queryId.ToString());
            });

            viewModel.SetClassTypeInfo(m_objClassTypeInfo);

            // Tag is set on the UI thread, and GetSettingString saves it as the layout's Tag.
            Dispatcher.Invoke(() =>
            {
                string classTypeInfoName = objClassTypeInfo.Name;
                Tag = classTypeInfoName;
                return classTypeInfoName;
            });

            // Builds the menu on the first class type only; later calls return at once.
            UpdateComponent();
        }

        /// <summary>
        /// Adds every symbol of the class type to m_arrQuerySymbolHashSet and, for options, the
        /// futures underlying of every month in MonthList. SymbolInfoHashSet must be non-empty,
        /// because First() is called on it.
        /// </summary>
        private void AddSymbolToHashSet(ClassTypeInfo objClassTypeInfo)
        {
            var strSymbol = objClassTypeInfo.SymbolInfoHashSet.First().Symbol;

            string strSymbolUnderlying = TCoreAPI.Util.GetUnderlying(strSymbol);

            // 商品為選擇權，需額外訂閱期貨報價
            if (objClassTypeInfo.SymbolType == SymbolType.Options)
            {
                // 注意個股選擇權代碼，且個股評價偏離為負
                var arrSymbol = objClassTypeInfo.MonthList;
                // 非TCore代號融合週選
                var strOptionSymbol = objClassTypeInfo.SymbolInfoHashSet.Where(i => ((OptionSymbolInfo)i).Adj != "A").First().Symbol;

                // Needs at least one symbol whose Adj is not "A" and all symbols to be
                // OptionSymbolInfo. The chosen symbol must have at least four dot-separated parts,
                // which form the base of the rebuilt month symbols.
                var arrSymbolTmp = strOptionSymbol.Split('.');
                var strOptionSymbolTmp = arrSymbolTmp[0] + "." + arrSymbolTmp[1] + "." + arrSymbolTmp[2] + "." + arrSymbolTmp[3];
                var bIsWeekly = false;
                // Months are walked in MonthList order, and bIsWeekly tracks whether the previous
                // month changed the root. For an entry containing W, the fourth part becomes TX
                // plus the entry's last character, and the symbol ends with the text before W.
                // With parts P0.P1.P2.P3 and month "abcWd", the result is P0.P1.P2.TXd.abc. A
                // plain month before any weekly one keeps P3, and the first plain month after a
                // weekly one resets the fourth part to TXO.
                foreach (var item in arrSymbol)
                {
                    if (item.Contains("W"))
                    {
                        bIsWeekly = true;
                        strOptionSymbolTmp = string.Format("{0}.{1}.{2}.TX{3}", arrSymbolTmp[0], arrSymbolTmp[1], arrSymbolTmp[2], item.Last());
                        strOptionSymbol = strOptionSymbolTmp + "." + item.Substring(0, item.IndexOf('W'));
                    }
                    else
                    {
                        if (bIsWeekly)
                        {
                            bIsWeekly = false;
                            strOptionSymbolTmp = arrSymbolTmp[0] + "." + arrSymbolTmp[1] + "." + arrSymbolTmp[2] + "." + "TXO";
                        }
                        strOptionSymbol = strOptionSymbolTmp + "." + item;
                    }

                    // Each rebuilt option symbol is mapped to its futures underlying, and months
                    // sharing one underlying collapse in the set.
                    var strFuturesUnderlyingSymbol = TCoreAPI.Util.GetUnderlying_F(strOptionSymbol);
                    m_arrQuerySymbolHashSet.Add(strFuturesUnderlyingSymbol);
                }
            }

            // 訂閱ATM行權價選擇權商品
            foreach (var obj in objClassTypeInfo.SymbolInfoHashSet)
            {
                // Every symbol of the class type is added as well, for options and for other types
                // alike.
                m_arrQuerySymbolHashSet.Add(obj.Symbol);
            }
        }

        private string ProcessUnderlyingSymbol(ClassTypeInfo objClassTypeInfo)
        {
            // Returns the underlying text passed to the filter pages, or an empty string when the
            // class type has no symbols. It also fills m_arrQuerySymbolHashSet and may set
            // m_objClassTypeInfoForFuture.
            if (objClassTypeInfo.SymbolInfoHashSet is null)
            {
                WriteLog("SymbolInfoHashSet is null");
                return "";
            }

            if (objClassTypeInfo.SymbolInfoHashSet.Count == 0)
            {
                WriteLog("SymbolInfoHashSet count is 0");
                return "";
            }

            // 根據SymbolInfoHashSet內某個HOT = true的Symbol, 找期貨商品
            var strSymbol = objClassTypeInfo.SymbolInfoHashSet.First().Symbol;

            // The first symbol whose parsed month equals HOT replaces the fallback taken from
            // First(). If no symbol matches, the first symbol stays.
            foreach (var objSymbolInfo in objClassTypeInfo.SymbolInfoHashSet)
            {
                if (objSymbolInfo.Symbol.ParseTCoreSymbol().Month == objClassTypeInfo.HOT)
                {
                    strSymbol = objSymbolInfo.Symbol;
                    break;
                }
            }

            // 計算底層代號
            var strSymbolUnderlying = TCoreAPI.Util.GetUnderlying(strSymbol);

            #region 處理國內私募-線上底層

            // 商品分類：類別：股票指數➝交易所：私募期貨-線上 國內私募-UA股指，沒有期貨或是反向指數商品，直接使用標的物，會錯誤讀取商品檔
            var strUnderlying_F = TCoreAPI.Util.GetUnderlying_F(strSymbol);
            var objSymbol = strUnderlying_F.ParseTCoreSymbol();
            // Exchanges starting with U_ use the underlying itself and leave
            // m_objClassTypeInfoForFuture as an earlier call set it. Other exchanges look up the
            // futures class type by exchange and variety.
            if (objSymbol.Exchange.StartsWith("U_"))
            {
                objSymbol = strSymbolUnderlying.ParseTCoreSymbol();
            }
            else
            {
                // 反向指數不找指數，直接找期貨
                m_objClassTypeInfoForFuture = PositionAnalyzerModule.m_objSymbolInfoService!.GetClassTypeInfo(objSymbol.Exchange, objSymbol.Variety, SymbolType.Futures.ToString());
                // 避免ExpiryDate是null，找不到正確到期年月
                if (m_objClassTypeInfoForFuture != null)
                {
                    AddSymbolToHashSet(m_objClassTypeInfoForFuture);
                }
            }
            #endregion 處理國內私募-線上底層

            // 商品Symbol
            AddSymbolToHashSet(objClassTypeInfo);

            // The raw underlying is added on both branches.
            m_arrQuerySymbolHashSet.Add(strSymbolUnderlying);

            // The returned text comes from objSymbol: the underlying on the U_ branch, and the
            // futures underlying otherwise.
            return objSymbol.ToString();
        }

        private void UpdateComponent()
        {
            if (m_bIsChangedComponent)
            {
                return;
            }

            // 更換已選擇商品，導致儲存格切換方式消失
            m_bIsChangedComponent = true;
            WriteLog();

            // 因儲存格切換方式，Menu還沒生出來，因此要先生出來，再儲存格切換方式，否則重新開啟才會改成切換時知儲存格類型
            Dispatcher.Invoke(() =>
            {
                // Both flags are read before SetMenuItem, because SetMenuItem pushes its default
                // checks through OnMenuClick. That call writes the defaults back and would
                // overwrite the stored values. An absent key falls back to True; any stored text
                // other than true or false makes bool.Parse throw out of the dispatcher call.
                bool bIsShowPosition = bool.Parse(TCoreAPI.Util.ReadString("PositionAnalyzer", "IsShowPositionUI", "True", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024));

                bool bIsShowRiskMatrix = bool.Parse(TCoreAPI.Util.ReadString("PositionAnalyzer", "IsShowRiskMatrix", "True", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024));

                WriteLog($"IsShowPosition:{bIsShowPosition}, IsShowRiskMatrix:{bIsShowRiskMatrix}");
                SetMenuItem();
                for (int i = 0; i < m_arrMenuItem.Count; i++)
                {
                    switch (m_arrMenuItem[i].Tag.ToString())
                    {
                        case "PositionAndSimPosition":
                            m_arrMenuItem[i].IsChecked = bIsShowPosition;
                            break;

                        case "RiskMatrix":
                            m_arrMenuItem[i].IsChecked = bIsShowRiskMatrix;
                            break;
                    }

                    OnMenuClick(m_arrMenuItem[i], null!);
                }

                return;
            });
        }

        private void IsShowPositionUI(bool bIsShow)
        {
            // Showing the position panel gives a 5:5 star split, and hiding it gives 10:0 and
            // detaches the MainSplit and position children. The child-count guards stop repeated
            // calls from adding or removing twice. The choice is then written to the user-setting
            // file.
            if (bIsShow)
            {
                DG_Main.ColumnDefinitions[0].Width = new GridLength(5, GridUnitType.Star);
                DG_Main.ColumnDefinitions[1].Width = new GridLength(5, GridUnitType.Star);

                if (DG_Main.Children.Count == 1)
                {
                    DG_Main.Children.Add(m_mapBackComponent["MainSplit"]);
                    DG_Main.Children.Add(m_mapBackComponent["PositionAndSimPosition"]);
                }
            }
            else
            {
                DG_Main.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
                DG_Main.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);

                if (DG_Main.Children.Count == 3)
                {
                    // Index 2 is removed before index 1, so the second index still points at the
                    // MainSplit child.
                    DG_Main.Children.RemoveAt(2);
                    DG_Main.Children.RemoveAt(1);
                }
            }

            TCoreAPI.Util.WriteString("PositionAnalyzer", "IsShowPositionUI", bIsShow.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
        }

        private void IsShowRiskMatrix(bool bIsShow)
        {
            // Showing the risk matrix gives rows of 6 star, auto and 4 star. Hiding it gives the
            // first row all the space, at 10:0:0. If this throws, the failure is logged and the
            // setting is not written.
            try
            {
                if (bIsShow)
                {
                    DG_LeftUI.RowDefinitions[0].Height = new GridLength(6, GridUnitType.Star);
                    DG_LeftUI.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
                    DG_LeftUI.RowDefinitions[2].Height = new GridLength(4, GridUnitType.Star);
                }
                else
                {
                    DG_LeftUI.RowDefinitions[0].Height = new GridLength(10, GridUnitType.Star);
                    DG_LeftUI.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
                    DG_LeftUI.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
                }

                TCoreAPI.Util.WriteString("PositionAnalyzer", "IsShowRiskMatrix", bIsShow.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void SetMenuItem()
        {
            // Builds the two switches, position (checked) and risk matrix (unchecked), applies
            // each default at once through OnMenuClick, and hands the list to the MDI window. Each
            // call appends two more items, so it relies on UpdateComponent's one-time guard.
            try
            {
                MenuItem menuItem = null!;

                menuItem = new MenuItem();
                menuItem.IsCheckable = true;
                menuItem.IsChecked = true;
                menuItem.Header = PositionAnalyzerModule.m_objLanguageSupport!.GetString(new string[] { "PositionAnalyzer.PositionAndSimPosition" });
                menuItem.Tag = "PositionAndSimPosition";
                menuItem.Click += OnMenuClick;
                OnMenuClick(menuItem, null!);
                m_arrMenuItem.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.IsCheckable = true;
                menuItem.IsChecked = false;
                menuItem.Header = PositionAnalyzerModule.m_objLanguageSupport!.GetString(new string[] { "PositionAnalyzer.RiskMatrix" });
                menuItem.Tag = "RiskMatrix";
                menuItem.Click += OnMenuClick;
                OnMenuClick(menuItem, null!);
                m_arrMenuItem.Add(menuItem);

                mdiWindow?.SetSettingItem(m_arrMenuItem);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnMenuClick(object sender, RoutedEventArgs e)
        {
            // Serves both menu clicks and code that passes an item directly with null event args.
            // Unknown tags do nothing.
            try
            {
                if (sender is MenuItem menuItem && menuItem.Tag is not null)
                {
                    switch (menuItem.Tag.ToString())
                    {
                        case "PositionAndSimPosition":
                            IsShowPositionUI(menuItem.IsChecked);
                            break;

                        case "RiskMatrix":
                            IsShowRiskMatrix(menuItem.IsChecked);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public override void Dispose()
        {
            // Unsubscribes every handler the constructor attached before disposing the base and
            // the view model.
            m_objSelectSymbolEventPlatform.Unsubscribe(OnSymbolSelected);
            m_objSymbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            m_objQuoteService.OnSetTopic -= OnSetTopic;
            m_objColumnDisplayIndexChangedEventPlatform.Unsubscribe(OnRefreshColumnDisplayIndex);
            m_objColumnVisibleEventPlatform.Unsubscribe(OnRefreshColumnVisible);

            base.Dispose();
            viewModel.Dispose();
        }

        private void OnReload(object sender, RoutedEventArgs e)
        {
            WriteLog();
            viewModel.RunDelayQuery();
        }

        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Hides the IS_VISIBLE and SHOW_SWITCH_BUTTON columns. GAP becomes a template column
            // with a switch button and text, and every other text column is restyled. All bindings
            // use the indexer path [name], so row items are read by column name.
            if (e.PropertyName == ColumnName.IS_VISIBLE || e.PropertyName == ColumnName.SHOW_SWITCH_BUTTON)
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            else if (e.PropertyName == ColumnName.GAP)
            {
                // The GAP cell's text color comes from the shared converter, which gets the column
                // name as its parameter.
                var cellModelStyle = new Style(typeof(DataGridCell));
                cellModelStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.Transparent));
                cellModelStyle.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.Transparent));
                cellModelStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                    new Binding($"[{e.PropertyName}]")
                    {
                        Converter = greeksDataGridCellForegroundConverter,
                        ConverterParameter = e.PropertyName,
                    }));

                var column = new DataGridTemplateColumn
                {
                    Header = "",
                    CellStyle = cellModelStyle,
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    CanUserSort = false,
                    CanUserResize = false
                };

                //CellModel 定義
                var optionPriceModelDataFactory = new FrameworkElementFactory(typeof(StackPanel));
                optionPriceModelDataFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                optionPriceModelDataFactory.SetValue(StackPanel.VerticalAlignmentProperty, VerticalAlignment.Center);

                var switchPnLTypeButtonTmp = new FrameworkElementFactory(typeof(Button));
                switchPnLTypeButtonTmp.SetValue(Button.ContentProperty, "Switch");
                switchPnLTypeButtonTmp.SetValue(Button.StyleProperty, FindResource("SwitchPnlButtonWithIconStyle"));

                // The button shows only in rows whose SHOW_SWITCH_BUTTON value converts to
                // visible.
                switchPnLTypeButtonTmp.SetValue(Button.VisibilityProperty, new Binding($"[{ColumnName.SHOW_SWITCH_BUTTON}]") { Converter = booleanToVisibilityConverter });
                switchPnLTypeButtonTmp.SetValue(TextBlock.ForegroundProperty,
                    new Binding($"[{e.PropertyName}]")
                    {
                        Converter = greeksDataGridCellForegroundConverter,
                        ConverterParameter = e.PropertyName,
                    });

                // Every button built from this template calls Switch_Pnl_Type_Button_Click, and
                // that handler does not look at which row was clicked.
                switchPnLTypeButtonTmp.AddHandler(Button.ClickEvent, new RoutedEventHandler(Switch_Pnl_Type_Button_Click));
                optionPriceModelDataFactory.AppendChild(switchPnLTypeButtonTmp);

                var TextBlockTmp = new FrameworkElementFactory(typeof(TextBlock));
                TextBlockTmp.SetValue(TextBlock.TextProperty, new Binding($"[{e.PropertyName}]"));
                TextBlockTmp.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Left);
                TextBlockTmp.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
                TextBlockTmp.SetValue(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0));
                optionPriceModelDataFactory.AppendChild(TextBlockTmp);
                var cellTemplate = new DataTemplate
                {
                    VisualTree = optionPriceModelDataFactory
                };

                column.CellTemplate = cellTemplate;

                e.Column = column;
            }
            else if (e.Column is DataGridTextColumn column2)
            {
                // Text columns are right-aligned, transparent and colored by the shared converter.
                // Generated columns that are not text columns keep their default form.
                var cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.Transparent));
                cellStyle.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.Transparent));
                cellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                    new Binding($"[{e.PropertyName}]")
                    {
                        Converter = greeksDataGridCellForegroundConverter,
                        ConverterParameter = e.PropertyName,
                    }));

                var elementStyle = new Style(typeof(TextBlock));
                elementStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
                elementStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0)));

                column2.ElementStyle = elementStyle;

                // 修正第一次show多月要選0, 其餘要選2才有顯示問題，對原始欄位選項bind
                column2.Binding = new Binding(e.PropertyName);
                // 修正欄位value不是很長卻佔滿cell寬度，會使用Star-size
                column2.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                column2.CellStyle = cellStyle;

                // The width that ends up applied is Auto, and sorting and resizing are turned off.
                column2.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                column2.CanUserSort = false;
                column2.CanUserResize = false;
                column2.FontSize = 13;
            }
        }

        /// <summary>
        /// 現貨價格切換
        /// </summary>
        private void Switch_Pnl_Type_Button_Click(object sender, RoutedEventArgs e)
        {
            // The switch acts on the view model as a whole.
            viewModel.SwitchPnlType();
        }

        private void comboBox_percent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps 0.5 out of the gap list while the percent is 50 or more, and puts it back
            // below 50. For example, at 60 with gaps 0.5, 1 and 2 and 0.5 selected, the selection
            // first moves to 1 and then 0.5 is removed; back at 20, 0.5 is inserted at the front
            // again. The items must be int and decimal, and any exception is swallowed.
            try
            {
                int iPercent = (int)comboBox_percent.SelectedItem;
                var minValue = 0.5m;
                var data = (decimal)comboBox_gap.Items[0];
                if (iPercent >= 50)
                {
                    if (data == minValue)
                    {
                        if (comboBox_gap.SelectedIndex == 0)
                        {
                            comboBox_gap.SelectedIndex = 1;
                        }
                        comboBox_gap.Items.RemoveAt(0);
                    }
                }
                else if (data != minValue)
                {
                    comboBox_gap.Items.Insert(0, minValue);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnOpenSymbolSelector(List<string> arrSymbol)
        {
            // Opens the product selector for options of the current exchange and class,
            // preselecting arrSymbol. Without a class type it only logs.
            if (m_objClassTypeInfo is not null)
            {
                mdiWindow!.ShowProductSelector(SymbolType.Options.ToString(), m_objClassTypeInfo.ExchangeInfo.Code, m_objClassTypeInfo.Code, 0, arrSymbol);
            }
            else
            {
                WriteLog("ClassTypeInfo is null");
            }
        }

        private void OnSymbolSelected(object? obj)
        {
            // Handles quote-search results for this widget's channel only. Args must be a
            // List<SymbolInfoBase>; the symbols become a new simulated position on the selected
            // page.
            if (obj is EventPlatformArgs evt)
            {
                if (evt.Guid != channel) return;
                var arrSymbol = (evt.Args as List<SymbolInfoBase>)!.Select(i => i.Symbol).ToList();
                WriteLog(string.Join(",", arrSymbol));
                viewModel.SelectedPositionsFilterViewModel!.OnNewSimPosition(arrSymbol);
            }
        }

        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            mdiWindow?.SetSettingItem(m_arrMenuItem);
        }

        private void OnRefreshColumnVisible(object? obj)
        {
            // Reapplies the stored visibility. The simulated grid is skipped until Loaded has
            // found it.
            if (dataGrid_SimPosition != null)
            {
                ProcessRefreshColumnVisible(dataGrid_SimPosition, "SimPositionColumnVisible");
            }
            ProcessRefreshColumnVisible(dataGrid_Position!, "PositionColumnVisible");
        }

        private void ProcessRefreshColumnVisible(DataGrid objDataGrid, string strKey)
        {
            // The stored text is a semicolon-separated list of header:bool pairs; for example,
            // "A:True;B:False" shows column A and collapses B. Headers without a matching column
            // are skipped. A malformed pair throws into the catch, which logs it, and later pairs
            // are not applied. The work is queued on the dispatcher, so callers on any thread can
            // use this.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var strColumnVisible = TCoreAPI.Util.ReadString("PositionAnalyzer", strKey, "", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);

                    if (strColumnVisible != "")
                    {
                        var arrColumnVisible = strColumnVisible.Split(';');

                        foreach (var item in arrColumnVisible)
                        {
                            var arrItem = item.Split(':');
                            foreach (var objColumn in objDataGrid.Columns)
                            {
                                if (objColumn.Header is not null && objColumn.Header.ToString() == arrItem[0])
                                {
                                    bool bIsVisible = bool.Parse(arrItem[1]);
                                    objColumn.Visibility = bIsVisible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }));
        }

        private void OnRefreshColumnDisplayIndex(object? obj)
        {
            ProcessRefreshColumnDisplayIndex(dataGrid_Position!, "PositionColumnDisplayIndex");
            if (dataGrid_SimPosition != null)
            {
                ProcessRefreshColumnDisplayIndex(dataGrid_SimPosition, "SimPositionColumnDisplayIndex");
            }
        }

        private void ProcessRefreshColumnDisplayIndex(DataGrid objDataGrid, string strKey)
        {
            // The stored text lists each column's display index in Columns order, and the
            // dictionary inverts this into a display index to column index map. For example,
            // "2;0;1" gives 0→1, 1→2 and 2→0, so column 1 goes first, then column 2, then column
            // 0. The reorder handler is detached while the order is applied, and it is attached
            // once again afterwards, in the catch too.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var objDataGridColumns = objDataGrid.Columns;
                    var strColumnDisplayIndex = TCoreAPI.Util.ReadString("PositionAnalyzer", strKey, "", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                    objDataGrid.ColumnReordered -= DataGrid_ColumnReordered;
                    if (strColumnDisplayIndex != "")
                    {
                        var dicColumnDisplayIndex = new Dictionary<int, int>();
                        var arrColumnDisplayIndex = strColumnDisplayIndex.Split(';');

                        for (int i = 0; i < arrColumnDisplayIndex.Length; i++)
                        {
                            // A repeated index makes Add throw, and a gap in the indices makes the
                            // lookup below throw; both cases end in the catch.
                            dicColumnDisplayIndex.Add(int.Parse(arrColumnDisplayIndex[i]), i);
                        }

                        for (int i = 0; i < dicColumnDisplayIndex.Count; i++)
                        {
                            if (objDataGrid.Columns.Count > i)
                            {
                                objDataGrid.Columns[dicColumnDisplayIndex[i]].DisplayIndex = i;
                            }
                        }
                    }
                    objDataGrid.ColumnReordered += DataGrid_ColumnReordered;
                }
                catch (Exception ex)
                {
                    objDataGrid.ColumnReordered -= DataGrid_ColumnReordered;
                    objDataGrid.ColumnReordered += DataGrid_ColumnReordered;
                    WriteLog($"{ex}", true);
                }
            }));
        }

        private void DataGrid_ColumnReordered(object? sender, DataGridColumnEventArgs e)
        {
            // Saves the display index of every column, in Columns order, under the key of the grid
            // that raised the event. It then publishes on the shared channel so every subscriber,
            // this view included, reapplies the stored order.
            try
            {
                List<int> arrTmp = new List<int>();
                var objDataGrid = sender as DataGrid;
                string strKey;
                // Any grid other than dataGrid_Position is treated as the simulated grid.
                if (sender is DataGrid && (sender as DataGrid) == dataGrid_Position)
                {
                    strKey = "PositionColumnDisplayIndex";
                }
                else
                {
                    strKey = "SimPositionColumnDisplayIndex";
                }

                foreach (var column in objDataGrid!.Columns)
                {
                    arrTmp.Add(column.DisplayIndex);
                }
                TCoreAPI.Util.WriteString("PositionAnalyzer", strKey, string.Join(";", arrTmp), GlobalDefine.USER_SETTING_PATH, "utf-8");
                m_objColumnDisplayIndexChangedEventPlatform.Publish();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Prefixes every log line with the view's hash code, a fixed class label and the caller's
        /// member name.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCallerName = "") => PositionAnalyzerModule.WriteLog($"[{hashCode}][PositionAnalyzerView]{strCallerName}() {strMsg}", bIsException);

        private void OnSimPositionColumnsSetting(object sender, RoutedEventArgs e)
        {
            // The simulated grid exists only after Loaded, so this does nothing before then.
            if (dataGrid_SimPosition == null)
            {
                return;
            }

            DataGridColumnsView objDataGridColumnsView = new DataGridColumnsView(this, dataGrid_SimPosition!, true);
            // The visibility channel is unsubscribed while the modal dialog is open and subscribed
            // again after it closes. In between, this view does not reload visibility from the
            // file.
            m_objColumnVisibleEventPlatform.Unsubscribe(OnRefreshColumnVisible);
            objDataGridColumnsView.Owner = Window.GetWindow(this);
            objDataGridColumnsView.ShowDialog();
            m_objColumnVisibleEventPlatform.Subscribe(OnRefreshColumnVisible);
        }

        private void OnPositionColumnsSetting(object sender, RoutedEventArgs e)
        {
            // Works the same way as the simulated-grid version, for the real-position grid.
            DataGridColumnsView objDataGridColumnsView = new DataGridColumnsView(this, dataGrid_Position!, false);
            m_objColumnVisibleEventPlatform.Unsubscribe(OnRefreshColumnVisible);
            objDataGridColumnsView.Owner = Window.GetWindow(this);
            objDataGridColumnsView.ShowDialog();
            m_objColumnVisibleEventPlatform.Subscribe(OnRefreshColumnVisible);
        }

        private void dataGrid_SimPosition_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (dataGrid_SimPosition == null)
            {
                return;
            }

            // Builds a column view for the simulated grid without showing it, and uses it only to
            // call SetColumnSetting.
            DataGridColumnsView objDataGridColumnsView = new DataGridColumnsView(this, dataGrid_SimPosition!, true);
            objDataGridColumnsView.Owner = Window.GetWindow(this);
            objDataGridColumnsView.SetColumnSetting();
        }

        private void dataGrid_Position_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // Works the same way for the real-position grid.
            DataGridColumnsView objDataGridColumnsView = new DataGridColumnsView(this, dataGrid_Position!, false);
            objDataGridColumnsView.Owner = Window.GetWindow(this);
            objDataGridColumnsView.SetColumnSetting();
        }

        private void SciChartSurface_MouseEnter(object sender, MouseEventArgs e)
        {
            // The series info panel is visible only while the pointer is over the chart.
            objSeriesInfo.Visibility = Visibility.Visible;
        }

        private void SciChartSurface_MouseLeave(object sender, MouseEventArgs e)
        {
            objSeriesInfo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 尋找VisualTree中指定類型的控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        public static T? FindChild<T>(DependencyObject parent, string childName = "") where T : DependencyObject
        {
            // Searches depth-first and returns the first match. With a name given, a T child with
            // another name is skipped and not searched further down; children that are not T are
            // searched recursively. A null parent gives null.
            if (parent == null) return null;
            T? foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child as T == null)
                {
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

        private void simTabControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (simTabControlScrollViewer != null)
            {
                // Turns wheel motion into horizontal scrolling. Delta is integer-divided by 3, so
                // one notch of 120 moves the offset by 40, and a positive Delta scrolls toward the
                // start.
                simTabControlScrollViewer.ScrollToHorizontalOffset(simTabControlScrollViewer.HorizontalOffset - (e.Delta / 3));
            }
        }

        public static ScrollViewer? GetScrollViewer(UIElement element)
        {
            // Returns the first ScrollViewer found in a depth-first walk, and the loop stops as
            // soon as one is found. A child that is not a UIElement is passed on as null and
            // yields null.
            if (element == null) return null;

            ScrollViewer? scrollViewer = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && scrollViewer == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(element, i);
                }
                else
                {
                    scrollViewer = GetScrollViewer((VisualTreeHelper.GetChild(element, i) as UIElement)!);
                }
            }
            return scrollViewer;
        }

        private void btnAddSimPositionFilter_Click(object sender, RoutedEventArgs e)
        {
            AddSimPositionFilter();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the month menu only when the first item is selected, and keeps it transparent
            // and closed until it next opens. Removing the handler before adding it keeps at most
            // one Opened handler attached.
            var cb = sender as ComboBox;
            monthContextMenu.Opacity = 0.0;
            monthContextMenu.Visibility = cb.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            monthContextMenu.IsOpen = false;
            monthContextMenu.Opened -= MonthContextMenu_Opened;
            monthContextMenu.Opened += MonthContextMenu_Opened;
        }

        private void MonthContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Runs once per selection change: it detaches itself and restores full opacity.
            monthContextMenu.Opened -= MonthContextMenu_Opened;
            monthContextMenu.Opacity = 1.0;
        }

        private void CB_BuySellType_DropDownOpened(object? sender, EventArgs e)
        {
            // Works as a two-state toggle: opening the drop-down closes it again and flips the
            // selection between 0 and 1. Any index other than 0 becomes 0.
            var cb = sender as ComboBox;

            if (cb != null)
            {
                cb.IsDropDownOpen = false;

                if (cb.SelectedIndex == 0)
                {
                    cb.SelectedIndex = 1;
                }
                else
                {
                    cb.SelectedIndex = 0;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Uses the view's current hash code as the query id and passes no symbol set. The
            // final true goes straight to QueryPosition.
            var m_strQueryId = GetHashCode().ToString();
            PositionAnalyzerModule.m_objOrderService!.QueryPosition(string.Empty, string.Empty, string.Empty, null, m_strQueryId, true);
        }

        /// <summary>
        /// One static converter instance is shared by every view and every generated column.
        /// </summary>
        private static readonly GreeksDataGridCellForegroundConverter greeksDataGridCellForegroundConverter = new GreeksDataGridCellForegroundConverter();
    }
}
