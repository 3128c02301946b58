/*
 * Members to start and advance a move, plus initializing state and move count.
 */
namespace TechChart.Annotations.Interfaces
{
    interface IMovable
    {
        bool StartMoving();
        void MoveNext();
        bool IsInitializing { get; }
        int MoveTimes { get; }
    }
}
