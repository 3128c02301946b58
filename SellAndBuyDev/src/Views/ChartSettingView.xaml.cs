/*
 * Settings dialog with a custom window template. The template's close button and title bar are
 * wired to close and drag the window. The confirm and cancel handlers return true or false to a
 * ShowDialog caller through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellAndBuyDev.Views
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
        /// Template parts are looked up by name with "as". A part that is missing or of another
        /// type is skipped rather than causing an error.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var objBtnCloseTemplate = GetTemplateChild("PART_Close") as Button;
            var objTitleBar = GetTemplateChild("PART_TITLEBAR") as Border;

            if (objBtnCloseTemplate != null)
            {
                objBtnCloseTemplate.Click += objBtnClose_Click;
            }

            if (objTitleBar != null)
            {
                objTitleBar.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// DragMove is only valid while the left mouse button is down, which is why it is tied to
        /// this event.
        /// </summary>
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// In WPF, setting DialogResult requires the window to be shown with ShowDialog, whose
        /// return value becomes true here.
        /// </summary>
        private void OnDetermine(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
