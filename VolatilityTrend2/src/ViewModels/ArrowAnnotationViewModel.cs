/*
 * Holds the fill brush, a source value, a filtered value and a detail-display flag for one arrow
 * annotation, and reports the view type it pairs with. Each setter returns early when the new
 * value equals the stored one, so property-change notifications are raised only on a real change.
 */
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Windows.Media;

namespace VolatilityTrend2.ViewModels;

internal class ArrowAnnotationViewModel : BaseAnnotationViewModel
    {
        private SolidColorBrush _fill;
        private double _sourceValue;
        private double _filteredValue;
        private bool _showDetailInfo;

        /// <summary>
        /// Names the view class that is paired with this view model.
        /// </summary>
        public override Type ViewType => typeof(Views.ArrowAnnotation);

        public SolidColorBrush Fill
        {
            get { return _fill; }
            set
            {
                // Brushes are compared by reference, so a different brush instance of the same
                // colour still raises a notification.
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
                // Exact double comparison: NaN never equals itself, so assigning NaN again raises
                // the notification every time.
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
    }
