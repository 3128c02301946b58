/*
 * Modal dialog for editing an indicator's parameters and styles. The constructor passes the title
 * and both setting managers to the view model created by the XAML. Confirm and close set
 * DialogResult so the caller can tell whether to apply the changes. Dragging anywhere on the grid
 * with the left button held moves the window.
 */
using SpreadTechChart.Managers;
using SpreadTechChart.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// IndicatorSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class IndicatorSettingView : Window
    {
        /// <summary>
        /// The two managers are handed to the view model's SetSettingManager in the order
        /// parameters first, then style.
        /// </summary>
        public IndicatorSettingView(string title, IndicatorSettingManager paramSettingManager, IndicatorSettingManager styleSettingManager)
        {
            InitializeComponent();
            (this.DataContext as IndicatorSettingViewModel).Title = title;
            (this.DataContext as IndicatorSettingViewModel)?.SetSettingManager(paramSettingManager, styleSettingManager);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it, so no Close
            // call is needed here.
            this.DialogResult = true;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {

        }

        #region ColorPicker
        private void popupColorPicker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the mouse-down as handled stops it from reaching elements under the color
            // picker popup.
            e.Handled = true;
        }
        #endregion
    }
}
