/*
 * Computes what-if P/L for the strategy's legs and shows it in a small WPF panel. The constructor
 * builds an inputs row and a results area. The Calculate button and the framework message both
 * lead to CalcData. CalcData reads the three text boxes, picks a fallback target price, snapshots
 * Common.orderDatas and passes the legs to the static CalcPL. CalcPL prices each option leg with
 * PLCommon's generalized Black-Scholes functions, using Common's remaining days, market rate and
 * time conversion. The position P/L is not computed here; CalcData only displays the value held in
 * the shared static AnalysisData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace OptionTrader
{
    /// <summary>The analysis window's figures: the P/L the held positions of the strategy's symbols carry today.</summary>
    public class AnalysisData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private decimal _PositionPL;
        public decimal PositionPL
        {
            get { return _PositionPL; }
            set
            {
                // PropertyChanged is raised only when the value actually differs, so assigning the
                // same figure again doesn't refresh bound views.
                if (_PositionPL != value)
                {
                    _PositionPL = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("PositionPL"));
                }
            }
        }
    }

    /// <summary>
    /// The strategy analysis (StrategyOrder's analysis window): the P/L of the strategy's legs (Common.orderDatas) if the
    /// underlying moves to a target price, some days pass and the volatility changes. Empty or zero inputs keep today's
    /// underlying, days and volatility. It recalculates on "OptionTrader_CalcStrategyAnalysys" while its window shows.
    /// </summary>
    public class StrategyAnalysis : UserControl
    {
        public static StrategyAnalysis self;
        /// <summary>
        /// Shared by every StrategyAnalysis instance; CalcData reads PositionPL from it on each
        /// recalculation.
        /// </summary>
        public static AnalysisData analysisData = new AnalysisData();

        /// <summary>
        /// Fallback target price, used when the target box holds zero, a negative number or
        /// unparseable text. When this is also zero or less, Common.target_price is used instead.
        /// </summary>
        public decimal target_price;
        public TextBox textBox_targetPrice = new TextBox { Text = "0", Width = 80 };
        public TextBox textBox_day = new TextBox { Text = "0", Width = 60 };
        public TextBox textBox_ivChange = new TextBox { Text = "0", Width = 60 };
        /// <summary>
        /// The title and the value of the strategy's cost. ClearData blanks the value but leaves
        /// this title as it is.
        /// </summary>
        public TextBlock text_costTitle = new TextBlock();
        public TextBlock text_cost = new TextBlock { Margin = new Thickness(6, 0, 0, 0) };
        public TextBlock text_pl = new TextBlock { Margin = new Thickness(6, 0, 0, 0) };
        public TextBlock text_positionPL = new TextBlock { Margin = new Thickness(6, 0, 0, 0) };

        public StrategyAnalysis()
        {
            StackPanel inputs = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6) };
            inputs.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.k1703", "Target price").ToString(), Margin = new Thickness(0, 0, 4, 0) });
            inputs.Children.Add(textBox_targetPrice);
            inputs.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.k1704", "Days").ToString(), Margin = new Thickness(8, 0, 4, 0) });
            inputs.Children.Add(textBox_day);
            inputs.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.k1705", "IV change %").ToString(), Margin = new Thickness(8, 0, 4, 0) });
            inputs.Children.Add(textBox_ivChange);
            Button calc = new Button { Content = Func.GetResource("OptionTrader.k1706", "Calculate").ToString(), Margin = new Thickness(8, 0, 0, 0) };
            // The button and the framework message both call CalcData, so both paths give the same
            // figures.
            calc.Click += delegate { CalcData(); };
            inputs.Children.Add(calc);

            StackPanel results = new StackPanel { Margin = new Thickness(6) };
            StackPanel cost = new StackPanel { Orientation = Orientation.Horizontal };
            cost.Children.Add(text_costTitle);
            cost.Children.Add(text_cost);
            results.Children.Add(cost);
            StackPanel pl = new StackPanel { Orientation = Orientation.Horizontal };
            pl.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.k1707", "Strategy P/L").ToString() });
            pl.Children.Add(text_pl);
            results.Children.Add(pl);
            StackPanel position = new StackPanel { Orientation = Orientation.Horizontal };
            position.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.k1708", "Position P/L").ToString() });
            position.Children.Add(text_positionPL);
            results.Children.Add(position);

            StackPanel root = new StackPanel();
            root.Children.Add(inputs);
            root.Children.Add(results);
            Content = root;
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only the Group name is checked; MsgType and MsgData are ignored, and a null Group
            // never triggers a calculation.
            if (Group != null && Group.ToString() == "OptionTrader_CalcStrategyAnalysys")
                CalcData();
        }

        public void ClearData()
        {
            text_cost.Text = "";
            text_pl.Text = "";
            text_positionPL.Text = "";
        }

        public void CalcData()
        {
            try
            {
                decimal price, day, ivChange;
                // A failed parse leaves the out value at zero, so a blank or invalid days or IV
                // box means no shift.
                decimal.TryParse(textBox_targetPrice.Text, out price);
                decimal.TryParse(textBox_day.Text, out day);
                decimal.TryParse(textBox_ivChange.Text, out ivChange);
                // Example: the box holds "abc", so price is 0; with target_price 0 and
                // Common.target_price 105, price becomes 105.
                if (price <= 0)
                    price = target_price > 0 ? target_price : Common.target_price;
                // ToList takes a snapshot, so CalcPL iterates a fixed list even if
                // Common.orderDatas changes during the calculation.
                List<OrderData> legs = Common.orderDatas.ToList();
                // The cost is shown as a magnitude, so the sign CalcCost returns is dropped.
                text_cost.Text = Math.Abs(Common.CalcCost(legs)).ToString("N");
                // The cast truncates the days to whole days, so 2.7 becomes 2.
                text_pl.Text = CalcPL(legs, price, (int)day, (double)ivChange).ToString("N");
                text_positionPL.Text = analysisData.PositionPL.ToString("N");
            }
            catch (Exception ex)
            {
                // A failure is only logged, and result texts set before the failure keep their new
                // values.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The legs' P/L against their prices if the underlying is at the price after the days, with the
        /// legs' volatility shifted by the change (percent points): options by the generalized Black-Scholes value
        /// (their expiry value at or past expiry), other legs at the price.</summary>
        public static decimal CalcPL(IEnumerable<OrderData> legs, decimal price, int days, double ivChange)
        {
            decimal total = 0;
            foreach (OrderData od in legs)
            {
                decimal entry, pointValue, iv;
                // An unparseable entry price counts as zero, so that leg's P/L is its whole value.
                // An unparseable point value counts as 1.
                decimal.TryParse(od.Price, out entry);
                if (!decimal.TryParse(od.PointValue, out pointValue))
                    pointValue = 1;
                // A leg with an empty CallPut, such as a future or the underlying, is valued at
                // the target price itself.
                decimal value = price;
                if (od.CallPut != "")
                {
                    decimal strike = od.GetStrikePrice();
                    bool call = od.CallPut.ToLower().StartsWith("c");
                    // Remaining days never go below zero: 5 days left and 8 simulated days give 0,
                    // which switches the leg to its expiry value.
                    int left = Math.Max(0, Common.left_day_option - days);
                    decimal.TryParse(od.IV, out iv);
                    // IV and its change are both percent points: IV 20 with a change of -5 gives
                    // sigma 0.15.
                    double sigma = ((double)iv + ivChange) / 100;
                    if (left == 0 || sigma <= 0 || price <= 0 || strike <= 0)
                    {
                        // Intrinsic value: a call with strike 100 at price 105 is worth 5, and the
                        // matching put is worth 0.
                        value = call ? Math.Max(0, price - strike) : Math.Max(0, strike - price);
                    }
                    else
                    {
                        double t = Common.CalcTime(left);
                        // D1 is computed once from the same inputs and passed into GBSOption.
                        double d1 = PLCommon.D1((double)price, (double)strike, t, Common.market_rate, PLCommon.b, sigma);
                        value = (decimal)PLCommon.GBSOption(od.CallPut, (double)price, (double)strike, t, Common.market_rate, PLCommon.b, sigma, d1);
                    }
                }
                // Example: qty 2, entry 3, value 5, point value 50 gives (5-3)×2×50 = 200. A buy
                // leg adds this and a sell leg adds -200.
                decimal pl = (value - entry) * od.Qty * pointValue;
                total += od.Side == Define.SIDE.Buy ? pl : -pl;
            }
            return total;
        }
    }
}
