using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.Controller;

namespace TechLine.Components
{
    /// <summary>Kinds of shared chart setting (MultiMainControl.TC_GetGlobalValue / TC_getGlobalBinding).</summary>
    public enum GlobalSettingType { BrushProperty, IntegerProperty, BooleanProperty, DoubleProperty }

    /// <summary>Keys of the shared chart settings; the key's name is its column in the setting table.</summary>
    public enum GlobalSettingKey { ChartBackground, ChartBorderColor }

    /// <summary>K bars of the main symbol (their close).</summary>
    public class KBar : BaseControl { }

    /// <summary>Historical volatility: the annualised deviation (percent) of the close's log returns over the period (second parameter, 20).</summary>
    public class HV : BaseControl
    {
        protected override double Value(int i)
        {
            int period = (int)Param(1, 20);
            if (i < period)
                return double.NaN;
            double sum = 0, sumSq = 0;
            for (int k = i - period + 1; k <= i; k++)
            {
                double r = Math.Log((double)Data[k].Close / Data[k - 1].Close);
                sum += r;
                sumSq += r * r;
            }
            double mean = sum / period;
            return Math.Sqrt(Math.Max(0, sumSq / period - mean * mean)) * Math.Sqrt(252) * 100;
        }
    }

    /// <summary>Option greeks line: the implied volatility of each bar.</summary>
    public class OptGreeks : BaseControl
    {
        protected override double Value(int i)
        {
            return Data[i].ImpVol;
        }
    }

    /// <summary>Moving average of the implied volatility over the period (second parameter, 5).</summary>
    public class OptMA : BaseControl
    {
        protected override double Value(int i)
        {
            int period = (int)Param(1, 5);
            if (i + 1 < period)
                return double.NaN;
            double sum = 0;
            for (int k = i - period + 1; k <= i; k++)
                sum += Data[k].ImpVol;
            return sum / period;
        }
    }

    /// <summary>Put/call ratio: of open interest when the last parameter is 2, else of volume.</summary>
    public class OptVol : BaseControl
    {
        protected override double Value(int i)
        {
            bool openInterest = Param(TC_Params.Length - 1, 1) == 2;
            double call = openInterest ? Data[i].CallOI : Data[i].CallVol;
            double put = openInterest ? Data[i].PutOI : Data[i].PutVol;
            return call == 0 ? double.NaN : put / call;
        }
    }

    /// <summary>The time axis under the chart rows: the x position of each bar in view.</summary>
    public class TimeScale : BaseControl
    {
        public List<double> posList = new List<double>();

        public void setComponet(MultiMainControl control)
        {
            mainControl = control;
        }

        public void TC_DrawTech(bool refreshData)
        {
            TC_SetTechData(refreshData);
            posList.Clear();
            double width = ViewBarCount > 0 ? ActualWidth / ViewBarCount : 0;
            for (int i = 0; i < ViewBarCount; i++)
                posList.Add(width * i + width / 2);
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            posList.Clear();
        }
    }

    /// <summary>A label of one indicator in a row's info strip.</summary>
    public class InfoItem : TextBlock { }

    /// <summary>One chart row: its indicators, scales on either side and its info strip.</summary>
    public class TechLineContainer : UserControl
    {
        public MultiMainControl mainControl;
        public int rowIndex;
        public bool m_isLeftScale;
        public List<InfoItemContainer> techList = new List<InfoItemContainer>();
        public Background background = new Background();
        public Foundation foundation = new Foundation();
        public Grid Charts = new Grid();
        public Canvas Scales_L = new Canvas();
        public Canvas Scales_R = new Canvas();
        public StackPanel stackPanel_infoitem = new StackPanel { Orientation = Orientation.Horizontal };
        public Label lblInfo = new Label();
        public Border techcontrol = new Border();
        public BaseScale scale = new BaseScale();

        public TechLineContainer()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(Scales_L, 0);
            Grid.SetColumn(techcontrol, 1);
            Grid.SetColumn(Scales_R, 2);
            Charts.Children.Add(background);
            Charts.Children.Add(foundation);
            Charts.Children.Add(stackPanel_infoitem);
            Charts.Children.Add(lblInfo);
            techcontrol.Child = Charts;
            grid.Children.Add(Scales_L);
            grid.Children.Add(techcontrol);
            grid.Children.Add(Scales_R);
            Scales_R.Children.Add(scale);
            background.TC_ScaleInterface = scale;
            Content = grid;
        }
    }

    /// <summary>The settings popup of an indicator: one row per setting item.</summary>
    public class BaseSetting : UserControl
    {
        public BaseControl m_techline;
        public Border border = new Border { BorderThickness = new Thickness(1) };
        private readonly StackPanel items = new StackPanel();

        public BaseSetting()
        {
            border.Child = items;
            Content = border;
        }

        public void CreateItems(List<string> params_items)
        {
            items.Children.Clear();
            foreach (string item in params_items)
                items.Children.Add(new TextBlock { Text = item });
        }
    }

    /// <summary>Average price line of the intraday trend: the volume-weighted average of the closes so far.</summary>
    public class Avg : BaseControl
    {
        protected override double Value(int i)
        {
            double amount = 0, volume = 0;
            for (int k = 0; k <= i; k++)
            {
                amount += (double)Data[k].Close * Data[k].Volume;
                volume += Data[k].Volume;
            }
            return (volume == 0 ? Data[i].Close : amount / volume) / 10000000000.0;
        }
    }

    /// <summary>Volume of each bar.</summary>
    public class Volume : BaseControl
    {
        protected override double Value(int i)
        {
            return Data[i].Volume;
        }
    }
}
