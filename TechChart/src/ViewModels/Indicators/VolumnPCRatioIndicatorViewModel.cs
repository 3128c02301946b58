/*
 * Supplies the put/call volume ratio indicator. The base class, given the title, period and "P"
 * format, does the drawing. This class adds only its indicator type and a settings table of line
 * colour and thickness.
 */
using System;
using Puzzle.Predefine.Command;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// Put/call volume ratio line, shown as a percentage ("P"); it shares its subscription with
    /// OIPCRatioIndicatorViewModel. The same as SpreadTechChart's copy.
    /// </summary>
    internal class VolumnPCRatioIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Volume_pc_ratio;

        public VolumnPCRatioIndicatorViewModel(PeriodType periodType)
            : base(GlobalDefine.TITLE_VOL_PC_RATIO, periodType, "P")
        {
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                // Each row holds one column keyed like the row, and Reset calls SetDefaultStyle.
                // DefaultColor and DefaultThickness come from the base class.
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_VOLUMN_PC_RATIO);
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
