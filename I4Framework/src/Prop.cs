using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace I4Framework
{
    /// <summary>
    /// Properties of the running app, set by the shell at start; until then each path follows the install layout
    /// &lt;root&gt;\AppFiles\&lt;AppID&gt;\&lt;APPDIR&gt;\&lt;exe&gt; from the exe's folder and the command line
    /// "&lt;name&gt; appId,svr,culture,...".
    /// </summary>
    public static class Prop
    {
        private static string appRootPath, appGlobalRootPath, appManagerPath, appUsersRootPath, appUsersPath,
            appCulturePath, appDictionariesAPath, appDictionariesRPath, commonComPath, appConfituresPath, appID, appCulture, appServiceKey;
        private static string[] commandLineArguments;
        // Typed object so that reading a path never loads PresentationFramework.
        private static object mainWindow, mainPage;

        private static string BasePath
        {
            get { return WithSeparator(AppDomain.CurrentDomain.BaseDirectory); }
        }

        private static string WithSeparator(string path)
        {
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>The fields of the app's argument "appId,svr,culture,...". The app manager's relaunch "run id1,id2,..."
        /// (ReStartAppManager) lists the apps of its layout, no app's argument: that shell hosts the app manager.</summary>
        private static string[] AppArguments
        {
            get { return CommandLineArguments.Length > 1 && CommandLineArguments[0] != "run" ? CommandLineArguments[1].Split(',') : new string[0]; }
        }

        public static string[] CommandLineArguments
        {
            get { return commandLineArguments ?? (commandLineArguments = Environment.GetCommandLineArgs().Skip(1).ToArray()); }
            set { commandLineArguments = value; }
        }

        /// <summary>The install root: the folder that holds AppFiles, else the exe's folder.</summary>
        public static string AppRootPath
        {
            get
            {
                if (appRootPath == null)
                {
                    DirectoryInfo dir = new DirectoryInfo(BasePath);
                    DirectoryInfo appFiles = dir.Parent?.Parent;
                    appRootPath = appFiles != null && appFiles.Name.Equals("AppFiles", StringComparison.OrdinalIgnoreCase)
                        ? WithSeparator(appFiles.Parent.FullName) : BasePath;
                }
                return appRootPath;
            }
            set { appRootPath = value == null ? null : WithSeparator(value); }
        }

        public static string AppGlobalRootPath
        {
            get { return appGlobalRootPath ?? AppRootPath; }
            set { appGlobalRootPath = value; }
        }

        public static string AppManagerPath
        {
            get { return appManagerPath ?? AppRootPath; }
            set { appManagerPath = value; }
        }

        /// <summary>The app id: the first field of the app's argument, else the name of its folder under AppFiles.</summary>
        public static string AppID
        {
            get
            {
                if (appID != null)
                    return appID;
                if (AppArguments.Length > 0 && AppArguments[0] != "")
                    return AppArguments[0];
                DirectoryInfo app = new DirectoryInfo(BasePath).Parent;
                return app != null && app.Parent != null && app.Parent.Name.Equals("AppFiles", StringComparison.OrdinalIgnoreCase) ? app.Name : "";
            }
            set { appID = value; }
        }

        /// <summary>The app's service key: the second field of the app's argument, which the app manager fills with the key
        /// its ServiceKey check read from the app's AppInfo.xml; "" when the app was not started with one.</summary>
        public static string AppServiceKey
        {
            get { return appServiceKey ?? (AppArguments.Length > 1 ? AppArguments[1] : ""); }
            set { appServiceKey = value; }
        }

        /// <summary>The app's culture id, en-US, zh-CHT or zh-CHS: the third field of the app's argument, else the language
        /// chosen in the settings (AppCulture in the global permanent data), else the UI culture mapped onto those ids
        /// (Traditional Chinese: zh-TW, zh-HK, zh-MO, zh-Hant; any other Chinese: zh-CHS).</summary>
        public static string AppCulture
        {
            get
            {
                if (appCulture != null)
                    return appCulture;
                if (AppArguments.Length > 2 && AppArguments[2] != "")
                    return AppArguments[2];
                string chosen = Func.GetAppGlobalPermanentData("AppCulture", "");
                if (chosen != "")
                    return chosen;
                string name = CultureInfo.CurrentUICulture.Name;
                return !name.StartsWith("zh") ? "en-US" : new[] { "zh-TW", "zh-HK", "zh-MO", "zh-Hant", "zh-CHT" }.Any(name.StartsWith) ? "zh-CHT" : "zh-CHS";
            }
            set { appCulture = value; }
        }

        /// <summary>The app's user folder Users\&lt;AppID&gt;\; the other apps' folders are its siblings.</summary>
        public static string AppUsersRootPath
        {
            get { return appUsersRootPath ?? AppRootPath + "Users" + Path.DirectorySeparatorChar + AppID + Path.DirectorySeparatorChar; }
            set { appUsersRootPath = value; }
        }

        public static string AppUsersPath
        {
            get { return appUsersPath ?? AppUsersRootPath; }
            set { appUsersPath = value; }
        }

        /// <summary>&lt;culture&gt;\ in the app's folder: sounds and culture files.</summary>
        public static string AppCulturePath
        {
            get { return appCulturePath ?? BasePath + AppCulture + Path.DirectorySeparatorChar; }
            set { appCulturePath = value; }
        }

        /// <summary>&lt;culture&gt;\Dictionaries\ as an absolute path: string and style dictionaries, Images\.</summary>
        public static string AppDictionariesAPath
        {
            get { return appDictionariesAPath ?? AppCulturePath + "Dictionaries" + Path.DirectorySeparatorChar; }
            set { appDictionariesAPath = value; }
        }

        /// <summary>The same folder relative to the app's folder, for pack://siteoforigin: and relative URIs.</summary>
        public static string AppDictionariesRPath
        {
            get { return appDictionariesRPath ?? AppCulture + "/Dictionaries/"; }
            set { appDictionariesRPath = value; }
        }

        /// <summary>The common components folder shared by the apps.</summary>
        public static string CommonComPath
        {
            get { return commonComPath ?? AppGlobalRootPath + "CommonComponents" + Path.DirectorySeparatorChar; }
            set { commonComPath = value; }
        }

        public static string AppConfituresPath
        {
            get { return appConfituresPath ?? AppUsersPath; }
            set { appConfituresPath = value; }
        }

        public static string FinalExeName { get; set; }

        public static string MainWindowTitle { get; set; }

        public static bool IsShowMainWindow { get; set; }

        public static bool IsDoubleClickToMaximize { get; set; }

        public static double WindowNormalWidth { get; set; }

        public static double WindowNormalHeight { get; set; }

        /// <summary>The shell's main window.</summary>
        public static System.Windows.Window MainWindow
        {
            get { return mainWindow as System.Windows.Window; }
            set { mainWindow = value; }
        }

        /// <summary>The app's main page inside the shell window.</summary>
        public static System.Windows.FrameworkElement MainPage
        {
            get { return mainPage as System.Windows.FrameworkElement; }
            set { mainPage = value; }
        }
    }
}
