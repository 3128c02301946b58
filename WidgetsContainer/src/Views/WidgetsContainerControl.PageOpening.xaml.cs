/*
 * Opens layout pages and restores saved user state for the widgets container. OpenPage takes a
 * page from a selection dialog or from a given name. It then loads the page into this container
 * with LoadLayout, wakes a silent window, or starts a child process under a new GUID recorded in
 * childGuidHashSet. LoadFavoriteList clears every favorite mark and removes the menu entries above
 * favoritesSeparator, then rebuilds favorites from WorkSpace\UserSetting.ini. ResolveAutoLoadWiget
 * and RestoreWindowSizeFromUserSetting act only when bSingleWidgetApp is set: they host one widget
 * maximized and restore the window size from UserSetting.ini beside the executable.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WPF.MDI;
using TCoreAPI;
using Puzzle.Predefine;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// A path that does not exist is ignored without logging. An existing path is always
        /// non-empty, so OpenPage takes its named branch and never shows the dialog.
        /// </summary>
        private void OpenDefinedPage(string file)
        {
            if (File.Exists(file))
            {
                OpenPage(file);
            }
        }

        /// <summary>
        /// An empty name opens the layout selection dialog. A non-empty name is either a page file
        /// path or a layout name for LoadLayout. When isReloadPage is true, the named page is
        /// loaded into this container without checking the open children.
        /// </summary>
        private void OpenPage(string name = "", bool isReloadPage = false)
        {
            CommonLogs.Debug(this, $"[OpenPage] name={name}");
            if (string.IsNullOrEmpty(name))
            {
                pageSettingWin = new LayoutSettingWindow(3);
                pageSettingWin.Owner = Window.GetWindow(this);
                // Topmost is turned off for all windows while the modal dialog is up, and turned
                // back on once ShowDialog returns, whatever the result.
                Common.SetAllWindowTopmostStatus(false);
                pageSettingWin.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);
                // DialogResult is a nullable bool, so both null and false count as cancel and
                // nothing is opened.
                if (pageSettingWin.DialogResult != null)
                {
                    if ((bool)pageSettingWin.DialogResult)
                    {
                        // Tag holds the page file name looked up under the WorkSpace folder, and
                        // text_name holds the display name. An empty display name stops the open.
                        string pageFileName = pageSettingWin.viewModel.SelectLayout.Tag.ToString();
                        string page_name = pageSettingWin.viewModel.SelectLayout.text_name.Text;
                        CommonLogs.Debug(this, $"[OpenPage] pageFileName={pageFileName} page_name={page_name}");
                        if (!string.IsNullOrEmpty(page_name))
                        {
                            // The loop breaks at the first child whose IsPrepare is false, so
                            // childCount is only ever 0 or 1. It works as a flag for whether a
                            // real child is already shown.
                            int childCount = 0;
                            foreach (MdiChild child in PART_MdiContainer.Children)
                            {
                                if (!child.IsPrepare)
                                {
                                    childCount++;
                                    break;
                                }
                            }
                            CommonLogs.Debug(this, $"[OpenPage] MiniMode={MiniMode} Children Count={childCount}");
                            // If MiniMode is 1 or a real child is already shown, the page goes to
                            // another window instead of replacing this container's contents.
                            if (MiniMode == 1 || childCount > 0)
                            {
                                CommonLogs.Debug(this, $"[OpenPage] list_silent_window_pid.Count={list_silent_window_pid.Count}");
                                // A recorded silent window is reused when one exists. Otherwise a
                                // new process is started under a 32-hex-digit GUID ("N" format),
                                // which is added to childGuidHashSet first.
                                if (list_silent_window_pid.Count > 0)
                                {
                                    WakeUpSilentWindow(page_name);
                                }
                                else
                                {
                                    string pid = Guid.NewGuid().ToString("N");
                                    childGuidHashSet.Add(pid);
                                    StartChildProcess(pid, pageFileName, page_name, "", 0);
                                }
                            }
                            else
                            {
                                // The container holds no real child, so the page normally loads
                                // here. The exception is a page JSON with a non-empty
                                // StartRegionType: that page is still sent to a child process, and
                                // the return skips LoadLayout.
                                try
                                {
                                    FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                                    string workSpaceDir = f.Directory.FullName + "\\WorkSpace\\";
                                    if (File.Exists(workSpaceDir + pageFileName))
                                    {
                                        string content = "";
                                        using (StreamReader reader = new StreamReader(workSpaceDir + pageFileName))
                                        {
                                            content = reader.ReadToEnd();
                                        }
                                        if (!string.IsNullOrEmpty(content))
                                        {
                                            // If the JSON root is not an object, page is null and
                                            // the indexer below throws. The catch logs it and
                                            // control falls through to LoadLayout.
                                            JObject page = JsonConvert.DeserializeObject(content) as JObject;
                                            if (page["StartRegionType"] != null && !string.IsNullOrEmpty(page["StartRegionType"].ToString()))
                                            {
                                                string pid = Guid.NewGuid().ToString("N");
                                                childGuidHashSet.Add(pid);
                                                StartChildProcess(pid, pageFileName, page_name, "", 0);
                                                return;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A read or parse failure is only logged; the page is still
                                    // loaded in place below.
                                    CommonLogs.Error(this, ex);
                                }
                                TCoreAPI.Logger.Debug(this, "LoadLayout.........7");
                                bool success = LoadLayout(pageFileName, LoadLayoutType.Page);
                                ShowLoadLayoutErrorMsg(success);
                            }
                        }
                    }
                }
            }
            else
            {
                if (isReloadPage)
                {
                    TCoreAPI.Logger.Debug(this, "LoadLayout.........8");
                    // On reload, the result of LoadLayout is not passed to ShowLoadLayoutErrorMsg,
                    // so a failed reload shows no message.
                    LoadLayout(name, LoadLayoutType.Page);
                    return;
                }
                int childCount = 0;
                foreach (MdiChild child in PART_MdiContainer.Children)
                {
                    if (!child.IsPrepare)
                    {
                        childCount++;
                        break;
                    }
                }
                // This is the same choice as in the dialog branch: if a real child is shown or
                // MiniMode is 1, the page goes to another window.
                if (childCount > 0 || MiniMode == 1)
                {
                    if (list_silent_window_pid.Count > 0)
                    {
                        WakeUpSilentWindow(name);
                    }
                    else
                    {
                        string pid = Guid.NewGuid().ToString("N");
                        childGuidHashSet.Add(pid);
                        // For an existing file, the display name is the file name with every
                        // occurrence of PAGE_FILE removed. A name that is not a file path is
                        // loaded into this container with LoadLayout instead.
                        if (File.Exists(name))
                        {
                            FileInfo fi = new FileInfo(name);
                            StartChildProcess(pid, name, fi.Name.Replace(PAGE_FILE, ""), "", 0);
                        }
                        else
                        {
                            TCoreAPI.Logger.Debug(this, "LoadLayout.........9");
                            bool success = LoadLayout(name, LoadLayoutType.Page);
                            ShowLoadLayoutErrorMsg(success);
                        }
                    }
                }
                else
                {
                    TCoreAPI.Logger.Debug(this, "LoadLayout.........10");
                    bool success = LoadLayout(name, LoadLayoutType.Page);
                    ShowLoadLayoutErrorMsg(success);
                }
            }
        }

        /// <summary>
        /// 載入最愛.
        /// </summary>
        private void LoadFavoriteList()
        {
            CommonLogs.Debug(this, "[LoadFavoriteList] start");
            try
            {
                //取消前面螢幕已經被勾選過的Checkbox
                foreach (var item in list_widget_menu)
                {
                    MenuItem selMenu = item;
                    if (selMenu != null)
                    {
                        if (selMenu.Items.Count > 0)
                        {
                            foreach (var context in selMenu.Items)
                            {
                                MenuItem subMenu = context as MenuItem;
                                if (subMenu != null)
                                {
                                    subMenu.IsChecked = false;
                                    CheckBox checkBox_isFavorite = subMenu.Template?.FindName("checkBox_isFavorite", subMenu) as CheckBox;
                                    if (checkBox_isFavorite != null)
                                    {
                                        checkBox_isFavorite.IsChecked = false;
                                    }
                                    CommonLogs.Debug(this, $"[LoadFavoriteList] {subMenu.Header?.ToString()} 取消最愛");
                                }
                            }
                        }
                        else
                        {
                            selMenu.IsChecked = false;
                            CheckBox checkBox_isFavorite = selMenu.Template?.FindName("checkBox_isFavorite", selMenu) as CheckBox;
                            if (checkBox_isFavorite != null)
                            {
                                checkBox_isFavorite.IsChecked = false;
                            }
                            CommonLogs.Debug(this, $"[LoadFavoriteList] {selMenu.Header?.ToString()} 取消最愛");
                        }
                    }
                }

                // Every type's context is marked as not a favorite before the saved list sets the
                // flag again.
                foreach (Type t in menuContextMap.Keys)
                {
                    if (menuContextMap.TryGetValue(t, out _))
                    {
                        if (menuContextMap[t] != null)
                        {
                            menuContextMap[t].IsFavorite = false;
                        }
                    }
                }

                int indexSep = -1; //記錄分隔線位置
                int widgetsCount = 0;

                // This removes the favorite entries placed before favoritesSeparator by taking
                // index 0 exactly indexSep times. For example, with the separator at index 3 in 10
                // items, the loop removes three items and leaves the separator at index 0. If the
                // separator is missing, IndexOf returns -1 and nothing is removed.
                indexSep = widgets.Items.IndexOf(favoritesSeparator);
                widgetsCount = widgets.Items.Count;
                for (int i = 0; i < widgetsCount; i++)
                {
                    if (i < indexSep)
                    {
                        widgets.Items.RemoveAt(0);
                    }

                }

                FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                //讀取: 最愛清單
                string userSetting = f.Directory.FullName + "\\WorkSpace\\UserSetting.ini";
                // If the file is missing, all favorites stay cleared, but the separator's
                // visibility is still updated below.
                if (File.Exists(userSetting))
                {
                    string favorite = Util.ReadString("Framework", "FavoriteList", "", userSetting, "utf-8", 10240);
                    CommonLogs.Debug(this, $"LoadLayout FavoriteList={favorite}");
                    // FavoriteList is comma-separated. An empty value splits into one empty entry,
                    // which matches no type name or region key.
                    foreach (string s in favorite.Split(','))
                    {
                        // Each entry is first matched against full type names to set IsFavorite,
                        // stopping at the first matching type.
                        foreach (Type t in menuContextMap.Keys)
                        {
                            if (s == t.FullName)
                            {
                                if (menuContextMap.TryGetValue(t, out _))
                                {
                                    if (menuContextMap[t] != null)
                                    {
                                        menuContextMap[t].IsFavorite = true;

                                    }
                                    break;
                                }
                            }
                        }

                        // The loop runs over the widget groups, so items added to widgets.Items
                        // during AddToFavorites do not break the enumeration.
                        foreach (var item in list_widget_menu)
                        {
                            MenuItem menu = item;

                            if (menu != null && menu.Items.Count > 0)
                            {
                                foreach (var context in menu.Items)
                                {
                                    MenuItem subMenu = context as MenuItem;

                                    if (subMenu != null)
                                    {
                                        MenuContext menuContext = subMenu.DataContext as MenuContext;
                                        if (menuContext != null)
                                        {
                                            //有帶參數的話要多比對參數.
                                            string key = subMenu.Header.ToString();
                                            string val = "";
                                            if (dict_StartUpParam.ContainsKey(key))
                                            {
                                                val = dict_StartUpParam[key];
                                            }

                                            // An entry is also matched against the region type
                                            // text joined with any startup parameter, looked up by
                                            // the menu header. For example, region type text "A.B"
                                            // with parameter "x" matches the entry "A.Bx". The
                                            // break leaves only this group's submenu loop, so
                                            // other groups are still searched.
                                            if (s == (menuContext.RegionType.ToString() + val))
                                            {
                                                AddToFavorites(menuContext, key);
                                                subMenu.IsChecked = true;
                                                CheckBox checkBox_isFavorite = subMenu.Template?.FindName("checkBox_isFavorite", subMenu) as CheckBox;
                                                if (checkBox_isFavorite != null)
                                                {
                                                    checkBox_isFavorite.IsChecked = true;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The separator is shown only when menuItemMap has entries after the rebuild.
                if (menuItemMap.Count > 0)
                {
                    favoritesSeparator.Visibility = Visibility.Visible;
                }
                else
                {
                    favoritesSeparator.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 支援啟動時指定要自動開啟的Widget.
        /// </summary>
        private void ResolveAutoLoadWiget()
        {
            try
            {
                // Outside single-widget mode no widget is auto-loaded.
                if (!bSingleWidgetApp)
                {
                    return;
                }

                CommonLogs.Debug(this, $"[ResolveAutoLoadWiget] start AutoLoadWiget={AutoLoadWiget}");

                foreach (string key in dict_regionType_menuContext.Keys)
                {
                    // Matching is by substring, and the break keeps only the first key that
                    // contains AutoLoadWiget. An empty AutoLoadWiget therefore matches the first
                    // key in enumeration order.
                    if (key.Contains(AutoLoadWiget))
                    {
                        MenuContext menuContext = dict_regionType_menuContext[key];

                        // The widget is hosted as a detached, non-child MDI window that fills the
                        // main window. The container is marked detached as well, and the content
                        // comes from the container provider by RegionType.
                        MdiChild mdiChild = new MdiChild();
                        mdiChild.IsDetach = true;
                        mdiChild.IsChildWindow = false;
                        mdiChild.Container = PART_MdiContainer;
                        PART_MdiContainer.IsDetach = true;
                        FrameworkElement content = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                        mdiChild.AddContent(content, menuContext);
                        List<MenuContext> targetContexts = new List<MenuContext>();
                        targetContexts.Add(menuContext);
                        SetMdiChildProperty(mdiChild, targetContexts, "", true, true);
                        mdiChild.WindowState = WindowState.Maximized;
                        mdiChild.Title = Prop.MainWindow.Title;
                        PART_MdiContainer.Children.Add(mdiChild);
                        // Position and border are set after the child is added to the container.
                        mdiChild.Position = new Point(0, 0);
                        mdiChild.BorderThickness = new Thickness(0);

                        //讓視窗最上層
                        FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                        // This UserSetting.ini sits directly beside the executable, not in the
                        // WorkSpace folder that LoadFavoriteList reads.
                        string userSettingPath = f.Directory.FullName + "\\UserSetting.ini";
                        string topmostFlag = Util.ReadString(nameof(WidgetsContainerControl), "Topmost", "", userSettingPath, "utf-8", 1024);
                        // A stored Topmost value wins over the context. For example, a stored "0"
                        // keeps the window non-topmost even when menuContext.Topmost is true, and
                        // only an empty value falls back to the context.
                        if (string.IsNullOrEmpty(topmostFlag) && menuContext.Topmost)
                        {
                            topmostFlag = "1";
                        }
                        mdiChild.Topmost = topmostFlag == "1" ? true : false;

                        //隱藏選單Menu 區域
                        var menu = Prop.MainWindow.FindName("main_grid") as Grid;
                        // Collapsing the first row hides the main menu area. If main_grid is not
                        // found, the exception is caught below after the child has already been
                        // added.
                        menu.RowDefinitions[0].Height = new GridLength(0);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void RestoreWindowSizeFromUserSetting()
        {
            try
            {
                //讀取最後關閉程式時的寬高
                if (bSingleWidgetApp)
                {
                    // Like ResolveAutoLoadWiget, this reads UserSetting.ini beside the executable,
                    // under the section named after this class.
                    FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string userSettingPath = f.Directory.FullName + "\\UserSetting.ini";
                    // A missing size key falls back to double.MinValue's text. Whether or not that
                    // text parses, the w > 0 check rejects it along with any zero or negative
                    // value, so the window keeps its current size.
                    string WidthStr = Util.ReadString(nameof(WidgetsContainerControl), "Width", double.MinValue.ToString(), userSettingPath, "utf-8", 1024);
                    string HeightStr = Util.ReadString(nameof(WidgetsContainerControl), "Height", double.MinValue.ToString(), userSettingPath, "utf-8", 1024);
                    string WindowMaxmize = Util.ReadString(nameof(WidgetsContainerControl), "WindowMaxmize", "-1", userSettingPath, "utf-8", 1024);
                    // Only the exact value "1" maximizes the window. Width and Height are still
                    // assigned afterwards when stored values are valid.
                    if (WindowMaxmize == "1")
                    {
                        thisWindow.WindowState = WindowState.Maximized;
                    }
                    if (double.TryParse(WidthStr, out double w))
                    {
                        if (w > 0 && w != double.MinValue)
                        {
                            thisWindow.Width = w;
                        }
                    }
                    if (double.TryParse(HeightStr, out double h))
                    {
                        if (h > 0 && h != double.MinValue)
                        {
                            thisWindow.Height = h;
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
}
