/*
 * Builds the container window's menu bar and keeps its recent-page and recent-layout lists.
 * InitializeMenu works in stages: for a main window it adds saved pages and a restore entry to
 * File and shows setting items by permission and app-wide flags. For every window it then takes
 * the widget menus from the menu manager, applies widget_menu.txt overrides, fills the region-type
 * lookups and moves the menus onto the top-level bar. Recent names live as comma lists in
 * WorkSpace\UserSetting.ini: SaveRecent writes them, GetRecent rebuilds the submenus from them,
 * and the click handlers wake a silent window, start a child process or load a layout.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WidgetsContainer.Views {
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl {
        /// <summary>
        /// Child windows skip the File menu additions and the setting items, and only lose the Help
        /// menu. The widget menus, the WIDGETS menu and the menu-context map are built for both
        /// kinds of window.
        /// </summary>
        private void InitializeMenu() {
            if(!isChildWindow) {
                // New File entries go just before separator_arrange, and addIndex is bumped after
                // each insert so they keep their order. If separator_arrange is not in the menu
                // the index is -1 and nothing is inserted, though the File event handlers below
                // are still attached.
                int addIndex = menuItem_file.Items.IndexOf(separator_arrange);
                Separator sp = new Separator();
                try {
                    // Every non-empty file in the Pages folder under the app root becomes one File
                    // entry. Any exception here is only logged, so the rest of the menu setup
                    // still runs.
                    string pageDir = Prop.AppRootPath + "Pages";
                    if(Directory.Exists(pageDir)) {
                        var files = Directory.GetFiles(pageDir);
                        if(files.Length != 0) {
                            if(addIndex >= 0) menuItem_file.Items.Insert(addIndex++, sp);
                            List<string> pagenameList = new List<string>();
                            foreach(var item in files) {
                                FileInfo fi = new FileInfo(item);
                                // Zero-length files are skipped, so they get no entry and are left
                                // out of pagenameList and the restore tooltip.
                                if(fi.Length == 0) continue;
                                string pagename = fi.Name;
                                // The header drops the PAGE_FILE prefix, but Tag keeps the full
                                // path, which MenuItem_page_Click opens.
                                if(pagename.StartsWith(PAGE_FILE)) pagename = pagename.Replace(PAGE_FILE, "");
                                var pageMenu = new MenuItem();
                                pageMenu.Header = pagename;
                                pageMenu.Tag = fi.FullName;
                                pageMenu.PreviewMouseLeftButtonUp += MenuItem_page_Click;
                                if(addIndex >= 0) menuItem_file.Items.Insert(addIndex++, pageMenu);
                                pagenameList.Add(pagename);
                            }
                            // The restore entry is built even when every page file was empty. In
                            // that case it and the leading separator are collapsed below rather
                            // than left out.
                            MenuItem restoreMenu = new MenuItem();
                            StackPanel restorePanel = new StackPanel();
                            restorePanel.Orientation = Orientation.Horizontal;
                            TextBlock restoreTB = new TextBlock();
                            restoreTB.Text = Func.GetResource("WidgetsContainer.Menu.File.RestoreDefaultPage", "恢复预设").ToString();

                            restorePanel.Children.Add(restoreTB);
                            // With at least one page, a small icon is added after the text. Its
                            // tooltip lists the page names joined by "、", for example "A、B".
                            if(pagenameList.Count > 0) {
                                System.Windows.Shapes.Path restoreWarningIcon = new System.Windows.Shapes.Path();
                                var restoreWarningGeometry = Geometry.Parse("M86,14.33333c-39.49552,0 -71.66667,32.17115 -71.66667,71.66667c0,39.49552 32.17115,71.66667 71.66667,71.66667c39.49552,0 71.66667,-32.17115 71.66667,-71.66667c0,-39.49552 -32.17115,-71.66667 -71.66667,-71.66667zM86,28.66667c31.74921,0 57.33333,25.58412 57.33333,57.33333c0,31.74921 -25.58412,57.33333 -57.33333,57.33333c-31.74921,0 -57.33333,-25.58412 -57.33333,-57.33333c0,-31.74921 25.58412,-57.33333 57.33333,-57.33333zM78.83333,50.16667v14.33333h14.33333v-14.33333zM78.83333,78.83333v43h14.33333v-43z");
                                restoreWarningIcon.Data = restoreWarningGeometry;
                                restoreWarningIcon.Fill = Brushes.DarkOrange;

                                var geometryCanvas = new Grid();
                                Viewbox viewBox = new Viewbox();
                                viewBox.Height = 15;
                                viewBox.Stretch = Stretch.Uniform;
                                viewBox.StretchDirection = StretchDirection.DownOnly;
                                viewBox.Child = restoreWarningIcon;
                                geometryCanvas.Children.Add(viewBox);

                                // A Transparent background, unlike a null one, lets the whole grid
                                // take mouse hits, so the tooltip shows anywhere over the icon
                                // area.
                                geometryCanvas.Background = Brushes.Transparent;// 預設背景為透明
                                geometryCanvas.ToolTip = Func.GetResource("WidgetsContainer.Menu.File.RestoreDefaultPage.ToolTip", "恢复预设窗口: ").ToString() + String.Join("、", pagenameList);
                                geometryCanvas.Margin = new Thickness(5, 0, 0, 1);
                                restorePanel.Children.Add(geometryCanvas);

                            }
                            restoreMenu.Header = restorePanel;
                            restoreMenu.PreviewMouseLeftButtonUp += MenuItem_restoreDefaultPage_Click_from_MiniMode;
                            restoreMenu.Tag = "RestoreDefaultPage";
                            if(addIndex >= 0) menuItem_file.Items.Insert(addIndex++, restoreMenu);
                            // Both items are already inserted at this point, so hiding them is
                            // what keeps an empty page set from showing a lone separator and
                            // restore entry.
                            if(pagenameList.Count == 0) {
                                sp.Visibility = Visibility.Collapsed;
                                restoreMenu.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                } catch(Exception e) {
                    CommonLogs.Error(this, e);
                }
                // GetRecent is tied to three File events, so the recent lists are rebuilt each
                // time the submenu opens or something is dropped on it.
                menuItem_file.PreviewDrop += File_PreviewDrop;
                menuItem_file.Drop += File_Drop;
                menuItem_file.SubmenuOpened += File_SubmenuOpened;
            }
            if (isChildWindow) {
                menuItem_help.Visibility = Visibility.Collapsed;
            }

            if (!isChildWindow) {
                // MiniMode 1 selects the styles without images, here and for the top-level widget
                // menus further down.
                menuItem_setting.Visibility = Visibility.Visible;

                if (MiniMode == 1) {
                    menuItem_setting.Style = style_Setting_No_Img;
                } else {
                    menuItem_setting.Style = style_Setting;
                }
                // Each setting item is shown only when its flag reads "1". All flags default to
                // "1" when unset except EnableCommissionSetting, which defaults to "0". The
                // group-account item and button use the widget permission instead.
                if (_gobalSetting.GetWidgetPermission("TradeAccountGroup") == "1") {
                    menuItem_groupAcc.Visibility = Visibility.Visible;
                    btn_tradeGroup.Visibility = Visibility.Visible;
                }
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "1") {
                    menuItem_riskSetting.Visibility = Visibility.Visible;
                }
                if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1", false) == "1") {
                    menuItem_investGroup.Visibility = Visibility.Visible;
                }
                if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1", false) == "1") {
                    menuItem_marketConvert.Visibility = Visibility.Visible;
                }
                if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "1", false) == "1") {
                    menuItem_chasingSetting.Visibility = Visibility.Visible;

                }
                if (Func.GetAppGlobalPermanentData("EnableCommissionSetting", "0", false) == "1") {
                    menuItem_commissionSetting.Visibility = Visibility.Visible;

                }

                if (Func.GetAppGlobalPermanentData("EnableSpreadStrategySetting", "1", false) == "1") {
                    menuItem_spreadStrategySetting.Visibility = Visibility.Visible;

                }
                if (Func.GetAppGlobalPermanentData("EnableChartSetting", "1", false) == "1") {
                    menuItem_chartSetting.Visibility = Visibility.Visible;
                }
                //Widgets\ChartSetting.dll
                FileInfo fi11 = new FileInfo(Assembly.GetEntryAssembly().Location);
                // The chart-setting item is hidden whenever Widgets\ChartSetting.dll is missing
                // next to the entry assembly, even if EnableChartSetting turned it on above.
                if (!System.IO.File.Exists(fi11.Directory.FullName + "\\Widgets\\ChartSetting.dll")) {
                    menuItem_chartSetting.Visibility = Visibility.Collapsed;
                }
            }

            List<MenuItem> list_widgetMenu =
                menuManagerFactory.FetchMenuManager().MakeMenu(
                    new RoutedEventHandler(OnClick), WidgetsContainerModule.LanguageSupport) as List<MenuItem>;


            // favoritesSeparator is the first child of WIDGETS and starts collapsed. The widget
            // menus added to WIDGETS later are moved out again, leaving only the separator.
            widgets = new MenuItem();
            widgets.Items.Add(favoritesSeparator);
            favoritesSeparator.Visibility = Visibility.Collapsed;
            widgets.Header = Func.GetResource("WidgetsContainer.Menu.Widgets", "WIDGETS").ToString();
            foreach (MenuItem item in list_widgetMenu) {
               
                list_widget_menu.Add(item);
                CommonLogs.Debug(this, "[InitializeMenu] list_widget_menu.Add " + item.Header);
                // Each submenu item runs OnClick on PreviewMouseLeftButtonUp instead of Click.
                // Removing the Click handler first stops a single click from reaching OnClick
                // through both events.
                foreach (var item2 in item.Items) {
                    if (item2 is MenuItem menuItem) {
                        menuItem.Click -= OnClick;
                        menuItem.PreviewMouseLeftButtonUp += OnClick;
                        // menuItem_flashOrderBox points to the FlashOrderBoxLite item only when
                        // that permission exists and equals "1". Otherwise it points to the
                        // FlashOrderBoxView item.
                        if (_gobalSetting.WidgetPermission.ContainsKey("FlashOrderBoxLite") && _gobalSetting.WidgetPermission["FlashOrderBoxLite"] == "1") {
                            if (menuItem.Tag is MenuContext mc && mc.RegionType.Name == "FlashOrderBoxLite") {
                                menuItem_flashOrderBox = menuItem;
                            }
                        } else {
                            if (menuItem.Tag is MenuContext mc && mc.RegionType.Name == "FlashOrderBoxView") {
                                menuItem_flashOrderBox = menuItem;
                            }
                        }
                        if (menuItem.Tag is MenuContext mc3 && mc3.RegionType.Name == "TVChartCefView") {
                            menuItem_tvChartCef = menuItem;
                        }
                    }
                }
                
            }

            foreach(MenuItem item in list_widget_menu)
            {
                // A top-level item with no Tag is a group, so the control names come from its
                // children's MenuContext tags. A top-level item tagged with a MenuContext adds its
                // own control name.
                if (item.Tag == null)
                {
                    foreach (var item2 in item.Items)
                    { 
                        if (item2 is MenuItem menuItem)
                        {
                            if (menuItem.Tag is MenuContext mc)
                            {
                                list_all_region_type.Add(mc.ControlName);
                                CommonLogs.Debug(this, "[InitializeMenu] 1 list_all_region_type.Add " + mc.ControlName);
                            }
                        }
                    }
                }
                else if (item.Tag is MenuContext mc2)
                {
                    list_all_region_type.Add(mc2.ControlName);
                    CommonLogs.Debug(this, "[InitializeMenu] 2 list_all_region_type.Add " + mc2.ControlName);
                }
                item.ItemContainerStyle = this.Resources["WidgetsMenuItem_No_Star"] as Style;
                widgets.Items.Add(item);
                // widget_menu.txt is looked up in the culture folder first, then in the app root.
                // It is read again on each pass of this loop; because entries are stored by key,
                // later reads leave the same values.
                string fileName = Prop.AppCulturePath + "widget_menu.txt";
                if(!File.Exists(fileName))
                    fileName = Prop.AppRootPath + "widget_menu.txt";
                if(File.Exists(fileName)){
                    using (StreamReader file = new StreamReader(fileName)) {
                        string readLine = null;
                        while ((readLine = file.ReadLine()) != null)
                        {
                            // Blank lines and lines starting with "//" or "[" are skipped. The
                            // test uses the untrimmed line, so a comment marker after leading
                            // spaces still counts as data.
                            if (readLine.Trim() != "" && !readLine.StartsWith("//") && !readLine.StartsWith("["))
                            {
                                // Fields are parent,header[,mode[,param]], and lines with fewer
                                // than two fields are ignored. For example, "Quote,Board,2,x"
                                // stores mode "2" under "QuoteBoard" and param "x" under "Board".
                                var arr = readLine.Trim().Split(',');
                                if (arr.Length > 1)
                                {
                                    string parentMenu = arr[0];
                                    string menuHeader = arr[1];
                                    string newWindowMode = "";
                                    string startUpParam = "";
                                    if (arr.Length > 2)
                                    {
                                        newWindowMode = arr[2];
                                    }
                                    if (arr.Length > 3)
                                    {
                                        startUpParam = arr[3];
                                    }
                                    dict_StartUpParam[menuHeader] = startUpParam;
                                    dict_NewChildWindow[parentMenu + menuHeader] = newWindowMode;
                                }

                            }
                        }
                        file.Dispose();
                    }
                }

                foreach (var item2 in item.Items)
                {
                    if (item2 is MenuItem menuItem)
                    {
                        if (menuItem.Tag is MenuContext mc)
                        {
                            var headerStr = menuItem.Header.ToString();
                            var startupStr = "";
                            // The lookup key is ControlName plus the header, matching parentMenu
                            // plus menuHeader in the file. Mode "2" hides the item but keeps it in
                            // the lookups filled below.
                            if (dict_NewChildWindow.TryGetValue(mc.ControlName + headerStr, out string nStr) && nStr == "2")
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                                CommonLogs.Debug(this, "[InitializeMenu] 2:hidden " + mc.ControlName);
                            }
                            if (dict_StartUpParam.ContainsKey(headerStr)) {
                                startupStr = dict_StartUpParam[headerStr];
                                
                            }
                            // The title is keyed by the RegionType text alone, or by that text
                            // plus the startup parameter when the header has one. This lets one
                            // region type carry several titles, one per parameter.
                            if (string.IsNullOrEmpty(startupStr)) {
                                dict_regionType_title[mc.RegionType.ToString()] = menuItem.Header.ToString();
                            } else {
                                dict_regionType_title[mc.RegionType.ToString() + startupStr] = menuItem.Header.ToString();
                            }
                            dict_regionType_menuContext[mc.RegionType.ToString()] = mc;
                        }
                    }
                }

            }

            
            // Walks a snapshot of the widget menus in reverse so that each one, inserted at index
            // 1 of PART_Menu, ends up in the original order right after the first top-level item.
            // Each item is removed from widgets first because a MenuItem can have only one logical
            // parent. favoritesSeparator stays in widgets: the favourites go above it.
            foreach (var item in widgets.Items.Cast<object>().ToList().AsEnumerable().Reverse()) {
                if (item == favoritesSeparator) continue;
                widgets.Items.Remove(item);
                try {
                    // The widgets "Setting" group is not placed on the bar; its children are moved
                    // into menuItem_setting instead. Each child goes in at one less than the
                    // current index of menuItem_systemSetting. With [X, Y, systemSetting],
                    // children A and B end up as [X, A, B, Y, systemSetting].
                    if (item is MenuItem mi && mi.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Setting", "设置").ToString()) {
                        foreach (var item2 in mi.Items.Cast<object>().ToList()) {
                            mi.Items.Remove(item2);
                            int index = menuItem_setting.Items.IndexOf(menuItem_systemSetting);
                            if (index >= 0)
                                menuItem_setting.Items.Insert(index - 1, item2);
                        }
                        // continue skips the PART_Menu insert, so the emptied group never reaches
                        // the top-level bar.
                        continue;
                    }
                } catch (Exception e) {
                    CommonLogs.Error(this, e);
                }
                // Each of the five known groups is matched by its localized header. Analysis and
                // Quote also accept one fixed alternate header. MiniMode 1 selects the plain
                // style; otherwise the image style is set and, when Master2_MenuStyle is "1",
                // ConvertMenuToPopup runs. Other items keep their current style.
                PART_Menu.Items.Insert(1, item);
                if (item is MenuItem temp)
                    if (temp.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Chart", "图表").ToString()) {
                        if (MiniMode == 1) {
                            temp.Style = style_Chart_No_Img;
                        } else {
                            temp.Style = style_Chart;
                            if (Master2_MenuStyle == "1") {
                                ConvertMenuToPopup(temp);
                            }
                        }
                    } else if (temp.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Strategy", "策略").ToString()) {
                        if (MiniMode == 1) {
                            temp.Style = style_Strategy_No_Img;
                        } else {
                            temp.Style = style_Strategy;
                            if (Master2_MenuStyle == "1") {
                                ConvertMenuToPopup(temp);
                            }
                        }
                    } else if (temp.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Trade", "交易").ToString()) {
                        if(MiniMode == 1) {
                            temp.Style = style_Trade_No_Img;
                        }
                        else {
                            temp.Style = style_Trade;
                            if (Master2_MenuStyle == "1") {
                                ConvertMenuToPopup(temp);
                            }
                        }
                    } else if (temp.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Analysis", "分析").ToString() || temp.Header.ToString()=="權分析") {
                        if(MiniMode == 1) {
                            temp.Style = style_Analysis_No_Img;
                        }
                        else {
                            temp.Style = style_Analysis;
                            if (Master2_MenuStyle == "1") {
                                ConvertMenuToPopup(temp);
                            }
                        }
                    } else if (temp.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Quote", "行情").ToString()||temp.Header.ToString()=="報價") {
                        if(MiniMode == 1) {
                            temp.Style = style_Quote_No_Img;
                        }
                        else {
                            temp.Style = style_Quote;
                            if (Master2_MenuStyle == "1") {
                                ConvertMenuToPopup(temp);
                            }
                        }
                    }
            }
            // The WIDGETS menu (the favourites, then favoritesSeparator) goes right after the first top-level item.
            PART_Menu.Items.Insert(1, widgets);
            // The separator and AppStore entry are added to the apps menu only when no
            // start_regionType is set. A failure building the entry is logged and the submenu
            // handler is still attached.
            if (String.IsNullOrEmpty(start_regionType))
            {
                menuItem_apps.Items.Add(new Separator());

                try {
                    MenuItem appstoreMenu = new MenuItem();
                    appstoreMenu.Tag = "AppStore";
                    appstoreMenu.Header = Func.GetResource("WidgetsContainer.Menu.AppStore", "AppStore").ToString();
                    appstoreMenu.PreviewMouseLeftButtonUp += Item_appstore_Click;
                    appstoreMenu.Icon = this.Resources["border_appstore"] as Border;
                    menuItem_apps.Items.Add(appstoreMenu);
                } catch (Exception e) {
                    CommonLogs.Error(this, e);
                }

                menuItem_apps.SubmenuOpened += Item_apps_SubmenuOpened;
            }

            // Every menu context from the manager is mapped by region type, and its
            // PropertyChanged goes to MenuContext_PropertyChanged.
            foreach (var context in this.menuManagerFactory.FetchMenuManager().GetAllMenuContext()) {
                this.menuContextMap.Add(context.RegionType, context);
                context.PropertyChanged += MenuContext_PropertyChanged;
            }
        }

        /// <summary>
        /// Nothing happens when _quoteService is null. Otherwise the window request is published as
        /// a topic with 0 and an empty string.
        /// </summary>
        private void CommissionSetting_Click(object sender, RoutedEventArgs e) {
            if (_quoteService != null) {
                _quoteService.TopicPublish("App_ShowCommissionSettingWindow", 0, "");
            }
        }

        private void SpreadStrategySetting_Click(object sender, RoutedEventArgs e) {
            if (_quoteService != null) {
                _quoteService.TopicPublish("App_ShowSpreadStrategySettingWindow", 0, "");
            }
        }

        private void ChartSetting_Click(object sender, RoutedEventArgs e) {
            ChartSetting.MainControl.Show();
        }



        /// <summary>
        /// Tag holds the full Pages path set in InitializeMenu. If WorkSpace already holds a file
        /// of the same name, it is opened in a child process, or a silent window is woken first if
        /// any are waiting. Otherwise OpenDefinedPage receives the Pages path.
        /// </summary>
        public void MenuItem_page_Click(object sender, RoutedEventArgs e) {
            MenuItem mi = sender as MenuItem;
            if (mi.Tag != null) {
                string pagePath = mi.Tag.ToString();
                if (System.IO.File.Exists(pagePath)) {
                    string fileName = new FileInfo(pagePath).Name;

                    FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string wsPath = fi.Directory.FullName + "\\WorkSpace\\";
                    if (File.Exists(wsPath + fileName)) {
                        if (list_silent_window_pid.Count > 0) {
                            WakeUpSilentWindow(fileName);
                            return;
                        }
                        // The new guid is recorded in childGuidHashSet before StartChildProcess is
                        // called. The page file name is passed as both the page and the display
                        // name.
                        string guid = Guid.NewGuid().ToString("N");
                        childGuidHashSet.Add(guid);
                        StartChildProcess(guid, fileName, fileName, "", 0);
                    } else {
                        OpenDefinedPage(mi.Tag.ToString());
                    }
                }
            }
        }

        private void File_SubmenuOpened(object sender, RoutedEventArgs e) {
            GetRecent();
        }

        private void File_Drop(object sender, DragEventArgs e) {
            GetRecent();
        }

        private void File_PreviewDrop(object sender, DragEventArgs e) {
            GetRecent();
        }

        /// <summary>
        /// Reads the Framework section of WorkSpace\UserSetting.ini. Both submenus are cleared and
        /// refilled on each call, and any exception is logged, leaving the lists as far as they
        /// got.
        /// </summary>
        private void GetRecent() {
            try {
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                string chartPath = fi.Directory.FullName + "\\WorkSpace\\";
                string iniFile = chartPath + "UserSetting.ini";
                //Recent Files
                if (item_recentFiles != null) {
                    item_recentFiles.Items.Clear();
                    int shownCount = 0;
                    string files = TCoreAPI.Util.ReadString("Framework", "RecentFiles", "", iniFile);
                    if (!string.IsNullOrEmpty(files)) {
                        // Stored names lack the PAGE_FILE prefix, which is added back to find the
                        // file. Names ending in "_last" and names with no file in WorkSpace are
                        // skipped, and at most 20 entries are shown.
                        foreach (string s in files.Split(',')) {
                            if (shownCount >= 20) break;
                            string pageFile = WidgetsContainerControl.PAGE_FILE + s;
                            if (pageFile == "page_last") continue;
                            if (pageFile.EndsWith("_last")) continue;
                            if (!System.IO.File.Exists(chartPath + pageFile)) continue;
                            
                            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
                            item.PreviewMouseLeftButtonUp += Item_recentPage_Click;
                            item.Header = s;
                            item.Tag = pageFile;
                            item_recentFiles.Items.Add(item);
                            shownCount++;
                        }
                    }

                    // An empty list gets one disabled "None" entry, so the submenu never opens
                    // blank.
                    if (item_recentFiles.Items.Count == 0) {
                        MenuItem item = new MenuItem();
                        item.Header = Func.GetResource("WidgetsContainer.Menu.File.None", "None").ToString();
                        item.IsEnabled = false;
                        item_recentFiles.Items.Add(item);
                    }
                }
       
                if (item_recentWorkspaces != null) {
                    item_recentWorkspaces.Items.Clear();
                    string workspaces = TCoreAPI.Util.ReadString("Framework", "RecentWorkspaces", "", iniFile);
                    // iniFile is switched only after RecentWorkspaces has been read from
                    // UserSetting.ini. From here on it points to Layout.ini, whose section names
                    // are the layouts that still exist.
                    iniFile = chartPath + "Layout.ini"; // 過濾不存在的版面

                    string[] layoutSections = TCoreAPI.Util.ReadSections(iniFile);
                    if (string.IsNullOrEmpty(workspaces) == false)
                        foreach (string s in workspaces.Split(',')) {
                            // "last" and any name without a Layout.ini section are skipped. Unlike
                            // recent files, this list has no display cap.
                            if (s == "last") continue;
                            if (!layoutSections.Contains(s)) continue;
                            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
                            item.PreviewMouseLeftButtonUp += Item_recentLayout_Click;
                            item.Header = s;
                            item.Tag = s;
                            item_recentWorkspaces.Items.Add(item);
                        }

                    if (item_recentWorkspaces.Items.Count == 0) {
                        MenuItem item = new MenuItem();
                        item.Header = Func.GetResource("WidgetsContainer.Menu.File.None", "None").ToString();
                        item.IsEnabled = false;
                        item_recentWorkspaces.Items.Add(item);
                    }
                }
            } catch (Exception e) {
                CommonLogs.Error(this, e);
            }
        }


        /// <summary>
        /// Type 0 updates RecentWorkspaces and type 1 updates RecentFiles; other types and the name
        /// "last" change nothing. The name moves to the front and the list is cut to 10. For
        /// example, saving "B" into "A,B,C" writes "B,A,C".
        /// </summary>
        private void SaveRecent(int type, string name) {
            FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
            string iniFile = fi.Directory.FullName + "\\WorkSpace\\" + "UserSetting.ini";
            if (type == 0) {
                if (name != "last") {
                    string workspaces =
                        TCoreAPI.Util.ReadString("Framework", "RecentWorkspaces", "", iniFile);
                    if (!string.IsNullOrEmpty(workspaces)) {
                        List<string> list = workspaces.Split(',').ToList();
                        if (list.Contains(name)) {
                            list.Remove(name);
                        }

                        list.Insert(0, name);
                        while (list.Count > 10)
                            list.Remove(list.Last());
                        workspaces = String.Join(",", list);
                    }
                    else {
                        workspaces = name;
                    }

                    TCoreAPI.Util.WriteString("Framework", "RecentWorkspaces", workspaces, iniFile);
                }
            }
            else if (type == 1) {
                if (name != "last") {
                    string files =
                        TCoreAPI.Util.ReadString("Framework", "RecentFiles", "", iniFile);
                    if (!string.IsNullOrEmpty(files)) {
                        List<string> list = files.Split(',').ToList();
                        if (list.Contains(name)) {
                            list.Remove(name);
                        }

                        list.Insert(0, name);
                        while (list.Count > 10)
                            list.Remove(list.Last());
                        files = String.Join(",", list);
                    }
                    else {
                        files = name;
                    }

                    TCoreAPI.Util.WriteString("Framework", "RecentFiles", files, iniFile);
                }
            }
        }


        /// <summary>
        /// The Tag value serves as the key for waking a silent window and as both names passed to
        /// StartChildProcess.
        /// </summary>
        private void Item_recentPage_Click_from_MiniMode(object sender, RoutedEventArgs e) {
            MenuItem item = sender as MenuItem;
            string pageFile = item.Tag.ToString();
            if (list_silent_window_pid.Count > 0) {
                WakeUpSilentWindow(pageFile);
                return;
            }
            string guid = Guid.NewGuid().ToString("N");

            childGuidHashSet.Add(guid);
            StartChildProcess(guid, pageFile, pageFile, "", 0);
        }

        private void Item_recentPage_Click(object sender, RoutedEventArgs e) {
            MenuItem item = sender as MenuItem;
            string pageFile = item.Tag.ToString();
            string fileName = item.Header.ToString();
            // In MiniMode 1, or when the MDI container already holds children, the page opens in a
            // child process under the bare header name. Otherwise it loads into this window, and
            // ShowLoadLayoutErrorMsg receives LoadLayout's result.
            if (this.MiniMode == 1 || this.PART_MdiContainer.Children.Count > 0) {
                if (list_silent_window_pid.Count > 0) {
                    WakeUpSilentWindow(fileName);
                    return;
                }

                string guid = Guid.NewGuid().ToString("N");

                
                childGuidHashSet.Add(guid);
                StartChildProcess(guid, pageFile, fileName, "", 0);
            } else {
                TCoreAPI.Logger.Debug(this, "LoadLayout.........4");
                bool close = LoadLayout(pageFile, LoadLayoutType.Page);
                ShowLoadLayoutErrorMsg(close);
            }
        }

        /// <summary>
        /// Tag carries the layout's section name from Layout.ini, which is passed straight to
        /// LoadLayout as a Layout load.
        /// </summary>
        private void Item_recentLayout_Click(object sender, RoutedEventArgs e) {
            MenuItem item = sender as MenuItem;
            string layoutName = item.Tag.ToString();
            TCoreAPI.Logger.Debug(this, "LoadLayout.........5");
            LoadLayout(layoutName, LoadLayoutType.Layout);
        }
    }
}
