/*
 * Code-behind for a WPF options quote board that places a call grid and a put grid on either side
 * of a central price grid. Once the control has loaded, it finds each grid's ScrollViewer and
 * links them, so vertical scrolling is shared and horizontal scrolling is mirrored, with the calls
 * kept flush right and the puts flush left. It also keeps the put columns in mirrored order to the
 * call columns, sizes columns to fill the width or turns on horizontal scrolling, and waits for
 * resizing to settle before relaying out. Selecting a row publishes that symbol's info, and the
 * strike combo box sends the chosen strike count on as a message. Work that starts on timer or
 * background threads reaches the UI thread through the parent view's sync context, so the parent
 * must be set before these paths run.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using Puzzle.Interfaces.Infrastructure;
using TQuoteOrderBox.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using System.Windows.Media;
using Path = System.Windows.Shapes.Path;

namespace TQuoteOrderBox.Views
{
    /// <summary>
    /// TQuoteView.xaml 的互動邏輯
    /// </summary>
    public partial class TQuoteView : UserControl
    {
        /// <summary>
        /// Owning view, set from outside; it supplies the sync context, the event platform, the
        /// view model and the order list used throughout this class.
        /// </summary>
        public TQuoteOrderBoxView parent;
        /// <summary>
        /// Taken from DataContext at construction, so it stays null if no TQuoteViewModel is
        /// assigned by the time InitializeComponent returns.
        /// </summary>
        public TQuoteViewModel viewModel;
        /// <summary>
        /// Column-setting dialog, kept so it can be reused while it is still loaded.
        /// </summary>
        public ColumnSettingWindowView win;
        /// <summary>
        /// Number of strikes shown; -1 stands for the "All" combo item, and 4 is the value before
        /// any selection is made.
        /// </summary>
        public int m_show_strike_count = 4;

        private static readonly ICommonLogs commonLogs = TQuoteOrderBoxModule.CommonLogs;

        /// <summary>
        /// Shared static brushes, parsed once from hex colour strings.
        /// </summary>
        public static SolidColorBrush brush1 = new BrushConverter().ConvertFromString("#E8A420") as SolidColorBrush;
        public static SolidColorBrush brush2 = new BrushConverter().ConvertFromString("#009FE8") as SolidColorBrush;

        /// <summary>
        /// Filled by GetScrollViewers only after the templates exist; before that these stay null,
        /// and every user checks for null first.
        /// </summary>
        private ScrollViewer scrollViewer_Price = null;
        private ScrollViewer scrollViewer_C = null;
        private ScrollViewer scrollViewer_P = null;

        /// <summary>
        /// Maps each linked ScrollViewer to its group key; all three get the same key, built from
        /// this instance's hash code, so they scroll as one group.
        /// </summary>
        private Dictionary<ScrollViewer, string> scrollViewers = new Dictionary<ScrollViewer, string>();
        /// <summary>
        /// Last offsets recorded per group key by Scroll.
        /// </summary>
        private Dictionary<string, double> horizontalScrollOffsets = new Dictionary<string, double>();
        private Dictionary<string, double> verticalScrollOffsets = new Dictionary<string, double>();

        /// <summary>
        /// Counts retries scheduled by GetScrollViewers; it is capped at 3 for the life of the
        /// control.
        /// </summary>
        private int error_count = 0;

        public TQuoteView()
        {
            InitializeComponent();
            viewModel = this.DataContext as TQuoteViewModel;
        }

        /// <summary>
        /// Context-menu handler whose behaviour depends on the item's numeric Tag; a Tag that is
        /// not a number throws and gets logged, and any other number does nothing.
        /// </summary>
        private void MenuItem_Click_Call(object sender, RoutedEventArgs e)
        {
            try
            {
                var tag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (tag)
                {
                    case 1:
                        //欄位寬度以字圖大小為主
                        foreach (DataGridColumn column in dataGrid_Call.Columns)
                        {
                            var dgtx = column as DataGridTextColumn;
                            if (dgtx != null)
                            {
                                // A fixed width is set first so that the Auto assignment after it
                                // is a real value change, which makes the column measure its
                                // content again.
                                dgtx.Width = new DataGridLength(1);
                                dgtx.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                        }
                        foreach (DataGridColumn column in dataGrid_Put.Columns)
                        {
                            var dgtx = column as DataGridTextColumn;
                            if (dgtx != null)
                            {
                                dgtx.Width = new DataGridLength(1);
                                dgtx.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                        }
                        break;
                    case 2:
                        //欄位設定視窗
                        if (win == null || !win.IsLoaded)
                        {
                            win = new ColumnSettingWindowView(parent, dataGrid_Put);
                        }
                        else
                        {
                            win.parent = parent;
                        }
                        var window = Window.GetWindow(this);
                        win.Owner = window;
                        // Modal: this call blocks until the user closes the dialog.
                        win.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void dataGrid_Call_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Assumes the selected item is an OptionData; its symbol is resolved through the symbol
        /// service and published on the quote-info channel for other modules to show.
        /// </summary>
        private void dataGrid_Call_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid_Call.SelectedItem == null)
            {
                return;
            }
            OptionData row = dataGrid_Call.SelectedItem as OptionData;
            SymbolInfoBase symbolInfo = TQuoteOrderBoxModule.SymbolInfoService.GetSymbolInfo(row.Symbol);
            EventPlatformArgs args = new EventPlatformArgs(this) { Args = symbolInfo };
            parent.eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.TQUOTEORDERBOX_QUOTE_INFO).Publish(args);
        }

        /// <summary>
        /// Walks up from the clicked element to the nearest cell or column header; double-clicks on
        /// headers or empty space are ignored, and only a cell inside a row tells the parent view
        /// model to GoATM.
        /// </summary>
        private void dataGrid_Price_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                if (dep is DataGridCell)
                {
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    if ((dep is DataGridRow))
                    {
                        parent.viewModel.GoATM();
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void dataGrid_Price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selection is cleared as soon as it is made, so price rows never stay
                // highlighted; setting -1 again when it is already -1 is not a change, so this
                // does not loop.
                dataGrid_Price.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Loaded can run more than once, so the strike handler is removed before it is added,
        /// leaving exactly one subscription.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //取得 scrollViewer
            GetScrollViewers();
            comboBox_strike.SelectionChanged -= ComboBox_strike_SelectionChanged;
            comboBox_strike.SelectionChanged += ComboBox_strike_SelectionChanged;
        }

        /// <summary>
        /// The item's Tag gives the strike count; a Tag that is not a number, such as "All",
        /// becomes -1. Only a real change updates m_show_strike_count, restarts the strike display
        /// and, when a class is selected, sends "exchangeCode,classCode,count" (for example
        /// "E,C,-1" for All) as a local message.
        /// </summary>
        private void ComboBox_strike_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem comboBoxItem = comboBox.SelectedItem as ComboBoxItem;
                int intV = 0;
                if (!int.TryParse(comboBoxItem.Tag.ToString(), out intV))
                {
                    intV = -1;
                }
                if (intV != m_show_strike_count)
                {
                    m_show_strike_count = intV;
                    parent.viewModel.StartChangeShowStrike();
                    if (parent.viewModel.SelectedClassType != null)
                    {
                        string sendValue = parent.viewModel.SelectedClassType.ExchangeInfo.Code + "," + parent.viewModel.SelectedClassType.Code + "," + m_show_strike_count.ToString();
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LocalMessage, sendValue, "TQuoteOrderBox_ChangeShowStrike");
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Looks up the ScrollViewer inside each of the three grids, links any it finds into one
        /// group, and subscribes to ScrollChanged. Viewers already found are skipped, so a retry
        /// only fills the gaps. If any is still missing, the method runs again one second later, at
        /// most three times over the control's lifetime.
        /// </summary>
        private void GetScrollViewers()
        {
            try
            {
                bool b_error = false;
                if (scrollViewer_Price == null)
                {
                    scrollViewer_Price = GetScrollViewer(dataGrid_Price);
                    if (scrollViewer_Price != null)
                    {
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewers add scrollViewer_Price");
                        scrollViewers.Add(scrollViewer_Price, "group" + GetHashCode().ToString());
                        scrollViewer_Price.ScrollChanged += scrollViewer_ScrollChanged;
                    }
                    else
                    {
                        b_error = true;
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewer_Price is null");
                    }
                }
                if (scrollViewer_P == null)
                {
                    scrollViewer_P = GetScrollViewer(dataGrid_Put);
                    if (scrollViewer_P != null)
                    {
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewers add scrollViewer_P");
                        scrollViewers.Add(scrollViewer_P, "group" + GetHashCode().ToString());
                        scrollViewer_P.ScrollChanged += scrollViewer_ScrollChanged;
                    }
                    else
                    {
                        b_error = true;
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewer_P is null");
                    }
                }
                if (scrollViewer_C == null)
                {
                    scrollViewer_C = GetScrollViewer(dataGrid_Call);
                    if (scrollViewer_C != null)
                    {
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewers add scrollViewer_C");
                        scrollViewers.Add(scrollViewer_C, "group" + GetHashCode().ToString());
                        scrollViewer_C.ScrollChanged += scrollViewer_ScrollChanged;
                    }
                    else
                    {
                        b_error = true;
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewer_C is null");
                    }
                }

                if (b_error && error_count < 3)
                {
                    // The wait happens on a separate thread so the UI doesn't block, and the retry
                    // is posted back through the parent's sync context because visual-tree access
                    // has to run on the UI thread.
                    Thread t = new Thread(() =>
                    {
                        Thread.Sleep(1000);
                        parent.sync.Post(_ =>
                        {
                            try
                            {
                                GetScrollViewers();
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }, null);
                    });
                    t.Start();
                    // This counts scheduled retries, not failures: after three, a viewer that is
                    // still missing stays null and is never linked.
                    error_count++;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer it meets. A
        /// child that is not a UIElement is searched as null, which returns null, so the loop moves
        /// on to the next sibling.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
                return null;

            ScrollViewer retour = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && retour == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    retour = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return retour;
        }

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Pure extent or viewport changes, where both offset deltas are 0, are ignored;
                // only real scrolling is passed on.
                if (!e.VerticalChange.Equals(0) || !e.HorizontalChange.Equals(0))
                {
                    var changedScrollViewer = sender as ScrollViewer;
                    Scroll(changedScrollViewer);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the vertical offset to every other viewer in the group as it is, and mirrors the
        /// horizontal position. The changed viewer's fraction from the left becomes the other
        /// viewer's fraction from the right. For example, offset 50 of scrollable width 200 gives
        /// ratio 0.25, so a peer with scrollable width 400 moves to 400 - 100 = 300.
        /// </summary>
        private void Scroll(ScrollViewer changedScrollViewer)
        {
            string group = null;
            try
            {
                // The sender is expected to be registered; an unknown viewer throws here and the
                // exception is logged.
                group = scrollViewers[changedScrollViewer];
                verticalScrollOffsets[group] = changedScrollViewer.VerticalOffset;
                horizontalScrollOffsets[group] = changedScrollViewer.HorizontalOffset;

                foreach (var scrollViewerInfo in scrollViewers.Where(s => s.Value == group && s.Key != changedScrollViewer))
                {
                    // Offsets are set only when they differ, so the ScrollChanged that a peer
                    // raises in response finds everything already aligned and stops.
                    if (!scrollViewerInfo.Key.VerticalOffset.Equals(changedScrollViewer.VerticalOffset))
                    {
                        scrollViewerInfo.Key.ScrollToVerticalOffset(changedScrollViewer.VerticalOffset);
                    }

                    // A peer that can't scroll sideways is left alone, which also avoids dividing
                    // by 0 in the check below.
                    if (!scrollViewerInfo.Key.ScrollableWidth.Equals(0))
                    {
                        double ratio = (changedScrollViewer.HorizontalOffset / changedScrollViewer.ScrollableWidth);
                        // NaN arises when the changed viewer has no scrollable width and sits at
                        // offset 0 (0 / 0); in that case there is no horizontal position to copy.
                        if (!double.IsNaN(ratio))
                        {
                            if (!((scrollViewerInfo.Key.ScrollableWidth - scrollViewerInfo.Key.HorizontalOffset) / scrollViewerInfo.Key.ScrollableWidth).Equals(ratio))
                            {
                                scrollViewerInfo.Key.ScrollToHorizontalOffset(scrollViewerInfo.Key.ScrollableWidth - (scrollViewerInfo.Key.ScrollableWidth * ratio));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Posts at ContextIdle, after pending layout, to move the put grid to its left edge and
        /// the call grid to its right end. The inner post repeats the call scroll at ContextIdle
        /// once more, so it still reaches the end if layout has changed ScrollableWidth since the
        /// first pass.
        /// </summary>
        public void SetCallPutScrollToBegining()
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (scrollViewer_P != null)
                        {
                            scrollViewer_P.ScrollToHorizontalOffset(0);
                        }
                        if (scrollViewer_C != null)
                        {
                            if (scrollViewer_C.ScrollableWidth > 0)
                            {
                                scrollViewer_C.ScrollToRightEnd();
                            }
                        }
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            if (scrollViewer_C != null)
                            {
                                if (scrollViewer_C.ScrollableWidth > 0)
                                {
                                    scrollViewer_C.ScrollToRightEnd();
                                }
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        TCoreAPI.Logger.Exception(this, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Clears the order list and unticks all four buy/sell checkboxes on every price row.
        /// </summary>
        private void btn_reset_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            parent.orderListView.viewModel.ClearData();
            foreach (var item in parent.viewModel.dict_priceData.Values)
            {
                item.IsChecked_Call_Buy = false;
                item.IsChecked_Call_Sell = false;
                item.IsChecked_Put_Buy = false;
                item.IsChecked_Put_Sell = false;
            }
        }

        /// <summary>
        /// Selects the combo item that matches the count, and this fires
        /// ComboBox_strike_SelectionChanged. That handler acts only when the value differs from
        /// m_show_strike_count. -1 picks "All"; 0 or values below -1 fall back to the current
        /// count. For example, 0 with a current count of 4 selects the "4" item, and the handler
        /// then does nothing. If no Tag matches, the selection stays as it was.
        /// </summary>
        public void SetShowStrikeCount(int ShowStrikeCount)
        {
            try
            {
                if (ShowStrikeCount == -1)
                {
                    // Remove-then-add makes sure exactly one handler is attached before the
                    // selection changes.
                    comboBox_strike.SelectionChanged -= ComboBox_strike_SelectionChanged;
                    comboBox_strike.SelectionChanged += ComboBox_strike_SelectionChanged;
                    foreach (ComboBoxItem comboBoxItem in comboBox_strike.Items)
                    {
                        if (comboBoxItem.Tag.ToString() == "All")
                        {
                            comboBox_strike.SelectedItem = comboBoxItem;
                            break;
                        }
                    }
                }
                else
                {
                    if (ShowStrikeCount <= 0)
                    {
                        ShowStrikeCount = m_show_strike_count;
                    }
                    comboBox_strike.SelectionChanged -= ComboBox_strike_SelectionChanged;
                    comboBox_strike.SelectionChanged += ComboBox_strike_SelectionChanged;
                    foreach (ComboBoxItem comboBoxItem in comboBox_strike.Items)
                    {
                        if (comboBoxItem.Tag.ToString() == ShowStrikeCount.ToString())
                        {
                            comboBox_strike.SelectedItem = comboBoxItem;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Posted to the UI thread. It decides whether the visible put columns fit inside the call
        /// grid's width. If they fit, horizontal scrollbars are disabled and columns become star
        /// widths in proportion to their natural sizes, so they fill the width. If not, scrollbars
        /// are shown and the two grids are scrolled to their outer edges.
        /// </summary>
        public void SetScrollBarVisibility()
        {
            try
            {
                parent.sync.Post(_ =>
                {
                    try
                    {
                        // Zero and then Auto forces every column to measure its content again;
                        // UpdateLayout then makes ActualWidth reflect that before it is read.
                        foreach (DataGridTextColumn item in dataGrid_Put.Columns)
                        {
                            item.Width = new DataGridLength(0);
                            item.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        }
                        foreach (DataGridTextColumn item in dataGrid_Call.Columns)
                        {
                            item.Width = new DataGridLength(0);
                            item.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        }
                        dataGrid_Put.UpdateLayout();
                        dataGrid_Call.UpdateLayout();
                        bool b_opVisibility = true;
                        Dictionary<string, double> dict_col_size = new Dictionary<string, double>();
                        double total_col_width = 0;
                        // Only the put grid is measured; its natural widths, stored by header,
                        // decide the layout of both grids.
                        foreach (DataGridTextColumn item in dataGrid_Put.Columns)
                        {
                            if (item.Visibility == Visibility.Visible)
                            {
                                total_col_width += item.ActualWidth;
                                dict_col_size[item.Header.ToString()] = item.ActualWidth;
                            }
                        }
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[SetScrollBarVisibility] total_col_width=" + total_col_width + " dataGrid_Call.ActualWidth=" + dataGrid_Call.ActualWidth });
                        // The 2-pixel allowance is subtracted from the call grid's width before
                        // comparing, so the columns fit only with that much to spare.
                        if (total_col_width <= dataGrid_Call.ActualWidth - 2)
                        {
                            b_opVisibility = false;
                        }
                        else
                        {
                            b_opVisibility = true;
                        }
                        if (b_opVisibility)
                        {
                            dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            if (scrollViewer_P != null)
                            {
                                scrollViewer_P.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            }
                            if (scrollViewer_C != null)
                            {
                                scrollViewer_C.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            }
                        }
                        else
                        {
                            dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            if (scrollViewer_P != null)
                            {
                                scrollViewer_P.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            }
                            if (scrollViewer_C != null)
                            {
                                scrollViewer_C.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            }

                            // Worked example: visible put columns of 60 and 40 give a total of
                            // 100, which fits a call grid 150 wide (100 <= 148), so they become
                            // 0.6* and 0.4*.
                            foreach (DataGridTextColumn item in dataGrid_Put.Columns)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    item.Width = new DataGridLength(0);
                                    double col_width_ratio = dict_col_size[item.Header.ToString()] / total_col_width;
                                    item.Width = new DataGridLength(col_width_ratio, DataGridLengthUnitType.Star);
                                }
                            }

                            foreach (DataGridTextColumn item in dataGrid_Call.Columns)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    item.Width = new DataGridLength(0);
                                    double col_width_ratio = 0;
                                    // Each call column takes the ratio of the put column with the
                                    // same header, except that "CIV" uses "PIV". Call columns with
                                    // no matching put header are set to width 0.
                                    if (item.Header.ToString() == "CIV") col_width_ratio = dict_col_size.ContainsKey("PIV") ? dict_col_size["PIV"] / total_col_width : 0;
                                    else col_width_ratio = dict_col_size.ContainsKey(item.Header.ToString()) ? dict_col_size[item.Header.ToString()] / total_col_width : 0;
                                    if (col_width_ratio > 0)
                                    {
                                        item.Width = new DataGridLength(col_width_ratio, DataGridLengthUnitType.Star);
                                    }
                                    else
                                    {
                                        item.Width = new DataGridLength(0);
                                    }
                                }
                            }
                            dataGrid_Put.UpdateLayout();
                            dataGrid_Call.UpdateLayout();
                        }

                        // When scrolling is enabled, put starts from its left edge and call from
                        // its right end. The call scroll is posted a second time so it runs after
                        // the layout update has settled ScrollableWidth.
                        myGrid.UpdateLayout();
                        if (b_opVisibility)
                        {
                            if (scrollViewer_P != null)
                            {
                                scrollViewer_P.ScrollToHorizontalOffset(0);
                            }
                            if (scrollViewer_C != null)
                            {
                                if (scrollViewer_C.ScrollableWidth > 0)
                                {
                                    scrollViewer_C.ScrollToRightEnd();
                                }
                                parent.sync.Post(_2 =>
                                {
                                    if (scrollViewer_C.ScrollableWidth > 0)
                                    {
                                        scrollViewer_C.ScrollToRightEnd();
                                    }
                                }, null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }, null);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Debounces resizing: each SizeChanged restarts a one-shot 500 ms timer, so a burst of
        /// resizes produces a single DoSizeChanged call 500 ms after the last one.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //視窗長度變化
            lock (timer_resize_lock)
            {
                if (timer_resize == null)
                {
                    timer_resize = new System.Threading.Timer(new TimerCallback(DoSizeChanged), null, 500, 0);
                }
                else
                {
                    timer_resize.Change(500, 0);
                }
            }
        }

        /// <summary>
        /// Call-grid width from the previous check; 0 means it hasn't been measured yet.
        /// </summary>
        private double width_old = 0;
        System.Threading.Timer timer_resize;
        /// <summary>
        /// Guards timer_resize, which the UI thread and the timer's thread-pool callback both
        /// touch.
        /// </summary>
        private readonly object timer_resize_lock = new object();

        /// <summary>
        /// Runs on a timer thread. It disposes the timer and clears the field so the next resize
        /// creates a fresh one, then posts to the UI thread to read widths.
        /// </summary>
        private void DoSizeChanged(object state)
        {
            try
            {
                lock (timer_resize_lock)
                {
                    if (timer_resize != null)
                    {
                        timer_resize.Dispose();
                        timer_resize = null;
                    }
                }

                parent.sync.Post(_ =>
                {
                    try
                    {
                        // The first measurement only records the width. After that,
                        // SetScrollBarVisibility runs only when the call grid's width has actually
                        // changed, so height-only resizes don't cause a relayout.
                        if (width_old.Equals(0))
                        {
                            width_old = dataGrid_Call.ActualWidth;
                        }
                        else if (!width_old.Equals(dataGrid_Call.ActualWidth))
                        {
                            width_old = dataGrid_Call.ActualWidth;
                            SetScrollBarVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Counts order-list entries whose symbol contains ".C." as calls and ".P." as puts. A
        /// symbol containing both is counted in both. If enumeration throws, the counts gathered so
        /// far are still written to the view model.
        /// </summary>
        public void CalcCallPutSelectCount()
        {
            int call = 0;
            int put = 0;
            try
            {
                foreach (var item in parent.orderListView.viewModel.orderListDatas)
                {
                    if (item.Symbol.Contains(".C."))
                    {
                        call++;
                    }
                    if (item.Symbol.Contains(".P."))
                    {
                        put++;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            viewModel.SelectCount_Call = call;
            viewModel.SelectCount_Put = put;
        }

        private void dataGrid_Put_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void dataGrid_Put_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void dataGrid_Put_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid_Put.SelectedItem == null)
            {
                return;
            }
            OptionData row = dataGrid_Put.SelectedItem as OptionData;
            SymbolInfoBase symbolInfo = TQuoteOrderBoxModule.SymbolInfoService.GetSymbolInfo(row.Symbol);
            EventPlatformArgs args = new EventPlatformArgs(this) { Args = symbolInfo };
            parent.eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.TQUOTEORDERBOX_QUOTE_INFO).Publish(args);
        }

        /// <summary>
        /// Remove-then-add keeps a single subscription on each grid however many times this is
        /// called.
        /// </summary>
        public void SetColumnReorderedEvent()
        {
            dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
            dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
        }

        /// <summary>
        /// Both handlers are detached while the other grid's order is rewritten and attached again
        /// afterwards, so any reorder event raised during the rewrite is not handled.
        /// </summary>
        private void DataGrid_Put_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
            SetColumnOrderFromPut();
            dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
        }

        private void DataGrid_Call_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
            SetColumnOrderFromCall();
            dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
        }

        /// <summary>
        /// Makes the put grid's column order the mirror of the call grid's. It assumes put column k
        /// corresponds to call column n-1-k and that both grids have the same count; a mismatch
        /// throws and is logged. An empty grid is skipped.
        /// </summary>
        public void SetColumnOrderFromCall()
        {
            try
            {
                string displayOrder = "";
                foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                {
                    if (displayOrder.Length > 0) displayOrder += ",";
                    displayOrder += col.DisplayIndex.ToString();
                }
                if (displayOrder != "")
                {
                    string[] sColumns = displayOrder.Split(',');
                    int[] aiColumns = new int[sColumns.Length];
                    for (int i = 0; i < sColumns.Length; i++)
                    {
                        // Inverts the mapping to give, for each display position, the index of the
                        // call column shown there. For example, DisplayIndex values [1,0,2] give
                        // aiColumns [1,0,2].
                        aiColumns[int.Parse(sColumns[i])] = i;
                    }

                    for (int i = 0; i < aiColumns.Length; i++)
                    {
                        // Mirrors both the column and the position. Continuing with n=3 and
                        // aiColumns [1,0,2]: put column 1 gets display 2, put column 2 gets
                        // display 1, and put column 0 gets display 0.
                        dataGrid_Put.Columns[(aiColumns.Length - 1) - aiColumns[i]].DisplayIndex = (aiColumns.Length - 1) - i;
                    }
                }
            }
            catch (Exception ex)
            {
                // 處理錯誤
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The same mirroring in reverse: the put grid's display order decides the call grid's,
        /// using the same pairing of column k with column n-1-k.
        /// </summary>
        private void SetColumnOrderFromPut()
        {
            try
            {
                string displayOrder = "";
                foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                {
                    if (displayOrder.Length > 0) displayOrder += ",";
                    displayOrder += col.DisplayIndex.ToString();
                }
                if (displayOrder != "")
                {
                    string[] sColumns = displayOrder.Split(',');
                    int[] aiColumns = new int[sColumns.Length];
                    for (int i = 0; i < sColumns.Length; i++)
                    {
                        aiColumns[int.Parse(sColumns[i])] = i;
                    }

                    for (int i = 0; i < aiColumns.Length; i++)
                    {
                        dataGrid_Call.Columns[(aiColumns.Length - 1) - aiColumns[i]].DisplayIndex = (aiColumns.Length - 1) - i;
                    }
                }
            }
            catch (Exception ex)
            {
                // 處理錯誤
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
