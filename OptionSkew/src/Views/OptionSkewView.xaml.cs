/*
 * Code-behind for an option skew chart widget. It reads its view model from DataContext, hooks
 * symbol-info and quote service events, and checks each change against the loaded variety's month
 * list or underlying. When something has changed, it schedules a delayed reload that feeds the
 * widget's own setting string back through SetSettingString. Settings arrive as a JSON dictionary
 * on a background task, which waits for the symbol-info service, resolves the variety and hands it
 * to the view model on the UI thread. Top-grid column visibility is stored as a comma-separated
 * list of booleans and published so subscribed views re-read it, and Dispose detaches the
 * subscriptions the constructor made.
 */
using OptionSkew.Utilities;
using OptionSkew.ViewModels;
using Predefine.Utilities;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace OptionSkew.Views
{
    public partial class OptionSkewView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Taken from DataContext in the constructor and never replaced afterwards; most members
        /// use it without a null check.
        /// </summary>
        private readonly OptionSkewViewModel? m_objViewModel;
        /// <summary>
        /// Both services are read from static fields on OptionSkewModule when the view is
        /// constructed, so those fields must already be populated.
        /// </summary>
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService? m_objSymbolInfoService = OptionSkewModule.m_objSymbolInfoService;
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService? m_objQuoteService = OptionSkewModule.m_objQuoteService;
        /// <summary>
        /// Checkable items found under topProductInfoMenu; kept so Dispose can remove the Click
        /// handlers attached to them.
        /// </summary>
        private List<MenuItem> m_arrCheckableMenuItems = new List<MenuItem>();
        /// <summary>
        /// Found on Loaded by searching topDataGrid's visual tree; it stays null until then, and
        /// every scroll handler checks for that.
        /// </summary>
        private ScrollViewer? m_topGridScrollViewer = null;
        /// <summary>
        /// Public instance properties of TopProductInfo whose names contain "Visible", in
        /// reflection order; the stored setting string is matched to them by position, not by name.
        /// </summary>
        private List<PropertyInfo>? m_arrTopColumnVisibleProperties = null;

        /// <summary>
        /// Serves as this instance's identity in the zoom channel name, in log prefixes and when
        /// initialising the view model.
        /// </summary>
        private int m_iHashCode;
        private Puzzle.Predefine.Domains.ClassTypeInfo? m_objInfo;
        private readonly IEventPlatform? m_objZoomExtentEventPlatform;
        private readonly IEventPlatform? m_objUpdateTopColumnPlatform;
        /// <summary>
        /// Zoom requests pass through this debouncer, built with a 300 ms span, before reaching the
        /// chart.
        /// </summary>
        private readonly Debounce m_objZoomExtensionDebounce = new(TimeSpan.FromMilliseconds(300));
        /// <summary>
        /// Delay used by ReloadWidget; its Tick handler stops it before reloading.
        /// </summary>
        private readonly DispatcherTimer m_subSecurityClearTimer = new DispatcherTimer();

        public OptionSkewView()
        {
            this.InitializeComponent();
            // Read after InitializeComponent so the DataContext set by the markup is already in
            // place.
            m_objViewModel = this.DataContext as OptionSkewViewModel;
            m_objSymbolInfoService.ServiceReady += OnServiceReady;
            m_objSymbolInfoService.SymbolInfoUpdate += SymbolInfoUpdate;
            m_objQuoteService.OnSubSecurityClear += OnSubSecurityClear;
            m_iHashCode = this.GetHashCode();
            // The channel name embeds m_iHashCode, so zoom requests are addressed to this instance
            // alone, e.g. "OptionSkewModule.ZoomExtent-12345".
            m_objZoomExtentEventPlatform = OptionSkewModule.m_objEventPlatformFactory.FetchEventPlatform($"OptionSkewModule.ZoomExtent-{m_iHashCode}");
            m_objZoomExtentEventPlatform.Subscribe(OnZoomExtent);
            // Unlike the zoom channel, this one is fetched under a fixed name, so a publish from
            // SaveAndPublishColumnVisibility is not tied to a single instance.
            m_objUpdateTopColumnPlatform = OptionSkewModule.m_objEventPlatformFactory.FetchEventPlatform($"OptionSkewModule.UpdateTopColumn");
            m_objUpdateTopColumnPlatform.Subscribe(OnUpdateTopColumn);
            m_objViewModel.StandardStrikeModeChange += OnStandardStrikeModeChanged;
            // Gives the view model direct access to the chart surface.
            m_objViewModel.SciChartSurface = this.sciChart;
            this.Loaded += OptionSkewView_Loaded;

            try
            {
                // 取得側邊欄可切換的項目
                GetAllCheckableMenuItem(topProductInfoMenu, ref m_arrCheckableMenuItems);
                // Each collected item saves and publishes the column state when clicked.
                foreach (MenuItem menuItem in m_arrCheckableMenuItems)
                {
                    menuItem.Click += MenuItem_Click;
                }

                // 取得產品報價表格可切換欄位
                PropertyInfo[] arrProperties = m_objViewModel.TopProductInfo.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                // Filtering by substring means any property with "Visible" anywhere in its name
                // counts as a column flag, and their count is what a stored setting must match.
                m_arrTopColumnVisibleProperties = arrProperties.Where(i => i.Name.Contains("Visible")).ToList();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            // Runs after the property list is built so a stored setting can be applied; if the try
            // above failed, the list is null and defaults are reset instead.
            UpdateTopColumnVisibility();

            // 重載timer
            m_subSecurityClearTimer.Tick += (s,e) =>
            {
                // Stopping first means one tick reloads once, however many reload requests arrived
                // during the delay.
                m_subSecurityClearTimer.Stop();
                try
                {
                    WriteLog("SubSecurityClearTimer Tick");
                    // Re-applies the widget's current state by serialising it and feeding it back
                    // through the same path used on restore.
                    SetSettingString(GetSettingString());
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            };
            // ReloadWidget only starts the timer, so a reload happens 60 seconds after the
            // request.
            m_subSecurityClearTimer.Interval = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Reloads when a cleared symbol relates to this widget's first underlying. The test is a
        /// substring match, so underlying "ABC01" matches a cleared "ABC".
        /// </summary>
        private void OnSubSecurityClear(string symbol)
        {
            try
            {
                // Either nothing has been loaded yet or the event carries no symbol, so there is
                // nothing to compare.
                if (m_objInfo == null || string.IsNullOrEmpty(symbol))
                {
                    return;
                }
                string? strUnderlying = m_objInfo.UnderlyingList?.FirstOrDefault();
                if (string.IsNullOrEmpty(strUnderlying))
                {
                    return;
                }
                if (strUnderlying.Contains(symbol ?? ""))
                {
                    WriteLog($"Symbol:{symbol}, Underlying:{strUnderlying}", false, "OnSubSecurityClear");
                    ReloadWidget();
                }

            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnSubSecurityClear");
            }
        }

        /// <summary>
        /// Re-fetches the options class info for the current exchange and variety code on a pool
        /// thread. It schedules a reload if the fetched month list differs from the loaded one.
        /// </summary>
        private void SymbolInfoUpdate()
        {
            WriteLog("VarietyNameCode:" + m_objViewModel.VarietyName, false, "SymbolInfoUpdate");
            // An empty variety name means no variety has been loaded into this widget yet.
            if (m_objViewModel.VarietyName == "")
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    var info = m_objSymbolInfoService.GetClassTypeInfo(m_objViewModel.Exchange, m_objViewModel.VarietyNameCode, SymbolType.Options.ToString());
                    if (info == null || m_objInfo == null)
                    {
                        WriteLog("ClassTypeInfo is null", false, "SymbolInfoUpdate"); ;
                        return;
                    }
                    // Different counts mean months were added or removed; for example, loaded {M1,
                    // M2} against fetched {M1, M2, M3} reloads here.
                    if (m_objInfo.MonthList.Count != info.MonthList.Count)
                    {
                        WriteLog($"Month count changed: {m_objInfo.MonthList.Count} != {info.MonthList.Count}", false, "SymbolInfoUpdate");
                        ReloadWidget();
                        return;
                    }
                    // With equal counts, a fetched month missing from the loaded list means one
                    // was swapped; loaded {M1, M2} against fetched {M1, M3} reloads on M3.
                    foreach (var month in info.MonthList)
                    {
                        if (!m_objInfo.MonthList.Contains(month))
                        {
                            WriteLog("New month found: " + month, false, "SymbolInfoUpdate");
                            ReloadWidget();
                            return;
                        }
                    }
                    WriteLog("same month", false, "SymbolInfoUpdate");
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true, "SymbolInfoUpdate");
                }
            });
        }
        /// <summary>
        /// Re-reads the stored column visibility when a change is published on the top-column
        /// channel.
        /// </summary>
        private void OnUpdateTopColumn(object obj)
        {
            UpdateTopColumnVisibility();
        }
        /// <summary>
        /// Saves whatever state the visibility flags hold once the item has been clicked.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SaveAndPublishColumnVisibility();
        }
        /// <summary>
        /// Restores the defaults on TopProductInfo, then stores and publishes them like any other
        /// change.
        /// </summary>
        private void ResetColumnVisibility_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_arrTopColumnVisibleProperties != null)
                {
                    m_objViewModel.TopProductInfo?.ResetVisible();
                    SaveAndPublishColumnVisibility();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Reads the stored comma-separated flags and applies them to the Visible properties by
        /// index. For example, with three properties, "True,False,True" sets only the second to
        /// false. A string with a different count resets to defaults, and an empty string splits
        /// into one element. A value bool.Parse rejects throws and is logged, and earlier entries
        /// stay applied.
        /// </summary>
        private void UpdateTopColumnVisibility()
        {
            try
            {
                string strSetting = TCoreAPI.Util.ReadString("OptionSkew", "TopProductInfoColumnVisibility", "", GlobalDefine.USER_SETTING_PATH);
                string[] arrSetting = strSetting.Split(',');
                if (m_arrTopColumnVisibleProperties != null && arrSetting.Length == m_arrTopColumnVisibleProperties.Count)
                {
                    for (int indx = 0; indx < arrSetting.Length; indx++)
                    {
                        m_arrTopColumnVisibleProperties[indx].SetValue(m_objViewModel.TopProductInfo, bool.Parse(arrSetting[indx]));
                    }
                }
                else
                {
                    m_objViewModel.TopProductInfo.ResetVisible();
                }

            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "UpdateTopColumnVisibility");
            }
        }
        /// <summary>
        /// Writes the flags in the same property order UpdateTopColumnVisibility reads them back,
        /// e.g. "True,False,True" from bool.ToString, then publishes on the shared channel.
        /// </summary>
        private void SaveAndPublishColumnVisibility()
        {
            try
            {
                if (m_arrTopColumnVisibleProperties != null)
                {
                    string strSetting = string.Join(",", m_arrTopColumnVisibleProperties.Select(i => i.GetValue(m_objViewModel.TopProductInfo)));
                    TCoreAPI.Util.WriteString("OptionSkew", "TopProductInfoColumnVisibility", strSetting, GlobalDefine.USER_SETTING_PATH);
                    m_objUpdateTopColumnPlatform?.Publish();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SaveAndPublishColumnVisibility");
            }
        }
        /// <summary>
        /// The grid's ScrollViewer exists only once the visual tree is built, so the lookup waits
        /// for Loaded and then unhooks itself so it runs once.
        /// </summary>
        private void OptionSkewView_Loaded(object sender, RoutedEventArgs e)
        {
            m_topGridScrollViewer = GetScrollViewer(this.topDataGrid);
            this.Loaded -= OptionSkewView_Loaded;
        }
        /// <summary>
        /// Same month-list comparison as SymbolInfoUpdate, run when the symbol-info service reports
        /// ready.
        /// </summary>
        private void OnServiceReady()
        {
            WriteLog("VarietyNameCode:" + m_objViewModel.VarietyName, false, "OnServiceReady");
            if (m_objViewModel.VarietyName == "")
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    var info = m_objSymbolInfoService.GetClassTypeInfo(m_objViewModel.Exchange, m_objViewModel.VarietyNameCode, SymbolType.Options.ToString());
                    // m_objInfo is set only by InitialTab or SetSettingString, so a widget with no
                    // loaded variety logs and stops here.
                    if (info == null || m_objInfo == null)
                    {
                        WriteLog("ClassTypeInfo is null", false, "OnServiceReady"); ;
                        return;
                    }
                    if (m_objInfo.MonthList.Count != info.MonthList.Count)
                    {
                        WriteLog($"Month count changed: {m_objInfo.MonthList.Count} != {info.MonthList.Count}", false, "OnServiceReady");
                        ReloadWidget();
                        return;
                    }
                    foreach (var month in info.MonthList)
                    {
                        if (!m_objInfo.MonthList.Contains(month))
                        {
                            WriteLog("New month found: " + month , false, "OnServiceReady");
                            ReloadWidget();
                            return;
                        }
                    }
                    WriteLog("same month", false, "OnServiceReady");
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true, "OnServiceReady");
                }
            });
        }

        // 小工具創立時
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            // Kept for showing the search mask and opening further tabs later.
            this.mdiWindow = mdiWindow;

            // Any other parameter type leaves the widget unloaded.
            Puzzle.Predefine.Domains.ClassTypeInfo? objVariety = parameter as Puzzle.Predefine.Domains.ClassTypeInfo;
            if (objVariety != null)
            {
                InitialTab(objVariety);
            }
        }

        // do not delete
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A channel is assigned only while none is set; OnEventPlatformMessage ignores
            // messages whose Guid differs from it.
            if (this.channel == Guid.Empty)
            {
                this.SetChannelId(this.TryGetChannel());
            }
        }

        // 小工具萬一不小心關閉的時候，要做的事(重開時Call的方法)
        public override void SetOpenParameter(Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            Puzzle.Predefine.Domains.ClassTypeInfo? classTypeInfo = openWidgetEventPlatformArgs.ClassTypeInfo;
            WriteLog("", false, "SetOpenParameter");
            if (classTypeInfo != null)
            {
                InitialTab(classTypeInfo);
            }else{
                WriteLog("ClassTypeInfo is null", false, "SetOpenParameter");
            }
        }
        // 接收EventPlatform
        // Event內容，通常會ask哪個Channel要看這個內容以及相對應的回傳。
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only AddNewTab messages addressed to this widget's channel are handled. The
            // class-info list travels in Args, while the add-new-tab flag is read from the same
            // object cast to AddNewTabEventPlatformArgs.
            Puzzle.Predefine.Domains.EventPlatformArgs? arg = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
            
            if (arg != null && arg.Guid == this.channel && arg.EventPlatformChannel == Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab)
            {
                Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs? tabInfo = obj as Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs;
                
                List<Puzzle.Predefine.Domains.ClassTypeInfo>? arrClassTypeInfo = arg.Args as List<Puzzle.Predefine.Domains.ClassTypeInfo>;
                if (arrClassTypeInfo != null)
                {
                    this.ApplyClass(arrClassTypeInfo, tabInfo.IsAddNewTab);
                }
            }
        }
        /// <summary>
        /// Makes this widget show the given variety. It remembers the variety for the month and
        /// underlying checks, then initialises and refreshes the view model. Tag is set through
        /// Dispatcher.Invoke so this can be called from any thread.
        /// </summary>
        private void InitialTab(Puzzle.Predefine.Domains.ClassTypeInfo objVariety)
        {
            try
            {
                WriteLog("VarietyName:" + objVariety.Name, false, "InitialTab");
                m_objInfo = objVariety;
                m_objViewModel.Initial(objVariety, m_iHashCode);
                m_objViewModel.UpdateSelector();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.Tag = m_objViewModel.VarietyName;
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "InitialTab");
            }
        }

        /// <summary>
        /// Each entry is checked against the current variety name. While the name is empty, the
        /// entry is loaded here; otherwise it goes to mdiWindow.AddTab, with the first list
        /// position flagged by indx == 0. So a fresh widget given [A, B] loads A itself and opens B
        /// as a new tab, if loading A gave the view model a name.
        /// </summary>
        private void ApplyClass(List<Puzzle.Predefine.Domains.ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            for (int indx = 0; indx < arrVariety.Count; indx++)
            {
                WriteLog($"AddTab. VarietyName:{arrVariety[indx].Name}, IsLast:{indx == arrVariety.Count - 1}, IsAddNewTab:{bIsAddNewTab}, CurrVarietyName:{m_objViewModel.VarietyName}", false, "ApplyClass");
                if (m_objViewModel.VarietyName == "")
                {
                    InitialTab(arrVariety[indx]);
                }
                else
                {
                    if (this.mdiWindow != null)
                        this.mdiWindow.AddTab(arrVariety[indx], arrVariety[indx].Name, indx == 0);
                }
            }
        }

        public override string GetSettingString()
        {
            // The view model's settings dictionary becomes the JSON that the reload timer later
            // feeds back into SetSettingString.
            Dictionary<string, string> setting = m_objViewModel.GetSetting();
            string strSetting = Puzzle.Predefine.Utilities.Utility.SerializableToJson(setting);
            WriteLog("Setting:" + strSetting, false, "GetSettingString");
            return Puzzle.Predefine.Utilities.Utility.SerializableToJson(setting);
        }

        // Mdi Contex reset 或 第一次執行時會先進到這個step
        public override void SetSettingString(string setting)
        {
            // Work runs on a pool thread because SpinUntil below blocks, with no timeout, until
            // the symbol-info service is ready.
            Task.Run(() =>
            {
                try
                {
                    // An empty setting leaves nothing to restore, so the user is shown the search
                    // mask.
                    if (string.IsNullOrEmpty(setting))
                    {
                        this.mdiWindow.ShowSearchMask();
                        return;
                    }
                    WriteLog("", false, "SetSettingString");
                    SpinWait.SpinUntil(() => m_objSymbolInfoService.IsSymbolInfoServiceReady);
                    WriteLog("SymbolInfoServiceReady ok", false, "SetSettingString");
                    WriteLog("Setting:" + setting, false, "SetSettingString");
                    var dicSetting = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                    if (dicSetting != null)
                    {
                        // Missing "Exchange" or "VarietyNameCode" keys fall back to empty strings
                        // before the lookup.
                        Puzzle.Predefine.Domains.ClassTypeInfo? objInfo = m_objSymbolInfoService.GetClassTypeInfo(GlobalFunction.GetSafeMapData(dicSetting, "Exchange", ""), GlobalFunction.GetSafeMapData(dicSetting, "VarietyNameCode", ""), SymbolType.Options.ToString());
                        if (objInfo != null)
                        {
                            m_objInfo = objInfo;
                            // The view model is updated on the UI thread; Invoke waits for that
                            // update before the task continues.
                            Application.Current.Dispatcher.Invoke(() => m_objViewModel.SetSettingString(dicSetting, objInfo, m_iHashCode));
                        }
                        else
                        {
                            WriteLog("ClassTypeInfo is null", false, "SetSettingString");
                            // A stored variety that no longer resolves sends the user back to the
                            // search mask.
                            this.mdiWindow.ShowSearchMask();
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true, "SetSettingString");
                }
            });
        }

        /// <summary>
        /// Detaches from the long-lived services and event platforms so they stop calling into a
        /// closed widget, including the shared top-column subscription.
        /// </summary>
        public override void Dispose()
        {
            WriteLog("", false, "Dispose");
            try
            {
                foreach (MenuItem menuItem in m_arrCheckableMenuItems)
                {
                    menuItem.Click -= MenuItem_Click;
                }
                m_objZoomExtentEventPlatform?.Unsubscribe(OnZoomExtent);
                m_objUpdateTopColumnPlatform?.Unsubscribe(OnUpdateTopColumn);
                m_objSymbolInfoService.ServiceReady -= OnServiceReady;
                m_objSymbolInfoService.SymbolInfoUpdate -= SymbolInfoUpdate;
                m_objQuoteService.OnSubSecurityClear -= OnSubSecurityClear;
                // Stopping the timer keeps a pending reload from firing after disposal.
                m_subSecurityClearTimer.Stop();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            // Outside the try, so the view model is disposed even if detaching above throws
            // partway.
            m_objViewModel.Dispose();
        }
        /// <summary>
        /// Zooms when the view model has Y-axis auto range on, or when the payload is boolean true
        /// to force it. The debouncer collapses bursts, and the zoom itself is marshalled to the UI
        /// thread.
        /// </summary>
        private void OnZoomExtent(object force)
        {
            if (m_objViewModel.YAxisAutoRange||  (force is bool && (bool)force))
            {
                m_objZoomExtensionDebounce.Run(() => {
                    Application.Current.Dispatcher.Invoke(new Action(() => sciChart.ZoomExtents()));
                });
            }
        }
        /// <summary>
        /// Defers the reload through the timer rather than reloading at once; its callers include
        /// pool-thread tasks.
        /// </summary>
        private void ReloadWidget()
        {
            WriteLog("", false, "ReloadWidget");
            m_subSecurityClearTimer.Start();
        }
        /// <summary>
        /// Prefixes each message with variety code, instance hash and caller, e.g.
        /// "[ABC-12345][OptionSkewView]InitialTab() msg"; CallerMemberName fills in the caller when
        /// it is not passed.
        /// </summary>
        private void WriteLog(string strMsg = "",
            bool bIsException = false,
            [CallerMemberName] string strCallerName = "")
        {
            // 加一個 VarietyNameCode，這樣比較好查
            OptionSkewModule.WriteLog($"[{m_objViewModel?.VarietyNameCode}-{this.m_iHashCode}][OptionSkewView]{strCallerName}() {strMsg}", bIsException);
        }

        /// <summary>
        /// Index 3 is the standard-strike entry, allowed only while the view model's
        /// StandardStrikeMode is nonzero; otherwise the previous selection from RemovedItems[0] is
        /// put back. Choosing any other entry sets the mode to 0. The context menu is closed first
        /// either way.
        /// </summary>
        private void CB_SkewTypeIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (contextMenu != null)
                contextMenu.IsOpen = false;
            var comboBox = sender as ComboBox;
            if (comboBox.SelectedIndex == 3)
            {
                if (m_objViewModel.StandardStrikeMode == 0)
                {
                    // forbid selection of standard option strike mode when the symbol is 
                    // non-standard option contract
                    comboBox.SelectedItem = e.RemovedItems[0];
                }
            }
            else
            {
                (this.DataContext as OptionSkewViewModel).StandardStrikeMode = 0;
            }
        }

        /// <summary>
        /// Selecting index 3 re-enters CB_SkewTypeIndex_SelectionChanged, which keeps that
        /// selection only if StandardStrikeMode is already nonzero there.
        /// </summary>
        public void OnStandardStrikeModeChanged(int mode)
        {
            if (mode != 0)
            {
                // standard option strike mode selected
                CB_SkewTypeIndex.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// Converts the pointer's Y pixel, measured against the grid-lines panel, into a data value
        /// on the first Y axis and passes it to the view model.
        /// </summary>
        private void SciChartSurface_MouseMove(object sender, MouseEventArgs e)
        {
            var surface = sender as SciChartSurface;
            if (surface != null && surface.YAxes != null && surface.YAxes.Count > 0)
            {
                ICoordinateCalculator<double> yCalculator = surface.YAxes[0].GetCurrentCoordinateCalculator();
                System.Windows.Point datacursor = e.GetPosition(surface.GridLinesPanel as IInputElement);
                double currentYValue = yCalculator.GetDataValue(datacursor.Y);
                m_objViewModel.MouseCurrentYValue = currentYValue;
            }
        }
        /// <summary>
        /// Each click shifts the top grid 8 units; ScrollViewer clamps offsets that fall outside
        /// its range.
        /// </summary>
        private void rpbtnGridScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            if (m_topGridScrollViewer != null)
            {
                m_topGridScrollViewer.ScrollToHorizontalOffset(m_topGridScrollViewer.HorizontalOffset - 8);
            }
        }
        private void rpbtnGridScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (m_topGridScrollViewer != null)
            {
                m_topGridScrollViewer.ScrollToHorizontalOffset(m_topGridScrollViewer.HorizontalOffset + 8);
            }
        }
        /// <summary>
        /// Marked handled so the double click goes no further once the grid has jumped to its end.
        /// </summary>
        private void rpbtnGridScrollLeft_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_topGridScrollViewer != null)
            {
                m_topGridScrollViewer.ScrollToLeftEnd();
                e.Handled = true;
            }
        }
        private void rpbtnGridScrollRight_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_topGridScrollViewer != null)
            {
                m_topGridScrollViewer.ScrollToRightEnd();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Hides both scroll buttons when the grid has nothing to scroll; before the ScrollViewer
        /// is found, they stay visible.
        /// </summary>
        private void topDataGrid_LayoutUpdated(object sender, EventArgs e)
        {
            if (m_topGridScrollViewer != null && m_topGridScrollViewer.ScrollableWidth == 0)
            {
                rpbtnGridScrollLeft.Visibility = Visibility.Collapsed;
                rpbtnGridScrollRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                rpbtnGridScrollLeft.Visibility = Visibility.Visible;
                rpbtnGridScrollRight.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Turns wheel motion into horizontal scroll using Delta / 5 in integer arithmetic, so a
        /// notch of 120 moves 24 units, leftward for positive Delta. The event is not marked
        /// handled.
        /// </summary>
        private void topDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_topGridScrollViewer != null)
            {
                m_topGridScrollViewer.ScrollToHorizontalOffset(m_topGridScrollViewer.HorizontalOffset - e.Delta / 5);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found. The
        /// loop stops as soon as a child or its subtree yields one, and null comes back if there is
        /// none.
        /// </summary>
        public static ScrollViewer? GetScrollViewer(UIElement element)
        {
            if (element == null)
            {
                return null;
            }
            ScrollViewer? result = null;
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count && result == null; i++)
            {
                if (VisualTreeHelper.GetChild((element), i) is ScrollViewer)
                {
                    result = (ScrollViewer)VisualTreeHelper.GetChild((element), i);
                }
                else
                {
                    result = GetScrollViewer(VisualTreeHelper.GetChild((element), i) as UIElement);
                }
            }
            return result;
        }
        /// <summary>
        /// Checkable items are collected without looking at their children. Non-checkable items are
        /// treated as submenus and searched, and anything that is not a MenuItem, such as a
        /// separator, is skipped.
        /// </summary>
        private void GetAllCheckableMenuItem(object obj, ref List<MenuItem> result)
        {
            MenuItem? item = obj as MenuItem;
            if (item != null)
            {
                if (!item.IsCheckable)
                {
                    foreach (object subItem in item.Items)
                    {
                        GetAllCheckableMenuItem(subItem, ref result);
                    }
                }
                else
                {
                    result.Add(item);
                }
            }
        }

        /// <summary>
        /// Setting the first column to 0 px and then back to SizeToCells makes its width be
        /// measured again from the current cells, so it can shrink to fit the newly selected
        /// contract.
        /// </summary>
        private void Contract_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.topDataGrid.Columns[0].Width = new DataGridLength(0, DataGridLengthUnitType.Pixel);
            this.topDataGrid.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
        }

        /// <summary>
        /// Both the close and the confirm button only uncheck AddSmileLineToggleButton.
        /// </summary>
        private void AddSmilePopupCloseButton_Click(object sender, RoutedEventArgs e)
        {
            AddSmileLineToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Hands the new view model a reference back to this view whenever DataContext changes.
        /// </summary>
        private void SimpleSymbolWidget_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var view = sender as OptionSkewView;
            if (view != null)
            {
                var viewModel = view.DataContext as OptionSkewViewModel;
                if (viewModel != null)
                    viewModel.View = view;
            }
        }

        private void CreateSmileLineConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            AddSmileLineToggleButton.IsChecked = false;
        }

        private void TimePicker_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unchecks the picker's toggle after any value change.
            OpenDateTimePickerToggleButton.IsChecked = false;
        }

        private void CloseAlertCardButton_Click(object sender, RoutedEventArgs e)
        {
            // The close button and a click on the mask both hide the alert card through the view
            // model.
            m_objViewModel.IsShowAlertCard = false;
        }

        private void AlertCardMask_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_objViewModel.IsShowAlertCard = false;
        }
    }
}
