using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace StrategySetting.ViewModels
{
    /// <summary>
    /// Data context of AccountSettingWindowTW (declared in its XAML): the account choices of the
    /// TAIFEX options and futures boxes, each item's Tag its TradingAccount.
    /// </summary>
    public class AccountSettingWindowTWViewModel
    {
        public ObservableCollection<ComboBoxItem> ListTradingAccount_TWF_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_TWF_F { get; } = new ObservableCollection<ComboBoxItem>();
    }
}
