/*
 * Categories of data, named K, ATM_IV, PC_Ratio, Greeks, RV and HV, each with Description display
 * text.
 */
using System.ComponentModel;

namespace TechChart.Enums
{
    public enum SubDataType
    {
        [Description("K線資料")]
        K,
        [Description("ATM IV")]
        ATM_IV,
        [Description("P/C ratios")]
        PC_Ratio,
        [Description("希臘字母")]
        Greeks,
        [Description("已實現波動率")]
        RV,
        [Description("歷史波動率")]
        HV,
    }
}
