using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace I4Framework
{
    public static partial class Func
    {
        /// <summary>The splash screen the shell shows at start; CloseSplashScreen closes it.</summary>
        public static SplashScreen SplashScreen { get; set; }

        /// <summary>Whether the app manager, which holds the trading core's login for every app, is running.</summary>
        public static bool ServerIsConnect()
        {
            return ShellMessages.ServerIsConnect();
        }

        /// <summary>A framework command line of the sender's app (such as an RT_OC query of its account data). The shell has no
        /// connection of its own to the trading core that would carry it, so it is written to the system log.</summary>
        public static void ExecuteCommandLine(object sender, string commandLine)
        {
            SystemLogger(Define.LogStatus.INFO, sender, "[ExecuteCommandLine] " + commandLine);
        }

        public static void CloseSplashScreen()
        {
            SplashScreen splash = SplashScreen;
            SplashScreen = null;
            if (splash != null)
                splash.Close(TimeSpan.Zero);
        }

        /// <summary>Shows the shell's main window, restored or minimized, and activates it.</summary>
        public static void ShowMainWindow(bool minimized)
        {
            Window window = Prop.MainWindow;
            if (window == null)
                return;
            window.Show();
            window.WindowState = minimized ? WindowState.Minimized : WindowState.Normal;
            window.Activate();
            Prop.IsShowMainWindow = true;
        }

        /// <summary>Lets the UI dispatcher run the work queued above background priority (redraws, bindings) and
        /// returns when it has; from a worker thread it waits for the UI thread.</summary>
        public static void UpdateUI()
        {
            Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>Loads the plug-in assembly and creates an instance of the named class; null when either is missing.</summary>
        public static object LoadAssemblyClass(string dllPath, string className)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllPath);
                Type type = assembly.GetType(className) ?? Array.Find(assembly.GetTypes(), t => t.Name == className);
                return type == null ? null : Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, null, "LoadAssemblyClass " + dllPath + " " + className + ": " + ex);
                return null;
            }
        }

        /// <summary>Records the app's installed file under its UID in the user's registry.</summary>
        public static void WriteRegistry(string appUid, string fileName)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\I4Framework\Apps"))
                key.SetValue(appUid, fileName);
        }
    }
}
