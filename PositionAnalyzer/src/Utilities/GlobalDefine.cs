/*
 * Holds the chart axis identifiers and the user settings path, which the static constructor builds
 * once as UserSetting.ini inside the entry assembly's folder.
 */
using I4Framework;
using System.IO;
using System.Reflection;

namespace PositionAnalyzer.Utilities
{
    internal class GlobalDefine
    {
        public const string PRIMARY_XAXIS_ID = "PrimaryXAxis";
        public const string PRIMARY_YAXIS_ID = "PrimaryYAxis";
        public const string Secondary_YAXIS_ID = "SecondaryYAxis";
        public static string USER_SETTING_PATH { get; private set; }

        static GlobalDefine()
        {
            USER_SETTING_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UserSetting.ini";
        }
    }
}
