/*
 * Carries export data under a suffix. Each key maps to values kept in ascending time order.
 */
using System;
using System.Collections.Generic;

namespace VolatilityTrend2.Models
{
    public class ExportInfo
    {
        public string Suffix { get; set; }
        public Dictionary<string, SortedDictionary<DateTime, double>> Data { get; set; }
    }
}
