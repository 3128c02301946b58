/*
 * Candle record that adds open, high, low and close prices to the time/value record, all set to
 * NaN so prices that were never set read as missing rather than zero.
 */
namespace SpreadTechChart.Models
{
    /// <summary>
    /// K线数据结构
    /// </summary>
    public class KDataModel : DataModel
    {
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }

        public KDataModel()
        {
            Open = double.NaN;
            High = double.NaN;
            Low = double.NaN;
            Close = double.NaN;
        }
    }
}
