/*
 * Stores the dialog state as public fields. There is one group per combo box with its list,
 * selected item and selected index, plus the text and brushes describing legs A and B, the bounds
 * and value of the integer up-down, and the OK button's enabled flag. Being fields rather than
 * properties, they cannot be targets of WPF bindings directly, and writing them raises no
 * notification.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using PositionModule.ViewModels;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// Backing fields of the position-assembly dialog; PositionAssembleSettingViewModel wraps them.
    /// </summary>
    public class PositionAssembleSettingData
    {
        /// <summary>
        /// Each list is created empty, and its item and index start as null and 0. The item and
        /// index are stored separately, so nothing here keeps them in agreement.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> listAccountComboBox = new ObservableCollection<ComboBoxDataViewModel>();
        public ComboBoxDataViewModel AccountComboBoxItem;
        public int AccountComboBoxIndex;
        public ObservableCollection<ComboBoxDataViewModel> listProductComboBox = new ObservableCollection<ComboBoxDataViewModel>();
        public ComboBoxDataViewModel ProductComboBoxItem;
        public int ProductComboBoxIndex;
        public ObservableCollection<ComboBoxDataViewModel> listStrategyComboBox = new ObservableCollection<ComboBoxDataViewModel>();
        public ComboBoxDataViewModel StrategyComboBoxItem;
        public int StrategyComboBoxIndex;
        public ObservableCollection<ComboBoxDataViewModel> listSymbolAComboBox = new ObservableCollection<ComboBoxDataViewModel>();
        public ComboBoxDataViewModel SymbolAComboBoxItem;
        public int SymbolAComboBoxIndex;
        public ObservableCollection<ComboBoxDataViewModel> listSymbolBComboBox = new ObservableCollection<ComboBoxDataViewModel>();
        public ComboBoxDataViewModel SymbolBComboBoxItem;
        public int SymbolBComboBoxIndex;
        /// <summary>
        /// Defaults to Visible, the zero value of Visibility, until assigned.
        /// </summary>
        public Visibility ProductTextVisibility;
        public string SymbolInfoAText;
        public string PointValueAText;
        public string LongShortAText;
        public string CallPutAText;
        public string StrikePriceAText;
        public string SymbolInfoBText;
        public string PointValueBText;
        public string LongShortBText;
        public string CallPutBText;
        public string StrikePriceBText;
        /// <summary>
        /// The brushes start null until assigned.
        /// </summary>
        public SolidColorBrush LongShortAForeground;
        public SolidColorBrush CallPutAForeground;
        public SolidColorBrush LongShortBForeground;
        public SolidColorBrush CallPutBForeground;
        public bool IntegerUpDownEnabled;
        /// <summary>
        /// Maximum, Minimum and Value all start at 0, and nothing here keeps Value between the
        /// bounds.
        /// </summary>
        public int IntegerUpDownMaximum;
        public int IntegerUpDownMinimum;
        public int IntegerUpDownValue;
        public bool OKButtonEnabled;
    }
}
