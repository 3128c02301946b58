/*
 * Drives a WPF grid of what-if rows, one per price scenario for the selected underlying, showing
 * profit or loss and Greeks for the analysed orders in Common.orderDatas. Framework messages and
 * UI controls feed one shared static row collection. SetPriceList builds the rows and their price
 * factors, CreateVolShockData adds vol-shocked copies, CalcPL values every order on every row, and
 * CalcTCoreGreeks fills Greeks on a pool thread. SetCustomGreeksSetting pushes the current list
 * settings to StrategyOrder.QuoteAdvAPI and re-subscribes each order. Rows must exist before PL or
 * Greeks run, and Greeks are filled only when there are exactly 11 or 33 rows.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;

namespace OptionTrader
{
    /// <summary>
    /// PricePLList.xaml 的互動邏輯
    /// </summary>
    public partial class PricePLList : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each constructor overwrites it, so with
        /// several instances alive it refers only to the last one.
        /// </summary>
        static public PricePLList self = null;
        /// <summary>
        /// Each constructed instance is appended here. Its count at construction time decides which
        /// instance hooks the pass-day control: only the instance built while the list is empty
        /// does.
        /// </summary>
        private static List<PricePLList> list_PricePLList = new List<PricePLList>();
        /// <summary>
        /// Rows are static, so every instance displays and edits the same collection. Row position
        /// matters: CalcPL and DoCalcTCoreGreeks map a row to fixed offsets by its index, which
        /// assumes the 11-row layout from CreateData, optionally followed by 22 shocked rows.
        /// </summary>
        public static ObservableCollection<PricePLData> pricePLDatas = new ObservableCollection<PricePLData>();
        
        /// <summary>
        /// Sorted view bound to the grid. Callers run Refresh after adding or replacing rows so the
        /// sort is applied again.
        /// </summary>
        public static ListCollectionView view = new ListCollectionView(pricePLDatas);
        /// <summary>
        /// Shared settings object bound as DataContext. ListType, VolShock, PassDay and PassDayMax
        /// are read from it by the calculation methods, so a change made in any instance's controls
        /// affects all of them.
        /// </summary>
        public static ChartSettingData settingData = new ChartSettingData();
        Dictionary<int, List<decimal>> dict_add_price = new Dictionary<int, List<decimal>>();
        /// <summary>
        /// Step sent as Interval by SetCustomGreeksSetting. SetPriceList sets it to 2, 5 or 10 for
        /// list types 0, 1 and 2, and for the other types to a Percent value taken from the current
        /// rows.
        /// </summary>
        public decimal m_interval = 2;
        /// <summary>
        /// Guards the one-time column setup and initial list build in PricePLList_Loaded, because
        /// Loaded can fire again each time the control re-enters the visual tree.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// For list types 3 to 5, once this is true SetPriceList refreshes only the real-time row
        /// unless a rebuild is forced. ChangeListType and the empty-order case in
        /// OnFrameworkMessageEx reset it to false.
        /// </summary>
        bool priceListCreated = false;
        /// <summary>
        /// Set true at the end of each SetPriceList run and false by ChangeListType before it
        /// rebuilds.
        /// </summary>
        public static bool isScrollIntoView = false;
        public static string oldparam = "";
        public static bool bChangeCustomGreeksSetting = false;

        /// <summary>
        /// Binds the shared view and settings to the grid, hooks scroll, size and load events, and
        /// registers for the framework message groups that OnFrameworkMessageEx dispatches on.
        /// </summary>
        public PricePLList()
        {
            InitializeComponent();
            self = this;

            // Price descending, then VolShock descending. When prices tie, the +shock row sorts
            // above its base row (VolShock 0) and the -shock row below it.
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Price", System.ComponentModel.ListSortDirection.Descending));
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("VolShock", System.ComponentModel.ListSortDirection.Descending));

            // Rows come from the sorted view while column settings bind through settingData, so
            // ItemsSource and DataContext are set separately.
            myDataGrid.ItemsSource = view; //set datagrid DataContext
            myDataGrid.DataContext = settingData;
            grid_setting.DataContext = settingData;
            DataContext = settingData;
            
            // Only the first instance hooks its own int_passday control. Controls in later
            // instances raise no handler here, so a pass-day change broadcasts its messages only
            // once.
            if (PricePLList.list_PricePLList.Count == 0)
            {
                int_passday.ValueChanged += new RoutedPropertyChangedEventHandler<object>(int_passday_ValueChanged);
            }
            PricePLList.list_PricePLList.Add(this);

            btn_jump.Click += new RoutedEventHandler(btn_jump_Click);
            // scrollBar is a separate scroll bar that drives the grid's inner ScrollViewer through
            // scrollBar_ValueChanged. The wheel handlers below route the grid's scrolling through
            // it as well.
            scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollBar_ValueChanged);

            // A resize changes how many rows fit, so the scroll range is recomputed and the list
            // recentred.
            myDataGrid.SizeChanged += new SizeChangedEventHandler(myDataGrid_SizeChanged);
            myDataGrid.PreviewMouseWheel += new MouseWheelEventHandler(myDataGrid_PreviewMouseWheel);
            scrollBar.PreviewMouseWheel += new MouseWheelEventHandler(scrollBar_PreviewMouseWheel);
            
            this.Loaded += new RoutedEventHandler(PricePLList_Loaded);

            // Each registered group is delivered to OnFrameworkMessageEx.
            // OptionTrader_SetCustomGreeksSetting is registered later in PricePLList_Loaded, and
            // only for instances whose Tag is not "1".
            Func.RegisterMessage(this, "OptionTrader_SetATM");
            Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_ChangeEndDate");
            Func.RegisterMessage(this, "OptionTrader_ChangeDefaultHV");
            Func.RegisterMessage(this, "OptionTrader_ChangeTargetVIX");
            Func.RegisterMessage(this, "OptionTrader_ChangeVolShock");
            Func.RegisterMessage(this, "OptionTrader_SetPLPriceList");
            Func.RegisterMessage(this, "OptionTrader_ChangeExchange");
            Func.RegisterMessage(this, "OptionTrader_TCoreGreeksUpdate");
            Func.RegisterMessage(this, "OptionTrader_CalcTCoreGreeksNSetCustomGreeksSetting");
        }

        /// <summary>
        /// Each wheel notch moves scrollBar by exactly one unit, whatever the size of Delta. A
        /// positive Delta (wheel up) moves toward the top. Marking the event handled stops any
        /// default scrolling.
        /// </summary>
        private void scrollBar_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                scrollBar.Value -= 1;
            else
                scrollBar.Value += 1;
            e.Handled = true;
        }

        /// <summary>
        /// Same rule as the scroll bar's wheel handler. Handling the event keeps the DataGrid's own
        /// ScrollViewer from scrolling by itself, so scrollBar.Value stays the single source of the
        /// vertical offset.
        /// </summary>
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                scrollBar.Value -= 1;
            else
                scrollBar.Value += 1;
            e.Handled = true;
        }

        private void myDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Queued to the dispatcher, so the new size is in effect before the range is measured.
            ScrollToTargetPrice();            
        }

        /// <summary>
        /// Copies scrollBar.Value to the first ScrollViewer found inside the grid. Before the
        /// grid's template has produced one, GetScrollbar returns null and nothing moves.
        /// </summary>
        void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollViewer scrollViewer = GetScrollbar(myDataGrid);

            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset(scrollBar.Value);
        }

        /// <summary>
        /// Rebuilds the vol-shock rows. It removes every row with a nonzero VolShock, then, if
        /// settingData.VolShock is nonzero, adds a +shock and a -shock copy of each remaining base
        /// row. 11 base rows become 33, the count DoCalcTCoreGreeks expects for its second layout.
        /// Errors are logged and the collection is left as it was at the point of failure.
        /// </summary>
        private void CreateVolShockData()
        {
            try
            {
                // Iterates a snapshot, because removing from pricePLDatas while enumerating it
                // directly would throw.
                var datas = pricePLDatas.Cast<PricePLData>().ToList();
                foreach (PricePLData pp in datas)
                {
                    // Base rows have VolShock 0. Dropping the earlier shocked rows first keeps
                    // repeated calls from stacking extra copies.
                    if (pp.VolShock != 0)
                        pricePLDatas.Remove(pp);
                }

                // With VolShock 0 only the removal above runs, which leaves just the base rows.
                if (settingData.VolShock != 0)
                {
                    decimal origPrice = 0;
                    // The base price is the underlying's price when the target underlying is
                    // Common.UnderlyingG, and the future's price otherwise. SetPriceList picks its
                    // hv value the same way.
                    if (Common.target_symbol_underlying == Common.UnderlyingG)
                        origPrice = Common.target_price_underlying;
                    else
                        origPrice = Common.target_price_future;

                    // A second snapshot holds only base rows, so the copies added inside the loop
                    // are not visited again.
                    datas = pricePLDatas.Cast<PricePLData>().ToList();
                    foreach (PricePLData pp in datas)
                    {
                        // For list types 3 to 5 only the real-time row is built on the live price.
                        // The other rows use target_reference_underlying as their base, as
                        // SetPriceList does for those types.
                        if ((settingData.ListType == 3)
                            || (settingData.ListType == 4)
                            || (settingData.ListType == 5))
                        {
                            if (pp.IsRealTime)
                            {
                                PricePLData pp1 = new PricePLData(origPrice, pp.PriceFactor, pp.Percent, pp.IsRealTime);
                                // Each pair copies PriceFactor, Percent and IsRealTime from its
                                // base row and differs only in the sign of VolShock. For example,
                                // VolShock 2 produces rows at +2 and -2 around the base row's 0.
                                pp1.VolShock = settingData.VolShock;
                                pricePLDatas.Add(pp1);

                                PricePLData pp11 = new PricePLData(origPrice, pp.PriceFactor, pp.Percent, pp.IsRealTime);
                                pp11.VolShock = -settingData.VolShock;
                                pricePLDatas.Add(pp11);
                            }
                            else
                            {
                                PricePLData pp1 = new PricePLData(Common.target_reference_underlying, pp.PriceFactor, pp.Percent, pp.IsRealTime);
                                pp1.VolShock = settingData.VolShock;
                                pricePLDatas.Add(pp1);

                                PricePLData pp11 = new PricePLData(Common.target_reference_underlying, pp.PriceFactor, pp.Percent, pp.IsRealTime);
                                pp11.VolShock = -settingData.VolShock;
                                pricePLDatas.Add(pp11);
                            }
                        }
                        else
                        {
                            PricePLData pp1 = new PricePLData(origPrice, pp.PriceFactor, pp.Percent, pp.IsRealTime);
                            pp1.VolShock = settingData.VolShock;
                            pricePLDatas.Add(pp1);

                            PricePLData pp11 = new PricePLData(origPrice, pp.PriceFactor, pp.Percent, pp.IsRealTime);
                            pp11.VolShock = -settingData.VolShock;
                            pricePLDatas.Add(pp11);
                        }
                    }
                }

                // Re-applies the Price/VolShock sort so each pair lands beside its base row.
                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Depth-first search of the visual tree. It returns the first ScrollViewer met, or null if
        /// the subtree has none, for example before the template is applied.
        /// </summary>
        private static ScrollViewer GetScrollbar(DependencyObject dep)
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(dep, i);

                // The child is tested before its own descendants, so the first ScrollViewer on the
                // earliest branch wins.
                if (child != null && child is ScrollViewer)
                    return child as ScrollViewer;

                ScrollViewer sub = GetScrollbar(child);

                if (sub != null)
                    return sub;
            }
            return null;
        }
        /// <summary>
        /// Runs on every Loaded event. Only the first one sets up columns and builds the list;
        /// every one recentres the scroll position.
        /// </summary>
        void PricePLList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // Tag "1" switches the grid to its alternate column set: columns 4 and 5 are
                    // hidden and 6 to 9 shown. Such an instance never registers for
                    // OptionTrader_SetCustomGreeksSetting.
                    if (this.Tag != null && this.Tag.ToString() == "1")
                    {
                        myDataGrid.Columns[4].Visibility = Visibility.Collapsed;
                        myDataGrid.Columns[5].Visibility = Visibility.Collapsed;
                        myDataGrid.Columns[6].Visibility = Visibility.Visible;
                        myDataGrid.Columns[7].Visibility = Visibility.Visible;
                        myDataGrid.Columns[8].Visibility = Visibility.Visible;
                        myDataGrid.Columns[9].Visibility = Visibility.Visible;


                    }
                    else
                    {
                        Func.RegisterMessage(this, "OptionTrader_SetCustomGreeksSetting");
                    }
                    // Builds the first rows, PL and greeks settings through the same path used
                    // when the user changes the list type.
                    ChangeListType("1");

                }
                // Runs on every load, so a control that is reloaded is recentred too.
                ScrollToTargetPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sizes and recentres the external scroll bar from the grid's ScrollViewer. The work is
        /// queued rather than run inline, so calling it right after rows change still measures the
        /// new extent.
        /// </summary>
        private void ScrollToTargetPrice()
        {
            try
            {
                // ContextIdle priority runs after pending layout and binding work, when the
                // ScrollViewer's ScrollableHeight reflects the current rows.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                {
                    try
                    {
                        // Forces a layout pass so rows added just before this callback are counted
                        // in ScrollableHeight.
                        myDataGrid.UpdateLayout();

                        ScrollViewer scrollViewer = GetScrollbar(myDataGrid);

                        if (scrollViewer != null)
                        {
                            // Viewport equals the row count minus the scrollable range. For
                            // example, 33 rows with ScrollableHeight 20 gives a viewport of 13. It
                            // is left unchanged when the difference is zero or negative.
                            if (pricePLDatas.Count - scrollViewer.ScrollableHeight > 0)
                            {
                                scrollBar.ViewportSize = pricePLDatas.Count - scrollViewer.ScrollableHeight;
                            }

                            // With no scrollable range, Maximum and Value keep their earlier
                            // values.
                            if (scrollViewer.ScrollableHeight > 0)
                            {
                                scrollBar.Maximum = scrollViewer.ScrollableHeight;
                                // Sets Value to half the range, for example 10 when the range is
                                // 20. Through scrollBar_ValueChanged this moves the grid to its
                                // middle rows, where the real-time row sits.
                                scrollBar.Value = scrollViewer.ScrollableHeight / 2;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the pass-day value from settingData (kept in sync with int_passday by binding),
        /// not from the event arguments. It publishes the remaining days and asks the charts and
        /// the greeks service to refresh.
        /// </summary>
        private void int_passday_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Remaining days equal the maximum minus the days passed. For example, PassDayMax
                // 30 and PassDay 10 leave 20.
                Common.select_left_day = settingData.PassDayMax - settingData.PassDay;
                Func.SendMessage(this, MessageType.Update, settingData.PassDay, "OptionTrader_ChangeLeftDay");
                Func.SendMessage(this, MessageType.Update, null, "OptionTrader_ReDrawOrderPLChart");
                Func.SendMessage(this, MessageType.Update, null, "OptionTrader_ReDrawPDFChart");

                // The new PassDay goes out as ChgEndDate, and orders are re-subscribed so fresh
                // greeks arrive.
                SetCustomGreeksSetting(this + ".int_passday_ValueChanged");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The jump button only recentres the list. It does not rebuild rows.
        /// </summary>
        void btn_jump_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ScrollToTargetPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches framework messages on Group.ToString(). Groups that match nothing are
        /// ignored. Any exception, including one from a null Group, is logged and swallowed, so a
        /// failed step leaves the later steps of that branch undone.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Full rebuild: new rows with new price factors, then PL, then greeks settings and
                // subscriptions.
                if (Group.ToString() == "OptionTrader_SetPLPriceList")
                {
                    SetPriceList(true, true);
                    CalcPL();
                    CalcGreeks();
                    SetCustomGreeksSetting(this + ".OnFrameworkMessageEx OptionTrader_SetPLPriceList");
                }
                else if (Group.ToString() == "OptionTrader_ChangeVolShock")
                {
                    // A nonzero shock swaps column 0 for columns 1 and 3. Zero shock restores
                    // column 0.
                    if (settingData.VolShock != 0)
                    {
                        myDataGrid.Columns[0].Visibility = Visibility.Collapsed;
                        myDataGrid.Columns[1].Visibility = Visibility.Visible;
                        myDataGrid.Columns[3].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        myDataGrid.Columns[0].Visibility = Visibility.Visible;
                        myDataGrid.Columns[1].Visibility = Visibility.Collapsed;
                        myDataGrid.Columns[3].Visibility = Visibility.Collapsed;
                    }
                    // The order matters. Shocked rows must exist before CalcPL and the Greeks
                    // calculation run over them, and the scroll range is taken after the row count
                    // changes.
                    CreateVolShockData();
                    CalcPL();
                    CalcGreeks();
                    ScrollToTargetPrice();
                    SetCustomGreeksSetting(this + ".OnFrameworkMessageEx OptionTrader_ChangeVolShock");

                    Func.SendMessage(this, MessageType.Update, null, "OptionTrader_ReDrawOrderPLChart");
                }
                else if (Group.ToString() == "OptionTrader_SetATM" ||
                    Group.ToString() == "OptionTrader_AddOrderPLChart")
                {
                    // With no orders the list is rebuilt with fresh factors and priceListCreated
                    // is cleared, so the next call for types 3 to 5 recreates the list. With
                    // orders present only row prices are refreshed and the factors chosen earlier
                    // stay.
                    if (Common.orderDatas.Count == 0)
                    {
                        priceListCreated = false;
                        SetPriceList(false, true);
                    }
                    else
                        SetPriceList(false, false);
                    CalcPL();
                    if (Group.ToString() == "OptionTrader_AddOrderPLChart")
                    {
                        // calcType is fixed at 1, so after an order is added the Greeks always
                        // come from CalcTCoreGreeks on a pool thread.
                        int calcType = 1; // total greeks are calculated by the TCore greeks API
                        if (calcType == 0)
                        {
                            CalcGreeks();
                        }
                        else if (calcType == 1)
                        {   
                            CalcTCoreGreeks();
                        }
                    }
                }
                else if (Group.ToString() == "OptionTrader_ChangeEndDate")
                {
                    // The pass-day range is capped at the days left until the selected end date.
                    settingData.PassDayMax = Common.left_day;

                    DateTime start_date;
                    // Today's date on the server clock: local time shifted by
                    // Common.diff_servertime seconds, then cut to midnight by formatting and
                    // parsing only the date.
                    DateTime now = DateTime.Now;
                    now = now.AddSeconds(Common.diff_servertime);
                    start_date = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                    // A non-empty trading date in yyyyMMdd form overrides the clock-based start
                    // date.
                    string trading_day = Common.GetTradingDate(OptionSelector.m_symbol);
                    if (!String.IsNullOrEmpty(trading_day))
                        start_date = DateTime.ParseExact(trading_day, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

                    settingData.StartDate = start_date;

                    if (Common.end_date != "")
                    {
                        // Common.end_date is prefixed with "20" before parsing, so a date written
                        // with a two-digit year gets a four-digit one. The same value becomes both
                        // EndDate and the selected date.
                        DateTime end_date = Convert.ToDateTime("20" + Common.end_date);
                        settingData.EndDate = end_date;
                        settingData.SelectDate = end_date;
                    }
                }
                else if (Group.ToString() == "OptionTrader_ChangeExchange")
                {

                    // Headers come from resources with different keys for each exchange mode.
                    // Columns 0 and 1 share one key, so they always show the same header.
                    if (Common.IsSSE)
                    {
                        myDataGrid.Columns[0].Header = Func.GetResource("OptionTrader.k18031", "Short Put").ToString();
                        myDataGrid.Columns[1].Header = Func.GetResource("OptionTrader.k18031", "Short Put").ToString();
                        myDataGrid.Columns[5].Header = Func.GetResource("OptionTrader.k18051", "Short Put").ToString();
                    }
                    else

                    {
                        myDataGrid.Columns[0].Header = Func.GetResource("OptionTrader.k1803", "Short Put").ToString();
                        myDataGrid.Columns[1].Header = Func.GetResource("OptionTrader.k1803", "Short Put").ToString();
                        myDataGrid.Columns[5].Header = Func.GetResource("OptionTrader.k1805", "Short Put").ToString();
                    }

                }
                else if (Group.ToString() == "OptionTrader_ChangeDefaultHV")
                {
                    // Applies the default HV only when sigma_type is 0. It is capped at 200, and
                    // otherwise rounded to one decimal: 35.67 becomes 35.7.
                    if (Common.sigma_type == 0)
                    {
                        if (Common.defalut_hv > 200)
                            settingData.Sigma = 200;
                        else
                            settingData.Sigma = (decimal)Math.Round(Common.defalut_hv, 1);
                    }
                }
                else if (Group.ToString() == "OptionTrader_ChangeTargetVIX")
                {
                    // Applies target_vix only when sigma_type is 1, rounded to one decimal.
                    if (Common.sigma_type == 1)
                    {
                        settingData.Sigma = (decimal)Math.Round(Common.target_vix, 1);
                    }
                }
                else if (Group.ToString() == "OptionTrader_TCoreGreeksUpdate")
                {
                    // New greeks data arrived: row prices are refreshed without rebuilding, then
                    // PL, then Greeks on a pool thread.
                    SetPriceList(false, false);
                    CalcPL();
                    CalcTCoreGreeks();
                }
                else if (Group.ToString() == "OptionTrader_SetCustomGreeksSetting")
                {
                    SetCustomGreeksSetting(this + ".OnFrameworkMessageEx OptionTrader_SetCustomGreeksSetting");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds or refreshes the shared rows for the current ListType. needCreateNewPriceList
        /// forces a rebuild for types 3 to 5 even if a list already exists. needChangePriceFactor
        /// clears the rows, assigns new price factors and re-adds the shocked rows. Both paths end
        /// by updating m_interval and recentring the list.
        /// </summary>
        private void SetPriceList(bool needCreateNewPriceList, bool needChangePriceFactor)
        {
            try
            {
                // With no future price nothing happens: no rows, no interval update, no scrolling.
                if (Common.target_price_future == 0)
                    return;

                // Types 3 to 5 space their factors from the reference price toward the price
                // limits. Types 0 to 2 use fixed factor tables.
                if ((settingData.ListType == 3)
                    || (settingData.ListType == 4)
                    || (settingData.ListType == 5))
                {
                    // hv holds the live price that the real-time row shows: the underlying's price
                    // for Common.UnderlyingG, the future's price otherwise.
                    decimal hv = 0;
                    if (Common.target_symbol_underlying == Common.UnderlyingG)
                        hv = Common.target_price_underlying;
                    else
                        hv = Common.target_price_future;

                    if (needCreateNewPriceList || !priceListCreated)
                    {
                        // The reference price is the divisor for every factor below, so the list
                        // is built only when it is nonzero.
                        if (Common.target_price_future != 0 && Common.target_reference_underlying != 0)
                        {
                            CreateData(needChangePriceFactor);
                            priceListCreated = true;

                            // Each step is one fifth of the distance to the limit, times 1, 2 or 3
                            // for types 3, 4 and 5. A missing limit (zero) falls back to ±10% of
                            // the reference.
                            decimal dtick_previous = 0;
                            decimal dtick_next = 0;
                            // For example, reference 100 and upper limit 110 give dtick_previous
                            // 2. With no lower limit, 0.9 × 100 = 90 gives dtick_next 2.
                            if (settingData.ListType == 3)
                            {
                                if (Common.target_upperlimit_underlying != 0)
                                    dtick_previous = (Common.target_upperlimit_underlying - Common.target_reference_underlying) / 5;
                                else
                                    dtick_previous = ((Common.target_reference_underlying * 1.1M) - Common.target_reference_underlying) / 5;

                                if (Common.target_lowerlimit_underlying != 0)
                                    dtick_next = (Common.target_reference_underlying - Common.target_lowerlimit_underlying) / 5;
                                else
                                    dtick_next = (Common.target_reference_underlying - (Common.target_reference_underlying * 0.9M)) / 5;
                            }
                            else if (settingData.ListType == 4)
                            {
                                // Doubled step. With the same numbers both steps are 4, so the
                                // factors reach 1.20 and 0.80.
                                if (Common.target_upperlimit_underlying != 0)
                                    dtick_previous = (Common.target_upperlimit_underlying - Common.target_reference_underlying) * 2 / 5;
                                else
                                    dtick_previous = ((Common.target_reference_underlying * 1.1M) - Common.target_reference_underlying) * 2 / 5;

                                if (Common.target_lowerlimit_underlying != 0)
                                    dtick_next = (Common.target_reference_underlying - Common.target_lowerlimit_underlying) * 2 / 5;
                                else
                                    dtick_next = (Common.target_reference_underlying - (Common.target_reference_underlying * 0.9M)) * 2 / 5;
                            }
                            else if (settingData.ListType == 5)
                            {
                                // Tripled step. Both steps are 6, so the factors reach 1.30 and
                                // 0.70.
                                if (Common.target_upperlimit_underlying != 0)
                                    dtick_previous = (Common.target_upperlimit_underlying - Common.target_reference_underlying) * 3 / 5;
                                else
                                    dtick_previous = ((Common.target_reference_underlying * 1.1M) - Common.target_reference_underlying) * 3 / 5;

                                if (Common.target_lowerlimit_underlying != 0)
                                    dtick_next = (Common.target_reference_underlying - Common.target_lowerlimit_underlying) * 3 / 5;
                                else
                                    dtick_next = (Common.target_reference_underlying - (Common.target_reference_underlying * 0.9M)) * 3 / 5;
                            }

                            List<decimal> priceFactors = new List<decimal>();

                            if (Common.target_reference_underlying == 0)
                                return;

                            // Ten factors, from highest to lowest, with no entry for the reference
                            // itself. With steps of 2 on a reference of 100 they run 1.10, 1.08,
                            // 1.06, 1.04, 1.02, then 0.98 down to 0.90.
                            priceFactors.Add((Common.target_reference_underlying + (dtick_previous * 5)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying + (dtick_previous * 4)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying + (dtick_previous * 3)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying + (dtick_previous * 2)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying + (dtick_previous * 1)) / Common.target_reference_underlying);

                            priceFactors.Add((Common.target_reference_underlying - (dtick_next * 1)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying - (dtick_next * 2)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying - (dtick_next * 3)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying - (dtick_next * 4)) / Common.target_reference_underlying);
                            priceFactors.Add((Common.target_reference_underlying - (dtick_next * 5)) / Common.target_reference_underlying);

                            // j counts only non-real-time rows, so the ten factors fill the ten
                            // rows around the real-time row that CreateData puts at index 5.
                            if (needChangePriceFactor)
                            {
                                int j = 0;
                                for (int i = 0; i < pricePLDatas.Count; i++)
                                {
                                    if (pricePLDatas[i].IsRealTime == false)
                                    {
                                        pricePLDatas[i].Price = Common.target_reference_underlying;
                                        pricePLDatas[i].PriceFactor = priceFactors[j];
                                        pricePLDatas[i].Percent = Math.Round((pricePLDatas[i].Price - Common.target_reference_underlying) / Common.target_reference_underlying * 100, 2, MidpointRounding.AwayFromZero);
                                        j++;
                                    }
                                    else
                                    {
                                        pricePLDatas[i].Price = hv;
                                        // The real-time row's percent is the future price against
                                        // the reference. For example, future 102 and reference 100
                                        // give 2.00, rounded to two places with halves going away
                                        // from zero.
                                        pricePLDatas[i].Percent = Math.Round((Common.target_price_future - Common.target_reference_underlying) / Common.target_reference_underlying * 100, 2, MidpointRounding.AwayFromZero); ;
                                    }
                                }

                                // The rows were just recreated, so the shocked copies are added
                                // again from the new base rows.
                                CreateVolShockData();
                            }
                            else
                            {
                                // Only the first real-time row is updated; the loop stops there.
                                for (int i = 0; i < pricePLDatas.Count; i++)
                                {
                                    if (pricePLDatas[i].IsRealTime)
                                    {
                                        pricePLDatas[i].Price = hv;
                                        pricePLDatas[i].Percent = Math.Round((Common.target_price_future - Common.target_reference_underlying) / Common.target_reference_underlying * 100, 2, MidpointRounding.AwayFromZero); ;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    else if (Common.target_price_future != 0)
                    {
                        // The list already exists and no rebuild was asked for, so only the
                        // real-time row takes the new live price and percent.
                        for (int i = 0; i < pricePLDatas.Count; i++)
                        {
                            if (pricePLDatas[i].IsRealTime == true)
                            {
                                pricePLDatas[i].Price = hv;
                                pricePLDatas[i].Percent = Math.Round((Common.target_price_future - Common.target_reference_underlying) / Common.target_reference_underlying * 100, 2, MidpointRounding.AwayFromZero); ;
                                break;
                            }
                        }
                    }
                }
                else if ((settingData.ListType == 0)
                    || (settingData.ListType == 1)
                    || (settingData.ListType == 2))
                {
                    if (Common.target_price_future != 0)
                    {
                        // Clears first only when needChangePriceFactor is true. Otherwise the
                        // existing rows, shocked ones included, are kept.
                        CreateData(needChangePriceFactor);

                        List<decimal> priceFactors = new List<decimal>();
                        // Fixed symmetric tables. Type 0 steps 2% out to ±10%, type 1 steps 5% out
                        // to ±25%, and type 2 steps 10% out to ±50%, matching the m_interval of 2,
                        // 5 or 10 set below.
                        if (settingData.ListType == 0)
                        {
                            priceFactors.Add(1.10M);
                            priceFactors.Add(1.08M);
                            priceFactors.Add(1.06M);
                            priceFactors.Add(1.04M);
                            priceFactors.Add(1.02M);
                            priceFactors.Add(0.98M);
                            priceFactors.Add(0.96M);
                            priceFactors.Add(0.94M);
                            priceFactors.Add(0.92M);
                            priceFactors.Add(0.90M);
                        }
                        else if (settingData.ListType == 1)
                        {
                            priceFactors.Add(1.25M);
                            priceFactors.Add(1.20M);
                            priceFactors.Add(1.15M);
                            priceFactors.Add(1.10M);
                            priceFactors.Add(1.05M);
                            priceFactors.Add(0.95M);
                            priceFactors.Add(0.90M);
                            priceFactors.Add(0.85M);
                            priceFactors.Add(0.80M);
                            priceFactors.Add(0.75M);
                        }
                        else if (settingData.ListType == 2)
                        {
                            priceFactors.Add(1.50M);
                            priceFactors.Add(1.40M);
                            priceFactors.Add(1.30M);
                            priceFactors.Add(1.20M);
                            priceFactors.Add(1.10M);
                            priceFactors.Add(0.90M);
                            priceFactors.Add(0.80M);
                            priceFactors.Add(0.70M);
                            priceFactors.Add(0.60M);
                            priceFactors.Add(0.50M);
                        }

                        decimal hv = 0;
                        if (Common.target_symbol_underlying == Common.UnderlyingG)
                            hv = Common.target_price_underlying;
                        else
                            hv = Common.target_price_future;

                        if (needChangePriceFactor)
                        {
                            int j = 0;
                            for (int i = 0; i < pricePLDatas.Count; i++)
                            {
                                // Ten factors fill the ten non-real-time rows. This count holds
                                // because CreateData(true) cleared the list and rebuilt exactly 11
                                // rows.
                                if (pricePLDatas[i].IsRealTime == false)
                                {
                                    pricePLDatas[i].Price = hv;
                                    pricePLDatas[i].PriceFactor = priceFactors[j];
                                    pricePLDatas[i].Percent = Math.Round((pricePLDatas[i].Price - hv) / hv * 100, 0, MidpointRounding.AwayFromZero);
                                    j++;
                                }
                                else
                                {
                                    // The real-time row keeps its own PriceFactor from CreateData
                                    // (1.00) and a percent of 0.
                                    pricePLDatas[i].Price = hv;
                                    pricePLDatas[i].Percent = 0;
                                }
                            }

                            CreateVolShockData();
                        }
                        else
                        {
                            // Without a factor change every row, shocked ones included, is
                            // re-priced to hv while keeping its PriceFactor.
                            for (int i = 0; i < pricePLDatas.Count; i++)
                            {

                                pricePLDatas[i].Price = hv;
                                if (!pricePLDatas[i].IsRealTime)
                                    pricePLDatas[i].Percent = Math.Round((pricePLDatas[i].Price - hv) / hv * 100, 0, MidpointRounding.AwayFromZero);
                                else
                                    pricePLDatas[i].Percent = 0;
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, "future target price is zero");
                    }
                }

                // Types 0 to 2 take a fixed interval matching their table step.
                if ((settingData.ListType == 0) ||
                      (settingData.ListType == 1) ||
                      (settingData.ListType == 2)
                  )
                {
                    switch (settingData.ListType)
                    {
                        case 0:
                            m_interval = 2;
                            break;
                        case 1:
                            m_interval = 5;
                            break;
                        case 2:
                            m_interval = 10;
                            break;
                    }
                }
                else
                {
                    //取中間那個
                    List<decimal> list_percent = new List<decimal>();
                    // Collects the distinct Percent values, sorts them in ascending order and
                    // takes the element one past the middle index. For example, {-1, 0, 2} has 3
                    // entries, so index 3/2 + 1 = 2 gives 2.
                    foreach (PricePLData pp in pricePLDatas.ToList())
                    {
                        if (!list_percent.Contains(pp.Percent))
                            list_percent.Add(pp.Percent);                        
                    }
                    list_percent.Sort();
                    m_interval = list_percent[(list_percent.Count / 2) + 1];
                }

                // Recentres after the row set or prices changed.
                ScrollToTargetPrice();
                isScrollIntoView = true;
            }
            catch (Exception ex)
            {
                // Adds the source line of the failing frame to the log. This reads 0 when no
                // symbol information is available.
                int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "in " + line.ToString());
            }
        }

        public static void CalcGreeks()
        {
        }

        

        /// <summary>
        /// Fills the Greeks of row pdataindex from the TCore greeks data at the given offsets,
        /// evaluated at the row's PriceOri. An out-of-range row index or a list shorter than five
        /// entries throws and is logged. Runs on a pool thread when reached through
        /// CalcTCoreGreeks.
        /// </summary>
        public void CalcGreeksList( int pdataindex, int DeltaIndex, int GammaIndex, int ThetaIndex, int VegaIndex)
        {
            try
            {
                PricePLData pricePLData = pricePLDatas[pdataindex];
                // A null result leaves the row's previous Greeks unchanged.
                List<decimal> list = PLChartContainer.CalcTCoreGreeksData(1, DeltaIndex, GammaIndex, ThetaIndex, VegaIndex, pricePLData.PriceOri);
                if (list != null)
                {
                    // Under the GALAXY system, list[0] is rescaled by the ratio of point values.
                    // For example, target_point_value 50 and point_value 10 multiply it by 5. A
                    // zero point_value skips this to avoid dividing by zero.
                    if (Common.TCSystemName == "GALAXY")
                    {
                        if (Common.point_value != 0)
                        {
                            list[0] = list[0] * (Common.target_point_value / Common.point_value);
                        }
                    }
                    // A zero target point value yields a future delta of 0 rather than a division
                    // by zero.
                    if (Common.target_point_value == 0)
                    {
                        pricePLData.DeltaFuture = 0;
                    }
                    else
                    {
                        pricePLData.DeltaFuture = list[4] / Common.target_point_value;
                    }
                    // Delta is scaled by the row price. For example, list[0] 0.5 at price 100
                    // gives 50.
                    pricePLData.Delta = list[0] * pricePLData.Price;
                    pricePLData.Gamma = list[1];
                    // Final Gamma is list[1] × Price² × point_value × 0.01. For example, 0.002 ×
                    // 100² × 50 × 0.01 = 10.
                    pricePLData.Gamma = list[1] * pricePLData.Price * pricePLData.Price * Common.point_value * 0.01M;
                    // Theta and Vega are taken unscaled.
                    pricePLData.Theta = list[2];
                    pricePLData.Vega = list[3];
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Maps each row index to its block of four greeks-data offsets and computes them one row
        /// at a time. Any row count other than 11 or 33 (for example while rows are being rebuilt)
        /// computes nothing. The msg argument is not used.
        /// </summary>
        void DoCalcTCoreGreeks(object msg)
        {
            try
            {
                if (pricePLDatas.Count == 0)
                    return;

                // Eleven base rows. Row 5, the real-time row, uses offsets 1 to 4. The rows above
                // it step back by 180 per row and the rows below it step forward. Offsets are
                // passed in delta, gamma, theta, vega order, so row 0 reads 811, 812, 814 and 813.
                if (pricePLDatas.Count == 11)
                {
                    CalcGreeksList(0, 811, 812, 814, 813);
                    CalcGreeksList(1, 631, 632, 634, 633);
                    CalcGreeksList(2, 451, 452, 454, 453);
                    CalcGreeksList(3, 271, 272, 274, 273);
                    CalcGreeksList(4, 91, 92, 94, 93);
                    CalcGreeksList(5, 1, 2, 4, 3);
                    CalcGreeksList(6, 181, 182, 184, 183);
                    CalcGreeksList(7, 361, 362, 364, 363);
                    CalcGreeksList(8, 541, 542, 544, 543);
                    CalcGreeksList(9, 721, 722, 724, 723);
                    CalcGreeksList(10, 901, 902, 904, 903);
                }
                else if (pricePLDatas.Count == 33)
                {
                    // Thirty-three rows: the 11 base rows plus a shocked pair for each. Row 11 +
                    // 2k takes its base row's offsets + 10 and row 12 + 2k takes + 20. For
                    // example, rows 11, 0 and 12 use 821, 811 and 831.
                    CalcGreeksList(11, 821, 822, 824, 823);
                    CalcGreeksList(0, 811, 812, 814, 813);
                    CalcGreeksList(12, 831, 832, 834, 833);
                    CalcGreeksList(13, 641, 642, 644, 643);
                    CalcGreeksList(1, 631, 632, 634, 633);
                    CalcGreeksList(14, 651, 652, 654, 653);
                    CalcGreeksList(15, 461, 462, 464, 463);
                    CalcGreeksList(2, 451, 452, 454, 453);
                    CalcGreeksList(16, 471, 472, 474, 473);
                    CalcGreeksList(17, 281, 282, 284, 283);
                    CalcGreeksList(3, 271, 272, 274, 273);
                    CalcGreeksList(18, 291, 292, 294, 293);
                    CalcGreeksList(19, 101, 102, 104, 103);
                    CalcGreeksList(4, 91, 92, 94, 93);
                    CalcGreeksList(20, 111, 112, 114, 113);
                    CalcGreeksList(21, 11, 12, 14, 13);
                    CalcGreeksList(5, 1, 2, 4, 3);
                    CalcGreeksList(22, 21, 22, 24, 23);
                    CalcGreeksList(23, 191, 192, 194, 193);
                    CalcGreeksList(6, 181, 182, 184, 183);
                    CalcGreeksList(24, 201, 202, 204, 203);
                    CalcGreeksList(25, 371, 372, 374, 373);
                    CalcGreeksList(7, 361, 362, 364, 363);
                    CalcGreeksList(26, 381, 382, 384, 383);
                    CalcGreeksList(27, 551, 552, 554, 553);
                    CalcGreeksList(8, 541, 542, 544, 543);
                    CalcGreeksList(28, 561, 562, 564, 563);
                    CalcGreeksList(29, 731, 732, 734, 733);
                    CalcGreeksList(9, 721, 722, 724, 723);
                    CalcGreeksList(30, 741, 742, 744, 743);
                    CalcGreeksList(31, 911, 912, 914, 913);
                    CalcGreeksList(10, 901, 902, 904, 903);
                    CalcGreeksList(32, 921, 922, 924, 923);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hands DoCalcTCoreGreeks to the thread pool and returns at once. Greeks are written to
        /// the shared rows off the UI thread, after any CalcPL call made just before it.
        /// </summary>
        public void CalcTCoreGreeks()
        {
            try
            {
                ThreadPool.QueueUserWorkItem(DoCalcTCoreGreeks, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets PL on every shared row by summing each analysed order's value at that row's price.
        /// Eleven rows use per-order greeks lists for options. Other row counts value positions
        /// from live day PL or from the European or American option models in PLCommon, depending
        /// on Common.option_style. Any exception is logged and leaves some rows with their earlier
        /// PL.
        /// </summary>
        public static void CalcPL()
        {
            try
            {
                #region 判斷是否要用市場計算最大獲利損失
                // Nets each symbol's analysed exposure: signed order quantity plus position. If
                // every symbol nets to zero, or no order is analysed, calcWithMarket is true.
                Dictionary<string, int> symbolDic = new Dictionary<string, int>();
                foreach (OrderData orderData in Common.orderDatas)
                {
                    if (!orderData.IsAnalysis)
                        continue;

                    int qty = 0;
                    int position = 0;
                    if (orderData.Side == Define.SIDE.Buy)
                        qty = orderData.OrderQty;
                    else
                        qty = -orderData.OrderQty;

                    position = orderData.Position;

                    // For example, a buy order for 2 against a position of -2 nets to 0.
                    int gross = qty + position;
                    if (symbolDic.ContainsKey(orderData.Symbol))
                        symbolDic[orderData.Symbol] = symbolDic[orderData.Symbol] + gross;
                    else
                        symbolDic[orderData.Symbol] = gross;
                }

                bool calcWithMarket = true;
                foreach (int qty in symbolDic.Values)
                {
                    if (qty != 0)
                    {
                        calcWithMarket = false;
                        break;
                    }
                }
                #endregion

                // With exactly 11 rows, PL comes from each option order's GreeksList at a fixed
                // offset per row. Futures are valued directly at the row price.
                if (pricePLDatas.Count == 11)
                {
                    // Offset per row index. Row 5 has 0, so its PL is always set to 0 and no order
                    // is visited for it.
                    int[] diff = new int[] { 810, 630, 450, 270, 90, 0, 180, 360, 540, 720, 900 };

                    foreach (PricePLData pricePLData in pricePLDatas)
                    {
                        // IndexOf finds the position in the collection, not in the sorted view, so
                        // the offsets follow the order in which the rows were created.
                        int index = pricePLDatas.IndexOf(pricePLData);
                        int _diff = diff[index];

                        decimal pl1 = 0;

                        if (_diff != 0)
                        {
                            foreach (OrderData orderData1 in Common.orderDatas)
                            {

                                // Point value of the instrument. If it fails to parse, the
                                // multiplier stays 0 and that order's option PL adds 0.
                                string mutiple = TCoreAPI.Util.GetInstrumentInfo(orderData1.Symbol).PointValue;
                                decimal mutiplev = 0;
                                decimal.TryParse(mutiple, out mutiplev);

                                if (orderData1.IsAnalysis)
                                {
                                    decimal po = 0;
                                    decimal.TryParse(orderData1.LimitPrice, out po);
                                    // An empty CallPut marks a futures leg, valued at the row
                                    // price with the target point value.
                                    if (orderData1.CallPut == "")
                                    {
                                        decimal pl2 = 0;
                                        decimal pl3 = 0;

                                        if (orderData1.Position != 0)
                                        {
                                            decimal subOrderAvgPrice = 0;
                                            decimal.TryParse(orderData1.AvgPrice, out subOrderAvgPrice);
                                            // For example, a long position of 2 at average 100 on
                                            // a row price of 110 with point value 50 gives (110 -
                                            // 100) × 2 × 50 = 1000.
                                            if (orderData1.Position > 0)
                                                pl2 = (pricePLData.Price - subOrderAvgPrice) * Math.Abs(orderData1.Position) * Common.target_point_value;
                                            else if (orderData1.Position < 0)
                                                pl2 = (subOrderAvgPrice - pricePLData.Price) * Math.Abs(orderData1.Position) * Common.target_point_value;
                                        }
                                        if (orderData1.Side == Define.SIDE.Buy)
                                            pl3 = (pricePLData.Price - po) * orderData1.Qty * Common.target_point_value;
                                        else if (orderData1.Side == Define.SIDE.Sell)
                                            pl3 = (po - pricePLData.Price) * orderData1.Qty * Common.target_point_value;


                                        pl1 += pl2 + pl3;
                                    }
                                    else if (orderData1.GreeksList != null)
                                    {
                                        // Reads the option value at offset + 6. For example, row 0
                                        // reads GreeksList[816]. Orders whose GreeksList is null
                                        // add nothing, which is the case right after
                                        // SetCustomGreeksSetting clears them.
                                        var tempGrk = orderData1.GreeksList[_diff + 6];
                                        decimal pl2 = 0;
                                        decimal pl3 = 0;

                                        if (orderData1.Position != 0)
                                        {
                                            decimal subOrderAvgPrice = 0;
                                            decimal.TryParse(orderData1.AvgPrice, out subOrderAvgPrice);
                                            if (orderData1.Position > 0)
                                                pl2 = (tempGrk - subOrderAvgPrice) * Math.Abs(orderData1.Position) * mutiplev;
                                            else if (orderData1.Position < 0)
                                                pl2 = (subOrderAvgPrice - tempGrk) * Math.Abs(orderData1.Position) * mutiplev;
                                        }
                                        if (orderData1.Side == Define.SIDE.Buy)
                                            pl3 = (tempGrk - po) * orderData1.Qty * mutiplev;
                                        else if (orderData1.Side == Define.SIDE.Sell)
                                            pl3 = (po - tempGrk) * orderData1.Qty * mutiplev;


                                        pl1 += pl2 + pl3;
                                    }
                                }
                            }
                        }
                        pricePLData.PL = pl1;
                    }
                }
                else
                {
                    // Any other row count: each row is valued either from live day PL or from an
                    // option model.
                    foreach (PricePLData pricePLData in pricePLDatas)
                    {
                        decimal _price = pricePLData.Price;
                        decimal pl1 = 0;
                        // Live day PL is used only at zero passed days, and only for the unshocked
                        // real-time row or when all exposure nets to zero. Every other row is
                        // model-priced.
                        if (((pricePLData.IsRealTime == true && pricePLData.VolShock == 0) || calcWithMarket == true)
                            && settingData.PassDay == 0)
                        {
                            foreach (OrderData orderData1 in Common.orderDatas)
                            {
                                if (orderData1.IsAnalysis && orderData1.Position != 0)
                                {
                                    // Iterates a snapshot of positionDatas under its lock, so
                                    // changes to that collection cannot interrupt the search.
                                    lock (Order.Common.positionDatas)
                                    {
                                        foreach (Order.PositionData pp in Order.Common.positionDatas.Cast<Order.PositionData>().ToList())
                                        {
                                            // Only the first position matching both the symbol and
                                            // the trading account counts. Orders with no position
                                            // add nothing.
                                            if (pp.Symbol == orderData1.Symbol && pp.Account == Common.m_trade_account.Account)
                                            {
                                                pl1 += pp.DayPL;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (OrderData orderData1 in Common.orderDatas)
                            {
                                if (orderData1.IsAnalysis)
                                {
                                    decimal bid = 0;
                                    decimal ask = 0;
                                    decimal limitPrice = 0;
                                    decimal avgPrice = 0;

                                    // Prices that fail to parse become 0. Then a bid or ask of 0
                                    // or below falls back to the order's ReferencePrice.
                                    decimal.TryParse(orderData1.Bid, out bid);
                                    decimal.TryParse(orderData1.Ask, out ask);
                                    decimal.TryParse(orderData1.LimitPrice, out limitPrice);
                                    decimal.TryParse(orderData1.AvgPrice, out avgPrice);

                                    if (bid <= 0)
                                        decimal.TryParse(orderData1.ReferencePrice, out bid);
                                    if (ask <= 0)
                                        decimal.TryParse(orderData1.ReferencePrice, out ask);

                                    // European style. Options are priced with PLCommon.GBSOption.
                                    // Futures legs are linear in the row price.
                                    if (Common.option_style == "0") //European
                                    {
                                        string callput = orderData1.CallPut.ToLower();
                                        double rate = Common.market_rate;

                                        // Days left minus days passed, passed through
                                        // Common.CalcTime. For example, left_day 30 and PassDay 10
                                        // pass 20.
                                        double d5 = Common.left_day - settingData.PassDay;
                                        d5 = Common.CalcTime((int)d5);

                                        decimal pl2 = 0;
                                        decimal pl3 = 0;

                                        // d1 is the row price and d2 the order's strike.
                                        decimal d1 = _price;
                                        decimal d2 = orderData1.GetStrikePrice();

                                        //Position
                                        if (callput == "")
                                        {
                                            if (orderData1.Position != 0)
                                            {
                                                if (orderData1.Position > 0)
                                                    pl2 = d1 - avgPrice;
                                                else
                                                    pl2 = -d1 + avgPrice;

                                                pl2 = pl2 * Math.Abs(orderData1.Position) * Common.target_point_value;
                                            }
                                            if (orderData1.Qty != 0)
                                            {
                                                // OrderType 1 fills at the market: buys at the ask,
                                                // sells at the bid. Other types use the limit price.
                                                if (orderData1.OrderType == 1)
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = d1 - ask;
                                                    else
                                                        pl3 = -d1 + bid;
                                                }
                                                else
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = d1 - limitPrice;
                                                    else
                                                        pl3 = -d1 + limitPrice;
                                                }

                                                // Futures legs use target_point_value. Option legs
                                                // below use point_value.
                                                pl3 = pl3 * orderData1.Qty * Common.target_point_value;
                                            }
                                        }
                                        else
                                        {
                                            if (orderData1.Position != 0)
                                            {
                                                // The existing position is valued with the order's
                                                // IV, with any "%" removed. A missing or unparsable
                                                // IV counts as 0.
                                                double iv = 0;
                                                if (orderData1.IV != null)
                                                    double.TryParse(orderData1.IV.Replace("%", ""), out iv);

                                                double volshock = (double)pricePLData.VolShock;
                                                // The shock adds percentage points before the
                                                // conversion to a fraction. For example, IV 25 with
                                                // VolShock 2 gives 0.27.
                                                double d3 = (volshock + iv) / 100;
                                                double bsD1 = PLCommon.D1((double)d1, (double)d2, d5, rate, PLCommon.b, d3);
                                                double d4 = PLCommon.GBSOption(callput, (double)d1, (double)d2, d5, rate, PLCommon.b, d3, bsD1);

                                                if (orderData1.Position > 0)
                                                    pl2 = (decimal)d4 - avgPrice;
                                                else
                                                    pl2 = -(decimal)d4 + avgPrice;

                                                pl2 = pl2 * Math.Abs(orderData1.Position) * Common.point_value;
                                            }
                                            if (orderData1.Qty != 0)
                                            {
                                                double iv = 0;
                                                // A new buy uses SIV and a new sell uses BIV.
                                                if (orderData1.Side == Define.SIDE.Buy)
                                                {
                                                    if (orderData1.SIV != null)
                                                        double.TryParse(orderData1.SIV.Replace("%", ""), out iv);

                                                }
                                                else
                                                {
                                                    if (orderData1.BIV != null)
                                                        double.TryParse(orderData1.BIV.Replace("%", ""), out iv);
                                                }
                                                // If that is 0, PIV is tried next, then the
                                                // underlying's PIV_Underlying.
                                                if (iv == 0)
                                                {
                                                    if (orderData1.PIV != null)
                                                        double.TryParse(orderData1.PIV.Replace("%", ""), out iv);
                                                    if (iv == 0)
                                                        double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out iv);
                                                }

                                                double volshock = (double)pricePLData.VolShock;
                                                double d3 = (volshock + iv) / 100;
                                                double bsD1 = PLCommon.D1((double)d1, (double)d2, d5, rate, PLCommon.b, d3);
                                                double d4 = PLCommon.GBSOption(callput, (double)d1, (double)d2, d5, rate, PLCommon.b, d3, bsD1);

                                                if (orderData1.OrderType == 1)
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = (decimal)d4 - ask;
                                                    else
                                                        pl3 = -(decimal)d4 + bid;
                                                }
                                                else
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = (decimal)d4 - limitPrice;
                                                    else
                                                        pl3 = -(decimal)d4 + limitPrice;
                                                }


                                                pl3 = pl3 * orderData1.Qty * Common.point_value;
                                            }
                                        }

                                        // Any other option_style adds nothing for this order.
                                        pl1 += pl2 + pl3;
                                    }
                                    else if (Common.option_style == "1")
                                    {

                                        // American style. Same flow and legs as the European
                                        // branch; only the option pricing differs.
                                        string callput = orderData1.CallPut.ToLower();
                                        double rate = Common.market_rate;
                                        double d5 = Common.left_day - settingData.PassDay;
                                        d5 = Common.CalcTime((int)d5);


                                        decimal pl2 = 0;
                                        decimal pl3 = 0;

                                        decimal d1 = _price;
                                        decimal d2 = orderData1.GetStrikePrice();

                                        //Position
                                        if (callput == "")
                                        {
                                            if (orderData1.Position != 0)
                                            {
                                                if (orderData1.Position > 0)
                                                    pl2 = d1 - avgPrice;
                                                else
                                                    pl2 = -d1 + avgPrice;

                                                pl2 = pl2 * Math.Abs(orderData1.Position) * Common.target_point_value;
                                            }
                                            if (orderData1.Qty != 0)
                                            {
                                                if (orderData1.OrderType == 1)
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = d1 - ask;
                                                    else
                                                        pl3 = -d1 + bid;
                                                }
                                                else
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = d1 - limitPrice;
                                                    else
                                                        pl3 = -d1 + limitPrice;
                                                }

                                                pl3 = pl3 * orderData1.Qty * Common.target_point_value;
                                            }
                                        }
                                        else
                                        {
                                            if (orderData1.Position != 0)
                                            {
                                                double iv = 0;
                                                if (orderData1.IV != null)
                                                    double.TryParse(orderData1.IV.Replace("%", ""), out iv);

                                                double volshock = (double)pricePLData.VolShock;
                                                double d3 = (volshock + iv) / 100;

                                                double d4 = 0;
                                                // Calls use BSAmericanCallApprox2002 directly.
                                                if (callput == "c")
                                                {
                                                    d4 = PLCommon.BSAmericanCallApprox2002((double)d1, (double)d2, d5, rate, PLCommon.b, d3);
                                                }
                                                else
                                                {
                                                    // Puts reuse the call routine with price and strike
                                                    // swapped, rate reduced by PLCommon.b and
                                                    // -PLCommon.b passed in its place.
                                                    d4 = PLCommon.BSAmericanCallApprox2002((double)d2, (double)d1, d5, rate - PLCommon.b, -PLCommon.b, d3);
                                                }
                                                // A NaN model value is treated as 0, so that leg is
                                                // valued from the entry price alone rather than
                                                // making the row NaN.
                                                if (double.IsNaN(d4))
                                                {
                                                    d4 = 0;
                                                }

                                                if (orderData1.Position > 0)
                                                    pl2 = (decimal)d4 - avgPrice;
                                                else
                                                    pl2 = -(decimal)d4 + avgPrice;

                                                pl2 = pl2 * Math.Abs(orderData1.Position) * Common.point_value;
                                            }

                                            if (orderData1.Qty != 0)
                                            {
                                                double iv = 0;
                                                if (orderData1.Side == Define.SIDE.Buy)
                                                {
                                                    if (orderData1.SIV != null)
                                                        double.TryParse(orderData1.SIV.Replace("%", ""), out iv);

                                                }
                                                else
                                                {
                                                    if (orderData1.BIV != null)
                                                        double.TryParse(orderData1.BIV.Replace("%", ""), out iv);
                                                }
                                                if (iv == 0)
                                                {
                                                    if (orderData1.PIV != null)
                                                        double.TryParse(orderData1.PIV.Replace("%", ""), out iv);
                                                    if (iv == 0)
                                                        double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out iv);
                                                }

                                                double volshock = (double)pricePLData.VolShock;
                                                double d3 = (volshock + iv) / 100;

                                                double d4 = 0;
                                                if (callput == "c")
                                                {
                                                    d4 = PLCommon.BSAmericanCallApprox2002((double)d1, (double)d2, d5, rate, PLCommon.b, d3);
                                                }
                                                else
                                                {
                                                    d4 = PLCommon.BSAmericanCallApprox2002((double)d2, (double)d1, d5, rate - PLCommon.b, -PLCommon.b, d3);
                                                }
                                                if (double.IsNaN(d4))
                                                {
                                                    d4 = 0;
                                                }

                                                if (orderData1.OrderType == 1)
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = (decimal)d4 - ask;
                                                    else
                                                        pl3 = -(decimal)d4 + bid;
                                                }
                                                else
                                                {
                                                    if (orderData1.Side == Define.SIDE.Buy)
                                                        pl3 = (decimal)d4 - limitPrice;
                                                    else
                                                        pl3 = -(decimal)d4 + limitPrice;
                                                }


                                                pl3 = pl3 * orderData1.Qty * Common.point_value;
                                            }
                                        }

                                        pl1 += pl2 + pl3;
                                    }
                                }
                            }
                        }
                        // A row where no order applies gets PL 0.
                        pricePLData.PL = pl1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ensures the 11 base rows exist, clearing first when asked. Existing rows are kept
        /// otherwise, so a call without clearing on a populated list changes only TargetPriceIndex.
        /// </summary>
        private void CreateData(bool forceToClear)
        {
            if (forceToClear)
            {
                pricePLDatas.Clear();
            }

            if (pricePLDatas.Count == 0)
            {
                decimal hv = 0.1M;
                // Factors start at 1.10 and drop by 0.02: 1.10, 1.08 … 1.00 at index 5 … 0.90.
                // Index 5 is the only real-time row, and Price starts at 0 until SetPriceList
                // fills it.
                for (int i = 0; i < 11; i++)
                {
                    PricePLData pricePLData = new PricePLData(0, 1 + hv, 0, i == 5 ? true : false);
                    pricePLDatas.Add(pricePLData);
                    hv -= 0.02M;
                }      
            }

            // Resets the target-row index in the shared settings each time rows are prepared.
            settingData.TargetPriceIndex = -1;

            if (view != null)
                view.Refresh();
        }
        /// <summary>
        /// Empties the shared rows; any failure is logged instead of thrown.
        /// </summary>
        private void ClearData()
        {
            try
            {
                pricePLDatas.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        
        /// <summary>
        /// Steps VolShock by 0.01 per spin. It only changes the setting; SetCustomGreeksSetting is
        /// not called here.
        /// </summary>
        private void buttonSpinner_volShock_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                decimal value = 0;
                if (e.Direction == SpinDirection.Increase)
                    value = 0.01M;
                else
                    value = -0.01M;

                // A decrease is ignored when VolShock is exactly 0.
                if (settingData.VolShock == 0 && value < 0)
                    return;

                settingData.VolShock += value;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }







        /// <summary>
        /// Passes the selected item's Tag. A null selection or Tag throws and is logged.
        /// </summary>
        private void combobox_list_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = combobox_list_type.SelectedItem as ComboBoxItem;
                ChangeListType(item.Tag.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Resets the per-list state and rebuilds rows, PL and greeks settings for
        /// settingData.ListType. The rebuild reads the bound settings; the type string is not
        /// consulted.
        /// </summary>
        private void ChangeListType(string type)
        {
            try
            {
                if (myDataGrid == null)
                    return;

                // Clearing priceListCreated makes SetPriceList recreate the list even for types 3
                // to 5.
                dict_add_price.Clear();
                priceListCreated = false;
                isScrollIntoView = false;

                SetPriceList(true, true);
                CalcPL();
                CalcGreeks();

                SetCustomGreeksSetting(this + ".ChangeListType");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sends one greeks-settings request per order and re-subscribes, in this order:
        /// unsubscribe everything, assign new greeks type names, send the settings, drop cached
        /// GreeksList, subscribe again. Does nothing when StrategyOrder.QuoteAdvAPI is null.
        /// </summary>
        public void SetCustomGreeksSetting(string caller)
        {
            try
            {
                if (StrategyOrder.QuoteAdvAPI == null) return;

                JObject jObject = new JObject();
                // PriceType 0 marks the fixed-table list types 0 to 2, and 1 marks the limit-based
                // types.
                if (settingData.ListType == 0 || settingData.ListType == 1 || settingData.ListType == 2)
                {
                    jObject["PriceType"] = 0;
                }
                else
                {
                    jObject["PriceType"] = 1;
                }
                jObject["Interval"] = m_interval;
                jObject["ChgIV"] = settingData.VolShock;
                jObject["ChgEndDate"] = settingData.PassDay;
                // Price bounds are sent as strings, and only when nonzero.
                if (Common.min_TCore != 0)
                {
                    jObject["MinPrice"] = Common.min_TCore.ToString();
                }
                if (Common.max_TCore != 0)
                {
                    jObject["MaxPrice"] = Common.max_TCore.ToString();
                }
                
                string currentDate;
                // Local date with no server-time adjustment, unlike the start date set for
                // OptionTrader_ChangeEndDate.
                currentDate = DateTime.Now.ToString("yyyyMMdd");

                jObject["CurrentDate"] = currentDate;


                // Unsubscribes with the old greeks types before any renaming, so the old
                // subscriptions are the ones released.
                foreach (OrderData od in Common.orderDatas)
                {
                    StrategyOrder.self.UnSubCustomGreeks(od.Symbol, od.Side);
                    od.GreeksType = "";
                }

                // A fresh GUID suffix per Symbol and Side key. Two orders with the same symbol and
                // side share one key, so the last GUID wins and both get the same greeks type.
                foreach (OrderData od in Common.orderDatas)
                {
                    string uuid = System.Guid.NewGuid().ToString();
                    Common.dict_symbol_greeksType[od.Symbol + "," + od.Side.ToString()] = Common.TCoreGreeksType + uuid;
                }

                // The same JObject is reused for every order, overwriting GreeksType and IV before
                // each send, so each request carries the shared list settings plus that order's
                // own fields.
                foreach (OrderData od in Common.orderDatas)
                {
                    string greeksType;
                    if (Common.dict_symbol_greeksType.TryGetValue(od.Symbol + "," + od.Side.ToString(), out greeksType))
                    {
                        jObject["GreeksType"] = greeksType;

                        decimal iv = 0;
                        if (od.IV != null)
                            decimal.TryParse(od.IV.Replace("%", ""), out iv);

                        // IV is sent as a number without the percent sign. If it is missing or
                        // unparsable it is 0.
                        jObject["IV"] = iv;
                        
                        od.GreeksType = greeksType;

                        string param = jObject.ToString(Newtonsoft.Json.Formatting.None);
                        StrategyOrder.QuoteAdvAPI.SetCustomGreeksSetting(param);
                    }
                }

                // Cached lists are dropped, so CalcPL's 11-row path adds nothing for option orders
                // until new data arrives.
                foreach (OrderData od in Common.orderDatas)
                {
                    od.GreeksList = null;
                }
                
                // Subscribing last means the new greeks types are already set up before data is
                // requested.
                foreach (OrderData od in Common.orderDatas)
                {
                    StrategyOrder.self.SubCustomGreeks(od.Symbol, od.Side);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Fills a column header's tooltip from resource text, replacing [currency] with the
        /// current culture's currency symbol and [tick] with the number of ticks per price unit.
        /// </summary>
        private void Border_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            try
            {
                System.Windows.Controls.Border border = sender as System.Windows.Controls.Border;
                if (border != null)
                {
                    DataGridColumnHeader headerCell = border.TemplatedParent as DataGridColumnHeader;
                    if (headerCell != null)
                    {
                        string tick = "-";
                        // Ticks per price unit, rounded up. For example, a tick of 0.25 gives 4
                        // and 0.3 gives 3.33, shown as 4. A zero tick shows "-".
                        if (Common.target_tick_underlying != 0)
                            tick = Math.Ceiling(1 / Common.target_tick_underlying).ToString("F0");

                        string title = headerCell.Content.ToString();
                        // Headers are matched by prefix against resource text, so a header with a
                        // suffix added still matches. The first match wins.
                        if (title.StartsWith(Func.GetResource("OptionTrader.k1806", "").ToString()))
                        {
                            //set tooltip content
                            border.ToolTip = Func.GetResource("OptionTrader.k18061", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol).Replace("[tick]", tick);
                        }
                        else if (title.StartsWith(Func.GetResource("OptionTrader.k1807", "").ToString()))
                        {
                            //set tooltip content
                            border.ToolTip = Func.GetResource("OptionTrader.k18071", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol).Replace("[tick]", tick);
                        }
                        else if (title.StartsWith(Func.GetResource("OptionTrader.k1808", "").ToString()))
                        {
                            //set tooltip content
                            border.ToolTip = Func.GetResource("OptionTrader.k18081", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol).Replace("[tick]", tick);
                        }
                        else if (title.StartsWith(Func.GetResource("OptionTrader.k1809", "").ToString()))
                        {
                            //set tooltip content
                            border.ToolTip = Func.GetResource("OptionTrader.k18091", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol).Replace("[tick]", tick);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets VolShock from the selected item's Tag and resends the greeks settings. An item
        /// without a Tag leaves VolShock unchanged and sends nothing.
        /// </summary>
        private void comboBox_volShock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = comboBox_volShock.SelectedItem as ComboBoxItem;
            if (item.Tag != null)
            {
                // decimal.Parse throws on a Tag that is not numeric, and no handler catches it
                // here.
                settingData.VolShock = decimal.Parse(item.Tag.ToString());

                SetCustomGreeksSetting(this + ".comboBox_volShock_SelectionChanged");


            }
        }
    }
}
