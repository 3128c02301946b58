/*
 * Builds the view model for one chart indicator: the constructor hands a title constant, the
 * period type and "P" to the base class, and InitializeSettingManager sets up the style editor
 * with a colour row and a line-thickness row.
 */
using System;
using System.Windows;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// OI P/Cレシオ インジケータViewModel
    /// </summary>
    internal class OIPCRatioIndicatorViewModel : FittableIndicatorViewModel
    {
        public OIPCRatioIndicatorViewModel(Enums.PeriodType periodType) :
            base(Utilities.GlobalDefine.TITLE_OI_PC_RATIO, periodType, "P")
        {
        }

        public override Enums.IndicatorType IndicatorType => Enums.IndicatorType.Oi_pc_ratio;

        // スタイルマネージャ
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new Managers.IndicatorSettingManager();
                StyleSettingManager.AddRow("color", Utilities.GlobalDefine.STYLE_OI_PC_RATIO);
                StyleSettingManager.AddRow("thickness", Utilities.GlobalDefine.STYLE_LINE_THICKNESS);

                // Each column reuses its row's key; initial values come from the base class's
                // DefaultColor and DefaultThickness.
                StyleSettingManager.AddColumn("color", new Models.ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new Models.ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new Puzzle.Predefine.Command.RelayCommand(SetDefaultStyle);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(InitializeSettingManager));
            }
        }
    }
}
