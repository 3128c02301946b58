/*
 * Bindable view of one quote grid row, backed by a private GridData. Every property except
 * RowTitle forwards to the model and raises PropertyChanged under its own name, but only when the
 * new value differs. SetDataGridRow creates rows and resets them to "-", and OnQuoteData then
 * overwrites a row's fields, addressing it by the symbol's position in the subscription list.
 */
using SpreadQuote.Models;

namespace SpreadQuote.ViewModels
{
    public class GridDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Each row owns a private model instance, so every change to its values goes through the
        /// setters below.
        /// </summary>
        private GridData m_objModel = new GridData();
        /// <summary>
        /// Unlike the other properties, this is stored on the view model itself and raises no
        /// PropertyChanged, so a later assignment does not reach a binding that has already read
        /// it.
        /// </summary>
        public string RowTitle { get; set; }

        public string Symbol
        {
            get
            {
                return m_objModel.Symbol;
            }
            set
            {
                // String == compares text, so when a new quote assigns the same text again, no
                // notification is raised.
                if (m_objModel.Symbol == value) return;

                m_objModel.Symbol = value;

                OnPropertyChanged("Symbol");
            }
        }

        public string SpreadSymbol
        {
            get
            {
                return m_objModel.SpreadSymbol;
            }
            set
            {
                if (m_objModel.SpreadSymbol == value) return;

                m_objModel.SpreadSymbol = value;

                OnPropertyChanged("SpreadSymbol");
            }
        }

        public string BidVolume
        {
            get
            {
                return m_objModel.BidVolume;
            }
            set
            {
                if (m_objModel.BidVolume == value) return;

                m_objModel.BidVolume = value;

                OnPropertyChanged("BidVolume");
            }
        }

        public string Bid
        {
            get
            {
                return m_objModel.Bid;
            }
            set
            {
                // Holds either "-" or the scaled bid formatted with the tick-size digit count.
                // OnQuoteData parses this text back into a decimal for the max-bid search, so any
                // other text would count as 0.
                if (m_objModel.Bid == value) return;

                m_objModel.Bid = value;

                OnPropertyChanged("Bid");
            }
        }

        public string Ask
        {
            get
            {
                return m_objModel.Ask;
            }
            set
            {
                if (m_objModel.Ask == value) return;

                m_objModel.Ask = value;

                OnPropertyChanged("Ask");
            }
        }

        /// <summary>
        /// Holds the formatted ask even when Ask itself shows "-", because OnQuoteData writes the
        /// number here unconditionally; SetDataGridRow resets it to "-".
        /// </summary>
        public string AskSort
        {
            get
            {
                return m_objModel.AskSort;
            }
            set
            {
                if (m_objModel.AskSort == value) return;

                m_objModel.AskSort = value;

                OnPropertyChanged("AskSort");
            }
        }

        public string AskVolume
        {
            get
            {
                return m_objModel.AskVolume;
            }
            set
            {
                if (m_objModel.AskVolume == value) return;

                m_objModel.AskVolume = value;

                OnPropertyChanged("AskVolume");
            }
        }

        public string Change
        {
            get
            {
                return m_objModel.Change;
            }
            set
            {
                if (m_objModel.Change == value) return;

                m_objModel.Change = value;

                OnPropertyChanged("Change");
            }
        }

        public string ChangePercent
        {
            get
            {
                return m_objModel.ChangePercent;
            }
            set
            {
                if (m_objModel.ChangePercent == value) return;

                m_objModel.ChangePercent = value;

                OnPropertyChanged("ChangePercent");
            }
        }

        /// <summary>
        /// Color code read by ForegroundColorConverter. OnQuoteData sets 1 when the change text
        /// contains "▼" or is empty, and 0 otherwise; SetDataGridRow resets it to 0.
        /// </summary>
        public int ChangeColorType
        {
            get
            {
                return m_objModel.ChangeColorType;
            }
            set
            {
                if (m_objModel.ChangeColorType == value) return;

                m_objModel.ChangeColorType = value;

                OnPropertyChanged("ChangeColorType");
            }
        }
    }
}
