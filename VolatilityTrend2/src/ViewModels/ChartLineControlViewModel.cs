/*
 * Keeps one chart line's settings in a private ChartLineControl model and applies them to a
 * SciChart line series, its axis marker annotation and any extra annotations. Initial stores the
 * series and marker and must run first, because SetLineStyle and the command handlers write to
 * them; before that, those calls throw and the catch blocks log the error. The color, visibility
 * and setting commands change the bound properties, restyle or show and hide the drawn objects,
 * and, after a confirmed dialog, raise SettingChanged. OnSetting also handles IVChart and CC_Chart
 * parents: it snapshots the per-line parameter model the dialog edits, restores it on cancel, and
 * redraws only when a value changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using ColorDialog;
using M2UIControl.Views;

using Prism.Mvvm;

using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;

using Puzzle.Predefine.Command;

using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Views;

namespace VolatilityTrend2.ViewModels
{
    public class ChartLineControlViewModel : BindableBase
    {
        /// <summary>
        /// Raised only after a color or setting dialog is confirmed; Initial, SetLineStyle and
        /// SetLineVisible called directly do not raise it.
        /// </summary>
        public event Action SettingChanged;
        /// <summary>
        /// Set to Custom only when the color dialog returns a different color; as a plain
        /// auto-property it raises no change notification.
        /// </summary>
        public SeriesStyleType StyleType {  get; set; }

        /// <summary>
        /// Like the other wrapper properties, this reads and writes the model and skips the
        /// notification when the value is equal. Brushes compare by reference here, so a new brush
        /// of the same color still counts as a change.
        /// </summary>
        public System.Windows.Media.SolidColorBrush LineColor
        {
            get => m_objModel.LineColor;
            set
            {
                if (m_objModel.LineColor == value)
                {
                    return;
                }

                m_objModel.LineColor = value;
                RaisePropertyChanged(nameof(LineColor));
            }
        }

        public TechnicalChartViewModel ParentChartViewModel
        {
            get => m_objModel.ParentChartViewModel;
            set
            {
                if (m_objModel.ParentChartViewModel == value)
                {
                    return;
                }
                m_objModel.ParentChartViewModel = value;
                RaisePropertyChanged(nameof(ParentChartViewModel));
            }
        }

        public string Name
        {
            get => m_objModel.Name;
            set
            {
                if (m_objModel.Name == value)
                {
                    return;
                }

                m_objModel.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string Symbol
        {
            get => m_objModel.Symbol;
            set
            {
                if (m_objModel.Symbol == value)
                {
                    return;
                }

                m_objModel.Symbol = value;
                RaisePropertyChanged(nameof(Symbol));
            }
        }

        /// <summary>
        /// Initial sets this to the text form of Double.NaN in the current culture, so it shows no
        /// number until something else writes it.
        /// </summary>
        public string Value
        {
            get => m_objModel.Value;
            set
            {
                if (m_objModel.Value == value)
                {
                    return;
                }

                m_objModel.Value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public int LineThickness
        {
            get => m_objModel.LineThickness;
            set
            {
                if (m_objModel.LineThickness == value)
                {
                    return;
                }

                m_objModel.LineThickness = value;
                RaisePropertyChanged(nameof(LineThickness));
            }
        }

        public bool IsLineVisible
        {
            get => m_objModel.IsLineVisible;
            set
            {
                if (m_objModel.IsLineVisible == value)
                {
                    return;
                }
                m_objModel.IsLineVisible = value;
                RaisePropertyChanged(nameof(IsLineVisible));
            }
        }

        public LineType LineType
        {
            get => m_objModel.LineType;
            set
            {
                if (m_objModel.LineType == value)
                {
                    return;
                }
                m_objModel.LineType = value;
                RaisePropertyChanged(nameof(LineType));
            }
        }

        public LineUpdateType LineUpdateType
        {
            get => m_objModel.LineUpdateType;
            set
            {
                if (m_objModel.LineUpdateType == value)
                {
                    return;
                }
                m_objModel.LineUpdateType = value;
                RaisePropertyChanged(nameof(LineUpdateType));
            }
        }

        /// <summary>
        /// None hides the axis marker annotation; any other value maps to a combobox index one
        /// lower in ShowSettingDialog.
        /// </summary>
        public YAxisDisplayType YAxisDisplayType
        {
            get => m_objModel.YAxisDisplayType;
            set
            {
                if (m_objModel.YAxisDisplayType == value)
                {
                    return;
                }
                m_objModel.YAxisDisplayType = value;
                RaisePropertyChanged(nameof(YAxisDisplayType));
            }
        }

        public ICommand ColorChangedCommand
        {
            get
            {
                return m_objColorChangedCommand;
            }
        }

        public ICommand LineVisibleChangedCommand
        {
            get
            {
                return m_objLineVisibleChangedCommand;
            }
        }

        public ICommand SettingCommand
        {
            get
            {
                return m_objSettingCommand;
            }
        }

        /// <summary>
        /// Created once here and never replaced, so every wrapper property reads and writes this
        /// same instance.
        /// </summary>
        private readonly ChartLineControl m_objModel = new ChartLineControl();
        /// <summary>
        /// SetLineStyle recolors the arrow annotations in this list, and OnLineVisibleChanged shows
        /// or hides all of them with the line.
        /// </summary>
        public List<IAnnotationViewModel> Annotations = new List<IAnnotationViewModel>();
        /// <summary>
        /// Used only as a prefix in log messages; it stays empty until Initial runs.
        /// </summary>
        private string m_strVarietyNameCode = "";

        /// <summary>
        /// Both stay null until Initial assigns them.
        /// </summary>
        private LineRenderableSeriesViewModel m_objLineRenderable;
        private AxisMarkerAnnotationViewModel m_objAnnotation;

        //Command
        private readonly RelayCommand m_objColorChangedCommand;
        private readonly RelayCommand m_objLineVisibleChangedCommand;
        private readonly RelayCommand m_objSettingCommand;
        /// <summary>
        /// Holds the last combobox index the setting dialog returned, so the dialog can reopen on
        /// that choice while the marker is off (None). It starts at 0.
        /// </summary>
        private int m_iYAxisDisplaySelectedIndex;
        public ChartLineControlViewModel(TechnicalChartViewModel parentChartViewModel)
        {
            //Command
            m_objColorChangedCommand = new RelayCommand(OnColorChanged);
            m_objLineVisibleChangedCommand = new RelayCommand(OnLineVisibleChanged);
            m_objSettingCommand = new RelayCommand(OnSetting);
            
            ParentChartViewModel = parentChartViewModel;
        }

        /// <summary>
        /// The series and marker are stored before SetLineStyle, which writes to both. Thickness is
        /// fixed at 1 with a solid line. IsLineVisible and YAxisDisplayType are only stored here;
        /// the series and annotations are not shown or hidden until SetLineVisible or the
        /// visibility command runs.
        /// </summary>
        public void Initial(string strVarietyNameCode, string strSymbol, string strName, Color daColor, bool bIsLineVisible, YAxisDisplayType yAxisDisplayType, LineRenderableSeriesViewModel objLineRenderable, AxisMarkerAnnotationViewModel objAnnotation)
        {
            try
            {
                m_objAnnotation = objAnnotation;
                m_strVarietyNameCode = strVarietyNameCode;

                Name = strName;
                Symbol = strSymbol;
                IsLineVisible = bIsLineVisible;
                YAxisDisplayType = yAxisDisplayType;

                m_objLineRenderable = objLineRenderable;

                SetLineStyle(daColor, 1, LineType.Solid);
                Value = $"{Double.NaN}";
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so any fields assigned before the failure
                // keep their values.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Model properties are updated first, then the series stroke, thickness and dash pattern,
        /// then the marker colors. The marker background and every arrow Fill get the same brush
        /// instance as LineColor. Entries in Annotations that are not arrows keep their colors.
        /// </summary>
        public void SetLineStyle(Color objColor, int iThickness, LineType enumLineType)
        {
            try
            {
                LineColor = new System.Windows.Media.SolidColorBrush(objColor);
                LineThickness = iThickness;
                LineType = enumLineType;

                m_objLineRenderable.Stroke = objColor;
                m_objLineRenderable.StrokeThickness = iThickness;

                m_objLineRenderable.StrokeDashArray = GetLineType(enumLineType);
                m_objAnnotation.Background = LineColor;
                m_objAnnotation.Foreground = new System.Windows.Media.SolidColorBrush(objColor.CalculateForegroundColor());

                foreach (var objAnnotation in Annotations)
                {
                    if(objAnnotation is ArrowAnnotationViewModel)
                    {
                        ArrowAnnotationViewModel objArrowAnnotationViewModel = (ArrowAnnotationViewModel)objAnnotation;
                        objArrowAnnotationViewModel.Fill = LineColor;
                    }
                }

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds a new dash array on each call. Solid and any unlisted type return a one-element
        /// array holding 0. Dash {7, 3} repeats 7 drawn and 3 gap; DashDot chains that with the
        /// 2-and-2 dot pattern.
        /// </summary>
        private double [] GetLineType(LineType enumLineType)
        {
            double[] daResult;
            switch (enumLineType)
            {
                case LineType.Solid:
                    daResult = new double[1];
                    break;

                case LineType.Dash:
                    daResult = new double[2] { 7, 3 };
                    break;

                case LineType.Dot:
                    daResult = new double[2] { 2, 2 };
                    break;

                case LineType.DashDot:
                    daResult = new double[4] { 7, 3, 2, 2 };
                    break;

                default:
                    daResult = new double[1];
                    break;
            }
            return daResult;
        }

        /// <summary>
        /// The dialog opens with the current color and thickness. On OK the current LineType is
        /// kept, and SettingChanged is raised even if nothing changed. On cancel nothing is
        /// touched.
        /// </summary>
        private void OnColorChanged()
        {
            try
            {
                SmallColorDialog objDialog = new SmallColorDialog(LineColor.Color, LineThickness);

                if (objDialog.ShowDialog() == true)
                {
                    // Only a color change marks the style Custom; a thickness-only change leaves
                    // StyleType as it was.
                    if (objDialog.SelectedColor != LineColor.Color)
                    {
                        StyleType = SeriesStyleType.Custom;
                    }

                    SetLineStyle(objDialog.SelectedColor, objDialog.SelectedThickness, LineType);

                    SettingChanged?.Invoke();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Applies the current IsLineVisible and YAxisDisplayType without toggling them, so the
        /// bound property must already hold the new value when the command runs.
        /// </summary>
        private void OnLineVisibleChanged()
        {
            try
            {
                m_objLineRenderable.IsVisible = IsLineVisible;
                // Example: a visible line with YAxisDisplayType None shows the series and hides
                // the marker. A hidden line hides both, whatever the display type.
                m_objAnnotation.IsHidden = !IsLineVisible || YAxisDisplayType == YAxisDisplayType.None;
                foreach (var objAnnotation in Annotations)
                {
                    // These annotations follow line visibility only, not the marker setting.
                    objAnnotation.IsHidden = !IsLineVisible;
                }                
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Stores both values and then applies them through the same path as the visibility
        /// command, without raising SettingChanged.
        /// </summary>
        public void SetLineVisible(bool bIsVisible, YAxisDisplayType yAxisDisplayType)
        {
            try
            {
                IsLineVisible = bIsVisible;
                YAxisDisplayType = yAxisDisplayType;
                OnLineVisibleChanged();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Copies the current settings into the dialog's view model and shows the dialog modally.
        /// On OK it copies the results back, reapplies style and visibility and returns true. On
        /// cancel nothing is written back and it returns false.
        /// </summary>
        private bool ShowSettingDialog(StyleSettingView objView)
        {
            StyleSettingViewModel viewModel = objView.DataContext as StyleSettingViewModel;
            viewModel.LineColor = LineColor;
            viewModel.LineVisible = IsLineVisible;
            viewModel.ShowLineMarker = YAxisDisplayType != YAxisDisplayType.None;
            viewModel.LineThickness = LineThickness;
            viewModel.LineTypeSelected = LineType;
            viewModel.LineUpdateTypeSelected = LineUpdateType;
            viewModel.Title = ParentChartViewModel.Title;
            viewModel.ParentChartViewModel = this.ParentChartViewModel;

            // With the marker off there is no type to convert, so the remembered index is shown.
            // Otherwise, for example, a type whose value is 2 selects index 1.
            if (YAxisDisplayType == YAxisDisplayType.None)
            {
                viewModel.YAxisDisplaySelectedIndex = m_iYAxisDisplaySelectedIndex;
            }
            else
            {
                // yAxisDisplayType is 1-based, but combobox index is 0-based
                viewModel.YAxisDisplaySelectedIndex = (int)YAxisDisplayType - 1;
            }

            if (objView.ShowDialog() == true)
            {
                // All properties are assigned before the two calls below, because both calls read
                // them.
                LineColor = viewModel.LineColor;
                IsLineVisible = viewModel.LineVisible;
                YAxisDisplayType = viewModel.YAxisDisplayType;
                LineThickness = viewModel.LineThickness;
                LineType = viewModel.LineTypeSelected;
                LineUpdateType = viewModel.LineUpdateTypeSelected;
                m_iYAxisDisplaySelectedIndex = viewModel.YAxisDisplaySelectedIndex;

                // SetLineStyle builds a new brush from the chosen color, so the series, marker and
                // arrows get a fresh brush rather than the dialog's instance.
                SetLineStyle(LineColor.Color, LineThickness, LineType);
                SetLineVisible(IsLineVisible, YAxisDisplayType);

                SettingChanged?.Invoke();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The main window owns the dialog. Each specialised branch returns after its own dialog,
        /// so the plain dialog at the end runs only when the parent is neither chart type or this
        /// line's Name is missing from that chart's map.
        /// </summary>
        private void OnSetting()
        {
            StyleSettingView objView = new StyleSettingView() { Owner = Application.Current.MainWindow };

            StyleSettingViewModel viewModel = objView.DataContext as StyleSettingViewModel;

            if (ParentChartViewModel is IVChart ivChart)
            {
                // The dialog edits this noise-clearing model directly, so its three fields are
                // snapshotted first. They are restored on cancel, and the line is redrawn through
                // UpdateLine only if any of them changed.
                if (ivChart.NameToNoiseClearingMap.TryGetValue(Name, out var model))
                {
                    viewModel.IVNoiseClearingModel = model;

                    int prevDataPointsForSmoothing = model.DataPointsForSmoothing;
                    int prevEMAPeriod = model.EMAPeriod;
                    bool prevEnable = model.IsEnable;

                    if (ShowSettingDialog(objView))
                    {
                        if (model.DataPointsForSmoothing != prevDataPointsForSmoothing ||
                            model.EMAPeriod != prevEMAPeriod || 
                            model.IsEnable != prevEnable)
                        {
                            ivChart.UpdateLine();
                        }
                    }
                    else
                    {
                        model.DataPointsForSmoothing = prevDataPointsForSmoothing;
                        model.EMAPeriod = prevEMAPeriod;
                        model.IsEnable = prevEnable;
                    }

                    return;
                }
            }

            // CCParam is chart-wide and PeriodItem is per line, so both are snapshotted before the
            // dialog and put back on cancel.
            if (ParentChartViewModel is CC_Chart ccChart)
            {
                if (ccChart.NameToParamMap.TryGetValue(Name, out var paramModel))
                {
                    viewModel.CC_ChartParamModel = paramModel;

                    int prevCC = ccChart.CCParam;
                    var prevPeriodItem = paramModel.PeriodItem;
                    
                    if (ShowSettingDialog(objView))
                    {
                        // A CCParam change redraws every line and takes precedence. If both values
                        // changed, the period branch below is skipped and Interval and
                        // IntervalType are not recomputed.
                        if (ccChart.CCParam != prevCC)
                        {
                            ccChart.UpdateAllLine();
                        }
                        else if (paramModel.PeriodItem != prevPeriodItem)
                        {
                            // "chart" makes this line follow the parent chart's interval. Any
                            // other value is parsed, for example "30s" becomes Second, 30 and "5"
                            // becomes Minute, 5.
                            if (paramModel.PeriodItem.Value == "chart")
                            {
                                paramModel.Interval = ParentChartViewModel.Interval;
                                paramModel.IntervalType = ParentChartViewModel.IntervalType;
                            }
                            else
                            {
                                var period = ParsePeriod(paramModel.PeriodItem.Value);
                                
                                paramModel.IntervalType = period.Item1;
                                paramModel.Interval = period.Item2;
                            }
                            ccChart.UpdateLine(Name);
                        }
                    }
                    else
                    {
                        ccChart.CCParam = prevCC;
                        paramModel.PeriodItem = prevPeriodItem;
                    }

                    return;
                }
            }

            ShowSettingDialog(objView);
        }

        /// <summary>
        /// Only a trailing "s" is stripped. Any other text must be a plain integer for int.Parse,
        /// or it throws.
        /// </summary>
        private Tuple<IntervalType, int> ParsePeriod(string period)
        {
            if (period.EndsWith("s"))
            {
                return new Tuple<IntervalType, int>(IntervalType.Second, int.Parse(period.Substring(0, period.Length - 1)));
            }
            return new Tuple<IntervalType, int>(IntervalType.Minute, int.Parse(period));
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name. The message is prefixed with the
        /// variety code and a fixed class tag before it goes to the module logger.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolatilityTrend2Module.WriteLog("[" + m_strVarietyNameCode + "][ChartSelectorViewModel]" + strCallerName + "() " + strMsg, bIsException);
        }
    }
}
