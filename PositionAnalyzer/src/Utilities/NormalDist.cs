using System;

namespace PositionAnalyzer.Utilities
{
    /// <summary>A normal distribution of the given mean and standard deviation (the break-even search uses N(0,1)).</summary>
    public class NormalDist
    {
        private readonly double m_dMean;
        private readonly double m_dSd;

        public NormalDist(double mean, double sd)
        {
            m_dMean = mean;
            m_dSd = sd;
        }

        /// <summary>The cumulative probability below x (Abramowitz-Stegun 26.2.17, error below 7.5e-8).</summary>
        public double CDF(double x)
        {
            double z = (x - m_dMean) / m_dSd;
            double t = 1 / (1 + 0.2316419 * Math.Abs(z));
            double poly = t * (0.319381530 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
            double upper = Math.Exp(-z * z / 2) / Math.Sqrt(2 * Math.PI) * poly;
            return z >= 0 ? 1 - upper : upper;
        }
    }
}
