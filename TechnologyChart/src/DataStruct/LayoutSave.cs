using System;
using System.Collections.Generic;
using Predefine.Domains.Infrastructure.ConfigData;

namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// Saved state of one chart (GetSettingString/SetSettingString): the symbol, bar kind and
    /// interval, the main series type, the loaded time range, the indicators, the tab tag and the
    /// symbol-sync flag ("1"/"0").
    /// </summary>
    public class LayoutSave : ConfigJsonData
    {
        public string Symbol { get; set; }
        public KTypeEnum KType { get; set; }
        public int Interval { get; set; }
        public RenderableSeriesTypeEnum RenderableSeriesType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<IndicatorSave> IndicatorCollection { get; set; } = new List<IndicatorSave>();
        public string Tag { get; set; }
        public string SyncSymbol { get; set; }
    }

    /// <summary>
    /// One saved indicator: its kind, its parameter and colour settings and whether it may be deleted.
    /// </summary>
    public class IndicatorSave
    {
        public IndicatorTypeEnum IndicatorType { get; set; }
        public string ParametersData { get; set; }
        public string ColorsData { get; set; }
        public bool CanDelete { get; set; }
    }
}
