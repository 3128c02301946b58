/*
 * Backs the futures class-type picker. The constructor captures the current
 * SynchronizationContext, stores the event platform factory and takes its view model from the XAML
 * DataContext. OK and Apply pass the view model's selection to FireSymbolSelectedEvent on the
 * AddNewTab channel, together with the IsMerge flag. In product-selector window mode, OK and
 * Cancel close the hosting window instead. The expand and collapse buttons set IsExpanded on the
 * first two tree levels.
 */
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SymbolPicker.Views
{
    /// <summary>
    /// FuturesClassTypeInfoPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class FuturesClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// This is captured on the constructing thread and later used by the expand and collapse
        /// handlers, so the view must be built where SynchronizationContext.Current is set, or
        /// those handlers hit a null.
        /// </summary>
        SynchronizationContext sync;
        private FuturesClassTypeInfoPickerViewModel _viewModel = null;

        public FuturesClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            this.InitializeComponent();
            sync = SynchronizationContext.Current;

            this.eventPlatformFactory = eventPlatformFactory;

            // Both fields hold the same DataContext cast, and "as" leaves them null if the XAML
            // binds another type. IsMerge is read from the typed copy.
            viewModel = this.DataContext as FuturesClassTypeInfoPickerViewModel;
            _viewModel = this.DataContext as FuturesClassTypeInfoPickerViewModel;

            this.btn_Expand.Content = I4Framework.Func.GetResource("SymbolPicker.ExpandAll", "展开全部").ToString();
            this.btn_Collapse.Content = I4Framework.Func.GetResource("SymbolPicker.CollapseAll", "折叠全部").ToString();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // In window mode, OK fires no event and only closes the hosting window.
            if (viewModel.ProductSelectorWindowMode)
            {
                Window.GetWindow(this).Close();
            }
            else
            {
                object obj = viewModel.GetSelected();
                if (obj != null)
                {
                    this.FireSymbolSelectedEvent(obj, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
                }

                // This closes the picker whether or not anything was selected.
                this.MdiChildClose(false);

                mdiWindow.HideSearchMask();
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ProductSelectorWindowMode)
            {
                this.MdiChildClose(true);
                Window.GetWindow(this).Close();
            }
            else
            {
                this.MdiChildClose(true);
            }
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            // Apply fires the same event as OK but leaves the picker open, so each click fires
            // again, and a null selection does nothing.
            object obj = viewModel.GetSelected();
            if (obj != null)
            {
                this.FireSymbolSelectedEvent(obj, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
            }
        }

        private void btn_Expand_Click(object sender, RoutedEventArgs e)
        {
            // Only the top two levels change, and top-level nodes without children are skipped.
            foreach (SymbolInfoTreeViewItemModel child in viewsTreeView.Items)
            {
                if (child.Items.Count <= 0)
                    continue;

                child.IsExpanded = true;

                // Grandchildren are set in a callback queued on the captured context, which runs
                // after this handler returns. For example, three top-level nodes with one empty
                // queue two callbacks.
                sync.Post((_) =>
                {
                    foreach (SymbolInfoTreeViewItemModel tmpTreeViewItem in child.Items)
                    {
                        if (tmpTreeViewItem.Items.Count <= 0)
                            continue;

                        tmpTreeViewItem.IsExpanded = true;
                    }
                }, null);
            }
        }

        private void btn_Collapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (SymbolInfoTreeViewItemModel child in viewsTreeView.Items)
            {
                if (child.Items.Count <= 0)
                    continue;

                child.IsExpanded = false;

                foreach (SymbolInfoTreeViewItemModel tmpTreeViewItem in child.Items)
                {
                    // Collapse queues one callback per grandchild rather than one per top-level
                    // node, and each callback skips grandchildren without items.
                    sync.Post((_) =>
                    {
                        if (tmpTreeViewItem.Items.Count <= 0)
                            return;

                        tmpTreeViewItem.IsExpanded = false;
                    }, null);
                }
            }
        }
    }
}
