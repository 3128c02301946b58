/*
 * Fittable line indicator for the Pskew type, built with a fixed color and a two-decimal value
 * format and marked not deletable. Its style settings expose a color editor and a thickness editor
 * seeded from the base defaults, with a reset command that calls SetDefaultStyle.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Windows;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;

namespace TechChart.ViewModels.Indicators.GreeksIndicators
{
    class PSkewIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType { get { return IndicatorType.Pskew; } }

        /// <summary>
        /// The color string and "0.00" format are fixed here rather than taken from the caller.
        /// </summary>
        public PSkewIndicatorViewModel(PeriodType periodType) :
            base(GlobalDefine.TITLE_PSKEW, periodType, GlobalFunction.GetStringColor("#06D6A0"), "0.00")
        {
            IsDeleteable = false;

        }

        /// <summary>
        /// Rows and columns are paired by their shared key names; an exception is logged and
        /// swallowed, so the manager can be left partly configured.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.TITLE_PSKEW);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
    }
}
