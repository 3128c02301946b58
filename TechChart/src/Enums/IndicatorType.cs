/*
 * Kinds of chart indicator, ranging from the price series and volume through averages and
 * oscillators to option-related measures. Each Description attribute holds the display text, and
 * for some members that text names two series.
 */
using System.ComponentModel;

namespace TechChart.Enums
{
    public enum IndicatorType
    {
        [Description("一般")]
        Price,
        [Description("Volume")]
        Vol,

        [Description("轉折")]
        Sma,
        [Description("趨勢")]
        Ema,
        [Description("布林通道")]
        Boll,
        [Description("MACD")]
        Macd,
        [Description("動向")]
        Dmi,
        [Description("RSI")]
        Rsi,
        [Description("KD")]
        Skd,
        [Description("ATM IV")]
        Atm_iv,

        [Description("OI_PC")]
        Oi_pc_ratio,
        [Description("Volume_PC")]
        Volume_pc_ratio,

        /// <summary>
        /// Several Descriptions list two comma-separated names, such as ATM IV with STD.TV here,
        /// while Pskew and Ptail carry only one.
        /// </summary>
        [Description("ATM IV, STD.TV")]
        Atm_std_tv,
        [Description("C_skew, P_skew")]
        Cskew,
        [Description("Pskew")]
        Pskew,
        [Description("C_tail, P_tail")]
        Ctail,
        [Description("Ptail")]
        Ptail,
        [Description("Fixed_Income_Vol")]
        Fiv,
        [Description("Spread")]
        Spread,

        [Description("RV")]
        RV,
        [Description("HV")]
        HV,
    }
}
