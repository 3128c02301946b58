using System;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// A spread line drawn from the K bars of a spread symbol, in the price's format: the chart's
    /// month-option symbol (".U_", see GlobalFunction.GetUSymbol) less its underlying, registered
    /// with the greeks engine the way VolCurveManager and VolatilityTrend2 register theirs.
    /// </summary>
    internal class SpreadIndicatorViewModel : FittableIndicatorViewModel
    {
        private const string SpreadSymbolTitle = "TC.SP.Algo.TechChart.";

        public override IndicatorType IndicatorType => IndicatorType.Spread;

        public SpreadIndicatorViewModel(PeriodType periodType, string valueFormat)
            : base(GlobalDefine.TITLE_SPREAD, periodType, valueFormat)
        {
        }

        /// <summary>
        /// Registers "A.Price-B.Price" of the symbol and its underlying (the symbol without "U_")
        /// and returns the spread's symbol, whose K bars the line shows.
        /// </summary>
        public string EditSpread(string symbol)
        {
            var underlying = symbol.Replace(".U_", ".");
            var spreadSetting = new SpreadSetting
            {
                Symbol = SpreadSymbolTitle + symbol + underlying,
                SymbolA = symbol,
                SymbolB = underlying,
                Formula = "A.Price-B.Price"
            };
            spreadSetting.SymbolName = spreadSetting.Symbol;
            TechChartModule.GreekServices.EditSpread(spreadSetting);
            WriteLog($"symbol:{symbol}, spread:{spreadSetting.Symbol}");
            return spreadSetting.Symbol;
        }

        /// <summary>
        /// A new chart symbol gets its own spread, as HVIndicatorViewModel gets its own HV symbol.
        /// </summary>
        public override void Reload(string symbol)
        {
            base.Reload(EditSpread(symbol));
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
