/*
 * Tick provider that, when the parent view is in fixed-days mode with a visible index range,
 * places ticks at a fixed index step instead of using SciChart's default numeric ticks.
 */
using M2UIControl.Utilities;
using M2UIControl.Views;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using System.Collections.Generic;

namespace M2UIControl.Providers
{
    /// <summary>
    /// X軸的刻度格式化
    /// </summary>
    public class XAxisTickProvider : NumericTickProvider
    {
        private readonly TimelineChartView _parent;

        public XAxisTickProvider(TimelineChartView parent)
        {
            _parent = parent;
        }

        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            // Get the ticks
            if (_parent.IsFixedDays && _parent.VisibleRange != null)
            {
                int min = _parent.VisibleRange.Min;
                int max = _parent.VisibleRange.Max;
                // Roughly a quarter of the range, rounded up to a multiple of 10: min 0 and max 99
                // give 100 / 4 = 25, rounded to 30, so ticks fall at 0, 30 and 60 (the loop stops
                // below 99 - 15) and then 99. A span under four points gives 0, which becomes 10.
                int step = (max - min + 1) / 4;
                int remainder = step % 10;
                if (remainder != 0)
                {
                    step = step - remainder + 10;
                }
                if (step == 0)
                    step = 10;
                List<double> list = new List<double>();
                for (int i = min; i < max - step / 2; i += step)
                {
                    list.Add(i);
                }
                list.Add(max);

                return list;
            }
            else
            {
                return base.GetMajorTicks(axis);
            }
        }
    }
}
