/*
 * Wraps the library's line annotation with the same two-step placement counter as the composite
 * annotations, plus a brush-typed Stroke that is frozen and whose colour is passed to the base
 * colour property. A new line starts white, 1 pixel thick, and neither editable nor selected, and
 * it stays that way after placement ends.
 */
using SciChart.Charting.Model.ChartSeries;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.CompositeAnnotations.Interfaces;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.CompositeAnnotations
{
    class LineAnnotation : SciChart.Charting.Model.ChartSeries.LineAnnotationViewModel, IMovable
    {
        protected int _restMoveTimes;
        public bool _isInitializing;
        public bool IsInitializing => _isInitializing;
        public int MoveTimes { get; }

        private Brush _stroke;
        public new Brush Stroke
        {
            get { return _stroke; }
            set
            {
                _stroke = value;
                // Freezing makes the brush immutable. The value must be a non-null
                // SolidColorBrush, because the code dereferences it and casts it to read its
                // colour.
                if (_stroke.CanFreeze) _stroke.Freeze();
                base.Stroke = ((SolidColorBrush)_stroke).Color;
            }
        }

        public LineAnnotation()
        {
            MoveTimes = _restMoveTimes = 2;
            Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
            IsEditable = false;
            IsSelected = false;
            StrokeThickness = 1.0;
        }

        public bool StartMoving()
        {
            if (IsInitializing || _restMoveTimes <= 0) return false;
            _isInitializing = true;
            return true;
        }

        public void MoveNext()
        {
            if (!IsInitializing || _restMoveTimes <= 0) return;
            if (--_restMoveTimes <= 0)
            {
                _isInitializing = false;
            }
        }
    }
}
