// Constants the app manager compares the trading core's command messages and its own settings with. The
// trading core's numeric codes are not given here: the values below are the ones the code itself
// uses where it shows them (MainContent.MenuClick feeds (2, 11) as a connect-lost message; App_TradeAccountUpdate is
// published with 1 elsewhere; LoginType "0"/"1" are the LoginType property values written for Trade/Mobile);
// the others are numbered in order.
namespace APPManager
{
    public enum TCoreCommandMsgType { COMMAND_MSG_SYSTEM = 0, COMMAND_MSG_CATEGORY = 1, COMMAND_MSG_ERROR = 2, COMMAND_MSG_TRADEALERT = 3 }

    public enum TCoreCommandStatus { COMMAND_STATUS_API_NOT_READY = 1 }

    public enum TCoreCommandSystem { COMMAND_SYS_TCORE_ONLINE = 1, COMMAND_SYS_TCORE_OFFLINE = 2 }

    public enum TCoreCommandTradeAlert { COMMAND_ALERT_DELETE = 1 }

    public static class TCoreDefineConstant
    {
        public const int ICMDMSGTYPE = 2;
        public const int CMDMSGTYPE_CONNECT_LOST = 11;
    }

    public static class TradeAccountConnect
    {
        public enum ConnectError { ERROR_CODE_SERVER_ERROR = 1 }
    }

    /// <summary>Setting keys of the login.</summary>
    public static class CommonConstants
    {
        public const string Guest = "Guest";
        public const string MemberPwd2 = "MemberPwd2";
        public const string TACServerName = "TACServerName";
        // The SIM login's LoginMCPRO value: the one after the four Common.MemberData lists (0 quote ... 3 quick order).
        public const int LOGIN_SIM = 4;
    }

    /// <summary>Coded dialog types of the app manager (DialogWindow(int) shows resource TCoreAPI.DialogWindow.&lt;code&gt;): kNNN is code NNN.</summary>
    public static class APPM
    {
        public const int k110 = 110;
    }

    public static class Const
    {
        public const int V1_PARM = 1;
    }

    public static class QUOTE
    {
        public static class QUERYTYPE
        {
            public const int QUERY_ACCOUNT = 1;
        }
    }

    public static partial class Common
    {
        /// <summary>The login kinds (loginType): the LoginType property is written as "0" for Trade and "1" for Mobile.</summary>
        public static class LoginType
        {
            public const int Trade = 0;
            public const int Mobile = 1;
        }
    }
}

namespace APPManager.SystemManager
{
    public partial class ConnectionWindow
    {
        /// <summary>ConnectionData.Status beyond 0 (disconnected), 1 (connecting) and 2 (connected), which ConnectionWindow's comments give.</summary>
        public enum ConnectionStatus { AskingForPermission = 3 }
    }
}
