namespace I4Framework
{
    /// <summary>
    /// The framework's shared enums and constants. A type, not a namespace: the apps name it as Define.X and import
    /// it with "using static I4Framework.Define;". Each spelling an app uses is a member of its own.
    /// </summary>
    public static class Define
    {
        /// <summary>The level a system log line is written with.</summary>
        public enum LogStatus
        {
            ERROR, DEBUG, INFO, EXCEPTION, ATTENTION, BUSSINESS, C, Critical, DEBUG_FILTER, DETAILED,
            DEVELOP, Debug, Disposed, E, ERR, Error, ErrorCode, Errors, Except, Exception, FAIL, FATAL,
            Fail, Fatal, INFORMATION, Info, Information, LOG, LOGERROR, LOGSTATUS_DEBUG, LOGSTATUS_ERROR,
            LOGTRACE, LOG_ALL, LOG_ERR, LOG_ERROR, LOG_FATAL, LOG_INFO, LOG_LEVEL_ACCOUNT, LOG_LEVEL_DEBUG,
            LOG_LEVEL_ERROR, LogErrorMessage, LogInfo, LogStatus_ERR, LogStatus_TRA, M, MSG, MessageTrace,
            NG, NONE, NORMAL, None, Normal, PMS, Processing, RESPONSE, STAT, STATUS, STATUS_DEBUG,
            STATUS_ERROR, SYSTEM, SYS_DEBUG, SYS_ERROR, Status, Status1, Status12, Success, System, TEST,
            TRACE, Trace, TraceInfo, UIERROR, Verbose, WARN, WARNING, Warn, Warning, critical, debug, error,
            info, information, log_error, log_fatal, mistake, 直接寫Log, 系統訊息, 錯誤訊息, 屬性, 錯誤, EXCPT
        }

        /// <summary>OnAccountUpdate's data kinds as the order app switches on them, each one its account filter queues
        /// (Order's ToggleButtons): 1, 31, 21, 12 as TCoreOrderService names them; the combination positions 8 and 11 (TCoreOrderService's CombPosition
        /// kinds, the "8strLog"/"11strLog" of Order's case); 9 the margin rows (TCoreOrderService's OnMarginUpdate); 10 the reply to the
        /// position reload query 10 that ends its loading; 2 the summary; 99 the report reset Order queues itself.</summary>
        public const int ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_POSITION = 8, ACCOUNT_DATA_TYPE_CLOSED_POSITION = 12,
            ACCOUNT_DATA_TYPE_EXERCISE_STATUS = 21, ACCOUNT_DATA_TYPE_GROUP_ACCOUNT = 31, ACCOUNT_DATA_TYPE_BALANCE = 9,
            ACCOUNT_DATA_TYPE_BALANCE_QUERY = 10, ACCOUNT_DATA_TYPE_SUMMARY = 2, ACCOUNT_DATA_TYPE_POSITION_QUERY = 11,
            ACCOUNT_DATA_TYPE_REPORT_RESET = 99;

        /// <summary>The order app's own failure-message ids.</summary>
        public enum SHOW_MSG_TYPE { QUERY_MARGIN, QUERY_POSITION, CLOSED_POSITION_DATA, CLOSED_POSITION_NOT_SUPPORT }

        /// <summary>GeneralQuery's platform and asset kinds, and the option-combination action the order app asks for.</summary>
        public enum TPlatform { Order_all }
        public enum TAssetType { Options }
        public enum OptCombActionType { Split }

        /// <summary>Time in force, as an order's TimeInForce holds it.</summary>
        public enum ORDTYPE { ROD = 1, IOC = 2, FOK = 3, GIS = 7 }

        /// <summary>The price kind of an order leg (OrderType2: 0 market, 1 and 3 the core's own price kinds, 4 limit).</summary>
        public enum PRC { MARKET = 0, P_CLOSE = 1, P_LIMIT = 3, LIMIT = 4 }

        /// <summary>The kind of a bus message; the receiver gets it as sent.</summary>
        public enum MessageType
        {
            Update, Data, Command, General, A, Activate, ActiveContainer, All, AppCommand, Broadcast,
            ByOthers, COMMAND, COMMON_MESSAGE, CenterChanged, CheckSymbolPickerMerge, ColumnVisible_Change,
            CommandMsg, Common, Control, CrossStructSymbol, Custom, CustomMessage, DATA, DEBUG,
            DRAW_MESSAGE, DataMessage, Delegator, DirectCall, EVENT, EVENTAGGERGATOR, Enabled, Event,
            EventAggregator, ExecProcess, ExecuteFunction, FormAndForm, FrameWork, FrameworkMessageEx,
            Function, GENERAL, GetData, GlobalMessage, Global_Action, Handle, Inside, Invoke, Local,
            LocalMessage, LocalMessageEx, LowFrequency, MESSAGEBOX, MESSAGEEX, MESSAGE_EVENT_SERVER,
            MESSAGE_TYPE_GENERAL, MSGServiceTokenProfitLossSetChanged, MSG_DATA, MTChange, Main,
            MainProcess, Message, MessageBox, MessageCenterControl, MessageEx, ModifySettingProperty, Move,
            MsgID, MsgItem3, MsgType_Notify, None, Normal, Notice, Notify, OnceForAll, OptionQuoteSheets,
            Order, OrderManager, OrderOCX, PUBLISH_SUBSCRIBE, PUZZLE_EVENT, PerformanceTimer, Port,
            PositionModule_ResetToDefault, PositionTracker_RestartCalTool, Process, ProgramExtension,
            PropertyChanged, Protocol, Public, QuoteAPI, RawBytes, Redirect, RefreshAppLayout, Relay,
            RequestData, ResourceFileChanged, SHOW_POP_WINDOW, SendCustomCommand, SendMessage,
            SendPubSubMessage, SendSheet, Send_Public, Session, Set, Signal, Strategy_Order_Manual,
            StringDate, SymbolCodeChange_S1, SyncMessage, System, System_Call_UserFunction, Systems, TOOL,
            TOOLBAR, TQuoteOrderBox, TRANSMISSION_SEND, TradePage, TradeStatusChanged, Transmit, UI_Control,
            UI_MESSAGE, UPPER, URI, UpDateGroup_EventPlatform, UpdateUI, UserDefine, UserMessage_MultiCast,
            VirtualKeyStroke, WRITE_MdiChild, Widget, WidgetMessage, Widget_Refresh, WindowMessage, Write, I3, API, SaveAppCommonProperty,
            asynchronous, cUpdateSubAppParameter, syncExecApp
        }

        /// <summary>The state an I4EventArgs reports: the shell's start steps, or a failure.</summary>
        public enum Status
        {
            OnInitializeComplete, MainWindowReady, MainWindowActived, ERROR, EXCEPTION
        }

        /// <summary>The standard dialogs the app manager shows.</summary>
        public enum DialogType
        {
            VERIFY_APP_NOT_IN_SERVICE_KEY, APP_APPDIR_READ_FAIL, APP_CONFIG_ERROR, APP_LOADING,
            APP_QUESTION_UPDATE, APP_RUNKEY_ERROR, VERIFY_APP_OVER_INSTANCED
        }

        /// <summary>Order side, as the trade API counts it (callers compare it with int fields).</summary>
        public static class SIDE
        {
            public const int BUY = 1, Buy = 1, SELL = 2, Sell = 2;
        }

        /// <summary>What a trade-alert item asks the account API to do with the entry: APPManager writes 1 to add and 3 to delete.</summary>
        public enum ACTION
        {
            LAST_OR_INSERT = 1, DELETE = 3
        }

        public enum ORDER_TYPE
        {
            Market = 1
        }

        public enum EnumSearchType
        {
            SUB_SYMBOL = 1
        }

        /// <summary>Call/put letter of an option, lower case.</summary>
        public const string CP_C_LOWER = "c";

        /// <summary>Version marks that MainWindowPostfix takes.</summary>
        public class VerMark
        {
            public static readonly VerMark Linux = new VerMark("Linux");

            private VerMark(string value)
            {
                Value = value;
            }

            public string Value { get; private set; }
        }
    }
}
