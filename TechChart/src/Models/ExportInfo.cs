/*
 * Groups a title, a value format string and data points. The list is created empty so callers can
 * add to it directly.
 */
using System.Collections.Generic;

namespace TechChart.Models
{
    internal class ExportInfo
    {
        public string Title { get; set; }

        public List<DataModel> Data { get; set; }

        public string ValueFormat { get; set; }

        public ExportInfo()
        {
            Data = new List<DataModel>();
        }
    }
}
