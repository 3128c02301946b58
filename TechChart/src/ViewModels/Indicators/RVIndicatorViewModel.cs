/*
 * Configures an "RV" line indicator whose data is fetched by a composed symbol rather than
 * computed locally. Two setting managers hold colour, thickness and a period choice of 5, 10 or
 * 20. Reload stores the source symbol and fills SubInfo with a parameter string and day counts
 * derived from Param and the numeric PeriodType. It then hands a composed RV symbol to the base
 * Reload. Changing to a daily period removes the indicator, and any other change reloads with the
 * stored symbol. Editing settings works on the live managers, restores clones on cancel, and on
 * confirm pushes colour and thickness to the annotation and series and raises ParamChanged when
 * the period changes.
 */
using Puzzle.Predefine.Command;
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Enums;
using TechChart.Utilities;
using TechChart.Views;
using SciChart.Charting.Model.ChartSeries;

namespace TechChart.ViewModels.Indicators
{
    internal class RVIndicatorViewModel : FittableIndicatorViewModel
    {
        #region define
        /// <summary>
        /// Used as the starting Param, the default combo-box choice and the reset value.
        /// </summary>
        private const int _defaultParam = 5;

        /// <summary>
        /// 設定給Server Symbol去要資料所需的參數
        /// </summary>
        private string _sourceSymbol;

        #endregion

        #region Properties
        public int Param { get; set; }
        public override IndicatorType IndicatorType { get => IndicatorType.RV; }
        #endregion

        #region Event
        public event Action<int> ParamChanged;
        #endregion
        #region Constructor
        /// <summary>
        /// Param starts at 5, so the subtitle shows "5" until the period is edited.
        /// </summary>
        public RVIndicatorViewModel(PeriodType periodType) : base("RV", periodType, "0.00")
        {
            Param = _defaultParam;
            SubTitle = Param.ToString();
        }
        #endregion


        #region Private Method
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", "RV");
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                // The combo offers 5, 10 and 20, with 5 preselected.
                ParamSettingManager.AddColumn("period", new NumComboBoxSettingModel("period", "", new int[] { _defaultParam, 10, 20 }, _defaultParam));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }


        #endregion

        #region Public Method
        public override void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            // The new period type is stored first, so the Reload below builds its symbol and day
            // counts from the new value.
            base.PeriodType = newPeriodType;
            // 若切換日線，移除自己
            if (newPeriodType == PeriodType.OneDay)
            {
                RemoveSelf();
            }
            else
            {//有切換日期
                // Reuses the symbol from the last Reload; if none was ever set, GetRvParam throws
                // inside Reload.
                Reload(_sourceSymbol);
            }
        }

        public override void SetDefaultParam()
        {
            try
            {
                WriteLog("", false);
                // Only the setting model changes here; Param and SubTitle stay as they are until a
                // confirmed edit reads this value.
                ParamSettingManager.GetSettingModel<NumComboBoxSettingModel>("period", "period").Value = _defaultParam;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("");

                // The dialog edits these managers in place, so copies are taken first and swapped
                // back in if the dialog is cancelled.
                IndicatorSettingManager saveStyleSettingManager = StyleSettingManager.Clone();
                IndicatorSettingManager saveParamSettingManager = ParamSettingManager.Clone();

                IndicatorSettingView settingView = OpenSettingWindow(ParamSettingManager, StyleSettingManager);
                if (settingView.ShowDialog() == true)
                {
                    // If the dialog's context is not a setting view model with a style manager, a
                    // confirmed dialog applies nothing, and the in-place edits stay in the
                    // managers.
                    if (((settingView.DataContext as IndicatorSettingViewModel)?.StyleSettingManager) != null)
                    {
                        Color selectedColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color").SettingColor;
                        int thickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;
                        int rvPeriod = ParamSettingManager.GetSettingModel<NumComboBoxSettingModel>("period", "period").Value;

                        // Annotation Update
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = selectedColor;
                            (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(selectedColor));
                        });

                        // Series Update
                        _lineRenderableSeriesViewModel.Stroke = selectedColor;
                        _lineRenderableSeriesViewModel.StrokeThickness = thickness;

                        // ParamChanged fires only on a real change, and this method does not
                        // reload the data itself.
                        if (Param != rvPeriod)
                        {
                            Param = rvPeriod;
                            ParamChanged?.Invoke(Param);
                            SubTitle = rvPeriod.ToString();
                        }

                        WriteLog(string.Format("lineColor:{0}, lineThickness:{1}, period:{2}", selectedColor, thickness, rvPeriod));
                    }
                }
                else
                {
                    StyleSettingManager = saveStyleSettingManager;
                    ParamSettingManager = saveParamSettingManager;
                    WriteLog("cancel");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public override void Reload(string symbol)
        {
            // The symbol must be stored before GetRvParam and GetRvSymbol run, because both throw
            // when it is null or empty.
            SetSourceSymbol(symbol);
            // The parameter string carries the numeric period type, not Param. With source "ABC"
            // and period value 3 it is "TargetSymbol=ABC;RTRV=3,5,10,20".
            SubInfo.Param = GetRvParam((int)PeriodType);
            SubInfo.FirstSubDays = FirstSubDays;
            SubInfo.NextSubDays = NextSubDays;
            base.Reload(GetRvSymbol((int)PeriodType, Param));
        }

        public string GetRvSymbol(int period, int param)
        {
            if (string.IsNullOrEmpty(_sourceSymbol))
                throw new Exception($"Source symbol not set value");
            // With source "ABC" and period value 3 this gives USER_DEFINE_TITLE followed by
            // "ABC.RV.3.1".
            return $"{GlobalDefine.USER_DEFINE_TITLE}{_sourceSymbol}.RV.{period}.1";
        }
        public string GetRvParam(int period)
        {
            if (string.IsNullOrEmpty(_sourceSymbol))
                throw new Exception($"Source symbol not set value");
            return $"TargetSymbol={_sourceSymbol};RTRV={period},5,10,20";
        }
        public void SetSourceSymbol(string symbol)
        {
            _sourceSymbol = symbol;
        }

        public int FirstSubDays
        {
            // Param × period value × 1.8, truncated. For example, Param 5 and period value 3 give
            // 27 days, while NextSubDays gives 15.
            get => (int)((Param) * ((int)PeriodType) * 1.8);
        }
        public int NextSubDays
        {
            get => Param * ((int)PeriodType);
        }
        public string SourceSymbol { get => _sourceSymbol; }

        #endregion
    }
}
