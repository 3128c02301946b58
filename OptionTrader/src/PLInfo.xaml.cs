/*
 * A WPF control that shows profit-and-loss figures bound to one static PLInfoData instance, so
 * every PLInfo on screen displays the same values and code anywhere updates them by setting
 * properties on PLInfo.infoData. PLInfoData stores decimal values and exposes string and
 * Visibility properties derived from them. Each setter ignores unchanged values and raises
 * PropertyChanged for the raw property and for every derived property that reads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
namespace OptionTrader
{
    /// <summary>
    /// PLInfo.xaml 的交互逻辑
    /// </summary>
    public partial class PLInfo : UserControl
    {
        /// <summary>
        /// Static and shared, so it outlives any single control and is already populated when a new
        /// PLInfo binds to it.
        /// </summary>
        public static PLInfoData infoData = new PLInfoData();
        public PLInfo()
        {
            InitializeComponent();
            this.DataContext = infoData;

            // Reads indexes 0 to 2 of PLChartContainer.brushes2, so that array must hold at least
            // three brushes before the control is built, or construction throws.
            line_1.Fill = PLChartContainer.brushes2[0];
            line_2.Fill = PLChartContainer.brushes2[1];
            line_3.Fill = PLChartContainer.brushes2[2];
        }
    }
    public class PLInfoData : INotifyPropertyChanged
    {
        private decimal _Price;
        private decimal _VolShock;
        private decimal _PLNow;
        private decimal _PLDate;

        private decimal _PLVolPlus;
        private decimal _PLVolMinus;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Resets each value through its property, so bound text is notified of the change.
        /// </summary>
        public void ClearData()
        {
            Price = 0.0M;
            VolShock = 0.0M;
            PLNow = 0.0M;
            PLDate = 0.0M;

            PLVolPlus = 0.0M;
            PLVolMinus = 0.0M;
        }
        protected void Notify(string propName)
        {
            // With no bound listeners the event is null and the call does nothing.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public decimal Price
        {
            get { return _Price; }
            set 
            { 
                // Decimal equality ignores scale, so setting 1.50 and then 1.5 counts as no
                // change: the stored 1.50 is kept and no notification fires.
                if (_Price == value) 
                    return;
                _Price = value; 
                Notify("Price"); 
            }
        }
        public decimal VolShock
        {
            get { return _VolShock; }
            set 
            { 
                if (_VolShock == value) 
                    return;
                _VolShock = value; 
                Notify("VolShock");
                // The derived properties have no backing fields, so bindings only re-read them
                // when their names are raised here.
                Notify("VolShockStringPlus");
                Notify("VolShockStringMinus");
                Notify("VolShockVisibility");
            }
        }
        public string VolShockStringPlus
        {
            get
            {
                // Formats with the current culture, e.g. a VolShock of 5 gives "+5%".
                return "+" + VolShock.ToString() + "%";
            }
            // Assignments have no effect; the value always comes from VolShock.
            set { }
        }
        public string VolShockStringMinus
        {
            get
            {
                return "-" + VolShock.ToString() + "%";
            }
            set { }
        }
        public Visibility VolShockVisibility
        {
            get
            {
                // A shock of zero collapses the element, so it takes up no layout space.
                return VolShock != decimal.Zero ? Visibility.Visible : Visibility.Collapsed;
            }
            set { } 
        }
        public decimal PLNow
        {
            get { return _PLNow; }
            set 
            { 
                if (_PLNow == value) 
                    return;
                _PLNow = value; 
                Notify("PLNow");
                // PLNowString is computed from PLNow, so it must be re-announced alongside it.
                Notify("PLNowString");
            }
        }
        public decimal PLDate
        {
            get { return _PLDate; }
            set 
            { 
                if (_PLDate == value) 
                    return;
                _PLDate = value; 
                Notify("PLDate");
                Notify("PLDateString");
            }
        }
        public decimal PLVolPlus
        {
            get { return _PLVolPlus; }
            set 
            { 
                if (_PLVolPlus == value) 
                    return;
                _PLVolPlus = value; 
                Notify("PLVolPlus");
                Notify("PLVolPlusString");
            }
        }
        public decimal PLVolMinus
        {
            get { return _PLVolMinus; }
            set 
            { 
                if (_PLVolMinus == value) 
                    return;
                _PLVolMinus = value; 
                Notify("PLVolMinus");
                Notify("PLVolMinusString");
            }
        }
        public string PLNowString
        {
            get
            {
                // Only positive values get an explicit "+"; negatives already carry "-" from the
                // decimal, and zero has no sign: 12.5 gives "+12.5", -3 gives "-3", 0 gives "0".
                return (PLNow > decimal.Zero ? "+" : "") + PLNow;
            }
            set { } 
        }
        public string PLDateString
        {
            get
            {
                return (PLDate > decimal.Zero ? "+" : "") + PLDate;
            }
            set { } 
        }
        public string PLVolPlusString
        {
            get
            {
                return (PLVolPlus > decimal.Zero ? "+" : "") + PLVolPlus;
            }
            set { } 
        }
        public string PLVolMinusString
        {
            get
            {
                // Same sign rule as PLNowString, applied to PLVolMinus.
                return (PLVolMinus > decimal.Zero ? "+" : "") + PLVolMinus;
            }
            set { } 
        }
    }
}
