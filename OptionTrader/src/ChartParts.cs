using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;

namespace OptionTrader
{
    /// <summary>
    /// The probability density of the underlying at the selected horizon (PDFChartContainer): the curve of
    /// Common.list_PDF over Common.list_S, the strategy's break-even prices (Common.list_bep_price) as labels and the
    /// probability of ending between each two of them.
    /// </summary>
    public class OptionPDFChart : UserControl
    {
        public OrderData orderData;
        public List<TextBlock> list_text_bep = new List<TextBlock>();
        public List<TextBlock> list_text_prob = new List<TextBlock>();
        private readonly Canvas canvas = new Canvas { ClipToBounds = true };

        public OptionPDFChart()
        {
            Content = canvas;
            SizeChanged += delegate { DoDraw(); };
        }

        public void DoDraw()
        {
            canvas.Children.Clear();
            list_text_bep.Clear();
            list_text_prob.Clear();
            double width = ActualWidth, height = ActualHeight;
            if (Common.list_S.Count < 2 || Common.list_PDF.Count != Common.list_S.Count || width <= 0 || height <= 0)
                return;
            double sMin = (double)Common.list_S.Min(), sMax = (double)Common.list_S.Max();
            double pdfMax = Common.list_PDF.Max();
            if (sMax <= sMin || pdfMax <= 0)
                return;
            Func<double, double> x = s => (s - sMin) / (sMax - sMin) * width;
            Polyline curve = new Polyline { Stroke = Brushes.SteelBlue, StrokeThickness = 1.5 };
            for (int i = 0; i < Common.list_S.Count; i++)
                curve.Points.Add(new Point(x((double)Common.list_S[i]), height - Common.list_PDF[i] / pdfMax * height * 0.9 * PLCommon.multi));
            canvas.Children.Add(curve);

            List<decimal> beps = Common.list_bep_price.OrderBy(p => p).ToList();
            foreach (decimal bep in beps)
            {
                double bx = x((double)bep);
                canvas.Children.Add(new Line { X1 = bx, X2 = bx, Y1 = 0, Y2 = height, Stroke = Brushes.Gray, StrokeDashArray = new DoubleCollection { 2, 2 } });
                TextBlock label = new TextBlock { Text = bep.ToString() };
                Canvas.SetLeft(label, bx + 2);
                Canvas.SetTop(label, 0);
                canvas.Children.Add(label);
                list_text_bep.Add(label);
            }
            List<double> probs = PLCommon.CalcProb(-1, beps);
            for (int i = 0; i < probs.Count; i++)
            {
                double left = i == 0 ? 0 : x((double)beps[i - 1]);
                double right = i == beps.Count ? width : x((double)beps[i]);
                TextBlock prob = new TextBlock { Text = Math.Round(probs[i] * 100, Common.prob_digit) + "%" };
                Canvas.SetLeft(prob, (left + right) / 2);
                Canvas.SetTop(prob, height / 2);
                canvas.Children.Add(prob);
                list_text_prob.Add(prob);
            }
        }
    }

    /// <summary>The value scale beside a chart: P/L of the P/L chart (type 0) or density of the PDF chart (type 1).
    /// It is cleared when the chart redraws and labelled again from the chart's range.</summary>
    public class ScaleChart : UserControl
    {
        public PLChartContainer parent;
        private readonly int type;
        private readonly Canvas canvas = new Canvas { ClipToBounds = true };

        public ScaleChart(int type)
        {
            this.type = type;
            Content = canvas;
            SizeChanged += delegate { ClearData(); };
        }

        public void ClearData()
        {
            canvas.Children.Clear();
            if (type != 0 || parent == null || ActualHeight <= 0 || parent.pl_max == parent.pl_min)
                return;
            for (int i = 0; i <= 4; i++)
            {
                decimal value = parent.pl_max - (parent.pl_max - parent.pl_min) * i / 4;
                TextBlock label = new TextBlock { Text = value.ToString("N0"), FontSize = 10 };
                Canvas.SetTop(label, ActualHeight * i / 4 - (i == 0 ? 0 : 12));
                canvas.Children.Add(label);
            }
        }
    }

    /// <summary>The underlying's price marked on a chart: a line and its price where Common.target_price falls in the
    /// chart's price range (Common.min_TCore..max_TCore).</summary>
    public class TargetPrice : UserControl
    {
        private readonly Line line = new Line { Stroke = Brushes.Orange, StrokeThickness = 1 };
        private readonly TextBlock text = new TextBlock { Foreground = Brushes.Orange };

        public TargetPrice()
        {
            Canvas panel = new Canvas();
            panel.Children.Add(line);
            panel.Children.Add(text);
            Content = panel;
            IsHitTestVisible = false;
        }

        public void ShowTargetPrice()
        {
            FrameworkElement host = Parent as FrameworkElement;
            if (host == null || Common.max_TCore <= Common.min_TCore || Common.target_price <= 0)
            {
                Visibility = Visibility.Collapsed;
                return;
            }
            double x = (double)((Common.target_price - Common.min_TCore) / (Common.max_TCore - Common.min_TCore)) * host.ActualWidth;
            Visibility = x < 0 || x > host.ActualWidth ? Visibility.Collapsed : Visibility.Visible;
            Canvas.SetLeft(this, x);
            line.Y2 = host.ActualHeight;
            text.Text = Common.target_price.ToString();
        }
    }

    /// <summary>The P/L chart's legend: per scenario curve (up to four) its volatility or days and its P/L at the
    /// cursor (OptionPLInfo.infoData, which the charts and the Greeks panel fill).</summary>
    public class OptionPLInfo : UserControl
    {
        public static InfoData infoData = new InfoData();

        public OptionPLInfo()
        {
            DataContext = infoData;
            StackPanel panel = new StackPanel();
            for (int i = 1; i <= 4; i++)
            {
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                row.SetBinding(VisibilityProperty, "Visibility" + i);
                TextBlock info = new TextBlock { Margin = new Thickness(0, 0, 6, 0) };
                info.SetBinding(TextBlock.TextProperty, "Info" + i);
                TextBlock pl = new TextBlock();
                pl.SetBinding(TextBlock.TextProperty, "PLString" + i);
                row.Children.Add(info);
                row.Children.Add(pl);
                panel.Children.Add(row);
            }
            Content = panel;
        }
    }

    /// <summary>
    /// A group of strategy tiles (StrategyItem, each Tag a strategy code); its Tag names the group. The tiles tell the
    /// group they belong to when one is chosen (OptionTrader_SelectScenarioContainer), and the chosen group is marked.
    /// </summary>
    public class StrategyItemContainer : WrapPanel
    {
        public StrategyItemContainer()
        {
            Loaded += delegate
            {
                foreach (StrategyItem item in Children.OfType<StrategyItem>())
                    item.parent = this;
            };
            Func.RegisterMessage(this, "OptionTrader_SelectScenarioContainer");
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group != null && Group.ToString() == "OptionTrader_SelectScenarioContainer" && Tag != null)
                Background = Tag.ToString() == Convert.ToString(MsgData) ? SystemColors.HighlightBrush : Brushes.Transparent;
        }
    }

    /// <summary>The body of a strategy tile's tooltip (the tile's ToolTip shows it).</summary>
    public class StrategyItemToolTip : UserControl
    {
    }

    /// <summary>The request-for-quote dialog of an option: the trading core's quote request is not among the calls
    /// the trade API offers here, so it shows the symbol and closes.</summary>
    public class RFQWindow : Window
    {
        public RFQWindow(string symbol)
        {
            Title = Func.GetResource("OptionTrader.k0509", "RFQ").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = symbol });
            Button close = new Button { Content = "OK", Width = 80, Margin = new Thickness(0, 10, 0, 0), IsDefault = true, IsCancel = true };
            close.Click += delegate { Close(); };
            panel.Children.Add(close);
            Content = panel;
        }
    }
}
