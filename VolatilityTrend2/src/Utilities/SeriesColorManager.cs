/*
 * Assigns WPF colors to chart series from palettes read out of GlobalSeriesColor.ini in the entry
 * assembly's directory. The constructor loads every palette group once with CreateGroupColors.
 * DistributeColor then builds _colorByMonth, a flat map from keys (a month, month + "-Call",
 * "-Put", "-CSkew", "-PSkew", and "Target") to colors, taken from the selected group's lists.
 * SetGroup and SetMonths rebuild that map, and GetColor reads it to resolve a symbol and series
 * name; all three hold _lock. Colors that cannot be found or parsed come out as Colors.Red.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using VolatilityTrend2.Models;
using TCoreAPI;
using System.IO;
using System;

namespace VolatilityTrend2.Utilities
{
    public class SeriesColorManager
    {
        private readonly string _seriesColorPath;

        /// <summary>
        /// Kept so SetGroup can rebuild the map for the current months after a palette switch.
        /// </summary>
        private List<string> _months;
        
        private string _selectedColorGroup;
        public string SelectedColorGroup => _selectedColorGroup;


        /// <summary>
        /// Cleared and refilled by each DistributeColor call; GetColor only reads it.
        /// </summary>
        private readonly Dictionary<string, Color> _colorByMonth = new Dictionary<string, Color>();
        /// <summary>
        /// A selected group missing from the dictionaries yields null here (Red for the target
        /// color), and a null group name makes ContainsKey throw.
        /// </summary>
        public List<Color> CurrentGroupColors => _colorsByGroup.ContainsKey(_selectedColorGroup) ? _colorsByGroup[_selectedColorGroup] : null;
        public List<Color> CurrentCSkewColors => _cskewColorsByGroup.ContainsKey(_selectedColorGroup) ? _cskewColorsByGroup[_selectedColorGroup] : null;
        public List<Color> CurrentPSkewColors => _pskewColorsByGroup.ContainsKey(_selectedColorGroup) ? _pskewColorsByGroup[_selectedColorGroup] : null;

        private readonly Dictionary<string, List<Color>> _colorsByGroup = new Dictionary<string, List<Color>>();
        private readonly Dictionary<string, List<Color>> _cskewColorsByGroup = new Dictionary<string, List<Color>>();
        private readonly Dictionary<string, List<Color>> _pskewColorsByGroup = new Dictionary<string, List<Color>>();
        public Color CurrentTargetColor => _targetColorByGroup.ContainsKey(_selectedColorGroup) ? _targetColorByGroup[_selectedColorGroup] : Colors.Red;
        private readonly Dictionary<string, Color> _targetColorByGroup = new Dictionary<string, Color>();
        

        private readonly object _lock = new object();

        public SeriesColorManager(List<string> months)
        {
            // months is copied, so later changes to the caller's list do not reach the stored
            // months.
            _months = months.ToList();
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            _seriesColorPath = path + @"\GlobalSeriesColor.ini";

            CreateGroupColors();
            DistributeColor(months);
        }

        public void SetGroup(string group)
        {
            lock (_lock)
            {
                // Unknown group names and reselecting the current group are ignored, so the map is
                // rebuilt only on a real change.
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

        public Color GetColor(string symbol, string seriesName)
        {
            try
            {
                lock (_lock)
                {
                    // A seriesName whose "20"-prefixed form is a month key maps straight to that
                    // month's color, before any symbol parsing.
                    if (_colorByMonth.ContainsKey("20" + seriesName))
                    {
                        return _colorByMonth["20" + seriesName];
                    }
                    // For this prefix the symbol embeds a second "TC." symbol; splitting on "TC."
                    // and taking the second piece extracts it, e.g.
                    // "TC.SP.Algo.VolatilityTrend2.CPSkewPercentileChart.TC.A.B" splits into
                    // "SP.Algo.VolatilityTrend2.CPSkewPercentileChart." and "A.B", giving
                    // "TC.A.B". With no second piece, split[1] throws and the catch returns Red.
                    if (symbol.StartsWith("TC.SP.Algo.VolatilityTrend2.CPSkewPercentileChart"))
                    {
                        string[] split = symbol.Split(new string[] { "TC." }, System.StringSplitOptions.RemoveEmptyEntries);
                        symbol = "TC." + split[1];
                    }
                    TCoreSymbolInfo underlying = GlobalFunction.ParseTCoreSymbol(symbol);
                    // A symbol with no month is colored with the group's Target color.
                    if (string.IsNullOrEmpty(underlying.Month))
                    {
                        return _colorByMonth["Target"];
                    }
                    // Only names containing a space are checked for skew, call or put families.
                    // CSkew and PSkew keys are read without a ContainsKey check, so a missing one
                    // lands in the catch and returns Red, while call and put names fall back to
                    // the plain month color when their key is absent.
                    if (seriesName.Contains(" "))
                    { 
                        if (seriesName.Contains("CSkew"))
                        {
                            return _colorByMonth[underlying.Month + "-CSkew"];
                        }

                        if (seriesName.Contains("PSkew"))
                        {
                            return _colorByMonth[underlying.Month + "-PSkew"];
                        }

                        if (seriesName.Contains("CIV25") || seriesName.Contains("CTail") || 
                            seriesName.Contains("D25CSTD") || seriesName.Contains("D25CSTDTV"))
                        {
                            if (_colorByMonth.ContainsKey(underlying.Month + "-Call"))
                            {
                                return _colorByMonth[underlying.Month + "-Call"];
                            }
                        }

                        if (seriesName.Contains("PIV25") || seriesName.Contains("PTail") || 
                            seriesName.Contains("D25PSTD") || seriesName.Contains("D25PSTDTV"))
                        {
                            if (_colorByMonth.ContainsKey(underlying.Month + "-Put"))
                            {
                                return _colorByMonth[underlying.Month + "-Put"];
                            }
                        }
                    }
                    if (_colorByMonth.ContainsKey(underlying.Month))
                    {
                        return _colorByMonth[underlying.Month];
                    }

                    return Colors.Red;
                }
            }
            catch
            {
                // Any exception raised while resolving the color, including a missing dictionary
                // key, yields Red.
                return Colors.Red;
            }
        }

        /// <summary>
        /// 初始化的時候讀取完顏色組，把一開始的選擇放在dictionary
        /// </summary>
        private void CreateGroupColors()
        {
            try
            {
                // All four dictionaries are cleared first so a reload does not hit duplicate keys
                // in Add.
                _colorsByGroup.Clear();
                _cskewColorsByGroup.Clear();
                _pskewColorsByGroup.Clear();
                _targetColorByGroup.Clear();

                string groupStr = Util.ReadString("MonthSeriesColor", "Groups", "", _seriesColorPath, "utf-8");
                // With no Groups entry the method returns before reading SelectedGroup and leaves
                // _selectedColorGroup null, so DistributeColor's catch leaves _colorByMonth empty
                // and GetColor answers Red.
                if (string.IsNullOrEmpty(groupStr))
                {
                    return;
                }

                _selectedColorGroup = Util.ReadString("MonthSeriesColor", "SelectedGroup", "", _seriesColorPath, "utf-8");

                foreach (string group in groupStr.Split(','))
                {
                    // A group name listed twice makes Add throw; the outer catch then stops
                    // loading and keeps the groups added before it.
                    _colorsByGroup.Add(group, new List<Color>());
                    _cskewColorsByGroup.Add(group, new List<Color>());
                    _pskewColorsByGroup.Add(group, new List<Color>());
                    string names = Util.ReadString(group, "Names", "", _seriesColorPath, "utf-8");

                    if (!string.IsNullOrEmpty(names))
                    {
                        foreach (string name in names.Split(','))
                        {
                            // Each name in Names is itself a key in the group's section whose
                            // value is a color string. A missing key defaults to #FF0000, and an
                            // unparseable value becomes Red in ConvertStringToColor.
                            var getColor = Util.ReadString(group, name, "#FF0000", _seriesColorPath, "utf-8");
                            var colors = ConvertStringToColor(getColor);
                            _colorsByGroup[group].Add(colors);
                        }
                    }

                    var targetName = Util.ReadString(group, "Target", "#FF0000", _seriesColorPath, "utf-8");
                    var targetColor = ConvertStringToColor(targetName);
                    _targetColorByGroup.Add(group, targetColor);

                    var cSkewNames = Util.ReadString(group, "CSkewNames", "", _seriesColorPath, "utf-8");
                    if (!string.IsNullOrEmpty(cSkewNames))
                    {
                        foreach (string name in cSkewNames.Split(','))
                        {
                            var getColor = Util.ReadString(group, name, "#FF0000", _seriesColorPath, "utf-8");
                            var colors = ConvertStringToColor(getColor);
                            _cskewColorsByGroup[group].Add(colors);
                        }
                    }

                    var pSkewNames = Util.ReadString(group, "PSkewNames", "", _seriesColorPath, "utf-8");
                    if (!string.IsNullOrEmpty(pSkewNames))
                    {
                        foreach (string name in pSkewNames.Split(','))
                        {
                            var getColor = Util.ReadString(group, name, "#FF0000", _seriesColorPath, "utf-8");
                            var colors = ConvertStringToColor(getColor);
                            _pskewColorsByGroup[group].Add(colors);
                        }
                    }
                }

                // An unset or unknown SelectedGroup falls back to the first group read, or to an
                // empty string when there is none.
                if (!_colorsByGroup.ContainsKey(_selectedColorGroup))
                {
                    _selectedColorGroup = _colorsByGroup.Keys.Count > 0 ? _colorsByGroup.Keys.First() : string.Empty;
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// 分配給線圖
        /// </summary>
        private void DistributeColor(IEnumerable<string> months)
        {
            try
            {
                // The map is rebuilt from scratch; if a step throws, the catch keeps whatever keys
                // were added before it.
                _colorByMonth.Clear();

                int index = 0;

                // Months take group colors in order and wrap around: with three colors and five
                // months they get colors 0,1,2,0,1. A repeated month keeps its first color and
                // does not advance the index.
                foreach (var month in months)
                {
                    if (!_colorByMonth.ContainsKey(month))
                    {
                        if (index >= CurrentGroupColors.Count)
                        {
                            index = 0;
                        }

                        _colorByMonth.Add(month, CurrentGroupColors[index++]);
                    }
                }

                // Call keys restart at color 0 and skip duplicates the same way, so each
                // month-Call gets the same color as its month.
                index = 0;

                foreach (var month in months)
                {
                    var call = month + "-Call";

                    if (!_colorByMonth.ContainsKey(call))
                    {
                        if (index >= CurrentGroupColors.Count)
                        {
                            index = 0;
                        }

                        _colorByMonth.Add(call, CurrentGroupColors[index++]);
                    }
                }

                // Put keys walk the palette from the end. Once index drops below 0 it is reset to
                // 0 and stays there, so with three colors and five months the puts get 2,1,0,0,0.
                index = CurrentGroupColors.Count - 1;

                foreach (var month in months)
                {
                    var put = month + "-Put";

                    if (!_colorByMonth.ContainsKey(put))
                    {
                        if (index < 0)
                        {
                            index = 0;
                        }

                        _colorByMonth.Add(put, CurrentGroupColors[index--]);
                    }
                }

                var target = "Target";
                // Target is added once per rebuild from the group's target color, or Red when the
                // group has none.
                _colorByMonth.Add(target, CurrentTargetColor);

                index = 0;

                foreach (var month in months)
                {
                    var cSkew = month + "-CSkew";

                    // CSkew and PSkew keys cycle through their own palettes from index 0; an empty
                    // palette throws on the first lookup, and the remaining keys are not added.
                    if (!_colorByMonth.ContainsKey(cSkew))
                    {
                        if (index >= CurrentCSkewColors.Count)
                        {
                            index = 0;
                        }

                        _colorByMonth.Add(cSkew, CurrentCSkewColors[index++]);
                    }
                }

                index = 0;

                foreach (var month in months)
                {
                    var pSkew = month + "-PSkew";

                    if (!_colorByMonth.ContainsKey(pSkew))
                    {
                        if (index >= CurrentPSkewColors.Count)
                        {
                            index = 0;
                        }

                        _colorByMonth.Add(pSkew, CurrentPSkewColors[index++]);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Parses color names or hex strings with WPF's ColorConverter; any string it rejects
        /// yields Red.
        /// </summary>
        private static Color ConvertStringToColor(string c)
        {
            try
            {
                return (Color)ColorConverter.ConvertFromString(c);
            }
            catch
            {
                return Colors.Red;
            }
        }
    }
}
