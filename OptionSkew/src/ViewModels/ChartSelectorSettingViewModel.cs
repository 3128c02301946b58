/*
 * Holds a list of keyed checkbox items for the chart selectors and persists each item's checked
 * state as text. Values are stored under section "OptionSkew" with key
 * "ChartSelectorSetting_<key>" in a settings file whose path is passed in. TryGetValue looks items
 * up by key, and changing an item's IsChecked writes the new value straight to the user setting
 * path. GetSelectorSetting reads a stored value back, with a fallback.
 */
using System.Collections.ObjectModel;
using System.Linq;
using OptionSkew.Utilities;
using Prism.Ioc;
using Prism.Mvvm;
using TCoreAPI;

namespace OptionSkew.ViewModels
{
    public class ChartSelectorSettingViewModel
    {
        private const string _settingPrefix = "ChartSelectorSetting";

        public ObservableCollection<ChartSelectorSettingItemViewModel> ItemsSource { get; set; }

        public bool TryGetValue(string key, out bool value)
        {
            ChartSelectorSettingItemViewModel item =
                ItemsSource.FirstOrDefault(i => i.Key == key);
            if (item == null)
            {
                value = false;
                return false;
            }
            value = item.IsChecked;
            return true;
        }

        public static bool GetSelectorSetting(string key, bool defaultValue, string path)
        {
            string value = Util.ReadString("OptionSkew", $"{_settingPrefix}_{key}", "", path);
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // An empty or missing entry yields defaultValue, but unparsable text such as "yes"
            // yields false rather than defaultValue; bool.TryParse accepts "True" or "false" in
            // any letter case.
            return bool.TryParse(value, out var result) ? result : false;
        }

        public static void SetSelectorSetting(string key, bool value, string path)
        {
            Util.WriteString("OptionSkew", $"{_settingPrefix}_{key}", value.ToString(), path);
        }
    }

    public class ChartSelectorSettingItemViewModel : BindableBase
    {
        #region Fields
        private string _key;
        private string _name;
        private bool _isChecked;
        #endregion

        #region Properties
        public string Key
        {
            get { return _key; }
            set { SetProperty(ref _key, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // SetProperty returns true only when the value actually changes, so reassigning
                // the same state neither notifies nor writes to the settings file.
                if (SetProperty(ref _isChecked, value))
                {
                    ChartSelectorSettingViewModel.SetSelectorSetting(_key, value, GlobalDefine.USER_SETTING_PATH);
                }
            }
        }
        #endregion

        public ChartSelectorSettingItemViewModel(string key, string name, bool isChecked)
        {
            _key = key;
            _name = name;
            // The fields are set directly, so construction neither raises change notifications nor
            // writes the setting back.
            _isChecked = isChecked;
        }
    }
}
