/*
 * One column for Excel export: its header title, its points, and the numeric format applied to
 * each value. Data starts empty.
 */
using System.Collections.Generic;

namespace IntercommoditySpread.Models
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
