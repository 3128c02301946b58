/*
 * Pairs a tab's header text with the UserControl it hosts.
 */
using System.Windows.Controls;

namespace OptionLottery.Models
{
    class TabItemData
    {
        public string Header { get; set; }
        public UserControl userControl { get; set; }
    }
}
