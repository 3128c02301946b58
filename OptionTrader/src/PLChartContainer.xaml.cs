/*
 * Draws the profit-and-loss curves of an option order list against the underlying price, or one
 * greek curve when the control's Tag names a greek. Framework messages carry the OrderData list to
 * AddChart or AddGreeksChart. These build one OptionPLChart per order in myGrid and then total
 * charts, which sum the shared list_dict_data and list_dict_data2 collections. Mouse moves turn
 * the X position into a price, snap it to the computed price grid and read the totals there. They
 * fill the P/L and Greeks readouts and mirror the crosshair on the PDF chart. Static fields such
 * as the price range, target quotes, the tab control and self are shared by every instance.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TCoreAPI;

namespace OptionTrader
{
    /// <summary>
    /// PLChartContainer.xaml 的互動邏輯
    /// </summary>
    public partial class PLChartContainer : UserControl
    {
        /// <summary>
        /// Static handle to the P/L instance. Loaded sets it only for the instance whose Tag is
        /// empty, so greek instances never replace it.
        /// </summary>
        public static PLChartContainer self = null;
        /// <summary>
        /// Last order list received through OptionTrader_AddOrderPLChart, kept by reference.
        /// Resize, redraw, clear and reload all rebuild from it, and it stays null until the first
        /// such message arrives.
        /// </summary>
        public List<OrderData> list_orderData;
        public static decimal price_interval = 50m; // 畫軸的使用求出的目前值和這次的值作比較用
        public static decimal pl_max_ori = 0m;
        public static decimal pl_min_ori = 0m;
        /// <summary>
        /// Vertical value range of this instance. DrawCross uses it to turn a value into a Y pixel.
        /// Redraw, clear and new order data reset it to 0, and when max equals min the horizontal
        /// crosshair stays at the top.
        /// </summary>
        public decimal pl_max = 0m;
        public decimal pl_min = 0m;
        /// <summary>
        /// Horizontal price range shared by all instances, since it is static. DrawCross maps the
        /// mouse X linearly into it, and OptionTrader_ClearPLChart sets both ends back to 0.
        /// </summary>
        public static decimal price_max = 0m;
        public static decimal price_min = 0m;
        /// <summary>
        /// Quote snapshot of the underlying that AddChart takes on each build: the last price,
        /// falling back to price_S, and the parsed best buy and sell prices.
        /// </summary>
        public static decimal target_price = 0m;
        public static decimal target_bid = 0m;
        public static decimal target_ask = 0m;
        /// <summary>
        /// One price-to-value dictionary per order, in list order. It is cleared before every
        /// rebuild so the per-order pass refills it from index 0, and the total chart sums it. The
        /// second list serves the per-shock totals and is emptied after each shock slot.
        /// </summary>
        public List<Dictionary<decimal, decimal>> list_dict_data = new List<Dictionary<decimal, decimal>>();
        public List<Dictionary<decimal, decimal>> list_dict_data2 = new List<Dictionary<decimal, decimal>>();
        /// <summary>
        /// Empty for the P/L instance. Otherwise it holds the Tag text, and that switches every
        /// build, redraw and crosshair path to the greek variant.
        /// </summary>
        public string m_greeks_type = "";

        public static List<double> list_t = new List<double>();
        public static List<double> list_sigma = new List<double>();

        /// <summary>
        /// Lets the one-time setup in Loaded run only once, even though WPF can raise Loaded again
        /// after the control is unloaded and reattached.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Net premium of the last order list, in money: buys add, sells subtract and positions add
        /// their average cost. It is static and reset to 0 before each recalculation.
        /// </summary>
        public static decimal m_cost = 0;

        /// <summary>
        /// Main tab control, looked up by name on the first load and shared by all instances. Index
        /// 1 is the P/L tab and index 2 the greeks tab. While it is null, the tab checks in the
        /// timer callback and AddGreeksChart let work through or skip it.
        /// </summary>
        private static TabControl tabControl_pl = null;
        /// <summary>
        /// Stroke colours for the total charts, indexed by shock slot: 0 is the unshocked curve, 1
        /// the plus shock and 2 the minus shock.
        /// </summary>
        public static Brush[] brushes2 = new Brush[] { System.Windows.Media.Brushes.SteelBlue, System.Windows.Media.Brushes.Red, System.Windows.Media.Brushes.Green, System.Windows.Media.Brushes.Purple};
        /// <summary>
        /// Per-order stroke colours, picked by the order's index modulo 6, so the seventh order
        /// reuses the first colour. AddTotalChart also uses entries 0, 1, 2 and 4 for the greek
        /// totals.
        /// </summary>
        private Brush[] brushes1 = new Brush[] { System.Windows.Media.Brushes.Red, System.Windows.Media.Brushes.Green, System.Windows.Media.Brushes.Blue, System.Windows.Media.Brushes.DarkOrange, System.Windows.Media.Brushes.Purple, System.Windows.Media.Brushes.Brown };
        /// <summary>
        /// Partly transparent fill brushes, paired by index with brushes1, used to fill under the
        /// greek total curve.
        /// </summary>
        private Brush[] brushes_fill = new Brush[] { (SolidColorBrush)(new BrushConverter().ConvertFromString("#55FF0000")), (SolidColorBrush)(new BrushConverter().ConvertFromString("#55008000")), (SolidColorBrush)(new BrushConverter().ConvertFromString("#550000FF")), (SolidColorBrush)(new BrushConverter().ConvertFromString("#55FF8C00")), (SolidColorBrush)(new BrushConverter().ConvertFromString("#55800080")), (SolidColorBrush)(new BrushConverter().ConvertFromString("#55A52A2A")) };
        /// <summary>
        /// list_chart1 holds the charts of the current build. list_usedChart1 is a pool that
        /// survives between builds, so the chart at position n is reused instead of created again.
        /// </summary>
        private List<OptionPLChart> list_chart1 = new List<OptionPLChart>();
        private List<OptionPLChart> list_usedChart1 = new List<OptionPLChart>();

        /// <summary>
        /// Same pool scheme for the shocked current-value charts that AddChart builds after the
        /// main P/L total.
        /// </summary>
        private List<OptionPLChart> list_chart2 = new List<OptionPLChart>();
        private List<OptionPLChart> list_usedChart2 = new List<OptionPLChart>();

        /// <summary>
        /// Total P/L chart, created on first use and reused, with its data cleared, on every later
        /// build.
        /// </summary>
        private OptionPLChart pl_chart_total1;
        /// <summary>
        /// Per-shock total charts for slots 0, 1 and 2, each created by AddTotalChartTCoreGreeks
        /// the first time its slot is used.
        /// </summary>
        private OptionPLChart pl_chart_total2_1;
        private OptionPLChart pl_chart_total2_2;
        private OptionPLChart pl_chart_total2_3;
        private OptionPLChart pl_chart_total2_4;

        public PLChartContainer()
        {
            // InitializeComponent must run first, because every named element wired below comes
            // from the XAML.
            InitializeComponent();
            Loaded += PLChartContainer_Loaded;
            Unloaded += PLChartContainer_Unloaded;
            SizeChanged += PLChartContainer_SizeChanged;

            // The wheel handler marks events handled, so the scroll viewer never scrolls the
            // chart.
            myScrollViewer.PreviewMouseWheel += myScrollViewer_PreviewMouseWheel;

            myGrid.MouseMove += myGrid_MouseMove;
            myGrid.MouseLeave += myGrid_MouseLeave;
            check_refresh.Click += check_refresh_Click;
            combobox_sec.SelectionChanged += combobox_sec_SelectionChanged;
            // Each instance registers these names, so one broadcast updates the P/L instance and
            // every greek instance through OnFrameworkMessageEx.
            Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_ReDrawOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_TCoreReDrawOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_ChangePLPriceRange");
            Func.RegisterMessage(this, "OptionTrader_DrawScale");
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset");
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset2");
            Func.RegisterMessage(this, "OptionTrader_ClearPLChart");
            Func.RegisterMessage(this, "OptionTrader_ChangeProduct");
            Func.RegisterMessage(this, "OptionTrader_ChangeSigma");
            Func.RegisterMessage(this, "OptionTrader_ChangeLeftDay");
            // The sigma spinner starts at the historical volatility rounded to one decimal.
            // Example: 18.26 shows as 18.3.
            decimal_sigma.Value = (decimal)Math.Round(Common.defalut_hv, 1);
            // The tooltip popup sits to the left of myGrid. MouseMove sets only its vertical
            // offset.
            floatingTip.Placement = PlacementMode.Left;
            floatingTip.PlacementTarget = myGrid;
        }

        /// <summary>
        /// Changing the interval restarts the timer only while auto refresh is checked.
        /// </summary>
        private void combobox_sec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // GetValueOrDefault treats an indeterminate (null) check state as unchecked, so
                // only a true tick restarts the timer.
                if (check_refresh.IsChecked.GetValueOrDefault())
                    StartTimer();
            }
            catch (Exception ex)
            {
                // Handlers log the message and stack trace and do not rethrow, so a failure in one
                // redraw leaves the control running. The same pattern repeats in the methods
                // below.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void check_refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A ticked box starts or replaces the timer, and the chosen interval is written to
                // the stored setting.
                if (check_refresh.IsChecked.GetValueOrDefault())
                {
                    StartTimer();
                }
                else
                {
                    // refreshTimer is null until StartTimer has run once. Clearing the stored
                    // setting keeps the next load from restarting the timer.
                    refreshTimer.Dispose();
                    Func.SetAppCommonProperty("AutoRefreshTimer", "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A System.Threading.Timer, so its callback runs on a thread-pool thread and not on the UI
        /// thread.
        /// </summary>
        public Timer refreshTimer = null;
        /// <summary>
        /// Replaces any running timer so only one is active. Both the first delay and the period
        /// equal the selected seconds. The interval is persisted so the next load can restore the
        /// auto refresh.
        /// </summary>
        private void StartTimer()
        {
            try
            {
                if (refreshTimer != null)
                    refreshTimer.Dispose();
                // The combo item text is the interval in seconds. Example: "5" gives 5000 ms. Text
                // that is not a number throws here after the old timer has already been disposed,
                // so no timer runs until the next valid selection.
                int ms = int.Parse(((ComboBoxItem)combobox_sec.SelectedItem).Content.ToString()) * 1000;
                // The state argument is null because the callback reads everything it needs from
                // this instance.
                refreshTimer = new System.Threading.Timer(PleaseReSendOrderDataList, null, ms, ms);
                // The millisecond value is stored, and Loaded later compares it against each combo
                // item multiplied by 1000.
                Func.SetAppCommonProperty("AutoRefreshTimer", ms.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the work is marshalled to the dispatcher at ContextIdle. It
        /// asks for fresh order data only while the P/L tab at index 1 is selected.
        /// </summary>
        private void PleaseReSendOrderDataList(object state)
        {
            // ContextIdle runs the request only after input and layout work has finished, so a
            // tick does not interrupt user interaction.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    // A null tab control, which happens before the first load, means no request is
                    // sent. Any tab other than index 1 also suppresses the tick.
                    if (tabControl_pl != null && tabControl_pl.SelectedIndex == 1)
                    {
                        // Broadcasts a system message asking for the order list again. This
                        // control does not handle that name itself.
                        Func.SendMessage(this, Define.MessageType.System, null, "OptionTrader_ReSendOrderDataList");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Leaving the grid clears the crosshair here and on the PDF chart. The Greeks panel falls
        /// back to its non-mouse values.
        /// </summary>
        private void myGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Clears this chart's crosshair and readouts first, then the PDF chart's, so both
                // charts lose the cross together.
                ClearCross();
                PDFChartContainer.self.ClearCross();
                if (Greeks.self != null)
                {
                    Greeks.self.CalcGreeksData(true);                    
                    Greeks.self.CalcUndateGreeksData(0);
                }
                // The popup is closed last, after the readouts it shows have been reset.
                floatingTip.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // No computed price grid means no crosshair.
                if (Common.list_TCoreS.Count == 0)
                    return;

                // The position is relative to myGrid, and the same point goes to the PDF chart so
                // both crosshairs share one X.
                Point currentPos = e.GetPosition(myGrid);
                // DrawCross snaps to the price grid and updates the readouts. The greeks panel is
                // refreshed after it, so it sees the values the crosshair just set.
                DrawCross(currentPos);
                PDFChartContainer.self.DrawCross(currentPos);
                if (Greeks.self != null)
                {
                    Greeks.self.CalcGreeksData(false);
                }

                // The popup is opened once and then only moved, which avoids reopening it on every
                // mouse event.
                if (!floatingTip.IsOpen)
                    floatingTip.IsOpen = true;
                // The popup tracks the mouse vertically, placed 30 pixels above the pointer.
                floatingTip.VerticalOffset = currentPos.Y - 30;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the visual crosshair and the four per-scenario P/L readouts. It is also called
        /// from the PDF chart side through the shared handle.
        /// </summary>
        public void ClearCross()
        {
            try
            {
                // An empty path string clears both crosshair lines.
                path_cross.Data = Geometry.Parse("");
                border1.Visibility = Visibility.Hidden;
                border2.Visibility = Visibility.Hidden;

                // The four readout slots go back to 0, so stale values do not stay after the mouse
                // leaves.
                OptionPLInfo.infoData.PL1 = 0;
                OptionPLInfo.infoData.PL2 = 0;
                OptionPLInfo.infoData.PL3 = 0;
                OptionPLInfo.infoData.PL4 = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sums delta, gamma, theta and vega from the precomputed GreeksList of every order marked
        /// IsAnalysis. The indexes choose the columns for the current source. It returns five
        /// values: delta, gamma, theta, vega and price_S, where price_S equals delta. If any
        /// analysed order has no GreeksList even after the lookup by GreeksType, it returns five
        /// zeros at once. On an exception it can return a partial or empty list.
        /// </summary>
        public static List<decimal> CalcTCoreGreeksData(int type, int DeltaIndex,int GammaIndex,int ThetaIndex,int VegaIndex, decimal Price)
        {
            // The list is declared outside the try, so whatever has been added when an exception
            // occurs is still returned.
            List<decimal> resultData = new List<decimal>();
            try
            {               
                decimal gamma = 0m;
                decimal theta = 0m;
                decimal vega = 0m;
                // FinalResult is the equivalent-quantity figure. It only feeds the EqualQty text
                // and is not part of the returned list.
                decimal FinalResult = 0m;
                decimal TotalDelta = 0m;

                // Iterates over a snapshot made with ToList, so the loop does not iterate
                // Common.orderDatas directly.
                foreach (OrderData od in Common.orderDatas.ToList())
                {
                    if (od.IsAnalysis)
                    {
                        // The lookup result is written back onto the order, so later calls for the
                        // same order skip the dictionary lookup.
                        if (od.GreeksList == null)
                        {
                            if (StrategyOrder.dict_greeksList.TryGetValue(od.GreeksType, out List<decimal> gL))
                            {
                                od.GreeksList = gL;
                                Logger.Debug("PLChartContainer", "GreeksList is null 3 --> get GreeksList GreeksType=" + od.GreeksType);
                            }
                        }

                        if (od.GreeksList == null)
                        {
                            Logger.Debug("PLChartContainer", "GreeksList is null 3 GreeksType=" + od.GreeksType);

                            resultData.Add(0);
                            resultData.Add(0);
                            resultData.Add(0);
                            resultData.Add(0);
                            resultData.Add(0);
                            return resultData;
                        }

                        // The buffers without a suffix hold the existing position's contribution.
                        // The buffers ending in 2 hold the pending order quantity. Both parts are
                        // added together below.
                        decimal dBuffer = 0, gBuffer = 0, tBuffer = 0, vBuffer = 0, dBuffer2 = 0, gBuffer2 = 0, tBuffer2 = 0, vBuffer2 = 0;

                        // Orders that are analysed but not marked IsDetail keep every buffer at 0.
                        // They still pass through the point-value lookup but add nothing.
                        if (od.IsAnalysis && od.IsDetail)
                        {
                            // An empty CallPut marks a futures line. Its delta is the signed
                            // position plus the order Qty signed by Side, as in the option branch.
                            if (od.CallPut == "")
                            {
                                // The futures branch does not read GreeksList. Its delta is a
                                // plain signed count that the point-value multiplication below
                                // turns into money.
                                if (od.Position != 0)
                                    dBuffer = int.Parse(od.PositionString);

                                if (od.Qty != 0)
                                    dBuffer2 = (od.Side == Define.SIDE.Buy) ? od.Qty : -od.Qty;
                            }
                            else
                            {
                                // Buy gives +1. Any other side, not only Sell, gives -1.
                                int qtySideInt = 0;
                                if (od.Side == Define.SIDE.Buy)
                                    qtySideInt = 1; // 買進
                                else
                                    qtySideInt = -1; // 賣出


                                // When DeltaIndex is not 1, Price is overwritten with the implied
                                // volatility column at VegaIndex + 5. In a loop, the last analysed
                                // order wins.
                                if(DeltaIndex != 1)
                                {
                                    int IVIndex = VegaIndex +5;
                                    Price = od.GreeksList[IVIndex];
                                }

                                if (od.Position != 0)
                                {
                                    // PositionString is parsed with int.Parse, so a non-numeric
                                    // string throws and ends the whole calculation in the outer
                                    // catch.
                                    int posInt = int.Parse(od.PositionString);


                                    // Each greek is the per-contract column value times the signed
                                    // position parsed from PositionString. Position itself is only
                                    // tested for non-zero. Example: delta column 0.4 and position
                                    // -3 give -1.2.
                                    gBuffer = od.GreeksList[GammaIndex] * posInt;
                                    dBuffer = od.GreeksList[DeltaIndex] * posInt;

                                    tBuffer = od.GreeksList[ThetaIndex] * posInt;
                                    vBuffer = od.GreeksList[VegaIndex] * posInt;
                                }
                                // An index error on the pending-order greeks is logged with the
                                // list size and skipped, so position greeks already computed for
                                // this order still count.
                                try
                                {
                                    if (od.Qty != 0)
                                    {
                                        // The pending quantity is signed by side. Example: a sell
                                        // of Qty 2 gives -2, so a delta column of 0.5 contributes
                                        // -1.
                                        int qtyInt = od.Qty * qtySideInt;
                                        gBuffer2 = od.GreeksList[GammaIndex] * qtyInt;
                                        dBuffer2 = od.GreeksList[DeltaIndex] * qtyInt;
                                        tBuffer2 = od.GreeksList[ThetaIndex] * qtyInt;
                                        vBuffer2 = od.GreeksList[VegaIndex] * qtyInt;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "CalcGreeksList Count = " + od.GreeksList.Count.ToString());

                                    Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                               
                            }
                        }

                        decimal decBuffer = 0;
                        // The point value comes from instrument info. If it does not parse,
                        // decBuffer stays 0 and this order adds no delta.
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue, out decBuffer);
                        // Only delta is converted to money with the instrument's point value.
                        // Gamma, theta and vega are summed as raw column values. Example: net
                        // delta 0.5 at point value 50 adds 25.
                        TotalDelta += (dBuffer + dBuffer2) * decBuffer;
                        gamma += gBuffer + gBuffer2;
                        theta += tBuffer + tBuffer2;
                        vega += vBuffer + vBuffer2;
                    }
                }
                // FinalResult starts equal to TotalDelta. The branches below either rescale it or
                // set it again.
                FinalResult += TotalDelta;
                // For GALAXY the equivalent quantity divides delta by the ratio of target to
                // product point value. Example: point values 50 and 200 give a ratio of 4, so a
                // delta of 8 becomes 2. Other systems use the raw delta.
                if (Common.TCSystemName == "GALAXY")
                {
                    if (Common.point_value != 0 && Common.target_point_value != 0)
                    {
                        FinalResult = TotalDelta / (Common.target_point_value / Common.point_value);
                    }
                }
                else if (TotalDelta != long.MinValue)
                {
                    FinalResult = TotalDelta;
                }

                if (Greeks.self != null)
                {
                    // The Greeks panel receives the unscaled sums, before theta and vega are
                    // multiplied by the product point value below.
                    Greeks.greeksData.Delta = TotalDelta;
                    Greeks.greeksData.Gamma = gamma;
                    Greeks.greeksData.Theta = theta;
                    Greeks.greeksData.Vega = vega;
                    // Either point value being 0 shows a full-width dash. Otherwise the equivalent
                    // quantity is rounded to frac_Delta decimals and formatted with the same
                    // count. Example: frac_Delta 2 and 3.456 give "3.46".
                    if (Common.point_value == 0 || Common.target_point_value == 0)
                        Greeks.greeksData.EqualQty = "－";
                    else
                        Greeks.greeksData.EqualQty = string.Format("{0:F" + Common.frac_Delta.ToString() + "}", Math.Round(FinalResult, Common.frac_Delta));
                }

                // Theta and vega are scaled to money only after the raw values have been stored in
                // greeksData.
                theta = theta * Common.point_value;
                vega = vega * Common.point_value;

                decimal price_S = TotalDelta;
                // The five entries come in a fixed order, delta, gamma, theta, vega and price_S,
                // and callers index the list by that position.
                resultData.Add((TotalDelta == long.MinValue) ? 0 : TotalDelta);
                resultData.Add((gamma == long.MinValue) ? 0 : gamma);
                resultData.Add((theta == long.MinValue) ? 0 : theta);
                resultData.Add((vega == long.MinValue) ? 0 : vega);
                resultData.Add((price_S == long.MinValue) ? 0 : price_S);

            }
            catch (Exception ex)
            {                
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return resultData;
        }

        /// <summary>
        /// Computes portfolio greeks at one underlying price with an optional volatility shock in
        /// IV percentage points. It returns a value only when undate_type is -1. For undate types 0
        /// and 1 it defers to Greeks.self and returns null. It also returns null after an
        /// exception, so callers must handle null.
        /// </summary>
        public static List<decimal> CalcGreeksData(decimal price, decimal volShock = 0m)
        {
            try
            {
                if (Common.undate_type == -1)
                {
                    // Totals are kept in double because every pricing function in PLCommon works
                    // in double. They are converted to decimal only at the end.
                    double dTotalDelta = 0.0;
                    double dTotalGamma = 0.0;
                    double dTotalTheta = 0.0;
                    double dTotalVega = 0.0;
                    decimal totalDelta = 0;
                    double s = (double)price;
                    double sigma = 0.0;
                    // Despite its name, sigma holds the time-to-expiry value from CalcTime for the
                    // remaining days minus PassDay. It is passed in the time slot of the pricing
                    // functions, while the volatility is sigmaAndShock.
                    sigma = Common.CalcTime(Common.left_day - PricePLList.settingData.PassDay);

                    // The market rate is read once, and the same value is used for every order in
                    // the loop.
                    double r = Common.market_rate;
                    // Every order in Common.orderDatas is visited. Only orders that are both
                    // IsAnalysis and IsDetail compute greeks, and the others add zero after the
                    // point-value lookup.
                    foreach (OrderData od in Common.orderDatas)
                    {
                        double dDelta = 0.0; double dGamma = 0.0;
                        double dTheta = 0.0; double dVega = 0.0;
                        double dDelta2 = 0.0; double dGamma2 = 0.0;
                        double dTheta2 = 0.0; double dVega2 = 0.0;

                        if (od.IsAnalysis && od.IsDetail)
                        {
                            // Futures contribute delta only: the parsed position plus Qty signed
                            // by Side, where Side 1 is a buy and anything else is a sell.
                            if (od.CallPut == "")
                            {
                                int qtySideInt = 0;
                                if (od.Side == Define.SIDE.Buy)
                                    qtySideInt = 1; // 買進
                                else
                                    qtySideInt = -1; // 賣出

                                if (od.Position != 0)
                                    dDelta = (int.Parse(od.PositionString));

                                if (od.Qty != 0)
                                    dDelta2 = od.Qty * qtySideInt;
                            }
                            else
                            {
                                // Only "C" is priced as a call. Any other non-empty CallPut value
                                // is priced as a put.
                                string sCP = (od.CallPut == "C") ? "c" : "p";
                                double x = (double)od.GetStrikePrice();
                                int qtySideInt = 0;
                                if (od.Side == Define.SIDE.Buy)
                                    qtySideInt = 1; // 買進
                                else
                                    qtySideInt = -1; // 賣出

                                if (od.Position != 0)
                                {
                                    int posInt = int.Parse(od.PositionString); // 買進為正值，賣出為負值
                                    // The position part takes its volatility from the order's IV
                                    // field only. The pending part below uses a separate lookup
                                    // chain.
                                    double iv = 0;
                                    // IV strings may carry a percent sign. A missing or unparsable
                                    // value leaves iv at 0.
                                    if (od.IV != null)
                                        double.TryParse(od.IV.Replace("%", ""), out iv);

                                    // The shock is added in percentage points before converting to
                                    // a fraction. Example: IV 20 with shock 5 gives 0.25.
                                    double sigmaAndShock = (double)volShock + iv;
                                    sigmaAndShock = sigmaAndShock / 100.0;
                                    // d1 is computed once and passed to all four closed-form greek
                                    // functions, so they share the same intermediate term.
                                    double d1 = PLCommon.D1(s, x, sigma, r, PLCommon.b, sigmaAndShock);
                                    // Option style "0" uses the closed-form generalised
                                    // Black-Scholes greeks. Style "1" bumps the American
                                    // approximation numerically. Any other style leaves the greeks
                                    // at 0.
                                    if (Common.option_style == "0")
                                    { 
                                        dDelta = PLCommon.GBSDelta(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock, d1) * posInt;
                                        dGamma = PLCommon.GBSGamma(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock, d1) * posInt;
                                        // Theta from the model is divided by YearDays to give a
                                        // per-day figure. Example: -36.5 with YearDays 365 gives
                                        // -0.1 per contract before the signed position is applied.
                                        dTheta = PLCommon.GBSTheta(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock, d1) / Common.YearDays * posInt;
                                        dVega = PLCommon.GBSVega(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock, d1) * posInt;
                                    }
                                    else if (Common.option_style == "1")
                                    {
                                        // Central differences with a step of 0.01 in price: delta
                                        // = (V(s+h) - V(s-h)) / 2h, and gamma = (V(s+h) - 2V(s) +
                                        // V(s-h)) / h².
                                        double ds = 0.01;
                                        // The option is valued at s + ds, s - ds and s with the
                                        // same time, rate and volatility. The three values feed
                                        // the difference formulas below.
                                        double h_s_azione_su = PLCommon.BSAmericanApproxOption2002(sCP, s + ds, x, sigma, r, PLCommon.b, sigmaAndShock);
                                        double h_s_azione_giu = PLCommon.BSAmericanApproxOption2002(sCP, s - ds, x, sigma, r, PLCommon.b, sigmaAndShock);
                                        double h_s = PLCommon.BSAmericanApproxOption2002(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock);
                                        dDelta = ((h_s_azione_su - h_s_azione_giu) / (2 * ds)) * posInt;
                                        dGamma = ((h_s_azione_su - 2 * h_s + h_s_azione_giu) / Math.Pow(ds, 2)) * posInt;
                                        // One minute as a fraction of a 365-day year. Theta is the
                                        // value change after one minute less time, scaled by 1440
                                        // to a per-day figure. Math.Max keeps the time argument no
                                        // lower than one minute.
                                        const double dt_aux = 1.0 / (365.0 * 1440.0);
                                        dTheta = (PLCommon.BSAmericanApproxOption2002(sCP, s, x, Math.Max(dt_aux, sigma - dt_aux), r, PLCommon.b, sigmaAndShock) - h_s) * 1440 * posInt;
                                        // This vega is not multiplied by the signed quantity,
                                        // unlike the other greeks in this branch.
                                        dVega = dGamma * sigma * Math.Pow(s, 2) * sigmaAndShock;
                                    }
                                }
                                // The pending part repeats the position calculation, but signs the
                                // quantity by side and picks the volatility differently.
                                if (od.Qty != 0)
                                {
                                    int qtyInt = od.Qty * qtySideInt; // 買進為正值，賣出為負值
                                    double iv = 0;
                                    // 先從委託的svalue/bvalue抓先, 抓不到再抓一般報價的

                                    if (od.Side == Define.SIDE.Buy)
                                    {
                                        if (od.SIV != null)
                                            double.TryParse(od.SIV.Replace("%", ""), out iv);
                                    }
                                    else
                                    {
                                        if (od.BIV != null)
                                            double.TryParse(od.BIV.Replace("%", ""), out iv);
                                    }

                                    // Fallback order when no usable IV is found: the order's PIV,
                                    // then the underlying's PIV. Zero counts as missing.
                                    if (iv == 0)
                                    {
                                        // Zero means missing at each step. A PIV that parses to 0
                                        // falls through to the underlying's PIV as well.
                                        if (od.PIV != null)
                                            double.TryParse(od.PIV.Replace("%", ""), out iv);

                                        if (iv == 0)
                                            double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out iv);
                                    }

                                    // The shock is applied in percentage points, as in the
                                    // position part. Example: iv 0 after every fallback plus a
                                    // shock of 3 gives 0.03.
                                    double sigmaAndShock2 = (double)volShock + iv;
                                    sigmaAndShock2 = sigmaAndShock2 / 100.0;

                                    // A separate d1 is computed because this volatility can differ
                                    // from the one used for the position part.
                                    double d1 = PLCommon.D1(s, x, sigma, r, PLCommon.b, sigmaAndShock2);
                                    if (Common.option_style == "0")
                                    {
                                        dDelta2 = PLCommon.GBSDelta(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock2, d1) * qtyInt;
                                        dGamma2 = PLCommon.GBSGamma(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock2, d1) * qtyInt;
                                        dTheta2 = PLCommon.GBSTheta(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock2, d1) / Common.YearDays * qtyInt;
                                        dVega2 = PLCommon.GBSVega(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock2, d1) * qtyInt;
                                    }
                                    else if (Common.option_style == "1")
                                    {
                                        double ds = 0.01;
                                        double h_s_azione_su = PLCommon.BSAmericanApproxOption2002(sCP, s + ds, x, sigma, r, PLCommon.b, sigmaAndShock2);
                                        double h_s_azione_giu = PLCommon.BSAmericanApproxOption2002(sCP, s - ds, x, sigma, r, PLCommon.b, sigmaAndShock2);
                                        double h_s = PLCommon.BSAmericanApproxOption2002(sCP, s, x, sigma, r, PLCommon.b, sigmaAndShock2);
                                        dDelta2 = ((h_s_azione_su - h_s_azione_giu) / (2 * ds)) * qtyInt;
                                        dGamma2 = ((h_s_azione_su - 2 * h_s + h_s_azione_giu) / Math.Pow(ds, 2)) * qtyInt;
                                        const double dt_aux = 1.0 / (365.0 * 1440.0);
                                        dTheta2 = (PLCommon.BSAmericanApproxOption2002(sCP, s, x, Math.Max(dt_aux, sigma - dt_aux), r, PLCommon.b, sigmaAndShock2) - h_s) * 1440 * qtyInt;
                                        dVega2 = dGamma2 * sigma * Math.Pow(s, 2) * sigmaAndShock2;
                                    }
                                }
                            }
                        }
                        decimal decBuffer = 0;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue, out decBuffer);
                        // Delta is weighted by each instrument's own point value, so futures and
                        // options on different contract sizes add up in money. The other greeks
                        // are summed as they come.
                        dTotalDelta += (dDelta + dDelta2) * (double)decBuffer;
                        dTotalGamma += dGamma + dGamma2;
                        dTotalTheta += dTheta + dTheta2;
                        dTotalVega += dVega + dVega2;
                    }

                    // Same GALAXY equivalent-quantity rule as in CalcTCoreGreeksData. A NaN delta
                    // leaves totalDelta at 0 for other systems.
                    if (Common.TCSystemName == "GALAXY")
                    {
                        if (Common.point_value != 0 && Common.target_point_value != 0)
                        {
                            // The ratio is taken in decimal, after dTotalDelta is cast. Example:
                            // point values 50 and 200 turn a delta of 800 into 200.
                            totalDelta = (decimal)dTotalDelta / (Common.target_point_value / Common.point_value);
                        }
                    }
                    else if (!double.IsNaN(dTotalDelta))
                    {
                        totalDelta = (decimal)dTotalDelta;
                    }
                    if (Greeks.self != null)
                    {
                        // The panel gets the delta before the gamma, theta and vega scaling below,
                        // matching what CalcTCoreGreeksData stores.
                        Greeks.greeksData.Delta = (decimal)(double.IsNaN(dTotalDelta) ? 0 : dTotalDelta);
                        Greeks.greeksData.Gamma = (decimal)dTotalGamma;
                        Greeks.greeksData.Theta = (decimal)dTotalTheta;
                        Greeks.greeksData.Vega = (decimal)dTotalVega;
                        if (Common.point_value == 0 || Common.target_point_value == 0)
                            Greeks.greeksData.EqualQty = "－";
                        else
                            Greeks.greeksData.EqualQty = string.Format("{0:F" + Common.frac_Delta.ToString() + "}", Math.Round(totalDelta,Common.frac_Delta));
                    }
                    List<decimal> list_greeks = new List<decimal>();
                    // Gamma is scaled by half the point value and vega is divided by 100 so it is
                    // per one volatility point. Example: raw vega 30 at point value 50 gives 15.
                    dTotalGamma = dTotalGamma * (double)Common.point_value*0.5;
                    dTotalTheta = dTotalTheta * (double)Common.point_value;
                    dTotalVega = dTotalVega / 100.0 * (double)Common.point_value;
                    // NaN from the pricing model becomes 0 so the chart never receives NaN.
                    list_greeks.Add((decimal)((double.IsNaN(dTotalDelta)) ? 0 : dTotalDelta));
                    list_greeks.Add((decimal)((double.IsNaN(dTotalGamma)) ? 0 : dTotalGamma));
                    list_greeks.Add((decimal)((double.IsNaN(dTotalTheta)) ? 0 : dTotalTheta));
                    list_greeks.Add((decimal)((double.IsNaN(dTotalVega)) ? 0 : dTotalVega));
                    // Four values are returned in the order delta, gamma, theta, vega. Unlike
                    // CalcTCoreGreeksData, there is no fifth price entry.
                    return list_greeks;
                }
                else if(Common.undate_type == 0 || Common.undate_type == 1)
                {
                    if (Greeks.self != null)
                    {
                        Greeks.self.CalcUndateGreeksData(price);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Maps the mouse X to a price inside price_min..price_max, snaps it to the nearest
        /// computed S in list_TCoreS, and reads each total chart's value there. If the snapped
        /// price is missing from a chart's dict_total, the method returns, so total charts later in
        /// the child list are not updated.
        /// </summary>
        public void DrawCross(Point currentPos)
        {
            try
            {
                if (Common.list_TCoreS.Count == 0)
                    return;

                // The position is read again from Mouse rather than from currentPos, while border2
                // still uses currentPos.X.
                Point pos = Mouse.GetPosition(myGrid);
                // Every child of myGrid is cast to OptionPLChart. All code here adds only
                // OptionPLChart objects to that grid.
                for (int k = 0; k < myGrid.Children.Count; k++)
                {
                    OptionPLChart opc = (OptionPLChart)myGrid.Children[k];
                    if (opc.isTotalChart)
                    {
                        // 圖表中價格
                        decimal price_test = (price_max - price_min) * (decimal)(pos.X / myGrid.ActualWidth) + price_min;

                        // 對應在最接近的原始S, 以此查找槓桿率和損益所在位置
                        decimal price = 0m;
                        if(m_greeks_type != "")
                        {
                            if(Common.list_TCoreS.Count > 0)
                                price = Common.list_TCoreS.OrderBy(item => Math.Abs(price_test - item)).First();
                            else
                                price = 0;
                        }
                        else
                            price = Common.list_TCoreS.OrderBy(item => Math.Abs(price_test - item)).First();
                        if (!opc.dict_total.ContainsKey(price))
                            return;

                        // 目前p/l
                        decimal PL = 0;
                        if (opc.dict_total.ContainsKey(price))
                        {
                            PL = opc.dict_total[price];
                        }

                        // P/L is shown as whole units. Greek values keep four decimals.
                        if (m_greeks_type == "")
                            PL = Math.Round(PL, 0, MidpointRounding.AwayFromZero);
                        else
                            PL = Math.Round(PL, 4, MidpointRounding.AwayFromZero);

                        // The current vol-shock setting is copied to the readout on every move, so
                        // the label matches the curves on screen.
                        PLInfo.infoData.VolShock = PricePLList.settingData.VolShock;
                        // Chart type 0 draws the full crosshair and labels. Other types only fill
                        // readout fields, except that the unshocked greek curve also moves the
                        // horizontal line.
                        if (opc.chart_type == 0)
                        {
                            // Path mini-language: "M x 0 L x height" draws the vertical line at
                            // the mouse X from the top to the bottom of the grid.
                            string s1 = " M " + pos.X.ToString() + " 0  L " + pos.X.ToString() + " " + myGrid.ActualHeight.ToString();
                            double s2y = 0;
                            if (pl_max - pl_min != 0)
                            {
                                // Y grows downward, so pl_max sits at the top. Example: max 100,
                                // min -100, PL 0 on a 400-high grid gives y = 200. An equal max
                                // and min leaves the line at the top.
                                s2y = myGrid.ActualHeight * (double)((pl_max - PL) / (pl_max - pl_min));
                            }
                            // A second figure in the same path draws the horizontal line at the
                            // value's Y across the full width.
                            s1 += " M 0 " + s2y + " L " + myGrid.ActualWidth.ToString() + " " + s2y;
                            path_cross.Data = Geometry.Parse(s1);
                            // The price label is rounded to digit_len decimals. AddChart sets
                            // digit_len from the tick size of the option orders.
                            text_price2.Text = Math.Round(price, PLCommon.digit_len, MidpointRounding.AwayFromZero).ToString();
                            // The "#,#.#" format prints zero as an empty string.
                            text_pl2.Text = (PL > 0m ? "+" : "") + PL.ToString("#,#.#");
                            // The value label is coloured by sign from theme resources: up for
                            // gains, down for losses and par for zero.
                            if (PL > 0m)
                                text_pl2.Foreground = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                            else if (PL < 0m)
                                text_pl2.Foreground = Func.GetResource("OptionTrader_FG_Down", null) as SolidColorBrush;
                            else
                                text_pl2.Foreground = Func.GetResource("OptionTrader_FG_Par", null) as SolidColorBrush;

                            // border1 labels the horizontal line at the left edge. border2 labels
                            // the vertical line at the bottom, at the mouse X.
                            Canvas.SetTop(border1, s2y);
                            Canvas.SetLeft(border1, 0);
                            Canvas.SetBottom(border2, 1);
                            Canvas.SetLeft(border2, currentPos.X);

                            border1.Visibility = Visibility.Visible;
                            border2.Visibility = Visibility.Visible;

                            if (Greeks.self != null)
                            {
                                // The returned list is ignored. The greeks at the snapped price
                                // reach the panel through Greeks.greeksData, which CalcGreeksData
                                // writes.
                                CalcGreeksData(price);
                            }
                            PLInfo.infoData.Price = Math.Round(price, PLCommon.digit_len, MidpointRounding.AwayFromZero);
                            // The date curve's value goes into PLDate, following the existing
                            // comment that the chart's other line is the date curve.
                            PLInfo.infoData.PLDate = PL; // 因為圖表上的另1條線是日期

                        }
                        else // 金額
                        {
                            if (m_greeks_type == "")
                            {
                                // chart_index is the shock slot given when the total chart was
                                // created. With shocks built in the order 0, +v, -v, PL1 holds the
                                // unshocked total, PL2 the plus shock and PL3 the minus shock.
                                switch (opc.chart_index)
                                {
                                    case 0:
                                        OptionPLInfo.infoData.PL1 = PL;
                                        break;
                                    case 1:
                                        OptionPLInfo.infoData.PL2 = PL;
                                        break;
                                    case 2:
                                        OptionPLInfo.infoData.PL3 = PL;
                                        break;
                                    case 3:
                                        OptionPLInfo.infoData.PL4 = PL;
                                        break;
                                }
                                // The shock sign selects which readout field gets the value:
                                // positive, negative, or none for the current curve.
                                if (opc.volShock > 0)
                                    PLInfo.infoData.PLVolPlus = PL;
                                else if (opc.volShock < 0)
                                    PLInfo.infoData.PLVolMinus = PL;
                                else
                                    PLInfo.infoData.PLNow = PL;
                            }
                            else
                            {
                                // A greek instance moves its horizontal line only for the
                                // unshocked total. It has no labels, so only the readout fields
                                // follow.
                                if (opc.volShock == 0)
                                {
                                    string s1 = " M " + pos.X.ToString() + " 0  L " + pos.X.ToString() + " " + myGrid.ActualHeight.ToString();
                                    double s2y = 0;
                                    if (pl_max - pl_min != 0)
                                    {
                                        s2y = myGrid.ActualHeight * (double)((pl_max - PL) / (pl_max - pl_min));
                                    }
                                    s1 += " M 0 " + s2y + " L " + myGrid.ActualWidth.ToString() + " " + s2y;
                                    path_cross.Data = Geometry.Parse(s1);
                                }
                                PLInfo.infoData.Price = Math.Round(price, PLCommon.digit_len, MidpointRounding.AwayFromZero);
                                if (opc.volShock > 0)
                                    PLInfo.infoData.PLVolPlus = PL;
                                else if (opc.volShock < 0)
                                    PLInfo.infoData.PLVolMinus = PL;
                                else
                                    PLInfo.infoData.PLNow = PL;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// In mode -1 only the first readout row is shown. Any other mode shows all four rows.
        /// </summary>
        private void ChangePLInfoVisibility()
        {
            try
            {
                if (Common.undate_type == -1)
                {
                    OptionPLInfo.infoData.Visibility1 = Visibility.Visible;
                    OptionPLInfo.infoData.Visibility2 = Visibility.Collapsed;
                    OptionPLInfo.infoData.Visibility3 = Visibility.Collapsed;
                    OptionPLInfo.infoData.Visibility4 = Visibility.Collapsed;
                }
                else
                {
                    OptionPLInfo.infoData.Visibility1 = Visibility.Visible;
                    OptionPLInfo.infoData.Visibility2 = Visibility.Visible;
                    OptionPLInfo.infoData.Visibility3 = Visibility.Visible;
                    OptionPLInfo.infoData.Visibility4 = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetSigma(double sigma_value = Double.MinValue)
        {
        }

        /// <summary>
        /// Handled is set in the preview pass, so the inner controls never receive the wheel
        /// either.
        /// </summary>
        private void myScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel events are swallowed so the chart never scrolls.
            e.Handled = true;
        }

        /// <summary>
        /// Any resize rebuilds the chart from scratch at the new size. The greek chart is deferred
        /// to ContextIdle so it draws after layout has settled.
        /// </summary>
        private void PLChartContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The per-order dictionaries are dropped so the rebuild fills list_dict_data from
                // index 0 again. Stale entries would otherwise be matched to the wrong chart by
                // position.
                list_dict_data.Clear();
                AddScale();
                // The P/L instance rebuilds at once with calcS false, so the price grid is kept
                // and only the PDF is recomputed.
                if (m_greeks_type == "")
                    AddChart(list_orderData, false);
                else
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate {
                    try
                    {
                        AddGreeksChart(list_orderData);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));                
                // The target price marker is repositioned for the new size after the charts have
                // been rebuilt.
                targetPrice.ShowTargetPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void PLChartContainer_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void PLChartContainer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // First-load setup runs once. Later loads rebuild only greek variants, which may
                // have missed updates while unloaded.
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // The lookup goes through the main page by element name. Because the field is
                    // static, whichever instance loads first fills it for all instances.
                    if (tabControl_pl == null)
                        tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;

                    // The scale is created before any chart, so it exists by the time later
                    // messages ask for a redraw.
                    AddScale();
                    // A non-empty Tag turns this instance into a greek chart that has no auto
                    // refresh and no settings row. Only the untagged P/L instance registers itself
                    // as self and restores the timer.
                    if (this.Tag != null)
                    {
                        m_greeks_type = this.Tag.ToString();
                        if (m_greeks_type != "")
                        {
                            // Greek instances hide the date field of the info panel, since they
                            // draw no date curve.
                            plinfo2.stackPanel_plDate.Visibility = Visibility.Collapsed;
                        }
                        text_left.Text = m_greeks_type;
                        stackPanel_autoRefresh.Visibility = Visibility.Collapsed;
                        grid_setting.Visibility = Visibility.Collapsed;
                        // UpdateLayout forces a layout pass right away, so the collapsed rows no
                        // longer take space when sizes are first read.
                        this.UpdateLayout();
                    }
                    if (m_greeks_type == "")
                    {
                        PLChartContainer.self = this;
                        // The stored value is the millisecond string written by StartTimer. An
                        // empty string means auto refresh was switched off.
                        string s1 = Func.GetAppCommonProperty("AutoRefreshTimer", "").ToString();
                        if (s1 != "")
                        {
                            // Setting IsChecked from code does not raise Click, so StartTimer is
                            // called explicitly below.
                            check_refresh.IsChecked = true;

                            foreach (ComboBoxItem cbi in combobox_sec.Items)
                            {
                                // Restores the combo item whose millisecond value equals the
                                // stored string. If nothing matches, StartTimer uses the current
                                // selection.
                                if ((int.Parse(cbi.Content.ToString()) * 1000).ToString() == s1)
                                {
                                    combobox_sec.SelectedItem = cbi;
                                    break;
                                }
                            }
                            StartTimer();
                        }
                    }
                }
                else
                {
                    if (m_greeks_type != "")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                list_dict_data.Clear();
                                AddScale();
                                AddGreeksChart(list_orderData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Group carries the message name and MsgData its payload. A name without a case here is
        /// ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                #region OptionTrader
                switch (Group.ToString())
                {
                    // A full redraw: the vertical range and both dictionary lists are reset, then
                    // this instance rebuilds its own kind of chart from the last order list.
                    case "OptionTrader_ReDrawOrderPLChart":
                        pl_max = 0;
                        pl_min = 0;
                        list_dict_data.Clear();
                        list_dict_data2.Clear();
                        AddScale();
                        if (m_greeks_type == "")
                        {
                            // calcS is false here, so the existing price grid is kept and only the
                            // PDF is recomputed.
                            AddChart(list_orderData, false);
                        }
                        else
                        {
                            AddGreeksChart(list_orderData);
                        }

                        // The sender can chain a PDF chart redraw by passing that message name as
                        // the payload.
                        if (MsgData != null && MsgData.ToString() == "OptionTrader_ReDrawPDFChart")
                            Func.SendMessage(this, Define.MessageType.System, null, "OptionTrader_ReDrawPDFChart");
                        break;
                    case "OptionTrader_DrawScale":
                        AddScale();
                        break;
                    // Only greek instances react. Their data lists are not cleared first, unlike
                    // OptionTrader_ReDrawOrderPLChart.
                    case "OptionTrader_TCoreReDrawOrderPLChart":
                        if (m_greeks_type != "")
                        {
                            AddScale();
                            AddGreeksChart(list_orderData);
                        }
                        break;
                    // Main entry for a new order list. The P/L instance computes cost and
                    // breakevens and rebuilds with a fresh price grid. A greek instance only
                    // resets and redraws.
                    case "OptionTrader_AddOrderPLChart":
                        if (MsgData != null)
                        {
                            if (m_greeks_type == "")
                            {
                                // In scenario 1, non-empty data moves the tab from index 0 to the
                                // P/L tab, unless the detached window is visible.
                                if ((MsgData as List<OrderData>).Count > 0 && Common.scenarioType == 1)
                                {
                                    if (tabControl_pl != null && tabControl_pl.SelectedIndex == 0)
                                    {
                                        if(AccountSelector.self.win_grid2 == null || AccountSelector.self.win_grid2.Visibility != Visibility.Visible)
                                            tabControl_pl.SelectedIndex = 1;
                                    }
                                }
                                // The cost is cleared before parsing, so an early return leaves it
                                // at 0.
                                m_cost = 0;

                                List<OrderData> orderDatas = MsgData as List<OrderData>;
                                if (orderDatas == null)
                                    return;

                                foreach (OrderData od in orderDatas)
                                {
                                    // EndDate values longer than 8 characters lose their first two
                                    // characters to keep the shorter form. This is done twice on
                                    // the same list, so a date of 11 or more characters is trimmed
                                    // again.
                                    if (!string.IsNullOrWhiteSpace(od.EndDate) && od.EndDate.Length > 8)
                                    {
                                        od.EndDate = od.EndDate.Substring(2);
                                    }
                                }
                                // A single-order list writes every quote and greek field of that
                                // order to the debug log.
                                if(orderDatas.Count == 1)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                                        "[Symbol] " + orderDatas[0].Symbol + "[Side] " + orderDatas[0].Side +
                                        "[TradingPrice] " + orderDatas[0].TradingPrice
                                        + "[AvgPriceString] " + orderDatas[0].AvgPrice
                                    + "[StrikePrice] " + orderDatas[0].GetStrikePrice().ToString()
                                        + "[CallPut] " + orderDatas[0].CallPut +
                                        "[EndDate] " + orderDatas[0].EndDate
                                        + "[IV] " + orderDatas[0].IV
                                        + "[BIV] " + orderDatas[0].BIV
                                        + "[SIV] " + orderDatas[0].SIV
                                        + "[delta] " + orderDatas[0].Delta
                                        + "[gamma] " + orderDatas[0].Gamma
                                        + "[Theta] " + orderDatas[0].Theta
                                        + "[Vega] " + orderDatas[0].Vega
                                        + "[Bid] " + orderDatas[0].Bid
                                        + "[Ask] " + orderDatas[0].Ask
                                        + "[BidVolume] " + orderDatas[0].BidVolume.ToString()
                                        + "[AskVolume] " + orderDatas[0].AskVolume.ToString()
                                        + "[QtyString] " + orderDatas[0].Qty.ToString()
                                        + "[ReferencePrice] " + orderDatas[0].ReferencePrice
                                        + "[HV20] " + orderDatas[0].HV20
                                        + "[PIV] " + orderDatas[0].PIV
                                        );
                                }

                                if (orderDatas != null)
                                {
                                    // The cost info panel is shown whenever an order list is
                                    // present.
                                    myGrid_info.Visibility = Visibility.Visible;

                                    // Net premium: buys add and sells subtract price × qty × point
                                    // value, using Ask or Bid for OrderType 1 and LimitPrice
                                    // otherwise, with a non-positive price replaced by
                                    // ReferencePrice. If the price does not parse, the order is
                                    // skipped. Existing positions add AvgPrice × signed position.
                                    decimal totalCost = 0;
                                    foreach (OrderData od in orderDatas)
                                    {

                                        if (od.Side == Define.SIDE.Buy)
                                        {
                                            decimal price = 0;
                                            if (od.OrderType == 1)
                                            {
                                                if (decimal.TryParse(od.Ask, out price))
                                                {
                                                    if (price <= 0)
                                                    {
                                                        decimal.TryParse(od.ReferencePrice, out price);
                                                    }
                                                    // Example: buying 2 at Ask 10 with point value 50
                                                    // adds 1000. An Ask that does not parse skips the
                                                    // order entirely, even if ReferencePrice is set.
                                                    totalCost += price * od.Qty * Common.point_value;
                                                }
                                            }
                                            else
                                            {
                                                if (decimal.TryParse(od.LimitPrice, out price))
                                                {
                                                    if (price <= 0)
                                                    {
                                                        decimal.TryParse(od.ReferencePrice, out price);
                                                    }
                                                    totalCost += price * od.Qty * Common.point_value;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            decimal price = 0;
                                            if (od.OrderType == 1)
                                            {
                                                if (decimal.TryParse(od.Bid, out price))
                                                {
                                                    if (price <= 0)
                                                    {
                                                        decimal.TryParse(od.ReferencePrice, out price);
                                                    }
                                                    // Example: selling 1 at Bid 8 with point value 50
                                                    // subtracts 400, which lowers the net cost.
                                                    totalCost -= price * od.Qty * Common.point_value;
                                                }
                                            }
                                            else
                                            {
                                                if (decimal.TryParse(od.LimitPrice, out price))
                                                {
                                                    if (price <= 0)
                                                    {
                                                        decimal.TryParse(od.ReferencePrice, out price);
                                                    }
                                                    totalCost -= price * od.Qty * Common.point_value;
                                                }
                                            }
                                        }
                                        if (od.Position != 0)
                                        {
                                            decimal price = 0;
                                            if (decimal.TryParse(od.AvgPrice, out price))
                                            {
                                                // Position is multiplied as stored, so its sign
                                                // decides whether the existing holding adds to the
                                                // cost or subtracts from it.
                                                totalCost += price * od.Position * Common.point_value;
                                            }
                                        }
                                    }
                                    // The static field is written only after the whole list has
                                    // been summed, so readers never see a partial total.
                                    m_cost = totalCost;
                                }
                                else
                                {
                                    myGrid_info.Visibility = Visibility.Collapsed;
                                }

                                // Breakevens from the previous list are dropped before the new
                                // list is processed.
                                Common.list_bep_price.Clear();

                                list_dict_data.Clear();
                                // list_orderData now refers to the caller's list itself, so
                                // EndDate edits here change the same OrderData objects the sender
                                // holds.
                                list_orderData = MsgData as List<OrderData>;
                                foreach (OrderData od in list_orderData)
                                {
                                    if (od.EndDate != null && od.EndDate.Length > 8)
                                    {
                                        od.EndDate = od.EndDate.Substring(2);
                                    }
                                }


                                // Scenario 1 always resets the vertical range, so the new curves
                                // set it from scratch.
                                if (Common.scenarioType == 1)
                                {
                                    pl_max = 0;
                                    pl_min = 0;
                                }
                                else
                                {
                                    // list_dict_data was cleared just above, so this condition is
                                    // always true and the range resets here too.
                                    if (list_orderData == null || list_orderData.Count == 0 || list_dict_data.Count == 0)
                                    {
                                        pl_max = 0;
                                        pl_min = 0;
                                    }
                                }

                                // The scale is reset before the charts recompute their data.
                                AddScale();
                                // calcS is true, so PLCommon.CalcS rebuilds the price grid for the
                                // new strikes before the charts compute their data.
                                AddChart(list_orderData, true);
                            }
                            else
                            {
                                // Greek instance path: the order list is stored and the greek
                                // curves are rebuilt. Cost and breakevens are left to the P/L
                                // instance.
                                list_dict_data.Clear();
                                list_orderData = MsgData as List<OrderData>;
                                if (list_orderData == null)
                                    return;

                                foreach (OrderData od in list_orderData)
                                {
                                    if (!string.IsNullOrWhiteSpace(od.EndDate) && od.EndDate.Length > 8)
                                    {
                                        od.EndDate = od.EndDate.Substring(2);
                                    }
                                }
                                if (Common.scenarioType == 1)
                                {
                                    pl_max = 0;
                                    pl_min = 0;
                                }
                                else
                                {
                                    if (list_orderData == null || list_orderData.Count == 0 || list_dict_data.Count == 0)
                                    {
                                        pl_max = 0;
                                        pl_min = 0;
                                    }
                                }

                                AddScale();
                                AddGreeksChart(list_orderData);
                            }
                        }
                        break;
                    case "OptionTrader_ChangePLPriceRange":
                        // A changed price range only resets the scale. The curves keep their data
                        // until the next redraw message.
                        AddScale();
                        break;
                    case "OptionTrader_ClearPLChart":
                        myGrid_info.Visibility = Visibility.Collapsed;

                        // Clear drops the dictionaries and ranges. The static price range goes to
                        // 0 for every instance, not only this one.
                        ClearData();
                        price_max = 0;
                        price_min = 0;
                        Func.SystemLogger(Define.LogStatus.DEBUG, "OptionTrader_ClearPLChart");
                        AddScale();
                        // AddChart with null only empties the grid. A greek instance instead
                        // rebuilds from its last order list.
                        if (m_greeks_type == "")
                            AddChart(null, true);
                        else
                            AddGreeksChart(list_orderData);
                        break;
                    case "OptionTrader_ChangeProduct":
                        // A product change drops the chart data without redrawing, so old curves
                        // stay on screen until the next redraw message.
                        ClearData();
                        Func.SystemLogger(Define.LogStatus.DEBUG, "OptionTrader_ChangeProduct");
                        break;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Resets only the vertical range and the two dictionary lists. The price range, the grid
        /// children and list_orderData are left as they are.
        /// </summary>
        private void ClearData()
        {
            try
            {
                pl_max = 0;
                pl_min = 0;
                list_dict_data.Clear();
                list_dict_data2.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddScale()
        {
            try
            {
                // A single ScaleChart is created on first use and only cleared afterwards.
                if (scaleGrid.Children.Count == 0)
                {
                    // The ScaleChart gets this container as its parent so it can work with this
                    // instance.
                    ScaleChart sc = new ScaleChart(0);
                    sc.parent = this;
                    scaleGrid.Children.Add(sc);
                }
                else
                {
                    (scaleGrid.Children[0] as ScaleChart).ClearData();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Breakeven search treats total P/L as piecewise linear between sorted strikes. For each
        /// strike it sums the slope (delta) and the P/L at that strike, then solves strike +
        /// |cost/delta| within the segment up to the next strike. Example: at strike 100 with delta
        /// 2 and P/L -40, the breakeven is 100 + 40/2 = 120, and it is kept only if 120 is no
        /// higher than the next strike.
        /// </summary>
        private void FindBepPrice(List<OrderData> list)
        {
            // The list is cleared before the try, so a failure partway through leaves no
            // breakevens instead of the previous list's.
            Common.list_bep_price.Clear();
            try
            {
                List<decimal> bep_price_list = new List<decimal>();
                List<decimal> price_list = new List<decimal>();
                Dictionary<decimal, List<decimal>> list_delta_per_price = new Dictionary<decimal, List<decimal>>(); // 履約價格, 1個履約價格會有多個委託                
                Dictionary<decimal, decimal> sum_delta_per_price = new Dictionary<decimal, decimal>(); // 1個履約價格會有多個委託
                Dictionary<decimal, decimal> sum_cost_per_price = new Dictionary<decimal, decimal>(); // 1個履約價格會有多個委託
                List<decimal> l_buffer = new List<decimal>();
                // A zero price is seeded so the first segment starts at 0 and covers prices below
                // the lowest strike.
                list_delta_per_price[0] = l_buffer; // 價格暫時設為0
                price_list.Add(0);
                // isFutureAdded is set when any order has no CallPut. isDecimalAdded is set when
                // any order is a "C" or "P". Both decide the futures-only scaling below.
                bool isFutureAdded = false, isDecimalAdded = false;

                foreach (OrderData od in list)
                {
                    // Several orders can share one strike, so each strike is added to price_list
                    // only once and later holds every order's slope term.
                    if (!list_delta_per_price.ContainsKey(od.GetStrikePrice()))
                    {
                        List<decimal> l = new List<decimal>();
                        list_delta_per_price[od.GetStrikePrice()] = l;
                        price_list.Add(od.GetStrikePrice());
                    }
                    if(od.CallPut == null || od.CallPut == "")
                    {
                        isFutureAdded = true;
                    }
                    else if(od.CallPut == "C" || od.CallPut == "P")
                    {
                        isDecimalAdded = true;
                    }
                }
                // The sort is ascending, so each entry starts a segment that ends at the next
                // entry.
                price_list.Sort();

                // For each segment start, every order contributes one slope term and its P/L at
                // that price.
                foreach (decimal price in price_list)
                {
                    decimal cost = 0;

                    decimal decBuffer = 0;

                    foreach (OrderData od in list)
                    {
                        // decimal.TryParse sets the point value to 0 when the text does not parse,
                        // so that order's slope and P/L scale to 0.
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue, out decBuffer);
                        decimal qty1 = (decimal)od.Qty;
                        if (od.Side == Define.SIDE.Sell)
                        {
                            qty1 = -qty1;
                        }
                        decimal qty2 = (decimal)od.Position;
                        // The net quantity is the side-signed pending Qty plus Position as stored.
                        // Example: a sell of Qty 2 and Position 3 give 1.
                        decimal qty = qty1 + qty2;

                        decimal qty3 = 0;
                        if (od.CallPut == null || od.CallPut == "")
                        {
                            // When the list holds futures only, the quantity is rescaled by
                            // target_point_value over the instrument's point value so that slopes
                            // and P/L are in the same units as the sumPl division further down.
                            if (isFutureAdded && !isDecimalAdded)
                            {
                                // Example: a target point value of 200 and an instrument point
                                // value of 50 make one lot count as 4.
                                qty3 = (qty * (Common.target_point_value / decBuffer));
                            }
                            else
                            {
                                qty3 = qty * decBuffer; // 此為部位，兩個週足區不同品種PointValue不同也沒關係，故不作調整
                            }

                        }
                        else if (od.CallPut == "C")
                        {
                            decimal cs = od.GetStrikePrice();
                            // A call adds slope only at or above its strike, so at price == strike
                            // the call already counts as in the money for the segment that starts
                            // there.
                            if (price >= cs)
                            {
                                // A call's slope is the net quantity times the point value.
                                // Example: net 2 at point value 50 gives 100 per price unit.
                                qty3 = 1 * qty * (decBuffer);
                            }
                        }
                        else if (od.CallPut == "P")
                        {
                            // A put adds negative slope only strictly below its strike, which
                            // mirrors the call rule so that no strike is counted twice.
                            if (price < od.GetStrikePrice())
                            {
                                qty3 = -1 * qty * (decBuffer);
                            }
                        }
                        // The slope term is stored under the segment's price, and all terms at one
                        // price are summed in the next loop.
                        list_delta_per_price[price].Add(qty3);

                        decimal xx1 = 0, xx2 = 0, xx3 = 0;
                        // A field that does not parse leaves 0, and the checks below then replace
                        // it with ReferencePrice.
                        decimal.TryParse(od.Bid, out xx1);
                        decimal.TryParse(od.Ask, out xx2);
                        decimal.TryParse(od.LimitPrice, out xx3);

                        // Any quote that does not parse or is not positive falls back to
                        // ReferencePrice before it is used in the P/L calculation.
                        if (xx1 <= 0)
                        {
                            decimal.TryParse(od.ReferencePrice, out xx1);
                        }
                        if (xx2 <= 0)
                        {
                            decimal.TryParse(od.ReferencePrice, out xx2);
                        }
                        if (xx3 <= 0)
                        {
                            decimal.TryParse(od.ReferencePrice, out xx3);
                        }
                        string BandSellType = "0";
                        // OptionPLChart.CalcPL gives this order's P/L at the segment price from
                        // its bid, ask and limit prices.
                        decimal sumPl = OptionPLChart.CalcPL(price, xx1, xx2, xx3, od, true, BandSellType);
                        // In the futures-only case, P/L is divided by the point value to keep it
                        // consistent with the qty3 scaling above.
                        if (isFutureAdded && !isDecimalAdded)
                        {
                            if (od.CallPut == null || od.CallPut == "")
                            {
                                sumPl = sumPl / decBuffer;
                            }
                        }
                        cost = cost + sumPl;
                    }
                    // The stored cost is the total P/L of all orders at this price. It is the
                    // value from which the breakeven is solved.
                    sum_cost_per_price[price] = cost;
                }
                //     1個履約價格以此其委託部位加總
                foreach (decimal price in price_list)
                {
                    // Summing the slope terms gives the slope of the total P/L line on the segment
                    // that starts at this price.
                    decimal bep_delta = 0;
                    foreach (decimal l in list_delta_per_price[price])
                    {
                        bep_delta += l;
                    }
                    sum_delta_per_price[price] = bep_delta;
                }

                for (int i = 0; i < price_list.Count; i++)
                {
                    decimal strikePrice = price_list[i];
                    // Both dictionaries are keyed by the same price_list values, so these lookups
                    // always find an entry.
                    decimal totalDelta = sum_delta_per_price[strikePrice];
                    decimal totalCost = sum_cost_per_price[strikePrice];

                    // The last strike has no upper bound, so any root beyond it is accepted.
                    if (i == price_list.Count - 1)
                    {
                        // A root exists only when P/L and slope have opposite signs. A zero slope
                        // means the segment is flat and has no single crossing, and it also keeps
                        // the division by totalDelta safe.
                        if (Math.Sign(totalDelta) != Math.Sign(totalCost) && totalDelta != 0)
                        {
                            // Math.Abs puts the root at or above the segment start. A P/L of
                            // exactly 0 with a non-zero slope gives the strike itself as a
                            // breakeven.
                            decimal temp = strikePrice + (Math.Abs(totalCost / totalDelta));
                            if (Common.tick_size_len_underlying >= 0)
                            {
                                // The result is rounded to one digit more than the underlying tick
                                // precision. A negative tick length leaves the value unrounded.
                                temp = Math.Round(temp, Common.tick_size_len_underlying+1);
                                bep_price_list.Add(temp);
                            }                               
                            else
                                bep_price_list.Add(temp);
                        }
                    }
                    else
                    {
                        decimal nextStrikePrice = price_list[i + 1];
                        if (Math.Sign(totalDelta) != Math.Sign(totalCost) && totalDelta != 0)
                        {
                            decimal temp = strikePrice + (Math.Abs(totalCost / totalDelta));
                            // A root past the next strike lies outside this segment's linear piece
                            // and is left for the next segment to find.
                            if (temp <= nextStrikePrice)
                            {
                                if (Common.tick_size_len_underlying >= 0)
                                {
                                    temp = Math.Round(temp, Common.tick_size_len_underlying+1);
                                    bep_price_list.Add(temp);
                                }                            
                                else
                                    bep_price_list.Add(temp);
                            }
                        }
                    }


                }
                // Breakevens are published in ascending order whatever the segment order was.
                bep_price_list.Sort();
                foreach (decimal price in bep_price_list)
                {
                    // The value goes through double before being stored, so it can lose precision
                    // beyond what double holds.
                    double d = (double)price;
                    Common.list_bep_price.Add((decimal)d);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds one greek chart per order for each volatility shock, plus a total per shock. It
        /// does nothing unless the greeks tab at index 2 or its detached window is showing.
        /// </summary>
        private void AddGreeksChart(List<OrderData> list)
        {
            try
            {
                // When tabControl_pl is still null, the check is skipped and the chart builds
                // anyway.
                if (tabControl_pl != null && tabControl_pl.SelectedIndex != 2 && (AccountSelector.self.win_grid3 == null || AccountSelector.self.win_grid3.Visibility != Visibility.Visible))
                    return;

                // The grid and the current chart list are cleared before the null check, so a null
                // list leaves an empty chart.
                myGrid.Children.Clear();
                list_chart1.Clear();
                int count = 0;
                if (list == null)
                    return;

                List<double> list_volShock = new List<double>();
                list_volShock.Add(0);
                // Shocks are 0, +v and -v. A zero setting draws only the base curve.
                if (PricePLList.settingData.VolShock != 0)
                {
                    list_volShock.Add((double)PricePLList.settingData.VolShock);
                    list_volShock.Add((double)-PricePLList.settingData.VolShock);
                }
                if (m_greeks_type != "")
                {
                    // The TCore greek path needs the computed price grid. Without it the grid
                    // stays empty.
                    if (Common.list_TCoreS.Count <= 0)
                        return;
                    for (int j = 0; j < list_volShock.Count; j++)
                    {
                        foreach (OrderData order in list)
                        {
                            // count runs across all shocks. Example: 3 orders and 3 shocks use
                            // pool slots 1 to 9.
                            count++;

                            OptionPLChart opc;

                            // Chart objects are reused by a running index across all shocks, so
                            // the pool grows to order count × shock count.
                            if (list_usedChart1.Count >= count)
                            {
                                opc = list_usedChart1[count - 1];
                                if (opc.dict_data != null)
                                    opc.dict_data.Clear();

                                if (opc.dict_total != null)
                                    opc.dict_total.Clear();
                            }
                            else
                            {
                                opc = new OptionPLChart(1);
                                list_usedChart1.Add(opc);
                            }

                            // Every greek chart spans the full computed price grid from its
                            // smallest to its largest value.
                            opc.S_min = Common.list_TCoreS.Min();
                            opc.S_max = Common.list_TCoreS.Max();
                            opc.parent = this;
                            list_chart1.Add(opc);

                            opc.orderData = order;
                            // The colour comes from the order's position in the list, so one order
                            // keeps the same colour in every shock.
                            opc.path0.Stroke = brushes1[(list.IndexOf(order) % brushes1.Length)];

                            opc.volShock = (decimal)list_volShock[j];
                            opc.CalcTCoreGreeksData(m_greeks_type);
                        }
                        // The total for shock j is built right after that shock's orders.
                        // AddTotalChartTCoreGreeks then clears list_dict_data2, so the next shock
                        // starts from an empty list.
                        AddTotalChartTCoreGreeks(brushes2[j], j, false, (decimal)list_volShock[j]);
                    }
                    Common.isreload = true;
                    // Totals are drawn in the order of the shocks that were built. Only index 0..2
                    // exist, so pl_chart_total2_4 is never created.
                    if (list_volShock.Count >= 1)
                        pl_chart_total2_1.DoTCoreDraw(true);
                    if (list_volShock.Count >= 2)
                        pl_chart_total2_2.DoTCoreDraw(true);
                    if (list_volShock.Count >= 3)
                        pl_chart_total2_3.DoTCoreDraw(true);

                }
                else
                {
                    for (int j = 0; j < list_volShock.Count; j++)
                    {
                        foreach (OrderData order in list)
                        {
                            count++;

                            OptionPLChart opc;

                            if (list_usedChart1.Count >= count)
                            {
                                opc = list_usedChart1[count - 1];
                                if (opc.dict_data != null)
                                    opc.dict_data.Clear();

                                if (opc.dict_total != null)
                                    opc.dict_total.Clear();

                                // Reused charts take the shared static price range. Newly created
                                // ones are made with OptionPLChart(1).
                                opc.S_min = price_min;
                                opc.S_max = price_max;
                            }
                            else
                            {
                                opc = new OptionPLChart(1);
                                list_usedChart1.Add(opc);
                            }

                            opc.parent = this;
                            list_chart1.Add(opc);

                            opc.orderData = order;
                            opc.path0.Stroke = brushes1[(list.IndexOf(order) % brushes1.Length)];

                            opc.volShock = (decimal)list_volShock[j];
                            // This path computes the greek curve from the pricing model, where the
                            // branch above reads precomputed TCore values.
                            opc.CalcGreeksData(m_greeks_type);
                        }
                        AddTotalChartTCoreGreeks(brushes2[j], j, false, (decimal)list_volShock[j]);
                    }
                    Common.isreload = true;
                    if (list_volShock.Count >= 1)
                        pl_chart_total2_1.DoDraw(true);
                    if (list_volShock.Count >= 2)
                        pl_chart_total2_2.DoDraw(true);
                    if (list_volShock.Count >= 3)
                        pl_chart_total2_3.DoDraw(true);
                    if (list_volShock.Count >= 4)
                        pl_chart_total2_4.DoDraw(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Computes the price range inputs, breakevens and the PDF, then builds per-order P/L
        /// charts, the total, and the shocked current-value totals. A null or empty list only
        /// clears the grid.
        /// </summary>
        private void AddChart(List<OrderData> list, bool calcS)
        {
            try
            {
                myGrid.Children.Clear();

                if (list != null && list.Count > 0)
                {
                    // Zero means unset for both bounds, so the first qualifying order seeds both
                    // of them.
                    decimal minStrikePrice = 0; decimal maxStrikePrice = 0;
                    // The list counts as futures-only unless some order has a non-empty CallPut.
                    bool isFutureAdd = true;
                    foreach (OrderData od in list)
                    {
                        if (od.CallPut != "")
                        {
                            isFutureAdd = false;
                            break;
                        }
                    }

                    // The underlying's last price is used, falling back to price_S when it is not
                    // positive.
                    target_price = Common.target_price_underlying;
                    if (target_price <= 0)
                        target_price = Common.price_S;

                    target_bid = 0;
                    target_ask = 0;

                    // A quote that does not parse leaves the bid or ask at 0.
                    decimal.TryParse(Common.target.BestBuyPrice, out target_bid);
                    decimal.TryParse(Common.target.BestSellPrice, out target_ask);

                    decimal sumStrikePrice = 0;

                    // total_qty is shared static state. It is reset here and refilled by the loops
                    // below.
                    PLCommon.total_qty = 0;
                    int addCount = 0;

                    sumStrikePrice = 0;

                    // Breakevens are computed first and included in the average. Example:
                    // breakevens 95 and 105 plus a single strike of 100 average to 100.
                    FindBepPrice(list);
                    foreach (decimal price in Common.list_bep_price)
                    {
                        sumStrikePrice += price;
                        addCount++;
                    }

                    if (isFutureAdd) // 期貨
                    {
                        foreach (OrderData od in list)
                        {
                            decimal strikePrice = 0;
                            // The sum uses the parsed trading price even when it is 0. Only the
                            // min and max bounds get the target-price substitute.
                            decimal.TryParse(od.TradingPrice, out strikePrice);
                       
                            sumStrikePrice += strikePrice;
                            addCount++;
                            // The first futures price seeds min and max, substituting the target
                            // price when it is 0. Later orders use the parsed price with the same
                            // substitution.
                            if (minStrikePrice == 0 && maxStrikePrice == 0)
                            {
                                decimal strikePrice2 = strikePrice;
                                if (strikePrice2 == 0) // 如果是期貨成交價為空就採用標的現貨的目前時間價
                                    strikePrice2 = target_price;
                                
                                minStrikePrice = strikePrice2;
                                maxStrikePrice = strikePrice2;
                            }
                            else
                            {
                                if (strikePrice == 0)
                                    strikePrice = target_price;
                                if (strikePrice < minStrikePrice)
                                    minStrikePrice = strikePrice;
                                if (strikePrice > maxStrikePrice)
                                    maxStrikePrice = strikePrice;
                            }
                            PLCommon.total_qty += od.Qty;
                        }
                    }
                    else
                    {
                        foreach (OrderData od in list)
                        {
                            // dec_len starts at -1 and ends as the tick size's decimal count, or 0
                            // when the tick size does not parse.
                            int dec_len = -1;
                            TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(od.Symbol);
                            double tmp = 0;
                            if (Double.TryParse(instrumentInfo.TickSize, out tmp))
                            {
                                // The decimal count comes from the tick size text. Example: 0.05
                                // gives 2. The last option order's value is kept in digit_len.
                                string s1 = tmp.ToString();
                                // The decimal count is the number of characters after the point. A
                                // whole-number tick size such as 1 gives 0.
                                if (s1.IndexOf('.') > 0)
                                    dec_len = s1.Length - s1.IndexOf('.') - 1;
                                else
                                    dec_len = 0;
                                PLCommon.digit_len = dec_len;
                            }
                            else
                                dec_len = 0;

                            // Futures in a list that also holds options add nothing to the price
                            // range, the sum or total_qty.
                            if (od.CallPut == "") // 省略的常用於期貨
                            {

                            }
                            else
                            {
                                sumStrikePrice += od.GetStrikePrice();
                                addCount++;

                                if (minStrikePrice == 0 && maxStrikePrice == 0)
                                {
                                    minStrikePrice = od.GetStrikePrice();
                                    maxStrikePrice = od.GetStrikePrice();
                                }
                                else
                                {
                                    if (od.GetStrikePrice() < minStrikePrice)
                                        minStrikePrice = od.GetStrikePrice();
                                    if (od.GetStrikePrice() > maxStrikePrice)
                                        maxStrikePrice = od.GetStrikePrice();
                                }
                                PLCommon.total_qty += od.Qty;
                            }
                        }
                    }

                    // 計算初始mean
                    PLCommon.strike_price_avg = sumStrikePrice / addCount;

                    // The chart list is cleared only after the statistics above are set, because
                    // CalcS and the PDF read them.
                    list_chart1.Clear();

                    // calcS rebuilds the S grid. Otherwise the existing list_S is kept and only
                    // its PDF is recomputed.
                    if (calcS)
                        PLCommon.CalcS();
                    else
                    {
                        Common.list_PDF.Clear();

                        foreach (decimal price in Common.list_S)
                        {
                            // Each price on the existing grid gets a fresh PDF value, so the PDF
                            // follows the new mean while the grid stays the same.
                            double pdf = PLCommon.CalcPDF((double)price);
                            Common.list_PDF.Add(pdf);
                        }
                    }

                    int i1 = 0;
                    int i2 = 0;
                    foreach (OrderData order in list)
                    {
                        i1++;

                        OptionPLChart opc;

                        // The chart at pool position i1 is reused, with its old data cleared,
                        // whenever the pool already has that many charts.
                        if (list_usedChart1.Count >= i1)
                        {
                            opc = list_usedChart1[i1 - 1];
                            if (opc.dict_data != null)
                                opc.dict_data.Clear();

                            if (opc.dict_total != null)
                                opc.dict_total.Clear();

                            opc.S_min = price_min;
                            opc.S_max = price_max;
                        }
                        else
                        {
                            opc = new OptionPLChart(0);
                            list_usedChart1.Add(opc);
                        }

                        list_chart1.Add(opc);

                        opc.orderData = order;

                        opc.path0.Stroke = brushes1[(list.IndexOf(order) % brushes1.Length)];

                        // Each order's P/L curve is computed in list order. The assignment by
                        // index below relies on that order.
                        opc.CalcData();                       

                    }

                    // With more than one order, each chart gets its curve from list_dict_data by
                    // position. This assumes the data was filled in the same order during
                    // CalcData.
                    if (list_chart1.Count > 1)
                    {
                        foreach (OptionPLChart opc in list_chart1)
                        {
                            int index = list_chart1.IndexOf(opc);
                            opc.dict_data = list_dict_data[index];

                            if (Common.analysis_type == 1)
                            {
                                // Analysis type 1 hides the per-order curves, but only when there
                                // is more than one order.
                                opc.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    // The total is built after the per-order pass has finished filling
                    // list_dict_data.
                    AddTotalChart();

                    List<double> list_volShock = new List<double>();
                    list_volShock.Add(0);
                    if (PricePLList.settingData.VolShock != 0)
                    {
                        list_volShock.Add((double)PricePLList.settingData.VolShock);
                        list_volShock.Add((double)-PricePLList.settingData.VolShock);
                    }
                    // i2 keeps counting across shocks, as in AddGreeksChart, and each chart
                    // receives the shock slot index j rather than the shock value.
                    for (int j = 0; j < list_volShock.Count; j++)
                    {
                        foreach (OrderData order in list)
                        {
                            i2++;

                            OptionPLChart opc;

                            if (list_usedChart2.Count >= i2)
                            {
                                opc = list_usedChart2[i2 - 1];
                                if (opc.dict_data != null)
                                    opc.dict_data.Clear();

                                if (opc.dict_total != null)
                                    opc.dict_total.Clear();
                            }
                            else
                            {
                                opc = new OptionPLChart(1);
                                list_usedChart2.Add(opc);
                            }

                            list_chart2.Add(opc);

                            opc.orderData = order;

                            opc.CalcTCorePL_Current(j);

                        }
                        AddTotalChartTCoreGreeks(brushes2[j], j, false, (decimal)list_volShock[j]);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddTotalChart()
        {
            try
            {
                // The chart is created and styled once. Later calls clear its data and reset its
                // price range to the shared static bounds.
                if (pl_chart_total1 == null)
                {
                    pl_chart_total1 = new OptionPLChart(0);
                    pl_chart_total1.isTotalChart = true;

                    // The P/L total uses the theme's data grid foreground. Greek totals use a
                    // fixed stroke and fill per greek name.
                    if (m_greeks_type == "")
                        pl_chart_total1.path0.Stroke = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    else
                    {
                        switch (m_greeks_type)
                        {
                            case "Delta":
                                pl_chart_total1.path0.Stroke = brushes1[0];
                                pl_chart_total1.path0.Fill = brushes_fill[0];
                                break;
                            case "Gamma":
                                pl_chart_total1.path0.Stroke = brushes1[1];
                                pl_chart_total1.path0.Fill = brushes_fill[1];
                                break;
                            case "Theta":
                                pl_chart_total1.path0.Stroke = brushes1[2];
                                pl_chart_total1.path0.Fill = brushes_fill[2];
                                break;
                            case "Vega":
                                pl_chart_total1.path0.Stroke = brushes1[4];
                                pl_chart_total1.path0.Fill = brushes_fill[4];
                                break;
                        }
                    }

                    pl_chart_total1.path0.StrokeThickness = 1;
                    pl_chart_total1.path0.StrokeDashArray = null;

                }
                else
                {
                    if (pl_chart_total1.dict_data != null)
                        pl_chart_total1.dict_data.Clear();

                    if (pl_chart_total1.dict_total != null)
                        pl_chart_total1.dict_total.Clear();

                    pl_chart_total1.S_min = price_min;
                    pl_chart_total1.S_max = price_max;
                }

                // Only greek instances set the parent on the total chart.
                if (m_greeks_type != "")
                    pl_chart_total1.parent = this;

                // The total chart is added after the per-order pass has filled list_dict_data,
                // since CalcData sums it.
                myGrid.Children.Add(pl_chart_total1);

                // CalcData sums the per-order dictionaries into the total, and DoDraw(true) paints
                // it right away.
                pl_chart_total1.CalcData(list_dict_data);
                pl_chart_total1.DoDraw(true);

                // Analysis type 1 hides both the per-order curves and the total P/L paths.
                if (Common.analysis_type == 1)
                {
                    foreach (Path path in pl_chart_total1.list_path)
                    {
                        path.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prepares the total chart for one shock slot (0..2), adds it to the grid and computes it
        /// from list_dict_data2, which is then cleared so the next slot starts empty. Only the P/L
        /// instance draws here. Greek instances draw later in AddGreeksChart.
        /// </summary>
        private void AddTotalChartTCoreGreeks(Brush brush, int index = 0, bool clearData = true, decimal volShock = 0)
        {
            try
            {
                // Only slots 0, 1 and 2 are handled. Any other index builds nothing.
                switch (index)
                {
                    case 0:

                        if (pl_chart_total2_1 == null)
                        {
                            pl_chart_total2_1 = new OptionPLChart(1);
                            // The greek type, slot index and brush are fixed when the chart is
                            // first created. Later calls keep the first brush even if another one
                            // is passed.
                            pl_chart_total2_1.m_greeks_type = m_greeks_type;
                            pl_chart_total2_1.chart_index = index;
                            pl_chart_total2_1.isTotalChart = true;
                            pl_chart_total2_1.path0.Stroke = brush;
                            pl_chart_total2_1.path0.StrokeThickness = 1;
                            pl_chart_total2_1.path0.StrokeDashArray = null;
                        }
                        else
                        {
                            if (pl_chart_total2_1.dict_data != null)
                                pl_chart_total2_1.dict_data.Clear();

                            if (pl_chart_total2_1.dict_total != null)
                                pl_chart_total2_1.dict_total.Clear();

                            // Slot 0 guards against an empty list_TCoreS. Slots 1 and 2 call Min
                            // and Max without a guard, which throws on an empty list.
                            if (Common.list_TCoreS.Count > 0)
                                pl_chart_total2_1.S_min = Common.list_TCoreS.Min();
                            if (Common.list_TCoreS.Count > 0)
                                pl_chart_total2_1.S_max = Common.list_TCoreS.Max();
                        }

                        // The shock value is updated on every call, so a changed setting reaches
                        // an existing chart.
                        pl_chart_total2_1.volShock = volShock;
                        if (m_greeks_type != "")
                            pl_chart_total2_1.parent = this;
                        // The chart is added back after the caller has cleared myGrid. Adding it
                        // again without that clear would fail, because it would already have a
                        // parent.
                        myGrid.Children.Add(pl_chart_total2_1);
                        pl_chart_total2_1.CalcData2(list_dict_data2);
                        list_dict_data2.Clear();
                        // Callers in this code pass false, so the P/L instance draws without the
                        // flag that the greek path passes as true.
                        if (m_greeks_type == "")
                            pl_chart_total2_1.DoDraw(clearData);
                        break;
                    case 1:
                        if (pl_chart_total2_2 == null)
                        {
                            pl_chart_total2_2 = new OptionPLChart(1);
                            pl_chart_total2_2.m_greeks_type = m_greeks_type;
                            pl_chart_total2_2.chart_index = index;
                            pl_chart_total2_2.isTotalChart = true;
                            pl_chart_total2_2.path0.Stroke = brush;

                            pl_chart_total2_2.path0.StrokeThickness = 1;
                            pl_chart_total2_2.path0.StrokeDashArray = null;
                        }
                        else
                        {
                            if (pl_chart_total2_2.dict_data != null)
                                pl_chart_total2_2.dict_data.Clear();

                            if (pl_chart_total2_2.dict_total != null)
                                pl_chart_total2_2.dict_total.Clear();

                            pl_chart_total2_2.S_min = Common.list_TCoreS.Min();
                            pl_chart_total2_2.S_max = Common.list_TCoreS.Max();
                        }

                        pl_chart_total2_2.volShock = volShock;
                        if (m_greeks_type != "")
                            pl_chart_total2_2.parent = this;
                        myGrid.Children.Add(pl_chart_total2_2);
                        pl_chart_total2_2.CalcData2(list_dict_data2);
                        list_dict_data2.Clear();
                        if (m_greeks_type == "")
                            pl_chart_total2_2.DoDraw(clearData);
                        break;
                    case 2:
                        if (pl_chart_total2_3 == null)
                        {
                            pl_chart_total2_3 = new OptionPLChart(1);
                            pl_chart_total2_3.m_greeks_type = m_greeks_type;
                            pl_chart_total2_3.chart_index = index;
                            pl_chart_total2_3.isTotalChart = true;
                            pl_chart_total2_3.path0.Stroke = brush;

                            pl_chart_total2_3.path0.StrokeThickness = 1;
                            pl_chart_total2_3.path0.StrokeDashArray = null;
                        }
                        else
                        {
                            if (pl_chart_total2_3.dict_data != null)
                                pl_chart_total2_3.dict_data.Clear();

                            if (pl_chart_total2_3.dict_total != null)
                                pl_chart_total2_3.dict_total.Clear();

                            pl_chart_total2_3.S_min = Common.list_TCoreS.Min();
                            pl_chart_total2_3.S_max = Common.list_TCoreS.Max();
                        }

                        pl_chart_total2_3.volShock = volShock;
                        if (m_greeks_type != "")
                            pl_chart_total2_3.parent = this;
                        myGrid.Children.Add(pl_chart_total2_3);
                        pl_chart_total2_3.CalcData2(list_dict_data2);
                        list_dict_data2.Clear();
                        if (m_greeks_type == "")
                            pl_chart_total2_3.DoDraw(clearData);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_undate_type_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the event handled stops the wheel from reaching the combo box, so scrolling
            // over it does not change the selection.
            e.Handled = true;
        }

        /// <summary>
        /// Resets all chart data and both ranges and empties the grid without redrawing, so the
        /// chart stays blank until the next message.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            ClearData();
            ClearData();
            price_max = 0;
            price_min = 0;
            pl_max = 0;
            pl_min = 0;
            myGrid.Children.Clear();
        }
    }
}
