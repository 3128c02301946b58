using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using I4Framework.Shell;

namespace I4Framework
{
    /// <summary>
    /// The shell's start (I4Framework.exe). Every app of the program runs in its own shell process: the shell sets Prop
    /// from its folder and command line, loads its default and culture dictionaries, shows the splash screen, creates its
    /// main window and puts the app's main control into it, and tells the app of each start step through the app's
    /// static I4EventInitialize(I4EventArgs): OnInitializeComplete, MainWindowReady, MainWindowActived.
    /// </summary>
    public class App : Application
    {
        /// <summary>The app's main control by app id: assembly and type (a type with a static Start() makes the control
        /// after starting the app's own services). Any other id is the app manager.</summary>
        private static readonly Dictionary<string, string[]> hostedApps = new Dictionary<string, string[]>
        {
            { "Master2", new[] { "WidgetsContainer", "WidgetsContainer.WorkspaceStart" } },
            { "FutureMarginTransfer", new[] { "FutureMarginTransfer", "FutureMarginTransfer.UserControl1" } },
            { "OrderManager", new[] { "Order", "Order.MainPage" } },
            { "OptionTrader", new[] { "OptionTrader", "OptionTrader.MainPage" } },
        };

        private static readonly string[] appManager = { "APPManager", "APPManager.MainContent" };

        private MethodInfo initialize;
        private bool activated;

        [STAThread]
        public static void Main(string[] args)
        {
            Prop.CommandLineArguments = args;
            App app = new App { ShutdownMode = ShutdownMode.OnMainWindowClose };
            app.Run();
        }

        /// <summary>The assembly and type of the app this shell hosts, from its app id.</summary>
        public static string[] HostedApp(string appId)
        {
            string[] hosted;
            return appId != null && hostedApps.TryGetValue(appId, out hosted) ? hosted : appManager;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/I4Framework;component/src/Shell/BlackWindow.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/I4Framework;component/src/Shell/DefaultDictionary.xaml") });
            LoadDictionaries();
            Func.SplashScreen = new SplashScreen(typeof(App).Assembly, "src/shell/splash.png");
            Func.SplashScreen.Show(false);

            string[] hosted = HostedApp(Prop.AppID);
            Type type = Assembly.Load(hosted[0]).GetType(hosted[1], true);
            initialize = type.GetMethod("I4EventInitialize", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(I4EventArgs) }, null);
            Raise(Define.Status.OnInitializeComplete);

            ShellWindow window = new ShellWindow();
            MainWindow = window;
            Prop.MainWindow = window;
            MethodInfo start = type.GetMethod("Start", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            Page page = new Page { Content = start != null ? start.Invoke(null, null) : Activator.CreateInstance(type) };
            Prop.MainPage = page;
            if (hosted == appManager)
                ShellMessages.Listen(page.Content);
            window.main_frame.Navigate(page);
            window.Loaded += delegate
            {
                // The app manager closes the splash after its login; a hosted app is ready once its window is.
                if (hosted != appManager)
                    Func.CloseSplashScreen();
                Raise(Define.Status.MainWindowReady);
            };
            window.Activated += delegate
            {
                if (activated)
                    return;
                activated = true;
                Raise(Define.Status.MainWindowActived);
            };
            window.Show();
        }

        /// <summary>Merges every dictionary of the culture's Dictionaries folder (strings, brushes, styles).</summary>
        private static void LoadDictionaries()
        {
            if (!Directory.Exists(Prop.AppDictionariesAPath))
                return;
            foreach (string file in Directory.GetFiles(Prop.AppDictionariesAPath, "*.xaml").OrderBy(f => f))
                Func.LoadResourceDictionary(file);
        }

        private void Raise(Define.Status status)
        {
            if (initialize != null)
                initialize.Invoke(null, new object[] { new I4EventArgs(status, null) });
        }
    }
}
