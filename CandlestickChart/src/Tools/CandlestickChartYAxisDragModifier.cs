/*
 * Records whether the user really dragged a visible Y axis. A mouse down inside an axis's hit
 * area, widened to MinTouchArea, stores the point. A mouse up at a different point then sets the
 * bindable DoesYRangeDragged flag, which this class never clears.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using System.Linq;
using System.Windows;

namespace CandlestickChart.Tools
{
  class CandlestickChartYAxisDragModifier : YAxisDragModifier
  {
    public bool DoesYRangeDragged
    {
      get => (bool)GetValue(DoesYRangeDraggedProperty);
      set => SetValue(DoesYRangeDraggedProperty, value);
    }
    public static readonly DependencyProperty DoesYRangeDraggedProperty = DependencyProperty.Register("DoesYRangeDragged", typeof(bool), typeof(CandlestickChartYAxisDragModifier), new PropertyMetadata(false));

    bool _DoesMouseDown;
    Point _Point;
    public override void OnModifierMouseDown(ModifierMouseArgs e)
    {
      base.OnModifierMouseDown(e);
      foreach (var yAxis in YAxes)
      {
        if (yAxis != null && yAxis.Visibility == Visibility.Visible)
        {
          Rect rect = yAxis.GetBoundsRelativeTo(RootGrid);
          // Thin axes are grown evenly about their centre, in height for a horizontal axis and in
          // width for a vertical one. For example, if MinTouchArea were 30, a width of 10 moves X
          // left by 10 and becomes 30.
          if (yAxis.IsHorizontalAxis && rect.Height < MinTouchArea)
          {
            rect.Y -= (MinTouchArea - rect.Height) / 2;
            rect.Height = MinTouchArea;
          }

          if (!yAxis.IsHorizontalAxis && rect.Width < MinTouchArea)
          {
            rect.X -= (MinTouchArea - rect.Width) / 2;
            rect.Width = MinTouchArea;
          }

          if (rect.Contains(e.MousePoint))
          {
            e.Handled = true;
            _DoesMouseDown = true;
            _Point = e.MousePoint;
          }

        }
      }
    }

    public override void OnModifierMouseUp(ModifierMouseArgs e)
    {
      base.OnModifierMouseUp(e);
      if (_DoesMouseDown)
      {
        e.Handled = true;
        // Any difference between the down and up points counts as a drag. A click without movement
        // leaves the flag as it was.
        if (_Point != e.MousePoint)
          DoesYRangeDragged = true;
      }
      _DoesMouseDown = false;
    }
  }
}
