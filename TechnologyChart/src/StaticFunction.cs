using System;
using System.Windows;
using System.Windows.Controls;

namespace TechnologyChart
{
    /// <summary>
    /// Helpers of the chart: a dialog window around a control, and a decimal square root.
    /// </summary>
    public static class StaticFunction
    {
        /// <summary>
        /// A window titled title that shows content inside a DialogWindowBase.
        /// </summary>
        public static Window GetDialogWindow(string title, UserControl content)
        {
            return new Window
            {
                Title = title,
                Content = new DialogWindowBase(content),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current?.MainWindow
            };
        }

        /// <summary>
        /// The square root of value by Newton's method, to within epsilon (0: as close as decimal
        /// goes, at most 30 steps); 0 for 0 or less.
        /// </summary>
        public static decimal Sqrt(decimal value, decimal epsilon)
        {
            if (value <= 0)
            {
                return 0;
            }

            decimal current = (decimal)Math.Sqrt((double)value);
            decimal previous;
            var steps = 0;
            do
            {
                previous = current;
                current = (previous + value / previous) / 2;
            }
            while (Math.Abs(previous - current) > epsilon && ++steps < 30);

            return current;
        }
    }

    /// <summary>
    /// The frame of a dialog: holds the dialog's control (DialogContent).
    /// </summary>
    public class DialogWindowBase : ContentControl
    {
        public DialogWindowBase(UserControl dialogContent)
        {
            DialogContent = dialogContent;
            Content = dialogContent;
        }

        public UserControl DialogContent { get; }
    }
}
