using System.Windows;
using System.Windows.Controls;
using QueryMargin.ViewModels;

namespace QueryMargin.Views
{
    /// <summary>
    /// The margin widget's view:
    /// it hands itself to the view model, shows its one row in dataGrid and clears it on account change.
    /// </summary>
    public partial class QueryMarginView : UserControl
    {
        private readonly QueryMarginViewModel ViewModel;

        public QueryMarginView()
        {
            InitializeComponent();
            ViewModel = new QueryMarginViewModel();
            ViewModel.view = this;
            DataContext = ViewModel;
            dataGrid.ItemsSource = ViewModel.datas;
        }

        /// <summary>Hooks the service events each time the view is shown, as Unloaded unhooks them when it goes.</summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SetServiceEvents();
        }

        public void ClearData()
        {
            ViewModel.datas.Clear();
            dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DoQueryMargin(null);
        }

        private void dataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            ViewModel.ColumnReordered();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnSetServiceEvents();
        }
    }
}
