/*
 * Holds the account choice lists that the two account-setting windows bind their combo boxes to,
 * one collection per exchange and product pair. SSE and SZSE are split into _S and _FO lists, and
 * the other exchanges into _F and _O.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace SpreadSetting.ViewModels
{
    /// <summary>
    /// Data context of AccountSettingWindow (declared in its XAML): the account choices per exchange
    /// and product, each item's Tag its TradingAccount.
    /// </summary>
    public class AccountSettingWindowViewModel
    {
        /// <summary>
        /// Get-only and created with the view model, so a binding always sees the same collection.
        /// Refreshes must add or remove items in place, which raises CollectionChanged for the
        /// bound box. Since a WPF element has one logical parent, the same ComboBoxItem should not
        /// sit in two lists at once.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SSE_S { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SSE_FO { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CFFEX_F { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CFFEX_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SZSE_S { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SZSE_FO { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SHFE_F { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SHFE_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_DCE_F { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_DCE_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CZCE_F { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CZCE_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_INE_F { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_INE_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_GFEX_F { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_GFEX_O { get; } = new ObservableCollection<ComboBoxItem>();
    }

    /// <summary>
    /// Data context of AccountSettingWindowTW (declared in its XAML): the account choices of the
    /// TAIFEX options and futures boxes, each item's Tag its TradingAccount.
    /// </summary>
    public class AccountSettingWindowTWViewModel
    {
        /// <summary>
        /// Same rules as the lists in AccountSettingWindowViewModel: the instances never change, so
        /// this window's two boxes stay current only when their contents are edited.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_TWF_O { get; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTradingAccount_TWF_F { get; } = new ObservableCollection<ComboBoxItem>();
    }
}
