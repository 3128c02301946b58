using System;
using System.Windows.Forms;
using CefSharp;

namespace WebView2WidgetWrapper.Utils
{
    /// <summary>
    /// Browser keys of the web widgets: on key-up, F5 reloads the page (Ctrl+F5 without the cache) and
    /// F12 opens the developer tools. Every key is still handed on to the browser.
    /// </summary>
    public class CEFKeyBoardHandler : IKeyboardHandler
    {
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            if (type == KeyType.KeyUp && Enum.IsDefined(typeof(Keys), windowsKeyCode))
            {
                switch ((Keys)windowsKeyCode)
                {
                    case Keys.F5:
                        browser.Reload(modifiers == CefEventFlags.ControlDown);
                        break;
                    case Keys.F12:
                        browser.ShowDevTools();
                        break;
                }
            }
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            return false;
        }
    }
}
