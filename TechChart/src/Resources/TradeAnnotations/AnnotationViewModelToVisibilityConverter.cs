/*
 * Decides whether a menu item is visible for an annotation, with the annotation as value and the
 * item's name as the parameter string. The checks run in order and the first match returns
 * Collapsed. Anything unmatched, including a null value or an unknown parameter, gets Visible.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using TechChart.Annotations;

namespace TechChart.Resources.TradeAnnotations
{
    /// <summary>
    /// Converts view models to correct menus
    /// </summary>
    public class AnnotationViewModelToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Custom composite annotations hide every item, whatever the parameter.
            if (value is CustomCompositeAnnotationBase)
                return Visibility.Collapsed;
            // Lines, arrows and brushes hide FontSize, Fill and Pitchfork. Fibonacci and
            // ElliotWave annotations hide only Fill and Pitchfork. For example, a Fibonacci
            // retracement with "FontSize" passes every check and gets Visible.
            if (value is LineArrowAnnotation || value is LineAnnotation)
            {
                if (((string) parameter == "FontSize") || ((string) parameter == "Fill") ||
                    ((string) parameter == "Pitchfork"))
                    return Visibility.Collapsed;
            }
            if (value is BrushAnnotationViewModel)
            {
                if (((string)parameter == "FontSize") || ((string)parameter == "Fill") ||
                    ((string)parameter == "Pitchfork"))
                    return Visibility.Collapsed;
            }
            if (value is FibonacciExtensionAnnotationViewModel || value is FibonacciRetracementAnnotationViewModel)
            {
                if (((string) parameter == "Fill") || ((string)parameter == "Pitchfork"))
                    return Visibility.Collapsed;
            }
            if (value is ElliotWaveAnnotationViewModel)
            {
                if (((string)parameter == "Fill") || ((string)parameter == "Pitchfork"))
                    return Visibility.Collapsed;
            }
            // Pitchfork annotations hide FontSize and Fill but keep the Pitchfork item.
            if (value is PitchforkAnnotationViewModel)
            {
                if (((string)parameter == "FontSize") || ((string)parameter == "Fill"))
                    return Visibility.Collapsed;
            }
            // Head-and-shoulders and Xabcd annotations hide only the Pitchfork item.
            if (value is HeadAndShouldersAnnotationViewModel && (string) parameter == "Pitchfork")
                return Visibility.Collapsed;
            if (value is XabcdAnnotationViewModel && (string) parameter == "Pitchfork")
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
