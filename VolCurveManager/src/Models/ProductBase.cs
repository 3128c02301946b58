using VolCurveManager.Enums;
using VolCurveManager.Utilities;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 產品的基礎資訊
    /// </summary>
    public class ProductBase
    {
        /// <summary>
        /// 上色時要使用的方法
        /// </summary>
        public FitType FitType { get; set; }

        /// <summary>
        /// 價格
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// IV
        /// </summary>
        public string IV { get; set; }

        /// <summary>
        /// Put Skw
        /// </summary>
        public string PSkw { get; set; }

        /// <summary>
        /// Put Skw變更的數值
        /// </summary>
        public string PSkwChanged { get; set; }

        /// <summary>
        /// Put Skw變更百分比
        /// </summary>
        public string PSkwPercentageChanged { get; set; }

        /// <summary>
        /// Call Skw
        /// </summary>
        public string CSkw { get; set; }

        /// <summary>
        /// Call Skw變更的數值
        /// </summary>
        public string CSkwChanged { get; set; }

        /// <summary>
        /// Call Skw百分比
        /// </summary>
        public string CSkwPercentageChanged { get; set; }

        /// <summary>
        /// Spd
        /// </summary>
        public string Spd { get; set; }

        /// <summary>
        /// Spread%
        /// </summary>
        public string SpdPercent { get; set; }

        /// <summary>
        /// 天數
        /// </summary>
        public string Days { get; set; }

        /// <summary>
        /// 近平值波動率
        /// </summary>
        public string ATV { get; set; }

        /// <summary>
        /// 近平值波動率變更的數值
        /// </summary>
        public string ATVChanged { get; set; }

        /// <summary>
        /// 近平值波動率變更百分比
        /// </summary>
        public string ATVPercentageChanged { get; set; }

        /// <summary>
        /// Call IV25 Delta
        /// </summary>
        public string CIV25 { get; set; }

        /// <summary>
        /// Put IV25 Delta
        /// </summary>
        public string PIV25 { get; set; }

        /// <summary>
        /// Call IV10 Delta
        /// </summary>
        public string CIV10 { get; set; }

        /// <summary>
        /// Put IV10 Delta
        /// </summary>
        public string PIV10 { get; set; }

        /// <summary>
        /// Fitting IV
        /// </summary>
        public string FIV { get; set; }

        /// <summary>
        /// Fitting IV變更的數值
        /// </summary>
        public string FIVChanged { get; set; }

        /// <summary>
        /// Fitting IV 百分比
        /// </summary>
        public string FIVPercentageChanged { get; set; }

        /// <summary>
        /// Fitting Call IV25
        /// </summary>
        public string FCIV25 { get; set; }

        /// <summary>
        /// Fitting Put IV25
        /// </summary>
        public string FPIV25 { get; set; }

        /// <summary>
        /// Call Tail%
        /// </summary>
        public string CTail { get; set; }

        /// <summary>
        /// Put Tail%
        /// </summary>
        public string PTail { get; set; }

        /// <summary>
        /// Straddle%
        /// </summary>
        public string Straddle { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV5 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV10 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV20 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV30 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV40 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV60 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV80 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV90 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV120 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV180 { get; set; }

        /// <summary>
        /// 收盤價波動率
        /// </summary>
        public string HV245 { get; set; }

        /// <summary>
        /// 最後更新的日期
        /// </summary>
        public string TDate { get; set; }

        /// <summary>
        /// 最後更新的時間
        /// </summary>
        public string TDTime { get; set; }

        /// <summary>
        /// (台灣時間)
        /// </summary>
        public string DTime { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV5_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV10_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV20_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV30_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV40_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV60_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV80_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV90_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV120_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV180_EWMA { get; set; }

        /// <summary>
        /// EWMA波動率
        /// </summary>
        public string HV245_EWMA { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV5_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV10_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV20_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV30_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV40_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV60_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV80_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV90_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV120_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV180_YZ { get; set; }

        /// <summary>
        /// Parkinson-Kunitomo波動率
        /// </summary>
        public string HV245_YZ { get; set; }
    }
}
