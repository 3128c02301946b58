/*
 * Opens widgets for this control, either as MDI children inside PART_MdiContainer or as detached
 * windows, closes them, and saves pages. AddMdiChildToMdiContainer queues its work on the UI
 * dispatcher. That work either reuses an existing MdiChild or builds a new one through
 * SetMdiChildProperty, then resolves the widget view from the Prism container and adds it as a
 * tab. It can also move the child into a detached window. Several dictionaries are shared across
 * these methods: dict_RegionTypeView (keyed by region type plus start-up parameter) holds the
 * views shown in the main container, and dict_from_mdiChild records which child opened which.
 * MdiChild_Closing uses both to close dependent children and drop tracked views, and SaveAllPage
 * saves the main page and then each child-process page.
 */
using System;
using System.Windows.Controls;
using Prism.Regions;
using System.Windows;
using Puzzle.Predefine.Domains.Menu;
using Prism.Commands;
using WPF.MDI;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Linq;
using System.Collections.Generic;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;
using System.Diagnostics;
using Newtonsoft.Json;
using Puzzle.Predefine.Interfaces;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Only the argument check, the log line and the creation of the dict_RegionTypeView entry
        /// run synchronously; everything else runs later on the dispatcher, so the caller returns
        /// before any child exists. menuContext is dereferenced before the dispatch, so a null
        /// menuContext throws to the caller instead of being logged. RegionType is the string form
        /// used for matching and dictionary keys. menuContext.RegionType is the Type that is
        /// resolved.
        /// </summary>
        private void AddMdiChildToMdiContainer(MenuContext menuContext, string RegionType, OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs, WindowState windowState = WindowState.Normal, MdiChild FromMdiChild = null, bool openFromMenu = false, bool isPrepare = false, bool isDetach = false)
        {
            // An empty default keeps the dictionary key equal to the bare region type when no open
            // arguments are given.
            string StartUpParam = "";
            if (openWidgetEventPlatformArgs != null)
            {
                StartUpParam = openWidgetEventPlatformArgs.StartUpParam;
            }
            CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] " + menuContext.ControlName + " StartUpParam=" + StartUpParam + " openFromMenu=" + openFromMenu.ToString()+ " isPrepare="+ isPrepare.ToString()+ " isDetach="+ isDetach.ToString());
            // The key joins the two strings with no separator. For example, region type
            // "A.QuoteView" with StartUpParam "2" gives "A.QuoteView2". The list is created up
            // front because later code and MdiChild_Closing index this dictionary directly and
            // would throw on a missing key.
            if (!dict_RegionTypeView.ContainsKey(RegionType + StartUpParam))
            {
                dict_RegionTypeView[RegionType + StartUpParam] = new List<FrameworkElement>();
            }

            // Declared outside the delegate and assigned inside it. It ends up holding either a
            // reused child or a newly created one.
            MdiChild searchMdiChild = null;
            // ContextIdle priority queues this behind pending layout and render work. Any
            // exception inside the delegate is caught by the outer handler and only logged, so the
            // caller never sees it.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
            {
                try
                {
                    // Tool-window region types are kept to a single instance. If one already sits
                    // in the main container it is focused and nothing new is opened. If one sits
                    // in a detached window, the method returns without focusing it.
                    if (ToolWindowRegionTypes.Contains(RegionType))
                    {
                        try
                        {
                            //檢查是否已經叫出來, 若是就直接active此Widget
                            if (PART_MdiContainer != null)
                            {
                                foreach (MdiChild mc in PART_MdiContainer.Children)
                                {
                                    // The Tag of every MdiChild built here is a List<MenuContext>,
                                    // and its first entry identifies the widget type that the
                                    // child hosts.
                                    List<MenuContext> tag = mc.Tag as List<MenuContext>;
                                    if (tag != null)
                                    {
                                        if (tag[0].RegionType.ToString() == RegionType)
                                        {
                                            mc.Focus();
                                            return;
                                        }
                                    }
                                }
                            }

                            // Only the first child of each detached window's container is
                            // compared. A detached window is therefore identified by the widget it
                            // was created for.
                            foreach (DetachWindow detachWindow in PART_MdiContainer.list_detach_window)
                            {
                                if (detachWindow.container != null && detachWindow.container.Children.Count > 0)
                                {
                                    MdiChild mc = detachWindow.container.Children[0];
                                    if (mc != null)
                                    {
                                        List<MenuContext> tag = mc.Tag as List<MenuContext>;
                                        if (tag != null)
                                        {
                                            if (tag[0].RegionType.ToString() == RegionType)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            CommonLogs.Error(this, exc);
                        }
                    }

                    // These three values together decide detachment. bNewWindowInModelessWindow
                    // selects a detached window, searchWindow is the window passed to
                    // AddDetachWindow and used as owner for tool windows, and topmost is passed on
                    // as the detached window's Topmost flag.
                    bool bNewWindowInModelessWindow = false;
                    Window searchWindow = null;
                    bool topmost = false;

                    // Matching uses substring Contains on the region type's full name. The break
                    // below means only the first matching entry is applied.
                    foreach (string strOpenInDetachWindowRegionType in OpenInDetachWindowRegionTypes)
                    {
                        if (menuContext.RegionType.ToString().Contains(strOpenInDetachWindowRegionType))
                        {
                            ///讀取設定是否要在Modeless視窗開啟訂單簿報價

                            string modefessBoxOrderBoxSetting;
                            // The user setting in UserSetting.ini (section AppManager, key
                            // OrderBoxOpenInWindow) takes precedence. Only when it is empty does
                            // the permanent application data apply, which defaults to "1".
                            string UserSettingPath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                            modefessBoxOrderBoxSetting = Util.ReadString("AppManager",
                                    "OrderBoxOpenInWindow",
                                    null,
                                    UserSettingPath, "utf-8", 1024);
                            if (string.IsNullOrEmpty(modefessBoxOrderBoxSetting))
                            {
                                modefessBoxOrderBoxSetting = I4Framework.Func.GetAppGlobalPermanentData("OrderBoxOpenInWindow", "1", true);
                            }

                            // Only the exact value "1" enables a modeless window. Any other text,
                            // such as "0" or "true", leaves the widget in the main container.
                            if (modefessBoxOrderBoxSetting == "1")
                            {
                                bNewWindowInModelessWindow = true;
                            }

                            // A modeless window, or MiniMode 1, makes the new window topmost.
                            if (bNewWindowInModelessWindow)
                            {
                                topmost = true;
                            }
                            else if (MiniMode == 1)
                            {
                                topmost = true;
                            }

                            // Outside browserMode "0", the IVRankList type is always opened
                            // detached, whatever the user setting says.
                            if (browserMode != "0")//一般模式
                            {
                                if (strOpenInDetachWindowRegionType == "IVRankList")//歷史波動度列表
                                {
                                    bNewWindowInModelessWindow = true;
                                }
                            }

                            break;
                        }
                    }

                    // When another widget asked for this one, the sender's host window can force
                    // detachment. The new widget opens detached next to that window if the window
                    // is a detached window of its own container or of the main container, or if
                    // the app runs in single-widget mode. It also inherits that window's Topmost
                    // unless topmost is already true.
                    if (openWidgetEventPlatformArgs != null)
                    {
                        FrameworkElement senderWidget = openWidgetEventPlatformArgs.Sender as FrameworkElement;
                        if (senderWidget != null)
                        {
                            Window window = Window.GetWindow(senderWidget);
                            if (window != null)
                            {
                                MdiContainer senderWidgetContainer = null;
                                DetachWindow detachWindow = window as DetachWindow;
                                if (detachWindow != null)
                                {
                                    senderWidgetContainer = detachWindow.container;
                                }
                                // window is a DetachWindow here, because senderWidgetContainer is
                                // only set from the cast above.
                                if (senderWidgetContainer != null && senderWidgetContainer.list_detach_window.Contains(window))
                                {
                                    searchWindow = window;
                                    bNewWindowInModelessWindow = true;
                                    if (!topmost)
                                    {
                                        topmost = window.Topmost;
                                    }
                                }
                                else if (PART_MdiContainer.list_detach_window.Contains(window))
                                {
                                    searchWindow = window;
                                    bNewWindowInModelessWindow = true;
                                    if (!topmost)
                                    {
                                        topmost = window.Topmost;
                                    }
                                }
                                else
                                {
                                    if (bSingleWidgetApp)
                                    {
                                        searchWindow = window;
                                        bNewWindowInModelessWindow = true;
                                        if (!topmost)
                                        {
                                            topmost = window.Topmost;
                                        }
                                    }
                                }
                            }
                        }

                        // A SourceGuid seen before maps to the view opened for it. If that view is
                        // still a tab in some main-container child, the tab is selected and
                        // focused and no new view is created. Detached windows are not searched.
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.SourceGuid))
                        {
                            if (dict_sourceGuid_RegionTypeView.ContainsKey(openWidgetEventPlatformArgs.SourceGuid))
                            {
                                FrameworkElement fe = dict_sourceGuid_RegionTypeView[openWidgetEventPlatformArgs.SourceGuid];
                                foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                                {
                                    if (mdiChild.ItemsSource.Contains(fe))
                                    {
                                        mdiChild.PART_TabControl.SelectedItem = fe;
                                        mdiChild.Focus();
                                        return;
                                    }
                                }
                            }
                        }
                        // When AddNewWindow is false, the first main-container child whose first
                        // region type matches is reused. The new view is then added to it as
                        // another tab by AddContent further down.
                        if (!openWidgetEventPlatformArgs.AddNewWindow)//AddNewWindow為false, 代表不要新增, 用現有的來顯示
                        {
                            foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                            {
                                List<MenuContext> tag = mdiChild.Tag as List<MenuContext>;
                                if (tag != null)
                                {
                                    if (tag.Count > 0 && tag[0].RegionType.ToString() == RegionType)
                                    {
                                        searchMdiChild = mdiChild;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // A new child gets Closing and Loaded handlers. MdiChild_Closing later relies
                    // on the Tag list and tracked views set up here.
                    if (searchMdiChild == null)
                    {
                        searchMdiChild = new MdiChild();
                        searchMdiChild.IsChildWindow = isChildWindow;
                        searchMdiChild.Closing += MdiChild_Closing;
                        searchMdiChild.Loaded += MdiChild_Loaded;

                        List<MenuContext> list_menuContext = new List<MenuContext>();
                        list_menuContext.Add(menuContext);
                        // The mask is requested only when the widget opens without context: no
                        // arguments at all, or empty Param, Symbol and Month together with a null
                        // ClassTypeInfo. For example, arguments carrying Symbol "X" give false,
                        // and IsMask is not switched on.
                        bool useMaskContent = openWidgetEventPlatformArgs == null
                            || (string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param) 
                            && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol) 
                            && openWidgetEventPlatformArgs.ClassTypeInfo == null
                            && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Month));
                        SetMdiChildProperty(searchMdiChild, list_menuContext, StartUpParam, true, useMaskContent);
                        Common.GetScreenScale1();
                        // The menu context minimums are applied first, but the two assignments
                        // that follow overwrite both values. The child therefore ends with a 100
                        // by 100 minimum.
                        if (menuContext.MinWidth > 0)
                        {
                            searchMdiChild.MinWidth = menuContext.MinWidth;
                        }
                        if (menuContext.MinHeight > 0)
                        {
                            searchMdiChild.MinHeight = menuContext.MinHeight;
                        }
                        searchMdiChild.MinWidth = 100;
                        searchMdiChild.MinHeight = 100;
                        if (openWidgetEventPlatformArgs != null)
                        {
                            // This can only raise Topmost to true. A false value keeps the
                            // menuContext.Topmost set by SetMdiChildProperty.
                            if (openWidgetEventPlatformArgs.IsTopmost)
                            {
                                searchMdiChild.Topmost = openWidgetEventPlatformArgs.IsTopmost;
                            }
                        }
                    }
                    else
                    {
                        // For a reused child, the mask flag is recomputed from the new arguments,
                        // since the child may previously have been opened with different context.
                        bool useMaskContent = openWidgetEventPlatformArgs == null
                            || (string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param)
                            && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol)
                            && openWidgetEventPlatformArgs.ClassTypeInfo == null
                            && string.IsNullOrEmpty(openWidgetEventPlatformArgs.Month));
                        searchMdiChild.IsMask = useMaskContent;
                        // A reused child that is minimized gets its minimize button handler called
                        // with null arguments before the new tab is added.
                        if (searchMdiChild.WindowState == WindowState.Minimized)
                        {
                            searchMdiChild.minimizeButton_Click(null, null);
                        }
                    }

                    // For a tool window opened from another child, the link is recorded so that
                    // MdiChild_Closing can close this child when its origin closes. The parent's
                    // region types are copied with ToList, so later changes to the origin's list
                    // do not reach this child.
                    if (ToolWindowRegionTypes.Contains(RegionType))
                    {
                        if (FromMdiChild != null)
                        {
                            if (searchMdiChild != null)
                            {
                                dict_from_mdiChild[searchMdiChild] = FromMdiChild;
                                searchMdiChild.ParentRegionTypeList = FromMdiChild.RegionTypeList.ToList();
                            }
                        }
                    }

                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                        {
                            searchMdiChild.WidgetTitle = openWidgetEventPlatformArgs.WidgetTitle;
                        }
                    }

                    DateTime start = DateTime.Now;
                    CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] Resolve start " + menuContext.RegionType?.ToString());
                    // The view is resolved by its Type from the Prism container. Its hash code
                    // then serves as the key that links the view to its StartUpParam.
                    FrameworkElement FE = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                    if (FE != null)
                    {
                        CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] Resolve end " + menuContext.RegionType?.ToString() + " HashCode=" + FE.GetHashCode().ToString() + CalcTimeSpent(start));
                        dict_hashCode_startUpParam[FE.GetHashCode()] = StartUpParam;
                        Common.SetRenderModeSoftwareOnly(FE);
                        SendProfileData(1, menuContext.ControlName, FE.GetHashCode(), "");
                    }
                    else
                    {
                        CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] Resolve end " + menuContext.RegionType?.ToString() + " --> NULL");
                    }
                    // openIndetachWindow keeps the view out of dict_RegionTypeView and the
                    // opened-widget list further down. Only views shown in the main container are
                    // tracked there.
                    bool openIndetachWindow = MiniMode == 1;
                    if (bNewWindowInModelessWindow)
                    {
                        openIndetachWindow = true;
                    }

                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                        {
                            // A caller-supplied title is stored three times: by region type name,
                            // as the child's Title, and under the child's hash code.
                            dict_regionType_title2[menuContext.RegionType.ToString()] = openWidgetEventPlatformArgs.WidgetTitle;
                            searchMdiChild.Title = openWidgetEventPlatformArgs.WidgetTitle;
                            dict_mdichild_widgetTitle[searchMdiChild.GetHashCode()] = openWidgetEventPlatformArgs.WidgetTitle;
                        }

                        // Views that implement these interfaces receive the channel id (args.Guid)
                        // and the full open arguments. Views that implement neither are left as
                        // they are.
                        IChannelObject IO = FE as IChannelObject;
                        if (IO != null)
                        {
                            IO.SetChannelId(openWidgetEventPlatformArgs.Guid);
                        }
                        IMasterOpenWidget IMOW = FE as IMasterOpenWidget;
                        if (IMOW != null)
                        {
                            IMOW.SetOpenParameter(openWidgetEventPlatformArgs);
                        }
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.SourceGuid))
                        {
                            // Records this view so that a later request with the same SourceGuid
                            // selects it instead of opening another one.
                            dict_sourceGuid_RegionTypeView[openWidgetEventPlatformArgs.SourceGuid] = FE;
                        }
                    }

                    searchMdiChild.AddContent(FE, menuContext);
                    // A prepared child is built ahead of use: fully transparent and ignoring hit
                    // tests. It is only Hidden when it stays in the main container; a child meant
                    // for a detached window keeps Visible so that it can be moved into that
                    // window.
                    if (isPrepare)
                    {
                        searchMdiChild.IsPrepare = true;
                        searchMdiChild.Opacity = 0;
                        if (!isDetach)
                        {
                            searchMdiChild.Visibility = Visibility.Hidden;
                        }
                        searchMdiChild.IsHitTestVisible = false;
                    }

                    // The check prevents a reused child from being added to the container twice.
                    if (!PART_MdiContainer.Children.Contains(searchMdiChild))
                    {
                        PART_MdiContainer.Children.Add(searchMdiChild);
                    }

                    if (menuContext.IsToolWindow)
                    {
                        CommonLogs.Debug(this, "set MdiChild to SimpleStyle");
                        searchMdiChild.SetToolWindowStyle();
                    }
                    else if (ToolWindowRegionTypes.Contains(RegionType))
                    {
                        CommonLogs.Debug(this, "set MdiChild to SimpleStyle");
                        searchMdiChild.SetToolWindowStyle();
                    }
                    else
                    {
                        // The title stored in the view's Tag is only filled when empty. The order
                        // of preference is the caller's WidgetTitle, the title keyed by region
                        // type plus StartUpParam, the title keyed by region type alone, and
                        // finally menuContext.WindowTitle.
                        if (FE.Tag == null)
                        {
                            if (openWidgetEventPlatformArgs != null && !string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                            {
                                FE.Tag = openWidgetEventPlatformArgs.WidgetTitle;
                            }
                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + StartUpParam))
                            {
                                FE.Tag = dict_regionType_title[menuContext.RegionType.ToString() + StartUpParam];
                            }
                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                            {
                                FE.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                            }
                            else
                            {
                                FE.Tag = menuContext.WindowTitle;
                            }
                        }
                        CommonLogs.Debug(this, "Create MenuItem " + menuContext.RegionName);
                        // Views shown in the main container are registered once each under the
                        // region type plus StartUpParam key. A prepared widget without a custom
                        // title is not added to the opened-widget list, but one with a WidgetTitle
                        // is added even while preparing.
                        if (!(MiniMode == 1 || openIndetachWindow))
                        {
                            if (!dict_RegionTypeView[RegionType + StartUpParam].Contains(FE))
                            {
                                dict_RegionTypeView[RegionType + StartUpParam].Add(FE);
                            }
                            if (openWidgetEventPlatformArgs == null || string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                            {
                                if (!isPrepare)
                                {
                                    UpdateOpenedWidgetItem(searchMdiChild.Title, RegionType, FE);
                                }
                            }
                            else
                            {
                                UpdateOpenedWidgetItem(searchMdiChild.Title, RegionType, FE, openWidgetEventPlatformArgs.WidgetTitle);
                            }
                        }
                    }

                    // Selecting the new tab makes it the visible one inside the child. Focus is
                    // skipped for prepared children so they do not take input while hidden.
                    if (searchMdiChild.PART_TabControl != null)
                    {
                        if (searchMdiChild.PART_TabControl.Items.Contains(FE))
                        {
                            searchMdiChild.PART_TabControl.SelectedItem = FE;
                            if (!isPrepare)
                            {
                                searchMdiChild.Focus();
                            }
                        }
                    }

                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (openWidgetEventPlatformArgs.From != null)
                        {
                            MdiChild mc = openWidgetEventPlatformArgs.From as MdiChild;
                            if (mc != null)
                            {
                                // Cascades from the originating child. For example, a source child
                                // at Left 200 and Top 100 places this one at (215, 115).
                                searchMdiChild.Position = new Point(mc.Left + 15, mc.Top + 15);
                            }
                        }
                    }

                    if (searchMdiChild != null)
                    {
                        // Prepared FlashOrderBox children that stay in the main container are
                        // collected in list_flashOrderBox. Prepared detached ones are collected in
                        // list_flashOrderBox_detach once their window exists.
                        if (isPrepare)
                        {
                            if (!isDetach)
                            {
                                if (searchMdiChild.Tag is List<MenuContext>)
                                {
                                    if ((searchMdiChild.Tag as List<MenuContext>)[0].RegionType.Name.Contains("FlashOrderBox"))
                                    {
                                        list_flashOrderBox.Add(searchMdiChild);
                                        CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] list_flashOrderBox.Count=" + list_flashOrderBox.Count.ToString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // For OrderTicket and FlashOrderBox widgets, the symbol-sync flag
                                // is read from UserSetting.ini and falls back to permanent data
                                // with default "0". SyncSymbol is true only for "1". Arguments are
                                // created with Guid.Empty when none were passed. They go to
                                // ItemsSource[0], the child's first tab, which for a reused child
                                // is the earliest tab and not necessarily the view just added.
                                List<MenuContext> tag = searchMdiChild.Tag as List<MenuContext>;
                                //設定訂單簿相關參數
                                if (tag[0].RegionType.ToString().Contains("OrderTicket") || tag[0].RegionType.ToString().Contains("FlashOrderBox"))
                                {
                                    if (openWidgetEventPlatformArgs == null)
                                    {
                                        openWidgetEventPlatformArgs = new OpenWidgetEventPlatformArgs(null, Guid.Empty);
                                    }
                                    string ConfigFile = I4Framework.Prop.AppGlobalRootPath + "\\UserSetting.ini";
                                    string strSyncSymbol = TCoreAPI.Util.ReadString("AppManager", "OrderBoxSyncSymbol", "", ConfigFile, "utf-8", 1024);
                                    if (string.IsNullOrEmpty(strSyncSymbol))
                                    {
                                        strSyncSymbol = I4Framework.Func.GetAppGlobalPermanentData("OrderBoxSyncSymbol", "0", false);
                                    }
                                    if (strSyncSymbol == "1")
                                    {
                                        openWidgetEventPlatformArgs.SyncSymbol = true;
                                    }
                                    else
                                    {
                                        openWidgetEventPlatformArgs.SyncSymbol = false;
                                    }
                                    IMasterOpenWidget imow = searchMdiChild.ItemsSource[0] as IMasterOpenWidget;
                                    if (imow != null)
                                    {
                                        imow.SetOpenParameter(openWidgetEventPlatformArgs);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                CommonLogs.Error(this, exc);
                            }
                        }

                        // A detached window is considered in MiniMode 1, when not preparing and
                        // modeless, in single-widget mode, or when preparing a detached child. The
                        // Container is set first because the detach window is created from the
                        // child.
                        if ((MiniMode == 1 || ((!isPrepare) && bNewWindowInModelessWindow) || bSingleWidgetApp) || (isDetach && isPrepare))
                        {
                            if (searchMdiChild.Container == null)
                            {
                                searchMdiChild.Container = PART_MdiContainer;
                            }

                            bool needCreateDetachWindow = false;

                            // Preparing without detach never creates a window. Such a child
                            // reaches this block only in MiniMode 1 or single-widget mode, and it
                            // stays hidden in the main container.
                            if (isPrepare)
                            {
                                //先準備好下單窗口, 需要是detach的
                                if (isDetach)
                                {
                                    needCreateDetachWindow = true;
                                }
                            }
                            else
                            {
                                needCreateDetachWindow = true;
                            }

                            if (needCreateDetachWindow)
                            {
                                // The window size comes from the menu context, the same source
                                // SetMdiChildProperty uses for the child's size. searchWindow and
                                // openFromMenu are passed through to AddDetachWindow unchanged.
                                Size size = GetMenuContextSize(menuContext);
                                CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] call AddDetachWindow _size=" + size.ToString());
                                Window window = searchMdiChild.AddDetachWindow(false, topmost, size.Width, size.Height, -1, -1, searchWindow, openFromMenu, multiScreenVertical: multiScreenVertical);
                                if (isPrepare)
                                {
                                    //先準備好下單窗口, 需要是detach的
                                    if (isDetach)
                                    {
                                        list_flashOrderBox_detach.Add(searchMdiChild);
                                        CommonLogs.Debug(this, "[AddMdiChildToMdiContainer] list_flashOrderBox_detach.Count=" + list_flashOrderBox_detach.Count.ToString());
                                    }
                                }
                                // A detached tool window is owned by the sender's window, so WPF
                                // keeps it above that window and minimizes and closes it with its
                                // owner.
                                if (ToolWindowRegionTypes.Contains(menuContext.RegionType.ToString()))
                                {
                                    if (searchWindow != null)
                                    {
                                        window.Owner = searchWindow;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    CommonLogs.Error(this, exc);
                }

            }));
        }

        /// <summary>
        /// Any child opened from the closing child through the tool-window link is closed too. The
        /// closing child's views are then removed from dict_RegionTypeView and the opened-widget
        /// list is updated. Exceptions in either stage are only logged.
        /// </summary>
        private void MdiChild_Closing(object sender, RoutedEventArgs e)
        {
            try
            {
                MdiChild mc = sender as MdiChild;

                //從此Widget開啟的, 若此Widget關閉, 則讓開啟的mdichild也關閉
                try
                {
                    if (mc != null)
                    {
                        // The loop runs over a snapshot of the keys, with ContainsKey checked
                        // again on each pass. This keeps it valid if closing a dependent child
                        // changes the dictionary while the loop runs.
                        foreach (MdiChild mdiChild in dict_from_mdiChild.Keys.Cast<MdiChild>().ToList())
                        {
                            if (dict_from_mdiChild.ContainsKey(mdiChild))
                            {
                                if (dict_from_mdiChild[mdiChild] == mc)
                                {
                                    mdiChild.closeButton_Click(null, null);
                                }
                            }
                        }

                        // The closing child's own link to its origin is dropped, so the dictionary
                        // does not keep a reference to a closed child.
                        if (dict_from_mdiChild.ContainsKey(mc))
                        {
                            dict_from_mdiChild.Remove(mc);
                        }
                    }
                }
                catch (Exception exc)
                {
                    CommonLogs.Error(this, exc);
                }

                // Unsubscribing means later Closing events from this child do not repeat the
                // cleanup.
                mc.Closing -= MdiChild_Closing;
                // A child with no tabs, or a detached child, has nothing registered in
                // dict_RegionTypeView, because AddMdiChildToMdiContainer only tracks
                // main-container views.
                if (mc.ItemsSource.Count == 0)
                {
                    return;
                }
                if (mc.IsDetach)
                {
                    return;
                }
                List<MenuContext> list_menuContext = mc.Tag as List<MenuContext>;
                string widgetTitle = mc.Title;
                // The StartUpParam is looked up by title in dict_StartUpParam, not read from the
                // child's StartUpParam property. A title with no entry uses the empty string, so
                // the key becomes the bare region type.
                string StartUpParam = "";
                if (dict_StartUpParam.ContainsKey(widgetTitle))
                {
                    StartUpParam = dict_StartUpParam[widgetTitle];
                }
                foreach (MenuContext menuContext in list_menuContext)
                {
                    string strRegionType = menuContext.RegionType.ToString();
                    foreach (FrameworkElement fe_content in mc.ItemsSource)
                    {
                        bool toExecuteRemove = false;
                        if (dict_RegionTypeView[strRegionType + StartUpParam].Contains(fe_content))
                        {
                            dict_RegionTypeView[strRegionType + StartUpParam].Remove(fe_content);
                            toExecuteRemove = true;
                        }
                        else
                        {
                            // A tab can hold a TempWidget wrapper. In that case the registered
                            // view is its RealContent, so that is what gets removed.
                            TempWidget tw = fe_content as TempWidget;
                            if (tw != null)
                            {
                                if (dict_RegionTypeView[strRegionType + StartUpParam].Contains(tw.RealContent))
                                {
                                    dict_RegionTypeView[strRegionType + StartUpParam].Remove(tw.RealContent);
                                    toExecuteRemove = true;
                                }
                            }
                        }
                        if (toExecuteRemove)
                        {
                            // If a key with the title appended exists, the opened-widget list is
                            // updated with the title. Otherwise the plain-key update is used.
                            // Passing a null view marks the removal.
                            if (dict_RegionTypeView.ContainsKey(strRegionType + StartUpParam + mc.Title))
                            {
                                UpdateOpenedWidgetItem(mc.Title, strRegionType, null, mc.Title);
                            }
                            else if (dict_RegionTypeView.ContainsKey(strRegionType + StartUpParam))
                            {
                                UpdateOpenedWidgetItem(mc.Title, strRegionType, null);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                CommonLogs.Error(this, exc);
            }
        }
        /// <summary>
        /// Only the first menu context drives the setup. A StartUpParam from a menu click overrides
        /// the parameter passed in. The title is taken from dict_regionType_title by region type
        /// plus StartUpParam, then by region type alone, then from the resource named after the
        /// type's short Name, and finally from WindowTitle when the result is empty. For example,
        /// "A.QuoteView" with StartUpParam "2" uses the entry "A.QuoteView2" if it exists.
        /// </summary>
        private void SetMdiChildProperty(MdiChild mdiChild, List<MenuContext> list_menuContext, string startUpParam, bool useTitleContent = true, bool useMaskContent = true)
        {
            try
            {
                CommonLogs.Debug(this, "[SetMdiChildProperty] RegionType=" + list_menuContext[0].RegionType?.ToString() + " startUpParam=" + startUpParam + " useTitleContent=" + useTitleContent.ToString() + " useMaskContent=" + useMaskContent.ToString());

                string title = list_menuContext[0].WindowTitle;
                string str_startUpParam = "";
                if (!string.IsNullOrEmpty(click_menuItem_startUpParam))
                {
                    str_startUpParam = click_menuItem_startUpParam;
                }
                else if (!string.IsNullOrEmpty(startUpParam))
                {
                    str_startUpParam = startUpParam;
                }
                mdiChild.StartUpParam = str_startUpParam;

                if (dict_regionType_title.ContainsKey(list_menuContext[0].RegionType.ToString() + str_startUpParam))
                {
                    title = dict_regionType_title[list_menuContext[0].RegionType.ToString() + str_startUpParam];
                }
                else if (dict_regionType_title.ContainsKey(list_menuContext[0].RegionType.ToString()))
                {
                    title = dict_regionType_title[list_menuContext[0].RegionType.ToString()];
                }
                else
                {
                    title = I4Framework.Func.GetResource(list_menuContext[0].RegionType.Name, "").ToString();
                }
                if (string.IsNullOrEmpty(title))
                {
                    title = list_menuContext[0].WindowTitle;
                }
                mdiChild.Title = title;
                Common.GetScreenScale1();
                mdiChild.Name = list_menuContext[0].WindowTitle;
                // The width and height come from the menu context through GetMenuContextSize, with
                // a fixed 100 by 100 minimum.
                Size size = GetMenuContextSize(list_menuContext[0]);
                mdiChild.MinWidth = 100;
                mdiChild.MinHeight = 100;
                mdiChild.Width = size.Width;
                mdiChild.Height = size.Height;
                CommonLogs.Debug(this, "[SetMdiChildProperty] 4 mdiChild.Width=" + mdiChild.Width.ToString());
                CommonLogs.Debug(this, "[SetMdiChildProperty] 4 mdiChild.Height=" + mdiChild.Height.ToString());
                mdiChild.Topmost = list_menuContext[0].Topmost;

                mdiChild.AutoHideTitle = list_menuContext[0].AutoHideTitle;
                // A reused child's region type list is cleared rather than replaced, so other
                // holders of the list see it emptied.
                if (mdiChild.RegionTypeList == null)
                {
                    mdiChild.RegionTypeList = new List<Type>();
                }
                else
                {
                    mdiChild.RegionTypeList.Clear();
                }

                if (useTitleContent)
                {
                    if (!string.IsNullOrEmpty(list_menuContext[0].MdiChildTitleRegionType))
                    {
                        // A ContentControl tagged with a Prism region name lets any view
                        // registered for that region fill the child's title area.
                        ContentControl titleContentControl = new ContentControl();
                        RegionManager.SetRegionName(titleContentControl, list_menuContext[0].MdiChildTitleRegionType);
                        mdiChild.TitleContent = titleContentControl;
                    }
                }

                if (!string.IsNullOrEmpty(list_menuContext[0].MdiChildMaskRegionType))
                {
                    // PositionTrackerView opened with StartUpParam "1" gets no mask region. For
                    // other types, MaskContent is attached, but IsMask is only switched on when
                    // useMaskContent asks for it.
                    if (!(list_menuContext[0].RegionType.ToString().Contains("PositionTrackerView") && str_startUpParam == "1"))
                    {
                        ContentControl maskContentControl = new ContentControl();
                        RegionManager.SetRegionName(maskContentControl, list_menuContext[0].MdiChildMaskRegionType);
                        mdiChild.MaskContent = maskContentControl;
                        if (useMaskContent)
                        {
                            mdiChild.IsMask = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                CommonLogs.Error(this, exc);
            }
        }
        /// <summary>
        /// Returns true only if the main page and every child-process page save successfully. In
        /// MiniMode 1 the main page is not saved and counts as successful. If the main save fails,
        /// no child page is attempted.
        /// </summary>
        private bool SaveAllPage()
        {
            bool saved = (MiniMode == 1) ? true : SavePage();
            if (saved)
            {
                foreach (string str in dict_child_window_name.Keys.ToList<string>())
                {
                    try
                    {
                        // Windows listed in list_silent_window_pid are skipped entirely.
                        if (this.list_silent_window_pid.Contains(str)) continue;
                        int processId = 0;

                        // Only keys that parse as integer process ids of running processes are
                        // saved. For a process that is not running, GetProcessById throws; the
                        // exception is logged and that key is skipped without changing the result.
                        if (int.TryParse(str, out processId) && Process.GetProcessById(processId) != null)
                        {
                            // SavePage runs before the && check, so every child page is still
                            // saved after an earlier failure, and saved stays false once any save
                            // has failed.
                            saved = SavePage(false, str) && saved;
                        }
                    }
                    catch (Exception exception)
                    {
                        CommonLogs.Error(this, exception);
                    }
                }
            }
            return saved;
        }
    }
}
