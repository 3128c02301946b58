/*
 * Undo and redo manager over IDoUndoItem actions; GetDoUndoItemItem pairs a do delegate with an
 * undo delegate.
 */
using System;

namespace TechnologyChart.Interface
{
    public interface IDoUndoManager
    {
        bool CanUndo { get; }
        bool CanRedo { get; }

        void Do(IDoUndoItem doUnDoStruct, bool isDone);
        void Undo();
        void Redo();

        IDoUndoItem GetDoUndoItemItem(Action doAction, Action undoAction);
    }
}
