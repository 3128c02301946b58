// The tray notification of the app manager: ShowSystemTrayMessage puts one SystemTrayMessageBox into the
// container that MainContent's notify popup (notifyWin) shows, and the box closes the popup after its timeout.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>The content of the notify popup: a stack of message boxes.</summary>
    public class SystemTrayMessageBoxContainer : UserControl
    {
        public StackPanel msg_stackPanel = new StackPanel();

        public SystemTrayMessageBoxContainer()
        {
            Content = msg_stackPanel;
        }
    }

    /// <summary>One notification: icon, title, text and time, with the app, broker and account it is about.</summary>
    public class SystemTrayMessageBox : UserControl
    {
        public string appid = "";
        public string ver = "";
        public string msgType = "";
        public string msgCode = "";
        public string brokerName = "";
        public string account = "";
        public Border border_bg = new Border { Padding = new Thickness(8) };
        public Image image = new Image { Width = 32, Height = 32, VerticalAlignment = VerticalAlignment.Top };
        public TextBlock txt_appname = new TextBlock { FontWeight = FontWeights.Bold };
        public TextBlock txt_info = new TextBlock { TextWrapping = TextWrapping.Wrap };
        public TextBlock txt_time = new TextBlock();
        private DispatcherTimer hideTimer;

        public SystemTrayMessageBox()
        {
            var text = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            text.Children.Add(txt_appname);
            text.Children.Add(txt_info);
            text.Children.Add(txt_time);
            var row = new DockPanel();
            row.Children.Add(image);
            row.Children.Add(text);
            border_bg.Child = row;
            Content = border_bg;
        }

        /// <summary>Removes this box and closes the notify popup once it is empty, timeout milliseconds from now (0: stays).</summary>
        public void StartHideTimer(int timeout)
        {
            if (timeout <= 0)
                return;
            hideTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout) };
            hideTimer.Tick += (s, e) =>
            {
                hideTimer.Stop();
                var panel = Parent as Panel;
                panel?.Children.Remove(this);
                if (panel == null || panel.Children.Count == 0)
                {
                    Popup popup = MainContent.notifyWin;
                    if (popup != null)
                        popup.IsOpen = false;
                }
            };
            hideTimer.Start();
        }
    }

    /// <summary>The announcement window: the notices received (newest first), each with its date, time, title, text and link.</summary>
    public class AnnouncementWindow : Window
    {
        private readonly StackPanel messages = new StackPanel();

        public AnnouncementWindow()
        {
            Width = 360;
            Height = 300;
            Content = new ScrollViewer { Content = messages, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddMessage(string date, string time, string title, string msg, string url)
        {
            var item = new StackPanel { Margin = new Thickness(6) };
            item.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            item.Children.Add(new TextBlock { Text = date + " " + time });
            item.Children.Add(new TextBlock { Text = msg, TextWrapping = TextWrapping.Wrap });
            if (!string.IsNullOrEmpty(url))
            {
                var link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(url));
                link.Click += (s, e) => System.Diagnostics.Process.Start(url);
                item.Children.Add(new TextBlock(link));
            }
            messages.Children.Insert(0, item);
        }

        public void ClearMessage()
        {
            messages.Children.Clear();
        }
    }
}
