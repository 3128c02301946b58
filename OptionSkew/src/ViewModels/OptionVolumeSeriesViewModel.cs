/*
 * Pairs a call and a put stacked column under one title, tracks which chart pane shows them and
 * holds the legend text for one strike. IsOnPane is the switch. Turning it on adds the series to
 * PreviousPane, or, when there is none, creates a new pane, registers it with OptionSkewViewModel
 * and remembers it. Turning it off removes the series from Pane. MovePane builds on this by
 * switching off, retargeting PreviousPane and switching on again, while IsVisible shows or hides
 * both columns and clears the legend when hiding.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OptionSkew.Utilities;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Windows.Input;

namespace OptionSkew.ViewModels
{
    public class OptionVolumeSeriesViewModel : BindableBase
    {
        OptionVolumeChartViewModel _previousPane;
        bool _isOnPane;
        bool _isVisible;
        bool _showVolumeLegendSpliter;
        string _title;
        string _callVolumeString;
        string _putVolumeString;
        string _strike;

        public StackedColumnRenderableSeriesViewModel CallVolumeStackedColumn { get; }
        public StackedColumnRenderableSeriesViewModel PutVolumeStackedColumn { get; }
        public OptionSkewViewModel OptionSkewViewModel { get; }
        public OptionVolumeChartViewModel Pane { get; set; }

        public ICommand RemoveSelfCommand { get; set; }
        /// <summary>
        /// Setting a pane adds this series to that pane's HoldedSeriesViewModel, and setting null
        /// removes it from the current one's; no change notification is raised.
        /// </summary>
        public OptionVolumeChartViewModel PreviousPane
        {
            get => _previousPane;
            set
            {
                if (value != null)
                {
                    value.HoldedSeriesViewModel.Add(this);
                }
                else
                {
                    _previousPane?.HoldedSeriesViewModel.Remove(this);
                }
                _previousPane = value;
            }
        }

        public bool IsOnPane
        {
            get => _isOnPane;
            set
            {
                // IsOnPaneChanged runs only when the value actually changes, so setting true twice
                // adds the series once.
                if (SetProperty(ref _isOnPane, value))
                {
                    IsOnPaneChanged(value);
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (SetProperty(ref _isVisible, value))
                {
                    VisibleChanged(value);
                }
            }
        }

        public bool ShowVolumeLegendSpliter
        {
            get => _showVolumeLegendSpliter;
            set => SetProperty(ref _showVolumeLegendSpliter, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string CallVolumeString
        {
            get => _callVolumeString;
            set => SetProperty(ref _callVolumeString, value);
        }

        public string PutVolumeString
        {
            get => _putVolumeString;
            set => SetProperty(ref _putVolumeString, value);
        }

        public string Strike
        {
            get => _strike;
            set => SetProperty(ref _strike, value);
        }

        public OptionVolumeSeriesViewModel(string title, OptionSkewViewModel optionSkewViewModel, StackedColumnRenderableSeriesViewModel callColumn, StackedColumnRenderableSeriesViewModel putColumn)
        {
            Title = title;
            OptionSkewViewModel = optionSkewViewModel;
            CallVolumeStackedColumn = callColumn;
            PutVolumeStackedColumn = putColumn;

            // Switching off keeps PreviousPane, so switching back on returns the series to the
            // same pane. The exception is when that pane was emptied and removed, which clears
            // PreviousPane.
            RemoveSelfCommand = new RelayCommand(() =>
            {
                IsOnPane = false;
            });
        }

        public void UpdateCallPutVolumeLegend(double strike)
        {
            if (!IsVisible)
            {
                ShowVolumeLegendSpliter = false;
            }

            UpdateCallVolumeLegend(strike);
            UpdatePutVolumeLegend(strike);
            // A strike of 105 gives the text "105 @ ".
            Strike = $"{strike} @ ";

            // When the series is visible both volume strings are at least "-", so the splitter
            // shows; when it is hidden both strings are empty and the splitter hides.
            ShowVolumeLegendSpliter = !string.IsNullOrEmpty(CallVolumeString) || !string.IsNullOrEmpty(PutVolumeString);
        }

        private void UpdateCallVolumeLegend(double strike)
        {
            if (!IsVisible)
            {
                CallVolumeString = string.Empty;
                return;
            }
            XyDataSeries<double, double> dataSeries = CallVolumeStackedColumn.DataSeries as XyDataSeries<double, double>;

            // The strike must match an X value exactly. With X values 100 and 105 and Y values 0
            // and 250, strike 105 shows 250 formatted by FormatNumber. Strike 100 shows "-"
            // because its volume is zero, and so does a strike that is not in the data.
            int index = dataSeries.XValues.IndexOf(strike);
            string text = "-";
            if (index != -1)
            {
                double value = dataSeries.YValues[index];

                if (value > 0)
                {
                    text = GlobalFunction.FormatNumber(value);
                }
            }
            CallVolumeString = text;
        }

        private void UpdatePutVolumeLegend(double strike)
        {
            if (!IsVisible)
            {
                PutVolumeString = string.Empty;
                return;
            }
            XyDataSeries<double, double> dataSeries = PutVolumeStackedColumn.DataSeries as XyDataSeries<double, double>;

            // Same exact-match lookup as the call legend, against the put column's data.
            int index = dataSeries.XValues.IndexOf(strike);
            string text = "-";
            if (index != -1)
            {
                double value = dataSeries.YValues[index];

                if (value > 0)
                {
                    text = GlobalFunction.FormatNumber(value);
                }
            }
            PutVolumeString = text;
        }

        public void ClearLegnedInfo()
        {
            CallVolumeString = string.Empty;
            PutVolumeString = string.Empty;
            Strike = string.Empty;
            ShowVolumeLegendSpliter = false;
        }

        private void VisibleChanged(bool isVisible)
        {
            // Legend text is cleared on hiding so that no volumes stay next to hidden columns.
            if (!isVisible)
            {
                ClearLegnedInfo();
            }
            CallVolumeStackedColumn.IsVisible = isVisible;
            PutVolumeStackedColumn.IsVisible = isVisible;
        }

        private void IsOnPaneChanged(bool isOnPane)
        {
            if (isOnPane)
            {
                if (PreviousPane != null)
                {
                    // The series is added before Pane is set; AddSeries also asks the parent to
                    // resize the panes.
                    PreviousPane.AddSeries(this);
                    Pane = PreviousPane;
                }
                else
                {
                    // Without a remembered pane, a new one is created, filled with this series
                    // before the parent adds it, and then remembered as PreviousPane.
                    Pane = new OptionVolumeChartViewModel(OptionSkewViewModel);
                    Pane.AddSeries(this);
                    OptionSkewViewModel.AddChartPane(Pane);
                    PreviousPane = Pane;
                }
            }
            else
            {
                // If this removes the pane's last series, RemoveSeries also removes the pane and
                // clears PreviousPane.
                Pane?.RemoveSeries(this);
                Pane = null;
            }
        }

        public void MovePane(OptionVolumeChartViewModel to)
        {
            // Order matters here. Switching off first removes the series from its current pane,
            // and only then does the new PreviousPane make switching on add it to the target. If
            // the old pane was emptied and removed, its clearing of PreviousPane happens before
            // the target is assigned.
            IsOnPane = false;
            PreviousPane = to;
            IsOnPane = true;
        }

        public string GetSettingString()
        {
            // Only Title and IsVisible are saved; pane membership is not.
            JObject jObj = new JObject
            {
                ["Title"] = Title,
                ["IsVisible"] = IsVisible,
            };
            return jObj.ToString(Formatting.Indented);
        }
    }
}
