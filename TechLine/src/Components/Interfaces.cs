namespace TechLine
{
    /// <summary>What a chart row asks of the control that holds it (MultiMainControl).</summary>
    public interface MainControlInterface { }

    /// <summary>What a draw-line asks of the control it is drawn on (MultiMainControl).</summary>
    public interface DrawControlInterface { }

    /// <summary>A component fed the live quote (TC_AddRTcontrol).</summary>
    public interface RealTimeInterface
    {
        void TC_RealTimeData(TechLine.Controller.KData data);
        void TC_Close();
    }

    /// <summary>Chart periods, as the engine's m_type holds them (4 is minute bars, below 4 day-based).</summary>
    public enum TypePeriod { Day = 0, Week = 1, Month = 2, Year = 3, Minute = 4 }

    /// <summary>K-bar kinds; 历史TC marks a chart of history bars only.</summary>
    public enum KLineTypes { 历史TC = 5 }

    /// <summary>Kinds of value a scale is drawn from.</summary>
    public enum TC_getGDType { ScaleMax_Min = 6 }
}

namespace TechLine.Components.Base
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>A component that hears of MultiMainControl.TC_SendMessage.</summary>
    public interface TechInterface { }

    /// <summary>A scale column beside a chart row.</summary>
    public interface ScaleInterface
    {
        int TC_Decimal { get; set; }
        int TC_ScaleCount { get; set; }
        void TC_DrawScale(double max, double min, int type);
    }

    /// <summary>A shared setting value, bound by key (TC_getGlobalBinding).</summary>
    public class BaseProperty<T>
    {
        public BaseProperty(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    /// <summary>The price scale of a chart row: the labels between the view's max and min.</summary>
    public class BaseScale : Canvas, ScaleInterface
    {
        public int TC_row { get; set; }
        public int TC_Decimal { get; set; }
        public int TC_ScaleCount { get; set; } = 6;
        public double ScaleMax { get; private set; }
        public double ScaleMin { get; private set; }

        public virtual void TC_DrawScale(double max, double min, int type)
        {
            ScaleMax = max;
            ScaleMin = min;
            Children.Clear();
            Children.Add(new TextBlock { Text = max.ToString("F" + TC_Decimal) });
            var low = new TextBlock { Text = min.ToString("F" + TC_Decimal) };
            SetBottom(low, 0);
            Children.Add(low);
        }

        /// <summary>The y of a price on this scale: ScaleMax at the top, ScaleMin at the bottom.</summary>
        public double GetOnlyYcoordinate(double value)
        {
            if (ScaleMax == ScaleMin)
                return 0;
            return (ScaleMax - value) / (ScaleMax - ScaleMin) * ActualHeight;
        }

        /// <summary>Shows the cursor's price label at y.</summary>
        public void DrawInfo(double y, ref string text)
        {
            if (info.Parent == null)
                Children.Add(info);
            info.Text = text;
            SetTop(info, y);
        }

        private readonly TextBlock info = new TextBlock();
    }

    /// <summary>The chart's background row component.</summary>
    public class Background : BaseControl { }

    /// <summary>The chart's ground (grid) row component; it holds the row's saved draw-lines.</summary>
    public class Foundation : BaseControl
    {
        public List<string[]> drawLines = new List<string[]>();

        public void TC_putDrawLine(string[] line)
        {
            drawLines.Add(line);
        }
    }
}
