/*
 * A line annotation with an arrow that shares LineAnnotation's Brush-to-colour stroke adapter and
 * counted move phase, except that finishing the last move step makes it editable and selected.
 */
using TechChart.Annotations.Interfaces;
using CommonServiceLocator;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;

namespace TechChart.Annotations
{
    class LineArrowAnnotation : LineArrowAnnotationViewModel, IMovable
    {
        protected int _restMoveTimes;
        public bool _isInitializing = false;

        public bool IsInitializing => _isInitializing;
        public int MoveTimes { get; }

        private Brush _stroke;

        /// <summary>
        /// Freezing acts on the brush instance passed in, so the caller's brush becomes read-only;
        /// only a SolidColorBrush is accepted, because the base receives its Color.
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

        public LineArrowAnnotation()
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

            // The end of the move phase hands the annotation to the user by making it editable and
            // selected; with MoveTimes 2 this happens on the second MoveNext after StartMoving.
            if (--_restMoveTimes <= 0)
            {
                _isInitializing = false;
                IsEditable = true;
                IsSelected = true;
            }
        }
    }
}
