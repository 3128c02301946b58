using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Model.DataSeries;

using TechnologyChart.Interface;

namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// A line series of bars: X is the bar time, Y the value drawn, and each point keeps its bar so
    /// the palette and the Y-source switch can read the bar's prices.
    /// </summary>
    public class XyKDataDataSeries<TY> : XyDataSeries<DateTime, TY>, IKDataSeries where TY : IComparable
    {
        private readonly List<KData> kDataValues = new List<KData>();

        public List<KData> KDataValues => kDataValues;

        public void Append(TY y, KData kData)
        {
            Append(kData.DataDateTime, y);
            kDataValues.Add(kData);
        }

        public void AppendRange(IList<Tuple<TY, KData>> values)
        {
            InsertRange(Count, values);
        }

        public void InsertRange(int startIndex, IList<Tuple<TY, KData>> values)
        {
            InsertRange(startIndex, values.Select(v => v.Item2.DataDateTime), values.Select(v => v.Item1));
            kDataValues.InsertRange(startIndex, values.Select(v => v.Item2));
        }

        /// <summary>
        /// Replaces the point of the bar's time (the last bar, while it is still being made).
        /// </summary>
        public void Update(TY y, KData kData)
        {
            var index = FindIndex(kData.DataDateTime);
            if (index < 0)
            {
                return;
            }

            YValues[index] = y;
            kDataValues[index] = kData;
        }

        public KData GetKDate(DateTime x)
        {
            var index = FindIndex(x);
            return index < 0 ? null : kDataValues[index];
        }

        public KData GetKDate(int index)
        {
            return kDataValues[index];
        }

        public bool Contains(KData kData)
        {
            return kDataValues.Contains(kData);
        }

        public override void Clear()
        {
            base.Clear();
            kDataValues.Clear();
        }
    }

    /// <summary>
    /// A band series of bars: Y is the bar's value, Y1 a second line (the band's percentage line).
    /// </summary>
    public class XyyKDataDataSeries<TY> : XyyDataSeries<DateTime, TY>, IKDataSeries where TY : IComparable
    {
        private readonly List<KData> kDataValues = new List<KData>();

        public List<KData> KDataValues => kDataValues;

        public void Append(TY y, TY y1, KData kData)
        {
            Append(kData.DataDateTime, y, y1);
            kDataValues.Add(kData);
        }

        public void AppendRange(IList<Tuple<TY, TY, KData>> values)
        {
            InsertRange(Count, values);
        }

        public void InsertRange(int startIndex, IList<Tuple<TY, TY, KData>> values)
        {
            X.InsertRange(startIndex, values.Select(v => v.Item3.DataDateTime));
            Y.InsertRange(startIndex, values.Select(v => v.Item1));
            ((List<TY>)Y1Values).InsertRange(startIndex, values.Select(v => v.Item2));
            kDataValues.InsertRange(startIndex, values.Select(v => v.Item3));
        }

        public void Update(TY y, TY y1, KData kData)
        {
            var index = FindIndex(kData.DataDateTime);
            if (index < 0)
            {
                return;
            }

            Y[index] = y;
            Y1Values[index] = y1;
            kDataValues[index] = kData;
        }

        /// <summary>
        /// Moves the whole second line to one value.
        /// </summary>
        public void UpdateAllY1(TY y1)
        {
            for (var i = 0; i < Y1Values.Count; i++)
            {
                Y1Values[i] = y1;
            }
        }

        public KData GetKDate(DateTime x)
        {
            var index = FindIndex(x);
            return index < 0 ? null : kDataValues[index];
        }

        public KData GetKDate(int index)
        {
            return kDataValues[index];
        }

        public bool Contains(KData kData)
        {
            return kDataValues.Contains(kData);
        }

        public override void Clear()
        {
            base.Clear();
            kDataValues.Clear();
        }
    }
}
