/*
 * Holds the editable settings of one spread as bindable properties on a Prism BindableBase, so
 * every setter goes through SetProperty and raises PropertyChanged only when the value differs.
 * Most properties are plain storage. OpenCloseIndex is the one exception: it reaches into the
 * owning view and either copies its value to each SymbolItemView row in view.stackPanel or
 * re-enables those rows. Because of that, view must be assigned before OpenCloseIndex is first
 * set.
 */
using Prism.Mvvm;

namespace SpreadEditor.ViewModels
{
    public class SpreadEditorViewModel : BindableBase
    {
        /// <summary>
        /// Back-reference to the owning view, read only by the OpenCloseIndex setter. It is null
        /// until assigned from outside, and setting OpenCloseIndex while it is null throws.
        /// </summary>
        public Views.SpreadEditorView view;
        private string _Guid;
        public string Guid
        {
            get { return _Guid; }
            set { SetProperty(ref _Guid, value); }
        }
        private bool _EditMode;

        public bool EditMode
        {
            get { return _EditMode; }
            set { SetProperty(ref _EditMode, value); }
        }

        private string _SpreadSymbol;

        public string SpreadSymbol
        {
            get { return _SpreadSymbol; }
            set { SetProperty(ref _SpreadSymbol, value); }
        }
        private string _SpreadName;

        public string SpreadName
        {
            get { return _SpreadName; }
            set { SetProperty(ref _SpreadName, value); }
        }
        private string _Formula;

        public string Formula
        {
            get { return _Formula; }
            set { SetProperty(ref _Formula, value); }
        }
        private string _RealFormula;

        public string RealFormula
        {
            get { return _RealFormula; }
            set { SetProperty(ref _RealFormula, value); }
        }
        private int _ExecuteOrderIndex;

        public int ExecuteOrderIndex
        {
            get { return _ExecuteOrderIndex; }
            set { SetProperty(ref _ExecuteOrderIndex, value); }
        }

        private int _FirstContractOrderTypeIndex;

        public int FirstContractOrderTypeIndex
        {
            get { return _FirstContractOrderTypeIndex; }
            set { SetProperty(ref _FirstContractOrderTypeIndex, value); }
        }

        private int _NotFirstContractOrderTypeIndex;
        public int NotFirstContractOrderTypeIndex
        {
            get { return _NotFirstContractOrderTypeIndex; }
            set { SetProperty(ref _NotFirstContractOrderTypeIndex, value); }
        }
        private int _OpenCloseIndex;

        public int OpenCloseIndex
        {
            get { return _OpenCloseIndex; }
            set 
            {
                // The row loops below run on every assignment, even when SetProperty finds the
                // value unchanged and raises nothing, so the rows are re-synced each time.
                SetProperty(ref _OpenCloseIndex, value);
                // Any value other than 7 is forced onto every row and disables each row's own
                // open/close choice. For example, setting 2 gives each row OpenCloseIndex 2 with
                // OpenCloseEnabled false. Setting 7 only re-enables the rows and leaves each row's
                // last value in place.
                if (_OpenCloseIndex != 7)
                {
                    // The foreach casts each child to SymbolItemView, so stackPanel must hold only
                    // those rows or an InvalidCastException is thrown.
                    foreach (Views.SymbolItemView item in view.stackPanel.Children)
                    {
                        item.viewModel.OpenCloseIndex = _OpenCloseIndex;
                        item.viewModel.OpenCloseEnabled = false;
                    }
                }
                else
                {
                    foreach (Views.SymbolItemView item in view.stackPanel.Children)
                    {
                        item.viewModel.OpenCloseEnabled = true;
                    }
                }
            }
        }
        private int _DigitIndex;
        public int DigitIndex
        {
            get { return _DigitIndex; }
            set { SetProperty(ref _DigitIndex, value); }
        }

        private bool _EnableSliced;

        public bool EnableSliced
        {
            get { return _EnableSliced; }
            set { SetProperty(ref _EnableSliced, value); }
        }

        private string _Msg;

        public string Msg
        {
            get { return _Msg; }
            set { SetProperty(ref _Msg, value); }
        }

        private bool _EnableFirstContractMustBeN = false;

        public bool EnableFirstContractMustBeN
        {
            get { return _EnableFirstContractMustBeN; }
            set { SetProperty(ref _EnableFirstContractMustBeN, value); }
        }

        /// <summary>
        /// Starts at 1 rather than the int default of 0.
        /// </summary>
        private int _FirstContractN = 1;

        public int FirstContractN
        {
            get { return _FirstContractN; }
            set { SetProperty(ref _FirstContractN, value); }
        }

        /// <summary>
        /// Also starts at 1, while ChaseInterval below starts at 0.
        /// </summary>
        private int _ChaseTick = 1;
        public int ChaseTick
        {
            get { return _ChaseTick; }
            set { SetProperty(ref _ChaseTick, value); }
        }
        private int _ChaseInterval;

        public int ChaseInterval
        {
            get { return _ChaseInterval; }
            set { SetProperty(ref _ChaseInterval, value); }
        }
        /// <summary>
        /// Left at its default, which is Visibility.Visible because that is the enum's zero value.
        /// </summary>
        private System.Windows.Visibility _ChaseIntervalVisibility;

        public System.Windows.Visibility ChaseIntervalVisibility
        {
            get { return _ChaseIntervalVisibility; }
            set { SetProperty(ref _ChaseIntervalVisibility, value); }
        }
    }
}
