/*
 * Shows a historical-volatility line whose data is loaded by symbol, not computed from a bound
 * indicator. Reload sends a parameter string naming the target symbol and a fixed set of periods,
 * then loads a derived HV symbol through the base class. The user's chosen period is stored in
 * Param and announced through ParamChanged. The indicator is kept only on daily bars and removes
 * itself on any other period. Style and period settings are edited in a dialog, and the edits are
 * rolled back on cancel.
 */
using System;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;
using Puzzle.Predefine.Command;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    class HVIndicatorViewModel : FittableIndicatorViewModel
    {
        /// <summary>
        /// The default period; it sets the initial Param, the combo box default, and the value used
        /// by the reset command.
        /// </summary>
        private const int _defaultParam = 20;
        public int Param { get; set; }
        public override IndicatorType IndicatorType => IndicatorType.HV;
        public event Action<int> ParamChanged;

        #region constructor
        public HVIndicatorViewModel(PeriodType periodType) :
            base("HV", periodType, "0.00")
        {
            Param = _defaultParam;
            SubTitle = Param.ToString();
        }
        #endregion

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", "HV");
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                // The period is picked from a fixed list, not typed in. The list matches the
                // periods requested in GetHvParam except for 1.
                ParamSettingManager.AddColumn("period",
                    new NumComboBoxSettingModel("period", "", new[] { 5, 10, 20, 30, 40, 60, 80 }, _defaultParam));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception e)
            {
                // Setup errors are logged, not thrown, so a failure partway through leaves the
                // managers partly built.
                WriteLog($"{e}", true);
            }
        }

        public override void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            // Switching to any period other than daily removes the indicator instead of
            // recalculating it.
            if (newPeriodType != PeriodType.OneDay)
            {
                RemoveSelf();
            }
            else
            {
                base.UpdatePeriodType(oldPeriodType, newPeriodType);
            }
        }


        public override void SetDefaultParam()
        {
            try
            {
                WriteLog();
                // Only the combo box value changes here; Param is updated later, when the dialog
                // is confirmed in OnEditSetting.
                ParamSettingManager.GetSettingModel<NumComboBoxSettingModel>
                    ("period", "period").Value = _defaultParam;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        #region windows setting
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog();
                // Clones are taken before the dialog opens because the dialog receives the live
                // managers; on cancel, the clones replace them.
                IndicatorSettingManager oldSetting = StyleSettingManager.Clone();
                IndicatorSettingManager oldParamSetting = ParamSettingManager.Clone();
                IndicatorSettingView settingWindowView = OpenSettingWindow(ParamSettingManager, StyleSettingManager);
                bool? dialogResult = settingWindowView.ShowDialog();
                if (dialogResult == true)
                {
                    var dataContext = settingWindowView.DataContext as IndicatorSettingViewModel;
                    if (dataContext?.StyleSettingManager != null)
                    {
                        Color lineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(
                            "color", "color").SettingColor;
                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>(
                            "thickness", "thickness").Value;
                        int period = ParamSettingManager.GetSettingModel<NumComboBoxSettingModel>
                            ("period", "period").Value;

                        // annnotation
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ((HorizontalLineAnnotationViewModel)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT]).Stroke = lineColor;
                            ((HorizontalLineAnnotationViewModel)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT]).Foreground = new System.Windows.Media.SolidColorBrush(lineColor.CalculateForegroundColor());
                        });
                        // lineRenderableSeries
                        _lineRenderableSeriesViewModel.Stroke = lineColor;
                        _lineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        // A new period is announced through ParamChanged before the subtitle
                        // changes, and no event is raised when the period is unchanged. The data
                        // itself is not reloaded in this method.
                        if (Param != period)
                        {
                            Param = period;
                            ParamChanged?.Invoke(period);
                            SubTitle = period.ToString();
                        }
                        WriteLog($"lineColor:{lineColor}, lineThickness:{lineThickness}, period:{period}");
                    }
                }
                else
                {
                    StyleSettingManager = oldSetting;
                    ParamSettingManager = oldParamSetting;
                    WriteLog("cancel");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        #endregion

        #region FittableIndicator
        public override void Reload(string symbol)
        {
            // SubInfo.Param is set before the base reload is called. For example, symbol ABC gives
            // TargetSymbol=ABC;RTHV=1,5,10,20,30,40,60,80.
            SubInfo.Param = GetHvParam(symbol);
            base.Reload(GetHvSymbol(symbol, Param));
        }
        public string GetHvSymbol(string symbol, int param)
        {
            // The result is built from the prefix and the symbol alone; for example, ABC gives the
            // prefix followed by ABC.HV.1.
            return $"{GlobalDefine.USER_DEFINE_TITLE}{symbol}.HV.1";
        }
        public string GetHvParam(string symbol)
        {
            return $"TargetSymbol={symbol};RTHV=1,5,10,20,30,40,60,80";
        }
        #endregion
    }
}
