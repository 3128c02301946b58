using Prism.Mvvm;

namespace TechChart.Models
{
    /// <summary>
    /// Base ViewModel class for setting views
    /// Subclass will "extend" this class
    /// </summary>
    public abstract class SettingModelBase : BindableBase
    {
        private string _settingName;
        private string _settingDisplayName;

        /// <summary>
        /// Each subclass returns a new instance with the same names and value.
        /// IndicatorSettingManager.Clone relies on this to copy a whole setting set.
        /// </summary>
        public abstract SettingModelBase Clone();

        /// <summary>
        /// Unique string identifier of setting
        /// </summary>
        public string SettingName
        {
            get => _settingName;
            set => SetProperty(ref _settingName, value);
        }

        /// <summary>
        /// Name that will be showed in indicator
        /// </summary>
        public string SettingDisplayName
        {
            get => _settingDisplayName;
            set => SetProperty(ref _settingDisplayName, value);
        }

        public SettingModelBase(string name, string displayName)
        {
            SettingName = name;
            SettingDisplayName = displayName;
        }

        /// <summary>
        /// The parameterless constructor leaves both names null. It exists for new() callers that
        /// need a blank default.
        /// </summary>
        public SettingModelBase()
        {
        }
    }
}
