/*
 * Code-behind for a call/put item: the constructor keeps the view model set as DataContext by the
 * XAML, and on load the control's Tag text becomes its Header.
 */
using SymbolSearch.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SymbolSearch.Views
{
    /// <summary>
    /// CallPutItem.xaml 的互動邏輯
    /// </summary>
    public partial class CallPutItem : UserControl
    {
        public CallPutItemViewModel viewModel;

        public CallPutItem()
        {
            InitializeComponent();
            viewModel = this.DataContext as CallPutItemViewModel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Throws NullReferenceException if Tag is unset or the DataContext was not a
            // CallPutItemViewModel.
            viewModel.Header = this.Tag.ToString();
        }
    }
}
