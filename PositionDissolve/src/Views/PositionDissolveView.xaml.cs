/*
 * WPF widget code-behind for a position screen that shows a price grid beside call and put option
 * grids, lets the user pick two option legs by clicking long or short cells, and keeps the three
 * grids scrolled together. The constructor takes the view model from the DataContext and binds the
 * grids and combo boxes to its collections. OnFirstLoaded runs the first ReloadPosition once the
 * UI is idle, and Widget_Loaded registers each grid's ScrollViewer in one shared group. The border
 * click handlers read the column index that dataGrid_PreviewMouseLeftButtonUp records, then update
 * the view model's leg A and leg B state (symbol, side, row and highlight) and refresh its
 * quantity and candidate lists.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using PositionDissolve.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace PositionDissolve.Views
{
    /// <summary>
    /// PositionDissolveView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionDissolveView : Widget
    {
        /// <summary>
        /// Captured in the constructor from SynchronizationContext.Current, so it holds the context
        /// of the thread that built the view; it is public so other code can post to that context.
        /// </summary>
        public System.Threading.SynchronizationContext sync = null;
        #region variantes
        /// <summary>
        /// viewModel
        /// </summary>
        private PositionDissolveViewModel viewModel;
        /// <summary>
        /// 是否第一次呼叫OnFirstLoaded
        /// </summary>
        private bool needReloadOnLoaded = true;

        /// <summary>
        /// Display index of the last clicked grid cell; -1 until a cell is clicked, and the long
        /// and short handlers do nothing while it is outside the clicked row's ListSymbol range.
        /// </summary>
        private int m_column = -1;

        private ScrollViewer scrollViewer_Price;
        private ScrollViewer scrollViewer_C;
        private ScrollViewer scrollViewer_P;

        /// <summary>
        /// Maps each grid's ScrollViewer to a group name; all three get the same name built from
        /// this instance's hash code, so Scroll keeps only this view's grids in step.
        /// </summary>
        private Dictionary<ScrollViewer, string> scrollViewers = new Dictionary<ScrollViewer, string>();

        /// <summary>
        /// Latest vertical offset per group name, overwritten by Scroll on every synced scroll.
        /// </summary>
        private Dictionary<string, double> verticalScrollOffsets = new Dictionary<string, double>();


        #endregion

        #region constructor

        /// <summary>
        /// 建構子
        /// </summary>
        public PositionDissolveView()
        {
            // InitializeComponent runs first because the view model comes from the DataContext
            // that the markup sets; the constructor requires that object to be a
            // PositionDissolveViewModel.
            InitializeComponent();

            //=====<viewModel>   
            this.viewModel = this.DataContext as PositionDissolveViewModel;
            // The view model gets its back-reference to this view before SetService is called.
            this.viewModel.view = this;
            this.viewModel.SetService();
            sync = SynchronizationContext.Current;
            comboBox_account.ItemsSource = viewModel.ListAccount;
            comboBox_exchange.ItemsSource = viewModel.ListExchange;
            comboBox_classType.ItemsSource = viewModel.ListClassType;
            dataGrid_Price.ItemsSource = viewModel.priceDatas;
            dataGrid_Call.ItemsSource = viewModel.optionDatasCall;
            dataGrid_Put.ItemsSource = viewModel.optionDatasPut;

            // In the "Dark" resource theme the price grid uses one color for normal and
            // alternating rows, so its rows are not striped; other themes keep the markup's
            // brushes.
            string appExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

            if(appExtendedResources == "Dark")
            {
                dataGrid_Price.RowBackground = new BrushConverter().ConvertFrom("#252526") as SolidColorBrush;
                dataGrid_Price.AlternatingRowBackground = new BrushConverter().ConvertFrom("#252526") as SolidColorBrush;
            }

        }
        #endregion
        #region eventHandlers & delegate



        /// <summary>
        /// channel發送出來之後的處理
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Messages tagged with a Guid other than this widget's channel are ignored.
            EventPlatformArgs e = obj as EventPlatformArgs;
            if (e != null)
            {
                if (e.Guid != channel)
                {
                    return;
                }
            }
        }


        /// <summary>
        /// 取得設定檔
        /// </summary>
        /// <returns></returns>
        public override string GetSettingString()
        {
            // No settings are saved for this widget, so an empty string is returned.
            return string.Empty;
        }

        /// <summary>
        /// 套用設定檔
        /// </summary>
        /// <param name="setting"></param>
        public override void SetSettingString(string setting)
        {
        }

        /// <summary>
        /// 設定Tab的參數
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }



        /// <summary>
        /// 解構子
        /// </summary>
        public override void Dispose()
        {
            // Both calls share one try: a throw from base.Dispose skips UnSetService, and any
            // exception is logged rather than rethrown.
            try
            {
                base.Dispose();
                viewModel.UnSetService();
            }
            catch (Exception ex)
            {
                this.Logger.Error(this, ex);
            }
        }




        /// <summary>
        /// 顯示之後的動作
        /// </summary>
        protected override void OnFirstLoaded()
        {
            base.OnFirstLoaded();
            // 在初次輸出XAML的時候，使用ContextIdle的優先權。可以讓ui在輸出xaml的時候不會太卡
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                new ThreadStart(() =>
                {

                    // The flag makes the first ReloadPosition happen only once, even if this
                    // deferred callback is queued again by a later OnFirstLoaded.
                    if (this.needReloadOnLoaded)
                    {
                        this.needReloadOnLoaded = false;

                        viewModel.ReloadPosition();
                    }
                }));

        }


        #endregion


        #region event

        public void ScrollContent(int index)
        {
        }

        #endregion

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void dataGrid_Price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection keeps rows unhighlighted; the SelectionChanged raised by this
            // assignment finds the index already -1, so it does not repeat.
            dataGrid_Price.SelectedIndex = -1;
        }

        private void dataGrid_Call_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataGrid_Call.SelectedIndex = -1;
        }

        private void dataGrid_Put_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataGrid_Put.SelectedIndex = -1;
        }


        private void border_long_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each long cell's border carries its OptionData row in Tag; ListSymbol holds one
            // symbol per month column, indexed by m_column.
            Border border = sender as Border;

            if (border.Tag != null)
            {
                bool findo = false;
                OptionData data = border.Tag as OptionData;

                // Example: a click in display column 2 picks data.ListSymbol[2]; with m_column
                // still -1 or past the list's end the click does nothing.
                if (m_column >= 0 && m_column < data.ListSymbol.Count)
                {
                    string buy_symbol = data.ListSymbol[m_column];
                    // With no leg A yet, the clicked symbol becomes leg A on side 1 (long) and is
                    // highlighted; findo makes FindSymbolB run afterwards.
                    if (string.IsNullOrEmpty(viewModel.SymbolA))
                    {
                        findo = true;
                        viewModel.SymbolA = buy_symbol;
                        viewModel.SideA = 1;
                        viewModel.OptionDataA = data;
                        viewModel.OptionDataA.SetLongBG(m_column, true);

                        viewModel.SetMaxQty();
                    }
                    else if (viewModel.SymbolA == buy_symbol && viewModel.SideA == 1)
                    {
                        findo = true;
                        foreach (var item in viewModel.optionDatasCall)
                        {
                            for (int i = 0; i < viewModel.list_month.Count; i++)
                            {
                                item.SetLongBG(i, false);
                                item.SetShortBG(i, false);
                            }
                        }
                        foreach (var item in viewModel.optionDatasPut)
                        {
                            for (int i = 0; i < viewModel.list_month.Count; i++)
                            {
                                item.SetLongBG(i, false);
                                item.SetShortBG(i, false);
                            }
                        }

                        viewModel.SymbolA = "";
                        viewModel.SymbolB = "";
                        viewModel.SideA = 0;
                        viewModel.SideB = 0;
                        viewModel.OptionDataA = null;
                        viewModel.OptionDataB = null;

                        viewModel.SetMaxQty();
                    }
                    else if (viewModel.SymbolB == buy_symbol && viewModel.SideB == 1)
                    {
                        if (viewModel.OptionDataB != null)
                        {
                            viewModel.OptionDataB.SetLongBG(m_column, false);
                        }

                        viewModel.SymbolB = "";
                        viewModel.SideB = 0;
                        viewModel.OptionDataB = null;

                        viewModel.SetMaxQty();
                    }
                    else if (viewModel.list_filter_symbol_long.Contains(buy_symbol))
                    {
                        if (viewModel.OptionDataB != null)
                        {
                            for (int i = 0; i < viewModel.list_month.Count; i++)
                            {
                                viewModel.OptionDataB.SetLongBG(i,false);
                                viewModel.OptionDataB.SetShortBG(i, false);
                            }
                        }

                        viewModel.SymbolB = buy_symbol;
                        viewModel.SideB = 1;
                        viewModel.OptionDataB = data;
                        viewModel.OptionDataB.SetLongBG(m_column, true);

                        viewModel.SetMaxQty();
                    }
                    // FindSymbolB runs only after leg A was set or cleared.
                    if (findo)
                    {
                        viewModel.FindSymbolB();
                    }
                }

            }

        }

        /// <summary>
        /// Same leg logic as the long handler, but uses side 2 (short), the short highlight and
        /// list_filter_symbol_short.
        /// </summary>
        private void border_short_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;

            if (border.Tag != null)
            {
                bool findo = false;
                OptionData data = border.Tag as OptionData;

                if (m_column >= 0 && m_column < data.ListSymbol.Count)
                {
                    string sell_symbol = data.ListSymbol[m_column];
                    // An empty leg A makes the clicked symbol leg A on the short side.
                    if (string.IsNullOrEmpty(viewModel.SymbolA))
                    {
                        findo = true;
                        viewModel.SymbolA = sell_symbol;
                        viewModel.SideA = 2;
                        viewModel.OptionDataA = data;
                        viewModel.OptionDataA.SetShortBG(m_column, true);

                        viewModel.SetMaxQty();
                    }
                    else if (viewModel.SymbolA == sell_symbol && viewModel.SideA == 2)
                    {
                        findo = true;
                        foreach (var item in viewModel.optionDatasCall)
                        {
                            for (int i = 0; i < viewModel.list_month.Count; i++)
                            {
                                item.SetLongBG(i, false);
                                item.SetShortBG(i, false);
                            }
                        }
                        foreach (var item in viewModel.optionDatasPut)
                        {
                            for (int i = 0; i < viewModel.list_month.Count; i++)
                            {
                                item.SetLongBG(i, false);
                                item.SetShortBG(i, false);
                            }
                        }

                        viewModel.SymbolA = "";
                        viewModel.SymbolB = "";
                        viewModel.SideA = 0;
                        viewModel.SideB = 0;
                        viewModel.OptionDataA = null;
                        viewModel.OptionDataB = null;

                        viewModel.SetMaxQty();
                    }
                    else if (viewModel.SymbolB == sell_symbol && viewModel.SideB == 2)
                    {
                        if (viewModel.OptionDataB != null)
                        {
                            viewModel.OptionDataB.SetShortBG(m_column, false);
                        }

                        viewModel.SymbolB = "";
                        viewModel.SideB = 0;
                        viewModel.OptionDataB = null;

                        viewModel.SetMaxQty();
                    }
                    else if (viewModel.list_filter_symbol_short.Contains(sell_symbol))
                    {
                        if (viewModel.OptionDataB != null)
                        {
                            for (int i = 0; i < viewModel.list_month.Count; i++)
                            {
                                viewModel.OptionDataB.SetLongBG(i, false);
                                viewModel.OptionDataB.SetShortBG(i, false);
                            }
                        }

                        viewModel.SymbolB = sell_symbol;
                        viewModel.SideB = 2;
                        viewModel.OptionDataB = data;
                        viewModel.OptionDataB.SetShortBG(m_column, true);

                        viewModel.SetMaxQty();
                    }
                    if (findo)
                    {
                        viewModel.FindSymbolB();
                    }
                }

            }
        }


        #region helper methods
        /// <summary>
        /// Walks up the visual tree from the clicked element to the enclosing DataGridCell or
        /// column header; a header click leaves m_column unchanged, and a click outside both
        /// returns early. As a tunneling Preview event on a grid, it runs before a bubbling
        /// mouse-up raised on a border inside that grid's cell.
        /// </summary>
        private void dataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            while (source != null && !(source is DataGridCell) && !(source is System.Windows.Controls.Primitives.DataGridColumnHeader))
                source = VisualTreeHelper.GetParent(source);
            if (source == null) return;

            ItemsControl.ContainerFromElement(sender as DataGrid, e.OriginalSource as DependencyObject);
            if (source is DataGridCell)
            {
                DataGridCell cell = source as DataGridCell;
                // DisplayIndex is the on-screen position, so if columns are reordered, a click
                // maps to the symbol at the new position.
                m_column = cell.Column.DisplayIndex;
            }
        }
        #endregion

        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            // ScrollViewers exist only once the grid templates are applied, hence the lookup in
            // Loaded; the null checks stop a repeated Loaded from calling Add again, which would
            // throw for a key already in the dictionary.
            if (scrollViewer_Price == null)
            {
                scrollViewer_Price = GetScrollViewer(dataGrid_Price);
                if (scrollViewer_Price != null)
                {
                    scrollViewers.Add(scrollViewer_Price, $"group{this.GetHashCode()}");
                    scrollViewer_Price.ScrollChanged += scrollViewer_ScrollChanged;
                }
            }
            if (scrollViewer_P == null)
            {
                scrollViewer_P = GetScrollViewer(dataGrid_Put);
                if (scrollViewer_P != null)
                {
                    scrollViewers.Add(scrollViewer_P, $"group{this.GetHashCode()}");
                    scrollViewer_P.ScrollChanged += scrollViewer_ScrollChanged;
                }
            }
            if (scrollViewer_C == null)
            {
                scrollViewer_C = GetScrollViewer(dataGrid_Call);
                if (scrollViewer_C != null)
                {
                    scrollViewers.Add(scrollViewer_C, $"group{this.GetHashCode()}");
                    scrollViewer_C.ScrollChanged += scrollViewer_ScrollChanged;
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first ScrollViewer under the element, or null if
        /// none; the loop condition stops scanning siblings once a match is found deeper down.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
            {
                return null;
            }

            ScrollViewer result = null;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element) && result == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    result = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    result = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return result;
        }


        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // ScrollChanged also fires when only the extent or viewport changes; those events
                // have zero offset change and are skipped. A horizontal change passes through, but
                // Scroll copies only the vertical offset.
                if (!e.VerticalChange.Equals(0) || !e.HorizontalChange.Equals(0))
                {
                    ScrollViewer scrollViewer = sender as ScrollViewer;

                    Scroll(scrollViewer);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void Scroll(ScrollViewer changedScrollViewer)
        {
            string group;
            try
            {
                // An unregistered ScrollViewer throws KeyNotFoundException here, which the catch
                // logs.
                group = scrollViewers[changedScrollViewer];

                verticalScrollOffsets[group] = changedScrollViewer.VerticalOffset;

                foreach (var otherScrollViewer in scrollViewers.Where(s => s.Value == group && s.Key != changedScrollViewer))
                {
                    // Example: the price grid scrolls to 12, so the call and put grids are moved
                    // to 12; their own ScrollChanged events then reach Scroll, find the price grid
                    // already at 12 and move nothing, which ends the chain.
                    if (!otherScrollViewer.Key.VerticalOffset.Equals(changedScrollViewer.VerticalOffset))
                    {
                        otherScrollViewer.Key.ScrollToVerticalOffset(changedScrollViewer.VerticalOffset);
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
                // Sending is left entirely to the view model, which holds the selected legs.
                viewModel.Send();
        }

        private void border_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // findo remembers whether any leg was selected before the reset, since the fields are
            // cleared below.
            bool findo = false;
            if (viewModel.OptionDataA != null || viewModel.OptionDataB != null)
            {
                findo = true;
            }
            foreach (var item in viewModel.optionDatasCall)
            {
                for (int i = 0; i < viewModel.list_month.Count; i++)
                {
                    item.SetLongBG(i, false);
                    item.SetShortBG(i, false);
                }
            }
            foreach (var item in viewModel.optionDatasPut)
            {
                for (int i = 0; i < viewModel.list_month.Count; i++)
                {
                    item.SetLongBG(i, false);
                    item.SetShortBG(i, false);
                }
            }

            // Both legs return to their empty state: blank symbols, side 0 and no rows.
            viewModel.SymbolA = "";
            viewModel.SymbolB = "";
            viewModel.SideA = 0;
            viewModel.SideB = 0;
            viewModel.OptionDataA = null;
            viewModel.OptionDataB = null;

            // The candidate lists and maximum quantity are refreshed only if a leg was actually
            // cleared.
            if (findo)
            {
                viewModel.FindSymbolB();
                viewModel.SetMaxQty();
            }
        }

        private void ReSetButton_Click(object sender, RoutedEventArgs e)
        {
            // Data is cleared before ReloadPosition so the reload starts from empty collections.
            viewModel.ClearAllData();
            viewModel.ReloadPosition();

        }
    }
}
