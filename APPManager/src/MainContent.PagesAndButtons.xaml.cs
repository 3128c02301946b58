/*
 * Routes navigation for the app manager's main content and wires its title-bar controls. ShowPage
 * switches pages in one of three modes chosen by the shared NewAppManager and MainWindowPostfix
 * strings; in mode "4" it opens separate windows and keeps them in fields for reuse instead of
 * swapping Context.Content. UserControl_Loaded runs its setup once: it adjusts the main window
 * layout, sets menu visibility from global permanent-data flags, attaches title-bar handlers found
 * by name on MainWindow, shows the first page and seeds category items. The close, logout, back,
 * logo, feedback and unlock handlers attached there share the cached btn_back, btn_unlock and
 * passwordBox_unlock fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.IO.MemoryMappedFiles;
using System.Net.NetworkInformation;
using System.Data.OleDb;
using Newtonsoft.Json.Linq;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using APPManager.SystemManager;
using static I4Framework.Define;
using static I4Framework.Func;
using static I4Framework.Prop;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region 跳轉頁面

        /// <summary>
        /// p1 picks the page group and p2 the sub-page inside group 3. brokerName and account, when
        /// both are non-empty, open that account's info page after group 3 is shown. centerWindow
        /// only affects the app-store window in mode "4". A p1 value with no matching case leaves
        /// the current content unchanged. Every exception is logged and swallowed, so callers never
        /// see a failure.
        /// </summary>
        public void ShowPage(int p1 = 1, int p2 = 1, string brokerName = "", string account = "", bool centerWindow = true)
        {
            try
            {
                // Every call resets all three menu buttons to their unselected style, then marks
                // the chosen one as selected. For p1 values 1 to 3 exactly one button ends up
                // selected; any other p1 leaves all three unselected and the content unchanged.
                if (NewAppManager == "1")
                {
                    MenuBar.btn1.Style = GetResource("APPM.MenuItem1") as Style;
                    MenuBar.btn2.Style = GetResource("APPM.MenuItem2") as Style;
                    MenuBar.btn3.Style = GetResource("APPM.MenuItem3") as Style;

                    switch (p1)
                    {
                        case 1:
                            Context.Content = page1_2;
                            MenuBar.btn1.Style = GetResource("APPM.MenuItem1_Selected") as Style;
                            break;

                        case 2:
                            Context.Content = page2_2;
                            MenuBar.btn2.Style = GetResource("APPM.MenuItem2_Selected") as Style;
                            break;

                        case 3:
                            {
                                // The sub-page is chosen on page3_2 before it becomes the content,
                                // so it first appears already on p2.
                                page3_2.ShowPage(p2);
                                Context.Content = page3_2;

                                // Queued at ContextIdle, so it runs after ShowPage has returned
                                // and after higher-priority dispatcher work such as the content
                                // switch's layout. Because it runs later, exceptions inside it are
                                // caught by its own try, not by ShowPage's outer one.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        // Broker names match by substring and accounts match
                                        // exactly; brokerName "AB" matches an item whose
                                        // brokerName is "ABC". Both panels are searched, and break
                                        // only ends the current loop, so a match in each panel
                                        // calls JumpIntoAccountInfoPage twice.
                                        if (brokerName != "" && account != "")
                                        {
                                            foreach (AccountListItem item in TradeAccount.self.stackPanel1.Children)
                                            {
                                                if (item.brokerName.Contains(brokerName) && item.account == account)
                                                {
                                                    item.JumpIntoAccountInfoPage();
                                                    break;
                                                }
                                            }

                                            foreach (AccountListItem item in TradeAccount.self.stackPanel2.Children)
                                            {
                                                if (item.brokerName.Contains(brokerName) && item.account == account)
                                                {
                                                    item.JumpIntoAccountInfoPage();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }));
                            }
                            // The selected style is set at once, before the queued account lookup
                            // runs.
                            MenuBar.btn3.Style = GetResource("APPM.MenuItem3_Selected") as Style;
                            break;
                    }
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    if (MenuBar2.self != null)
                    {
                        // Reset state: the *_2 buttons are shown and btn1/btn2 are hidden. Cases 1
                        // and 2 swap their own pair back; case 3 leaves both pairs in the reset
                        // state.
                        MenuBar2.self.btn1_2.Visibility = Visibility.Visible;
                        MenuBar2.self.btn2_2.Visibility = Visibility.Visible;
                        MenuBar2.self.btn1.Visibility = Visibility.Collapsed;
                        MenuBar2.self.btn2.Visibility = Visibility.Collapsed;

                        switch (p1)
                        {
                            case 1:
                                // In mode "4", pages 1 and 2 open in the separate appStoreWin, and
                                // Context of this control is not changed.
                                if (MainWindowPostfix == "4")
                                {
                                    // page1 is used only when AppListURL is empty for a non-M2
                                    // EvviViaOEM edition; every other case gets page1_3.
                                    if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                                    {
                                        appStoreWin.Context.Content = page1;
                                    }
                                    else
                                    {
                                        appStoreWin.Context.Content = page1_3;
                                    }
                                    // Setting Topmost true and then false brings the window in
                                    // front of others without keeping it pinned above them
                                    // afterwards.
                                    appStoreWin.Topmost = true;
                                    appStoreWin.Show();
                                    appStoreWin.Activate();
                                    appStoreWin.Topmost = false;
                                    // centerWindow is checked only for the app-store window; the
                                    // windows opened in case 3 are always placed on the current
                                    // screen.
                                    if (centerWindow) Common.ShowWindowInCurrentScreen(appStoreWin);
                                }
                                else
                                {
                                    Context.Content = page1_3;
                                }

                                MenuBar2.self.btn1.Visibility = Visibility.Visible;
                                MenuBar2.self.btn1_2.Visibility = Visibility.Collapsed;
                                break;

                            case 2:
                                if (MainWindowPostfix == "4")
                                {
                                    appStoreWin.Context.Content = page2_2;
                                    appStoreWin.Topmost = true;
                                    appStoreWin.Show();
                                    appStoreWin.Activate();
                                    appStoreWin.Topmost = false;
                                    if (centerWindow) Common.ShowWindowInCurrentScreen(appStoreWin);
                                }
                                else
                                {
                                    Context.Content = page2_2;
                                }

                                MenuBar2.self.btn2.Visibility = Visibility.Visible;
                                MenuBar2.self.btn2_2.Visibility = Visibility.Collapsed;
                                break;

                            case 3:
                                if (MainWindowPostfix == "4")
                                {
                                    // p2 1 opens the connection window, p2 2 the quote window, and
                                    // any other value a settings window. Each cached window is
                                    // reused unless it is null or no longer loaded. A WPF Window
                                    // that has been closed cannot be shown again, so a closed one
                                    // is replaced with a new instance.
                                    if (p2 == 1)
                                    {
                                        if (connWin == null || !connWin.IsLoaded)
                                        {
                                            connWin = new SystemManager.ConnectionWindow();
                                        }
                                        connWin.Topmost = true;
                                        connWin.Show();
                                        connWin.Activate();
                                        connWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(connWin);
                                    }
                                    else if (p2 == 2)
                                    {
                                        if (quoteWin == null || !quoteWin.IsLoaded)
                                        {
                                            quoteWin = new SystemManager.QuoteAccountWindow();
                                        }
                                        quoteWin.Topmost = true;
                                        quoteWin.Show();
                                        quoteWin.Activate();
                                        quoteWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(quoteWin);
                                    }
                                    else
                                    {
                                        // The settings window is chosen this way:
                                        // DoNotShowMainWindow "1" gives SettingWindow; otherwise
                                        // the TW version type gives AllSettingWindow. For other
                                        // version types, the TCSystemName prefix check or the
                                        // matching version type gives SettingWindow, and anything
                                        // else gives AllSettingWindow.
                                        if (Common.version_type == Common.VersionType.TW)
                                        {
                                            if (DoNotShowMainWindow == "1")
                                            {
                                                if (settingWin == null || !settingWin.IsLoaded)
                                                {
                                                    settingWin = new SystemManager.SettingWindow();
                                                }
                                                settingWin.Show();
                                                settingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(settingWin);
                                            }
                                            else
                                            {
                                                if (allSettingWin == null || !allSettingWin.IsLoaded)
                                                {
                                                    allSettingWin = new SystemManager.AllSettingWindow();
                                                }
                                                // ChangeSettingSection(2, -1) runs on every call, so
                                                // a reused AllSettingWindow is reset to that section
                                                // each time it is shown.
                                                allSettingWin.ChangeSettingSection(2, -1);
                                                allSettingWin.Show();
                                                allSettingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(allSettingWin);
                                            }
                                        }
                                        else
                                        {
                                            if (DoNotShowMainWindow == "1")
                                            {
                                                if (settingWin == null || !settingWin.IsLoaded)
                                                {
                                                    settingWin = new SystemManager.SettingWindow();
                                                }
                                                settingWin.Show();
                                                settingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(settingWin);
                                            }
                                            else if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                            {
                                                // 此版本使用 SettingWindow，因不用顯示 AllSettingWindow 之主功能項目
                                                if (settingWin == null || !settingWin.IsLoaded)
                                                {
                                                    settingWin = new SystemManager.SettingWindow();
                                                }
                                                settingWin.Show();
                                                settingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(settingWin);
                                            }
                                            else
                                            {
                                                if (allSettingWin == null || !allSettingWin.IsLoaded)
                                                {
                                                    allSettingWin = new SystemManager.AllSettingWindow();
                                                }
                                                allSettingWin.ChangeSettingSection(2, -1);
                                                allSettingWin.Show();
                                                allSettingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(allSettingWin);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Outside mode "4", group 3 behaves as in NewAppManager "1":
                                    // the sub-page is set, and the account lookup is deferred to
                                    // ContextIdle with the same substring and exact-match rules.
                                    page3_2.ShowPage(p2);
                                    Context.Content = page3_2;

                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                    {
                                        try
                                        {
                                            if (brokerName != "" && account != "")
                                            {
                                                foreach (AccountListItem item in TradeAccount.self.stackPanel1.Children)
                                                {
                                                    if (item.brokerName.Contains(brokerName) && item.account == account)
                                                    {
                                                        item.JumpIntoAccountInfoPage();
                                                        break;
                                                    }
                                                }

                                                foreach (AccountListItem item in TradeAccount.self.stackPanel2.Children)
                                                {
                                                    if (item.brokerName.Contains(brokerName) && item.account == account)
                                                    {
                                                        item.JumpIntoAccountInfoPage();
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                    }));
                                }
                                break;
                        }
                    }

                    // In this mode the back button is disabled after every navigation, whatever p1
                    // was.
                    EnableBackButton(false);
                }
                else
                {
                    // Legacy mode: each p1 maps directly to a page field. p1 1 shows page3 instead
                    // of page1 when ShowApps is "0". p1 2 has no case and changes nothing. The
                    // menu styles and the back button are not touched.
                    switch (p1)
                    {
                        case 1:
                            if (ShowApps == "0")
                            {
                                Context.Content = page3;
                            }
                            else
                            {
                                Context.Content = page1;
                            }
                            break;

                        case 3:
                            Context.Content = page3;
                            break;

                        case 4:
                            Context.Content = page4;
                            break;

                        case 5:
                            Context.Content = page5;
                            break;

                        case 6:
                            Context.Content = page6;
                            break;

                        case 7:
                            Context.Content = page7;
                            break;

                        case 8:
                            Context.Content = page8;
                            break;

                        case 9:
                            Context.Content = page9;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The search depends on the mode. In modes "2" and "4" it scans list_appListItemBig2 and
        /// calls GoToInfoPage on the first item whose appId matches. NewAppManager "1" does
        /// nothing. Otherwise it scans AppList.self's two panels in order and stops at the first
        /// match. An appid with no match has no effect.
        /// </summary>
        public void ShowAppInfoPage(string appid)
        {
            if (NewAppManager == "2" || MainWindowPostfix == "4")
            {
                foreach (AppListItemBig2 item in list_appListItemBig2)
                {
                    if (item.appId == appid)
                    {
                        item.GoToInfoPage();
                        break;
                    }
                }
            }
            else if (NewAppManager != "1")
            {
                foreach (object item in AppList.self.stackPanel1.Children)
                {
                    // The panels also hold other children, such as the AppListCategoryItem entries
                    // added in UserControl_Loaded, so the as-cast and null check skip anything
                    // that is not an AppListItem.
                    AppListItem appListItem = item as AppListItem;

                    if (appListItem != null && appListItem.appId == appid)
                    {
                        appListItem.GoInfoPage();
                        return;
                    }
                }

                foreach (object item in AppList.self.stackPanel2.Children)
                {
                    AppListItem appListItem = item as AppListItem;

                    if (appListItem != null && appListItem.appId == appid)
                    {
                        appListItem.GoInfoPage();
                        return;
                    }
                }
            }
        }
        #endregion


        #region 「MainContent」UserControl_Loaded

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// visual tree. The isLoaded guard keeps the handler subscriptions below from being added
        /// again, which would otherwise make one click run a handler several times.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isLoaded)
                {
                    // isLoaded is set before any work. An exception part-way through is logged by
                    // the outer catch, and the rest of the setup never runs on a later Loaded.
                    isLoaded = true;
                    PlaceStatusBar();

                    if (Common.version_type == Common.VersionType.TW)
                    {
                        // WorkSpace 功能，將必要更動直接寫在主程式
                        Application.Current.MainWindow.MinWidth = 510;  // 設定為原主程式最小寬度

                        // Each FindName result is null-checked, so a missing element is skipped.
                        // RowDefinitions[2] and [3] are indexed directly, so main_grid needs at
                        // least four rows; with fewer, the exception ends the whole setup through
                        // the outer catch.
                        Grid main_grid = MainWindow.FindName("main_grid") as Grid;
                        if (main_grid != null)
                        {
                            main_grid.RowDefinitions[2].Height = new GridLength(0);  // Status Bar 高度設定為 0
                            main_grid.RowDefinitions[2].MinHeight = 0;
                            main_grid.RowDefinitions[3].Height = new GridLength(0);  // Border 高度設定為 0
                            main_grid.RowDefinitions[3].MinHeight = 0;
                        }

                        Frame main_frame = MainWindow.FindName("main_frame") as Frame;
                        if (main_frame != null)
                        {
                            main_frame.Margin = new Thickness(-2, 0, -2, -2);  // Main Frame 的 margin 設定為 -2，避免左右兩方加留白
                        }

                        Border border_bottom = MainWindow.FindName("border_bottom") as Border;
                        if (border_bottom != null)
                        {
                            border_bottom.Visibility = Visibility.Collapsed;  // 將 Boarder 隱藏
                        }

                        Border border_status = MainWindow.FindName("border_status") as Border;
                        if (border_status != null)
                        {
                            border_status.Visibility = Visibility.Collapsed;  // 將原主程式 StatusBar 隱藏
                            // A WPF element can have only one parent. The Add into myGrid2 below
                            // succeeds only if StatusBar.self is no longer attached elsewhere,
                            // which clearing the border's Child provides when it held that
                            // element.
                            border_status.Child = null;

                            if (StatusBar.self != null)
                            {
                                StatusBar.self.Margin = new Thickness(0, 0, 0, 0);  // 把原加在 AppManager 左右兩方的 margin 拿掉
                                Grid.SetColumn(StatusBar.self, 0);     // 將元件放在左邊
                                Grid.SetColumnSpan(StatusBar.self, 3); // 將元件 Column Span 設為 3

                                myGrid2.Children.Add(StatusBar.self);  // 將元件加入 MyGrid2 內
                            }
                        }

                        if (MainWindowExpander.self != null)
                        {
                            MainWindowExpander.self.Visibility = Visibility.Visible;
                        }
                    }
                    // Each flag below is read from global permanent data and compared with the
                    // exact string "1", so values such as "true" or " 1" count as off. Flags that
                    // default to "1" show their item unless set otherwise; flags that default to
                    // "0" hide it unless set to "1".
                    if (MainWindowPostfix == "4")
                    {
                        RestoreWindowSize();
                        RestoreWindowPosition();

                        // These items are made visible here, but the TCSystemName prefix blocks
                        // further down run later and can collapse them again, so the order of
                        // these blocks decides the final state.
                        if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                        {
                            if (Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0", false) == "1")
                            {
                                menuItem_mcgo_setting.Visibility = Visibility.Visible;
                            }
                            separator_mc_command.Visibility = Visibility.Visible;
                            menuItem_mc_alertTopic.Visibility = Visibility.Visible;
                            menuItem_mc_changeHot.Visibility = Visibility.Visible;
                        }
                        if (Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                        }
                        // The menu item is removed from main_menu before it is added to
                        // menu_setting. A MenuItem can belong to only one ItemsControl, so adding
                        // it first would throw.
                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                            main_menu.Items.Remove(menu_systemSetting);
                            menu_setting.Items.Add(menu_systemSetting);
                        }
                        if (Func.GetAppGlobalPermanentData("EnableLayout", "0", false) == "1")
                        {
                            menu_layout.Visibility = Visibility.Visible;
                            // Layouts are imported only when the layout menu is enabled.
                            ImportLayouts();
                        }
                        else
                        {
                            menu_layout.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "1")
                        {
                            menuItem_risk_setting.Visibility = Visibility.Visible;
                            menuItem_risk_setting2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            menuItem_risk_setting2.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
                        {
                            menuItem_chasing_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_chasing_setting.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableCommissionSetting", "0", false) == "1")
                        {
                            menuItem_commission_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_commission_setting.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "1")
                        {
                            menu_sliced.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menu_sliced.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1", false) == "1")
                        {
                            menuItem_invest_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_invest_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0", false) == "1")
                        {
                            menuItem_adjusted_price_setting.Visibility = Visibility.Visible;
                            // adjustedPriceSetting is created only when this flag is "1". Code
                            // that uses it must allow for it not having been created here.
                            adjustedPriceSetting = new AdjustedPriceSetting();
                        }
else
                        {
                            menuItem_adjusted_price_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1", false) == "1")
                        {
                            menuItem_market_convert_setting.Visibility = Visibility.Visible;
                            menuItem_market_convert_setting2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_market_convert_setting.Visibility = Visibility.Collapsed;
                            menuItem_market_convert_setting2.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableGeneralSetting", "1", false) == "1")
                        {
                            menuItem_general_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_general_setting.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableTradePreference", "1", false) == "1")
                        {
                            menuItem_trade_preference.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_trade_preference.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableQuotePreference", "1", false) == "1")
                        {
                            menuItem_quote_preference.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_quote_preference.Visibility = Visibility.Collapsed;
                        }

                        // This block runs after the visibility flags above, so its collapses
                        // override any Visible set earlier for these items.
                        if (TCSystemName.StartsWith("MCTraderSYTAVO"))
                        {
                            //不顯示上下線
                            menu_connections.Visibility = Visibility.Collapsed;
                            //帳號群組
                            menu_account_group.Visibility = Visibility.Collapsed;
                            //風控設定不顯示
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            //不顯示訂閱Topic
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;
                            //不顯示切換HOT
                            menuItem_mc_changeHot.Visibility = Visibility.Collapsed;
                        }

                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            //10月改版不顯示呼叫/切換HOT，不顯示訂閱Topic
                            separator_mc_command.Visibility = Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = Visibility.Collapsed;
                        }

                        // For the TW version type, menu_systemUpdate moves to main_menu2, and
                        // menu_appstore moves to the front of menu_apps2. Add on an empty menu and
                        // Insert(0) on a non-empty one both leave it first.
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            // 系統更新
                            main_menu.Items.Remove(menu_systemUpdate);
                            main_menu2.Items.Add(menu_systemUpdate);

                            // App Store Menu
                            menu_apps.Items.Remove(menu_appstore);
                            if (menu_apps2.Items.Count == 0)
                            {
                                menu_apps2.Items.Add(menu_appstore);
                            }
                            else
                            {
                                menu_apps2.Items.Insert(0, menu_appstore);
                            }
                        }

                        // 實戰組合管理
                        if (Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1", false) != "1")
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                            menu_account_group_tc.Visibility = Visibility.Collapsed;
                        }

                        // 操作手冊
                        if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("HelpSite1", "", false)))
                        {
                            menu_web_site_tc.Visibility = Visibility.Collapsed;
                        }

                        // The file name is appended with no separator, so AppRootPath must already
                        // end with one for the check to find the file.
                        if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        {
                            menu_test.Visibility = Visibility.Visible;
                        }
                    }

                    #region 標題列

                    // Title-bar elements live in MainWindow, not in this control, so they are
                    // looked up by name there. btn_back, btn_unlock and passwordBox_unlock are
                    // kept in fields so later calls such as EnableBackButton can reach them.
                    Image image_logo = MainWindow.FindName("image_logo") as Image;
                    if (image_logo != null)
                    {
                        image_logo.MouseLeftButtonUp += image_logo_MouseLeftButtonUp;
                    }

                    Button btn_close = MainWindow.FindName("TCM_MainWindowClose") as Button;
                    if (btn_close != null)
                    {
                        btn_close.Click += btn_close_Click;
                    }

                    btn_back = MainWindow.FindName("btn_back") as Button;
                    if (btn_back != null)
                    {
                        btn_back.Click += btn_back_Click;
                    }

                    btn_unlock = MainWindow.FindName("TCM_btn_unlock") as Button;
                    if (btn_unlock != null)
                    {
                        btn_unlock.Click += btn_unlock_Click;
                    }

                    passwordBox_unlock = MainWindow.FindName("text_password") as PasswordBox;
                    if (passwordBox_unlock != null)
                    {
                        passwordBox_unlock.KeyDown += passwordBox_lock_KeyDown;
                    }

                    Button btn_exit = MainWindow.FindName("btn_logout") as Button;
                    if (btn_exit != null)
                    {
                        btn_exit.Click += btn_exit_Click;
                    }

                    Image image_feedback = MainWindow.FindName("image_feedback") as Image;
                    if (image_feedback != null)
                    {
                        image_feedback.MouseLeftButtonUp += image_feedback_MouseLeftButtonUp;
                    }
                    TextBlock text_feedback = MainWindow.FindName("text_feedback") as TextBlock;
                    if (text_feedback != null)
                    {
                        text_feedback.MouseLeftButtonUp += text_feedback_MouseLeftButtonUp;
                    }

                    #endregion

                    // ShowPage(3) uses p2's default of 1, so in mode "4" it opens the connection
                    // window rather than changing content. In mode "4" with ShowApps not "0", no
                    // page is shown here at all.
                    if (ShowApps ==  "0")
                    {
                        ShowPage(3);
                    }
                    else if (MainWindowPostfix != "4")
                    {
                        ShowPage(1);
                    }

                    // Each accepted entry adds one collapsed category item to each panel, appended
                    // after existing children in list order. cate and the text keep the raw entry,
                    // so "05" passes the check as 5 but is stored as "05".
                    if (AppList.self != null && AppCategoryOrder != "")
                    {
                        string[] categoryOrderArray = AppCategoryOrder.Split(',');
                        for (int i = 0; i < categoryOrderArray.Length; i++)
                        {
                            AppListCategoryItem newItem1 = new AppListCategoryItem();
                            AppListCategoryItem newItem2 = new AppListCategoryItem();
                            // Entries that are not integers, including the blank left by a
                            // trailing comma, add nothing. Entries of zero or below
                            // add nothing, so "3,0,5" adds category items for 3 and 5 only.
                            int cateNum;
                            if (Int32.TryParse(categoryOrderArray[i], out cateNum) && cateNum > 0)
                            {
                                newItem1.cate = categoryOrderArray[i];
                                newItem2.cate = categoryOrderArray[i];
                                newItem1.text.Text = categoryOrderArray[i];
                                newItem2.text.Text = categoryOrderArray[i];
                                newItem1.Visibility = Visibility.Collapsed;
                                newItem2.Visibility = Visibility.Collapsed;

                                AppList.self.stackPanel1.Children.Add(newItem1);
                                AppList.self.stackPanel2.Children.Add(newItem2);
                            }
                        }
                    }

                    // 檢查是否為新版 App Store
                    try
                    {
                        // MainWindowPostfix is re-read here, after the checks above have already
                        // used the value it held before this point. This inner try keeps a failure
                        // here logged on its own.
                        MainWindowPostfix = GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = GetAppCommonProperty("AppExtendedResources", "").ToString();

                        if (MainWindowPostfix == "4")
                        {
                            // In mode "4", the title bar gets a mouse-down handler and the
                            // close-system button is hooked. Like the other subscriptions, this
                            // happens once because of the isLoaded guard.
                            FrameworkElement border = MainWindow.FindName("I4F_MainWindowTitleBar") as FrameworkElement;
                            if (border != null)
                            {
                                border.MouseLeftButtonDown += borderGrid_MouseLeftButtonDown;
                            }

                            Button btn_Close = MainWindow.FindName("btn_closeSystem") as Button;
                            if (btn_Close != null)
                            {
                                btn_Close.Click += btn_closeSystem_Click;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion



        #region 「ApplicationTitle」btn_closeSystem_Click()

        /// <summary>
        /// Outside mode "4", the close button always terminates the system. In mode "4", a saved or
        /// chosen close option decides between hiding the main window and terminating.
        /// </summary>
        private void btn_closeSystem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindowPostfix == "4")
                {
                    #region 按住ctrl不跳出訊息關閉
                    // ModifierKeys is compared for equality, so only Ctrl on its own skips the
                    // prompt; Ctrl+Shift does not.
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        SystemLogger(LogStatus.INFO, this, new string[] { "CloseSystem from btn_closeSystem_Click 1" });
                        bool isSystemTerminate = true;

                        CloseSystem(
                            isSystemTerminate,
                            true,
                            true, true
                        );
                    }
                    else
                    #endregion
                    {
                        // The saved option comes from the user setting file, and IsTC4 forces "1"
                        // (hide) regardless of it. An empty value shows the prompt. Any value
                        // other than "", "1" or "2" falls through every branch and nothing
                        // happens.
                        string closeOption = Util.ReadString("AppManager", "CloseOption", "", user_setting_file);
                        if (Common.IsTC4)
                        {
                            closeOption = "1";
                        }


                        if (closeOption == "")
                        {
                            // The main window is grayed only while the modal dialog is open,
                            // because ShowDialog blocks until the dialog closes. The owner is set
                            // only when DoNotShowMainWindow is not "1".
                            GrayWindow(true);

                            CloseOptionWindow closeOptionWin = new CloseOptionWindow();
                            if (DoNotShowMainWindow != "1")
                            {
                                closeOptionWin.Owner = Application.Current.MainWindow;
                            }

                            if (MainWindowPostfix == "4")
                            {
                                closeOptionWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            closeOptionWin.ShowDialog();

                            GrayWindow(false);

                            // If the dialog is closed without a true result, the method returns
                            // and nothing is closed or hidden. If it is accepted with neither
                            // radio checked, closeOption stays empty and nothing below matches.
                            if (closeOptionWin.DialogResult.HasValue && closeOptionWin.DialogResult.Value)
                            {
                                if (closeOptionWin.radioBtn_hide.IsChecked.Value)
                                {
                                    closeOption = "1";
                                }
                                else if (closeOptionWin.radioBtn_close.IsChecked.Value)
                                {
                                    closeOption = "2";
                                }

                                // The chosen option is saved only when the checkbox is ticked, and
                                // the main program is told through the
                                // "AppManager_ChangeCloseOption" message. Otherwise the choice
                                // applies to this click only.
                                if (closeOptionWin.checkBox_doNotShowAgain.IsChecked.Value)
                                {
                                    Util.WriteString("AppManager", "CloseOption", closeOption, user_setting_file);
                                    Func.SendMessage(this, MessageType.Main, null, "AppManager_ChangeCloseOption");
                                }
                            }
                            else
                            {
                                return;
                            }
                        }

                        // "1" only hides the main window and the process keeps running; "2"
                        // terminates it through CloseSystem.
                        if (closeOption == "1")
                        {
                            Application.Current.MainWindow.Hide();
                        }
                        else if (closeOption == "2")
                        {
                            SystemLogger(LogStatus.INFO, this, new string[] { "CloseSystem from btn_closeSystem_Click 2" });
                            bool isSystemTerminate = true;

                            CloseSystem(
                                isSystemTerminate,
                                true,
                                true, true
                            );
                        }
                    }
                }
                else
                {
                    SystemLogger(LogStatus.INFO, this, new string[] { "CloseSystem from btn_closeSystem_Click 3" });
                    bool isSystemTerminate = true;

                    CloseSystem(
                        isSystemTerminate,
                        true,
                        true, true
                    );
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion


        #region 「ApplicationTitle」image_logo_MouseLeftButtonUp()

        /// <summary>
        /// The feedback text and the feedback image open the same FeedbackUrl, with the main window
        /// passed to ShowWebPage.
        /// </summary>
        private void text_feedback_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", "", false), false, false);
        }

        private void image_feedback_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", "", false), false, false);
        }

        /// <summary>
        /// HelpSite1 is read with the app's WebSite property as its default. An empty result opens
        /// nothing.
        /// </summary>
        private void image_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData("HelpSite1", GetAppProperty("WebSite", "").ToString(), false).ToString();
                if (url != "")
                {
                    // If starting the URL this way throws, the catch logs the error and tries
                    // again by passing the URL to iexplore.
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                string url = Func.GetAppGlobalPermanentData("HelpSite1", GetAppProperty("WebSite", "").ToString(), false).ToString();
                if (url != "")
                {
                    Process.Start("iexplore", url);
                }
            }
        }

        #endregion


        #region 「ApplicationTitle」btn_back、EnableBackButton

        //返回
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            // When the app info page is showing, ShowPage() with default arguments returns to page
            // group 1. The return skips the EnableBackButton call below, leaving the back button
            // to ShowPage.
            if (Context.Content == AppInfoPage2.self)
            {
                ShowPage();
                return;
            }
            else
            {
                // The Style is compared by reference, so it matches only when btn_trade holds that
                // very Style object. A match returns to page3, anything else to page4.
                Style style = GetResource("APPM.SystemSettingItem_Selected") as Style;
                if (SystemSettingPage.self.btn_trade.Style == style)
                {
                    SystemSettingPage.self.Context.Content = page3;
                }
                else
                {
                    SystemSettingPage.self.Context.Content = page4;
                }
            }

            EnableBackButton(false);
        }
        /// <summary>
        /// Does nothing until UserControl_Loaded has found btn_back, so it may be called before
        /// that. Any exception is logged rather than thrown.
        /// </summary>
        public void EnableBackButton(bool isEnabled)
        {
            try
            {
                if (btn_back != null)
                {
                    btn_back.IsEnabled = isEnabled;
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion


        #region 「ApplicationTitle」btn_exit_Click()

        //登出
        public void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SystemLogger(LogStatus.INFO, this, new string[] { "[btn_exit_Click] start" });

                // Every window except the main one is hidden, not closed, before either the Ctrl
                // close or the logout path runs.
                foreach (Window child in Application.Current.Windows)
                {
                    if (child != Application.Current.MainWindow)
                    {
                        child.Hide();
                    }
                }

                #region 按住ctrl不跳出訊息關閉
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    SystemLogger(LogStatus.INFO, this, new string[] { "CloseSystem from btn_exit_Click" });
                    bool isSystemTerminate = true;

                    CloseSystem(
                        isSystemTerminate,
                        true,
                        true, true
                    );
                }
                else
                #endregion
                {
                    // Before logging out in modes "1", "2" and "4", each small app item whose
                    // cancel button is visible and enabled has its cancel handler run.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        // 登出失敗，兩分鐘後出現「連線逾時」訊息
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if (item.btn_cancel.Visibility == Visibility.Visible && item.btn_cancel.IsEnabled == true)
                            {
                                // The handler is called with null sender and event args, so
                                // btn_cancel_Click must not depend on them.
                                item.btn_cancel_Click(null, null);
                            }
                        }
                    }

                    SystemLogger(LogStatus.INFO, this, new string[] { "[btn_exit_Click] call TCLogInOut" });
                    // Logout goes through TCLogInOut with true and -1; it runs only when Ctrl is
                    // not held alone.
                    TCLogInOut(true, -1);
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion


        #region 鍵盤事件 (passwordBox_lock)

        /// <summary>
        /// Pressing Enter in the unlock password box runs the same code as clicking the unlock
        /// button, with null arguments. Other keys are ignored, and any exception is logged.
        /// </summary>
        private void passwordBox_lock_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
                {
                    btn_unlock_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
    }
}
