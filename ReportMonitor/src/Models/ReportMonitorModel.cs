/*
 * Holds the report monitor's screen state as public fields: a total report list and a displayed
 * report list, a history list, three combo-box groups for state, account and exchange, contract
 * and keyword text, and an alert border's visibility and text. Each combo-box group has a selected
 * item, an index and its own item collection. All collections are created empty along with the
 * model.
 */
using ReportMonitor.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace ReportMonitor.Models
{
    public class ReportMonitorModel
    {
        public ObservableCollection<ReportDataViewModel> listTotalReportDataGrid = new ObservableCollection<ReportDataViewModel>();
        /// <summary>
        /// Separate from listTotalReportDataGrid; adding to one collection does not add to the
        /// other.
        /// </summary>
        public ObservableCollection<ReportDataViewModel> listReportDataGrid = new ObservableCollection<ReportDataViewModel>();
        public ObservableCollection<HistoryReportDataViewModel> listHistoryReportDataGrid = new ObservableCollection<HistoryReportDataViewModel>();

        public ViewModels.ComboBoxViewModel StateComboBoxItem;
        public int StateComboBoxIndex;
        public ObservableCollection<ViewModels.ComboBoxViewModel> listStateComboBox = new ObservableCollection<ViewModels.ComboBoxViewModel>();

        public ViewModels.ComboBoxViewModel AccountComboBoxItem;
        public int AccountComboBoxIndex;
        public ObservableCollection<ViewModels.ComboBoxViewModel> listAccountComboBox = new ObservableCollection<ViewModels.ComboBoxViewModel>();

        public ViewModels.ComboBoxViewModel ExchangeComboBoxItem;
        public int ExchangeComboBoxIndex;
        public ObservableCollection<ViewModels.ComboBoxViewModel> listExchangeComboBox = new ObservableCollection<ViewModels.ComboBoxViewModel>();

        public string TextBoxContract = "";
        public string TextBoxKeyword = "";

        /// <summary>
        /// The alert border starts collapsed with empty text.
        /// </summary>
        public Visibility BorderAlertVisibility = Visibility.Collapsed;
        public string BorderAlertText = "";
    }
}
