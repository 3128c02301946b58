// Stand-in for the SciChart renderer: ranges, update suspension and mouse arguments.
using System;
using System.Windows;
using SciChart.Core.Framework;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        IComparable Diff { get; }
        DoubleRange AsDoubleRange();
        IRange GrowBy(double minFraction, double maxFraction);
    }

    /// <summary>A closed range [Min, Max] of one value type.</summary>
    public abstract class Range<T> : IRange where T : IComparable
    {
        protected Range() { }
        protected Range(T min, T max) { Min = min; Max = max; }
        /// <summary>
        /// These are plain auto-properties with no change notification, unlike SciChart's ranges,
        /// which notify when Min or Max changes.
        /// </summary>
        public T Min { get; set; }
        public T Max { get; set; }
        public abstract T Diff { get; }
        IComparable IRange.Min { get => Min; set => Min = (T)Convert.ChangeType(value, typeof(T)); }
        IComparable IRange.Max { get => Max; set => Max = (T)Convert.ChangeType(value, typeof(T)); }
        IComparable IRange.Diff => Diff;
        public DoubleRange AsDoubleRange() => new DoubleRange(Convert.ToDouble(Min), Convert.ToDouble(Max));

        /// <summary>A range of the same type, widened by those fractions of its size below Min and above Max.</summary>
        public IRange GrowBy(double minFraction, double maxFraction)
        {
            double min = Convert.ToDouble(Min), max = Convert.ToDouble(Max), diff = max - min;
            return RangeFactory.NewRange(GetType(), min - diff * minFraction, max + diff * maxFraction);
        }
    }

    public class IndexRange : Range<int>
    {
        public IndexRange() { }
        public IndexRange(int min, int max) : base(min, max) { }
        public override int Diff => Max - Min;
    }

    public class DoubleRange : Range<double>
    {
        public DoubleRange() { }
        public DoubleRange(double min, double max) : base(min, max) { }
        public override double Diff => Max - Min;
    }

    public static class RangeFactory
    {
        public static IRange NewRange(Type rangeType, IComparable min, IComparable max)
        {
            var range = (IRange)Activator.CreateInstance(rangeType);
            range.Min = min;
            range.Max = max;
            return range;
        }
    }
}

namespace SciChart.Core.Framework
{
    public interface IUpdateSuspender : IDisposable { }

    public interface ISuspendable
    {
        IUpdateSuspender SuspendUpdates();
    }

    /// <summary>Ends a suspension when disposed; nothing is drawn, so nothing is deferred.</summary>
    internal sealed class UpdateSuspender : IUpdateSuspender
    {
        public void Dispose() { }
    }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier { None, Shift, Ctrl }
    public enum MouseButtons { None, Left, Middle, Right }

    public class ModifierMouseArgs : EventArgs
    {
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons, MouseModifier modifier, int delta, bool isMaster, object source = null)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
            Modifier = modifier;
            Delta = delta;
            IsMaster = isMaster;
            Source = source;
        }
        public Point MousePoint { get; set; }
        public MouseButtons MouseButtons { get; set; }
        public MouseModifier Modifier { get; set; }
        public int Delta { get; set; }
        public bool IsMaster { get; set; }
        public object Source { get; set; }
        public bool Handled { get; set; }
    }
}
