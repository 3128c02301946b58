using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Converter
{
    /// <summary>
    /// The mouse cursor of a chart cursor type (default arrow, cross, hand, eraser as "no").
    /// Initialize gives a cursor-menu item the cursor of the type in its Tag.
    /// </summary>
    public class CursorTypeEnumToCursorConverter : IValueConverter
    {
        public static void Initialize(FrameworkElement item)
        {
            if (item.Tag is CursorTypeEnum cursorType)
            {
                item.Cursor = GetCursor(cursorType);
            }
        }

        public static Cursor GetCursor(CursorTypeEnum cursorType)
        {
            switch (cursorType)
            {
                case CursorTypeEnum.Plus:
                    return Cursors.Cross;
                case CursorTypeEnum.Point:
                    return Cursors.Hand;
                case CursorTypeEnum.Eraser:
                    return Cursors.No;
                default:
                    return Cursors.Arrow;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is CursorTypeEnum cursorType ? GetCursor(cursorType) : Cursors.Arrow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
