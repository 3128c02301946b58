/*
 * Moves an MdiChild out of its MDI container into a standalone DetachWindow, then keeps that
 * window's chrome in step with the child. AddDetachWindow first removes the child from its
 * container and splits it from any group. It then builds a DetachWindow holding a new detached
 * MdiContainer with the child inside, sizes and places it against the combined monitor working
 * areas, and switches header buttons and menu items to their detached state. Showing, final
 * placement, activation and maximizing are partly deferred to a ContextIdle dispatcher callback.
 * Handlers wired there update the border brush on focus, swap the maximize/restore style on state
 * changes (spreading to grouped windows), and let the window follow the child's size for some
 * region types.
 */
using CommonServiceLocator;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using Prism.Ioc;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Predefine;
using TCoreAPI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Screen = System.Windows.Forms.Screen;

namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Detaches this child into a new DetachWindow and returns it. A NaN width or height fixes
        /// the other dimension's sizing mode (see below), and x or y of -1 asks for automatic
        /// placement. Failures inside the try are logged and the window is returned as far as it
        /// got, or null if the failure came before it was created. Tag must hold a non-empty
        /// List&lt;MenuContext&gt;: the log line reads element 0 before the try.
        /// </summary>
        public Window AddDetachWindow(bool fromDetachButton, bool topmost, double width = 0, double height = 0, double x = -1, double y = -1, Window ownerWin = null, bool openFromMenu = false, bool multiScreenVertical = false, bool showWindow = true)
        {
            List<MenuContext> lst_menuContext1 = this.Tag as List<MenuContext>;
            Logger.Debug(this, $"[AddDetachWindow] RegionType={lst_menuContext1[0].RegionType?.ToString()} fromDetachButton={fromDetachButton} topmost={topmost} width={width} height={height} x={x} y={y} openFromMenu={openFromMenu} multiScreenVertical={multiScreenVertical}");
            DetachWindow win = null;
            try
            {
                // Set before any window events are wired, because Win_StateChanged,
                // Win_WindowStateChanged and MdiChild_SizeChanged all do nothing while IsDetach is
                // false.
                this.IsDetach = true;
                MdiContainer container = this.Container;
                // Kept in a static so the source container can still be reached once the child
                // lives in its new container; it gets this window added to its detach list below.
                MdiChild.ori_mdiContainer = container;
                (container).Children.Remove(this);

                // A detached child cannot stay in a group, so its group id is cleared and its
                // group toggle unchecked before the group buttons are refreshed.
                this.TrySplitGroup();
                if (this.IsGroupMdiChild)
                {
                    this.MdiChildGroupId = "";
                    if (groupButton != null)
                    {
                        this.groupButton.IsChecked = false;
                    }

                }
                //群組面板相關按鈕同處理
                this.UpdateAllGroupButton();

                // The Activated and Deactivated handlers switch the child's border between focus
                // and no-focus brushes. AttachWidth and AttachHeight store the child's rendered
                // size from before the move.
                win = new DetachWindow(this);
                win.Activated += Win_Activated;
                win.Deactivated += Win_Deactivated;
                win.AttachWidth = this.ActualWidth;
                win.AttachHeight = this.ActualHeight;

                if (win.MdiChild != null)
                {
                    // The window's own header takes over, so the child's custom header and tab
                    // colouring are turned off.
                    win.MdiChild.SetCustomHeader(false);
                    win.MdiChild.SetTabItemColor(false);
                }
                
                this.Topmost = topmost;
                // The mode comes from the user INI (section WidgetsContainerControl, key
                // Master2_MiniMode) and falls back to app-wide stored data with default "0".
                string mdiMode = TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", this.UserSettingINI, "utf-8", 1024);
                if (string.IsNullOrEmpty(mdiMode))
                {
                    mdiMode = Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                }
                // In mode "0" a topmost request is met by owning the window to the main window,
                // which keeps it above the main window. Any other mode uses the window's own
                // Topmost flag instead.
                if (mdiMode == "0")
                {
                    if (this.Topmost)
                        win.Owner = Application.Current.MainWindow;
                }
                else
                {
                    win.Topmost = this.Topmost;
                }
                
                // An explicit owner wins over whatever owner the mode logic picked.
                if (ownerWin != null)
                {
                    win.Owner = ownerWin;
                }


                // Prepared children are tracked in the source container's detach list here.
                // Non-prepared ones are added further down, after the new container exists. The
                // global list is checked first so the same window is never listed twice.
                this.detach_win = win;
                if (IsPrepare)
                {
                    container.list_detach_window.Add(win);
                }
                if (!list_all_detachWindow.Contains(win))
                {
                    list_all_detachWindow.Add(win);
                }

                win.StateChanged += Win_StateChanged;
                win.Closed += Win_Closed;
                try
                {
                    // When the template has the header title block, the window title is bound to
                    // both values, formatted "{0} {1}". For example, Title "Quote" and header text
                    // "AAPL" give "Quote AAPL", and the title updates live. A missing part or any
                    // binding error falls back to a fixed copy of Title.
                    TextBlock title_child = this.Template?.FindName("Header_selectedTitle", this) as TextBlock;
                    if (title_child != null)
                    {
                        Binding main_title_binding = new Binding("Title"); //View層面的
                        main_title_binding.Source = this;

                        Binding widget_title_binding = new Binding("Text"); //SubApp層面的
                        widget_title_binding.Source = title_child;

                        MultiBinding multiBinding = new MultiBinding();
                        multiBinding.StringFormat = "{0} {1}";
                        multiBinding.Bindings.Add(main_title_binding);
                        multiBinding.Bindings.Add(widget_title_binding);

                        win.SetBinding(Window.TitleProperty, multiBinding);
                    }
                    else
                    {
                        win.Title = this.Title;
                    }
                }
                catch (Exception)
                {
                    win.Title = this.Title;
                }
                

                // The custom caption label shows only the child's Title, without the header text.
                win.I4F_MainWindowTitle.Content = this.Title;
                // Only non-negative coordinates are remembered. Position is reset to (0,0) further
                // down, so this is the record of where the child sat in the old container.
                if(Position.X >= 0 )
                {
                    this.ori_mdichild_position.X = Position.X;
                }
                if (Position.Y >= 0)
                {
                    this.ori_mdichild_position.Y = Position.Y;
                }

                // Sizing cascade. A NaN width fixes the width at 400 and uses the given height if
                // positive (NaN width with height 300 gives 400x300). It also turns off
                // drag-resizing and subscribes MdiChild_SizeChanged so the window can follow the
                // child. NaN height mirrors this. Otherwise the order is: positive width and
                // height as given, then the child's rendered size, then its minimum size; failing
                // all three, the window keeps its default size.
                if (double.IsNaN(width))
                {
                    win.Width = 400;
                    this.SizeChanged += MdiChild_SizeChanged;
                    if (height > 0)
                        win.Height = height;
                    win.DisableDragChangeSize();
                }
                else if (double.IsNaN(height))
                {
                    win.Height = 400;
                    this.SizeChanged += MdiChild_SizeChanged;
                    if (width > 0)
                        win.Width = width;
                    win.DisableDragChangeSize();
                }
                else if (width > 0 && height > 0)
                {
                    win.Height = height;
                    win.Width = width;
                }
                else if (this.ActualHeight > 0 && this.ActualWidth > 0)
                {
                    win.Height = this.ActualHeight;
                    win.Width = this.ActualWidth;
                }
                else if (this.MinHeight > 0 && this.MinWidth > 0)
                {
                    win.Height = this.MinHeight;
                    win.Width = this.MinWidth;
                }

                // Minimums carry over so the detached window can't be shrunk below what the child
                // allows.
                if (this.MinHeight > 0)
                    win.MinHeight = this.MinHeight;
                if (this.MinWidth > 0)
                    win.MinWidth = this.MinWidth;

                // A fresh container in detached mode hosts the child inside the window.
                // Non-prepared windows are registered in both this new container and the original
                // one. Prepared windows were already added to the original container above, so
                // every path leaves the original container knowing about the window.
                MdiContainer mdiContainer = new MdiContainer(true);

                if (IsPrepare == false)
                {
                    mdiContainer.list_detach_window.Add(win);
                    MdiChild.ori_mdiContainer.list_detach_window.Add(win);
                }

                mdiContainer.IsDetach = true;
                mdiContainer.Children.Add(this);
                
                // The scrollbars are disabled so the child fills the window rather than scrolling
                // inside it.
                mdiContainer.Background = new BrushConverter().ConvertFromString("#252526") as Brush;

                if (mdiContainer.sv != null)
                {
                    mdiContainer.sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    mdiContainer.sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
                win.contentControl.Content = mdiContainer;
                win.container = mdiContainer;


                List<MenuContext> lst_menuContext = this.Tag as List<MenuContext>;
                // Without maximize support the window's maximize button is hidden. Resizing is
                // also locked, except for region types containing FlashOrderBox, SpreadTrade or
                // CombatFlash, which stay resizable.
                if (lst_menuContext[0].EnableMaximize == false)
                {
                    win.I4F_MainWindowMaximize.Visibility = Visibility.Collapsed;
                    if(!lst_menuContext[0].RegionType.ToString().Contains("FlashOrderBox") &&
                        !lst_menuContext[0].RegionType.ToString().Contains("SpreadTrade") &&
                        !lst_menuContext[0].RegionType.ToString().Contains("CombatFlash")
                        )
                    {
                        win.EnableResize = false;
                        win.DisableDragChangeSize();
                    }
                }
                // The child now sits at the origin of its new single-child container.
                this.Position = new Point(0, 0);

                // A region type counts as a tool window if its name contains any entry of
                // ToolWindowRegionTypes. Tool windows skip the maximize-in-container step in the
                // deferred callback.
                bool isToolWindow = false;
                foreach (string region_type in this.ToolWindowRegionTypes)
                {
                    if (lst_menuContext[0].RegionType.ToString().Contains(region_type))
                    {
                        isToolWindow = true;
                        break;
                    }
                }
                // Builds one bounding box over all monitors from the working areas, each
                // multiplied by scale2: lowest bottom, leftmost left and rightmost right. Left
                // starts at 0, so it can only go negative. For example, monitors spanning 0..1920
                // and 1920..3840 with scale2 0.8 give left 0 and right 3072. No top extent is
                // kept, so the top clamps below use 0.
                double scale2 = Common.GetScreenScale2();
                double scale1 = Common.GetScreenScale1();
                int active_monitor = Screen.AllScreens.Length;
                double workingArea_left = 0;
                double workingArea_right = 0;
                double workingArea_bottom = 0;
                for (int j = 0; j < active_monitor; j++)
                {
                    System.Drawing.Rectangle v = System.Windows.Forms.Screen.AllScreens[j].WorkingArea;
                    Logger.Debug(this, "[AddDetachWindow] " + j + " r.Bottom=" + v.Bottom);
                    Logger.Debug(this, "[AddDetachWindow] " + j + " r.Left=" + v.Left);
                    Logger.Debug(this, "[AddDetachWindow] " + j + " r.Right=" + v.Right);

                    if (v.Bottom * scale2 > workingArea_bottom)
                        workingArea_bottom = v.Bottom * scale2;
                    if (v.Left * scale2 < workingArea_left)
                        workingArea_left = v.Left * scale2;
                    if (v.Right * scale2 > workingArea_right)
                        workingArea_right = v.Right * scale2;


                }
                // Automatic placement when either coordinate is missing. There are three
                // strategies: a cascade for flash order boxes, centring for menu opens, and the
                // cursor or owner position for everything else.
                if (x == -1 || y == -1)
                {
                    try
                    {
                        // Non-prepared flash order boxes cascade from lastPosition. The first box
                        // (lastPosition still at -1,-1) seeds it from the cursor times scale1, and
                        // each later call moves it by positionShift. With the cursor at (1000,500)
                        // and scale1 of 1, boxes open at (1000,500), then (1000+shift,500+shift),
                        // and so on. The checks compare against the extents times scale1 but
                        // assign the extents themselves, and an overflow at the bottom sends the
                        // window to the top, not just upward.
                        if (lst_menuContext != null && lst_menuContext[0].RegionType.ToString().Contains("FlashOrderBox") && IsPrepare==false)
                        {
                            if(lastPosition.X==-1 && lastPosition.Y == -1)
                            {
                                double cursorY = System.Windows.Forms.Cursor.Position.Y * scale1;
                                double cursorX = System.Windows.Forms.Cursor.Position.X * scale1;
                                lastPosition.X = cursorX;
                                lastPosition.Y = cursorY;
                            }
                            x = lastPosition.X;
                            y = lastPosition.Y;
                            lastPosition.X += positionShift;
                            lastPosition.Y += positionShift;
                            win.Top = y;
                            win.Left = x;
                            Logger.Debug(this, "[AddDetachWindow] FalshOrderBox win.Top=" + win.Top);
                            Logger.Debug(this, "[AddDetachWindow] FalshOrderBox win.Left=" + win.Left);
                            if (win.Top < 0)
                            {
                                win.Top = 0;
                                Logger.Debug(this, "[AddDetachWindow] 3 win.Top=" + win.Top);
                            }
                            if (win.Left < workingArea_left*scale1)
                            {
                                win.Left = workingArea_left;
                                Logger.Debug(this, "[AddDetachWindow] 4 win.Left=" + win.Left + " workingArea_left=" + workingArea_left);
                            }
                            if (win.Left + win.Width > workingArea_right*scale1)
                            {
                                win.Left = workingArea_right - win.Width;
                                Logger.Debug(this, "[AddDetachWindow] 5 win.Left=" + win.Left + " workingArea_right=" + workingArea_right + " win.Width=" + win.Width);
                            }
                            if (win.Top + win.Height > workingArea_bottom*scale1)
                            {
                                win.Top = 0;
                                Logger.Debug(this, "[AddDetachWindow] 6 win.Top=" + win.Top + " workingArea_bottom=" + workingArea_bottom + " win.Height=" + win.Height);

                            }
                        }
                        else if (openFromMenu == true)
                        {
                            // Menu opens start centred. The deferred callback then nudges them off
                            // any sibling window at exactly the same spot.
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            // A vertical multi-screen layout with an owner opens just offset from
                            // the owner. Otherwise the window's top-left corner goes to the
                            // cursor, converted with scale1.
                            if (multiScreenVertical == true && ownerWin != null)
                            {
                                win.Top = ownerWin.Top + MdiChild.positionShift;
                                win.Left = ownerWin.Left + MdiChild.positionShift;
                                Logger.Debug(this, "[AddDetachWindow] 1 win.Top=" + win.Top + " ownerWin.Top=" + ownerWin.Top);
                                Logger.Debug(this, "[AddDetachWindow] 1 win.Left=" + win.Left + " ownerWin.Left=" + ownerWin.Left);
                            }
                            else
                            {
                                win.Top = System.Windows.Forms.Cursor.Position.Y * scale1;
                                win.Left = System.Windows.Forms.Cursor.Position.X * scale1;
                                Logger.Debug(this, "[AddDetachWindow] 2 win.Top=" + win.Top + " Cursor.Position.Y=" + System.Windows.Forms.Cursor.Position.Y + " scale1=" + scale1);
                                Logger.Debug(this, "[AddDetachWindow] 2 win.Left=" + win.Left + " Cursor.Position.X=" + System.Windows.Forms.Cursor.Position.X + " scale1=" + scale1);
                            }
                            // Keeps the window inside the monitor bounding box. Unlike the flash
                            // order box branch, a bottom overflow moves the window up just enough.
                            // For example, with bottom 1040, height 400 and Top 900, Top becomes
                            // 640.
                            if (win.Top < 0)
                            {
                                win.Top = 0;
                                Logger.Debug(this, "[AddDetachWindow] 3 win.Top=" + win.Top);
                            }
                            if (win.Left < workingArea_left)
                            {
                                win.Left = workingArea_left;
                                Logger.Debug(this, "[AddDetachWindow] 3 win.Left=" + win.Left + " workingArea_left=" + workingArea_left);
                            }
                            if (win.Left + win.Width > workingArea_right)
                            {
                                win.Left = workingArea_right - win.Width;
                                Logger.Debug(this, "[AddDetachWindow] 4 win.Left=" + win.Left + " workingArea_right=" + workingArea_right + " win.Width=" + win.Width);
                            }
                            if (win.Top + win.Height > workingArea_bottom)
                            {
                                win.Top = workingArea_bottom - win.Height;
                                Logger.Debug(this, "[AddDetachWindow] 4 win.Top=" + win.Top + " workingArea_bottom=" + workingArea_bottom + " win.Height=" + win.Height);

                            }
                        }
                       
                    }
                    catch (Exception ex)
                    {
                        // Any placement error is logged and the window falls back to the top-left
                        // corner.
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        win.Top = 0;
                        win.Left = 0;
                        Logger.Debug(this, "[AddDetachWindow] exception!! win.Top=" + win.Top);
                        Logger.Debug(this, "[AddDetachWindow] exception!! win.Left=" + win.Left);
                    }

                    // In automatic placement the window is shown right away. With explicit
                    // coordinates it is only shown in the deferred callback.
                    if (showWindow)
                    {
                    
                    if (this.IsPrepare)
                    {
                        //滑鼠指標不會出現在視窗裡
                        win.Top = -99999;
                        win.Left = -99999;
                        //待機模式不做任何啟動
                        win.ShowActivated = false;
                        win.ShowInTaskbar = false;
                        win.Show();
                    }
                    else
                    {
                        win.Show();
                    }
                    }
                }
                else
                {
                    // With explicit coordinates only x is checked against the monitor bounds. An x
                    // outside them falls back to centring, and the deferred callback then leaves x
                    // and y unused.
                    if (!(workingArea_left <= x && x <= workingArea_right))
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }

                // Only a detach started from the detach button publishes the opened-widget update.
                if (fromDetachButton)
                {
                    updateOpenedWidgetItemByMdiPlatform.Publish(this);
                }

                // The in-container maximize button's visibility is saved before hiding it. Without
                // that button, the saved value comes from EnableMaximize. The window-level
                // maximize button is shown only when that saved value is Visible.
                if (this.maximizeButton != null)
                {
                    ori_visibility_maximizeButton = this.maximizeButton.Visibility;
                    this.maximizeButton.Visibility = Visibility.Collapsed;
                }
                else
				{
                    if (lst_menuContext[0].EnableMaximize == false)
                        ori_visibility_maximizeButton = Visibility.Collapsed;
                    else
                        ori_visibility_maximizeButton = Visibility.Visible;
                }
                if (this.maximizeButton_for_detachWindow != null)
                {
                    if(ori_visibility_maximizeButton == Visibility.Visible)
                    this.maximizeButton_for_detachWindow.Visibility = Visibility.Visible;
                }
                // The attach button is shown in mode "0" or for child windows, but not in
                // single-widget apps, where it keeps its previous visibility. In other modes it is
                // hidden.
                if (this.attachButton != null)
                {
                    if(mdiMode =="0" || IsChildWindow)
                    {
                        if(bSingleWidgetApp == false)
                            this.attachButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.attachButton.Visibility = Visibility.Collapsed;
                    }
                }
                // The detach controls are hidden once detached.
                if (this.detachButton != null)
                {
                    this.detachButton.Visibility = Visibility.Collapsed;
                }
                if (this.menuItem_detach != null)
                {
                    this.menuItem_detach.Visibility = Visibility.Collapsed;
                }
                if (this.menuItem_detachTopmost != null)
                {
                    this.menuItem_detachTopmost.Visibility = Visibility.Collapsed;
                }
                // The attach menu item follows the attach button's visibility, except in
                // single-widget apps. It carries the window in its Tag whatever its visibility.
                if (this.menuItem_attach != null)
                {
                    if(this.attachButton != null)
                    {
                        if( bSingleWidgetApp == false)
                            this.menuItem_attach.Visibility = this.attachButton.Visibility;
                    }
                    this.menuItem_attach.Tag = win;
                }
                if (this.menuItem_topmost != null)
                {
                    this.menuItem_topmost.Visibility = Visibility.Visible;
                }
                if (this.menuitem_autoHideTitle != null)
                {
                    this.menuitem_autoHideTitle.Visibility = Visibility.Collapsed;
                }
                // The enabled state of the left resize thumb is saved as the single stored value.
                // Then all eight of the child's own resize thumbs are disabled while it lives in
                // the detached window. FindName runs on the template without a null check, and any
                // failure lands in the outer catch.
                Thumb ResizeLeft = (Thumb)this.Template.FindName("ResizeLeft", this);
                Thumb ResizeTopLeft = (Thumb)this.Template.FindName("ResizeTopLeft", this);
                Thumb ResizeTop = (Thumb)this.Template.FindName("ResizeTop", this);
                Thumb ResizeTopRight = (Thumb)this.Template.FindName("ResizeTopRight", this);
                Thumb ResizeRight = (Thumb)this.Template.FindName("ResizeRight", this);
                Thumb ResizeBottomRight = (Thumb)this.Template.FindName("ResizeBottomRight", this);
                Thumb ResizeBottom = (Thumb)this.Template.FindName("ResizeBottom", this);
                Thumb ResizeBottomLeft = (Thumb)this.Template.FindName("ResizeBottomLeft", this);
                if (ResizeLeft != null)
                {
                    this.ori_drag_enable = ResizeLeft.IsEnabled;
                }
                    if (ResizeLeft != null)
                {
                    ResizeLeft.IsEnabled = false;
                }
                if (ResizeTopLeft != null)
                {
                    ResizeTopLeft.IsEnabled = false;
                }
                if (ResizeTop != null)
                {
                    ResizeTop.IsEnabled = false;
                }
                if (ResizeTopRight != null)
                {
                    ResizeTopRight.IsEnabled = false;
                }
                if (ResizeRight != null)
                {
                    ResizeRight.IsEnabled = false;
                }
                if (ResizeBottomRight != null)
                {
                    ResizeBottomRight.IsEnabled = false;
                }
                if (ResizeBottom != null)
                {
                    ResizeBottom.IsEnabled = false;
                }
                if (ResizeBottomLeft != null)
                {
                    ResizeBottomLeft.IsEnabled = false;
                }


                // Runs at ContextIdle, after pending layout and rendering, so it works on a window
                // that has been shown and measured. It captures win, container, x, y and
                // lst_menuContext, and assigns to x and y as it goes. Its errors are logged
                // separately, so they never reach the caller.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        // Menu opens: after showing and clamping the top, the loop shifts x and y
                        // by positionShift while any other window in the original container's
                        // detach list sits at exactly that Left and Top. With siblings at
                        // (100,100) and (100+shift,100+shift), a new window starting at (100,100)
                        // is shifted twice.
                        if (openFromMenu == true)
                        {
                            if (showWindow)
                            {
                                win.Show();
                            }
                            if (win.Top < 0)
                            {
                                win.Top = 0;
                                Logger.Debug(this, "[AddDetachWindow] 00 win.Top=" + win.Top);
                            }
                            x = win.Left;
                            y = win.Top;
                            bool doWhile = false;
                            do
                            {
                                doWhile = false;
                                foreach (DetachWindow v in container.list_detach_window)
                                {
                                    if (v != win && v.Left == x && v.Top == y)
                                    {
                                        doWhile = true;
                                        x += MdiChild.positionShift;
                                        y += MdiChild.positionShift;
                                        break;
                                    }
                                }
                            } while (doWhile);

                            win.Left = x;
                            win.Top = y;
                            Logger.Debug(this, "[AddDetachWindow] 01 win.Left=" + win.Left);
                            Logger.Debug(this, "[AddDetachWindow] 01 win.Top=" + win.Top);
                        }
                        else if (x != -1 && y != -1)
                        {
                            if (showWindow)
                            {
                                win.Show();
                            }

                            if (workingArea_left <= x && x <= workingArea_right)
                            {
                                win.Left = x;
                                win.Top = y;
                                Logger.Debug(this, "[AddDetachWindow] 02 win.Left=" + win.Left);
                                Logger.Debug(this, "[AddDetachWindow] 02 win.Top=" + win.Top);
                            }
                            if (win.Top < 0)
                            {
                                win.Top = 0;
                                Logger.Debug(this, "[AddDetachWindow] 03 win.Top=" + win.Top);
                            }
                        }

                        // Prepared windows are never activated, so they keep the quiet off-screen
                        // state they were shown in.
                        if (win.MdiChild == null || win.MdiChild.IsPrepare == false)
                        {
                            win.Activate();
                        }
                        // Non-tool windows maximize the child so it fills its new container. Tool
                        // windows keep the child at the size chosen above.
                        if (isToolWindow == false)
                        {
                            this.LockWindowSizeOnce = true;
                            this.WindowState = WindowState.Maximized;
                        }

                        // The settings button is shown only if its context menu has at least one
                        // visible MenuItem. Otherwise there is nothing for it to open.
                        if (settingButton != null)
                        {
                            settingButton.Visibility = Visibility.Collapsed;
                            foreach (object obj in settingButton.ContextMenu.Items)
                            {
                                MenuItem item = obj as MenuItem;
                                if (item != null && item.Visibility == Visibility.Visible)
                                {
                                    settingButton.Visibility = Visibility.Visible;
                                    break;
                                }
                            }
                        }
                        // These region-type overrides run last, after the earlier visibility
                        // setup, so they win over it. Browser mode "0" hides attach, detach and
                        // group for TVChart, IVRankList, OIList and WatchListView. Other modes do
                        // this only for IVRankList.
                        if (MdiChild.browserMode == "0")
                        {
                            if (lst_menuContext[0].RegionType.ToString().Contains("TVChart") ||
                                lst_menuContext[0].RegionType.ToString().Contains("IVRankList") ||
                                lst_menuContext[0].RegionType.ToString().Contains("OIList") ||
                                lst_menuContext[0].RegionType.ToString().Contains("WatchListView"))
                            {
                                if (this.menuItem_attach != null)
                                {
                                    this.menuItem_attach.Visibility = Visibility.Collapsed;
                                }
                                if (this.attachButton != null)
                                {
                                    this.attachButton.Visibility = Visibility.Collapsed;

                                }
                                if (this.detachButton != null)
                                {
                                    this.detachButton.Visibility = Visibility.Collapsed;
                                }
                                if (this.groupButton != null)
                                {
                                    this.groupButton.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            if (lst_menuContext[0].RegionType.ToString().Contains("IVRankList"))
                            { 
                                if (this.menuItem_attach != null)
                                {
                                    this.menuItem_attach.Visibility = Visibility.Collapsed;
                                }
                                if (this.attachButton != null)
                                {
                                    this.attachButton.Visibility = Visibility.Collapsed;
                                }
                                if (this.detachButton != null)
                                {
                                    this.detachButton.Visibility = Visibility.Collapsed;
                                }
                                if (this.groupButton != null)
                                {
                                    this.groupButton.Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }                    
                }));
            }
            catch (Exception ex)
            {
                // Errors here skip the rest of setup. The partly configured window, or null if
                // creation never happened, is still returned.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return win;
        }

        /// <summary>
        /// Swaps the window-level maximize button between its restore and maximize styles to match
        /// the new state. For a grouped detached window, every other window in the group is set to
        /// the same state. Any error, including a host window that isn't a DetachWindow, is
        /// swallowed.
        /// </summary>
        private void Win_StateChanged(object sender, EventArgs e)
        {
            try
            {
                Window win = sender as Window;
                if (this.IsDetach == false || this.maximizeButton_for_detachWindow == null) return;
                if (win.WindowState == WindowState.Maximized)
                {
                    this.maximizeButton_for_detachWindow.Style = Func.GetResource("CommonRestoreRadialButton", null) as Style;

                }
                else
                {
                    this.maximizeButton_for_detachWindow.Style = Func.GetResource("CommonMaximizeRadialButton", null) as Style;
                }
                DetachWindow window = Window.GetWindow(this) as DetachWindow;
                if (window.IsGroupDetachWindow)
                {
                    foreach (var w in window.GetGroupOtherWindow(false))
                    {
                        w.WindowState = (sender as Window).WindowState;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same style switch as Win_StateChanged, driven by the new state passed in rather than
        /// read from a window. It does not spread the state to grouped windows.
        /// </summary>
        private void Win_WindowStateChanged(WindowState from, WindowState to)
        {
            if (this.IsDetach == false || this.maximizeButton_for_detachWindow == null) return;
            if (to == WindowState.Maximized)
            {
                
                this.maximizeButton_for_detachWindow.Style = Func.GetResource("CommonRestoreRadialButton", null) as Style;
            }
            else
            {
                this.maximizeButton_for_detachWindow.Style = Func.GetResource("CommonMaximizeRadialButton", null) as Style;
            }
        }

        /// <summary>
        /// Single-widget apps keep their border unchanged on focus changes.
        /// </summary>
        private void Win_Deactivated(object sender, EventArgs e)
        {
            if (bSingleWidgetApp == false)
                this.BorderBrush = MdiChild.brush_no_focus;
        }

        private void Win_Activated(object sender, EventArgs e)
        {
            if(bSingleWidgetApp == false)
                this.BorderBrush = MdiChild.brush_focus;
        }



        /// <summary>
        /// Subscribed only when a width or height of NaN was requested. SymbolPicker windows follow
        /// the child's rendered width and SpreadEditor windows its height. Other region types
        /// ignore the event.
        /// </summary>
        private void MdiChild_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //判斷只有自行獨立出來的實體視窗才會呼叫，主應用程式的子視窗不會執呼叫
            if (this.IsDetach)
            {
                List<MenuContext> lst_menuContext = this.Tag as List<MenuContext>;
                if (lst_menuContext[0].RegionType.ToString().Contains("SymbolPicker"))
                {
                    var win = Window.GetWindow(this);
                    win.Width = this.ActualWidth;
                }
                else if (lst_menuContext[0].RegionType.ToString().Contains("SpreadEditor"))
                {
                    var win = Window.GetWindow(this);
                    win.Height = this.ActualHeight;
                }
            }
        }

    }
}
