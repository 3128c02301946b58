using System;

namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// One bar of the chart: prices, volumes, its time and a link to the bar before it (the
    /// indicators walk that link). Guid names the bar for the indicators' cached values; a clone
    /// keeps it.
    /// </summary>
    public class KData
    {
        public DateTime DataDateTime { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Close { get; set; }
        public long Volume { get; set; }
        public long TodayVolume { get; set; }
        public int UnchVolume { get; set; }
        public Guid Guid { get; private set; } = Guid.NewGuid();
        public KData Previous { get; private set; }

        public void SetPrevious(KData previous)
        {
            Previous = previous;
        }

        public KData Clone()
        {
            var copy = (KData)MemberwiseClone();
            return copy;
        }
    }
}
