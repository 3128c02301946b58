/*
 * Code-behind for a tree picker of class types. It delivers the chosen classes by firing a
 * symbol-selected event, or, in product-selector window mode, closes its own window instead. It
 * keeps check marks consistent across the tree and expands or collapses the first two levels.
 * CheckBox_Click works in two passes: when the view model's trading-hours filter is on, it first
 * enables only classes whose trading hours equal those of a selected class; it then copies the
 * clicked box's state to every node holding the same class. All handlers share the view model read
 * from DataContext and the synchronization context captured in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using I4Framework;
using SymbolPicker.ViewModels;
using Puzzle.Predefine.Domains;
using TCoreAPI;
using System.Collections.Generic;
using SymbolPicker.DataStruct;
using System.Threading;

namespace SymbolPicker.Views
{
    /// <summary>
    /// OptionsClassTypeInfoPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Captured in the constructor. btn_Expand_Click and btn_Collapse_Click post their
        /// second-level changes to it, so those changes run only after the posting handler has
        /// returned.
        /// </summary>
        SynchronizationContext sync;

        /// <summary>
        /// Same object as the inherited viewModel, kept under its concrete type to reach IsMerge,
        /// FilterByTradableTime and ItemsSource. Both fields are null if DataContext is not this
        /// view model type.
        /// </summary>
        private OptionsClassTypeInfoPickerViewModel _viewModel;

        public OptionsClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();

            // Taken on the thread that builds the view, so later posts return to that thread.
            this.sync = SynchronizationContext.Current;

            this.eventPlatformFactory = eventPlatformFactory;

            // DataContext is read once, right after InitializeComponent, so a DataContext assigned
            // after construction reaches neither field.
            this.viewModel = this.DataContext as OptionsClassTypeInfoPickerViewModel;
            _viewModel = this.DataContext as OptionsClassTypeInfoPickerViewModel;
            // Button captions are set from resource keys when the view is built.
            this.btn_Expand.Content = Func.GetResource("SymbolPicker.ExpandAll", "展开全部").ToString();
            this.btn_Collapse.Content = Func.GetResource("SymbolPicker.CollapseAll", "折叠全部").ToString();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs arg)
        {
            try
            {
                // In product-selector window mode OK only closes the hosting window; no selection
                // event is fired from here.
                if (viewModel.ProductSelectorWindowMode)
                {
                    Window.GetWindow(this).Close();

                    return;
                }
                // When GetSelected yields null no event fires, but the MDI child still closes and
                // the search mask is still hidden.
                var selectedSymbolInfos = viewModel.GetSelected();

                if (selectedSymbolInfos != null)
                {
                    // The selection goes to the AddNewTab channel, and the view model's IsMerge
                    // flag is passed along.
                    FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
                }

                // Closing runs only after a successful fire; an exception from GetSelected or the
                // event skips both steps and is logged.
                this.MdiChildClose();
                mdiWindow.HideSearchMask();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs arg)
        {
            // Both modes call MdiChildClose(true); window mode also closes the hosting window
            // afterwards.
            if (viewModel.ProductSelectorWindowMode)
            {
                this.MdiChildClose(true);

                Window.GetWindow(this).Close();

                return;
            }

            this.MdiChildClose(true);
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs arg)
        {
            // Same delivery as OK but the picker stays open, so several selections can be sent
            // from one session.
            var selectedSymbolInfos = viewModel.GetSelected();

            if (selectedSymbolInfos != null)
            {
                FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs arg)
        {
            try
            {
                // The filter pass runs before the clicked box's state is copied to matching nodes
                // below, so it sees the selection as GetSelected reports it at this moment.
                if (_viewModel.FilterByTradableTime)
                {
                    var obj = viewModel.GetSelected();
                    // Only a non-empty List<ClassTypeInfo> takes the filter path. Any other
                    // result, null included, falls to the re-enable branch.
                    if (obj != null && obj is List<ClassTypeInfo> lstclassInfos && lstclassInfos.Count > 0)
                    {
                        // The first selected class that has trading hours becomes the reference,
                        // and the break after the scan stops this loop. Later selected classes are
                        // never compared.
                        foreach (var classInfo in lstclassInfos)
                        {
                            if (classInfo.TradableTime != null)
                            {
                                // Classes are looked for from the second to the fourth tree level.
                                // Top-level nodes are never compared themselves. Instead, a top-level
                                // node is enabled if any class below it matches, and disabled if only
                                // non-matching classes are found below it.
                                foreach (var treeItem in _viewModel.ItemsSource)
                                {
                                    // Worked case with reference hours T: a group with children A
                                    // (T) then B (U). A enables the group and sets groupMatched,
                                    // then B is disabled while the group stays enabled. With B
                                    // first, the group is briefly disabled, then A re-enables it.
                                    bool groupMatched = false;
                                    foreach (var treeItem2 in treeItem.Items)
                                    {
                                        // Second-level nodes that are not classes, including those
                                        // with null Info, are treated as folders and searched one
                                        // level deeper.
                                        if (treeItem2.Info != null && treeItem2.Info is ClassTypeInfo)
                                        {
                                            var itemInfo = treeItem2.Info as ClassTypeInfo;
                                            // Classes without trading hours are left untouched:
                                            // they are neither enabled, disabled nor unchecked.
                                            if (itemInfo.TradableTime != null)
                                            {
                                                if (classInfo.TradableTime == itemInfo.TradableTime)
                                                {
                                                    treeItem2.IsEnabled = true;
                                                    treeItem.IsEnabled = true;
                                                    groupMatched = true;
                                                }
                                                else
                                                {
                                                    treeItem2.IsEnabled = false;
                                                    treeItem.IsEnabled = groupMatched;
                                                    // A disabled class is also unchecked, so a class
                                                    // with other trading hours cannot remain selected.
                                                    treeItem2.IsChecked = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            foreach (var treeItem3 in treeItem2.Items)
                                            {
                                                if (treeItem3.Info != null && treeItem3.Info is ClassTypeInfo)
                                                {
                                                    var itemInfo = treeItem3.Info as ClassTypeInfo;
                                                    if (itemInfo.TradableTime != null)
                                                    {
                                                        if (classInfo.TradableTime == itemInfo.TradableTime)
                                                        {
                                                            treeItem3.IsEnabled = true;
                                                            treeItem.IsEnabled = true;
                                                            groupMatched = true;
                                                        }
                                                        else
                                                        {
                                                            treeItem3.IsEnabled = false;
                                                            treeItem.IsEnabled = groupMatched;
                                                            treeItem3.IsChecked = false;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The fourth level is the deepest searched; classes
                                                    // below it are never enabled or disabled here.
                                                    foreach (var treeItem4 in treeItem3.Items)
                                                    {
                                                        if (treeItem4.Info != null && treeItem4.Info is ClassTypeInfo)
                                                        {
                                                            var itemInfo = treeItem4.Info as ClassTypeInfo;
                                                            if (itemInfo.TradableTime != null)
                                                            {
                                                                if (classInfo.TradableTime == itemInfo.TradableTime)
                                                                {
                                                                    treeItem4.IsEnabled = true;
                                                                    treeItem.IsEnabled = true;
                                                                    groupMatched = true;
                                                                }
                                                                else
                                                                {
                                                                    treeItem4.IsEnabled = false;
                                                                    treeItem.IsEnabled = groupMatched;
                                                                    treeItem4.IsChecked = false;
                                                                }
                                                            }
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
                    }
                    else
                    {
                        // With the filter on and nothing selected, classes from the second to the
                        // fourth level that have trading hours are re-enabled, with their groups.
                        foreach (var treeItem in _viewModel.ItemsSource)
                        {
                            foreach (var treeItem2 in treeItem.Items)
                            {
                                if (treeItem2.Info != null)
                                {
                                    // This branch only enables. Nothing is disabled or unchecked,
                                    // so classes without trading hours keep whatever state an
                                    // earlier pass gave them.
                                    if (treeItem2.Info is ClassTypeInfo itemInfo && itemInfo.TradableTime != null)
                                    {
                                        treeItem2.IsEnabled = true;
                                        treeItem.IsEnabled = true;
                                    }
                                }
                                // Any second-level node that is not a class, including one with
                                // null Info, is searched as a folder.
                                if (!(treeItem2.Info is ClassTypeInfo))
                                {
                                    foreach (var treeItem3 in treeItem2.Items)
                                    {
                                        if (treeItem3.Info is ClassTypeInfo itemInfo3)
                                        {
                                            if (itemInfo3.TradableTime != null)
                                            {
                                                treeItem3.IsEnabled = true;
                                                treeItem.IsEnabled = true;
                                            }
                                        }
                                        else
                                        {
                                            foreach (var treeItem4 in treeItem3.Items)
                                            {
                                                if (treeItem4.Info is ClassTypeInfo itemInfo4 && itemInfo4.TradableTime != null)
                                                {
                                                    treeItem4.IsEnabled = true;
                                                    treeItem.IsEnabled = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                // The rest of the handler assumes sender is a CheckBox. Otherwise the dereference
                // below throws, and the empty catch ends the handler after the filter work.
                var checkBox = sender as CheckBox;

                // A three-state box in its indeterminate state has no value, so nothing is
                // propagated.
                if (!checkBox.IsChecked.HasValue)
                {
                    return;
                }

                bool b_IsChecked = checkBox.IsChecked.Value;

                // Classes are gathered from the clicked node down to two levels beneath it. The
                // node itself is taken if it is a class; otherwise its class children and
                // grandchildren are taken.
                var classInfos = new List<ClassTypeInfo>();

                if (checkBox.DataContext != null)
                {
                    var treeItemInfo = checkBox.DataContext as SymbolInfoTreeViewItemModel;
                    if (treeItemInfo != null)
                    {
                        // Gathering tests NodeType and Info together, while the propagation below
                        // tests only Info. So a ClassTypeInfo node with another NodeType can
                        // receive a state but is never gathered from.
                        if (treeItemInfo.NodeType == NodeTypeEnum.Class && treeItemInfo.Info is ClassTypeInfo)
                        {
                            classInfos.Add((ClassTypeInfo)treeItemInfo.Info);
                        }
                        else
                        {
                            foreach (var treeItem2 in treeItemInfo.Items)
                            {
                                if (treeItem2.NodeType == NodeTypeEnum.Class && treeItem2.Info is ClassTypeInfo)
                                {
                                    classInfos.Add((ClassTypeInfo)treeItem2.Info);
                                }
                                else
                                {
                                    foreach (var treeItem3 in treeItem2.Items)
                                    {
                                        if (treeItem3.NodeType == NodeTypeEnum.Class && treeItem3.Info is ClassTypeInfo)
                                        {
                                            classInfos.Add((ClassTypeInfo)treeItem3.Info);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                // Each gathered class is matched by exchange code, class code and symbol type.
                // Every match from the second to the fourth level gets the clicked state, so one
                // class listed under two groups ends up checked in both.
                foreach (var classInfo in classInfos)
                {
                    TCoreAPI.Logger.Debug(this, "[CheckBox_Click] " + classInfo.SymbolType + " " + classInfo.ExchangeInfo.Code + " " + classInfo.Code);

                    foreach (var treeItem in _viewModel.ItemsSource)
                    {
                        foreach (var treeItem2 in treeItem.Items)
                        {
                            if (treeItem2.Info != null && treeItem2.Info is ClassTypeInfo)
                            {
                                var itemInfo = treeItem2.Info as ClassTypeInfo;
                                if (classInfo.ExchangeInfo.Code == itemInfo.ExchangeInfo.Code && classInfo.Code == itemInfo.Code && classInfo.SymbolType == itemInfo.SymbolType)
                                {
                                    treeItem2.IsChecked = b_IsChecked;
                                }
                            }
                            else
                            {
                                // Despite the names, treeItem2c is the third level and treeItem3
                                // the fourth.
                                foreach (var treeItem2c in treeItem2.Items)
                                {
                                    if (treeItem2c.Info != null && treeItem2c.Info is ClassTypeInfo)
                                    {
                                        var itemInfo = treeItem2c.Info as ClassTypeInfo;
                                        if (classInfo.ExchangeInfo.Code == itemInfo.ExchangeInfo.Code && classInfo.Code == itemInfo.Code && classInfo.SymbolType == itemInfo.SymbolType)
                                        {
                                            treeItem2c.IsChecked = b_IsChecked;
                                        }
                                    }
                                    else
                                    {
                                        foreach (var treeItem3 in treeItem2c.Items)
                                        {
                                            if (treeItem3.Info != null && treeItem3.Info is ClassTypeInfo)
                                            {
                                                var itemInfo = treeItem3.Info as ClassTypeInfo;
                                                if (classInfo.ExchangeInfo.Code == itemInfo.ExchangeInfo.Code && classInfo.Code == itemInfo.Code && classInfo.SymbolType == itemInfo.SymbolType)
                                                {
                                                    treeItem3.IsChecked = b_IsChecked;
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
            catch (Exception)
            {
            }
        }

        private void btn_Expand_Click(object sender, RoutedEventArgs e)
        {
            // Expands the first two levels only; deeper nodes keep their current state.
            foreach (SymbolInfoTreeViewItemModel item in viewsTreeView.Items)
            {
                if (item.Items.Count > 0)
                {
                    item.IsExpanded = true;
                    // The second level is expanded in a posted callback that runs after this
                    // handler returns, once the top-level change has been applied. Each expandable
                    // top-level item queues its own callback.
                    sync.Post(_ =>
                    {
                        foreach (var item2 in item.Items)
                        {
                            if (item2.Items.Count > 0)
                            {
                                item2.IsExpanded = true;
                            }
                        }
                    }, null);
                }
            }
        }

        private void btn_Collapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (SymbolInfoTreeViewItemModel item in viewsTreeView.Items)
            {
                if (item.Items.Count > 0)
                {
                    // Top-level collapse is immediate. Every second-level item gets its own posted
                    // callback, so collapsing queues one callback per child, while expanding
                    // queues one per group.
                    item.IsExpanded = false;

                    foreach (var item2 in item.Items)
                    {
                        sync.Post(_ =>
                        {
                            if (item2.Items.Count > 0)
                            {
                                item2.IsExpanded = false;
                            }
                        }, null);
                    }
                }
            }
        }
    }
}
