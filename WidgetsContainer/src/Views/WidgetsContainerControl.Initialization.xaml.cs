/*
 * Sets up the container's shell: it lays out the menu bar and function buttons in either a compact
 * horizontal style or a vertical side style, turning the top-level menus into popups in the side
 * style. Once the quote service is ready, it subscribes to app-level topics, requests their
 * current values and restores the RTD switch. The rtd_status field carries RTD state:
 * SetRTDToTCore publishes it, saves it and writes spreadsheet throttle intervals to the registry,
 * and SetRTDStatus shows it on the button and the menu checks. Child windows keep a single widget
 * entry and open it maximized, while the main window pre-starts silent child processes on
 * background threads.
 */
using I4Framework;
using static I4Framework.Define;
using CommonControl;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using WPF.MDI;
using Puzzle.Interfaces.Infrastructure;
using System.Threading;
using System.Windows.Media.Effects;

namespace WidgetsContainer.Views
{
	[TemplatePart(Name = "PART_MdiContainer", Type = typeof(MdiContainer))]
	[TemplatePart(Name = "PART_Menu", Type = typeof(Menu))]
	public partial class WidgetsContainerControl : UserControl
    {
        #region 初始化
        /// <summary>
        /// Picks one of two layouts from Master2_MenuStyle and MiniMode. Style "0", or any style
        /// with MiniMode 1, gives the compact horizontal bar; style "1" with MiniMode 0 gives the
        /// vertical side menu. Any other combination, for example style "2" with MiniMode 0, leaves
        /// every control as it is.
        /// </summary>
        private void SetLayoutStyle()
        {
            if (Master2_MenuStyle == "0" || MiniMode == 1)
            {
                line_top.Visibility = Visibility.Hidden;
                // The panel template comes from this control's resources; the "as" cast gives null
                // if the key is missing or holds another type.
                PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel_MiniMode"] as ItemsPanelTemplate;

                stackPanel_function.Orientation = Orientation.Horizontal;
                stackPanel_function.HorizontalAlignment = HorizontalAlignment.Right;
                // UpdateLayout forces a measure and arrange pass at once, so the new orientation
                // takes effect before the column width below changes.
                stackPanel_function.UpdateLayout();

                // A zero width collapses the left column that the side style uses for the vertical
                // menu.
                main_grid.ColumnDefinitions[0].Width = new GridLength(0);

                stackPanel_buttons.Orientation = Orientation.Horizontal;
                stackPanel_buttons.HorizontalAlignment = HorizontalAlignment.Right;

                stackPanel_buttons.VerticalAlignment = VerticalAlignment.Center;
                stackPanel_buttons.Margin = new Thickness(5, 0, 5, 0);
                // Orientation was already set to Horizontal above; setting it again changes
                // nothing.
                stackPanel_function.Orientation = Orientation.Horizontal;

                btn_save.Height = 17;
                btn_save.Margin = new Thickness(0, 0, 7, 2);
                btn_autoResize.Height = 15;
                btn_autoResize.Width = 15;
                btn_autoResize.Margin = new Thickness(0, 0, 0, 0);
                // Within the compact layout, MiniMode 1 uses slightly smaller buttons (17/15) than
                // the plain style-"0" bar (18/16).
                if (MiniMode == 1)
                {
                    btn_account.Height = 17;
                    btn_account.Width = 17;
                    btn_account.Margin = new Thickness(5, 1, 0, 2);

                    btn_tradeGroup.Height = 17;
                    btn_tradeGroup.Width = 17;
                    btn_tradeGroup.Margin = new Thickness(5, 1, 0, 2);

                    btn_message.Height = 17;
                    btn_message.Width = 17;
                    btn_message.Margin = new Thickness(5, 2, 0, 3);
                    
                    btn_rtd.Height = 15;
                    btn_rtd.Width = 15;
                    btn_rtd.Margin = new Thickness(5, 2, 0, 3);
                }
                else
                {

                    btn_account.Height = 18;
                    btn_account.Width = 18;
                    btn_account.Margin = new Thickness(5, 0, 0, 3);

                    btn_tradeGroup.Height = 18;
                    btn_tradeGroup.Width = 18;
                    btn_tradeGroup.Margin = new Thickness(5, 0, 0, 3);

                    btn_message.Height = 18;
                    btn_message.Width = 18;
                    btn_message.Margin = new Thickness(5, 0, 0, 3);
                    
                    btn_rtd.Height = 16;
                    btn_rtd.Width = 16;
                    btn_rtd.Margin = new Thickness(5, 0, 0, 3);
                }
                text_localTime.Margin = new Thickness(10, 0, 2, 0);
                text_localTime.VerticalAlignment = VerticalAlignment.Center;
                border_light.Margin = new Thickness(7, 0, 0, 0);
                border_light.VerticalAlignment = VerticalAlignment.Center;                    
                line_menu_buttons_1.Visibility = Visibility.Hidden;
                line_menu_buttons_2.Visibility = Visibility.Visible;
                
            }
            else if (Master2_MenuStyle == "1" && MiniMode == 0)
            {
                // A column span of 1 keeps the menu grid inside the narrow left column.
                Grid.SetColumnSpan(grid_menu, 1);
                line_top.Visibility = Visibility.Visible;
                PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel"] as ItemsPanelTemplate;

                stackPanel_function.Orientation = Orientation.Vertical;
                stackPanel_function.HorizontalAlignment = HorizontalAlignment.Center;
                stackPanel_function.UpdateLayout();

                // The left column is 40 wide and holds the vertical menu, which is placed in row 1
                // below.
                main_grid.ColumnDefinitions[0].Width = new GridLength(40);

                stackPanel_buttons.Orientation = Orientation.Vertical;
                stackPanel_buttons.HorizontalAlignment = HorizontalAlignment.Right;
                stackPanel_buttons.VerticalAlignment = VerticalAlignment.Bottom;
                stackPanel_buttons.Margin = new Thickness(0, 0, 0, 5);
                stackPanel_function.Orientation = Orientation.Vertical;
                // Clearing the MDI container's Menu comes before grid_menu is added to main_grid,
                // so the menu has no other layout role there.
                PART_MdiContainer.Menu = null;
                // The Contains check keeps this safe on repeated calls, because adding an element
                // that is already a child of the same panel throws.
                if (!main_grid.Children.Contains(grid_menu))
                {
                    main_grid.Children.Add(grid_menu);
                }
                Grid.SetRow(grid_menu, 1);

                btn_save.Height = 24;
                btn_save.Margin = new Thickness(0, 0, 2, 5);
                btn_autoResize.Height = 19;
                btn_autoResize.Width = 20;
                btn_autoResize.Margin = new Thickness(1, 2, 0, 5);

                btn_account.Height = 22;
                btn_account.Width = 22;
                btn_account.Margin = new Thickness(5, 1, 5, 5);

                btn_tradeGroup.Height = 22;
                btn_tradeGroup.Width = 22;
                btn_tradeGroup.Margin = new Thickness(6, 1, 5, 5);

                btn_message.Height = 22;
                btn_message.Width = 22;
                btn_message.Margin = new Thickness(3, 1, 5, 5);
                
                btn_rtd.Height = 22;
                btn_rtd.Width = 22;
                btn_rtd.Margin = new Thickness(3, 1, 5, 5);

                text_localTime.Margin = new Thickness(5, 2, 5, 0);
                text_localTime.VerticalAlignment = VerticalAlignment.Top;
                border_light.Margin = new Thickness(0, 2, 10, 0);
                border_light.VerticalAlignment = VerticalAlignment.Top;
                
                line_menu_buttons_1.Visibility = Visibility.Visible;
                line_menu_buttons_2.Visibility = Visibility.Hidden;

                // The four top-level items take their side-style looks from the style_* fields
                // before their children are moved into popups.
                menuItem_file.Style = style_Page;
                menuItem_apps.Style = style_Apps;
                menuItem_setting.Style = style_Setting;
                menuItem_help.Style = style_Help;
                // Only the apps popup's return value is kept; the other three calls are made for
                // their side effects on the menu items.
                ConvertMenuToPopup(menuItem_file);
                Popup popup_app = ConvertMenuToPopup(menuItem_apps);
                // Removing the handler before adding it leaves exactly one subscription, even
                // though ConvertMenuToPopup returns the same cached popup on every later call.
                popup_app.Opened -= P_Opened;
                popup_app.Opened += P_Opened;
                ConvertMenuToPopup(menuItem_setting);
                ConvertMenuToPopup(menuItem_help);
            }
        }
        /// <summary>
        /// The apps list is rebuilt each time its popup opens, so it reflects the app list at that
        /// moment and not at layout time.
        /// </summary>
        private void P_Opened(object sender, EventArgs e)
        {
            AddAppMenuItems();
        }

        /// <summary>
        /// Moves a menu item's children into a new Popup and stores that popup in the item's Tag.
        /// It returns null outside menu style "1" or when an exception is logged. When the Tag
        /// already holds a Popup, it returns that popup without rebuilding it, so repeated layout
        /// passes don't register the click handlers twice.
        /// </summary>
        private Popup ConvertMenuToPopup(MenuItem menuItem)
        {
            try
            {

                if (Master2_MenuStyle != "1")
                {
                    return null;
                }

                if (menuItem.Tag!=null && menuItem.Tag is Popup)
                {
                    return ((Popup)menuItem.Tag);
                }
                Popup popup = new Popup();
                popup.PlacementTarget = menuItem;
                // The popup opens to the right of the item; the -1 offset moves it one unit left,
                // back onto the item's edge.
                popup.Placement = PlacementMode.Right;
                popup.HorizontalOffset = -1;
                Border border = new Border();
                border.Style = this.Resources["PopupBorderStyle"] as Style;
                popup.Child = border;
                StackPanel stackPanel = new StackPanel();
                border.Child = stackPanel;
                menuItem.Tag = popup;
                // A left-button release on the item toggles the popup; see MenuItem_left_Click.
                menuItem.PreviewMouseLeftButtonUp += MenuItem_left_Click;
                popup.PreviewMouseUp += popup_PreviewMouseUp;
                // With StaysOpen false, a click outside the popup closes it.
                popup.StaysOpen = false;
                // The items are copied into a list first, because removing entries from Items
                // while enumerating it directly would throw.
                foreach (var item in menuItem.Items.Cast<object>().ToList())
                {
                    // Each child is removed before it is added to the stack panel, because a WPF
                    // element can have only one logical parent. Items that are neither a MenuItem
                    // nor a Separator are removed and dropped.
                    menuItem.Items.Remove(item);
                    MenuItem moveSubMenu = item as MenuItem;
                    if (moveSubMenu != null)
                    {
                        moveSubMenu.FontSize = 13;
                        moveSubMenu.Foreground = new BrushConverter().ConvertFromString("#AAAAAA") as SolidColorBrush;
                        stackPanel.Children.Add(moveSubMenu);
                    }
                    else if (item is Separator)
                    {
                        Line line = new Line();
                        line.X1 = 0;
                        line.X2 = 100;
                        line.Stretch = Stretch.Fill;
                        line.Stroke = I4Framework.Func.GetResource("DataGridBorder") as SolidColorBrush;
                        line.Margin = new Thickness(0,1,0,1);
                        stackPanel.Children.Add(line);
                    }
                }
                // Registering the popup in list_popup lets MenuItem_left_Click close the other
                // popups when this one opens.
                list_popup.Add(popup);
                return popup;
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
            return null;
        }
        /// <summary>
        /// Toggles the popup stored in the clicked item's Tag. When the toggle opens it, every
        /// other popup in list_popup is closed, so at most one menu popup is open at a time. Items
        /// without a popup in their Tag are ignored.
        /// </summary>
        private void MenuItem_left_Click(object sender, RoutedEventArgs e)
        {
            Popup p = ((MenuItem)sender).Tag as Popup;
            if (p != null)
            {
                p.IsOpen = !p.IsOpen;
                if (p.IsOpen)
                {
                    foreach (Popup pub in list_popup)
                    {
                        if (pub != p)
                        {
                            pub.IsOpen = false;
                        }
                    }
                }
            }
        }
        private void Img_logo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opening the context menu on press and marking the event handled stops the press from
            // going further down the route.
            img_logo.ContextMenu.IsOpen = true;
            e.Handled = true;
        }
        /// <summary>
        /// The release handler opens the same context menu again, so it shows on either mouse
        /// event.
        /// </summary>
        private void Img_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            img_logo.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Runs once the quote service is ready. Every topic subscription is made before the
        /// matching request is published, so a reply sent on a subscribed topic finds the
        /// subscription already in place. The method ends by reading the saved RTD flag and
        /// applying it. Any exception is logged and the remaining steps are skipped.
        /// </summary>
        private void QuoteService_OnInitialized()
        {
            CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] start");
            try
            {
                // Only the main window resubscribes the saved quote symbols; child windows skip
                // this step.
                if (!isChildWindow)
                {
                    _quoteService.SubSavedQuoteSymbols();
                }
                SendProfileData(1, "WidgetsContainerControl", this.GetHashCode(), "");

                // The Greeks list is handled as its own pair: subscribe to the reply topic, then
                // request the list at once.
                _quoteService.TopicSub("App_GreeksList");
                _quoteService.TopicPublish("App_GetGreeksList", 0, "");


                _quoteService.TopicSub("App_OnServerTimeDiff");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_OnServerTimeDiff");
                _quoteService.TopicSub("App_OnReplayDate");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_OnReplayDate");
                _quoteService.TopicSub("App_OnReplayTime");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_OnReplayTime");
                _quoteService.TopicSub("App_OnReplaySpeed");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_OnReplaySpeed");
                _quoteService.TopicSub("App_OnReplayDataType");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_OnReplayDataType");
                _quoteService.TopicSub("App_ConnectionStatus");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_ConnectionStatus");
                _quoteService.TopicSub("App_InstalledAppidList");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_InstalledAppidList");
                // The installed-MC-app subscription is skipped for system names starting with
                // "tcvoltrader", "tc4" or "jalrelor".
                if (!TCSystemName.StartsWith("tcvoltrader") && !TCSystemName.StartsWith("tc4") && !TCSystemName.StartsWith("jalrelor"))
                {
                    _quoteService.TopicSub("App_InstalledMCAppList");
                    CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_InstalledMCAppList");
                }
                _quoteService.TopicSub("App_MarketConvertUpdate");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_MarketConvertUpdate");
                _quoteService.TopicSub("App_WebSiteTitle");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_WebSiteTitle");
                _quoteService.TopicSub("AppManager_Command");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub AppManager_Command");
                _quoteService.TopicSub("App_QuoteType");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicSub App_QuoteType");

                // The requests below are published with parameter 0 and an empty string, except
                // App_CheckAppUpdate, which passes this app's ID.
                _quoteService.TopicPublish("App_GetServerTimeDiff", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetServerTimeDiff");
                _quoteService.TopicPublish("App_GetReplayDate", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetReplayDate");
                _quoteService.TopicPublish("App_GetReplayTime", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetReplayTime");
                _quoteService.TopicPublish("App_GetReplaySpeed", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetReplaySpeed");
                _quoteService.TopicPublish("App_CheckConnectionStatus", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_CheckConnectionStatus");
                _quoteService.TopicPublish("App_GetInstalledAppidList", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetInstalledAppidList");
                // This request tests only the "tcvoltrader" prefix, so "tc4" and "jalrelor"
                // systems still publish it.
                if (!TCSystemName.StartsWith("tcvoltrader"))
                {
                    _quoteService.TopicPublish("App_GetInstalledMCAppList", 0, "");
                    CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetInstalledMCAppList");
                }
                _quoteService.TopicPublish("App_GetWebSiteTitle", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetWebSiteTitle");
                _quoteService.TopicPublish("App_CheckSystemUpdate", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_CheckSystemUpdate");
                _quoteService.TopicPublish("App_CheckAppUpdate", 0, Prop.AppID);
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_CheckAppUpdate");
                _quoteService.TopicPublish("App_GetReplayDataType", 0, "");
                CommonLogs.Debug(this, $@"[QuoteService_OnInitialized] TopicPublish App_GetReplayDataType");

                // The persisted "RTDStatus" value defaults to "0", so RTD starts disabled unless
                // "1" was saved. Both branches push the flag to the core and the registry and then
                // refresh the button; only the value of rtd_status differs.
                if (Func.GetAppGlobalPermanentData("RTDStatus", "0", true) == "1")
                {
                    rtd_status = true;
                    SetRTDToTCore();
                    SetRTDStatus();
                }
                else
                {
                    rtd_status = false;
                    SetRTDToTCore();
                    SetRTDStatus();
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Pre-starts hidden child processes, each one on its own new thread so the caller isn't
        /// blocked. A Prepare_Window_Count of 0 turns this off. With _count 0 the method chooses
        /// how many to start; a positive _count asks for that many.
        /// </summary>
        private void PrepareSilentWindow(int _count = 0)
        {
            if (Prepare_Window_Count == 0)
                return;

            // A single-widget app starts the full Prepare_Window_Count, or the requested _count,
            // without checking the processes already tracked.
            if (bSingleWidgetApp)
            {
                if (_count == 0)
                {
                    for (int i = 0; i < Prepare_Window_Count; i++)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            StartChildProcessSilent();
                        })).Start();
                    }
                }
                else
                {
                    for (int i = 0; i < _count; i++)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            StartChildProcessSilent();
                        })).Start();
                    }
                }
            }
            else
            {
                // In the multi-window case only the main window prepares silent processes; child
                // windows return at once.
                if (isChildWindow)
                {
                    return;
                }
                if (_count == 0)
                {
                    int count = 0;
                    // The first call starts the full count and clears isFirstTimePrepare. Later
                    // calls top up to one below the target, leaving out the silent processes
                    // already in list_silent_window_pid. Example: a count of 3 with 1 pid tracked
                    // gives 3 - 1 - 1 = 1 new process. A result of zero or below starts none.
                    if (isFirstTimePrepare)
                    {
                        isFirstTimePrepare = false;
                        count = Prepare_Window_Count;
                    }
                    else
                    {
                        count = Prepare_Window_Count - 1 - list_silent_window_pid.Count;
                    }
                    CommonLogs.Debug(this, $@"[PrepareSilentWindow] count={count.ToString()}");
                    for (int i = 0; i < count; i++)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            StartChildProcessSilent();
                        })).Start();
                    }
                }
                else
                {
                    // An explicit request is ignored once the tracked silent processes reach
                    // Prepare_Window_Count; otherwise all _count are started, even if that goes
                    // past the target.
                    if (list_silent_window_pid.Count >= Prepare_Window_Count)
                        return;
                    CommonLogs.Debug(this, $@"[PrepareSilentWindow] count={_count.ToString()}");
                    for (int i = 0; i < _count; i++)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            StartChildProcessSilent();
                        })).Start();
                    }
                }
            }
        }
        #region WCF
        /// <summary>
        /// Shows a modal message, owned by the main window and offering only the confirm button,
        /// when a layout failed to load. With err_flag false it does nothing.
        /// </summary>
        private void ShowLoadLayoutErrorMsg(bool err_flag)
        {
            try
            {
                if (err_flag)
                {
                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                    dialog.btn_no.Visibility = Visibility.Hidden;
                    dialog.Owner = Application.Current.MainWindow;
                    // The text comes from a resource key; the literal is the fallback when the key
                    // isn't found.
                    dialog.txtBlock1.Text = Func.GetResource("WidgetsContainer.Menu.File.Msg1", "版面开启發生非预期错误，请重新设置并储存版面。").ToString();
                    // Topmost is turned off on all windows while the dialog blocks in ShowDialog,
                    // so no window covers it, and turned back on after it closes.
                    Common.SetAllWindowTopmostStatus(false);
                    dialog.ShowDialog();
                    Common.SetAllWindowTopmostStatus(true);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        #endregion WCF
        #endregion 初始化

        #region Code page
        /// <summary>
        /// In a child window started for a region type, narrows the widget menu down to the single
        /// matching entry and hides the apps menu. When needStartRegionType is set, it also opens
        /// that widget as a maximized MDI child. Nothing happens in the main window or when
        /// start_regionType is empty.
        /// </summary>
        private void StartNewChildWidget()
        {
            try
            {
                if (isChildWindow && !String.IsNullOrEmpty(start_regionType))
                {
                    MenuItem find_menuItem = null;
                    if (widgets != null)
                    {
                        // The widget groups, and menuItem_setting that took the Setting group's entries (InitializeMenu).
                        foreach (var item in list_widget_menu.Append(menuItem_setting))
                        {
                            MenuItem find_submenu = item;
                            if (find_submenu != null)
                            {
                                foreach (var item2 in find_submenu.Items)
                                {
                                    MenuItem find_child = item2 as MenuItem;
                                    if (find_child != null)
                                    {
                                        MenuContext find_childMenuContext = find_child.Tag as MenuContext;
                                        // Entries are matched by comparing their MenuContext
                                        // RegionType, as a string, with start_regionType; entries
                                        // without a MenuContext in their Tag are skipped.
                                        if (find_childMenuContext != null && find_childMenuContext.RegionType.ToString() == start_regionType)
                                        {
                                            find_menuItem = find_child;
                                            find_submenu.Items.Remove(find_child);
                                            // The break is needed after Remove, because
                                            // enumerating Items again after changing it would
                                            // throw. It only ends this group's scan, so a match in
                                            // a later group replaces the earlier one.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (find_menuItem != null)
                        {
                            // The widget groups stand in PART_Menu (InitializeMenu): they go as well.
                            foreach (var group in list_widget_menu) PART_Menu.Items.Remove(group);
                            // After clearing, the widgets menu holds only the matched entry, which
                            // was already detached from its group above and so can be added here.
                            widgets.Items.Clear();
                            widgets.Items.Add(find_menuItem);
                        }
                    }
                    if (menuItem_apps != null)
                    {
                        menuItem_apps.Visibility = Visibility.Collapsed;
                    }
                    if (needStartRegionType)
                    {
                        CommonLogs.Debug(this, $@"start_regionType={start_regionType}");
                        CommonLogs.Debug(this, $@"dict_regionType_menuContext.count={dict_regionType_menuContext.Count.ToString()}");
                        // The MDI child opens only when the region type has a MenuContext in
                        // dict_regionType_menuContext; if not, the two debug lines above are the
                        // only trace.
                        if (dict_regionType_menuContext.ContainsKey(start_regionType))
                        {
                            MenuContext menuContext = dict_regionType_menuContext[start_regionType];
                            AddMdiChildToMdiContainer(menuContext, start_regionType, null, WindowState.Maximized, null, false, false, false);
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
        /// Publishes the trade-API switch as "1" or "0" on TRADE.API.ENABLE. It does nothing when
        /// the quote service isn't set, and logs any exception from the publish.
        /// </summary>
        public void SetApiToTCore(bool bApiStatus)
        {
            CommonLogs.Debug(this, $@"[SetApiToTCore] bApiStatus={bApiStatus.ToString()}");
            try
            {
                if (_quoteService != null)
                {
                    string apiSetting = bApiStatus ? "1" : "0";
                    _quoteService.TopicPublish("TRADE.API.ENABLE", 1, apiSetting);
                    Func.SystemLogger(LogStatus.LogInfo, this, $@"[SetApiToTCore] TopicPublish TRADE.API.ENABLE strParam={apiSetting}");
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Pushes rtd_status to the core and sets spreadsheet RTD throttle intervals in the current
        /// user's registry. It returns true only if at least one numeric version subkey was found
        /// under either office key. For the "TW" version type it returns false and changes nothing.
        /// </summary>
        private bool SetRTDToTCore(int rtdThrottleInterval = -1)
        {
            if (VersionType == "TW")
            {
                return false;
            }
            // A negative rtdThrottleInterval, the default -1, means the saved interval is used
            // instead of a value from the caller.
            CommonLogs.Debug(this, $@"[SetRTDToTCore] rtdThrottleInterval={rtdThrottleInterval.ToString()} rtd_status={rtd_status.ToString()}");
            bool bResult = false;
            try
            {
                if (rtd_status)
                {
                    if (_quoteService != null)
                    {
                        _quoteService.TopicPublish("RTDEnable", 1, "1");
                        Func.SystemLogger(LogStatus.LogInfo, this, $@"[SetRTDToTCore] TopicPublish RTDEnable strParam=1");

                        // Only the main window saves the flag, as compact JSON
                        // {"Key":"RTDStatus","Value":"1"} sent through the connection checker's
                        // QuoteAPI rather than _quoteService. QuoteService_OnInitialized reads
                        // this saved value back at startup.
                        if (!isChildWindow)
                        {
                            JObject jo = new JObject();
                            jo["Key"] = "RTDStatus";
                            jo["Value"] = "1";
                            TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jo.ToString(Formatting.None));
                        }
                    }
                }
                else
                {
                    if (_quoteService != null)
                    {
                        _quoteService.TopicPublish("RTDEnable", 1, "0");
                        Func.SystemLogger(LogStatus.LogInfo, this, $@"[SetRTDToTCore] TopicPublish RTDEnable strParam=0");

                        if (!isChildWindow)
                        {
                            JObject jo = new JObject();
                            jo["Key"] = "RTDStatus";
                            jo["Value"] = "0";
                            TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jo.ToString(Formatting.None));
                        }
                    }
                }
                RegistryKey cuKey = Registry.CurrentUser;
                // The key is opened writable; if it doesn't exist, OpenSubKey returns null and
                // this block is skipped.
                cuKey = cuKey.OpenSubKey("Software\\Microsoft\\Office", true);
                if (cuKey != null)
                {
                    string[] officeVersionKeys = cuKey.GetSubKeyNames();
                    foreach (string s in officeVersionKeys)
                    {
                        double version = 0;
                        // Only subkeys whose names parse as numbers, such as "16.0", count as
                        // versions; names such as "Common" are passed over.
                        if (double.TryParse(s, out version))
                        {
                            // Registry.SetValue needs a full path that starts with the hive name,
                            // which the opened subkey's Name supplies.
                            string regkey = cuKey.OpenSubKey(s).Name + "\\Excel\\Options";
                            if (rtd_status)
                            {
                                int Value = 500;
                                // Interval example: -1 reads the saved "RTDThrottleInterval" value
                                // (default "500"), and text that isn't a number falls back to 500;
                                // a caller value of 1000 is written as 1000.
                                if (rtdThrottleInterval < 0)
                                {
                                    if (!int.TryParse(Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", true), out Value))
                                    {
                                        Value = 500;
                                    }
                                }
                                else
                                {
                                    Value = rtdThrottleInterval;
                                }
                                // An int value is written as a DWORD here, while the second office
                                // key below takes the value as a string.
                                Registry.SetValue(regkey, "RTDThrottleInterval", Value);
                                Func.SystemLogger(LogStatus.LogInfo, this, $@"[SetRTDToTCore] {regkey} RTDThrottleInterval={Value} (ms)");
                                bResult = true;
                            }
                            else
                            {
                                // When RTD is off, no registry value is written or removed, but a
                                // found version still counts toward the true result.
                                bResult = true;
                            }
                        }
                    }
                }
                cuKey = Registry.CurrentUser;
                cuKey = cuKey.OpenSubKey("Software\\kingsoft\\Office", true);
                if (cuKey != null)
                {
                    string[] officeVersionKeys = cuKey.GetSubKeyNames();
                    foreach (string s in officeVersionKeys)
                    {
                        double version = 0;
                        if (double.TryParse(s, out version))
                        {
                            string regkey = cuKey.OpenSubKey(s).Name + "\\et\\Application Settings";
                            if (rtd_status)
                            {
                                int Value = 500;
                                if (rtdThrottleInterval < 0)
                                {
                                    if (!int.TryParse(Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", true), out Value))
                                    {
                                        Value = 500;
                                    }
                                }
                                else
                                {
                                    Value = rtdThrottleInterval;
                                }
                                Registry.SetValue(regkey, "ThrottleInterval", Value.ToString());
                                Func.SystemLogger(LogStatus.LogInfo, this, $@"[SetRTDToTCore] {regkey} ThrottleInterval={Value.ToString()} (ms)");
                                bResult = true;
                            }
                            else
                            {
                                bResult = true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
            return bResult;
        }

        /// <summary>
        /// Brings the RTD button and the interval menu checks in line with rtd_status. The work is
        /// queued on the dispatcher at ContextIdle, so it can be called from any thread and runs
        /// after pending layout work. For the "TW" version type it returns without changes.
        /// </summary>
        private void SetRTDStatus()
        {
            if (VersionType == "TW")
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (rtd_status)
                    {
                        btn_rtd.Style = this.Resources["ImageRTDStyle_on2"] as Style;
                        // All four checks are cleared first, and only the item matching the saved
                        // interval is checked again. A saved value other than 500, 1000 or 3000
                        // leaves none of them checked.
                        menuItem_rtd_disable.IsChecked = false;
                        menuItem_rtd_500.IsChecked = false;
                        menuItem_rtd_1000.IsChecked = false;
                        menuItem_rtd_3000.IsChecked = false;
                        string rtdThrottleInterval = Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", true);
                        int Value = 500;
                        if (!int.TryParse(rtdThrottleInterval, out Value))
                        {
                            Value = 500;
                        }
                        if (Value == 500)
                        {
                            menuItem_rtd_500.IsChecked = true;
                        }
                        else if (Value == 1000)
                        {
                            menuItem_rtd_1000.IsChecked = true;
                        }
                        else if (Value == 3000)
                        {
                            menuItem_rtd_3000.IsChecked = true;
                        }
                    }
                    else
                    {
                        // The off image depends on the theme: the "Dark" extended resources get
                        // one style, and every other value gets the white variant.
                        if(Func.GetAppCommonProperty("AppExtendedResources","").ToString() == "Dark")
                        {
                            btn_rtd.Style = this.Resources["ImageRTDStyle_off2"] as Style;
                        }
                        else
                        {
                            btn_rtd.Style = this.Resources["ImageRTDStyle_off2_white"] as Style;
                        }                      
                        menuItem_rtd_disable.IsChecked = true;
                        menuItem_rtd_500.IsChecked = false;
                        menuItem_rtd_1000.IsChecked = false;
                        menuItem_rtd_3000.IsChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }));
        }
        #endregion Code page
    }
}
