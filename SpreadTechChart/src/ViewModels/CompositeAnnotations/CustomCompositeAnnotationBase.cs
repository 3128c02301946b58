/*
 * Gives a composite annotation a two-step placement counter: StartMoving opens a session only when
 * none is active and steps remain, and each MoveNext spends one step.
 */
using SciChart.Charting.Model.ChartSeries;
using SpreadTechChart.ViewModels.CompositeAnnotations.Interfaces;

namespace SpreadTechChart.ViewModels.CompositeAnnotations
{
    public class CustomCompositeAnnotationBase : CompositeAnnotationViewModel, IMovable
    {
        protected int _restMoveTimes;
        public bool _isInitializing;
        public bool IsInitializing => _isInitializing;
        public int MoveTimes { get; }

        public CustomCompositeAnnotationBase()
        {
            MoveTimes = _restMoveTimes = 2;
            IsEditable = false;
            IsSelected = false;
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
            // With MoveTimes 2, two MoveNext calls end the session, and after that StartMoving
            // always returns false.
            if (--_restMoveTimes <= 0)
            {
                _isInitializing = false;
            }
        }
    }
}
