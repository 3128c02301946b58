/*
 * Computes the Greeks of a set of orders, what each Greek would add to profit and loss, the net
 * premium cost and an equivalent quantity, and shows them through the static GreeksData used as
 * the control's DataContext. Framework messages registered in the constructor drive all the work.
 * A new order list is stored in the list field, the display is cleared, and CalcGreeksData runs
 * before CalcUndateGreeksData; a recalculation message does the same but keeps the list and the
 * max/min P&L. CalcGreeksData sums the Greek strings carried by each analysed order, while
 * CalcUndateGreeksData reprices every analysed order in Common.orderDatas under up to four
 * volatility or date scenarios. Other messages switch between the single and scenario grids,
 * change the vega tooltip, or read max and min P&L off a chart curve.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OptionTrader
{
    /// <summary>
    /// Greeks.xaml 的互動邏輯
    /// </summary>
    public partial class Greeks : UserControl
    {
        /// <summary>
        /// Points to the most recently constructed instance so other classes can reach it; it stays
        /// null until the first Greeks control is created.
        /// </summary>
        public static Greeks self = null;

        /// <summary>
        /// Static, so every Greeks instance binds to and writes into this same object, and other
        /// classes can read its results.
        /// </summary>
        public static GreeksData greeksData = new GreeksData();
        /// <summary>
        /// 紀錄目前的成本
        /// </summary>
        public static decimal cost = 0;

        /// <summary>
        /// Set only by the OptionTrader_AddOrderPLChart message through an `as` cast, so it stays
        /// null until then, and also if the message data is not a List&lt;OrderData&gt;.
        /// CalcGreeksData branches on whether it is null.
        /// </summary>
        List<OrderData> list;
        public Greeks()
        {
            // Must run before grid1, grid2 and the other named elements are touched below, since
            // it creates them.
            InitializeComponent();
            self = this;

            // Bindings in the XAML resolve against the shared static data, so any later write to
            // greeksData shows up in the view.
            DataContext = greeksData;

            // Each group name registered here is matched by string in OnFrameworkMessageEx.
            I4Framework.Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ShowMaxMinPL", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_CalcGreeksData", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeGreeksView", false);
            I4Framework.Func.RegisterMessage(this, "OptionTraderGreeks_ChangeExchange", false);

            // Starts in the single-value view; OptionTrader_ChangeGreeksView switches to the
            // scenario grid when a scenario type is active.
            grid1.Visibility = Visibility.Visible;
            grid2.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// With reSetGreeks true, the Delta/Gamma/Theta/Vega totals are rebuilt from the orders.
        /// With false, the stored totals are kept and only the P&amp;L values and cost are
        /// recomputed from them. Exceptions are logged in the catch below rather than rethrown, so
        /// greeksData may be left partly updated.
        /// </summary>
        public void CalcGreeksData(bool reSetGreeks = true)
        {
            try
            {
                // With no order list yet, only the default change sizes used by the P&L formulas
                // are set. The totals, P&L and cost are left untouched. These defaults are not set
                // again on the other path, so later changes to them persist across recalculations.
                if (list == null)
                {
                    greeksData.DeltaChange = 0.2M;
                    greeksData.GammaChange = 0.2M;
                    greeksData.ThetaChange = 1;
                    greeksData.VegaChange = 1;
                }
                else if (list != null)
                {
                    // Recomputed from zero on every call. Buys add premium and sells subtract it,
                    // so a positive result means net premium paid and a negative one means net
                    // premium received.
                    cost = new decimal();
                    // Becomes true if any analysed option's price string fails to parse. The whole
                    // cost is then shown as a dash instead of a partial sum.
                    bool costNullAndError = false;

                    // Sums each analysed order's delta (order plus position) and becomes EqualQty.
                    // It is only added to when reSetGreeks is true.
                    decimal costNum = 0;

                    if (reSetGreeks)
                    {
                        greeksData.Delta = 0;
                        greeksData.Gamma = 0;
                        greeksData.Theta = 0;
                        greeksData.Vega = 0;
                    }

                    // The P&L values are cleared even when the Greek totals are kept, because they
                    // are always re-summed in the loop.
                    greeksData.DeltaPL = 0;
                    greeksData.GammaPL = 0;
                    greeksData.ThetaPL = 0;
                    greeksData.VegaPL = 0;

                    foreach (OrderData e in list)
                    {
                        // 判斷這筆單子是否要被分析
                        if (e.IsAnalysis)
                        {
                            decimal delta = 0, gamma = 0, theta = 0, vega = 0;
                            decimal deltaPL = 0, gammaPL = 0, thetaPL = 0, vegaPL = 0;
                            decimal middlewareDelta = 0;

                            if (reSetGreeks)
                            {
                                // An empty CallPut marks a future. Only its delta is used, and
                                // gamma, theta and vega stay zero.
                                if (e.CallPut == "")
                                {
                                    decimal futureDelta = 0;
                                    // If parsing fails, futureDelta keeps the default 0 written by
                                    // TryParse, so an unreadable Delta adds nothing instead of
                                    // throwing. Example: Delta "1" and Qty 3 give a delta of 3.
                                    decimal.TryParse(e.Delta, out futureDelta);
                                    delta += futureDelta * e.Qty;
                                    middlewareDelta += futureDelta * e.Qty;
                                }
                                else
                                {
                                    // Each TryParse writes 0 on failure, so one bad string zeroes
                                    // only that Greek for this order.
                                    decimal.TryParse(e.Delta, out delta);
                                    decimal.TryParse(e.Gamma, out gamma);
                                    decimal.TryParse(e.Theta, out theta);
                                    decimal.TryParse(e.Vega, out vega);
                                    delta = delta * e.Qty;
                                    gamma = gamma * e.Qty;
                                    theta = theta * e.Qty;
                                    vega = vega * e.Qty;
                                }
                                // Only the order part is negated here, before the position part is
                                // added, so Position keeps its own sign. Example: selling 2 with
                                // Delta "0.5" and Position 3 gives -1 + 1.5 = 0.5.
                                if (e.Side == Define.SIDE.SELL)
                                {
                                    delta *= -1;
                                    gamma *= -1;
                                    theta *= -1;
                                    vega *= -1;
                                    middlewareDelta *= -1;
                                }

                                // 已在交易所的部位一併統計
                                if (e.CallPut == "")
                                {
                                    // The same Delta string is applied to Position, so the held
                                    // contracts are assumed to carry the same per-contract Greek
                                    // as the order.
                                    decimal positionDelta = 0;
                                    decimal.TryParse(e.Delta, out positionDelta);
                                    delta += positionDelta * e.Position;
                                    middlewareDelta += positionDelta * e.Position;
                                }
                                else
                                {
                                    decimal positionDelta = 0, positionGamma = 0, positionTheta = 0, positionVega = 0;
                                    decimal.TryParse(e.Delta, out positionDelta);
                                    decimal.TryParse(e.Gamma, out positionGamma);
                                    decimal.TryParse(e.Theta, out positionTheta);
                                    decimal.TryParse(e.Vega, out positionVega);
                                    delta += positionDelta * e.Position;
                                    gamma += positionGamma * e.Position;
                                    theta += positionTheta * e.Position;
                                    vega += positionVega * e.Position;
                                }
                                // On GALAXY the delta is divided by target_point_value /
                                // point_value before it adds to EqualQty. Example: values 200 and
                                // 50 give a ratio of 4, so a delta of 8 adds 2. Other systems add
                                // the raw delta.
                                if (Common.TCSystemName == "GALAXY")
                                    costNum += (delta / (Common.target_point_value / Common.point_value));
                                else
                                    costNum += delta;
                                // The totals collect each order's combined order-plus-position
                                // Greeks.
                                greeksData.Delta += delta;
                                greeksData.Gamma += gamma;
                                greeksData.Theta += theta;
                                greeksData.Vega += vega;
                            }
                            else
                            {
                                // Without a reset, each analysed order takes the stored totals as
                                // its Greeks instead of reading its own strings.
                                delta = greeksData.Delta;
                                gamma = greeksData.Gamma;
                                theta = greeksData.Theta;
                                vega = greeksData.Vega;
                            }

                            // GALAXY scales delta and gamma P&L by point_value, and other systems
                            // by target_point_value. Example: delta 10, DeltaChange 0.2 and a
                            // value of 50 give deltaPL 100. Gamma 0.01 with GammaChange 0.2 gives
                            // 0.5 × 0.01 × 0.04 × 50 = 0.01.
                            if (Common.TCSystemName == "GALAXY")
                            {
                                // 金融API系統
                                // deltaPL = Delta * Delta Change * 每點價值
                                deltaPL = delta * greeksData.DeltaChange * Common.point_value;

                                // gammaPL = 0.5 * Gamma * Gamma Change 平方 * 每點價值
                                gammaPL = 0.5M * gamma * greeksData.GammaChange * greeksData.GammaChange * Common.point_value;
                            }
                            else
                            // 外匯API系統
                            {
                                // deltaPL = Delta * Delta Change * 標的每點價值
                                deltaPL = delta * greeksData.DeltaChange * Common.target_point_value;

                                // gammaPL = 0.5 * Gamma * Gamma Change 平方 * 標的每點價值
                                gammaPL = 0.5M * gamma * greeksData.GammaChange * greeksData.GammaChange * Common.target_point_value;
                            }

                            // thetaPL = Theta * Theta Change * 每點價值
                            thetaPL = theta * greeksData.ThetaChange * Common.point_value;

                            // vegaPL = Vega * Vega Change / 100 * 每點價值
                            vegaPL = vega * greeksData.VegaChange / 100 * Common.point_value;

                            // Per-order P&L adds into the displayed totals, which were zeroed
                            // before the loop.
                            greeksData.DeltaPL += deltaPL;
                            greeksData.GammaPL += gammaPL;
                            greeksData.ThetaPL += thetaPL;
                            greeksData.VegaPL += vegaPL;

                            // Only options count toward cost, so futures change the Greeks but
                            // never the premium.
                            if (e.CallPut != "")
                            {

                                if (e.Side == Define.SIDE.BUY)
                                {
                                    // 買入是付錢
                                    decimal money = new decimal();
                                    // For buys, OrderType 1 prices with the Ask string and any
                                    // other type with LimitPrice. Example: Ask "30", Qty 2 and
                                    // point_value 50 add 3000.
                                    if (e.OrderType == 1)
                                    {
                                        if (decimal.TryParse(e.Ask, out money))
                                            cost += (money * e.Qty * Common.point_value); // for deposit
                                        else
                                            costNullAndError = true;
                                    }
                                    else
                                    {

                                        if (decimal.TryParse(e.LimitPrice, out money))
                                            cost += (money * e.Qty * Common.point_value); // for deposit
                                        else
                                            costNullAndError = true;
                                    }
                                }
                                else
                                {
                                    // 賣出是收錢
                                    decimal money = new decimal();
                                    // Sells mirror buys: OrderType 1 prices with Bid and any other
                                    // type with LimitPrice, and the amount is subtracted.
                                    if (e.OrderType == 1)
                                    {
                                        if (decimal.TryParse(e.Bid, out money))
                                            cost -= (money * e.Qty * Common.point_value); // for deposit
                                        else
                                            costNullAndError = true;
                                    }
                                    else
                                    {
                                        if (decimal.TryParse(e.LimitPrice, out money))
                                            cost -= (money * e.Qty * Common.point_value); // for deposit
                                        else
                                            costNullAndError = true;
                                    }
                                }
                            }
                        }
                    }
                    // EqualQty is refreshed only on a reset, because costNum is accumulated only
                    // on that path.
                    if (reSetGreeks)
                    {
                        // A zero point value on either side shows a dash rather than a quantity.
                        if (Common.point_value == decimal.Zero || Common.target_point_value == decimal.Zero)
                        {
                            greeksData.EqualQty = "－";
                        }
                        else
                        {
                            // frac_Delta sets both the rounding and the fixed decimals shown.
                            // Example: frac_Delta 2 and costNum 1.235 give "1.24", since midpoints
                            // round away from zero.
                            greeksData.EqualQty = string.Format("{0:F" + Common.frac_Delta.ToString() + "}", Math.Round(costNum, Common.frac_Delta, MidpointRounding.AwayFromZero));
                        }
                    }

                    // The absolute value is shown. Whether the amount was paid or received is
                    // carried by the title text chosen below.
                    if (costNullAndError)
                        greeksData.Cost = "－";
                    else
                        greeksData.Cost = Math.Abs(cost).ToString("N");

                    // StrategyAnalysis is created here if no instance exists yet, so that its
                    // title can be set.
                    if (StrategyAnalysis.self == null)
                    {
                        StrategyAnalysis.self = new StrategyAnalysis();
                    }

                    // Only a strictly positive cost (net paid) selects the first pair of resource
                    // titles. Zero and negative costs select the second pair, on both this control
                    // and StrategyAnalysis.
                    if (cost > 0)
                    {
                        text_costTitle.Text = Func.GetResource("OptionTrader.k13142", "").ToString();
                        StrategyAnalysis.self.text_costTitle.Text = Func.GetResource("OptionTrader.k1711", "").ToString();
                    }
                    else
                    {
                        text_costTitle.Text = Func.GetResource("OptionTrader.k13141", "").ToString();
                        StrategyAnalysis.self.text_costTitle.Text = Func.GetResource("OptionTrader.k1702", "").ToString();
                    }

                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 依各情境計算 greeks
        /// </summary>
        /// <param name="price"></param>
        public void CalcUndateGreeksData(decimal price = 0)
        {
            // 依波動率情境計算
            if (Common.undate_type == 0)
            {
                // There is one pass per volatility in list_sigma. Only indices 0 to 3 are stored
                // in the four scenario slots, so any further entries are computed but not kept.
                for (int k = 0; k < PLChartContainer.list_sigma.Count; k++)
                {
                    double delta = 0d;
                    double gamma = 0d;
                    double theta = 0d;
                    double vega = 0d;

                    // A price of 0 means "use Common.target_price", which is what both message
                    // handlers pass.
                    double s = 0;
                    if (price == 0)
                        s = (double)Common.target_price;
                    else
                        s = (double)price;

                    // In volatility scenarios every pass uses the same time to expiry and rate,
                    // and only sigma changes.
                    double t = Common.CalcTime(Common.select_left_day);
                    double rate = Common.market_rate;

                    // This reads Common.orderDatas, not the list field that CalcGreeksData uses,
                    // so the two methods can see different order sets.
                    foreach (OrderData order in Common.orderDatas)
                    {
                        // 判斷這筆單子是否要被分析
                        if (order.IsAnalysis)
                        {
                            string cp;
                            if (order.CallPut == "") //期貨
                            {
                                // A future contributes its signed quantity as delta. Its position
                                // is added too, as in CalcGreeksData.
                                int sign = 0;   //正負值
                                if (order.Side == Define.SIDE.BUY)
                                    sign = 1;
                                else
                                    sign = -1;
                                // The signed quantity is added to delta unscaled, on every system,
                                // unlike option deltas below. int.Parse throws on a non-integer
                                // PositionString. This method has no catch, so the exception
                                // reaches the caller, where the message handler logs it.
                                int q = order.Qty * sign;
                                if (order.Position != 0)
                                    q += int.Parse(order.PositionString);
                                delta += q;

                            }
                            else
                            {
                                // Any CallPut other than "C" is priced as a put.
                                if (order.CallPut == "C")
                                    cp = "c";
                                else
                                    cp = "p";
                                double strike = (double)order.GetStrikePrice();
                                int sign = 0;   //正負值
                                if (order.Side == Define.SIDE.BUY)
                                    sign = 1;
                                else
                                    sign = -1;

                                // Example: selling 2 with PositionString "5" gives q = -2 + 5 = 3.
                                int q = order.Qty * sign;
                                if (order.Position != 0)
                                {
                                    q += int.Parse(order.PositionString);
                                }

                                double sigma = 0;
                                sigma = PLChartContainer.list_sigma[k];
                                // The scenario volatility is held in percent, so 25 becomes 0.25
                                // here.
                                sigma = (double)sigma / 100;
                                // d1 is computed once and passed to all four GBS functions for
                                // this order and scenario.
                                double d1 = PLCommon.D1(s, strike, t, rate, PLCommon.b, sigma);

                                // Style "0" uses the closed-form GBS Greeks. Style "1" uses finite
                                // differences on the American approximation. For any other value,
                                // options add nothing.
                                if (Common.option_style == "0")
                                {
                                    // Here it is the non-GALAXY branch that divides delta by
                                    // target_point_value / point_value, the reverse of which
                                    // system divides in CalcGreeksData.
                                    if (Common.TCSystemName == "GALAXY")
                                        delta += (PLCommon.GBSDelta(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q);
                                    else
                                        delta += (PLCommon.GBSDelta(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q) / (double)(Common.target_point_value / Common.point_value);
                                    gamma += PLCommon.GBSGamma(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q;
                                    // GBSTheta's result is divided by Common.YearDays before
                                    // scaling by q.
                                    theta += (PLCommon.GBSTheta(cp, s, strike, t, rate, PLCommon.b, sigma, d1) / Common.YearDays) * q;
                                    vega += PLCommon.GBSVega(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q;
                                }
                                else if (Common.option_style == "1")
                                {
                                    // h is the bump in underlying price for central differences.
                                    // Example: prices 5.02 at s+h and 4.98 at s−h give a delta of
                                    // 0.04 / 0.02 = 2 per contract.
                                    double h = 0.01;
                                    double call_price_p_j = PLCommon.BSAmericanApproxOption2002(cp, s + h, strike, t, rate, PLCommon.b, sigma);
                                    double call_price_m_j = PLCommon.BSAmericanApproxOption2002(cp, s - h, strike, t, rate, PLCommon.b, sigma);
                                    double call_last = PLCommon.BSAmericanApproxOption2002(cp, s, strike, t, rate, PLCommon.b, sigma);
                                    if (Common.TCSystemName == "GALAXY")
                                        delta += (call_price_p_j - call_price_m_j) / (h * 2) * q;
                                    else
                                        delta += (call_price_p_j - call_price_m_j) / (h * 2) * q / (double)(Common.target_point_value / Common.point_value);
                                    // This is the second central difference. Example: 5.02, 5.00
                                    // and 4.98 give (5.02 − 10.00 + 4.98) / 0.0001 = 0.
                                    gamma += (call_price_p_j - 2 * call_last + call_price_m_j) / Math.Pow(h, 2) * q;
                                    // Theta reprices with t moved back by a fixed small step,
                                    // floored at a small positive minimum so the time never
                                    // reaches zero. The price change is then multiplied by a fixed
                                    // factor.
                                    theta += ((PLCommon.BSAmericanApproxOption2002(cp, s, strike, Math.Max(1.902587519025875E-06, t - (1.0 / 525600.0)), rate, PLCommon.b, sigma) - call_last) * 1440) * q;
                                    // This vega uses this order's own gamma, scaled by q.
                                    vega += ((call_price_p_j - 2 * call_last + call_price_m_j) / Math.Pow(h, 2) * t * (Math.Pow(s, 2)) * sigma) * q;
                                }
                            }
                        }

                    }

                    // The pass index selects which of the four numbered scenario slots receives
                    // the results. The double-to-decimal casts throw if a value is NaN or out of
                    // decimal range.
                    if (k == 0)
                    {
                        greeksData.Delta1 = (decimal)delta;
                        greeksData.Gamma1 = (decimal)gamma;
                        greeksData.Theta1 = (decimal)theta;
                        greeksData.Vega1 = (decimal)vega;
                    }
                    else if (k == 1)
                    {
                        greeksData.Delta2 = (decimal)delta;
                        greeksData.Gamma2 = (decimal)gamma;
                        greeksData.Theta2 = (decimal)theta;
                        greeksData.Vega2 = (decimal)vega;
                    }
                    else if (k == 2)
                    {
                        greeksData.Delta3 = (decimal)delta;
                        greeksData.Gamma3 = (decimal)gamma;
                        greeksData.Theta3 = (decimal)theta;
                        greeksData.Vega3 = (decimal)vega;
                    }
                    else if (k == 3)
                    {
                        greeksData.Delta4 = (decimal)delta;
                        greeksData.Gamma4 = (decimal)gamma;
                        greeksData.Theta4 = (decimal)theta;
                        greeksData.Vega4 = (decimal)vega;
                    }
                }
            }
            // 依日期情境計算
            else if (Common.undate_type == 1) 
            {
                // Date scenarios run one pass per entry in list_t. Only the first four are stored,
                // and volatility stays fixed while time changes.
                for (int k = 0; k < PLChartContainer.list_t.Count; k++)
                {
                    double delta = 0d;
                    double gamma = 0d;
                    double theta = 0d;
                    double vega = 0d;

                    double s = 0;
                    if (price == 0)
                        s = (double)Common.target_price;
                    else
                        s = (double)price;

                    // Each scenario converts its own entry of list_t into a time to expiry, in
                    // place of select_left_day.
                    double t = Common.CalcTime(PLChartContainer.list_t[k]);
                    double rate = Common.market_rate;

                    foreach (OrderData order in Common.orderDatas)
                    {
                        // 判斷這筆單子是否要被分析
                        if (order.IsAnalysis)
                        {
                            string cp;
                            if (order.CallPut == "") //期貨
                            {
                                int sign = 0;   //正負值
                                if (order.Side == Define.SIDE.BUY)
                                    sign = 1;
                                else
                                    sign = -1;
                                int q = order.Qty * sign;
                                if (order.Position != 0)
                                    q += int.Parse(order.PositionString);
                                delta += q;

                            }
                            else
                            {
                                if (order.CallPut == "C")
                                    cp = "c";
                                else
                                    cp = "p";
                                double strike = (double)order.GetStrikePrice();
                                int sign = 0;   //正負值
                                if (order.Side == Define.SIDE.BUY)
                                    sign = 1;
                                else
                                    sign = -1;

                                int q = order.Qty * sign;
                                if (order.Position != 0)
                                {
                                    q += int.Parse(order.PositionString);
                                }
                                double sigma = 0;
                                // Every date scenario uses the single volatility PLCommon.m_sigma,
                                // in percent, in place of a list entry.
                                sigma = PLCommon.m_sigma;
                                sigma = (double)sigma / 100;
                                double d1 = PLCommon.D1(s, strike, t, rate, PLCommon.b, sigma);

                                if (Common.option_style == "0")
                                {
                                    if (Common.TCSystemName == "GALAXY")
                                        delta += (PLCommon.GBSDelta(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q);
                                    else
                                        delta += (PLCommon.GBSDelta(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q) / (double)(Common.target_point_value / Common.point_value);
                                    gamma += PLCommon.GBSGamma(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q;
                                    theta += (PLCommon.GBSTheta(cp, s, strike, t, rate, PLCommon.b, sigma, d1) / Common.YearDays) * q;
                                    vega += PLCommon.GBSVega(cp, s, strike, t, rate, PLCommon.b, sigma, d1) * q;
                                }
                                else if (Common.option_style == "1")
                                {
                                    // Same finite-difference scheme as the volatility branch,
                                    // evaluated at this scenario's time.
                                    double h = 0.01;
                                    double call_price_p_j = PLCommon.BSAmericanApproxOption2002(cp, s + h, strike, t, rate, PLCommon.b, sigma);
                                    double call_price_m_j = PLCommon.BSAmericanApproxOption2002(cp, s - h, strike, t, rate, PLCommon.b, sigma);
                                    double call_last = PLCommon.BSAmericanApproxOption2002(cp, s, strike, t, rate, PLCommon.b, sigma);
                                    if (Common.TCSystemName == "GALAXY")
                                        delta += (call_price_p_j - call_price_m_j) / (h * 2) * q;
                                    else
                                        delta += (call_price_p_j - call_price_m_j) / (h * 2) * q / (double)(Common.target_point_value / Common.point_value);
                                    gamma += (call_price_p_j - 2 * call_last + call_price_m_j) / Math.Pow(h, 2) * q;
                                    theta += ((PLCommon.BSAmericanApproxOption2002(cp, s, strike, Math.Max(1.902587519025875E-06, t - (1.0 / 525600.0)), rate, PLCommon.b, sigma) - call_last) * 1440) * q;
                                    vega += ((call_price_p_j - 2 * call_last + call_price_m_j) / Math.Pow(h, 2) * t * (Math.Pow(s, 2)) * sigma) * q;
                                }
                            }
                        }

                    }

                    // In date scenarios, an expiry time near zero can make the approximation
                    // return NaN. Casting NaN to decimal throws, so gamma, theta and vega are
                    // shown as zero instead. Delta is treated the same way.
                    if (double.IsNaN(delta))
                        delta = 0d;
                    // Delta was already cleared of NaN above, so only gamma, theta and vega are
                    // checked per slot.
                    if (k == 0)
                    {
                        greeksData.Delta1 = (decimal)delta;
                        if (double.IsNaN(gamma))
                            greeksData.Gamma1 = decimal.Zero;
                        else
                            greeksData.Gamma1 = (decimal)gamma;

                        if (double.IsNaN(theta))
                            greeksData.Theta1 = decimal.Zero;
                        else
                            greeksData.Theta1 = (decimal)theta;

                        if (double.IsNaN(vega))
                            greeksData.Vega1 = decimal.Zero;
                        else
                            greeksData.Vega1 = (decimal)vega;

                    }
                    else if (k == 1)
                    {
                        greeksData.Delta2 = (decimal)delta;
                        if (double.IsNaN(gamma))
                            greeksData.Gamma2 = decimal.Zero;
                        else
                            greeksData.Gamma2 = (decimal)gamma;

                        if (double.IsNaN(theta))
                            greeksData.Theta2 = decimal.Zero;
                        else
                            greeksData.Theta2 = (decimal)theta;

                        if (double.IsNaN(vega))
                            greeksData.Vega2 = decimal.Zero;
                        else
                            greeksData.Vega2 = (decimal)vega;

                    }
                    else if (k == 2)
                    {
                        greeksData.Delta3 = (decimal)delta;
                        if (double.IsNaN(gamma))
                            greeksData.Gamma3 = decimal.Zero;
                        else
                            greeksData.Gamma3 = (decimal)gamma;

                        if (double.IsNaN(theta))
                            greeksData.Theta3 = decimal.Zero;
                        else
                            greeksData.Theta3 = (decimal)theta;

                        if (double.IsNaN(vega))
                            greeksData.Vega3 = decimal.Zero;
                        else
                            greeksData.Vega3 = (decimal)vega;

                    }
                    else if (k == 3)
                    {
                        greeksData.Delta4 = (decimal)delta;
                        if (double.IsNaN(gamma))
                            greeksData.Gamma4 = decimal.Zero;
                        else
                            greeksData.Gamma4 = (decimal)gamma;

                        if (double.IsNaN(theta))
                            greeksData.Theta4 = decimal.Zero;
                        else
                            greeksData.Theta4 = (decimal)theta;

                        if (double.IsNaN(vega))
                            greeksData.Vega4 = decimal.Zero;
                        else
                            greeksData.Vega4 = (decimal)vega;

                    }
                }
            }
        }

        /// <summary>
        /// 處理 Greeks 相關訊息
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group is matched by its string form against the names registered in the
                // constructor. An unknown group does nothing.
                if (Group.ToString() == "OptionTrader_ChangeGreeksView")
                {
                    // undate_type 0 (volatility) and 1 (date) show the four-column scenario grid,
                    // and any other value returns to the single grid.
                    if (Common.undate_type == 0 || Common.undate_type == 1)
                    {
                        grid1.Visibility = Visibility.Collapsed;
                        grid2.Visibility = Visibility.Visible;
                        if (Common.undate_type == 0)
                        {
                            // Column titles are "v" plus the volatility info values taken from
                            // OptionPLInfo.
                            textTitle1.Text = "v" + OptionPLInfo.infoData.Vinfo1.ToString();
                            textTitle2.Text = "v" + OptionPLInfo.infoData.Vinfo2.ToString();
                            textTitle3.Text = "v" + OptionPLInfo.infoData.Vinfo3.ToString();
                            textTitle4.Text = "v" + OptionPLInfo.infoData.Vinfo4.ToString();
                        }
                        else if (Common.undate_type == 1)
                        {
                            // For date scenarios, the titles are "d" plus the day info values.
                            textTitle1.Text = "d" + OptionPLInfo.infoData.Dinfo1.ToString();
                            textTitle2.Text = "d" + OptionPLInfo.infoData.Dinfo2.ToString();
                            textTitle3.Text = "d" + OptionPLInfo.infoData.Dinfo3.ToString();
                            textTitle4.Text = "d" + OptionPLInfo.infoData.Dinfo4.ToString();
                        }
                    }
                    else
                    {
                        grid1.Visibility = Visibility.Visible;
                        grid2.Visibility = Visibility.Collapsed;
                    }
                }
                else if (Group.ToString() == "OptionTraderGreeks_ChangeExchange")
                {
                    // 依市場切換 ToolTip
                    if (Common.IsSSE)
                    {
                        // The vega tooltip text comes from a different resource key when
                        // Common.IsSSE is true.
                        VegaTool.ToolTip = Func.GetResource("OptionTrader.k130611", "Short Put").ToString(); // vega 的 tool tip 顯示
                    }
                    else
                    {
                        VegaTool.ToolTip = Func.GetResource("OptionTrader.k13061", "Short Put").ToString(); // vega 的 tool tip 顯示
                    }
                }
                else if (Group.ToString() == "OptionTrader_AddOrderPLChart")
                {
                    // Both clears run first, so values from the previous list never show if the
                    // calculation stops early with an exception.
                    ClearGreeksData();
                    ClearPLData();
                    // A failed cast leaves list null, and CalcGreeksData then only sets the
                    // default change sizes.
                    list = MsgData as List<OrderData>;
                    CalcGreeksData(true);
                    // Passing 0 makes the scenario Greeks use Common.target_price.
                    CalcUndateGreeksData(0);

                }
                else if (Group.ToString() == "OptionTrader_ShowMaxMinPL")
                {
                    // The keys are chart x values and the values are P&L, read in the dictionary's
                    // enumeration order as neighbouring points.
                    Dictionary<decimal, decimal> pairs = MsgData as Dictionary<decimal, decimal>;
                    List<decimal> xArray = pairs.Keys.ToList();
                    // With fewer than two points, MaxPL and MinPL keep their previous text.
                    if (xArray.Count < 2)
                        return;

                    List<decimal> yArray = pairs.Values.ToList();
                    decimal yMax = yArray.Max(), yMin = yArray.Min();
                    int index = -1;
                    decimal previous, current, next;
                    previous = current = next = 0;
                    // IndexOf returns the first occurrence of the maximum. At either end the
                    // triple is taken from the three edge points, with the extreme moved to
                    // previous or next.
                    index = yArray.IndexOf(yMax);
                    if (index == 0)
                    {
                        previous = yMax;
                        current = yArray[index + 1];
                        next = yArray[index + 2];
                    }
                    else if (index == yArray.Count - 1)
                    {
                        previous = yArray[index - 2];
                        current = yArray[index - 1];
                        next = yMax;
                    }
                    else
                    {
                        previous = yArray[index - 1];
                        current = yMax;
                        next = yArray[index + 1];
                    }

                    // 第一筆資料、最後一筆資料、前後一筆資料相等者
                    if (previous == current || current == next)
                    {
                        // The value is rounded to two places through double and formatted with
                        // "N".
                        greeksData.MaxPL = Math.Round((double)current, 2).ToString("N");
                    }
                    // 最後一筆與最後第二筆相等時，不視為山峰
                    else if (previous < current && current > next)
                    {
                        greeksData.MaxPL = Math.Round((double)current, 2).ToString("N");
                    }
                    else
                    {
                        greeksData.MaxPL = Func.GetResource(@"OptionTrader.k1315", "Unlimit").ToString();
                    }

                    // The same triple logic is applied to the first occurrence of the minimum.
                    index = yArray.IndexOf(yMin);
                    if (index == 0)
                    {
                        previous = yMin;
                        current = yArray[index + 1];
                        next = yArray[index + 2];
                    }
                    else if (index == yArray.Count - 1)
                    {
                        previous = yArray[index - 2];
                        current = yArray[index - 1];
                        next = yMin;
                    }
                    else
                    {
                        previous = yArray[index - 1];
                        current = yMin;
                        next = yArray[index + 1];
                    }

                    // 第一筆資料、最後一筆資料、前後一筆資料相等者
                    if (previous == current || current == next)
                    {
                        greeksData.MinPL = Math.Round((double)current, 2).ToString("N");
                    }
                    // 最後一筆與最後第二筆相等時，不視為山谷
                    else if (previous > current && current < next)
                    {
                        greeksData.MinPL = Math.Round((double)current, 2).ToString("N");
                    }
                    else
                    {
                        greeksData.MinPL = Func.GetResource(@"OptionTrader.k1315", "Unlimit").ToString();
                    }
                }
                else if (Group.ToString() == "OptionTrader_CalcGreeksData")
                {
                    // Unlike the new-list message, this keeps the stored list and the current
                    // MaxPL/MinPL and only recomputes the Greeks.
                    ClearGreeksData();
                    CalcGreeksData(true);
                    CalcUndateGreeksData(0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Zeroes the totals, P&amp;L, cost and all sixteen scenario slots, and sets EqualQty to a
        /// dash. The change sizes and MaxPL/MinPL are left alone.
        /// </summary>
        private void ClearGreeksData()
        {
            greeksData.Delta = 0;
            greeksData.Gamma = 0;
            greeksData.Theta = 0;
            greeksData.Vega = 0;

            greeksData.DeltaPL = 0;
            greeksData.GammaPL = 0;
            greeksData.ThetaPL = 0;
            greeksData.VegaPL = 0;
            // Cost is written with the same "N" format CalcGreeksData uses.
            greeksData.Cost = 0.ToString("N");
            greeksData.EqualQty = "－";

            greeksData.Delta1 = 0;
            greeksData.Delta2 = 0;
            greeksData.Delta3 = 0;
            greeksData.Delta4 = 0;
            greeksData.Gamma1 = 0;
            greeksData.Gamma2 = 0;
            greeksData.Gamma3 = 0;
            greeksData.Gamma4 = 0;
            greeksData.Theta1 = 0;
            greeksData.Theta2 = 0;
            greeksData.Theta3 = 0;
            greeksData.Theta4 = 0;
            greeksData.Vega1 = 0;
            greeksData.Vega2 = 0;
            greeksData.Vega3 = 0;
            greeksData.Vega4 = 0;
        }

        /// <summary>
        /// Only the max/min P&amp;L text is reset. It is set again when the next
        /// OptionTrader_ShowMaxMinPL message arrives.
        /// </summary>
        private void ClearPLData()
        {
            greeksData.MaxPL = "－";
            greeksData.MinPL = "－";
        }

    }
}
