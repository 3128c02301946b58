/*
 * Hosts an MdiChild in a borderless floating window and coordinates it with the other floating
 * windows of the same container. Edge and corner thumbs resize the window. During a drag, the
 * windows touching the dragged side are resized along with it, and the moving edge snaps to screen
 * working-area edges or to edges of other windows read from a shared INI file. Touching windows
 * can be joined into a group through a toggle button; a group shares an id taken from one member's
 * guid and a colour number. TrySplitGroup divides a group again when members stop touching or
 * close. Each move, resize or state change restarts a short timer whose callback writes the
 * window's top, bottom, left and right into that INI file, under the process id section and a key
 * made from the window's hash code, unless the child is in its prepare state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace WPF.MDI
{
    /// <summary>
    /// Interaction logic for DetachWindow.xaml
    /// </summary>
    public partial class DetachWindow : Window
    {
        /// <summary>
        /// The toggle named GroupButton, found in the template when the window loads; it stays null
        /// until then, and UpdateAllGroupButton returns early while it is null.
        /// </summary>
        public ToggleButton groupButton = null;
        public MdiChild MdiChild { get; private set; }
        public MdiContainer container;
        /// <summary>
        /// Colour number shown as the group button's content; taken from the container's counter
        /// when this window starts a group, or assigned by TrySplitGroup when a group breaks into
        /// parts.
        /// </summary>
        public int GroupColorIndex;
        /// <summary>
        /// Bottom and Right are derived from the rendered ActualHeight and ActualWidth rather than
        /// Height and Width; every touching-edge comparison in this class uses them.
        /// </summary>
        public double Bottom { get { return Top + ActualHeight; } }
        public double Right { get { return Left + ActualWidth; } }
        /// <summary>
        /// Slack passed to AlmostEqual whenever two edges or corners are compared, so coordinates
        /// that differ by a fraction of a unit still count as touching.
        /// </summary>
        internal const double Tolerance = 0.5;
        /// <summary>
        /// A window is grouped exactly when DetachWindowGroupId is non-empty; setting the id back
        /// to "" is how every method here removes a window from its group.
        /// </summary>
        public bool IsGroupDetachWindow { get { return !string.IsNullOrEmpty(DetachWindowGroupId); } }
        public string DetachWindowGroupId { get; set; } = "";
        public double AttachWidth = -1;  //要把child內容恢復成依附到Region時的寬度
        public double AttachHeight = -1; //同上，以便還原時，能一樣依偎在Region下方
        /// <summary>
        /// Snapshot written by FitScreenHeight (all four values) and by maximizing (height and
        /// width only); the top and bottom thumbs restore from it when a drag cancels fit-screen
        /// height.
        /// </summary>
        public double BeforeFitScreenHeight;
        public double BeforeFitScreenWidth;
        public double BeforeFitScreenTop;
        public double BeforeFitScreenLeft;
        internal double MenuBarHeight;
        /// <summary>
        /// Only the height and width get defaults here, in Window_Loaded, and only when they are
        /// still zero or negative.
        /// </summary>
        public double WindowNormalHeight;
        public double WindowNormalWidth;
        public double WindowNormalLeft;
        public double WindowNormalTop;
        public bool EnableResize = true;
        /// <summary>
        /// Becomes the group id when this window starts a group in GroupButton_Checked or seeds a
        /// split-off group in TrySplitGroup, so each group id is the guid string of one of its
        /// members.
        /// </summary>
        private Guid guid = Guid.NewGuid(); //用以表示此容器的ID
        /// <summary>
        /// Neighbours gathered at drag start from every dragged side. A window leaves the set once
        /// it no longer touches (RemoveCoResizableItemAB), and the set is emptied when the drag
        /// completes. A delta moves only windows that are in both this set and that side's
        /// dragStart list.
        /// </summary>
        private HashSet<DetachWindow> coResizableWindow = new HashSet<DetachWindow>();
        private List<DetachWindow> dragStartLeftSticky = new List<DetachWindow>();  //紀錄各DetachWindow拖曳開始時，左側的黏貼視窗，與上一層Window相異的作用是，在拖曳過程中，上一層的碰撞點可能會消失，而此處為拖曳開始的記錄，除非切割完成，不然數量和順序不會改變
        private List<DetachWindow> dragStartTopSticky = new List<DetachWindow>();
        private List<DetachWindow> dragStartRightSticky = new List<DetachWindow>();
        private List<DetachWindow> dragStartBottomSticky = new List<DetachWindow>();
        /// <summary>
        /// Current process id as text, used as the INI section name so each running process keeps
        /// its own windows' positions; the drag code keeps only sections whose number matches a
        /// live process.
        /// </summary>
        private static string pid = Process.GetCurrentProcess().Id.ToString();
        /// <summary>
        /// One INI file under the app root, shared by every process; each key is a window's hash
        /// code and each value is "top,bottom,left,right" as written by SaveWinPosition and the
        /// title-bar mouse-up handler.
        /// </summary>
        private static string win_position_file = Prop.AppRootPath + "DetachWindowList.ini";
        private string Master2_MenuStyle = Func.GetAppGlobalPermanentData("Master2_MenuStyle", "0", false);
        /// <summary>
        /// Static, so shared by every DetachWindow in the process. It holds the hash of the window
        /// being resized, so that the first DragDelta of a drag reloads the snap lines and later
        /// deltas reuse them. Thumb_DragCompleted resets it to "".
        /// </summary>
        private static string prev_drag_win = "";
        /// <summary>
        /// INI sections that have keys and belong to a running process, rebuilt on the first delta
        /// of each drag; the closest-edge lookups read only these sections.
        /// </summary>
        private List<string> list_process_exist_section = new List<string>();

        /// <summary>
        /// Read once, when the type is first used; a non-empty value makes each constructor set the
        /// static bSingleWidgetApp.
        /// </summary>
        static string AutoLoadWiget = Func.GetAppCommonProperty("AutoLoadWiget", "").ToString();
        static bool bSingleWidgetApp = false;

        /// <summary>
        /// Redeclares WindowState with new, hiding Window.WindowState. Code that holds a
        /// DetachWindow reads and writes this dependency property, while code that sees the object
        /// as a Window, such as GetWindow(this).WindowState in SaveWinPosition, gets the base
        /// property. Its change callback shows or hides the resize thumbs.
        /// </summary>
        public new static readonly DependencyProperty WindowStateProperty = DependencyProperty.Register("WindowState", typeof(WindowState), typeof(DetachWindow), new UIPropertyMetadata(System.Windows.WindowState.Normal, WindowStateValueChanged));

        public new WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        public event Action<WindowState, WindowState> WindowStateChanged;

        /// <summary>
        /// Called when the hiding WindowState property changes. Entering Maximized records the
        /// current actual size into BeforeFitScreenHeight and BeforeFitScreenWidth and collapses
        /// all eight resize thumbs; any other state shows them again. WindowStateChanged is then
        /// raised with the old and new state. An equal old and new value returns without raising
        /// anything.
        /// </summary>
        private static void WindowStateValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(e.OldValue))
                return;

            var window = d as DetachWindow;
            if (window != null)
            {
                var oldState = (WindowState)e.OldValue;
                var newState = (WindowState)e.NewValue;
                if (newState == System.Windows.WindowState.Maximized)
                {
                    window.BeforeFitScreenHeight = window.ActualHeight;
                    window.BeforeFitScreenWidth = window.ActualWidth;
                    window.ResizeLeft.Visibility = Visibility.Collapsed;
                    window.ResizeTop.Visibility = Visibility.Collapsed;
                    window.ResizeRight.Visibility = Visibility.Collapsed;
                    window.ResizeBottom.Visibility = Visibility.Collapsed;
                    window.ResizeTopLeft.Visibility = Visibility.Collapsed;
                    window.ResizeTopRight.Visibility = Visibility.Collapsed;
                    window.ResizeBottomLeft.Visibility = Visibility.Collapsed;
                    window.ResizeBottomRight.Visibility = Visibility.Collapsed;
                }
                else
                {
                    window.ResizeLeft.Visibility = Visibility.Visible;
                    window.ResizeTop.Visibility = Visibility.Visible;
                    window.ResizeRight.Visibility = Visibility.Visible;
                    window.ResizeBottom.Visibility = Visibility.Visible;
                    window.ResizeTopLeft.Visibility = Visibility.Visible;
                    window.ResizeTopRight.Visibility = Visibility.Visible;
                    window.ResizeBottomLeft.Visibility = Visibility.Visible;
                    window.ResizeBottomRight.Visibility = Visibility.Visible;
                }
                window.WindowStateChanged?.Invoke(oldState, newState);
            }
        }

        /// <summary>
        /// Stores the hosted MdiChild. It then wires the move, size and state events that schedule
        /// position saving, and the DragStarted, DragDelta and DragCompleted events of the eight
        /// resize thumbs. An exception during wiring is logged and swallowed, so the window is
        /// still constructed.
        /// </summary>
        public DetachWindow(MdiChild mdiChild)
        {
            InitializeComponent();

            MdiChild = mdiChild;

            if (!string.IsNullOrEmpty(AutoLoadWiget))
                bSingleWidgetApp = true;

            try
            {
                this.LocationChanged += new EventHandler(DetachWindow_LocationChanged);
                this.SizeChanged += new SizeChangedEventHandler(DetachWindow_SizeChanged); // update sixGrip
                this.StateChanged += DetachWindow_StateChanged;

                // 先移除 ResizeGrip DragStarted 等事件, 免得 ReSizeGrip 重覆註冊
                this.ResizeLeft.DragStarted -= this.Thumb_DragStarted;
                this.ResizeTop.DragStarted -= this.Thumb_DragStarted;
                this.ResizeRight.DragStarted -= this.Thumb_DragStarted;
                this.ResizeBottom.DragStarted -= this.Thumb_DragStarted;
                this.ResizeTopLeft.DragStarted -= this.Thumb_DragStarted;
                this.ResizeTopRight.DragStarted -= this.Thumb_DragStarted;
                this.ResizeBottomRight.DragStarted -= this.Thumb_DragStarted;
                this.ResizeBottomLeft.DragStarted -= this.Thumb_DragStarted;
                this.ResizeLeft.DragDelta -= this.Thumb_DragDelta;
                this.ResizeTop.DragDelta -= this.Thumb_DragDelta;
                this.ResizeRight.DragDelta -= this.Thumb_DragDelta;
                this.ResizeBottom.DragDelta -= this.Thumb_DragDelta;
                this.ResizeTopLeft.DragDelta -= this.Thumb_DragDelta;
                this.ResizeTopRight.DragDelta -= this.Thumb_DragDelta;
                this.ResizeBottomRight.DragDelta -= this.Thumb_DragDelta;
                this.ResizeBottomLeft.DragDelta -= this.Thumb_DragDelta;
                this.ResizeLeft.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeTop.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeRight.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeBottom.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeTopLeft.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeTopRight.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeBottomRight.DragCompleted -= this.Thumb_DragCompleted;
                this.ResizeBottomLeft.DragCompleted -= this.Thumb_DragCompleted;

                if (EnableResize)
                {
                    //將拖動ReiseGrip的事件
                    this.ResizeLeft.DragStarted += this.Thumb_DragStarted;
                    this.ResizeTop.DragStarted += this.Thumb_DragStarted;
                    this.ResizeRight.DragStarted += this.Thumb_DragStarted;
                    this.ResizeBottom.DragStarted += this.Thumb_DragStarted;
                    this.ResizeTopLeft.DragStarted += this.Thumb_DragStarted;
                    this.ResizeTopRight.DragStarted += this.Thumb_DragStarted;
                    this.ResizeBottomRight.DragStarted += this.Thumb_DragStarted;
                    this.ResizeBottomLeft.DragStarted += this.Thumb_DragStarted;
                    this.ResizeLeft.DragDelta += this.Thumb_DragDelta;
                    this.ResizeTop.DragDelta += this.Thumb_DragDelta;
                    this.ResizeRight.DragDelta += this.Thumb_DragDelta;
                    this.ResizeBottom.DragDelta += this.Thumb_DragDelta;
                    this.ResizeTopLeft.DragDelta += this.Thumb_DragDelta;
                    this.ResizeTopRight.DragDelta += this.Thumb_DragDelta;
                    this.ResizeBottomRight.DragDelta += this.Thumb_DragDelta;
                    this.ResizeBottomLeft.DragDelta += this.Thumb_DragDelta;
                    this.ResizeLeft.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeTop.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeRight.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeBottom.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeTopLeft.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeTopRight.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeBottomRight.DragCompleted += this.Thumb_DragCompleted;
                    this.ResizeBottomLeft.DragCompleted += this.Thumb_DragCompleted;
                }
                else
                {
                    this.ResizeLeft.Visibility = Visibility.Collapsed;
                    this.ResizeTop.Visibility = Visibility.Collapsed;
                    this.ResizeRight.Visibility = Visibility.Collapsed;
                    this.ResizeBottom.Visibility = Visibility.Collapsed;
                    this.ResizeTopLeft.Visibility = Visibility.Collapsed;
                    this.ResizeTopRight.Visibility = Visibility.Collapsed;
                    this.ResizeBottomRight.Visibility = Visibility.Collapsed;
                    this.ResizeBottomLeft.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The state, size and location handlers all feed StartSaveWinPositionTimer. StateChanged
        /// is the base Window event, so it follows the base window state and not the hiding
        /// WindowState property.
        /// </summary>
        private void DetachWindow_StateChanged(object sender, EventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        private void DetachWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        private void DetachWindow_LocationChanged(object sender, EventArgs e)
        {
            StartSaveWinPositionTimer();
        }

        private System.Threading.Timer saveTimer = null;
        /// <summary>
        /// The first call schedules a one-shot write 300 ms later; each call made while that write
        /// is pending moves it to 500 ms after the latest call. Example: changes at 0, 200 and 400
        /// ms give a single write at 900 ms. The callback runs on a thread-pool thread, which is
        /// why SaveWinPosition goes back through the Dispatcher.
        /// </summary>
        private void StartSaveWinPositionTimer()
        {
            //我們只是需要知道視窗最後一次變動後的位置，所以在第一次進入此事件後，會先設定計時器延遲寫入位置，
            //在計時期間，此事件再次被執行，就會刷新計時器，如此反覆，就只會把最後一次的視窗位置記錄下來
            if (saveTimer == null)
                saveTimer = new System.Threading.Timer(SaveWinPosition, null, 300, 0);
            else
                saveTimer.Change(500, 0);
        }

        /// <summary>
        /// The timer callback disposes and clears the timer so the next change starts a fresh 300
        /// ms one. It then queues the write on the UI thread, because the window's position and
        /// size belong to that thread. Nothing is written while MdiChild exists and is in its
        /// prepare state.
        /// </summary>
        private void SaveWinPosition(object state)
        {
            if (saveTimer != null)
            {
                saveTimer.Dispose();
                saveTimer = null;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() => {
                if (MdiChild == null || MdiChild.IsPrepare == false)
                {
                    // GetWindow returns a Window, so this reads the base Window.WindowState and
                    // not the hiding property. A minimized window writes null in place of
                    // coordinates, and only a window that is not minimized also updates the
                    // child's last position.
                    if (GetWindow(this).WindowState == WindowState.Minimized)
                        Util.WriteString(pid, GetHashCode().ToString(), null, win_position_file, "utf-8");
                    else
                    {
                        Util.WriteString(pid, GetHashCode().ToString(), Top + "," + Bottom + "," + Left + "," + Right, win_position_file, "utf-8");
                        SaveLastPosition();
                    }
                }
            }));
        }

        /// <summary>
        /// Stores Left and Top, each plus MdiChild.positionShift, into MdiChild.lastPosition. This
        /// happens only when the child's first region type name contains FlashOrderBox and the
        /// child is not in its prepare state. It runs after each coordinate write and on every
        /// activation except the first.
        /// </summary>
        private void SaveLastPosition()
        {
            //當最後關閉的視窗是FlashOrderBox且不是在準備狀態時，將此位置記錄下來
            if (MdiChild != null && MdiChild.RegionTypeList != null && MdiChild.RegionTypeList[0].Name.Contains("FlashOrderBox") && MdiChild.IsPrepare == false)
            {
                MdiChild.lastPosition.X = Left + MdiChild.positionShift;
                MdiChild.lastPosition.Y = Top + MdiChild.positionShift;
            }
        }

        /// <summary>
        /// 禁止拉動此 DetachWindow 來改變大小
        /// </summary>
        public void DisableDragChangeSize()
        {
            // Disables the thumbs rather than collapsing them, so they keep their place in the
            // layout; their drag handlers stay attached but no drag can start.
            this.ResizeLeft.IsEnabled = false;
            this.ResizeTop.IsEnabled = false;
            this.ResizeRight.IsEnabled = false;
            this.ResizeBottom.IsEnabled = false;
            this.ResizeTopLeft.IsEnabled = false;
            this.ResizeTopRight.IsEnabled = false;
            this.ResizeBottomRight.IsEnabled = false;
            this.ResizeBottomLeft.IsEnabled = false;
        }

        /// <summary>
        /// The group button lives in the control template, so it can only be found by walking the
        /// visual tree after the window has loaded. It starts collapsed, and UpdateAllGroupButton
        /// reveals it where a neighbour matches.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var child in FindVisualChildren<ToggleButton>(this))
            {
                if (child.Name == "GroupButton")
                {
                    groupButton = child;
                    break;
                }
            }
            if (groupButton != null)
            {
                groupButton.Visibility = Visibility.Collapsed;
                groupButton.Unchecked += this.GroupButton_Unchecked;
                groupButton.Checked += this.GroupButton_Checked;
                groupButton.IsVisibleChanged += this.GroupButton_IsVisibleChanged;

                //carry GroupColorIndex if this window is a member of group
                //如果是已存在視窗中的群組成員，得取得之前的群組ID以及顏色
                if (!string.IsNullOrEmpty(DetachWindowGroupId))
                {
                    // Setting IsChecked here fires GroupButton_Checked, which returns at once
                    // because the id is already set, so the carried id and colour are kept and no
                    // new group is started.
                    groupButton.Content = GroupColorIndex;
                    groupButton.IsChecked = true;
                }
            }
            // Default the normal size from the window's own Height and Width when nothing was
            // supplied beforehand.
            if (WindowNormalHeight <= 0)
            {
                WindowNormalHeight = this.Height;
            }
            if (WindowNormalWidth <= 0)
            {
                WindowNormalWidth = this.Width;
            }


            UpdateAllGroupButton();
        }

        /// <summary>
        /// The order matters here. The window is removed from the container and global lists before
        /// TrySplitGroup, so the touching scans of the remaining members no longer see it, and a
        /// group it was bridging gets split. Its INI key is written with null last.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (groupButton != null)
            {
                groupButton.Unchecked -= this.GroupButton_Unchecked;
                groupButton.Checked -= this.GroupButton_Checked;
                groupButton.IsVisibleChanged -= this.GroupButton_IsVisibleChanged;
                groupButton.Visibility = Visibility.Collapsed;
            }
            MdiChild.ori_mdiContainer.list_detach_window.Remove(this);  //此容器移除此視窗
            MdiChild.list_all_detachWindow.Remove(this);                 //全域登錄中移除此視窗

            TrySplitGroup(); //關閉後，檢查並切割群集
            UpdateAllGroupButton();

            //當離開時清除位置記錄
            Util.WriteString(pid, GetHashCode().ToString(), null, win_position_file, "utf-8");
        }

        /// <summary>
        /// Only a hide is handled. If the button becomes hidden and no other window in the
        /// container carries this group id, the button is unchecked. That fires
        /// GroupButton_Unchecked, which clears the id, so a lone leftover member drops out of its
        /// group.
        /// </summary>
        private void GroupButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                //當 GroupButton 消失時，取消群內的連帶 Checked
                var groupbutton = sender as ToggleButton;
                if (groupbutton != null && groupbutton.Visibility != Visibility.Visible && GetGroupOtherWindow().Count == 0)
                {
                    groupbutton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Starts a new group when the button is checked on an ungrouped window. The container's
        /// colour counter is incremented and taken, the id becomes this window's guid, and every
        /// ungrouped window reachable through touching edges joins. Ids are assigned in the first
        /// loop before IsChecked is set in the second, so each joiner's own Checked handler finds
        /// an id and returns instead of starting a group of its own.
        /// </summary>
        private void GroupButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(DetachWindowGroupId))
                return;

            var mdiContainer = MdiChild.ori_mdiContainer;
            GroupColorIndex = ++mdiContainer.GroupColorIndex;

            DetachWindowGroupId = guid.ToString();
            var allstickywindow = GetAllStickyWindow();
            var groupbutton = sender as ToggleButton;
            groupbutton.Content = GroupColorIndex;
            foreach (DetachWindow window in allstickywindow)
            {
                if (window.groupButton != null)
                {
                    // A window that already belongs to another group is not recoloured here, but
                    // the second loop still checks its button; its Checked handler returns early,
                    // so it keeps its own id and colour.
                    if (window.groupButton.IsChecked != groupbutton.IsChecked && !window.IsGroupDetachWindow)
                    {
                        window.DetachWindowGroupId = DetachWindowGroupId;
                        window.GroupColorIndex = GroupColorIndex;
                        window.groupButton.Content = GroupColorIndex;
                    }
                }
            }
            foreach (DetachWindow window in allstickywindow)
            {
                if (window.groupButton != null)
                {
                    if (window.groupButton.IsChecked != groupbutton.IsChecked)
                    {
                        window.groupButton.IsChecked = groupbutton.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Dissolves the whole group. Every member in the container, touching or not, has its id
        /// cleared before its button is unchecked, so its own Unchecked handler returns early
        /// instead of recursing. Maximized members, and this window, go back to Normal.
        /// </summary>
        private void GroupButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DetachWindowGroupId))
                return;

            var groupwindow = GetGroupOtherWindow();
            foreach (var window in groupwindow)
            {
                window.DetachWindowGroupId = "";
                window.groupButton.IsChecked = false;
                if (window.WindowState == WindowState.Maximized)
                    window.WindowState = WindowState.Normal;
            }
            DetachWindowGroupId = "";
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            UpdateAllGroupButton();
        }

        /// <summary>
        /// Lazy depth-first pre-order walk: each child is yielded before its descendants, and a
        /// null root yields nothing. Window_Loaded stops it at the first ToggleButton named
        /// GroupButton.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T) { yield return (T)child; }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        #region --漂浮視窗拉動邊緣改變大小--
        /// <summary>
        /// Whether same-side group members move with this edge during the current drag. Null means
        /// not yet evaluated for this drag. Once TryGetResizeableChild returns false the value
        /// stays false until the next drag starts, while true is checked again on every delta.
        /// </summary>
        private bool? _canResizeGroupSameSide = null;
        /// <summary>
        /// Handles one step of a thumb drag. The thumb's Tag names the sides being dragged (T, L,
        /// B, R, or two of them for a corner), and each named side runs its own block. That block
        /// clamps the size to Min and Max, pushes or pulls the neighbours captured at drag start,
        /// snaps the moving edge to the nearest known line within MdiChild.StickyDistance, shifts
        /// same-side group members and commits. Afterwards, a change in the touching group members
        /// triggers TrySplitGroup. Any exception is logged and the step is dropped.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                string direction = (string)((Thumb)sender).Tag;
                // Touching group members before the step; the same query after all sides are
                // applied shows whether the group came apart.
                List<DetachWindow> otherWindow = GetGroupOtherWindow(true);
                bool needReReadFile = false;

                try
                {
                    // First delta on this window since the last drag ended: clear the cached snap
                    // lines and set needReReadFile, so the INI file and the process list are read
                    // only once per drag.
                    if (GetHashCode().ToString() != prev_drag_win)
                    {
                        list_alignmentHeightList.Clear();
                        list_alignmentWidthList.Clear();
                        prev_drag_win = GetHashCode().ToString();
                        needReReadFile = true;
                    }
                }
                catch (Exception ex_getHashCode)
                {
                }

                if (needReReadFile) //此判別避免每百分之幾秒就讀一次檔，每次拖動只讀檔一次
                {
                    // Keeps only sections that have keys and whose process id belongs to a running
                    // process, so positions left by exited processes are never snapped to.
                    Process[] processRunning = Process.GetProcesses();
                    list_process_exist_section.Clear();
                    string[] sections = Util.ReadSections(win_position_file);
                    if (sections != null)
                    {
                        foreach (string section in sections)
                        {
                            string[] keysInpi = Util.ReadKeys(section, win_position_file);
                            if (keysInpi != null && keysInpi.Length > 0 && processRunning.Any(p => p.Id == int.Parse(section)))
                                list_process_exist_section.Add(section);
                        }
                    }
                }

                //頂部黏貼座標
                if (direction.Contains("T"))
                {
                    if (MdiChild.IsFitScreenHeight) //如果是滿高的話，則執行取消滿高，還原成拖曳前的高度
                    {
                        // This branch ends the whole step. The height goes back to its saved
                        // value, and the other sides, the split check and e.Handled are skipped.
                        MdiChild.IsFitScreenHeight = false;
                        Height = BeforeFitScreenHeight;
                        MdiChild.ChangeDetachGroupFitScreenHeight();
                        return;
                    }
                    else
                    {
                        double oldHeight = Height;
                        // Dragging the top edge up gives a negative VerticalChange and a taller
                        // window. Example: Height and ActualHeight 400, change −20, MinHeight 100
                        // give h = 420 and newTop = Top + 400 − 420 = Top − 20, so the bottom edge
                        // stays where it was.
                        double h = Math.Min(Math.Max(MinHeight, (ActualHeight - e.VerticalChange)), MaxHeight);
                        double newTop = Top;
                        newTop += Height - h;

                        double newHeight = Height;
                        newHeight = h;
                        if (coResizableWindow != null && dragStartTopSticky != null)
                        {
                            // Windows above, whose bottom touched this top when the drag started
                            // and which are still co-resizable.
                            var window = coResizableWindow.Where(i => dragStartTopSticky.Contains(i));
                            // For a grouped window, if shrinking any of those neighbours would
                            // take it below its MinHeight, this window's top is pinned to that
                            // neighbour's bottom and its height is left as it was for this step.
                            if (IsGroupDetachWindow)
                            {
                                foreach (var item in window)
                                {
                                    if (item.Height + e.VerticalChange < item.MinHeight)
                                    {
                                        newTop = item.Bottom;
                                        newHeight = oldHeight;
                                    }
                                }
                            }
                            // Each neighbour either stops following, being dropped from the start
                            // list and set to its MinHeight, or, when its group id equals this
                            // one, changes height by the same delta and is trimmed so its bottom
                            // never passes newTop. Two ungrouped windows both have "" as id, so
                            // touching ungrouped neighbours follow as well.
                            foreach (var item in window)
                            {
                                if (item.Height + e.VerticalChange < item.MinHeight)
                                {
                                    dragStartTopSticky.Remove(item);
                                    item.Height = item.MinHeight;
                                }
                                else if (item.DetachWindowGroupId == DetachWindowGroupId)
                                {
                                    item.Height += e.VerticalChange;
                                    if (item.Top + item.Height > newTop)
                                    {
                                        item.Height = newTop - item.Top;
                                    }
                                }
                            }
                        }
                        var closetHorizontalNumber = GetDetachWindowHorizontalCloset(newTop, needReReadFile);
                        if (Math.Abs(newTop - closetHorizontalNumber) < MdiChild.StickyDistance)
                        {
                            newHeight = newTop + newHeight - closetHorizontalNumber;
                            newTop = closetHorizontalNumber;
                        }
                        var childWindow = new List<DetachWindow>();
                        // Direction 1 asks for the group members whose top lies on the group's
                        // outer top edge.
                        if (_canResizeGroupSameSide == null || _canResizeGroupSameSide == true)
                        {
                            _canResizeGroupSameSide = TryGetResizeableChild(1, out childWindow);
                        }

                        if (_canResizeGroupSameSide == true)
                        {
                            // Members on the outer top edge get the same top shift, reduced so
                            // that none falls below its MinHeight. Example: the top moves down 30,
                            // a member is 120 tall with MinHeight 100; 120 − 30 = 90 < 100, so
                            // minDiff = min(30, 20) = 20, and each member's top moves 20 while its
                            // height drops by 20.
                            double minDiff = newTop - Top;
                            foreach (var item in childWindow)
                            {
                                if (item.Height - (newTop - Top) < item.MinHeight)
                                {
                                    minDiff = Math.Min(minDiff, item.Height - item.MinHeight);
                                }
                            }
                            foreach (var item in childWindow)
                            {
                                item.Top = item.Top + minDiff;
                                item.Height = item.Height - minDiff;
                            }
                        }
                        Top = newTop;
                        Height = newHeight;
                    }
                }

                //左側黏貼座標
                if (direction.Contains("L"))
                {
                    double oldWidth = Width;
                    // Same as the top edge, on the x axis: a negative HorizontalChange widens the
                    // window and moves Left by the same amount, so the right edge stays fixed.
                    // Example: width 300, change +40, MinWidth 200 give w = 260 and newLeft = Left
                    // + 40.
                    double w = Math.Min(Math.Max(MinWidth, (ActualWidth - e.HorizontalChange)), MaxWidth);
                    double newLeft = Left;
                    newLeft += Width - w;
                    double newWidth = Width;
                    newWidth = w;
                    if (coResizableWindow != null && dragStartLeftSticky != null)
                    {
                        // For a grouped window, a left neighbour that would drop below its
                        // MinWidth pins this left edge to that neighbour's right edge, with the
                        // width unchanged.
                        var window = coResizableWindow.Where(i => dragStartLeftSticky.Contains(i));
                        if (IsGroupDetachWindow)
                        {
                            foreach (var item in window)
                            {
                                if (item.Width + e.HorizontalChange < item.MinWidth)
                                {
                                    newLeft = item.Right;
                                    newWidth = oldWidth;
                                }
                            }
                        }
                        // Left neighbours that stay above MinWidth and share the id widen or
                        // narrow by the same change and are trimmed to end at newLeft; the others
                        // are released at their MinWidth.
                        foreach (var item in window)
                        {
                            if (item.Width + e.HorizontalChange < item.MinWidth)
                            {
                                dragStartLeftSticky.Remove(item);
                                item.Width = item.MinWidth;
                            }
                            else if (item.DetachWindowGroupId == DetachWindowGroupId)
                            {
                                item.Width += e.HorizontalChange;
                                if (item.Left + item.Width > newLeft)
                                {
                                    item.Width = newLeft - item.Left;
                                }
                            }
                        }
                    }
                    // Snap the left edge to the nearest known vertical line; the width absorbs the
                    // shift, so the right edge stays fixed.
                    var closetVerticalNumber = GetDetachWindowVerticalCloset(newLeft, needReReadFile);
                    if (Math.Abs(newLeft - closetVerticalNumber) < MdiChild.StickyDistance)
                    {
                        newWidth = newLeft + newWidth - closetVerticalNumber;
                        newLeft = closetVerticalNumber;
                    }

                    var childWindow = new List<DetachWindow>();
                    if (_canResizeGroupSameSide == null || _canResizeGroupSameSide == true)
                    {
                        // Direction 0 asks for the members whose left edge lies on the group's
                        // outer left edge.
                        _canResizeGroupSameSide = TryGetResizeableChild(0, out childWindow);
                    }
                    if (_canResizeGroupSameSide == true)
                    {
                        // Same limit as on the top side, applied to widths: the shift is reduced
                        // so that no member goes narrower than its MinWidth.
                        double minDiff = newLeft - Left;
                        foreach (var item in childWindow)
                        {
                            if (item.Width - (newLeft - Left) < item.MinWidth)
                            {
                                minDiff = Math.Min(minDiff, item.Width - item.MinWidth);
                            }
                        }
                        foreach (var item in childWindow)
                        {
                            item.Left = item.Left + minDiff;
                            item.Width = item.Width - minDiff;
                        }
                    }
                    Left = newLeft;
                    Width = newWidth;
                }

                //底部黏貼座標
                if (direction.Contains("B"))
                {
                    if (MdiChild.IsFitScreenHeight) //如果是滿高的話，則執行取消滿高，還原成拖曳前的高度
                    {
                        // Unlike the top thumb, only Top is restored here, and the step ends
                        // without touching the other sides.
                        MdiChild.IsFitScreenHeight = false;
                        Top = BeforeFitScreenTop;
                        MdiChild.ChangeDetachGroupFitScreenHeight();
                        return;
                    }
                    else
                    {
                        double newBottom = Top + Height;
                        double newHeight = Height;
                        double oldHeight = Height;

                        // The bottom edge moves with the pointer, so the height changes by
                        // VerticalChange and Top stays put. Example: ActualHeight 400 and change
                        // +25 give newHeight 425 and newBottom = Top + 425.
                        newHeight = Math.Min(Math.Max(MinHeight, (ActualHeight + e.VerticalChange)), MaxHeight);
                        newBottom = Top + newHeight;
                        if (coResizableWindow != null && dragStartBottomSticky != null)
                        {
                            // Windows below, whose top touched this bottom when the drag started.
                            var window = coResizableWindow.Where(i => dragStartBottomSticky.Contains(i));
                            // For a grouped window, a lower neighbour that would drop below its
                            // MinHeight pins this bottom to that neighbour's top, with the old
                            // height kept.
                            if (IsGroupDetachWindow)
                            {
                                foreach (var item in window)
                                {
                                    if (item.Height - e.VerticalChange < item.MinHeight)
                                    {
                                        newBottom = item.Top;
                                        newHeight = oldHeight;
                                    }
                                }
                            }
                            foreach (var item in window)
                            {
                                // A following lower neighbour moves its top by the change, but
                                // never above this window's Top + MinHeight, and keeps its own
                                // bottom by recomputing its height. Example: its top at 500 and
                                // bottom at 700 with change +30 give top 530 and height 170.
                                if (item.Height - e.VerticalChange < item.MinHeight)
                                {
                                    dragStartBottomSticky.Remove(item);
                                    item.Height = item.MinHeight;
                                }
                                else if (item.DetachWindowGroupId == DetachWindowGroupId)
                                {
                                    double itembottom = item.Top + item.Height;
                                    if (item.Top + e.VerticalChange > Top + MinHeight)
                                        item.Top += e.VerticalChange;
                                    else
                                        item.Top = Top + MinHeight;
                                    item.Height = itembottom - item.Top;
                                }
                            }
                        }
                        // Snap the bottom edge: within StickyDistance the height becomes line −
                        // Top; Top itself never moves on this side.
                        var closetHorizontalNumber = GetDetachWindowHorizontalCloset(newBottom, needReReadFile);
                        if (Math.Abs(newBottom - closetHorizontalNumber) < MdiChild.StickyDistance)
                        {
                            newHeight = closetHorizontalNumber - Top;
                        }
                        var childWindow = new List<DetachWindow>();
                        if (_canResizeGroupSameSide == null || _canResizeGroupSameSide == true)
                        {
                            // Direction 3 asks for the members whose bottom lies on the group's
                            // outer bottom edge.
                            _canResizeGroupSameSide = TryGetResizeableChild(3, out childWindow);
                        }
                        if (_canResizeGroupSameSide == true)
                        {
                            // Members on the outer bottom edge change height by the same amount.
                            // When shrinking would take one below its MinHeight, the change is
                            // raised to the largest MinHeight − Height among them. Example: change
                            // −40 and a member 120 tall with MinHeight 100 give minDiff = max(−40,
                            // −20) = −20.
                            double minDiff = newHeight - Height;
                            foreach (var item in childWindow)
                            {
                                if (item.Height + (newHeight - Height) < item.MinHeight)
                                {
                                    minDiff = Math.Max(minDiff, item.MinHeight - item.Height);
                                }
                            }
                            foreach (var item in childWindow)
                            {
                                item.Height += minDiff;
                            }
                        }
                        Height = newHeight;
                    }

                }


                //右側黏貼座標
                if (direction.Contains("R"))
                {
                    double newRight = Left + Width;
                    double newWidth = Width;
                    double oldWidth = Width;
                    // Right edge: the width grows by HorizontalChange with Left fixed, and
                    // newRight is where the edge lands.
                    newWidth = Math.Min(Math.Max(MinWidth, (ActualWidth + e.HorizontalChange)), MaxWidth);
                    newRight = Left + newWidth;
                    if (coResizableWindow != null && dragStartRightSticky != null)
                    {
                        var window = coResizableWindow.Where(i => dragStartRightSticky.Contains(i));
                        // For a grouped window, a right neighbour that would drop below its
                        // MinWidth pins this right edge to that neighbour's left edge, with the
                        // old width kept.
                        if (IsGroupDetachWindow)
                        {
                            foreach (var item in window)
                            {
                                if (item.Width - e.HorizontalChange < item.MinWidth)
                                {
                                    newRight = item.Left;
                                    newWidth = oldWidth;
                                }
                            }
                        }
                        foreach (var item in window)
                        {
                            // A following right neighbour shifts its left edge by the change, but
                            // never closer than MinWidth to this window's left, and keeps its own
                            // right edge by recomputing its width.
                            if (item.Width - e.HorizontalChange < item.MinWidth)
                            {
                                dragStartRightSticky.Remove(item);
                                item.Width = item.MinWidth;
                            }
                            else if (item.DetachWindowGroupId == DetachWindowGroupId)
                            {
                                double itemright = item.Left + item.Width;

                                if (item.Left + e.HorizontalChange > Left + MinWidth)
                                    item.Left += e.HorizontalChange;
                                else
                                    item.Left = Left + MinWidth;
                                item.Width = itemright - item.Left;
                            }
                        }
                    }
                    // Snap the right edge: within StickyDistance the width becomes line − Left.
                    var closetVerticalNumber = GetDetachWindowVerticalCloset(newRight, needReReadFile);
                    if (Math.Abs(newRight - closetVerticalNumber) < MdiChild.StickyDistance)
                    {
                        newWidth = closetVerticalNumber - Left;
                    }
                    var childWindow = new List<DetachWindow>();
                    if (_canResizeGroupSameSide == null || _canResizeGroupSameSide == true)
                    {
                        _canResizeGroupSameSide = TryGetResizeableChild(2, out childWindow);
                    }
                    if (_canResizeGroupSameSide == true)
                    {
                        // Same rule as on the bottom side, applied to widths: the member with the
                        // least room above MinWidth limits how far all members shrink.
                        double minDiff = newWidth - Width;
                        foreach (var item in childWindow)
                        {
                            if (item.Width + (newWidth - Width) < item.MinWidth)
                            {
                                minDiff = Math.Max(minDiff, item.MinWidth - item.Width);
                            }
                        }
                        foreach (var item in childWindow)
                        {
                            item.Width += minDiff;
                        }
                    }
                    Width = newWidth;
                }
                // A different count of touching group members means the resize separated part of
                // the group.
                if (otherWindow.Count != GetGroupOtherWindow(true).Count)
                {
                    TrySplitGroup();
                }
                // Drop from coResizableWindow each start-of-drag neighbour that no longer touches
                // its side, so later deltas stop moving it.
                RemoveCoResizableItemAB(dragStartLeftSticky, GetLeftStickyWindow());
                RemoveCoResizableItemAB(dragStartRightSticky, GetRightStickyWindow());
                RemoveCoResizableItemAB(dragStartTopSticky, GetTopStickyWindow());
                RemoveCoResizableItemAB(dragStartBottomSticky, GetBottomStickyWindow());
                UpdateAllGroupButton();
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// End of drag: clears the neighbour sets and the snap-line caches, and resets
        /// prev_drag_win so the next drag on any window reads the INI file again.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // 在拖拉 DragDelta 過程中建立的記錄, 在此處清除
            coResizableWindow?.Clear();
            dragStartLeftSticky?.Clear();
            dragStartTopSticky?.Clear();
            dragStartRightSticky?.Clear();
            dragStartBottomSticky?.Clear();

            try
            {
                list_alignmentHeightList.Clear();
                list_alignmentWidthList.Clear();
                prev_drag_win = "";
            }
            catch (Exception ex_getHashCode)
            {
            }
        }

        /// <summary>
        /// For each dragged side, captures the windows touching that side as the drag starts and
        /// adds them to coResizableWindow; during the drag these lists keep their order and only
        /// shrink. _canResizeGroupSameSide is reset so the first delta checks the group shape
        /// again. Errors are logged.
        /// </summary>
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                //cross window group
                string direction = (string)((Thumb)sender).Tag;
                if (direction.Contains("T"))
                {
                    dragStartTopSticky = GetTopStickyWindow();
                    foreach (var item in dragStartTopSticky)
                    {
                        coResizableWindow.Add(item);
                    }
                }
                if (direction.Contains("L"))
                {
                    dragStartLeftSticky = GetLeftStickyWindow();
                    foreach (var item in dragStartLeftSticky)
                    {
                        coResizableWindow.Add(item);
                    }
                }
                if (direction.Contains("B"))
                {
                    dragStartBottomSticky = GetBottomStickyWindow();
                    foreach (var item in dragStartBottomSticky)
                    {
                        coResizableWindow.Add(item);
                    }
                }
                if (direction.Contains("R"))
                {
                    dragStartRightSticky = GetRightStickyWindow();
                    foreach (var item in dragStartRightSticky)
                    {
                        coResizableWindow.Add(item);
                    }
                }
                _canResizeGroupSameSide = null;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Windows of the same container that touch this window's left edge. A window counts when
        /// this Left matches its Right under Tolerance, their vertical ranges overlap, and they
        /// meet along more than one corner. Example: this top 100, bottom 300, left 500, and a
        /// window with right 500, top 300, bottom 400; it passes the overlap test, but its top
        /// equals this bottom, so it only meets at a corner and is skipped. On error, the windows
        /// found so far are returned.
        /// </summary>
        private List<DetachWindow> GetLeftStickyWindow()
        {
            List<DetachWindow> list_window = new List<DetachWindow>();
            try
            {
                var thiswindow = GetWindow(this);
                foreach (var item in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    // The overlap test includes its end points, so ranges that only meet at an end
                    // still get through and are sorted out by the corner check below.
                    if (thiswindow == item || Top > item.Bottom || Bottom < item.Top)
                        continue;

                    if (Left.AlmostEqual(item.Right, Tolerance))
                    {
                        if (Top.AlmostEqual(item.Bottom, Tolerance) || Bottom.AlmostEqual(item.Top, Tolerance))
                            continue;
                        list_window.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return list_window;
        }
        /// <summary>
        /// Same rules as the left scan, turned a quarter turn: windows whose bottom meets this top,
        /// whose horizontal ranges overlap, and which touch along more than a corner.
        /// </summary>
        private List<DetachWindow> GetTopStickyWindow()
        {
            List<DetachWindow> list_window = new List<DetachWindow>();
            try
            {
                var thiswindow = GetWindow(this);
                foreach (var item in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (thiswindow == item || Left > item.Right || Right < item.Left)
                        continue;
                    if (Top.AlmostEqual(item.Bottom, Tolerance))
                    {
                        if (Right.AlmostEqual(item.Left, Tolerance) || Left.AlmostEqual(item.Right, Tolerance))
                            continue;
                        list_window.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return list_window;
        }
        /// <summary>
        /// Windows whose left edge meets this right edge, with overlapping vertical ranges and more
        /// than a corner of contact.
        /// </summary>
        private List<DetachWindow> GetRightStickyWindow()
        {
            List<DetachWindow> list_window = new List<DetachWindow>();
            try
            {
                var thiswindow = GetWindow(this);
                foreach (var item in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (thiswindow == item || Top > item.Bottom || Bottom < item.Top)
                        continue;
                    if (Right.AlmostEqual(item.Left, Tolerance))
                    {
                        if (Top.AlmostEqual(item.Bottom, Tolerance) || Bottom.AlmostEqual(item.Top, Tolerance))
                            continue;
                        list_window.Add(item);

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return list_window;
        }
        /// <summary>
        /// Windows whose top edge meets this bottom edge, with overlapping horizontal ranges and
        /// more than a corner of contact.
        /// </summary>
        private List<DetachWindow> GetBottomStickyWindow()
        {
            List<DetachWindow> list_window = new List<DetachWindow>();
            try
            {
                var thiswindow = GetWindow(this);
                foreach (var item in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    if (thiswindow == item || Left > item.Right || Right < item.Left)
                        continue;
                    if (Bottom.AlmostEqual(item.Top, Tolerance))
                    {
                        if (Right.AlmostEqual(item.Left, Tolerance) || Left.AlmostEqual(item.Right, Tolerance))
                            continue;
                        list_window.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return list_window;
        }

        /// <summary>
        /// Other members of this window's group; the window itself is never included. With
        /// stickyOnly, only members reachable through chains of touching windows are returned;
        /// otherwise every window in the container with the same id. An ungrouped window gets an
        /// empty list.
        /// </summary>
        public List<DetachWindow> GetGroupOtherWindow(bool stickyOnly = false)
        {
            List<DetachWindow> result = new List<DetachWindow>();
            try
            {
                if (IsGroupDetachWindow)
                {
                    if (stickyOnly == true)
                    {
                        result = GetAllStickyWindow().Where(item => item.DetachWindowGroupId == DetachWindowGroupId && item != this).ToList();
                    }
                    else
                    {
                        result = MdiChild.ori_mdiContainer.list_detach_window.Where(item => item.DetachWindowGroupId == DetachWindowGroupId && item != this).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Divides the group again after a member left or moved. Each other member not yet visited
        /// collects its touching same-group members. A member that touches none leaves the group. A
        /// cluster smaller than the whole remainder becomes a new group, with the seed's guid as id
        /// and the next colour number, while a cluster equal to the remainder keeps the current id.
        /// With fewer than two other members nothing changes, and errors are swallowed.
        /// </summary>
        private void TrySplitGroup()
        {
            try
            {
                List<DetachWindow> otherWindows = GetGroupOtherWindow();
                List<DetachWindow> passedDetachWindow = new List<DetachWindow>();
                if (otherWindows.Count >= 2)
                {
                    // Colour numbers for the split parts start at this window's own
                    // GroupColorIndex and count up. Example: members A, B and C, with this window
                    // no longer touching them, A touching only B and C touching nothing. A and B
                    // get A's guid and colour GroupColorIndex, and C leaves the group.
                    int colorIndex = GroupColorIndex;
                    foreach (var window in otherWindows)
                    {
                        if (passedDetachWindow.Contains(window) == false)
                        {
                            var commonwindow = window.GetGroupOtherWindow(true);
                            passedDetachWindow.Add(window);
                            passedDetachWindow.AddRange(commonwindow);
                            if (commonwindow.Count() == 0)
                            {
                                window.DetachWindowGroupId = "";
                                // The id is cleared before the button is unchecked, so that
                                // member's Unchecked handler returns early instead of dissolving
                                // the rest of the group.
                                window.groupButton.IsChecked = false;
                                if (window.WindowState == WindowState.Maximized)
                                    window.WindowState = WindowState.Normal;
                            }
                            else if (commonwindow.Count() != otherWindows.Count - 1)
                            {
                                window.DetachWindowGroupId = window.guid.ToString();
                                window.groupButton.Content = colorIndex;
                                foreach (var item in commonwindow)
                                {
                                    item.DetachWindowGroupId = window.DetachWindowGroupId;
                                    item.groupButton.Content = colorIndex;
                                }
                                colorIndex++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }

        // 新的黏貼視窗判斷迴圈
        public void GetAllStickyWindowHelper(List<DetachWindow> result, List<DetachWindow> passedWindow)
        {
            // Depth-first walk over touching windows, in left, top, right, bottom order.
            // passedWindow stops cycles and repeats, so each reachable window is added to result
            // once, and the starting window is never in it. Errors are logged and the partial
            // result is kept.
            try
            {
                if (passedWindow.Any(i => i == this))
                {
                    return;
                }
                passedWindow.Add(this);
                foreach (var item in GetLeftStickyWindow())
                {
                    if (!passedWindow.Any(i => i == item))
                    {
                        result.Add(item);
                        item.GetAllStickyWindowHelper(result, passedWindow);
                    }

                }
                foreach (var item in GetTopStickyWindow())
                {
                    if (!passedWindow.Any(i => i == item))
                    {
                        result.Add(item);
                        item.GetAllStickyWindowHelper(result, passedWindow);
                    }

                }
                foreach (var item in GetRightStickyWindow())
                {
                    if (!passedWindow.Any(i => i == item))
                    {
                        result.Add(item);
                        item.GetAllStickyWindowHelper(result, passedWindow);
                    }

                }
                foreach (var item in GetBottomStickyWindow())
                {
                    if (!passedWindow.Any(i => i == item))
                    {
                        result.Add(item);
                        item.GetAllStickyWindowHelper(result, passedWindow);
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public List<DetachWindow> GetAllStickyWindow()
        {
            List<DetachWindow> result = new List<DetachWindow>();
            // All windows connected to this one through any chain of touching edges, not including
            // itself.
            GetAllStickyWindowHelper(result, new List<DetachWindow>());
            return result;
        }

        public List<DetachWindow> GetAllAroundStickyWindow()
        {
            // Direct neighbours on all four sides, one level only.
            List<DetachWindow> result = new List<DetachWindow>();
            result.AddRange(GetLeftStickyWindow());
            result.AddRange(GetTopStickyWindow());
            result.AddRange(GetRightStickyWindow());
            result.AddRange(GetBottomStickyWindow());
            return result;
        }

        /// <summary>
        /// Removes from coResizableWindow every window in before that is missing from after; does
        /// nothing when the set is already empty.
        /// </summary>
        private void RemoveCoResizableItemAB(List<DetachWindow> before, List<DetachWindow> after)
        {
            if (coResizableWindow == null || coResizableWindow.Count == 0)
                return;
            foreach (var item in before)
            {
                if (after.Count == 0 || !after.Contains(item))
                {
                    coResizableWindow.Remove(item);
                }
            }
        }

        /// <summary>
        /// Decides whether the members on one outer side of the group can move together with this
        /// window's edge; direction 0 is left, 1 top, 2 right and 3 bottom. The check fails unless
        /// this window lies on that side of the group's bounding box. It also fails unless every
        /// corner of every member, this window included, meets a matching corner of a neighbouring
        /// member or is the matching corner of the box. On success, sameSideChildren holds the
        /// other members whose edge on that side lies on the box edge.
        /// </summary>
        private bool TryGetResizeableChild(int direction, out List<DetachWindow> sameSideChildren)
        {
            var coWindow = GetGroupOtherWindow();
            List<Point> LT = new List<Point>();
            List<Point> LB = new List<Point>();
            List<Point> RT = new List<Point>();
            List<Point> RB = new List<Point>();

            double minLeft = Left;
            double minTop = Top;
            double maxRight = Right;
            double maxBot = Bottom;
            sameSideChildren = new List<DetachWindow>();

            foreach (var item in coWindow)
            {
                LT.Add(new Point(item.Left, item.Top));
                LB.Add(new Point(item.Left, item.Bottom));
                RT.Add(new Point(item.Right, item.Top));
                RB.Add(new Point(item.Right, item.Bottom));
                minLeft = Math.Min(minLeft, item.Left);
                minTop = Math.Min(minTop, item.Top);
                maxRight = Math.Max(maxRight, item.Right);
                maxBot = Math.Max(maxBot, item.Bottom);
            }
            LT.Add(new Point(Left, Top));
            LB.Add(new Point(Left, Bottom));
            RT.Add(new Point(Right, Top));
            RB.Add(new Point(Right, Bottom));
            //starts with single L-Shape
            if (direction == 0)
            {
                if (!Left.AlmostEqual(minLeft, Tolerance))
                    return false;
            }
            else if (direction == 1)
            {
                if (!Top.AlmostEqual(minTop, Tolerance))
                    return false;
            }
            else if (direction == 2)
            {
                if (!Right.AlmostEqual(maxRight, Tolerance))
                    return false;
            }
            else if (direction == 3)
            {
                if (!Bottom.AlmostEqual(maxBot, Tolerance))
                    return false;
            }

            // A top-left corner passes if it equals some bottom-left corner (a member directly
            // above, sharing the left edge) or some top-right corner (a member to the left,
            // sharing the top edge); otherwise it must be the box's top-left. Example: two 100×100
            // windows side by side at x 0 and x 100; the right one's top-left (100,0) equals the
            // left one's top-right, so it passes.
            foreach (var item in LT)
            {
                var connectToLR = false;
                foreach (var target in LB)
                {
                    if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                    {
                        connectToLR = true;
                        break;
                    }
                }
                if (connectToLR == false)
                {
                    foreach (var target in RT)
                    {
                        if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                        {
                            connectToLR = true;
                            break;
                        }
                    }
                }
                if (connectToLR == false)
                {
                    if (!item.X.AlmostEqual(minLeft, Tolerance) || !item.Y.AlmostEqual(minTop, Tolerance))
                        return false;
                }
            }

            // A bottom-left corner passes if it equals a top-left (a member below) or a
            // bottom-right (a member to the left); otherwise it must be the box's bottom-left.
            foreach (var item in LB)
            {
                var connectToLT = false;
                foreach (var target in LT)
                {
                    if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                    {
                        connectToLT = true;
                        break;
                    }
                }
                if (connectToLT == false)
                {
                    foreach (var target in RB)
                    {
                        if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                        {
                            connectToLT = true;
                            break;
                        }
                    }
                }
                if (connectToLT == false)
                {
                    if (!item.X.AlmostEqual(minLeft, Tolerance) || !item.Y.AlmostEqual(maxBot, Tolerance))
                        return false;
                }
            }

            // A top-right corner passes if it equals a bottom-right (a member above) or a top-left
            // (a member to the right); otherwise it must be the box's top-right.
            foreach (var item in RT)
            {
                var connectToRB = false;
                foreach (var target in RB)
                {
                    if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                    {
                        connectToRB = true;
                        break;
                    }
                }
                if (connectToRB == false)
                {
                    foreach (var target in LT)
                    {
                        if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                        {
                            connectToRB = true;
                            break;
                        }
                    }
                }
                if (connectToRB == false)
                {
                    if (!item.X.AlmostEqual(maxRight, Tolerance) || !item.Y.AlmostEqual(minTop, Tolerance))
                        return false;
                }
            }

            // A bottom-right corner passes if it equals a top-right (a member below) or a
            // bottom-left (a member to the right); otherwise it must be the box's bottom-right.
            foreach (var item in RB)
            {
                var connectToRT = false;
                foreach (var target in RT)
                {
                    if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                    {
                        connectToRT = true;
                        break;
                    }
                }
                if (connectToRT == false)
                {
                    foreach (var target in LB)
                    {
                        if (item.X.AlmostEqual(target.X, Tolerance) && item.Y.AlmostEqual(target.Y, Tolerance))
                        {
                            connectToRT = true;
                            break;
                        }
                    }
                }
                if (connectToRT == false)
                {
                    if (!item.X.AlmostEqual(maxRight, Tolerance) || !item.Y.AlmostEqual(maxBot, Tolerance))
                        return false;
                }
            }
            // Collect the members whose edge on the requested side lies on the bounding box.
            if (direction == 0)
            {
                foreach (var item in coWindow)
                {
                    if (item.Left.AlmostEqual(minLeft, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            else if (direction == 1)
            {
                foreach (var item in coWindow)
                {
                    if (item.Top.AlmostEqual(minTop, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            else if (direction == 2)
            {
                foreach (var item in coWindow)
                {
                    if (item.Right.AlmostEqual(maxRight, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            else if (direction == 3)
            {
                foreach (var item in coWindow)
                {
                    if (item.Bottom.AlmostEqual(maxBot, Tolerance))
                    {
                        sameSideChildren.Add(item);
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Bounding rectangle of this window and every other member of its group in the container;
        /// for an ungrouped window it is the window's own bounds. Example: this window at
        /// (0,0)-(100,100) and a member at (100,0)-(250,80) give Rect(0, 0, 250, 100).
        /// </summary>
        public Rect GetGroupBoundRect()
        {
            var groupWindow = GetGroupOtherWindow();
            List<Point> LT = new List<Point>();
            List<Point> LB = new List<Point>();
            List<Point> RT = new List<Point>();
            List<Point> RB = new List<Point>();

            double minLeft = Left;
            double minTop = Top;
            double maxRight = Right;
            double maxBot = Bottom;
            foreach (var item in groupWindow)
            {
                LT.Add(new Point(item.Left, item.Top));
                LB.Add(new Point(item.Left, item.Bottom));
                RT.Add(new Point(item.Right, item.Top));
                RB.Add(new Point(item.Right, item.Bottom));
                minLeft = Math.Min(minLeft, item.Left);
                minTop = Math.Min(minTop, item.Top);
                maxRight = Math.Max(maxRight, item.Right);
                maxBot = Math.Max(maxBot, item.Bottom);
            }
            return new Rect(minLeft, minTop, maxRight - minLeft, maxBot - minTop);
        }
        /// <summary>
        /// 檢查並更新視窗間的連結狀態，用以同步移動
        /// </summary>
        private void UpdateGroupButtonVisibility()
        {
            // The button shows only when at least one direct neighbour has the same id and the
            // same WindowState, and that neighbour's button is shown too. Ungrouped neighbours
            // both have "" as id, so two touching ungrouped windows both show their buttons and
            // can be joined. Neighbours are only ever set to Visible here; each window hides its
            // own button when its own call finds no match.
            var stickyWindow = GetAllAroundStickyWindow();
            Visibility visibility = Visibility.Collapsed;
            foreach (var window in stickyWindow)
            {
                if (DetachWindowGroupId == window.DetachWindowGroupId && window.WindowState == WindowState)
                {
                    window.groupButton.Visibility = Visibility.Visible;
                    visibility = Visibility.Visible;
                }
            }
            if (groupButton != null)
                groupButton.Visibility = visibility;
        }

        /// <summary>
        /// Refreshes group-button visibility for every window in the container. It is skipped until
        /// this window's button has been found on load, and errors are swallowed.
        /// </summary>
        public void UpdateAllGroupButton()
        {
            try
            {
                if (groupButton == null)
                    return;

                foreach (DetachWindow detachWindow in MdiChild.ori_mdiContainer.list_detach_window)
                {
                    detachWindow.UpdateGroupButtonVisibility();
                }
            }
            catch 
            { 
            }
        }
        #endregion
        #region main window drag
        /// <summary>
        /// A double-click undoes fit-screen height if it is active, otherwise it toggles maximize
        /// when the maximize button is visible. A single press drags the window with DragMove.
        /// </summary>
        private void I4F_MainWindowTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (MdiChild.IsFitScreenHeight == true)
                {
                    FitScreenHeight();
                }
                else if (I4F_MainWindowMaximize.Visibility == Visibility.Visible)
                {
                    I4F_MainWindowMaximize_Click(null, null);
                }

                e.Handled = true;
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Writes the position at once on release, without the timer and without the prepare-state
        /// check that SaveWinPosition applies.
        /// </summary>
        private void I4F_MainWindowTitleBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Util.WriteString(pid, GetHashCode().ToString(), Top + "," + Bottom + "," + Left + "," + Right, win_position_file, "utf-8");
        }

        private void I4F_MainWindowMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Sets the hiding WindowState property, then refreshes the buttons, because
            // UpdateGroupButtonVisibility compares the neighbours' states.
            WindowState = WindowState.Minimized;
            UpdateAllGroupButton();
        }

        /// <summary>
        /// Normal becomes Maximized; any other state, Minimized included, goes back to Normal.
        /// </summary>
        private void I4F_MainWindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }

            UpdateAllGroupButton();
        }

        private void I4F_MainWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        #region focus

        /// <summary>
        /// On activation, every other group member is pulled to the front by setting Topmost true
        /// and then false. The child's last position is saved on every activation except the first.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            Logger.Debug(this, "[Window_Activated] " + Title);

            foreach (var detachWindow in GetGroupOtherWindow())
            {
                detachWindow.Topmost = true;
                detachWindow.Topmost = false;
            }

            SetFocusStyle(true);
            ShowTopModalWindow();
            if (!bFirstActivated)
                SaveLastPosition();
            bFirstActivated = false;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            SetFocusStyle(false);
            ShowTopModalWindow();
        }

        bool bFirstActivated = true;

        /// <summary>
        /// 將所有模態視窗move到top
        /// </summary>
        public void ShowTopModalWindow()
        {
            // Acts only while this window is Topmost: every other loaded window currently shown as
            // a dialog is made Topmost and activated, so dialogs stay above it.
            if (Topmost)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window != null && window != this && window.IsLoaded)
                    {
                        if (IsModal(window))
                        {
                            window.Topmost = true;
                            window.Activate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the non-public _showingAsDialog field of Window by reflection, so the result
        /// depends on that field existing in the WPF build in use.
        /// </summary>
        public bool IsModal(Window window)
        {
            return (bool)typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
        }


        /// <summary>
        /// The brush is applied to the hosted MdiChild, not to this window.
        /// </summary>
        public void SetBorderBrush(Brush brush)
        {
            MdiChild.BorderBrush = brush;
        }

        private void SetFocusStyle(bool isFocus)
        {
        }

        //Region需要對齊偵測到的螢幕邊緣，在Region快到螢幕邊緣時，就會主動黏附螢幕邊緣
        private List<double> list_alignmentHeightList = new List<double>();
        /// <summary>
        /// Snap-line caches for the current drag: Y values (screen tops and bottoms, other windows'
        /// tops and bottoms) go in the height list, and X values in the width list. They are filled
        /// on the first delta and reused until the drag ends.
        /// </summary>
        private List<double> list_alignmentWidthList = new List<double>();
        /// <summary>
        /// Outermost working-area edges across all screens; they start at 0 and are only widened,
        /// never reset.
        /// </summary>
        private static double workingArea_left = 0;
        private static double workingArea_right = 0;
        private static double workingArea_top = 0;
        private static double workingArea_bottom = 0;
        /// <summary>
        /// Distinct X values (left and right) of every screen's working area go in
        /// list_workingArea_h, and distinct Y values in list_workingArea_v. Both lists are static,
        /// shared by all windows and only appended to.
        /// </summary>
        private static List<double> list_workingArea_h = new List<double>();
        private static List<double> list_workingArea_v = new List<double>();
        /// <summary>
        /// Adds each screen's working-area edges to the static lists, skipping values already
        /// present, and widens the outer bounds. Errors are swallowed.
        /// </summary>
        private void GetAllWorkingArea()
        {
            try {
                foreach (var screen in Forms.Screen.AllScreens)
                {
                    Drawing.Rectangle workingArea = screen.WorkingArea;
                    if (!list_workingArea_h.Contains(workingArea.Left))
                        list_workingArea_h.Add(workingArea.Left);
                    if (!list_workingArea_h.Contains(workingArea.Right))
                        list_workingArea_h.Add(workingArea.Right);
                    if (!list_workingArea_v.Contains(workingArea.Top))
                        list_workingArea_v.Add(workingArea.Top);
                    if (!list_workingArea_v.Contains(workingArea.Bottom))
                        list_workingArea_v.Add(workingArea.Bottom);
                    if (workingArea.Left < workingArea_left)
                        workingArea_left = workingArea.Left;
                    if (workingArea.Right > workingArea_right)
                        workingArea_right = workingArea.Right;
                    if (workingArea.Top < workingArea_top)
                        workingArea_top = workingArea.Top;
                    if (workingArea.Bottom > workingArea_bottom)
                        workingArea_bottom = workingArea.Bottom;
                }
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Returns the Y line nearest to number. Without needReadFile it uses only the cached list.
        /// With it, the cache is rebuilt from every screen's working-area top and bottom and from
        /// the top and bottom of each window stored in the INI file under a live process section,
        /// skipping this window's own key. A failure while reading keeps whatever was gathered so
        /// far.
        /// </summary>
        private double GetDetachWindowHorizontalCloset(double number, bool needReadFile)
        {
            SortedSet<double> set = new SortedSet<double>();
            if (needReadFile == true)
                list_alignmentHeightList.Clear();
            else {
                foreach (double item in list_alignmentHeightList)
                    set.Add(item);

                return FindCloset(set, number); //如果不是需要讀的話可以直接回傳
            }

            // Hash of the window that hosts this object, compared with the INI keys to skip this
            // window's own stored position.
            int hash = GetWindow(this).GetHashCode();
            GetAllWorkingArea();
            foreach (double workingArea_v in list_workingArea_v) {
                set.Add(workingArea_v);
                if (!list_alignmentHeightList.Contains(workingArea_v))
                    list_alignmentHeightList.Add(workingArea_v);
            }

            //不要丟異常訊息到 MMI，應只用 LogError 來記錄錯誤，但這裏因 ReadKeyValuePairs 和 ReadKeys 底層都會寫 LogError，而最外面又會再 SW_ExceptionMessage，所以這裏只好先繞一圈，直接模擬使用者行為，造成多餘的使用者異常訊息通知
            try
            {
                if (needReadFile == true)
                {
                    //filter current process
                    if (File.Exists(win_position_file))
                    {
                        // (A)查出所有視窗位置設定的段落集合
                        string[] sections = Util.ReadSections(win_position_file);
                        if (sections != null)
                        {
                        // (B)將每個段落走訪一輪 (包括目前正在處理中的段落)
                        foreach (string section in sections)
                            {
                                string[] keys = Util.ReadKeys(section, win_position_file); // 讀回所有的鍵
                                if (keys != null && keys.Length > 0)
                                {
                                    // (C)只判斷還存在視窗的段落
                                    if (list_process_exist_section.Contains(section))
                                    {
                                        //取得單個section內的所有kev, val
                                        var kvPares = Util.ReadKeyValuePairs(section, win_position_file);
                                        if (kvPares != null)
                                        {
                                            foreach (string item in kvPares)
                                            {
                                                //# (D-0) 排除自己, 否則會出現 Duplicate main key 錯誤
                                                string[] arr_item = item.Split('=');
                                                if (arr_item[0] != hash.ToString())
                                                {
                                                    // Y,X * 4 => [top, bottom, left, right]
                                                    //視窗位置設定檔的 value, 暫存在這裡，準備供後續解析
                                                    string[] value = arr_item[1].Split(',');
                                                    // Fields 0 and 1 are the top and bottom written by
                                                    // SaveWinPosition; a field that does not parse as a
                                                    // double is skipped.
                                                    string valYTop = value[0];
                                                    string valYBottom = value[1];
                                                    double yTop;
                                                    if (double.TryParse(valYTop, out yTop))
                                                    {
                                                        set.Add(yTop);
                                                        if (!list_alignmentHeightList.Contains(yTop))
                                                            list_alignmentHeightList.Add(yTop);
                                                    }
                                                    double yBottom;
                                                    if (double.TryParse(valYBottom, out yBottom))
                                                    {
                                                        set.Add(yBottom);
                                                        if (!list_alignmentHeightList.Contains(yBottom))
                                                            list_alignmentHeightList.Add(yBottom);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (double item in list_alignmentHeightList)
                        set.Add(item);
                }
            }
            catch (Exception ex)
            {
            }

            return FindCloset(set, number);
        }

        /// <summary>
        /// Same as the horizontal lookup, but for X lines: the screens' left and right edges and
        /// fields 2 and 3 (left and right) of the other windows' entries.
        /// </summary>
        private double GetDetachWindowVerticalCloset(double number, bool needReadFile)
        {
            SortedSet<double> set = new SortedSet<double>();
            if (needReadFile == true)
                list_alignmentWidthList.Clear();
            else
            {
                foreach (double item in list_alignmentWidthList)
                    set.Add(item);
                return FindCloset(set, number); //如果不是需要讀的話可以直接回傳
            }

            int hash = GetWindow(this).GetHashCode();
            GetAllWorkingArea();
            foreach (double workingArea_h in list_workingArea_h)
            {
                set.Add(workingArea_h);
                if (!list_alignmentWidthList.Contains(workingArea_h))
                    list_alignmentWidthList.Add(workingArea_h);
            }

            //不要丟異常訊息到 MMI，應只用 LogError 來記錄錯誤，但這裏因 ReadKeyValuePairs 和 ReadKeys 底層都會寫 LogError，而最外面又會再 SW_ExceptionMessage，所以這裏只好先繞一圈，直接模擬使用者行為，造成多餘的使用者異常訊息通知
            try
            {
                if (needReadFile == true)
                {
                    //filter current process
                    if (File.Exists(win_position_file))
                    {
                        // (A)查出所有視窗位置設定的段落集合
                        string[] sections = Util.ReadSections(win_position_file);
                        if (sections != null)
                        {
                            // (B)將每個段落走訪一輪 (包括目前正在處理中的段落)
                            foreach (string section in sections)
                            {
                                string[] keys = Util.ReadKeys(section, win_position_file); // 讀回所有的鍵
                                if (keys != null && keys.Length > 0)
                                {
                                    // (C)只判斷還存在視窗的段落
                                    if (list_process_exist_section.Contains(section))
                                    {
                                        //取得單個section內的所有kev, val
                                        var kvPares = Util.ReadKeyValuePairs(section, win_position_file);
                                        if (kvPares != null)
                                        {
                                            foreach (string item in kvPares)
                                            {
                                                //# (D-0) 排除自己, 否則會出現 Duplicate main key 錯誤
                                                string[] arr_item = item.Split('=');
                                                if (arr_item[0] != hash.ToString())
                                                {
                                                    // Y,X * 4 => [top, bottom, left, right]
                                                    //視窗位置設定檔的 value, 暫存在這裡，準備供後續解析
                                                    string[] value = arr_item[1].Split(',');
                                                    // Fields 2 and 3 of "top,bottom,left,right" are the
                                                    // stored left and right edges.
                                                    string valX1 = value[2];
                                                    string valX2 = value[3];
                                                    double x1;
                                                    if (double.TryParse(valX1, out x1))
                                                    {
                                                        set.Add(x1);
                                                        if (!list_alignmentWidthList.Contains(x1))
                                                            list_alignmentWidthList.Add(x1);
                                                    }
                                                    double x2;
                                                    if (double.TryParse(valX2, out x2))
                                                    {
                                                        set.Add(x2);
                                                        if (!list_alignmentWidthList.Contains(x2))
                                                            list_alignmentWidthList.Add(x2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (double item in list_alignmentWidthList)
                        set.Add(item);
                }
            }
            catch (Exception ex)
            {
            }

            return FindCloset(set, number);
        }

        /// <summary>
        /// Linear scan for the value closest to number. On a tie the first, smaller value wins,
        /// because the set is ascending. Example: {0, 400, 1040} and 395 give 400. An empty set
        /// gives double.MaxValue, which lies far from any window coordinate.
        /// </summary>
        static double FindCloset(SortedSet<double> set, double number)
        {
            double resultClosetNumber = double.MaxValue;
            double minDiff = double.MaxValue;

            foreach (var item in set)
            {
                if (Math.Abs(number - item) < minDiff)
                {
                    resultClosetNumber = item;
                    minDiff = Math.Abs(number - item);
                }
            }
            return resultClosetNumber;
        }
        #endregion

        /// <summary>
        /// Double-clicking the top thumb toggles fit-screen height, and the event is marked
        /// handled.
        /// </summary>
        private void ResizeTop_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FitScreenHeight();
            e.Handled = true;
        }

        /// <summary>
        /// Toggles between the full working-area height of the window's screen and the saved size,
        /// and does nothing while maximized. Going to full height saves size and position into
        /// BeforeFitScreen*, moves Top to the working area's top, and sets Height to the
        /// working-area height converted from device pixels. Going back restores the height and the
        /// top. In both cases MdiChild.ChangeDetachGroupFitScreenHeight is called after the flag
        /// flips.
        /// </summary>
        public void FitScreenHeight()
        {
            if (WindowState == WindowState.Maximized)
                return;

            if (!this.MdiChild.IsFitScreenHeight)
            {
                Forms.Screen screen = Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                HwndSource source = HwndSource.FromVisual(this) as HwndSource;
                // M11 of TransformFromDevice scales device pixels to device-independent units. At
                // 150 % scaling it is 1/1.5, so a 1040-pixel working area gives floor(693.33) =
                // 693. Without a presentation source the factor is 1.
                double dpiScaleFactor = source != null && source.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.M11 : 1.0;
                Drawing.Rectangle workingArea = screen.WorkingArea;
                int fullScreenHeight = (int)Math.Floor(workingArea.Height * dpiScaleFactor);
                this.MdiChild.IsFitScreenHeight = true;

                //暫存原本的屬性，以便下次回復
                BeforeFitScreenHeight = ActualHeight;
                BeforeFitScreenWidth = ActualWidth;
                BeforeFitScreenTop = Top;
                BeforeFitScreenLeft = Left;
                Top = workingArea.Top;
                this.Height = fullScreenHeight;
            }
            else
            {
                this.MdiChild.IsFitScreenHeight = false;
                this.Height = BeforeFitScreenHeight;
                Top = BeforeFitScreenTop;
            }
            this.MdiChild.ChangeDetachGroupFitScreenHeight();
        }
    }

}
