/*
 * When the window loads, it finds the MdiContainer that encloses it and remembers it. It then
 * hooks up the header buttons, context menu items and tab close buttons from its template. What is
 * shown depends on the first MenuContext in Tag, on the detach, grouping and single-app flags, and
 * on a mini-mode setting. Closing a tab publishes a close event, then removes the tab from three
 * parallel lists (Tag, RegionTypeList and ItemsSource) at the same index. Grouping works in three
 * steps: the grouping menu puts sibling windows into selection mode, AddGrouping moves the
 * selected ones into a new nested container hosted by a new MdiChild, and UnGrouping moves a
 * window back to the container it was first loaded into.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Shows each tab's close button only when there is more than one tab, so the last
        /// remaining tab cannot be closed from its header. Every TabItem also gets a drop target
        /// and a close handler.
        /// </summary>
        private void SetItemHeaderVisibility()
        {
            // Runs later at ContextIdle priority because ContainerFromItem returns null until the
            // TabControl has generated its TabItems. Calling it straight after the items change
            // would therefore skip every container.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
            {
                try
                {
                    if (PART_TabControl != null)
                    {
                        // With a single tab, its close button is hidden and selection is forced
                        // back to index 0.
                        if (PART_TabControl.Items.Count == 1)
                        {
                            var item = PART_TabControl.Items[0] as FrameworkElement;
                            var container = PART_TabControl.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
                            if (container != null)
                            {
                                container.AllowDrop = true;
                                // The handler is removed before it is added, so calling this
                                // method again keeps exactly one subscription instead of stacking
                                // duplicate Drop handlers.
                                container.Drop -= TabItem_Drop;
                                container.Drop += TabItem_Drop;

                                var CloseButton = container.Template.FindName("CloseButton", container) as Button;
                                if (null != CloseButton)
                                {
                                    CloseButton.Visibility = Visibility.Hidden;
                                    // Tag carries the tab's content element, which Btn_close_Click
                                    // reads to know which tab to remove.
                                    CloseButton.Tag = item;
                                    CloseButton.Click -= Btn_close_Click;
                                    CloseButton.Click += Btn_close_Click;
                                }
                            }
                            if (PART_TabControl.SelectedIndex != 0)
                            {
                                PART_TabControl.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // With two or more tabs, every generated container gets a visible
                            // close button, wired the same way as in the single-tab branch.
                            foreach (FrameworkElement item in PART_TabControl.Items)
                            {
                                var container = PART_TabControl.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
                                if (container != null)
                                {
                                    container.AllowDrop = true;
                                    container.Drop -= TabItem_Drop;
                                    container.Drop += TabItem_Drop;

                                    var CloseButton = container.Template.FindName("CloseButton", container) as Button;
                                    if (null != CloseButton)
                                    {
                                        CloseButton.Visibility = Visibility.Visible;
                                        CloseButton.Tag = item;
                                        CloseButton.Click -= Btn_close_Click;
                                        CloseButton.Click += Btn_close_Click;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, not rethrown, because this code runs inside a dispatcher
                    // callback.
                    Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            });
        }

        #region Event Handler

        /// <summary>
        /// Loaded handler. It runs every time the window enters the visual tree, including after
        /// being moved between containers. For that reason every Click subscription below uses the
        /// remove-then-add pattern.
        /// </summary>
        private void MdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement p = this;
                // Walks up the logical Parent chain until it finds an element whose exact runtime
                // type is MdiContainer. A subclass of MdiContainer would not stop the walk.
                while (p != null && p.GetType() != typeof(MdiContainer))
                {
                    p = (FrameworkElement)p.Parent;
                }
                if (p != null)
                {
                    Container = (MdiContainer)p;
                    var container = p as MdiContainer;
                    if (container != null && container.Children != null)
                    {
                        UpdateAllGroupButton();
                    }
                    // OriContainer is set only on the first load. After AddGrouping moves this
                    // window into a nested container, it still points at the original one, which
                    // UnGrouping uses as the return target.
                    if (OriContainer == null)
                    {
                        OriContainer = Container;
                    }
                }

                // When doDrag is set, the flag is cleared first so the next load does not repeat
                // it. A synthetic left-button-down is then raised on dragThumb, which starts a
                // drag without a real click.
                if (doDrag)
                {
                    doDrag = false;
                    dragThumb.RaiseEvent(new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left) { RoutedEvent = MouseLeftButtonDownEvent });
                }

                SetItemHeaderVisibility();
                // Only the first MenuContext in the Tag list decides which header options appear.
                var widgetContext = this.Tag as List<MenuContext>;
                var addButton = (Button)this.Template.FindName("AddButton", this);
                var tabSelectButton = (Button)this.Template.FindName("TabSelectButton", this);
                if (addButton != null)
                {
                    // Add and tab-select are hidden for single-instance widgets and for windows
                    // with a RegionTypeGroup. Otherwise their click handlers are wired.
                    if ((widgetContext != null && widgetContext[0].SingleInstance) || !string.IsNullOrEmpty(RegionTypeGroup))
                    {
                        addButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        addButton.Click -= Btn_add_Click;
                        addButton.Click += Btn_add_Click;
                    }
                }
                if (tabSelectButton != null)
                {
                    if ((widgetContext != null && widgetContext[0].SingleInstance) || !string.IsNullOrEmpty(RegionTypeGroup))
                    {
                        tabSelectButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tabSelectButton.Click -= Btn_tab_select_Click;
                        tabSelectButton.Click += Btn_tab_select_Click;
                    }
                }
                // Account filtering is offered as a checkbox when the account grid is visible, and
                // as a menu item otherwise.
                if (menuItem_filterAccount != null && widgetContext != null && widgetContext[0].EnableFilterAccount)
                {
                    if (grid_account != null && grid_account.Visibility == System.Windows.Visibility.Visible && checkBox_filterAccount != null)
                    {
                        checkBox_filterAccount.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        menuItem_filterAccount.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                // The detach entries are shown only when the window is not detached, but their
                // click handlers are wired in both cases.
                if (menuItem_detach != null)
                {
                    if (!isDetach)
                    {
                        menuItem_detach.Visibility = System.Windows.Visibility.Visible;
                    }
                    menuItem_detach.Click -= MenuItem_detach_Click;
                    menuItem_detach.Click += MenuItem_detach_Click;
                }

                if (menuItem_detachTopmost != null)
                {
                    if (!isDetach)
                    {
                        menuItem_detachTopmost.Visibility = System.Windows.Visibility.Visible;
                    }
                    menuItem_detachTopmost.Click -= MenuItem_detachTopmost_Click;
                    menuItem_detachTopmost.Click += MenuItem_detachTopmost_Click;
                }
                if (menuItem_grouping != null)
                {
                    menuItem_grouping.Click -= MenuItem_grouping_Click;
                    menuItem_grouping.Click += MenuItem_grouping_Click;
                }
                if (menuItem_ungrouping != null)
                {
                    menuItem_ungrouping.Click -= MenuItem_ungrouping_Click;
                    menuItem_ungrouping.Click += MenuItem_ungrouping_Click;
                }
                // Attach makes sense only for a detached window, so it is hidden while attached.
                if (attachButton != null && !isDetach)
                {
                    attachButton.Visibility = Visibility.Hidden;
                }
                if (menuItem_attach != null)
                {
                    if (!isDetach)
                    {
                        menuItem_attach.Visibility = Visibility.Hidden;
                    }
                    menuItem_attach.Click -= MenuItem_attach_Click;
                    menuItem_attach.Click += MenuItem_attach_Click;
                }
                // browserMode "0" hides attach, detach and group controls for four region types.
                // Any other mode hides them only for IVRankList. Contains on RegionType.ToString()
                // is a substring match, so any region type name containing these words qualifies.
                if (browserMode == "0")
                {
                    if (widgetContext != null &&
                        (widgetContext[0].RegionType.ToString().Contains("TVChart") ||
                        widgetContext[0].RegionType.ToString().Contains("IVRankList") ||
                        widgetContext[0].RegionType.ToString().Contains("OIList") ||
                        widgetContext[0].RegionType.ToString().Contains("WatchListView")))
                    {
                        if (menuItem_attach != null)
                        {
                            menuItem_attach.Visibility = Visibility.Hidden;
                        }
                        if (attachButton != null)
                        {
                            attachButton.Visibility = Visibility.Hidden;
                        }
                        if (detachButton != null)
                        {
                            detachButton.Visibility = Visibility.Hidden;
                        }
                        if (groupButton != null)
                        {
                            groupButton.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    if (widgetContext != null &&
                            (
                            widgetContext[0].RegionType.ToString().Contains("IVRankList")
                            ))
                    {
                        if (menuItem_attach != null)
                        {
                            menuItem_attach.Visibility = Visibility.Hidden;
                        }
                        if (attachButton != null)
                        {
                            attachButton.Visibility = Visibility.Hidden;
                        }
                        if (detachButton != null)
                        {
                            detachButton.Visibility = Visibility.Hidden;
                        }
                        if (groupButton != null)
                        {
                            groupButton.Visibility = Visibility.Hidden;
                        }
                    }
                }
                // PositionMonitor windows show the account list text in the header.
                if (widgetContext != null && widgetContext[0].RegionType.ToString().Contains("PositionMonitor"))
                {
                    if (textBlock_accounts != null)
                    {
                        textBlock_accounts.Visibility = Visibility.Visible;
                    }
                }
                // When maximizing is disabled, both maximize buttons are hidden. All eight resize
                // thumbs are also disabled, unless the region type contains FlashOrderBox,
                // SpreadTrade or CombatFlash; those keep manual resizing.
                if (maximizeButton != null && widgetContext != null && !widgetContext[0].EnableMaximize)
                {
                    maximizeButton.Visibility = Visibility.Hidden;
                    if (maximizeButton_for_detachWindow != null)
                    {
                        maximizeButton_for_detachWindow.Visibility = Visibility.Hidden;
                    }
                    if (!widgetContext[0].RegionType.ToString().Contains("FlashOrderBox") &&
                        !widgetContext[0].RegionType.ToString().Contains("SpreadTrade") &&
                        !widgetContext[0].RegionType.ToString().Contains("CombatFlash"))
                    {
                        var ResizeLeft = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeLeft", this);
                        var ResizeTopLeft = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeTopLeft", this);
                        var ResizeTop = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeTop", this);
                        var ResizetTopRight = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeTopRight", this);
                        var ResizeRight = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeRight", this);
                        var ResizeBottomRight = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeBottomRight", this);
                        var ResizeBottom = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeBottom", this);
                        var ResizeBottomLeft = (System.Windows.Controls.Primitives.Thumb)this.Template.FindName("ResizeBottomLeft", this);
                        if (ResizeLeft != null) ResizeLeft.IsEnabled = false;
                        if (ResizeTopLeft != null) ResizeTopLeft.IsEnabled = false;
                        if (ResizeTop != null) ResizeTop.IsEnabled = false;
                        if (ResizetTopRight != null) ResizetTopRight.IsEnabled = false;
                        if (ResizeRight != null) ResizeRight.IsEnabled = false;
                        if (ResizeBottomRight != null) ResizeBottomRight.IsEnabled = false;
                        if (ResizeBottom != null) ResizeBottom.IsEnabled = false;
                        if (ResizeBottomLeft != null) ResizeBottomLeft.IsEnabled = false;
                    }
                }
                // In single-widget mode, the detached-window maximize button replaces the normal
                // one, and the header buttons get a margin of 3 on the left and right.
                if (bSingleWidgetApp)
                {
                    if (maximizeButton != null)
                    {
                        maximizeButton.Visibility = Visibility.Hidden;
                    }
                    if (maximizeButton_for_detachWindow != null)
                    {
                        maximizeButton_for_detachWindow.Visibility = Visibility.Visible;
                        maximizeButton_for_detachWindow.Margin = new Thickness(3, 0, 3, 0);
                    }
                    if (minimizeButton != null)
                    {
                        minimizeButton.Margin = new Thickness(3, 0, 3, 0);
                    }
                    if (closeButton != null)
                    {
                        closeButton.Margin = new Thickness(3, 0, 3, 0);
                    }
                }
                if (Topmost)
                {
                    this.SetTopmost();
                }
                // The wheel handler is attached only when the tab template has a ScrollViewer
                // named scv. StrategyMonitor reserves 160 on the left and 42 on the right of the
                // tab strip.
                if (PART_TabControl != null)
                {
                    var scv = PART_TabControl.Template.FindName("scv", PART_TabControl) as ScrollViewer;
                    if (scv != null)
                    {
                        PART_TabControl.PreviewMouseWheel -= PART_TabControl_PreviewMouseWheel;
                        PART_TabControl.PreviewMouseWheel += PART_TabControl_PreviewMouseWheel;
                        if (widgetContext != null && widgetContext.Count > 0 && widgetContext[0].RegionType != null && widgetContext[0].RegionType.ToString().Contains("StrategyMonitor"))
                        {
                            scv.Margin = new Thickness(160, 0, 42, 0);
                        }
                    }
                }
                // Grouping marks the host window created by AddGrouping. It runs after the wiring
                // above and overrides it, hiding settings, add, tab select, attach and detach.
                if (Grouping)
                {
                    if (settingButton != null)
                    {
                        settingButton.Visibility = Visibility.Hidden;
                    }
                    if (addButton != null)
                    {
                        addButton.Visibility = Visibility.Hidden;
                    }
                    if (tabSelectButton != null)
                    {
                        tabSelectButton.Visibility = Visibility.Hidden;
                    }
                    if (attachButton != null)
                    {
                        attachButton.Visibility = Visibility.Hidden;
                    }
                    if (detachButton != null)
                    {
                        detachButton.Visibility = Visibility.Hidden;
                    }
                }
                // IsGroup marks a window that now lives inside a group host, so only ungrouping is
                // offered.
                if (IsGroup)
                {
                    if (menuItem_grouping != null)
                    {
                        menuItem_grouping.Visibility = Visibility.Hidden;
                    }
                    if (menuItem_ungrouping != null)
                    {
                        menuItem_ungrouping.Visibility = Visibility.Visible;
                    }
                }

                // Mini mode is read from the user INI first. When that is empty, the app-wide
                // stored value is used, with "0" as its default.
                var val = TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI);
                if (string.IsNullOrEmpty(val))
                {
                    val = I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0");
                }
                // ori_visibility_maximizeButton keeps the maximize button's visibility from before
                // it is hidden. The detached-window maximize is shown only if that earlier state
                // was Visible. If maximizeButton is null, the field keeps whatever value it held
                // before.
                if (val == "1" && isDetach)
                {
                    if (maximizeButton != null)
                    {
                        ori_visibility_maximizeButton = maximizeButton.Visibility;
                        maximizeButton.Visibility = Visibility.Hidden;
                    }
                    if (maximizeButton_for_detachWindow != null && ori_visibility_maximizeButton == Visibility.Visible)
                    {
                        maximizeButton_for_detachWindow.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Tab close handler. The tab's content element comes from the button Tag set in
        /// SetItemHeaderVisibility. A window with one tab ignores the click.
        /// </summary>
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ItemsSource.Count == 1)
                {
                    return;
                }

                var btn = sender as Button;
                if (btn.Tag != null)
                {
                    var item = btn.Tag as FrameworkElement;
                    RemoveTab(item);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// ItemsSource, RegionTypeList and the MenuContext list in Tag are parallel, so a tab must
        /// be removed at the same index from all three. For example, with tabs [A, B, C], removing
        /// B gives index 1, and position 1 is dropped from each list.
        /// </summary>
        private void RemoveTab(FrameworkElement item)
        {
            try
            {
                // The same one-tab guard as the click handler, so callers other than the close
                // button also cannot empty the window.
                if (ItemsSource.Count == 1)
                {
                    return;
                }
                // The index is taken before anything is removed, because every removal below
                // relies on it.
                var index = ItemsSource.IndexOf(item);
                // If the tab being closed is currently selected, the second entry of
                // list_select_view is selected first, provided more than one entry exists.
                if (index >= 0 && index == PART_TabControl.SelectedIndex && list_select_view.Count > 1)
                {
                    var tmpItem = list_select_view[1];
                    SelectWidgetTab(tmpItem);
                }
                // Subscribers get the region type, the tab element and both titles before the tab
                // is released and removed.
                Dictionary<string, object> Context = new Dictionary<string, object>();
                Context["RegionType"] = RegionTypeList[index].ToString();
                Context["FrameworkElement"] = item;
                Context["WidgetTitle"] = WidgetTitle;
                Context["MdiChildTitle"] = Title;
                var eventArgs = new EventPlatformArgs(this, guid) { Args = Context };
                closeWidgetByMdiEventPlatform.Publish(eventArgs);

                // The tab is released before it is removed from the lists.
                ReleaseTabItem(item);

                var widgetContext = this.Tag as List<MenuContext>;
                // The Tag list is edited in place, then assigned back to Tag.
                widgetContext.RemoveAt(index);
                this.Tag = widgetContext;
                RegionTypeList.RemoveAt(index);
                ItemsSource.Remove(item);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion Event Handler

        #region ContextMenu
        /// <summary>
        /// Context menu entry that returns this window from its group to its original container.
        /// </summary>
        private void MenuItem_ungrouping_Click(object sender, RoutedEventArgs e)
        {
            UnGrouping();
        }
        /// <summary>
        /// Puts every sibling that is not a group host into grouping mode, unselected. This window
        /// is then marked selected with IsGrouping2 set. The order matters because the loop also
        /// clears this window's selection.
        /// </summary>
        private void MenuItem_grouping_Click(object sender, RoutedEventArgs e)
        {
            foreach (MdiChild mdiChild in Container.Children)
            {
                if (!mdiChild.Grouping)
                {
                    mdiChild.IsGrouping = true;
                    mdiChild.IsGrouping2 = false;
                    mdiChild.IsGroupingSelected = false;
                }
            }
            IsGroupingSelected = true;
            IsGrouping2 = true;
        }

        #endregion ContextMenu

        #region Mothod
        /// <summary>
        /// Does nothing unless the window has been moved away from the container it first loaded
        /// into. Otherwise it swaps the menu entries back, then moves the window to OriContainer.
        /// Adding it there raises Loaded again.
        /// </summary>
        private void UnGrouping()
        {
            if (OriContainer != null && Container != null)
            {
                if (OriContainer != Container)
                {
                    IsGroup = false;
                    if (menuItem_grouping != null)
                    {
                        menuItem_grouping.Visibility = Visibility.Visible;
                    }
                    if (menuItem_ungrouping != null)
                    {
                        menuItem_ungrouping.Visibility = Visibility.Hidden;
                    }

                    Container.Children.Remove(this);
                    OriContainer.Children.Add(this);
                    // Focus is requested at ContextIdle, after the re-parented window has had a
                    // chance to load.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => { this.Focus(); }));
                }
            }
        }
        /// <summary>
        /// Builds a group from every sibling with IsGroupingSelected set. A new host MdiChild
        /// (Grouping = true) holds a new nested MdiContainer, and the selected windows are moved
        /// into it.
        /// </summary>
        public void AddGrouping()
        {
            var mdiContainer = new MdiContainer(true);
            mdiContainer.IsDetach = false;
            var MdiChild = new MdiChild
            {
                Grouping = true
            };

            mdiContainer.Background = new BrushConverter().ConvertFromString("#252526") as Brush;
            MdiChild.AddGroupingContainer(mdiContainer);

            var items = new List<MdiChild>();
            // -1 means "not set yet". The first selected window fills all four values, and later
            // windows only widen the box.
            double Left = -1;
            double Right = -1;
            double Top = -1;
            double Bottom = -1;
            foreach (MdiChild mdiChild in Container.Children)
            {
                if (mdiChild.IsGroupingSelected)
                {
                    items.Add(mdiChild);
                    // Example: windows spanning Left 100 to Right 300, Top 50 to Bottom 200, and
                    // Left 250 to Right 500, Top 120 to Bottom 400. The box becomes Left 100,
                    // Right 500, Top 50, Bottom 400.
                    if (Left == -1 || mdiChild.Left < Left)
                    {
                        Left = mdiChild.Left;
                    }
                    if (Right == -1 || mdiChild.Right > Right)
                    {
                        Right = mdiChild.Right;
                    }
                    if (Top == -1 || mdiChild.Top < Top)
                    {
                        Top = mdiChild.Top;
                    }
                    if (Bottom == -1 || mdiChild.Bottom > Bottom)
                    {
                        Bottom = mdiChild.Bottom;
                    }
                }
            }

            // Grouping mode is cleared on every non-host sibling before the moves, including the
            // selected ones.
            foreach (MdiChild mdiChild in Container.Children)
            {
                if (!mdiChild.Grouping)
                {
                    mdiChild.IsGrouping = false;
                    mdiChild.IsGrouping2 = false;
                    mdiChild.IsGroupingSelected = false;
                }
            }

            // Moves happen only when at least one window was selected. Otherwise the new host and
            // container are simply not added.
            if (items.Count > 0)
            {
                // The host is the bounding box plus 10 in width and 38 in height. In the example,
                // that is 410 by 388.
                MdiChild.Width = Right - Left + 10;
                MdiChild.Height = Bottom - Top + 38;
                foreach (var item in items)
                {
                    item.IsGroup = true;
                    if (item.menuItem_grouping != null)
                    {
                        item.menuItem_grouping.Visibility = Visibility.Hidden;
                    }
                    if (item.menuItem_ungrouping != null)
                    {
                        item.menuItem_ungrouping.Visibility = Visibility.Visible;
                    }
                    // The position is read before the move and then rewritten relative to the
                    // box's top-left. A window at (250, 120) ends up at (150, 70) inside the
                    // group.
                    var posX = item.Position.X;
                    var posY = item.Position.Y;
                    Container.Children.Remove(item);
                    mdiContainer.Children.Add(item);
                    item.Position = new Point(posX - Left, posY - Top);
                }
                Container.Children.Add(MdiChild);
                // The host is placed at the box's top-left, (100, 50) in the example, so the
                // grouped windows appear where they were.
                MdiChild.Position = new Point(Left, Top);
                MdiChild.Focus();
            }
        }
        /// <summary>
        /// Returns a fixed scale of 1.
        /// </summary>
        private double GetScreenScale()
        {
            return 1;
        }
        #endregion Mothod
    }
}
