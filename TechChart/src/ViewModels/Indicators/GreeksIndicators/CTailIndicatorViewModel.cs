/*
 * Defines the CTail line indicator, shown with two decimals and linked to a PTail indicator passed
 * in at construction. Removing it first calls RemoveSelf on the linked PTail indicator and then
 * runs the base removal for itself. A null link is allowed, and then only this indicator is
 * removed. Its style panel has a color row and a line thickness row seeded from the base defaults,
 * and a reset command that restores them.
 */
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using System;
using Puzzle.Predefine.Command;

namespace TechChart.ViewModels.Indicators.GreeksIndicators
{
    internal class CTailIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Ctail;
        private readonly PTailIndicatorViewModel _pTailIndicatorViewModel;

        public CTailIndicatorViewModel(PeriodType periodType, PTailIndicatorViewModel pTailIndicatorViewModel)
            : base(GlobalDefine.TITLE_CTAIL, periodType, "0.00")
        {
            _pTailIndicatorViewModel = pTailIndicatorViewModel;
        }

        protected override void OnRemoveIndicator()
        {
            // The partner's removal runs before this instance's own removal.
            _pTailIndicatorViewModel?.RemoveSelf();
            base.OnRemoveIndicator();
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.TITLE_CTAIL);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
    }
}
