/*
 * Builds the style settings of the at-the-money IV indicator: a colour row and a thickness row,
 * each with its editor column, plus a reset command that restores the default style. Fitting,
 * formatting and drawing all come from FittableIndicatorViewModel.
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
    /// The at-the-money implied volatility line (SubDataType.ATM_IV), in the format the global IV
    /// display setting gives.
    /// </summary>
    internal class ATMIVIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Atm_iv;

        public ATMIVIndicatorViewModel(PeriodType periodType, string valueFormat)
            : base(GlobalDefine.TITLE_ATM_IV, periodType, valueFormat)
        {
        }

        protected override void InitializeSettingManager()
        {
            // Any failure while building the rows is logged as an exception and swallowed, so the
            // indicator is still constructed but StyleSettingManager may be left partly filled.
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_ATM_IV);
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
