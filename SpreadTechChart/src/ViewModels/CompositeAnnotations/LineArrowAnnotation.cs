/*
 * Wraps the library's arrow line annotation with a two-step placement counter and a frozen,
 * brush-typed Stroke whose colour is passed to the base property. A new arrow starts white, 1
 * pixel thick, and neither editable nor selected.
 */
using SciChart.Charting.Model.ChartSeries;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.CompositeAnnotations.Interfaces;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.CompositeAnnotations
{
    class LineArrowAnnotation : LineArrowAnnotationViewModel, IMovable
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
                if (_stroke.CanFreeze) _stroke.Freeze();
                // Only the colour reaches the base property, so the value must be a
                // SolidColorBrush.
                base.Stroke = ((SolidColorBrush)_stroke).Color;
            }
        }

        public LineArrowAnnotation()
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
            // When the last step is spent, the arrow becomes editable and selected, so the user
            // can adjust it as soon as placement finishes.
            if (--_restMoveTimes <= 0)
            {
                _isInitializing = false;
                IsEditable = true;
                IsSelected = true;
            }
        }
    }
}
