// Stand-in for the SciChart renderer: data series that keep the values appended to them and give them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Common.Extensions;
using SciChart.Core.Framework;

namespace SciChart.Charting.Common.Extensions
{
    public enum SearchMode { Exact, RoundUp }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IPointMetadata { }

    public interface IDataSeries : ISuspendable
    {
        string SeriesName { get; set; }
        int Count { get; }
        IList XValues { get; }
        IList YValues { get; }
        int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact);
        void Clear();
        /// <summary>The surface that shows the series; null until one does.</summary>
        SciChart.Charting.Visuals.ISciChartSurface ParentSurface { get; set; }
    }

    /// <summary>X values and one or more Y columns, in the order they are given; X is taken as ascending unless unsorted data is accepted.</summary>
    public abstract class DataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        protected readonly List<TX> X = new List<TX>();
        protected readonly List<TY> Y = new List<TY>();

        /// <summary>
        /// None of this stub's methods lock SyncRoot, unlike SciChart's data series, which
        /// synchronise their own appends and updates on it. Callers writing from several threads
        /// must take the lock themselves.
        /// </summary>
        public object SyncRoot { get; } = new object();
        public string SeriesName { get; set; }
        public SciChart.Charting.Visuals.ISciChartSurface ParentSurface { get; set; }
        public bool AcceptsUnsortedData { get; set; }
        public int Count => X.Count;
        public IList<TX> XValues => X;
        public IList<TY> YValues => Y;
        IList IDataSeries.XValues => X;
        IList IDataSeries.YValues => Y;
        public TX XMin => X.Count == 0 ? default : X.Min();
        public TX XMax => X.Count == 0 ? default : X.Max();
        public IComparable LatestYValue => Y.Count == 0 ? null : (IComparable)Y[Y.Count - 1];

        /// <summary>Index of x in the X values; when x is absent, Exact gives -1 and RoundUp the next higher point (the last point past the end).</summary>
        public int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact)
        {
            var value = (TX)Convert.ChangeType(x, typeof(TX));
            int i = AcceptsUnsortedData ? X.IndexOf(value) : X.BinarySearch(value);
            if (i >= 0 || searchMode == SearchMode.Exact || X.Count == 0) return Math.Max(i, -1);
            int above = AcceptsUnsortedData ? X.FindIndex(v => v.CompareTo(value) > 0) : ~i;
            return above < 0 ? X.Count - 1 : Math.Min(above, X.Count - 1);
        }

        /// <summary>
        /// This suspender defers nothing, and no change event is raised anywhere in this stub.
        /// SciChart holds back redraws and data-change notifications until the suspender is
        /// disposed.
        /// </summary>
        public IUpdateSuspender SuspendUpdates() => new UpdateSuspender();

        public virtual void Clear()
        {
            X.Clear();
            Y.Clear();
        }

        public virtual void RemoveRange(int startIndex, int count)
        {
            X.RemoveRange(startIndex, count);
            Y.RemoveRange(startIndex, count);
        }

        /// <summary>Index of an existing x value, for the updates that address a point by its x.</summary>
        protected int IndexOfX(TX x)
        {
            int i = FindIndex(x);
            if (i < 0) throw new InvalidOperationException($"X value {x} is not in the series");
            return i;
        }
    }

    public class XyDataSeries<TX, TY> : DataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        public void Append(TX x, TY y) { X.Add(x); Y.Add(y); }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y) { X.AddRange(x); Y.AddRange(y); }

        public void Insert(int index, TX x, TY y) { X.Insert(index, x); Y.Insert(index, y); }

        public void InsertRange(int startIndex, IEnumerable<TX> x, IEnumerable<TY> y) { X.InsertRange(startIndex, x); Y.InsertRange(startIndex, y); }

        public void Update(TX x, TY y) => Y[IndexOfX(x)] = y;

        public XyDataSeries<TX, TY> Clone()
        {
            var copy = new XyDataSeries<TX, TY> { SeriesName = SeriesName, AcceptsUnsortedData = AcceptsUnsortedData };
            copy.Append(X, Y);
            return copy;
        }
    }

    public class XyyDataSeries<TX, TY> : DataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        readonly List<TY> Y1 = new List<TY>();
        public IList<TY> Y1Values => Y1;

        public void Append(TX x, TY y, TY y1) { X.Add(x); Y.Add(y); Y1.Add(y1); }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<TY> y1) { X.AddRange(x); Y.AddRange(y); Y1.AddRange(y1); }

        public override void Clear() { base.Clear(); Y1.Clear(); }

        public override void RemoveRange(int startIndex, int count) { base.RemoveRange(startIndex, count); Y1.RemoveRange(startIndex, count); }
    }

    /// <summary>Open, high, low and close columns; YValues are the close values.</summary>
    public class OhlcDataSeries<TX, TY> : DataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        readonly List<TY> open = new List<TY>(), high = new List<TY>(), low = new List<TY>();
        public IList<TY> OpenValues => open;
        public IList<TY> HighValues => high;
        public IList<TY> LowValues => low;
        public IList<TY> CloseValues => Y;

        public void Append(TX x, TY o, TY h, TY l, TY c) { X.Add(x); open.Add(o); high.Add(h); low.Add(l); Y.Add(c); }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> o, IEnumerable<TY> h, IEnumerable<TY> l, IEnumerable<TY> c) => InsertRange(Count, x, o, h, l, c);

        public void InsertRange(int startIndex, IEnumerable<TX> x, IEnumerable<TY> o, IEnumerable<TY> h, IEnumerable<TY> l, IEnumerable<TY> c)
        {
            X.InsertRange(startIndex, x);
            open.InsertRange(startIndex, o);
            high.InsertRange(startIndex, h);
            low.InsertRange(startIndex, l);
            Y.InsertRange(startIndex, c);
        }

        public void Update(TX x, TY o, TY h, TY l, TY c)
        {
            int i = IndexOfX(x);
            open[i] = o; high[i] = h; low[i] = l; Y[i] = c;
        }

        public override void Clear() { base.Clear(); open.Clear(); high.Clear(); low.Clear(); }

        public override void RemoveRange(int startIndex, int count)
        {
            base.RemoveRange(startIndex, count);
            open.RemoveRange(startIndex, count);
            high.RemoveRange(startIndex, count);
            low.RemoveRange(startIndex, count);
        }
    }
}
