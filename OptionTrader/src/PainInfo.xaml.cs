/*
 * Shows a max-pain summary panel. Every PainInfo instance binds to one static PainInfoData, so any
 * code that sets its properties updates all panels at once. The control registers for the
 * framework message group "OptionTrader_ChangeExchange". When a message arrives it relabels
 * CallText and PutText with resources chosen by Common.IsSSE. The data class stores decimals and
 * counts. Its setters mostly announce string properties, which format values on each read using
 * Common.DollarSign and Common.strike_strikePrice_map.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>
    ///PainInfo.xaml 的互動邏輯
    /// </summary>
    public partial class PainInfo : UserControl
    {
        /// <summary>
        /// Static, so shared by every PainInfo; ClearData or any setter affects all of them.
        /// </summary>
        public static PainInfoData infoData = new PainInfoData();

        public PainInfo()
        {
            InitializeComponent();
            this.DataContext = infoData;

            // Messages for this group are delivered to OnFrameworkMessageEx.
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeExchange", false);
        }


        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Other groups are ignored. A null Group throws here and ends in the catch block
                // below.
                if (Group.ToString() == "OptionTrader_ChangeExchange")
                {
                    // The SSE branch uses the resource keys k21141 and k21151; any other exchange
                    // uses k2114 and k2115. The same second argument, "Short Put", is passed to
                    // all four lookups.
                    if (Common.IsSSE)
                    {
                        this.CallText.Text = I4Framework.Func.GetResource("OptionTrader.k21141", "Short Put").ToString();
                        this.PutText.Text = I4Framework.Func.GetResource("OptionTrader.k21151", "Short Put").ToString();
                    }
                    else
                    {
                        this.CallText.Text = I4Framework.Func.GetResource("OptionTrader.k2114", "Short Put").ToString();
                        this.PutText.Text = I4Framework.Func.GetResource("OptionTrader.k2115", "Short Put").ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with message and stack trace and not rethrown, so the labels
                // keep their previous text.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public class PainInfoData : INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        private decimal _StrikePrice;
        private decimal _MaxPainPrice;
        private decimal _MaxPainValue;
        private decimal _TargetPrice;
        private decimal _TargetYClosedPrice;
        private Int32 _CallOI;
        private Int32 _CallVolume;
        private decimal _Call;
        private Int32 _PutOI;
        private Int32 _PutVolume;
        private decimal _Put;

        /// <summary>
        /// The fields are reset here and one notification for all properties is raised, so bound
        /// text shows the cleared values.
        /// </summary>
        public void ClearData()
        {
            _StrikePrice = 0;
            _MaxPainPrice = 0;
            _MaxPainValue = 0;
            _TargetPrice = 0;
            _TargetYClosedPrice = 0;
            _CallOI = 0;
            _CallVolume = 0;
            _Call = 0;
            _PutOI = 0;
            _PutVolume = 0;
            _Put = 0;
            Notify(String.Empty);
        }

        public decimal StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                if (_StrikePrice == value) return;
                _StrikePrice = value;
                // Only the display string is announced. Because decimal equality ignores scale,
                // setting 25.00 after 25.0 returns early, and StrikePriceString keeps showing
                // "25.0".
                Notify("StrikePriceString");
            }
        }

        public decimal MaxPainPrice
        {
            get
            {
                return _MaxPainPrice;
            }
            set
            {
                if (_MaxPainPrice == value) return;
                _MaxPainPrice = value;
                Notify("MaxPainPrice");
                // Raises both the raw name and its display string.
                Notify("MaxPainPriceString");
            }
        }

        public decimal MaxPainValue
        {
            get
            {
                return _MaxPainValue;
            }
            set
            {
                if (_MaxPainValue == value) return;
                _MaxPainValue = value;
                // Only MaxPainValueString is announced, and that is where the currency formatting
                // happens.
                Notify("MaxPainValueString");
            }
        }

        public decimal TargetPrice
        {
            get
            {
                return _TargetPrice;
            }
            set
            {
                if (_TargetPrice == value) return;
                _TargetPrice = value;
                Notify("TargetPriceString");
            }
        }

        public decimal TargetYClosedPrice
        {
            get
            {
                return _TargetYClosedPrice;
            }
            set
            {
                if (_TargetYClosedPrice == value) return;
                _TargetYClosedPrice = value;
                Notify("TargetYClosedPriceString");
            }
        }

        public Int32 CallOI
        {
            get
            {
                return _CallOI;
            }
            set
            {
                if (_CallOI == value) return;
                _CallOI = value;
                Notify("CallOI");
            }
        }

        public Int32 CallVolume
        {
            get
            {
                return _CallVolume;
            }
            set
            {
                if (_CallVolume == value) return;
                _CallVolume = value;
                Notify("CallVolume");
            }
        }

        public decimal Call
        {
            get
            {
                return _Call;
            }
            set
            {
                if (_Call == value) return;
                _Call = value;
                Notify("CallString");
            }
        }

        public Int32 PutOI
        {
            get
            {
                return _PutOI;
            }
            set
            {
                if (_PutOI == value) return;
                _PutOI = value;
                Notify("PutOI");
            }
        }

        public Int32 PutVolume
        {
            get
            {
                return _PutVolume;
            }
            set
            {
                if (_PutVolume == value) return;
                _PutVolume = value;
                Notify("PutVolume");
            }
        }

        public decimal Put
        {
            get
            {
                return _Put;
            }
            set
            {
                if (_Put == value) return;
                _Put = value;
                Notify("PutString");
            }
        }

        public String StrikePriceString
        {
            get
            {
                // decimal.ToString keeps the stored scale, so 25.50 prints as "25.50", not "25.5".
                return (this.StrikePrice.ToString());
            }
            set
            {

            }
        }

        public String MaxPainPriceString
        {
            get
            {
                // If the max-pain price has an entry in Common.strike_strikePrice_map, the mapped
                // text is shown; otherwise the plain decimal is shown. Lookup uses decimal
                // equality, so 25.0 and 25 find the same entry.
                if(Common.strike_strikePrice_map.ContainsKey(this.MaxPainPrice))
                    return (Common.strike_strikePrice_map[this.MaxPainPrice]);
                else
                    return (this.MaxPainPrice.ToString());
            }
            set
            {

            }
        }

        public String MaxPainValueString
        {
            get
            {
                // The "N" format adds group separators and the culture's default decimals. In a
                // culture using commas and two digits, 1234567.891 becomes "1,234,567.89",
                // prefixed by Common.DollarSign and a space.
                return (Common.DollarSign + " " + MaxPainValue.ToString("N"));
            }
            set
            {

            }
        }

        public String TargetPriceString
        {
            get
            {
                return (this.TargetPrice.ToString());
            }
            set
            {

            }
        }

        public String TargetYClosedPriceString
        {
            get
            {
                return (this.TargetYClosedPrice.ToString());
            }
            set
            {

            }
        }

        public String CallString
        {
            get
            {
                // Same currency formatting as MaxPainValueString; refreshed by the Call setter.
                return (Common.DollarSign + " " + Call.ToString("N"));
            }
            set
            {

            }
        }

        public String PutString
        {
            get
            {
                // Refreshed by the Put setter.
                return (Common.DollarSign + " " + Put.ToString("N"));
            }
            set
            {

            }
        }
    }
}
