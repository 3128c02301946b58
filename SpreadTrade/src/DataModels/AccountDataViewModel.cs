/*
 * Holds the selected trading account and its spread position as bindable properties. Every setter
 * raises PropertyChanged, and AccountDataClear resets the values one by one before the view
 * switches accounts.
 */
using System.ComponentModel;

namespace SpreadTrade.DataModels
{
    /// <summary>
    /// The account the ladder trades with (SelectedAccount): who it is and its spread position for
    /// the subscribed symbol. SumQty is the net quantity, LongQty and ShortQty its two sides.
    /// </summary>
    public class AccountDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Strings start empty rather than null, so bindings and string joins see "" before an
        /// account is chosen.
        /// </summary>
        private string _Account = "";
        private string _BrokerID = "";
        private string _BrokerName = "";
        private string _AccountDisplay = "";
        private string _OrderExchange = "";
        private string _Symbol = "";
        private int _SumQty;
        private int _LongQty;
        private int _ShortQty;
        private int _TodayBuyQty;
        private int _TodaySellQty;
        /// <summary>
        /// Initial colour codes; AccountDataClear writes the same pair back, so the two places must
        /// be changed together.
        /// </summary>
        private int _ColorBackground = 6;
        private int _ColorForeground = 4;

        /// <summary>
        /// The setters notify on every assignment, even when the value is unchanged, so assigning
        /// the same text still refreshes the bound view.
        /// </summary>
        public string Account { get { return _Account; } set { _Account = value; Notify(nameof(Account)); } }
        public string BrokerID { get { return _BrokerID; } set { _BrokerID = value; Notify(nameof(BrokerID)); } }
        public string BrokerName { get { return _BrokerName; } set { _BrokerName = value; Notify(nameof(BrokerName)); } }
        public string AccountDisplay { get { return _AccountDisplay; } set { _AccountDisplay = value; Notify(nameof(AccountDisplay)); } }
        public string OrderExchange { get { return _OrderExchange; } set { _OrderExchange = value; Notify(nameof(OrderExchange)); } }
        public string Symbol { get { return _Symbol; } set { _Symbol = value; Notify(nameof(Symbol)); } }
        /// <summary>
        /// Nothing here ties SumQty to LongQty and ShortQty; each of the three is set on its own.
        /// </summary>
        public int SumQty { get { return _SumQty; } set { _SumQty = value; Notify(nameof(SumQty)); } }
        public int LongQty { get { return _LongQty; } set { _LongQty = value; Notify(nameof(LongQty)); } }
        public int ShortQty { get { return _ShortQty; } set { _ShortQty = value; Notify(nameof(ShortQty)); } }
        public int TodayBuyQty { get { return _TodayBuyQty; } set { _TodayBuyQty = value; Notify(nameof(TodayBuyQty)); } }
        public int TodaySellQty { get { return _TodaySellQty; } set { _TodaySellQty = value; Notify(nameof(TodaySellQty)); } }
        public int ColorBackground { get { return _ColorBackground; } set { _ColorBackground = value; Notify(nameof(ColorBackground)); } }
        public int ColorForeground { get { return _ColorForeground; } set { _ColorForeground = value; Notify(nameof(ColorForeground)); } }

        /// <summary>
        /// Forgets the account and its position (the view calls it before switching accounts). The
        /// colours go back to the pair shown without a position.
        /// </summary>
        public void AccountDataClear()
        {
            // Each assignment goes through its setter, so a clear raises twelve PropertyChanged
            // events, one per property. Symbol is left as it is.
            Account = "";
            BrokerID = "";
            BrokerName = "";
            AccountDisplay = "";
            OrderExchange = "";
            SumQty = 0;
            LongQty = 0;
            ShortQty = 0;
            TodayBuyQty = 0;
            TodaySellQty = 0;
            ColorBackground = 6;
            ColorForeground = 4;
        }

        /// <summary>
        /// Raises the event with the given property name; the null-conditional call skips it when
        /// no handler is attached.
        /// </summary>
        private void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
