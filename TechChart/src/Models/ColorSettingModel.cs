/*
 * Holds one color choice for a settings row and raises change notification on each set, so a bound
 * view updates. Clone copies the name, the display name and the current color into a new instance.
 */
using System.Windows.Media;

namespace TechChart.Models
{
    public class ColorSettingModel : SettingModelBase
    {
        private Color _settingColor;

        public Color SettingColor
        {
            get => _settingColor;
            set => SetProperty(ref _settingColor, value);
        }

        public ColorSettingModel(string name, string displayName, Color color)
            : base(name, displayName)
        {
            SettingColor = color;
        }

        public ColorSettingModel()
        {
        }

        public override SettingModelBase Clone()
        {
            return new ColorSettingModel(SettingName, SettingDisplayName, SettingColor);
        }
    }
}
