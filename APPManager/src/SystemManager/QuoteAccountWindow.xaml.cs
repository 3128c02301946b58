/*
 * A reusable tool window that shows the shared page MainContent.page4 inside its border and is
 * hidden rather than destroyed when closed, so the same instance can be shown again. The
 * constructor sets the icon and dark style, attaches the closing and visibility handlers, and
 * hooks the template's close button and title bar. The add button is visible only while
 * Common.MC_Backtesting_Edition is not "0", and clicking it opens the trade account dialog with
 * this window passed in.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static I4Framework.Define;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccountWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccountWindow : Window
    {
        public QuoteAccountWindow()
        {
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            // The main window's icon is copied only once that window has loaded; otherwise the
            // default icon stays.
            if (Prop.MainWindow.IsLoaded)
            {
                Icon = Prop.MainWindow.Icon;
            }
            border.Child = MainContent.page4;

            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Called directly after the style may have changed, so the close button and title bar
            // from the active template get their handlers.
            this.OnApplyTemplate();
            this.Closing += new CancelEventHandler(this.QuoteAccountWindow_Closing);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.QuoteAccountWindow_IsVisibleChanged);

            btn_add.Content = (Func.GetResource("SM.k121.1", "绑定报价连线")).ToString();
        }

        /// <summary>
        /// The edition check runs on every show and hide, so the add button follows the current
        /// value rather than only the value at load.
        /// </summary>
        private void QuoteAccountWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Common.MC_Backtesting_Edition != "0")
            {
                btn_add.Visibility = Visibility.Visible;
            }
            else
            {
                btn_add.Visibility = Visibility.Collapsed;
            }
        }

        private void QuoteAccountWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            border.Child = MainContent.page4;
            // Cancelling the close keeps the instance alive for reuse, and page4 is put back so
            // the next show displays it.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            // Template parts that are missing are skipped by the null checks, so a style without
            // them just lacks dragging or the custom close.
            Button button = this.GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            }
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            border.Child = MainContent.page4;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the exception is
                // logged instead of escaping the handler.
                this.DragMove();
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the close button logic; the null arguments are harmless because
                // that handler does not read them.
                btn_close_Click(null, null);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Common.MC_Backtesting_Edition != "0")
            {
                btn_add.Visibility = Visibility.Visible;
            }
            else
            {
                btn_add.Visibility = Visibility.Collapsed;
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.OpenTradeAccount(1, this);
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the close button, OK hides without resetting the border's child.
            this.Hide();
        }
    }
}
