/*
 * Plain mutable chart state, read and written through TVChartViewModel's properties.
 */
using System.Collections.Concurrent;

namespace TVChart.Models
{
    public class TVChartData
    {
        public int objectType_Period = 1;
        public string HeaderHeight = "0";
    }
}
