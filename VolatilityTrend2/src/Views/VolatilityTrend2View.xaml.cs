/*
 * Hosts a volatility graph panel and a product-info side panel for one option variety, loading
 * them either from a ClassTypeInfo (open parameter, new tab, add-tab message) or from a saved JSON
 * setting string. Initial subscribes to quote and symbol service events and to event channels
 * whose names carry this instance's hash code, which is also handed to both child views. The
 * refresh triggers (a settings topic, a changed month list, a security clear, the refresh channel)
 * all go through OnRefreshChartData. That method, on the UI thread, serialises the current
 * setting, disposes the subscriptions and re-applies the setting. Most entry points work on
 * thread-pool tasks and marshal UI changes through the Dispatcher.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    public partial class VolatilityTrend2View : Puzzle.Predefine.Domains.Widget, Puzzle.Predefine.Interfaces.IMasterOpenWidget
    {
        /// <summary>
        /// Taken from the module's static services when the instance is built; later calls
        /// dereference them with the null-forgiving operator.
        /// </summary>
        private readonly ISymbolInfoService? m_objSymbolInfoService = VolatilityTrend2Module.m_objSymbolInfoService;
        private readonly IQuoteService? m_objQuoteService = VolatilityTrend2Module.m_objQuoteService;
        private readonly VolatilityTrend2ViewModel? m_objViewModel;

        /// <summary>
        /// Month list captured by ProcessUnderlying; SymbolInfoUpdate compares incoming month lists
        /// against it.
        /// </summary>
        private List<string>? m_arrMonth;
        /// <summary>
        /// Set when a settings topic starts a refresh and cleared at the end of SetSettingString,
        /// so further topic messages are ignored until the reload has run.
        /// </summary>
        private bool m_bIsSetTopic = false;
        /// <summary>
        /// Starts at 407 and is replaced by GetProductInfoMaxWidth; ColumnWidthTo also uses it to
        /// scale the animation time.
        /// </summary>
        private int iProductInfoMaxWidth = 407;
        private string m_strUnderlying = "";
        /// <summary>
        /// Held as "Exchange.Code" so it can be matched against the parameter of the
        /// App_UpdateGreeksSetting topic.
        /// </summary>
        private string m_strClassTypeInfoCode = "";
        private IEventPlatform? m_objProductInfoVisibleEventPlatform;
        private IEventPlatform? m_objRefreshChartDataEventPlatform;
        private IEventPlatform? m_objIsShowExportingFormEventPlatform;
        private IEventPlatform? m_objIsShowBackgroundExportingEventPlatform;
        /// <summary>
        /// Serialises RestartAfterDispose so two refreshes cannot interleave their save and dispose
        /// steps.
        /// </summary>
        private readonly object disposeLock = new object();

        /// <summary>
        /// Requires the XAML DataContext to be a VolatilityTrend2ViewModel; it links the child
        /// views' view models to it in both directions and binds the exporting overlay to the graph
        /// view model.
        /// </summary>
        public VolatilityTrend2View()
        {
            InitializeComponent();
            m_objViewModel = DataContext as VolatilityTrend2ViewModel;
            m_objViewModel!.View = this;
            m_objViewModel!.GraphViewModel = objVTVolatilityGraphView.DataContext as VTVolatilityGraphViewModel;
            m_objViewModel!.ProductInfoViewModel = objVTProductInfoView.DataContext as VTProductInfoViewModel;
            m_objViewModel.GraphViewModel!.ParentViewModel = m_objViewModel;
            m_objViewModel.ProductInfoViewModel!.ParentViewModel = m_objViewModel;
            grid_IsExporting.DataContext = m_objViewModel.GraphViewModel;
        }

        /// <summary>
        /// 訂閱Channel
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="iParam"></param>
        /// <param name="strParam"></param>
        /// <param name="objParam"></param>
        private void OnSetTopic(string strTopic, int iParam, string strParam, object objParam)
        {
            if (strTopic == "App_UpdateGreeksSetting" && m_bIsSetTopic == false)
            {
                // An empty parameter applies to every product; otherwise only the product whose
                // code matches, in "Exchange.Code" form, refreshes.
                if (strParam == "" || strParam == m_strClassTypeInfoCode)
                {
                    m_bIsSetTopic = true;
                    WriteLog("App_UpdateGreeksSetting");
                    OnRefreshChartData(null);
                }
            }
            else if (strTopic == "App_UpdateGreeksSetting2" && strParam == "ATMStraddleDisplayType" && m_bIsSetTopic == false)
            {
                m_bIsSetTopic = true;
                WriteLog("App_UpdateGreeksSetting2 & ATMStraddleDisplayType");
                OnRefreshChartData(null);
            }
        }

        public void SetOpenParameter(OpenWidgetEventPlatformArgs objOpenWidgetEventPlatformArgs)
        {
            // Runs off the UI thread. An empty Param means a fresh open from the ClassTypeInfo;
            // otherwise Param is treated as a saved setting string.
            Task.Run(() =>
            {
                WriteLog("");
                if (string.IsNullOrEmpty(objOpenWidgetEventPlatformArgs.Param))
                {
                    var objInfo = objOpenWidgetEventPlatformArgs.ClassTypeInfo;
                    WriteLog("param is empty");
                    if (objInfo != null)
                    {
                        Initial(objInfo);
                        InitialComponent(objInfo);
                    }
                    else
                    {
                        WriteLog("ClassTypeInfo is null");
                    }
                }
                else
                {
                    SetSettingString(objOpenWidgetEventPlatformArgs.Param);
                }
            });
        }

        /// <summary>
        /// Reads objGridSplitter.Visibility, so it must be called on the UI thread.
        /// RestartAfterDispose calls it there.
        /// </summary>
        public override string GetSettingString()
        {
            Dictionary<string, string> objSetting = new();

            WriteLog();
            objSetting.Add("Tag", m_objViewModel!.VarietyName!);
            objSetting.Add("VarietyNameCode", m_objViewModel.VarietyNameCode!);
            objSetting.Add("Exchange", m_objViewModel.Exchange!);
            // Child settings are nested as compact JSON strings inside the flat string-to-string
            // dictionary.
            objSetting.Add("VTProductInfo", objVTProductInfoView.GetSetting().ToString(Formatting.None));
            objSetting.Add("VTVolatilityGraph", objVTVolatilityGraphView.GetSetting().ToString(Formatting.None));
            // Panel visibility is derived from the splitter, which ProductInfoVisible hides
            // together with the column.
            objSetting.Add("Main-ProductInfoVisible", (objGridSplitter.Visibility == Visibility.Visible).ToString());
            return objSetting.SerializableToJson()!;
        }

        public override void SetSettingString(string strSetting)
        {
            Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(strSetting))
                    {
                        // No saved setting, so the host window falls back to its search mask.
                        mdiWindow!.ShowSearchMask();
                        return;
                    }

                    WriteLog("");
                    // Busy-waits this worker thread until symbol data can be looked up, with no
                    // timeout.
                    SpinWait.SpinUntil(() => m_objSymbolInfoService!.IsSymbolInfoServiceReady);
                    WriteLog("SymbolInfoServiceReady ok");
                    WriteLog("Setting:" + strSetting);
                    var objSetting = strSetting.DeserializableFromJson<Dictionary<string, string>>();

                    if (objSetting != null)
                    {
                        // The variety is looked up by the saved exchange and variety code, always
                        // as an option type.
                        var objInfo = m_objSymbolInfoService!.GetClassTypeInfo(objSetting!.GetSafeMapData("Exchange", ""),
                                                                               objSetting.GetSafeMapData("VarietyNameCode", ""),
                                                                               SymbolType.Option.ToString());
                        if (objInfo == null)
                        {
                            WriteLog("ClassTypeInfo is null");
                            mdiWindow!.ShowSearchMask();
                        }
                        else
                        {
                            // A missing key defaults to "True"; any other text that is not a
                            // boolean makes bool.Parse throw, which is logged by the catch below.
                            bool bProductInfoVisible = bool.Parse(objSetting.GetSafeMapData("Main-ProductInfoVisible", bool.TrueString));
                            if (!bProductInfoVisible)
                            {
                                // The panel is collapsed on the UI thread in the same way as
                                // ProductInfoVisible(false).
                                Dispatcher.BeginInvoke(() =>
                                {
                                    ColumnWidthTo(0, 0);
                                    objGrid.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
                                    objGridSplitter.Visibility = Visibility.Hidden;
                                });
                            }

                            // Restores the children from their saved JSON instead of calling
                            // InitialComponent, then sizes the side column from the restored item
                            // count.
                            Initial(objInfo);
                            objVTVolatilityGraphView.SetSetting(JsonHelper.TryParseJObject(objSetting.GetSafeMapData("VTVolatilityGraph", "")), objInfo, GetHashCode());
                            objVTProductInfoView.SetSetting(JsonHelper.TryParseJObject(objSetting.GetSafeMapData("VTProductInfo", "")), objInfo, GetHashCode());
                            iProductInfoMaxWidth = GetProductInfoMaxWidth();
                            Dispatcher.Invoke(() => objGrid.ColumnDefinitions[2].MaxWidth = iProductInfoMaxWidth);
                        }
                    }
                    else
                    {
                        WriteLog("ClassTypeInfo is null");
                        mdiWindow!.ShowSearchMask();
                    }

                    // Re-enables topic-driven refreshes once the reload has finished.
                    m_bIsSetTopic = false;
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        public override void SetNewTabParameter(IMdiWindow objMDI, object? objParam)
        {
            WriteLog();
            // Only a ClassTypeInfo parameter opens a product; the loading runs on a worker task.
            if (objParam is ClassTypeInfo objInfo)
            {
                Task.Run(() =>
                {
                    Initial(objInfo);
                    InitialComponent(objInfo);
                });
            }
            else
            {
                WriteLog("parameter is invalid");
            }
        }

        /// <summary>
        /// 訂閱EventPlatform
        /// </summary>
        /// <param name="obj"></param>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only AddNewTab messages addressed to this widget's channel id are handled.
            if (obj is EventPlatformArgs objEventPlatformArgs && objEventPlatformArgs.Guid == GetChannelId()
                && objEventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
            {
                var objAddNewTabEventPlatformArgs = obj as AddNewTabEventPlatformArgs;
                var objAddNewTabClassTypeInfo = objEventPlatformArgs.Args as List<ClassTypeInfo>;
                if (objAddNewTabClassTypeInfo != null)
                {
                    ApplyClass(objAddNewTabClassTypeInfo, objAddNewTabEventPlatformArgs!.IsAddNewTab);
                }
            }
        }

        /// <summary>
        /// 帶入資料
        /// </summary>
        /// <param name="arrVariety"></param>
        /// <param name="bIsAddNewTab"></param>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            // An item loads into this window while its variety name is empty. Otherwise it is
            // handed to the MDI host as a new tab, with the last argument true only for index 0.
            for (int i = 0; i < arrVariety!.Count; i++)
            {
                WriteLog($"AddTab. VarietyName:{arrVariety[i].Name}, IsLast:{i == arrVariety.Count - 1}, IsAddNewTab:{bIsAddNewTab}, CurrVarietyName:{m_objViewModel!.VarietyName}");

                if (m_objViewModel!.VarietyName == "")
                {
                    Initial(arrVariety[i]);
                    InitialComponent(arrVariety[i]);
                }
                else
                {
                    if (base.MdiWindow != null)
                    {
                        base.MdiWindow.AddTab(arrVariety[i], arrVariety[i].Name, i == 0);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化參數
        /// </summary>
        /// <param name="objInfo"></param>
        private void Initial(ClassTypeInfo objInfo)
        {
            try
            {
                // Example: exchange code "X" and variety code "Y" give "X.Y".
                m_strClassTypeInfoCode = $"{objInfo.ExchangeInfo.Code}.{objInfo.Code}";
                // Dispose removes these handlers, so the Dispose-then-reload cycle in
                // RestartAfterDispose does not stack duplicates.
                m_objQuoteService!.OnSubSecurityClear += OnSubSecurityClear;
                m_objSymbolInfoService!.SymbolInfoUpdate += SymbolInfoUpdate;
                m_objQuoteService!.OnSetTopic += OnSetTopic;
                m_objQuoteService.TopicSub("App_UpdateGreeksSetting");
                ProcessUnderlying(objInfo);

                //是否顯示產品訊息用
                m_objProductInfoVisibleEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory!.FetchEventPlatform($"VolatilityTrend2.ToolbarProductInfo.Visible-{objInfo.Code}-{GetHashCode()}");
                m_objProductInfoVisibleEventPlatform.Subscribe(OnProductInfoVisible);

                //要求Refresh的訊息(SymbolInfoHashSet發生異動等)
                m_objRefreshChartDataEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory!.FetchEventPlatform($"VolatilityTrend2.VTVolatilityGraph.RefreshChartData-{GetHashCode()}");
                m_objRefreshChartDataEventPlatform.Subscribe(OnRefreshChartData);

                //開啟導出Excel視窗
                m_objIsShowExportingFormEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory!.FetchEventPlatform($"VolatilityTrend2.VTVolatilityGraph.IsShowExportingForm-{GetHashCode()}");
                m_objIsShowExportingFormEventPlatform.Subscribe(OnShowExporting);

                //切換至背景導出Excel
                m_objIsShowBackgroundExportingEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory!.FetchEventPlatform($"VolatilityTrend2.VTVolatilityGraph.IsShowBackgroundExporting-{GetHashCode()}");
                m_objIsShowBackgroundExportingEventPlatform.Subscribe(OnShowBackgroundExporting);

                Func.RegisterMessage(this, "UpdateTimeTemplate");
                Func.RegisterMessage(this, "UpdateTimeTemplateProduct");
                m_objViewModel!.Initial(objInfo, GetHashCode());
                // Tag is a UI property, and Initial runs on worker tasks, so it is set through the
                // Dispatcher.
                Dispatcher.Invoke(() => Tag = objInfo.Name);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 訂閱I4Framework.Func.RegisterMessage()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object? MsgData, object? Group)
        {
        }

        /// <summary>
        /// SymbolInfoUpdate事件觸發，更新商品Info並重新取得Quote
        /// </summary>
        private void SymbolInfoUpdate()
        {
            if (m_objViewModel == null)
            {
                return;
            }

            var objInfo = m_objSymbolInfoService!.GetClassTypeInfo(m_objViewModel.Exchange, m_objViewModel.VarietyNameCode, SymbolType.Option.ToString());

            if (objInfo != null)
            {
                // 月份個數不正確，重新初始化圖表
                if (m_arrMonth == null || objInfo.MonthList!.Count != m_arrMonth!.Count)
                {
                    OnRefreshChartData(null);
                    WriteLog(m_strUnderlying ?? "");
                    return;
                }

                bool bUpdateFlag = false;
                foreach (string strMonth in objInfo.MonthList!)
                {
                    if (!m_arrMonth.Contains(strMonth))
                    {
                        bUpdateFlag = true;
                        break;
                    }
                }

                if (bUpdateFlag)
                {
                    WriteLog($"{m_strUnderlying} update!");
                    OnRefreshChartData(null);
                    WriteLog(m_strUnderlying ?? "");
                }
            }
        }

        /// <summary>
        /// Fresh initialisation of both children, followed by sizing the side column to the
        /// product-info item count.
        /// </summary>
        private void InitialComponent(ClassTypeInfo objInfo)
        {
            objVTVolatilityGraphView.Initial(objInfo, GetHashCode());
            objVTProductInfoView.Initial(objInfo, GetHashCode());
            iProductInfoMaxWidth = GetProductInfoMaxWidth();
            Dispatcher.Invoke(() => objGrid.ColumnDefinitions[2].MaxWidth = iProductInfoMaxWidth);
        }

        private int GetProductInfoMaxWidth()
        {
            // Each grid item adds 70 to a base of 139. For example, 4 items give 4*70+139 = 419.
            // When there is no item collection the value is also 419.
            return objVTProductInfoView?.dataGrid?.Items != null ? objVTProductInfoView.dataGrid.Items.Count * 70 + 139 : 139 + 280;
        }

        public override void Dispose()
        {
            WriteLog();

            // Children are disposed first, then every subscription made in Initial is removed.
            // Removing a handler that was never added leaves a C# event unchanged.
            objVTProductInfoView.Dispose();
            objVTVolatilityGraphView.Dispose();

            m_objProductInfoVisibleEventPlatform?.Unsubscribe(OnProductInfoVisible);
            m_objRefreshChartDataEventPlatform?.Unsubscribe(OnRefreshChartData);
            m_objIsShowExportingFormEventPlatform?.Unsubscribe(OnShowExporting);
            m_objIsShowBackgroundExportingEventPlatform?.Unsubscribe(OnShowBackgroundExporting);
            m_objQuoteService!.OnSubSecurityClear -= OnSubSecurityClear;
            m_objSymbolInfoService!.SymbolInfoUpdate -= SymbolInfoUpdate;
            m_objQuoteService!.OnSetTopic -= OnSetTopic;
        }

        private void OnProductInfoVisible(object obj)
        {
            // Toggles the panel: a visible splitter hides it, and a hidden one shows it.
            ProductInfoVisible(objGridSplitter.Visibility != Visibility.Visible);
        }

        private void OnRefreshChartData(object? obj)
        {
            // Queued with BeginInvoke so the caller, often a service event thread, returns at once
            // while the restart runs on the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    RestartAfterDispose();
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        private void ProductInfoVisible(bool bShow)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (bShow)
                {
                    // From and To are equal, so the column's MaxWidth is set to the full width
                    // without sliding. The star weights 1 and 10 set how much the first column
                    // takes.
                    ColumnWidthTo(iProductInfoMaxWidth, iProductInfoMaxWidth);
                    objGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    objGridSplitter.Visibility = Visibility.Visible;
                }
                else
                {
                    ColumnWidthTo(0, 0);
                    objGrid.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
                    objGridSplitter.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// 使ColumnDefinition產生動畫
        /// </summary>
        /// <param name="dFrom"></param>
        /// <param name="dTo"></param>
        private void ColumnWidthTo(double dFrom, double dTo)
        {
            Storyboard objBoard = new Storyboard();

            // Duration scales with the panel width: 419 gives 600 ms, and the 139 minimum gives
            // about 199 ms.
            double dAnimeTime = 600 * (iProductInfoMaxWidth) / 419d;
            Duration objAnimeTime = new Duration(TimeSpan.FromMilliseconds(dAnimeTime));
            CubicEase objEase = new CubicEase { EasingMode = EasingMode.EaseOut };

            DoubleAnimation objAnime = new DoubleAnimation();
            objAnime.EasingFunction = objEase;
            objAnime.Duration = objAnimeTime;

            objBoard.Children.Add(objAnime);

            objAnime.From = dFrom;
            objAnime.To = dTo;

            // Animates MaxWidth of the third column, the product-info panel. With WPF's default
            // HoldEnd fill, the animated value stays in effect after the storyboard ends.
            Storyboard.SetTarget(objAnime, objGrid.ColumnDefinitions[2]);
            Storyboard.SetTargetProperty(objAnime, new PropertyPath("(ColumnDefinition.MaxWidth)"));

            objBoard.Begin();
        }

        /// <summary>
        /// 取得 Underlying、arrMonth
        /// </summary>
        /// <param name="objInfo"></param>
        private void ProcessUnderlying(ClassTypeInfo objInfo)
        {
            // First() throws on an empty symbol set; Initial's catch logs that.
            m_strUnderlying = Util.GetUnderlying(objInfo.SymbolInfoHashSet.First().Symbol);
            // Copied with ToList so later comparisons use this snapshot.
            m_arrMonth = objInfo.MonthList!.ToList();
            WriteLog("Underlying -> " + m_strUnderlying);
        }

        private void OnSubSecurityClear(string strSymbol)
        {
            WriteLog("Symbol:" + strSymbol + ", Underlying:" + m_strUnderlying);
            // Substring test, so any symbol that occurs inside the underlying string triggers a
            // refresh, and an empty symbol always does.
            if (m_strUnderlying.Contains(strSymbol))
            {
                OnRefreshChartData(null);
            }
        }

        /// <summary>
        /// 導出Excel事件
        /// </summary>
        /// <param name="obj"></param>
        private void OnShowExporting(object? obj)
        {
            if (obj == null)
            {
                return;
            }

            // The payload must be a boxed KeyValuePair<bool,bool>: Key means an export is in
            // progress, and Value means the finished export succeeded. Any other type throws
            // InvalidCastException.
            var objIsExportingAndIsSuccessful = (KeyValuePair<bool, bool>)obj;

            // isExporting
            if (objIsExportingAndIsSuccessful.Key)
            {
                Dispatcher.Invoke(() =>
                {
                    grid_ExportingMessage.Visibility = Visibility.Hidden;
                    grid_IsExporting.Visibility = Visibility.Visible;
                });
            }
            // isEnd
            else
            {
                // Export has ended, so the background mode set by the button is cleared.
                m_objViewModel!.GraphViewModel!.IsBackgroundExporting = false;
                //success
                if (objIsExportingAndIsSuccessful.Value)
                {
                    Dispatcher.Invoke(() =>
                    {
                        tbMessage.Text = VolatilityTrend2Module.m_objLanguageSupport!.GetString("VolatilityTrend2.ExportingSuccess");
                        tbMessage.Foreground = new SolidColorBrush(Color.FromRgb(38, 255, 38));
                        tbMessageDetail.Text = null;
                        grid_ExportingMessage.Visibility = Visibility.Visible;
                        grid_IsExporting.Visibility = Visibility.Hidden;
                    });

                    Task.Run(() =>
                    {
                        // The condition is never true, so this simply waits the 3-second timeout
                        // before hiding the success message.
                        SpinWait.SpinUntil(() => false, 3000);
                        Dispatcher.Invoke(() =>
                        {
                            grid_ExportingMessage.Visibility = Visibility.Hidden;
                        });
                    });
                }
                // failed
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        tbMessage.Text = VolatilityTrend2Module.m_objLanguageSupport!.GetString("VolatilityTrend2.ExportingFailed");
                        tbMessage.Foreground = new SolidColorBrush(Color.FromRgb(255, 54, 54));
                        tbMessageDetail.Text = VolatilityTrend2Module.m_objLanguageSupport!.GetString("VolatilityTrend2.ExportingFailed.Detail");
                        grid_ExportingMessage.Visibility = Visibility.Visible;
                        grid_IsExporting.Visibility = Visibility.Hidden;
                    });

                    Task.Run(() =>
                    {
                        // Same wait as for success, but 5 seconds, so the failure detail stays
                        // readable longer.
                        SpinWait.SpinUntil(() => false, 5000);
                        Dispatcher.Invoke(() =>
                        {
                            grid_ExportingMessage.Visibility = Visibility.Hidden;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// 顯示背景進度條事件
        /// </summary>
        /// <param name="obj"></param>
        private void OnShowBackgroundExporting(object? obj)
        {
            // The payload must be a boxed bool; it uses the application dispatcher rather than
            // this control's.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if ((bool)obj!)
                {
                    bth_BackgroundExporting.Visibility = Visibility.Visible;
                }
                else
                {
                    bth_BackgroundExporting.Visibility = Visibility.Hidden;
                }
            });
        }

        private void RestartAfterDispose()
        {
            // Order matters. The setting is captured before Dispose tears down the children, then
            // re-applied. SetSettingString returns as soon as its task is queued, so the lock
            // covers only capture, disposal and scheduling, not the reload itself.
            lock (disposeLock)
            {
                var strSettingString = GetSettingString();
                Dispose();
                SetSettingString(strSettingString);
            }
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // Each line is prefixed with the variety code, this instance's hash code and the
            // calling method's name, which CallerMemberName fills in.
            VolatilityTrend2Module.WriteLog($"[{m_objViewModel?.VarietyNameCode.ToString()}-{GetHashCode()}][VolatilityTrend2View]{strCallerName}() {strMsg}", bIsException);
        }

        /// <summary>
        /// 切換至背景執行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides both overlays while the export keeps running. OnShowExporting clears this flag
            // again when the export ends.
            m_objViewModel!.GraphViewModel!.IsBackgroundExporting = true;
            Dispatcher.Invoke(() =>
            {
                grid_ExportingMessage.Visibility = Visibility.Hidden;
                grid_IsExporting.Visibility = Visibility.Hidden;
            });
        }
    }
}
