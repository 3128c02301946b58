// Stand-in for the ScottLogic WPF pie chart (ScottLogic.Controls.PieChart): PiePlotter draws one slice per item of
// its DataContext (a collection), sized by the item's property named PlottedProperty, and redraws when the
// collection or an item's value changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ScottLogic.Controls.PieChart
{
    public class PiePlotter : FrameworkElement
    {
        public static readonly DependencyProperty PlottedPropertyProperty = DependencyProperty.Register(
            "PlottedProperty", typeof(string), typeof(PiePlotter),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Slice colours come from this fixed list and repeat every six items. The ScottLogic chart
        /// takes them from a colour selector set on its layout instead.
        /// </summary>
        private static readonly Brush[] Palette =
        {
            Brushes.SteelBlue, Brushes.LightGray, Brushes.Orange, Brushes.SeaGreen, Brushes.IndianRed, Brushes.MediumPurple
        };

        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
        private INotifyCollectionChanged _collection;

        public PiePlotter()
        {
            DataContextChanged += (s, e) => Watch(e.NewValue as IEnumerable);
        }

        /// <summary>Name of the item property that gives a slice's size.</summary>
        public string PlottedProperty
        {
            get => (string)GetValue(PlottedPropertyProperty);
            set => SetValue(PlottedPropertyProperty, value);
        }

        private void Watch(IEnumerable items)
        {
            if (_collection != null) _collection.CollectionChanged -= OnCollectionChanged;
            _collection = items as INotifyCollectionChanged;
            if (_collection != null) _collection.CollectionChanged += OnCollectionChanged;
            WatchItems(items);
            InvalidateVisual();
        }

        private void WatchItems(IEnumerable items)
        {
            foreach (var item in _watched) item.PropertyChanged -= OnItemChanged;
            _watched.Clear();
            if (items == null) return;
            foreach (var item in items)
                if (item is INotifyPropertyChanged notify)
                {
                    notify.PropertyChanged += OnItemChanged;
                    _watched.Add(notify);
                }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WatchItems((IEnumerable)sender);
            InvalidateVisual();
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == PlottedProperty)
            {
                if (Dispatcher.CheckAccess()) InvalidateVisual();
                else Dispatcher.BeginInvoke(new Action(InvalidateVisual));
            }
        }

        private List<double> Values()
        {
            var values = new List<double>();
            if (!(DataContext is IEnumerable items) || string.IsNullOrEmpty(PlottedProperty)) return values;
            foreach (var item in items)
            {
                object value = item?.GetType().GetProperty(PlottedProperty)?.GetValue(item);
                double number = value == null ? 0 : Convert.ToDouble(value);
                values.Add(double.IsNaN(number) || number < 0 ? 0 : number);
            }
            return values;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var values = Values();
            double total = 0;
            foreach (double v in values) total += v;
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            if (total <= 0 || radius <= 0) return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var pen = new Pen(Brushes.White, 1);
            double start = -90;
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] <= 0) continue;
                double sweep = values[i] / total * 360;
                Brush fill = Palette[i % Palette.Length];
                if (sweep >= 359.999)
                    drawingContext.DrawEllipse(fill, pen, center, radius, radius);
                else
                    drawingContext.DrawGeometry(fill, pen, Slice(center, radius, start, sweep));
                start += sweep;
            }
        }

        private static Geometry Slice(Point center, double radius, double startAngle, double sweep)
        {
            Point At(double angle) => new Point(center.X + radius * Math.Cos(angle * Math.PI / 180),
                                                center.Y + radius * Math.Sin(angle * Math.PI / 180));
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(center, true, true);
                context.LineTo(At(startAngle), true, false);
                context.ArcTo(At(startAngle + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true, false);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
