/*
 * A node of the symbol picker's check-box tree (exchange, class or month) whose children live in
 * Items. Adding a child sets its Parent and subscribes to its PropertyChanged, and removing it
 * reverses both. Setting IsChecked to true or false pushes the value to every child, and each
 * child's IsChecked change comes back through symbolInfoTreeViewItemModel_PropertyChanged. That
 * handler recounts selected children and sets this node to true, false or null (mixed). _isDoCheck
 * and _updateType break that loop in both directions. Expanding or collapsing an exchange node
 * adds or removes its code in SymbolPickerModule's per-type lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using System.Collections.ObjectModel;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Kinds of node; in this class only Exchange changes how child check states are counted.
    /// </summary>
    enum NodeTypeEnum
    {
        None,
        Exchange,
        Class,
        Month,
    }

    class SymbolInfoTreeViewItemModel : BindableBase
    {
        #region ====Memebers====
        /// <summary>
        /// Last known IsChecked of each child, keyed by Header and used only by exchange nodes.
        /// Children with the same Header share one entry.
        /// </summary>
        private Dictionary<string, bool?> _mapCheckStatus = new Dictionary<string, bool?>();
        private ClassTypePickerBaseViewModel _ParentViewModel;
        /// <summary>
        /// True while this node's own IsChecked setter runs, so recounts caused by its push-down to
        /// children do not write IsChecked back.
        /// </summary>
        private bool _isDoCheck = false;
        private int _childSelectCount = 0; //保存已经选择子项个数
        /// <summary>
        /// Set to 1 while IsChecked is being assigned from a child recount, which makes the
        /// IsChecked setter skip pushing the value down to children.
        /// </summary>
        private int _updateType = 0;  //0 兼职自动更新；1 值手动更新
        #endregion ====Memebers====

        #region ====构造函数====
        public SymbolInfoTreeViewItemModel(string header, NodeTypeEnum nodeType, object info)
        {
            this.Header = header;
            this.NodeType = nodeType;
            this.Info = info;
            // Subscribing here links every child added later, as Items_CollectionChanged sets
            // Parent and listens for the child's IsChecked.
            this.Items.CollectionChanged += Items_CollectionChanged;
        }
        #endregion ====构造函数====

        /// <summary>
        /// 集合改变事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // 删除集合
                if (e.OldItems != null)
                {
                    // A removed child is unsubscribed first so its later changes no longer recount
                    // this node. If it was checked, the count drops by one, which can recompute
                    // this node's state.
                    foreach (var item in e.OldItems)
                    {
                        var oriItem = item as SymbolInfoTreeViewItemModel;
                        if (oriItem != null)
                        {
                            //先取消事件
                            oriItem.PropertyChanged -= symbolInfoTreeViewItemModel_PropertyChanged;
                            oriItem.Parent = null;

                            if (oriItem.IsChecked != null && oriItem.IsChecked == true)
                            {
                                this.childSelectCount--;
                            }
                        }
                    }
                }
                //添加集合
                if (e.NewItems != null)
                {
                    // New children are linked but not counted; the count changes on their next
                    // IsChecked change.
                    foreach (var item in e.NewItems)
                    {
                        var oriItem = item as SymbolInfoTreeViewItemModel;
                        if (oriItem != null)
                        {
                            oriItem.Parent = this;
                            oriItem.PropertyChanged += symbolInfoTreeViewItemModel_PropertyChanged;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        #region ====Properties====

        private NodeTypeEnum _NodeType;
        public NodeTypeEnum NodeType { get { return _NodeType; } set { _NodeType = value; } }
        /// <summary>
        /// Assigned only by the parent's collection handler, and set to null again when the node is
        /// removed.
        /// </summary>
        public SymbolInfoTreeViewItemModel Parent { get; private set; }

        public ClassTypePickerBaseViewModel ParentViewModel { 
            get {
                return this._ParentViewModel;
            } 
            set {
                this._ParentViewModel = value;
                RaisePropertyChanged("ParentViewModel");
            } 
        }
        public bool IsSymbolInfoNode
        {
            get
            {
                return SymbolInfoBase != null;
            }
        }

        /// <summary>
        /// A changed count, outside this node's own IsChecked setter, sets the state: 0 gives
        /// false, a count equal to Items.Count gives true, and anything between gives null. For
        /// example, 2 of 3 selected gives null. _updateType is 1 around that write so the value is
        /// not pushed back down.
        /// </summary>
        private int childSelectCount
        {
            get
            {
                return this._childSelectCount;
            }
            set
            {
                // An unchanged count recomputes nothing.
                if(this._childSelectCount != value)
                {
                    this._childSelectCount = value;
                    this._updateType = 1;

                    if (!this._isDoCheck)
                    {
                        if (this._childSelectCount == 0)
                        {
                            IsChecked = false;
                        }
                        else if (this._childSelectCount == this.Items.Count)
                        {
                            IsChecked = true;
                        }
                        else
                        {
                            IsChecked = null;
                        }
                    }
                    this._updateType = 0;
                }
            }
        }


        /// <summary>
        /// 显示属性
        /// </summary>
        private string header = string.Empty;

        /// <summary>
        /// 选择状态
        /// </summary>
        private bool? isChecked = false;

        private bool isEnabled = true;
        /// <summary>
        /// 恢复是否可用
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    RaisePropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// 是否显示 true显示 false隐藏
        /// </summary>
        private Visibility visibility;
        /// <summary>
        /// Starts as Visible, the enum's default value.
        /// </summary>
        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    RaisePropertyChanged("Visibility");
                }
            }
        }

        

        /// <summary>
        /// 表示选择的SymbolInfoBase
        /// </summary>
        public SymbolInfoBase SymbolInfoBase
        {
            get;
            private set;
        }


        /// <summary>
        /// 标的品种类型
        /// </summary>
        public SymbolType SymbolType
        {
            get
            {
                if (this.SymbolInfoBase != null)
                {
                    return this.SymbolInfoBase.SymbolType;
                }

                // Nodes without symbol info report the enum's default value.
                return default(SymbolType);
            }
        }

        /// <summary>
        /// 记录视图是否展开
        /// </summary>
        private bool isExpanded;
        /// <summary>
        /// 记录视图是否展开
        /// <para>默认为false，在构建树结构时，所有交易所视图先折叠</para>
        /// <para>在初始化展开时，设置为true，记录到modulue的两个列表中</para>
        /// <para>modulue的 ListExchandedExchangeCode_OPT 和 ListExchandedExchangeCode_FUT</para>
        /// </summary>
        public bool IsExpanded
        {
            get 
            { 
                return this.isExpanded; 
            }
            set
            {
                if(this.isExpanded == value)
                {
                    return;
                }
                this.isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));

                // Only exchange nodes record expansion, each symbol type in its own list. A code
                // is added once on expand and removed on collapse; other symbol types are not
                // recorded.
                if(this.Info is ExchangeInfo  ei)
                {
                    string code = ei.Code;
                    if (ei.SymbolType == SymbolType.Option)
                    {
                        if (this.IsExpanded)
                        {
                            if (!SymbolPickerModule.ListExchandedExchangeCode_OPT.Contains(code))
                            {
                                SymbolPickerModule.ListExchandedExchangeCode_OPT.Add(code);
                            }
                        }
                        else
                        {
                            SymbolPickerModule.ListExchandedExchangeCode_OPT.Remove(code);
                        }
                    }else if (ei.SymbolType == SymbolType.Futures)
                    {
                        if (this.IsExpanded)
                        {
                            if (!SymbolPickerModule.ListExchandedExchangeCode_FUT.Contains(code))
                            {
                                SymbolPickerModule.ListExchandedExchangeCode_FUT.Add(code);
                            }
                        }
                        else
                        {
                            SymbolPickerModule.ListExchandedExchangeCode_FUT.Remove(code);
                        }
                    }
                    else if (ei.SymbolType == SymbolType.Stock)
                    {
                        if (this.IsExpanded)
                        {
                            if (!SymbolPickerModule.ListExchandedExchangeCode_STK.Contains(code))
                            {
                                SymbolPickerModule.ListExchandedExchangeCode_STK.Add(code);
                            }
                        }
                        else
                        {
                            SymbolPickerModule.ListExchandedExchangeCode_STK.Remove(code);
                        }
                    }
                }
                

            }
        }


        /// <summary>
        /// 显示属性
        /// </summary>
        public string Header
        {
            get { return this.header; }
            set
            {
                if (this.header != value)
                {
                    this.header = value;
                    RaisePropertyChanged(nameof(Header));
                }
            }
        }

        /// <summary>
        /// Holds an ExchangeInfo for exchange nodes, which the IsExpanded setter relies on; other
        /// node kinds may carry other objects.
        /// </summary>
        public object Info { get; set; }

        /// <summary>
        /// 选择状态
        /// </summary>
        public bool? IsChecked
        {
            get { return this.isChecked; }
            set
            {
                if (this.isChecked != value)
                {
                    this._isDoCheck = true;
                    this.isChecked = value;

                    // Only a true or false set from outside a recount is pushed down. Null (mixed)
                    // and recount-driven values leave the children as they are.
                    if (value != null && this._updateType != 1)
                    {
                        this.Items.CollectionChanged -= this.Items_CollectionChanged;
                        // 如果值不为空则设置子集的
                        for (int index = 0; index < this.Items.Count; index++)
                        {
                            // Each child's change raises PropertyChanged back to this node's
                            // handler, which recounts while _isDoCheck keeps the recount from
                            // writing IsChecked here.
                            this.Items[index].IsChecked = value;
                        }
                        this.Items.CollectionChanged += this.Items_CollectionChanged;
                    }

                    // Raised after the children are updated, so this node's own parent recounts
                    // with the children already consistent.
                    RaisePropertyChanged(nameof(IsChecked));

                    // Runs for every node that has ParentViewModel set, including each child
                    // changed during a push-down.
                    if (this.ParentViewModel != null)
                    {
                        this.ParentViewModel.UpdateSelectAllStatus();
                        this.ParentViewModel.UpdateOKButtonStatus();
                    }

                    this._isDoCheck = false;
                }
            }
        }

        // 0 不是HOT 1是HOT 2是HOT(2)
        bool isHOT = false;
        /// <summary>
        /// IsHOT and IsHOT2 are independent flags, and nothing in this class derives either one.
        /// </summary>
        public bool IsHOT
        {
            get { return isHOT; }
            set
            {
                if (isHOT != value)
                {
                    isHOT = value;
                    RaisePropertyChanged(nameof(IsHOT));
                }
            }
        }

        bool isHOT2 = false;
        public bool IsHOT2
        {
            get { return isHOT2; }
            set
            {
                if (isHOT2 != value)
                {
                    isHOT2 = value;
                    RaisePropertyChanged(nameof(IsHOT2));
                }
            }
        }

        /// <summary>
        /// 子节点集合
        /// </summary>
        public ObservableCollection<SymbolInfoTreeViewItemModel> Items { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();

        /// <summary>
        /// Month时，若为期权的，需要额外存储每一个L的列表
        /// </summary>
        public List<SymbolInfoTreeViewItemModel> list_month = new List<SymbolInfoTreeViewItemModel>();

        #endregion ====Properties====

        #region ====Methods====

        /// <summary>
        /// 监听 For IsChecked 改变状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void symbolInfoTreeViewItemModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only IsChecked changes of direct children reach here, since only they are
                // subscribed in Items_CollectionChanged.
                if (e.PropertyName == "IsChecked")
                {
                    SymbolInfoTreeViewItemModel changeModel = sender as SymbolInfoTreeViewItemModel;
                    if (changeModel != null)
                    {
                        //exchange的child不和exchange联动
                        if (this.NodeType == NodeTypeEnum.Exchange)
                        {
                            // Exchange nodes count from the map of last known child states rather
                            // than from Items, and a mixed (null) child counts as selected.
                            this._mapCheckStatus[changeModel.Header] = changeModel.IsChecked;
                            bool hasNull = false;
                            int tmpChildSelectCount = 0;
                            foreach (var item in this._mapCheckStatus)
                            {
                                if (item.Value != null)
                                {
                                    if ((bool)item.Value)
                                    {
                                        tmpChildSelectCount++;
                                    }
                                }
                                else
                                {
                                    //这儿是当所有exchange都选一半的时候更新
                                    tmpChildSelectCount++;
                                    hasNull = true;
                                }
                            }

                            // When every child counts but at least one is mixed and there are
                            // several children, one is taken off so the exchange shows mixed, not
                            // checked. For example, true, true and null give 3, then 2, so
                            // IsChecked becomes null.
                            if (this.Items.Count == tmpChildSelectCount && hasNull == true && this.Items.Count > 1)
                            {
                                tmpChildSelectCount -= 1;
                            }

                            this.childSelectCount = tmpChildSelectCount;

                            // A single child cannot be expressed as mixed by the count, so mirror it.
                            if (this.Items.Count == 1 && !this._isDoCheck)
                            {
                                // _updateType is 1 so the copied value is not pushed back to the
                                // child. The step is skipped while this node is pushing its own
                                // value down.
                                this._updateType = 1;
                                IsChecked = changeModel.IsChecked;
                                this._updateType = 0;
                            }

                            // do nothing
                            return;
                        }

                        // Each event recounts the children: true and null count as selected,
                        // false does not.
                        this.childSelectCount = this.Items.Count(item => item.IsChecked != false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in the recount are logged and not rethrown, so the child's change still
                // completes.
                Logger.Exception(this, ex);
            }
        }
        #endregion ====Methods====
    }
}
