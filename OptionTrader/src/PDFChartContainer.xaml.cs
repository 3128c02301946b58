/*
 * Hosts the probability distribution chart and keeps it in step with the profit/loss chart held by
 * PLChartContainer.self. Framework messages and size changes rebuild the scale and the single
 * reused OptionPDFChart from the static list_orderData. Mouse movement over myGrid maps the cursor
 * X to a price, snaps it to the nearest entry in Common.list_S, and shows the probability on each
 * side of that price. The same position is forwarded to the P/L chart so both crosshairs line up,
 * and Greeks is recalculated. The plus and minus icons step a 1x to 3x zoom factor through
 * PLCommon.multi and ask both charts to redraw.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OptionTrader
{
    /// <summary>
    /// PDFChartContainer.xaml 的交互逻辑
    /// </summary>
    public partial class PDFChartContainer : UserControl
    {
        public PDFChartContainer()
        {
            InitializeComponent();

            // The static self is set before any event can fire, so other controls can reach this
            // instance while it is being built.
            self = this;
            this.SizeChanged += PDFChartContainer_SizeChanged;
            this.Loaded += PDFChartContainer_Loaded;

            myGrid.MouseMove += MyGrid_MouseMove;
            myGrid.MouseLeave += MyGrid_MouseLeave;

            Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart", false);
            Func.RegisterMessage(this, "OptionTrader_ReDrawOrderPLChart", false);
            Func.RegisterMessage(this, "OptionTrader_ChangePLPriceRange", false);
            Func.RegisterMessage(this, "OptionTrader_DrawScale", false);
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset", false);
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset2", false);
            Func.RegisterMessage(this, "OptionTrader_ClearPDFChart", false);
            Func.RegisterMessage(this, "OptionTrader_ReDrawPDFChart", false);

            // Dark theme gets white icons and any other theme gets black ones, so the buttons
            // contrast with the background.
            if (Common.strAppExtendedResources == "Dark")
            {
                img_add.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/plus_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img_minus.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/minus_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
            }
            else
            {
                img_add.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/plus_black.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img_minus.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/minus_black.png", System.Drawing.Imaging.ImageFormat.Png, true);
            }
        }

        private void MyGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Both charts are cleared together so neither keeps a stale crosshair after the
                // pointer leaves.
                ClearCross();
                PLChartContainer.self.ClearCross();

                if (Greeks.self != null)
                {
                    // Called with true here and with false from MouseMove, so Greeks can tell a
                    // cleared cursor from a live one.
                    Greeks.self.CalcGreeksData(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void MyGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // The position is taken relative to myGrid and sent unchanged to the P/L chart, so
                // both charts must share the same width for the lines to match.
                Point currentPos = e.GetPosition(myGrid);
                DrawCross(currentPos);
                PLChartContainer.self.DrawCross(currentPos);

                if (Greeks.self != null)
                {
                    Greeks.self.CalcGreeksData(false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void ClearCross()
        {
            try
            {
                // Hides the vertical line by emptying its geometry rather than collapsing the
                // Path.
                path_cross.Data = System.Windows.Media.Geometry.Parse("");

                border1.Visibility = Visibility.Hidden;
                border2.Visibility = Visibility.Hidden;
                border3.Visibility = Visibility.Hidden;

                // The four P/L values shown in OptionPLInfo are reset so no reading from the last
                // cursor position remains.
                OptionPLInfo.infoData.PL1 = 0m;
                OptionPLInfo.infoData.PL2 = 0m;
                OptionPLInfo.infoData.PL3 = 0m;
                OptionPLInfo.infoData.PL4 = 0m;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void DrawCross(Point currentPos)
        {
            try
            {
                // With no candidate prices there is nothing to snap to, and First() below would
                // throw on an empty sequence.
                if (Common.list_S.Count == 0) return;

                // The vertical line and the price come from the live mouse position, while the
                // label placement below uses the currentPos argument.
                Point locationT1 = Mouse.GetPosition(myGrid);

                // AddChart puts at most one OptionPDFChart in myGrid, so this body runs once or
                // not at all. A child of any other type would make the cast throw.
                foreach (var chldItem in myGrid.Children)
                {
                    OptionPDFChart box = (OptionPDFChart)chldItem;

                    // A zero width would make the ratio below infinite or NaN, and converting that
                    // to decimal throws.
                    if (myGrid.ActualWidth == 0)
                        return;
                    // Maps X linearly onto the P/L chart's price axis. With price_min 10000,
                    // price_max 12000, X 300 and width 600, the ratio is 0.5 and the price is
                    // 11000.
                    decimal tmpPrice = ((PLChartContainer.price_max - PLChartContainer.price_min) * (decimal)(locationT1.X / myGrid.ActualWidth)) + PLChartContainer.price_min;

                    // Picks the listed price closest to the cursor price. OrderBy is stable, so
                    // when two prices are equally close the one earlier in list_S wins.
                    IOrderedEnumerable<decimal> tmpSortList = Common.list_S.OrderBy(item => Math.Abs(tmpPrice - item));
                    decimal selectedPriceT = tmpSortList.First();

                    string strPath = " M " + locationT1.X.ToString() + " 0 " +
                                        " L " + locationT1.X.ToString() + " " + myGrid.ActualHeight.ToString();
                    path_cross.Data = System.Windows.Media.Geometry.Parse(strPath);

                    // prob is the cumulative probability at the snapped price. The label left of
                    // the line shows 1 - prob and the one right of it shows prob, so 0.3 displays
                    // as 70% and 30%.
                    double prob = PLCommon.normal.CDF(PLCommon.D2(selectedPriceT, PLCommon.m_sigma, -1));
                    text_prob1.Text = Math.Round((1 - prob) * 100, Common.prob_digit) + "%";
                    text_prob2.Text = Math.Round(prob * 100, Common.prob_digit) + "%";
                    text_price2.Text = Math.Round(selectedPriceT, PLCommon.digit_len, MidpointRounding.AwayFromZero).ToString();

                    // SetRight with width minus X puts border1's right edge on the cursor, to the
                    // left of the line. border2 starts at the cursor, to the right of it.
                    Canvas.SetTop(border1, 3);
                    Canvas.SetRight(border1, myGrid.ActualWidth - currentPos.X);
                    Canvas.SetTop(border2, 3);
                    Canvas.SetLeft(border2, currentPos.X);

                    border1.Visibility = Visibility.Visible;
                    border2.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public static PDFChartContainer self = null;
        public static List<OrderData> list_orderData = null;
        public static decimal price_interval = 50.0M; //縮放比例
        public static decimal pl_max = 0m;//最大損益
        public static decimal pl_min = 0m;//最小損益
        public static decimal price_max = 0m;//Price Axis Max
        public static decimal price_min = 0m;//Price Axis Min
        /// <summary>
        /// Cleared whenever a new order list arrives or the chart is cleared.
        /// </summary>
        public static List<Dictionary<decimal, decimal>> list_dict_data = new List<Dictionary<decimal, decimal>>();

        /// <summary>
        /// After OptionTrader_ClearPDFChart this is null rather than a two-element array, so code
        /// that reads it must allow for null.
        /// </summary>
        public static double[] offset_array = new double[2];
        public static double offset_h = 0d;
        public static double offset_v = 0d;

        /// <summary>
        /// A single chart instance is reused on every redraw instead of being recreated.
        /// </summary>
        OptionPDFChart chart = null;
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control re-enters the visual
        /// tree. This flag keeps the tab restore and handler subscription to the first time, so the
        /// handler is not attached twice.
        /// </summary>
        private bool isFirstLoad = true;

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Messages without a group cannot be routed, so they are ignored.
            if (Group == null) return;

            try
            {
                switch (Group.ToString())
                {
                    case "OptionTrader_AddOrderPLChart":
                        list_dict_data.Clear();
                        // A payload that is not a List<OrderData> becomes null, and AddChart then
                        // leaves the chart area empty.
                        list_orderData = MsgData as List<OrderData>;
                        if (Common.scenarioType == (int)ScenarioType.Simulation)
                        {
                            pl_max = 0;
                            pl_min = 0;
                        }
                        else
                        {
                            if (list_orderData == null || list_orderData.Count == 0
                                                       || list_dict_data.Count == 0)
                            {
                                pl_max = 0m;
                                pl_min = 0m;
                            }
                        }
                        AddScale();
                        AddChart(list_orderData);
                        break;
                    case "OptionTrader_ReDrawPDFChart":
                        // A redraw keeps the current order list and price range and only rebuilds
                        // the scale and the chart.
                        AddScale();
                        AddChart(list_orderData);
                        break;
                    case "OptionTrader_ClearPDFChart":
                        pl_max = 0;
                        pl_min = 0;
                        price_max = 0;
                        price_min = 0;
                        list_dict_data.Clear();
                        // Clears the ranges, data and offsets first. AddChart(null) then empties
                        // myGrid without drawing.
                        offset_array = null;
                        offset_h = 0;
                        offset_v = 0;
                        AddScale();
                        AddChart(null);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void PDFChartContainer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    // The saved index defaults to "0". If TryParse fails, selIndex stays 0.
                    string strIndex = Func.GetAppCommonProperty("TabControlSelectIndex", "0").ToString();
                    int selIndex = 0;
                    int.TryParse(strIndex, out selIndex);

                    //判斷是否有-1，避免讀檔錯誤，閃退問題
                    TabControl tabControl1 = Prop.MainPage.FindName("tabControl1") as TabControl;
                    if (tabControl1 != null)
                    {
                        // Skips restoring an index past the last tab. For example, with 3 tabs a
                        // saved 5 is ignored and the current tab stays selected.
                        if (tabControl1.Items.Count - 1 >= selIndex)
                            tabControl1.SelectedIndex = selIndex;
                        tabControl1.SelectionChanged += tabControl_SelectionChanged;
                    }
                }
                isFirstLoad = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                TabControl tabControl = sender as TabControl;
                if (tabControl != null)
                {
                    // Saves every tab change so the next Loaded can restore it.
                    Func.SetAppCommonProperty("TabControlSelectIndex", tabControl.SelectedIndex.ToString(), false, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void PDFChartContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The chart is rebuilt at the new size because its drawing depends on the
                // control's actual dimensions.
                AddScale();
                AddChart(list_orderData);
                targetPrice.ShowTargetPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void AddScale()
        {
            try
            {
                // The ScaleChart is created once and cleared on later calls, so scaleGrid never
                // holds more than one child.
                if (scaleGrid.Children.Count == 0)
                {
                    ScaleChart scale = new ScaleChart(1);
                    scaleGrid.Children.Add(scale);
                }
                else
                {
                    (scaleGrid.Children[0] as ScaleChart).ClearData();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void AddChart(List<OrderData> list)
        {
            try
            {
                // Clearing before Add is required because a WPF element can have only one parent.
                // Re-adding the reused chart while it is still a child would throw. It also leaves
                // the area blank when the list is null or empty.
                myGrid.Children.Clear();
                if (list != null && list.Count > 0)
                {
                    if (chart == null)
                    {
                        chart = new OptionPDFChart();
                    }
                    else
                    {
                        // Blanks the break-even and probability labels from the previous draw
                        // before DoDraw refills them.
                        foreach (TextBlock textBlock in chart.list_text_bep)
                        {
                            textBlock.Text = "";
                        }
                        foreach (TextBlock textBlockPL in chart.list_text_prob)
                        {
                            textBlockPL.Text = "";
                        }
                    }
                    // Only the first order in the list is drawn.
                    chart.orderData = list.First<OrderData>();
                    myGrid.Children.Add(chart);
                    chart.DoDraw();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The zoom factor is kept between 1 and 3, and textBlock_scale shows it as "1x" to "3x".
        /// </summary>
        private int multi = 1;
        private void img_add_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (multi == 3)
                return;
            multi += 1;
            textBlock_scale.Text = String.Format("{0}x", multi);

            // The shared factor is set before the message is sent, so both charts read the new
            // value when they redraw.
            PLCommon.multi = multi;
            Func.SendMessage(this, Define.MessageType.MessageCenterControl, "OptionTrader_ReDrawPDFChart", "OptionTrader_ReDrawOrderPLChart");
        }

        private void img_minus_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // At 1x the minus button does nothing, which mirrors the 3x limit on the plus button.
            if (multi == 1)
                return;
            multi -= 1;
            textBlock_scale.Text = String.Format("{0}x", multi);

            PLCommon.multi = multi;
            Func.SendMessage(this, Define.MessageType.MessageCenterControl, "OptionTrader_ReDrawPDFChart", "OptionTrader_ReDrawOrderPLChart");
        }


    }
}
