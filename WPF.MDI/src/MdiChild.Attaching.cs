/*
 * Moves this child between a separate DetachWindow and its original MdiContainer, and handles the
 * tab-picker menu, the add-tab button and group focus. AttachWindow queues the detach window's
 * close and unhooks Win_Closed inside that queued call, so closing for a reattach does not dispose
 * the tab content. It then puts the child back into ori_mdiContainer while invisible and restores
 * thumb and button state from the ori_ fields. Size and position are restored in a ContextIdle
 * callback before the child is made visible again. Btn_add_Click either publishes an add-tab
 * request through SendAddNewTab or shows the mask content instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using I4Framework;

namespace WPF.MDI
{
    public partial class MdiChild : Control, Puzzle.Predefine.Interfaces.IMdiWindow
    {
        /// <summary>
        /// win is the DetachWindow that currently holds this child. Its close is queued at Normal
        /// priority, so it runs after this method returns, when the child has already been moved
        /// out of the window's container.
        /// </summary>
        private void AttachWindow(DetachWindow win)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Removing the handler before Close keeps Win_Closed from running for this
                        // close, which would otherwise dispose every disposable tab item of a
                        // child that is being kept.
                        win.Closed -= Win_Closed;
                        win.Close();
                    }
                    catch (Exception ex_c)
                    {
                        TCoreAPI.Logger.Exception(this, ex_c);
                    }
                }));

                this.SizeChanged += MdiChild_SizeChanged;
                // The detach flags are cleared and full-screen-height fitting is turned off before
                // the child changes parent.
                this.isDetach = false;
                this.IsFitScreenHeight = false;
                this.detach_win = null;

                (win.contentControl.Content as MdiContainer).Children.Remove(this);
                // The child was just removed from the detach window's MdiContainer, because a WPF
                // element can have only one logical parent. Opacity 0 keeps it hidden in
                // ori_mdiContainer until the ContextIdle callback restores its size and position.
                this.Opacity = 0;
                ori_mdiContainer.Children.Add(this);
                ori_mdiContainer.ActiveMdiChild = null;
                LockWindowSizeOnce = true;
                WindowState = WindowState.Normal;

                // Publishes this child on updateOpenedWidgetItemByMdiPlatform after the move back
                // into the container.
                this.updateOpenedWidgetItemByMdiPlatform.Publish(this);

                #region Re-enable drag resizing.
                // FindName returns null when the template has no part with that name, so each of
                // the eight thumbs is checked before it is set back to ori_drag_enable.
                var leftThumb = this.Template.FindName("ResizeLeft", this) as Thumb;
                var topLeftThumb = this.Template.FindName("ResizeTopLeft", this) as Thumb;
                var topThumb = this.Template.FindName("ResizeTop", this) as Thumb;
                var topRightThumb = this.Template.FindName("ResizeTopRight", this) as Thumb;
                var rightThumb = this.Template.FindName("ResizeRight", this) as Thumb;
                var bottomRightThumb = this.Template.FindName("ResizeBottomRight", this) as Thumb;
                var bottomThumb = this.Template.FindName("ResizeBottom", this) as Thumb;
                var bottomLeftThumb = this.Template.FindName("ResizeBottomLeft", this) as Thumb;

                if (leftThumb != null) { leftThumb.IsEnabled = this.ori_drag_enable; }
                if (topLeftThumb != null) { topLeftThumb.IsEnabled = this.ori_drag_enable; }
                if (topThumb != null) { topThumb.IsEnabled = this.ori_drag_enable; }
                if (topRightThumb != null) { topRightThumb.IsEnabled = this.ori_drag_enable; }
                if (rightThumb != null) { rightThumb.IsEnabled = this.ori_drag_enable; }
                if (bottomRightThumb != null) { bottomRightThumb.IsEnabled = this.ori_drag_enable; }
                if (bottomThumb != null) { bottomThumb.IsEnabled = this.ori_drag_enable; }
                if (bottomLeftThumb != null) { bottomLeftThumb.IsEnabled = this.ori_drag_enable; }
                #endregion

                // ContextIdle priority is lower than layout and render, so this runs after the
                // re-added child has been laid out. The detach and setting buttons are shown and
                // attach is collapsed. In a single-widget app the maximize buttons and the attach
                // menu item are left as they are.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (this.minimizeButton != null) { this.minimizeButton.Visibility = this.ori_visibility_minimizeButton; }
                        if (this.maximizeButton != null && !MdiChild.bSingleWidgetApp)
                        { this.maximizeButton.Visibility = this.ori_visibility_maximizeButton; }
                        if (this.maximizeButton_for_detachWindow != null && !MdiChild.bSingleWidgetApp)
                        { this.maximizeButton_for_detachWindow.Visibility = Visibility.Collapsed; }
                        if (this.closeButton != null) { this.closeButton.Visibility = this.ori_visibility_closeButton; }
                        if (this.attachButton != null) { this.attachButton.Visibility = Visibility.Collapsed; }
                        if (this.detachButton != null) { this.detachButton.Visibility = Visibility.Visible; }
                        if (this.menuItem_detach != null) { this.menuItem_detach.Visibility = Visibility.Visible; }
                        if (this.menuItem_detachTopmost != null) { this.menuItem_detachTopmost.Visibility = Visibility.Visible; }
                        // attachButton was collapsed a few lines above, so the attach menu item
                        // ends up collapsed too whenever both exist.
                        if (this.menuItem_attach != null && this.attachButton != null && !MdiChild.bSingleWidgetApp)
                        { this.menuItem_attach.Visibility = this.attachButton.Visibility; }
                        if (this.menuItem_topmost != null) { this.menuItem_topmost.Visibility = Visibility.Collapsed; }
                        if (this.menuitem_autoHideTitle != null) { this.menuitem_autoHideTitle.Visibility = Visibility.Visible; }
                        if (this.settingButton != null) { this.settingButton.Visibility = Visibility.Visible; }

                        #region Restore size.
                        // Only positive stored sizes are applied. For example, an AttachHeight of
                        // 0.0 leaves Height as it is, while 300.0 sets it.
                        if (win.AttachHeight > 0.0) { this.Height = win.AttachHeight; }
                        if (win.AttachWidth > 0.0) { this.Width = win.AttachWidth; }
                        #endregion

                        #region Restore Location
                        this.Position = new Point(this.ori_mdichild_position.X, this.ori_mdichild_position.Y);
                        #endregion

                        // The child is made visible only after size and position are set, so the
                        // user does not see it jump.
                        this.Opacity = 1;
                        this.Focus();

                        UpdateAllGroupButton();
                    }
                    catch (Exception) { }
                }));

                // These run at once, not inside the queued callback, so header and tab colour
                // switch to the docked look before the size is restored.
                this.SetCustomHeader(false);
                this.SetTabItemColor(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Processing, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing when already detached. Otherwise it opens a non-topmost detach window and
        /// refreshes the group buttons.
        /// </summary>
        private void MenuItem_detach_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsDetach)
            {
                return;
            }

            this.AddDetachWindow(true, false);

            UpdateAllGroupButton();
        }

        /// <summary>
        /// Same guard as the plain detach item, but passes true as the second argument to
        /// AddDetachWindow.
        /// </summary>
        private void MenuItem_detachTopmost_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsDetach)
            {
                return;
            }

            this.AddDetachWindow(true, true);
        }

        /// <summary>
        /// The clicked MenuItem's Tag carries the DetachWindow to leave. If the sender is not a
        /// MenuItem, nothing is attached, but the group buttons are still refreshed.
        /// </summary>
        private void MenuItem_attach_Click(object sender, RoutedEventArgs e)
        {
            DetachWindow win = null;
            MenuItem mi = sender as MenuItem;

            if (mi != null)
            {
                win = (mi).Tag as DetachWindow;
                this.AttachWindow(win);
            }

            UpdateAllGroupButton();
        }

        /// <summary>
        /// Handles a close that did not come through AttachWindow, because AttachWindow unhooks
        /// this handler first. It clears detach_win, disposes and logs every tab item that
        /// implements IDisposable, and then activates the owner window if it is still loaded.
        /// </summary>
        private void Win_Closed(object sender, EventArgs e)
        {
            try
            {
                this.detach_win = null;

                DetachWindow win = sender as DetachWindow;

                if (this.PART_TabControl != null)
                {
                    foreach (FrameworkElement item in this.PART_TabControl.Items)
                    {
                        var un = item as IDisposable;

                        if (un != null)
                        {
                            un.Dispose();
                            Func.SystemLogger(Define.LogStatus.Disposed, this, "[Win_Closed] Dispose " + un.ToString() + " " + un.GetHashCode());
                        }
                    }
                }

                if (win.Owner != null)
                {
                    Window owner = win.Owner;
                    if (owner != null && owner.IsLoaded) { owner.Activate(); }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The context menu is rebuilt on every click from ItemsSource, so it always lists the
        /// current tabs, using each item's Tag text as its header.
        /// </summary>
        private void Btn_tab_select_Click(object sender, RoutedEventArgs e)
        {

            Button btn = sender as Button;

            if (btn.ContextMenu != null)
            {
                btn.ContextMenu.Items.Clear();

                foreach (FrameworkElement item in this.ItemsSource)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = item.Tag.ToString();
                    mi.Tag = item;
                    mi.IsCheckable = true;
                    mi.Click += new RoutedEventHandler(MenuItem_Click);

                    btn.ContextMenu.Items.Add(mi);

                    // Items.Count - 1 is the index of the entry just added, which lines up with
                    // the tab index. For example, with SelectedIndex 2 the third entry is checked.
                    if (this.PART_TabControl.SelectedIndex == (btn.ContextMenu.Items.Count - 1))
                    {
                        mi.IsChecked = true;
                    }
                }
                btn.ContextMenu.IsOpen = true;
            }

            // Marking the click handled stops it from bubbling to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// The menu item's Tag is the tab element. It is selected only if it is still in
        /// ItemsSource and is not already the selected item.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            FrameworkElement child = mi.Tag as FrameworkElement;

            if (this.ItemsSource.Contains(child))
            {
                if (this.PART_TabControl.SelectedItem != child)
                {
                    this.PART_TabControl.SelectedItem = child;
                }
            }
        }

        /// <summary>
        /// this.Tag holds a list of MenuContext indexed in step with the tabs, and the entry at
        /// SelectedIndex decides the path. A PositionTrackerView with StartUpParam "1", or an empty
        /// MdiChildMaskRegionType, publishes the add request directly. Anything else shows the mask
        /// instead.
        /// </summary>
        private void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Puzzle.Predefine.Domains.Menu.MenuContext> menuList = this.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                int selectedIdx = this.PART_TabControl.SelectedIndex;

                if (menuList[selectedIdx].RegionType.ToString().Contains("PositionTrackerView") && StartUpParam == "1")
                {
                    SendAddNewTab(null, null, true, AddTabMode.OnlyAdd);
                    return;
                }
                else if (String.IsNullOrEmpty(menuList[selectedIdx].MdiChildMaskRegionType))
                {
                    SendAddNewTab(null, null, true, AddTabMode.OnlyAdd);
                }
                else
                {
                    // Dispatcher.Invoke is synchronous, so the mask state is set before
                    // Btn_add_Click returns.
                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        try
                        {
                            // Sets IsMask and is_from_btn_add. If MaskContent implements
                            // IMdiChildAppendContent, it is marked as a new-tab request, reset and
                            // focused.
                            this.IsMask = true;
                            this.is_from_btn_add = true;

                            var mdiChildMaskContent = this.MaskContent as Puzzle.Predefine.Interfaces.IMdiChildAppendContent;

                            if (mdiChildMaskContent != null)
                            {
                                mdiChildMaskContent.IsAddNewTab = true;
                                mdiChildMaskContent.ResetState();
                                mdiChildMaskContent.SetFocus();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Packs the selected tab's MenuContext, this child's guid, the arguments and the current
        /// detach, topmost and start-up state into ResolveWidgetData, then publishes it on
        /// addWidgetToMdiEventPlatform. When SelectedIndex is -1 the list lookup throws, the
        /// exception is swallowed and nothing is published.
        /// </summary>
        private void SendAddNewTab(object args, string tabTitle, bool isSelect, int addType)
        {
            try
            {
                List<Puzzle.Predefine.Domains.Menu.MenuContext> menuList = this.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>;
                int selectedIdx = this.PART_TabControl.SelectedIndex;

                Puzzle.Predefine.Domains.ResolveWidgetData widgetData = new Puzzle.Predefine.Domains.ResolveWidgetData
                {
                    MenuContext = menuList[selectedIdx],
                    Guid = this.guid,
                    WidgetArgs = args,
                    TabTitle = tabTitle,
                    IsSelect = isSelect,
                    AddType = addType,
                    IsDetach = IsDetach,
                    Topmost = Topmost,
                    StartUpParam = StartUpParam,
                };

                Puzzle.Predefine.Domains.EventPlatformArgs addWidgetArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, this.guid)
                {
                    Args = widgetData,
                };

                this.addWidgetToMdiEventPlatform.Publish(addWidgetArgs);
            }
            catch (Exception)
            {
            }
        }
        private void MdiChild_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focuses every other child in the group first and this child last, so this one keeps
        /// keyboard focus. IsDragOver is cleared on all of them.
        /// </summary>
        private void MdiChild_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (MdiChild item in this.GetGroupOtherChildren(false))
            {
                item.Focus();
                item.IsDragOver = false;
            }

            this.Focus();
            this.IsDragOver = false;
        }

        private void MdiChild_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
