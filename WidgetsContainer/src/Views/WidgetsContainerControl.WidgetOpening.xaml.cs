/*
 * Opens widgets that arrive through an open-widget event, and saves window and workspace state.
 * OnOpenWidget resolves the menu context and first tries to reuse an existing single-instance
 * view. Flash order box regions are queued for a worker that runs DequeueOpenFlashOrderBoxJob.
 * That job waits for a prepared MdiChild in the docked or detached pool, then configures and shows
 * it on the UI thread and asks for a replacement. Other regions go straight to
 * AddMdiChildToMdiContainer. Window handlers debounce size and state changes into UserSetting.ini,
 * and the closing handler saves the layout or clears this process's position data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using WPF.MDI;
using System.Windows.Threading;
using WidgetsContainer.ViewModels;
using System.Windows.Input;
using Puzzle.Predefine.Domains;
using WidgetsContainer.Services;
using System.Security.Cryptography;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using System.Xml.Linq;
using CommonControl;
using System.Windows.Documents;
using Newtonsoft.Json;
using System.Threading;
using System.IO;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Forms = System.Windows.Forms;
using Application = System.Windows.Application;
using Path = System.IO.Path;
using MenuItem = System.Windows.Controls.MenuItem;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using Window = System.Windows.Window;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Drains queue_openFlashOrderBox one request at a time and is handed to
        /// Worker_OpenFlashOrderBox as its job. It sleeps in a polling loop and blocks on each
        /// dispatcher operation, so it runs on that worker thread, not the UI thread. For each
        /// request it waits until the chosen pool (detached or docked) holds a prepared child. It
        /// then does all control work inside one dispatcher callback.
        /// </summary>
        public void DequeueOpenFlashOrderBoxJob()
        {
            // Declared outside the loop, so once any request in this drain has used a pooled
            // child, later requests in the same drain also skip the AddMdiChildToMdiContainer
            // fallback at the end.
            bool use_mdiChild_flashOrderBox = false;
            while (true)
            {
                // Each item is (open argument, open-in-detached-window flag, topmost flag,
                // originating MdiChild), in the order OnOpenWidget enqueues them.
                Tuple<object, bool, bool, MdiChild> p;
                // An empty queue ends this drain. OnOpenWidget resumes the worker when it enqueues
                // more.
                if (!queue_openFlashOrderBox.TryDequeue(out p))
                {
                    break;
                }
                {
                    object arg = p.Item1;
                    bool openInDetachWindow = p.Item2;
                    bool openTopmost = p.Item3;
                    MdiChild from = p.Item4;
                    // MiniMode 1 forces the detached-window pool even when the request itself
                    // asked for a docked widget. The same test is repeated inside the dispatcher
                    // callback below, so both places always pick the same pool.
                    if (MiniMode == 1 || openInDetachWindow)
                    {
                       
                        // 機槍式開啟，等待 list_flashOrderBox_detach.Count > 0
                        while (list_flashOrderBox_detach.Count == 0)
                        {
                            // Requests exactly one detached child while none is pending.
                            // bPreparingFlashOrderBox_detach stops a new request on every 100 ms
                            // poll. The loop has no timeout and waits until some code adds a child
                            // to list_flashOrderBox_detach.
                            if (Prepare_FlashOrderBox_Count == 0 && !bPreparingFlashOrderBox_detach)
                            {
                                bPreparingFlashOrderBox_detach = true;
                                OpenTempFlashOrderBox(true, DispatcherPriority.Normal);
                            }
                            Thread.Sleep(100);
                        }
                        // Cleared once a child exists, so the next empty pool can trigger a new
                        // preparation.
                        bPreparingFlashOrderBox_detach = false;
                    }
                    else
                    {
                        // 非機槍式開啟，等待 list_flashOrderBox.Count > 0
                        while (list_flashOrderBox.Count == 0)
                        {
                            // Same single-request guard as the detached branch, for the docked
                            // pool, with its own flag.
                            if (Prepare_FlashOrderBox_Count == 0 && !bPreparingFlashOrderBox)
                            {
                                // OpenTempFlashOrderBox
                                bPreparingFlashOrderBox = true;
                                OpenTempFlashOrderBox(false, DispatcherPriority.Normal);
                            }
                            Thread.Sleep(100);
                        }
                        bPreparingFlashOrderBox = false;
                    }

                    // Everything below touches controls, so it runs on the UI thread. The trailing
                    // Wait() keeps the worker blocked until this request is fully handled, which
                    // keeps queued requests strictly in order.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // Items that are not OpenWidgetEventPlatformArgs are dequeued and dropped
                        // without opening anything.
                        var openArgs = arg as OpenWidgetEventPlatformArgs;
                        if (openArgs != null)
                        {
                            MenuGroupItems menuGroupItems = openArgs.Args;
                            var mcontext = menuManager.GetMenuContext(menuGroupItems);
                            // With no menu context or region type, the pooled child stays in the
                            // pool and nothing opens.
                            if (mcontext != null && mcontext.RegionType != null)
                            {
                                if (MiniMode == 1 || openInDetachWindow)
                                {
                                    // The pool is checked again here on the UI thread. If it is
                                    // empty now, no child is taken, and the fallback at the end
                                    // decides whether anything opens.
                                    if (list_flashOrderBox_detach.Count > 0)
                                    {
                                        // The first prepared child is removed at once, so no later
                                        // request can reuse it.
                                        var mdiChild = list_flashOrderBox_detach[0];
                                        list_flashOrderBox_detach.Remove(mdiChild);

                                        CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] list_flashOrderBox_detach.Count=" + list_flashOrderBox_detach.Count.ToString());

                                        // Only a first item that implements IMasterOpenWidget gets
                                        // its mask closed and receives the open arguments. Any
                                        // other view is still shown, but without parameters.
                                        var ctr = mdiChild.ItemsSource[0] as IMasterOpenWidget;
                                        if (ctr != null)
                                        {
                                            mdiChild.CloseMask(false);

                                            ctr.SetOpenParameter(openArgs);
                                        }

                                        // Clearing IsPrepare turns the pooled child into a real
                                        // widget. Code such as the docked cascade loop below
                                        // treats children with IsPrepare set as not yet open.
                                        mdiChild.IsPrepare = false;
                                        mdiChild.Opacity = 1;
                                        mdiChild.Visibility = Visibility.Visible;
                                        mdiChild.IsHitTestVisible = true;
                                        mdiChild.Focus();


                                        
                                        // ShowTopMdiChild is posted at ContextIdle so it runs
                                        // after the visibility and focus changes above have been
                                        // processed.
                                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                        {
                                            var view = mdiChild.ItemsSource[0];
                                            if (view != null)
                                            {
                                                ShowTopMdiChild(view, null);
                                            }
                                        }));



                                        // The scale from Common.GetScreenScale1 multiplies both
                                        // the cursor position and the working-area bounds in the
                                        // checks below.
                                        double sc = Common.GetScreenScale1();
                                        // Only the detach window that hosts this child is placed.
                                        // The break stops at the first match.
                                        foreach(var win in PART_MdiContainer.list_detach_window)
                                        {
                                            if (win.MdiChild == mdiChild)
                                            {
                                                // MdiChild.lastPosition is static and shared by
                                                // every child. (-1,-1) means no detached window has
                                                // been placed yet, so the first one opens at the
                                                // scaled cursor position.
                                                if (MdiChild.lastPosition.X == -1 && MdiChild.lastPosition.Y == -1)
                                                {
                                                    double cursorY = System.Windows.Forms.Cursor.Position.Y * sc;
                                                    double cursorX = System.Windows.Forms.Cursor.Position.X * sc;

                                                    MdiChild.lastPosition.X = cursorX;
                                                    MdiChild.lastPosition.Y = cursorY;
                                                }
                                                mdiChild.Topmost = true;
                                                mdiChild.SetTopmost();
                                                // The window is placed at the shared last position
                                                // and then clamped. A negative Top becomes 0. Left
                                                // past either scaled horizontal bound is reset to
                                                // workingArea_left, and a bottom edge past the
                                                // scaled bottom resets Top to 0. Example with sc=1,
                                                // workingArea_right=1920, Left=1800, Width=300:
                                                // 1800+300=2100 > 1920, so Left becomes
                                                // workingArea_left.
                                                win.Top = MdiChild.lastPosition.Y;
                                                win.Left = MdiChild.lastPosition.X;
                                                TCoreAPI.Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] FlashOrderBox win.Top=" + win.Top.ToString() + " Cursor.Position.Y=" + System.Windows.Forms.Cursor.Position.Y.ToString());
                                                if (win.Top < 0)
                                                {
                                                    win.Top = 0;
                                                    TCoreAPI.Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 3 win.Top=" + win.Top.ToString());
                                                }
                                                if (win.Left < workingArea_left * sc)
                                                {
                                                    win.Left = workingArea_left;
                                                    TCoreAPI.Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 4 win.Left=" + win.Left.ToString() + " workingArea_left=" + workingArea_left.ToString() + " scale1=" + sc.ToString());
                                                }
                                                if (win.Left + win.Width > workingArea_right * sc)
                                                {
                                                    win.Left = workingArea_left;
                                                    TCoreAPI.Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 5 win.Left=" + win.Left.ToString() + " workingArea_right=" + workingArea_right.ToString() + " win.Width=" + win.Width.ToString() + " scale1=" + sc.ToString());
                                                }
                                                if (win.Top + win.Height > workingArea_bottom * sc)
                                                {
                                                    win.Top = 0;
                                                    TCoreAPI.Logger.Debug(this, "[DequeueOpenFlashOrderBoxJob] 6 win.Top=" + win.Top.ToString() + " workingArea_bottom=" + workingArea_bottom.ToString() + " win.Height=" + win.Height.ToString() + " scale1=" + sc.ToString());
                                                }

                                                // The clamped spot is stored and then offset by
                                                // positionShift, so the next detached window
                                                // cascades diagonally. Example: Left=100, Top=50,
                                                // positionShift=20 gives the next window 120,70.
                                                MdiChild.lastPosition.X = win.Left;
                                                MdiChild.lastPosition.Y = win.Top;

                                                MdiChild.lastPosition.X += MdiChild.positionShift;
                                                MdiChild.lastPosition.Y += MdiChild.positionShift;




                                                // 寬高
                                                var wstr = TCoreAPI.Util.ReadString(mcontext.ControlName, "Width", "", UserSettingINI);
                                                // Width and Height are read from the section named
                                                // by mcontext.ControlName in UserSettingINI. They
                                                // are applied only when both parse as doubles,
                                                // otherwise the window keeps its size. This runs
                                                // after clamping, so the bounds checks above used
                                                // the size the window had before.
                                                var hstr = TCoreAPI.Util.ReadString(mcontext.ControlName, "Height", "", UserSettingINI);
                                                if (double.TryParse(wstr, out var ww) && double.TryParse(hstr, out var hh))
                                                {
                                                    CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] " + mcontext.ControlName + " from UserSetting.ini Width=" + wstr + " Height=" + hstr);
                                                    win.Width = ww;
                                                    win.Height = hh;
                                                }



                                                win.Opacity = 1;



                                                win.Opacity = 1;

                                                // ShowActivated and ShowInTaskbar are set before
                                                // Show so they apply from the moment the window
                                                // appears. Activate then brings it to the
                                                // foreground.
                                                win.ShowActivated = true;
                                                win.ShowInTaskbar = true;
                                                win.Show();
                                                
                                                win.Activate();



                                                break;
                                            }
                                        }




                                        // Marks this request as served by a pooled child, so the
                                        // AddMdiChildToMdiContainer fallback is skipped.
                                        use_mdiChild_flashOrderBox = true;
                                        // Refills the detached pool right away when
                                        // Prepare_FlashOrderBox_Count is above zero. Otherwise the
                                        // next waiting request triggers preparation from the
                                        // polling loop.
                                        if (Prepare_FlashOrderBox_Count > 0)
                                        {
                                            OpenTempFlashOrderBox(true, DispatcherPriority.Normal);
                                        }
                                    }

                                }
                                else
                                {
                                    // Docked path: the pooled MdiChild stays inside
                                    // PART_MdiContainer instead of a separate window.
                                    if (list_flashOrderBox.Count > 0)
                                    {
                                        // The first prepared docked child is taken out of the pool
                                        // at once, so no later request can reuse it.
                                        var mdiChild = list_flashOrderBox[0];
                                        list_flashOrderBox.Remove(mdiChild);

                                        CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] list_flashOrderBox.Count=" + list_flashOrderBox.Count.ToString());

                                        var v = mdiChild.ItemsSource[0];
                                        var ctr = v as IMasterOpenWidget;
                                        if (ctr != null)
                                        {
                                            mdiChild.CloseMask(false);

                                            // The thread only posts SetOpenParameter to the
                                            // dispatcher at ContextIdle and then ends. So the call
                                            // runs after this Normal-priority callback has
                                            // finished, including the sizing and showing below.
                                            Thread threadSetOpenParameter = new Thread(delegate ()
                                            {
                                                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {


                                                    ctr.SetOpenParameter(openArgs);
                                                    
                                                    

                                                }));
                                            });
                                            threadSetOpenParameter.Start();
                                        }

                                        // 寬高
                                        var wstr = TCoreAPI.Util.ReadString(mcontext.ControlName, "Width", "", UserSettingINI);
                                        var hstr = TCoreAPI.Util.ReadString(mcontext.ControlName, "Height", "", UserSettingINI);
                                        // Here the MdiChild itself is sized, not a host window.
                                        // Both values must parse as doubles, or the prepared size
                                        // stays.
                                        if (double.TryParse(wstr, out var ww) && double.TryParse(hstr, out var hh))
                                        {
                                            CommonLogs.Debug(this, "[DequeueOpenFlashOrderBoxJob] " + mcontext.ControlName + " from UserSetting.ini Width=" + wstr + " Height=" + hstr);
                                            mdiChild.Width = ww;
                                            mdiChild.Height = hh;
                                            CommonLogs.Debug(this, "[LoadLayout] 2 mdiChild.Width=" + mdiChild.Width.ToString());
                                            CommonLogs.Debug(this, "[LoadLayout] 2 mdiChild.Height=" + mdiChild.Height.ToString());
                                        }

                                        // Same reveal as the detached branch. Focus is set before
                                        // the deferred ShowTopMdiChild brings the view to the top.
                                        mdiChild.IsPrepare = false;
                                        mdiChild.Opacity = 1;
                                        mdiChild.Visibility = Visibility.Visible;
                                        mdiChild.IsHitTestVisible = true;
                                        mdiChild.Focus();

                                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                        {
                                            var view = mdiChild.ItemsSource[0];
                                            if (view != null)
                                            {
                                                ShowTopMdiChild(view, null);
                                            }
                                        }));



                                        // Finds the first diagonal offset not used by another
                                        // visible, non-prepared, non-minimized child, comparing
                                        // Top or Left exactly against the shift. Example with
                                        // positionShift=20, A at Top 0/Left 0 and B at Top 20/Left
                                        // 40: 0 hits A, 20 hits B.Top, 40 hits B.Left, so the
                                        // child goes to (60,60).
                                        double shift = 0;
                                        bool is_conflict;
                                        do
                                        {
                                            is_conflict = false;
                                            foreach (var s in PART_MdiContainer.Children)
                                            {
                                                // Each hit restarts the scan at the next offset.
                                                // Only exact equality counts, so children moved to
                                                // in-between coordinates never block a shift.
                                                if (!s.IsPrepare && s != mdiChild && s.WindowState != System.Windows.WindowState.Minimized && (s.Top == shift || s.Left == shift))
                                                {
                                                    is_conflict = true;
                                                    shift += MdiChild.positionShift;
                                                    break;
                                                }
                                            }
                                        }
                                        while (is_conflict);
                                        mdiChild.Position = new System.Windows.Point(shift, shift);



                                        // Records the opened widget by its title, region type name
                                        // and view.
                                        UpdateOpenedWidgetItem(mdiChild.Title, mcontext.RegionType.ToString(), mdiChild.ItemsSource[0], "");



                                        // Same bookkeeping as the detached branch: skips the
                                        // fallback and refills the docked pool while
                                        // Prepare_FlashOrderBox_Count is above zero.
                                        use_mdiChild_flashOrderBox = true;
                                        if (Prepare_FlashOrderBox_Count > 0)
                                        {
                                            OpenTempFlashOrderBox(false, DispatcherPriority.Normal);
                                        }
                                    }

                                }

                                // Used only when no pooled child has served a request in this
                                // drain. It then builds a new child directly in the normal window
                                // state, passing the originating MdiChild along.
                                if (!use_mdiChild_flashOrderBox)
                                {
                                    AddMdiChildToMdiContainer(mcontext, mcontext.RegionType.ToString(), openArgs, WindowState.Normal, from);
                                }
                            }

                        }
                    })).Wait();
                }
            }
        }

        /// <summary>
        /// Event handler that OnOpenWidget subscribes through openWidgetEventPlatform, which the
        /// closing handler unsubscribes. It sets the request's SyncSymbol flag and, for
        /// single-instance regions, tries to reuse an existing view. Flash order box regions then
        /// go to the queue and worker, and other regions are added directly.
        /// </summary>
        private void OnOpenWidget(object obj)
        {
            CommonLogs.Debug(this, "[OnOpenWidget] start");

            OpenWidgetEventPlatformArgs openArgs = obj as OpenWidgetEventPlatformArgs;
            if (openArgs != null)
            {
                MenuGroupItems menuGroupItems = openArgs.Args;

                // The AppManager/OrderBoxSyncSymbol value in UserSetting.ini under
                // AppGlobalRootPath takes precedence. Only when it is empty is the permanent data
                // asked, with a default of "0". Only the exact string "1" turns syncing on.
                string p = I4Framework.Prop.AppGlobalRootPath + "\\UserSetting.ini";
                string SyncSymbol = TCoreAPI.Util.ReadString("AppManager", "OrderBoxSyncSymbol", "", p);
                if (string.IsNullOrEmpty(SyncSymbol))
                {
                    SyncSymbol = Func.GetAppGlobalPermanentData("OrderBoxSyncSymbol", "0");
                }
                if (SyncSymbol == "1")
                {
                    openArgs.SyncSymbol = true;
                }
                else
                {
                    openArgs.SyncSymbol = false;
                }

                // Only an MdiChild origin is kept. Any other From is passed on as null.
                MdiChild _from = null;
                if (openArgs.From != null && openArgs.From is MdiChild)
                {
                    _from = openArgs.From as MdiChild;
                }
                var mcontext = menuManager.GetMenuContext(menuGroupItems);
                if (mcontext != null && mcontext.RegionType != null)
                {
                    // A single-instance region is first searched for an open view of the same
                    // region type. If one is found, it gets focus and the new arguments, and the
                    // method returns without opening another.
                    if (mcontext.SingleInstance)
                    {
                        // In MiniMode 1 widgets live in detached windows, so the detached windows
                        // are searched instead of the container children.
                        if (MiniMode == 1)
                        {
                            bool bExisted = false;
                            // bExisted is set inside the dispatcher callback. Wait() guarantees
                            // that write has happened before the check after the callback.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                foreach (var window in PART_MdiContainer.list_detach_window)
                                {
                                    // Windows that are not loaded, or have no hosted child, are
                                    // skipped rather than treated as matches.
                                    if (window == null || !window.IsLoaded)
                                    {
                                        continue;
                                    }

                                    if (window.container == null || window.container.Children == null || window.container.Children.Count == 0)
                                    {
                                        continue;
                                    }

                                    var mdiChild = window.container.Children[0];

                                    if (mdiChild == null)
                                    {
                                        continue;
                                    }

                                    // Only the first MenuContext in the Tag list is compared, by
                                    // the string form of its region type.
                                    var tags = mdiChild.Tag as List<MenuContext>;
                                    if (tags == null)
                                    {
                                        continue;
                                    }

                                    if (tags[0].RegionType.ToString() != mcontext.RegionType.ToString())
                                    {
                                        continue;
                                    }

                                    window.Activate();
                                    bExisted = true;

                                    // A matching window is activated and counts as existing even
                                    // when its view is not IMasterOpenWidget. It then just gets no
                                    // new parameters.
                                    var ctr = mdiChild.ItemsSource[0] as IMasterOpenWidget;
                                    if (ctr == null)
                                    {
                                        break;
                                    }

                                    ctr.SetOpenParameter(openArgs);
                                    break;
                                }

                            })).Wait();

                            if (bExisted == true)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // 只能開啟一個，開啟時，避免重復開啟。
                            bool bExisted = false;
                            // The key combines the region type string with
                            // click_menuItem_startUpParam. The scan below runs only when that key
                            // lists at least one view, but it matches children by region type
                            // alone.
                            if (dict_RegionTypeView.ContainsKey(mcontext.RegionType.ToString() + click_menuItem_startUpParam))
                            {
                                if (dict_RegionTypeView[mcontext.RegionType.ToString() + click_menuItem_startUpParam].Count > 0)
                                {
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {

                                        // A failure during the scan is logged. bExisted keeps
                                        // whatever was set before the exception, which decides
                                        // whether the method returns.
                                        try
                                        {
                                            foreach (var win in PART_MdiContainer.Children)
                                            {
                                                var tags = win.Tag as List<MenuContext>;
                                                if (tags == null)
                                                {
                                                    continue;
                                                }

                                                if (tags[0].RegionType.ToString() != mcontext.RegionType.ToString())
                                                {
                                                    continue;
                                                }

                                                bExisted = true;
                                                // The first matching child gets focus. Later
                                                // children of the same type are not visited, because
                                                // of the break.
                                                win.Focus();

                                                var ctr = win.ItemsSource[0] as IMasterOpenWidget;
                                                if (ctr == null)
                                                {
                                                    break;
                                                }

                                                ctr.SetOpenParameter(openArgs);
                                                break;

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                    })).Wait();

                                    if (bExisted == true)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    CommonLogs.Debug(this, "[OnOpenWidget] RegionType=" + mcontext.RegionType);
                    // Only these two region names use the prepared-pool queue. Every other region
                    // is added directly below.
                    if (mcontext.RegionType.Name == "FlashOrderBoxView" || mcontext.RegionType.Name == "FlashOrderBoxLite")
                    {
                        // Posted without Wait, so OnOpenWidget returns before the request is
                        // queued. The flags are still computed on the UI thread because the
                        // sender's window is inspected.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            bool openInDetachWindow = false;
                            bool openTopmost = false;
                            string iniPath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                            // The ini value comes first. When it is missing or empty, the
                            // permanent data is asked with a default of "1", and only "1" selects
                            // a detached window.
                            string openInWindow = TCoreAPI.Util.ReadString("AppManager", "OrderBoxOpenInWindow", null, iniPath);
                            if (string.IsNullOrEmpty(openInWindow))
                            {
                                openInWindow = Func.GetAppGlobalPermanentData("OrderBoxOpenInWindow", "1", true);
                            }
                            if (openInWindow == "1")
                            {
                                openInDetachWindow = true;
                            }
                            // Both a detached window and MiniMode 1 open topmost. Otherwise
                            // topmost can only come from the sender's window below.
                            if (openInDetachWindow)
                            {
                                openTopmost = true;
                            }
                            else if (MiniMode == 1)
                            {
                                openTopmost = true;
                            }

                            // 由獨立視窗中的元件開啟時，也開在獨立視窗
                            var senderElement = openArgs.Sender as FrameworkElement;
                            // If the sender sits in one of the tracked detached windows, the new
                            // box also opens detached. It takes that window's Topmost only when
                            // topmost is not already set.
                            if (senderElement != null)
                            {
                                Window ownerWindow = Window.GetWindow(senderElement);
                                if (ownerWindow != null && PART_MdiContainer.list_detach_window.Contains<Window>(ownerWindow))
                                {
                                    openInDetachWindow = true;
                                    if (!openTopmost)
                                    {
                                        openTopmost = ownerWindow.Topmost;
                                    }
                                }
                            }

                            // Carries the original obj, not openArgs, and the dequeue job casts it
                            // back.
                            queue_openFlashOrderBox.Enqueue(Tuple.Create(obj, openInDetachWindow, openTopmost, _from));

                            // The worker is created once, bound to DequeueOpenFlashOrderBoxJob,
                            // and started. Later requests only Resume it so it drains the new
                            // items.
                            if (worker_flashOrderBox == null)
                            {
                                worker_flashOrderBox = new Worker_OpenFlashOrderBox(DequeueOpenFlashOrderBoxJob);
                                worker_flashOrderBox.Start();
                            }
                            else
                            {
                                worker_flashOrderBox.Resume();
                            }
                        }));
                    }
                    else
                    {
                        // Non-flash regions open immediately as a new MdiChild in the normal
                        // state.
                        AddMdiChildToMdiContainer(mcontext, mcontext.RegionType.ToString(), openArgs, WindowState.Normal, _from);
                    }
                    
                }
                else
                {
                    // No menu context for these menu items means nothing is opened. Only the log
                    // entry records it.
                    CommonLogs.RunAt("can't find menuContext " + menuGroupItems.ToString(), 5102);
                }
            }
        }



        /// <summary>
        /// Only a single-widget app schedules a save on state changes. Each change restarts a
        /// one-shot 2000 ms timer, so only the last change in a burst triggers SaveWindowSize.
        /// </summary>
        private void ThisWindow_StateChanged(object sender, EventArgs e)
        {
            CommonLogs.Debug(this, "[ThisWindow_StateChanged] WindowState=" + thisWindow.WindowState.ToString());

            if (bSingleWidgetApp)
            {
                if (saveWindowSizeTimer == null)
                {
                    saveWindowSizeTimer = new System.Threading.Timer(SaveWindowSize, null, 2000, Timeout.Infinite);
                }
                else
                {
                    saveWindowSizeTimer.Change(2000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Applies regardless of bSingleWidgetApp. It shares saveWindowSizeTimer with the state
        /// handler, so whichever Change runs last sets the delay, here 500 ms.
        /// </summary>
        private void ThisWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (saveWindowSizeTimer == null)
            {
                saveWindowSizeTimer = new System.Threading.Timer(SaveWindowSize, null, 500, Timeout.Infinite);
            }
            else
            {
                saveWindowSizeTimer.Change(500, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a timer thread. It disposes and clears the one-shot timer so the next change
        /// creates a fresh one. Window values are read and written through the dispatcher, because
        /// thisWindow belongs to the UI thread. Any exception is swallowed, so a failed save is
        /// silent.
        /// </summary>
        private void SaveWindowSize(object state)
        {
            try
            {
                if (bSingleWidgetApp)
                {
                    if (saveWindowSizeTimer != null)
                    {
                        saveWindowSizeTimer.Dispose();
                        saveWindowSizeTimer = null;
                    }

                    var currentFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string workPath = currentFileInfo.Directory.FullName;

                    // UserSetting.ini next to the entry assembly, the same file the closing
                    // handler writes.
                    string iniFile = workPath + @"\UserSetting.ini";

                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        // Size is stored only when not maximized, so a maximized window keeps the
                        // last restored size in the file. The maximized state goes separately into
                        // WindowMaxmize as "1" or "0".
                        if (thisWindow.WindowState != System.Windows.WindowState.Maximized)
                        {
                            TCoreAPI.Util.WriteString("WidgetsContainerControl", "Width", thisWindow.ActualWidth.ToString(), iniFile);
                            TCoreAPI.Util.WriteString("WidgetsContainerControl", "Height", thisWindow.ActualHeight.ToString(), iniFile);
                        }
                        TCoreAPI.Util.WriteString("WidgetsContainerControl", "WindowMaxmize", thisWindow.WindowState == System.Windows.WindowState.Maximized ? "1" : "0", iniFile);
                    }));
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Size and location changes both go through StartSaveWinPositionTimer, which persists
        /// position separately from the ini size save.
        /// </summary>
        private void ThisWindow_SizeChanged1(object sender, System.Windows.SizeChangedEventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        private void ThisWindow_LocationChanged(object sender, EventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        /// <summary>
        /// Runs when the hosting window is closing. A child window removes its own state and
        /// notifications. The main window saves its size, page and layout, then clears temporary
        /// position data. Any exception is logged and does not cancel the close.
        /// </summary>
        private void ThisWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                CommonLogs.Debug(this, "ThisWindow_Closing workSpaceName=" + workSpaceName + " workSpaceName_last=" + workSpaceName_last);

                if (isChildWindow)
                {
                    // Detached first, so no re-entry into this handler runs the cleanup a second
                    // time.
                    thisWindow.Closing -= ThisWindow_Closing;

                    TopicPublish(CLOSE + workSpaceName);
                    
                    if (openWidgetEventPlatform != null)
                    {
                        openWidgetEventPlatform.Unsubscribe(OnOpenWidget);
                    }

                    // Writing a null value removes this control's entry, keyed by its hash code,
                    // from the CurrentProcessId section of the position file.
                    TCoreAPI.Util.WriteString(CurrentProcessId, this.GetHashCode().ToString(), null, win_position_file, "utf-8");
                    
                    // 當達例兩個段以上的視窗，各別關其間一個，另一個 file 片段留存
                    string[] keys = TCoreAPI.Util.ReadKeys(CurrentProcessId, win_position_file);
                    // When no entries remain for this process, the whole section is removed as
                    // well.
                    if (keys == null || keys.Length == 0)
                    {
                        TCoreAPI.Util.WriteString(CurrentProcessId, null, null, win_position_file, "utf-8");
                    }
                }
                else
                {
                    #region 保存主程式 Width、Height
                    // Same size and maximized values as SaveWindowSize, but written synchronously,
                    // because the closing window is still on the UI thread.
                    if (bSingleWidgetApp)
                    {
                        var currentFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        string workPath = currentFileInfo.Directory.FullName;
                        string iniFile = workPath + @"\UserSetting.ini";
                        if (thisWindow.WindowState != System.Windows.WindowState.Maximized)
                        {
                            TCoreAPI.Util.WriteString("WidgetsContainerControl", "Width", thisWindow.ActualWidth.ToString(), iniFile);
                            TCoreAPI.Util.WriteString("WidgetsContainerControl", "Height", thisWindow.ActualHeight.ToString(), iniFile);
                        }
                        TCoreAPI.Util.WriteString("WidgetsContainerControl", "WindowMaxmize", thisWindow.WindowState == System.Windows.WindowState.Maximized ? "1" : "0", iniFile);

                        // 頂層
                        foreach (var child in PART_MdiContainer.Children.ToList())
                        {
                            TCoreAPI.Util.WriteString("WidgetsContainerControl", "Topmost", child.Topmost ? "1" : "0", iniFile);
                        }

                    }
                    #endregion
                    SendProfileData(0, "WidgetsContainerControl", this.GetHashCode(), "");

                    // SaveLayout2 runs only when SavePage reports success.
                    bool bSave = SavePage(true, "");
                    if (bSave)
                    {
                        CommonLogs.Debug(this, "call SaveLayout2...........2");

                        SaveLayout2(workSpaceName_last);//關閉前，另存一個 workSpaceName_last 到預存方案中
                    }

                    // Published whether or not the save succeeded.
                    TopicPublish("SaveLayoutAndClose_" + workSpaceName_last);

                    ClearTempDataFile();
                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// A single-widget app removes only this process's section from the shared position file.
        /// Otherwise the whole file is emptied. Failures are ignored.
        /// </summary>
        private void ClearTempDataFile()
        {
            try
            {
                if (bSingleWidgetApp)
                {
                    TCoreAPI.Util.WriteString(CurrentProcessId, null, null, win_position_file, "utf-8");
                }
                else
                {
                    File.WriteAllText(win_position_file, string.Empty);
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Without stored settings, new settings are created with the current workSpaceName as the
        /// only workspace and as Last. Otherwise workSpaceName switches to the stored Last, and
        /// workspace entries whose files are missing are pruned.
        /// </summary>
        private void InitializeWorkSpaceSettings()
        {
            workSpaceSettings = ConfigStore.GetPublicConfig<WorkSpaceSettings>();
            if (workSpaceSettings == null)
            {
                workSpaceSettings = new WorkSpaceSettings();
                workSpaceSettings.AllWorkSpace.Add(workSpaceName);
                workSpaceSettings.Last = workSpaceName;
            }
            else
            {
                // 預設先用 workSpaceSettings.Last
                workSpaceName = workSpaceSettings.Last;

                // 方案若 workSpaceSettings.AllWorkSpace 中有記錄，但實體 WorkSpace 檔不存在，則移除 workSpaceSettings.AllWorkSpace 的記錄
                foreach (var s in workSpaceSettings.AllWorkSpace.ToList())
                {
                    // The loop iterates a ToList copy, so removing from AllWorkSpace during the
                    // loop is allowed. Each name is checked as a file under WorkSpace next to the
                    // entry assembly.
                    var currentFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    if (!File.Exists(currentFileInfo.Directory.FullName + @"\WorkSpace\" + s))
                    {
                        workSpaceSettings.AllWorkSpace.Remove(s);
                    }
                }
            }
        }
    }
}
