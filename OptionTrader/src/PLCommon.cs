using System;
using System.Collections.Generic;
using System.Linq;

namespace OptionTrader
{
    /// <summary>A normal distribution of the given mean and standard deviation.</summary>
    public class NormalDist
    {
        private readonly double mean;
        private readonly double sd;

        public NormalDist(double mean, double sd)
        {
            this.mean = mean;
            this.sd = sd;
        }

        public double PDF(double x)
        {
            double z = (x - mean) / sd;
            return Math.Exp(-z * z / 2) / (sd * Math.Sqrt(2 * Math.PI));
        }

        /// <summary>The cumulative probability below x (Abramowitz-Stegun 26.2.17, error below 7.5e-8).</summary>
        public double CDF(double x)
        {
            if (double.IsPositiveInfinity(x))
                return 1;
            if (double.IsNegativeInfinity(x))
                return 0;
            double z = (x - mean) / sd;
            double t = 1 / (1 + 0.2316419 * Math.Abs(z));
            double poly = t * (0.319381530 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
            double upper = Math.Exp(-z * z / 2) / Math.Sqrt(2 * Math.PI) * poly;
            return z >= 0 ? 1 - upper : upper;
        }
    }

    /// <summary>
    /// Option pricing of the analysis panels: the generalized Black-Scholes value and greeks (cost of carry b), the
    /// Bjerksund-Stensland 2002 approximation of American options, and the lognormal distribution of the underlying
    /// (probabilities and density of reaching a price) over the selected days. Volatilities are fractions; m_sigma and
    /// the historical volatilities are in percent as the quote gives them.
    /// </summary>
    public static class PLCommon
    {
        public static readonly NormalDist normal = new NormalDist(0, 1);

        /// <summary>Cost of carry (0: options on futures).</summary>
        public static double b = 0;
        /// <summary>The volatility (percent) the distribution uses.</summary>
        public static double m_sigma;
        public static double hv_w26;
        public static double hv_w52;
        public static double hv_max;
        public static int digit_len;
        public static double multi = 1;
        public static decimal strike_price_avg;
        public static int total_qty;

        private static double N(double x)
        {
            return normal.CDF(x);
        }

        private static double n(double x)
        {
            return normal.PDF(x);
        }

        private static bool IsCall(string callPut)
        {
            return callPut != null && callPut.ToLower().StartsWith("c");
        }

        public static double D1(double S, double X, double T, double r, double b, double v)
        {
            return (Math.Log(S / X) + (b + v * v / 2) * T) / (v * Math.Sqrt(T));
        }

        public static double GBSOption(string callPut, double S, double X, double T, double r, double b, double v, double d1)
        {
            double d2 = d1 - v * Math.Sqrt(T);
            if (IsCall(callPut))
                return S * Math.Exp((b - r) * T) * N(d1) - X * Math.Exp(-r * T) * N(d2);
            return X * Math.Exp(-r * T) * N(-d2) - S * Math.Exp((b - r) * T) * N(-d1);
        }

        public static double GBSDelta(string callPut, double S, double X, double T, double r, double b, double v, double d1)
        {
            if (IsCall(callPut))
                return Math.Exp((b - r) * T) * N(d1);
            return Math.Exp((b - r) * T) * (N(d1) - 1);
        }

        public static double GBSGamma(string callPut, double S, double X, double T, double r, double b, double v, double d1)
        {
            return Math.Exp((b - r) * T) * n(d1) / (S * v * Math.Sqrt(T));
        }

        /// <summary>Theta per year (the callers divide by Common.YearDays).</summary>
        public static double GBSTheta(string callPut, double S, double X, double T, double r, double b, double v, double d1)
        {
            double d2 = d1 - v * Math.Sqrt(T);
            double decay = -S * Math.Exp((b - r) * T) * n(d1) * v / (2 * Math.Sqrt(T));
            if (IsCall(callPut))
                return decay - (b - r) * S * Math.Exp((b - r) * T) * N(d1) - r * X * Math.Exp(-r * T) * N(d2);
            return decay + (b - r) * S * Math.Exp((b - r) * T) * N(-d1) + r * X * Math.Exp(-r * T) * N(-d2);
        }

        /// <summary>Vega per 1% of volatility.</summary>
        public static double GBSVega(string callPut, double S, double X, double T, double r, double b, double v, double d1)
        {
            return S * Math.Exp((b - r) * T) * n(d1) * Math.Sqrt(T) / 100;
        }

        /// <summary>American option value, Bjerksund-Stensland 2002 (a put by the put-call transformation).</summary>
        public static double BSAmericanApproxOption2002(string callPut, double S, double X, double T, double r, double b, double v)
        {
            if (IsCall(callPut))
                return BSAmericanCallApprox2002(S, X, T, r, b, v);
            return BSAmericanCallApprox2002(X, S, T, r - b, -b, v);
        }

        public static double BSAmericanCallApprox2002(double S, double X, double T, double r, double b, double v)
        {
            // Never worth exercising early: the European value.
            if (b >= r)
                return GBSOption("c", S, X, T, r, b, v, D1(S, X, T, r, b, v));
            double t1 = 0.5 * (Math.Sqrt(5) - 1) * T;
            double beta = (0.5 - b / (v * v)) + Math.Sqrt(Math.Pow(b / (v * v) - 0.5, 2) + 2 * r / (v * v));
            double bInfinity = beta / (beta - 1) * X;
            double b0 = Math.Max(X, r / (r - b) * X);
            double ht1 = -(b * t1 + 2 * v * Math.Sqrt(t1)) * X * X / ((bInfinity - b0) * b0);
            double ht2 = -(b * T + 2 * v * Math.Sqrt(T)) * X * X / ((bInfinity - b0) * b0);
            double i1 = b0 + (bInfinity - b0) * (1 - Math.Exp(ht1));
            double i2 = b0 + (bInfinity - b0) * (1 - Math.Exp(ht2));
            double alfa1 = (i1 - X) * Math.Pow(i1, -beta);
            double alfa2 = (i2 - X) * Math.Pow(i2, -beta);
            if (S >= i2)
                return S - X;
            return alfa2 * Math.Pow(S, beta) - alfa2 * Phi(S, t1, beta, i2, i2, r, b, v)
                + Phi(S, t1, 1, i2, i2, r, b, v) - Phi(S, t1, 1, i1, i2, r, b, v)
                - X * Phi(S, t1, 0, i2, i2, r, b, v) + X * Phi(S, t1, 0, i1, i2, r, b, v)
                + alfa1 * Phi(S, t1, beta, i1, i2, r, b, v) - alfa1 * Ksi(S, T, beta, i1, i2, i1, t1, r, b, v)
                + Ksi(S, T, 1, i1, i2, i1, t1, r, b, v) - Ksi(S, T, 1, X, i2, i1, t1, r, b, v)
                - X * Ksi(S, T, 0, i1, i2, i1, t1, r, b, v) + X * Ksi(S, T, 0, X, i2, i1, t1, r, b, v);
        }

        private static double Phi(double S, double T, double gamma, double H, double I, double r, double b, double v)
        {
            double lambda = -r + gamma * b + 0.5 * gamma * (gamma - 1) * v * v;
            double kappa = 2 * b / (v * v) + 2 * gamma - 1;
            double d = -(Math.Log(S / H) + (b + (gamma - 0.5) * v * v) * T) / (v * Math.Sqrt(T));
            return Math.Exp(lambda * T) * Math.Pow(S, gamma) * (N(d) - Math.Pow(I / S, kappa) * N(d - 2 * Math.Log(I / S) / (v * Math.Sqrt(T))));
        }

        private static double Ksi(double S, double T2, double gamma, double H, double I2, double I1, double t1, double r, double b, double v)
        {
            double e1 = (Math.Log(S / I1) + (b + (gamma - 0.5) * v * v) * t1) / (v * Math.Sqrt(t1));
            double e2 = (Math.Log(I2 * I2 / (S * I1)) + (b + (gamma - 0.5) * v * v) * t1) / (v * Math.Sqrt(t1));
            double e3 = (Math.Log(S / I1) - (b + (gamma - 0.5) * v * v) * t1) / (v * Math.Sqrt(t1));
            double e4 = (Math.Log(I2 * I2 / (S * I1)) - (b + (gamma - 0.5) * v * v) * t1) / (v * Math.Sqrt(t1));
            double f1 = (Math.Log(S / H) + (b + (gamma - 0.5) * v * v) * T2) / (v * Math.Sqrt(T2));
            double f2 = (Math.Log(I2 * I2 / (S * H)) + (b + (gamma - 0.5) * v * v) * T2) / (v * Math.Sqrt(T2));
            double f3 = (Math.Log(I1 * I1 / (S * H)) + (b + (gamma - 0.5) * v * v) * T2) / (v * Math.Sqrt(T2));
            double f4 = (Math.Log(S * I1 * I1 / (H * I2 * I2)) + (b + (gamma - 0.5) * v * v) * T2) / (v * Math.Sqrt(T2));
            double rho = Math.Sqrt(t1 / T2);
            double lambda = -r + gamma * b + 0.5 * gamma * (gamma - 1) * v * v;
            double kappa = 2 * b / (v * v) + (2 * gamma - 1);
            return Math.Exp(lambda * T2) * Math.Pow(S, gamma) * (CBND(-e1, -f1, rho)
                - Math.Pow(I2 / S, kappa) * CBND(-e2, -f2, rho)
                - Math.Pow(I1 / S, kappa) * CBND(-e3, -f3, -rho)
                + Math.Pow(I1 / I2, kappa) * CBND(-e4, -f4, -rho));
        }

        /// <summary>Cumulative bivariate normal probability (Drezner-Wesolowsky with Gauss-Legendre weights).</summary>
        private static double CBND(double x, double y, double rho)
        {
            double[] w = { 0.1713244923791705, 0.3607615730481384, 0.4679139345726904 };
            double[] p = { 0.9324695142031522, 0.6612093864662647, 0.2386191860831970 };
            double h = -x, k = -y, hk = h * k, bvn = 0;
            if (Math.Abs(rho) < 0.925)
            {
                double hs = (h * h + k * k) / 2, asr = Math.Asin(rho);
                for (int i = 0; i < 3; i++)
                {
                    foreach (int sign in new[] { -1, 1 })
                    {
                        double sn = Math.Sin(asr * (sign * p[i] + 1) / 2);
                        bvn += w[i] * Math.Exp((sn * hk - hs) / (1 - sn * sn));
                    }
                }
                return bvn * asr / (4 * Math.PI) + N(-h) * N(-k);
            }
            if (rho < 0)
            {
                k = -k;
                hk = -hk;
            }
            if (Math.Abs(rho) < 1)
            {
                double ass = (1 - rho) * (1 + rho), a = Math.Sqrt(ass), bs = (h - k) * (h - k);
                double c = (4 - hk) / 8, d = (12 - hk) / 16, asr = -(bs / ass + hk) / 2;
                if (asr > -100)
                    bvn = a * Math.Exp(asr) * (1 - c * (bs - ass) * (1 - d * bs / 5) / 3 + c * d * ass * ass / 5);
                if (-hk < 100)
                {
                    double bb = Math.Sqrt(bs);
                    bvn -= Math.Exp(-hk / 2) * Math.Sqrt(2 * Math.PI) * N(-bb / a) * bb * (1 - c * bs * (1 - d * bs / 5) / 3);
                }
                a /= 2;
                for (int i = 0; i < 3; i++)
                {
                    foreach (int sign in new[] { -1, 1 })
                    {
                        double xs = Math.Pow(a * (sign * p[i] + 1), 2), rs = Math.Sqrt(1 - xs);
                        asr = -(bs / xs + hk) / 2;
                        if (asr > -100)
                            bvn += a * w[i] * Math.Exp(asr) * (Math.Exp(-hk * (1 - rs) / (2 * (1 + rs))) / rs - (1 + c * xs * (1 + d * xs)));
                    }
                }
                bvn = -bvn / (2 * Math.PI);
            }
            if (rho > 0)
                return bvn + N(-Math.Max(h, k));
            return -bvn + Math.Max(0, N(-h) - N(-k));
        }

        /// <summary>The standardized distance of a price from the underlying at the horizon (days; a negative count
        /// means the selected days), so that normal.CDF of it is the probability of ending below the price.</summary>
        public static double D2(decimal price, double sigmaPercent, int days)
        {
            double S = (double)Common.target_price;
            double T = Common.CalcTime(days < 0 ? Common.select_left_day : days);
            double v = sigmaPercent / 100;
            if (S <= 0 || price <= 0 || T <= 0 || v <= 0)
                return (double)price >= S ? double.PositiveInfinity : double.NegativeInfinity;
            return (Math.Log((double)price / S) - (Common.market_rate - v * v / 2) * T) / (v * Math.Sqrt(T));
        }

        /// <summary>The probabilities of ending in each interval the prices cut (below the first, between each two,
        /// above the last) after the given days.</summary>
        public static List<double> CalcProb(int days, List<decimal> prices)
        {
            List<double> result = new List<double>();
            double below = 0;
            foreach (decimal price in prices.OrderBy(p => p))
            {
                double cdf = N(D2(price, m_sigma, days));
                result.Add(cdf - below);
                below = cdf;
            }
            result.Add(1 - below);
            return result;
        }

        /// <summary>The density of ending at the price after the selected days.</summary>
        public static double CalcPDF(double price)
        {
            double S = (double)Common.target_price;
            double T = Common.CalcTime(Common.select_left_day);
            double v = m_sigma / 100;
            if (S <= 0 || price <= 0 || T <= 0 || v <= 0)
                return 0;
            double z = D2((decimal)price, m_sigma, Common.select_left_day);
            return n(z) / (price * v * Math.Sqrt(T));
        }

        /// <summary>The price grid of the distribution (the P/L chart's prices, else three deviations around the
        /// underlying) and its densities (Common.list_S, Common.list_PDF).</summary>
        public static void CalcS()
        {
            Common.list_S.Clear();
            Common.list_PDF.Clear();
            if (Common.list_TCoreS.Count > 0)
            {
                Common.list_S.AddRange(Common.list_TCoreS);
            }
            else
            {
                double S = (double)Common.target_price;
                double spread = 3 * m_sigma / 100 * Math.Sqrt(Common.CalcTime(Common.select_left_day));
                if (S <= 0 || spread <= 0)
                    return;
                double low = S * Math.Max(0.01, 1 - spread), high = S * (1 + spread);
                for (int i = 0; i <= 100; i++)
                    Common.list_S.Add(Math.Round((decimal)(low + (high - low) * i / 100), Common.tick_size_len_underlying));
            }
            foreach (decimal price in Common.list_S)
                Common.list_PDF.Add(CalcPDF((double)price));
        }
    }
}
