/*
 * Adds one DataModel or a sequence of them to a named series, with "Default" as the series name
 * when none is given.
 */
using System.Collections.Generic;
using TechChart.Models;

namespace TechChart.ViewModels.Indicators.Interfaces
{
    internal interface IAddData
    {
        void AddData(DataModel value, string seriesName = "Default");
        void AddRagneData(IEnumerable<DataModel> values, string seriesName = "Default");
    }
}
