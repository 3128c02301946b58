/*
 * Startup half of the widgets container control: on first load it reads the command line to decide
 * whether this process is a child window of another process, picks the workspace, page and window
 * name, restores the mini-mode choice, loads a layout, starts the quote and order services and
 * subscribes to the widget-opening channels. A child process ties its lifetime to the parent whose
 * id came in a PID= argument, through both the parent's Exited event and a ten-minute timer, and
 * in silent mode 0 saves its page and layout before killing itself when the parent goes. Window
 * position is written to win_position_file after a 500 ms quiet period, one section per process.
 * Dragging the custom title thumb reads that file so the window can stick to edges recorded for
 * running processes. Light-theme styles for the main window's chrome are applied when the template
 * is applied, unless the dark resources are active.
 */
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Predefine.Interfaces.Infrastructure.Config;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using WidgetsContainer.ViewModels;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using I4Framework;
using TCoreService;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Fills isChildWindow, MiniMode, workSpaceName, start_regionType, windowName, pageName and
        /// the parent-process watch from the command line and saved settings. Loaded calls it
        /// before loading any layout, because these fields decide which layout or page is loaded.
        /// Any exception is logged by the outer catch and the rest of this method is skipped.
        /// </summary>
        private void GetWorkSpaceName()
        {
            try
            {
                CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] start");
                string[] arrArgs = Environment.GetCommandLineArgs();
                CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] args={string.Join(" ", arrArgs)}");
                // Each argument is checked on its own; all the comma-separated fields handled
                // below live inside the single argument that starts with WINTYPE.
                foreach (string args in arrArgs)
                {
                    // Only an argument beginning with WINTYPE makes this process a child window;
                    // without one, isChildWindow keeps the value it already had and the master
                    // branch further down runs.
                    if (args.StartsWith(WINTYPE))
                    {
                        isChildWindow = true;
                        CommonLogs.Debug(this, $"1 isChildWindow={isChildWindow}");
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.DEBUG, "1", "SetChildWindow");
                        // The user info view in the title bar is hidden for child windows.
                        if (isChildWindow && UserInfoView.self != null)
                            UserInfoView.self.Visibility = Visibility.Hidden;
                        CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] isChildWindow={isChildWindow}");
                        // A child window always starts in normal mode, whatever mode was saved for
                        // the master.
                        this.MiniMode = 0;
                        if (args.Contains(","))
                        {
                            // The workspace name is always the second comma-separated field with
                            // START_ARG removed, e.g. fields [WINTYPE…, START_ARG+"ws1", …] give
                            // "ws1". The loop below then scans every field, the first two
                            // included, for the other prefixes.
                            this.workSpaceName = args.Split(',')[1].Replace(START_ARG, string.Empty);
                            var arrArgs_1 = args.Split(',');
                            for (var i = 0; i < arrArgs_1.Length; i++)
                            {
                                string item = arrArgs_1[i];
                                if (item.StartsWith(START_REGIONTYPE))
                                {
                                    // needStartRegionType is set only when the value after
                                    // START_REGIONTYPE is not empty.
                                    this.start_regionType = item.Replace(START_REGIONTYPE, string.Empty);
                                    if (!string.IsNullOrEmpty(this.start_regionType))
                                        needStartRegionType = true;
                                }
                                else if (item.StartsWith(WINNAME))
                                {
                                    this.windowName = item.Replace(WINNAME, string.Empty);
                                    CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] windowName={this.windowName}");
                                }
                                else if (item.StartsWith(PAGENAME))
                                {
                                    // The PAGENAME prefix is cut off by length. The rest is kept
                                    // as a full path when that file exists, otherwise it is used
                                    // as a page name with PAGE_FILE removed.
                                    string page_file_name = item.Substring(PAGENAME.Length);
                                    if (File.Exists(page_file_name))
                                    {
                                        this.pageName = page_file_name;
                                    }
                                    else
                                    {
                                        this.pageName = page_file_name.Replace(PAGE_FILE, string.Empty);
                                    }                                        
                                    CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] pageFileName={page_file_name} pageName={this.pageName}");
                                }
                                else if (item.StartsWith("PID=") && !bSingleWidgetApp)
                                {
                                    string str = item.Replace("PID=", string.Empty);
                                    // An empty PID value is ignored. A value that does not parse
                                    // as an int kills this process, and so does a parsed id with
                                    // no running process.
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        int pid = 0;
                                        if (int.TryParse(str, out pid))
                                        {
                                            m_parent_pid = pid;
                                            CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] parent window pid={pid}");
                                            try
                                            {
                                                // GetProcessById throws when no process has this id;
                                                // the catch turns that into null, which leads to the
                                                // kill below.
                                                parent_process = System.Diagnostics.Process.GetProcessById(pid);
                                            }
                                            catch (System.Exception e2)
                                            {
                                                CommonLogs.Error(this, e2);
                                                parent_process = null;
                                            }

                                            if (parent_process != null)
                                            {
                                                try
                                                {
                                                    // Removing the handler before adding it keeps a
                                                    // single subscription if this runs again.
                                                    // EnableRaisingEvents must be true for
                                                    // Process.Exited to be raised at all.
                                                    parent_process.Exited -= Parent_process_Exited;
                                                    parent_process.EnableRaisingEvents = true;
                                                    parent_process.Exited += Parent_process_Exited;
                                                    CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] parent process add {nameof(Parent_process_Exited)}");
                                                }
                                                catch (Exception e3)
                                                {
                                                    CommonLogs.Error(this, e3);
                                                }
                                                // Any earlier watch timer is disposed first, so only
                                                // one timer polls the parent.
                                                if (timer_CheckParentProcessAlive != null)
                                                {
                                                    timer_CheckParentProcessAlive.Dispose();
                                                    timer_CheckParentProcessAlive = null;
                                                }
                                                CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] timer_CheckParentProcessAlive start...");
                                                // The first check runs 10000 ms (10 s) after start
                                                // and then every 600000 ms, as a backup to the
                                                // Exited event.
                                                timer_CheckParentProcessAlive = new Timer(new TimerCallback(CheckParentProcessAlive), null, 10000, 600000);//每10分鐘檢查parent process是否還存活
                                            }
                                            else
                                            {
                                                CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] parent process is null --> kill self process");
                                                // Kill ends this process at once; the return only
                                                // matters if it does not.
                                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] parent window id is invalid --> kill self process");
                                            Process.GetCurrentProcess().Kill();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        // With no WINNAME argument, the name comes from the MdiContainer view
                        // registered under workSpaceName in the MDI define region. If no such view
                        // exists, it comes from the public config stored under workSpaceName, and
                        // if both fail windowName stays empty.
                        if (string.IsNullOrEmpty(this.windowName))
                        {
                            var _container = I4Framework.Prop.MainWindow.GetWidget("WidgetsContainer");
                            var _regionManager = Prism.Regions.RegionManager.GetObservableRegionManager(_container as UserControl);
                            var _defineRegion = _regionManager.Regions[WidgetsContainerCommon.MdiDefineRegionName];
                            MdiContainer _mdiContainer = _defineRegion.GetView(this.workSpaceName) as MdiContainer;

                            if (_mdiContainer != null)
                            {
                                var _model = _mdiContainer.DataContext as MdiContainerViewModel;
                                if (_model != null)
                                {
                                    this.windowName = _model.WindowName;
                                    CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] windowName={this.windowName}");
                                }
                            }
                            else
                            {
                                var mdiSettings = ConfigStore
                                        .GetPublicConfig<MdiContainerSettings>(workSpaceName);
                                if (mdiSettings != null)
                                {
                                    this.windowName = mdiSettings.WindowName;
                                    CommonLogs.Debug(this, $"[{nameof(GetWorkSpaceName)}] windowName={this.windowName}");
                                }
                            }
                        }
                        // Announces this child on ProcessMessageTopic as one comma-separated
                        // string in this field order, e.g.
                        // "CHILD_WIN_PID=1234,GUID=ws1,StartRegionType=,WINNAME=Trade,SILENTMODE=0".
                        int pid_ = Process.GetCurrentProcess().Id;
                        this.TopicPublish("CHILD_WIN_PID=" + pid_ + ",GUID=" + workSpaceName + ",StartRegionType=" + this.start_regionType + ",WINNAME=" + this.windowName + ",SILENTMODE=" + m_silent_mode);

                        // Only silent mode 1 raises the SilentModePlatform notice, carrying the
                        // value 0x01.
                        if (m_silent_mode == 1)
                        {
                            var data = Tuple.Create(0x01);
                            SilentModePlatform.Publish(data);
                            CommonLogs.Debug(this, $"SilentModePlatform Publish 1");
                        }
                    }
                }

                //取得master 窗的上次關閉前的大小及位置資訊
                if (!isChildWindow)
                {
                    try
                    {
                        var pageLastSettings = ConfigStore
                                    .GetPublicConfig<MdiContainerSettings>("page_last");
                        if (pageLastSettings != null)
                        {
                            // A saved page_last entry with width and height both 0 forces normal
                            // mode and writes "0" to the INI, so the INI read below finds 0 and
                            // MiniMode stays 0.
                            if (pageLastSettings.Height == 0 && pageLastSettings.Width == 0)
                            {
                                MiniMode = 0;
                                TCoreAPI.Util.WriteString(nameof(WidgetsContainerControl), "Master2_MiniMode", this.MiniMode.ToString(), this.UserSettingINI, "utf-8");
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        CommonLogs.Error(this, e2);
                    }

                    // The INI value wins. The global permanent data is used only when the INI
                    // value is missing or not a number, defaulting to 1 on systems whose name
                    // starts with "mctrader" and to 0 otherwise.
                    if (TCSystemName.StartsWith("mctrader"))
                    {
                        int _miniMode = 0;
                        if (int.TryParse(TCoreAPI.Util.ReadString(nameof(WidgetsContainerControl), "Master2_MiniMode", "", this.UserSettingINI, "utf-8"), out _miniMode))
                        {
                            this.MiniMode = _miniMode;
                        }
                        else
                        {
                            int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "1", true), out this.MiniMode);
                        }
                        // mctrader systems also push the chosen mode back through
                        // App_SetAppGlobalPermanentData as compact JSON, e.g.
                        // {"Key":"Master2_MiniMode","Value":"1"}.
                        var jSon = new JObject();
                        jSon["Key"] = "Master2_MiniMode";
                        jSon["Value"] = this.MiniMode.ToString();
                        object data = null;
                        TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jSon.ToString(Newtonsoft.Json.Formatting.None, null), ref data);
                    }
                    else
                    {
                        int _miniMode = 0;
                        if (int.TryParse(TCoreAPI.Util.ReadString(nameof(WidgetsContainerControl), "Master2_MiniMode", "", this.UserSettingINI, "utf-8"), out _miniMode))
                        {
                            this.MiniMode = _miniMode;
                        }
                        else
                        {
                            int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true), out this.MiniMode);
                        }
                    }

                    // Mode 1 switches into mini mode. Any other value stays in normal mode and
                    // shows the mini-mode button only when Master2_MiniModeSwitch is "1", its
                    // default, wiring the button's click handler.
                    if (this.MiniMode == 1)
                    {
                        CommonLogs.Debug(this, "ChangeMode...1");
                        ChangeMode(false);
                    }
                    else
                    {
                        Button I4F_MainWindowMiniMode = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (I4F_MainWindowMiniMode != null)
                        {
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false) == "1")
                            {
                                I4F_MainWindowMiniMode.Visibility = Visibility.Visible;
                                I4F_MainWindowMiniMode.PreviewMouseLeftButtonUp += I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                I4F_MainWindowMiniMode.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// In replay quote mode only, appends " (" + the localized replay text + ")" to the main
        /// window's title label and copies it to the application window title. The Contains check
        /// keeps repeated calls from adding the suffix twice.
        /// </summary>
        private void SetWindowTitle()
        {
            try
            {
                if (_gobalSetting.QuoteType != Puzzle.Predefine.Enum.QuoteTypeEnum.Default)
                {
                    if (_gobalSetting.QuoteType == Puzzle.Predefine.Enum.QuoteTypeEnum.Replay)
                    {
                        var _label = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                        string _replayTitle = " (" + I4Framework.Func.GetResource("WidgetsContainer.Replay", "重播") + ")";
                        if (!_label.Content.ToString().Contains(_replayTitle))
                        {
                            _label.Content = _label.Content?.ToString() + _replayTitle;
                            Application.Current.MainWindow.Title = _label.Content.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread, that kills this process when m_parent_pid
        /// is 0 or when no process with that id can be found.
        /// </summary>
        private void CheckParentProcessAlive(object state)
        {
            if (bSingleWidgetApp)
                return;
            CommonLogs.Debug(this, $"[{nameof(CheckParentProcessAlive)}] start... m_parent_pid=" + m_parent_pid);
            System.Diagnostics.Process parent_process = null;
            if (m_parent_pid != 0)
            {
                try
                {
                    parent_process = System.Diagnostics.Process.GetProcessById(m_parent_pid);
                    CommonLogs.Debug(this, $"[{nameof(CheckParentProcessAlive)}] parent process (" + m_parent_pid + ") is alive");
                }
                catch (Exception e)
                {
                    CommonLogs.Error(this, e);
                }
            }
            if (parent_process == null)
            {
                CommonLogs.Debug(this, $"[{nameof(CheckParentProcessAlive)}] parent process is null --> kill self process");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Publishes the string on ProcessMessageTopic through the quote API with type 0; the data
        /// reference passed in is not read afterwards.
        /// </summary>
        private void TopicPublish(string strParam)
        {
            TCoreAPI.Logger.Debug(this, "TopicPublish " + ProcessMessageTopic);
            object data = null;
            TCoreService.ConnectChecker.QuoteAPI.TopicPublish(ProcessMessageTopic, 0, strParam, ref data);
        }

        /// <summary>
        /// Handles the parent's exit. In silent mode 0 it saves the current page and the last
        /// layout before killing this process; other silent modes kill without saving. If saving
        /// throws, the catch logs it and Kill is not reached.
        /// </summary>
        private void Parent_process_Exited(object sender, EventArgs e)
        {
            try
            {
                if (bSingleWidgetApp)
                    return;
                CommonLogs.Debug(this, $"[{nameof(Parent_process_Exited)}] start");

                if (m_silent_mode == 0)
                {
                    // workSpaceName_last is captured before SavePage runs, and that captured value
                    // is what SaveLayout2 receives.
                    string workSpaceName_last = this.workSpaceName_last;

                    this.SavePage(true, "");
                    CommonLogs.Debug(this, $"call SaveLayout2...........1");
                    this.SaveLayout2(workSpaceName_last);
                }

                CommonLogs.Debug(this, $"[{nameof(Parent_process_Exited)}] kill self process");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception e2)
            {
                CommonLogs.Error(this, e2);
            }
        }
        /// <summary>
        /// Looks up the title-bar buttons on the framework main window by name and keeps them in
        /// fields for ChangeThemeColor to restyle. Any button not found stays null and is skipped
        /// there.
        /// </summary>
        public override void OnApplyTemplate()
        {
            CloseButton = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
            MaximizeButton = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
            MinimizeButton = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
            MinimodeButton = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
            ChangeThemeColor();
        }

        /// <summary>
        /// Applies the "_white" button styles and the grid, menu and foreground brushes to the main
        /// window's buttons, border, title label and the user info member id. When the
        /// AppExtendedResources property is "Dark" it returns before changing anything.
        /// </summary>
        private void ChangeThemeColor()
        {
            try
            {
                //白天黑夜版
                if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                    return;
                // m_expireType is set to int.MinValue only on this light-theme path.
                m_expireType = int.MinValue;
                if (CloseButton != null)
                    CloseButton.Style = this.FindResource("CloseButtonStyle_white") as Style;
                if (MaximizeButton != null)
                    MaximizeButton.Style = this.FindResource("MaximizeButtonStyle_white") as Style;
                if (MinimizeButton != null)
                    MinimizeButton.Style = this.FindResource("MinimizeButtonStyle_white") as Style;
                if (MinimodeButton != null)
                    MinimodeButton.Style = this.FindResource("MinimodeButtonStyle_white") as Style;
                Grid BorderGrid = I4Framework.Prop.MainWindow.FindName("BorderGrid") as Grid;
                if (BorderGrid != null)
                {
                    // The first child of BorderGrid is taken as the Border to recolor.
                    Border border = BorderGrid.Children[0] as Border;
                    border.BorderBrush = I4Framework.Func.GetResource("DataGridBorder", null) as SolidColorBrush;
                    border.Background = I4Framework.Func.GetResource("MenuBG", null) as SolidColorBrush;
                }
                if (UserInfoView.self != null)
                {
                    UserInfoView.self.text_memberID.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                }
                Label I4F_MainWindowTitle = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                if (I4F_MainWindowTitle != null)
                    I4F_MainWindowTitle.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// The body runs only once. isInitialized is set first, so any later Loaded event does
        /// nothing.
        /// </summary>
        private void WidgetsContainerControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonLogs.Debug(this, $"[{nameof(WidgetsContainerControl_Loaded)}] isInitialized=" + this.isInitialized);
                if (!this.isInitialized)
                {
                    this.isInitialized = true;

                    //開啟 widgetscontainer時清錯誤 log
                    ClearLog();

                    // thisWindow is the window that hosts this control; the window handlers below
                    // and SaveWinPosition use it.
                    thisWindow = Window.GetWindow(this);
                    thisWindow.StateChanged += ThisWindow_StateChanged;
                    // Only the master makes sure a WorkSpace folder exists beside the entry
                    // assembly. It seeds WorkSpace\Layout.ini from Layout_default.ini and
                    // WorkSpace\page_last from page_default, never overwriting an existing file; a
                    // missing default leaves the target absent.
                    if (!isChildWindow)
                    {
                        //確保檔案存在
                        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        if (!Directory.Exists($"{fileInfo.Directory.FullName}\\WorkSpace"))
                        {
                            Directory.CreateDirectory($"{fileInfo.Directory.FullName}\\WorkSpace");
                        }
                        string layoutFile_last = fileInfo.Directory.FullName + "\\WorkSpace\\Layout.ini";
                        if (!File.Exists(layoutFile_last))
                        {
                            string layoutFile_default = fileInfo.Directory.FullName + "\\Layout_default.ini";
                            if (File.Exists(layoutFile_default))
                            {
                                File.Copy(layoutFile_default, layoutFile_last);
                            }
                        }
                        layoutFile_last = fileInfo.Directory.FullName + "\\WorkSpace\\page_last";
                        if (!File.Exists(layoutFile_last))
                        {
                            string layoutFile_default = fileInfo.Directory.FullName + "\\page_default";
                            if (File.Exists(layoutFile_default))
                            {
                                File.Copy(layoutFile_default, layoutFile_last);
                            }
                        }
                    }

                    // GetWorkSpaceName must run before the layout loads below, since it fills the
                    // names and the child flag they use.
                    GetWorkSpaceName();
                    InsertUserInfoIntoTitleBar();

                    SetStyle();

                    this.InitializeMenu();

                    this.SetLayoutStyle();

                    // The handlers are attached before Initialize, so events raised during
                    // initialization reach them. The order service is initialized only when a
                    // quote service was returned.
                    _quoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
                    if (_quoteService != null)
                    {
                        _quoteService.OnSetTopic += OnSetTopic;
                        _quoteService.OnInitialized += QuoteService_OnInitialized;
                        // The trading services connect once the workspace hears them, the quote service first.
                        _quoteService.Initialize();
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<Puzzle.Predefine.Interfaces.Services.Order.IOrderService>().Initialize();
                    }
                    _symbolInfoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISymbolInfoService>();
                    thisWindow.Closing += ThisWindow_Closing;
                    thisWindow.LocationChanged += ThisWindow_LocationChanged;
                    thisWindow.SizeChanged += ThisWindow_SizeChanged1;
                    // ThisWindow_StateChanged1 restarts the 500 ms save-position timer on every
                    // window state change.
                    thisWindow.StateChanged += ThisWindow_StateChanged1;
                    // DragThumb moves the main window through DragThumb_DragDelta, which also
                    // applies edge sticking.
                    Thumb DragThumb = I4Framework.Prop.MainWindow.FindName("DragThumb") as Thumb;
                    if (DragThumb != null)
                    {
                        DragThumb.DragDelta += DragThumb_DragDelta;
                        DragThumb.DragCompleted += DragThumb_DragCompleted;
                    }
                    if (bSingleWidgetApp)
                    {
                        thisWindow.SizeChanged += ThisWindow_SizeChanged;
                    }
                    LoadFavoriteList();

                    // Master2_EnableMultiWindow set to "0" hides the whole File menu; its default
                    // "1" keeps it.
                    if (I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableMultiWindow", "1", false) == "0")
                    {
                        menuItem_file.Visibility = Visibility.Collapsed;
                    }
                    // Child windows and single-widget apps keep only the arrange items and Exit in
                    // the File menu. Items with no tag or any other tag are collapsed,
                    // separator_arrange is shrunk to height 0, separator_exit stays, and every
                    // other separator is collapsed.
                    if (isChildWindow || bSingleWidgetApp)
                    {
                        foreach (var _item in menuItem_file.Items)
                        {
                            var separator = _item as Separator;
                            if (separator != null)
                            {
                                if (separator == this.separator_arrange)
                                {
                                    separator.Height = 0;//尺寸調成0，這樣才不會出現橫線
                                }
                                else if (separator != this.separator_exit)
                                {
                                    separator.Visibility = Visibility.Collapsed;
                                }
                                continue;
                            }
                            var menuItem = _item as MenuItem;
                            if (menuItem != null)
                            {
                                if (menuItem.Tag == null ||
                                    (menuItem.Tag.ToString() != "ArrangeTiled"
                                    && menuItem.Tag.ToString() != "ArrangeHorizontal"
                                    && menuItem.Tag.ToString() != "ArrangeVertical"
                                    && menuItem.Tag.ToString() != "ArrangeCascade"
                                    && menuItem.Tag.ToString() != "Exit"))
                                {
                                    menuItem.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        // The message and RTD buttons are hidden in these windows.
                        this.btn_message.Visibility = Visibility.Collapsed;
                        this.btn_rtd.Visibility = Visibility.Collapsed;

                        // A page given on the command line takes precedence; otherwise the
                        // workspace named in the arguments is loaded as a layout.
                        if (!string.IsNullOrEmpty(pageName))
                        {
                            TCoreAPI.Logger.Debug(this, "LoadLayout.........1");
                            bool bLoadLayout = this.LoadLayout(this.pageName, LoadLayoutType.Page);
                            this.ShowLoadLayoutErrorMsg(bLoadLayout);
                        }
                        else
                        {
                            TCoreAPI.Logger.Debug(this, "LoadLayout.........2");
                            bool bLoadLayout = this.LoadLayout(this.workSpaceName, LoadLayoutType.Layout);
                            this.ShowLoadLayoutErrorMsg(bLoadLayout);
                        }
                        // The title drops every "_last" from windowName, e.g. "Trade_last" becomes
                        // "Trade"; SetWindowTitle may then add the replay suffix.
                        if (!string.IsNullOrEmpty(windowName))
                        {
                            (I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = windowName.Replace("_last", "");
                            Window.GetWindow(this).Title = windowName.Replace("_last", "");
                            SetWindowTitle();
                        }
                    }
                    else
                    {
                        // The master clears temp data and initializes workspace settings before
                        // loading the layout saved under workSpaceName_last.
                        this.ClearTempDataFile();
                        this.InitializeWorkSpaceSettings();
                        TCoreAPI.Logger.Debug(this, "LoadLayout.........3");
                        bool bLoadLayout = this.LoadLayout(this.workSpaceName_last, LoadLayoutType.Layout);
                        this.ShowLoadLayoutErrorMsg(bLoadLayout);
                    }

                    // OnOpenWidget handles open requests from the multi-widget channel and from
                    // every channel in the array below.
                    openWidgetEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);
                    openWidgetEventPlatform.Subscribe(OnOpenWidget);
                    // The parts that ask for a widget on their own channel (StrategySetting, SymbolSearch, FlashOrderBox, PositionTracker, PositionAnalyzerPortfolio, PositionAnalyzer, SpreadSetting, SpreadSelector, StrategyPositionModule, SpreadReportModule, SpreadEditor, VolatilityTrend2, PositionTrans, SpreadManager) are heard too.
                    foreach (var openChannel in new[] { Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_StrategySetting, Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatform_Open_Widget, Puzzle.Predefine.Enum.EventPlatformChannelEnum.StrategyPositionView, Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannelEnum_WIDGET_UTILITY, Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadOrder, Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget, Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting, Puzzle.Predefine.Enum.EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET, Puzzle.Predefine.Enum.EventPlatformChannelEnum.TrendIV, Puzzle.Predefine.Enum.EventPlatformChannelEnum.WidgetToTransaction, Puzzle.Predefine.Enum.EventPlatformChannelEnum.Order, Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_QuickOrder, Puzzle.Predefine.Enum.EventPlatformChannelEnum.SymbolPicker })
                        WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(openChannel).Subscribe(OnOpenWidget);

                    orderTypeMatrixUpdateEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OrderTypeMatrixUpdateChannel);
                    // UpdateMenuTime runs at once and then every 1000 ms. GCCollect runs at once
                    // and then every 60 * 60 * 1000 = 3,600,000 ms, i.e. hourly.
                    this.menuTimeTimer = new Timer(new TimerCallback(this.UpdateMenuTime), null, 0, 1000);
                    this.gcTimer = new Timer(new TimerCallback(GCCollect), null, 0, 60 * 60 * 1000);

                    // StartNewChildWidget runs after the layout is loaded and the channels are
                    // subscribed.
                    StartNewChildWidget();

                    // A separate thread waits start_silent_window_delay_time ms when that value is
                    // positive, then queues PrepareSilentWindow(0) on the UI dispatcher. Only the
                    // master runs it, and its exceptions are logged inside the dispatched call.
                    new Thread(() =>
                    {
                        if (this.start_silent_window_delay_time > 0)
                        {
                            Thread.Sleep(start_silent_window_delay_time);
                        }
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (!isChildWindow)
                                    PrepareSilentWindow(0);
                            }
                            catch (Exception e2)
                            {
                                CommonLogs.Error(this, e2);
                            }
                        }));
                    }).Start();
                    // In single-widget mode the menu grid and its row are hidden (row 0 height 0).
                    // Silent mode 2 returns here before ResolveAutoLoadWiget runs.
                    if (bSingleWidgetApp)
                    {
                        grid_menu.Visibility = Visibility.Collapsed;
                        this.main_grid.RowDefinitions[0].Height = new GridLength(0);
                        //開啟 Master2 後再開啟 X-MT5 時，小方塊訊息通知有問題
                        if ((this.m_silent_mode == 2))
                        {
                            return;
                        }
                        this.ResolveAutoLoadWiget();
                    }
                }
            }
            catch (Exception e1)
            {
                CommonLogs.Error(this, e1);
            }
        }

        private void ThisWindow_StateChanged1(object sender, EventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        /// <summary>
        /// After a drag ends in mini mode, moves the window's top to the top of the working area of
        /// the screen holding the main window. Any error is swallowed.
        /// </summary>
        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                var helper = new WindowInteropHelper(Application.Current.MainWindow);
                double workingAreaTop = System.Windows.Forms.Screen.FromHandle(helper.Handle).WorkingArea.Top;
                if (MiniMode == 1)
                {
                    thisWindow.Top = workingAreaTop;
                }
            }
            catch { }
        }

        /// <summary>
        /// Debounces position saves: each call restarts a one-shot 500 ms timer (period 0). Changes
        /// at 0, 200 and 400 ms therefore lead to a single save at about 900 ms.
        /// </summary>
        private void StartSaveWinPositionTimer()
        {
            if (this.saveTimer == null)
            {
                this.saveTimer = new Timer(new TimerCallback(SaveWinPosition), null, 500, 0);
            }
            else
            {
                this.saveTimer.Change(500, 0);
            }
        }

        /// <summary>
        /// Runs on the timer thread. It drops the timer so the next change creates a fresh one,
        /// then reads the window on the UI dispatcher, because WPF window properties belong to that
        /// thread.
        /// </summary>
        private void SaveWinPosition(object state)
        {
            if (this.saveTimer != null)
            {
                this.saveTimer.Dispose();
                this.saveTimer = null;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Each record sits under section CurrentProcessId and key GetHashCode() of this
                // control. A minimized window writes a null value; otherwise it writes
                // "top,bottom,left,right", e.g. Top 100, ActualHeight 600, Left 50, ActualWidth
                // 800 give "100,700,50,850".
                if (thisWindow.WindowState == WindowState.Minimized)
                {
                    TCoreAPI.Util.WriteString(CurrentProcessId, this.GetHashCode().ToString(), null, win_position_file, "utf-8");
                }
                else
                {
                    double top = thisWindow.Top;
                    double bottom = thisWindow.Top + thisWindow.ActualHeight;
                    double left = thisWindow.Left;
                    double right = thisWindow.Left + thisWindow.ActualWidth;
                    TCoreAPI.Util.WriteString(CurrentProcessId, this.GetHashCode().ToString(), top.ToString() + "," + bottom.ToString() + "," + left.ToString() + "," + right.ToString(), win_position_file, "utf-8");
                }
            }));
        }

        /// <summary>
        /// Moves the main window by hand on each drag step when it is not maximized, snapping its
        /// edges to nearby recorded positions.
        /// </summary>
        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Prop.MainWindow.WindowState != WindowState.Maximized)
            {
                double move_win_top = Prop.MainWindow.Top + e.VerticalChange;
                double move_win_left = Prop.MainWindow.Left + e.HorizontalChange;
                // A step that moves up and left and lands exactly at 0,0 is ignored.
                if (e.HorizontalChange < 0 && e.VerticalChange < 0 && move_win_top == 0 && move_win_left == 0)
                    return;
                bool bSaveList = false;
                // A gap of more than 500 ms since the previous step counts as a new drag. The
                // alignment lists are cleared, and bSaveList tells the edge lookups to rebuild
                // them. Within one drag only drag_time is refreshed.
                if (DateTime.Now.Subtract(drag_time).TotalMilliseconds > 500)
                {
                    drag_time = DateTime.Now;
                    list_alignmentHeightList.Clear();
                    list_alignmentWidthList.Clear();
                    bSaveList = true;
                }
                else
                {
                    drag_time = DateTime.Now;
                }
                if (bSaveList)
                {
                    // Rebuilds the list of sections in win_position_file that have keys and whose
                    // name, parsed as an int, matches a running process id, so records of ended
                    // processes are left out.
                    list_process_exist_section.Clear();
                    var process_list = System.Diagnostics.Process.GetProcesses();
                    var all_sections = TCoreAPI.Util.ReadSections(win_position_file);
                    if (all_sections != null)
                    {
                        foreach (var section in all_sections)
                        {
                            var all_keys = TCoreAPI.Util.ReadKeys(section, win_position_file);
                            if (all_keys != null && all_keys.Count() > 0)
                            {
                                if (process_list.Any(p => p.Id == int.Parse(section)))
                                {
                                    list_process_exist_section.Add(section);
                                }
                            }
                        }
                    }
                }
                var detachWindowCloset_top = GetDetachWindowHorizontalCloset(move_win_top, bSaveList);
                var detachWindowCloset_bottom = GetDetachWindowHorizontalCloset(move_win_top + Prop.MainWindow.ActualHeight, bSaveList);
                var detachWindowCloset_left = GetDetachWindowVerticalCloset(move_win_left, bSaveList);
                var detachWindowCloset_right = GetDetachWindowVerticalCloset(move_win_left + Prop.MainWindow.ActualWidth, bSaveList);
                // A lookup result of double.MaxValue counts as no candidate; sticking is tried
                // only when all four edges have one.
                if (detachWindowCloset_top != double.MaxValue
                    && detachWindowCloset_bottom != double.MaxValue
                    && detachWindowCloset_left != double.MaxValue
                    && detachWindowCloset_right != double.MaxValue)
                {
                    double width_top = Math.Abs(move_win_top - detachWindowCloset_top);
                    double width_bottom = Math.Abs(move_win_top + Prop.MainWindow.ActualHeight - detachWindowCloset_bottom);
                    double width_left = Math.Abs(move_win_left - detachWindowCloset_left);
                    double width_right = Math.Abs(move_win_left + Prop.MainWindow.ActualWidth - detachWindowCloset_right);
                    // On each axis the nearer of the two edges is chosen and snapped if closer
                    // than StickyDistance. E.g. top 103 with a candidate at 100 and bottom 703
                    // with one at 760 give 3 against 57, so the top moves to 100 when 3 is below
                    // StickyDistance.
                    if (width_top < width_bottom)
                    {
                        if (width_top < StickyDistance)
                        {
                            move_win_top = detachWindowCloset_top;
                        }
                    }
                    else
                    {
                        if (width_bottom < StickyDistance)
                        {
                            // Snapping the bottom edge shifts the top so that top + ActualHeight
                            // equals the candidate; the right edge is handled the same way with
                            // ActualWidth.
                            move_win_top = detachWindowCloset_bottom - Prop.MainWindow.ActualHeight;
                        }
                    }
                    if (width_left < width_right)
                    {
                        if (width_left < StickyDistance)
                        {
                            move_win_left = detachWindowCloset_left;
                        }
                    }
                    else
                    {
                        if (width_right < StickyDistance)
                        {
                            move_win_left = detachWindowCloset_right - Prop.MainWindow.ActualWidth;
                        }
                    }
                }
                // The window is moved whether or not any edge snapped.
                Prop.MainWindow.Top = move_win_top;
                Prop.MainWindow.Left = move_win_left;
            }
        }
    }
}
