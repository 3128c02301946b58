/*
 * One named, titled row of setting entries. The constructor creates RowMembers as an empty
 * observable collection, so bound views see members as they are added or removed.
 */
using System.Collections.ObjectModel;

namespace SpreadTechChart.Models
{
    public class StyleRowModel
    {
        public string Title { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 行成员集
        /// <para>可能是颜色，线宽等</para>
        /// </summary>
        public ObservableCollection<SettingModelBase> RowMembers { get; set; }

        public StyleRowModel(string name, string title)
        {
            Name = name;
            Title = title;
            RowMembers = new ObservableCollection<SettingModelBase>();
        }
    }
}
