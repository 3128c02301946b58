/*
 * Holds the bindable toolbar and switch state of the order grids in small classes. Each one keeps
 * its own backing fields and raises PropertyChanged by property name on every set. No state is
 * shared between the classes. The last two classes add no members and only give a type a name.
 */
using System.ComponentModel;
using System.Windows;

namespace Order
{
    /// <summary>
    /// The orders grid's (UserControl2) toolbar state: which all-cancel / park / activate buttons show.
    /// </summary>
    public class UC2Data : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            // The null-conditional call reads the event once, so a set with no subscribers just
            // updates the field and does not throw.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// All five buttons start Visible and stay shown until code sets a different Visibility.
        /// </summary>
        private Visibility _AllCancelVisibility = Visibility.Visible;
        private Visibility _AllParkVisibility = Visibility.Visible;
        private Visibility _AllActiveVisibility = Visibility.Visible;
        private Visibility _BuyActiveVisibility = Visibility.Visible;
        private Visibility _SellActiveVisibility = Visibility.Visible;

        public Visibility AllCancelVisibility
        {
            get { return _AllCancelVisibility; }
            // The setter raises the notice even when the value is unchanged. The string passed to
            // Notify must match the property name exactly, or bindings stop updating; renaming the
            // property means changing this string too.
            set { _AllCancelVisibility = value; Notify("AllCancelVisibility"); }
        }

        public Visibility AllParkVisibility
        {
            get { return _AllParkVisibility; }
            set { _AllParkVisibility = value; Notify("AllParkVisibility"); }
        }

        public Visibility AllActiveVisibility
        {
            get { return _AllActiveVisibility; }
            set { _AllActiveVisibility = value; Notify("AllActiveVisibility"); }
        }

        public Visibility BuyActiveVisibility
        {
            get { return _BuyActiveVisibility; }
            set { _BuyActiveVisibility = value; Notify("BuyActiveVisibility"); }
        }

        public Visibility SellActiveVisibility
        {
            get { return _SellActiveVisibility; }
            set { _SellActiveVisibility = value; Notify("SellActiveVisibility"); }
        }
    }

    /// <summary>
    /// The positions grids' (UserControl4, UserControl4_1) analysis and total-row switches, their DataContext.
    /// </summary>
    public class SOData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// All three switches start false, so analysis-all is disabled and unchecked, and the total
        /// row is hidden until something sets them.
        /// </summary>
        private bool _EnableAnalysisAll;
        private bool _IsAnalysisAll;
        private bool _IsShowTotalRow;

        public bool EnableAnalysisAll
        {
            get { return _EnableAnalysisAll; }
            set { _EnableAnalysisAll = value; Notify("EnableAnalysisAll"); }
        }

        public bool IsAnalysisAll
        {
            get { return _IsAnalysisAll; }
            set { _IsAnalysisAll = value; Notify("IsAnalysisAll"); }
        }

        public bool IsShowTotalRow
        {
            get { return _IsShowTotalRow; }
            set { _IsShowTotalRow = value; Notify("IsShowTotalRow"); }
        }
    }

    /// <summary>
    /// The positions grid's (UserControl4) currency pick and total-row switch.
    /// </summary>
    public class PositionDataContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// The index starts at 0, so a bound selector opens on its first entry.
        /// </summary>
        private int _SelectCurrencyIndex;
        private bool _IsShowTotalRow;

        public int SelectCurrencyIndex
        {
            get { return _SelectCurrencyIndex; }
            set { _SelectCurrencyIndex = value; Notify("SelectCurrencyIndex"); }
        }

        /// <summary>
        /// This switch is separate from SOData's IsShowTotalRow. Setting one does not change the
        /// other.
        /// </summary>
        public bool IsShowTotalRow
        {
            get { return _IsShowTotalRow; }
            set { _IsShowTotalRow = value; Notify("IsShowTotalRow"); }
        }
    }

    /// <summary>
    /// The funds grid's (UserControl1) currency pick.
    /// </summary>
    public class MarginDataContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// As in PositionDataContext, the index starts at 0, and every set notifies even when the
        /// index is unchanged.
        /// </summary>
        private int _SelectCurrencyIndex;

        public int SelectCurrencyIndex
        {
            get { return _SelectCurrencyIndex; }
            set { _SelectCurrencyIndex = value; Notify("SelectCurrencyIndex"); }
        }
    }

    /// <summary>The grids' header data context (UserControl1, UserControl4 set it on myDataGrid before their rows).</summary>
    public class ColumnHeaderToolTipData
    {
    }

    /// <summary>The total row of the positions grids (Common.SumPositionData/SumPositionData2): a position row holding the sums.</summary>
    public class SummaryPositionData : PositionData
    {
    }
}
