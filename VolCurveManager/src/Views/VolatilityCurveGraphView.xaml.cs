/*
 * Shows the volatility-curve chart and passes pointer activity on it to the view model that XAML
 * sets as DataContext. Initial gives the chart's point-edit modifier references to this view and
 * the view model plus a key, then hands the view model the class type info, this view and the key.
 * As the mouse moves over the plot, every renderable series is hit-tested at the pointer's X
 * position, and the view model receives one value per series, NaN when there is no hit. A
 * standard-strike popup opens from its radio button and closes when the pointer enters a radio
 * button or leaves the grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VolCurveManager.Utilities;
using VolCurveManager.Services;
using VolCurveManager.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.ChartModifiers;
using Newtonsoft.Json.Linq;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using Microsoft.Win32;
using SciChart.Charting.Model.ChartData;
using System.Runtime.CompilerServices;

namespace VolCurveManager.Views
{
    public partial class VolatilityCurveGraphView : UserControl
    {
        #region Private Members

        /// <summary>
        /// ViewModel
        /// </summary>
        private VolatilityCurveGraphViewModel m_objViewModel;

        /// <summary>
        /// m_iUniKey
        /// </summary>
        private int m_iUniKey;

        #endregion
        #region Public Members

        /// <summary>
        /// ViewModel
        /// </summary>
        public VolatilityCurveGraphViewModel ViewModel
        {
            // Exposes the same view-model instance the view took from its DataContext, so callers
            // and the view act on shared state.
            get
            {
                return m_objViewModel;
            }
        }

        /// <summary>
        /// m_strVarietyNameCode
        /// </summary>
        private String m_strVarietyNameCode = "";

        #endregion

        #region Constructor

        public VolatilityCurveGraphView()
        {
            InitializeComponent();
            m_objViewModel = this.DataContext as VolatilityCurveGraphViewModel;
        }

        #endregion

        #region Public Function
        /// <summary>
        /// 初始化 ClassTypeInfo UniKey
        /// </summary>
        /// <param name="objInfo"></param>
        /// <param name="iUniKey"></param>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            // The modifier gets its view, view model and key before the view model is initialised,
            // so it is wired by the time the view model starts working with this view.
            simpleDataPointEditModifier.m_objView = this;
            simpleDataPointEditModifier.m_objViewModel = m_objViewModel;
            simpleDataPointEditModifier.SetHashCode(iUniKey);
            m_objViewModel.Initial(objInfo, this, m_iUniKey);
        }

        /// <summary>
        /// 滑鼠停留在某圖上時
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void sciChart_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The position is measured against the grid-lines panel, so it is in plot
                // coordinates for the hit tests below.
                Point currentMousePoint = e.GetPosition(sciChart.GridLinesPanel as UIElement);

                // The loop runs over a snapshot, so view-model calls made inside it cannot break
                // enumeration if they change the chart's series collection.
                var allRenderableSeriesCopy = sciChart.RenderableSeries.ToList();
                foreach (var rSeries in allRenderableSeriesCopy)
                {
                    // The vertical-slice test checks the series at the pointer's X only, with
                    // interpolation turned off.
                    HitTestInfo objHitTestInfo = rSeries.VerticalSliceHitTest(currentMousePoint, false);
                    SeriesInfo objSeriesInfo = rSeries.GetSeriesInfo(objHitTestInfo);
                    var dblValue = double.NaN;
                    // A visible hit passes the series' Y value, or NaN when that value is null. A
                    // miss passes NaN, so the view model hears once per series on every move.
                    if (objHitTestInfo.IsVerticalHit && objSeriesInfo.IsVisible)
                    {
                        if (objSeriesInfo.YValue != null)
                        {
                            dblValue = (double)objSeriesInfo.YValue;
                        }
                        m_objViewModel.SciChartMouseMove(objSeriesInfo.SeriesName, dblValue);
                    }
                    else
                    {
                        m_objViewModel.SciChartMouseMove(objSeriesInfo.SeriesName, double.NaN);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 回傳 User Setting
        /// </summary>
        /// <returns></returns>
        public JObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        /// <summary>
        /// 傳入 User Setting
        /// </summary>
        /// <returns></returns>
        public void SetSetting(JObject objData)
        {
            m_objViewModel.SetSetting(objData);
        }

        /// <summary>
        /// 關閉時呼叫。
        /// </summary>
        /// <param name="bIsWidgetClose">判斷目前是否視為All Close</param>
        /// <returns></returns>
        public void Dispose(bool bIsWidgetClose)
        {
            m_objViewModel.Dispose(bIsWidgetClose);
            // The view model is disposed before the edit modifier that holds references to it.
            simpleDataPointEditModifier.Dispose();
        }

        #endregion

        #region Private Function
        /// <summary>
        /// 滑鼠離開圖表時
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void sciChart_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // The view model handles leaving the chart separately from the per-series NaN
                // values sent during mouse moves.
                m_objViewModel.SciChartMouseLeave();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 寫入VolCurveManager Widgets Log
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        /// <param name="strCallerName"></param>
        private void WriteLog(String strMsg = "", bool bIsException = false, [CallerMemberName] String strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($@"[{m_strVarietyNameCode}-{m_iUniKey}][{this.GetType().Name}]" + $@"{strCallerName}() {strMsg}", bIsException);
        }

        /// <summary>
        /// The popup opens on the preview mouse-up over the standard-strike radio button, whether
        /// or not that button was already checked.
        /// </summary>
        private void StandardStrikeRadioButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            StandardStrikePopup.IsOpen = true;
        }

        /// <summary>
        /// Entering a radio button closes the popup. Leaving the grid, handled below, closes it
        /// too.
        /// </summary>
        private void RadioButton_MouseEnter(object sender, MouseEventArgs e)
        {
            StandardStrikePopup.IsOpen = false;
        }

        /// <summary>The Strike and Delta buttons carry their skew type's name in Tag.</summary>
        private void SkewTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ((VolatilityCurveGraphViewModel)DataContext).SkewType = (Enums.SkewType)Enum.Parse(typeof(Enums.SkewType), (string)((FrameworkElement)sender).Tag);
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            StandardStrikePopup.IsOpen = false;
        }

        #endregion
    }
}
