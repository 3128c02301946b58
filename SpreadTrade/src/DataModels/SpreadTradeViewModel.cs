/*
 * Carries the ladder's bindable display state. Each setter stores its value and raises
 * FirePropertyChanged from BindingDataBase with the property's name, and the keypad view model is
 * exposed as a read-only child.
 */
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Domains.Infrastructure;
using SpreadTrade.ViewModels;

namespace SpreadTrade.DataModels
{
    /// <summary>
    /// DataContext of SpreadTradeView: the bid/offer captions, the three cancel buttons (enabled,
    /// caption with the working quantity), the flat/reverse switches, the merge-tick marker colour,
    /// the shown quantity and the quantity keypad.
    /// </summary>
    public class SpreadTradeViewModel : BindingDataBase
    {
        private string _BidShow = "";
        private string _OfferShow = "";
        /// <summary>
        /// All five flags start false: the three cancel flags and both switch flags.
        /// </summary>
        private bool _CancelAllEnable;
        private string _CancelAllText = "";
        private bool _CancelBuyEnable;
        private string _CancelBuyText = "";
        private bool _CancelSellEnable;
        private string _CancelSellText = "";
        private bool _EnableFlat;
        private bool _EnableReverse;
        /// <summary>
        /// Defaults before any value is assigned: a white merge-tick marker, the quantity
        /// collapsed, and the shown quantity "1".
        /// </summary>
        private Brush _MergeTickColor = Brushes.White;
        private Visibility _QtyVisibility = Visibility.Collapsed;
        /// <summary>
        /// Holds text, not a number, so the caller formats the quantity before assigning it.
        /// </summary>
        private string _btn_ShowQty = "1";

        /// <summary>
        /// Created once with this view model and never replaced. The PropertyChanged handler that
        /// SpreadTradeView attaches in its constructor therefore stays attached for this object's
        /// lifetime.
        /// </summary>
        public NumberSetterControlViewModel NumberSetterControlViewModel { get; } = new NumberSetterControlViewModel();

        /// <summary>
        /// Like every setter here, it notifies on each assignment, whether or not the value is
        /// equal.
        /// </summary>
        public string BidShow { get { return _BidShow; } set { _BidShow = value; FirePropertyChanged(nameof(BidShow)); } }
        public string OfferShow { get { return _OfferShow; } set { _OfferShow = value; FirePropertyChanged(nameof(OfferShow)); } }
        /// <summary>
        /// Each button's enable flag and caption are separate properties, and nothing here keeps
        /// them in step, so each must be set.
        /// </summary>
        public bool CancelAllEnable { get { return _CancelAllEnable; } set { _CancelAllEnable = value; FirePropertyChanged(nameof(CancelAllEnable)); } }
        public string CancelAllText { get { return _CancelAllText; } set { _CancelAllText = value; FirePropertyChanged(nameof(CancelAllText)); } }
        public bool CancelBuyEnable { get { return _CancelBuyEnable; } set { _CancelBuyEnable = value; FirePropertyChanged(nameof(CancelBuyEnable)); } }
        public string CancelBuyText { get { return _CancelBuyText; } set { _CancelBuyText = value; FirePropertyChanged(nameof(CancelBuyText)); } }
        public bool CancelSellEnable { get { return _CancelSellEnable; } set { _CancelSellEnable = value; FirePropertyChanged(nameof(CancelSellEnable)); } }
        public string CancelSellText { get { return _CancelSellText; } set { _CancelSellText = value; FirePropertyChanged(nameof(CancelSellText)); } }
        public bool EnableFlat { get { return _EnableFlat; } set { _EnableFlat = value; FirePropertyChanged(nameof(EnableFlat)); } }
        public bool EnableReverse { get { return _EnableReverse; } set { _EnableReverse = value; FirePropertyChanged(nameof(EnableReverse)); } }
        public Brush MergeTickColor { get { return _MergeTickColor; } set { _MergeTickColor = value; FirePropertyChanged(nameof(MergeTickColor)); } }
        public Visibility QtyVisibility { get { return _QtyVisibility; } set { _QtyVisibility = value; FirePropertyChanged(nameof(QtyVisibility)); } }
        public string btn_ShowQty { get { return _btn_ShowQty; } set { _btn_ShowQty = value; FirePropertyChanged(nameof(btn_ShowQty)); } }
    }
}
