using System;
using static I4Framework.Define;

namespace FlashOrderBox
{
    // The order-box codes the ladder views cast to int, as the views use them
    // (side 1 is buy and 2 is sell, as the views' comments say; time in force as the order
    // service numbers it).

    /// <summary>Side of an order: 1 buy, 2 sell.</summary>
    public enum SideType { Buy = 1, Sell = 2 }

    /// <summary>Buy/sell code of a spread order leg: 1 buy, 2 sell.</summary>
    public enum BS_Code { Buy = 1, Sell = 2 }

    /// <summary>Side of a ladder click: 1 buy, 2 sell.</summary>
    public enum TradeType { Buy = 1, Sell = 2 }

    /// <summary>Ladder column clicked: the bid column buys, the ask column sells.</summary>
    public enum OrderBookSide { Bid = 1, Ask = 2 }

    /// <summary>Side of the report window that was opened (nRpSide): 1 the buy colour, 2 the sell colour.</summary>
    public enum OrderBookRpSide { Default = 0, BidReport = 1, AskReport = 2 }

    /// <summary>Order type of a ladder order sent at a clicked price: a limit order (OrderType.Limit).</summary>
    public enum AskOrBid { Bid = 2 }

    /// <summary>The price a stop order triggers on.</summary>
    public enum StopPriceTypeSetting { Trade = 0, Up = 1, Down = 2 }

    /// <summary>Trailing kinds of an order setting.</summary>
    public enum TrailingType { Abosolute = 0, Limit = 1, StopPrice = 2, Both = 3, PriceCanTrailing = 4, QuantityCanTrailing = 5, QuantityPriceCanTrailing = 6 }

    /// <summary>Which quote price a touch order watches.</summary>
    public enum TouchField { Price1 = 1, Price2 = 2, Price3 = 3 }

    /// <summary>How an order is split when sent.</summary>
    public enum DiscloseType { Default = 0, Sliced = 1, Iceberg = 2, Random = 3 }

    /// <summary>Colour code of the ladder's centre line (QuoteDataViewModel.Color_*).</summary>
    public enum CenterLineColor { Normal = 0, Price = 1, TradePrice = 2 }

    /// <summary>Time in force of a futures order, as the order service numbers it.</summary>
    public enum FutureORD_TIF { ROD = 1, IOC = 2, FOK = 3, GTC = 4, GTD = 5, OPG = 6, GIS = 7, TFXQ = 9 }

    /// <summary>Position effect of a futures order.</summary>
    public enum FutureORD_PosEffect { New = 0 }

    /// <summary>Order type codes of the order setting (OrderSetting.OrderType), numbered as the order
    /// service's OrderType; the trailing kinds are its TrailingLimit, TrailingStop and TrailingStopLimit.</summary>
    public enum TypeCode { Market = 1, Limit = 2, Stop = 3, StopLimit = 4, StopTrailing = 11, LimitTrailing = 12, StopLoseTrailing = 13, JoinMarket = 34 }

    /// <summary>Spread order kinds (OrderData.SpreadType).</summary>
    public static class SpreadType
    {
        public const int IMMEDIATE = 1;
    }

    /// <summary>System-log code of the order box; it logs at the debug level.</summary>
    public enum FlashOrderBoxLog : uint { LOG_FO_MOptsF = (uint)LogStatus.DEBUG }

    /// <summary>
    /// Colour codes of the Lite ladder's cells (QuoteDataViewModel.Color_*), the numbers the full box
    /// sets in the same places (FlashOrderBoxView.BidAskAndSubscription.xaml.cs).
    /// </summary>
    public enum gridColorIndex
    {
        gci_PriceAsk = 1,
        gci_PriceLast = 2,
        gci_PriceBid = 3,
        gci_PriceAskHighlight = 11,
        gci_PriceBidHighlight = 12,
        gci_PriceSplit = 16,
        gci_PriceGridAskTotal = 18,
        gci_PriceGridBidTotal = 19,
        gci_PriceDefaultBack = 42,
        gci_PriceMidOrderBack = 43,
        gci_PriceHigh = 91,
        gci_PriceLow = 92,
        gci_PriceLongOpen = gci_PriceBid,
        gci_PriceShortOpen = gci_PriceAsk,
    }

    /// <summary>Price-change kinds of a cell, read by the FG and BG colour converters.</summary>
    public enum OptionTrader_CellType { Par = 0, Up = 1, Down = 2, UpperLimit = 3, LowerLimit = 4 }

    /// <summary>Time helpers of the order box.</summary>
    public static class DateTimeExtensions
    {
        /// <summary>The time of day as HHmmss, so orders sent in the same second share one value.</summary>
        public static int ToIntTime(this DateTime time)
        {
            return time.Hour * 10000 + time.Minute * 100 + time.Second;
        }
    }
}
