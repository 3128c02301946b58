/*
 * Modal dialog for editing indicator settings. It hands the title and the two setting managers,
 * one for parameters and one for style, to the view model created by its XAML. Its buttons report
 * the outcome through DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using TechChart.ViewModels;
using System.Windows.Controls;
using NPOI.SS.Formula.Atp;
using Microsoft.Win32;
using TechChart.Managers;

namespace TechChart.Views
{
    /// <summary>
    /// IndicatorSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorSettingView : Window
    {
        
        public IndicatorSettingView(string title, IndicatorSettingManager paramSettingManager, IndicatorSettingManager styleSettingManager)
        {
            // This must run first, because it creates the DataContext view model that the next two
            // statements configure.
            InitializeComponent();
            (DataContext as IndicatorSettingViewModel).Title = title;
            (DataContext as IndicatorSettingViewModel)?.SetSettingManager(paramSettingManager, styleSettingManager);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, so it is called only while the
                // button is pressed.
                this.DragMove();
            }
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult also closes it, so no
            // explicit Close is needed.
            this.DialogResult = true;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
        }

        private void popupColorPicker_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the event handled stops the routed MouseDown from bubbling further up the
            // element tree.
            e.Handled = true;
        }
    }
}
