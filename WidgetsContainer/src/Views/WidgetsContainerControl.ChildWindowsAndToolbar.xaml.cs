/*
 * Manages the window's multi-process layout, its toolbar actions, the favorites menu and the
 * title-bar app icons. SaveLayout2 writes to WorkSpace\Layout.ini beside the entry executable
 * which page each process shows, and the main process also lists its sibling processes there.
 * Favorites are keyed by RegionType plus a StartUpParam looked up by title in dict_StartUpParam.
 * menuItemMap and the widgets menu hold those favorites; SaveFavorite persists them and a
 * CHANGE_FAVORITE topic announces changes. Pre-started processes in list_silent_window_pid are
 * used by WakeUpSilentWindow when a new child window is requested and are left out of saved
 * layouts. Other helpers find the MdiChild that hosts a view, compute screen bounds and drive the
 * menu clocks from timer callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using WPF.MDI;
using Screen = System.Windows.Forms.Screen;

namespace WidgetsContainer.Views;

public partial class WidgetsContainerControl : UserControl
{
    /// <summary>
    /// In a child process only one key is written: its own process id with pageName. In the main
    /// process the section is cleared, then main=pageName is written, then child=comma-separated
    /// ids of the other running instances. For example, with siblings 1200 and 3400 running and
    /// neither held back as silent, child becomes "1200,3400".
    /// </summary>
    public void SaveLayout2(string layout_name)
    {
        try
        {
            CommonLogs.Debug(this, "[SaveLayout2] layout_name=" + layout_name + " pageName=" + pageName);

            // With no pageName nothing is written, so an earlier saved layout for this name stays
            // as it was.
            if (!string.IsNullOrEmpty(pageName))
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                string LayoutPath = fileInfo.Directory.FullName + @"\WorkSpace\Layout.ini";

                if (isChildWindow)
                {
                    TCoreAPI.Util.WriteString(layout_name, CurrentProcessId, pageName, LayoutPath, "utf-8");
                    CommonLogs.Debug(this, "[SaveLayout2] save OK");
                }
                else
                {
                    // Clearing first keeps child ids from an earlier save out of the new layout.
                    TCoreAPI.Util.WriteString(layout_name, null, null, LayoutPath, "utf-8");//先全部刪除。
                    TCoreAPI.Util.WriteString(layout_name, "main", pageName, LayoutPath, "utf-8");
                    List<int> list_pid = new List<int>();

                    // The inner join pairs each running Process with its WMI row by id, so a
                    // process that ends between the two snapshots drops out. WMI returns ProcessId
                    // as a boxed uint, and unboxing must use that exact type before the cast to
                    // int.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection objects = searcher.Get())
                    {
                        var query = from p in Process.GetProcesses()
                                    join mo in objects.Cast<ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                    select new
                                    {
                                        Process = p,
                                        Path = (string)mo["ExecutablePath"],
                                        CommandLine = (string)mo["CommandLine"],
                                    };

                        foreach (var item in query)
                        {
                            // The try is per process, so one process whose details cannot be read
                            // is logged and the scan goes on.
                            try
                            {
                                // Sibling instances are recognised by path and name: the
                                // executable lies under the application folder and its process
                                // name is the entry file name without its extension ("App.exe"
                                // gives "App"). The current process and ids still held in
                                // list_silent_window_pid are skipped.
                                if (item.Path != null && item.Path.StartsWith(fileInfo.Directory.FullName)) //only CheckApplication owned processes
                                {
                                    if (item.Process.ProcessName == fileInfo.Name.Replace(fileInfo.Extension, ""))
                                    {
                                        if (item.Process.Id.ToString() != CurrentProcessId)
                                        {
                                            if (!list_silent_window_pid.Contains(item.Process.Id.ToString()))
                                            {
                                                list_pid.Add(item.Process.Id);
                                                CommonLogs.Debug(this, "[SaveLayout2] list_pid add " + item.Process.Id.ToString());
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
                    }


                    if (list_pid.Count > 0)
                    {
                        string pid_list = string.Join(",", list_pid);
                        if (!string.IsNullOrEmpty(pid_list))
                        {
                            TCoreAPI.Util.WriteString(layout_name, "child", pid_list, LayoutPath, "utf-8");
                        }
                    }
                    else
                    {
                        // With no siblings the child key is still written, as an empty value.
                        TCoreAPI.Util.WriteString(layout_name, "child", "", LayoutPath, "utf-8");
                    }
                }
            }
            else
            {
                CommonLogs.Debug(this, "[SaveLayout2] pageName is empty");
            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }
    /// <summary>
    /// The list item's Tag holds a process id. A Tag that is not numeric does nothing. A process
    /// that has already exited makes GetProcessById throw, and that is logged here.
    /// </summary>
    private void Win_item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var item = sender as OpenedWindowListItem;
            int pid = 0;
            if (int.TryParse(item.Tag.ToString(), out pid))
            {
                var hwnd = Process.GetProcessById(pid).MainWindowHandle;
                Win32.ShowWindow(hwnd, (int)Win32.ShowWindowStyles.SW_SHOW);
                Win32.SetForegroundWindow(hwnd);
            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    /// <summary>
    /// No process is closed here directly; the request goes out as the CLOSE_WINDOW topic.
    /// </summary>
    public void CloseAllChildWindow()
    {
        try
        {
            TopicPublish(CLOSE_WINDOW);
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    /// <summary>
    /// Same as Win_item_MouseLeftButtonUp, but driven by a menu item whose Tag holds the process
    /// id.
    /// </summary>
    private void Child_win_item_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var item = sender as MenuItem;

            int pid = 0;
            if (int.TryParse(item.Tag.ToString(), out pid))
            {
                var hwnd = Process.GetProcessById(pid).MainWindowHandle;
                Win32.ShowWindow(hwnd, (int)Win32.ShowWindowStyles.SW_SHOW);
                Win32.SetForegroundWindow(hwnd);
            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    /// <summary>
    /// Topmost is lifted for all windows while the modal dialog is open, so the dialog is not
    /// covered, and restored once it closes. An accepted, non-empty name wakes a silent process
    /// when one is waiting and returns. Otherwise a new process is started with a fresh
    /// 32-hex-digit guid, recorded first in childGuidHashSet.
    /// </summary>
    private void CreateChildWindow_Click(object sender, RoutedEventArgs e)
    {
        AddNewWindow addNewWindow = new AddNewWindow(TempDbEnumType.TempDbType.MDI);
        Common.SetAllWindowTopmostStatus(false);
        addNewWindow.ShowDialog();
        Common.SetAllWindowTopmostStatus( true);
        if (addNewWindow.DialogResult != null && addNewWindow.DialogResult == true)
        {
            var text = addNewWindow.textBox_name.Text;
            if (!string.IsNullOrEmpty(text))
            {
                if (list_silent_window_pid.Count > 0)
                {
                    WakeUpSilentWindow(text);
                    return;
                }

                var childGuid = Guid.NewGuid().ToString("N");
                childGuidHashSet.Add(childGuid);
                StartChildProcess(childGuid, "", text);
            }
        }
    }

    /// <summary>
    /// The new half of a split gets a clone of the source's MenuContext, not the same instance, and
    /// the source's size. If the source Tag is not a MenuContext, the new child is left unset.
    /// </summary>
    private void PART_MdiContainer_Splitted(MdiChild arg1, MdiChild arg2)
    {
        MenuContext menuContext = arg1.Tag as MenuContext;
        if (menuContext != null)
        {
            var clone_menuContext = menuContext.GetClone();
            SetMdiChildProperty(arg2, new List<MenuContext>() { clone_menuContext }, null, true, false);
            arg2.Height = arg1.Height;
            arg2.Width = arg1.Width;
        }

    }

    /// <summary>
    /// Every MenuItem in widgets that carries a MenuContext adds its key to a comma-separated list
    /// stored as Framework/FavoriteList in UserSetting.ini. For example, RegionType "Quote" with no
    /// parameter and "Chart" with parameter "A" give "Quote,ChartA". Separators and other
    /// non-MenuItem entries are skipped.
    /// </summary>
    void SaveFavorite()
    {
        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
        string UISettingPath = fileInfo.Directory.FullName + @"\WorkSpace\UserSetting.ini";

        string result = "";
        foreach (var item in widgets.Items)
        {
            MenuItem widgetItem = item as MenuItem;
            if (widgetItem != null)
            {
                MenuContext menuContext = widgetItem.DataContext as MenuContext;
                if (menuContext != null)
                {
                    string title = widgetItem.Header.ToString();
                    string StartUpParam = "";
                    if (dict_StartUpParam.ContainsKey(title))
                    {
                        StartUpParam = dict_StartUpParam[title];


                    }

                    string name = menuContext.RegionType + StartUpParam;

                    if (result.Length > 0)
                    {
                        result += ",";
                    }
                    result += name;
                }
            }
        }
        TCoreAPI.Util.WriteString("Framework", "FavoriteList", result, UISettingPath, "utf-8");
    }

    /// <summary>
    /// A favorite is added only when dict_regionType_title knows its key, and that entry supplies
    /// the header. Inserting at the separator's index puts each new favorite just above it, after
    /// the earlier ones. If the separator is not in the menu, IndexOf returns -1, Insert throws and
    /// the error is logged.
    /// </summary>
    private void AddToFavorites(MenuContext menuContext, string title)
    {
        try
        {
            string StartUpParam = "";
            if (!string.IsNullOrEmpty(title) && dict_StartUpParam.ContainsKey(title))
            {
                StartUpParam = dict_StartUpParam[title];
            }

            if (dict_regionType_title.ContainsKey(menuContext.RegionType + StartUpParam))
            {
                MenuItem m = new MenuItem();
                m.Header = dict_regionType_title[menuContext.RegionType + StartUpParam];
                m.Tag = menuContext;
                m.DataContext = menuContext;
                m.PreviewMouseLeftButtonUp += OnClick;
                m.IsChecked = true;
                m.Style = this.Resources["WidgetsMenuItem_No_Star"] as Style;


                widgets.Items.Insert(widgets.Items.IndexOf(favoritesSeparator), m);
                // menuItemMap is what checkBox_isFavorite_Click uses to find and remove this item
                // later. Its count also decides whether the separator is shown.
                menuItemMap[menuContext.RegionType + StartUpParam] = m;
            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    private void MenuContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
    }



    private void Btn_test_Click(object sender, RoutedEventArgs e)
    {
        MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.AgentEventPlatformChannel).Publish("");
    }

    /// <summary>
    /// Only the main process hands out silent processes. The caller must make sure the list is not
    /// empty, because index 0 is taken without a check. The id is removed before publishing so it
    /// is not handed out twice. For pid 4120 and page "Trade" the message is
    /// "WakeUpSilentWindow,PID=4120," followed by PAGENAME and "Trade".
    /// </summary>
    private void WakeUpSilentWindow(string page_name)
    {
        if (isChildWindow) return;
        CommonLogs.Debug(this, "[WakeUpSilentWindow] page_name=" + page_name);

        string pid = list_silent_window_pid[0];
        list_silent_window_pid.Remove(pid);

        if (!string.IsNullOrEmpty(page_name))
        {
            TopicPublish("WakeUpSilentWindow,PID=" + pid + "," + PAGENAME + page_name);
        }
        else
        {
            TopicPublish("WakeUpSilentWindow,PID=" + pid);
        }

        //喚醒畫面後再重新啟動一個新的子視窗,填滿所有的視窗數量
        PrepareSilentWindow(0);
    }


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// The HelpSite1 value is opened only when it is set. Any failure to start it is logged.
    /// </summary>
    private void Menu_icon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            #region 版本網站
            string url = I4Framework.Func.GetAppGlobalPermanentData("HelpSite1", "");
            if (!string.IsNullOrEmpty(url))
            {
                System.Diagnostics.Process.Start(url);
            }
            #endregion
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    /// <summary>
    /// Timer callback: passes the current timeDiff on to the view model's menu clock.
    /// </summary>
    private void UpdateMenuTime(object state)
    {
        viewModel.UpdateMenuTime(timeDiff);
    }

    /// <summary>
    /// Replay clock: replayTime plus replaySecond times speed seconds, capped at 59 seconds. For
    /// example, "09:00:00" at speed 2 shows "09:00:20" when replaySecond is 10. At replaySecond 30
    /// the product 60 is capped to 59, giving "09:00:59". Near midnight the time wraps: "23:59:30"
    /// plus 59 shows "00:00:29". replaySecond grows on every call, whichever branch runs.
    /// </summary>
    private void UpdateReplayMenuTime(object state)
    {
        int speed;
        if (int.TryParse(replaySpeed, out speed))
        {
            // Whenever replaySpeed parses, replayTime must be in HH:mm:ss form for ParseExact.
            string dateTime = replayTime;
            string format = "HH:mm:ss";
            DateTime parsedDateTime = DateTime.ParseExact(dateTime, format, CultureInfo.InvariantCulture);
            int add0 = replaySecond * speed;
            if (add0 > 59)
                add0 = 59;
            parsedDateTime = parsedDateTime.AddSeconds(add0);

            string result = parsedDateTime.ToString("HH:mm:ss");
            viewModel.UpdateReplayMenuTime(result);
        }
        else
        {
            // When the speed is not an integer, the start time is shown unchanged, and only if
            // there is one.
            if (!string.IsNullOrEmpty(replayTime))
                viewModel.UpdateReplayMenuTime(replayTime);
        }
        replaySecond++;

    }

    /// <summary>
    /// CompactOnce makes the forced full collection also compact the large object heap. The runtime
    /// resets the setting to Default after that compaction, so each call has to set it again.
    /// </summary>
    private void GCCollect(object state)
    {
        CommonLogs.Debug(this, "GC.Collect");
        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        System.GC.Collect();
    }


    /// <summary>
    /// Entries in stackPanel_opendWidget are matched by RegionType and StartUpParam, and also by
    /// widget title when one is given. The loop has no break, so the last match wins. A missing
    /// entry is created, and UpdateItem always receives type 0. StartUpParam is looked up by the
    /// MdiChild title. Region types listed in ToolWindowRegionTypes are ignored.
    /// </summary>
    public void UpdateOpenedWidgetItem(string MdiChildTitle, string RegionType, FrameworkElement widget, string WidgetTitle = "")
    {
        if (ToolWindowRegionTypes.Contains(RegionType)) return;//toolwindow不視為widget

        string StartUpParam = "";
        if (MdiChildTitle != null && dict_StartUpParam.ContainsKey(MdiChildTitle))
        {
            StartUpParam = dict_StartUpParam[MdiChildTitle];
        }

        int Type = 0;

        try
        {
            OpenedWidgetItem existOpenedWidgetItem = null;
            foreach (var item in stackPanel_opendWidget.Children)
            {
                OpenedWidgetItem OpenedWidgetItem = item as OpenedWidgetItem;
                if (OpenedWidgetItem != null)
                {
                    //Type 0:same RegionType    
                    if (string.IsNullOrEmpty(WidgetTitle))
                    {
                        if (OpenedWidgetItem.RegionType == RegionType && OpenedWidgetItem.StartUpParam == StartUpParam)
                        {
                            existOpenedWidgetItem = OpenedWidgetItem;
                        }
                    }
                    else
                    {
                        if (OpenedWidgetItem.RegionType == RegionType && OpenedWidgetItem.StartUpParam == StartUpParam && OpenedWidgetItem.widget_title == WidgetTitle)
                        {
                            existOpenedWidgetItem = OpenedWidgetItem;
                        }
                    }
                }
            }

            if (existOpenedWidgetItem == null)
            {
                existOpenedWidgetItem = new OpenedWidgetItem(RegionType, WidgetTitle, MdiChildTitle);
                stackPanel_opendWidget.Children.Add(existOpenedWidgetItem);
            }
            existOpenedWidgetItem.UpdateItem(widget, MdiChildTitle, Type);
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    /// <summary>
    /// A view matches a window's Content, or one tab in its ItemsSource when Content is not a
    /// FrameworkElement. A TempWidget also matches through its RealContent. A minimized match is
    /// restored through its minimize button handler. In the tab branch, break leaves only the tab
    /// loop, so later MdiChild entries are still checked.
    /// </summary>
    public void ShowTopMdiChild(FrameworkElement view, OpenedWidgetItem openedWidgetItem)
    {
        try
        {
            foreach (MdiChild item in PART_MdiContainer.Children)
            {
                FrameworkElement cview = item.Content as FrameworkElement;
                if (cview != null)
                {
                    if (view != cview)
                    {
                        TempWidget tempWidget = view as TempWidget;//TempWidget教直接判斷
                        if (tempWidget == null || tempWidget.RealContent != cview)
                        {
                            continue;
                        }
                    }

                    item.Focus();
                    if (item.WindowState == WindowState.Minimized)
                        item.minimizeButton_Click(null, null);
                    break;
                }
                else
                {
                    foreach (FrameworkElement cview2 in item.ItemsSource)
                    {
                        if (view != cview2)
                        {
                            TempWidget tempWidget = view as TempWidget;//TempWidget教直接判斷
                            if (tempWidget == null || tempWidget.RealContent != cview2)
                            {
                                continue;
                            }
                        }

                        item.Focus();
                        item.SelectWidgetTab(cview2);

                        if (item.WindowState == WindowState.Minimized)
                            item.minimizeButton_Click(null, null);
                        break;
                    }
                }
            }

            // Exactly one opened-widget entry, the given one, keeps its highlight border visible.
            // Passing null leaves all highlights as they were.
            if (openedWidgetItem != null)
            {
                foreach (OpenedWidgetItem item in stackPanel_opendWidget.Children)
                {
                    if (item != openedWidgetItem)
                    {
                        item.border_highlight.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        item.border_highlight.Visibility = Visibility.Visible;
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
    /// Uses the same matching rules as ShowTopMdiChild but returns the first match. On no match, or
    /// on an exception, it returns false with outMdiChild set to null.
    /// </summary>
    public bool TryGetMdiChild(FrameworkElement view, out MdiChild outMdiChild)
    {
        try
        {
            foreach (MdiChild item in PART_MdiContainer.Children)
            {
                FrameworkElement cview = item.Content as FrameworkElement;
                if (cview != null)
                {
                    if (view != cview)
                    {
                        TempWidget tempWidget = view as TempWidget;//TempWidget教直接判斷
                        if (tempWidget == null || tempWidget.RealContent != cview)
                        {
                            continue;
                        }
                    }

                    outMdiChild = item;
                    return true;
                }
                else
                {
                    foreach (FrameworkElement cview2 in item.ItemsSource)
                    {
                        if (view != cview2)
                        {
                            TempWidget tempWidget = view as TempWidget;//TempWidget教直接判斷
                            if (tempWidget == null || tempWidget.RealContent != cview2)
                            {
                                continue;
                            }
                        }

                        outMdiChild = item;
                        return true;
                    }
                }

            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }

        outMdiChild = null;
        return false;
    }

    /// <summary>
    /// Widens the workingArea_* fields to the union of all screens' working areas. They only grow,
    /// so later calls keep the widest bounds seen so far.
    /// </summary>
    private void GetAllWorkingArea()//取得大螢幕範圍
    {
        try
        {
            for (int i = Screen.AllScreens.Length, ii = 0; ii < i; ii++)
            {
                System.Drawing.Rectangle WorkingArea = Screen.AllScreens[ii].WorkingArea;

                if (WorkingArea.Left < workingArea_left)
                {
                    workingArea_left = WorkingArea.Left;
                }

                if (WorkingArea.Right > workingArea_right)
                {
                    workingArea_right = WorkingArea.Right;
                }

                if (WorkingArea.Top < workingArea_top)
                {
                    workingArea_top = WorkingArea.Top;
                }

                if (WorkingArea.Bottom > workingArea_bottom)
                {
                    workingArea_bottom = WorkingArea.Bottom;
                }
            }


            //檢查螢幕是否上下擺放
            if (workingArea_top < 0)
            {
                multiScreenVertical = true;
            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }
    /// <summary>
    /// Picks the first screen whose horizontal working range contains the window's Left and copies
    /// its bounds into the ref arguments. When no screen matches, the arguments keep the values the
    /// caller passed in. Only Left is compared, so with screens stacked in the same columns the
    /// first one in AllScreens wins.
    /// </summary>
    private void GetCurrentScreenBound(ref double _left, ref double _top, ref double _right, ref double _bottom)//取得WinForm當前螢幕範圍
    {
        try
        {
            for (int i = Screen.AllScreens.Length, ii = 0; ii < i; ii++)
            {
                System.Drawing.Rectangle WorkingArea = Screen.AllScreens[ii].WorkingArea;

                if (WorkingArea.Left <= thisWindow.Left && thisWindow.Left <= WorkingArea.Right)
                {
                    _left = WorkingArea.Left;
                    _right = WorkingArea.Right;
                    _top = WorkingArea.Top;
                    _bottom = WorkingArea.Bottom;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }

    private void btn_rtd_Click(object sender, RoutedEventArgs e)
    {
        btn_rtd.ContextMenu.IsOpen = true;
    }

    private void btn_message_Click(object sender, RoutedEventArgs e)
    {
        if (_quoteService != null)
            _quoteService.TopicPublish("App_ShowSystemMessageWindow", 0, "");
    }

    /// <summary>
    /// The main process calls SavePage with true and a child process with false.
    /// </summary>
    private void btn_save_Click(object sender, RoutedEventArgs e)
    {
        if (!isChildWindow)
        {
            SavePage(true);
        }
        else
        {
            SavePage(false);
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        PART_MdiContainer.DialogMdiChild = null;
    }

    private void btn_help_Click(object sender, RoutedEventArgs e)
    {
        Button button = sender as Button;
        if (button.ContextMenu != null)
        {
            button.ContextMenu.IsOpen = true;
        }
    }

    /// <summary>
    /// The checkbox Tag holds the widget title, which is turned into the same
    /// RegionType+StartUpParam key that AddToFavorites uses.
    /// </summary>
    private void checkBox_isFavorite_Click(object sender, RoutedEventArgs e)
    {
        var checkBox = sender as CheckBox;
        string title = checkBox.Tag.ToString();
        string StartUpParam = "";
        if (dict_StartUpParam.ContainsKey(title))
        {
            StartUpParam = dict_StartUpParam[title];
        }

        MenuContext mc = checkBox.DataContext as MenuContext;//要用這個檢查是否被設定為最愛
        if (checkBox.IsChecked == true)   //"加到我的最愛");
        {
            AddToFavorites(mc, title);
        }
        else  //"移除我的最愛")
        {
            // Removal undoes AddToFavorites: the favorite menu item and its map entry go together.
            if (menuItemMap.ContainsKey(mc.RegionType + StartUpParam))
            {
                widgets.Items.Remove(menuItemMap[mc.RegionType + StartUpParam]);
                menuItemMap.Remove(mc.RegionType + StartUpParam);
            }

            // Every submenu entry with the same key is unchecked, along with the checkbox in its
            // template, so all menus showing this widget agree.
            foreach (var item in list_widget_menu)
            {
                MenuItem widgetItem = item;
                if (widgetItem != null)
                {
                    if (widgetItem.Items.Count > 0)
                    {
                        foreach (var item2 in widgetItem.Items)
                        {
                            MenuItem subWidgetItem2 = item2 as MenuItem;
                            if (subWidgetItem2 != null)
                            {
                                MenuContext menuContext = subWidgetItem2.DataContext as MenuContext;
                                if (menuContext != null)
                                {
                                    string title2 = subWidgetItem2.Header.ToString();
                                    string StartUpParam2 = "";
                                    if (dict_StartUpParam.ContainsKey(title2))
                                    {
                                        StartUpParam2 = dict_StartUpParam[title2];
                                    }
                                    if (menuContext.RegionType + StartUpParam2 == mc.RegionType + StartUpParam)
                                    {
                                        subWidgetItem2.IsChecked = false;

                                        // The checkbox can only be found once the item's template
                                        // has been applied; before that, this is null and only
                                        // IsChecked is changed.
                                        CheckBox checkbox = subWidgetItem2.Template?.FindName("checkBox_isFavorite", subWidgetItem2) as CheckBox;
                                        if (checkbox != null)
                                        {
                                            checkbox.IsChecked = false;

                                        }
                                    }
                                }
                            }
                        }
                    }

                }

            }

        }


        // The separator is shown only while at least one favorite exists. The new list is then
        // saved and announced to other listeners.
        if (menuItemMap.Count > 0)
        {
            favoritesSeparator.Visibility = Visibility.Visible;
        }
        else
        {
            favoritesSeparator.Visibility = Visibility.Collapsed;
        }

        SaveFavorite();

        TopicPublish(CHANGE_FAVORITE);
    }




    /// <summary>
    /// The container's setting and this control's IsAutoResize are kept the same as the toggle
    /// button.
    /// </summary>
    private void btn_autoResize_Click(object sender, RoutedEventArgs e)
    {
        PART_MdiContainer.IsAutoResize = (btn_autoResize.IsChecked == true);
        IsAutoResize = PART_MdiContainer.IsAutoResize;
    }

    /// <summary>
    /// The logo is made click-through even when MiniMode is 0, because that check comes after it.
    /// Icons are added only when MiniMode is not 0 and the logo sits in a StackPanel.
    /// </summary>
    private void WindowTitleAddAppIcon()
    {
        StackPanel parent = null;

        img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
        if (img_logo != null)
        {
            img_logo.IsHitTestVisible = false;
            parent = img_logo.Parent as StackPanel;
        }

        if (MiniMode == 0) return;
        if (parent == null) return;

        stackPanel_app.Children.Clear();
        stackPanel_app.Margin = new Thickness(5, 0, 0, 0);
        stackPanel_app.Orientation = Orientation.Horizontal;

        lock (list_menu_apps)
        {
            // Tags are sorted as strings, so "APPID:10" comes before "APPID:9". The loop runs over
            // a copy of the sorted list.
            list_menu_apps = list_menu_apps.OrderBy(x => x.Tag.ToString()).ToList();
            foreach (var item in list_menu_apps.ToList())
            {
                MenuItem menuItem = item;
                if (menuItem != null)
                {
                    if (menuItem.Tag != null)
                    {
                        if (menuItem.Tag.ToString().StartsWith("APPID:"))
                        {
                            Image img = new Image();
                            img.Margin = new Thickness(5, 0, 5, 0);
                            img.Tag = menuItem.Tag;
                            img.ToolTip = menuItem.Header.ToString();
                            img.MouseLeftButtonDown += Img_app_MouseLeftButtonDown;
                            img.Cursor = System.Windows.Input.Cursors.Hand;

                            // For Tag "APPID:12" the image path is AppGlobalRootPath +
                            // "AppFiles\12\AppImg.png". When that file is missing, the image is
                            // still added, without a source or size.
                            string app_id = menuItem.Tag.ToString().Replace("APPID:", "");
                            string app_img_path = I4Framework.Prop.AppGlobalRootPath + "AppFiles\\" + app_id + "\\AppImg.png";
                            if (File.Exists(app_img_path))
                            {
                                img.Source = I4Framework.Func.GetImageFromFile(this, app_img_path, System.Drawing.Imaging.ImageFormat.Png);
                                img.Height = 18;
                                img.Width = 18;
                            }

                            stackPanel_app.Children.Add(img);

                            img.PreviewMouseLeftButtonUp += OnClick;
                        }
                    }
                }
            }
        }

        // The panel is attached to the title bar once; later calls only rebuild its children.
        if (!parent.Children.Contains(stackPanel_app))
            parent.Children.Add(stackPanel_app);
    }
    /// <summary>
    /// Runs only when TCSystemName starts with "mctrader". After the "MC:" prefix, the second
    /// comma-separated field of the Tag is a file path, and that file's associated icon is shown.
    /// For example, "MC:a,b" gives the path "b". Unlike app icons, an entry is added only when the
    /// file exists. A Tag with no comma throws, which is logged, and the remaining entries are
    /// skipped.
    /// </summary>
    private void WindowTitleAddMCAppIcon()
    {
        try
        {
            if (!TCSystemName.StartsWith("mctrader")) return;
            StackPanel parent = null;

            img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
            if (img_logo != null)
            {
                img_logo.IsHitTestVisible = false;
                parent = img_logo.Parent as StackPanel;
            }

            if (MiniMode == 0) return;
            if (parent == null) return;

            stackPanel_app_mc.Children.Clear();
            stackPanel_app_mc.Margin = new Thickness(5, 0, 0, 0);
            stackPanel_app_mc.Orientation = Orientation.Horizontal;

            foreach (var item in list_menu_apps_mc)
            {
                MenuItem menuItem = item;
                if (menuItem != null)
                {
                    if (menuItem.Tag != null)
                    {
                        if (menuItem.Tag.ToString().StartsWith("MC:"))
                        {
                            Image img = new Image();
                            img.Margin = new Thickness(5, 0, 5, 0);
                            img.Tag = menuItem.Tag;
                            img.ToolTip = menuItem.Header.ToString();
                            img.MouseLeftButtonDown += Img_app_MouseLeftButtonDown;
                            img.Cursor = System.Windows.Input.Cursors.Hand;

                            string filepath = menuItem.Tag.ToString().Replace("MC:", "").Split(',')[1];
                            if (File.Exists(filepath))
                            {
                                ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                                            System.Drawing.Icon.ExtractAssociatedIcon(filepath).Handle,
                                                            Int32Rect.Empty,
                                                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                                img.Source = icon;
                                img.Height = 18;
                                img.Width = 18;

                                stackPanel_app_mc.Children.Add(img);

                                img.PreviewMouseLeftButtonUp += OnClick;
                            }
                        }
                    }
                }
            }

            if (!parent.Children.Contains(stackPanel_app_mc))
                parent.Children.Add(stackPanel_app_mc);
        }
        catch (Exception ex)
        {
            CommonLogs.Error(this, ex);
        }
    }
    /// <summary>
    /// Only the icons are cleared; both panels stay attached to the title bar.
    /// </summary>
    private void WindowTitleRemoveAppIcon()
    {
        stackPanel_app.Children.Clear();
        stackPanel_app_mc.Children.Clear();
    }

    /// <summary>
    /// MiniMode toggles between 0 and 1; any other value is left as it is. For a multi-widget app
    /// in a normal-state window, the container's size-changed handling is turned off before
    /// ChangeMode, and it is not turned back on here.
    /// </summary>
    private void btn_mini_mode_Click(object sender, RoutedEventArgs e)
    {
        CommonLogs.Debug(this, "[btn_mini_mode_Click]");
        if (MiniMode == 0)
        {
            MiniMode = 1;
        }
        else if (MiniMode == 1)
        {
            MiniMode = 0;
        }


        if (!bSingleWidgetApp && PART_MdiContainer != null)
        {
            if (thisWindow.WindowState == WindowState.Normal)
            {
                PART_MdiContainer.EnableMdiContainerSizeChanged(false);
            }
        }

        CommonLogs.Debug(this, "ChangeMode...2");
        ChangeMode(true);
    }
}
