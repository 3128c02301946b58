using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WidgetsContainer.ViewModels;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Created by the workspace start once the modules are initialized: takes the menu and the global
        /// setting from the container, sets up the lists, files and channels the rest of the class reads,
        /// joins the MDI windows' channels and builds the markup; the rest is set up when the control is loaded.
        /// </summary>
        public WidgetsContainerControl()
        {
            self = this;
            sync = SynchronizationContext.Current;
            menuManagerFactory = WidgetsContainerModule.ContainerProvider.Resolve<IMenuManagerFactory>();
            menuManager = menuManagerFactory.FetchMenuManager();
            _gobalSetting = WidgetsContainerModule.ContainerProvider.Resolve<IGobalSetting>();
            viewModel = new WidgetsContainerControlViewModel();
            ToolWindowRegionTypes = new string[0];
            _OpenInDetachWindowRegionTypes = new[] { "IVRankList" };
            OpenInDetachWindowRegionTypes = new List<string>(_OpenInDetachWindowRegionTypes);
            BDMode_widgets = new[] { "ForwardExchangeView", "AmendSAPForward", "TradeView-BDForward", "OrderCenterView-BDForward", "OrderCenterView-BDSAPForward", "RiskView-BDForward", "StatementView-BDForward", "OrderSummaryView-BDForward" };
            favoritesSeparator = new Separator();
            stackPanel_app = new StackPanel();
            stackPanel_app_mc = new StackPanel();
            menuItemMap = new Dictionary<string, object>();
            menuContextMap = new Dictionary<Type, Puzzle.Predefine.Domains.Menu.MenuContext>();
            childGuidHashSet = new HashSet<string>();
            list_process_exist_section = new List<string>();
            list_popup = new List<Popup>();
            list_menu_apps = new List<MenuItem>();
            list_menu_apps2 = new List<MenuItem>();
            list_menu_apps_mc = new List<MenuItem>();
            list_menu_apps_mc2 = new List<MenuItem>();
            dict_mc_exe_name = new Dictionary<string, string>();
            queue_openFlashOrderBox = new ConcurrentQueue<Tuple<object, bool, bool, MdiChild>>();
            list_all_region_type = new List<string>();
            list_widget_menu = new List<MenuItem>();
            dict_from_mdiChild = new Dictionary<MdiChild, MdiChild>();
            list_flashOrderBox = new List<MdiChild>();
            list_flashOrderBox_detach = new List<MdiChild>();
            dict_widget_settingString = new Dictionary<object, string>();
            dict_child_window_name = new Dictionary<string, string>();
            list_silent_window_pid = new List<string>();
            dict_MdiChild_SelectedIndex = new Dictionary<MdiChild, int>();
            list_alignmentHeightList = new List<double>();
            list_alignmentWidthList = new List<double>();
            // The workspace's files sit in the WorkSpace folder next to the entry exe, as its layouts and pages do.
            string workSpaceDir = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + "\\WorkSpace\\";
            UserSettingINI = workSpaceDir + "UserSetting.ini";
            // The workspace saved at close and loaded at start: Layout.ini's "last" section, whose main page is the
            // page SavePage(true) names "last" (LayoutSettingWindow and the recent lists leave this section out).
            workSpaceName_last = "last";
            // No layout is loading yet, so a page may be saved (DoSavePage); LoadLayout clears this while its widgets resolve.
            isLayoutLoadedOK = true;
            win_position_file = workSpaceDir + "TempData.ini";
            ReportMonitorAlertHistoryFile = workSpaceDir + "ReportMonitorAlertHistory.txt";
            Master2_MenuStyle = I4Framework.Func.GetAppGlobalPermanentData("Master2_MenuStyle", "0");
            // The channels between the MDI windows and the workspace (MdiChild.AccountsAndChannels InitializeEventPlatform).
            var factory = WidgetsContainerModule.EventPlatformFactory;
            addWidgetToMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_MdiContainerAddWidget_ToMdiChild);
            addWidgetToMdiPlatform.Subscribe(OnResolveWidget);
            closeWidgetByMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_CloseWidgetByMdi);
            closeWidgetByMdiPlatform.Subscribe(OnCloseWidget);
            setMdiChildFocusPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SetMdiChildFocus);
            setMdiChildFocusPlatform.Subscribe(OnSetMdiChildFocus);
            closeMdiChildByMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_CloseMdiChildByMdiContainer);
            closeMdiChildByMdiPlatform.Subscribe(OnCloseMdiChild);
            updateOpenedWidgetItemByMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_UpdateOpenedWidgetItemByMdi);
            updateOpenedWidgetItemByMdiPlatform.Subscribe(OnUpdateOpenedWidgetItem);
            sendProfileDataPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SendProfileDataList);
            sendProfileDataPlatform.Subscribe(OnSendProfileData);
            showProductSelectorWindowPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_ShowProductSelectorWindow);
            showProductSelectorWindowPlatform.Subscribe(OnShowProductSelectorWindow);
            selectSymbolPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.ProductSelectorChannel);
            sendStatisticsDataPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.FlashOrderBox_SendStatisticsData);
            sendStatisticsDataPlatform.Subscribe(OnSendStatisticsData);
            SilentModePlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.SilentMode);
            addWidgetToMdiEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_WidgetContainerAddWidget_ToMdiContainer);
            closeMdiChildByWidgetContainerEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_CloseMdiChildByWidgetContainer);
            changeModeByWidgetContainerEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_ChangeMode);
            InitializeComponent();
            DataContext = viewModel;
            // The member panel (name, logout and exit, API switch) the main window's buttons show (bl, on load).
            new UserInfoView { parent = this };
        }
    }
}
