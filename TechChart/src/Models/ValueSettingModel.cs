/*
 * Integer value setting with change notification. Clone builds a new instance with the same name,
 * display name and value, so edits to the copy don't reach the original.
 */
namespace TechChart.Models
{
	public class ValueSettingModel : SettingModelBase
	{
		private int _value;

		public int Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		public ValueSettingModel(string name, string displayName, int value)
			: base(name, displayName)
		{
			Value = value;
		}

		public ValueSettingModel()
		{
		}

		public override SettingModelBase Clone()
		{
			return new ValueSettingModel(SettingName, SettingDisplayName, Value);
		}
	}
}
