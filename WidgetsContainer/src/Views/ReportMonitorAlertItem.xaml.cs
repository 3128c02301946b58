/*
 * Shows one alert entry that can remove itself from its parent StackPanel after a delay. A
 * one-shot thread-pool timer drives the delay, and its callback hands the removal to the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using WidgetsContainer.ViewModels;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// ReportMonitorAlertItem.xaml 的互動邏輯
    /// </summary>
    public partial class ReportMonitorAlertItem : UserControl
    {
        /// <summary>
        /// Holds the pending one-shot hide timer, or null when none is pending.
        /// </summary>
        Timer hideTimer = null;
        public ReportMonitorAlertItem()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void StartHideTimer(int time)
        {
            // Restarting cancels the earlier countdown, so only the latest delay takes effect.
            if (hideTimer != null)
            {
                hideTimer.Dispose();
                hideTimer = null;
            }

            // Fires once after time milliseconds; Timeout.Infinite as the period turns off
            // repeats.
            hideTimer = new Timer(HideSelf, null, time, Timeout.Infinite);
        }

        public void HideSelf(object state)
        {
            if (hideTimer != null)
            {
                hideTimer.Dispose();
                hideTimer = null;
            }

            // The timer callback runs on a thread-pool thread, so the removal is queued to the
            // control's dispatcher. Nothing is removed unless the parent is a StackPanel.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    StackPanel panel = this.Parent as StackPanel;
                    if (panel != null)
                    {
                        try
                        {
                            panel.Children.Remove(this);
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }

                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }
    }
}
