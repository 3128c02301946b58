using System;

namespace M2UIControl.Models
{
    /// <summary>
    /// 可換算成DateTime 與 Value
    /// </summary>
    public class PointData : IComparable<PointData>, ICloneable
    {
        /// <summary>
        /// 日內交易時間
        /// </summary>
        public DateTime TradeingTime { get; set; }

        /// <summary>
        /// 該時間的值
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// 建構式
        /// </summary>
        public PointData()
        {

        }

        /// <summary>
        /// 使用 DateTime 與 Value 作為參數
        /// </summary>
        /// <param name="time"></param>
        /// <param name="value"></param>
        public PointData(DateTime time, double value)
        {
            this.TradeingTime = time;
            this.Value = value;
        }

        /// <summary>
        /// 比較是否前後順序
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(PointData other)
        {
            // Any instance sorts after null.
            if (other == null) return 1;
            // Ordering uses TradeingTime only, so points with equal times compare equal whatever
            // their Value. Comparer<T>.Default picks this up for BinarySearch and IsSorted.
            return TradeingTime.CompareTo(other.TradeingTime);
        }

        /// <summary>
        /// Virtual so subclasses can copy their own fields too.
        /// </summary>
        public virtual object Clone()
        {
            return new PointData(this.TradeingTime, this.Value);
        }

        public override string ToString()
        {
            return string.Format("Time:{0}, Value:{1}", this.TradeingTime, this.Value);
        }
    }
}
