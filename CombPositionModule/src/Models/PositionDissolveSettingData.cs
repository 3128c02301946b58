/*
 * Backing fields for the position-dissolve settings, wrapped by PositionDissolveSettingViewModel.
 * Both up-down ranges default to 1..1, and the two up-down texts start null, unlike the other text
 * fields.
 */
using CombPositionModule.ViewModels;

namespace CombPositionModule.Models
{
    public class PositionDissolveSettingData
    {
        public string StrategyText = "";
        public string ProductText = "";
        public string SumLongQtyText = "";
        public string SumShortQtyText = "";
        public bool LongStackPanelEnable = true;
        public bool ShortStackPanelEnable = true;
        public string LongIntegerUpDownText;
        public string ShortIntegerUpDownText;
        public int LongIntegerUpDownMinimum = 1;
        public int ShortIntegerUpDownMinimum = 1;
        public int LongIntegerUpDownMaximum = 1;
        public int ShortIntegerUpDownMaximum = 1;
        public int objectType_SettingLongShort = 1;

    }
}
