using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Controller;

namespace TechLine.Components.Base
{
    /// <summary>
    /// One indicator of a chart row (K bars, volume, averages, greeks ...): it plots its value of the main control's
    /// bars in view (TC_ViewBarIndex, TC_ViewBarCount) as a line on Tech_Canvas and keeps the view's max and min for
    /// the row's scale. The layout string's parameters (colour first) are in TC_Params.
    /// </summary>
    public class BaseControl : UserControl
    {
        public Canvas Tech_Canvas = new Canvas();
        /// <summary>Held while the indicator draws, so a redraw and a data update don't cross.</summary>
        public Mutex m_quoteData = new Mutex();
        public MultiMainControl mainControl;

        public BaseControl()
        {
            Content = Tech_Canvas;
        }

        public int TC_row { get; set; }
        public int ChartType { get; set; }
        public int DecimalCnt { get; set; }
        public ScaleInterface TC_ScaleInterface { get; set; }
        public double TC_viewMax { get; set; } = double.MinValue;
        public double TC_viewMin { get; set; } = double.MaxValue;
        public double TC_scaleMax { get; set; }
        public double TC_scaleMin { get; set; }
        public string[] TC_Params = new string[0];

        public int ViewBarIndex
        {
            get { return mainControl == null ? 0 : mainControl.TC_ViewBarIndex; }
        }

        public int ViewBarCount
        {
            get { return mainControl == null ? 0 : mainControl.TC_ViewBarCount; }
        }

        public int TotalBarCount
        {
            get { return Data.Count; }
        }

        /// <summary>The bars this indicator draws, taken from the main control on TC_SetTechData.</summary>
        protected List<KData> Data = new List<KData>();

        public virtual void TC_SetTechData(bool refreshData)
        {
            if (mainControl != null && (refreshData || Data.Count == 0))
                Data = new List<KData>(mainControl.TC_DataList_All);
        }

        public virtual void TC_SetRealTimeData(bool isAdd)
        {
            TC_SetTechData(true);
        }

        /// <summary>The value plotted for bar i: the close (prices are kept times 10^10).</summary>
        protected virtual double Value(int i)
        {
            return Data[i].Close / 10000000000.0;
        }

        /// <summary>A numeric layout parameter, or the default when it is missing.</summary>
        protected double Param(int index, double defaultValue)
        {
            double value;
            return index < TC_Params.Length && double.TryParse(TC_Params[index], out value) ? value : defaultValue;
        }

        /// <summary>Works out the view's max and min of the plotted values and draws them as a line.</summary>
        public virtual void TC_DrawTech()
        {
            int first = Math.Max(0, ViewBarIndex), last = Math.Min(Data.Count, ViewBarIndex + ViewBarCount);
            double max = double.MinValue, min = double.MaxValue;
            for (int i = first; i < last; i++)
            {
                double v = Value(i);
                if (double.IsNaN(v)) continue;
                max = Math.Max(max, v);
                min = Math.Min(min, v);
            }
            TC_viewMax = max;
            TC_viewMin = min;
            Tech_Canvas.Children.Clear();
            if (max < min)
                return;
            Brush stroke = Brushes.Gray;
            try
            {
                if (TC_Params.Length > 0)
                    stroke = new BrushConverter().ConvertFromString(TC_Params[0]) as Brush ?? stroke;
            }
            catch (FormatException)
            {
            }
            var line = new Polyline { Stroke = stroke, StrokeThickness = 1 };
            double width = ActualWidth / Math.Max(1, ViewBarCount), height = ActualHeight;
            for (int i = first; i < last; i++)
            {
                double v = Value(i);
                if (double.IsNaN(v)) continue;
                double y = max == min ? height / 2 : (max - v) / (max - min) * height;
                line.Points.Add(new Point((i - ViewBarIndex) * width + width / 2, y));
            }
            Tech_Canvas.Children.Add(line);
        }

        public virtual void TC_RedrawLastBar()
        {
            TC_DrawTech();
        }

        public virtual void TC_ClearView()
        {
            Data.Clear();
            Tech_Canvas.Children.Clear();
        }

        public virtual void TC_Close()
        {
            TC_ClearView();
            mainControl = null;
        }

        public virtual void TC_ShowInfo(int idx) { }

        /// <summary>The cursor line of this indicator for bar idx, "" when it has none.</summary>
        public virtual string TC_GetInfo(int idx)
        {
            if (idx < 0 || idx >= Data.Count || double.IsNaN(Value(idx)))
                return "";
            return GetType().Name + ": " + Math.Round(Value(idx), 4);
        }

        public virtual void TC_CacheData(string key) { }

        /// <summary>The setting items of the indicator's settings popup; null opens its settings window instead.</summary>
        public virtual List<string> TC_ShowSettingItem()
        {
            return null;
        }

        public virtual void TC_ShowSettingWindow() { }

        public object GetGlobalProperty(GlobalSettingType type, GlobalSettingKey key, string value)
        {
            return mainControl == null ? null : mainControl.TC_getGlobalBinding(type, key.ToString(), value);
        }
    }
}
