/*
 * Integer combo-box setting. Clone goes through the base constructor, so the current Value is
 * checked against Values again.
 */
namespace TechChart.Models
{
    public class NumComboBoxSettingModel : ComboBoxSettingModelBase<int>
    {
        public NumComboBoxSettingModel(string name, string displayName, int[] values, int selectedValue)
            : base(name, displayName, values, selectedValue)
        {
        }

        public NumComboBoxSettingModel()
        {
        }

        public override SettingModelBase Clone()
        {
            // Values is passed as the same array reference, so the clone and the original share
            // one array.
            return new NumComboBoxSettingModel(SettingName, SettingDisplayName, Values, Value);
        }
    }
}
