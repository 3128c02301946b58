/*
 * Integer thickness setting that notifies on change. Clone copies the name, the display name and
 * the current value into a new instance.
 */
namespace TechChart.Models
{
    public class ThicknessSettingModel : SettingModelBase
    {
        private int _value;

        public int Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public ThicknessSettingModel(string name, string displayName, int value)
            : base(name, displayName)
        {
            // No range check is made, so zero or negative values are stored as given.
            Value = value;
        }

        public ThicknessSettingModel()
        {
        }

        public override SettingModelBase Clone()
        {
            return new ThicknessSettingModel(SettingName, SettingDisplayName, Value);
        }
    }
}
