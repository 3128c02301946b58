namespace TCoreAPI
{
    /// <summary>Security types of the quote API's symbols.</summary>
    public enum TSecurityType
    {
        Stock = 1,
        Future = 2,
        Option = 3
    }

    /// <summary>Product types of orders and quotes (the quote numbers of TSecurityType; FUTOPT for futures-and-options orders).</summary>
    public enum ProdType
    {
        STOCK = 1,
        FUTURES = 2,
        OPTION = 3,
        FUTOPT = 4
    }

    public enum Side
    {
        Buy = 1,
        Sell = 2
    }

    /// <summary>Time in force of the trade API's orders.</summary>
    public enum TimeInForceType
    {
        ROD = 1,
        IOC = 2,
        FOK = 3,
        GTC,
        GTD,
        OPG,
        GIS,
        TFXQ,
        Days
    }

    /// <summary>Position effects (open/close kinds) of the trade API's orders and reports.</summary>
    public enum PositionEffectType
    {
        Open,
        Close,
        CoveredClose,
        CoveredOpen,
        Unknown,
        Exchange,
        CloseToday,
        CloseYesterday,
        ForceClose,
        CloseYest,
        CloseSurp,
        CoCo,
        AutoClose,
        CloseYest_forHKATS,
        CloseYest_forHKATS_then_Open
    }

    /// <summary>INI files the program keeps its settings in.</summary>
    public enum IniSet
    {
        /// <summary>The program-wide settings file, &lt;AppGlobalRootPath&gt;Global.ini.</summary>
        Global
    }
}

namespace TCoreAPI.Enums
{
    /// <summary>Message types of the quote API's command callback: 2 the connection state, as NewOrderBox, APPManager, OptionTrader and ChartSetting read it.</summary>
    public enum TCoreQuoteDLLEventType
    {
        EVT_CONNECTIONSTATUS = 2,
        EVT_DATASERVICE = 1
    }

    /// <summary>Message codes of the quote API's command callback (-1: the core refused or lost the connection).</summary>
    public enum TCoreQuoteDLLEventCode
    {
        CMD_CONNECTED = 1,
        CMD_DISCONNETED = -1,
        CMD_SERIES_RESTORE = 2
    }

    /// <summary>Data types of the quote API's data callbacks.</summary>
    public enum TCoreQuoteDLLDataType
    {
        EVT_QUOTE = 1,
        EVT_GREEKS = 6,
        EVT_TRAN_QUOTE = 20
    }

    /// <summary>Security types of the quote API's data.</summary>
    public enum TCoreQuoteDLLSymbolType
    {
        EVT_STOCK = 1,
        EVT_FUTURE = 2,
        EVT_OPTIONS = 3
    }
}
