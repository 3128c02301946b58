using Prism.Mvvm;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// 字串資料結構
    /// </summary>
    public class StringItems
    {
        /// <summary>
        /// 取得設定值
        /// </summary>
        public string Value { get; set; }
    }
}
