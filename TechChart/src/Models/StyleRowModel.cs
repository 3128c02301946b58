/*
 * One named, titled row of setting models. RowMembers keeps insertion order for display, a
 * dictionary keyed by SettingName gives lookup, and AddMember writes to both.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TechChart.Models
{
    public class StyleRowModel
    {
        public string Title { get; set; }

        public string Name { get; set; }

        public ObservableCollection<SettingModelBase> RowMembers { get; set; }

        private readonly Dictionary<string, SettingModelBase> _rowMemberDict = new Dictionary<string, SettingModelBase>();

        public StyleRowModel(string name, string title)
        {
            Name = name;
            Title = title;
            RowMembers = new ObservableCollection<SettingModelBase>();
        }

        public void AddMember(SettingModelBase settingModel)
        {
            RowMembers.Add(settingModel);
            // The indexer overwrites an existing key. A second member with the same SettingName
            // replaces the first in the lookup, while both stay in RowMembers.
            _rowMemberDict[settingModel.SettingName] = settingModel;
        }

        public SettingModelBase GetMember(string name)
        {
            // Returns null instead of throwing when the name is absent.
            if (ContainsMember(name))
                return _rowMemberDict[name];
            return null;
        }

        public bool ContainsMember(string name)
        {
            return _rowMemberDict.ContainsKey(name);
        }
    }
}
