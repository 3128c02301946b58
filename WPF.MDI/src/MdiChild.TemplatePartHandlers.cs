/*
 * Handles the template parts of an MDI child window: account selection, locking and filtering,
 * grouping of child windows, minimize and maximize for docked and detached windows, tab switching
 * with lazy content loading, and image capture. Choosing an account sets m_tradingAcc, raises a
 * change event, and republishes the account filter list on the Account_FilterSelectedAccount
 * channel of this child's content channel. Lock state, remembered accounts and window states are
 * kept in dictionaries keyed by this instance's hash code. Group toggles spread MdiChildGroupId
 * and GroupColorIndex across sticky siblings. Tab selection reorders list_select_view, then queues
 * LoadRealContent and tab scrolling on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using System.Windows.Threading;

namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Marks the next selection change as coming from a mouse press on the combo box.
        /// ComboBox_account_SelectionChanged reads this flag, clears it, and only then remembers
        /// the chosen account.
        /// </summary>
        private void ComboBox_account_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            b_click_ComboBox_account = true;
        }
        /// <summary>
        /// Toggles the account lock, and the combo box is enabled only while unlocked. Locking
        /// remembers the current account. Unlocking calls OnAccountUpdate instead, so the
        /// remembered key is left as it was.
        /// </summary>
        private void Grid_lock_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsLockAccount = !IsLockAccount;
            IsEnableSelectAccount = !IsLockAccount;

            // The lock state is stored under this instance's hash code, so each child keeps its
            // own entry.
            this.dict_mdi_lockAccount[this.GetHashCode()] = IsLockAccount;

            SendLockAccountEvent();

            if (IsLockAccount)
            {
                if (m_tradingAcc != null)
                {
                    // The account is remembered as "BrokerId-AccountId". For example, broker B1
                    // and account A7 give "B1-A7", the same key format used in the filter lists.
                    this.dict_mdi_account[this.GetHashCode()] = this.m_tradingAcc.BrokerId + "-" + this.m_tradingAcc.AccountId;
                }
            }
            else OnAccountUpdate();
        }
        /// <summary>
        /// Unchecking the filter clears both filter lists and publishes the now-empty list on the
        /// filter channel. When the account grid exists but is hidden, nothing is cleared or sent;
        /// a null grid does not stop the handler.
        /// </summary>
        private void CheckBox_filterAccount_Unchecked(object sender, RoutedEventArgs e)
        {
            if (grid_account != null && grid_account.Visibility != Visibility.Visible) return;

            list_filter_broker_acc.Clear();
            list_filter_broker_acc_offline.Clear();

            eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());

            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
            eventPlatformArgs.Args = list_filter_broker_acc;
            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.Account_FilterSelectedAccount);
            eventPlatform.Publish(eventPlatformArgs);
        }
        /// <summary>
        /// Rebuilds the filter from the current account and publishes it. With no account selected,
        /// the published list is empty. ComboBox_account_SelectionChanged also calls this handler
        /// with null event args, which it never reads.
        /// </summary>
        private void CheckBox_filterAccount_Checked(object sender, RoutedEventArgs e)
        {
            if (grid_account != null && grid_account.Visibility != Visibility.Visible) return;

            list_filter_broker_acc.Clear();
            list_filter_broker_acc_offline.Clear();

            if (m_tradingAcc != null)
            {
                // A ChildAccounts group contributes one key per distinct sub-account. The Contains
                // check drops repeats, so two sub-accounts that both yield "B1-A7" add one entry.
                // Any other account type adds only its own key.
                if (m_tradingAcc.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.ChildAccounts)
                {
                    foreach (var item in m_tradingAcc.SubAccounts)
                    {
                        string brokerId = item.BrokerId;
                        string accountId = item.AccountId;
                        if (!list_filter_broker_acc.Contains(brokerId + "-" + accountId)) list_filter_broker_acc.Add(brokerId + "-" + accountId);
                    }
                }
                else
                    list_filter_broker_acc.Add(m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId);
            }

            // Publishes only when both the factory and a platform for this content channel exist;
            // otherwise the rebuilt list is kept but not sent.
            if (MdiContainer.EventPlatformFactory != null)
            {
                eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                if (eventPlatform != null)
                {
                    EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                    // Args holds the list itself, so subscribers see the same List instance that
                    // later Clear calls empty.
                    eventPlatformArgs.Args = list_filter_broker_acc;
                    eventPlatformArgs.SetChannel(EventPlatformChannelEnum.Account_FilterSelectedAccount);
                    eventPlatform.Publish(eventPlatformArgs);
                }
            }
        }
        /// <summary>
        /// Reads the new account from the selected item's Tag, announces the change, refreshes an
        /// active filter, and remembers the account only when the user picked it with the mouse.
        /// </summary>
        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (grid_account != null && grid_account.Visibility != Visibility.Visible) return;

            // Reset first, so an empty selection or an item without a Tag leaves no current
            // account.
            m_tradingAcc = null;
            if (comboBox_account.SelectedIndex >= 0)
            {
                ComboBoxItem comboBoxItem = comboBox_account.SelectedItem as ComboBoxItem;
                if (comboBoxItem.Tag != null)
                {
                    m_tradingAcc = comboBoxItem.Tag as TradingAccount;
                }
            }
            // The change event goes out before the filter is refreshed, so listeners get the new
            // account before the filter list that depends on it.
            SendChangeAccountEvent();

            // The filter is rebuilt only when the filter checkbox is shown and checked, so it
            // follows the newly selected account.
            if (checkBox_filterAccount != null && checkBox_filterAccount.Visibility == Visibility.Visible)
            {
                if (checkBox_filterAccount.IsChecked == true)
                {
                    CheckBox_filterAccount_Checked(checkBox_filterAccount, null);
                }
            }

            // Programmatic selection changes skip this block, so only user choices overwrite the
            // remembered account. The flag is cleared even when no account resolved.
            if (b_click_ComboBox_account)
            {
                b_click_ComboBox_account = false;
                if (m_tradingAcc != null)
                {
                    this.dict_mdi_account[this.GetHashCode()] = this.m_tradingAcc.BrokerId + "-" + this.m_tradingAcc.AccountId;
                }
                
            }
        }

        /// <summary>
        /// When this child's group button becomes hidden and GetGroupOtherChildren finds no
        /// remaining members, the button is unchecked, which runs GroupButton_Unchecked. Detached
        /// children are ignored.
        /// </summary>
        private void GroupButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsDetach) return;
            if ((bool)e.NewValue == false)
            {
                ToggleButton b = sender as System.Windows.Controls.Primitives.ToggleButton;
                if (b != null && b.Visibility != Visibility.Visible)
                {
                    List<MdiChild> groupSlaves = GetGroupOtherChildren(true);

                    if (groupSlaves.Count == 0)
                    {
                        b.IsChecked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Starts a group only from an ungrouped child. It takes the next container-wide color
        /// index, uses this child's guid as the group id, and checks the group button of every
        /// sticky child whose visible button differs. Ungrouped children adopt the group id and
        /// color first.
        /// </summary>
        private void GroupButton_Checked(object sender, RoutedEventArgs e)
        {
            if (IsDetach) return;

            if (string.IsNullOrEmpty(this.MdiChildGroupId) == false) return;
            // The color index is shared through the container. For example, if
            // Container.GroupColorIndex is 2, it becomes 3, and this group's buttons show 3.
            Container.GroupColorIndex++;
            this.GroupColorIndex = Container.GroupColorIndex;
            this.MdiChildGroupId = guid.ToString();

            List<MdiChild> allMdiChild = GetAllStickyChildren();
            ToggleButton b = sender as ToggleButton;
            b.Content = this.GroupColorIndex;
            foreach (MdiChild child in allMdiChild)
            {
                if (child.groupButton != null && child.groupButton.Visibility == Visibility.Visible)
                {
                    if (child.groupButton.IsChecked != b.IsChecked)
                    {
                        if (string.IsNullOrEmpty(child.MdiChildGroupId))
                        {
                            child.MdiChildGroupId = this.MdiChildGroupId;
                            child.GroupColorIndex = this.GroupColorIndex;
                            child.groupButton.Content = this.GroupColorIndex;
                        }
                        // Setting IsChecked raises the child's own Checked handler. Because that
                        // child already has a group id, the handler returns at its empty-id check
                        // instead of starting another group.
                        child.groupButton.IsChecked = b.IsChecked;
                    }
                }
            }
        }
        /// <summary>
        /// Dissolves this child's group. A detached child only drops its id. Otherwise every other
        /// member is ungrouped and unchecked, maximized members go back to Normal, and then this
        /// child does the same before all group buttons are refreshed.
        /// </summary>
        private void GroupButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsDetach)
            {
                this.MdiChildGroupId = "";
                return;
            }

            if (string.IsNullOrEmpty(this.MdiChildGroupId) == true) return;

            List<MdiChild> allMdiChild = GetGroupOtherChildren(false);

            foreach (MdiChild child in allMdiChild)
            {
                // The id is cleared before unchecking, so the child's own Unchecked handler stops
                // at its empty-id check and does not walk the group again.
                child.MdiChildGroupId = "";
                child.groupButton.IsChecked = false;

                if (child.WindowState == WindowState.Maximized)
                {
                    // LockWindowSizeOnce is raised just before the state change it accompanies,
                    // the same pattern this file uses for every grouped state change.
                    child.LockWindowSizeOnce = true;
                    child.WindowState = WindowState.Normal;
                }
            }

            this.MdiChildGroupId = "";

            if (WindowState == WindowState.Maximized)
            {
                LockWindowSizeOnce = true;
                WindowState = WindowState.Normal;
            }

            // Runs only after every member's id is cleared, so the refresh sees the group as fully
            // dissolved.
            UpdateAllGroupButton();
        }
        private void Border_grouping_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsGroupingSelected = !IsGroupingSelected;
        }
        /// <summary>
        /// Leaves grouping mode. Only children whose Grouping is false have their grouping-mode and
        /// selection flags cleared; the others keep theirs.
        /// </summary>
        private void Btn_grouping_cancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (MdiChild mdiChild in Container.Children)
            {
                if (mdiChild.Grouping == false)
                {
                    mdiChild.IsGrouping = false;
                    mdiChild.IsGrouping2 = false;
                    mdiChild.IsGroupingSelected = false;
                }
            }
        }
        private void Btn_grouping_ok_Click(object sender, RoutedEventArgs e)
        {
            AddGrouping();
        }
        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_attach_Click(menuItem_attach, null);
        }
        private void DetachButton_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_detach_Click(null,null);
        }
        /// <summary>
        /// Toggles maximize for a detached window. A grouped DetachWindow scales the whole group to
        /// the screen's working area while keeping relative placement. A single DetachWindow fills
        /// the working area. Any other host window simply flips between Maximized and Normal.
        /// </summary>
        private void MaximizeButton_for_detachWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDetach)
                {
                    DetachWindow detachWindow = System.Windows.Window.GetWindow(this) as DetachWindow;
                    if (detachWindow != null)
                    {
                        #region group
                        if (detachWindow.IsGroupDetachWindow)
                        {
                            // The remaining windows of the group are moved together with this one,
                            // so the group keeps its layout.
                            List<DetachWindow> groupChildWindow = detachWindow.GetGroupOtherWindow(false);
                            if (detachWindow.WindowState == WindowState.Normal)
                            {
                                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(
                                new System.Windows.Interop.WindowInteropHelper(detachWindow).Handle);
                                double windowScale = Common.GetScreenScale1();

                                // The group's combined bounds are taken before any window moves,
                                // so every window is scaled against the same reference rectangle.
                                Rect previousGroupBoundRect = detachWindow.GetGroupBoundRect();

                                // These factors stretch the group bounds to the working area. For
                                // example, bounds 800x600 on a 1600x1200 working area give scaleX
                                // 2 and scaleY 2.
                                double scaleX = screen.WorkingArea.Width / previousGroupBoundRect.Width;
                                double scaleY = screen.WorkingArea.Height / previousGroupBoundRect.Height;
                                foreach (DetachWindow item in groupChildWindow)
                                {
                                    item.WindowState = WindowState.Maximized;
                                    // The normal bounds are saved before moving, so the restore
                                    // branch can put each window back exactly.
                                    item.WindowNormalHeight = item.Height;
                                    item.WindowNormalWidth = item.Width;
                                    item.WindowNormalLeft = item.Left;
                                    item.WindowNormalTop = item.Top;

                                    // Maps a window's offset within the group bounds onto the
                                    // working area, then applies windowScale. With bounds left
                                    // 100, scaleX 2, working area X 0 and windowScale 1, a window
                                    // at left 300 moves to 0 + (300 - 100) * 2 = 400.
                                    item.Left = screen.WorkingArea.X * windowScale + (item.Left - previousGroupBoundRect.Left) * scaleX * windowScale;
                                    item.Top = screen.WorkingArea.Y * windowScale + (item.Top - previousGroupBoundRect.Top) * scaleY * windowScale;

                                    // Width and height grow by the same factors, so a 200-wide
                                    // window becomes 400 wide in the example above.
                                    item.Width *= scaleX * windowScale;
                                    item.Height *= scaleY * windowScale;
                                }
                                detachWindow.WindowState = WindowState.Maximized;
                                detachWindow.WindowNormalHeight = detachWindow.Height;
                                detachWindow.WindowNormalWidth = detachWindow.Width;
                                detachWindow.WindowNormalLeft = detachWindow.Left;
                                detachWindow.WindowNormalTop = detachWindow.Top;
                                detachWindow.Left = screen.WorkingArea.X * windowScale + (detachWindow.Left - previousGroupBoundRect.Left) * scaleX * windowScale;
                                detachWindow.Top = screen.WorkingArea.Y * windowScale + (detachWindow.Top - previousGroupBoundRect.Top) * scaleY * windowScale;

                                detachWindow.Height *= scaleY * windowScale;
                                detachWindow.Width *= scaleX * windowScale;
                            }
                            else
                            {
                                // Restores every group window, and then this one, to the bounds
                                // saved when the group was maximized.
                                foreach (DetachWindow item in groupChildWindow)
                                {
                                    item.WindowState = WindowState.Normal;
                                    item.Height = item.WindowNormalHeight;
                                    item.Width = item.WindowNormalWidth;
                                    item.Left = item.WindowNormalLeft;
                                    item.Top = item.WindowNormalTop;
                                }
                                detachWindow.WindowState = WindowState.Normal;
                                detachWindow.Height = detachWindow.WindowNormalHeight;
                                detachWindow.Width = detachWindow.WindowNormalWidth;
                                detachWindow.Left = detachWindow.WindowNormalLeft;
                                detachWindow.Top = detachWindow.WindowNormalTop;
                            }
                        }
                        #endregion
                        else
                        {
                            if (detachWindow.WindowState == WindowState.Normal)
                            {
                                // The screen is found from this window's handle, so maximizing
                                // fills the monitor the window is on rather than the primary one.
                                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(
                                new System.Windows.Interop.WindowInteropHelper(detachWindow).Handle);
                                double windowScale = Common.GetScreenScale1();

                                // The current bounds are saved for the restore branch before the
                                // window is resized.
                                detachWindow.WindowNormalHeight = detachWindow.Height;
                                detachWindow.WindowNormalWidth = detachWindow.Width;
                                detachWindow.WindowNormalLeft = detachWindow.Left;
                                detachWindow.WindowNormalTop = detachWindow.Top;

                                detachWindow.WindowState = WindowState.Maximized;
                                // The window is sized explicitly to the working area scaled by
                                // windowScale, in addition to setting the state to Maximized.
                                detachWindow.Height = screen.WorkingArea.Height * windowScale;
                                detachWindow.Width = screen.WorkingArea.Width * windowScale;
                                detachWindow.Left = screen.WorkingArea.X * windowScale;
                                detachWindow.Top = screen.WorkingArea.Y * windowScale;
                            }
                            else
                            {
                                detachWindow.WindowState = WindowState.Normal;
                                detachWindow.Height = detachWindow.WindowNormalHeight;
                                detachWindow.Width = detachWindow.WindowNormalWidth;
                                detachWindow.Left = detachWindow.WindowNormalLeft;
                                detachWindow.Top = detachWindow.WindowNormalTop;
                            }
                        }
                    }
                    else
                    {
                        // Runs when the host window is not a DetachWindow; it simply flips between
                        // Maximized and Normal.
                        Window window = System.Windows.Window.GetWindow(this);
                        if (window.WindowState == WindowState.Maximized)
                        {
                            window.WindowState = WindowState.Normal;
                        }
                        else
                        {
                            window.WindowState = WindowState.Maximized;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while resizing is logged and the window is left as it was at the
                // point of failure.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// A double-click on the bottom resize edge moves the child to Y 0, keeps its X, and
        /// stretches it to the container height minus the top panel. For example, a 900 container
        /// with a 40 top panel gives 860. Group members ignore the double-click.
        /// </summary>
        private void ResizeBottom_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsGroupMdiChild) return;
            if (Container != null && Container.WindowCanvas != null)
            {
                Position = new Point(Position.X, 0);
                this.Height = (Container.ActualHeight - Container.TopPanel.ActualHeight);
            }
        }
        /// <summary>
        /// Behaves the same as the bottom-edge double-click: moves to the top of the container and
        /// takes the full available height.
        /// </summary>
        private void ResizeTop_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsGroupMdiChild) return;
            if (Container != null && Container.WindowCanvas != null)
            {
                Position = new Point(Position.X, 0);
                this.Height = (Container.ActualHeight - Container.TopPanel.ActualHeight);
            }
        }
        /// <summary>
        /// Switches the mask from search to its normal mask state, then resets the mask content if
        /// it supports IMdiChildAppendContent. Errors from the reset are swallowed.
        /// </summary>
        private void Border_search_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsMask = true;
            IsMaskSearch = false;

            // Called on the UI thread, Dispatcher.Invoke runs the reset synchronously before the
            // handler returns.
            base.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    IMdiChildAppendContent maskContent = this.MaskContent as IMdiChildAppendContent;
                    if (maskContent != null) maskContent.ResetState();
                }
                catch (Exception) { }
            }));
        }
        /// <summary>
        /// Unchecks every account menu item, empties both filter lists, restores the menu's normal
        /// brush, publishes the empty filter, and refreshes the accounts shown in the title.
        /// </summary>
        private void MenuItem_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in list_account_menuItem)
            {
                item.IsChecked = false;
            }
            list_filter_broker_acc.Clear();
            list_filter_broker_acc_offline.Clear();

            menuItem_filterAccount.Foreground = brush_menuItem;

            eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());

            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
            eventPlatformArgs.Args = list_filter_broker_acc;
            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.Account_FilterSelectedAccount);
            eventPlatform.Publish(eventPlatformArgs);

            ShowTitleAccounts();
        }
        private void BaseBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void BaseBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows the selected-title text found in the template. The separator is shown only when
        /// the title part exists too; a missing part is skipped.
        /// </summary>
        public void ShowSelectedTitle()
        {
            TextBlock headerSeparator = (TextBlock)Template.FindName("Header_separator", this);
            TextBlock headerTitle = (TextBlock)Template.FindName("Header_selectedTitle", this);
            
            if (headerTitle != null)
            {
                headerTitle.Visibility = Visibility.Visible;
                if (headerSeparator != null)
                {
                    headerSeparator.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Opens the button's context menu on an ordinary click. Marking the event handled keeps
        /// the click from bubbling to parent elements.
        /// </summary>
        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.ContextMenu != null) btn.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Handles a tab switch. It clears the region type when nothing is selected, ignores a
        /// reselect of the same index, moves the selected view to the front of list_select_view,
        /// and queues content loading and tab scrolling on the dispatcher.
        /// </summary>
        private void PART_TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (PART_TabControl.SelectedIndex < 0)
                {
                    // Resetting old_SelectedIndex to -1 makes the next real selection pass the
                    // same-index check below.
                    SelectedRegionType = null;
                    old_SelectedIndex = -1;
                    return;
                }

                //有些控制項易撐開Layout(TreeView)
                //在點選Tree時就會撐開Layout，為避免MdiChild不斷Resize(加Layout會造成Tree取消點選，又會觸發Active導致無法點選)
                //只在點選別的TabItem時才重畫

                if (old_SelectedIndex == PART_TabControl.SelectedIndex) return;

                old_SelectedIndex = PART_TabControl.SelectedIndex;

                //place RegionType at first
                if (RegionTypeList != null && RegionTypeList.Count - 1 >= PART_TabControl.SelectedIndex) SelectedRegionType = RegionTypeList[PART_TabControl.SelectedIndex];

                if (last_selectedIndex != PART_TabControl.SelectedIndex)
                {
                    ClearSettingItem();
                    FrameworkElement itemsSource_selectedItem = (FrameworkElement)PART_TabControl.SelectedItem;
                    // Remove then insert at the front keeps each view in the list once, most
                    // recent first. For example, [A, B, C] with C selected becomes [C, A, B]. A
                    // placeholder widget is listed through its RealContent instead of itself.
                    list_select_view.Remove(itemsSource_selectedItem);
                    var tempWidget = itemsSource_selectedItem as ITempWidget;
                    if (tempWidget != null)
                    {
                        list_select_view.Remove(tempWidget.RealContent);
                        if (list_select_view.Count == 0)
                            list_select_view.Add(tempWidget.RealContent);
                        else
                            list_select_view.Insert(0, tempWidget.RealContent);
                    }
                    else if (list_select_view.Count == 0)
                        list_select_view.Add(itemsSource_selectedItem);
                    else
                        list_select_view.Insert(0, itemsSource_selectedItem);
                }
                else
                    last_selectedIndex = PART_TabControl.SelectedIndex;
                
                // The follow-up work is queued rather than run inline, so the selection change
                // finishes before content is swapped and the strip is scrolled.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(()=> {
                    try
                    {
                        // A minimized child skips loading and scrolling.
                        if (this.WindowState == WindowState.Minimized) return;

                        LoadRealContent();

                        int itemIndex = PART_TabControl.SelectedIndex;
                        double viewWidth = PART_TabControl.ActualWidth;
                        // barIndex sums the widths of the tabs left of the selected one, so
                        // scrolling to it brings the selected tab to the left edge. Tabs 80 and
                        // 100 wide put tab 2 at offset 180. Tabs without a generated container add
                        // nothing.
                        double barIndex = 0;
                        for (int i = 0; i < itemIndex; i++)
                        {
                            FrameworkElement temp = (FrameworkElement)this.ItemsSource[i];
                            TabItem tabItem = PART_TabControl.ItemContainerGenerator.ContainerFromItem(temp) as TabItem;
                            if (tabItem != null) barIndex += tabItem.ActualWidth;
                        }
                        ScrollViewer scrollViewer = PART_TabControl.Template.FindName("scv", PART_TabControl) as ScrollViewer;
                        if (scrollViewer != null)
                        {
                            // Removing before adding keeps exactly one wheel subscription, however
                            // many times the selection changes.
                            PART_TabControl.PreviewMouseWheel -= PART_TabControl_PreviewMouseWheel;
                            PART_TabControl.PreviewMouseWheel += PART_TabControl_PreviewMouseWheel;
                            scrollViewer.ScrollToHorizontalOffset(barIndex);
                        }
                        
                        SendFilterAccountEvent();
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ErrorCode, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ErrorCode, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Turns the mouse wheel into horizontal scrolling of the tab strip while the pointer is
        /// over it. A delta of 120 moves the offset 120 to the left, and a delta of -120 moves it
        /// right.
        /// </summary>
        private void PART_TabControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = PART_TabControl.Template.FindName("scv", PART_TabControl) as ScrollViewer;
            if (scrollViewer != null && scrollViewer.IsMouseOver)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            }
        }

        /// <summary>
        /// Returns true when it swaps a placeholder for its real content, or when it hands the
        /// selected content's channel to the title. It returns false when nothing applies or an
        /// exception is logged.
        /// </summary>
        public bool LoadRealContent()
        {
            try
            {
                if (this.PART_TabControl != null && this.PART_TabControl.SelectedIndex >= 0)
                {
                    FrameworkElement selectedItem = PART_TabControl.SelectedItem as FrameworkElement;
                    int selectedItemIndex = this.ItemsSource.IndexOf(selectedItem);

                    var tempWidget = selectedItem as ITempWidget;

                    if (tempWidget != null)
                    {
                        // The swap runs only while the real content is not yet in ItemsSource, so
                        // repeated calls never insert it twice.
                        if (!this.ItemsSource.Contains(tempWidget.RealContent))
                        {
                            tempWidget.SetNewTabParameterToContent();

                            var menuContext = this.Tag as List<MenuContext>;
                            // The Tag menu-context list and RegionTypeList are replaced at the
                            // same index, keeping both aligned with the tabs.
                            menuContext.RemoveAt(selectedItemIndex);
                            menuContext.Insert(selectedItemIndex, tempWidget.RealMenuContext);
                            this.Tag = menuContext;

                            this.RegionTypeList.RemoveAt(selectedItemIndex);
                            this.RegionTypeList.Insert(selectedItemIndex, tempWidget.RealMenuContext.RegionType);
                            
                            // Add, then Move, places the real content at the placeholder's index.
                            // For example, [X, T, Y] with T at 1 becomes [X, T, Y, R], then [X, R,
                            // T, Y], and after removing T, [X, R, Y].
                            this.ItemsSource.Add(tempWidget.RealContent);

                            int lastIndex = this.ItemsSource.Count - 1; //tempWidget.RealContent
                            this.ItemsSource.Move(lastIndex, selectedItemIndex);

                            // The real content is selected before the placeholder is removed, so
                            // the tab control always has a valid item selected.
                            this.PART_TabControl.SelectedItem = tempWidget.RealContent;

                            var selectContent = tempWidget.RealContent as IChannelObject;
                            if (selectContent != null)
                            {
                                // The title takes the real content's channel at once, so it can
                                // receive events on that channel early.
                                var titleContent = this.TitleContent as IChannelObject;
                                if (titleContent != null) titleContent.SetChannelId(selectContent.GetChannelId());

                            }

                            this.ItemsSource.Remove(selectedItem);


                            return true;
                        }
                    }//,提前設Channel讓Title能夠及早收到Channel 
                    else
                    {
                      

                        // For ordinary content the title gets the channel now. It is checked again
                        // at ContextIdle and updated if the content's channel changed in the
                        // meantime.
                        var selectContent = selectedItem as IChannelObject;
                        if (selectContent != null)
                        {
                            var titleContent = this.TitleContent as IChannelObject;
                            if (titleContent != null)
                            {
                                var ch = selectContent.GetChannelId();
                                titleContent.SetChannelId(ch);
                                this.Dispatcher.InvokeAsync(new Action(() =>
                                {
                                    if(ch != selectContent.GetChannelId()) titleContent.SetChannelId(selectContent.GetChannelId());

                                }), DispatcherPriority.ContextIdle);
                                return true;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ErrorCode, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return false;
        }

        /// <summary>
        /// Renders the control at 96 DPI into a PNG held in memory and returns it as an Image.
        /// Width and height are truncated to whole pixels. On any failure the error is logged and
        /// an Image without a Source is returned.
        /// </summary>
        public static System.Windows.Controls.Image CaptureImage(FrameworkElement control)
        {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();

            try
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)control.ActualWidth, (int)control.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(control);
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(rtb));
                MemoryStream stream = new MemoryStream();
                png.Save(stream);

                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = stream;
                img.EndInit();
                image.Source = img;
            }
            catch(Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ErrorCode, "MdiChild",
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return image;
        }

        /// <summary>
        /// The first frame's bitmap is enlarged by the MdiChild's Left and Top, so the rendered
        /// area includes its offset. A child 400 wide at Left 50 gives a 450-pixel-wide frame.
        /// </summary>
        public static System.Drawing.Image CaptureImage2(FrameworkElement control, FrameworkElement control2 = null)
        {
            System.Drawing.Image retImg = null;

            try
            {
                PngBitmapEncoder png = new PngBitmapEncoder();

                if (control != null)
                {
                    MdiChild obj = control as MdiChild;

                    if (obj != null)
                    {
                        RenderTargetBitmap rtb = new RenderTargetBitmap((int)control.ActualWidth + (int)obj.Left, (int)control.ActualHeight + (int)obj.Top, 96, 96, PixelFormats.Pbgra32);
                        rtb.Render(control);
                        png.Frames.Add(BitmapFrame.Create(rtb));
                    }
                }

                if (control2 != null)
                {
                    RenderTargetBitmap rtb2 = new RenderTargetBitmap((int)control2.ActualWidth, (int)control2.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    rtb2.Render(control2);
                    png.Frames.Add(BitmapFrame.Create(rtb2));
                }
                // The stream is not disposed here, because System.Drawing.Image.FromStream needs
                // its stream to stay open for the image's lifetime.
                MemoryStream stream = new MemoryStream();
                BitmapEncoder encoder = png;
                if (png.Frames.Count > 1)
                {
                    encoder = new TiffBitmapEncoder();
                    foreach (BitmapFrame frame in png.Frames) encoder.Frames.Add(frame);
                }
                encoder.Save(stream);

                // Each supplied control becomes its own frame; a single frame is saved as PNG and
                // two frames as TIFF. A null control, or one that is not an MdiChild, adds no
                // frame, and failures return null.
                retImg = System.Drawing.Image.FromStream(stream);
            }
            catch(Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ErrorCode, "MdiChild",
                   new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return retImg;
        }

        /// <summary>
        /// Any mouse press on the child marks it as Focused.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focused = true;
        }

        /// <summary>
        /// Toggles minimize. A detached child minimizes its host window. A minimized docked child
        /// is restored with its group, back to maximized or normal as before. Otherwise the child
        /// and its group shrink to a title strip, with each state recorded in dict_mdi_winState.
        /// </summary>
        public void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.isDetach)
            {
                Window.GetWindow(this).WindowState = WindowState.Minimized;
                return;
            }
            else
            {

                StackPanel StackPanel_addButton = (StackPanel)Template.FindName("stackPanel_addButton", this);
                if (WindowState == WindowState.Minimized)
                {
                    // A child that was maximized before minimizing is animated back to its saved
                    // maximized rectangle, together with the rest of its group.
                    if (previousWindowState == WindowState.Maximized)
                    {
                        foreach (MdiChild item in GetGroupOtherChildren(false))
                        {
                            dict_mdi_winState[item.GetHashCode()] = WindowState.Maximized;
                            item.LockWindowSizeOnce = true;
                            item.WindowState = WindowState.Maximized;
                            item.BeginAnimation(new Point(item.maximizedDimension.X, item.maximizedDimension.Y), item.maximizedDimension.Width, item.maximizedDimension.Height, 1.0, 400);
                        }
                        dict_mdi_winState[this.GetHashCode()] = WindowState.Maximized;
                        LockWindowSizeOnce = true;
                        WindowState = WindowState.Maximized;
                        this.BeginAnimation(new Point(this.maximizedDimension.X, this.maximizedDimension.Y), this.maximizedDimension.Width, this.maximizedDimension.Height, 1.0, 400);
                    }
                    else
                    {
                        foreach (MdiChild item in GetGroupOtherChildren(false))
                        {
                            dict_mdi_winState[item.GetHashCode()] = WindowState.Normal;
                            item.WindowState = WindowState.Normal;
                        }
                        dict_mdi_winState[this.GetHashCode()] = WindowState.Normal;
                        WindowState = WindowState.Normal;
                    }


                    // The title content saved when minimizing is put back, and the add-button
                    // panel is shown again.
                    if (titleContentControl != null) this.TitleContent = titleContentControl;
                    if (StackPanel_addButton != null)
                    {
                        StackPanel_addButton.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    double minX = 0;
                    // The minimized strip is 180 wide and 29 high, placed at 80% of the free width
                    // at Y 0. For example, a 1180 container gives X = (1180 - 180) * 0.8 = 800. A
                    // negative result is clamped to 0.
                    double maxX = Container.ActualWidth - 180;

                    maxX *= 0.8;

                    if (maxX < 0) maxX = 0;

                    Point point = new Point(maxX, minX);

                    double width = 180;
                    double height = 29;
                    double opacity = 0.0;

                    foreach (MdiChild item in GetGroupOtherChildren(false))
                    {
                        dict_mdi_winState[item.GetHashCode()] = WindowState.Minimized;
                        item.LockWindowSizeOnce = true;
                        item.WindowState = WindowState.Minimized;

                        item.BeginAnimation(point, width, height, opacity, 400);
                    }

                    dict_mdi_winState[this.GetHashCode()] = WindowState.Minimized;
                    LockWindowSizeOnce = true;
                    WindowState = WindowState.Minimized;
                    // When the animation ends, a child that is not part of a group refreshes all
                    // group buttons.
                    this.BeginAnimation(point, width, height, opacity, 400, new Action(() => 
                    {
                        if(IsGroupMdiChild == false) UpdateAllGroupButton();
                        
                    }));

                    if (TitleContent != null)
                    {
                        // The title content is saved before clearing TitleContent, so restoring
                        // from minimized can put it back.
                        titleContentControl = TitleContent as ContentControl;
                    }
                    TitleContent = null;
                    if (StackPanel_addButton != null)
                    {
                        StackPanel_addButton.Visibility = Visibility.Hidden;
                    }
                }
            }
            // The event args are null when this is called from code, so there is nothing to mark
            // handled.
            if (e != null)
                e.Handled = true;
        }
        /// <summary>
        /// Toggles between Maximized and Normal, unless the current tab's menu context disables
        /// maximizing or the child is detached. The first context is used when no tab is selected.
        /// Leaving minimized puts the saved title content back, and the add-button panel is shown
        /// in either case.
        /// </summary>
        public void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            List<MenuContext> badgers = this.Tag as List<MenuContext>;
            int selectedIndex = PART_TabControl.SelectedIndex;

            if (badgers != null)
            {
                if (selectedIndex < 0)
                {
                    if(!badgers[0].EnableMaximize) return;
                }
                else
                {
                    if(!badgers[selectedIndex].EnableMaximize) return;
                }
            }
            if (this.isDetach) return;

            if (WindowState == WindowState.Minimized && titleContentControl != null)
                this.TitleContent = titleContentControl;
            if (WindowState == WindowState.Maximized)
            {
                // The new state is recorded under this instance's hash code before it is applied,
                // matching the minimize handler.
                dict_mdi_winState[this.GetHashCode()] = WindowState.Normal;
                WindowState = WindowState.Normal;
            }
            else
            {
                dict_mdi_winState[this.GetHashCode()] = WindowState.Maximized;
                WindowState = WindowState.Maximized;
            }

            StackPanel StackPanel_addButton = (StackPanel)Template.FindName("stackPanel_addButton", this);
            if (StackPanel_addButton != null)
            {
                StackPanel_addButton.Visibility = Visibility.Visible;
            }
            if (e != null)
                e.Handled = true;
        }
    }
}
