/*
 * A message window that works in one of two modes. In the default mode the OK and No buttons set
 * DialogResult, which answers and closes a ShowDialog call. With autoClose true the buttons are
 * hidden and a close image is shown. A click on that image or anywhere on the window, or a
 * one-shot timer started 3000 ms after Loaded, then runs FadeOutWindow, which disposes the timer
 * and fades opacity to zero before closing.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace OptionTrader
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// One-shot timer created by StartCloseTimer; FadeOutWindow disposes and clears it so a
        /// pending tick is cancelled once the window starts closing.
        /// </summary>
        Timer closeTimer;
        bool auto_close = false;

        public DialogWindow(bool autoClose = false)
        {
            InitializeComponent();
            this.auto_close = autoClose;

            this.btn_no.Click += btn_no_Click;
            this.btn_ok.Click += btn_ok_Click;
            image_close.MouseLeftButtonUp += image_close_MouseLeftButtonUp;

            this.Loaded += DialogWindow_Loaded;
            if (this.auto_close == true)
            {
                this.MouseLeftButtonDown += DialogWindow_MouseLeftButtonDown;
                btn_ok.Visibility = Visibility.Hidden;
                btn_no.Visibility = Visibility.Hidden;
                image_close.Visibility = Visibility.Visible;
            }
        }

        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FadeOutWindow();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DialogWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FadeOutWindow();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void StartCloseTimer(int time)
        {
            // Due time is in milliseconds, and a period of 0 makes the callback fire once rather
            // than repeatedly.
            closeTimer = new Timer(CloseSelf, null, time, 0);
        }

        public void CloseSelf(object state)
        {
            try
            {
                // The timer callback runs on a thread-pool thread, so the fade is queued onto the
                // window's dispatcher instead of touching the window from that thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        FadeOutWindow();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void FadeOutWindow()
        {
            try
            {
                if (closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }

                // Fades Opacity from 1 to 0 over 0.1 s; FillBehavior.Stop makes the opacity revert
                // when the animation ends, which is not seen because Completed closes the window.
                var animation = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    FillBehavior = FillBehavior.Stop,
                    BeginTime = TimeSpan.FromSeconds(0),
                    Duration = new Duration(TimeSpan.FromSeconds(0.1))
                };

                var storyboard = new Storyboard();
                Storyboard.SetTarget(animation, this);
                Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
                storyboard.Children.Add(animation);
                storyboard.Completed += (s, a) =>
                {
                    this.Close();
                };
                storyboard.Begin();
            }
            catch (Exception ex)
            {
                // If building or starting the animation throws, the window is closed at once so it
                // does not stay open.
                this.Close();
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.auto_close == true)
            {
                StartCloseTimer(3000);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller; the No button returns false the same way.
            this.DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
