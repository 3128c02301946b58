using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PopupKeyboard
{
    public delegate void KeyClickEventHandler(object sender, string key);

    /// <summary>
    /// An on-screen keyboard that pops up under a password box, so a password can be entered
    /// with the mouse. It does not edit the box itself: every key raises OnKeyClick with the
    /// character, or with "back", "clear" or "return", and the owner applies it.
    /// </summary>
    public class Keyboard
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";
        private static readonly Random random = new Random();

        private readonly Popup popup;
        private readonly KeyboardView view = new KeyboardView();
        private readonly bool darkMode;

        public event KeyClickEventHandler OnKeyClick;

        public Keyboard(PasswordBox passwordBox, bool darkMode)
        {
            this.darkMode = darkMode;
            popup = new Popup
            {
                PlacementTarget = passwordBox,
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                Child = view
            };
            view.btn_back.Click += Key_Click;
            view.btn_clear.Click += Key_Click;
            view.btn_return.Click += Key_Click;
            // A keyboard left open would outlive the window of its password box.
            passwordBox.Unloaded += (s, e) => CloseKeyboard();
            Reload();
        }

        public bool isOpen
        {
            get { return popup.IsOpen; }
        }

        public void OpenKeyboard()
        {
            popup.IsOpen = true;
        }

        public void CloseKeyboard()
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// Lays the keys out again, with the digits in a new random order each time, and applies
        /// the colour scheme.
        /// </summary>
        public void Reload()
        {
            Brush background = darkMode ? new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x30)) : Brushes.WhiteSmoke;
            Brush foreground = darkMode ? Brushes.White : Brushes.Black;
            view.border_keyboard.Background = background;
            view.border_keyboard.BorderBrush = Brushes.Gray;
            FillKeys(view.panel_digits, "0123456789".OrderBy(c => random.Next()), foreground);
            FillKeys(view.panel_letters, Letters, foreground);
            foreach (Button button in new[] { view.btn_back, view.btn_clear, view.btn_return })
            {
                button.Foreground = foreground;
            }
        }

        private void FillKeys(UniformGrid panel, System.Collections.Generic.IEnumerable<char> keys, Brush foreground)
        {
            panel.Children.Clear();
            foreach (char key in keys)
            {
                Button button = new Button
                {
                    Content = key.ToString(),
                    Tag = key.ToString(),
                    Focusable = false,
                    Margin = new Thickness(1),
                    MinWidth = 24,
                    Foreground = foreground
                };
                button.Click += Key_Click;
                panel.Children.Add(button);
            }
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            OnKeyClick?.Invoke(this, (string)((Button)sender).Tag);
        }
    }
}
