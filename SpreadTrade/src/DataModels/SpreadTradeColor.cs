namespace SpreadTrade.DataModels
{
    /// <summary>
    /// Colour codes of the ladder's order columns (Color_OrderBack, Color_OrderBackBid/Ask): a working
    /// buy, a working sell, an empty row at the traded price and any other empty row.
    /// </summary>
    public enum SpreadTradeColor
    {
        NoOrderBackground = 0,
        Buy = 3,
        Sell = 1,
        LowOrderBackground = 2,
    }

    /// <summary>
    /// Colour codes of the ladder's text and quantity cells. The bid, ask and their T columns take the
    /// codes a new row starts with (ResetData: Color_Bid 3, Color_Ask 1, Color_TBid 19, Color_TAsk 18).
    /// </summary>
    public enum ESpreadTradeColor
    {
        CAskText = 1,
        CBidText = 3,
        CBestText = 11,
        CBestText2 = 12,
        CTAskText = 18,
        CTBidText = 19,
        CTAskText2 = 80,
        CTBidText2 = 81,
        COrderColor = 0,
        COrderActiveColor = 79,
        CBidQtyBg = 42,
        CAskQtyBg = 43,
        CBidQtyBgBest = 91,
        CAskQtyBgBest = 92,
    }

    /// <summary>
    /// Colour codes a cleared ladder row returns to.
    /// </summary>
    public enum eColor
    {
        DefaultValue = 0,
        OCOBidClear = 42,
        OCOAskClear = 43,
    }
}
