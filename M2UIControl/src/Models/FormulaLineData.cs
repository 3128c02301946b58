/*
 * Extends PointData, a time and value pair, with five numeric parameters and a formula string, and
 * overrides cloning and string output so that copies and debug text carry these extra fields too.
 */
using System;

namespace M2UIControl.Models
{
    /// <summary>
    /// 模擬資料測試專用物件
    /// </summary>
    public class FormulaLineData : PointData, ICloneable
    {
        /// <summary>
        /// 當前的相關參數
        /// </summary>
        public double A { get; set; }

        /// <summary>
        /// 當前的相關參數
        /// </summary>
        public double B { get; set; }

        /// <summary>
        /// 當前的相關參數
        /// </summary>
        public double C { get; set; }

        /// <summary>
        /// 當前的相關參數
        /// </summary>
        public double D { get; set; }

        /// <summary>
        /// 當前的相關參數
        /// </summary>
        public double E { get; set; }

        /// <summary>
        /// 當前的公式
        /// </summary>
        public string Formula { get; set; }

        /// <summary>
        /// 初始化模擬資料
        /// </summary>
        /// <param name="time">開始時間</param>
        /// <param name="value">數值</param>
        /// <param name="formula">公式</param>
        public FormulaLineData(DateTime time, double value, string formula) : base(time, value)
        {
            // Only Formula is set here; A through E keep their default of 0 until assigned.
            Formula = formula;
        }

        /// <summary>
        ///  建構式
        /// </summary>
        public FormulaLineData() : base()
        {

        }

        /// <summary>
        /// Builds a new FormulaLineData with every field copied, so cloning through a PointData
        /// reference still returns this subtype with its parameters intact.
        /// </summary>
        public override object Clone()
        {
            FormulaLineData point = new FormulaLineData()
            {
                TradeingTime = this.TradeingTime,
                Value = this.Value,
                A = this.A,
                B = this.B,
                C = this.C,
                D = this.D,
                E = this.E,
                Formula = this.Formula,
            };
            return point;
        }

        public override string ToString()
        {
            // Reuses the base text for time and value, then appends the formula and A to E in that
            // order.
            return string.Format("{0}, Formula:{1}, A:{2}, B:{3}, C:{4}, D:{5}, E:{6}", base.ToString(), Formula, A, B, C, D, E);
        }
    }
}
