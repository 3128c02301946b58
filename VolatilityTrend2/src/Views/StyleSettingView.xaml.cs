/*
 * Code-behind for a settings dialog whose view model comes from the XAML DataContext. The view
 * model's CloseWindow event sets the dialog result and closes the window. Template parts supply a
 * close button and a title bar that drags the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// StyleSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class StyleSettingView : Window
    {
        private readonly StyleSettingViewModel m_objViewModel;

        public StyleSettingView()
        {
            InitializeComponent();
            // DataContext must already hold a StyleSettingViewModel once InitializeComponent
            // returns, because the next line subscribes through this cast result.
            this.m_objViewModel = DataContext as StyleSettingViewModel;
            this.m_objViewModel.CloseWindow += OnCloseWindow;
        }

        public override void OnApplyTemplate()
        {
            // Parts are looked up by name, and any part the template lacks is skipped.
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;

            if (btnClose != null)
            {
                btnClose.Click += objBtnClose_Click;
            }

            if (border != null)
            {
                border.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// titlebar滑鼠事件
        /// </summary>
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnCloseWindow(bool bIsDetermine)
        {
            // Unsubscribing first means the view model no longer references this window after it
            // closes.
            this.m_objViewModel.CloseWindow -= OnCloseWindow;
            this.DialogResult = bIsDetermine;
            this.Close();
        }
    }
}
