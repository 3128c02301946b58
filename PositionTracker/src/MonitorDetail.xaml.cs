using PositionTracker.ViewModels;
using System.Windows.Controls;

namespace PositionTracker
{
    /// <summary>
    /// The detail page of MonitorGreeksSetting, beside MonitorClassificationTotal; the setting
    /// window hands it the view model.
    /// </summary>
    public partial class MonitorDetail : UserControl
    {
        public PositionTrackerViewModel viewModel;

        public MonitorDetail()
        {
            InitializeComponent();
        }
    }
}
