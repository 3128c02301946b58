// Stand-in for CefSharp.Wpf's ChromiumWebBrowser: keeps Address, raises AddressChanged when it changes, and hands
// its key events to the KeyboardHandler. It loads and draws no page, so a reload or the developer tools do nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            "Address", typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null, OnAddressChanged));

        private readonly Browser _browser;

        public ChromiumWebBrowser()
        {
            _browser = new Browser();
            Focusable = true;
        }

        /// <summary>Raised when Address changes.</summary>
        public event DependencyPropertyChangedEventHandler AddressChanged;

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public IKeyboardHandler KeyboardHandler { get; set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Only marks the control disposed and drops the handler; no browser is released in this
        /// stub.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            KeyboardHandler = null;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // The native key code is always 0 in this stub, unlike CefSharp, which passes the
            // key's native code; OnPreKeyEvent is raised only for key down here.
            bool isShortcut = false;
            if (KeyboardHandler != null && KeyboardHandler.OnPreKeyEvent(this, _browser, KeyType.RawKeyDown,
                    KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key), 0, Modifiers(), e.Key == Key.System, ref isShortcut))
                e.Handled = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (KeyboardHandler != null && KeyboardHandler.OnKeyEvent(this, _browser, KeyType.KeyUp,
                    KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key), 0, Modifiers(), e.Key == Key.System))
                e.Handled = true;
        }

        private static CefEventFlags Modifiers()
        {
            var flags = CefEventFlags.None;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) flags |= CefEventFlags.ShiftDown;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) flags |= CefEventFlags.ControlDown;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) flags |= CefEventFlags.AltDown;
            return flags;
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChromiumWebBrowser)d).AddressChanged?.Invoke(d, e);
        }

        /// <summary>The browser behind the control; with no page there is nothing to reload or inspect.</summary>
        private sealed class Browser : IBrowser
        {
            /// <summary>
            /// Does nothing in this stub, unlike CefSharp, which reloads the current page.
            /// </summary>
            public void Reload(bool ignoreCache = false)
            {
            }

            public void ShowDevTools()
            {
            }
        }
    }
}
