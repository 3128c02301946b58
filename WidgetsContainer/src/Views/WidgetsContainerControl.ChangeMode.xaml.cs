/*
 * Switches the main application window between a compact mini mode and the normal multi-window
 * layout, based on the MiniMode field: 1 selects mini mode and any other value restores. The
 * method first stores and announces the new mode. It then moves shared title-bar pieces (the user
 * info view, the menu, the clock and the status light) between the host window's title strip and
 * this control's own panels, and swaps menu styles and popup placements. Size and position changes
 * are queued on the dispatcher at ContextIdle, so they run after the control moves above them.
 * Entering mini mode saves the window's size, minimum size and position in the MainWindow_*
 * fields, and restoring reads them back.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using WPF.MDI;

using System.Drawing.Imaging;
using System.Collections.Concurrent;
using TCoreService;
using System.Xml.Linq;
using I4Framework;
using TCoreAPI;

using Rectangle = System.Windows.Shapes.Rectangle;
using Point = System.Windows.Point;
using Cursors = System.Windows.Input.Cursors;
using Size = System.Windows.Size;
using Newtonsoft.Json.Linq;
using static I4Framework.Func;
using ChartSetting;
using System.Resources;
using System.Net.NetworkInformation;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Applies the current MiniMode value to the window and its chrome. When needChangePosition
        /// is true, the mini-mode path recentres the window horizontally on the screen it was on.
        /// When it is false, the window is recentred only if its Left is exactly 0. The restore
        /// path does not read the parameter. Exceptions in the synchronous part are logged and
        /// swallowed, so the method returns normally either way.
        /// </summary>
        private void ChangeMode(bool needChangePosition = true)
        {
            try
            {
                // In single-widget app mode the call does nothing: no mode is stored, no event is
                // published and no control is moved.
                if (bSingleWidgetApp)
                {
                    return;
                }
                CommonLogs.Debug(this, "[ChangeMode] start");
                // The title label and the logo are looked up by name on the host main window. The
                // logo's parent StackPanel (sp) is the title strip that receives the menu in mini
                // mode. If the logo or its StackPanel parent cannot be found, the whole switch is
                // skipped and only a debug line is logged.
                Label label_title = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                StackPanel sp = null;
                img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                if (img_logo != null)
                {
                    sp = img_logo.Parent as StackPanel;
                }
                if (sp != null)
                {
                    CommonLogs.Debug(this, "[ChangeMode] MiniMode=" + MiniMode);
                    EventPlatformArgs eventArgs;
                    JObject jObject;
                    object count;
                    // Only a container that is not a child window records the mode. The MiniMode
                    // value is published to the app's global permanent data under Master2_MiniMode
                    // and also written to the user INI file, so both stores hold the same string,
                    // for example "1". Child windows skip both writes and only publish the event
                    // below.
                    if (isChildWindow == false)
                    {
                        jObject = new JObject();
                        jObject["Key"] = "Master2_MiniMode";
                        jObject["Value"] = MiniMode.ToString();
                        count = null;
                        // count is passed by reference to TopicPublish and is not read afterwards.
                        TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jObject.ToString(Newtonsoft.Json.Formatting.None), ref count);
                        TCoreAPI.Util.WriteString("WidgetsContainerControl", "Master2_MiniMode", MiniMode.ToString(), UserSettingINI, "utf-8");
                    }
                    // Every container, child or not, publishes the change event with this control
                    // and its guid. This happens before any of the layout work below.
                    eventArgs = new EventPlatformArgs(this, guid);
                    changeModeByWidgetContainerEventPlatform.Publish(eventArgs);
                    // Only a value of exactly 1 enters mini mode. Any other value, including 0 or
                    // an unexpected number, takes the restore branch.
                    if (MiniMode == 1)
                    {
                        // The top row auto-sizes to its content in mini mode. The restore branch
                        // pins it back to a fixed 24 units.
                        main_grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                        // When the shared static UserInfoView instance exists, it is centred and
                        // given font size 12. It is then moved from the host window's button panel
                        // into this control's stackPanel_buttons at index 0.
                        if (UserInfoView.self != null)
                        {
                            UserInfoView.self.VerticalAlignment = VerticalAlignment.Center;
                            UserInfoView.self.Margin = new Thickness(0, 0, 5, 0);
                            UserInfoView.self.text_memberID.FontSize = 12;
                            UserInfoView.self.text_expire.FontSize = 12;
                            StackPanel _stackPanel_buttons = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                            // The move is queued on the dispatcher at Normal priority, and any
                            // exception is swallowed, so a failed move leaves the view where it
                            // was without stopping the switch. Removing comes before inserting
                            // because a WPF element can have only one logical parent, and Insert
                            // would throw if the view were still in the old panel.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    _stackPanel_buttons.Children.Remove(UserInfoView.self);
                                    stackPanel_buttons.Children.Insert(0, UserInfoView.self);
                                }
                                catch
                                {
                                }
                            }));
                            // Copies the title strip's background onto the host button panel, so
                            // both areas share one colour in mini mode.
                            _stackPanel_buttons.Background = sp.Background;
                        }
                        // The window title label is hidden unless the system name starts with
                        // mctrader. The same prefix check decides, further down, whether the
                        // window is pinned to the top of its screen.
                        if (!TCSystemName.StartsWith("mctrader"))
                        {
                            if (label_title != null)
                            {
                                label_title.Visibility = Visibility.Collapsed;
                            }
                        }

                        // The Deactivated handler is attached only while in mini mode; the restore
                        // branch detaches it.
                        Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
                        // Topmost is set to false and then true so that the property really
                        // changes, even if it was already true.
                        Application.Current.MainWindow.Topmost = false;
                        Application.Current.MainWindow.Topmost = true;
                        CommonLogs.Debug(this, "[ChangeMode] MainWindow.Topmost=" + Application.Current.MainWindow.Topmost);
                        // All eight resize grips are disabled and the host window is set to
                        // NoResize, which fixes the mini-mode size. Any grip may be absent, which
                        // is why each one is null-checked.
                        if (ResizeLeft != null)
                        {
                            ResizeLeft.IsEnabled = false;
                        }
                        if (ResizeTop != null)
                        {
                            ResizeTop.IsEnabled = false;
                        }
                        if (ResizeRight != null)
                        {
                            ResizeRight.IsEnabled = false;
                        }
                        if (ResizeBottom != null)
                        {
                            ResizeBottom.IsEnabled = false;
                        }
                        if (ResizeTopLeft != null)
                        {
                            ResizeTopLeft.IsEnabled = false;
                        }
                        if (ResizeTopRight != null)
                        {
                            ResizeTopRight.IsEnabled = false;
                        }
                        if (ResizeBottomRight != null)
                        {
                            ResizeBottomRight.IsEnabled = false;
                        }
                        if (ResizeBottomLeft != null)
                        {
                            ResizeBottomLeft.IsEnabled = false;
                        }
                        I4Framework.Prop.MainWindow.ResizeMode = ResizeMode.NoResize;
                        // previous_windowState is taken from thisWindow before any size change. A
                        // maximized main window is then returned to Normal later, at ContextIdle,
                        // after being given the stored normal size.
                        previous_windowState = thisWindow.WindowState;
                        if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    // The stored normal size is applied first and then checked
                                    // against a floor of 100. If the stored normal height is under
                                    // 100, the stored values are reset to 759 by 1440. If the
                                    // window is still under 100 high, it gets that same size. For
                                    // example, a stored normal height of 0 gives the window 0
                                    // first, then 759 high and 1440 wide, before its state
                                    // changes.
                                    Application.Current.MainWindow.Height = I4Framework.Prop.WindowNormalHeight;
                                    Application.Current.MainWindow.Width = I4Framework.Prop.WindowNormalWidth;
                                    CommonLogs.Debug(this, "[ChangeMode] 1 MainWindow.Height=" + Application.Current.MainWindow.Height);
                                    CommonLogs.Debug(this, "[ChangeMode] 1 MainWindow.Width=" + Application.Current.MainWindow.Width);
                                    if (I4Framework.Prop.WindowNormalHeight < 100)
                                    {
                                        I4Framework.Prop.WindowNormalHeight = 759;
                                        I4Framework.Prop.WindowNormalWidth = 1440;
                                    }
                                    if (Application.Current.MainWindow.Height < 100)
                                    {
                                        Application.Current.MainWindow.Height = 759;
                                        Application.Current.MainWindow.Width = 1440;
                                        CommonLogs.Debug(this, "[ChangeMode] 2 MainWindow.Height=" + Application.Current.MainWindow.Height);
                                        CommonLogs.Debug(this, "[ChangeMode] 2 MainWindow.Width=" + Application.Current.MainWindow.Width);
                                    }
                                    // WindowState is changed last, so the window leaves the
                                    // maximized state with its size already set above.
                                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                                }
                                catch (Exception ex)
                                {
                                    CommonLogs.Error(this, ex);
                                }
                            }));
                        }
                        // Double-clicking the title no longer maximizes in mini mode; the restore
                        // branch sets this back to true.
                        I4Framework.Prop.IsDoubleClickToMaximize = false;
                        // The title strip and the logo are nudged up by 3 units in mini mode.
                        // Restore puts the strip margin back to 0 and the logo margin to 3,0,2,2.
                        sp.Margin = new Thickness(0, -3, 0, 0);
                        Image img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                        if (img_logo != null)
                        {
                            img_logo.Margin = new Thickness(3, -3, 2, 0);
                        }
                        Button btn_minimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                        Button btn_maximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                        if (btn_maximize != null)
                        {
                            // Master2_MiniModeSwitch defaults to "1" when absent. With "1", the
                            // maximize button stays visible and is hooked to
                            // I4F_MainWindowMaximize_Click, which the restore branch unhooks. With
                            // any other value, the button is hidden.
                            if (GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false) == "1")
                            {
                                btn_maximize.Click += I4F_MainWindowMaximize_Click;
                            }
                            else
                            {
                                btn_maximize.Visibility = Visibility.Collapsed;
                            }
                        }
                        Button btn_close = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
                        Button btn_mini = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        // The mini-mode button is hidden in mini mode whatever the setting. With
                        // the switch at "1", its click handler is also removed; restore shows the
                        // button and adds the handler again.
                        if (btn_mini != null)
                        {
                            if (GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false) == "1")
                            {
                                btn_mini.Visibility = Visibility.Collapsed;
                                btn_mini.Click -= I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                btn_mini.Visibility = Visibility.Collapsed;
                            }
                        }
                        // The reload-page, default-page and save-page items and their separator
                        // are hidden in mini mode and shown again on restore.
                        item_reloadPage.Visibility = Visibility.Collapsed;
                        item_LoadDefaultPage.Visibility = Visibility.Collapsed;
                        item_savePage.Visibility = Visibility.Collapsed;
                        separator_arrange.Visibility = Visibility.Collapsed;
                        // PART_Menu leaves grid_menu and is inserted into the title strip at index
                        // 2, after the strip's first two children, which include the logo. It must
                        // be removed first because it can have only one parent. If sp has fewer
                        // than two children, Insert throws and the outer catch logs it. The
                        // DataContext is set again after the move.
                        grid_menu.Children.Remove(PART_Menu);
                        sp.Children.Insert(2, PART_Menu);
                        PART_Menu.DataContext = viewModel;
                        // Both title icon helpers run in mini mode; the restore branch calls
                        // WindowTitleRemoveAppIcon.
                        WindowTitleAddAppIcon();
                        WindowTitleAddMCAppIcon();
                        line_minimode.Visibility = Visibility.Visible;
                        SetLayoutStyle();
                        btn_save.Visibility = Visibility.Collapsed;
                        btn_autoResize.Visibility = Visibility.Collapsed;
                        // When Master2_MenuStyle is "1", the account, trade-group, message and RTD
                        // buttons get left margin 5 and stepped bottom margins of 1 to 4 in mini
                        // mode.
                        if (Master2_MenuStyle == "1")
                        {
                            btn_account.Margin = new Thickness(5, 0, 0, 1);
                            btn_tradeGroup.Margin = new Thickness(5, 0, 0, 2);
                            btn_message.Margin = new Thickness(5, 0, 0, 3);
                            btn_rtd.Margin = new Thickness(5, 0, 0, 4);
                        }
                        // Each top-level menu switches to its matching _No_Img style here. The
                        // restore branch maps each one back to the image style of the same name.
                        menuItem_file.Style = style_Page_No_Img;
                        menuItem_apps.Style = style_Apps_No_Img;
                        menuItem_setting.Style = style_Setting_No_Img;
                        menuItem_help.Style = style_Help_No_Img;
                        if (Master2_MenuStyle == "1")
                        {
                            // Master2_MenuStyle "1" uses popup-style menus. In mini mode, each
                            // top-level popup opens below its item instead of to the right. Here
                            // the placement is changed only when the menu item's Tag already holds
                            // a Popup.
                            if (menuItem_file.Tag is Popup)
                            {
                                ConvertMenuToPopup(menuItem_file).Placement = PlacementMode.Bottom;
                            }
                            if (menuItem_apps.Tag is Popup)
                            {
                                ConvertMenuToPopup(menuItem_apps).Placement = PlacementMode.Bottom;
                            }
                            if (menuItem_setting.Tag is Popup)
                            {
                                ConvertMenuToPopup(menuItem_setting).Placement = PlacementMode.Bottom;
                            }
                            if (menuItem_help.Tag is Popup)
                            {
                                ConvertMenuToPopup(menuItem_help).Placement = PlacementMode.Bottom;
                            }
                            // The mini-mode items panel template is looked up in this control's
                            // resources by key. A missing key gives null through the as cast.
                            PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel_MiniMode"] as ItemsPanelTemplate;
                            //返回行情menu改横行按鈕
                            stackPanel_function.Orientation = Orientation.Horizontal;
                            // The function panel becomes a horizontal row aligned to the right.
                            // UpdateLayout forces a layout pass before the clock and the light are
                            // added to it.
                            stackPanel_function.HorizontalAlignment = HorizontalAlignment.Right;
                            stackPanel_function.UpdateLayout();
                            //把时间和灯放到标题栏
                            StackPanel p = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                            // The local time text and the status light leave the host window's
                            // button panel and are appended to the end of stackPanel_function,
                            // time first, then rebound to viewModel. Restore reverses this by
                            // inserting both at index 0 of the host panel, light first, so the
                            // time ends up first again.
                            p.Children.Remove(text_localTime);
                            p.Children.Remove(border_light);
                            if (stackPanel_function != null)
                            {
                                stackPanel_function.Children.Insert(stackPanel_function.Children.Count, text_localTime);
                                stackPanel_function.Children.Insert(stackPanel_function.Children.Count, border_light);
                                text_localTime.DataContext = viewModel;
                                border_light.DataContext = viewModel;
                            }
                            // Vertical centring and these margins fit the single-row title bar.
                            // Restore sets both elements back to Top alignment with their earlier
                            // margins.
                            text_localTime.VerticalAlignment = VerticalAlignment.Center;
                            border_light.VerticalAlignment = VerticalAlignment.Center;
                            text_localTime.Margin = new Thickness(10, 1, 5, 0);
                            border_light.Margin = new Thickness(0, 0, 10, 0);
                        }
                        // The list of opened widgets is hidden in mini mode and shown again on
                        // restore.
                        stackPanel_opendWidget.Visibility = Visibility.Collapsed;
                        // Each item in PART_Menu is matched by its header text against localized
                        // resource strings, each fetched with a fallback. Two of the checks also
                        // accept a fixed literal alternative. An item that matches none of them
                        // keeps its current style. With the popup menu style, the popup opens
                        // Bottom, but only when the item's Tag is a Popup.
                        foreach (var item in PART_Menu.Items)
                        {
                            MenuItem menuitem = item as MenuItem;
                            if (menuitem != null)
                            {
                                // Header.ToString() throws if an item has no header. The outer
                                // catch then abandons the rest of the switch, including the
                                // deferred geometry step.
                                if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Trade", "交易")).ToString())
                                {
                                    menuitem.Style = style_Trade_No_Img;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Analysis", "分析")).ToString() || menuitem.Header.ToString() == "權分析")
                                {
                                    menuitem.Style = style_Analysis_No_Img;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Chart", "图表")).ToString())
                                {
                                    menuitem.Style = style_Chart_No_Img;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Strategy", "策略")).ToString())
                                {
                                    menuitem.Style = style_Strategy_No_Img;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Edit", "设置")).ToString())
                                {
                                    menuitem.Style = style_Setting_No_Img;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Quote", "行情")).ToString() || menuitem.Header.ToString() == "報價")
                                {
                                    menuitem.Style = style_Quote_No_Img;
                                }
                                if (Master2_MenuStyle == "1")
                                {
                                    if (menuitem.Tag is Popup)
                                    {
                                        ConvertMenuToPopup(menuitem).Placement = PlacementMode.Bottom;
                                    }
                                }
                            }
                        }
                        // The screen scale factor is read once, before queueing. The lambda uses
                        // it to turn screen working-area coordinates into window coordinates.
                        double scale2 = Common.GetScreenScale2();
                        // Geometry is applied at ContextIdle, after the queued control moves. The
                        // current size is saved only when it is larger than the mini-mode size, so
                        // a second mini-mode call does not overwrite the normal size with the mini
                        // size. For example, if Height already equals MiniMode_Height,
                        // MainWindow_Height keeps its earlier value. The minimum size and the
                        // position are saved every time.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                MainWindow_MinHeight = Application.Current.MainWindow.MinHeight;
                                MainWindow_MinWidth = Application.Current.MainWindow.MinWidth;
                                if (Application.Current.MainWindow.Height > MiniMode_Height)
                                {
                                    MainWindow_Height = Application.Current.MainWindow.Height;
                                }
                                if (Application.Current.MainWindow.Width > MiniMode_Width)
                                {
                                    MainWindow_Width = Application.Current.MainWindow.Width;
                                }
                                MainWindow_Top = Application.Current.MainWindow.Top;
                                MainWindow_Left = Application.Current.MainWindow.Left;
                                // The minimums are lowered before Height and Width are set,
                                // because WPF clamps a window's size to its minimum size.
                                Application.Current.MainWindow.MinHeight = MiniMode_Height;
                                Application.Current.MainWindow.MinWidth = MiniMode_Width;
                                Application.Current.MainWindow.Height = MiniMode_Height;
                                // Except on mctrader systems, thisWindow is moved to the top edge
                                // of the screen bounds returned by GetCurrentScreenBound; only the
                                // top value is used.
                                if (!TCSystemName.StartsWith("mctrader"))
                                {
                                    double left = 0, top = 0, right = 0, bottom = 0;
                                    GetCurrentScreenBound(ref left, ref top, ref right, ref bottom);
                                    thisWindow.Top = top;
                                }
                                Application.Current.MainWindow.Width = MiniMode_Width;
                                ChangeMiniModeWindowWidth();
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Height=" + Application.Current.MainWindow.Height);
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Width=" + Application.Current.MainWindow.Width);
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Left=" + Application.Current.MainWindow.Left);
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Top=" + Application.Current.MainWindow.Top);
                                CommonLogs.Debug(this, "[ChangeMode] needChangePosition=" + needChangePosition);
                                // A negative Top, after resizing and the pinning above, is clamped
                                // to 0.
                                if (Application.Current.MainWindow.Top < 0)
                                {
                                    Application.Current.MainWindow.Top = 0;
                                    CommonLogs.Debug(this, "[ChangeMode] 6 MainWindow.Top=" + Application.Current.MainWindow.Top);
                                }
                                // The window is recentred horizontally when needChangePosition is
                                // true or when Left is exactly 0. The screen is chosen by the Left
                                // value saved before resizing: the first screen whose working area
                                // spans it horizontally is used. If no screen matches, Left stays
                                // as it is.
                                if (needChangePosition || Application.Current.MainWindow.Left == 0)
                                {
                                    System.Windows.Forms.Screen[] screen = System.Windows.Forms.Screen.AllScreens;
                                    for (int j = 0; j < screen.Length; j++)
                                    {
                                        var workingArea = screen[j].WorkingArea;
                                        if (workingArea.Left <= MainWindow_Left && MainWindow_Left <= workingArea.Right)
                                        {
                                            // Left is set to the working area's centre times
                                            // scale2, minus 350, which is half the 700 width named
                                            // in the comment. The half width is integer-divided
                                            // before scaling. For an area from 0 to 1920 at scale2
                                            // 1.0, this gives 0 + 960 - 350 = 610. At scale2 1.25
                                            // it gives 1200 - 350 = 850.
                                            Application.Current.MainWindow.Left = workingArea.Left * scale2 + (workingArea.Right - workingArea.Left) / 2 * scale2 - 350;//最小寬度700
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));
                        // The MouseMove handler is removed before it is added, so repeated
                        // mini-mode calls leave exactly one subscription. Restore only removes it.
                        Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;
                        Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;
                    }
                    else
                    {
                        if (!bSingleWidgetApp)
                        {
                            main_grid.RowDefinitions[0].Height = new GridLength(24);
                        }
                        // Restore gives the user info view Top alignment, font size 13 and a wider
                        // right margin. It then moves the view from this control's
                        // stackPanel_buttons back to the front of the host window's panel, again
                        // through the dispatcher with errors swallowed.
                        if (UserInfoView.self != null)
                        {
                            UserInfoView.self.VerticalAlignment = VerticalAlignment.Top;
                            UserInfoView.self.Margin = new Thickness(0, 2, 12, 0);
                            UserInfoView.self.text_memberID.FontSize = 13;
                            UserInfoView.self.text_expire.FontSize = 13;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    stackPanel_buttons.Children.Remove(UserInfoView.self);
                                    StackPanel p = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                                    p.Children.Insert(0, UserInfoView.self);
                                }
                                catch
                                {
                                }
                            }));
                        }
                        if (label_title != null)
                        {
                            label_title.Visibility = Visibility.Visible;
                        }
                        item_reloadPage.Visibility = Visibility.Visible;
                        item_LoadDefaultPage.Visibility = Visibility.Visible;
                        item_savePage.Visibility = Visibility.Visible;
                        separator_arrange.Visibility = Visibility.Visible;
                        // PART_Menu goes back to the first slot of grid_menu and is rebound. After
                        // SetLayoutStyle, border_function is also rebound to viewModel.
                        sp.Children.Remove(PART_Menu);
                        grid_menu.Children.Insert(0, PART_Menu);
                        PART_Menu.DataContext = viewModel;
                        WindowTitleRemoveAppIcon();
                        line_minimode.Visibility = Visibility.Collapsed;
                        SetLayoutStyle();
                        border_function.DataContext = viewModel;
                        btn_save.Visibility = Visibility.Visible;
                        btn_autoResize.Visibility = Visibility.Visible;
                        stackPanel_function.UpdateLayout();
                        menuItem_file.Style = style_Page;
                        menuItem_apps.Style = style_Apps;
                        menuItem_setting.Style = style_Setting;
                        menuItem_help.Style = style_Help;
                        // With the popup menu style, the four top-level menus open to the Right
                        // again. Here ConvertMenuToPopup is called without checking the Tag. The
                        // apps popup's Opened handler is removed and then added, so it is attached
                        // exactly once however often restore runs.
                        if (Master2_MenuStyle == "1")
                        {
                            ConvertMenuToPopup(menuItem_file).Placement = PlacementMode.Right;
                            Popup p = ConvertMenuToPopup(menuItem_apps);
                            p.Opened -= P_Opened;
                            p.Opened += P_Opened;
                            p.Placement = PlacementMode.Right;
                            ConvertMenuToPopup(menuItem_setting).Placement = PlacementMode.Right;
                            ConvertMenuToPopup(menuItem_help).Placement = PlacementMode.Right;
                        }
                        // A second block under the same condition restores the vertical items
                        // panel and the Top alignment and margins of the time and light. It also
                        // resets the margin of the opened-widget list.
                        if (Master2_MenuStyle == "1")
                        {
                            PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel"] as ItemsPanelTemplate;

                            //把时间和灯放到原来位置
                            stackPanel_function.Orientation = Orientation.Vertical;
                            text_localTime.VerticalAlignment = VerticalAlignment.Top;
                            border_light.VerticalAlignment = VerticalAlignment.Top;
                            text_localTime.Margin = new Thickness(5, 2, 5, 0);
                            border_light.Margin = new Thickness(0, 2, 10, 0);
                            stackPanel_opendWidget.Margin = new Thickness(20, 0, 0, 2);
                            stackPanel_function.Children.Remove(text_localTime);
                            stackPanel_function.Children.Remove(border_light);
                            // Both elements are inserted at index 0, light first, so the time text
                            // comes first, followed by the light. If the host panel cannot be
                            // found, both stay detached, since they were already removed from
                            // stackPanel_function.
                            StackPanel p = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                            if (p != null)
                            {
                                p.Children.Insert(0, border_light);
                                p.Children.Insert(0, text_localTime);
                                text_localTime.DataContext = viewModel;
                                border_light.DataContext = viewModel;
                            }
                        }
                        stackPanel_opendWidget.Visibility = Visibility.Visible;
                        // Uses the same header matching as the mini-mode loop, mapping each item
                        // back to its image style. With the popup menu style, every menu item's
                        // popup is set to Right.
                        foreach (var item in PART_Menu.Items)
                        {
                            MenuItem menuitem = item as MenuItem;
                            if (menuitem != null)
                            {
                                if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Trade", "交易")).ToString())
                                {
                                    menuitem.Style = style_Trade;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Analysis", "分析")).ToString() || menuitem.Header.ToString() == "權分析")
                                {
                                    menuitem.Style = style_Analysis;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Chart", "图表")).ToString())
                                {
                                    menuitem.Style = style_Chart;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Strategy", "策略")).ToString())
                                {
                                    menuitem.Style = style_Strategy;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Edit", "设置")).ToString())
                                {
                                    menuitem.Style = style_Setting;
                                }
                                else if (menuitem.Header.ToString() == ((string)GetResource("WidgetsContainer.Menu.Lite.Quote", "行情")).ToString() || menuitem.Header.ToString() == "報價")
                                {
                                    menuitem.Style = style_Quote;
                                }
                                if (Master2_MenuStyle == "1")
                                {
                                    ConvertMenuToPopup(menuitem).Placement = PlacementMode.Right;
                                }
                            }
                        }
                        // Detaching Deactivated and clearing Topmost undo the mini-mode pinning.
                        // The eight resize grips are then re-enabled, each only if present.
                        Application.Current.MainWindow.Deactivated -= MainWindow_Deactivated;
                        Application.Current.MainWindow.Topmost = false;
                        CommonLogs.Debug(this, "[ChangeMode] MainWindow.Topmost=" + Application.Current.MainWindow.Topmost);
                        if (ResizeLeft != null)
                        {
                            ResizeLeft.IsEnabled = true;
                        }
                        if (ResizeTop != null)
                        {
                            ResizeTop.IsEnabled = true;
                        }
                        if (ResizeRight != null)
                        {
                            ResizeRight.IsEnabled = true;
                        }
                        if (ResizeBottom != null)
                        {
                            ResizeBottom.IsEnabled = true;
                        }
                        if (ResizeTopLeft != null)
                        {
                            ResizeTopLeft.IsEnabled = true;
                        }
                        if (ResizeTopRight != null)
                        {
                            ResizeTopRight.IsEnabled = true;
                        }
                        if (ResizeBottomRight != null)
                        {
                            ResizeBottomRight.IsEnabled = true;
                        }
                        if (ResizeBottomLeft != null)
                        {
                            ResizeBottomLeft.IsEnabled = true;
                        }
                        // Double-clicking the title maximizes again, and the title strip and logo
                        // margins go back to their normal-mode values.
                        I4Framework.Prop.IsDoubleClickToMaximize = true;
                        sp.Margin = new Thickness(0, 0, 0, 0);
                        Image img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                        if (img_logo != null)
                        {
                            img_logo.Margin = new Thickness(3, 0, 2, 2);
                        }
                        // The minimize, maximize and close buttons are aligned to the top of the
                        // taller normal title bar. The maximize click hook added in mini mode is
                        // removed.
                        Button btn_minimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                        if (btn_minimize != null)
                        {
                            btn_minimize.VerticalAlignment = VerticalAlignment.Top;
                        }
                        Button btn_maximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                        if (btn_maximize != null)
                        {
                            btn_maximize.VerticalAlignment = VerticalAlignment.Top;
                            btn_maximize.Click -= I4F_MainWindowMaximize_Click;
                        }
                        Button btn_close = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
                        if (btn_close != null)
                        {
                            btn_close.VerticalAlignment = VerticalAlignment.Top;
                        }
                        Button btn_mini = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (btn_mini != null)
                        {
                            // With Master2_MiniModeSwitch at "1" (the default), the mini-mode
                            // button is shown and given its click handler; otherwise it stays
                            // hidden.
                            if (GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false) == "1")
                            {
                                btn_mini.Visibility = Visibility.Visible;
                                btn_mini.Click += I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                btn_mini.Visibility = Visibility.Collapsed;
                            }
                        }
                        // As in mini mode, geometry is applied at ContextIdle, using a scale
                        // factor read before queueing.
                        double scale2 = Common.GetScreenScale2();
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                // SizeToContent is set to Manual so the explicit Height and Width
                                // below take effect. The MDI container is shown. The saved
                                // minimums are restored first, then the size saved by the last
                                // mini-mode entry.
                                Application.Current.MainWindow.SizeToContent = SizeToContent.Manual;

                                PART_MdiContainer.Visibility = Visibility.Visible;
                                Application.Current.MainWindow.MinHeight = MainWindow_MinHeight;
                                Application.Current.MainWindow.MinWidth = MainWindow_MinWidth;
                                Application.Current.MainWindow.Height = MainWindow_Height;
                                Application.Current.MainWindow.Width = MainWindow_Width;
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.MinHeight=" + Application.Current.MainWindow.MinHeight);
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.MinWidth=" + Application.Current.MainWindow.MinWidth);
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.Height=" + Application.Current.MainWindow.Height);
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.Width=" + Application.Current.MainWindow.Width);
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.ActualHeight=" + Application.Current.MainWindow.ActualHeight);
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.ActualWidth=" + Application.Current.MainWindow.ActualWidth);

                                // The same under-100 fallback as when leaving the maximized state.
                                // A saved height below 100 gives the window 759 by 1440, and the
                                // stored normal size is also reset when it is under 100.
                                if (I4Framework.Prop.WindowNormalHeight < 100)
                                {
                                    I4Framework.Prop.WindowNormalHeight = 759;
                                    I4Framework.Prop.WindowNormalWidth = 1440;
                                }
                                if (Application.Current.MainWindow.Height < 100)
                                {
                                    Application.Current.MainWindow.Height = 759;
                                    Application.Current.MainWindow.Width = 1440;
                                    CommonLogs.Debug(this, "[ChangeMode] 4 MainWindow.Height=" + Application.Current.MainWindow.Height);
                                    CommonLogs.Debug(this, "[ChangeMode] 4 MainWindow.Width=" + Application.Current.MainWindow.Width);
                                }
                                // Top is first reset to 0. The window is then centred on the first
                                // screen whose working area spans the saved MainWindow_Left. If no
                                // screen matches, it stays at Top 0 with its current Left.
                                Application.Current.MainWindow.Top = 0;
                                {
                                    System.Windows.Forms.Screen[] screen = System.Windows.Forms.Screen.AllScreens;
                                    for (int j = 0; j < screen.Length; j++)
                                    {
                                        var workingArea = screen[j].WorkingArea;
                                        if (workingArea.Left <= MainWindow_Left && MainWindow_Left <= workingArea.Right)
                                        {
                                            // Each coordinate is the scaled working-area centre
                                            // minus half the window size. For a working area from
                                            // 0 to 1920 wide and 0 to 1040 high at scale2 1.0,
                                            // with a 1440 by 759 window, Top = 0 + 520 - 379.5 =
                                            // 140.5 and Left = 0 + 960 - 720 = 240.
                                            Application.Current.MainWindow.Top = workingArea.Top * scale2 + (workingArea.Bottom - workingArea.Top) / 2 * scale2 - Application.Current.MainWindow.Height / 2;
                                            Application.Current.MainWindow.Left = workingArea.Left * scale2 + (workingArea.Right - workingArea.Left) / 2 * scale2 - Application.Current.MainWindow.Width / 2;
                                            break;
                                        }
                                    }
                                }
                                Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                            // These steps come after the try block, so they run whether or not the
                            // geometry step threw. They turn the MDI container's size-change
                            // handling back on and clear the custom header on every child window.
                            if (!(bSingleWidgetApp || PART_MdiContainer == null))
                            {
                                PART_MdiContainer.EnableMdiContainerSizeChanged(true);
                            }
                            if (PART_MdiContainer != null)
                            {
                                // Null entries in the MDI container's Children are skipped.
                                foreach (var item in PART_MdiContainer.Children)
                                {
                                    if (item != null)
                                    {
                                        item.SetCustomHeader(false);
                                    }
                                }
                            }
                        }));
                        // The handler is only removed here, because MouseMove is subscribed in
                        // mini mode alone.
                        Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;
                    }
                }
                else
                {
                    // Reached when the logo or its StackPanel parent was not found. Nothing is
                    // moved, stored or published in that case.
                    CommonLogs.Debug(this, "[ChangeMode] stackPanel_buttons is null");

                }
            }
            catch (Exception ex)
            {
                // This catch covers the synchronous part of the switch. The deferred dispatcher
                // callbacks handle their own exceptions.
                CommonLogs.Error(this, ex);
            }
        }
    }
}
