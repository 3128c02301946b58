namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// One choice of the interval box: the bar kind and its length (1 minute ... 60 minutes, 1 day).
    /// </summary>
    public class KTypeItem
    {
        public KTypeItem(KTypeEnum kType, int interval)
        {
            KType = kType;
            Interval = interval;
        }

        public KTypeEnum KType { get; }

        public int Interval { get; }

        public override string ToString()
        {
            return Interval + " " + KType;
        }
    }
}
