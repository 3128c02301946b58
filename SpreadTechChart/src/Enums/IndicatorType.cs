using System;
using System.ServiceModel;

namespace SpreadTechChart.Enums
{
    /// <summary>
    /// Enum,想檢視的指標
    /// </summary>
    public enum IndicatorType
    {
        /// <summary>
        /// K線圖
        /// </summary>
        Price = 0,
        /// <summary>
        /// 成交量
        /// </summary>
        VOL,
        /// <summary>
        /// SMA均線
        /// </summary>
        SMA,
        /// <summary>
        /// EMA均線
        /// </summary>
        EMA,
        /// <summary>
        /// BOLL布林通道
        /// </summary>
        BOLL,
        /// <summary>
        /// MACD異同移動平均線
        /// </summary>
        MACD,
        /// <summary>
        /// DMI趨向指標
        /// </summary>
        DMI,
        /// <summary>
        /// RSI相對強弱
        /// </summary>
        RSI,
        /// <summary>
        /// SKD隨機指標
        /// </summary>
        SKD,
        /// <summary>
        /// ATM_IV歷史波動率
        /// </summary>
        ATM_IV,
        /// <summary>
        /// 認售權未平倉比
        /// </summary>
        OI_PC_Ratio,
        /// <summary>
        /// 認售權成交比
        /// </summary>
        Volume_PC_Ratio,
    }
}
