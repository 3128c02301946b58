/*
 * Bindable quote row for one symbol: price as text and as a long, bid and ask as integers, a color
 * code and a back-reference to itself. Setters skip unchanged values and raise PropertyChanged
 * otherwise; Ask and Bid also notify their text forms, which show zero or negative sizes as an
 * empty cell. ini() puts the row back into a blank state.
 */
using Puzzle.Predefine.Domains;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SpreadManager.ViewModels
{
    public class QuoteDataViewModel : INotifyPropertyChanged
    {
        private string _Symbol;
        private long _PriceLong;
        private string _Price;
        private int _Ask;
        private int _Bid;
        private int _ColorPrice;
        private object _dataobj;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Resets the quote fields and leaves Symbol and ColorPrice untouched. PriceLong becomes
        /// long.MinValue rather than 0, which keeps a zero price distinguishable from no price; Bid
        /// and Ask of 0 show as blank through BidString and AskString.
        /// </summary>
        public void ini()
        {
            Price = "";
            PriceLong = long.MinValue;
            Bid=0;
            Ask=0;
        }

        public QuoteDataViewModel()
        {
            // dataobj starts as a back-reference to this row.
            _dataobj = this;
        }

        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        public string Symbol
        {
            get { return this._Symbol; }
            set
            {
                if (this._Symbol == value) return;
                this._Symbol = value;
                Notify("Symbol");
            }
        }

        public long PriceLong
        {
            get { return this._PriceLong; }
            set
            {
                if (this._PriceLong == value) return;
                this._PriceLong = value;
                Notify("PriceLong");
            }
        }
        public string Price
        {
            get { return this._Price; }
            set
            {
                if (this._Price == value) return;
                this._Price = value;
                Notify("Price");
            }
        }
        public int Ask
        {
            get { return this._Ask; }
            set
            {
                if (this._Ask == value) return;
                this._Ask = value;
                // AskString has no backing field of its own, so it must be notified here or the
                // bound text stays stale; for example, Ask going from 0 to 5 changes AskString
                // from "" to "5".
                Notify("Ask");
                Notify("AskString");
            }
        }
        public int Bid
        {
            get { return this._Bid; }
            set
            {
                if (this._Bid == value) return;
                this._Bid = value;

                Notify("Bid");
                Notify("BidString");
            }
        }


        public string AskString
        {
            get
            {
                // Zero or negative shows as an empty cell: Ask of 0 or -1 gives "", Ask of 12
                // gives "12".
                if (_Ask <= 0)
                    return "";
                return _Ask.ToString();
            }
            // Empty setter, so a two-way binding cannot change the text.
            set { }
        }

        public string BidString
        {
            get
            {
                if (_Bid <= 0)
                    return "";
                return _Bid.ToString();
            }
            set { }
        }

        public int ColorPrice
        {
            get { return this._ColorPrice; }
            set
            {
                if (this._ColorPrice == value) return;
                this._ColorPrice = value;
                Notify("ColorPrice");
            }
        }

        public object dataobj
        {
            get
            {
                return this._dataobj;
            }
            // Unlike the other setters, this one neither compares nor notifies.
            set
            {
                
                this._dataobj = value;
            }
        }
    }
}
