using OptionChains.Views;
using System;
using System.Globalization;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// The greeks calculator's arithmetic: checks the inputs as the dialog enters them and computes an
    /// option's theoretical price and greeks (Black-Scholes, European).
    /// </summary>
    public class GreeksCalculator
    {
        public double Theory { get; private set; }
        public double Delta { get; private set; }
        public double Gamma { get; private set; }
        public double Theta { get; private set; }
        public double Vega { get; private set; }

        /// <summary>
        /// Inputs: a positive underlying price, a positive volatility in percent, a rate in percent that
        /// is not negative, whole days left that are not negative (a day at least is priced), the strike
        /// and "C" or "P". Returns 0 with the results set, else the dialog's ErrorCode of the wrong input.
        /// </summary>
        public long Calculate(string targetPrice, string iv, string rate, string leftDays, string strike, string cp)
        {
            if (!TryParse(targetPrice, out double s) || s <= 0)
            {
                return (long)GreeksCalculatorWindowView.ErrorCode.TargetPriceError;
            }
            if (!TryParse(iv, out double vol) || vol <= 0)
            {
                return (long)GreeksCalculatorWindowView.ErrorCode.IVError;
            }
            if (!TryParse(rate, out double r) || r < 0)
            {
                return (long)GreeksCalculatorWindowView.ErrorCode.RateError;
            }
            if (!int.TryParse(leftDays, out int days) || days < 0)
            {
                return (long)GreeksCalculatorWindowView.ErrorCode.EndDateError;
            }
            if (!TryParse(strike, out double k) || k <= 0 || (cp != "C" && cp != "P"))
            {
                return (long)GreeksCalculatorWindowView.ErrorCode.OtherError;
            }

            double t = Math.Max(days, 1) / 365.0;
            double sigma = vol / 100.0;
            r = r / 100.0;
            double sqrtT = Math.Sqrt(t);
            double d1 = (Math.Log(s / k) + (r + sigma * sigma / 2) * t) / (sigma * sqrtT);
            double d2 = d1 - sigma * sqrtT;
            double discount = Math.Exp(-r * t);
            double pdf = Math.Exp(-d1 * d1 / 2) / Math.Sqrt(2 * Math.PI);
            bool call = cp == "C";

            Theory = call ? s * Cdf(d1) - k * discount * Cdf(d2) : k * discount * Cdf(-d2) - s * Cdf(-d1);
            Delta = call ? Cdf(d1) : Cdf(d1) - 1;
            Gamma = pdf / (s * sigma * sqrtT);
            Vega = s * pdf * sqrtT / 100;
            Theta = (-s * pdf * sigma / (2 * sqrtT) - (call ? r * k * discount * Cdf(d2) : -r * k * discount * Cdf(-d2))) / 365;
            return 0;
        }

        private static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>The standard normal distribution (Abramowitz-Stegun 26.2.17, error below 1e-7).</summary>
        private static double Cdf(double x)
        {
            double t = 1 / (1 + 0.2316419 * Math.Abs(x));
            double poly = t * (0.319381530 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
            double tail = Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI) * poly;
            return x >= 0 ? 1 - tail : tail;
        }
    }
}
