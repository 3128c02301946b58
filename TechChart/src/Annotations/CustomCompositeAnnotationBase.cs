/*
 * A composite chart annotation that starts neither editable nor selected and runs a move phase of
 * fixed length. StartMoving opens the phase only if it is not already open and steps remain. Each
 * MoveNext spends one step and closes the phase when none are left. Once all steps are spent,
 * StartMoving keeps returning false.
 */
using CommonServiceLocator;
using TechChart.Annotations.Interfaces;
using TechChart.Utilities;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;

namespace TechChart.Annotations
{
    public class CustomCompositeAnnotationBase : CompositeAnnotationViewModel, IMovable
    {
        protected int _restMoveTimes;
        public bool _isInitializing = false;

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
            if (IsInitializing == false || _restMoveTimes <= 0)
            {
                return;
            }

            // With MoveTimes 2: StartMoving opens the phase, the first MoveNext takes the count
            // from 2 to 1 and the phase stays open, and the second takes it from 1 to 0 and closes
            // it.
            if (--_restMoveTimes <= 0)
            {
                _isInitializing = false;
            }
        }
    }
}
