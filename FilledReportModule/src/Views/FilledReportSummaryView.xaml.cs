using System.Windows.Controls;

namespace FilledReportModule.Views
{
    /// <summary>
    /// The grouped fills grid (security, symbol, side and price); FilledReportSummaryViewModel
    /// binds its rows to dataGrid.
    /// </summary>
    public partial class FilledReportSummaryView : UserControl
    {
        public FilledReportSummaryView()
        {
            InitializeComponent();
        }
    }
}
