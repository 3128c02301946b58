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

namespace I4Framework
{
    /// <summary>Looks up the apps' widgets in the shell window.</summary>
    public static class WindowExtensions
    {
        /// <summary>The app's main control in the shell window when its name or its type's name starts with the given
        /// name (the workspace asks for "WidgetsContainer"), else the window's element of that name; null if none.</summary>
        public static object GetWidget(this System.Windows.Window window, string name)
        {
            System.Windows.Controls.Page page = Prop.MainPage as System.Windows.Controls.Page;
            System.Windows.FrameworkElement main = page != null ? page.Content as System.Windows.FrameworkElement : null;
            if (main != null && (main.Name == name || main.GetType().Name.StartsWith(name)))
                return main;
            return window.FindName(name);
        }
    }
}
