/*
 * Drives a futures and options class picker whose tree of SymbolInfoTreeViewItemModel nodes comes
 * from the view model's ItemsSource. Outside window mode, OK sends the view model's GetSelected
 * result with IsMerge through FireSymbolSelectedEvent on the AddNewTab channel and then closes the
 * child. Apply sends the same way in both modes and does not close. Cancel closes in both modes,
 * and in ProductSelectorWindowMode OK and Cancel also close the host window. Expand and collapse
 * set IsExpanded on the top two tree levels, deferring part of the work through the
 * SynchronizationContext taken in the constructor. A checkbox click may first enable or disable
 * classes by TradableTime, and then copies the new check state to every node for the same class,
 * working on the shared node objects in place.
 */
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SymbolPicker.Views
{
    /// <summary>
    /// FutOptClassTypeInfoPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class FutOptClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Captured at construction. The expand and collapse handlers post through it, so it must
        /// not be null when they run.
        /// </summary>
        SynchronizationContext sync;
        /// <summary>
        /// Typed reference to the DataContext, read for IsMerge, FilterByTradableTime and
        /// ItemsSource. The as cast leaves it null when the DataContext set up by
        /// InitializeComponent is of another type.
        /// </summary>
        private FutOptClassTypeInfoPickerViewModel _viewModel = null;

        /// <summary>
        /// viewModel and _viewModel refer to the same DataContext object. viewModel is used for
        /// GetSelected and _viewModel for IsMerge and FilterByTradableTime.
        /// </summary>
        public FutOptClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            // Must run first. It creates btn_Expand, btn_Collapse and viewsTreeView and applies
            // the XAML, whose DataContext the casts below read.
            this.InitializeComponent();
            // Current belongs to the constructing thread. On a WPF UI thread it is a
            // dispatcher-based context, so callbacks posted to it later run queued on that same
            // thread.
            sync = SynchronizationContext.Current;

            this.eventPlatformFactory = eventPlatformFactory;

            // The as cast yields null instead of throwing when the types differ, so a mismatch
            // shows up only when a handler first dereferences viewModel.
            viewModel = this.DataContext as FutOptClassTypeInfoPickerViewModel;
            _viewModel = this.DataContext as FutOptClassTypeInfoPickerViewModel;

            // Each caption comes from the resource key, with the second argument as the fallback
            // text. ToString turns the returned object into the string shown on the button.
            this.btn_Expand.Content = I4Framework.Func.GetResource("SymbolPicker.ExpandAll", "展开全部").ToString();
            this.btn_Collapse.Content = I4Framework.Func.GetResource("SymbolPicker.CollapseAll", "折叠全部").ToString();
        }

        /// <summary>
        /// Any exception is logged and swallowed. If it happens before MdiChildClose, the picker
        /// stays open.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // The try covers both branches, including the host window lookup in window mode.
            try
            {
                // In window mode GetSelected is not called and nothing is fired. Window.GetWindow
                // returns null when the control is not inside a Window, and the resulting
                // exception from Close is caught and logged below.
                if (viewModel.ProductSelectorWindowMode)
                {
                    Window.GetWindow(this).Close();
                }
                else
                {
                    // GetSelected returns object, which is passed on unchanged. CheckBox_Click
                    // expects a List<ClassTypeInfo> from the same call.
                    object obj = viewModel.GetSelected();
                    if (obj != null)
                    {
                        // The merge flag is read from the typed _viewModel at the moment of
                        // sending, so it reflects the view model's current IsMerge value.
                        this.FireSymbolSelectedEvent(obj, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
                    }

                    // OK passes false here, while Cancel passes true. The child closes even when
                    // nothing was selected.
                    this.MdiChildClose(false);

                    // Runs only after MdiChildClose returns. If that call throws, the catch takes
                    // over and the search mask stays visible.
                    mdiWindow.HideSearchMask();
                }
            }
            catch (Exception ex)
            {
                // The view itself is passed as the logging source. The exception does not reach
                // the caller.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Expands only the top two levels and skips nodes without children. The second level is
        /// posted, so it runs after this handler returns.
        /// </summary>
        private void btn_Expand_Click(object sender, RoutedEventArgs e)
        {
            // The foreach cast assumes every bound item is a SymbolInfoTreeViewItemModel. Any
            // other item type throws InvalidCastException, because the loop reads the data items,
            // not TreeViewItem containers.
            foreach (SymbolInfoTreeViewItemModel child in viewsTreeView.Items)
            {
                if (child.Items.Count <= 0)
                    continue;

                // The parent is expanded in this pass, before any posted callback for its children
                // runs.
                child.IsExpanded = true;

                // Each foreach iteration has its own child variable under C# 5 and later, so every
                // posted callback expands the children of its own group. Three non-empty groups
                // queue three callbacks.
                sync.Post((_) =>
                {
                    // child.Items is read when the callback runs, not when it was posted, so
                    // children added in between are included.
                    foreach (SymbolInfoTreeViewItemModel tmpTreeViewItem in child.Items)
                    {
                        if (tmpTreeViewItem.Items.Count <= 0)
                            continue;

                        // Third-level nodes keep whatever IsExpanded value they had.
                        tmpTreeViewItem.IsExpanded = true;
                    }
                }, null);
            }
        }

        /// <summary>
        /// Top-level groups collapse synchronously. Each second-level node is collapsed by a
        /// separate posted callback.
        /// </summary>
        private void btn_Collapse_Click(object sender, RoutedEventArgs e)
        {
            // Groups with no children are skipped entirely, so their second level is never
            // visited.
            foreach (SymbolInfoTreeViewItemModel child in viewsTreeView.Items)
            {
                if (child.Items.Count <= 0)
                    continue;

                // The group itself collapses right away. Only its children wait for the queued
                // callbacks.
                child.IsExpanded = false;

                // One Post per second-level node, so a group with five children queues five
                // callbacks. Each one captures its own tmpTreeViewItem.
                foreach (SymbolInfoTreeViewItemModel tmpTreeViewItem in child.Items)
                {
                    sync.Post((_) =>
                    {
                        // The child count is checked when the callback runs, and leaf nodes are
                        // left untouched.
                        if (tmpTreeViewItem.Items.Count <= 0)
                            return;

                        tmpTreeViewItem.IsExpanded = false;
                    }, null);
                }
            }
        }

        /// <summary>
        /// MdiChildClose(true) runs in both modes. Window mode then closes the host window.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Unlike OK, there is no try here, so an exception from MdiChildClose or the window
            // lookup propagates to the caller.
            if (viewModel.ProductSelectorWindowMode)
            {
                // MdiChildClose(true) runs before the host window lookup. If it throws, the window
                // stays open.
                this.MdiChildClose(true);
                Window.GetWindow(this).Close();
            }
            else
            {
                this.MdiChildClose(true);
            }
        }

        /// <summary>
        /// Sends the selection without closing. Nothing is sent when GetSelected returns null.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            // The same send as OK's non-window path, but without closing or hiding the mask.
            // ProductSelectorWindowMode is not checked, so Apply sends in window mode too.
            object obj = viewModel.GetSelected();
            if (obj != null)
            {
                this.FireSymbolSelectedEvent(obj, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
            }
        }

        /// <summary>
        /// Runs in two phases. First, when FilterByTradableTime is set, nodes are enabled or
        /// disabled to match the current selection. Then the clicked box's state is copied to every
        /// node with the same exchange code, class code and symbol type. Any exception is swallowed
        /// and the remaining steps are skipped.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Unlike OK_Button_Click, the catch at the end records nothing, so a failure in either
            // phase leaves no log entry.
            try
            {
                // When the flag is false, enabled states are left as they are and only the
                // check-copying phase runs.
                if (_viewModel.FilterByTradableTime)
                {
                    // Stays false for a null or non-list selection, which sends control to the
                    // re-enable pass below.
                    bool filtered = false;
                    // WPF applies the toggle before raising Click, and the binding is TwoWay, so
                    // the selection read here already includes this click.
                    object obj = viewModel.GetSelected();
                    if (obj != null)
                    {
                        // Only a non-empty List<ClassTypeInfo> is filtered. Any other result, or
                        // an empty list, leaves filtered false and falls through to the re-enable
                        // pass.
                        var selectedList = obj as List<ClassTypeInfo>;
                        if (selectedList!=null && selectedList.Count>0)
                        {
                            // Only the first selected class with a non-null TradableTime drives
                            // the filter, because the break ends the loop after it. If no selected
                            // class has a TradableTime, filtered is still set true and nothing
                            // changes.
                            foreach (ClassTypeInfo seledted in selectedList)
                            {
                                string selectedProductStr = seledted.ExchangeInfo.Code + ","+seledted.Code;

                                // A selected class with a null TradableTime is passed over, and
                                // the loop moves on to the next selected class.
                                if (seledted.TradableTime != null)
                                {
                                    // Every top-level group is revisited, so enabled states from
                                    // an earlier filter run are replaced wherever a class node is
                                    // found.
                                    foreach (var item in _viewModel.ItemsSource)
                                    {
                                        // Reset for each group. For example, a group holding
                                        // classes A (other time), B (same time) and C (no time)
                                        // goes false at A, true at B, and stays true at C because
                                        // groupMatched is now true. A group with no class nodes
                                        // keeps its previous IsEnabled.
                                        bool groupMatched = false;
                                        foreach (var item1 in item.Items)
                                        {
                                            // Only the Info type decides what counts as a class
                                            // here. NodeType is not consulted, unlike in the
                                            // collection step further down.
                                            if (item1.Info!=null && item1.Info is ClassTypeInfo)
                                            {
                                                ClassTypeInfo tmp = item1.Info as ClassTypeInfo;
                                                // A class of a different symbol type is disabled and
                                                // unchecked. Its top-level group stays enabled if any
                                                // class under it matches, whatever their order.
                                                if (seledted.SymbolType != tmp.SymbolType)
                                                {
                                                    // Each disabling branch also clears IsChecked, so a
                                                    // class greyed out by the filter is never left
                                                    // checked by this pass.
                                                    item1.IsEnabled = false;
                                                    item.IsEnabled = groupMatched;
                                                    item1.IsChecked = false;
                                                    // Skips the TradableTime comparison. A different
                                                    // symbol type rules a class out whatever its time.
                                                    continue;
                                                }
                                                // A candidate with a null TradableTime goes to the
                                                // else branch and is treated like a mismatch.
                                                if (tmp.TradableTime != null)
                                                {
                                                    // Classes match only when their TradableTime equals
                                                    // the driving selection's under the == operator.
                                                    if (seledted.TradableTime == tmp.TradableTime)
                                                    {
                                                        // A matching class is enabled, but its IsChecked is
                                                        // left as it was.
                                                        item1.IsEnabled = true;
                                                        item.IsEnabled = true;
                                                        groupMatched = true;
                                                    }
                                                    else
                                                    {
                                                        item1.IsEnabled = false;
                                                        item.IsEnabled = groupMatched;
                                                        item1.IsChecked = false;
                                                    }
                                                }
                                                else
                                                {
                                                    item1.IsEnabled = false;
                                                    item.IsEnabled = groupMatched;
                                                    item1.IsChecked = false;
                                                }
                                            }
                                            else
                                            {
                                                // A node whose Info is not a ClassTypeInfo is
                                                // treated as a container, and its children are
                                                // checked the same way, down to a third level.
                                                foreach (var item2 in item1.Items)
                                                {
                                                    // The same rules apply one level deeper. A match
                                                    // here enables the top-level group, but the
                                                    // intermediate item1 node's IsEnabled is never set
                                                    // in this branch.
                                                    if (item2.Info != null && item2.Info is ClassTypeInfo)
                                                    {
                                                        ClassTypeInfo tmp = item2.Info as ClassTypeInfo;
                                                        if (seledted.SymbolType != tmp.SymbolType)
                                                        {
                                                            item2.IsEnabled = false;
                                                            item.IsEnabled = groupMatched;
                                                            item2.IsChecked = false;
                                                            continue;
                                                        }
                                                        if (tmp.TradableTime != null)
                                                        {
                                                            if (seledted.TradableTime == tmp.TradableTime)
                                                            {
                                                                item2.IsEnabled = true;
                                                                item.IsEnabled = true;
                                                                groupMatched = true;
                                                            }
                                                            else
                                                            {
                                                                item2.IsEnabled = false;
                                                                item.IsEnabled = groupMatched;
                                                                item2.IsChecked = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            item2.IsEnabled = false;
                                                            item.IsEnabled = groupMatched;
                                                            item2.IsChecked = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A node without ClassTypeInfo at this depth is
                                                        // disabled and unchecked instead of being searched.
                                                        foreach (var item3 in item2.Items)
                                                        {
                                                            // item3 is the deepest level the filter examines.
                                                            // Nodes below it are not visited.
                                                            if (item3.Info != null && item3.Info is ClassTypeInfo)
                                                            {
                                                                ClassTypeInfo tmp = item3.Info as ClassTypeInfo;
                                                                if (seledted.SymbolType != tmp.SymbolType)
                                                                {
                                                                    item3.IsEnabled = false;
                                                                    item.IsEnabled = groupMatched;
                                                                    item3.IsChecked = false;
                                                                    continue;
                                                                }
                                                                if (tmp.TradableTime != null)
                                                                {
                                                                    if (seledted.TradableTime == tmp.TradableTime)
                                                                    {
                                                                        item3.IsEnabled = true;
                                                                        item.IsEnabled = true;
                                                                        groupMatched = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        item3.IsEnabled = false;
                                                                        item.IsEnabled = groupMatched;
                                                                        item3.IsChecked = false;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    item3.IsEnabled = false;
                                                                    item.IsEnabled = groupMatched;
                                                                    item3.IsChecked = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                item3.IsEnabled = false;
                                                                item.IsEnabled = groupMatched;
                                                                item3.IsChecked = false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }

                            }
                            filtered = true;
                        }
                    }
                    // With no filtering selection, classes down to the third level that have a
                    // TradableTime, and their groups, are enabled again.
                    if (!filtered)
                    {
                        // This pass only ever sets IsEnabled to true. For example, after the
                        // filter disables class X, unchecking every box gives an empty list, and X
                        // is enabled again here if it has a TradableTime. Nothing is checked
                        // again.
                        foreach (var item in _viewModel.ItemsSource)
                        {
                            foreach (var item1 in item.Items)
                            {
                                // A node with null Info skips this test but still enters the
                                // container branch below, because null is not a ClassTypeInfo.
                                if (item1.Info != null)
                                {
                                    var tmp = item1.Info as ClassTypeInfo;
                                    if (tmp !=null && tmp.TradableTime != null)
                                    {
                                        item1.IsEnabled = true;
                                        item.IsEnabled = true;
                                    }
                                }
                                // Any node whose Info is not a ClassTypeInfo, including a null
                                // Info, is searched as a container.
                                if (!(item1.Info is ClassTypeInfo))
                                {
                                    foreach (var item2 in item1.Items)
                                    {
                                        // The type pattern also rejects a null Info and binds tmp2
                                        // in a single step.
                                        if (item2.Info is ClassTypeInfo tmp2)
                                        {
                                            if (tmp2.TradableTime != null)
                                            {
                                                item2.IsEnabled = true;
                                                item.IsEnabled = true;
                                            }
                                        }
                                        else
                                        {
                                            // item3 is the deepest level re-enabled. Only class
                                            // nodes with a TradableTime there are changed.
                                            foreach (var item3 in item2.Items)
                                            {
                                                if (item3.Info is ClassTypeInfo tmp3 && tmp3.TradableTime != null)
                                                {
                                                    item3.IsEnabled = true;
                                                    item.IsEnabled = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // An indeterminate box stops here, after filtering has already run, so no states
                // are copied.
                var checkBox = sender as CheckBox;
                // checkBox is null when the sender is not a CheckBox. The dereference then throws,
                // and the catch ends the handler.
                if (!checkBox.IsChecked.HasValue)
                    return;
                else
                {
                    // The box's state after the click: true for checked, false for unchecked.
                    var checkResult = checkBox.IsChecked.Value;

                    // Stays empty when the box's DataContext is not a tree node, and then the copy
                    // loop below does nothing.
                    List<ClassTypeInfo> selectedItemList = new List<ClassTypeInfo>();

                    // Collects the classes under the clicked node: the node itself if it is a
                    // class, otherwise classes up to two levels below it. Only nodes with NodeType
                    // Class and ClassTypeInfo count.
                    if (checkBox.DataContext != null)
                    {
                        // The box's DataContext is taken to be its tree node model. Any other type
                        // leaves the list empty.
                        var tmpModel = checkBox.DataContext as SymbolInfoTreeViewItemModel;
                        if (tmpModel != null)
                        {
                            // The clicked node counts only when both tests pass. A node with
                            // NodeType Class but other Info is searched as a container instead.
                            if (tmpModel.NodeType == NodeTypeEnum.Class && tmpModel.Info is ClassTypeInfo)
                            {
                                selectedItemList.Add((ClassTypeInfo)tmpModel.Info);
                            }
                            else
                            {
                                // For a container, direct class children are collected.
                                // Grandchildren are visited only under children that are not
                                // classes. For example, group G holding container C with classes X
                                // and Y gives the list [X, Y].
                                foreach (var item in tmpModel.Items)
                                {
                                    if (item.NodeType == NodeTypeEnum.Class && item.Info is ClassTypeInfo)
                                    {
                                        selectedItemList.Add((ClassTypeInfo)item.Info);
                                    }
                                    else
                                    {
                                        // Nodes three levels below the clicked one are not
                                        // collected.
                                        foreach (var item1 in item.Items)
                                        {
                                            if (item1.NodeType == NodeTypeEnum.Class && item1.Info is ClassTypeInfo)
                                            {
                                                selectedItemList.Add((ClassTypeInfo)item1.Info);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }



                    // Copies the clicked state to every match up to three levels deep, so a class
                    // listed under several groups stays in step. This runs after filtering, so it
                    // can check a node the filter just disabled.
                    foreach (var tmpItem in selectedItemList)
                    {
                        // One debug line per collected class, showing the triple that the tree
                        // scan below matches on.
                        TCoreAPI.Logger.Debug(this, $"[CheckBox_Click] {tmpItem.SymbolType} {tmpItem.ExchangeInfo.Code} {tmpItem.Code}");

                        // The whole tree is scanned once per collected class. Clicking a group of
                        // three classes means three full scans.
                        foreach (var item in _viewModel.ItemsSource)
                        {
                            foreach (var item1 in item.Items)
                            {
                                // Matches on exchange code, class code and symbol type only.
                                // TradableTime and IsEnabled are not compared, so the clicked node
                                // itself is also reset to the same value.
                                if (item1.Info != null && item1.Info is ClassTypeInfo)
                                {
                                    ClassTypeInfo tmp = item1.Info as ClassTypeInfo;
                                    if (tmpItem.ExchangeInfo.Code == tmp.ExchangeInfo.Code &&
                                        tmpItem.Code == tmp.Code &&
                                        tmpItem.SymbolType == tmp.SymbolType)
                                    {
                                        // Only IsChecked changes here. IsEnabled is left as the
                                        // filter set it.
                                        item1.IsChecked = checkResult;
                                    }
                                }
                                else
                                {
                                    // Container nodes are searched, but their own IsChecked is not
                                    // set by this loop.
                                    foreach (var item2 in item1.Items)
                                    {
                                        if (item2.Info != null && item2.Info is ClassTypeInfo)
                                        {
                                            ClassTypeInfo tmp = item2.Info as ClassTypeInfo;
                                            if (tmpItem.ExchangeInfo.Code == tmp.ExchangeInfo.Code &&
                                                tmpItem.Code == tmp.Code &&
                                                tmpItem.SymbolType == tmp.SymbolType)
                                            {
                                                item2.IsChecked = checkResult;
                                            }
                                        }
                                        else
                                        {
                                            // item3 is the deepest level reached. Matching classes
                                            // below it keep their old check state.
                                            foreach (var item3 in item2.Items)
                                            {
                                                if (item3.Info != null && item3.Info is ClassTypeInfo)
                                                {
                                                    ClassTypeInfo tmp = item3.Info as ClassTypeInfo;
                                                    if (tmpItem.ExchangeInfo.Code == tmp.ExchangeInfo.Code &&
                                                        tmpItem.Code == tmp.Code &&
                                                        tmpItem.SymbolType == tmp.SymbolType)
                                                    {
                                                        item3.IsChecked = checkResult;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
            
        }
    }
}
