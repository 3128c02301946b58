/*
 * Integer setting entry that notifies on change of Value. Clone rebuilds it from name, display
 * name and value, so the copy can be edited without affecting the original.
 */
namespace SpreadTechChart.Models
{
    public class ThicknessSettingModel : SettingModelBase
    {
        private int _value;

        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public ThicknessSettingModel(string name, string displayName, int value)
            : base(name, displayName)
        {
            Value = value;
        }

        public override SettingModelBase Clone()
        {
            return new ThicknessSettingModel(this.SetingName, this.SettingDisplayName, this.Value);
        }
    }
}
