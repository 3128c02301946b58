/*
 * Sets up a put/call volume ratio indicator. The constructor fixes percentage formatting, then
 * runs the base-class renderable, annotation and setting hooks in that order. The style settings
 * hold one colour row and one thickness row, each with a single column, and the reset command
 * routes back to SetDefaultStyle.
 */
using System;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Put/call volume ratio line, shown as a percentage; unlike the other indicators it is bound
    /// to no price indicator.
    /// </summary>
    internal class VolumnPCRatioIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Volume_PC_Ratio;

        public VolumnPCRatioIndicatorViewModel(PeriodType periodType) : base(GlobalDefine.TITLE_VOL_PC_RATIO, periodType)
        {
            // "P" formatting multiplies by 100, so a stored ratio of 0.25 is shown as 25%.
            ValueFormat = "P";

            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                // A new manager replaces any earlier one, so calling this again drops edited
                // colour and thickness values.
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_VOLUMN_PC_RATIO);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                // The base-class DefaultColor and DefaultThickness are the starting values for
                // each column.
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the constructor still finishes with a partly
                // built manager.
                WriteLog($"{ex}", true);
            }
        }
    }
}
