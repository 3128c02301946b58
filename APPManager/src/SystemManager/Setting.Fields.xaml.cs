/*
 * Holds the static state of the Setting control: the user settings file path, a reference to the
 * single instance, lookup tables for offsets and order security items, the alert texts, delays,
 * sound player and timer, the permission flags, and a flags enum of execution states. Every member
 * is static, so the values are shared across the process rather than held per control.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Built by plain string concatenation, so AppGlobalRootPath must end with a path separator
        /// for the file to sit inside that folder.
        /// </summary>
        private static string user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";
        public static Setting self = null; //單一實體

        #region 變數
        public static Dictionary<string, double> systemSetting_offset = new Dictionary<string, double>();
        public static Dictionary<string, List<TCTradeAdvAPILib.OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<string, List<TCTradeAdvAPILib.OrderSecurityItem>>();        
        /// <summary>
        /// Read only once, when the type is first initialized, and falls back to "0" when no stored
        /// value exists.
        /// </summary>
        private static string ShowSetting_TradeAlertOpenLimit = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertOpenLimit", "0", false);
        public static bool flag_abort_db_move = false;
        #endregion

        #region 報價系統 (即時行情) 快捷鍵 & 警示通知
        private static string AlertAllCum = ""; //成功全成交
        private static string AlertPartCum = ""; //成功部份成交
        private static string AlertAllCumSound = ""; //成功全成交音效通知
        private static string AlertOrderFail = ""; //失敗
        private static string AlertOrderFailSound = ""; //失敗音效通知
        private static string AlertOrderSuccess = ""; //成功
        private static string AlertOrderSuccessSound = ""; //成功音效通知
        private static string AlertOrderNoResponse = ""; //委託無回應
        private static int AlertOrderNoResponseTime = 0;
        private static string AlertMarketNoResponse = ""; //行情無更新
        private static int AlertMarketNoResponseTime = 0;
        // 系統通知4 系統提示內容
        private static string AlertMessage = "";
        private static int AlertMessageTime = 0;
        private static string AlertMessageSound = "";
        private static string AlertMessageSoundFile = "";
        /// <summary>
        /// Stays null until a player is created.
        /// </summary>
        private static SoundPlayer soundPlayer_quoteAlert = null;
        /// <summary>
        /// Stays null until a timer is created.
        /// </summary>
        private static Timer quoteAlertTimer = null;        
        #endregion

        #region 帳密設定 OR 登入後換密碼
        public static bool waiting_get_orderSecurity = false;
        public static bool is_COMMAND_MSG_PERMISSION_READY = false;
        #endregion

        #region ES_CONTINUOUS
        /// <summary>
        /// Flags lets the values be OR-combined. For example, ES_CONTINUOUS | ES_SYSTEM_REQUIRED
        /// gives 0x80000001.
        /// </summary>
        [Flags]
        private enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            /// <summary>
            /// This value needs the uint base type because 0x80000000 is above int.MaxValue.
            /// </summary>
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001,
        }
        #endregion
    }
}
