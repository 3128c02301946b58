/*
 * Carries the filter dialog's inputs and its result: the candidate items with their selection
 * flags, the filter mode, and a start/end window with its enable flag. SelectedItems is a deferred
 * query over AllItems, so each time it is enumerated it reflects the current flags.
 */
using Prism.Interactivity.InteractionRequest;
using Puzzle.Predefine.Common;
using System.Collections.ObjectModel;
using System.Linq;

namespace Puzzle.Predefine.Notifications
{
    public class FilterDialogConfirmNotification : Confirmation, INotification
    {
        public FilterDialogConfirmNotification() : base()
        {
            // Confirmed starts false, so a caller sees true only after the dialog's Accept has
            // run.
            this.Confirmed = false;
        }

        /// <summary>
        /// 全部可选项
        /// </summary>
        public ObservableCollection<SimpleListItem> AllItems { get; set; }
        /// <summary>
        /// 已经选择项
        /// </summary>
        public System.Collections.Generic.IEnumerable<SimpleListItem> SelectedItems => AllItems.Where(p => p.IsSelected);

        /// <summary>
        /// 过滤方式
        /// 1:按时间过滤 其它值都是按勾选方式进行过滤
        /// </summary>
        public int FilterType { get; set; } = 0;
        /// <summary>
        /// 开始时间
        /// </summary>
        public System.DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public System.DateTime EndTime { get; set; }
        /// <summary>
        /// 启用过滤时间
        /// </summary>
        public bool EnableFilterTime { get; set; }
    }
}
