/*
 * Shows a modal window in the app's style and returns the pressed button as a MessageBoxResult.
 * Show fills in the title, the text and a system icon, adds one button per answer with its Enter
 * and Escape roles, picks an owner, then blocks in ShowDialog. Each button stores its answer in
 * result and closes the window, so closing the window any other way returns the answer preset in
 * Show.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CommonControl
{
    /// <summary>
    /// The program's own message box: a modal window in the app's style that answers like
    /// System.Windows.MessageBox.
    /// </summary>
    public partial class MyMessageBox : Window
    {
        /// <summary>
        /// Show presets this to the answer of the button marked IsCancel, so closing the window
        /// without a click returns that answer, for example No for YesNo.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.None;

        public MyMessageBox()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            MyMessageBox box = new MyMessageBox();
            box.Title = caption;
            box.text_message.Text = messageBoxText;
            box.image_icon.Source = IconSource(icon);
            // IconSource returns null for MessageBoxImage.None and any unlisted value, and the
            // empty icon slot is then collapsed.
            box.image_icon.Visibility = box.image_icon.Source == null ? Visibility.Collapsed : Visibility.Visible;
            switch (button)
            {
                case MessageBoxButton.OK:
                    box.AddButton("OK", MessageBoxResult.OK, true, true);
                    box.result = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    box.AddButton("OK", MessageBoxResult.OK, true, false);
                    box.AddButton("Cancel", MessageBoxResult.Cancel, false, true);
                    box.result = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    box.AddButton("Yes", MessageBoxResult.Yes, true, false);
                    box.AddButton("No", MessageBoxResult.No, false, true);
                    box.result = MessageBoxResult.No;
                    break;
                // YesNoCancel and any other button value get three buttons, with Escape mapped to
                // Cancel.
                default:
                    box.AddButton("Yes", MessageBoxResult.Yes, true, false);
                    box.AddButton("No", MessageBoxResult.No, false, false);
                    box.AddButton("Cancel", MessageBoxResult.Cancel, false, true);
                    box.result = MessageBoxResult.Cancel;
                    break;
            }
            // The main window becomes the owner only when it is visible and is not this box;
            // otherwise the dialog is centred on the screen.
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner != box && owner.IsVisible)
            {
                box.Owner = owner;
            }
            else
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            box.ShowDialog();
            return box.result;
        }

        private void AddButton(string text, MessageBoxResult answer, bool isDefault, bool isCancel)
        {
            // IsDefault lets Enter press this button, and IsCancel lets Escape press it.
            Button button = new Button { Content = text, MinWidth = 72, Margin = new Thickness(8, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
            button.Click += (s, e) =>
            {
                result = answer;
                Close();
            };
            panel_buttons.Children.Add(button);
        }

        private static BitmapSource IconSource(MessageBoxImage icon)
        {
            Icon systemIcon;
            switch (icon)
            {
                case MessageBoxImage.Error: systemIcon = SystemIcons.Error; break;
                case MessageBoxImage.Question: systemIcon = SystemIcons.Question; break;
                case MessageBoxImage.Warning: systemIcon = SystemIcons.Warning; break;
                case MessageBoxImage.Information: systemIcon = SystemIcons.Information; break;
                default: return null;
            }
            // Turns the GDI icon handle into a WPF bitmap; Int32Rect.Empty keeps the whole icon.
            return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
