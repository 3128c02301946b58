/*
 * One price bar whose identity is a Guid rather than its values. Equality and hashing use only the
 * Guid, so prices can change without altering identity. Clone copies every field including the
 * Guid, so the copy equals its source.
 */
using System;
namespace CandlestickChart.Models
{
    public class KData
    {
        public DateTime DataDateTime { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
        public long TodayVolume { get; set; }
        public Guid Guid { get; private set; }
        public KData()
        {
            Guid = Guid.NewGuid();
        }
        /// <summary>
        /// Used only by Clone, to reuse the source's Guid.
        /// </summary>
        private KData(Guid guid)
        {
            Guid = guid;
        }
        public KData Clone()
        {
            return new KData(Guid) { Open = Open, High = High, Low = Low, Close = Close, Volume = Volume, TodayVolume = TodayVolume, DataDateTime = DataDateTime };
        }
        public override bool Equals(object obj)
        {
            KData data;
            if ((data = obj as KData) != null)
            {
                return data.Guid == Guid;
            }
            else
                return false;
        }
        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }
}
