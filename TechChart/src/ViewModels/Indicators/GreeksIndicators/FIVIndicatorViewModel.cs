/*
 * Line indicator for the Fiv indicator type, fittable through its base class, whose value format
 * is chosen by the caller. Its style settings offer one color and one line thickness, both seeded
 * from the base defaults and restorable through a reset command.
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
    class FIVIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType { get { return IndicatorType.Fiv; } }

        /// <summary>
        /// Unlike the Pskew and Ptail indicators, it passes no color and leaves the deletable flag
        /// untouched.
        /// </summary>
        public FIVIndicatorViewModel(PeriodType periodType, string valueFormat) : base(GlobalDefine.TITLE_FIV, periodType, valueFormat)
        {
        }

        /// <summary>
        /// Each AddRow key matches an AddColumn key, so every labelled row gets its editor; any
        /// exception is logged with the true flag and not rethrown.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.TITLE_FIV);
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
