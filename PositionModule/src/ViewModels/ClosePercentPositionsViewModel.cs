/*
 * Drives a close-by-percentage panel with two ways to choose an amount: the user picks one of the
 * fixed percentages in ItemsSource, or types an explicit lot count into AssignQty. Each choice
 * cancels the other. A picked percentage arrives through each PercentItem's PropertyChanged, which
 * the collection handler hooks as items are added, and lands in Percent. Each change to Percent,
 * to AssignQty, or to the assigned PositionViewData or its quantities rebuilds ActionDescription
 * from two cached resource strings. GetActionDescription also recomputes IsEnabled as a side
 * effect, and Dispose detaches from the position's change events.
 */
using PositionModule.DataStruct;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Prism.Mvvm;
using static PositionModule.PositionModule;

namespace PositionModule.ViewModels
{
    /// <summary>
    /// 以百分比自訂平倉ViewModel
    /// </summary>
    public class ClosePercentPositionsViewModel : BindableBase, IDisposable
    {
        #region private member

        /// <summary>
        /// 百分比項目清單
        /// </summary>
        private static List<int> percentList = new List<int>() { 25, 33, 50, 75, 100 };

        /// <summary>
        /// 平倉(string resource)
        /// </summary>
        private static string closePositionsString = string.Empty;

        /// <summary>
        /// 口(string resource)
        /// </summary>
        private static string lotString = string.Empty;

        /// <summary>
        /// 百分比
        /// </summary>
        private int percent;

        /// <summary>
        /// 指定口數
        /// </summary>
        private int assignQty;

        /// <summary>
        /// 動作描述
        /// </summary>
        private string actionDescription;

        /// <summary>
        /// 是否啟用
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// 部位資料來源
        /// </summary>
        private PositionViewData positionViewData;

        #endregion

        #region public property

        /// <summary>
        /// 百分比
        /// </summary>
        public int Percent
        {
            get
            {
                return this.percent;
            }
            set
            {
                if (this.percent != value)
                {
                    this.percent = value;
                    // A zero Percent, which the AssignQty setter writes when a lot count is typed,
                    // must skip this block, or AssignQty = 0 would wipe the count just typed.
                    if (this.percent > 0)
                    {
                        // AssignQty is usually already 0, so this is then a no-op; otherwise it
                        // runs the AssignQty else-branch, which changes nothing here because
                        // Percent is already non-zero.
                        this.AssignQty = 0;
                        this.ActionDescription = this.GetActionDescription();
                    }

                    this.RaisePropertyChanged(nameof(this.Percent));
                }
            }
        }

        /// <summary>
        /// 指定口數
        /// </summary>
        public int AssignQty
        {
            get
            {
                return this.assignQty;
            }
            set
            {
                if (this.assignQty != value)
                {
                    this.assignQty = value;

                    // A positive count switches the panel to lot mode: every percentage item is
                    // unchecked (the item handler ignores unchecks) and Percent is set to 0 before
                    // the count is clamped.
                    if (value > 0)
                    {
                        foreach (var item in this.ItemsSource)
                        {
                            item.IsChecked = false;
                        }

                        this.Percent = 0;

                        // 控制最大值
                        int maxQty = Math.Max(this.positionViewData.LongAvailable, this.positionViewData.ShortAvailable);
                        // The cap is the larger side's available lots, e.g. LongAvailable 4 and
                        // ShortAvailable 6 with 10 typed gives 6; the field is corrected directly,
                        // so the setter does not re-enter, and the notification below reports the
                        // clamped value.
                        if (this.assignQty > maxQty)
                        {
                            this.assignQty = maxQty;
                        }

                        this.ActionDescription = $"{closePositionsString}{this.assignQty}{lotString}";
                    }
                    else
                    {
                        // A zero or negative count with no percentage selected falls back to the
                        // first item; checking it reaches NotifyPropertyChanged_PropertyChanged,
                        // which sets Percent to 25 and rebuilds the description.
                        if (this.Percent == 0 && this.ItemsSource.Count > 0)
                        {
                            this.ItemsSource[0].IsChecked = true;
                        }
                    }

                    this.RaisePropertyChanged(nameof(this.AssignQty));
                }
            }
        }

        /// <summary>
        /// 動作描述
        /// </summary>
        public string ActionDescription
        {
            get
            {
                return this.actionDescription;
            }
            set
            {
                if (this.actionDescription != value)
                {
                    this.actionDescription = value;
                    this.RaisePropertyChanged(nameof(this.ActionDescription));
                }
            }
        }

        /// <summary>
        /// 是否啟用
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.RaisePropertyChanged(nameof(this.IsEnabled));
                }
            }
        }

        /// <summary>
        /// 部位資料來源
        /// </summary>
        public PositionViewData PositionViewData
        {
            get
            {
                return this.positionViewData;
            }
            set
            {
                // The old source is detached before replacement so a discarded position no longer
                // drives this view model.
                if (this.positionViewData != null)
                {
                    this.positionViewData.PropertyChanged -= this.PositionViewData_PropertyChanged;
                }

                this.positionViewData = value;

                // Any non-null position is subscribed, so later quantity changes refresh the
                // description and enabled state.
                if (this.positionViewData == null || this.positionViewData.Quantity == 0)
                {
                    this.IsEnabled = false;
                }
                else
                {
                    // Enabled only for a non-null position whose Quantity is non-zero and whose
                    // long plus short totals exceed zero; e.g. SumLongQty 0 and SumShortQty 2
                    // enables it.
                    this.IsEnabled = this.positionViewData.SumLongQty + this.positionViewData.SumShortQty > 0;
                }

                if (this.positionViewData != null)
                {
                    this.positionViewData.PropertyChanged += this.PositionViewData_PropertyChanged;
                }

                // GetActionDescription re-checks IsEnabled with the same conditions while building
                // the text.
                this.ActionDescription = this.GetActionDescription();
                this.RaisePropertyChanged(nameof(this.PositionViewData));
            }
        }

        /// <summary>
        /// 來源
        /// </summary>
        public ObservableCollection<PercentItem> ItemsSource { get; } = new ObservableCollection<PercentItem>();

        /// <summary>The view's XAML creates this view model as its DataContext, with the workspace's language service.</summary>
        public ClosePercentPositionsViewModel() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<ILanguageSupport>())
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ClosePercentPositionsViewModel" /> class.
        /// </summary>
        public ClosePercentPositionsViewModel(ILanguageSupport languageSupport)
        {
            // The two resource strings are static, so the first instance whose language service
            // returns non-empty text fills them and later instances reuse it.
            if (string.IsNullOrEmpty(closePositionsString))
            {
                closePositionsString = languageSupport.GetString("PositionModule.Button.ClosePercentPositions");
            }

            if (string.IsNullOrEmpty(lotString))
            {
                lotString = languageSupport.GetString("PositionModule.Button.Lot");
            }

            this.InitializeItemsSource();
        }
        #endregion

        #region private method

        /// <summary>
        /// 部位資料來源屬性被改變事件
        /// </summary>
        /// <param name="sender">事件來源</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void PositionViewData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is PositionViewData)
            {
                // Only quantity-related properties refresh the description, which also
                // re-evaluates IsEnabled; other property names are ignored.
                switch (e.PropertyName)
                {
                    case nameof(PositionViewData.Quantity):
                    case nameof(PositionViewData.SumLongQty):
                    case nameof(PositionViewData.SumShortQty):
                    case nameof(PositionViewData.LongAvailable):
                    case nameof(PositionViewData.ShortAvailable):
                        this.ActionDescription = this.GetActionDescription();
                        break;
                }
            }
        }

        /// <summary>
        /// 取得動作描述
        /// </summary>
        /// <returns>動作描述</returns>
        private string GetActionDescription()
        {
            // IsEnabled is switched off when there is no position, Quantity is 0 or the long and
            // short totals sum to 0, and switched on only when it was off and those checks pass.
            if (this.positionViewData == null || this.positionViewData.Quantity == 0 || this.positionViewData.SumLongQty + this.positionViewData.SumShortQty == 0)
            {
                this.IsEnabled = false;
            }
            else
            {
                if (this.IsEnabled == false && this.positionViewData.Quantity != 0 && this.positionViewData.SumLongQty + this.positionViewData.SumShortQty > 0)
                {
                    this.IsEnabled = true;
                }
            }

            // 非選擇商品
            if (this.PositionViewData == null || this.PositionViewData.IsTopMost)
            {
                // With no position or one flagged IsTopMost, the text is built locally: a Percent
                // of 0 means lot mode and shows the assigned count, otherwise the percentage, e.g.
                // Percent 50 gives the close text followed by (50%).
                if (this.Percent == 0)
                {
                    return $"{closePositionsString}{this.AssignQty}{lotString}";
                }

                return $"{closePositionsString}({this.Percent}%)";
            }
            else
            {
                // For a specific position a lot count is not kept; resetting it goes through the
                // AssignQty setter, whose else-branch checks the first item when Percent is also
                // 0.
                if (this.AssignQty != 0)
                {
                    this.AssignQty = 0;
                }

                // The percentage becomes a fraction before the order service works out the lots to
                // close; the decimal cast makes 33 / 100 give 0.33 instead of the integer result
                // 0.
                var qtyOfClosePosition = OrderService.QtyOfCloseNetPositionByPercent(this.PositionViewData.BrokerID, this.PositionViewData.AccountID, this.PositionViewData.Symbol, (decimal)this.Percent / 100, null);
                return $"{closePositionsString}{qtyOfClosePosition}{lotString}";
            }
        }

        /// <summary>
        /// 初始化來源
        /// </summary>
        private void InitializeItemsSource()
        {
            // The collection handler is attached before the items are added so each new
            // PercentItem gets its PropertyChanged hooked.
            this.ItemsSource.CollectionChanged += this.ItemsSource_CollectionChanged;

            foreach (var item in percentList)
            {
                this.ItemsSource.Add(new PercentItem() { Percent = item });
            }

            if (this.ItemsSource.Count > 0)
            {
                // Checking the first item runs through the item handler and sets Percent to 25;
                // with no position yet, the description shows the close text with (25%) and
                // IsEnabled stays false.
                this.ItemsSource[0].IsChecked = true;
            }
        }

        /// <summary>
        /// 來源改變事件
        /// </summary>
        /// <param name="sender">事件來源</param>
        /// <param name="e">NotifyCollectionChangedEventArgs</param>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps item subscriptions in step with the collection: removed items are unhooked and
            // added ones hooked, so only listed items drive Percent.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is INotifyPropertyChanged notify)
                    {
                        notify.PropertyChanged -= this.NotifyPropertyChanged_PropertyChanged;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged notify)
                    {
                        notify.PropertyChanged += this.NotifyPropertyChanged_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// 通知物件屬性被改變事件
        /// </summary>
        /// <param name="sender">事件來源</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is PercentItem percentItem)
            {
                // Only a check turning on matters; unchecking leaves Percent at its last value,
                // which the AssignQty setter zeroes itself when a count is typed.
                if (e.PropertyName == nameof(percentItem.IsChecked) && percentItem.IsChecked)
                {
                    this.Percent = percentItem.Percent;
                }
            }
        }

        public void Dispose()
        {
            // Empties the item list and detaches from the current position so later position
            // updates stop reaching this instance.
            this.ItemsSource.Clear();

            if (this.positionViewData != null)
            {
                this.positionViewData.PropertyChanged -= this.PositionViewData_PropertyChanged;
            }
        }

        #endregion
    }
}
