/*
 * Modal dialog that shows the transfer order for approval before it is sent. It binds to the
 * PositionTransViewModel of the calling view. OK and Cancel set DialogResult, which closes the
 * dialog and returns the answer to ShowDialog. It also hooks the templated close button and title
 * bar, and switches to a dark style when the app theme is "Dark".
 */
using I4Framework;
using PositionTrans.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PositionTrans.Views
{
    /// <summary>
    /// ConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        /// <summary>
        /// Kept besides DataContext so Window_Loaded can read the time-in-force indices directly.
        /// </summary>
        PositionTransViewModel viewModel;
        public ConfirmWindow(PositionTransViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            viewModel = vm;
            // Called here as well as by WPF when the template is applied, so the template parts
            // are looked up as soon as the window is built.
            this.OnApplyTemplate();
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }
        }

        /// <summary>
        /// Finds the PART_Close button and PART_TITLEBAR border in the window style's template,
        /// then wires them to close and drag the window. Any exception is ignored, and the window
        /// is then left without those handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                var close = this.GetTemplateChild("PART_Close") as Button;
                if (close != null)
                {
                    close.Click += Close_Click;
                }

                var title = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (title != null)
                {
                    title.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                }
            }
            catch (Exception)
            {
                
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Closing this way leaves DialogResult unset, which the caller treats as a refusal.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog also closes it.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Maps indices 1 to 3 to ROD, IOC and FOK; for example, TimeInForceIndex 2 shows "IOC".
        /// Index 0 or any other value leaves the text block as it is.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                switch (viewModel.TimeInForceIndex)
                {
                    case 1:
                        text_TimeInForce.Text = "ROD";
                        break;
                    case 2:
                        text_TimeInForce.Text = "IOC";
                        break;
                    case 3:
                        text_TimeInForce.Text = "FOK";
                        break;
                    default:
                        break;
                }

                switch (viewModel.NewTimeInForceIndex)
                {
                    case 1:
                        text_NewTimeInForce.Text = "ROD";
                        break;
                    case 2:
                        text_NewTimeInForce.Text = "IOC";
                        break;
                    case 3:
                        text_NewTimeInForce.Text = "FOK";
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
