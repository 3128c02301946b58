/*
 * Abstract base for named setting entries. Name and display name notify on change, and every
 * subclass must implement Clone to return a new instance of its own kind carrying the same values.
 */
using Prism.Mvvm;

namespace SpreadTechChart.Models
{
    public abstract class SettingModelBase : BindableBase
    {
        private string _settingName;
        public string SetingName
        {
            get { return _settingName; }
            set { SetProperty(ref _settingName, value); }
        }

        private string _settingDisplayName;
        public string SettingDisplayName
        {
            get { return _settingDisplayName; }
            set { SetProperty(ref _settingDisplayName, value); }
        }

        public SettingModelBase(string name, string displayName)
        {
            SetingName = name;
            SettingDisplayName = displayName;
        }

        public abstract SettingModelBase Clone();
    }
}
