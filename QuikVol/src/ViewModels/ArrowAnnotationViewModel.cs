/*
 * Holds the display state of one arrow annotation on a chart: a series name, a fill brush, a
 * source value and a filtered value, and whether detail information is shown. Fill, SourceValue,
 * FilteredValue and ShowDetailInfo each call OnPropertyChanged with their own name, and only when
 * the new value differs from the stored one. ViewType ties this model to the ArrowAnnotation view
 * type.
 */
using QuikVol.Views;
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Windows.Media;

namespace QuikVol.ViewModels
{
    class ArrowAnnotationViewModel : BaseAnnotationViewModel
    {
        private SolidColorBrush _fill;
        private double _sourceValue;
        private double _filteredValue;
        private bool _showDetailInfo;

        /// <summary>
        /// Plain auto-property with no change notification, so assigning it after construction is
        /// not announced through OnPropertyChanged.
        /// </summary>
        public string SeriesName { get; set; }
        public override Type ViewType => typeof(ArrowAnnotation);

        public SolidColorBrush Fill
        {
            get => _fill;
            set
            {
                // Reference comparison, so assigning a different brush instance of the same colour
                // still counts as a change and notifies.
                if (_fill == value)
                {
                    return;
                }
                _fill = value;
                OnPropertyChanged("Fill");
            }
        }
        public double SourceValue
        {
            get => _sourceValue;
            set
            {
                // Exact double equality; NaN never equals itself, so assigning NaN raises the
                // notification on every assignment.
                if (_sourceValue == value)
                {
                    return;
                }
                _sourceValue = value;
                OnPropertyChanged("SourceValue");
            }
        }
        public double FilteredValue
        {
            get => _filteredValue;
            set
            {
                if (_filteredValue == value)
                {
                    return;
                }
                _filteredValue = value;
                OnPropertyChanged("FilteredValue");
            }
        }
        public bool ShowDetailInfo
        {
            get => _showDetailInfo;
            set
            {
                if (_showDetailInfo == value)
                {
                    return;
                }
                _showDetailInfo = value;
                OnPropertyChanged("ShowDetailInfo");
            }
        }

        public ArrowAnnotationViewModel(string seriesName)
        {
            SeriesName = seriesName;
        }
    }
}
