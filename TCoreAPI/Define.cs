// The trading core's constants. Define is a namespace here (callers write TCoreAPI.Define.X or
// "using TCoreAPI.Define;"), so that the framework's type I4Framework.Define keeps its short name
// in files that import both libraries.
namespace TCoreAPI.Define
{
    /// <summary>Security types of the quote API's data.</summary>
    public enum TWUFOPSecurityType
    {
        STOCK = 1,
        FUTURE = 2,
        OPTION = 3,
        INDEX = 4
    }

    public enum SecurityType
    {
        Stock = TWUFOPSecurityType.STOCK,
        Future = TWUFOPSecurityType.FUTURE,
        Option = TWUFOPSecurityType.OPTION
    }

    /// <summary>Kinds of symbol look-up.</summary>
    public enum TWUFOPLookupType
    {
        CONTRACT_SYMBOL = 0
    }

    /// <summary>Data types of the quote API's subscriptions and data callbacks.</summary>
    public enum TWUFOPMessageStruct
    {
        QTDATA_QUOTE_NOCHECK = 1,
        DATA_GREEK = 6,
        DATA_USEDEF_QUOTE = 20
    }

    /// <summary>Message types of the quote API's command callback: 2 carries the connection state (code 1 connected, 0
    /// disconnected), as the handlers of NewOrderBox, APPManager, OptionTrader and ChartSetting read it.</summary>
    public enum TopicMsgType
    {
        Type_OnCommand = 2
    }

    /// <summary>Kinds used by the order parts' windows, exports and topics.</summary>
    public static class Definition
    {
        /// <summary>Kinds of the order box window.</summary>
        public enum WindowType
        {
            OrderBox = 0,
            CloseBox = 1,
            CoveredBox = 2
        }

        /// <summary>Data types of the quote API's quote callback.</summary>
        public enum QuoteDataType
        {
            Quote = 1,
            OptionGreeks = 6
        }

        /// <summary>Topics published to the core.</summary>
        public enum TopicType
        {
            TT_OPEN_CHART = 0
        }

        public enum GroupMode
        {
            GroupMode_Position = 0
        }

        public enum ExportMode
        {
            ExportMod_Combination = 0
        }
    }

    /// <summary>Codes of the quote API's channel-info messages (-1: the core refused or lost the connection).</summary>
    public enum TCoreCMD
    {
        Connected = 1,
        Disconnected = -1,
        ClearSymbolQuote = 3
    }
}

namespace TCoreAPI
{
    /// <summary>Types and codes of the quote API's command messages.</summary>
    public static class CommandMessage
    {
        public enum ErrorType
        {
            CONNECTION = 0
        }

        public enum ConnectionMsgCode
        {
            CONNECTED = 1,
            DISCONNECTED = -1
        }
    }
}
