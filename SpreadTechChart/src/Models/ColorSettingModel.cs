/*
 * A colour setting entry that notifies bound views when its colour changes, and whose Clone
 * returns an independent copy of it.
 */
using System.Windows.Media;

namespace SpreadTechChart.Models
{
    public class ColorSettingModel : SettingModelBase
    {
        private Color _settingColor;
        public Color SettingColor
        {
            get { return _settingColor; }
            set { SetProperty(ref _settingColor, value); }
        }

        public ColorSettingModel(string name, string displayName, Color color)
            : base(name, displayName)
        {
            SettingColor = color;
        }

        public override SettingModelBase Clone()
        {
            // Color is a struct, so the clone shares no colour state with the original, and only
            // the name strings are shared.
            return new ColorSettingModel(this.SetingName, this.SettingDisplayName, this.SettingColor);
        }
    }
}
