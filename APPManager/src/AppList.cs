// The app catalogue pages of the app manager (AppList, AppList2, AppList3, AppManagement) and their item controls,
// with the panels and parts that MainContent fills and reads. The layout is the plainest: a scrolling panel of items.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>Category list page: category headers and app items in two columns (stackPanel1, stackPanel2).</summary>
    public class AppList : UserControl
    {
        public static AppList self = null;
        public StackPanel stackPanel1 = new StackPanel();
        public StackPanel stackPanel2 = new StackPanel();

        public AppList()
        {
            self = this;
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(stackPanel2, 1);
            grid.Children.Add(stackPanel1);
            grid.Children.Add(stackPanel2);
            Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }

    /// <summary>Installed-apps page of the new app manager (NewAppManager "1"): big icons.</summary>
    public class AppList2 : UserControl
    {
        public static AppList2 self = null;
        public WrapPanel wrapPanel = new WrapPanel();

        public AppList2()
        {
            self = this;
            Content = new ScrollViewer { Content = wrapPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddAppListItem(AppListItemBig item)
        {
            if (!wrapPanel.Children.Contains(item))
                wrapPanel.Children.Add(item);
        }

        public void RemoveAppListItem(string appId)
        {
            foreach (var item in wrapPanel.Children.OfType<AppListItemBig>().Where(i => i.appId == appId).ToList())
                wrapPanel.Children.Remove(item);
        }
    }

    /// <summary>App store page of NewAppManager "2" and postfix "4": big icons with category and audience.</summary>
    public class AppList3 : UserControl
    {
        public static AppList3 self = null;
        public WrapPanel wrapPanel = new WrapPanel();

        public AppList3()
        {
            self = this;
            Content = new ScrollViewer { Content = wrapPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddAppListItem(AppListItemBig2 item)
        {
            if (!wrapPanel.Children.Contains(item))
                wrapPanel.Children.Add(item);
        }

        public void RemoveAppListItem(string appId)
        {
            foreach (var item in wrapPanel.Children.OfType<AppListItemBig2>().Where(i => i.appId == appId).ToList())
                wrapPanel.Children.Remove(item);
        }
    }

    /// <summary>Installed-apps management page: one row per installed app (update, delete).</summary>
    public class AppManagement : UserControl
    {
        public static AppManagement self = null;
        public StackPanel stackPanel = new StackPanel();

        public AppManagement()
        {
            self = this;
            Content = new ScrollViewer { Content = stackPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddItem(AppListItemSmall item)
        {
            if (!stackPanel.Children.Contains(item))
                stackPanel.Children.Add(item);
        }

        public void RemoveItem(AppListItemSmall item)
        {
            stackPanel.Children.Remove(item);
        }
    }

    /// <summary>
    /// The system page of the new app manager: buttons for trade accounts, quote service and settings, and the
    /// chosen one (MainContent.page3, page4, page5) in Context. ShowPage(1|2|3) selects one (the tray menu's
    /// "Account management", "Quote service" and "Settings").
    /// </summary>
    public class SystemSettingPage : UserControl
    {
        public static SystemSettingPage self = null;
        public Button btn_trade = new Button();
        public Button btn_quote = new Button();
        public Button btn_setting = new Button();
        public ContentControl Context = new ContentControl();

        public SystemSettingPage()
        {
            self = this;
            btn_trade.Content = I4Framework.Func.GetResource("APPM.k806", "Account management");
            btn_quote.Content = I4Framework.Func.GetResource("APPM.k805", "Quote service");
            btn_setting.Content = I4Framework.Func.GetResource("APPM.k803", "Settings");
            btn_trade.Click += (s, e) => ShowPage(1);
            btn_quote.Click += (s, e) => ShowPage(2);
            btn_setting.Click += (s, e) => ShowPage(3);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(btn_trade);
            buttons.Children.Add(btn_quote);
            buttons.Children.Add(btn_setting);
            var dock = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            dock.Children.Add(buttons);
            dock.Children.Add(Context);
            Content = dock;
        }

        public void ShowPage(int page)
        {
            Style selected = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
            Style normal = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_trade.Style = page == 1 ? selected : normal;
            btn_quote.Style = page == 2 ? selected : normal;
            btn_setting.Style = page == 3 ? selected : normal;
            Context.Content = page == 1 ? (object)MainContent.page3 : page == 2 ? (object)MainContent.page4 : MainContent.page5;
        }
    }

    /// <summary>Installed-apps page of the postfix-"4" app manager: the app's AppListItemSmall2 row, in wrapPanel on TC4 builds, else in stackPanel.</summary>
    public class AppManagement2 : UserControl
    {
        public static AppManagement2 self = null;
        public StackPanel stackPanel = new StackPanel();
        public WrapPanel wrapPanel = new WrapPanel();

        public AppManagement2()
        {
            self = this;
            var panel = new StackPanel();
            panel.Children.Add(stackPanel);
            panel.Children.Add(wrapPanel);
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddItem(string appId)
        {
            Panel target = Common.IsTC4 ? (Panel)wrapPanel : stackPanel;
            foreach (AppListItemSmall2 item in MainContent.list_appListItemSmall2.Where(i => i.appId == appId))
            {
                if (item.Parent == null)
                    target.Children.Add(item);
            }
        }

        public void RemoveItem(string appId)
        {
            foreach (Panel panel in new Panel[] { stackPanel, wrapPanel })
            {
                foreach (var item in panel.Children.OfType<AppListItemSmall2>().Where(i => i.appId == appId).ToList())
                    panel.Children.Remove(item);
            }
        }
    }

    /// <summary>The advanced-settings page: one tab per installed controller's setting control (Controller\&lt;id&gt;\*.dll, loaded by MainContent).</summary>
    public class AdvanceSetting : UserControl
    {
        public TabControl tabControl = new TabControl();

        public AdvanceSetting()
        {
            Content = tabControl;
        }
    }

    /// <summary>Common parts of an app item: the app's id, name, versions, status and the icon and name shown.</summary>
    public class AppItemBase : UserControl
    {
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string appNewVersion = "";
        public string statusCode = "";
        public string cate = "";
        public string forceUpdate = "0";
        public Image image = new Image { Width = 48, Height = 48 };
        public TextBlock text = new TextBlock();
        protected StackPanel panel = new StackPanel();

        protected AppItemBase(string appId, string appName, string version, string statusCode, string cate, string forceUpdate)
        {
            this.appId = appId;
            this.appName = appName;
            appVersion = version;
            appNewVersion = version;
            this.statusCode = statusCode;
            this.cate = cate;
            this.forceUpdate = forceUpdate;
            text.Text = appName;
            panel.Children.Add(image);
            panel.Children.Add(text);
            Content = panel;
        }

        /// <summary>Downloads and installs the app's new version (install_type 1: install, 2: update), then starts it when autoExec.</summary>
        public void DoUpdate(string force_ver = null, int install_type = 1, bool isSilent = false, bool autoExec = false, bool showDownloadCompletedWindow = false, bool fromQueue = false)
        {
            isUpdateing = true;
            var win = new Download.DownloadingApp(appId, appName, force_ver ?? appNewVersion, appVersion, "", install_type.ToString(), cate, false, install_type == 1, isSilent);
            win.OnInstalledCompletedEvent += (s, e) => Dispatcher.BeginInvoke(new System.Action(() =>
            {
                AfterInstalled();
                if (autoExec)
                    MainContent.self.ExecRunAsApp(appId);
            }));
            win.OnFailedEvent += (s, e) => isUpdateing = false;
            if (isSilent)
                win.StartDownload();
            else
                win.Show();
        }

        public void DoUpdate(int install_type, bool isSilent, bool autoExec)
        {
            DoUpdate(null, install_type, isSilent, autoExec);
        }

        /// <summary>Takes the server's version: an update is offered when it differs from the installed one.</summary>
        public virtual void CheckVersion(string version)
        {
            appNewVersion = version;
        }

        public void ShowAppUpdating()
        {
            isUpdateing = true;
        }

        public virtual void AfterInstalled()
        {
            isUpdateing = false;
            appVersion = appNewVersion;
        }

        /// <summary>Opens the app's detail page in MainContent's Context.</summary>
        public void GoInfoPage()
        {
            if (AppInfoPage.self == null)
                AppInfoPage.self = new AppInfoPage();
            AppInfoPage.self.appId = appId;
            AppInfoPage.self.appName = appName;
            AppInfoPage.self.image.Source = image.Source;
            AppInfoPage.self.appVersion = appVersion;
            AppInfoPage.self.appNewVersion = appNewVersion;
            AppInfoPage.self.exeFileName = (this as AppListItem)?.ExeFileName ?? "";
            AppInfoPage.self.statusCode = statusCode;
            MainContent.self.Context.Content = AppInfoPage.self;
        }

        public void GoToInfoPage()
        {
            GoInfoPage();
        }

        public bool isUpdateing = false;

        /// <summary>Starts the installed app (ExecRunAsApp reads its AppInfo.xml and runs ExecuteApp, which checks its
        /// ServiceKey); an app not installed yet is installed and then started.</summary>
        public void StartApp()
        {
            if (System.IO.File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml"))
                MainContent.self.ExecRunAsApp(appId);
            else
                DoUpdate(1, false, true);
        }

        /// <summary>Removes the app: its folder under AppFiles, then the lists drop the items of apps no longer installed.</summary>
        public void RemoveApp()
        {
            Common.DeleteDirectory(MainContent.AppFilesPath + appId + "\\", this);
            MainContent.self.UpdateAppList();
        }
    }

    /// <summary>An app in the category list (AppList): icon, name, favourite star, beta mark, selection highlight and arrow.</summary>
    public class AppListItem : AppItemBase
    {
        public string ExeFileName = "";
        public string IconFileName = "";
        public DragDropEffects dragDropEffect = DragDropEffects.None;
        public Border border_highlight = new Border { Visibility = Visibility.Collapsed };
        public Image favorite = new Image { Width = 16, Height = 16 };
        public Image image_beta = new Image { Width = 16, Height = 16, Visibility = Visibility.Collapsed };
        public Image image_arrow = new Image { Width = 16, Height = 16, Visibility = Visibility.Collapsed };
        public System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle { Width = 4 };

        public AppListItem(string appId, string appName, string version, string statusCode, string cate, string forceUpdate)
            : base(appId, appName, version, statusCode, cate, forceUpdate)
        {
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Insert(0, rect);
            panel.Children.Add(image_beta);
            panel.Children.Add(favorite);
            panel.Children.Add(image_arrow);
            Content = null;
            Content = new Grid { Children = { border_highlight, panel } };
            string appDir = MainContent.AppFilesPath + appId + "\\";
            var info = System.IO.File.Exists(appDir + "AppInfo.xml") ? Download.AppInfo.GetAppInfoMap(appDir + "AppInfo.xml", this, false) : null;
            if (info != null && info.ContainsKey("APPDIR") && info.ContainsKey("APPEXE"))
                ExeFileName = appDir + info["APPDIR"] + "\\" + info["APPEXE"];
            image.MouseLeftButtonUp += (s, e) => StartApp();
            text.MouseLeftButtonUp += (s, e) => StartApp();
            image_arrow.MouseLeftButtonUp += (s, e) => GoInfoPage();
        }
    }

    /// <summary>A category header in the category list (AppList).</summary>
    public class AppListCategoryItem : UserControl
    {
        public string cate = "";
        public TextBlock text = new TextBlock { FontWeight = FontWeights.Bold };

        public AppListCategoryItem()
        {
            Content = text;
        }
    }

    /// <summary>A big app icon of AppList2.</summary>
    public class AppListItemBig : AppItemBase
    {
        public AppListItemBig(string appId, string appName, string version, string statusCode, string cate, string forceUpdate)
            : base(appId, appName, version, statusCode, cate, forceUpdate)
        {
            image.MouseLeftButtonUp += (s, e) => StartApp();
        }
    }

    /// <summary>A big app icon of AppList3, with its category, audience, rating star and install / coming-soon buttons.</summary>
    public class AppListItemBig2 : AppItemBase
    {
        public TextBlock text_category = new TextBlock();
        public TextBlock text_targetAudience = new TextBlock();
        public Image image_star = new Image { Width = 16, Height = 16 };
        public Button btn_install = new Button { Visibility = Visibility.Collapsed };
        public Button btn_comingSoon = new Button { Visibility = Visibility.Collapsed };
        public AppTag appTag = new AppTag();

        public AppListItemBig2(string appId, string appName, string version, string statusCode, string cate, string forceUpdate, string targetAudience)
            : base(appId, appName, version, statusCode, cate, forceUpdate)
        {
            text_targetAudience.Text = targetAudience;
            panel.Children.Add(text_category);
            panel.Children.Add(text_targetAudience);
            panel.Children.Add(image_star);
            panel.Children.Add(btn_install);
            panel.Children.Add(btn_comingSoon);
            panel.Children.Add(appTag);
            image.MouseLeftButtonUp += (s, e) => StartApp();
            text.MouseLeftButtonUp += (s, e) => GoInfoPage();
            btn_install.Click += (s, e) => StartApp();
        }
    }

    /// <summary>The tags of an app (the app list's "tags" array), shown as a row of labels.</summary>
    public class AppTag : UserControl
    {
        public string appid = "";
        private readonly WrapPanel tags = new WrapPanel();

        public AppTag()
        {
            Content = tags;
        }

        public void StartLoadTag(Newtonsoft.Json.Linq.JArray jarray_tag)
        {
            tags.Children.Clear();
            if (jarray_tag == null)
                return;
            foreach (var tag in jarray_tag)
                tags.Children.Add(new TextBlock { Text = tag.ToString(), Margin = new Thickness(0, 0, 4, 0) });
        }
    }

    /// <summary>A row of AppManagement: the app with its description, update date and new version, and update / delete / cancel buttons.</summary>
    public class AppListItemSmall : AppItemBase
    {
        public string description = "";
        public TextBlock text_newVersion = new TextBlock();
        public TextBlock text_updatedAt = new TextBlock();
        public Button btn_update = new Button { Visibility = Visibility.Collapsed };
        public Button btn_delete = new Button();
        public Button btn_cancel = new Button { Visibility = Visibility.Collapsed };

        public AppListItemSmall(string appId, string appName, string version, string statusCode, string cate, string forceUpdate, string description, string updatedAt, string updateInfo)
            : base(appId, appName, version, statusCode, cate, forceUpdate)
        {
            this.description = description;
            text_updatedAt.Text = updatedAt;
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(text_newVersion);
            panel.Children.Add(text_updatedAt);
            panel.Children.Add(btn_update);
            panel.Children.Add(btn_delete);
            panel.Children.Add(btn_cancel);
            btn_update.Click += (s, e) => DoUpdate(2, false, false);
            btn_delete.Click += (s, e) => RemoveApp();
            btn_cancel.Click += btn_cancel_Click;
            image.MouseLeftButtonUp += (s, e) => StartApp();
        }

        public override void CheckVersion(string version)
        {
            base.CheckVersion(version);
            text_newVersion.Text = version;
            btn_update.Visibility = version != "" && version != appVersion ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetUpdateInfo(string updateInfo, string description)
        {
            this.description = description;
            ToolTip = updateInfo == "" ? description : updateInfo;
        }

        public override void AfterInstalled()
        {
            base.AfterInstalled();
            btn_update.Visibility = Visibility.Collapsed;
        }

        /// <summary>Cancels the running download (AppBinary stops reading while cancelDownload is set).</summary>
        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Download.DownloadingApp.cancelDownload = true;
            btn_cancel.Visibility = Visibility.Collapsed;
            isUpdateing = false;
        }
    }

    /// <summary>A row of the postfix-"4" app list: the app with a cancel button.</summary>
    public class AppListItemSmall2 : AppItemBase
    {
        public string description = "";
        public Button btn_cancel = new Button { Visibility = Visibility.Collapsed };

        public AppListItemSmall2(string appId, string appName, string version, string statusCode, string cate, string forceUpdate, string description, string updatedAt, string updateInfo)
            : base(appId, appName, version, statusCode, cate, forceUpdate)
        {
            this.description = description;
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(btn_cancel);
            image.MouseLeftButtonUp += image_MouseLeftButtonUp;
        }

        /// <summary>Starts the app.</summary>
        public void image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainContent.self.ExecRunAsApp(appId);
        }
    }
}

namespace APPManager
{
    /// <summary>An app's detail page (icon, name, installed and new version) that the app lists open in MainContent's Context.</summary>
    public class AppInfoPage : UserControl
    {
        public static AppInfoPage self;
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string appNewVersion = "";
        public string exeFileName = "";
        public string statusCode = "";
        public Image image = new Image { Width = 96, Height = 96 };
        public TextBlock text_name = new TextBlock();
        public Button btn_start = new Button { Content = "Start" };

        public AppInfoPage()
        {
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(image);
            panel.Children.Add(text_name);
            panel.Children.Add(btn_start);
            // The installed app's exe (AppListItem.ExeFileName) starts through ExecuteApp, which checks its ServiceKey; the newer
            // lists' items give no exe, so their app starts from its AppInfo.xml (ExecRunAsApp, then the same ExecuteApp).
            btn_start.Click += (s, e) =>
            {
                if (exeFileName != "")
                    MainContent.self.ExecuteApp(exeFileName, appId, "", "", appName);
                else if (appId != "")
                    MainContent.self.ExecRunAsApp(appId);
            };
            Content = panel;
            Loaded += (s, e) => text_name.Text = appName + " " + appVersion + (appNewVersion != "" && appNewVersion != appVersion ? " -> " + appNewVersion : "");
        }
    }

    /// <summary>The app detail page of the newer app lists; the back button leaves it for the first page.</summary>
    public class AppInfoPage2 : UserControl
    {
        public static AppInfoPage2 self;
    }
}
