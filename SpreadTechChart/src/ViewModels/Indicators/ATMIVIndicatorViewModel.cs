/*
 * Sets up the at-the-money implied volatility line in its own pane. The constructor fixes the
 * value format, then prepares rendering, annotation and the style settings, and the settings'
 * reset command restores the default style.
 */
using System;
using Puzzle.Predefine.Command;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// The at-the-money implied volatility line (SubDataType.ATM_IV) in its own pane, drawn for
    /// SpreadTechChartGraphViewModel like the other fitted lines of SpreadTechChart
    /// (OIPCRatioIndicatorViewModel).
    /// </summary>
    class ATMIVIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.ATM_IV;

        public ATMIVIndicatorViewModel(PeriodType periodType) : base(GlobalDefine.TITLE_ATM_IV, periodType)
        {
            // Custom format with two decimals, so 23.456 is shown as 23.46.
            ValueFormat = "0.00";
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                // Each style row and its column share a key ("color", "thickness"); the column
                // models start from DefaultColor and DefaultThickness.
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_ATM_IV);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the constructor still returns, possibly with the
                // settings only partly filled.
                WriteLog($"{ex}", true);
            }
        }
    }
}
