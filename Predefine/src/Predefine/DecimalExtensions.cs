namespace Predefine.Utilities
{
    /// <summary>
    /// Number conversions of the technical chart (TechnologyChart): bar prices are decimals, the chart's
    /// series take doubles.
    /// </summary>
    public static class DecimalExtensions
    {
        public static double ToDouble(this decimal value)
        {
            return (double)value;
        }
    }
}
