/*
 * Stores one time-span button's amount and whether it is checked.
 */
namespace M2UIControl.Models
{
    /// <summary>
    /// 快速切換時間軸長度用的按鈕
    /// </summary>
    internal class TimeAmount
    {
        public bool IsChecked { get; set; }

        public int Amount { get; set; }
    }
}
