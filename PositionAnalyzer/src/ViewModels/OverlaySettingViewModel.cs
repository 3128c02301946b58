using PositionAnalyzer.DataStruct;
using Prism.Mvvm;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// The overlay line of the chart: when enabled, the chosen Y-axis quantity is drawn again on the secondary axis.
    /// </summary>
    public class OverlaySettingViewModel : BindableBase
    {
        private bool _isEnable;
        public bool IsEnable
        {
            get => _isEnable;
            set => SetProperty(ref _isEnable, value);
        }

        private YAxisType _selectedType;
        public YAxisType SelectedType
        {
            get => _selectedType;
            set => SetProperty(ref _selectedType, value);
        }

        /// <summary>The copy the dialog edits, so Cancel leaves this one untouched.</summary>
        public OverlaySettingViewModel Clone()
        {
            return new OverlaySettingViewModel { IsEnable = IsEnable, SelectedType = SelectedType };
        }
    }
}
