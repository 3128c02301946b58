/*
 * Hosts a settings window that switches between a detail page and a classification page and saves
 * monitor settings whenever the window is hidden. The constructor attaches the window to the main
 * window and shows the detail page first. The caller then sets viewModel and calls ParamsInit,
 * which hands that view model to both pages and broadcasts change messages. Closing through the
 * template's close part only hides the window, and the resulting visibility change sends the three
 * save messages.
 */
using PositionTracker.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PositionTracker
{
    /// <summary>
    /// MonitorGreeksSetting.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorGreeksSetting : Window
    {
        /// <summary>
        /// Null until the caller assigns it, and ParamsInit passes it to both pages, so it must be
        /// set before that call.
        /// </summary>
        public PositionTrackerViewModel viewModel;
        public MonitorGreeksSetting()
        {
            InitializeComponent();

            // Owning the main window keeps this window above it and lets it minimize and close
            // together with it.
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.Title = I4Framework.Func.GetResource("SettingWindow.k02", "Monitor Setting Window").ToString();
            this.IsVisibleChanged += MonitorGreeksSetting_IsVisibleChanged;
            DetailUC.Visibility = Visibility.Visible;
            ClassificationUC.Visibility = Visibility.Collapsed;
            // Matches the initial visible page, the same state Btn_Click sets when btndetail is
            // clicked.
            btndetail.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
        }

        public void ParamsInit()
        {
            // The pages receive the view model before the change messages are sent; reversing
            // these steps would broadcast while the pages still hold their previous view model.
            ClassificationUC.viewModel = viewModel;
            DetailUC.viewModel = viewModel;
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LowFrequency, null, "PositionTracker_ChangeClassifiMonitor");
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LowFrequency, null, "PositionTracker_ChangeDetailMonitor");
        }

        private void MonitorGreeksSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to hidden saves, and becoming visible does nothing, so hiding
            // through btn_close_Click is what triggers the three save messages.
            if (!(bool)e.NewValue)
            {
                I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.LowFrequency, null, "PositionTracker_SaveRTMonitorSetting");
                I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.LowFrequency, null, "PositionTracker_SaveCMonitorSetting");
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LowFrequency, null, "PositionTracker_SaveDetailMonitorSetting");
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // Dispatches on the XAML name: the clicked entry gets the selected style, the
                // others get the plain one, and the matching page is shown while the other is
                // collapsed. A name with no case leaves styles and pages unchanged.
                switch ((sender as Button).Name)
                {
                    case "btndetail":
                        btndetail.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                        btnclassification.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
                        btntotal.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
                        DetailUC.Visibility = Visibility.Visible;
                        ClassificationUC.Visibility = Visibility.Collapsed;
                        break;
                    case "btnclassification":
                        btndetail.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
                        btnclassification.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                        btntotal.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
                        DetailUC.Visibility = Visibility.Collapsed;
                        ClassificationUC.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            // A custom template may lack these parts, so each handler is attached only when its
            // part is found.
            Button closeBtn = this.GetTemplateChild("PART_Close") as Button;
            if (closeBtn != null)
            {
                closeBtn.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border TitleBdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (TitleBdr != null)
            {
                TitleBdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void Img_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which holds here because it runs from a
            // MouseLeftButtonDown handler.
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hide instead of Close keeps the instance usable for the next showing and raises
            // IsVisibleChanged, which starts the saves.
            this.Hide();
        }
    }
}
