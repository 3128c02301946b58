namespace TechChart.Models
{
    /// <summary>
    /// One K bar (candle): open, high, low and close, with the base Value carrying the volume.
    /// The same as SpreadTechChart.Models.KDataModel.
    /// </summary>
    public class KDataModel : DataModel
    {
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        /// <summary>The running day volume at this bar; a bar's volume is the difference of two.</summary>
        public long TotalVolume { get; set; }

        /// <summary>
        /// All four prices start as NaN so a bar that was never filled can be told apart from one
        /// with zero prices.
        /// </summary>
        public KDataModel()
        {
            Open = double.NaN;
            High = double.NaN;
            Low = double.NaN;
            Close = double.NaN;
        }

        /// <summary>
        /// A copy, so a merged bar can be edited without changing the source bar.
        /// </summary>
        public KDataModel Clone()
        {
            return (KDataModel)MemberwiseClone();
        }
    }
}
