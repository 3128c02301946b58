/*
 * Code-behind for a chart view that passes pointer and wheel actions to its
 * TechChartGraphViewModel and keeps a draggable edit panel inside the element named userControl.
 * It also opens and closes two popup panels through toggle buttons. The constructor reads the view
 * model from DataContext once and gives the view model a reference back to this view. After a
 * resize, the drag-clamping logic runs again with a zero delta so the panel is pulled back inside.
 * The first layout pass in which the chart group has a non-zero size marks the chart as
 * initialized, and that happens only once.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TechChart.ViewModels;
using System.Windows.Media.Animation;
using SciChart.Charting.Visuals.Annotations;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Visuals.TradeChart;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using System.Windows.Controls.Primitives;

namespace TechChart.Views
{
    /// <summary>
    /// TechChartGraphView.xaml 的互動邏輯
    /// </summary>
    public partial class TechChartGraphView : UserControl
    {
        private readonly TechChartGraphViewModel vm;

        public TechChartGraphView()
        {
            InitializeComponent();

            // vm is readonly, so if DataContext is not a TechChartGraphViewModel at this point, vm
            // stays null for the life of the view.
            vm = DataContext as TechChartGraphViewModel;
            if (vm != null) vm.View = this;
        }

        private void sciChartGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A zero drag delta runs the clamping in Thumb_OnDragDelta without moving the panel,
            // so a shrink pushes the panel back inside userControl. The handler never reads
            // sender, so passing null is harmless.
            Thumb_OnDragDelta(null, new DragDeltaEventArgs(0, 0));
        }


        /// <summary>
        /// Clicking the mask closes both popups by unchecking their toggles, the same as the two
        /// close buttons below.
        /// </summary>
        private void ChartMask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IndicatorToggleButton.IsChecked = false;
            InfoCardToggleButton.IsChecked = false;
        }

        private void sciChartSurface_MouseMove(object sender, MouseEventArgs e)
        {
            var surface = sender as SciChartSurface;
            if (surface != null && surface.XAxes != null && surface.XAxes.Count > 0 &&
                surface.XAxes[0].GetCurrentCoordinateCalculator() is ICategoryCoordinateCalculator<DateTime> coordCalc)
            {
                // The position is taken relative to the grid-lines panel, because that is the
                // space the axis coordinate calculator maps from.
                Point screen = e.GetPosition(surface.GridLinesPanel as UIElement);
                // The calculator returns a fractional category index, and the cast truncates it
                // toward zero; for example, 12.7 becomes hover index 12.
                var dataValue = (int)coordCalc.GetDataValue(screen.X);
                vm.CurrentHoverIndex = dataValue;
            }
        }

        private void InfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            InfoCardToggleButton.IsChecked = false;
        }

        private void btnIndicatorBorderClose_Click(object sender, RoutedEventArgs e)
        {
            IndicatorToggleButton.IsChecked = false;
        }

        private void CustomMouseWheelZoomModifier_OnScrolled()
        {
            vm?.OnScrolled();
        }

        private void CustomMouseWheelZoomModifier_OnScrolling()
        {
            vm?.OnScrolling();
        }

        /// <summary>
        /// Clamps the edit panel so its left edge stays at or after the start of userControl and
        /// its right edge stays 16 units short of the right side. Vertically it is kept between
        /// userControl's top and 69 units above its bottom. For example, with userControl 800 wide
        /// and the panel 200 wide, the left position is limited to at most 800 − 16 − 200 = 584.
        /// </summary>
        private void Thumb_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (userControl != null)
            {
                double xNew = Canvas.GetLeft(editPanelThumb) + e.HorizontalChange;
                double yNew = Canvas.GetTop(editPanelThumb) + e.VerticalChange;
                // The candidate position is mapped into userControl's coordinates, so the bounds
                // checks compare against userControl's own size even when this view is offset from
                // it.
                Point ptLeftBottom = this.TranslatePoint(new Point(xNew, yNew), userControl);
                const double Ystop = 69, Xstop = 16;
                if (ptLeftBottom.X > 0 && ptLeftBottom.X + editPanelThumb.ActualWidth + Xstop <=
                    userControl.ActualWidth)
                {
                    Canvas.SetLeft(editPanelThumb, xNew);
                }
                else if (ptLeftBottom.X < 0)
                {
                    Canvas.SetLeft(editPanelThumb, 0);
                }
                else if (ptLeftBottom.X + editPanelThumb.ActualWidth + Xstop >
                         userControl.ActualWidth)
                {
                    Canvas.SetLeft(editPanelThumb,
                        userControl.ActualWidth - Xstop - editPanelThumb.ActualWidth);
                }

                if (ptLeftBottom.Y >= 0 && ptLeftBottom.Y + editPanelThumb.ActualHeight + Ystop <=
                    userControl.ActualHeight)
                {
                    Canvas.SetTop(editPanelThumb, yNew);
                }
                else if (ptLeftBottom.Y < 0)
                {
                    // userControl's origin is mapped back into this view's coordinates, so the
                    // panel snaps to userControl's top edge.
                    Canvas.SetTop(editPanelThumb, userControl
                        .TranslatePoint(new Point(0, 0), this).Y);
                }
                else if (ptLeftBottom.Y > userControl.ActualHeight - Ystop)
                {
                    Canvas.SetTop(editPanelThumb, userControl.TranslatePoint(
                        new Point(0, userControl.ActualHeight - Ystop -
                                     editPanelThumb.ActualHeight), this).Y);
                }
            }
        }

        private void editPanelThumb_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the panel just right of centre horizontally only; for example, a width of 800
            // puts its left edge at 420.
            Canvas.SetLeft(editPanelThumb, userControl.ActualWidth / 2 + 20);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var a = sender as ContextMenu;
            // A menu whose Visibility is Collapsed is closed as soon as it opens, so collapsing it
            // stops it from ever showing.
            if (a != null && a.Visibility == Visibility.Collapsed)
            {
                a.IsOpen = false;
            }
        }

        private void sciChartGroup_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.sciChartGroup.ActualWidth > 0 && this.sciChartGroup.ActualHeight > 0 && vm != null)
            {
                // LayoutUpdated fires on every layout pass, so the handler removes itself here to
                // set IsChartInitialized only once.
                this.sciChartGroup.LayoutUpdated -= sciChartGroup_LayoutUpdated;
                vm.IsChartInitialized = true;
            }
        }

        private void TB_IndicatorSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                foreach (var child in StackPanel_Indicators.Children)
                {
                    var a = child as Button;
                    if (a != null)
                    {
                        // The match is a case-insensitive substring test, done by lowercasing both
                        // sides. Buttons that don't match are disabled rather than hidden, and
                        // empty search text enables every button.
                        a.IsEnabled = a.Content.ToString().ToLower().Contains(tb.Text.ToLower());
                    }
                }
            }
        }

        private void IndicatorBorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the text fires TextChanged, which enables all indicator buttons again
            // before the panel is next shown.
            if (IndicatorBorder.Visibility == Visibility.Collapsed)
                TB_IndicatorSearch.Text = string.Empty;
        }

        private void btn_moreSettings_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Opens the button's own context menu on a normal click, placed to the right of the
            // button.
            var contextMenu = btn.ContextMenu;
            contextMenu.PlacementTarget = btn;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            contextMenu.IsOpen = true;
        }
    }
}
