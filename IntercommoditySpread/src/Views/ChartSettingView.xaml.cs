/*
 * A dialog window with a custom template: its close button and title bar are wired in code, and
 * its confirm and cancel handlers report the choice to a ShowDialog caller through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace IntercommoditySpread.Views
{
    /// <summary>
    /// ChartSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class ChartSettingView : Window
    {
        public ChartSettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Template parts are looked up by name. If a part is missing or of another type, the cast
        /// yields null and that behavior is left unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var closeButton = GetTemplateChild("PART_Close") as Button;
            if (closeButton != null)
                closeButton.Click += objBtnClose_Click;

            var titleBar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
                titleBar.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
        }

        private void objBorder_MouseLeftButtonDown(
            object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            // Drags the window by its title bar. DragMove requires the left button to be down,
            // which this event ensures.
            this.DragMove();
        }

        private void objBtnClose_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowDialog returns false.
            this.Close();
        }

        private void OnDetermine(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
    }
}
