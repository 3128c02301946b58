/*
 * Declares helper types for the MDI window and the members of MdiChild that the rest of the class
 * uses. The helpers are the add-tab mode values, closing arguments that let a widget veto a close,
 * and a tolerance compare for window edges. The tabs of a child keep three lists in the same
 * order: ItemsSource holds the widget elements, Tag holds a List of MenuContext and RegionTypeList
 * holds the view types. Dragging, reordering and splitting tabs move entries in all three
 * together. Tab titles and colours are restored from dictionaries keyed by the real widget.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WPF.MDI
{
    /// <summary>Values of the addType argument of SendAddNewTab (read by the workspace as ResolveWidgetData.AddType).</summary>
    public static class AddTabMode
    {
        /// <summary>Add the widget as a tab of the sending window.</summary>
        public const int OnlyAdd = 0;
        /// <summary>Open the widget in a new MdiChild.</summary>
        public const int MdiChild = 1;
    }

    /// <summary>Arguments of the MdiChild Closing event; a handler sets Cancel to keep the window.</summary>
    public class ClosingEventArgs : RoutedEventArgs
    {
        public ClosingEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        /// <summary>
        /// Cancel is false by default, so the window closes unless some handler sets it.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Comparison of window edges with a tolerance.</summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Two values are equal when the gap is at most the tolerance. For edges 100 and 102.5, a
        /// tolerance of 3 matches and a tolerance of 2 does not; a tolerance of 0 demands an exact
        /// match.
        /// </summary>
        public static bool AlmostEqual(this double value, double other, double tolerance)
        {
            return Math.Abs(value - other) <= tolerance;
        }
    }

    /// <summary>
    /// The fields, dependency properties, events and helpers of MdiChild that its other files use and
    /// no file declared. The properties are registered in the static constructor (MdiChild.cs).
    /// </summary>
    public partial class MdiChild
    {
        #region dependency properties and routed events (registered in the static constructor)
        /// <summary>
        /// The wrappers below only call GetValue and SetValue. Defaults, coercion and change
        /// callbacks therefore come from the registrations alone, and setting a property through a
        /// binding or style behaves the same as using the wrapper.
        /// </summary>
        public static DependencyProperty ContentProperty, ItemsSourceProperty, TitleProperty, IconProperty, ShowIconProperty,
            IsMaskProperty, IsMaskSearchProperty, IsGroupingProperty, IsGrouping2Property, IsLockAccountProperty,
            IsEnableSelectAccountProperty, IsDragMoveingProperty, IsDragMoveingTabProperty, IsDragOverProperty,
            IsDragOverDockAsDocumentProperty, ResizableProperty, CanSplitProperty, IsMouseCaptureProperty, FocusedProperty,
            MinimizeBoxProperty, MaximizeBoxProperty, CloseBoxProperty, WindowStateProperty, PositionProperty,
            TitleContentProperty, MaskContentProperty, CancelMaskCommandProperty, TopmostCommandProperty, TopmostProperty,
            AutoHideTitleCommandProperty, AutoHideTitleProperty, IsChildWindowProperty, GroupingProperty,
            IsGroupingSelectedProperty, IsGroupingSelectedCommandProperty;
        /// <summary>
        /// CloseConfirm raises Closing with ClosingEventArgs. The Closing and Closed wrappers below
        /// attach handlers to these routed events.
        /// </summary>
        public static RoutedEvent ClosingEvent, ClosedEvent;

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public ObservableCollection<FrameworkElement> ItemsSource { get { return (ObservableCollection<FrameworkElement>)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public ImageSource Icon { get { return (ImageSource)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public bool ShowIcon { get { return (bool)GetValue(ShowIconProperty); } set { SetValue(ShowIconProperty, value); } }
        public bool IsMask { get { return (bool)GetValue(IsMaskProperty); } set { SetValue(IsMaskProperty, value); } }
        public bool IsMaskSearch { get { return (bool)GetValue(IsMaskSearchProperty); } set { SetValue(IsMaskSearchProperty, value); } }
        public bool IsGrouping { get { return (bool)GetValue(IsGroupingProperty); } set { SetValue(IsGroupingProperty, value); } }
        public bool IsGrouping2 { get { return (bool)GetValue(IsGrouping2Property); } set { SetValue(IsGrouping2Property, value); } }
        public bool IsLockAccount { get { return (bool)GetValue(IsLockAccountProperty); } set { SetValue(IsLockAccountProperty, value); } }
        public bool IsEnableSelectAccount { get { return (bool)GetValue(IsEnableSelectAccountProperty); } set { SetValue(IsEnableSelectAccountProperty, value); } }
        public bool IsDragMoveing { get { return (bool)GetValue(IsDragMoveingProperty); } set { SetValue(IsDragMoveingProperty, value); } }
        public bool IsDragMoveingTab { get { return (bool)GetValue(IsDragMoveingTabProperty); } set { SetValue(IsDragMoveingTabProperty, value); } }
        public bool IsDragOver { get { return (bool)GetValue(IsDragOverProperty); } set { SetValue(IsDragOverProperty, value); } }
        public bool IsDragOverDockAsDocument { get { return (bool)GetValue(IsDragOverDockAsDocumentProperty); } set { SetValue(IsDragOverDockAsDocumentProperty, value); } }
        public bool Resizable { get { return (bool)GetValue(ResizableProperty); } set { SetValue(ResizableProperty, value); } }
        public bool CanSplit { get { return (bool)GetValue(CanSplitProperty); } set { SetValue(CanSplitProperty, value); } }
        public bool IsMouseCapture { get { return (bool)GetValue(IsMouseCaptureProperty); } set { SetValue(IsMouseCaptureProperty, value); } }
        public bool Focused { get { return (bool)GetValue(FocusedProperty); } set { SetValue(FocusedProperty, value); } }
        public bool MinimizeBox { get { return (bool)GetValue(MinimizeBoxProperty); } set { SetValue(MinimizeBoxProperty, value); } }
        public bool MaximizeBox { get { return (bool)GetValue(MaximizeBoxProperty); } set { SetValue(MaximizeBoxProperty, value); } }
        public bool CloseBox { get { return (bool)GetValue(CloseBoxProperty); } set { SetValue(CloseBoxProperty, value); } }
        public WindowState WindowState { get { return (WindowState)GetValue(WindowStateProperty); } set { SetValue(WindowStateProperty, value); } }
        public Point Position { get { return (Point)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }
        public object TitleContent { get { return GetValue(TitleContentProperty); } set { SetValue(TitleContentProperty, value); } }
        public object MaskContent { get { return GetValue(MaskContentProperty); } set { SetValue(MaskContentProperty, value); } }
        public ICommand CancelMaskCommand { get { return (ICommand)GetValue(CancelMaskCommandProperty); } set { SetValue(CancelMaskCommandProperty, value); } }
        public ICommand TopmostCommand { get { return (ICommand)GetValue(TopmostCommandProperty); } set { SetValue(TopmostCommandProperty, value); } }
        public bool Topmost { get { return (bool)GetValue(TopmostProperty); } set { SetValue(TopmostProperty, value); } }
        public ICommand AutoHideTitleCommand { get { return (ICommand)GetValue(AutoHideTitleCommandProperty); } set { SetValue(AutoHideTitleCommandProperty, value); } }
        public bool AutoHideTitle { get { return (bool)GetValue(AutoHideTitleProperty); } set { SetValue(AutoHideTitleProperty, value); } }
        public bool IsChildWindow { get { return (bool)GetValue(IsChildWindowProperty); } set { SetValue(IsChildWindowProperty, value); } }
        public bool Grouping { get { return (bool)GetValue(GroupingProperty); } set { SetValue(GroupingProperty, value); } }
        public bool IsGroupingSelected { get { return (bool)GetValue(IsGroupingSelectedProperty); } set { SetValue(IsGroupingSelectedProperty, value); } }
        public ICommand IsGroupingSelectedCommand { get { return (ICommand)GetValue(IsGroupingSelectedCommandProperty); } set { SetValue(IsGroupingSelectedCommandProperty, value); } }

        public event RoutedEventHandler Closing { add { AddHandler(ClosingEvent, value); } remove { RemoveHandler(ClosingEvent, value); } }
        public event RoutedEventHandler Closed { add { AddHandler(ClosedEvent, value); } remove { RemoveHandler(ClosedEvent, value); } }
        public event Action<WindowState, WindowState> WindowStateChanged;
        public event Action AddedToContainer;
        public event Action RemovedFromContainer;
        #endregion

        #region shared state (set in the static constructor)
        /// <summary>
        /// These fields are static, so every MdiChild in the process shares them, and a change made
        /// from one child is seen by all the others.
        /// </summary>
        public static double StickyDistance;
        public static Dictionary<int, WindowState> dict_mdi_winState;
        public static string AutoLoadWiget;
        public static bool bSingleWidgetApp;
        public static IEventPlatform sendProfileDataPlatform;
        /// <summary>
        /// The drag start point and dragged content are shared across all children, so they can
        /// hold the values of only one drag at a time.
        /// </summary>
        private static double startPointInMidChild_X, startPointInMidChild_Y;
        private static UserControl drag_content;
        private static ImageSource drawing_image, drawing_image_arrow;
        public static Point lastPosition;
        public static double positionShift;
        public static List<DetachWindow> list_all_detachWindow;
        private static SolidColorBrush brush_focus, brush_no_focus;
        private static string pid;
        private static string win_position_file;
        private static string prev_drag_win;
        private static double ori_MinWidth, ori_MinHeight;
        private static int ori_selectedInedx;
        private static double workingArea_left, workingArea_right, workingArea_top, workingArea_bottom;
        private static List<double> list_workingArea_h, list_workingArea_v;
        private static string browserMode;
        /// <summary>Red and green of the border of a minimized child's preview box.</summary>
        private const int PreviewBorderRedGreen = 160;
        #endregion

        #region template parts (found in OnApplyTemplate)
        /// <summary>
        /// These are null until OnApplyTemplate finds them, which is why the tab helpers below
        /// check PART_TabControl before using it.
        /// </summary>
        public TabControl PART_TabControl;
        private Grid PART_DockAsDocument;
        public Button attachButton, detachButton, settingButton, closeButton, maximizeButton, minimizeButton, maximizeButton_for_detachWindow;
        public ToggleButton groupButton, pinButton;
        private ComboBox comboBox_account;
        private CheckBox checkBox_filterAccount;
        private TextBlock textBlock_accounts;
        private Grid grid_account, grid_lock_account, grid_search;
        private Border border_search;
        private Thumb dragThumb;
        public MenuItem menuItem_attach, menuItem_detach, menuItem_detachTopmost, menuItem_filterAccount, menuItem_clearFilter,
            menuItem_grouping, menuItem_ungrouping, menuItem_topmost, menuitem_autoHideTitle;
        public ContentControl titleContentControl;
        #endregion

        #region state of one child
        public MdiContainer Container { get; set; }
        public MdiContainer OriContainer { get; set; }
        public static MdiContainer ori_mdiContainer { get; set; }
        public string StartUpParam { get; set; }
        public DetachWindow detach_win;
        public bool isDetach;
        /// <summary>
        /// IsDetach only wraps the public field isDetach, so setting either one has the same
        /// effect, and neither raises a change notification.
        /// </summary>
        public bool IsDetach { get { return isDetach; } set { isDetach = value; } }
        public bool IsPrepare { get; set; }
        public bool IsGroup { get; set; }
        public bool IsGroupMdiChild { get; set; }
        public int GroupColorIndex { get; set; }
        public bool IsFitScreenHeight { get; set; }
        public bool LockWindowSizeOnce { get; set; }
        public bool AdornerDragMoveMode { get; set; }
        public FrameworkElement AddGroupingContainerFrameworkElement { get; set; }
        /// <summary>
        /// Holds each tab's view type at the same index as ItemsSource. The drag and reorder code
        /// compares its Count with ItemsSource.Count before moving entries.
        /// </summary>
        public List<Type> RegionTypeList { get; set; } = new List<Type>();
        public Type SelectedRegionType { get; set; }
        public string RegionTypeGroup { get; set; }
        public string WidgetTitle { get { return widgetTitle; } set { widgetTitle = value; } }
        public WindowState NonMaximizedState { get; set; } = WindowState.Normal;
        public double MenuBarHeight { get; set; }
        /// <summary>The type name of the shown widget (for the workspace's log).</summary>
        public string ContentType { get { return (Content ?? ItemsSource?.FirstOrDefault())?.GetType().Name; } }
        public Rect originalDimension;
        public Rect maximizedDimension;
        public WindowState previousWindowState;
        public bool need_show_Header_selectedTitle;
        public bool is_from_btn_add;
        public bool doDrag;
        public bool? _canResizeGroupSameSide;
        private bool jump_out_maximized_mode;
        private bool doSizeToContent;
        private bool b_click_ComboBox_account;
        public Visibility ori_visibility_maximizeButton = Visibility.Visible, ori_visibility_minimizeButton = Visibility.Visible,
            ori_visibility_closeButton = Visibility.Visible;
        private IEventPlatform eventPlatform;
        private IEventPlatform addWidgetToMdiPlatform, closeMdiChildByWidgetContainerPlatform, changeModeByWidgetContainerPlatform,
            addWidgetToMdiEventPlatform, closeWidgetByMdiEventPlatform, setMdiChildFocusEventPlatform, closeMdiChildByMdiEventPlatform,
            updateOpenedWidgetItemByMdiPlatform, showProductSelectorWindowEventPlatform;
        private IOrderService _orderService;
        private TradingAccount m_tradingAcc;
        private ClassTypeInfo m_classTypeInfo;
        private FrameworkElement m_fromWidget;
        private TabItem obj_tabitem;
        private DataObject dragData;
        private Point tabDragStart;

        /// <summary>
        /// These edges come from Position plus the laid-out size, so Right and Bottom lag behind a
        /// new Width or Height until the next layout pass.
        /// </summary>
        public double Left { get { return Position.X; } }
        public double Top { get { return Position.Y; } }
        public double Right { get { return Position.X + ActualWidth; } }
        public double Bottom { get { return Position.Y + ActualHeight; } }
        #endregion

        /// <summary>
        /// Forwards to the other constructor with true, the same argument SplitTab passes.
        /// </summary>
        public MdiChild() : this(true) { }

        private void CancelMaskCommandExecute(object parameter)
        {
            CloseMask(true);
        }

        private void TopmostCommandExecute(object parameter)
        {
            // The toggle comes first, so SetTopmost pushes the new value to the detached window
            // and both menu checks.
            Topmost = !Topmost;
            SetTopmost();
        }

        private void AutoHideTitleCommandExecute(object parameter)
        {
            AutoHideTitle = !AutoHideTitle;
        }

        private void IsGroupingSelectedCommandExecute(object parameter)
        {
            IsGroupingSelected = !IsGroupingSelected;
        }

        /// <summary>Applies Topmost to the detached window that hosts this child.</summary>
        public void SetTopmost()
        {
            // Each target may be absent, because the child is not detached or the menu item is
            // missing from the template. A child that is not detached therefore only updates its
            // menu checks.
            if (detach_win != null) detach_win.Topmost = Topmost;
            if (menuItem_topmost != null) menuItem_topmost.IsChecked = Topmost;
            if (menuItem_detachTopmost != null) menuItem_detachTopmost.IsChecked = Topmost;
        }

        /// <summary>Asks whether the window may close; a widget may refuse through its Closing handlers.</summary>
        private bool CloseConfirm()
        {
            // The one args object passes through every Closing handler, so the last handler to
            // write Cancel decides; one handler may clear a veto set by an earlier one.
            var args = new ClosingEventArgs(ClosingEvent);
            RaiseEvent(args);
            return !args.Cancel;
        }

        private void MdiChild_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F4 closes the child, as in other MDI hosts.
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control && CloseBox)
            {
                // The modifiers must equal Control exactly, so Ctrl+Shift+F4 is ignored. A child
                // with CloseBox off ignores the key as well.
                closeButton_Click(null, null);
                e.Handled = true;
            }
        }

        private void MdiChild_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // The canvas scrolls only by the user, not when a child takes focus.
            e.Handled = true;
        }

        private void Cm_Opened(object sender, RoutedEventArgs e)
        {
            // Selecting the tab the context menu opened on makes the menu commands act on that tab
            // rather than on the previously selected one.
            ContextMenu cm = sender as ContextMenu;
            if (cm?.PlacementTarget is TabItem tabItem)
            {
                tabItem.IsSelected = true;
            }
        }

        private void PART_TabControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the tab strip clears the tab-drag flag even when no drop happened.
            IsDragMoveingTab = false;
        }

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is taken in this child's coordinates; TabItem_MouseMove measures the
            // drag distance from it.
            tabDragStart = e.GetPosition(this);
        }

        private void TabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            IsDragMoveingTab = false;
        }

        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A move with the button released clears the flag that a drag left behind.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                IsDragMoveingTab = false;
            }
        }

        /// <summary>Drags a tab out with the same data the split menu carries (read by TabItem_Drop and OnDockAsDocument2).</summary>
        private void TabItem_MouseMove(object sender, MouseEventArgs e)
        {
            TabItem item = sender as TabItem;
            // A window with a single tab cannot give one away, so a drag starts only with two or
            // more tabs.
            if (item == null || e.LeftButton != MouseButtonState.Pressed || ItemsSource == null || ItemsSource.Count < 2) return;
            Vector diff = e.GetPosition(this) - tabDragStart;
            // A drag starts once the pointer has moved at least the system drag distance on either
            // axis. With a threshold of 4, a move of (3, 5) starts one and a move of (3, 3) does
            // not.
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            FrameworkElement content = item.Content as FrameworkElement;
            int index = ItemsSource.IndexOf(content);
            List<MenuContext> contextList = Tag as List<MenuContext>;
            // The index must be valid in ItemsSource and in the MenuContext list in Tag, because
            // the data below reads that list at the index. RegionTypeList may be shorter, in which
            // case the region type is null.
            if (content == null || index < 0 || contextList == null || index >= contextList.Count) return;
            DataObject data = new DataObject();
            data.SetData("TabItem", item);
            data.SetData("TabItem_Title", content.Tag?.ToString() ?? "");
            data.SetData("TabItem_Content", content);
            data.SetData("TabItem_MenuContext", contextList[index]);
            data.SetData("TabItem_RegionType", RegionTypeList.Count > index ? RegionTypeList[index] : null);
            data.SetData("TabItem_RegionTypeGroup", RegionTypeGroup ?? "");
            data.SetData("TabItem_StartUpParam", StartUpParam ?? "");
            data.SetData("TabItem_Owner", this);
            // DoDragDrop blocks until the drop ends. The flag is therefore set only for the length
            // of the drag and is cleared afterwards, whether or not anything was dropped.
            IsDragMoveingTab = true;
            DragDrop.DoDragDrop(item, data, DragDropEffects.Move);
            IsDragMoveingTab = false;
        }

        /// <summary>A tab dropped on a tab: moved within this window, or docked here from another window.</summary>
        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            TabItem target = sender as TabItem;
            DataObject data = e.Data as DataObject;
            if (target == null || data == null || !data.GetDataPresent("TabItem_Content")) return;
            FrameworkElement content = data.GetData("TabItem_Content") as FrameworkElement;
            MdiChild from = data.GetData("TabItem_Owner") as MdiChild;
            // A tab from another window is docked here only when both windows share
            // RegionTypeGroup; otherwise the drop is ignored. In both cases e.Handled stays false.
            if (from != null && from != this)
            {
                if (RegionTypeGroup == from.RegionTypeGroup)
                {
                    OnDockAsDocument2(data, from);
                }
                return;
            }
            // In a drop within the same window, the dragged tab takes the target's place. With
            // tabs A,B,C,D, dropping A on C gives B,C,A,D, because RemoveAt followed by Insert at
            // 2 matches ObservableCollection.Move(0, 2).
            int oldIndex = ItemsSource.IndexOf(content);
            int newIndex = ItemsSource.IndexOf(target.Content as FrameworkElement);
            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex) return;
            List<MenuContext> contextList = Tag as List<MenuContext>;
            // The MenuContext list and RegionTypeList are reordered only when their counts match
            // ItemsSource; a list whose count differs is left as it is.
            if (contextList != null && contextList.Count == ItemsSource.Count)
            {
                MenuContext ctx = contextList[oldIndex];
                contextList.RemoveAt(oldIndex);
                contextList.Insert(newIndex, ctx);
            }
            if (RegionTypeList.Count == ItemsSource.Count)
            {
                Type type = RegionTypeList[oldIndex];
                RegionTypeList.RemoveAt(oldIndex);
                RegionTypeList.Insert(newIndex, type);
            }
            ItemsSource.Move(oldIndex, newIndex);
            // Selecting the new index keeps the moved tab in front.
            PART_TabControl.SelectedIndex = newIndex;
            e.Handled = true;
        }

        /// <summary>
        /// Moves the dragged tab into a new child of the same container; with <paramref name="detached"/>
        /// the caller hosts it in a window instead.
        /// </summary>
        public MdiChild SplitTab(DataObject data, bool detached)
        {
            // A window with fewer than two tabs has nothing to split. The method then returns
            // null, so callers check the result.
            if (data == null || ItemsSource == null || ItemsSource.Count < 2) return null;
            // The new child starts with an empty MenuContext list and with this child's size,
            // group and start-up parameter. It is offset by positionShift on both axes, so from
            // (100, 50) with a shift of 20 it opens at (120, 70).
            MdiChild child = new MdiChild(true)
            {
                Tag = new List<MenuContext>(),
                Width = ActualWidth,
                Height = ActualHeight,
                RegionTypeGroup = RegionTypeGroup,
                StartUpParam = StartUpParam,
                Position = new Point(Position.X + positionShift, Position.Y + positionShift)
            };
            // Without a container the new child is returned unattached, the same as in the
            // detached case; OnDockAsDocument2 still moves the tab into it.
            if (!detached && Container != null)
            {
                Container.Children.Add(child);
            }
            child.OnDockAsDocument2(data, this);
            return child;
        }

        /// <summary>Puts back the custom tab titles kept in dict_customHeader on the generated tabs.</summary>
        public void SetCustomHeader(bool clear)
        {
            if (PART_TabControl == null || ItemsSource == null) return;
            foreach (FrameworkElement element in ItemsSource)
            {
                // The generator returns null for tabs whose containers do not exist yet. Those
                // tabs are skipped and keep their header until the next call.
                TabItem tab = PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                if (tab == null) continue;
                // Entries are keyed by the real widget, so an ITempWidget and its RealContent
                // share one entry.
                FrameworkElement key = element is ITempWidget temp ? temp.RealContent : element;
                // clear removes the entry first, so the tab falls back to the title in the
                // element's Tag.
                if (clear) dict_customHeader.Remove(key);
                tab.Header = dict_customHeader.TryGetValue(key, out string header) ? header : element.Tag;
            }
        }

        /// <summary>Puts back the tab colours kept in dict_tabItemColorStatus on the generated tabs.</summary>
        public void SetTabItemColor(bool clear)
        {
            if (PART_TabControl == null || ItemsSource == null) return;
            foreach (FrameworkElement element in ItemsSource)
            {
                TabItem tab = PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                if (tab == null) continue;
                FrameworkElement key = element is ITempWidget temp ? temp.RealContent : element;
                if (clear) dict_tabItemColorStatus.Remove(key);
                if (dict_tabItemColorStatus.TryGetValue(key, out TabItemColorStatus status))
                {
                    bool selected = tab.IsSelected;
                    // The colours follow the tab's selection state at the time of the call. The
                    // method has to run again after the selection changes for a tab to switch to
                    // its other colour pair.
                    if (status.IsSetBackground) tab.Background = new SolidColorBrush(selected ? status.SelectedBackground : status.UnSelectedBackground);
                    if (status.IsSetForeground) tab.Foreground = new SolidColorBrush(selected ? status.SelectedForeground : status.UnselectedForeground);
                }
                else
                {
                    // With no stored status, ClearValue drops the local brushes so the style's
                    // colours apply again.
                    tab.ClearValue(Control.BackgroundProperty);
                    tab.ClearValue(Control.ForegroundProperty);
                }
            }
        }

        /// <summary>Lays the tab headers out on one row, or wrapped on several when isTabSingleLine is off.</summary>
        public void SetTabMultiLine()
        {
            if (PART_TabControl == null) return;
            TabPanel panel = FindTabPanel(PART_TabControl);
            if (panel != null)
            {
                // Single-line mode caps the panel height at 30, while infinity removes the cap so
                // wrapped rows can show.
                panel.MaxHeight = isTabSingleLine ? 30 : double.PositiveInfinity;
            }
        }

        private static TabPanel FindTabPanel(DependencyObject parent)
        {
            // This is a depth-first search of the visual tree that returns the first TabPanel it
            // finds. It finds nothing before the template is applied.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is TabPanel panel) return panel;
                TabPanel found = FindTabPanel(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The value of the set nearest to number (double.MaxValue when the set is empty).</summary>
        private static double FindCloset(IEnumerable<double> set, double number)
        {
            // Starting at double.MaxValue lets the first value win its comparison, and ties keep
            // the earlier value. The set {10, 20, 30} with 24 gives 20, and {10, 20} with 15 gives
            // 10.
            double closest = double.MaxValue;
            foreach (double value in set)
            {
                if (Math.Abs(value - number) < Math.Abs(closest - number)) closest = value;
            }
            return closest;
        }

        /// <summary>Animates the child to a position and size (NaN keeps the current size), then runs completed.</summary>
        public void BeginAnimation(Point position, double width, double height, double opacity, int milliseconds, Action completed = null)
        {
            // A zero or negative duration applies every value at once and runs completed
            // synchronously.
            if (milliseconds <= 0)
            {
                Position = position;
                if (!double.IsNaN(width)) Width = width;
                if (!double.IsNaN(height)) Height = height;
                Opacity = opacity;
                completed?.Invoke();
                return;
            }
            Duration duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            // The start size is read before the new values are set. Width and Height are then set
            // as base values, so when the FillBehavior.Stop animations end the properties rest at
            // the targets instead of snapping back.
            double fromWidth = ActualWidth, fromHeight = ActualHeight;
            // Position and opacity are not animated; they change at once.
            Position = position;
            Opacity = opacity;
            if (!double.IsNaN(width)) { Width = width; BeginAnimation(WidthProperty, new DoubleAnimation(fromWidth, width, duration, FillBehavior.Stop)); }
            if (!double.IsNaN(height)) { Height = height; BeginAnimation(HeightProperty, new DoubleAnimation(fromHeight, height, duration, FillBehavior.Stop)); }
            // completed runs as soon as the animations start, not when they finish.
            completed?.Invoke();
        }
    }
}
