/*
 * Holds the bid, ask, chase prices and quantities as display strings, plus two visibility flags,
 * for a WPF view to bind to. Each change raises PropertyChanged so bound controls refresh. Every
 * setter compares against the stored value first and returns early when they are equal, so
 * repeating an assignment raises no event.
 */
using System.ComponentModel;
using System.Windows;

namespace Order
{
    public class ClosePositionWindowData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached. The name passed must match the property's
        /// name exactly, because bindings listen for changes by that name.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _Bid;
        private string _Ask;
        private string _ChaseBid;
        private string _ChaseAsk;
        private string _BidQty;
        private string _AskQty;
        /// <summary>
        /// Both chase visibilities start as Collapsed, so the chase fields stay hidden until a
        /// caller sets them to Visible.
        /// </summary>
        private Visibility _ChaseBidVisibility = Visibility.Collapsed;
        private Visibility _ChaseAskVisibility = Visibility.Collapsed;

        public ClosePositionWindowData()
        { }

        public string Bid
        {
            get { return _Bid; }
            set
            {
                // String equality compares by value, so assigning an equal string, or null over
                // null, leaves the field alone and raises no event.
                if (_Bid == value)
                    return;
                _Bid = value;
                Notify("Bid");
            }
        }

        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value)
                    return;
                _Ask = value;
                Notify("Ask");
            }
        }

        public string ChaseBid
        {
            get { return _ChaseBid; }
            set
            {
                if (_ChaseBid == value)
                    return;
                _ChaseBid = value;
                Notify("ChaseBid");
            }
        }

        public string ChaseAsk
        {
            get { return _ChaseAsk; }
            set
            {
                if (_ChaseAsk == value)
                    return;
                _ChaseAsk = value;
                Notify("ChaseAsk");
            }
        }
        public Visibility ChaseBidVisibility
        {
            get { return _ChaseBidVisibility; }
            set
            {
                // Visibility is an enum, so this is a plain value comparison.
                if (_ChaseBidVisibility == value) return;
                _ChaseBidVisibility = value;
                Notify("ChaseBidVisibility");
            }
        }

        public Visibility ChaseAskVisibility
        {
            get { return _ChaseAskVisibility; }
            set
            {
                if (_ChaseAskVisibility == value) return;
                _ChaseAskVisibility = value;
                Notify("ChaseAskVisibility");
            }
        }

        /// <summary>
        /// Quantities are kept as strings like the prices, with no parsing or validation here, so
        /// whatever text is assigned is passed to the view unchanged.
        /// </summary>
        public string BidQty
        {
            get { return _BidQty; }
            set
            {
                if (_BidQty == value)
                    return;
                _BidQty = value;
                Notify("BidQty");
            }
        }

        public string AskQty
        {
            get { return _AskQty; }
            set
            {
                if (_AskQty == value)
                    return;
                _AskQty = value;
                Notify("AskQty");
            }
        }
    }
}
