/*
 * Implements the IMdiWindow operations that hosted widgets and the container call on an MDI child
 * window: closing the window or one tab, toggling masks, asking for a product selector, showing
 * preview boxes while minimized, sizing, filling the settings menu and routing messages to
 * channels. Tab contents live in ItemsSource, with Tag (a List<MenuContext>) and RegionTypeList
 * kept in parallel at the same indexes, and every removal path keeps those three lists aligned
 * before handing the element to ReleaseTabItem. Outgoing traffic goes through event platforms.
 * Some are fields on the class, and others are fetched per channel from
 * MdiContainer.EventPlatformFactory using the Guid of the selected content. Most public entry
 * points go through Dispatcher, either synchronously with Invoke or deferred to ContextIdle with
 * BeginInvoke, so callers on other threads can use them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Threading;
using I4Framework;
using Puzzle.Predefine.Domains.Menu;
using TCoreAPI;
using static I4Framework.Define;
using static I4Framework.Func;
using static I4Framework.Prop;
using Keys = System.Windows.Forms.Keys;
using ToolTip = System.Windows.Controls.ToolTip;


namespace WPF.MDI
{
    public partial class MdiChild : Control, Puzzle.Predefine.Interfaces.IMdiWindow
    {
        #region Predefine.Interfaces.IMdiWindow 구현부
        /// <summary>
        /// Closes this child on one of three paths, each returning early. In a single-widget app,
        /// unless the first tab is a SymbolPicker or SpreadEditor region, the whole main window
        /// closes after CloseConfirm agrees. If the child is detached, only the detached window is
        /// closed. Otherwise it tears down its tabs and leaves the container.
        /// </summary>
        public void CloseMdiWindow()
        {
            if (bSingleWidgetApp)
            {
                // In single-widget mode this relies on Tag holding at least one MenuContext. A
                // null or empty Tag throws here, since nothing in this method catches.
                var tags = Tag as List<MenuContext>;
                if (!tags[0].RegionType.ToString().Contains("SymbolPicker") && !tags[0].RegionType.ToString().Contains("SpreadEditor"))
                {
                    // A false answer from CloseConfirm cancels the close and leaves everything in
                    // place.
                    var isClose = CloseConfirm();
                    if (!isClose)
                        return;

                    // Closes the application's main window instead of this child, and the per-tab
                    // cleanup below does not run on this path.
                    Prop.MainWindow.Close();
                    return;
                }
            }

            // When detached, needRestoreMdiChild is cleared before detach_win.Close(), so any code
            // reading that flag during the close already sees it off. The cleanup below is skipped
            // here as well.
            if (isDetach && detach_win != null)
            {
                needRestoreMdiChild = false;
                detach_win.Close();
                return;
            }

            if (ItemsSource != null)
            {
                // ReleaseTabItem does not remove from ItemsSource, so enumerating it here is not
                // disturbed by the release.
                foreach (var item in ItemsSource)
                {
                    // The index comes from IndexOf, so it is the first match. RegionTypeList must
                    // be at least as long as ItemsSource for this lookup.
                    var idx = ItemsSource.IndexOf(item);
                    var param = new Dictionary<string, object>();
                    param["RegionType"] = RegionTypeList[idx].ToString();
                    param["FrameworkElement"] = item;
                    param["WidgetTitle"] = WidgetTitle;
                    param["MdiChildTitle"] = Title;
                    // The close event carries this child's own guid, not the channel of the tab
                    // being closed.
                    var eventPlatformArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, guid) { Args = param };
                    closeWidgetByMdiEventPlatform.Publish(eventPlatformArgs);

                    // Disposal of the element and its DataContext is deferred inside
                    // ReleaseTabItem, so it completes after this method returns.
                    ReleaseTabItem(item);
                }
            }
            
            TitleContent = null;
            MaskContent = null;

            // Unsubscribing stops the closed child from reacting to later add-widget, close and
            // mode-change broadcasts.
            addWidgetToMdiPlatform.Unsubscribe(OnAddWidget);
            closeMdiChildByWidgetContainerPlatform.Unsubscribe(OnCloseMdiChildByWidgetContainer);
            changeModeByWidgetContainerPlatform.Unsubscribe(OnChangeMode);

            // The Contains check makes the removal a no-op if the child was already taken out of
            // the container.
            if (Container.Children.Contains(this))
            {
                Container.Children.Remove(this);
            }

            // TrySplitGroup and then UpdateAllGroupButton run after the child has left
            // Container.Children, so both work on the remaining windows.
            TrySplitGroup();

            UpdateAllGroupButton();
        }

        /// <summary>
        /// Turns the mask off and, on a cancel that did not start from the add button, falls back
        /// to the search mask. For example, isCancel true, is_from_btn_add false and a mask region
        /// type without SymbolSearch or SpreadSelector leads to ShowSearchMask setting IsMaskSearch
        /// to true. Exceptions are swallowed.
        /// </summary>
        public void CloseMask(bool isCancel)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    IsMask = false;
                    if (isCancel && !is_from_btn_add)
                    {
                        // Like CloseMdiWindow, this needs Tag to be a non-empty List<MenuContext>.
                        // Otherwise the exception is swallowed by the outer catch and the mask
                        // stays off.
                        var menuContexts = Tag as List<MenuContext>;
                        var baseMenuContext = menuContexts[0];
                        var maskRegionType = baseMenuContext.MdiChildMaskRegionType.ToString();
                        if (!maskRegionType.Contains("SymbolSearch") && !maskRegionType.Contains("SpreadSelector"))
                        {
                            ShowSearchMask();
                        }
                    }

                    // Reset on every UI-thread pass, so the add-button flag affects only the one
                    // CloseMask call that follows it.
                    is_from_btn_add = false;
                }
                else
                {
                    // Called from another thread, the method re-enters itself synchronously on the
                    // UI thread, so the caller waits until the mask state has changed.
                    Dispatcher.Invoke(() =>
                    {
                        CloseMask(isCancel);
                    });
                }
            }
            catch (Exception)
            {

            }
        }

        public void HideSearchMask()
        {
            // Invoke is synchronous, so both flags are cleared by the time the call returns.
            Dispatcher.Invoke(() =>
            {
                IsMask = false;
                IsMaskSearch = false;
            });
        }

        public void ShowSearchMask()
        {
            Dispatcher.Invoke(() =>
            {
                // Sets only IsMaskSearch and leaves IsMask as it is.
                IsMaskSearch = true;
            });
        }

        /// <summary>
        /// Publishes a request to open the product selector, addressed with
        /// GetCurrentContentChannel so the selected tab's channel, or this child's guid, identifies
        /// the requester. The four overloads differ only in the tuple they send. The first element
        /// is a List&lt;string&gt; or a string, and there are five or six items depending on
        /// whether enableSelectAll is passed, so a receiver has to tell them apart by the tuple
        /// type.
        /// </summary>
        public void ShowProductSelector(List<string> SymbolTypeList =null, string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false)
        {
            var param = Tuple.Create(SymbolTypeList, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol, enableSelectAll);
            var eventPlatformArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, GetCurrentContentChannel()) { Args = param };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// Sends a five-item tuple without enableSelectAll, with the symbol types as a list.
        /// </summary>
        public void ShowProductSelector(List<string> SymbolTypeList=null, string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null)
        {
            var param = Tuple.Create(SymbolTypeList, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol);
            var eventPlatformArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, GetCurrentContentChannel()) { Args = param };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// Sends a six-item tuple whose first element is a single symbol-type string.
        /// </summary>
        public void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false)
        {
            var param = Tuple.Create(SymbolType, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol, enableSelectAll);
            var eventPlatformArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, GetCurrentContentChannel()) { Args = param };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// Sends a five-item tuple whose first element is a single symbol-type string, with no
        /// enableSelectAll.
        /// </summary>
        public void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null)
        {
            var param = Tuple.Create(SymbolType, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol);
            var eventPlatformArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, GetCurrentContentChannel()) { Args = param };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        public void CloseCurrentTab()
        {
            // CloseTab ignores the selected content unless it is a FrameworkElement found in
            // ItemsSource.
            CloseTab(PART_TabControl.SelectedContent);
        }

        /// <summary>
        /// Removes one tab, or closes the whole child when the removal would leave fewer tabs than
        /// the tab's MinTabCount. For example, with Count 1 and MinTabCount 1, 0 &lt; 1, so
        /// CloseMdiWindow runs. With Count 3 and MinTabCount 1, 2 &lt; 1 is false, so only that tab
        /// goes. A null Tag makes this a no-op, and exceptions are swallowed.
        /// </summary>
        public void CloseTab(object obj)
        {
            try
            {
                var tags = Tag as List<MenuContext>;
                if (tags != null)
                {
                    var item = obj as FrameworkElement;
                    if (item != null && ItemsSource.Contains(item))
                    {
                        // The index used is obj's own position in ItemsSource, which lines up with
                        // Tag and RegionTypeList.
                        var tabIndex = ItemsSource.IndexOf(item);
                        if (ItemsSource.Count - 1 < tags[tabIndex].MinTabCount)
                        {
                            this.CloseMdiWindow();
                            return;
                        }
                        // Tag and RegionTypeList are shortened at the same index before
                        // ItemsSource, so the three lists stay aligned. Tag is reassigned with the
                        // same list instance.
                        tags.RemoveAt(tabIndex);
                        this.Tag = tags;
                        RegionTypeList.RemoveAt(tabIndex);

                        // ReleaseTabItem runs before the item leaves ItemsSource, and its deferred
                        // disposal happens after this removal.
                        ReleaseTabItem(item);
                        ItemsSource.Remove(item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sizes the child to its content. Width and Height are set to NaN so layout measures the
        /// content, UpdateLayout forces that pass, and the measured ActualWidth and ActualHeight
        /// are then pinned as a fixed size. Without UpdateLayout the Actual values would still be
        /// the old size. Before the template supplies PART_TabControl, the request is only recorded
        /// in doSizeToContent.
        /// </summary>
        public void SizeToContent()
        {
            if (PART_TabControl == null)
            {
                doSizeToContent = true;
                return;
            }
            doSizeToContent = false;
            this.Dispatcher.Invoke(() =>
            {
                Width = double.NaN;
                Height = double.NaN;
                UpdateLayout();

                Width = ActualWidth;
                Height = ActualHeight;
            });
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Shows translucent outlines of where this minimized child, and its group members, would
        /// reappear. It does nothing unless the child is minimized, no boxes are showing and
        /// WindowCanvas exists, and the non-empty previewBoxes check keeps repeated calls from
        /// stacking boxes. The bounds come from originalDimension when the previous state was
        /// Normal, from maximizedDimension for a previously maximized grouped child, and otherwise
        /// from a box over the container area. Exceptions are logged.
        /// </summary>
        public void ShowPreviewBox()
        {
            try
            {
                if (previewBoxes.Count != 0 || WindowState != WindowState.Minimized || Container?.WindowCanvas == null)
                {
                    return;
                }

                List<Rect> previews = new List<Rect>();
                if (previousWindowState == WindowState.Normal)
                {
                    // A zero or negative remembered size means there are no stored bounds to
                    // preview, so nothing is drawn.
                    if (originalDimension.Width <= 0 || originalDimension.Height <= 0)
                    {
                        return;
                    }

                    // The other group members' remembered bounds are added first and this child's
                    // bounds are added last.
                    var otherGroupMdichild = GetGroupOtherChildren(false);
                    foreach (var item in otherGroupMdichild)
                    {
                        previews.Add(new Rect(item.originalDimension.Left, item.originalDimension.Top, item.originalDimension.Width, item.originalDimension.Height));
                    }

                    previews.Add(new Rect(originalDimension.Left, originalDimension.Top, originalDimension.Width, originalDimension.Height));
                }
                else
                {
                    if (IsGroupMdiChild)
                    {
                        if (maximizedDimension.Width <= 0 || maximizedDimension.Height <= 0)
                        {
                            return;
                        }

                        var otherGroupMdichild = GetGroupOtherChildren(false);
                        foreach (var item in otherGroupMdichild)
                        {
                            previews.Add(new Rect(item.maximizedDimension.Left, item.maximizedDimension.Top, item.maximizedDimension.Width, item.maximizedDimension.Height));
                        }

                        previews.Add(new Rect(maximizedDimension.Left, maximizedDimension.Top, maximizedDimension.Width, maximizedDimension.Height));
                    }
                    else
                    {
                        // The box covers the container from the canvas origin. Its height is the
                        // container's ActualHeight minus the TopPanel's ActualHeight when the
                        // container is taller than 100. For example, 800 − 40 gives 760. Otherwise
                        // the height stays 0.
                        var rect = new Rect();
                        if (Container.ActualHeight > 100)
                        {
                            if (!double.IsNaN(Container.ActualHeight) && Container.ActualHeight > 0)
                            {
                                rect.Height = Container.ActualHeight - Container.TopPanel.ActualHeight;
                            }
                            else if (!double.IsNaN(Container.Height) && Container.Height > 0)
                            {
                                rect.Height = Container.Height - Container.TopPanel.ActualHeight;
                            }
                            else if (!double.IsNaN(Container.MinHeight) && Container.MinHeight > 0)
                            {
                                rect.Height = Container.MinHeight - Container.TopPanel.ActualHeight;
                            }
                        }
                        // When the canvas is taller than the container area below the top panel,
                        // the width is ActualWidth − 14, for example 1000 gives 986. Otherwise the
                        // full ActualWidth is used.
                        if (Container.WindowCanvas.ActualHeight > Container.ActualHeight - Container.TopPanel.ActualHeight)
                        {
                            if (Container.ActualWidth - 14 > 0)
                            {
                                rect.Width = Container.ActualWidth - 14;
                            }
                        }
                        else if (Container.ActualWidth > 0)
                        {
                            rect.Width = Container.ActualWidth;
                        }

                        rect.X = 0;
                        rect.Y = 0;

                        previews.Add(rect);
                    }
                }

                // One 200 ms fade-in animation object is shared by every box built below.
                var fadeInAnimation = new DoubleAnimation
                {
                    From = 0.0,
                    To = 1.0,
                    Duration = TimeSpan.FromMilliseconds(200),
                };

                foreach (var rect in previews)
                {
                    // The border uses PreviewBorderRedGreen for both its red and green channels
                    // with blue fixed at 80. The fill has alpha 30, so the windows underneath stay
                    // visible.
                    var previewBox = new Border()
                    {
                        Width = rect.Width,
                        Height = rect.Height,
                        BorderThickness = new Thickness(1),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(PreviewBorderRedGreen, PreviewBorderRedGreen, 80)),
                        Background = new SolidColorBrush(Color.FromArgb(30, 221, 221, 100)),
                        Effect = new DropShadowEffect()
                        {
                            BlurRadius = 15,
                            ShadowDepth = 10,
                        },
                    };
                    // Each box is recorded so ClearPreviewBox can remove exactly these elements
                    // from the canvas.
                    previewBoxes.Add(previewBox);

                    // The very high z-index draws the box above the child windows that share
                    // WindowCanvas.
                    Panel.SetZIndex(previewBox, 99999);
                    Container.WindowCanvas.Children.Add(previewBox);
                    Canvas.SetLeft(previewBox, rect.X);
                    Canvas.SetTop(previewBox, rect.Y);
                    previewBox.BeginAnimation(OpacityProperty, fadeInAnimation);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, "MdiChild", e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Removes every box that ShowPreviewBox added and empties the list, which lets the next
        /// ShowPreviewBox draw again. If WindowCanvas is unavailable, it returns without touching
        /// the list.
        /// </summary>
        public void ClearPreviewBox()
        {
            try
            {
                if (previewBoxes.Count == 0 || Container?.WindowCanvas == null)
                {
                    return;
                }

                foreach (var previewBox in previewBoxes)
                {
                    Container.WindowCanvas.Children.Remove(previewBox);
                }
                previewBoxes.Clear();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Logs the requested size, then applies width before height through SetWidth and
        /// SetHeight. A failure in either is logged, not thrown.
        /// </summary>
        public void ChangeSize(double width, double height)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, $"[ChangeSize] width={width.ToString()} height={height.ToString()}");

                SetWidth(width);
                SetHeight(height);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Marshals synchronously to the UI thread and adds a tab in AddTabMode.OnlyAdd, selecting
        /// it only when isSelect is true.
        /// </summary>
        public void AddTab(object parameter, string tabTitle, bool isSelect)
        {
            Dispatcher.Invoke(() =>
            {
                SendAddNewTab(parameter, tabTitle, isSelect, AddTabMode.OnlyAdd);
            });
        }

        /// <summary>
        /// Same route as AddTab but in AddTabMode.MdiChild, and the new entry is always selected.
        /// </summary>
        public void AddMdiChild(object parameter, string tabTitle)
        {
            Dispatcher.Invoke(() =>
            {
                SendAddNewTab(parameter, tabTitle, true, AddTabMode.MdiChild);
            });
        }

        /// <summary>
        /// Strips caller-supplied entries from the settings menu, deferred to ContextIdle priority
        /// so it runs after pending layout and input work. It keeps only MenuItems tagged with the
        /// string mdichild_fixed_menuitem or carrying a DetachWindow tag, and removes separators
        /// and anything else. For example, [fixed item, Separator, custom item] becomes [fixed
        /// item].
        /// </summary>
        public void ClearSettingItem()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (settingButton != null && settingButton.ContextMenu != null)
                    {
                        // The items are copied with ToList before removal because changing Items
                        // while enumerating it would throw.
                        var tempItems = settingButton.ContextMenu.Items.Cast<object>().ToList();
                        foreach (var item in tempItems)
                        {
                            var mItem = item as MenuItem;
                            if (mItem == null || mItem.Tag == null || (mItem.Tag.ToString() != "mdichild_fixed_menuitem" && !(mItem.Tag is DetachWindow)))
                            {
                                settingButton.ContextMenu.Items.Remove(item);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Replaces the caller-supplied part of the settings menu with listMenuItem: the same
        /// cleanup as ClearSettingItem, then one Separator, then each item at font size 13. It runs
        /// deferred at ContextIdle, so the menu is not updated when this returns. Errors are
        /// swallowed.
        /// </summary>
        public void SetSettingItem(List<MenuItem> listMenuItem)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (settingButton != null && settingButton.ContextMenu != null)
                    {
                        // When the Master2_MiniMode key under WidgetsContainerControl in
                        // UserSettingINI reads empty, GetAppGlobalPermanentData is called with the
                        // default "0" before the menu is rebuilt.
                        if (string.IsNullOrEmpty(Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024)))
                            I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                        var tempItems = settingButton.ContextMenu.Items.Cast<object>().ToList();
                        foreach (var item in tempItems)
                        {
                            var mItem = item as MenuItem;
                            if (mItem == null || mItem.Tag == null || (mItem.Tag.ToString() != "mdichild_fixed_menuitem" && !(mItem.Tag is DetachWindow)))
                            {
                                settingButton.ContextMenu.Items.Remove(item);
                            }
                        }

                        settingButton.ContextMenu.Items.Add(new Separator());

                        foreach (var item in listMenuItem)
                        {
                            // A WPF element can have only one logical parent, so an item still
                            // inside another ContextMenu is detached first. Adding it while
                            // attached would throw. Parents that are not a ContextMenu are left
                            // alone.
                            if (item.Parent != null)
                            {
                                ContextMenu parentContextMenu = item.Parent as ContextMenu;
                                if (parentContextMenu != null)
                                {
                                    parentContextMenu.Items.Remove(item);
                                }
                            }
                            item.FontSize = 13;
                            settingButton.ContextMenu.Items.Add(item);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Same rebuild as SetSettingItem, but the list may mix MenuItems and Separators. MenuItems
        /// are detached from any owning ContextMenu and resized to 13. Separators are added as they
        /// are, and any other object type is skipped.
        /// </summary>
        public void SetSettingItem2(List<object> listItem)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (settingButton != null && settingButton.ContextMenu != null)
                    {
                        if (string.IsNullOrEmpty(Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024)))
                            I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                        var tempItems = settingButton.ContextMenu.Items.Cast<object>().ToList();
                        foreach (var item in tempItems)
                        {
                            var mItem = item as MenuItem;
                            if (mItem == null || mItem.Tag == null || (mItem.Tag.ToString() != "mdichild_fixed_menuitem" && !(mItem.Tag is DetachWindow)))
                            {
                                settingButton.ContextMenu.Items.Remove(item);
                            }
                        }

                        settingButton.ContextMenu.Items.Add(new Separator());

                        foreach (var item in listItem)
                        {
                            var mItem = item as MenuItem;
                            if (mItem != null)
                            {
                                if (mItem.Parent != null)
                                {
                                    ContextMenu parentContextMenu = mItem.Parent as ContextMenu;
                                    if (parentContextMenu != null)
                                    {
                                        parentContextMenu.Items.Remove(mItem);
                                    }
                                }
                                mItem.FontSize = 13;
                                settingButton.ContextMenu.Items.Add(mItem);
                            }
                            else
                            {
                                var separator = item as Separator;
                                if (separator != null)
                                {
                                    settingButton.ContextMenu.Items.Add(separator);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Publishes a message to the selected tab's own channel, synchronously on the UI thread.
        /// The channel Guid comes from the selected content if it implements IChannelObject, or
        /// else from the Content of a ContentControl wrapper. With no selection or an empty Guid,
        /// the message is dropped silently.
        /// </summary>
        public void SendMessage(Puzzle.Predefine.Domains.EventPlatformArgs eventPlatformArgs)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    if (PART_TabControl.SelectedContent == null)
                    {
                        return;
                    }
                    Guid guid = Guid.Empty;
                    var channelObject = PART_TabControl.SelectedContent as Puzzle.Predefine.Interfaces.IChannelObject;
                    if (channelObject != null)
                    {
                        guid = channelObject.GetChannelId();
                    }
                    else
                    {
                        var CC = PART_TabControl.SelectedContent as ContentControl;
                        if (CC != null)
                        {
                            var chatCompleted = CC.Content as Puzzle.Predefine.Interfaces.IChannelObject;
                            if (chatCompleted != null)
                            {
                                guid = chatCompleted.GetChannelId();
                            }
                        }
                    }
                    if (guid == Guid.Empty)
                    {
                        return;
                    }
                    // The caller's args object is modified: its Guid is overwritten with the
                    // target channel before it is published on that channel's platform.
                    eventPlatformArgs.Guid = guid;
                    MdiContainer.EventPlatformFactory.FetchEventPlatform(guid.ToString()).Publish(eventPlatformArgs);
                }
                catch (Exception e)
                {

                }
            });
        }

        /// <summary>
        /// Like SendMessage but aimed at TitleContent. It only accepts TitleContent that implements
        /// IChannelObject directly, with no ContentControl unwrapping, and drops the message
        /// otherwise.
        /// </summary>
        public void SendMessageToTitleContent(Puzzle.Predefine.Domains.EventPlatformArgs eventPlatformArgs)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    if (TitleContent == null)
                    {
                        return;
                    }
                    Guid guid = Guid.Empty;
                    var channelObject = TitleContent as Puzzle.Predefine.Interfaces.IChannelObject;
                    if (channelObject != null)
                    {
                        guid = channelObject.GetChannelId();
                    }

                    if (guid == Guid.Empty)
                    {
                        return;
                    }
                    eventPlatformArgs.Guid = guid;
                    MdiContainer.EventPlatformFactory.FetchEventPlatform(guid.ToString()).Publish(eventPlatformArgs);
                }
                catch (Exception e)
                {

                }
            });
        }

        /// <summary>
        /// Returns the selected content's channel id when that content implements IChannelObject
        /// directly. In every other case it returns this child's own guid: before the template is
        /// applied, with nothing selected, or when the content is wrapped in a ContentControl.
        /// ShowProductSelector addresses its requests with this value.
        /// </summary>
        public Guid GetCurrentContentChannel()
        {
            if (PART_TabControl != null)
            {
                if (PART_TabControl.SelectedContent == null)
                {
                    return guid;
                }
                var channelObject = PART_TabControl.SelectedContent as Puzzle.Predefine.Interfaces.IChannelObject;
                if (channelObject != null)
                {
                    return channelObject.GetChannelId();
                }
            }
            return guid;
        }

        /// <summary>
        /// Matches by reference against ItemsSource and selects the first matching position. If
        /// PART_TabControl is not yet available, nothing is selected.
        /// </summary>
        public void SelectWidgetTab(FrameworkElement view)
        {
            foreach (var item in ItemsSource)
            {
                if (view == item)
                {
                    var tidx = ItemsSource.IndexOf(item);
                    if (tidx >= 0 && PART_TabControl != null)
                    {
                        PART_TabControl.SelectedIndex = tidx;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until the template has supplied PART_TabControl.
        /// </summary>
        public object GetCurrentTabContent()
        {
            if (PART_TabControl != null)
            {
                return PART_TabControl.SelectedContent;
            }
            return null;
        }

        /// <summary>
        /// Releases a tab's element. It is removed from list_select_view at once, together with the
        /// RealContent of an ITempWidget wrapper. Disposal is deferred: a new thread calls
        /// Dispatcher.Invoke, so the disposals run on the UI thread after its current work, and
        /// this method returns without waiting.
        /// </summary>
        public void ReleaseTabItem(FrameworkElement item)
        {
            try
            {
                list_select_view.Remove(item);
                var tempWidget = item as Puzzle.Predefine.Interfaces.ITempWidget;
                if (tempWidget != null)
                {
                    list_select_view.Remove(tempWidget.RealContent);
                }
                new Thread(delegate ()
                {
                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            var myDisposable = item as IDisposable;
                            if (myDisposable != null)
                            {
                                // Before each Dispose, a Tuple(0, hash code) is published on
                                // sendProfileDataPlatform, so receivers get the same hash code
                                // that the debug log records.
                                var sendparam = new Tuple<int, int>(0, myDisposable.GetHashCode());
                                sendProfileDataPlatform.Publish(sendparam);
                                myDisposable.Dispose();
                                Func.SystemLogger(LogStatus.Debug, this, "[ReleaseTabItem] Dispose " + myDisposable.ToString() + " " + myDisposable.GetHashCode().ToString());
                            }
                            // DataContext is read at disposal time, after CloseTab has already
                            // removed the element from ItemsSource, and it is disposed separately
                            // from the element.
                            var myDisposable2 = item.DataContext as IDisposable;
                            if (myDisposable2 != null)
                            {
                                var sendparam2 = new Tuple<int, int>(0, myDisposable2.GetHashCode());
                                sendProfileDataPlatform.Publish(sendparam2);
                                myDisposable2.Dispose();
                                Func.SystemLogger(LogStatus.Debug, this, "[ReleaseTabItem] Dispose " + myDisposable2.ToString() + " " + myDisposable2.GetHashCode().ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    });
                }).Start();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public void ShowDialog(Puzzle.Predefine.Interfaces.IDialogView view)
        {
            // Dialog display is delegated entirely to the container.
            Container.ShowDialog(view);
        }

        public void SetToolWindowStyle()
        {
            // FindResource throws if no ToolMdiChild resource exists, and the as-cast leaves Style
            // null if the resource is not a Style.
            this.Style = Application.Current.FindResource("ToolMdiChild") as Style;
        }

        /// <summary>
        /// For a grouped detached window, aligns every sticky window of the same
        /// DetachWindowGroupId to detach_win's Top and Height. With no sticky windows left, it
        /// unchecks the group button instead. For example, detach_win at Top 0, Height 1040 and a
        /// member at Top 200, Height 400: the member stores 200 and 400 in its BeforeFitScreen
        /// fields, then moves to Top 0, Height 1040.
        /// </summary>
        public void ChangeDetachGroupFitScreenHeight()
        {
            if (detach_win?.IsGroupDetachWindow ?? false)
            {
                var stickyWindow = detach_win.GetAllStickyWindow();
                if (stickyWindow.Count == 0)
                {
                    detach_win.groupButton.IsChecked = false;
                    return;
                }

                foreach (var group in stickyWindow)
                {
                    if (group.IsGroupDetachWindow && group.DetachWindowGroupId == detach_win.DetachWindowGroupId)
                    {
                        // IsFitScreenHeight is copied and the pre-fit bounds are saved only when
                        // both windows host an MdiChild. The bounds are captured before Top and
                        // Height are overwritten, so they hold the pre-alignment values.
                        if (group.MdiChild != null && detach_win.MdiChild != null)
                        {
                            group.MdiChild.IsFitScreenHeight = detach_win.MdiChild.IsFitScreenHeight;
                            group.BeforeFitScreenHeight = group.ActualHeight;
                            group.BeforeFitScreenWidth = group.ActualWidth;
                            group.BeforeFitScreenTop = group.Top;
                            group.BeforeFitScreenLeft = group.Left;
                        }
                        group.Top = detach_win.Top;
                        group.Height = detach_win.Height;
                    }
                }
            }
        }
        /// <summary>
        /// Places the element as the Child of the template's ContentBorder. Without a template, the
        /// element is stored in AddGroupingContainerFrameworkElement for later use. If the template
        /// exists but ContentBorder is not found, the element is neither placed nor stored.
        /// </summary>
        public void AddGroupingContainer(FrameworkElement frameworkElement)
        {
            if (this.Template != null)
            {
                var border = (Border)Template.FindName("ContentBorder", this);
                if (border != null)
                {
                    border.Child = frameworkElement;
                }
            }
            else
            {
                AddGroupingContainerFrameworkElement = frameworkElement;
            }
        }
        #region Private
        /// <summary>
        /// Collects working-area edges from every screen through WinForms. Distinct left and right
        /// values go into list_workingArea_h and distinct top and bottom values into
        /// list_workingArea_v. The workingArea_* fields are widened toward the union of all
        /// screens. The lists are never cleared and the bounds only grow, so repeated calls just
        /// add new values. For example, screens 0–1920 and 1920–3840, both with Top 0 and Bottom
        /// 1040, give h [0, 1920, 3840] and v [0, 1040].
        /// </summary>
        private void GetAllWorkingArea()
        {
            try
            {
                int i = 0, cnt = System.Windows.Forms.Screen.AllScreens.Length;
                for (; i < cnt; i++)
                {
                    System.Drawing.Rectangle wa = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;

                    if (!list_workingArea_h.Contains(wa.Left))
                    {
                        list_workingArea_h.Add(wa.Left);
                    }
                    if (!list_workingArea_h.Contains(wa.Right))
                    {
                        list_workingArea_h.Add(wa.Right);
                    }
                    if (!list_workingArea_v.Contains(wa.Top))
                    {
                        list_workingArea_v.Add(wa.Top);
                    }
                    if (!list_workingArea_v.Contains(wa.Bottom))
                    {
                        list_workingArea_v.Add(wa.Bottom);
                    }

                    if (wa.Left < workingArea_left)
                    {
                        workingArea_left = wa.Left;
                    }
                    if (wa.Right > workingArea_right)
                    {
                        workingArea_right = wa.Right;
                    }
                    if (wa.Top < workingArea_top)
                    {
                        workingArea_top = wa.Top;
                    }
                    if (wa.Bottom > workingArea_bottom)
                    {
                        workingArea_bottom = wa.Bottom;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
