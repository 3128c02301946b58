using System;
using Puzzle.Predefine.Command;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// A spread line drawn from the K bars of a spread symbol, in the price's format. Written from
    /// its callers in TechChartGraphViewModel.
    /// </summary>
    internal class SpreadIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Spread;

        public SpreadIndicatorViewModel(PeriodType periodType, string valueFormat)
            : base(GlobalDefine.TITLE_SPREAD, periodType, valueFormat)
        {
        }

        /// <summary>
        /// The symbol whose K bars the spread line shows. The part holds no spread editor, so the
        /// chart's own symbol is kept.
        /// </summary>
        public string EditSpread(string symbol)
        {
            WriteLog($"symbol:{symbol}");
            return symbol;
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_SPREAD);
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
