/*
 * Holds a start and end time, each paired with a nullable bool flag, and has no behaviour or
 * validation.
 */
using System;

namespace SpreadTechChart.Models
{
    public class ReserveOrderInfoModel
    {
        public bool? StartTimeChecked { get; set; }

        public bool? EndTimeChecked { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
