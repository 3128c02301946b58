/*
 * Picks a cell background brush for a WPF multi-binding from two inputs: values[0], a collection
 * of alert states, and values[1], a one-based alert slot. The slot is shifted to zero-based and
 * its state is read. State 1 gives red, state 2 gives lime green, and anything else, or any
 * unusable input, gives transparent. Only one-way binding is supported.
 */
using OptionSheets.Views;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionSheets.Converter
{
    /// <summary>
    /// 當前的警報值設定代表字的背景色
    /// </summary>
    internal class AlertColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                                object parameter, CultureInfo culture)
        {
            int intAlertType = -1;
            if (values[1] is int)
            {
                // values[1] is used only when it is a boxed int; any other value, such as
                // DependencyProperty.UnsetValue, gives transparent.
                intAlertType = (int)values[1];
            }

            // Shifts the one-based slot to a list index: slot 3 reads oc[2], while slot 0 or the
            // -1 default becomes negative and falls through to transparent.
            intAlertType = intAlertType - 1;
            if (intAlertType >= 0)
            {
                ObservableCollection<int> oc = values[0] as ObservableCollection<int>;
                if (oc == null)
                {
                    return Brushes.Transparent;
                }
                // The slot must lie within the collection; a larger one makes the indexer throw.
                int nowValue = oc[intAlertType];
                Brush brush = Brushes.Transparent;
                switch (nowValue)
                {
                    case 0:
                        brush = Brushes.Transparent;
                        break;
                    case 1:
                        brush = Brushes.Red;
                        break;
                    case 2:
                        brush = Brushes.LimeGreen;
                        break;

                    default:
                        brush = Brushes.Transparent;
                        break;
                }
                return brush;
            }
            return Brushes.Transparent;
        }
        public object[] ConvertBack(object value, Type[] targetTypes,
                       object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
