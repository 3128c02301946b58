namespace OptionLottery.Models
{
    /// <summary>
    /// ComboBoxData
    /// </summary>
    public class ComboBoxData
    {
        /// <summary>
        /// ComboBoxItem
        /// </summary>
        public string ComboBoxItem { get; set; }
    }
}
