/*
 * Integer setting entry with change notification on Value. Clone creates a new instance carrying
 * the same name, display name and number, so edits to one never reach the other.
 */
namespace SpreadTechChart.Models
{
    public class ValueSettingModel : SettingModelBase
    {
        private int _value;

        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public ValueSettingModel(string name, string displayName, int value)
            : base(name, displayName)
        {
            Value = value;
        }

        public override SettingModelBase Clone()
        {
            return new ValueSettingModel(this.SetingName, this.SettingDisplayName, this.Value);
        }
    }
}
