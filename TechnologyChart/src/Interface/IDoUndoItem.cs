/*
 * One reversible action: Do applies it, and Undo reverses it.
 */
namespace TechnologyChart.Interface
{
    public interface IDoUndoItem
    {
        void Do();
        void Undo();
    }
}
