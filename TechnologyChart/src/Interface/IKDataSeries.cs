/*
 * Lookup over a K data list by time or by index, plus a membership test.
 */
using System;
using System.Collections.Generic;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Interface
{
    public interface IKDataSeries
    {
        List<KData> KDataValues { get; }
        KData GetKDate(DateTime x);
        KData GetKDate(int index);
        bool Contains(KData kData);
    }
}
