namespace VolCurveManager.Models
{
    /// <summary>
    /// 希臘值資訊
    /// </summary>
    internal class GreeksInfo
    {
        /// <summary>
        /// CPIV
        /// </summary>
        public double CPIV { get; set; }

        /// <summary>
        /// 前日波動率
        /// </summary>
        public double PreImpVol { get; set; }

        /// <summary>
        /// Delta
        /// </summary>
        public double Delta { get; set; }
    }
}
