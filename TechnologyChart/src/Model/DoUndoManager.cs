/*
 * Keeps undo/redo history for chart edits as two stacks of IDoUndoItem. Do records a new item,
 * running it unless it is already done, and empties the redo stack. Undo pops the latest item,
 * reverses it and pushes it onto the redo stack. Redo pops from the redo stack and runs the item
 * again onto the do stack. DoUndoItem wraps a pair of delegates and runs each through the WPF
 * application dispatcher when one exists, otherwise directly.
 */
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Windows;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 界面移动图子成功的Do/Undo管理者.
    /// </summary>
    /// <remarks>
    /// 用该类管理移动图子成功的 Do/Undo.
    /// </remarks>
    public class DoUndoManager : BindableBase, IDoUndoManager
    {
        /// <summary>
        /// Undone actions stay on the redo stack until a new action is recorded through Do.
        /// </summary>
        ConcurrentStack<IDoUndoItem> _doStack = new ConcurrentStack<IDoUndoItem>();
        /// <summary>
        /// Filled only by UndoAction and emptied only by Do.
        /// </summary>
        ConcurrentStack<IDoUndoItem> _redoStack = new ConcurrentStack<IDoUndoItem>();

        /// <summary>
        /// Reads through DoStack, so a stack assigned through the setter is what it counts.
        /// </summary>
        public bool CanUndo => this.DoStack.Count > 0;

        public bool CanRedo => this._redoStack.Count > 0;


        /// <summary>
        /// 保存Do/Undo动作的栈
        /// </summary>
        public ConcurrentStack<IDoUndoItem> DoStack
        {
            get { return _doStack; }
            // Assigning swaps the whole undo history; no CanUndo change is raised here.
            set { _doStack = value; }
        }

        /// <summary>
        /// 外部调用的执行动作
        /// </summary>
        /// <param name="doUnDoStruct"></param>
        /// <param name="isDone">是否已经进行完动作</param>
        public void Do(IDoUndoItem doUnDoStruct, bool isDone)
        {
            // Clearing first discards the redo branch. After undoing A and then doing B, A can no
            // longer be redone.
            _redoStack.Clear();
            this.RaisePropertyChanged(nameof(CanRedo));
            // With isDone true the caller has already applied the change, for example a finished
            // drag, so it is only recorded.
            DoAction(doUnDoStruct, isDone);
        }

        /// <summary>
        /// 获取Do/Undo项
        /// </summary>
        /// <param name="doAction">Do动作</param>
        /// <param name="undoAction">Undo动作</param>
        /// <returns>成功的Do/Undo项</returns>
        public IDoUndoItem GetDoUndoItemItem(Action doAction, Action undoAction)
        {
            // Lets callers build items through the manager without naming the DoUndoItem type.
            return new DoUndoItem(doAction, undoAction);
        }

        /// <summary>
        /// Undo动作
        /// </summary>
        /// <param name="doUndoStruct"></param>
        private void UndoAction(IDoUndoItem doUndoStruct)
        {
            // Reverses the change before making the item available to Redo.
            doUndoStruct.Undo();
            _redoStack.Push(doUndoStruct);
            this.RaisePropertyChanged(nameof(CanRedo));
        }


        /// <summary>
        /// 撤销动作
        /// </summary>
        public void Undo()
        {
            if (this.DoStack.Count > 0)
            {
                // TryPop can still fail if another thread emptied the stack after the count check;
                // in that case nothing happens.
                if (this.DoStack.TryPop(out var doUndoStruct))
                {
                    UndoAction(doUndoStruct);
                }
            }
        }

        /// <summary>
        /// 重做动作
        /// </summary>
        public void Redo()
        {
            if (_redoStack.Count > 0)
            {
                if (_redoStack.TryPop(out var doUndoStruct))
                {
                    // False makes the action run again rather than just be recorded. This path
                    // does not clear the redo stack, so later redos stay available.
                    DoAction(doUndoStruct, false);
                }
            }
        }

        /// <summary>
        /// Do动作
        /// </summary>
        /// <param name="doUndoStruct">Do/Undo结构</param>
        /// <param name="isDone">是否已经进行完动作</param>
        private void DoAction(IDoUndoItem doUndoStruct, bool isDone)
        {
            // Skipped when the change was made before recording, so it is not applied twice.
            if (isDone == false)
            {
                doUndoStruct.Do();
            }
            this.DoStack.Push(doUndoStruct);
            this.RaisePropertyChanged(nameof(CanUndo));
        }
    }

    /// <summary>
    /// 移动图子成功的Do/Undo保存项
    /// </summary>
    /// <remarks>
    /// Do/Undo 动作具体结构的实现
    /// </remarks>
    public class DoUndoItem : IDoUndoItem
    {
        /// <summary>
        /// Do动作
        /// </summary>
        private Action _do { get; set; }

        /// <summary>
        /// Undo动作
        /// </summary>
        private Action _undo { get; set; }

        /// <summary>
        /// 构造Do/Undo结构
        /// </summary>
        /// <param name="doAction">执行具体Do动作</param>
        /// <param name="undoAction">执行具体Undo动作</param>
        public DoUndoItem(Action doAction, Action undoAction)
        {
            _do = doAction;
            _undo = undoAction;
        }

        /// <summary>
        /// do动作
        /// </summary>
        public void Do()
        {
            // A null delegate makes Do do nothing.
            if (_do != null)
            {
                // Dispatcher.Invoke runs the action synchronously on the UI thread, so it may
                // touch UI objects even when called from a background thread. Without a running
                // application it runs inline on the caller's thread.
                if(Application.Current != null && Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(_do);
                }
                else
                {
                    _do();
                }
            }
        }

        /// <summary>
        /// undo动作
        /// </summary>
        public void Undo()
        {
            // Same dispatch rule as Do, applied to the undo delegate.
            if (_undo != null)
            {
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(_undo);
                }
                else
                {
                    _undo();
                }
            }
        }
    }
}
