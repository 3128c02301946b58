using System;
using System.Runtime.InteropServices;

namespace I4Framework
{
    /// <summary>The user32 window calls the apps make on window handles.</summary>
    public static class Win32
    {
        /// <summary>ShowWindow commands (SW_*).</summary>
        public enum ShowWindowStyles
        {
            SW_SHOW = 5
        }

        public enum WindowShowStyle
        {
            ShowNormal = 1,
            Show = 5
        }

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
