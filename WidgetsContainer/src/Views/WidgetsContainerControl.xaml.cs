using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using WPF.MDI;
using System.Windows.Markup;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Security.Policy;
using System.Windows.Media.Animation;
using TCoreAPI;
using System.Management;

namespace WidgetsContainer.Views
{
    [TemplatePart(Name = "PART_MdiContainer", Type = typeof(MdiContainer))]
    [TemplatePart(Name = "PART_Menu", Type = typeof(Menu))]
    public partial class WidgetsContainerControl : UserControl
    {
        #region fields

        public IGobalSetting _gobalSetting;
        public WidgetsContainer.ViewModels.WidgetsContainerControlViewModel viewModel;

        internal const int MinimizedWidth = 160;
        internal const int MinimizedHeight = 29;
        private const string START_ARG = "StartArg=";
        private const string START_REGIONTYPE = "StartRegionType=";
        private const string WINTYPE = "WINTYPE=";
        private const string SILENT_MODE = "SILENTMODE=";
        private const string SAVE_LAYOUT = "SaveLayout";
        private const string SAVE_LAYOUT_AND_CLOSE = "SaveLayoutAndClose";
        private const string SAVE_LAYOUT_FROM_CHILD = "SaveLayoutFromChildWindow";
        private const string SAVE_PAGE = "SavePage=";
        private const string CLOSE_WINDOW = "CloseWindow";
        private const string CLOSE = "Close=";
        private const string WINNAME = "WINNAME=";
        private const string PAGENAME = "PAGENAME=";
        private const string CHANGE_NAME = "ChangeName=";
        private const string CHANGE_FAVORITE = "ChangeFavorite";
        public const string PAGE_FILE = "page_";
        private const string WAKE_UP_SILENT_WINDOW = "WakeUpSilentWindow";
        private const string ProcessMessageTopic = "ProcessMessageServiceTopicName";

        private string AutoLoadWiget;
        private bool bSingleWidgetApp;

        private Style style_Page;
        private Style style_Apps;
        private Style style_Setting;
        private Style style_Help;
        private Style style_BuyPermission;
        private Style style_Quote;
        private Style style_Trade;
        private Style style_Analysis;
        private Style style_Chart;
        private Style style_Strategy;
        private Style style_Page_No_Text;
        private Style style_Apps_No_Text;
        private Style style_Setting_No_Text;
        private Style style_Help_No_Text;
        private Style style_BuyPermission_No_Text;
        private Style style_Quote_No_Text;
        private Style style_Trade_No_Text;
        private Style style_Analysis_No_Text;
        private Style style_Chart_No_Text;
        private Style style_Strategy_No_Text;
        private Style style_Page_No_Img;
        private Style style_Apps_No_Img;
        private Style style_Setting_No_Img;
        private Style style_Help_No_Img;
        private Style style_BuyPermission_No_Img;
        private Style style_Quote_No_Img;
        private Style style_Trade_No_Img;
        private Style style_Analysis_No_Img;
        private Style style_Chart_No_Img;
        private Style style_Strategy_No_Img;

        private string[] ToolWindowRegionTypes;
        private string[] _OpenInDetachWindowRegionTypes;
        private List<string> OpenInDetachWindowRegionTypes;
        private int Prepare_Window_Count;
        private int Prepare_FlashOrderBox_Count;
        private int m_silent_mode;

        public static IQuoteService _quoteService;
        public ISymbolInfoService _symbolInfoService;
        private IMenuManagerFactory menuManagerFactory;
        private IEventPlatform openWidgetEventPlatform;
        private IEventPlatform orderTypeMatrixUpdateEventPlatform;
        private bool isInitialized;
        public string windowName;
        private Separator favoritesSeparator;
        private MenuItem widgets;
        private Dictionary<string, object> menuItemMap;
        private Dictionary<Type, Puzzle.Predefine.Domains.Menu.MenuContext> menuContextMap;
        private HashSet<string> childGuidHashSet;
        private string workSpaceName_last;
        private string workSpaceName;
        private string pageName;
        private bool needStartRegionType;
        private string start_regionType;
        private LayoutSettingWindow layoutSettingWin;
        private LayoutSettingWindow pageSettingWin;
        private System.Threading.Timer menuTimeTimer;
        private System.Threading.Timer gcTimer;
        private Guid guid;
        private IEventPlatform addWidgetToMdiPlatform;
        private IEventPlatform closeWidgetByMdiPlatform;
        private IEventPlatform setMdiChildFocusPlatform;
        private IEventPlatform closeMdiChildByMdiPlatform;
        private IEventPlatform openPageByMdiContainerPlatform;
        private IEventPlatform SilentModePlatform;
        private IEventPlatform updateOpenedWidgetItemByMdiPlatform;
        private IEventPlatform sendProfileDataPlatform;
        private IEventPlatform showProductSelectorWindowPlatform;
        private IEventPlatform selectSymbolPlatform;
        private IEventPlatform sendStatisticsDataPlatform;
        private IMenuManager menuManager;
        private IEventPlatform addWidgetToMdiEventPlatform;
        private IEventPlatform closeMdiChildByWidgetContainerEventPlatform;
        private IEventPlatform changeModeByWidgetContainerEventPlatform;
        private string Master2_MenuStyle;
        private string UserSettingINI;
        private string win_position_file;
        public static SynchronizationContext sync;
        private int focus_mdichild_hashcode;
        private System.Diagnostics.Process parent_process;
        private int m_parent_pid;
        private System.Threading.Timer timer_CheckParentProcessAlive;
        private int start_silent_window_delay_time;
        private Button CloseButton;
        private Button MaximizeButton;
        private Button MinimizeButton;
        private Button MinimodeButton;
        private System.Windows.Controls.Image img_logo;
        private ContextMenu contextMenu_apps;
        private System.Threading.Timer saveTimer;
        private DateTime drag_time;
        private List<string> list_process_exist_section;
        private List<Popup> list_popup;
        private bool isFirstTimePrepare;
        private bool rtd_status;
        private int timeDiff;
        private string replayDate;
        private string replayTime;
        private string replaySpeed;
        private int replaySecond;
        private int replayTimeCount;
        private List<MenuItem> list_menu_apps;
        private List<MenuItem> list_menu_apps2;
        private List<MenuItem> list_menu_apps_mc;
        private List<MenuItem> list_menu_apps_mc2;
        private Dictionary<string, string> dict_mc_exe_name;
        private MenuItem item_appstore2;
        private bool flag_App_InstalledMCAppList;
        private string log_ReplayDataType;
        private string log_ReplayDate;
        private string log_ReplayTime;
        private string log_ReplaySpeed;
        private string[] BDMode_widgets;
        private Worker_OpenFlashOrderBox worker_flashOrderBox;
        private ConcurrentQueue<Tuple<object, bool, bool, MdiChild>> queue_openFlashOrderBox;
        private bool bPreparingFlashOrderBox_detach;
        private bool bPreparingFlashOrderBox;
        private WindowState previous_windowState;
        private System.Threading.Timer saveWindowSizeTimer;
        private MenuItem item_recentWorkspaces;
        private List<string> list_all_region_type;
        private List<MenuItem> list_widget_menu;
        private MenuItem menuItem_flashOrderBox;
        private MenuItem menuItem_tvChartCef;
        private string click_menuItem_title;
        private string click_menuItem_startUpParam;
        private Dictionary<MdiChild, MdiChild> dict_from_mdiChild;
        private List<MdiChild> list_flashOrderBox;
        private List<MdiChild> list_flashOrderBox_detach;
        private double scaleX;
        private double scaleY;
        private bool isLayoutLoadedOK;
        private Dictionary<object, string> dict_widget_settingString;
        public Dictionary<string, string> dict_child_window_name;
        private List<string> list_silent_window_pid;
        private System.Threading.Timer timer_Expire;
        private int m_expireType;
        private string expire_string1;
        private string expire_string2;
        private SolidColorBrush brush_expire1;
        private SolidColorBrush brush_expire2;
        private SolidColorBrush brush_d1d1d1;
        private SolidColorBrush brush_2d2d30;
        public bool multiScreenVertical;
        private StackPanel stackPanel_app;
        private StackPanel stackPanel_app_mc;
        public int MiniMode;
        private double MainWindow_MinHeight;
        private double MainWindow_MinWidth;
        private double MainWindow_Height;
        private double MainWindow_Width;
        private double MainWindow_Top;
        private double MainWindow_Left;
        private const double MiniMode_Height = 60d;
        private const double MiniMode_Width = 700d;
        private Thumb ResizeLeft;
        private Thumb ResizeTop;
        private Thumb ResizeRight;
        private Thumb ResizeBottom;
        private Thumb ResizeTopLeft;
        private Thumb ResizeTopRight;
        private Thumb ResizeBottomRight;
        private Thumb ResizeBottomLeft;
        private Dictionary<MdiChild, int> dict_MdiChild_SelectedIndex;
        private int PackLogDays;
        private int BackupDays;
        private string ReportMonitorAlertHistoryFile;
        private string separator;
        private SystemMonitorSettingWindow systemMonitorWin;
        private List<double> list_alignmentHeightList;
        private List<double> list_alignmentWidthList;

        [DllImport("user32.dll", EntryPoint = "keybd_event", CallingConvention = CallingConvention.StdCall)]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        #endregion

        #region private variable

        private Puzzle.Predefine.Interfaces.II4FrameworkService _mssageSender;
        private Puzzle.Predefine.Interfaces.II4FrameworkService MssageSender
        {
            get
            {
                if (_mssageSender == null)
                {
                    _mssageSender = WidgetsContainerModule.ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.II4FrameworkService>();
                }
                return _mssageSender;
            }
        }

        private Predefine.Interfaces.Infrastructure.Config.IConfigStore _configStore;
        private Predefine.Interfaces.Infrastructure.Config.IConfigStore ConfigStore
        {
            get
            {
                if (_configStore == null)
                {
                    _configStore = WidgetsContainerModule.ContainerProvider.Resolve<Predefine.Interfaces.Infrastructure.Config.IConfigStore>();
                }
                return _configStore;
            }
        }

        #endregion

        private void ChangeWindowSizeInStartUp()
        {
            try
            {
                //固定視窗大小
                string[] cmdArgs = Environment.GetCommandLineArgs();
                bool isChildWindowArg = false;
                foreach (string s in cmdArgs)
                {
                    if (s.StartsWith(WINTYPE))
                    {
                        isChildWindowArg = true;
                        break;
                    }
                }
                if (!isChildWindowArg)
                {
                    int miniMode = 0;
                    int savedMiniMode = 0;
                    if (int.TryParse(TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8"), out savedMiniMode))
                    {
                        miniMode = savedMiniMode;
                    }
                    else
                    {
                        int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "1"), out miniMode);
                    }

                    if (miniMode == 1)
                    {
                        CommonLogs.Debug(this, "[ChangeWindowSizeInStartUp] minimode=1 --> do not change size");
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                        string workSpaceFile = fi.Directory.FullName + "\\WorkSpace\\page_last";
                        if (File.Exists(workSpaceFile))
                        {
                            try
                            {
                                var jObject = JsonConvert.DeserializeObject(File.ReadAllText(workSpaceFile)) as JObject;
                                double dHeight = 0;
                                double dWidth = 0;
                                int windowState = 0;
                                if (jObject["Height"] != null)
                                    double.TryParse((jObject["Height"]).ToString(), out dHeight);

                                if (jObject["Width"] != null)
                                    double.TryParse((jObject["Width"]).ToString(), out dWidth);

                                if (jObject["WindowState"] != null)
                                    int.TryParse((jObject["WindowState"]).ToString(), out windowState);

                                if (dHeight > 28 && dWidth > 160)
                                {
                                    CommonLogs.Debug(this, "[ChangeWindowSizeInStartUp] MainWindow.Height=" + dHeight);
                                    CommonLogs.Debug(this, "[ChangeWindowSizeInStartUp] MainWindow.Width=" + dWidth);
                                    Application.Current.MainWindow.Height = dHeight;
                                    Application.Current.MainWindow.Width = dWidth;
                                }
                                else
                                {
                                    CommonLogs.Debug(this, "[ChangeWindowSizeInStartUp] MainWindow.Height=" + dHeight + " --> do not change size");
                                    CommonLogs.Debug(this, "[ChangeWindowSizeInStartUp] MainWindow.Width=" + dWidth + " --> do not change size");
                                }
                                if (windowState == 2)
                                {
                                    CommonLogs.Debug(this, "[ChangeWindowSizeInStartUp] MainWindow.WindowState=" + WindowState.Maximized);
                                    Application.Current.MainWindow.WindowState = WindowState.Maximized;
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void PART_MdiContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var mdiContainer_width = PART_MdiContainer.ActualWidth;
            var mdiContainer_height = PART_MdiContainer.ActualHeight;
            TCoreAPI.Logger.Debug(this, "[PART_MdiContainer_SizeChanged] mdiContainer_width(" + mdiContainer_width  + ") mdiContainer_height(" + mdiContainer_height + ")");
        }

        private void MenuItem_help_Click2(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowHelpWindow", 0, "");
            }
            e.Handled = true;
        }

        private void GetVipApp2(string VIP_APP)
        {
            try
            {
                object ojson = JsonConvert.DeserializeObject(VIP_APP);
                if (ojson != null)
                {
                    var jObject = ojson as JObject;
                    if (jObject == null)
                        return;

                    foreach (JProperty item in jObject.Properties())
                    {
                        if (item.Name == "VIP_NAME")
                        {
                            VIP_NAME = item.Value.ToString();

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                            {
                                if (UserInfoView.self != null)
                                {
                                    UserInfoView.self.viewModel.VIP_NAME = item.Value.ToString();
                                }
                            }));
                        }
                        else if (item.Name == "DCoreExpireAt")
                        {
                            DCoreExpireAt_API = item.Value.ToString();

                            //obvaro 先不啟用 倒數視窗
                            if (!TCSystemName.StartsWith("obvaro"))
                            {
                                StartExpireTimer();
                            }
                        }
                        // 啟用 UseDirectX 功能
                        else if (item.Name == "UseDirectX")
                        {
                            if (item.Value.ToString() == "1")
                                _gobalSetting.UseDirectX = 1;
                            else
                                _gobalSetting.UseDirectX = 0;
                        }
                        //開啟我的證書管理
                        else if (item.Name == "CertificateManager")
                        {
                            string result = item.Value.ToString();
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                            {
                                if (result == "1")
                                {
                                    menuItem_CertificateManager.Visibility = Visibility.Visible;
                                }
                            }));
                        }
                        else if (item.Name == "RenderModeSoftwareOnly")
                        {
                            //由API決定是否使用RenderModeSoftwareOnly  0:不使用 1:使用
                            if (item.Value.ToString() == "1")
                            {
                                Common.DCoreVIP_RenderModeSoftwareOnly = "1";

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                                {
                                    //使用RenderModeSoftwareOnly
                                    Common.SetRenderModeSoftwareOnly(this);
                                }));
                            }
                        }
                        else if (item.Name == "BDMode")
                        {
                            if (item.Value.ToString() == "1")
                                _gobalSetting.BDMode = 1;

                            TCoreAPI.Util.WriteString("Common", "BDMode", _gobalSetting.BDMode.ToString(), UserSettingINI, "utf-8");
                        }
                        else
                        {
                            _gobalSetting.WidgetPermission[item.Name] = item.Value.ToString();
                        }
                    }

                    UpdateWidgetPermissionByPermanentData();

                    UpdateMenuItemByWidgetPermission();
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void I4F_MainWindowClose_Click(object sender, RoutedEventArgs e)
        {
            if (isChildWindow)
            {
                Application.Current.MainWindow.Close();
                return;
            }

            FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
            string userSettingPath = fi.Directory.FullName + @"\UserSetting.ini";
            string userSettingPath2 = I4Framework.Prop.AppGlobalRootPath + @"\UserSetting.ini";
            string CloseOption = TCoreAPI.Util.ReadString("AppManager", "CloseOption", "", userSettingPath2);

            if (TCSystemName.StartsWith("tc4") || TCSystemName.StartsWith("jalrelor"))
            {
                CloseOption = "1";
            }

            if (CloseOption != "1" && CloseOption != "2")
            {
                CloseOptionWindow wnd = new CloseOptionWindow();
                wnd.Owner = Application.Current.MainWindow;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.ShowDialog();
                if (wnd.DialogResult != null && wnd.DialogResult.Value == true)
                {
                    if (wnd.radioBtn_hide.IsChecked == true)
                    {
                        CloseOption = "1";
                    }
                    else if (wnd.radioBtn_close.IsChecked == true)
                    {
                        CloseOption = "2";
                    }

                    if (wnd.checkBox_doNotShowAgain.IsChecked == true)
                    {
                        TCoreAPI.Util.WriteString("AppManager", "CloseOption", CloseOption, userSettingPath2);

                        //通知DLL修改UserSetting.ini
                        TCoreAPI.Logger.Debug(this, "TopicPublish App_ChangeCloseOption");
                        object publishResult = null;
                        TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_ChangeCloseOption", 0, "", ref publishResult);
                    }
                }
                else
                {
                    return;
                }
            }

            if (CloseOption == "1")
            {
                Application.Current.MainWindow.Close();
            }
            else if (CloseOption == "2")
            {
                _quoteService.TopicPublish("App_AppManagerConsole", 0, "SYSTEM_EXIT_FORCE");            
            }
        }
        #region event handler

        private void OnUpdateOpenedWidgetItem(object obj)
        {
            var mdiChild = obj as MdiChild;
            if (mdiChild != null) 
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                {
                    try
                    {
                        var title = mdiChild.Title;
                        var startUpParam = "";
                        if (dict_StartUpParam.ContainsKey(title))
                        {
                            startUpParam = dict_StartUpParam[title];
                        }

                        if (mdiChild.IsDetach)
                        {
#if DEBUG
                            CommonLogs.Debug(this, "[OnUpdateOpenedWidgetItem][IsDetach] currentThreadid(" + Environment.CurrentManagedThreadId + ") mdiChild(" + mdiChild + ") ContentType(" + mdiChild.ContentType + ")");
#endif
                            for (int i = 0; i < mdiChild.RegionTypeList.Count; i++)
                            {
                                var RegionType = mdiChild.RegionTypeList[i].ToString();
                                var mdiFrameworkElement = mdiChild.ItemsSource[i];

                                var temp_widget = mdiFrameworkElement as TempWidget;
                                if (temp_widget != null)
                                {
                                    //Tmp多絕掉WidgetTypes.TempWidget避免記憶體溢位
                                    dict_RegionTypeView[RegionType + startUpParam].Remove(temp_widget);
                                    dict_RegionTypeView[RegionType + startUpParam].Remove(temp_widget.RealContent);
                                }
                                else
                                {
                                    dict_RegionTypeView[RegionType + startUpParam].Remove(mdiFrameworkElement);
                                }

                                UpdateOpenedWidgetItem(title, RegionType, null);
                            }
                        }
                        else
                        {
#if DEBUG
                            CommonLogs.Debug(this, "[OnUpdateOpenedWidgetItem] currentThreadid(" + Environment.CurrentManagedThreadId + ") mdiChild(" + mdiChild + ") ContentType(" + mdiChild.ContentType + ")");
#endif
                            for (int i = 0; i < mdiChild.RegionTypeList.Count; i++)
                            {
                                var mdiFrameworkElement = mdiChild.ItemsSource[i];
                                var RegionType = mdiChild.RegionTypeList[i].ToString();

                                if (!dict_RegionTypeView.ContainsKey(RegionType + startUpParam))
                                {
                                    dict_RegionTypeView[RegionType + startUpParam] = new List<FrameworkElement>();
                                }

                                dict_RegionTypeView[RegionType + startUpParam].Add(mdiFrameworkElement);

                                UpdateOpenedWidgetItem(title, RegionType, mdiFrameworkElement);
                                
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        CommonLogs.Error(this, e);
                    }

                }));
            }
        }

        #endregion //event handler
    }
}
