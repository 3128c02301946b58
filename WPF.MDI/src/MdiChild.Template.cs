/*
 * Wires the MDI child window's control template: when the template is applied, it looks up the
 * named template parts and stores them in fields. It then sets each part's visibility from global
 * settings, the user's settings file, the host's mode flags and the region type of the first
 * MenuContext held in Tag. Finally it subscribes the click, drag, resize and selection handlers
 * that drive the window afterwards. Several fields it sets (attachButton, detachButton, the menu
 * items, PART_TabControl) are read later in the same method, so the order of the steps decides
 * which handlers get attached. A detached window also gets its maximize button style and its
 * window title set here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using I4Framework;
using System.Windows.Data;
using TCoreAPI;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System.Linq;
using System.IO;

namespace WPF.MDI
{
    /// <summary>
    /// MdiChild
    /// </summary>
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Layout's all elements.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null when the template has no element of that name. The casts are
            // direct, so an element of another type would throw here rather than yield null.
            border_search = (Border)Template.FindName("border_search", this);
            grid_search = (Grid)Template.FindName("grid_search", this);
            settingButton = (Button)Template.FindName("SettingButton", this);
            attachButton = (Button)Template.FindName("AttachButton", this);
            detachButton = (Button)Template.FindName("DetachButton", this);
            groupButton = (System.Windows.Controls.Primitives.ToggleButton)Template.FindName("GroupButton", this);
            pinButton = (System.Windows.Controls.Primitives.ToggleButton)Template.FindName("PinButton", this);
            minimizeButton = (Button)Template.FindName("MinimizeButton", this);
            maximizeButton = (Button)Template.FindName("MaximizeButton", this);
            maximizeButton_for_detachWindow = (Button)Template.FindName("MaximizeButton_for_detachWindow", this);
            closeButton = (Button)Template.FindName("CloseButton", this);
            // A child that already belongs to a group starts with its group toggle checked and
            // labelled with the group's colour index. GroupButton_Checked is subscribed only near
            // the end of this method, so on first application this assignment does not run that
            // handler.
            if (!string.IsNullOrEmpty(MdiChildGroupId) && groupButton != null)
            {
                groupButton.IsChecked = true;
                groupButton.Content = GroupColorIndex;
            }

            // In a detached window the dedicated maximize button takes over from the normal one,
            // but only when the original maximize button was meant to be visible. Its style
            // mirrors the detach window's current state: the restore style when maximized, the
            // maximize style otherwise.
            if (isDetach)
            {
                if (detach_win != null && maximizeButton_for_detachWindow != null)
                {
                    if (ori_visibility_maximizeButton == Visibility.Visible)
                    {
                        maximizeButton_for_detachWindow.Visibility = Visibility.Visible;
                        if (maximizeButton != null)
                        {
                            maximizeButton.Visibility = Visibility.Collapsed;
                        }
                    }

                    if (detach_win.WindowState == WindowState.Maximized)
                    {
                        // Func.GetResource is asked for a named style; the 'as' cast leaves Style
                        // null if the resource is missing or is not a Style.
                        maximizeButton_for_detachWindow.Style = Func.GetResource("CommonRestoreRadialButton", null) as Style;
                    }
                    else
                    {
                        maximizeButton_for_detachWindow.Style = Func.GetResource("CommonMaximizeRadialButton", null) as Style;
                    }
                }
            }            

            // A single-widget app has no window management, so settings, attach, detach and
            // grouping are hidden, and only the pin toggle stays visible.
            if (bSingleWidgetApp == true)
            {
                if(settingButton != null)
                {
                    settingButton.Visibility = Visibility.Collapsed;
                }
                if (attachButton != null)
                {
                    attachButton.Visibility = Visibility.Collapsed;
                }

                if (detachButton != null)
                {
                    detachButton.Visibility = Visibility.Collapsed;
                }
                if (groupButton != null)
                {
                    groupButton.Visibility = Visibility.Collapsed;
                }
                if (pinButton != null)
                {
                    pinButton.Visibility = Visibility.Visible;
                }
            }

            // Tag is expected to carry the menu contexts of the hosted view; any other Tag type
            // gives null, and every rule below skips. Only the first context's RegionType is ever
            // inspected.
            var menuContexts = this.Tag as List<MenuContext>;
            // Set when the rules below hide attach and detach, so the detach setup further down
            // does not show them again.
            bool bAttachDetachHidden = false;
            // Region types are matched by substring of their string form, so any type whose name
            // contains one of these texts is caught.
            if (menuContexts != null && menuContexts.Count > 0)
            {
                // When browserMode is "0", four view kinds lose attach, detach and grouping. In
                // any other mode only the IVRankList kind does.
                if (browserMode == "0")
                {
                    if (menuContexts[0].RegionType.ToString().Contains("TVChart")
                    || menuContexts[0].RegionType.ToString().Contains("IVRankList")
                    || menuContexts[0].RegionType.ToString().Contains("OIList")
                    || menuContexts[0].RegionType.ToString().Contains("WatchListView"))
                    {
                        bAttachDetachHidden = true;
                        if (menuItem_attach != null)
                        {
                            menuItem_attach.Visibility = Visibility.Collapsed;
                        }
                        if (attachButton != null)
                        {
                            attachButton.Visibility = Visibility.Collapsed;
                        }
                        if (detachButton != null)
                        {
                            detachButton.Visibility = Visibility.Collapsed;
                        }
                        if (groupButton != null)
                        {
                            groupButton.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    if (menuContexts[0].RegionType.ToString().Contains("IVRankList")) 
                    {
                        bAttachDetachHidden = true;
                        if (menuItem_attach != null)
                        {
                            menuItem_attach.Visibility = Visibility.Collapsed;
                        }
                        if (attachButton != null)
                        {
                            attachButton.Visibility = Visibility.Collapsed;
                        }
                        if (detachButton != null)
                        {
                            detachButton.Visibility = Visibility.Collapsed;
                        }
                        if (groupButton != null)
                        {
                            groupButton.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            // Grouping is enabled only when this global value equals exactly "1". The "0" passed
            // in is what the call is given as its fallback.
            string GroupingMode = Func.GetAppGlobalPermanentData("Master2_EnableGrouping", "0", false);
            bool bEnableGrouping = (GroupingMode == "1") ? true : false;
            // The grouping confirm, cancel and panel elements are only wired when grouping is
            // enabled, so with grouping off these parts stay inert.
            if (bEnableGrouping)
            {
                Button btn_grouping_ok = (Button)Template.FindName("btn_grouping_ok", this);
                Button btn_grouping_cancel = (Button)Template.FindName("btn_grouping_cancel", this);
                Border border_grouping = (Border)Template.FindName("border_grouping", this);
                if (btn_grouping_ok != null)
                {
                    btn_grouping_ok.Click += Btn_grouping_ok_Click;
                }
                if (btn_grouping_cancel != null)
                {
                    btn_grouping_cancel.Click += Btn_grouping_cancel_Click;
                }
                if (border_grouping != null)
                {
                    border_grouping.MouseLeftButtonUp += Border_grouping_MouseLeftButtonUp;
                }
            }

            menuItem_topmost = (MenuItem)Template.FindName("menuItem_topmost", this);
            menuitem_autoHideTitle = (MenuItem)Template.FindName("menuitem_autoHideTitle", this);
            // menuItem_filterAccount is refreshed only when account filtering is switched on.
            // Otherwise the field keeps whatever it held before: null on a first application.
            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableFilterAccount", "0", false) == "1")
            {
                menuItem_filterAccount = (MenuItem)Template.FindName("menuItem_filterAccount", this);
            }
            textBlock_accounts = (TextBlock)Template.FindName("textBlock_accounts", this);
            // ShowTitleAccounts runs right after textBlock_accounts is taken from this template.
            ShowTitleAccounts();
            grid_account = (Grid)Template.FindName("grid_account", this);
            comboBox_account = (ComboBox)Template.FindName("comboBox_account", this);
            checkBox_filterAccount = (CheckBox)Template.FindName("checkBox_filterAccount", this);
            // These account handlers are attached unconditionally here, but they are detached
            // again further down for every region type that does not show the account selector.
            if (comboBox_account != null)
            {
                comboBox_account.SelectionChanged += ComboBox_account_SelectionChanged;
                comboBox_account.PreviewMouseDown += ComboBox_account_PreviewMouseDown;
            }
            if (checkBox_filterAccount != null)
            {
                checkBox_filterAccount.Checked += CheckBox_filterAccount_Checked;
                checkBox_filterAccount.Unchecked += CheckBox_filterAccount_Unchecked;
            }
            // A left-button press on the lock area is routed to
            // Grid_lock_account_MouseLeftButtonDown.
            grid_lock_account = (Grid)Template.FindName("grid_lock_account", this);
            if (grid_lock_account != null)
            {
                grid_lock_account.MouseLeftButtonDown += Grid_lock_account_MouseLeftButtonDown;
            }
            // Any exception in the attach/detach setup is logged with its message and stack trace,
            // and the method carries on. Parts assigned before the failure keep their values, and
            // later ones stay as they were.
            try
            {
                menuItem_detach = (MenuItem)Template.FindName("menuItem_detach", this);
                menuItem_detachTopmost = (MenuItem)Template.FindName("menuItem_detachTopmost", this);
                menuItem_attach = (MenuItem)Template.FindName("menuItem_attach", this);
                if (bEnableGrouping)
                {
                    // The grouping menu item is made visible only when grouping is enabled; the
                    // ungrouping item is fetched but its visibility is left to the template.
                    menuItem_grouping = (MenuItem)Template.FindName("menuItem_grouping", this);
                    if (menuItem_grouping != null)
                    {
                        menuItem_grouping.Visibility = Visibility.Visible;
                    }
                    menuItem_ungrouping = (MenuItem)Template.FindName("menuItem_ungrouping", this);
                }
                // The whole attach/detach feature is gated by this global value equalling "1".
                // When it is off, the else branch hides and then drops the related parts.
                if (I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableDetach", "0", false) == "1")
                {
                    // The window is currently detached: offer attach, hide every detach entry, and
                    // show the topmost item instead of auto-hide title.
                    if (isDetach == true)
                    {                        
                        // The mini-mode flag is read first from the user's settings file, section
                        // WidgetsContainerControl. Only if that read yields an empty string is the
                        // global value used, so a user value of "1" wins over a global "0".
                        string miniMode = TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024);
                        if (string.IsNullOrEmpty(miniMode))
                        {
                            miniMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                        }

                        if (attachButton != null)
                        {
                            // Attach is offered in non-mini mode or for a child window; in mini
                            // mode it is hidden. A single-widget app, or a view the rules above
                            // barred from attaching, keeps it hidden.
                            if (miniMode == "0" || IsChildWindow)
                            {
                                if (bSingleWidgetApp == false && !bAttachDetachHidden)
                                {
                                    attachButton.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                attachButton.Visibility = Visibility.Collapsed;
                            }
                        }
                        if (detachButton != null)
                        {
                            // Detach makes no sense for a window that is already detached, so the
                            // button and both detach menu items are collapsed.
                            detachButton.Visibility = Visibility.Collapsed;
                        }
                        if (menuItem_detach != null)
                        {
                            menuItem_detach.Visibility = Visibility.Collapsed;
                        }
                        if (menuItem_detachTopmost != null)
                        {
                            menuItem_detachTopmost.Visibility = Visibility.Collapsed;
                        }
                        if (menuItem_attach != null)
                        {
                            if (bSingleWidgetApp == false)
                            {
                                // The attach menu item simply copies whatever visibility the
                                // attach button ended with above. In a single-widget app it keeps
                                // its current visibility.
                                menuItem_attach.Visibility = attachButton.Visibility;
                            }
                            // Window.GetWindow returns the window hosting this control, which for
                            // a detached child is the detach window, or null if it is not yet in
                            // one. The attach click handler can later read it from Tag.
                            Window window = Window.GetWindow(this);
                            menuItem_attach.Tag = window;
                        }
                        if (menuItem_topmost != null)
                        {
                            menuItem_topmost.Visibility = Visibility.Visible;
                        }
                        if (menuitem_autoHideTitle != null)
                        {
                            menuitem_autoHideTitle.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        string miniMode = TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024);
                        if (string.IsNullOrEmpty(miniMode))
                        {
                            miniMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                        }

                        if (attachButton != null)
                        {
                            // Example: miniMode "1" on a window that is not a child window
                            // collapses attach. With miniMode "0" in a multi-widget app and no
                            // region-type rule, it becomes visible.
                            if (miniMode == "0" || IsChildWindow)
                            {
                                if (bSingleWidgetApp == false && !bAttachDetachHidden)
                                {
                                    attachButton.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                attachButton.Visibility = Visibility.Collapsed;
                            }
                        }
                        if (detachButton != null && !bAttachDetachHidden)
                        {
                            detachButton.Visibility = Visibility.Visible;
                        }
                        if (menuItem_detach != null)
                        {
                            menuItem_detach.Visibility = Visibility.Visible;
                        }
                        if (menuItem_detachTopmost != null)
                        {
                            menuItem_detachTopmost.Visibility = Visibility.Visible;
                        }
                        if (menuItem_attach != null)
                        {
                            if (attachButton != null && bSingleWidgetApp == false)
                            {
                                menuItem_attach.Visibility = attachButton.Visibility;
                            }
                        }
                        // A minimized docked child never shows the detach button, even when the
                        // lines above made it visible.
                        if (this.WindowState == WindowState.Minimized)
                        {
                            if (detachButton != null)
                            {
                                detachButton.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                else
                {
                    // With detach disabled globally, the parts are hidden and then the fields are
                    // cleared. The null checks further down then skip subscribing their click
                    // handlers, so these controls stay inert.
                    if (attachButton != null)
                    {
                        attachButton.Visibility = Visibility.Collapsed;
                    }
                    if (detachButton != null)
                    {
                        detachButton.Visibility = Visibility.Collapsed;
                    }
                    if (menuItem_detach != null)
                    {
                        menuItem_detach.Visibility = Visibility.Collapsed;
                    }
                    if (menuItem_detachTopmost != null)
                    {
                        menuItem_detachTopmost.Visibility = Visibility.Collapsed;
                    }
                    if (menuItem_attach != null)
                    {
                        // This copy runs before attachButton is cleared, so the menu item takes
                        // the just-collapsed visibility in a multi-widget app.
                        if (attachButton != null && bSingleWidgetApp == false)
                        {
                            menuItem_attach.Visibility = attachButton.Visibility;
                        }
                    }
                    attachButton = null;
                    detachButton = null;
                    menuItem_detach = null;
                    menuItem_detachTopmost = null;
                    menuItem_attach = null;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            // The clear-filter item's colour and click handler are set near the end of this
            // method.
            menuItem_clearFilter = (MenuItem)Template.FindName("menuItem_clearFilter", this);
            var baseBorder = (Border)Template.FindName("BaseBorder", this);
            if (baseBorder != null)
            {
                // The remove-then-add pairs keep exactly one subscription of each handler when the
                // template is applied more than once. In a single-widget app the border is
                // flattened to zero thickness and gets no mouse handlers.
                if (bSingleWidgetApp == false)
                {
                    baseBorder.MouseLeftButtonDown -= BaseBorder_MouseLeftButtonDown;
                    baseBorder.MouseLeftButtonDown += BaseBorder_MouseLeftButtonDown;
                    baseBorder.PreviewMouseDown -= BaseBorder_PreviewMouseDown;
                    baseBorder.PreviewMouseDown += BaseBorder_PreviewMouseDown;
                }
                else
                {
                    baseBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                }
            }
            PART_DockAsDocument = (Grid)Template.FindName("PART_DockAsDocument", this);
            // An existing PART_TabControl is kept. The template is searched only when the field is
            // still null, so a control assigned earlier is not replaced.
            if (PART_TabControl == null)
            {
                PART_TabControl = (TabControl)Template.FindName("PART_TabControl", this);
            }
            if (PART_TabControl != null)
            {
                // The child's ItemsSource is handed to the tab control through
                // PersistTabBehavior's attached SetItemsSource rather than through the tab
                // control's own ItemsSource. Custom header, tab colour and multi-line layout are
                // applied right after, with the tabs already populated.
                WPF.MDI.Behavior.PersistTabBehavior.SetItemsSource(this.PART_TabControl, ItemsSource);
                PART_TabControl.MouseLeave += PART_TabControl_MouseLeave;
                PART_TabControl.SelectionChanged += PART_TabControl_SelectionChanged;
                SetCustomHeader(false);
                SetTabItemColor(false);
                SetTabMultiLine();
            }
            if (PART_TabControl != null)
            {
                // With exactly one tab, that tab is selected so its content shows without a click.
                // With zero or several tabs the selection is left as is.
                if (PART_TabControl.Items.Count == 1)
                {
                    PART_TabControl.SelectedIndex = 0;
                }

                // A single-widget app hides every tab header. It does this with an item container
                // style that collapses each TabItem, and it also hides the add-tab button panel.
                if (bSingleWidgetApp == true)
                {
                    Style style = new Style();
                    style.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Collapsed));
                    PART_TabControl.ItemContainerStyle = style;
                    StackPanel stackPanel_addButton = (StackPanel)Template.FindName("stackPanel_addButton", this);
                    if (stackPanel_addButton != null)
                    {
                        stackPanel_addButton.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Both icon paths are built by plain concatenation onto AppRootPath, so AppRootPath
            // must end with a path separator for these files to be found.
            string sPath_CustomScreenshot = I4Framework.Prop.AppRootPath + "zh-CHS\\Dictionaries\\Images\\FlashOrderBox.png";
            string sPath_CombatFlash = I4Framework.Prop.AppRootPath + "zh-CHS\\Dictionaries\\Images\\CombatFlash.png";
            // hasRegionType guards every RegionType check below against an empty list or a null
            // region type.
            bool hasRegionType = menuContexts != null && menuContexts.Count > 0 && menuContexts[0].RegionType != null;
            bool customIconShown = false;
            if (hasRegionType)
            {
                // Flash order box and spread trade views replace the whole text header with an
                // image when the image file exists. customIconShown then makes them skip the
                // CombatFlash and account-selector branch below. If the file is missing they fall
                // through to that branch like any other view.
                if (menuContexts[0].RegionType.ToString().Contains("FlashOrderBox") || menuContexts[0].RegionType.ToString().Contains("SpreadTrade"))
                {
                    if (System.IO.File.Exists(sPath_CustomScreenshot) == true)
                    {
                        TextBlock Header = (TextBlock)Template.FindName("Header", this);
                        TextBlock Header_separator = (TextBlock)Template.FindName("Header_separator", this);
                        TextBlock Header_selectedTitle = (TextBlock)Template.FindName("Header_selectedTitle", this);

                        Header.Visibility = Visibility.Collapsed;
                        Header_separator.Visibility = Visibility.Collapsed;
                        Header_selectedTitle.Visibility = Visibility.Collapsed;

                        ShowIcon = true;
                        Icon = Func.GetImageFromFile(this, sPath_CustomScreenshot, System.Drawing.Imaging.ImageFormat.Png, true);
                        customIconShown = true;
                    }
                }
            }
            if (!customIconShown)
            {
                // A CombatFlash view keeps its text header, shifted 5 units right, and shows its
                // own icon beside it, but only when the image file exists.
                if (hasRegionType && menuContexts[0].RegionType.ToString().Contains("CombatFlash") && System.IO.File.Exists(sPath_CombatFlash) == true)
                {
                    TextBlock Header = (TextBlock)Template.FindName("Header", this);
                    Header.Margin = new Thickness(5, 0, 0, 0);
                    ShowIcon = true;
                    Icon = Func.GetImageFromFile(this, sPath_CombatFlash, System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    // Only option-chain, stock-quote and futures-grid views and the order widgets
                    // (order ticket, flash order box and its lite form, spread trade), which take
                    // their account from it, show the account selector; all others detach the
                    // account handlers attached earlier in this method.
                    if (hasRegionType
                        && (menuContexts[0].RegionType.ToString().Contains("OptionChains")
                        || menuContexts[0].RegionType.ToString().Contains("StockQuote")
                        || menuContexts[0].RegionType.ToString().Contains("FuturesMarketGrid")
                        || menuContexts[0].RegionType.ToString().Contains(".OrderTicketView")
                        || menuContexts[0].RegionType.ToString().Contains(".FlashOrderBox")
                        || menuContexts[0].RegionType.ToString().Contains("SpreadTrade.Views.SpreadTradeView")))
                    {
                        // Only the account grid is made visible here; the handlers on the combo
                        // box and check box were already attached above.
                        if (grid_account != null)
                        {
                            grid_account.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Removing the handlers attached earlier in this method leaves these
                        // controls present but without effect for this view.
                        if (comboBox_account != null)
                        {
                            comboBox_account.SelectionChanged -= ComboBox_account_SelectionChanged;
                            comboBox_account.PreviewMouseDown -= ComboBox_account_PreviewMouseDown;
                        }
                        if (checkBox_filterAccount != null)
                        {
                            checkBox_filterAccount.Checked -= CheckBox_filterAccount_Checked;
                            checkBox_filterAccount.Unchecked -= CheckBox_filterAccount_Unchecked;
                        }
                    }

                    // The selected-tab title is tracked only when no custom TitleContent is
                    // supplied, because a custom title replaces the text header.
                    if (TitleContent == null)
                    {
                        TextBlock Header = (TextBlock)Template.FindName("Header", this);
                        TextBlock Header_separator = (TextBlock)Template.FindName("Header_separator", this);
                        TextBlock Header_selectedTitle = (TextBlock)Template.FindName("Header_selectedTitle", this);
                        if (Header_selectedTitle != null)
                        {
                            // This value-changed handler is tied to the text block's loaded
                            // lifetime: removed when it unloads and added again when it loads.
                            DependencyPropertyDescriptor textDescriptor = DependencyPropertyDescriptor.FromProperty
                                (TextBlock.TextProperty, typeof(TextBlock));
                            // The handler re-checks TitleContent and titleContentControl on each
                            // change, so it goes quiet once either is set. Example: Header shows
                            // "Quote" and the selected title changes to "AAPL". With
                            // RegionTypeGroup set, Title becomes "AAPL". Without it, "AAPL" is
                            // shown after a separator unless the window is minimized. An empty
                            // selected title, or one equal to Header's text, collapses both.
                            EventHandler onSelectedTitleChanged = (sender, args) =>
                                {
                                    if (TitleContent == null && titleContentControl == null)
                                    {
                                        if (!string.IsNullOrEmpty(Header_selectedTitle.Text) && Header != null && Header.Text != Header_selectedTitle.Text)
                                        {
                                            if(!string.IsNullOrEmpty(RegionTypeGroup))
                                            {
                                                Title = Header_selectedTitle.Text;
                                            }
                                            else
                                            {
                                                // The flag records that the selected title should be
                                                // shown even while minimized hides it, so that the
                                                // state is kept once the window is restored.
                                                need_show_Header_selectedTitle = true;
                                                if (WindowState != WindowState.Minimized)
                                                {
                                                    Header_selectedTitle.Visibility = Visibility.Visible;
                                                    if (Header_separator != null)
                                                    {
                                                        Header_separator.Visibility = Visibility.Visible;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            need_show_Header_selectedTitle = false;
                                            Header_selectedTitle.Visibility = Visibility.Collapsed;
                                            if (Header_separator != null)
                                            {
                                                Header_separator.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                    }
                                };
                            // DependencyPropertyDescriptor.AddValueChanged keeps a strong
                            // reference to the handler, so the subscription is tied to load state.
                            textDescriptor.AddValueChanged(Header_selectedTitle, onSelectedTitleChanged);
                            Header_selectedTitle.Unloaded += (s, a) => textDescriptor.RemoveValueChanged(Header_selectedTitle, onSelectedTitleChanged);
                            Header_selectedTitle.Loaded += (s, a) =>
                            {
                                textDescriptor.RemoveValueChanged(Header_selectedTitle, onSelectedTitleChanged);
                                textDescriptor.AddValueChanged(Header_selectedTitle, onSelectedTitleChanged);
                            };
                        }
                    }
                }
            }
            // Sizing to content runs only after all visibility rules above are applied, so hidden
            // header parts do not count toward the measured size.
            if (doSizeToContent)
            {
                SizeToContent();
            }
            if (settingButton != null)
            {
                settingButton.Click += SettingButton_Click;
            }
            // attachButton and detachButton are null here when the detach feature is disabled, so
            // no click handlers are attached in that case.
            if (attachButton != null)
            {
                attachButton.Click += AttachButton_Click;
                // A docked child never shows the attach button, whatever the visibility rules
                // above decided; only a detached window can offer attach.
                if (!isDetach)
                {
                    attachButton.Visibility = Visibility.Collapsed;
                }
            }
            if (detachButton != null)
            {
                detachButton.Click += DetachButton_Click;
            }
            if (minimizeButton != null)
            {
                minimizeButton.Click += minimizeButton_Click;
            }
            if (maximizeButton != null)
            {
                maximizeButton.Click += maximizeButton_Click;
            }
            if (maximizeButton_for_detachWindow != null)
            {
                maximizeButton_for_detachWindow.Click += MaximizeButton_for_detachWindow_Click;
            }
            if (closeButton != null)
            {
                closeButton.Click += closeButton_Click;
            }
            if (menuItem_clearFilter != null)
            {
                menuItem_clearFilter.Foreground = brush_menuItem;
                menuItem_clearFilter.Click += MenuItem_clearFilter_Click;
            }
            // The same rule holds for the menu: attach is hidden unless detached. The
            // remove-then-add keeps a single Click subscription across repeated template
            // applications.
            if (menuItem_attach != null)
            {
                if (!isDetach)
                {
                    menuItem_attach.Visibility = Visibility.Collapsed;
                }


                menuItem_attach.Click -= MenuItem_attach_Click;
                menuItem_attach.Click += MenuItem_attach_Click;
            }
            if (menuItem_detach != null)
            {
                // Outside a detached window the detach item is forced visible here; inside one it
                // keeps the collapsed state set earlier.
                if (!isDetach)
                {
                    menuItem_detach.Visibility = Visibility.Visible;
                }
                menuItem_detach.Click -= MenuItem_detach_Click;
                menuItem_detach.Click += MenuItem_detach_Click;
            }
            if (border_search != null)
            {
                border_search.MouseLeftButtonUp += Border_search_MouseLeftButtonUp;
            }
            dragThumb = (System.Windows.Controls.Primitives.Thumb)Template.FindName("DragThumb", this);
            if (dragThumb != null)
            {
                // Two DragStarted handlers run in subscription order: the shared Thumb_DragStarted
                // first, then the drag-specific one. Every resize thumb below follows the same
                // pattern.
                dragThumb.DragStarted += Thumb_DragStarted;
                dragThumb.DragStarted += dragThumb_DragStarted;
                dragThumb.DragDelta += dragThumb_DragDelta;
                dragThumb.DragCompleted += dragThumb_DragCompleted;

                // Double-clicking the title bar means different things by host. In a detached
                // window it fits the screen height when IsFitScreenHeight is set; otherwise it
                // clicks the detach maximize button, if visible. When docked, a minimized window
                // goes to the minimize handler, and a normal or maximized one goes to the maximize
                // handler.
                dragThumb.MouseDoubleClick += (sender, e) =>
                {
                    if (isDetach)
                    {
                        if (IsFitScreenHeight && detach_win != null)
                        {
                            detach_win.FitScreenHeight();
                        }
                        else
                        {
                            if (maximizeButton_for_detachWindow != null && maximizeButton_for_detachWindow.Visibility == Visibility.Visible)
                            {
                                // The maximize click is deferred to ContextIdle so it runs after
                                // the current double-click input has been processed, not in the
                                // middle of it.
                                this.Dispatcher.BeginInvoke(
                                    DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        MaximizeButton_for_detachWindow_Click(sender, null);
                                    }));
                            }
                        }
                    }
                    else
                    {
                        if (WindowState == WindowState.Minimized)
                        {
                            minimizeButton_Click(null, null);
                        }
                        else if (WindowState == WindowState.Normal)
                        {
                            maximizeButton_Click(null, null);
                        }
                        else if (WindowState == WindowState.Maximized)
                        {
                            maximizeButton_Click(null, null);
                        }
                    }
                    // Marking the event handled stops the double click from routing further up the
                    // tree.
                    e.Handled = true;
                };
                dragThumb.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    // Pressing on the title bar focuses the child and raises IsMouseCapture until
                    // the button is released.
                    Focus();
                    IsMouseCapture = true;
                };
                dragThumb.PreviewMouseLeftButtonUp += (sender, e) =>
                {
                    IsMouseCapture = false;
                };
            }
            System.Windows.Controls.Primitives.Thumb resizeLeft = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeLeft", this);
            System.Windows.Controls.Primitives.Thumb resizeTopLeft = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeTopLeft", this);
            System.Windows.Controls.Primitives.Thumb resizeTop = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeTop", this);
            System.Windows.Controls.Primitives.Thumb resizeTopRight = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeTopRight", this);
            System.Windows.Controls.Primitives.Thumb resizeRight = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeRight", this);
            System.Windows.Controls.Primitives.Thumb resizeBottomRight = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeBottomRight", this);
            System.Windows.Controls.Primitives.Thumb resizeBottom = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeBottom", this);
            System.Windows.Controls.Primitives.Thumb resizeBottomLeft = (System.Windows.Controls.Primitives.Thumb)Template.FindName("ResizeBottomLeft", this);
            // Each edge thumb pairs the shared drag-start handler with its own start, delta and
            // completion handlers. Only the top and bottom edges also react to a double click.
            if (resizeLeft != null)
            {
                resizeLeft.DragStarted += Thumb_DragStarted;
                resizeLeft.DragStarted += ResizeLeft_DragStarted;
                resizeLeft.DragDelta += ResizeLeft_DragDelta;
                resizeLeft.DragCompleted += Resize_DragCompleted;
            }
            if (resizeTop != null)
            {
                resizeTop.DragStarted += Thumb_DragStarted;
                resizeTop.DragStarted += ResizeTop_DragStarted;
                resizeTop.DragDelta += ResizeTop_DragDelta;
                resizeTop.DragCompleted += Resize_DragCompleted;
                resizeTop.MouseDoubleClick += ResizeTop_MouseDoubleClick;
            }
            if (resizeRight != null)
            {
                resizeRight.DragStarted += Thumb_DragStarted;
                resizeRight.DragStarted += ResizeRight_DragStarted;
                resizeRight.DragDelta += ResizeRight_DragDelta;
                resizeRight.DragCompleted += Resize_DragCompleted;
            }
            if (resizeBottom != null)
            {
                resizeBottom.DragStarted += Thumb_DragStarted;
                resizeBottom.DragStarted += ResizeBottom_DragStarted;
                resizeBottom.DragDelta += ResizeBottom_DragDelta;
                resizeBottom.DragCompleted += Resize_DragCompleted;
                resizeBottom.MouseDoubleClick += ResizeBottom_MouseDoubleClick;
            }
            if (resizeTopLeft != null)
            {
                resizeTopLeft.DragStarted += Thumb_DragStarted;
                resizeTopLeft.DragStarted += ResizeTop_DragStarted;
                resizeTopLeft.DragStarted += ResizeLeft_DragStarted;
                // A corner thumb reuses both edge handlers with the same drag arguments. Example:
                // a top-left drag of (-10, -5) passes that same delta first to the top handler and
                // then to the left handler. The container is invalidated once after both have
                // applied.
                resizeTopLeft.DragDelta += (sender, e) =>
                {
                    ResizeTop_DragDelta(null, e);
                    ResizeLeft_DragDelta(null, e);
                    Container.InvalidateSize();
                };
                resizeTopLeft.DragCompleted += Resize_DragCompleted;
            }
            if (resizeTopRight != null)
            {
                resizeTopRight.DragStarted += Thumb_DragStarted;
                resizeTopRight.DragStarted += ResizeTop_DragStarted;
                resizeTopRight.DragStarted += ResizeRight_DragStarted;
                resizeTopRight.DragDelta += (sender, e) =>
                {
                    ResizeTop_DragDelta(null, e);
                    ResizeRight_DragDelta(null, e);
                    Container.InvalidateSize();
                };
                resizeTopRight.DragCompleted += Resize_DragCompleted;
            }
            if (resizeBottomRight != null)
            {
                resizeBottomRight.DragStarted += Thumb_DragStarted;
                resizeBottomRight.DragStarted += ResizeBottom_DragStarted;
                resizeBottomRight.DragStarted += ResizeRight_DragStarted;
                resizeBottomRight.DragDelta += (sender, e) =>
                {
                    ResizeBottom_DragDelta(null, e);
                    ResizeRight_DragDelta(null, e);
                    Container.InvalidateSize();
                };
                resizeBottomRight.DragCompleted += Resize_DragCompleted;
            }
            if (resizeBottomLeft != null)
            {
                resizeBottomLeft.DragStarted += Thumb_DragStarted;
                resizeBottomLeft.DragStarted += ResizeBottom_DragStarted;
                resizeBottomLeft.DragStarted += ResizeLeft_DragStarted;
                resizeBottomLeft.DragDelta += (sender, e) =>
                {
                    ResizeBottom_DragDelta(null, e);
                    ResizeLeft_DragDelta(null, e);
                    Container.InvalidateSize();
                };
                resizeBottomLeft.DragCompleted += Resize_DragCompleted;
            }

            // Update UI state.
            MinimizeBoxValueChanged(this, new DependencyPropertyChangedEventArgs(MinimizeBoxProperty, true, MinimizeBox));
            MaximizeBoxValueChanged(this, new DependencyPropertyChangedEventArgs(MaximizeBoxProperty, true, MaximizeBox));
            CloseBoxValueChanged(this, new DependencyPropertyChangedEventArgs(CloseBoxProperty, true, CloseBox));

            // Add element on content space.
            if (AddGroupingContainerFrameworkElement != null)
            {
                // An element supplied through AddGroupingContainerFrameworkElement replaces
                // whatever the template placed in ContentBorder.
                Border ContentBorder = (Border)Template.FindName("ContentBorder", this);
                if (ContentBorder != null)
                {
                    ContentBorder.Child = (System.Windows.UIElement)this.AddGroupingContainerFrameworkElement;
                }
            }

            if (groupButton != null)
            {
                // The group toggle is collapsed here, after any earlier rule that set it. Its
                // handlers are subscribed after the IsChecked assignment near the top, so that
                // initial state does not fire GroupButton_Checked.
                groupButton.Visibility = Visibility.Collapsed;
                groupButton.Unchecked += GroupButton_Unchecked;
                groupButton.Checked += GroupButton_Checked;
                groupButton.IsVisibleChanged += GroupButton_IsVisibleChanged;
            }
            // A detached window's title is bound to the child's Title and the selected-tab text.
            // With "{0} {1}", Title "Quote" and selected text "AAPL" give the window title "Quote
            // AAPL", and it updates when either source changes.
            if (detach_win != null)
            {
                try
                {
                    TextBlock Header_selectedTitle = (TextBlock)Template.FindName("Header_selectedTitle", this);
                    if (Header_selectedTitle != null)
                    {
                        Binding child = new Binding("Title");
                        child.Source = this;
                        Binding parent = new Binding("Text");
                        parent.Source = Header_selectedTitle;
                        MultiBinding bwBindings = new MultiBinding();
                        bwBindings.StringFormat = "{0} {1}";
                        bwBindings.Bindings.Add(child);
                        bwBindings.Bindings.Add(parent);
                        detach_win.SetBinding(Window.TitleProperty, bwBindings);
                    }
                    else
                    {
                        // Without a selected-title element, or if building the binding throws, the
                        // title is copied once and does not follow later changes to Title.
                        detach_win.Title = Title;
                    }
                }
                catch (Exception)
                {

                    detach_win.Title = Title;
                }
            }
        }
    }
}
