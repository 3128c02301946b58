namespace OptionSkew.Enums
{
    /// <summary>Which options a smile line draws; OTM joins puts below and calls above the underlying.</summary>
    public enum OptionType
    {
        Call,
        Put,
        Both,
        OTM,
        All
    }

    /// <summary>Price a custom smile line reads (text "OptionSkew.PriceType.{name}").</summary>
    public enum PriceType
    {
        Bid,
        Mid,
        Ask
    }

    /// <summary>X axis of the skew chart; StandardStrike is index 3 of CB_SkewTypeIndex.</summary>
    public enum SkewType
    {
        Strike,
        Time,
        Delta,
        StandardStrike
    }

    public enum CallPutType
    {
        Call,
        Put
    }

    /// <summary>Y value drawn: mid IV, call/put IV, delta or theta.</summary>
    public enum DisplayDataType
    {
        MIV,
        CPIV,
        Delta,
        Theta
    }

    /// <summary>Yesterday's IV line source.</summary>
    public enum ShowYIVType
    {
        PreImpVol,
        YCloseImpVol
    }

    /// <summary>Delta window of the delta skew (bound to a combo box index through DeltaRangeConverter).</summary>
    public enum DeltaRange
    {
        Five_To_NinetyFive,
        Ten_To_Ninety,
        Fifteen_To_EightyFive,
        TwentyFive_To_SeventyFive,
        ThirtyFive_To_SixtyFive
    }

    public enum ThemeColor
    {
        Dark = 0,
        Light = 1
    }
}
