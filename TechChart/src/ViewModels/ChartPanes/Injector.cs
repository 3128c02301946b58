/*
 * Attached property that hands a SciChartSurface to its chart pane view model. When it is set to
 * true on a surface, the surface becomes the view model's Suspendable at once and again after
 * every data-context change.
 */
using System.Windows;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using Prism.Mvvm;

namespace TechChart.ViewModels.ChartPanes
{
    public class Injector
    {
        public static readonly DependencyProperty PassSurfaceToViewModelProperty =
            DependencyProperty.RegisterAttached("PassSurfaceToViewModel", typeof(bool), typeof(Injector), new PropertyMetadata(false, OnPassSurfaceToViewModelPropertyChanged));

        /// <summary>
        /// Non-surface elements and false values are ignored. The DataContextChanged subscription
        /// covers data contexts assigned later, and the direct call covers one already in place
        /// when the property is set.
        /// </summary>
        static void OnPassSurfaceToViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scs = d as SciChartSurface;
            if (scs == null || !(bool)e.NewValue) return;
            scs.DataContextChanged += new DependencyPropertyChangedEventHandler((s, arg) =>
            {
                UpdateProperty(scs, scs.DataContext as ChartPaneViewModelBase);
            });

            UpdateProperty(scs, scs.DataContext as ChartPaneViewModelBase);
        }

        /// <summary>
        /// A data context that is not a ChartPaneViewModelBase arrives here as null from the cast
        /// and is skipped.
        /// </summary>
        private static void UpdateProperty(SciChartSurface scs, ChartPaneViewModelBase vm)
        {
            if (vm == null)
                return;

            vm.Suspendable = scs;
        }

        /// <summary>
        /// Only whether value is non-null is stored; the surface passed on later is the element the
        /// property sits on, not this argument.
        /// </summary>
        public static void SetPassSurfaceToViewModel(DependencyObject element, ISuspendable value)
        {
            element.SetValue(PassSurfaceToViewModelProperty, value != null);
        }

        public static bool GetPassSurfaceToViewModel(DependencyObject element)
        {
            return (bool)element.GetValue(PassSurfaceToViewModelProperty);
        }
    }
}
