/*
 * Modal settings dialog with its own window chrome: the template's close button closes it and its
 * title bar drags the window. The confirm and cancel handlers set DialogResult, so ShowDialog
 * returns true or false. Dispose detaches the template handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VolatilityTrend2.Views
{
    public partial class ChartSettingView : Window, IDisposable
    {
        private Button objBtnClose;
        private Border objBorder;

        public ChartSettingView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The template parts are optional; a missing close button or title bar just leaves that
        /// behaviour off.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.objBtnClose = (this.GetTemplateChild("PART_Close") as Button);
            this.objBorder = (this.GetTemplateChild("PART_TITLEBAR") as Border);
            if (this.objBtnClose != null)
            {
                this.objBtnClose.Click += this.objBtnClose_Click;
            }
            if (this.objBorder != null)
            {
                this.objBorder.MouseLeftButtonDown += this.objBorder_MouseLeftButtonDown;
            }
        }
        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        private void OnDetermine(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is valid only when the window was opened with ShowDialog;
            // otherwise WPF throws.
            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public void Dispose()
        {
            if (this.objBtnClose != null)
            {
                this.objBtnClose.Click -= this.objBtnClose_Click;
            }
            if (this.objBorder != null)
            {
                this.objBorder.MouseLeftButtonDown -= this.objBorder_MouseLeftButtonDown;
            }
        }
    }
}
