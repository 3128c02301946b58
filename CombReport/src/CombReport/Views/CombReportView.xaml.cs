/*
 * Code-behind for the combination report grid. It takes the view model from DataContext, links the
 * model back to this view and subscribes it to service events, and it unsubscribes them again in
 * Dispose. An application setting can make the FilledID column visible.
 */
namespace CombReport.Views
{
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Interfaces;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using I4Framework;
    using System.Timers;
    using ViewModels;

    public partial class CombReportView : SimpleSymbolWidget
    {
        public CombReportViewModel viewModel;
        public CombReportView()
        {
            InitializeComponent();
            // The XAML must supply a CombReportViewModel as DataContext. Otherwise viewModel is
            // null and the next line throws.
            viewModel = this.DataContext as CombReportViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();

            // The column is found by comparing its header with the localized header text, so the
            // resource and the header must match.
            if (Func.GetAppGlobalPermanentData("EnableCombReportFilledID", "0", false) == "1")
            {
                foreach (var c in myDataGrid.Columns)
                {
                    DataGridTextColumn dc = c as DataGridTextColumn;
                    if (dc != null && dc.Header.ToString() == Func.GetResource("CombReport.k12", "组合编号").ToString())
                    {
                        dc.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        

        public override void Dispose()
        {
            // Undoes the subscription made in the constructor.
            viewModel.UnSetServiceEvents();
            Func.UnRegisterAllMessage(this);
        }

        public override string GetSettingString()
        {
            return "";
        }

        public override void SetSettingString(string setting)
        {
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Runs the view model's query with the argument true.
            viewModel.DoQuery(true);
        }
    }
}
