using System;
using global::OptionTrader;
using Xunit;

namespace FrontEnd.Tests.OptionTrader
{
    /// <summary>
    /// The pricing the option trader's analysis rests on (P/L and PDF charts, Greeks panel, strategy analysis, T-board
    /// break-even chances): generalized Black-Scholes value and greeks, the American approximation, the normal
    /// distribution. The panels themselves (and Common, whose fields are WPF types) don't load under Mono.
    /// </summary>
    public class PLCommonTests
    {
        private const double S = 100, K = 100, T = 1, R = 0.05, V = 0.2;

        [Fact]
        public void EuropeanValueMatchesBlackScholes()
        {
            double d1 = PLCommon.D1(S, K, T, R, R, V);
            Assert.Equal(10.4506, PLCommon.GBSOption("C", S, K, T, R, R, V, d1), 4);
            Assert.Equal(5.5735, PLCommon.GBSOption("P", S, K, T, R, R, V, d1), 4);
        }

        [Fact]
        public void FuturesOptionsKeepPutCallParity()
        {
            // b = 0 (an option on a future): C - P = e^-rT (F - K).
            double d1 = PLCommon.D1(105, K, 0.5, R, 0, 0.3);
            double call = PLCommon.GBSOption("c", 105, K, 0.5, R, 0, 0.3, d1);
            double put = PLCommon.GBSOption("p", 105, K, 0.5, R, 0, 0.3, d1);
            Assert.Equal(Math.Exp(-R * 0.5) * 5, call - put, 8);
        }

        [Fact]
        public void GreeksOfCallAndPutAgree()
        {
            double d1 = PLCommon.D1(S, K, T, R, 0, V);
            Assert.Equal(Math.Exp(-R * T), PLCommon.GBSDelta("C", S, K, T, R, 0, V, d1) - PLCommon.GBSDelta("P", S, K, T, R, 0, V, d1), 8);
            Assert.Equal(PLCommon.GBSGamma("C", S, K, T, R, 0, V, d1), PLCommon.GBSGamma("P", S, K, T, R, 0, V, d1), 10);
            // Vega is per volatility point: the value moves by about vega for one point more.
            double up = PLCommon.GBSOption("C", S, K, T, R, 0, V + 0.01, PLCommon.D1(S, K, T, R, 0, V + 0.01));
            Assert.Equal(up - PLCommon.GBSOption("C", S, K, T, R, 0, V, d1), PLCommon.GBSVega("C", S, K, T, R, 0, V, d1), 2);
            Assert.True(PLCommon.GBSTheta("C", S, K, T, R, 0, V, d1) < 0);
        }

        [Fact]
        public void AmericanApproximationRules()
        {
            // With a carry below the rate a call may be exercised early: worth at least the European call and its
            // exercise value.
            double american = PLCommon.BSAmericanCallApprox2002(42, 40, 0.75, 0.04, -0.04, 0.35);
            Assert.True(american >= PLCommon.GBSOption("C", 42, 40, 0.75, 0.04, -0.04, 0.35, PLCommon.D1(42, 40, 0.75, 0.04, -0.04, 0.35)));
            Assert.True(american > 2);
            // A call that is never exercised early is worth the European one.
            double european = PLCommon.GBSOption("C", S, K, T, R, R, V, PLCommon.D1(S, K, T, R, R, V));
            Assert.Equal(european, PLCommon.BSAmericanApproxOption2002("C", S, K, T, R, R, V), 8);
            // A put is worth at least the European put and its exercise value; deep in the money it is exercised.
            double put = PLCommon.BSAmericanApproxOption2002("P", 90, K, T, 0.08, 0.08, V);
            Assert.True(put >= PLCommon.GBSOption("P", 90, K, T, 0.08, 0.08, V, PLCommon.D1(90, K, T, 0.08, 0.08, V)));
            Assert.Equal(50, PLCommon.BSAmericanApproxOption2002("P", 50, K, T, 0.08, 0.08, V), 6);
        }

        [Fact]
        public void NormalDistribution()
        {
            Assert.Equal(0.5, PLCommon.normal.CDF(0), 7);
            Assert.Equal(0.975, PLCommon.normal.CDF(1.959964), 6);
            Assert.Equal(1, PLCommon.normal.CDF(double.PositiveInfinity));
            Assert.Equal(0, PLCommon.normal.CDF(double.NegativeInfinity));
            Assert.Equal(0.3989423, new NormalDist(0, 1).PDF(0), 6);
            Assert.Equal(0.8413447, new NormalDist(10, 2).CDF(12), 6);
        }
    }
}
