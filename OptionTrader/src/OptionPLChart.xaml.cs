/*
 * Computes profit-and-loss or greek values for one order, or for a sum of orders, at each
 * underlying price in Common.list_TCoreS, and draws them as WPF paths on myCanvas. The per-order
 * methods fill dict_data keyed by price and append it to list_dict_data (chart_type 0) or
 * list_dict_data2 (chart_type 1) of the owning PLChartContainer, or of PLChartContainer.self when
 * parent is null. A total chart sums those lists into dict_total and widens the container's shared
 * pl_max/pl_min, so charts of one container share one vertical scale. DoDraw and DoTCoreDraw read
 * dict_total and that range, so they reflect a merge only if it ran first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using Order;
using TCoreAPI;
using System.Windows.Threading;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for OptionPLChart.xaml
    /// </summary>
    public partial class OptionPLChart : UserControl
    {
        /// <summary>
        /// The order whose curve CalcData, CalcTCorePL_Current, CalcData2_1 and CalcData2_2
        /// compute; of these, only CalcData returns early when it is null.
        /// </summary>
        public OrderData orderData;

        /// <summary>
        /// Result of the last per-order or greek calculation, keyed by underlying price. Each
        /// calculation assigns a new dictionary (or, for greeks, one of the shared Common
        /// dictionaries), and that same instance is appended to the container's list, so the
        /// container and this chart hold one object.
        /// </summary>
        public Dictionary<decimal, decimal> dict_data;

        /// <summary>
        /// Sum built by CalcData(list) and CalcData2. It starts empty and non-null, so DoDraw falls
        /// through to drawing it whenever dict_data is null.
        /// </summary>
        public Dictionary<decimal, decimal> dict_total = new Dictionary<decimal, decimal>();

        /// <summary>
        /// This chart's own P&amp;L extremes. The calculation methods set them,
        /// ChangePLMaxAndMinRang pads them and folds them into the container's pl_max/pl_min, and
        /// the draw methods use the container's values instead, through locals of the same name.
        /// </summary>
        private decimal PL_max; //圖表上的高極值
        private decimal PL_min;

        /// <summary>
        /// Horizontal axis bounds: a price key maps to x = width * (key - S_min) / (S_max - S_min).
        /// They start from PLChartContainer's static price range and are replaced from
        /// Common.min_TCore/max_TCore by CalcData and DrawTCoreData.
        /// </summary>
        public decimal S_min = PLChartContainer.price_min; //圖表上的低極值
        public decimal S_max = PLChartContainer.price_max;

        /// <summary>
        /// Canvas size in pixels, set by DoDraw or DoTCoreDraw from the container's scroll viewer;
        /// DrawData and DrawTCoreData return without drawing while height is 0.
        /// </summary>
        private double width; //圖表的寬高

        private double height;

        /// <summary>
        /// Marks the chart showing the summed curve: DrawData fills break-even regions and sets the
        /// zero line for it, and CalcData posts OptionTrader_ChangePLValue when it is set.
        /// </summary>
        public bool isTotalChart;

        /// <summary>
        /// Selects which container list receives dict_data: 0 goes to list_dict_data, 1 to
        /// list_dict_data2. A type 0 chart also clears the static list_color at the start of each
        /// DrawData or DrawTCoreData call, and DrawData broadcasts the colors afterwards.
        /// </summary>
        public int chart_type;

        public int chart_index = -1;

        public decimal volShock = 0;

        NormalDist normal = new NormalDist(0, 1);

        /// <summary>
        /// Owning container. When it is null, the methods fall back to PLChartContainer.self for
        /// the scroll viewer, the data lists and the shared P&amp;L range.
        /// </summary>
        public PLChartContainer parent;

        /// <summary>
        /// Empty for a P&amp;L chart; otherwise the greek name read from Tag on first load. When
        /// the parent's value is non-empty, DrawData closes the curve down to the zero line so it
        /// becomes a filled outline.
        /// </summary>
        public string m_greeks_type = "";

        /// <summary>
        /// Per-greek flags shared by every instance. CalcTCoreGreeksData resets all four to 0 when
        /// the order set changed, sets a type to 1 once produced, and rebuilds the shared greek
        /// dictionaries when exactly one flag is 1. They start at 1, so the first call for any type
        /// goes through the change test.
        /// </summary>
        private static Dictionary<string, int> pre_type = new Dictionary<string, int>() { { "Delta", 1 }, { "Gamma", 1 }, { "Theta", 1 }, { "Vega", 1 } };

        /// <summary>
        /// Loaded can be raised again when the control is re-added to the visual tree, so the Tag
        /// is read on the first Loaded only.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Static lock guarding pre_type and the Common greek dictionaries, which all instances
        /// share.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Geometry of the curve itself; path0 is linked to pathGeo0 once in the constructor, and
        /// each draw clears and refills pathFig0's segments.
        /// </summary>
        private PathFigure pathFig0 = new PathFigure();
        private PathGeometry pathGeo0 = new PathGeometry();

        /// <summary>
        /// Parallel lists: index i holds the Path, PathFigure and PathGeometry of fill region i.
        /// DrawData grows them to list_bep_price.Count + 1 entries and reuses them on later draws;
        /// no shown code removes entries.
        /// </summary>
        public List<Path> list_path = new List<Path>();

        private List<PathFigure> list_pathFig = new List<PathFigure>();

        private List<PathGeometry> list_pathGeo = new List<PathGeometry>();

        /// <summary>
        /// Fill brush per region, static and so shared by every chart; for a type 0 chart it is
        /// sent out with OptionTrader_ChangePDFChartColor after each DrawData.
        /// </summary>
        public static List<Brush> list_color = new List<Brush>();

        /// <summary>
        /// Marker dot and price label per break-even price, recreated from scratch by each DrawData
        /// call.
        /// </summary>
        private List<Border> list_bep_point = new List<Border>();

        private List<TextBlock> list_text_bep = new List<TextBlock>();

        /// <summary>
        /// charttype defaults to 0, the P&amp;L chart routed to list_dict_data.
        /// </summary>
        public OptionPLChart(int charttype = 0)
        {
            // Runs first so that path0 and myCanvas from the XAML exist before they are used
            // below.
            InitializeComponent();

            chart_type = charttype;

            // Linked once here, so drawing only needs to change pathFig0's segments.
            path0.Data = pathGeo0;

            pathGeo0.Figures.Add(pathFig0);

            // Loaded reads the greek type from Tag; the Unloaded handler has no body.
            this.Loaded += OptionPLChart_Loaded;
            this.Unloaded += OptionPLChart_Unloaded;
        }

        void OptionPLChart_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A non-null Tag makes this a greek chart by storing its text in m_greeks_type; a null Tag
        /// leaves it a P&amp;L chart.
        /// </summary>
        void OptionPLChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;

                if (this.Tag != null)
                {
                    //greeks計算
                    m_greeks_type = this.Tag.ToString();
                }
            }
        }

        /// <summary>
        /// Sizes the canvas and then either reports dict_data or draws dict_total. When dict_data
        /// is set the method only sends OptionTrader_ShowMaxMinPL and draws nothing; DrawData runs
        /// only in the else branch. clearData is passed on to decide whether region outlines are
        /// emptied first.
        /// </summary>
        public void DoDraw(bool clearData = true)
        {
            try
            {
                if (parent == null)
                {
                    width = PLChartContainer.self.myScrollViewer.ActualWidth;
                    // The canvas uses 90% of the viewer height here; DoTCoreDraw uses the full
                    // height.
                    height = PLChartContainer.self.myScrollViewer.ActualHeight * 0.90;
                }
                else
                {
                    width = parent.myScrollViewer.ActualWidth;
                    height = parent.myScrollViewer.ActualHeight * 0.90;
                }

                myCanvas.Width = width;
                myCanvas.Height = height;

                if ((dict_data != null))
                {
                    // The message goes out only for chart_type 0 and when Common.analysis_type or
                    // Common.undate_type is 0, or undate_type is -1.
                    if (chart_type == 0 && (Common.analysis_type == 0 || Common.undate_type == 0 || Common.undate_type == -1))
                    {
                        Func.SendMessage(this, Define.MessageType.All, this.dict_data, "OptionTrader_ShowMaxMinPL");
                    }
                }
                else if ((this.dict_total != null))
                {
                    // Draws first and then reports, passing the same dict_total instance that was
                    // just drawn.
                    this.DrawData(this.dict_total, false, clearData);
                    if (chart_type == 0)
                    {
                        if (Common.analysis_type == 0 || Common.undate_type == 0 || Common.undate_type == -1)
                        {
                            Func.SendMessage(this, Define.MessageType.All, this.dict_total, "OptionTrader_ShowMaxMinPL");
                        }
                    }
                }
                 
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; the caller gets no signal and the canvas keeps
                // whatever was drawn before the failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Same sizing as DoDraw but with the full viewer height, and it draws dict_total through
        /// DrawTCoreData (curve and zero line only) regardless of what dict_data holds.
        /// </summary>
        public void DoTCoreDraw(bool clearData = true)
        {
            try
            {
                if (parent == null)
                {
                    width = PLChartContainer.self.myScrollViewer.ActualWidth;
                    height = PLChartContainer.self.myScrollViewer.ActualHeight * 1.0;
                }
                else
                {
                    width = parent.myScrollViewer.ActualWidth;
                    height = parent.myScrollViewer.ActualHeight * 1.0;
                }

                myCanvas.Width = width;
                myCanvas.Height = height;

                if (this.dict_total != null)
                {
                    this.DrawTCoreData(this.dict_total, false, clearData);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public void CalcGreeksData(string greeks_type)
        {
        }

        /// <summary>
        /// Fills dict_data with one greek value per underlying price. pre_type decides whether this
        /// call starts a new round, returns because its type is already done, or reuses values
        /// computed earlier in the round. Trace: after a reset, Delta sets its flag, finds exactly
        /// one flag and rebuilds all four shared dictionaries; Gamma then finds two flags and just
        /// takes Common.Gamma_dict_data. A greeks_type other than the four keys throws at the flag
        /// lookup and is logged.
        /// </summary>
        public void CalcTCoreGreeksData(string greeks_type)
        {
            try
            {
                // A flag of 1 means this type was already produced in the current round; the test
                // below lets it run again only when the order count changed or a delete or reload
                // flag is set.
                lock (OptionPLChart.locker)
                {
                    //20190705 修正 多組策略合併圖 跑100%
                    if (OptionPLChart.pre_type[greeks_type] != 0 || Common.IsDeteleOrder || Common.isreload)
                    {
                        // Starting a new round: every flag goes to 0, the order count is
                        // remembered and both flags are cleared. Otherwise the call returns and
                        // dict_data keeps its previous value.
                        if (Common.pre_plchart_ordercount != Common.orderDatas.Count() || Common.IsDeteleOrder || Common.isreload)
                        {
                            OptionPLChart.pre_type = new Dictionary<string, int>() { { "Delta", 0 }, { "Gamma", 0 }, { "Theta", 0 }, { "Vega", 0 } };
                            Common.pre_plchart_ordercount = Common.orderDatas.Count();
                            Common.IsDeteleOrder = false;
                            Common.isreload = false;
                        }
                        else
                        {
                            return;
                        }
                    }


                    // Marked before counting, so the first type of a round sees exactly one flag.
                    OptionPLChart.pre_type[greeks_type] = 1;
                    this.dict_data = new Dictionary<decimal, decimal>();

                    //20190705 修正 切換匯率 虛值 重複計算
                    if (OptionPLChart.pre_type.Where(x => x.Value == 1).ToList().Count == 1 && Common.orderDatas != null)//解決greeks疊加的問題
                    {
                        // Exactly one flag set means this is the first greek of the round, so the
                        // four shared dictionaries are rebuilt here once and later greek charts
                        // reuse them.
                        Common.Delta_dict_data = new Dictionary<decimal, decimal>();
                        Common.Gamma_dict_data = new Dictionary<decimal, decimal>();
                        Common.Theta_dict_data = new Dictionary<decimal, decimal>();
                        Common.Vega_dict_data = new Dictionary<decimal, decimal>();

                        try
                        {
                            // For price index x the container call receives 1001 + x*10, 1002 +
                            // x*10, 1004 + x*10 and 1003 + x*10; for x = 2 that is 1021, 1022,
                            // 1024 and 1023. The four returned values go to Delta, Gamma, Theta
                            // and Vega in that order.
                            for (int x = 0; x < Common.list_TCoreS.Count; x++) //繪圖時的代碼
                            {
                                List<decimal> list = PLChartContainer.CalcTCoreGreeksData(2, 1001 + x * 10, 1002 + x * 10, 1004 + x * 10, 1003 + x * 10, Common.list_TCoreS[x]);

                                Common.Delta_dict_data[Common.list_TCoreS[x]] = list[0];
                                Common.Gamma_dict_data[Common.list_TCoreS[x]] = list[1];
                                Common.Theta_dict_data[Common.list_TCoreS[x]] = list[2];
                                Common.Vega_dict_data[Common.list_TCoreS[x]] = list[3];
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception here leaves the dictionaries holding only the prices
                            // processed so far, and the switch below still uses them.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }

                    // dict_data becomes the shared Common instance itself, not a copy, so every
                    // chart showing the same greek holds one dictionary.
                    switch (greeks_type)
                    {
                        case "Delta": this.dict_data = Common.Delta_dict_data; break;
                        case "Gamma": this.dict_data = Common.Gamma_dict_data; break;
                        case "Theta": this.dict_data = Common.Theta_dict_data; break;
                        case "Vega": this.dict_data = Common.Vega_dict_data; break;
                    }

                    // Min and Max throw on an empty dictionary; the outer catch then logs it and
                    // dict_data is not appended to any container list.
                    PL_max = this.dict_data.Values.Min();
                    PL_min = this.dict_data.Values.Max();

                    // With no parent the dictionary goes to PLChartContainer.self.list_dict_data
                    // whatever chart_type is; with a parent, type 0 goes to list_dict_data, type 1
                    // to list_dict_data2, and other types nowhere.
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data.Add(this.dict_data); //供合併圖使用
                    }
                    else
                    {
                        if (this.chart_type == 0)
                        {
                            parent.list_dict_data.Add(this.dict_data); //供合併圖使用
                        }
                        else if (this.chart_type == 1)
                        {
                            parent.list_dict_data2.Add(this.dict_data); //供合併圖使用
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Builds this order's expiry P&amp;L at each price of Common.list_TCoreS through
        /// CalcTCorePL_Enddate and, for chart_type 0, appends it for the total chart. The
        /// horizontal bounds are reset from Common.min_TCore/max_TCore first, so later drawing maps
        /// prices against the range Common currently holds.
        /// </summary>
        public void CalcData()
        {
            try
            {
                if(this.orderData == null)
                {
                    return;
                }

                S_min = Common.min_TCore;
                S_max = Common.max_TCore;

                decimal PL; //盈虧

                this.dict_data = new Dictionary<decimal, decimal>();

                string THEORY_PL_PRICE_TYPE = "0";

                if (orderData.CallPut == "" && Common.list_TCoreS.Count == 0) //期貨
                {
                    foreach (decimal x in Common.list_TCoreS) //解決users模組刷新時，主圖卻又在計算新的colection UnhandledException issue
                    {
                        PL = CalcTCorePL_Enddate(x, this.orderData, THEORY_PL_PRICE_TYPE);

                        dict_data[x] = PL;
                    }
                }
                else
                {
                    // Each price becomes a key as the same decimal value, so CalcData(list) can
                    // line the per-order dictionaries up by exact key equality.
                    foreach (decimal x in Common.list_TCoreS)
                    {
                        //后面S=list_TCoreS
                        PL = CalcTCorePL_Enddate(x, this.orderData, THEORY_PL_PRICE_TYPE);

                        dict_data[x] = PL;
                    }
                }

                // Only a type 0 chart appends here; chart_type 1 dictionaries are appended by the
                // current-time methods instead.
                if (chart_type == 0)
                {
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data.Add(this.dict_data); //供合併圖使用
                    }
                    else
                    {
                        parent.list_dict_data.Add(this.dict_data); //供合併圖使用
                    }
                }

                //20191028 修正 當 targetPosition 改變 只有 totalchart refresh
                if (this.isTotalChart)
                {
                    // A total chart posts OptionTrader_ChangePLValue at ContextIdle priority, so
                    // the refresh waits until higher-priority dispatcher work has run.
                    Func.SendMessage(this, Define.MessageType.All, "", DispatcherPriority.ContextIdle, "OptionTrader_ChangePLValue");
                }
            }
            catch (Exception e)
            {
                // A failure after dict_data was replaced leaves it partly filled and possibly not
                // appended to the container list.
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 計算一個到期日的線
        /// </summary>
        public static decimal CalcPL(decimal S, decimal bid, decimal ask, decimal limit, OrderData od, bool usePointValue = true, string THEORY_PL_PRICE_TYPE = "0")
        {
            // Static expiry P&L of one order at price S, summing the pending order (PL, entered at
            // LimitPrice) and the held position (PL2, from PositionString and AvgPrice). Futures
            // are multiplied by Common.target_point_value, options by the instrument's PointValue.
            // Example: buying 2 calls with strike 100 at limit 5 and point value 50, at S = 112
            // the call is worth 12, so PL = (12 - 5) * 2 * 50 = 700.
            decimal PL = 0;
            decimal PL2 = 0;
            decimal strikePrice = 0;
            decimal call = 0, put = 0;
            decimal price = 0;

            // An empty or unparsable LimitPrice leaves price at 0, so the order part is valued as
            // if entered at zero.
            decimal.TryParse(od.LimitPrice, out price); //有下限價的情況

            try
            {
                decimal point_value = Common.point_value;
                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue, out point_value);

                // An empty CallPut marks a futures order; its P&L is linear in S.
                if (od.CallPut == "") //期貨
                {
                    if (od.Side == Define.SIDE.Buy)
                    {
                        PL = S - price;
                    }
                    else
                    {
                        PL = price - S;
                    }

                    // With usePointValue false the result stays in price points times quantity,
                    // with no contract multiplier.
                    if (usePointValue)
                    {
                        PL *= (od.Qty * Common.target_point_value);
                    }
                    else
                    {
                        PL *= od.Qty;
                    }
                }
                else //選擇權
                {
                    // Intrinsic values at expiry: strike 100 and S 95 give call 0 and put 5.
                    strikePrice = od.GetStrikePrice();
                    call = Math.Max(S - strikePrice, 0);
                    put = Math.Max(strikePrice - S, 0);
                        
                    if (od.Side == Define.SIDE.Buy)
                    {
                        if (od.CallPut.ToLower() == Define.CP_C_LOWER)
                        {
                            PL = call - price;
                        }
                        else
                        {
                            PL = put - price;
                        }
                    }
                    else
                    {
                        // A sold option keeps the premium and pays the intrinsic value: selling a
                        // put at 3 with strike 100 and S 95 gives -5 + 3 = -2 per unit.
                        if (od.CallPut.ToLower() == Define.CP_C_LOWER)
                        {
                            PL = -call + price;
                        }
                        else
                        {
                            PL = -put + price;
                        }
                    }

                    if (usePointValue)
                    {
                        PL = PL * od.Qty * point_value;
                    }
                    else
                    {
                        PL *= od.Qty;
                    }
                }

                // PositionString is read as a signed quantity, positive for long and negative for
                // short. If it does not parse, PL2 stays 0 and only the order part is returned.
                int cost = 0;
                if (int.TryParse(od.PositionString, out cost))
                {
                    // Futures position: cost <= 0 takes the short formula, but a cost of 0 then
                    // multiplies PL2 by zero. od.Position must also be non-zero for any value to
                    // be set.
                    if (od.CallPut == "")
                    {
                        if (cost > 0)
                        {
                            if (od.Position != 0)
                            {
                                decimal avgPrice = 0;

                                if (decimal.TryParse(od.AvgPrice, out avgPrice))
                                {
                                    PL2 = S - avgPrice;
                                }
                            }
                        }
                        else
                        {
                            if (od.Position != 0)
                            {
                                decimal avgPrice = 0;

                                if (decimal.TryParse(od.AvgPrice, out avgPrice))
                                {
                                    PL2 = avgPrice - S;
                                }
                            }
                        }

                        if (usePointValue)
                        {
                            PL2 = PL2 * Math.Abs(cost) * Common.target_point_value;
                        }
                        else
                        {
                            PL2 *= Math.Abs(cost);
                        }
                    }
                    else
                    {
                        //20190108 修正 option order 改完value後 重刷 遂為0的bug
                        if (cost > 0)
                        {
                            // Long option position (cost > 0): intrinsic value minus AvgPrice per
                            // unit, e.g. a call worth 12 held at 7 gives 5.
                            if (od.CallPut.ToLower() == Define.CP_C_LOWER)
                            {
                                if (od.Position != 0)
                                {
                                    decimal avgPrice = 0;

                                    if (decimal.TryParse(od.AvgPrice, out avgPrice))
                                    {
                                        PL2 = call - avgPrice;
                                    }
                                }
                            }
                            else
                            {
                                if (od.Position != 0)
                                {
                                    decimal avgPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out avgPrice))
                                    {
                                        PL2 = put - avgPrice;
                                    }
                                }
                            }
                        }
                        else if (cost < 0)
                        {
                            if (od.CallPut.ToLower() == Define.CP_C_LOWER)
                            {
                                if (od.Position != 0)
                                {
                                    decimal avgPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out avgPrice))
                                    {
                                        PL2 = -call + avgPrice;
                                    }
                                }
                            }
                            else
                            {
                                if (od.Position != 0)
                                {
                                    decimal avgPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out avgPrice))
                                    {
                                        PL2 = -put + avgPrice;
                                    }
                                }
                            }
                        }

                        // Short option positions use AvgPrice minus intrinsic value, and a cost of
                        // 0 leaves PL2 at 0. The magnitude comes from Math.Abs(cost) since the
                        // sign is already in the formula: short 3 puts at 4 with the put worth 1
                        // gives (4 - 1) * 3 * point_value.
                        if (usePointValue)
                        {
                            PL2 = PL2 * Math.Abs(cost) * point_value;
                        }
                        else
                        {
                            PL2 *= Math.Abs(cost);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The log entry has no sender since the method is static; whatever PL and PL2 held
                // at the failure is still summed and returned.
                Func.SystemLogger(Define.LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            PL += PL2;

            return PL;
        }

        /// <summary>
        /// 到期時間的計算
        /// </summary>
        public decimal CalcTCorePL_Enddate(decimal S, OrderData od, string THEORY_PL_PRICE_TYPE)
        {
            // Expiry-line P&L for one order at price S. Futures use S directly; options read a
            // precomputed value for S from od.GreeksList and use it as the option's price. Both
            // the held position (Position, AvgPrice) and the pending order (Side, Qty, LimitPrice)
            // are summed.
            decimal price = 0;
            decimal.TryParse(od.LimitPrice, out price);

            if (od.CallPut == "") //期貨
            {
                decimal PL2 = 0;
                decimal PL3 = 0;

                decimal AvgPrice = 0;
                decimal.TryParse(od.AvgPrice, out AvgPrice);

                // Held futures position: long gains S - AvgPrice, short gains AvgPrice - S, both
                // times |Position| and Common.target_point_value. Example: Position -2, AvgPrice
                // 100 and S 90 give (100 - 90) * 2 * target_point_value.
                if (od.Position > 0)
                {
                    PL3 = (S - AvgPrice) * (Math.Abs(od.Position)) * Common.target_point_value;
                }
                else if (od.Position < 0)
                {
                    PL3 = (AvgPrice - S) * (Math.Abs(od.Position)) * Common.target_point_value;
                }

                // Any side other than Buy is valued as a sell here, whereas the option branch adds
                // nothing for a side that is neither Buy nor Sell.
                if (od.Side == Define.SIDE.Buy)
                {
                    PL2 = (S - price) * (od.Qty) * Common.target_point_value;
                }
                else
                {
                    PL2 = (price - S) * (od.Qty) * Common.target_point_value;
                }

                return PL3 + PL2;
            }
            else //選擇權
            {
                decimal point_value = Common.point_value;
                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue, out point_value);

                //heartbeat沒回來 但此時greeks能讀
                if (!od.IsAnalysis)
                {
                    // An order not flagged IsAnalysis contributes 0 at this price.
                    return 0;
                }
                       
                // When the order has no GreeksList, StrategyOrder.dict_greeksList is searched by
                // GreeksType and a hit is stored on the order, so later calls skip the lookup.
                if(od.GreeksList == null && StrategyOrder.dict_greeksList.TryGetValue(od.GreeksType, out List<decimal> greekslist))
                {
                    //保護機制 通常止在reload 或是本機報價初始化tuoi
                    od.GreeksList = greekslist;
                    Logger.Debug(this, "GreeksList is null 2 --> get GreeksList GreeksType=" + od.GreeksType);
                }

                // Still no list: log and contribute 0 rather than index into null.
                if (od.GreeksList == null)
                {
                    Logger.Debug(this, "GreeksList is null 2 GreeksType=" + od.GreeksType);
                    return 0;
                }
                         
                decimal THEORY_PL = 0;
                // S is expected to be an element of Common.list_TCoreS; its position selects entry
                // 1009 + index * 10, e.g. the fourth price (index 3) reads entry 1039.
                int index = Common.list_TCoreS.IndexOf(S);
                THEORY_PL = od.GreeksList[1009 + index * 10];

                decimal PL2 = 0;
                decimal PL1 = 0;

                // Position part: a long gains the looked-up value minus AvgPrice, a short the
                // reverse, each times |Position| and the instrument point value.
                if (od.Position != 0)
                {
                    decimal avgPrice = 0;
                    decimal.TryParse(od.AvgPrice, out avgPrice);

                    if (od.Position > 0)
                    {
                        PL1 = (THEORY_PL - avgPrice) * (Math.Abs(od.Position)) * point_value;
                    }
                    else if (od.Position < 0)
                    {
                        PL1 = (avgPrice - THEORY_PL) * (Math.Abs(od.Position)) * point_value;
                    }
                }

                // Order part: Buy gains the value minus LimitPrice, Sell the reverse; other sides
                // add nothing.
                if (od.Side == Define.SIDE.Buy)
                {
                    PL2 = (THEORY_PL - price) * (od.Qty) * point_value;
                }
                else if (od.Side == Define.SIDE.Sell)
                {
                    PL2 = (price - THEORY_PL) * (od.Qty) * point_value;
                }

                return PL1 + PL2;
            }
        }

        /// <summary>
        /// Current-time curve for chart_type 1. index picks the block of GreeksList entries to
        /// read, with base 1006, 1506 or 2006 (any other index keeps 1006), and price i reads base
        /// + i * 10, e.g. index 1 and i = 2 read entry 1526. Futures are valued linearly as in
        /// CalcTCorePL_Enddate.
        /// </summary>
        public void CalcTCorePL_Current(int index) //當前時間的計算 由後台各圖線會到這裡繪圖
        {
            // Replaced before any check, so an early return below leaves an empty dictionary that
            // is not appended to list_dict_data2.
            this.dict_data = new Dictionary<decimal, decimal>();

            int CURRENT_THEO_PRICE = 1006;

            if (index == 0)
            {
                CURRENT_THEO_PRICE = 1006;
            }
            else if (index == 1)
            {
                CURRENT_THEO_PRICE = 1506;
            }
            else if (index == 2)
            {
                CURRENT_THEO_PRICE = 2006;
            }

            for (int i = 0; i < Common.list_TCoreS.Count; i++) //這邊也都會每個L_Date都算一次 只存距離到期日久的線
            {
                decimal PL;
                decimal PL2;
                decimal S = Common.list_TCoreS[i];

                decimal price = 0;
                decimal.TryParse(orderData.LimitPrice, out price); //有下限價的情況

                //heartbeat沒回來 但此時greeks能讀
                if (!orderData.IsAnalysis)
                {
                    // The IsAnalysis test sits inside the loop, so a non-analysis order returns on
                    // the first price with dict_data empty.
                    return;
                }

                // Futures: same position and order formulas as CalcTCorePL_Enddate, but a side
                // that is neither Buy nor Sell adds nothing.
                if (orderData.CallPut == "")
                {
                    PL = 0;
                    PL2 = 0;

                    if (orderData.Position != 0)
                    {
                        decimal avgPrice = 0;
                        decimal.TryParse(orderData.AvgPrice, out avgPrice);

                        if (orderData.Position > 0)
                        {
                            PL = (S - avgPrice) * (Math.Abs(orderData.Position)) * Common.target_point_value;
                        }
                        else if (orderData.Position < 0)
                        {
                            PL = (avgPrice - S) * (Math.Abs(orderData.Position)) * Common.target_point_value;
                        }
                    }

                    if (orderData.Side == Define.SIDE.Buy)
                    {
                        PL2 = (S - price) * (orderData.Qty) * Common.target_point_value;
                    }
                    else if (orderData.Side == Define.SIDE.Sell)
                    {
                        PL2 = (price - S) * (orderData.Qty) * Common.target_point_value;
                    }

                    dict_data[S] = PL + PL2;
                }
                else
                {
                    // Same lazy fill from StrategyOrder.dict_greeksList as in CalcTCorePL_Enddate;
                    // if the list is still missing, the method returns with no curve.
                    if(orderData.GreeksList == null && StrategyOrder.dict_greeksList.TryGetValue(orderData.GreeksType, out List<decimal> greekslist))
                    {
                        orderData.GreeksList = greekslist;
                        Logger.Debug(this, "GreeksList is null 1 --> get GreeksList GreeksType=" + orderData.GreeksType);
                    }

                    if (orderData.GreeksList == null)
                    {
                        Logger.Debug(this, "GreeksList is null 1 GreeksType=" + orderData.GreeksType);
                        return;
                    }
                   
                    decimal point_value = Common.point_value;
                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(orderData.Symbol).PointValue, out point_value);

                    decimal THEORY_PL = 0;

                    // Entry for price i in the block chosen by index; it is used as the option's
                    // value at S in both parts below.
                    THEORY_PL = orderData.GreeksList[CURRENT_THEO_PRICE + i * 10];

                    decimal PL1 = 0;
                    PL2 = 0;

                    if (orderData.Position != 0)
                    {
                        decimal avgPrice = 0;
                        decimal.TryParse(orderData.AvgPrice, out avgPrice);

                        if (orderData.Position > 0)
                        {
                            PL1 = (THEORY_PL - avgPrice) * (Math.Abs(orderData.Position)) * point_value;
                        }
                        else if (orderData.Position < 0)
                        {
                            PL1 = (avgPrice - THEORY_PL) * (Math.Abs(orderData.Position)) * point_value;
                        }
                    }

                    if (orderData.Side == Define.SIDE.Buy)
                    {
                        PL2 = (THEORY_PL - price) * (orderData.Qty) * point_value;
                    }
                    else if (orderData.Side == Define.SIDE.Sell)
                    {
                        PL2 = (price - THEORY_PL) * (orderData.Qty) * point_value;
                    }

                    dict_data[S] = PL1 + PL2;
                }
            }

            // Only type 1 charts append the current-time curve; type 0 charts keep it in dict_data
            // only.
            if (chart_type == 1)
            {
                if (parent == null)
                {
                    PLChartContainer.self.list_dict_data2.Add(this.dict_data); //合併圖使用
                }
                else
                {
                    parent.list_dict_data2.Add(this.dict_data); //合併圖使用
                }
            }
        }

        /// <summary>
        /// Builds the total curve for a total chart from the per-order dictionaries, then sets this
        /// chart's extremes, pads them by 20% into the container range and notifies listeners.
        /// </summary>
        public void CalcData(List<Dictionary<decimal, decimal>> list_dict)
        {
            try
            {
                decimal PL; //盈虧PL

                // dict_total is never cleared here, so repeated calls keep adding onto earlier
                // totals. The first dictionary seeds the keys, and later ones add into those same
                // keys. A key missing from a later dictionary is logged as a warning and skipped.
                foreach (Dictionary<decimal, decimal> dict in list_dict)
                {
                    if (this.dict_total.Count == 0)
                    {
                        foreach (decimal key in dict.Keys)
                        {
                            this.dict_total[key] = dict[key];
                        }
                    }
                    else
                    {
                        // Keys are copied to a list first, so the value updates below do not alter
                        // the dictionary being enumerated.
                        foreach (decimal key in this.dict_total.Keys.Cast<decimal>().ToList())
                        {
                            if (!dict.ContainsKey(key))
                            {
                                Func.SystemLogger(Define.LogStatus.WARN, this, key.ToString());
                                continue;
                            }

                            PL = dict_total[key] + dict[key];
                            dict_total[key] = PL;
                        }
                    }
                }

                // Equal extremes would give a zero range, so they are mirrored around zero: every
                // value 500 gives PL_max 500 and PL_min -500; every value -300 gives 300 and -300.
                // All zeros stay at 0 and 0, and an empty total also sets both to 0.
                if (dict_total.Values.Count > 0)
                {
                    PL_max = this.dict_total.Values.Max();
                    PL_min = this.dict_total.Values.Min();

                    if (PL_max == PL_min)
                    {
                        if (PL_max > 0)
                        {
                            PL_min = -PL_min;
                        }
                        else if (PL_max < 0)
                        {
                            PL_max = Math.Abs(PL_max);
                        }
                    }
                }
                else
                {
                    PL_max = 0;
                    PL_min = 0;
                }

                // Pads by 20% of the range and widens the container's shared range; see
                // ChangePLMaxAndMinRang.
                this.ChangePLMaxAndMinRang(false, 0.2);

                //20191028 注 通知讓CalcData()的方法加速
                Func.SendMessage(this, Define.MessageType.All, "", DispatcherPriority.Background, "OptionTrader_ChangePLValue");
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Current-time P&amp;L for chart_type 1 priced with PLCommon.GBSOption. t arrives as a day
        /// count converted by Common.CalcTime after truncation to int, and sigma is a volatility
        /// shift in percent added to each implied volatility: sigma 5 with IV 20% gives TIOV = 0.05
        /// + 0.20 = 0.25. Futures stay linear in S.
        /// </summary>
        public void CalcData2_1(double t, double sigma)
        {
            try
            {
                string callPut = orderData.CallPut.ToLower();

                double market = Common.market_rate; //合约天数和市场利率
                sigma = sigma / 100;
                t = Common.CalcTime((int)t);

                this.dict_data = new Dictionary<decimal, decimal>();

                decimal PL;

                decimal PL2;

                decimal bid = 0;
                decimal ask = 0;
                decimal limit = 0; //有下限價的情況
                decimal avgPrice = 0;

                // Unparsable strings leave 0; a bid or ask of 0 or less is then replaced by
                // ReferencePrice, which market orders use as their entry price.
                decimal.TryParse(orderData.Bid, out bid);
                decimal.TryParse(orderData.Ask, out ask);
                decimal.TryParse(orderData.LimitPrice, out limit); //有下限價的情況
                decimal.TryParse(orderData.AvgPrice, out avgPrice);

                if (bid <= 0)
                {
                    decimal.TryParse(orderData.ReferencePrice, out bid);
                }

                if (ask <= 0)
                {
                    decimal.TryParse(orderData.ReferencePrice, out ask);
                }

                for (int i = 0; i < Common.list_TCoreS.Count; i++)
                {
                    PL = 0;
                    PL2 = 0;

                    decimal S = Common.list_TCoreS[i];
                    decimal setStrikePrice = orderData.GetStrikePrice();

                    if (callPut == "")
                    {
                        // Futures position: long earns S - AvgPrice, short the reverse, times
                        // |Position| and Common.target_point_value.
                        if (orderData.Position != 0)
                        {
                            if (orderData.Position > 0)
                            {
                                PL = S - avgPrice;
                            }
                            else
                            {
                                PL = -S + avgPrice;
                            }

                            PL *= (Math.Abs(orderData.Position) * Common.target_point_value);
                        }

                        // Pending futures order: a market order enters at ask when buying and at
                        // bid when selling; any other order type enters at LimitPrice.
                        if (orderData.Qty != 0)
                        {
                            if (orderData.OrderType == (int)Define.ORDER_TYPE.Market)
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = S - ask;
                                }
                                else
                                {
                                    PL2 = -S + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = S - limit;
                                }
                                else
                                {
                                    PL2 = -S + limit;
                                }
                            }
                            PL2 *= orderData.Qty * Common.target_point_value;
                        }
                    }
                    else
                    {
                        // Option position: revalued with the order's IV plus the shift and
                        // compared with AvgPrice; the multiplier is Common.point_value, not the
                        // instrument lookup used by CalcPL.
                        if (orderData.Position != 0)
                        {
                            double IV = 0;
                            if (orderData.IV != null)
                            {
                                double.TryParse(orderData.IV.Replace("%", ""), out IV);
                            }
                            double TIOV = sigma + IV / 100;

                            decimal price;

                            // d1 is computed separately and handed to GBSOption along with the
                            // same inputs.
                            double d1 = PLCommon.D1((double)S, (double)setStrikePrice, t, market, PLCommon.b, TIOV);

                            price = (decimal)PLCommon.GBSOption(callPut, (double)S, (double)setStrikePrice, t, market, PLCommon.b, TIOV, d1);

                            if (orderData.Position > 0)
                            {
                                PL = price - avgPrice;
                            }
                            else
                            {
                                PL = -price + avgPrice;
                            }

                            PL *= (Math.Abs(orderData.Position) * Common.point_value);
                        }

                        // Pending option order: a buy reads SIV, a sell BIV; if that gives 0 the
                        // order's PIV is tried, then Common.target.PIV_Underlying. A parse failure
                        // also yields 0 and moves on to the next source.
                        if (orderData.Qty != 0)
                        {
                            double IV = 0;
                            if (orderData.Side == Define.SIDE.Buy)
                            {
                                if (null != orderData.SIV)
                                {
                                    double.TryParse(orderData.SIV.Replace("%", ""), out IV);
                                }
                            }
                            else
                            {
                                if (null != orderData.BIV)
                                {
                                    double.TryParse(orderData.BIV.Replace("%", ""), out IV);
                                }
                            }

                            if(IV == 0) //20200305 代數掃描 ---> 當 My有限價且為虛值，My掛的方向Bid1或Ask1且吃不到，曲線可能就會更動到My部位，但算出來的理論價結果卻是0
                            {
                                if (null != orderData.PIV)
                                {
                                    double.TryParse(orderData.PIV.Replace("%", ""), out IV);
                                }

                                if (IV == 0)
                                {
                                    double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out IV);
                                }
                            }

                            double TIOV = sigma + IV / 100;

                            double d1 = PLCommon.D1((double)S, (double)setStrikePrice, t, market, PLCommon.b, TIOV);

                            // THEO, the model price at S, is compared with ask (buy) or bid (sell)
                            // for market orders and with LimitPrice otherwise. Example: buying at
                            // limit 4 with THEO 6.5 and Qty 2 gives (6.5 - 4) * 2 *
                            // Common.point_value.
                            double THEO = PLCommon.GBSOption(callPut, (double)S, (double)setStrikePrice, t, market, PLCommon.b, TIOV, d1);

                            //20190830 修正理論價推算
                            if (orderData.OrderType == (int)Define.ORDER_TYPE.Market) //解決用市價掛單時，理論價尤法改變的問題
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = (decimal)THEO - ask;
                                }
                                else
                                {
                                    PL2 = -(decimal)THEO + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = (decimal)THEO - limit;
                                }
                                else
                                {
                                    PL2 = -(decimal)THEO + limit;
                                }
                            }

                            PL2 *= (orderData.Qty * Common.point_value);
                        }
                    }

                    // Each price gets position part plus order part; either is 0 when Position or
                    // Qty is 0.
                    dict_data[S] = PL + PL2;
                }

                // As in CalcTCorePL_Current, only type 1 charts append to list_dict_data2.
                if (chart_type == 1)
                {
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data2.Add(this.dict_data); //合併圖使用
                    }
                    else
                    {
                        parent.list_dict_data2.Add(this.dict_data); //合併圖使用
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Same structure and inputs as CalcData2_1, but options are priced with
        /// PLCommon.BSAmericanCallApprox2002 and a NaN price is treated as 0.
        /// </summary>
        public void CalcData2_2(double Time, double sigma)
        {
            try
            {
                string callPut = orderData.CallPut.ToLower();

                double market = Common.market_rate; //合约天数和市场利率
                sigma = sigma / 100;
                Time = Common.CalcTime((int)Time);

                this.dict_data = new Dictionary<decimal, decimal>();

                // The strike is read once, before the loop, since it does not depend on S.
                decimal setStrikePrice = orderData.GetStrikePrice();

                decimal PL;
                decimal PL2;
                decimal bid = 0;
                decimal ask = 0;
                decimal limit = 0; //有下限價的情況
                decimal avgPrice = 0;

                decimal.TryParse(orderData.Bid, out bid);
                decimal.TryParse(orderData.Ask, out ask);
                decimal.TryParse(orderData.LimitPrice, out limit); //有下限價的情況
                decimal.TryParse(orderData.AvgPrice, out avgPrice);

                if (bid <= 0)
                {
                    decimal.TryParse(orderData.ReferencePrice, out bid);
                }

                if (ask <= 0)
                {
                    decimal.TryParse(orderData.ReferencePrice, out ask);
                }

                for (int i = 0; i < Common.list_TCoreS.Count; i++)
                {
                    PL = 0;
                    PL2 = 0;

                    decimal S = Common.list_TCoreS[i];

                    if (callPut == "")
                    {
                        if (orderData.Position != 0)
                        {
                            if (orderData.Position > 0)
                            {
                                PL = S - avgPrice;
                            }
                            else
                            {
                                PL = -S + avgPrice;
                            }

                            PL *= (Math.Abs(orderData.Position) * Common.target_point_value);
                        }

                        if (orderData.Qty != 0)
                        {
                            if (orderData.OrderType == (int)Define.ORDER_TYPE.Market)
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = S - ask;
                                }
                                else
                                {
                                    PL2 = -S + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = S - limit;
                                }
                                else
                                {
                                    PL2 = -S + limit;
                                }
                            }

                            PL2 *= orderData.Qty * Common.target_point_value;
                        }
                    }
                    else
                    {
                        if (orderData.Position != 0)
                        {
                            double IV = 0;
                            if (orderData.IV != null)
                            {
                                double.TryParse(orderData.IV.Replace("%", ""), out IV);
                            }
                            double TIOV = sigma + IV / 100;

                            double price = 0;

                            // A call is priced directly. A put reuses the call function through
                            // the put-call transformation: underlying and strike swap, the rate
                            // becomes market - b and the carry becomes -b.
                            if (callPut == "c")
                            {
                                price = PLCommon.BSAmericanCallApprox2002((double)S, (double)setStrikePrice, Time, market, PLCommon.b, TIOV);
                            }
                            else
                            {
                                price = PLCommon.BSAmericanCallApprox2002((double)setStrikePrice, (double)S, Time, market - PLCommon.b, -PLCommon.b, TIOV);

                            }

                            // Converting NaN to decimal would throw, so a NaN price is set to 0
                            // before the casts below.
                            if (double.IsNaN(price))
                            {
                                price = 0;
                            }

                            if (orderData.Position > 0)
                            {
                                PL = (decimal)price - avgPrice;
                            }
                            else
                            {
                                PL = -(decimal)price + avgPrice;
                            }

                            PL *= (Math.Abs(orderData.Position) * Common.point_value);
                        }

                        // Same volatility fallback chain as CalcData2_1: SIV or BIV by side, then
                        // PIV, then Common.target.PIV_Underlying.
                        if (orderData.Qty != 0)
                        {
                            double IV = 0;
                            if (orderData.Side == Define.SIDE.Buy)
                            {
                                if (null != orderData.SIV)
                                {
                                    double.TryParse(orderData.SIV.Replace("%", ""), out IV);
                                }
                            }
                            else
                            {
                                if (null != orderData.BIV)
                                {
                                    double.TryParse(orderData.BIV.Replace("%", ""), out IV);
                                }
                            }

                            if (IV == 0) //20200305 代數掃描 ---> 當 My有限價且為虛值，My掛的方向Bid1或Ask1且吃不到，曲線可能就會更動到My部位，但算出來的理論價結果卻是0
                            {
                                if (null != orderData.PIV)
                                {
                                    double.TryParse(orderData.PIV.Replace("%", ""), out IV);
                                }

                                if (IV == 0)
                                {
                                    double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out IV);
                                }
                            }

                            double TIOV = sigma + IV / 100;

                            double price = 0;

                            if (callPut == "c")
                            {
                                price = PLCommon.BSAmericanCallApprox2002((double)S, (double)setStrikePrice, Time, market, PLCommon.b, TIOV);
                            }
                            else
                            {
                                price = PLCommon.BSAmericanCallApprox2002((double)setStrikePrice, (double)S, Time, market - PLCommon.b, -PLCommon.b, TIOV);

                            }

                            if (double.IsNaN(price))
                            {
                                price = 0;
                            }

                            //20190830 修正理論價推算
                            if (orderData.OrderType == (int)Define.ORDER_TYPE.Market) //解決用市價掛單時，理論價尤法改變的問題
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = (decimal)price - ask;
                                }
                                else
                                {
                                    PL2 = -(decimal)price + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == Define.SIDE.Buy)
                                {
                                    PL2 = (decimal)price - limit;
                                }
                                else
                                {
                                    PL2 = -(decimal)price + limit;
                                }
                            }

                            PL2 *= (orderData.Qty * Common.point_value);
                        }
                    }
                    dict_data[S] = PL + PL2;
                }

                if (chart_type == 1)
                {
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data2.Add(this.dict_data); //合併圖使用
                    }
                    else
                    {
                        parent.list_dict_data2.Add(this.dict_data); //合併圖使用
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sums dictionaries into dict_total for the chart_type 1 total. Keys of later dictionaries
        /// are looked up directly, so one that dict_total lacks throws KeyNotFoundException; the
        /// catch logs it and the merge stops there.
        /// </summary>
        public void CalcData2(List<Dictionary<decimal, decimal>> list_dict)
        {
            try
            {
                foreach (Dictionary<decimal, decimal> dict in list_dict)
                {
                    if (this.dict_total.Count == 0)
                    {
                        foreach (decimal key in dict.Keys)
                        {
                            this.dict_total[key] = dict[key];
                        }
                    }
                    else
                    {
                        foreach (decimal key in dict.Keys)
                        {
                            decimal PL = dict_total[key] + dict[key];
                            dict_total[key] = PL;
                        }
                    }
                }

                // The range is computed, mirrored when both extremes are equal, and folded into
                // the container only when there is a parent and a non-empty total; with no parent,
                // PLChartContainer.self's range is left alone here.
                if (parent != null && this.dict_total.Count > 0)
                {
                    PL_max = this.dict_total.Values.Max();
                    PL_min = this.dict_total.Values.Min();

                    if (PL_max == PL_min)
                    {
                        if (PL_max > 0)
                        {
                            PL_min = -PL_min;
                        }
                        else if (PL_max < 0)
                        {
                            PL_max = Math.Abs(PL_max);
                        }
                    }

                    this.ChangePLMaxAndMinRang(false, 0.2);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Black-Scholes d1 = (ln(S/K) + (r + sigma^2/2) t) / (sigma sqrt t). Example: S = K, r =
        /// 0.02, sigma = 0.2 and t = 1 give (0 + 0.04) / 0.2 = 0.2. With t or sigma 0 the division
        /// gives an infinity or NaN, since double arithmetic does not throw.
        /// </summary>
        private double D1(double S, double t, double r, double sigma, double K)
        {
            double d1 = 0;

            try
            {
                d1 = (Math.Log(S / K, Math.E) + (r + 0.5 * Math.Pow(sigma, 2)) * t) / (sigma * Math.Sqrt(t));

            }
            catch (Exception)
            {
                d1 = 0;
            }

            return d1;
        }

        /// <summary>
        /// d2 = d1 - sigma sqrt t; with the values above, 0.2 - 0.2 = 0.
        /// </summary>
        private double D2(double d1, double t, double sigma)
        {
            double d2 = 0;

            try
            {
                d2 = d1 - sigma * Math.Sqrt(t);
            }
            catch (Exception)
            {
                d2 = 0;
            }

            return d2;
        }

        /// <summary>
        /// Keeps the unpadded extremes in PLChartContainer.pl_max_ori/pl_min_ori, pads PL_max and
        /// PL_min by percent of their range, clamps so zero stays inside, then widens the
        /// container's range. Example: 1000 and -200 give range 1200 and pad 240, so 1240 and -440.
        /// Example: 500 and 100 give range 400, so 580 and 20, and 20 is clamped to 0.
        /// </summary>
        private void ChangePLMaxAndMinRang(bool forceToChange = false, double percent = 0.2)
        {
            try
            {
                PLChartContainer.pl_max_ori = PL_max;
                PLChartContainer.pl_min_ori = PL_min;

                decimal range = PL_max - PL_min;

                PL_max += range * (decimal)percent;
                PL_min -= range * (decimal)percent;

                // The clamps keep zero between the extremes, so the _0y computed in DrawData falls
                // within 0..height.
                if (PL_max < 0)
                {
                    PL_max = 0;
                }

                if (PL_min > 0)
                {
                    PL_min = 0;
                }

                // The container's pl_max is only raised and pl_min only lowered here, so the
                // shared range grows across every chart that calls this.
                if (parent == null)
                {
                    if (PLChartContainer.self.pl_max < PL_max)
                    {
                        PLChartContainer.self.pl_max = PL_max;
                    }

                    if (PLChartContainer.self.pl_min > PL_min)
                    {
                        PLChartContainer.self.pl_min = PL_min;
                    }
                }
                else
                {
                    if (parent.pl_max < PL_max)
                    {
                        parent.pl_max = PL_max;
                    }

                    if (parent.pl_min > PL_min)
                    {
                        parent.pl_min = PL_min;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Makes the range symmetric when it straddles zero, e.g. 800 and -300 become 800 and -800,
        /// then adopts it into a container whose range is still 0 and 0, or otherwise only widens
        /// the container's range.
        /// </summary>
        private void ChangePLMaxAndMinWithSameRange()
        {
            try
            {
                if (PL_max > 0 && PL_min < 0)
                {
                    if (Math.Abs(PL_max) > Math.Abs(PL_min))
                    {
                        PL_min = -PL_max;
                    }
                    else
                    {
                        PL_max = -PL_min;
                    }
                }

                if (parent == null)
                {
                    if (PLChartContainer.self.pl_max == 0 && PLChartContainer.self.pl_min == 0)
                    {
                        PLChartContainer.self.pl_max = PL_max;
                        PLChartContainer.self.pl_min = PL_min;
                    }
                    else
                    {
                        if (PLChartContainer.self.pl_max < PL_max)
                        {
                            PLChartContainer.self.pl_max = PL_max;
                        }

                        if (PLChartContainer.self.pl_min > PL_min)
                        {
                            PLChartContainer.self.pl_min = PL_min;
                        }
                    }
                }
                else
                {
                    if (parent.pl_max == 0 && parent.pl_min == 0)
                    {
                        parent.pl_max = PL_max;
                        parent.pl_min = PL_min;
                    }
                    else
                    {
                        if (parent.pl_max < PL_max)
                        {
                            parent.pl_max = PL_max;
                        }

                        if (parent.pl_min > PL_min)
                        {
                            parent.pl_min = PL_min;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Draws dict into pathFig0 as the curve and, for a total chart of type 0, fills the areas
        /// between curve and zero line, split at each price in Common.list_bep_price and colored
        /// red where P&amp;L is positive, green where negative and gray at zero. Break-even prices
        /// get a dot and a label, total charts set the zero line, and a type 0 chart broadcasts
        /// list_color. Coordinates use S_min/S_max and the container's pl_max/pl_min.
        /// </summary>
        private void DrawData(Dictionary<decimal, decimal> dict, bool isTotal = false, bool clearData = true)
        {
            if (chart_type == 0)
            {
                // Cleared before the height check, so a type 0 chart resets the shared colors even
                // when it then returns without drawing.
                list_color.Clear();
            }

            if (height == 0.0) //初始化的話回傳
            {
                return;
            }

            try
            {
                pathFig0.Segments.Clear();

                // n break-even prices split the price axis into n + 1 regions, e.g. 2 prices give
                // 3, so one Path per region is ensured. New paths bind Fill to Color1 or Color2
                // alternately: i = 1 gives (2 % 2) + 1 = 1, i = 2 gives 2.
                for (int i = 1; i <= Common.list_bep_price.Count + 1; i++)
                {
                    if (list_path.Count < i)
                    {
                        Path path = new Path();
                        path.IsHitTestVisible = false;
                        path.StrokeThickness = 0;
                        path.Opacity = 0.3;

                        Binding b = new Binding("Color" + ((i + 1) % 2 + 1).ToString());
                        path.SetBinding(Path.FillProperty, b);

                        Brush brush = Brushes.Transparent;
                        list_color.Add(brush);

                        path.Fill = list_color[i - 1];

                        path.Opacity = 0.2;

                        myCanvas.Children.Add(path);

                        PathFigure pathFig = new PathFigure();
                        PathGeometry pathGeo = new PathGeometry();
                        path.Data = pathGeo;
                        pathFig.IsClosed = true;
                        pathGeo.Figures.Add(pathFig);

                        list_path.Add(path);
                        list_pathFig.Add(pathFig);
                        list_pathGeo.Add(pathGeo);
                    }

                    // Type 0 charts reset each region's fill to transparent; the break-even walk
                    // below recolors them.
                    if (chart_type == 0)
                    {
                        Brush brush = Brushes.Transparent;

                        list_color.Add(brush);
                        list_path[i - 1].Fill = list_color[i - 1];
                    }
                }

                // Region outlines are emptied only when clearData is set and Common.analysis_type
                // is 0; otherwise new segments are appended to the previous ones.
                if (clearData && Common.analysis_type == 0)
                {
                    foreach (PathFigure pathFigs in list_pathFig)
                    {
                        pathFigs.Segments.Clear();
                    }
                }

                // Baseline y per region, used to close each filled area; all start at 0.
                List<double> list_start_height = new List<double>();

                for (int i = 1; i <= Common.list_bep_price.Count + 1; i++)
                {
                    list_start_height.Add(0);
                }

                // These locals shadow the fields: drawing uses the container's padded range, so
                // every chart in that container shares one vertical scale.
                decimal PL_max;
                decimal PL_min;

                //注意this和parent
                if (parent == null)
                {
                    PL_max = PLChartContainer.self.pl_max;
                    PL_min = PLChartContainer.self.pl_min;
                }
                else
                {
                    PL_max = parent.pl_max;
                    PL_min = parent.pl_min;
                }

                //找到座標零點

                foreach (object o in myCanvas.Children.Cast<object>().ToList())
                {
                    // Every TextBlock and Border child is removed, not just break-even markers;
                    // the loop runs over a copy of Children, so removing here does not disturb the
                    // enumeration.
                    TextBlock textBlock = o as TextBlock;

                    if (textBlock != null)
                    {
                        myCanvas.Children.Remove(textBlock);
                    }
                    else
                    {
                        Border ellipse = o as Border;

                        if(ellipse != null)
                        {
                            myCanvas.Children.Remove(ellipse);
                        }
                    }
                }

                list_text_bep.Clear();
                list_bep_point.Clear();

                for (int i = 1; i <= Common.list_bep_price.Count; i++)
                {
                    TextBlock textBlock = new TextBlock();
                    // Starts off-canvas at left -100 with no text; it is positioned once its
                    // break-even is reached.
                    Canvas.SetBottom(textBlock, 1);
                    Canvas.SetLeft(textBlock, -100);
                    textBlock.FontSize = 12;
                    textBlock.Foreground = new BrushConverter().ConvertFromString("#FF4E00") as SolidColorBrush;
                    textBlock.Width = 50;
                    myCanvas.Children.Add(textBlock);

                    Panel.SetZIndex(textBlock, 999);

                    this.list_text_bep.Add(textBlock);

                    Border ellipse = new Border();
                    Canvas.SetTop(ellipse, 0);
                    Canvas.SetLeft(ellipse, 0);
                    ellipse.Height = 9;
                    ellipse.Width = 9;
                    ellipse.Background = new BrushConverter().ConvertFromString("#FFD800") as SolidColorBrush;
                    ellipse.CornerRadius = new CornerRadius(5);
                    ellipse.BorderBrush = new BrushConverter().ConvertFromString("#FD9419") as SolidColorBrush;
                    ellipse.BorderThickness = new Thickness(1);
                    // Hidden until the walk below reaches this marker's break-even price.
                    ellipse.Visibility = System.Windows.Visibility.Hidden;
                    myCanvas.Children.Add(ellipse);

                    Panel.SetZIndex(ellipse, 999);

                    list_bep_point.Add(ellipse);
                }

                foreach (Border border in this.list_bep_point)
                {
                    border.Visibility = System.Windows.Visibility.Hidden;
                }

                foreach (TextBlock textBlock in this.list_text_bep)
                {
                    textBlock.Text = "";
                }

                // Canvas y of P&L zero; y grows downward. Example: height 300, pl_max 1000 and
                // pl_min -500 give 300 - 300 * 500 / 1500 = 200. A zero range gives height, the
                // bottom edge.
                var _0y = (decimal)height - (PL_max - PL_min == 0 ? 0 : (decimal)height * (0 - PL_min) / (PL_max - PL_min)); //y 路徑畫起點的位置
                decimal y; //y 路徑畫起點的位置
                decimal PL;
                int sum = 0;

                // With a 0/0 range nothing is plotted, but the zero line and the color broadcast
                // below still run.
                if (!(PL_max == 0 && PL_min == 0))
                {
                    foreach (decimal key in dict.Keys)
                    {
                        PL = dict[key];
                        decimal max_x = 0;

                        // max_x is the key after this one in the dictionary's enumeration order,
                        // or 0 for the largest key; the break-even test below treats it as the
                        // next price to the right.
                        if (key < dict.Keys.Max())
                        {
                            max_x = dict.Keys.ToList()[dict.Keys.ToList().IndexOf(key) + 1];
                        }

                        // Example: S_min 80, S_max 120, width 400 and key 110 give x = 400 * 30 /
                        // 40 = 300.
                        decimal x = S_max - S_min == 0 ? 0 : (decimal)width * (key - S_min) / (S_max - S_min);
                        y = (decimal)height - (PL_max - PL_min == 0 ? 0 : (decimal)height * (PL - PL_min) / (PL_max - PL_min));

                        // The smallest key starts the curve. For a chart under a parent with a
                        // greek type, the curve starts on the zero line at the left edge and is
                        // closed back to it at the largest key, turning the line into a filled
                        // outline.
                        if (key == dict.Keys.Min())
                        {
                            if (parent != null && parent.m_greeks_type != "")
                            {
                                pathFig0.StartPoint = new Point(0, (double)_0y);

                                LineSegment segment = new LineSegment(new Point((double)x, (double)y), true);

                                pathFig0.Segments.Add(segment);
                            }
                            else
                            {
                                pathFig0.StartPoint = new Point((double)x, (double)y);
                            }

                            // Region 0 starts at the first price, on the zero line.
                            list_pathFig[0].StartPoint = new Point((double)x, (double)_0y);
                        }
                        else
                        {
                            LineSegment segment = new LineSegment(new Point((double)x, (double)y), true);

                            pathFig0.Segments.Add(segment);
                        }

                        if (parent != null && parent.m_greeks_type != "")
                        {
                            if (key == dict.Keys.Max())
                            {
                                LineSegment segment = new LineSegment(new Point((double)x, (double)_0y), true);

                                pathFig0.Segments.Add(segment);
                            }
                        }
                        else if (isTotalChart && chart_type == 0)
                        {
                            if (m_greeks_type != "")
                            {
                                Func.SystemLogger(Define.LogStatus.WARN, this, " isTotalChart&&  chart_type == 0");
                            }

                            // Break-even walk: sum indexes the current break-even price and
                            // region. Points up to that price go into region sum; crossing it
                            // closes the region at the break-even's x on the zero line, starts
                            // region sum + 1 and places the marker.
                            if (Common.list_bep_price.Count > 0)
                            {
                                if (m_greeks_type != "")
                                {
                                    Func.SystemLogger(Define.LogStatus.WARN, this, " 有損益兩平點 ");
                                }

                                if (sum <= Common.list_bep_price.Count - 1)
                                {
                                    decimal bep_price = Common.list_bep_price[sum];
                                    PathFigure pRathFig = list_pathFig[sum];
                                    Border border = this.list_bep_point[sum];
                                    TextBlock textBlock = this.list_text_bep[sum];

                                    if (sum <= Common.list_bep_price.Count - 1)
                                    {
                                        if (key <= bep_price)
                                        {
                                            if (key <= bep_price)
                                            {
                                                // A region's color comes from the first point that
                                                // finds it transparent or gray, so a zero P&L leaves
                                                // it open to recoloring by the next point.
                                                if (list_color[sum] == Brushes.Transparent || list_color[sum] == Brushes.Gray)
                                                {
                                                    if (PL == 0)
                                                    {
                                                        list_color[sum] = Brushes.Gray;
                                                    }
                                                    else if (PL > 0)
                                                    {
                                                        list_color[sum] = Brushes.Red;
                                                    }
                                                    else
                                                    {
                                                        list_color[sum] = Brushes.Green;
                                                    }

                                                    list_path[sum].Fill = list_color[sum];
                                                }
                                            }

                                            LineSegment ls2 = new LineSegment(new Point((double)x, (double)y), true);
                                            pRathFig.Segments.Add(ls2);

                                            // Crossing test: this key equals the break-even, or
                                            // the break-even lies between this key and max_x.
                                            // Example: keys 95 and 100 with break-even 97.5 cross
                                            // at key 95.
                                            if (key == bep_price || (key < bep_price && max_x > bep_price))
                                            {
                                                // For the first region, PL is set to 0 and its
                                                // baseline to the zero line.
                                                if (sum == 0)
                                                {
                                                    PL = 0;
                                                    x = S_max - S_min == 0 ? 0 : (decimal)width * (key - S_min) / (S_max - S_min);
                                                    list_start_height[sum] = (double)_0y;
                                                }

                                                decimal prePrice = bep_price;

                                                ls2 = new LineSegment(new Point((double)(S_max - S_min == 0 ? 0 : (decimal)width * (prePrice - S_min) / (S_max - S_min)), (double)_0y), true);
                                                pRathFig.Segments.Add(ls2);

                                                // The next region starts at this key's x, at the
                                                // baseline carried over from the current region.
                                                list_pathFig[sum + 1].StartPoint = new Point((double)x, list_start_height[sum]);

                                                list_start_height[sum + 1] = list_start_height[sum];

                                                sum++;

                                                if (isTotalChart && chart_type == 0)
                                                {
                                                    decimal _width = S_max - S_min == 0 ? 0 : (decimal)width * (bep_price - S_min) / (S_max - S_min);
                                                    decimal _height = _0y;

                                                    border.Visibility = System.Windows.Visibility.Visible;
                                                    Canvas.SetLeft(border, (double)_width - border.Width / 2);
                                                    Canvas.SetTop(border, (double)_height - border.Height / 2);

                                                    textBlock.Text = ((double)prePrice).ToString();

                                                    // The label sits 4 px right of the dot, 16 px above
                                                    // the zero line when the region to its left is red
                                                    // and 2 px below it otherwise.
                                                    if (sum % 2 == 1) //實作字體位置
                                                    {
                                                        if (list_color[sum - 1] == Brushes.Red)
                                                        {
                                                            Canvas.SetLeft(textBlock, (double)_width + 4);
                                                            Canvas.SetTop(textBlock, (double)_height - 16);
                                                        }
                                                        else
                                                        {
                                                            Canvas.SetLeft(textBlock, (double)_width + 4);
                                                            Canvas.SetTop(textBlock, (double)_height + 2);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (list_color[sum - 1] == Brushes.Red)
                                                        {
                                                            Canvas.SetLeft(textBlock, (double)_width + 4);
                                                            Canvas.SetTop(textBlock, (double)_height - 16);
                                                        }
                                                        else
                                                        {
                                                            Canvas.SetLeft(textBlock, (double)_width + 4);
                                                            Canvas.SetTop(textBlock, (double)_height + 2);
                                                        }
                                                    }
                                                }
                                            }
                                            else if (key == dict.Keys.Max())
                                            {
                                                // The largest key still inside a region closes that
                                                // region down to the zero line.
                                                ls2 = new LineSegment(new Point((double)x, (double)_0y), true);
                                                pRathFig.Segments.Add(ls2);
                                            }
                                        }
                                        else //超過損益平衡點
                                        {
                                            // A key already past the break-even without a detected
                                            // crossing starts the next region on the zero line and
                                            // advances sum.
                                            list_pathFig[sum + 1].StartPoint = new Point((double)x, (double)_0y);
                                            list_start_height[sum + 1] = (double)_0y;
                                            sum++;
                                        }
                                    }
                                    else
                                    {
                                        if (list_color[sum] == Brushes.Transparent || list_color[sum] == Brushes.Gray)
                                        {
                                            if (PL == 0)
                                            {
                                                list_color[sum] = Brushes.Gray;
                                            }
                                            else if (PL > 0)
                                            {
                                                list_color[sum] = Brushes.Red;
                                            }
                                            else
                                            {
                                                list_color[sum] = Brushes.Green;
                                            }

                                            list_path[sum].Fill = list_color[sum];
                                        }

                                        LineSegment ls2 = new LineSegment(new Point((double)x, list_start_height[sum]), true);

                                        list_pathFig[sum + 1].Segments.Add(ls2);


                                        if (key == PLChartContainer.price_max)
                                        {
                                            ls2 = new LineSegment(new Point((double)x, list_start_height[sum]), true);

                                            list_pathFig[sum + 1].Segments.Add(ls2);
                                        }             
                                    }
                                }
                                else
                                {
                                    // After the last break-even, points go into the final region,
                                    // list_pathFig[list_bep_price.Count], which is closed down to
                                    // its stored baseline at the largest key.
                                    if (list_color[sum] == Brushes.Transparent || list_color[sum] == Brushes.Gray)
                                    {
                                        if (PL == 0)
                                        {
                                            list_color[sum] = Brushes.Gray;
                                        }
                                        else if (PL > 0)
                                        {
                                            list_color[sum] = Brushes.Red;
                                        }
                                        else
                                        {
                                            list_color[sum] = Brushes.Green;
                                        }

                                        list_path[sum].Fill = list_color[sum];
                                    }

                                    LineSegment ls2 = new LineSegment(new Point((double)x, (double)y), true);
                                    list_pathFig[Common.list_bep_price.Count].Segments.Add(ls2);

                                    if (key == dict.Keys.Max())
                                    {
                                        ls2 = new LineSegment(new Point((double)x, list_start_height[Common.list_bep_price.Count]), true);
                                        list_pathFig[Common.list_bep_price.Count].Segments.Add(ls2);
                                    }
                                }
                            }
                            else
                            {
                                if (m_greeks_type != "")
                                {
                                    Func.SystemLogger(Define.LogStatus.WARN, this, " 無損益兩平點 ");
                                }

                                // No break-even price: region 0 is filled between the curve and a
                                // baseline, which is the top edge when the range lies at or below
                                // zero, the bottom edge when it lies at or above zero, and the
                                // zero line otherwise.
                                PathFigure pRathFig;

                                if (list_path.Count == 0)
                                {
                                    Path path = new Path();
                                    path.IsHitTestVisible = false;
                                    path.StrokeThickness = 0;
                                    path.Opacity = 0.3;

                                    Binding b = new Binding("Color1");
                                    path.SetBinding(Path.FillProperty, b);

                                    path.Opacity = 0.2;

                                    myCanvas.Children.Add(path);

                                    PathFigure pathFig = new PathFigure();

                                    PathGeometry pathGeo = new PathGeometry();

                                    path.Data = pathGeo;

                                    pathFig.IsClosed = true;

                                    pathGeo.Figures.Add(pathFig);

                                    list_path.Add(path);

                                    list_pathFig.Add(pathFig);

                                    list_pathGeo.Add(pathGeo);
                                }

                                pRathFig = list_pathFig[0];

                                if (list_color[sum] == Brushes.Transparent || list_color[sum] == Brushes.Gray)
                                {
                                    if (PL == 0)
                                    {
                                        list_color[sum] = Brushes.Gray;
                                    }
                                    else if (PL > 0)
                                    {
                                        list_color[sum] = Brushes.Red;
                                    }
                                    else
                                    {
                                        list_color[sum] = Brushes.Green;
                                    }

                                    list_path[sum].Fill = list_color[sum];
                                }

                                // The outline starts on the baseline at x = 0, follows the curve
                                // and at the largest key goes to the baseline at the right edge,
                                // so the closed figure spans the full width.
                                if (key == dict.Keys.Min())
                                {
                                    Point p;

                                    if (PL_max <= 0)
                                    {
                                        p = new Point(0, 0);
                                    }
                                    else if (PL_min >= 0)
                                    {
                                        p = new Point(0, height);
                                    }
                                    else
                                    {
                                        p = new Point(0, (double)_0y);
                                    }

                                    pRathFig.StartPoint = p;

                                    LineSegment ls2 = new LineSegment(new Point((double)x, (double)y), true);
                                    pRathFig.Segments.Add(ls2);
                                }
                                else if (key == dict.Keys.Max())
                                {
                                    LineSegment ls2 = new LineSegment(new Point((double)x, (double)y), true);
                                    pRathFig.Segments.Add(ls2);

                                    if (PL_max <= 0)
                                    {
                                        ls2 = new LineSegment(new Point(width, 0), true);
                                    }
                                    else if (PL_min >= 0)
                                    {
                                        ls2 = new LineSegment(new Point(width, height), true);
                                    }
                                    else
                                    {
                                        ls2 = new LineSegment(new Point(width, (double)_0y), true);
                                    }

                                    pRathFig.Segments.Add(ls2);
                                }
                                else
                                {
                                    LineSegment ls2 = new LineSegment(new Point((double)x, (double)y), true);
                                    pRathFig.Segments.Add(ls2);
                                }
                            }
                        }
                    }
                }

                // The zero line is set only for a total chart of type 0 or a total greek chart;
                // other charts leave path_zero as it was.
                bool b1 = false;

                if(isTotalChart && chart_type == 0)
                {
                    b1 = true;
                }
                else if (isTotalChart && m_greeks_type != "")
                {
                    b1 = true;
                }

                if (b1)
                {
                    // Drawn across the full width at _0y when the range straddles zero; otherwise
                    // replaced by a degenerate path at -10,-10, outside the visible canvas.
                    if (PL_max > 0 && PL_min < 0)
                    {
                        string zeroLine = "M 0 " + _0y.ToString() + " L " + width.ToString() + " " + _0y.ToString();
                        path_zero.Data = Geometry.Parse(zeroLine);
                    }
                    else
                    {
                        string zeroLine = "M -10 -10 L -10 -10";
                        path_zero.Data = Geometry.Parse(zeroLine);
                    }
                }

                if (chart_type == 0)
                {
                    // Listeners receive the static list itself, so later draws change what they
                    // hold.
                    Func.SendMessage(this, Define.MessageType.All, list_color, "OptionTrader_ChangePDFChartColor");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Draws only the curve line of dict plus the zero line, with no break-even regions. The
        /// vertical range is the container's pl_max/pl_min, and old region outlines are emptied
        /// under the same clearData and analysis_type condition as in DrawData.
        /// </summary>
        private void DrawTCoreData(Dictionary<decimal, decimal> dict, bool isTotal = false, bool clearData = true) //總圖
        {
            if (chart_type == 0) //總圖color也要清除
            {
                list_color.Clear();
            }

            if (height == 0.0) //初始化的話回傳
            {
                return;
            }

            try
            {
                pathFig0.Segments.Clear();

                if (clearData && Common.analysis_type == 0)
                {
                    foreach (PathFigure key in this.list_pathFig)
                    {
                        key.Segments.Clear();
                    }
                }

                decimal PL_max;
                decimal PL_min;

                //注意this和parent
                if (parent == null)
                {
                    PL_max = PLChartContainer.self.pl_max;
                    PL_min = PLChartContainer.self.pl_min;
                }
                else
                {
                    PL_max = parent.pl_max;
                    PL_min = parent.pl_min;
                }

                //找到座標零點

                var range_0y = (decimal)height - ((PL_max - PL_min == 0) ? 0 : ((decimal)height * (0 - PL_min) / (PL_max - PL_min)));
                decimal y;
                decimal price;

                // The horizontal range comes from Common.min_TCore/max_TCore rounded to
                // Common.tick_size_len_underlying decimals, e.g. 2 decimals turn 105.456 into
                // 105.46.
                S_max = Math.Round(Common.max_TCore, Common.tick_size_len_underlying);
                S_min = Math.Round(Common.min_TCore, Common.tick_size_len_underlying);

                // Keys are snapshotted with ToList; the smallest key sets the start point and each
                // key strictly between the smallest and largest adds a segment.
                foreach (decimal key in dict.Keys.ToList())
                {
                    price = dict[key];

                    decimal x = S_max - S_min == 0 ? 0 : (decimal)width * (key - S_min) / (S_max - S_min);

                    y = (decimal)height - ((PL_max - PL_min) == 0 ? 0 : (decimal)height * (price - PL_min) / (PL_max - PL_min));

                    if (key == dict.Keys.Min())
                    {
                        pathFig0.StartPoint = new Point((double)x, (double)y);
                    }
                    else if (key != dict.Keys.Max())
                    {
                        LineSegment segment = new LineSegment(new Point((double)x, (double)y), true);

                        pathFig0.Segments.Add(segment);
                    }
                }

                // Same zero-line rule as DrawData, using range_0y in place of _0y.
                if (PL_max > 0 && PL_min < 0)
                {
                    string zeroLine = "M 0 " + range_0y.ToString() + " L " + width.ToString() + " " + range_0y.ToString();
                    path_zero.Data = Geometry.Parse(zeroLine);
                }
                else
                {
                    string zeroLine = "M -10 -10 L -10 -10";
                    path_zero.Data = Geometry.Parse(zeroLine);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
