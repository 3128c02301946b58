/*
 * Defines the ATM STD TV line indicator on a fittable base, with a fixed indicator type and a
 * value format chosen by the caller. Its style panel has a color row and a line thickness row,
 * each backed by a setting model seeded from the base defaults. The panel's reset command restores
 * the default style.
 */
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using System;
using Puzzle.Predefine.Command;

namespace TechChart.ViewModels.Indicators.GreeksIndicators
{
    internal class ATMSTDTVIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Atm_std_tv;
        public ATMSTDTVIndicatorViewModel(PeriodType periodType, string valueFormat)
            : base(GlobalDefine.TITLE_ATM_STD_TV, periodType, valueFormat)
        {
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                // Replaces whatever manager was set before, including the empty one the base
                // constructor creates, so earlier rows do not carry over.
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.TITLE_ATM_STD_TV);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                // Errors while building the panel are logged and not rethrown, so
                // StyleSettingManager keeps only the rows and columns added before the failure.
                WriteLog($"{e}", true);
            }
        }

    }
}
