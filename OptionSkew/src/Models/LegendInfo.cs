/*
 * Holds the six text values shown in a chart legend for one series, and raises change
 * notifications through Prism's BindableBase so bound views refresh. Name, IV, Strike and Month
 * turn null, empty or whitespace input into a placeholder. Ask and Bid only replace an exact empty
 * string. Reset sends empty strings through those setters, so afterwards Name reads "UnTitled" and
 * the other five read "Empty".
 */
using Prism.Mvvm;

namespace OptionSkew.Models
{
    public class LegendInfo : BindableBase
    {
        private string _name;
        private string _iv;
        private string _strike;
        private string _month;
        private string _ask;
        private string _bid;

        public string Name
        {
            get => _name;
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the current one, so setting the same text twice notifies once.
                if (string.IsNullOrWhiteSpace(value))
                {
                    SetProperty(ref _name, "UnTitled");
                }
                else
                {
                    SetProperty(ref _name, value);
                }
            }
        }
        public string IV
        {
            get => _iv;
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    SetProperty(ref _iv, "Empty");
                }
                else
                {
                    SetProperty(ref _iv, value);
                }
            }
        }
        public string Strike
        {
            get => _strike;
            set
            {
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        SetProperty(ref _strike, "Empty");
                    }
                    else
                    {
                        SetProperty(ref _strike, value);
                    }
                }
            }
        }
        public string Month
        {
            get => _month;
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    SetProperty(ref _month, "Empty");
                }
                else
                {
                    SetProperty(ref _month, value);
                }
            }
        }
        public string Ask
        {
            get => _ask;
            set
            {
                // Only string.Empty is replaced here; null or whitespace is stored as given,
                // unlike the other four setters.
                if (value == string.Empty)
                {
                    SetProperty(ref _ask, "Empty");
                }
                else
                {
                    SetProperty(ref _ask, value);
                }
            }
        }
        public string Bid
        {
            get => _bid;
            set
            {
                if (value == string.Empty)
                {
                    SetProperty(ref _bid, "Empty");
                }
                else
                {
                    SetProperty(ref _bid, value);
                }
            }
        }

        /// <summary>
        /// Each assignment goes through its setter, so every field gets its placeholder and raises
        /// its own notification.
        /// </summary>
        public void Reset()
        {
            Name = "";
            IV = "";
            Strike = "";
            Month = "";
            Bid = "";
            Ask = "";
        }
    }
}
