// Stand-in for CefSharp (the embedded Chromium browser): the browser and keyboard-handler interfaces the views use.
// No page is loaded or rendered.
using System;

namespace CefSharp
{
    /// <summary>Kind of a key event handed to an IKeyboardHandler.</summary>
    public enum KeyType
    {
        RawKeyDown,
        KeyUp
    }

    /// <summary>Modifier keys held during a key event.</summary>
    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3
    }

    /// <summary>The browser behind a control.</summary>
    public interface IBrowser
    {
        void Reload(bool ignoreCache = false);

        void ShowDevTools();
    }

    /// <summary>A browser control.</summary>
    public interface IWebBrowser : IDisposable
    {
        string Address { get; set; }

        IKeyboardHandler KeyboardHandler { get; set; }
    }

    /// <summary>Sees the key events of a browser control before and after the page.</summary>
    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
            CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);

        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
            CefEventFlags modifiers, bool isSystemKey);
    }
}
