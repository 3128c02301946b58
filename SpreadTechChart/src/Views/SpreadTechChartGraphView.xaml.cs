/*
 * Code-behind for a chart user control that shows and hides the indicator and info-card panels,
 * passes wheel-zoom events and the hovered bar index to the view model, and keeps a draggable edit
 * panel inside userControl. The view model is read from DataContext once, right after
 * InitializeComponent, so a later DataContext change is not picked up. ParentView is stored
 * through SetParentView and is only used to ask a SpreadTechChartView to edit the selected
 * contract. Resizing the chart group runs the drag clamp again with a zero delta.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SpreadTechChart.ViewModels;

namespace SpreadTechChart.Views
{
    using SpreadTechChart.Views.Interfaces;

    /// <summary>
    /// SpreadTechChartGraphView.xaml 的交互逻辑
    /// </summary>
    public partial class SpreadTechChartGraphView : UserControl,ISetParentView
    {
        private readonly SpreadTechChartGraphViewModel vm;
        /// <summary>
        /// Throttles mouse-move handling. It starts timing at construction, so moves in the first
        /// 100 ms are ignored too.
        /// </summary>
        private readonly Stopwatch swMouseMove = Stopwatch.StartNew();
        public SpreadTechChartGraphView()
        {
            this.InitializeComponent();
            this.vm = this.DataContext as SpreadTechChartGraphViewModel;
            this.Loaded += SpreadTechChartGraphView_Loaded;
        }

        public Control ParentView { get; set; }

        private void SpreadTechChartGraphView_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps exactly one subscription, even when
            // Loaded fires again after the control is re-attached to the visual tree.
            this.ContractInfoToggleButton.Click -= ContractInfoToggleButton_Click;
            this.ContractInfoToggleButton.Click += ContractInfoToggleButton_Click;
        }

        private void ContractInfoToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ParentView is SpreadTechChartView view)
            {
                view.EditSelectedContractInfo();
            }
        }

        private void sciChartGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A zero-delta drag re-checks the panel's current position against the new size,
            // pulling it back inside if the chart shrank.
            this.Thumb_OnDragDelta(null, new DragDeltaEventArgs(0,0));
        }

        private void ChartMask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.IndicatorToggleButton.IsChecked = false;
            this.InfoCardToggleButton.IsChecked = false;
        }
        private void sciChartSurface_MouseMove(object sender, MouseEventArgs e)
        {
            // Any move within 100 ms of the last handled one is dropped. With events at 150, 200
            // and 260 ms, only 150 and 260 are handled.
            if (this.swMouseMove.ElapsedMilliseconds < 100)
            {
                return;
            }
            if (sender is SciChartSurface surface && surface.XAxes != null && surface.XAxes.Count > 0 && surface.XAxes[0].GetCurrentCoordinateCalculator() is SciChart.Charting.Numerics.CoordinateCalculators.ICategoryCoordinateCalculator<DateTime> calculator)
            {
                // The position is taken relative to the grid-lines panel so that X is in the same
                // space the axis calculator maps from.
                var p = e.GetPosition(surface.GridLinesPanel as IInputElement);
                var y = calculator.GetDataValue(p.X);
                // The category calculator returns a fractional bar index, and the cast truncates
                // it, so 12.7 becomes bar 12.
                this.vm.CurrentHoverIndex = (int)y;
            }
            // The stopwatch restarts even when no category axis matched, so the window is always
            // counted from the last handled event.
            this.swMouseMove.Restart();
        }

        private void InfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            this.InfoCardToggleButton.IsChecked = false;
        }

        private void btnIndicatorBorderClose_Click(object sender, RoutedEventArgs e)
        {
            this.IndicatorToggleButton.IsChecked = false;
        }

        private void CustomMouseWheelZoomModifier_OnScrolled()
        {
            this.vm?.OnScrolled();
        }

        private void CustomMouseWheelZoomModifier_OnScrolling()
        {
            this.vm?.OnScrolling();
        }

        /// <summary>
        /// The proposed position is the Canvas position plus the drag change, translated into
        /// userControl coordinates for the bounds checks. Each axis is handled on its own, with a
        /// 16-pixel right margin and a 69-pixel bottom margin. With a width of 800 and a panel
        /// width of 200, the left is clamped to 584.
        /// </summary>
        private void Thumb_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.userControl != null)
            {
                var x = Canvas.GetLeft(this.editPanelThumb) + e.HorizontalChange;
                var y = Canvas.GetTop(this.editPanelThumb) + e.VerticalChange;
                //右方限制
                var screenPoint = this.TranslatePoint(new Point(x, y), this.userControl);
                if (screenPoint.X > 0 && screenPoint.X + this.editPanelThumb.ActualWidth + 16 <= this.userControl.ActualWidth)
                {
                    Canvas.SetLeft(this.editPanelThumb, x);
                }
                //左右方限制
                else if (screenPoint.X < 0)
                {
                    Canvas.SetLeft(this.editPanelThumb, 0);
                }
                //右方限制
                else if (screenPoint.X + this.editPanelThumb.ActualWidth + 16 > this.userControl.ActualWidth)
                {
                    Canvas.SetLeft(this.editPanelThumb, this.userControl.ActualWidth - 16 - this.editPanelThumb.ActualWidth);
                }
                //上下方限制
                if (screenPoint.Y >= 0 && screenPoint.Y + this.editPanelThumb.ActualHeight + 69 <= this.userControl.ActualHeight)
                {
                    Canvas.SetTop(this.editPanelThumb, y);
                }
                else if (screenPoint.Y < 0)
                {
                    // Snaps the panel to userControl's top edge, expressed in this control's
                    // coordinates.
                    Canvas.SetTop(this.editPanelThumb, this.userControl.TranslatePoint(new Point(0, 0), this).Y);
                }
                else if (screenPoint.Y > this.userControl.ActualHeight - 69)
                {
                    Canvas.SetTop(this.editPanelThumb, this.userControl.TranslatePoint(new Point(0, this.userControl.ActualHeight - 69 -
                                                                    this.editPanelThumb.ActualHeight), this).Y);
                }
            }
        }

        private void editPanelThumb_Loaded(object sender, RoutedEventArgs e)
        {
            // The first horizontal position is 20 pixels right of userControl's centre.
            Canvas.SetLeft(this.editPanelThumb, this.userControl.ActualWidth / 2 + 20);
        }

        public void SetParentView(Control control)
        {
            this.ParentView = control;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            //特勤标注app,会出现弹出菜单点“播放语音”以后，菜单的可见性改变了，但最后菜单无法关闭，后续点击uc上已经不能再弹出菜单
            if (sender is ContextMenu menu)
            {
                if (menu.Visibility == Visibility.Collapsed)
                {
                    // Clearing IsOpen actually closes the popup, so later right-clicks can open it
                    // again.
                    menu.IsOpen = false;
                }
            }
        }
    }
}
