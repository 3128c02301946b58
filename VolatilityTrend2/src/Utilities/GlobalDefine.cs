/*
 * Shared constants: string keys for the PIV25, PSkew, CIV25, CSkew, PTail, CTail and D25 series,
 * fixed counts and limits, and the settings file path.
 */
using System.Reflection;
using System.IO;

namespace VolatilityTrend2.Utilities
{
    public static class GlobalDefine
    {
        #region 固定資料
        public const string PIV25_KEY = "PIV25";
        public const string PSKEW_KEY = "PSkew";
        public const string CIV25_KEY = "CIV25";
        public const string CSKEW_KEY = "CSkew";
        public const string PTAIL_KEY = "PTail";
        public const string CTAIL_KEY = "CTail";
        public const string D25CSTD_KEY = "D25CSTD";
        public const string D25PSTD_KEY = "D25PSTD";
        public const string D25CSTDTV_KEY = "D25CSTDTV";
        public const string D25PSTDTV_KEY = "D25PSTDTV";
        public const decimal TCORE_PRICE = 10000000000m;
        public const int COLUMN_COUNT = 87;
        public const int CHART_COUNT = 18;

        public const int VALID_YEAR = 2000;
        /// <summary>
        /// Resolved once, when the class is first used, as UserSetting.ini in the entry
        /// executable's folder. The private setter leaves only this class able to change it.
        /// </summary>
        public static string USER_SETTING_PATH { get; private set; } = $@"{Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)}\UserSetting.ini";
        public const int MIN_DATA_DAYS = 30;
        public const int SEC_DATA_DAYS = 5;
        #endregion
    }
}
