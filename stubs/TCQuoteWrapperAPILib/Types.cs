// Stand-in for the trading core's COM API (interop library TCQuoteWrapperAPILib): the broker's servers behind it can't be had,
// so it keeps in memory what the program sends and raises the events the program listens for from that input.
using System;
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
    public partial class TCQuoteAPIEx { }
    public partial class QuoteDataOption { }
    public partial class QuoteDataFuture { }
    public partial class QuoteDataStock { }
    [ComVisible(true), Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")]
    public partial class DataParameters { }
    public partial class OptionGreeks { }
    public partial class qdOptionGreeks { }
    public partial class UsedefQuote { }
    public partial class TimeAndSales { }
    [ComVisible(true), Guid("36180946-1A4F-43F0-8621-E232E6A78ED4")]
    public partial class TimeAndSalesItem { }
    public partial class TechanicalAnalysis { }
    public partial class TechanicalAnalysisItem { }
    public partial class PriceByVolume { }
    [ComVisible(true), Guid("43480A74-349B-4CAB-9416-BEF0932BF3CD")]
    public partial class PriceByVolumeItem { }
    public partial class GeneralData { }
    public enum DS_DATA_TYPE { QUOTE = 1 }
    public enum DataType { QUOTE = 1, DATA_MARKET = 1, GREEKS = 6, DATA_GREEKS = 6, DATA_USEDEF_QUOTE = 20 }
    public enum USEDEF_QUOTE_DATA_INDEX { uqINDEX_UQKEY, uqINDEX_RTHV20, uqINDEX_IVMA5, uqINDEX_IVMA10, uqINDEX_IVMA20, uqINDEX_VIXMA3, uqINDEX_VIXMA5, uqINDEX_VIXMA10 }
    public enum TORDERSIDE { TORDER_SIDE_BUY = 1, TORDER_SIDE_SELL = 2 }
    public enum TORDERTYPE { TORDER_TYPE_MARKET = 1 }
    public enum SecurityType { SECTYPE_STOCK = 1, SECTYPE_FUTURE = 2, SECTYPE_IDX_NORMAL = 4 }
    public enum SECURITY_TYPE { SECURITY_TYPE_OPTION = 3 }
    public enum QUOTE_DATA_OPTION { RecSeqNo, BreakRefPrice }
    public enum EnumTCQuoteOption { PermanentConnection, CheckHeartBeat }
    public enum DATA_BINARY { DATA_TYPE_REALTIME = 1, DATA_OPTION_GREEKS = 6 }
    public enum CmdOpChannelInfoType { CMD_DATA_CONNECTED = 1, CMD_DATA_INIT_DONE = 2 }
    public enum TCQuoteDataType { QUOTE_DATA_NOTIFY }
    public enum CommandMsgType { BASIC, CMD_OP_CHANNEL_INFO }
}

namespace TC
{
    /// <summary>The quote query kinds SubQuote takes, as data types: Tick is the trade (time and sale) data.</summary>
    public enum QuoteQueryType { Tick = 1 }

    /// <summary>OnQuoteData's symbol type of an option contract (= SECURITY_TYPE_OPTION).</summary>
    public enum TCSYMBOLTYPE { TC_OPTIONCONTRACT = 3 }
}
