/*
 * Builds the path of UserSetting.ini in the entry assembly's folder once, in the static
 * constructor.
 */
using System.IO;
using System.Reflection;

namespace OptionSkew.Utilities
{
    internal static class GlobalDefine
    {
        /// <summary>
        /// 用戶設定值檔案路徑
        /// </summary>
        public static string USER_SETTING_PATH { get; private set; }

        static GlobalDefine()
        {
            USER_SETTING_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UserSetting.ini";
        }
    }
}
