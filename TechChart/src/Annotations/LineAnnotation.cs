/*
 * A line annotation that takes its stroke as a WPF Brush and starts white, one unit thick, not
 * editable and not selected. It follows the same counted move phase as the composite base:
 * StartMoving opens it, each MoveNext spends one of MoveTimes steps, and the phase closes when the
 * count reaches zero.
 */
using TechChart.Annotations.Interfaces;
using CommonServiceLocator;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;

namespace TechChart.Annotations
{
    class LineAnnotation : LineAnnotationViewModel, IMovable
    {
        protected int _restMoveTimes;
        public bool _isInitializing = false;

        public bool IsInitializing => _isInitializing;
        public int MoveTimes { get; }

        private Brush _stroke;

        /// <summary>
        /// Hides the base colour property behind a Brush. The setter freezes the brush when it can
        /// and hands the base only its colour, so value must be a non-null SolidColorBrush or the
        /// setter throws.
        /// </summary>
        public new Brush Stroke
        {
            get { return _stroke; }
            set
            {
                _stroke = value;

                if (_stroke.CanFreeze)
                {
                    _stroke.Freeze();
                }

                base.Stroke = ((SolidColorBrush)_stroke).Color;
            }
        }

        public LineAnnotation()
        {
            MoveTimes = _restMoveTimes = 2;

            Stroke = new SolidColorBrush(Colors.White);

            IsEditable = false;
            IsSelected = false;
            StrokeThickness = 1;
        }

        public bool StartMoving()
        {
            if (IsInitializing)
            {
                return false;
            }
            else if (_restMoveTimes <= 0)
            {
                return false;
            }
            else
            {
                _isInitializing = true;
                return true;
            }
        }

        public void MoveNext()
        {
            if (_isInitializing == false || _restMoveTimes <= 0)
            {
                return;
            }

            if (--_restMoveTimes <= 0)
            {
                _isInitializing = false;
            }
        }
    }
}
