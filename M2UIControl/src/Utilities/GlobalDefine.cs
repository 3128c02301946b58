using SciChart.Charting.Visuals.Axes;
using System.Windows;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// 全局常數
    /// </summary>
    public static class GlobalDefine
    {
        /// <summary>
        /// 主要 Y 軸名稱識別字串
        /// </summary>
        public const string PrimaryAxisId = "PrimaryAxis";

        /// <summary>
        /// 次要 Y 軸名稱識別字串
        /// </summary>
        public const string SecondaryAxisId = "SecondaryAxis";

        /// <summary>
        /// Static, so every chart in the process shares one quote service. It is null until
        /// something assigns it.
        /// </summary>
        internal static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService;

        /// <summary>
        /// 年份驗證使用的常數
        /// </summary>
        public const int VALID_YEAR = 2000;

    }
}
