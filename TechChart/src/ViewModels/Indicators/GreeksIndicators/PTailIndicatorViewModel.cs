/*
 * Fittable line indicator for the Ptail type, built with a fixed color and a two-decimal value
 * format and marked not deletable. Its style settings pair a color editor and a thickness editor,
 * both seeded from the base defaults, with a reset command bound to SetDefaultStyle.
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
    class PTailIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType { get { return IndicatorType.Ptail; } }

        /// <summary>
        /// Uses the same color string and "0.00" format as the Pskew indicator, so the two lines
        /// share a style.
        /// </summary>
        public PTailIndicatorViewModel(PeriodType periodType) : 
            base(GlobalDefine.TITLE_PTAIL, periodType, GlobalFunction.GetStringColor("#06D6A0"), "0.00")
        {
            IsDeleteable = false;
        }

        /// <summary>
        /// Row and column keys match by name; any exception is written to the log with the true
        /// flag and not rethrown.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.TITLE_PTAIL);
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
