/*
 * Assigns series colors from palettes read from GlobalSeriesColor.ini beside the executable. The
 * constructor loads every group, picks the selected one and builds a month-to-color map. SetGroup
 * and SetMonths rebuild that map and GetColor reads it, all under one lock. Plain month keys and
 * "-Call" keys cycle forward through the palette, "-Put" keys run backward from the last color,
 * and a "Target" key holds the group's target color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.IO;
using TCoreAPI;
using System.Reflection;

namespace OptionSkew.Utilities
{
    internal class SeriesColorManager
    {
        /// <summary>
        /// Keys are the month strings as given, the same strings with "-Call" or "-Put" appended,
        /// and "Target".
        /// </summary>
        private readonly Dictionary<string, Color> _colorByMonth = new Dictionary<string, Color>();
        private readonly Dictionary<string, List<Color>> _colorsByGroup = new Dictionary<string, List<Color>>();
        private readonly Dictionary<string, Color> _targetColorByGroup = new Dictionary<string, Color>();
        private readonly object _lock = new object();
        List<string> _months;
        readonly string _seriesColorPath;
        string _selectedColorGroup = string.Empty;

        public string SelectedColorGroup { get { return _selectedColorGroup; } }
        /// <summary>
        /// Null when the selected group is not loaded, for example when the file lists no groups.
        /// </summary>
        public List<Color> CurrentGroupColors
        {
            get
            {
                if (_colorsByGroup.ContainsKey(_selectedColorGroup))
                    return _colorsByGroup[_selectedColorGroup];

                return null;
            }
        }
        public Color CurrentTargetColor
        {
            get
            {
                if (_targetColorByGroup.ContainsKey(_selectedColorGroup))
                    return _targetColorByGroup[_selectedColorGroup];
                else
                    return Colors.Red;
            }
        }

        /// <summary>
        /// SetGroup accepts these only if the file defines a group with that exact name.
        /// </summary>
        public const string DARK_THEME_GROUP = "Group_1";
        public const string LIGHT_THEME_GROUP = "Group_2";

        public SeriesColorManager(List<string> months)
        {
            // ToList takes a copy, so later changes to the caller's list do not reach _months.
            _months = months.ToList();
            // 讀取GlobalSeriesColor.ini
            string strExeFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            _seriesColorPath = strExeFolder + "\\GlobalSeriesColor.ini";
            CreateGroupColors();
            DistributeColor(months);
        }

        public void SetGroup(string group)
        {
            lock (_lock)
            {
                // An unknown group or the group already selected is ignored; otherwise the stored
                // months are recolored with the new palette.
                if (group != _selectedColorGroup && _colorsByGroup.ContainsKey(group))
                {
                    _selectedColorGroup = group;
                    DistributeColor(_months);
                }
            }
        }

        public void SetMonths(IEnumerable<string> months)
        {
            lock (_lock)
            {
                _months = months.ToList();
                DistributeColor(months);
            }
        }

        public Color GetColor(string seriesName, int index)
        {
            lock (_lock)
            {
                // The "20" prefix lets a seriesName such as "2406-Call" find the key
                // "202406-Call", built from the month "202406".
                if (_colorByMonth.ContainsKey("20" + seriesName))
                {
                    return _colorByMonth["20" + seriesName];
                }
                // Fallback by position: with 7 colors, index 9 takes color 2. A negative index or
                // an empty palette gives red.
                if (CurrentGroupColors != null && CurrentGroupColors.Count > 0 && index >= 0)
                {
                    int nowIndex = index % CurrentGroupColors.Count;
                    return CurrentGroupColors[nowIndex];
                }
                return Colors.Red;
            }
        }

        private void CreateGroupColors()
        {
            _colorsByGroup.Clear();
            // Without a Groups entry the method returns at once, leaving no palette and an empty
            // selection.
            string strGroups = Util.ReadString("MonthSeriesColor", "Groups", "", _seriesColorPath, "utf-8", 1024);

            if (string.IsNullOrEmpty(strGroups)) return;

            // CurrentGroupColors
            _selectedColorGroup = Util.ReadString("MonthSeriesColor", "SelectedGroup", "", _seriesColorPath, "utf-8", 1024);
            var groups = strGroups.Split(',');
            foreach (string group in groups)
            {
                // Add throws if a group name appears twice in Groups.
                _colorsByGroup.Add(group, new List<Color>());
                string strAllKeyName = Util.ReadString(group, "Names", "", _seriesColorPath, "utf-8", 1024);
                // A group without Names is dropped and skipped. Later groups and the selection
                // fallback below are still reached.
                if (string.IsNullOrEmpty(strAllKeyName))
                {
                    _colorsByGroup.Remove(group);
                    continue;
                }
                var arrKeyName = strAllKeyName.Split(',');
                foreach (string keyName in arrKeyName)
                {
                    // A missing color key reads as "#FF0000", and unparsable text becomes red in
                    // ConvertStringToColor.
                    string strColor = Util.ReadString(group, keyName, "#FF0000", _seriesColorPath, "utf-8", 1024);
                    Color newColor = ConvertStringToColor(strColor);
                    _colorsByGroup[group].Add(newColor);
                }

                string strTargetColor = Util.ReadString(group, "Target", "#FF0000", _seriesColorPath, "utf-8", 1024);
                Color color = ConvertStringToColor(strTargetColor);
                _targetColorByGroup.Add(group, color);
            }

            // A saved selection that names no loaded group falls back to the first group the
            // dictionary enumerates, or to empty when none remain.
            if (!_colorsByGroup.ContainsKey(_selectedColorGroup))
            {
                _selectedColorGroup = _colorsByGroup.Keys.Count > 0 ? _colorsByGroup.Keys.First() : string.Empty;
            }
        }

        /// <summary>
        /// Duplicate months are skipped without advancing the counter. With palette A, B, C and
        /// four months, the months and Calls get A, B, C, A. The Puts get C, B, A, A, because the
        /// backward counter stops at the first color.
        /// </summary>
        private void DistributeColor(IEnumerable<string> months)
        {
            _colorByMonth.Clear();
            // With no palette only "Target" is stored, so every other GetColor lookup falls
            // through to its fallbacks.
            if (CurrentGroupColors == null || CurrentGroupColors.Count == 0)
            {
                _colorByMonth.Add("Target", CurrentTargetColor);
                return;
            }
            // 生成序列鍵並分配顏色，為Call從亮到暗，為Puts從暗到亮
            int cnt = 0;
            foreach (var date in months)
            {
                var seriesKey = date;
                if (!_colorByMonth.ContainsKey(seriesKey))
                {
                    if (cnt >= CurrentGroupColors.Count)
                    {
                        cnt = 0;
                    }
                    _colorByMonth.Add(seriesKey, CurrentGroupColors[cnt]);
                    ++cnt;
                }
            }

            cnt = 0;
            foreach (var date in months)
            {
                var seriesKey = date + "-Call";
                if (!_colorByMonth.ContainsKey(seriesKey))
                {
                    if (cnt >= CurrentGroupColors.Count)
                    {
                        cnt = 0;
                    }
                    _colorByMonth.Add(seriesKey, CurrentGroupColors[cnt]);
                    ++cnt;
                }
            }
            cnt = CurrentGroupColors.Count - 1;
            foreach (var date in months)
            {
                var seriesKey = date + "-Put";
                if (!_colorByMonth.ContainsKey(seriesKey))
                {
                    if (cnt < 0)
                    {
                        cnt = 0;
                    }
                    _colorByMonth.Add(seriesKey, CurrentGroupColors[cnt]);
                    --cnt;
                }
            }
            _colorByMonth.Add("Target", CurrentTargetColor);
        }

        private static Color ConvertStringToColor(string c)
        {
            try
            {
                var newColor = (Color)ColorConverter.ConvertFromString(c);
                return newColor;
            }
            catch
            {
                return Colors.Red;
            }
        }
    }
}
