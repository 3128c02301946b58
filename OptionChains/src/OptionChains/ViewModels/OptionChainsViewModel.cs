using Prism.Mvvm;
using System.Windows;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// The chain window's own state (its DataContext): the account lock of the window, whether the
    /// user chose the account, and whether adjusted-contract strikes are listed. The chain itself is
    /// the TQuoteView's TQuoteViewModel.
    /// </summary>
    public class OptionChainsViewModel : BindableBase
    {
        private bool isLockAccount;
        public bool IsLockAccount { get => isLockAccount; set => SetProperty(ref isLockAccount, value); }

        private string lockAccMask;
        public string LockAccMask { get => lockAccMask; set => SetProperty(ref lockAccMask, value); }

        public bool SelectAccountByUser { get; set; }

        private bool showSetPRIADJ;
        public bool ShowSetPRIADJ { get => showSetPRIADJ; set => SetProperty(ref showSetPRIADJ, value); }

        /// <summary>The adjusted-contract menu item shows once the chain has met an adjusted strike.</summary>
        private Visibility showSetPriADJVisibility = Visibility.Collapsed;
        public Visibility ShowSetPriADJVisibility { get => showSetPriADJVisibility; set => SetProperty(ref showSetPriADJVisibility, value); }
    }
}
