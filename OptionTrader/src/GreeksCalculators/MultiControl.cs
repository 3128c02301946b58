using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using OptionTrader;

namespace GreeksCalculators
{
    /// <summary>
    /// The option calculator the T-board's menu opens for an option: the underlying price, strike, days left,
    /// volatility (percent) and rate can be changed, and it shows the option's theoretical value and greeks
    /// (generalized Black-Scholes, as the analysis panels price). One window, pointed at the latest option.
    /// </summary>
    public static class MultiControl
    {
        private static Window window;
        private static string callPut = "C";
        private static readonly TextBox textBox_price = new TextBox();
        private static readonly TextBox textBox_strike = new TextBox();
        private static readonly TextBox textBox_days = new TextBox();
        private static readonly TextBox textBox_volatility = new TextBox();
        private static readonly TextBox textBox_rate = new TextBox();
        private static readonly TextBlock text_result = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };

        public static void SetData(string symbol)
        {
            if (window == null)
                Build();
            window.Title = Func.GetResource("GreeksCalculator.Title.k00", "Option Calculator") + " - " + symbol;
            string[] parts = symbol.Split('.');
            callPut = parts.Length > 5 ? parts[5] : "C";
            OptionData data = null;
            decimal strike;
            decimal.TryParse(parts.Length > 6 ? string.Join(".", parts, 6, parts.Length - 6) : "", NumberStyles.Number, CultureInfo.InvariantCulture, out strike);
            (callPut.ToUpper() == "C" ? Common.dict_optionDatas_call : Common.dict_optionDatas_put).TryGetValue(strike, out data);
            textBox_price.Text = Common.target_price.ToString(CultureInfo.InvariantCulture);
            textBox_strike.Text = strike.ToString(CultureInfo.InvariantCulture);
            textBox_days.Text = Common.left_day_option.ToString();
            textBox_volatility.Text = data != null ? data.IV : "";
            textBox_rate.Text = (Common.market_rate * 100).ToString(CultureInfo.InvariantCulture);
            Calculate();
            window.Show();
            window.Activate();
        }

        private static void Build()
        {
            window = new Window { SizeToContent = SizeToContent.WidthAndHeight, Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            window.Closing += delegate (object sender, System.ComponentModel.CancelEventArgs e)
            {
                // Kept for the next option: closing hides it.
                e.Cancel = true;
                window.Hide();
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            AddRow(panel, "Underlying", textBox_price);
            AddRow(panel, "Strike", textBox_strike);
            AddRow(panel, "Days", textBox_days);
            AddRow(panel, "Volatility %", textBox_volatility);
            AddRow(panel, "Rate %", textBox_rate);
            Button calc = new Button { Content = Func.GetResource("OptionTrader.k1706", "Calculate").ToString(), Margin = new Thickness(0, 6, 0, 0) };
            calc.Click += delegate { Calculate(); };
            panel.Children.Add(calc);
            panel.Children.Add(text_result);
            window.Content = panel;
        }

        private static void AddRow(Panel panel, string title, TextBox box)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            row.Children.Add(new TextBlock { Text = title, Width = 90 });
            box.Width = 100;
            row.Children.Add(box);
            panel.Children.Add(row);
        }

        private static void Calculate()
        {
            double s, k, days, v, r;
            if (!double.TryParse(textBox_price.Text, out s) || !double.TryParse(textBox_strike.Text, out k) || !double.TryParse(textBox_days.Text, out days)
                || !double.TryParse(textBox_volatility.Text, out v) || !double.TryParse(textBox_rate.Text, out r) || s <= 0 || k <= 0 || days <= 0 || v <= 0)
            {
                text_result.Text = "-";
                return;
            }
            double t = Common.CalcTime(days), sigma = v / 100, rate = r / 100;
            double d1 = PLCommon.D1(s, k, t, rate, PLCommon.b, sigma);
            text_result.Text = string.Format("Value {0:F4}\nDelta {1:F4}\nGamma {2:F4}\nTheta {3:F4}\nVega {4:F4}",
                PLCommon.GBSOption(callPut, s, k, t, rate, PLCommon.b, sigma, d1),
                PLCommon.GBSDelta(callPut, s, k, t, rate, PLCommon.b, sigma, d1),
                PLCommon.GBSGamma(callPut, s, k, t, rate, PLCommon.b, sigma, d1),
                PLCommon.GBSTheta(callPut, s, k, t, rate, PLCommon.b, sigma, d1) / Common.YearDays,
                PLCommon.GBSVega(callPut, s, k, t, rate, PLCommon.b, sigma, d1));
        }
    }
}
