/*
 * Dialog that lets the user reorder chart positions by dragging numbers in a list and saves that
 * order to the user settings file. The constructor builds ChartIndex from the saved JSON array and
 * fills in any charts the array lacks. Each drop rewrites the array and publishes on the
 * chart-position-changed event platform so listeners can reapply the layout. The graph view model
 * decides whether percentile charts are listed and supplies the key used in log lines.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;
using static VolatilityTrend2.VolatilityTrend2Module;

namespace VolatilityTrend2.Views
{
    public partial class ChartPositionSettingView : Window, IDropTarget, IDisposable
    {
        private Button objBtnClose;
        private Border objBorder;
        private VTVolatilityGraphViewModel m_objGraphVM;
        public ObservableCollection<int> ChartIndex { get; set; }
        /// <summary>
        /// Fetched by channel name once in the constructor; Drop publishes on it after every saved
        /// reorder.
        /// </summary>
        private readonly IEventPlatform m_objChartPositionChangedEventPlatform;

        public ChartPositionSettingView(VTVolatilityGraphViewModel graphViewModel)
        {
            this.InitializeComponent();
            this.m_objGraphVM = graphViewModel;
            try
            {
                this.m_objChartPositionChangedEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory
                    .FetchEventPlatform("VolatilityTrend2.ChartPositionSettingChartPositionChanged");
                string readString = Util.ReadString("VolatilityTrend2", "ChartPosition", "",
                    GlobalDefine.USER_SETTING_PATH, "utf-8");
                this.WriteLog(readString);
                JArray jArray = JsonHelper.TryParseJArray(readString);
                this.ChartIndex = new ObservableCollection<int>();
                // The saved order comes first. Entries above CHART_COUNT are dropped, and
                // percentile charts are skipped unless the view model is null or supports them.
                for (int i = 0; i < jArray.Count; i++)
                {
                    if (graphViewModel == null || graphViewModel.IsSupportPercentileCharts || !graphViewModel.IsPercentileChart(graphViewModel.GetChart(jArray[i].Value<int>())))
                    {
                        if (jArray[i].Value<int>() <= GlobalDefine.CHART_COUNT)
                        {
                            ChartIndex.Add(jArray[i].Value<int>());
                        }
                    }
                }
                // Next, every chart from 1 to CHART_COUNT that is not in the saved array is
                // appended in numeric order. For example, a saved [3,1] with a CHART_COUNT of 4
                // gives the list 3, 1, 2, 4.
                for (int i = 1; i <= GlobalDefine.CHART_COUNT; i++)
                {
                    if (graphViewModel == null || graphViewModel.IsSupportPercentileCharts || !graphViewModel.IsPercentileChart(graphViewModel.GetChart(i)))
                    {
                        if (jArray.Any((JToken objValue) => objValue.Value<int>() == i) == false)
                        {
                            ChartIndex.Add(i);
                        }
                    }
                }
                this.DataContext = this;
                this.objChartName.ItemsSource = ChartIndex;
            }
            catch (Exception ex)
            {
                this.WriteLog(ex.Message, true);
            }
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.Move;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            try
            {
                JArray jArray = new JArray();
                // Insert first, then remove the old slot; an insert before the source shifts the
                // source up by one. In [1,2,3], dragging index 2 to insert index 0 gives [3,1,2,3]
                // and removes index 3, leaving [3,1,2]. Dragging index 0 to insert index 3 gives
                // [1,2,3,1] and removes index 0, leaving [2,3,1].
                ChartIndex.Insert(dropInfo.InsertIndex, (int)dropInfo.Data);
                if (dropInfo.InsertIndex < dropInfo.DragInfo.SourceIndex)
                {
                    ChartIndex.RemoveAt(dropInfo.DragInfo.SourceIndex + 1);
                }
                else
                {
                    ChartIndex.RemoveAt(dropInfo.DragInfo.SourceIndex);
                }
                foreach (var var in ChartIndex)
                {
                    if (var <= GlobalDefine.CHART_COUNT)
                    {
                        jArray.Add(var);
                    }
                }

                // Saved in compact form, e.g. [2,3,1], under the same section and key that the
                // constructor reads. Charts not in the list are left out of the array.
                string positionSetting = jArray.ToString(Formatting.None);
                WriteLog(positionSetting);
                Util.WriteString("VolatilityTrend2", "ChartPosition", positionSetting, GlobalDefine.USER_SETTING_PATH, "utf-8");

                this.m_objChartPositionChangedEventPlatform.Publish();
                this.WriteLog("Chart position changed.");
            }
            catch (Exception ex)
            {
                this.WriteLog(ex.Message, true);
            }
        }

        public override void OnApplyTemplate()
        {
            this.objBtnClose = (this.GetTemplateChild("PART_Close") as Button);
            this.objBorder = (this.GetTemplateChild("PART_TITLEBAR") as Border);
            if (this.objBtnClose != null)
            {
                this.objBtnClose.Click += this.objBtnClose_Click;
            }
            if (this.objBorder != null)
            {
                this.objBorder.MouseLeftButtonDown += this.objBorder_MouseLeftButtonDown;
            }
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        /// <summary>
        /// Prefixes each message as [UniKey][TechnicalChartViewModel]Caller() message. The key part
        /// is empty when no graph view model was given.
        /// </summary>
        protected void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolatilityTrend2Module.WriteLog(string.Format("[{1}][TechnicalChartViewModel]{0}() {2}", strCallerName, m_objGraphVM?.UniKey, strMsg), bIsException);
        }


        /// <summary>
        /// Clearing the selection at once keeps the list from holding a selected item, so it serves
        /// only for dragging.
        /// </summary>
        private void objChartName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.objChartName.SelectedIndex = -1;
        }

        /// <summary>
        /// Detaches the template handlers hooked in OnApplyTemplate. The null checks cover
        /// templates that lack those parts.
        /// </summary>
        public void Dispose()
        {
            if (this.objBtnClose != null)
            {
                this.objBtnClose.Click -= this.objBtnClose_Click;
            }
            if (this.objBorder != null)
            {
                this.objBorder.MouseLeftButtonDown -= this.objBorder_MouseLeftButtonDown;
            }
        }
    }
}
