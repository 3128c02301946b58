/*
 * Holds fixed values shared across the module: the price scale factor for TCore, the number of
 * columns in a block, and the path of the user settings file.
 */
using System.IO;
using System.Reflection;

namespace VolCurveManager.Utilities
{
    /// <summary>
    /// 放所有常數的地方，並且命名規則要統一要看得出來是什麼東西
    /// </summary>
    internal static class GlobalDefine
    {
        /// <summary>
        /// 所有TCORE的價格都會以"價格 * 100 億"的方式傳遞回來
        /// </summary>
        public static decimal TCORE_PRICE
        {
            get
            {
                // A new decimal is returned on each read. For example, a raw price of
                // 1234500000000 divided by this value gives 123.45.
                return (decimal)10000000000;
            }
        }

        /// <summary>
        /// 整個區塊的欄位個數
        /// </summary>
        public static int COLUMN_COUNT
        {
            get
            {
                // Code that sizes or indexes per-column data relies on this fixed count of 65.
                return 65;
            }
        }

        /// <summary>
        /// 設定檔路徑
        /// </summary>
        public static string USER_SETTING_PATH { get; private set; } =
            Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UserSetting.ini";
    }
}
