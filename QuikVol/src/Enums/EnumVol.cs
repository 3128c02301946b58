/*
 * Enums for the option-mode popup, the IVType entries, the theme and template item kinds; ModeEnum
 * numbers start at 3.
 */
using System.ComponentModel;
namespace QuikVol.Enums
{
    /// <summary>
    /// 選項模式彈出視窗
    /// </summary>
    public enum ModeEnum
    {
        /// <summary>
        /// Each Description repeats its member's own value as text; keep them in step.
        /// </summary>
        [Description("3")]
        跨式組合權利金跨月比較分析 = 3,

        [Description("4")]
        平值隱含波動率走勢圖 = 4,

        [Description("5")]
        跨式時間價值走勢圖 = 5,

        [Description("6")]
        期權參考標的走勢圖 = 6,
    }

    public enum IVType
    {
        /// <summary>
        /// Values count up from 0 in declared order, so inserting a member shifts every later
        /// value.
        /// </summary>
        ATM,
        CIV10D,
        CIV25D,
        PIV10D,
        PIV25D,
        CRIV1,
        CRIV2,
        CIIV1,
        CIIV2,
        CIIV3,
        PRIV1,
        PRIV2,
        PIIV1,
        PIIV2,
        PIIV3,
        波動率
    }

    public enum ThemeColor
    {
        Dark,
        Light,
    }

    internal enum TemplateItemType
    {
        None,
        Global,
        Chart,
        Indicator,
    }
}
