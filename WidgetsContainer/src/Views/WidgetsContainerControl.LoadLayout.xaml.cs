/*
 * Restores a saved workspace into the widgets container. A named section of WorkSpace\Layout.ini
 * can name one main page, which loads into this window, and any number of child pages, which start
 * as separate processes. A page file is read through ConfigStore into MdiContainerSettings and
 * then rebuilt in stages: the calling thread checks paths and reads the settings; a
 * Normal-priority dispatcher callback places and sizes the window; an ApplicationIdle callback
 * computes the scale between the saved and current container size; and a background thread posts
 * one dispatcher callback per saved MDI child. Those callbacks resolve each tab's view, apply its
 * setting string, and place the child into the container, a group container or a detach window.
 * Once every counted tab has been resolved, they call SendLoadOKToTCore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using WPF.MDI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;
using I4Framework;
using System.Diagnostics;
using System.Windows.Shell;
using static WPF.MDI.MdiChild;
using static WidgetsContainer.WidgetsContainerModule;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {

        /// <summary>
        /// Returns true when the load fails and false when it succeeds or is skipped, so the result
        /// reads the opposite way to the method name. In Layout mode name is a section of
        /// Layout.ini. In Page mode it is a page name with or without the PAGE_FILE prefix, or the
        /// path of an existing file. A false result from a page load means the settings were read
        /// and the staged work was queued, not that every widget was created. An exception in the
        /// synchronous part is logged and turned into true.
        /// </summary>
        private bool LoadLayout(string name, LoadLayoutType type = LoadLayoutType.Layout)
        {
            CommonLogs.Debug(this, "[LoadLayout] name=" + name + " type=" + type + " bSingleWidgetApp=" + bSingleWidgetApp);

            // A single-widget app never reads workspace files. It only restores the window size
            // from user settings and reports false, the same value as a successful load. No close
            // event is published and no page or recent-entry state changes.
            if (bSingleWidgetApp == true)
            {
                RestoreWindowSizeFromUserSetting();
                return false;
            }

            // The switch is read from application-wide permanent data with "1" as the default.
            // Loading is therefore skipped only when the value has been stored as "0" while the
            // container is in mini mode (MiniMode == 1). That skip also returns false, which
            // callers cannot tell apart from a successful load.
            string Master2_MiniModeSwitch = I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false);
            if (Master2_MiniModeSwitch == "0" && MiniMode == 1)
            {
                CommonLogs.Debug(this, "[LoadLayout] return ---> Master2_MiniModeSwitch=" + Master2_MiniModeSwitch + " MiniMode=" + MiniMode);
                return false;
            }
            

            // isFail is set to true only by a failed check or by the outer catch. Every failure
            // returns at once, except the recursive main-page load in Layout mode, whose result is
            // carried on to the end of that branch.
            bool isFail = false;
            try
            {
                // The close event is published with this control and its guid before any file is
                // checked. Whatever its subscribers do therefore happens even when a check below
                // then fails and nothing new is loaded.
                EventPlatformArgs eventplatformArgs = new EventPlatformArgs(this, guid);
                closeMdiChildByWidgetContainerEventPlatform.Publish(eventplatformArgs);

                // Workspace paths are built from the entry executable's folder, not from the
                // current directory. Layout.ini and bare page names are always looked up in the
                // WorkSpace subfolder next to the executable.
                FileInfo cur_exe = new FileInfo(Assembly.GetEntryAssembly().Location);
                string workSpaceDir = cur_exe.Directory.FullName + "\\WorkSpace\\";

                // LoadLayoutType.Layout reads an ini section that can fan out into several pages.
                // Every other value falls to the default branch and is treated as a page, although
                // only LoadLayoutType.Page gets the prefix handling.
                switch (type)
                {
                    case LoadLayoutType.Layout:
                        {
                            string layoutSectionIniName = workSpaceDir + "Layout.ini";
                            // Without Layout.ini no section can be read, so the load fails before
                            // any main page is loaded or any child process is started.
                            if (File.Exists(layoutSectionIniName) == false)
                            {
                                isFail = true;
                                return isFail;
                            }
                            
                            // A child-window instance skips the main page, the child processes and
                            // the window count, and only records the section as recent. A
                            // child-window instance therefore never starts child processes of its
                            // own from this method.
                            if (!isChildWindow)
                            {
                                // The main key names the page that loads into this window. It is
                                // loaded through a recursive call in Page mode, which publishes
                                // the close event again and passes the same gating checks, and its
                                // failure flag becomes this call's result. An empty or missing key
                                // leaves isFail false, and the section can still start its
                                // children.
                                string strLayoutMain = Util.ReadString(name, "main", "", layoutSectionIniName, "utf-8", 1024);
                                if (!string.IsNullOrEmpty(strLayoutMain))
                                {
                                    Logger.Debug(this, "LoadLayout.........11");
                                    isFail = LoadLayout(strLayoutMain, LoadLayoutType.Page);
                                }

                                // child_count starts at 1, so the total passed to
                                // SendTotalWindowCountToTCore counts this window plus each child
                                // actually started, whether or not the main page loaded. For
                                // example, child=a,b,c where b has no value starts two processes
                                // and sends 3.
                                int child_count = 1;
                                // The child key holds a comma-separated list of further key names
                                // in the same section, and each of those keys holds a page name.
                                // Names are used exactly as split, so a space after a comma
                                // becomes part of the next key name and that lookup will usually
                                // find nothing.
                                string strLayoutChild = Util.ReadString(name, "child", "", layoutSectionIniName, "utf-8", 1024);
                                CommonLogs.Debug("[LoadLayout] Layout.ini child=" + strLayoutChild);
                                if (!string.IsNullOrEmpty(strLayoutChild))
                                {
                                    string[] strLayoutChildList = strLayoutChild.Split(',');
                                    foreach (string strLayoutChild2 in strLayoutChildList)
                                    {
                                        // Each listed name is read as its own key in the section.
                                        // For example, child=c1,c2 with c1=Orders and no c2 starts
                                        // one process, for Orders.
                                        string strLayout = Util.ReadString(name, strLayoutChild2, "", layoutSectionIniName, "utf-8", 1024);
                                        CommonLogs.Debug("[LoadLayout] Layout.ini " + strLayoutChild2 + " " + strLayout);

                                        // An empty value is skipped without being counted, so a
                                        // listed key that is missing from the section neither
                                        // starts a process nor raises child_count.
                                        if (!string.IsNullOrEmpty(strLayout))
                                        {
                                            string layoutName = strLayout;
                                            // The page name handed to the child always carries the
                                            // PAGE_FILE prefix. The value exactly as written in
                                            // the ini is passed alongside it.
                                            if (!layoutName.StartsWith(PAGE_FILE))
                                            {
                                                layoutName = PAGE_FILE + layoutName;
                                            }

                                            // Each child gets a fresh guid in format "N" (32 hex
                                            // digits, no hyphens). The guid is recorded in
                                            // childGuidHashSet before StartChildProcess is called
                                            // with it.
                                            string GUID = Guid.NewGuid().ToString("N");
                                            childGuidHashSet.Add(GUID);

                                            // start_silent_window_delay_time is a field that this
                                            // method never resets, so the delay builds up across
                                            // children. Starting from 0, the first child raises it
                                            // to 3000 and each later one adds 2000, giving 3000,
                                            // 5000 and 7000 for three children. If the field is
                                            // already non-zero when the section loads, every child
                                            // adds 2000.
                                            if (start_silent_window_delay_time == 0)
                                            {
                                                start_silent_window_delay_time += 3000;
                                            }
                                            else
                                            {
                                                start_silent_window_delay_time += 2000;
                                            }

                                            StartChildProcess(GUID, layoutName, strLayout);

                                            child_count++;
                                        }
                                    }
                                }
                                // The count is sent once per section load, after all children have
                                // been requested. It is also sent when the child list is empty or
                                // every value is missing; the value is then 1.
                                SendTotalWindowCountToTCore(child_count);
                            }
                            // Only the main page's recursive load can set isFail here. On success
                            // the section name is stored as a recent entry of kind 0, while a page
                            // load stores kind 1 with the page name.
                            if (isFail == false)
                            {
                                SaveRecent(0, name);
                            }
                            return isFail;
                        }

                    default:
                        {
                            // Prefix handling applies only in Page mode, and only when name is not
                            // an existing file path. A bare name such as Trade becomes PAGE_FILE +
                            // "Trade", and pageName keeps "Trade". An already prefixed name keeps
                            // its form, and pageName loses every occurrence of the prefix, because
                            // Replace removes all matches.
                            if (type == LoadLayoutType.Page && !File.Exists(name))
                            {
                                if (!name.StartsWith(PAGE_FILE))
                                {
                                    pageName = name;
                                    name = PAGE_FILE + name;
                                }
                                else
                                {
                                    pageName = name.Replace(PAGE_FILE, string.Empty);
                                }
                            }

                            // GetAllWorkingArea is called before the placement callback below
                            // reads the workingArea_left, workingArea_top and workingArea_right
                            // values.
                            GetAllWorkingArea();

                            CommonLogs.Debug(this, "[LoadLayout] layoutName=" + name);
                            if (!isChildWindow)
                            {
                                // Only a top-level instance records the page as the last one used.
                                // A child-window instance loads without changing
                                // workSpaceSettings.
                                workSpaceSettings.Last = name;
                            }

                            // The lookup path is the WorkSpace folder plus the name, which may now
                            // carry the prefix. When name is itself an existing file, that path is
                            // used as is, and pageName becomes the bare file name (no folders)
                            // with the prefix removed.
                            string layoutName = cur_exe.Directory.FullName + "\\WorkSpace\\" + name;
                            if (File.Exists(name))
                            {
                                layoutName = name;
                                FileInfo layoutFile = new FileInfo(name);
                                pageName = layoutFile.Name.Replace(PAGE_FILE, "");
                            }

                            MdiContainerSettings settings = null;

                            
                            // A page found neither as a given path nor under WorkSpace fails
                            // before settings are parsed or any window or container state is
                            // touched.
                            if (File.Exists(layoutName) == false)
                            {
                                isFail = true;
                                return isFail;
                            }

                            
                            try
                            {
                                // Settings are requested from ConfigStore with name, not with the
                                // layoutName path checked above. A read or parse error is logged
                                // and leaves settings null, which the next check turns into a
                                // failure.
                                settings = ConfigStore.GetPublicConfig<MdiContainerSettings>(name);
                            }
                            catch (Exception e)
                            {
                                CommonLogs.Error(this, e);
                            }

                            if (settings == null)
                            {
                                isFail = true;
                                return isFail;
                            }

                            try
                            {
                                // Loading a page clears the pending start-region request and takes
                                // the start region type from the saved settings.
                                needStartRegionType = false;
                                start_regionType = settings.StartRegionType;
                                CommonLogs.Debug(this, "LoadLayout settings.Y=" + settings.Y);
                                CommonLogs.Debug(this, "LoadLayout settings.X=" + settings.X);
                                CommonLogs.Debug(this, "LoadLayout settings.Height=" + settings.Height);
                                CommonLogs.Debug(this, "LoadLayout settings.Width=" + settings.Width);
                                CommonLogs.Debug(this, "LoadLayout settings.WindowState=" + settings.WindowState);

                                // A non-positive saved container size falls back to 1918 by 969,
                                // so the scale computed later always divides by a positive number.
                                // With the defaults, a container now 1600 wide gives scaleX = 1600
                                // / 1918 ≈ 0.834.
                                double ContainerWidth = settings.ContainerWidth;
                                double ContainerHeight = settings.ContainerHeight;
                                if (ContainerWidth <= 0)
                                {
                                    ContainerWidth = 1918;
                                    CommonLogs.Debug(this, "[LoadLayout] 給預設值 ContainerWidth=" + ContainerWidth);
                                }
                                if (ContainerHeight <= 0)
                                {
                                    ContainerHeight = 969;
                                    CommonLogs.Debug(this, "[LoadLayout] 給預設值 ContainerHeight=" + ContainerHeight);
                                }

                                
                                // The ratios can only shrink saved sizes. Each stays 1 unless the
                                // working area of the screen holding the application's main window
                                // is smaller than the saved window size in that direction. For
                                // example, a saved Width of 2560 on a 1920-wide working area gives
                                // ratio_width = 0.75, while a saved Width of 1600 leaves it at 1.
                                // Any exception while finding the screen is swallowed and leaves
                                // both ratios at 1.
                                double ratio_height = 1;
                                double ratio_width = 1;
                                try
                                {
                                    WindowInteropHelper windowInteropHelper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                                    System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);

                                    double workingArea_height = currentScreen.WorkingArea.Height;
                                    double workingArea_width = currentScreen.WorkingArea.Width;

                                    if (workingArea_height < settings.Height)
                                    {
                                        ratio_height = workingArea_height / settings.Height;
                                    }
                                    if (workingArea_width < settings.Width)
                                    {
                                        ratio_width = workingArea_width / settings.Width;
                                    }

                                    CommonLogs.Debug(this, "currentScreen Height=" + workingArea_height);
                                    CommonLogs.Debug(this, "currentScreen Width=" + workingArea_width);
                                    CommonLogs.Debug(this, "ratio_height=" + ratio_height);
                                    CommonLogs.Debug(this, "ratio_width=" + ratio_width);
                                }
                                catch (Exception)
                                {
                                }

                                // This callback is queued at Normal priority before the background
                                // thread posts its per-entry callbacks at the same priority. It
                                // therefore runs first: the window gets its new bounds and the MDI
                                // container is emptied before any saved child is added.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        // The opened-widget panel is emptied here. The tab loop
                                        // later refills it through UpdateOpenedWidgetItem.
                                        stackPanel_opendWidget.Children.Clear();

                                        // In mini mode the window is placed at the saved point,
                                        // clamped to the current screen's top-left bound. The
                                        // saved size is only stored in MainWindow_Height and
                                        // MainWindow_Width rather than applied to the window, and
                                        // the window state is not applied either.
                                        if (MiniMode == 1)
                                        {
                                            thisWindow.Left = settings.X;
                                            thisWindow.Top = settings.Y;

                                            double workingAreaScreen_left = 0;
                                            double workingAreaScreen_top = 0;
                                            double workingAreaScreen_right = 0;
                                            double workingAreaScreen_bottom = 0;
                                            GetCurrentScreenBound(ref workingAreaScreen_left, ref workingAreaScreen_top, ref workingAreaScreen_right, ref workingAreaScreen_bottom);

                                            // Clamping keeps the window from starting above or to
                                            // the left of the screen bound. For example, a saved X
                                            // of -200 on a screen whose left bound is 0 becomes 0.
                                            thisWindow.Top = settings.Y < workingAreaScreen_top ? workingAreaScreen_top : settings.Y;
                                            thisWindow.Left = settings.X < workingAreaScreen_left ? workingAreaScreen_left : settings.X;
                                            // The right-edge test uses MiniMode_Width and
                                            // workingArea_right. If the window would extend past
                                            // that edge, Left is set so the right edge sits
                                            // exactly on it.
                                            if (settings.X + MiniMode_Width > workingArea_right)
                                            {
                                                thisWindow.Left = workingArea_right - MiniMode_Width;
                                            }

                                            // The window's current minimums are copied to the
                                            // MainWindow_* fields, and the saved size is stored
                                            // next to them.
                                            MainWindow_MinHeight = thisWindow.MinHeight;
                                            MainWindow_MinWidth = thisWindow.MinWidth;

                                            // A saved size below the minimum is ignored rather
                                            // than clamped, so the previous value stays. The
                                            // minimum is cast to int for the comparison: a saved
                                            // 299.5 passes a MinHeight of 299.9, because
                                            // (int)299.9 is 299.
                                            if (settings.Height >= (int)thisWindow.MinHeight)
                                            {
                                                MainWindow_Height = settings.Height;
                                            }
                                            if (settings.Width >= (int)thisWindow.MinWidth)
                                            {
                                                MainWindow_Width = settings.Width;
                                            }
                                        }
                                        else
                                        {
                                            // In normal mode the saved position is clamped to
                                            // workingArea_left and workingArea_top. When the saved
                                            // right edge passes workingArea_right, the window is
                                            // shifted left by the overflow: X 1500 and Width 600
                                            // against a right edge of 1920 give Left = 1320. A
                                            // window wider than the area ends up with a negative
                                            // Left, because the shift is not clamped again.
                                            thisWindow.Top = settings.Y < workingArea_top ? workingArea_top : settings.Y;
                                            thisWindow.Left = settings.X < workingArea_left ? workingArea_left : settings.X;

                                            if (settings.X + settings.Width > workingArea_right)
                                            {
                                                thisWindow.Left = workingArea_right - settings.Width;
                                            }

                                            // Height and width are applied only when they meet the
                                            // window minimums (again compared as int). A smaller
                                            // saved value leaves the current size unchanged.
                                            if (settings.Height >= (int)thisWindow.MinHeight)
                                            {
                                                thisWindow.Height = settings.Height;
                                                CommonLogs.Debug(this, "[LoadLayout] thisWindow.Height=" + settings.Height);
                                            }
                                            if (settings.Width >= (int)thisWindow.MinWidth)
                                            {
                                                thisWindow.Width = settings.Width;
                                                CommonLogs.Debug(this, "[LoadLayout] thisWindow.Width=" + settings.Width);
                                            }
                                        }

                                        if (settings.WindowState != WindowState.Minimized)  //如果原本就是縮小時不要設定, 否則會閃一下
                                        {
                                            // previous_windowState is updated only for
                                            // non-minimized saved states. The state is applied to
                                            // the window only when MiniMode is 0, so mini mode
                                            // keeps whatever state the window already has.
                                            previous_windowState = settings.WindowState;

                                            if (MiniMode == 0)
                                            {
                                                thisWindow.WindowState = settings.WindowState;
                                                CommonLogs.Debug(this, "[LoadLayout] thisWindow.WindowState=" + settings.WindowState);
                                            }
                                        }
                                         
                                        // The MDI container is cleared as the last step of this
                                        // callback, after the window bounds are set, so the
                                        // per-entry callbacks add to an empty container.
                                        PART_MdiContainer.Children.Clear();
                                    }
                                    catch (Exception e)
                                    {
                                        CommonLogs.Error(this, e);
                                    }
                                    return;
                                }));

                                 
                                // ApplicationIdle is below Normal and below the layout priorities.
                                // This callback therefore runs after the placement callback, once
                                // the container's ActualWidth and ActualHeight reflect the new
                                // window size. It stores the scale from saved to current container
                                // size in the scaleX and scaleY fields. A scale below 0.66 is
                                // replaced by 1, so a container that shrank by more than a third
                                // keeps the saved child sizes: 1600 / 1918 ≈ 0.834 is kept, while
                                // 1200 / 1918 ≈ 0.626 becomes 1.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
                                {
                                    // An exception here is swallowed and leaves scaleX and scaleY
                                    // at whatever values they held before this load.
                                    try
                                    {  
                                        // This test always holds, because non-positive sizes were
                                        // replaced with the defaults before the callback was
                                        // queued.
                                        if (ContainerWidth > 0 && ContainerHeight > 0)
                                        {
                                            double mainwindow_height = I4Framework.Prop.MainWindow.ActualHeight;
                                            double mdiContainer_width = PART_MdiContainer.ActualWidth;
                                            double mdiContainer_height = PART_MdiContainer.ActualHeight;
                                            scaleX = mdiContainer_width / ContainerWidth;
                                            scaleY = mdiContainer_height / ContainerHeight;
                                            CommonLogs.Debug(this, "LoadLayout 1 scaleX(" + scaleX + ") = mdiContainer_width(" + mdiContainer_width + ") / ContainerWidth=" + ContainerWidth);
                                            CommonLogs.Debug(this, "LoadLayout 1 scaleY(" + scaleY + ") = mdiContainer_height(" + mdiContainer_height + ") / ContainerHeight=" + ContainerHeight);
                                            if (scaleX < 0.66)  //0.66 = 33"
                                            {
                                                scaleX = 1;
                                                CommonLogs.Debug(this, "LoadLayout 1-2 scaleX(" + scaleX + ") = mdiContainer_width(" + mdiContainer_width + ") / ContainerWidth=" + ContainerWidth);
                                            }
                                            if (scaleY < 0.66)
                                            {
                                                scaleY = 1;
                                                CommonLogs.Debug(this, "LoadLayout 1-2 scaleY(" + scaleY + ") = mdiContainer_height(" + mdiContainer_height + ") / ContainerHeight=" + ContainerHeight);
                                            }
                                        }
                                        
                                    }
                                    catch
                                    {
                                        
                                    }

                                    return;
                                }));
                                
                                // The saved children are built from a background thread that only
                                // reads settings, keeps counts and sleeps; every change to
                                // controls is posted back through the dispatcher. The thread
                                // starts with a 300 ms pause, and LoadLayout returns while it is
                                // still running.
                                new Thread(new ThreadStart(() =>
                                {
                                    Thread.Sleep(300);
                                    try
                                    {

                                        // First pass: lists, once per tab, each region type that
                                        // must be resolved before the load counts as complete.
                                        // Duplicates are kept, so two tabs of the same region type
                                        // add two entries. Tool windows are judged from the first
                                        // tab and skipped. Entries with no tab list (group
                                        // containers) are skipped too, and so is a tab whose
                                        // setting string is exactly {"Tag":null} with a null
                                        // custom header.
                                        List<string> list_layout_regionType = new List<string>();
                                        
                                        foreach (MdiChildSetting layoutSetting in settings.LayoutSettingCollection)
                                        {
                                            if (layoutSetting.MenuContextList != null &&
                                                !layoutSetting.MenuContextList[0].IsToolWindow && !ToolWindowRegionTypes.Contains(layoutSetting.MenuContextList[0].RegionType.ToString()))
                                            {
                                                for (int count = 0; count < layoutSetting.MenuContextList.Count; count++)
                                                {
                                                    // Reads SettingStringCollection at the same index as
                                                    // MenuContextList. As in the build pass, a missing
                                                    // entry counts as a tab with no settings.
                                                    TabItemSetting setting = layoutSetting.SettingStringCollection.Count > count ? layoutSetting.SettingStringCollection[count] : null;
                                                    string SettingString = setting != null ? setting.SettingString : "";
                                                    string customHeader = setting != null ? setting.CustomHeader : "";

                                                    if (SettingString == "{\"Tag\":null}" && customHeader == null)
                                                    {
                                                        continue;
                                                    }

                                                    list_layout_regionType.Add(layoutSetting.MenuContextList[count].RegionType.ToString());

                                                    // The flag is lowered for every counted tab.
                                                    // Whenever anything was counted, completion can
                                                    // therefore be reported only from the build
                                                    // callbacks, once they have removed every entry.
                                                    isLayoutLoadedOK = false;
                                                    CommonLogs.Debug(this, "[LoadLayout] list_layout_regionType add " + layoutSetting.MenuContextList[count].RegionType.ToString()
                                                        + string.Format(" list_layout_regionType.Count={0}", list_layout_regionType.Count)
                                                        + string.Format(" isLayoutLoadedOK={0}", isLayoutLoadedOK)
                                                        );
                                                }
                                            }
                                        }
                                         
                                        // When nothing was counted, the flag keeps the value it
                                        // had before this load. If that value is true,
                                        // SendLoadOKToTCore runs at once from this background
                                        // thread, together with the temporary flash order boxes
                                        // and the TV chart, because no tab callback will ever
                                        // empty the list.
                                        if (isLayoutLoadedOK == true)
                                        {
                                            SendLoadOKToTCore();
                                            for (int count = 0; count < Prepare_FlashOrderBox_Count; count++)  //建立多個 FlashOrderBox Popup "暫存區"
                                            {
                                                OpenTempFlashOrderBox(false, DispatcherPriority.ApplicationIdle);
                                                OpenTempFlashOrderBox(true, DispatcherPriority.ApplicationIdle);
                                            }
                                            OpenTempTVChartCef();
                                        }

                                        // A group member built before its group container has
                                        // nowhere to go yet. Such members are parked here by
                                        // GroupID and moved in when the container entry is built.
                                        // The dictionary is only touched inside dispatcher
                                        // callbacks, so every access happens on the UI thread.
                                        Dictionary<int, List<MdiChild>> dict_wait_to_add_to_group_container = new Dictionary<int, List<MdiChild>>();

                                        // Second pass: builds one MdiChild per entry, in saved
                                        // order, skipping tool windows. Unlike the first pass, it
                                        // also builds entries with a null tab list, which are
                                        // group containers.
                                        foreach (MdiChildSetting layoutSetting in settings.LayoutSettingCollection)
                                        {
                                            if (layoutSetting.MenuContextList == null ||
                                                (!layoutSetting.MenuContextList[0].IsToolWindow && !ToolWindowRegionTypes.Contains(layoutSetting.MenuContextList[0].RegionType.ToString())))
                                            {
                                                // Entries after the first are posted 200 ms apart. A
                                                // page with five entries therefore spends about 800
                                                // ms posting, after the initial 300 ms pause.
                                                if (settings.LayoutSettingCollection.IndexOf(layoutSetting) > 0)
                                                {
                                                    Thread.Sleep(200);
                                                }
                                                // Each entry is built in its own Normal-priority
                                                // callback that captures layoutSetting and settings.
                                                // The callback reads the scaleX and scaleY fields
                                                // when it runs, so it uses whatever the
                                                // ApplicationIdle callback has stored by then. An
                                                // exception aborts only this entry and is logged.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                                                {
                                                    try
                                                    {
                                                        MdiChild mdiChild = new MdiChild();
                                                        mdiChild.IsChildWindow = isChildWindow;
                                                        // A GroupID of 0 or more marks grouping. An entry
                                                        // with no tab list is the group container itself: it
                                                        // gets an inner MdiContainer that is not detached,
                                                        // has a dark background, and later receives the
                                                        // members. An entry with tabs is a group member: it
                                                        // is configured like any child and flagged IsGroup.
                                                        // A negative GroupID means a plain child.
                                                        if (layoutSetting.GroupID >= 0)
                                                        {
                                                            mdiChild.GroupID = layoutSetting.GroupID;
                                                            //2023年03月13日 週組視窗的背景色不可改，否則會有影像突出視窗外框
                                                            if (layoutSetting.MenuContextList == null)
                                                            {
                                                                MdiContainer mdiContainer = new MdiContainer(true);
                                                                mdiContainer.IsDetach = false;
                                                                mdiChild.Grouping = true;
                                                                mdiContainer.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#252526") as System.Windows.Media.Brush;

                                                                mdiChild.AddGroupingContainer(mdiContainer);
                                                            }
                                                            else
                                                            {
                                                                mdiChild.IsGroup = true;
                                                                SetMdiChildProperty(mdiChild, layoutSetting.MenuContextList, layoutSetting.StartUpParam, true, true);
                                                                mdiChild.CloseMask(false);
                                                            }
                                                            
                                                        }
                                                        else
                                                        {
                                                            SetMdiChildProperty(mdiChild, layoutSetting.MenuContextList, layoutSetting.StartUpParam, true, true);
                                                            mdiChild.CloseMask(false);
                                                        }
                                                        // Container is set to the main MDI container for
                                                        // every child, including detached children and group
                                                        // members that are moved into a group container
                                                        // later.
                                                        mdiChild.Container = PART_MdiContainer;

                                                        // The screen scale is used only for detached
                                                        // children, whose saved bounds are multiplied by it
                                                        // when the detach window is created near the end of
                                                        // this callback.
                                                        double scale = Common.GetScreenScale1();
                                                        // A detached child is never added to
                                                        // PART_MdiContainer and gets no z-order here. Its
                                                        // real bounds come from the detach window created
                                                        // near the end of this callback.
                                                        if (layoutSetting.IsDetach == true)
                                                        {
                                                            mdiChild.IsDetach = true;
                                                            mdiChild.Position = new Point(0, 0); // 因為 Detach window 只取 mdichild的 ActualWidth, ActualHeight，所以位置要歸零
                                                            mdiChild.WindowState = WindowState.Maximized; // 如果正常的分割不設為 Maximized, loaylout之後會閃一下
                                                        }
                                                        else
                                                        {
                                                            // A non-detached child joins the container before
                                                            // its size is set. The overflow trims below
                                                            // therefore compare it with the container's current
                                                            // ActualWidth and ActualHeight.
                                                            PART_MdiContainer.Children.Add(mdiChild);

                                                            // OriContainer is set to the main container before
                                                            // the child can be moved into a group container.
                                                            mdiChild.OriContainer = PART_MdiContainer;

                                                            // 讀 Layout ini，設定 GroupMdiChild properties                                                                 
                                                            if (layoutSetting.IsGroupMdiChild && !string.IsNullOrEmpty(layoutSetting.MdiChildGroupId))
                                                            {
                                                                // 子視窗連動必須設定的兩項 Property
                                                                mdiChild.MdiChildGroupId = layoutSetting.MdiChildGroupId;
                                                                mdiChild.GroupColorIndex = layoutSetting.GroupColorIndex;
                                                            }

                                                            // Saved coordinates are multiplied by the container
                                                            // scale and the screen ratio, floored, and clamped
                                                            // at 0. For example, X 500 with scaleX 0.834 and
                                                            // ratio_width 1 gives floor(417.0) = 417, and X -30
                                                            // gives 0. Width and height use the same formula but
                                                            // are not clamped.
                                                            double x = Math.Floor((layoutSetting.X * this.scaleX) * ratio_width);
                                                            double y = Math.Floor((layoutSetting.Y * this.scaleY) * ratio_height);

                                                            if (x < 0)
                                                            {
                                                                x = 0;
                                                            }
                                                            if (y < 0)
                                                            {
                                                                y = 0;
                                                            }

                                                            mdiChild.Position = new Point(x, y);
                                                            mdiChild.Width = Math.Floor((layoutSetting.Width * this.scaleX) * ratio_width);
                                                            mdiChild.Height = Math.Floor((layoutSetting.Height * this.scaleY) * ratio_height);
                                                            CommonLogs.Debug(this, "[LoadLayout] 1 mdiChild.Width=" + mdiChild.Width
                                                                + " layoutSetting.Width=" + layoutSetting.Width
                                                                + " scaleX=" + scaleX
                                                                + " ratio_width=" + ratio_width);
                                                            CommonLogs.Debug(this, "[LoadLayout] 1 mdiChild.Height=" + mdiChild.Height
                                                                + " layoutSetting.Height=" + layoutSetting.Height
                                                                + " scaleY=" + scaleY
                                                                + " ratio_height=" + ratio_height);

                                                            // A child that overflows the bottom edge by at most
                                                            // 10 units is trimmed to fit; a larger overflow is
                                                            // left as is. For example, Y 600 and Height 410 in a
                                                            // 1000-high container reach 1010, so Height is
                                                            // trimmed to 400. A reach of 1015 keeps Height 410.
                                                            if (mdiChild.Position.Y + mdiChild.Height > PART_MdiContainer.ActualHeight)
                                                            {
                                                                if (mdiChild.Position.Y + mdiChild.Height <= PART_MdiContainer.ActualHeight + 10) //4K螢幕下應該要看估算的像素才對
                                                                {
                                                                    mdiChild.Height = PART_MdiContainer.ActualHeight - mdiChild.Position.Y;
                                                                }
                                                            }

                                                            // The right edge gets the same 10-unit tolerance,
                                                            // measured against the container's ActualWidth.
                                                            // Width is reduced so that X plus Width equals
                                                            // ActualWidth.
                                                            if (mdiChild.Position.X + mdiChild.Width > PART_MdiContainer.ActualWidth)
                                                            {
                                                                if (mdiChild.Position.X + mdiChild.Width <= PART_MdiContainer.ActualWidth + 10) //4K螢幕下應該要看估算的像素才對
                                                                {
                                                                    mdiChild.Width = PART_MdiContainer.ActualWidth - mdiChild.Position.X;
                                                                }
                                                            }

                                                            //搬到 mdiChild.WindowState = layoutSetting.WindowState; 前
                                                            if (layoutSetting.WindowState == WindowState.Maximized)
                                                            {
                                                                // For a child saved as maximized, LockWindowSizeOnce
                                                                // is set and the scaled bounds (Left, Top, Width,
                                                                // Height) are kept in maximizedDimension. Both must
                                                                // be in place before WindowState is assigned on the
                                                                // next steps.
                                                                mdiChild.LockWindowSizeOnce = true;
                                                                mdiChild.maximizedDimension = new Rect(mdiChild.Left, mdiChild.Top, mdiChild.Width, mdiChild.Height);
                                                            }

                                                            mdiChild.WindowState = layoutSetting.WindowState;
                                                            // The saved Z value sets the child's stacking order
                                                            // among its siblings in the container.
                                                            Panel.SetZIndex(mdiChild, layoutSetting.Z);
                                                        }

                                                        mdiChild.MinWidth = 100; //mdiChild-Index視窗未設置最小寬度到開啟時就會發生錯誤
                                                        mdiChild.MinHeight = 100; //mdiChild-Index視窗未設置最小高度到開啟時就會發生錯誤

                                                        // A null FilterAccountList leaves the child's
                                                        // account filter as it is. An empty list is still
                                                        // passed to SetFilterAccount.
                                                        if (layoutSetting.FilterAccountList != null)
                                                        {
                                                            CommonLogs.Debug(this, "SetFilterAccount " + string.Join(",", layoutSetting.FilterAccountList));
                                                            mdiChild.SetFilterAccount(layoutSetting.FilterAccountList);
                                                        }

                                                        // originalDimension comes from the saved Original*
                                                        // values only when all four are numbers. If any of
                                                        // them is NaN, it is rebuilt below from the first
                                                        // tab's size, but only when the entry has a tab
                                                        // list.
                                                        if (!Double.IsNaN(layoutSetting.OriginalX) && !Double.IsNaN(layoutSetting.OriginalY) && !Double.IsNaN(layoutSetting.OriginalWidth) && !Double.IsNaN(layoutSetting.OriginalHeight))
                                                        {
                                                            mdiChild.originalDimension = new Rect(layoutSetting.OriginalX, layoutSetting.OriginalY, layoutSetting.OriginalWidth, layoutSetting.OriginalHeight);
                                                        }

                                                        // A minimized child moves its TitleContent into
                                                        // titleContentControl and clears TitleContent. Its
                                                        // fallback originalDimension is the first tab's
                                                        // unscaled size, placed at (0, 0).
                                                        if (mdiChild.WindowState == WindowState.Minimized)
                                                        {
                                                            if (mdiChild.TitleContent != null)
                                                            {
                                                                mdiChild.titleContentControl = mdiChild.TitleContent as ContentControl;
                                                                mdiChild.TitleContent = null;
                                                            }

                                                            if (
                                                                    (
                                                                        layoutSetting.MenuContextList != null &&
                                                                        (
                                                                            Double.IsNaN(layoutSetting.OriginalX) || Double.IsNaN(layoutSetting.OriginalY) || Double.IsNaN(layoutSetting.OriginalWidth) || Double.IsNaN(layoutSetting.OriginalHeight)
                                                                        )
                                                                    )
                                                               )
                                                            {

                                                                Size size = new Size(layoutSetting.MenuContextList[0].Width, layoutSetting.MenuContextList[0].Height);
                                                                mdiChild.originalDimension = new Rect(0, 0, size.Width, size.Height);
                                                            }

                                                        }
                                                        else
                                                        {
                                                            // For a non-minimized child, the fallback uses the
                                                            // saved position and the first tab's Width and
                                                            // Height, all multiplied by scale and ratio but not
                                                            // floored. For example, an 800 x 600 tab with scaleX
                                                            // 0.834, scaleY 1 and both ratios 1 gives 667.2 by
                                                            // 600.
                                                            if (
                                                                    (
                                                                        layoutSetting.MenuContextList != null &&
                                                                        (
                                                                            Double.IsNaN(layoutSetting.OriginalX) || Double.IsNaN(layoutSetting.OriginalY) || Double.IsNaN(layoutSetting.OriginalWidth) || Double.IsNaN(layoutSetting.OriginalHeight)
                                                                        )
                                                                    )
                                                            )
                                                            {
                                                                Size size = new Size(layoutSetting.MenuContextList[0].Width, layoutSetting.MenuContextList[0].Height);
                                                                mdiChild.originalDimension = new Rect(layoutSetting.X * this.scaleX * ratio_width, layoutSetting.Y * this.scaleY * ratio_height, size.Width * this.scaleX * ratio_width, size.Height * this.scaleY * ratio_height);
                                                            }
                                                        }

                                                        // The child's Title selects a startup parameter from
                                                        // dict_StartUpParam. A null title or a title with no
                                                        // entry gives an empty suffix, so region keys below
                                                        // are then the plain region type names.
                                                        string title = mdiChild.Title;

                                                        string startUpParam = "";
                                                        if (title != null)
                                                        {
                                                            if (dict_StartUpParam.ContainsKey(title))
                                                            {
                                                                startUpParam = dict_StartUpParam[title];
                                                            }
                                                        }

                                                        // Every tab's region type gets a list in
                                                        // dict_RegionTypeView under the region type plus the
                                                        // startup parameter; a region X with parameter 2
                                                        // uses key X2. The lists are created even for tabs
                                                        // skipped later, so the lookup near the end of the
                                                        // tab loop always finds its key.
                                                        if (layoutSetting.MenuContextList != null)
                                                        {
                                                            foreach (MenuContext menuContext in layoutSetting.MenuContextList)
                                                            {
                                                                string RegionType = menuContext.RegionType.ToString();
                                                                if (!dict_RegionTypeView.ContainsKey(RegionType + startUpParam))
                                                                {
                                                                    dict_RegionTypeView[RegionType + startUpParam] = new List<FrameworkElement>();
                                                                }
                                                            }
                                                        }


                                                        // Topmost and AutoHideTitle come straight from the
                                                        // saved entry. The Closing handler is attached once
                                                        // per child, when the child is built.
                                                        mdiChild.Topmost = layoutSetting.Topmost;
                                                        mdiChild.AutoHideTitle = layoutSetting.AutoHideTitle;
                                                        mdiChild.Closing += MdiChild_Closing;
                                                        // A group container entry has no tab list, so this
                                                        // loop does not run for it.
                                                        for (int count = 0; layoutSetting.MenuContextList != null && count < layoutSetting.MenuContextList.Count; count++)
                                                        {
                                                            try
                                                            {
                                                                MenuContext menuContext = layoutSetting.MenuContextList[count];

                                                                string SettingString = "";
                                                                string customHeader = "";
                                                                TabItemColorStatus tabItemColorStatus = null;
                                                                bool bIsTabSingleLine = true;
                                                                // When the setting collection is shorter than the
                                                                // tab list, the tab gets an empty setting string, an
                                                                // empty header, no colour status and single-line
                                                                // tabs.
                                                                if (layoutSetting.SettingStringCollection.Count > count)
                                                                {
                                                                    TabItemSetting setting = layoutSetting.SettingStringCollection[count];
                                                                    SettingString = setting.SettingString;
                                                                    customHeader = setting.CustomHeader;
                                                                    tabItemColorStatus = setting.ColorStatus;
                                                                    bIsTabSingleLine = setting.IsTabSingleLine;
                                                                }

                                                                // This skip must stay identical to the one in the
                                                                // first pass. A tab counted there but skipped here
                                                                // would never be removed from
                                                                // list_layout_regionType, and isLayoutLoadedOK would
                                                                // not become true during this load.
                                                                if (SettingString == "{\"Tag\":null}" && customHeader == null)
                                                                {
                                                                    continue;
                                                                }

                                                                string widget_title = "";
                                                                FrameworkElement element_load = null;
                                                                if (menuContext != null)
                                                                {
                                                                    try
                                                                    {
                                                                        // EnableFilterAccount is refreshed from
                                                                        // menuContextMap by region type before the view is
                                                                        // resolved. A missing entry or any error leaves the
                                                                        // saved value.
                                                                        if (menuContextMap.TryGetValue(menuContext.RegionType, out MenuContext menuContextFromMap))
                                                                        {
                                                                            menuContext.EnableFilterAccount = menuContextFromMap.EnableFilterAccount;
                                                                        }
                                                                    }
                                                                    catch
                                                                    {
                                                                    }
                                                                    DateTime dt_resolve = DateTime.Now;
                                                                    CommonLogs.Debug(this, "[LoadLayout] Resolve start " + menuContext.RegionType);
                                                                    // Each tab resolves a new view from
                                                                    // ContainerProvider by region type. A resolved view
                                                                    // is switched to software-only rendering. A null
                                                                    // result is only logged, and the steps below run
                                                                    // with a null element.
                                                                    element_load = ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                                                                    if (element_load != null)
                                                                    {
                                                                        CommonLogs.Debug(this, "[LoadLayout] Resolve end " + menuContext.RegionType + " HashCode=" + element_load.GetHashCode() + CalcTimeSpent(dt_resolve));
                                                                        Common.SetRenderModeSoftwareOnly(element_load);
                                                                    }
                                                                    else
                                                                    {
                                                                        CommonLogs.Debug(this, "[LoadLayout] Resolve end " + menuContext.RegionType + " --> NULL");
                                                                    }
                                                                    // Removing one occurrence of the region type counts
                                                                    // the tab as done, whether or not the view resolved.
                                                                    // When the last counted tab is removed, the flag
                                                                    // turns true. For example, tabs A, A, B start the
                                                                    // list as [A, A, B], and the third removal leaves it
                                                                    // empty.
                                                                    list_layout_regionType.Remove(menuContext.RegionType.ToString());
                                                                    if (list_layout_regionType.Count == 0)
                                                                    {
                                                                        isLayoutLoadedOK = true;
                                                                    }
                                                                    CommonLogs.Debug(this, "[LoadLayout] list_layout_regionType Remove " + menuContext.RegionType.ToString()
                                                                        + string.Format(" list_layout_regionType.Count={0}", list_layout_regionType.Count)
                                                                        + string.Format(" isLayoutLoadedOK={0}", isLayoutLoadedOK)
                                                                        );
                                                                }
                                                                // When the resolved view has no Tag yet, its setting
                                                                // string is remembered in dict_widget_settingString.
                                                                // Its Tag becomes a title looked up first by region
                                                                // type plus startup parameter, then by region type
                                                                // alone, then from the menu's WindowTitle.
                                                                if (element_load != null && element_load.Tag == null)
                                                                {
                                                                    if (SettingString != null && !string.IsNullOrEmpty(SettingString))
                                                                    {
                                                                        dict_widget_settingString[element_load] = SettingString;
                                                                    }

                                                                    if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + startUpParam))
                                                                    {
                                                                        element_load.Tag = dict_regionType_title[menuContext.RegionType.ToString() + startUpParam];
                                                                    }
                                                                    else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                                                                    {
                                                                        element_load.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                                                                    }
                                                                    else if (!string.IsNullOrEmpty(menuContext.WindowTitle))
                                                                    {
                                                                        element_load.Tag = menuContext.WindowTitle;
                                                                    }
                                                                }
                                                                // A non-empty Tag stored in the setting string, and
                                                                // then a non-empty custom header, override the title
                                                                // chosen above, so the header wins. SettingString
                                                                // must be valid JSON: a parse error goes to the
                                                                // per-tab catch and skips every remaining step for
                                                                // this tab.
                                                                if (!string.IsNullOrEmpty(SettingString))
                                                                {
                                                                    JObject JObj = JsonConvert.DeserializeObject(SettingString) as JObject;
                                                                    if (JObj != null)
                                                                    {
                                                                        if (JObj["Tag"] != null && !string.IsNullOrEmpty(JObj["Tag"].ToString()))
                                                                        {
                                                                            element_load.Tag = JObj["Tag"].ToString();
                                                                        }
                                                                        if (!string.IsNullOrEmpty(customHeader))
                                                                        {
                                                                            element_load.Tag = customHeader;
                                                                        }
                                                                    }
                                                                }
                                                                TempWidget tempWidget = null;
                                                                // Only the first tab of a non-minimized child gets
                                                                // its live view as content. Every other tab with a
                                                                // resolved view is wrapped in a TempWidget below;
                                                                // that covers all tabs of a minimized child and all
                                                                // tabs after the first. A tab whose view is null and
                                                                // that is not the first tab of a visible child adds
                                                                // no content.
                                                                if (mdiChild.WindowState != WindowState.Minimized && count == 0)
                                                                {
                                                                    // A first tab with no setting string shows the
                                                                    // search mask when its menu context names a mask
                                                                    // region type.
                                                                    if (menuContext != null && string.IsNullOrEmpty(SettingString))
                                                                    {
                                                                        if (!string.IsNullOrEmpty(menuContext.MdiChildMaskRegionType))
                                                                        {
                                                                            mdiChild.ShowSearchMask();
                                                                        }
                                                                    }

                                                                    if (element_load != null)
                                                                    {
                                                                        // The view and its DataContext are checked
                                                                        // separately for IMasterWidget, so a view whose
                                                                        // DataContext also implements it receives the
                                                                        // setting string twice. In each case WidgetTitle and
                                                                        // WidgetStartUpParam are read at once, and
                                                                        // SetSettingString is posted at Background priority,
                                                                        // so it runs after the Normal-priority work already
                                                                        // queued.
                                                                        IMasterWidget masterViewModel_FrameworkElement = element_load as IMasterWidget;
                                                                        if (masterViewModel_FrameworkElement != null && !string.IsNullOrEmpty(SettingString))
                                                                        {
                                                                            // 因為原來沒有料，所以只能 SetSettingString
                                                                            try
                                                                            {
                                                                                JObject JObj = JsonConvert.DeserializeObject(SettingString) as JObject;
                                                                                if (JObj != null)
                                                                                {
                                                                                    // 把 WidgetTitle 讀到的記起來
                                                                                    if (JObj["WidgetTitle"] != null)
                                                                                    {
                                                                                        widget_title = JObj["WidgetTitle"].ToString();
                                                                                        mdiChild.WidgetTitle = widget_title;
                                                                                    }
                                                                                    // 把 WidgetStartUpParam 讀到的記起來
                                                                                    if (JObj["WidgetStartUpParam"] != null)
                                                                                    {
                                                                                        string WidgetStartUpParam = JObj["WidgetStartUpParam"].ToString();
                                                                                        // The startup parameter is keyed by the view's
                                                                                        // GetHashCode, so a later lookup must use the hash
                                                                                        // code of the same view instance.
                                                                                        dict_hashCode_startUpParam[element_load.GetHashCode()] = WidgetStartUpParam;
                                                                                    }
                                                                                }
                                                                            }
                                                                            catch (Exception e)
                                                                            {
                                                                                CommonLogs.Error(this, e);
                                                                            }
                                                                            //2022年10月26日 不在 mainthread也改用BeginInvooke，因為 RD要求 必須有 this.viewModel.IsLoaded == true 才能 SetSettingString
                                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                                                                            {
                                                                                CommonLogs.Debug(this, menuContext.RegionType.ToString() + " SetSettingString......" + "1 " + SettingString);
                                                                                try
                                                                                {
                                                                                    // An error from SetSettingString is logged and does
                                                                                    // not stop the title update that follows.
                                                                                    masterViewModel_FrameworkElement.SetSettingString(SettingString);
                                                                                }
                                                                                catch (Exception e)
                                                                                {
                                                                                    CommonLogs.Error(this, e);
                                                                                }

                                                                                try
                                                                                {
                                                                                    // widget_title is a local captured by both posted
                                                                                    // callbacks. When the view and its DataContext both
                                                                                    // supply a WidgetTitle, both callbacks see the last
                                                                                    // value assigned, which is the DataContext's. The
                                                                                    // title is also recorded under the child's hash
                                                                                    // code.
                                                                                    if(!string.IsNullOrEmpty(widget_title))
                                                                                    {
                                                                                        mdiChild.Title = widget_title;
                                                                                        dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = widget_title;
                                                                                    }
                                                                                }
                                                                                catch (Exception e)
                                                                                {
                                                                                    CommonLogs.Error(this, e);
                                                                                }

                                                                            }));
                                                                        }
                                                                    }

                                                                    if (element_load != null)
                                                                    {
                                                                        object dataContext = element_load.DataContext;
                                                                        IMasterWidget masterViewModel_DataContext = dataContext as IMasterWidget;
                                                                        if (masterViewModel_DataContext != null && !string.IsNullOrEmpty(SettingString))
                                                                        {
                                                                            // 因為原來有料，所以要反序列化後合併
                                                                            try
                                                                            {
                                                                                JObject JObj = JsonConvert.DeserializeObject(SettingString) as JObject;
                                                                                if (JObj != null)
                                                                                {
                                                                                    // 把 WidgetTitle 讀到的記起來
                                                                                    if (JObj["WidgetTitle"] != null)
                                                                                    {
                                                                                        widget_title = JObj["WidgetTitle"].ToString();
                                                                                        mdiChild.WidgetTitle = widget_title;
                                                                                    }
                                                                                    // 把 WidgetStartUpParam 讀到的記起來
                                                                                    if (JObj["WidgetStartUpParam"] != null)
                                                                                    {
                                                                                        string WidgetStartUpParam = JObj["WidgetStartUpParam"].ToString();
                                                                                        dict_hashCode_startUpParam[element_load.GetHashCode()] = WidgetStartUpParam;
                                                                                    }
                                                                                }
                                                                            }
                                                                            catch (Exception e)
                                                                            {
                                                                                CommonLogs.Error(this, e);
                                                                            }

                                                                            //2022年10月26日 不在 mainthread也改用BeginInvooke，因為 RD要求 必須有 this.viewModel.IsLoaded == true 才能 SetSettingString
                                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                                                                            {
                                                                                // Same handling as for the view, applied to its
                                                                                // DataContext; the log line is marked 2 instead of
                                                                                // 1.
                                                                                CommonLogs.Debug(this, menuContext.RegionType.ToString() + " SetSettingString......" + "2 " + SettingString);
                                                                                try
                                                                                {
                                                                                    masterViewModel_DataContext.SetSettingString(SettingString);
                                                                                }
                                                                                catch (Exception e)
                                                                                {
                                                                                    CommonLogs.Error(this, e);
                                                                                }

                                                                                try
                                                                                {
                                                                                    if (!string.IsNullOrEmpty(widget_title))
                                                                                    {
                                                                                        mdiChild.Title = widget_title;
                                                                                        dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = widget_title;
                                                                                    }
                                                                                }
                                                                                catch (Exception e)
                                                                                {
                                                                                    CommonLogs.Error(this, e);
                                                                                }


                                                                            }));
                                                                        }

                                                                    }
                                                                    // The first tab's content is added even when its
                                                                    // view resolved to null.
                                                                    mdiChild.AddContent(element_load, menuContext);
                                                                }
                                                                else if (element_load != null) //最小化時使用
                                                                {
                                                                    // For a wrapped tab, the setting string is
                                                                    // remembered for the view, and everything derived
                                                                    // from it is stored on the wrapper instead of on a
                                                                    // live view.
                                                                    if (!string.IsNullOrEmpty(SettingString))
                                                                    {
                                                                        dict_widget_settingString[element_load] = SettingString;
                                                                    }

                                                                    tempWidget = new TempWidget(element_load, menuContext);

                                                                    // The interface reference is never null here,
                                                                    // because the wrapper was just created. Unlike the
                                                                    // posted calls for live views, SetSettingString runs
                                                                    // immediately in this callback.
                                                                    ITempWidget tempWidgetViewModel = tempWidget;
                                                                    if (tempWidgetViewModel != null)
                                                                    {
                                                                        CommonLogs.Debug(this, menuContext.RegionType.ToString() + " SetSettingString " + SettingString);
                                                                        try
                                                                        {
                                                                            tempWidgetViewModel.SetSettingString(SettingString);
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            CommonLogs.Error(this, e);
                                                                        }

                                                                        try
                                                                        {
                                                                            // When the setting string carries symbol
                                                                            // identifiers, they become the wrapper's WidgetArgs.
                                                                            // A single set of _SymbolType, _ExchangeInfoCode and
                                                                            // _ClassTypeInfoCode becomes one ClassTypeInfo, or a
                                                                            // tuple of it with _Type when _Type is present.
                                                                            // Otherwise, the three comma-separated list keys
                                                                            // become a list of ClassTypeInfo.
                                                                            JObject JObj = JsonConvert.DeserializeObject(SettingString) as JObject;
                                                                            if (JObj != null)
                                                                            {
                                                                                //因為最小化不呼叫SetContent，啟動時不啟動系統元件所以先記錄下來
                                                                                //輸出入時要判斷WidgetArgs
                                                                                if (JObj["_SymbolType"] != null && JObj["_ExchangeInfoCode"] != null && JObj["_ClassTypeInfoCode"] != null)
                                                                                {
                                                                                    string widgetType = "";
                                                                                    if (JObj["_Type"] != null)
                                                                                    {
                                                                                        widgetType = JObj["_Type"].ToString();
                                                                                    }
                                                                                    string symbolType = JObj["_SymbolType"].ToString();
                                                                                    string exchangeInfoCode = JObj["_ExchangeInfoCode"].ToString();
                                                                                    string classTypeInfoCode = JObj["_ClassTypeInfoCode"].ToString();

                                                                                    CommonLogs.Debug(this, "set tempWidget.WidgetArgs start...");
                                                                                    //不是代表可以直接new 而是要透過 _symbolInfoService
                                                                                    if (_symbolInfoService != null)
                                                                                    {
                                                                                        ClassTypeInfo classTypeInfo = _symbolInfoService.GetClassTypeInfo(exchangeInfoCode, classTypeInfoCode, symbolType);
                                                                                        if (classTypeInfo != null)
                                                                                        {
                                                                                            if (string.IsNullOrEmpty(widgetType))
                                                                                            {
                                                                                                tempWidget.WidgetArgs = classTypeInfo;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                Tuple<ClassTypeInfo, string> classType_type = new Tuple<ClassTypeInfo, string>(classTypeInfo, widgetType);
                                                                                                tempWidget.WidgetArgs = classType_type;
                                                                                            }
                                                                                            CommonLogs.Debug(this, "set tempWidget.WidgetArgs OK!!");
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            CommonLogs.Debug(this, "set tempWidget.WidgetArgs FAIL!!");
                                                                                            CommonLogs.Debug(this, "classTypeInfo is null");
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        CommonLogs.Debug(this, "set tempWidget.WidgetArgs FAIL!!");
                                                                                        CommonLogs.Debug(this, "_symbolInfoService is null");
                                                                                    }
                                                                                }
                                                                                else if (JObj["_SymbolTypeList"] != null && JObj["_ExchangeInfoCodeList"] != null && JObj["_ClassTypeInfoCodeList"] != null)
                                                                                {
                                                                                    // The three lists are matched by index, driven by
                                                                                    // the number of symbol types. Codes that resolve to
                                                                                    // no ClassTypeInfo are dropped, and WidgetArgs is
                                                                                    // set only when at least one resolves: "S1,S2" where
                                                                                    // only the second resolves gives a one-item list. If
                                                                                    // a code list is shorter, the indexing throws and
                                                                                    // the catch below skips the rest of this parsing.
                                                                                    List<string> symbolType_list = JObj["_SymbolTypeList"].ToString().Split(',').ToList();
                                                                                    List<string> exchangeInfoCode_list = JObj["_ExchangeInfoCodeList"].ToString().Split(',').ToList();
                                                                                    List<string> classTypeInfoCode_list = JObj["_ClassTypeInfoCodeList"].ToString().Split(',').ToList();
                                                                                    List<ClassTypeInfo> exchange_list = new List<ClassTypeInfo>();
                                                                                    for (int i = 0; i < symbolType_list.Count; i++)
                                                                                    {
                                                                                        string symbolType = symbolType_list[i];
                                                                                        string exchangeInfoCode = exchangeInfoCode_list[i];
                                                                                        string classTypeInfoCode = classTypeInfoCode_list[i];

                                                                                        ClassTypeInfo classTypeInfo = _symbolInfoService.GetClassTypeInfo(exchangeInfoCode, classTypeInfoCode, symbolType);
                                                                                        if (classTypeInfo != null)
                                                                                        {
                                                                                            exchange_list.Add(classTypeInfo);
                                                                                        }
                                                                                    }
                                                                                    if (exchange_list.Count > 0)
                                                                                    {
                                                                                        tempWidget.WidgetArgs = exchange_list;
                                                                                    }
                                                                                }
                                                                                // WidgetStartUpParam is recorded under the view's
                                                                                // hash code in this branch too, as for a live first
                                                                                // tab.
                                                                                if (JObj["WidgetStartUpParam"] != null)
                                                                                {
                                                                                    string WidgetStartUpParam = JObj["WidgetStartUpParam"].ToString();
                                                                                    dict_hashCode_startUpParam[element_load.GetHashCode()] = WidgetStartUpParam;
                                                                                }
                                                                            }
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            CommonLogs.Error(this, e);
                                                                        }
                                                                    }

                                                                    // The wrapper's Tag follows the same order as the
                                                                    // live view. It starts from the view's Tag, then
                                                                    // takes a non-empty Tag from the settings, and
                                                                    // finally a non-empty custom header.
                                                                    tempWidget.Tag = element_load.Tag;
                                                                    if (!string.IsNullOrEmpty(SettingString))
                                                                    {
                                                                        try
                                                                        {
                                                                            JObject JObj = JsonConvert.DeserializeObject(SettingString) as JObject;

                                                                            if (JObj["Tag"] != null && !string.IsNullOrEmpty(JObj["Tag"].ToString()))
                                                                            {
                                                                                tempWidget.Tag = JObj["Tag"].ToString();
                                                                            }
                                                                            if (!string.IsNullOrEmpty(customHeader))
                                                                            {
                                                                                tempWidget.Tag = customHeader;
                                                                            }
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            CommonLogs.Error(this, e);
                                                                        }
                                                                    }

                                                                    // The wrapper, not the resolved view, is added as
                                                                    // the tab's content.
                                                                    mdiChild.AddContent(tempWidget, menuContext);
                                                                }

                                                                // Profile data is sent for every tab that reaches
                                                                // this line, keyed by the view's hash code. With a
                                                                // null view this line throws, and the catch skips
                                                                // the remaining steps for that tab.
                                                                SendProfileData(1, menuContext.ControlName, element_load.GetHashCode(), "");

                                                                if (!layoutSetting.IsDetach && menuContext != null) // 第一個一定要和 title 對應, 因為一開始 Detach 的時候就存進去了. 但是用來存儲分頁名稱的情況下 只存 Detach=false, 因為第一個總是和 title 對應
                                                                {
                                                                    //開啟該工具性的 UI視窗一個有3個WIDGET, 那麼 "是否啟動" dict_isCreate (MagiWeightMenuVM_MainMenu 的 cached object) 和 stackPanel_opendWidget 都會多 3 個
                                                                    //原因是 stackPanel_opendWidget 沒有考慮是否重複的情況

                                                                    string RegionType = menuContext.RegionType.ToString();

                                                                    // The view is added to its region list at most once.
                                                                    // The opened-widget entry refers to the wrapper
                                                                    // whenever one was made. Detached children are left
                                                                    // out of both.
                                                                    if (element_load != null)
                                                                    {
                                                                        if (!dict_RegionTypeView[RegionType + startUpParam].Contains(element_load))
                                                                        {
                                                                            dict_RegionTypeView[RegionType + startUpParam].Add(element_load);
                                                                        }
                                                                    }

                                                                    if (tempWidget == null)
                                                                    {
                                                                        UpdateOpenedWidgetItem(mdiChild.Title, RegionType, element_load, widget_title);
                                                                    }
                                                                    else
                                                                    {
                                                                        UpdateOpenedWidgetItem(mdiChild.Title, RegionType, tempWidget, widget_title);
                                                                    }
                                                                }

                                                                // Group members leave the main container for their
                                                                // group container. The child is parked in
                                                                // dict_wait_to_add_to_group_container and removed
                                                                // from PART_MdiContainer. Any child there with the
                                                                // same GroupID that owns an inner MdiContainer then
                                                                // takes it at once, keeping its Left and Top, and
                                                                // the parked entry is removed. If the container
                                                                // entry is built later, the block after the tab loop
                                                                // drains the parked list instead. This block runs
                                                                // once per tab of a member.
                                                                if (layoutSetting.GroupID >= 0 && layoutSetting.MenuContextList != null)
                                                                {
                                                                    if (!dict_wait_to_add_to_group_container.ContainsKey(layoutSetting.GroupID))
                                                                    {
                                                                        dict_wait_to_add_to_group_container[layoutSetting.GroupID] = new List<MdiChild>();
                                                                    }

                                                                    dict_wait_to_add_to_group_container[layoutSetting.GroupID].Add(mdiChild);

                                                                    PART_MdiContainer.Children.Remove(mdiChild); //must add because RD need to close first widget and subscirbe and open again

                                                                    foreach (MdiChild _mdiChild in PART_MdiContainer.Children)
                                                                    {
                                                                        if (_mdiChild.GroupID == layoutSetting.GroupID)
                                                                        {
                                                                            MdiContainer groupContainer = _mdiChild.AddGroupingContainerFrameworkElement as MdiContainer;

                                                                            if (groupContainer != null)
                                                                            {
                                                                                //宣告為 Group 後 必須進行設定
                                                                                mdiChild.IsGroup = true;

                                                                                double x = mdiChild.Left;
                                                                                double y = mdiChild.Top;

                                                                                // Left and Top are read before the move and written
                                                                                // back as Position, so the member keeps the same
                                                                                // coordinates inside its new parent.
                                                                                groupContainer.Children.Add(mdiChild);
                                                                                mdiChild.Position = new Point(x, y);

                                                                                dict_wait_to_add_to_group_container[layoutSetting.GroupID].Remove(mdiChild);
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // "最小化"的視窗仍要保留其Tab的相關狀態(如 分頁背景顏色、是否單行)。
                                                                if (!string.IsNullOrEmpty(customHeader))
                                                                {
                                                                    // Header and colour status are kept per view, for
                                                                    // wrapped and live tabs alike. isTabSingleLine holds
                                                                    // one value per child, so the setting of the last
                                                                    // tab that gets this far wins.
                                                                    mdiChild.dict_customHeader[element_load] = customHeader;
                                                                }
                                                                if (tabItemColorStatus != null)
                                                                {
                                                                    mdiChild.dict_tabItemColorStatus[element_load] = tabItemColorStatus;
                                                                }
                                                                mdiChild.isTabSingleLine = bIsTabSingleLine;
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                CommonLogs.Error(this, e);
                                                            }
                                                        }
                                                        // A group container entry collects the members built
                                                        // before it. Each parked child keeps its Left and
                                                        // Top and is added to this entry's inner
                                                        // MdiContainer, and IsGroup is set on the container
                                                        // child. The parked lists are not cleared here.
                                                        if (layoutSetting.GroupID >= 0 && layoutSetting.MenuContextList == null)
                                                        {
                                                            MdiContainer groupContainer = mdiChild.AddGroupingContainerFrameworkElement as MdiContainer;

                                                            if (groupContainer != null && dict_wait_to_add_to_group_container.ContainsKey(layoutSetting.GroupID))
                                                            {
                                                                foreach (MdiChild _mdiChild in dict_wait_to_add_to_group_container[layoutSetting.GroupID])
                                                                {
                                                                    //宣告為 Group 後 必須進行設定
                                                                    mdiChild.IsGroup = true;

                                                                    double x = _mdiChild.Left;
                                                                    double y = _mdiChild.Top;

                                                                    groupContainer.Children.Add(_mdiChild);
                                                                    _mdiChild.Position = new Point(x, y);
                                                                }
                                                            }
                                                        }

                                                        // A detached child gets its own window, with size
                                                        // and position taken from the saved entry times the
                                                        // screen scale: Width 800 at scale 1.5 gives 1200.
                                                        // The restore bounds, group id and state are applied
                                                        // in a ContextIdle callback once the window exists,
                                                        // and the window is then shown. An error there is
                                                        // swallowed, and if it happens before Show the
                                                        // window stays hidden.
                                                        if (layoutSetting.IsDetach == true)
                                                        {
                                                            CommonLogs.Debug(this, "[LoadLayouot] call AddDetachWindow");
                                                            Window win = mdiChild.AddDetachWindow(false,
                                                                                                  layoutSetting.IsDetachTopmost,
                                                                                                  layoutSetting.Width * scale,
                                                                                                  layoutSetting.Height * scale,
                                                                                                  layoutSetting.X * scale, layoutSetting.Y * scale,
                                                                                                  null,
                                                                                                  false,
                                                                                                  multiScreenVertical,
                                                                                                  false);
                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                                                            {
                                                                try
                                                                {
                                                                    (win as DetachWindow).WindowNormalHeight = layoutSetting.WindowNormalHeight * scale;
                                                                    (win as DetachWindow).WindowNormalWidth = layoutSetting.WindowNormalWidth * scale;
                                                                    (win as DetachWindow).WindowNormalLeft = layoutSetting.WindowNormalX * scale;
                                                                    (win as DetachWindow).WindowNormalTop = layoutSetting.WindowNormalY * scale;

                                                                    // 讀 Layout ini，設定 GroupMdiChild properties                                                                 
                                                                    if (layoutSetting.IsGroupMdiChild && !string.IsNullOrEmpty(layoutSetting.DetachWindowGroupId))
                                                                    {
                                                                        (win as DetachWindow).DetachWindowGroupId = layoutSetting.DetachWindowGroupId;
                                                                        (win as DetachWindow).GroupColorIndex = layoutSetting.GroupColorIndex;
                                                                    }

                                                                    // A minimized state is set through the Window
                                                                    // reference; every other state is set through the
                                                                    // DetachWindow reference.
                                                                    if (layoutSetting.WindowState == WindowState.Minimized)
                                                                    {
                                                                        win.WindowState = layoutSetting.WindowState;
                                                                    }
                                                                    else
                                                                    {
                                                                        (win as DetachWindow).WindowState = layoutSetting.WindowState;
                                                                    }
                                                                    win.Show();
                                                                    (win as DetachWindow).UpdateAllGroupButton();
                                                                }
                                                                catch
                                                                {

                                                                }
                                                                return;
                                                            }));
                                                        }

                                                        // The selected tab is restored at ContextIdle, after
                                                        // the tabs are in place, and only when the tab
                                                        // control has more items than the index. Index 0 is
                                                        // left to the tab control's default.
                                                        if (layoutSetting.SelectedIndex > 0)
                                                        {
                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                                                            {
                                                                try
                                                                {
                                                                    if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.Items.Count > layoutSetting.SelectedIndex)
                                                                    {
                                                                        mdiChild.PART_TabControl.SelectedIndex = layoutSetting.SelectedIndex;
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    CommonLogs.Error(this, e);
                                                                }
                                                            }));
                                                        }

                                                        // The completion check repeats at the end of every
                                                        // entry's callback. It fires on the entry whose tab
                                                        // empties the pending list, and again on any later
                                                        // entry while the flag stays true.
                                                        if (isLayoutLoadedOK == true)  //實際上也許只有少數的才會失敗?
                                                        {
                                                            SendLoadOKToTCore();
                                                            for (int count = 0; count < Prepare_FlashOrderBox_Count; count++)  //建立多個 FlashOrderBox Popup "暫存區"
                                                            {
                                                                OpenTempFlashOrderBox(false, DispatcherPriority.ApplicationIdle);
                                                                OpenTempFlashOrderBox(true, DispatcherPriority.ApplicationIdle);
                                                            }
                                                            OpenTempTVChartCef();
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        CommonLogs.Error(this, e);
                                                    }
                                                    return;
                                                }));

                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Any exception on the background thread ends both passes
                                        // and is only logged; examples are a null
                                        // LayoutSettingCollection or an empty tab list read at
                                        // index 0. Entries already posted to the dispatcher still
                                        // run.
                                        CommonLogs.Error(this, e);
                                    }
                                    return;
                                })).Start();

                                // These assignments run on the calling thread as soon as the
                                // thread starts, before any saved child is built. They set
                                // controls directly, so a call from a non-UI thread throws here,
                                // and the catch below only logs it.
                                PART_MdiContainer.IsAutoResize = settings.IsAutoResize;
                                IsAutoResize = PART_MdiContainer.IsAutoResize;
                                btn_autoResize.IsChecked = PART_MdiContainer.IsAutoResize;
                                windowName = settings.WindowName;
                                CommonLogs.Debug(this, "LoadLayout windowName=" + windowName);
                                // isFail is always false at this point, because every failure
                                // above returned early. A page that passes the checks is therefore
                                // recorded as a recent entry of kind 1 under pageName.
                                if (isFail == false)
                                {
                                    SaveRecent(1, pageName);
                                }
                            }
                            catch (Exception e)
                            {
                                CommonLogs.Error(this, e);
                            }
                            
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors in the page branch after the settings are read go to the inner handler
                // and leave the result false. This handler covers everything else, including the
                // Layout branch and the path and settings checks.
                isFail = true;
                CommonLogs.Error(this, e);
            }
            // Only page loads reach this line; a Layout load always returns from inside its case.
            // A page load that reaches it returns false once its staged work has been queued, or
            // true if the outer catch ran.
            return isFail;
        }
    }
}
