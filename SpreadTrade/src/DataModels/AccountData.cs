using System.ComponentModel;

namespace SpreadTrade.DataModels
{
    /// <summary>
    /// One account of a group account. It is enabled only for symbols of a market its account type
    /// (letters S, F, O) trades.
    /// </summary>
    public class AccountData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _AccountType = "";
        private bool _Enable;
        private bool _IsEnabled;

        public string AccountType
        {
            get { return _AccountType; }
            set { _AccountType = value; Notify(nameof(AccountType)); }
        }

        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; Notify(nameof(Enable)); }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; Notify(nameof(IsEnabled)); }
        }

        private void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
