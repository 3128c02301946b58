/*
 * Hosts one chart of the lite volatility-trend widget. The open parameter goes straight to
 * SetSettingString, which does its work on a worker thread. That work parses the JSON, waits for
 * the symbol service, looks up the option class of the given exchange and product, and hands the
 * setting to the view model. The chosen months are then published on a channel named by the class
 * code and this view's hash code, the same hash the view model receives. GetSettingString returns
 * the view model's setting with Exchange and VarietyNameCode added back, which is the shape
 * SetSettingString reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using VolatilityTrend2.Utilities;
using VolatilityTrend2Lite.ViewModels;

namespace VolatilityTrend2Lite.Views
{
    /// <summary>
    /// The lite widget: one chart of VolatilityTrend2, opened by VolatilityTrend2's OnPopupChart with the chart's setting
    /// (Chart, VarietyNameCode, Exchange, Month, ...) as the open parameter.
    /// </summary>
    public partial class VolatilityTrend2LiteView : Widget
    {
        private readonly VolatilityTrend2LiteViewModel m_objViewModel = new VolatilityTrend2LiteViewModel();
        /// <summary>
        /// SetSettingString writes these two fields on the worker thread, and GetSettingString
        /// reads them. They stay empty until a setting with a product has been applied.
        /// </summary>
        private string m_strExchange = "";
        private string m_strVarietyNameCode = "";

        public VolatilityTrend2LiteView()
        {
            InitializeComponent();
            DataContext = m_objViewModel;
            // The view model asks for the chart panel's size through this callback.
            // Dispatcher.Invoke lets the callback be called from a worker thread, because
            // ActualWidth and ActualHeight must be read on the UI thread.
            m_objViewModel.OnGetControllerSize += () => Dispatcher.Invoke(() => new Size(chartPanel.ActualWidth, chartPanel.ActualHeight));
            m_objViewModel.InitalThemeColorMenu();
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs objOpenWidgetEventPlatformArgs)
        {
            SetSettingString(objOpenWidgetEventPlatformArgs.Param);
        }

        /// <summary>The view model's setting plus the product it shows.</summary>
        public override string GetSettingString()
        {
            // The ?? means a view model without a setting still yields a JSON object, one that
            // carries only the two product fields.
            JObject objSetting = m_objViewModel.GetSetting() ?? new JObject();
            objSetting["Exchange"] = m_strExchange;
            objSetting["VarietyNameCode"] = m_strVarietyNameCode;
            return objSetting.ToString(Formatting.None);
        }

        /// <summary>
        /// Runs on a worker thread: finds the product, builds the chart, then hands the months
        /// on the channel the view model listens to.
        /// </summary>
        public override void SetSettingString(string strSetting)
        {
            // The caller returns at once; every exception inside the task is caught and logged
            // instead of escaping.
            Task.Run(() =>
            {
                try
                {
                    JObject objSetting = JsonHelper.TryParseJObject(strSetting);
                    // An object with no properties, such as "{}", shows the search mask so the
                    // user can pick a product, and the product fields keep their earlier values.
                    if (objSetting.Count == 0)
                    {
                        mdiWindow?.ShowSearchMask();
                        return;
                    }
                    m_strExchange = JsonHelper.GetSafeJsonStringData(objSetting, "Exchange", "");
                    m_strVarietyNameCode = JsonHelper.GetSafeJsonStringData(objSetting, "VarietyNameCode", "");
                    var objSymbolInfoService = VolatilityTrend2LiteModule.m_objSymbolInfoService;
                    // This blocks only this worker thread, never the UI. There is no timeout, so
                    // the task waits as long as the service stays not ready.
                    SpinWait.SpinUntil(() => objSymbolInfoService.IsSymbolInfoServiceReady);
                    var objInfo = objSymbolInfoService.GetClassTypeInfo(m_strExchange, m_strVarietyNameCode, SymbolType.Option.ToString());
                    if (objInfo == null)
                    {
                        VolatilityTrend2LiteModule.WriteLog("ClassTypeInfo is null");
                        mdiWindow?.ShowSearchMask();
                        return;
                    }
                    // This runs before the months are published below and passes the same
                    // GetHashCode value that the channel name uses.
                    m_objViewModel.SetSetting(objSetting, objInfo, GetHashCode());
                    // Month is optional; when it is missing or not an array, nothing is published.
                    // Each element becomes a string, so a JSON number 2406 is sent as "2406".
                    if (objSetting["Month"] is JArray arrMonth)
                    {
                        VolatilityTrend2LiteModule.m_objEventPlatformFactory
                            .FetchEventPlatform($"VolatilityTrend2Lite.SelectionChanged-{objInfo.Code}-{GetHashCode()}")
                            .Publish(arrMonth.Select(m => m.ToString()).ToList());
                    }
                }
                catch (Exception ex)
                {
                    VolatilityTrend2LiteModule.WriteLog($"{ex}", true);
                }
            });
        }

        public override void Dispose()
        {
            // The view model is disposed first, while the base widget is still in place.
            m_objViewModel.Dispose();
            base.Dispose();
        }
    }
}
