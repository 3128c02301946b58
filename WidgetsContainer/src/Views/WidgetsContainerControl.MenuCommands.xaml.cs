/*
 * Handles the widgets container's menu commands: page and workspace actions, MDI window
 * arrangement, settings windows and the apps submenu. MenuItem_Click picks an action from a string
 * Tag. LoadDefaultPage and RestoreLayout copy default files from the executable's folder over the
 * WorkSpace copies and then reload. Each time the apps submenu opens, AddAppMenuItems rebuilds it
 * from list_menu_apps and list_menu_apps_mc, and wires every entry to OnClick. OnClick either
 * launches an external app or opens a widget as an MDI child, keeping track of opened views in
 * dict_RegionTypeView under a key made of region type plus startup parameter.
 */
using I4Framework;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using WPF.MDI;
using CommonControl;
using Application = System.Windows.Application;




using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services;








using TCoreService;
using TCoreAPI;
using ChartSetting;







namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Picks a command by the clicked item's Tag string. A null Tag, a non-string Tag or an
        /// unknown value does nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                string str_tag = item.Tag as string;
                if (str_tag != null)
                {
                    switch (str_tag)
                    {
                        case "NewPage":
                            CreateChildWindow_Click(null, null);
                            break;
                        case "OpenFile":
                            // Passes an empty page name and false, whereas ReloadPage below passes
                            // the current pageName and true.
                            OpenPage("", false);
                            break;
                        case "ReloadPage":
                            // Reloading needs a current page name, so the command is ignored when
                            // pageName is null or empty.
                            if (!string.IsNullOrEmpty(pageName))
                            {
                                OpenPage(pageName, true);
                            }
                            break;
                        case "LoadDefaultPage":
                            LoadDefaultPage();
                            break;
                        case "ClearPage":
                            // The loop runs over a copy of Children, so closing a child cannot
                            // disturb the enumeration even if it changes the live collection.
                            foreach (MdiChild c in PART_MdiContainer.Children.ToList())
                            {
                                c.closeButton_Click(null, null);
                            }
                            break;
                        case "SavePage":
                            SavePage();
                            break;
                        case "SaveAllPages":
                            SaveAllPage();
                            break;
                        case "Workspaces":
                            LoadLayout_Click(null, null);
                            break;
                        case "SaveWorkspace":
                            // The workspace layout is saved only when SaveAllPage returns true, so
                            // a failed page save leaves the layout file untouched by this command.
                            if (SaveAllPage())
                            {
                                SaveLayout_Click(null, null);
                            }
                            break;
                        case "Restore":
                            RestoreLayout();
                            break;
                        case "Exit":
                            Application.Current.MainWindow.Close();
                            break;
                        case "ArrangeTiled":
                            // The "ArrangeTiled" tag maps to MdiLayout.Stack; each of the other
                            // three arrange tags maps to the layout of the matching name.
                            PART_MdiContainer.MdiLayout = MdiLayout.Stack;
                            break;
                        case "ArrangeHorizontal":
                            PART_MdiContainer.MdiLayout = MdiLayout.TileHorizontal;
                            break;
                        case "ArrangeVertical":
                            PART_MdiContainer.MdiLayout = MdiLayout.TileVertical;
                            break;
                        case "ArrangeCascade":
                            PART_MdiContainer.MdiLayout = MdiLayout.Cascade;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the "last" page to the shipped default by copying page_default over
        /// WorkSpace\page_last and then opening "last". When page_default is absent, the existing
        /// page_last is opened unchanged. Any exception, such as a missing WorkSpace folder making
        /// File.Copy fail, is logged and not rethrown.
        /// </summary>
        public void LoadDefaultPage()
        {
            CommonLogs.Debug(this, "[LoadDefaultPage]");
            try
            {
                // Paths are built from the entry assembly's folder rather than the working
                // directory, so they resolve the same however the process was started.
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                var page_sourceFileName = fi.Directory.FullName + @"\WorkSpace\page_last";
                var page_destinationFileName = fi.Directory.FullName + @"\page_default";
                if (File.Exists(page_destinationFileName))
                {
                    // Overwrite is true, so an existing page_last is replaced rather than causing
                    // an IOException.
                    File.Copy(page_destinationFileName, page_sourceFileName, true);
                }
                OpenPage("last", true);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
 

        /// <summary>
        /// Full reset to defaults. It closes all child windows, restores Layout.ini and page_last
        /// from their default copies, then loads workSpaceName_last as a layout. Each copy is
        /// skipped on its own when its default file is missing, and any exception is logged and
        /// swallowed.
        /// </summary>
        private void RestoreLayout()
        {
            CommonLogs.Debug(this, "[RestoreLayout]");
            try
            {
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                // Open child windows are closed before any file is replaced and before the layout
                // is loaded again.
                CloseAllChildWindow();
                var layout_sourceFileName = fi.Directory.FullName + @"\WorkSpace\Layout.ini";
                var layout_destinationFileName = fi.Directory.FullName + @"\Layout_default.ini";
                if (File.Exists(layout_destinationFileName))
                {
                    File.Copy(layout_destinationFileName, layout_sourceFileName, true);
                }
                var page_sourceFileName = fi.Directory.FullName + @"\WorkSpace\page_last";
                var page_destinationFileName = fi.Directory.FullName + @"\page_default";
                if (File.Exists(page_destinationFileName))
                {
                    File.Copy(page_destinationFileName, page_sourceFileName, true);
                }

                Logger.Debug(this, $"LoadLayout.........6");
                // Loads workSpaceName_last with LoadLayoutType.Layout after both default files
                // have been copied into place.
                LoadLayout(workSpaceName_last, LoadLayoutType.Layout);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the apps submenu in one of two hosts. Its entries live either in a Popup stored
        /// in menuItem_apps.Tag (Border, then StackPanel) or directly in menuItem_apps.Items. Every
        /// entry except the one tagged "AppStore" is removed together with the Line or Separator
        /// dividers, and its OnClick handler is detached. This keeps repeated openings from
        /// duplicating items or stacking handlers. Any exception is logged.
        /// </summary>
        private void AddAppMenuItems()
        {
            try
            {
                StackPanel menuPanel = null;
                var popUp = menuItem_apps.Tag as Popup;
                if (popUp != null)
                {
                    // The popup's child is taken as a Border holding a StackPanel. If the child is
                    // not a Border, the cast yields null, the member access throws and the outer
                    // catch logs it.
                    menuPanel = (popUp.Child as Border).Child as StackPanel;
                }
                if (menuPanel != null)
                {
                    // The loop iterates a snapshot because items are removed from the panel inside
                    // it.
                    foreach (var item in menuPanel.Children.Cast<object>().ToList())
                    {
                        if (item is MenuItem)
                        {
                            if ((item as MenuItem).Tag.ToString() != "AppStore")
                            {
                                (item as MenuItem).PreviewMouseLeftButtonUp -= OnClick;
                                menuPanel.Children.Remove(item as MenuItem);
                            }
                        }
                        else
                        {
                            if (item is Line)
                            {
                                menuPanel.Children.Remove(item as Line);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in menuItem_apps.Items.Cast<object>().ToList())
                    {
                        if (item is MenuItem)
                        {
                            if ((item as MenuItem).Tag.ToString() != "AppStore")
                            {
                                (item as MenuItem).PreviewMouseLeftButtonUp -= OnClick;
                                menuItem_apps.Items.Remove(item);
                            }
                        }
                        else
                        {
                            if (item is Separator)
                            {
                                menuItem_apps.Items.Remove(item as Separator);
                            }
                        }
                    }
                }
                
                if (menuPanel != null)
                {
                    // Both lists are reversed and then inserted one by one at index 0, which puts
                    // them back in their original order. For example, [A,B] reversed is [B,A];
                    // inserting B and then A at 0 gives A,B. Starting from [AppStore], the final
                    // order is local items, line, shared items, line, AppStore.
                    var shareMenu = list_menu_apps_mc.ToList();
                    shareMenu.Reverse();
                    if (shareMenu.Count > 0)
                    {
                        // Stretch.Fill scales the 0 to 100 line to the space the panel gives it,
                        // so it acts as a full-width divider.
                        Line horizontalLine = new Line();
                        horizontalLine.X1 = 0;
                        horizontalLine.X2 = 100;
                        horizontalLine.Stretch = System.Windows.Media.Stretch.Fill;
                        // If the "DataGridBorder" resource is not a SolidColorBrush, the as-cast
                        // leaves Stroke null.
                        horizontalLine.Stroke = (I4Framework.Func.GetResource("DataGridBorder") as SolidColorBrush);
                        horizontalLine.Margin = new Thickness(0, 1, 0, 1);
                        menuPanel.Children.Insert(0, horizontalLine);
                        foreach (MenuItem c in shareMenu)
                        {
                            // Pairs with the earlier -= so each item holds one OnClick
                            // subscription per rebuild.
                            c.PreviewMouseLeftButtonUp += OnClick;
                            menuPanel.Children.Insert(0, c);
                        }
                    }
                    var localMenu = list_menu_apps.ToList();
                    localMenu.Reverse();
                    if (localMenu.Count > 0)
                    {
                        Line horizontalLine2 = new Line();
                        horizontalLine2.X1 = 0;
                        horizontalLine2.X2 = 100;
                        horizontalLine2.Stretch = System.Windows.Media.Stretch.Fill;
                        horizontalLine2.Stroke = (I4Framework.Func.GetResource("DataGridBorder") as SolidColorBrush);
                        horizontalLine2.Margin = new Thickness(0, 1, 0, 1);
                        menuPanel.Children.Insert(0, horizontalLine2);
                        foreach (var x in localMenu)
                        {
                            x.PreviewMouseLeftButtonUp += OnClick;
                            menuPanel.Children.Insert(0, x);
                        }
                    }
                }
                else
                {
                    // The same ordering as the popup branch, using Separator objects in the menu's
                    // Items instead of drawn lines.
                    var shareMenu = list_menu_apps_mc.ToList();
                    shareMenu.Reverse();
                    if (shareMenu.Count > 0)
                    {
                        menuItem_apps.Items.Insert(0, new Separator());
                        foreach (MenuItem c in shareMenu)
                        {
                            c.PreviewMouseLeftButtonUp += OnClick;
                            menuItem_apps.Items.Insert(0, c);
                        }
                    }
                    var localMenu = list_menu_apps.ToList();
                    localMenu.Reverse();
                    if (localMenu.Count > 0)
                    {
                        menuItem_apps.Items.Insert(0, new Separator());
                        foreach (var x in localMenu)
                        {
                            x.PreviewMouseLeftButtonUp += OnClick;
                            menuItem_apps.Items.Insert(0, x);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// The submenu is rebuilt on every opening, so changes to the app lists since the last
        /// opening show up.
        /// </summary>
        private void Item_apps_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            AddAppMenuItems();
        }

        /// <summary>
        /// The settings handlers below each publish one window topic name through _quoteService,
        /// with 0 and an empty string. When the service is null, the click does nothing.
        /// </summary>
        private void ChasingSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowChasingSettingWindow", 0, "");
            }
        }

        private void SystemSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowSystemSettingWindow", 0, "");
            }
        }

        private void GreeksSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowGreeksSettingWindow", 0, "");
            }
        }

        private void CertificateManager_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowCertificateManagerWindow", 0, "");
            }
        }

        private void MarketConvert_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowMarketConvertSettingWindow", 0, "");
            }
        }
        private void TradePreference_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowTradePreferenceWindow", 0, "");
            }
        }

        private void QuotePreference_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowQuotePreferenceWindow", 0, "");
            }
        }

        private void InvestGroup_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowInvestGroupSettingWindow", 0, "");
            }
        }

        private void SliceSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
            }
        }

        private void RiskSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowRiskSettingWindow", 0, "");
            }
        }

        private void GeneralSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowGeneralSettingWindow", 0, "");
            }
        }

        private void QuoteConn_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowQuoteConnectionWindow", 0, "");
            }
        }

        private void GroupAcc_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowGroupAccountWindow", 0, "");
            }
        }

        private void TradeConn_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowTradeAccountWindow", 0, "");
            }
        }

        /// <summary>
        /// Export and import call Common directly instead of publishing a topic; export passes
        /// Prop.AppID.
        /// </summary>
        private void ExportSetting_Click(object sender, RoutedEventArgs e)
        {
            Common.ExportAllSetting(Prop.AppID);
        }

        private void ImportSetting_Click(object sender, RoutedEventArgs e)
        {
            Common.ImportAllSetting();
        }

        /// <summary>
        /// Follows the same null-guarded topic publish as the settings handlers.
        /// </summary>
        private void Item_appstore_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowAppStore", 0, "");
            }
        }

        /// <summary>
        /// Merges the style manager's resource dictionary into the application resources. On
        /// failure it logs and repeats the same call outside any try, so a second failure reaches
        /// the caller.
        /// </summary>
        private void SetStyle()
        {
            try
            {
                Application.Current.Resources.MergedDictionaries.Add(WidgetsContainerModule.ContainerProvider.Resolve<IStyleManager>().GetResourceDictionary());
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);

                Application.Current.Resources.MergedDictionaries.Add(WidgetsContainerModule.ContainerProvider.Resolve<IStyleManager>().GetResourceDictionary());
            }
        }

        /// <summary>
        /// Runs only when the global value "Master2_BrowserMode" is "1" and menuItem_tvChartCef
        /// exists. The work is queued at ContextIdle, so it runs after pending higher-priority
        /// dispatcher work. It adds an MDI child for the chart's MenuContext, then resolves the
        /// region type from the container again and disposes the result if it is IDisposable.
        /// </summary>
        private void OpenTempTVChartCef()
        {
            try
            {
                if (I4Framework.Func.GetAppGlobalPermanentData("Master2_BrowserMode", "", false) == "1" && menuItem_tvChartCef != null)
                {
                    // The inner try is needed because the queued delegate runs later on the
                    // dispatcher, outside the reach of the outer try.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            MenuContext menuContext = menuItem_tvChartCef.Tag as MenuContext;
                            AddMdiChildToMdiContainer(menuContext, menuContext.RegionType.ToString(), null, WindowState.Normal, null, false, true);
                            // Timestamp taken just before Resolve so CalcTimeSpent reports only
                            // the resolve time.
                            var time1 = DateTime.Now;
                            CommonLogs.Debug(this, $"[OpenTempTVChartCef] Resolve start " + menuContext.RegionType?.ToString());
                            var view = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                            CommonLogs.Debug(this, $"[OpenTempTVChartCef] Resolve end " + menuContext.RegionType?.ToString() + CalcTimeSpent(time1));
                            if (view != null)
                            {
                                if (view is IDisposable)
                                {
                                    ((IDisposable)view).Dispose();
                                    CommonLogs.Debug(this, $"[OpenTempTVChartCef] Dispose");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Does nothing in single-widget mode. Otherwise it queues the child creation at the given
        /// priority, ApplicationIdle by default, and passes isDetach through to
        /// AddMdiChildToMdiContainer.
        /// </summary>
        private void OpenTempFlashOrderBox(bool isDetach = false, DispatcherPriority priority = DispatcherPriority.ApplicationIdle)
        {
            CommonLogs.Debug(this, $"[OpenTempFlashOrderBox] isDetach={isDetach.ToString()}");
            if (bSingleWidgetApp)
            {
                CommonLogs.Debug(this, $"[OpenTempFlashOrderBox] bSingleWidgetApp={bSingleWidgetApp.ToString()}");
                return;
            }
            if (menuItem_flashOrderBox != null)
            {
                Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                {
                    // The Tag is read when the queued call runs, not when it is queued.
                    MenuContext menuContext = menuItem_flashOrderBox.Tag as MenuContext;
                    AddMdiChildToMdiContainer(menuContext, menuContext.RegionType.ToString(), null, WindowState.Normal, null, false, true, isDetach);
                }));
            }
            else
                CommonLogs.Debug(this, $"[OpenTempFlashOrderBox] menuItem_flashOrderBox is null");
        }

        /// <summary>
        /// Returns elapsed milliseconds with a leading space so it can be appended to a log
        /// message. For example, 1.5 seconds since time1 gives " spent(ms):1500".
        /// </summary>
        string CalcTimeSpent(DateTime time1)
        {
            DateTime time2 = DateTime.Now;
            TimeSpan timeSpan = time2.Subtract(time1);
            return " spent(ms):" + timeSpan.TotalMilliseconds.ToString();
        }

        /// <summary>
        /// Click handler for both image and menu-item app entries. The title and startup parameter
        /// fields are cleared first, so values from an earlier click do not carry over; only the
        /// menu-item branch sets them again.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            click_menuItem_title = "";
            click_menuItem_startUpParam = "";

            var img = sender as Image;
            if (img != null)
            {
                // An "APPID:" tag launches the text between the first and second colon; for
                // example, "APPID:x:y" gives "x".
                if (img.Tag.ToString().StartsWith("APPID:"))
                {
                    string appId = img.Tag.ToString().Split(':')[1];
                    MssageSender.ExecI4App(appId);
                }
                else if (img.Tag.ToString().StartsWith("MC:"))
                {
                    // Strips the "MC:" prefix and keeps the first comma-separated field; for
                    // example, "MC:abc,def" gives "abc".
                    string appParam = img.Tag.ToString().Substring(3);
                    appParam = appParam.Split(',')[0];
                    // For images the executable name comes from dict_mc_exe_name, whereas for menu
                    // items the header text is sent in its place.
                    string exeName = dict_mc_exe_name[appParam];
                    MssageSender.ExecMCApp(exeName + "," + appParam);
                }
            }
            else
            {
                var item = sender as MenuItem;
                if (item != null)
                {
                    // The header text is the key for looking up a startup parameter. That
                    // parameter then becomes part of the region keys, so the same widget opened
                    // with different parameters is tracked separately.
                    click_menuItem_title = item.Header.ToString();
                    if (dict_StartUpParam.ContainsKey(click_menuItem_title))
                    {
                        click_menuItem_startUpParam = dict_StartUpParam[click_menuItem_title];
                    }

                    if (item.Tag.ToString().StartsWith("APPID:"))
                    {
                        string appId = item.Tag.ToString().Split(':')[1];
                        MssageSender.ExecI4App(appId);
                    }
                    else if (item.Tag.ToString().StartsWith("MC:"))
                    {
                        string appParam = item.Tag.ToString().Substring(3);
                        string title = item.Header.ToString();
                        appParam = appParam.Split(',')[0];
                        MssageSender.ExecMCApp(title + "," + appParam);
                    }
                    else
                    {
                        MenuContext menuContext = item.Tag as MenuContext;
                        if (menuContext != null)
                        {
                            Trace.WriteLine("[OnClick] menuContext.GetHashCode=" + menuContext.GetHashCode().ToString());
                            string regionType = menuContext.RegionType.ToString();
                            // The key is regionType plus startup parameter. Its list is created
                            // before the single-instance check below reads its Count.
                            if (dict_RegionTypeView.ContainsKey(regionType + click_menuItem_startUpParam) == false)
                            {
                                dict_RegionTypeView[regionType + click_menuItem_startUpParam] = new List<FrameworkElement>();
                            }
                            // Single-instance widgets are brought forward instead of being opened
                            // twice. In MiniMode 1, a detached window whose first child's first
                            // MenuContext has this region type is activated. If none matches,
                            // execution falls through and a new one opens.
                            if (menuContext.SingleInstance)
                            {
                                if (MiniMode == 1)
                                {
                                    foreach (DetachWindow detachWindow in PART_MdiContainer.list_detach_window)
                                    {
                                        if (detachWindow != null && detachWindow.IsLoaded && detachWindow.container != null && detachWindow.container.Children.Count > 0)
                                        {
                                            MdiChild firstChild = detachWindow.container.Children[0];
                                            if (firstChild != null)
                                            {
                                                List<MenuContext> childMenuContexts = firstChild.Tag as List<MenuContext>;
                                                if (childMenuContexts != null && childMenuContexts[0].RegionType.ToString() == regionType)
                                                {
                                                    detachWindow.Activate();
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (dict_RegionTypeView[regionType + click_menuItem_startUpParam].Count > 0)
                                {
                                    // This branch is reached when views are already tracked under
                                    // the key. It focuses the first MDI child with a matching
                                    // region type and then returns even if no child matched,
                                    // because a non-zero Count is taken as proof that the widget
                                    // is open.
                                    foreach (MdiChild openedChild in PART_MdiContainer.Children)
                                    {
                                        List<MenuContext> childMenuContexts = openedChild.Tag as List<MenuContext>;
                                        if (childMenuContexts != null && childMenuContexts[0].RegionType.ToString() == regionType)
                                        {
                                            openedChild.Focus();
                                            break;
                                        }
                                    }
                                    return;
                                }
                            }
                            string new_window_value = "";
                            string startUpParam = click_menuItem_startUpParam;
                            string header_name = click_menuItem_title;
                            // Looks up the new-window setting under ControlName plus header text.
                            // A value of "1" opens the widget in a separate process, but only
                            // outside MiniMode 1 and when start_regionType is empty.
                            if (dict_NewChildWindow.ContainsKey(menuContext.ControlName + header_name))
                            {
                                new_window_value = dict_NewChildWindow[menuContext.ControlName + header_name];
                            }
                            if (new_window_value == "1" && MiniMode != 1 && string.IsNullOrEmpty(start_regionType))
                            {
                                // The "N" format gives 32 hex digits without hyphens. The GUID is
                                // recorded in childGuidHashSet before the process is started.
                                string childGuid = Guid.NewGuid().ToString("N");
                                childGuidHashSet.Add(childGuid);
                                StartChildProcess(childGuid, "", "", menuContext.RegionType.ToString(), 0);
                                return;
                            }
                            else
                            {
                                // Platform arguments are built only when there is a startup
                                // parameter; otherwise null is passed on.
                                OpenWidgetEventPlatformArgs PlatformArgs = null;
                                if (string.IsNullOrEmpty(startUpParam) == false)
                                {
                                    PlatformArgs = new OpenWidgetEventPlatformArgs(null, Guid.Empty);
                                    PlatformArgs.StartUpParam = startUpParam;
                                }
                                // For non-single-instance widgets with a ResolveAction, the action
                                // is called with 1. Every view it returns is placed in one
                                // MdiChild, which is created on the first view, so an empty list
                                // creates no window.
                                if (menuContext.ResolveAction != null && menuContext.SingleInstance == false)
                                {
                                    MdiChild mdiChild = null;
                                    var list = menuContext.ResolveAction.Invoke(1);
                                    foreach (var view in list)
                                    {
                                        if (mdiChild == null)
                                        {
                                            mdiChild = new MdiChild();
                                            mdiChild.IsChildWindow = WidgetsContainerControl.isChildWindow;
                                            mdiChild.Closing += MdiChild_Closing;
                                            mdiChild.Loaded += MdiChild_Loaded;
                                            List<MenuContext> listMenuContext = new List<MenuContext>();
                                            listMenuContext.Add(menuContext);
                                            // The child's properties and menu context list are set
                                            // before it is added to the container.
                                            SetMdiChildProperty(mdiChild, listMenuContext, startUpParam, true, true);
                                            double screenScale = Common.GetScreenScale1();
                                            if (menuContext.MinWidth > 0)
                                            {
                                                mdiChild.MinWidth = menuContext.MinWidth;
                                            }
                                            if (menuContext.MinHeight > 0)
                                            {
                                                mdiChild.MinHeight = menuContext.MinHeight;
                                            }
                                            mdiChild.MinWidth = 100;
                                            mdiChild.MinHeight = 100;
                                            PART_MdiContainer.Children.Add(mdiChild);
                                        }
                                        // A view without a Tag gets a title from
                                        // dict_regionType_title. The key with the startup
                                        // parameter is preferred, then the plain region type; if
                                        // neither exists, the Tag stays null.
                                        if (view.Tag == null)
                                        {
                                            if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + startUpParam))
                                            {
                                                view.Tag = dict_regionType_title[menuContext.RegionType.ToString() + startUpParam];
                                            }
                                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                                            {
                                                view.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                                            }
                                        }
                                        mdiChild.AddContent(view, menuContext);
                                        // A view is recorded in its key's list only once, even if
                                        // the ResolveAction returns it again.
                                        if (dict_RegionTypeView[regionType + click_menuItem_startUpParam].Contains(view) == false)
                                        {
                                            dict_RegionTypeView[regionType + click_menuItem_startUpParam].Add(view);
                                        }
                                        UpdateOpenedWidgetItem(mdiChild.Title, regionType, view);
                                    }
                                }
                                else
                                {
                                    AddMdiChildToMdiContainer(menuContext, regionType, PlatformArgs, WindowState.Normal);
                                }
                            }
                           

                            // After a widget opens in this process, every popup in list_popup is
                            // closed at ContextIdle, after the current click has been processed.
                            // The single-instance and separate-process paths return before this
                            // point.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                foreach (var popup in list_popup)
                                {
                                    popup.IsOpen = false;
                                }
                            }));
                        }
                    }
                }
            }
            // With menu style "1" the event is marked handled, so later handlers on its route do
            // not run unless they were registered to receive handled events.
            if (Master2_MenuStyle == "1")
            {
                e.Handled = true;
            }
        }
    }
}
