using System.Windows;

namespace I4Framework
{
    /// <summary>Window helpers of the shell.</summary>
    public static class SystemWindows
    {
        /// <summary>Brings the window to the front of the desktop: shown, restored when minimized, and activated, also
        /// when another program has the focus (a brief Topmost makes Windows raise it).</summary>
        public static void GlobalActivate(Window window)
        {
            if (!window.IsVisible)
                window.Show();
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            bool topmost = window.Topmost;
            window.Topmost = true;
            window.Topmost = topmost;
            window.Focus();
        }
    }
}
