// Stand-in for the trading core's COM API (interop library TCTradeWrapperAPILib): the broker's servers behind it can't be had,
// so it keeps in memory what the program sends and raises the events the program listens for from that input.
using System;
using System.Runtime.InteropServices;

namespace TCTradeWrapperAPILib
{
    public partial class CTCTradeAPIEx { }
    [ComVisible(true), Guid("758B63D4-D8C9-492B-AB2B-A1014AAC1FA3")]
    public partial class ADIAccount { }
    [ComVisible(true), Guid("D5F1627F-0150-45C4-86EB-6FAAC952775C")]
    public partial class ADIPosition { }
    [ComVisible(true), Guid("000F4D92-9D84-4B59-AFEF-8EBCDE144D36")]
    public partial class ADIMargin { }
    [ComVisible(true), Guid("8823D1F7-95BF-47C2-B576-F3C9AB38F610")]
    public partial class ADIExerciseStatus { }
    public partial class ADIFutureClosedPosition { }
    [ComVisible(true), Guid("6E586DA2-9AA7-48DA-83EB-510F61E3CBB9")]
    public partial class adiPositionTracker { }
    [ComVisible(true), Guid("461286A0-EC62-47C9-B93D-9CBED37194ED")]
    public partial class adiCombinationOrderItem { }
    [ComVisible(true), Guid("C4D0CDB7-8F21-4752-AF97-025ADC7B7FD9")]
    public partial class RPTExecutionReport { }
    [ComVisible(true), Guid("597B9AE7-55D3-48B4-92F0-12840541C8C7")]
    public partial class RPTReports { }
    public class RPTReportsClass : RPTReports { }
    public partial class RptFilledOrder { }
    public partial class RptSpreadOrder { }
    [ComVisible(true), Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607")]
    public partial class NOPFutOpt { }
    [ComVisible(true), Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9")]
    public partial class NOPStock { }
    public partial class NOPReplaceOrder { }
    [ComVisible(true), Guid("5782D96A-C1EB-4B76-B890-3BB7830A71D4")]
    public partial class adiBankItem { }
    [ComVisible(true), Guid("89EE20A3-4802-4733-924D-477994292BC3")]
    public partial class adiBankTransfer { }
    [ComVisible(true), Guid("26513241-B185-4848-BB11-74A81195C5E0")]
    public partial class nopBankFutTransfer { }
    /// <summary>The account view of an ADIAccount.</summary>
    public interface adiAccountItem
    {
        string Account { get; }
        string BrokerID { get; }
        string GetStringItem(object a0);
    }
    public partial class ADIAccount : adiAccountItem { }
    public enum eTCReportExecType { NormalNew = 0, Cum = 1, Canceled = 4, Cancel = 6, Rejected = 8, Submitted = 10, SubNew = 11, Receiving = 12, NormalCanceled = 13 }
    public enum eTCReportCategory { NormalReport }
    public enum NOPFutOptTimeInForceConstants { TCNOPFUTOPTTIMEINFORCE_ROD = 1, TCNOPFUTOPTTIMEINFORCE_IOC = 2, TCNOPFUTOPTTIMEINFORCE_FOK = 3 }
    public enum NOPStockTimeInForceConstants { TCNOPSTOCKTIMEINFORCE_ROD = 1, TCNOPSTOCKTIMEINFORCE_IOC = 2, TCNOPSTOCKTIMEINFORCE_FOK = 3 }
    public enum PositionEffect { New, Close, CoveredOption, Expire, LongExercise, ShortExercise }
    public enum NOPSide { TCNOPSIDE_BUY = 1, TCNOPSIDE_SELL = 2 }
    public enum NOPServices { TCNOPSERVICES_NEW_ORDER2_STOCK = 1, TCNOPSERVICES_NEW_ORDER2_STOCKFUTURE = 2 }
    public enum enum_OrderType { otMarket = 1, otLimit = 2, otHit = 10, otJoin = 11, otMarketWith5 = 22, otMarketWithLeftOverAsLimit = 24 }
    public enum AccountSummaryReportDataType { llReportQty_BuySell_AndNewPending, llReportQty_TimeSeqPos }
    public enum TM_CallBackType { cbt_SPOrderReport }
    /// <summary>Order kinds, position effects and message kinds of the order requests and of OnCommandMsg that Order names. Few
    /// numbers are known: where a name matches one the stand-in already uses, the same number, else the stand-in's own.</summary>
    public enum NOP10OrderType { MARKET = 1, FOK_OR_LIMIT, FAK_OR_LIMIT, LIMITCHASE, MIT, STOP_LOSS_LIMIT }
    public enum NOP10AlgoUsageConstants { DEFAULT = 0 }
    public enum NOP10OrderPositionEffect { COMMON_CLOSE = 1 }
    public enum NOP50OrderPositionEffect { DAYTRADE_CLOSE = 6 }
    public enum TC_ComplexOrderType { cotSlicedMarket, cotSlicedLimit, cotDmaMarket, cotDmaLimit, cotPov, cotIceberg }
    public enum TC_OrderMessageType { omtNewRequest_STK = 1, omtNewRequest_FUT_OPT = 9 }
    public enum enum_PosEffect { pefClose = 1 }
    public enum enum_SlicedType { stNone = 0 }
    /// <summary>The trade API's OnCommandMsg type and code of a completed login (the refused login is type 0, code -1).</summary>
    public enum CommandMsgType { BASIC = 0 }
    public enum CommandMsgBasic { LOGIN_OK = 1 }
    /// <summary>Kinds of account data (OnAccountUpdate's type, QueryAccountData's and GeneralQuery's data type), one table with
    /// I4Framework.Define's: 1, 3, 5 and 13 as FutureMarginTransfer logs them (5 also TCoreOrderService's and Order's margin query); the rest have no known
    /// number and take ones no caller uses for another kind.</summary>
    public enum ACCOUNT_DATA_TYPE
    {
        ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_MARGIN = 5, ACCOUNT_DATA_TYPE_MARGIN_LIST = 4, ACCOUNT_DATA_TYPE_BANK = 3,
        ACCOUNT_DATA_TYPE_BANKTRANSFER = 13, ACCOUNT_DATA_TYPE_TRANSPORTSTATE = 16, ACCOUNT_DATA_TYPE_COMMANDMSG = 17,
        ACCOUNT_DATA_TYPE_SYSTEMSTATE = 18, ACCOUNT_DATA_TYPE_UI_EVENT = 19
    }
    /// <summary>OnCommandMsg's message type and code of the trading environment's state (the refused login is type 0).</summary>
    public enum DATA_SYSTEMSTATE_TYPE { SYSTEM_DATA_STATE_TYPE_INFO = 1 }
    public enum SYSTEM_DATA_STATE_CODE { SYSTEM_DATA_STATE_CODE_ENV_DISCONNECT = 0, SYSTEM_DATA_STATE_CODE_ENV_CONNECTED = 1 }
}
