/*
 * Holds the text of one combo box entry as a single public field.
 */
namespace OptionLottery.Models
{
    public class ComboBoxData
    {
        public string ComboBoxItem;
    }
}
