/*
 * Backs an order-settings panel. It holds the selected trading account, the position-effect and
 * order-type choices, the quantity options and the display values, and it turns the checked rows
 * of the parent's order list into orders. Setting Symbol queues a rebuild of the order-type and
 * position-effect lists on the view's dispatcher. Each rebuilt list is pushed to the order list
 * view model, and any tags the parent saved earlier are applied once afterward. Choosing an
 * account rebuilds the parent's account filter and refreshes the quantity visibility properties.
 * Because most setters and methods reach through view and view.parent, view must be assigned
 * before any of them run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using TQuoteOrderBox.Views;

namespace TQuoteOrderBox.ViewModels
{
    public class OrderSettingViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Both services are read from TQuoteOrderBoxModule's static properties when the instance
        /// is created, so the values present at that moment are the ones used for the rest of its
        /// life.
        /// </summary>
        private readonly ICommonLogs commonLogs = TQuoteOrderBoxModule.CommonLogs;
        private readonly IAccountService AccountAPI = TQuoteOrderBoxModule.AccountService;
        
        /// <summary>
        /// Public link to the owning view. Its Dispatcher and sync context are used to marshal work
        /// onto the UI thread, and its parent gives access to the order list view model and the
        /// parent view model that holds the account filter.
        /// </summary>
        public OrderSettingView view;

        private string _symbol;
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                // The value is stored before the rebuild is queued, so the queued delegate reads
                // the new symbol. BeginInvoke returns at once and the work runs later on the
                // view's UI thread.
                SetProperty(ref _symbol, value);
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // The order-type list is rebuilt before the position-effect list. The callback
                    // that SetPositionEffectBySymbol posts searches ListOrderType for a saved tag,
                    // so that list has to be refilled first.
                    GetOrderTypeMatrix();
                    SetPositionEffectBySymbol();
                }));
            }
        }

        /// <summary>
        /// Holds one entry per key from the matrix string returned by the account service, each
        /// mapped to its comma-separated values. It is cleared and refilled on every
        /// GetOrderTypeMatrix call.
        /// </summary>
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Account choices for the combo box. Each item's Tag is expected to carry a
        /// TradingAccount, which SelectAccountIndex reads back.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listAccount = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount == value)
                    return;

                SetProperty(ref _listAccount, value);
            }
        }

        private bool _IsLockAccount = false;
        /// <summary>
        /// Locking disables account selection and shows a mask built from the selected account. For
        /// example, broker "B1" and account "A1" give "B1-A1". Unlocking, or locking with no
        /// account selected, leaves the mask as "".
        /// </summary>
        public bool IsLockAccount
        {
            get { return _IsLockAccount; }
            set
            {
                if (_IsLockAccount == value)
                    return;
                SetProperty(ref _IsLockAccount, value);
                IsEnableSelectAccount = !_IsLockAccount;
                // The mask is reset before the lock check so that a previous account's mask never
                // survives an unlock.
                LockAccMask = "";
                if (_IsLockAccount && SelectTradingAccount != null)
                {
                    LockAccMask = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId;
                }
            }
        }

        private bool _IsEnableSelectAccount = true;
        public bool IsEnableSelectAccount
        {
            get { return _IsEnableSelectAccount; }
            set
            {
                if (_IsEnableSelectAccount == value)
                    return;
                SetProperty(ref _IsEnableSelectAccount, value);
            }
        }

        private string _LockAccMask;
        public string LockAccMask
        {
            get { return _LockAccMask; }
            set
            {
                if (_LockAccMask == value)
                    return;
                SetProperty(ref _LockAccMask, value);
            }
        }

        private string _LastAccMask;
        public string LastAccMask
        {
            get { return _LastAccMask; }
            set
            {
                if (_LastAccMask == value)
                    return;
                SetProperty(ref _LastAccMask, value);
            }
        }
        
        /// <summary>
        /// Starts at -1, meaning no account is selected. The setter turns the index into
        /// SelectTradingAccount.
        /// </summary>
        private int _selectAccountIndex = -1;
        public int SelectAccountIndex
        {
            get { return _selectAccountIndex; }
            set
            {
                if (_selectAccountIndex == value)
                    return;
                SetProperty(ref _selectAccountIndex, value);
                // A non-negative index must lie inside ListAccount, or the indexer throws. If an
                // item's Tag is not a TradingAccount, the as cast yields null and the selection is
                // cleared.
                if (_selectAccountIndex >= 0)
                {
                    ComboBoxItem item = ListAccount[_selectAccountIndex];
                    SelectTradingAccount = item.Tag as TradingAccount;
                }
                else
                    SelectTradingAccount = null;
            }
        }

        private TradingAccount _SelectTradingAccount;
        /// <summary>
        /// Changing the account renames the account in the order list and rebuilds the parent's
        /// account filter. It also re-raises both quantity visibility properties, because an
        /// account-group account changes their result.
        /// </summary>
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value)
                    return;
                SetProperty(ref _SelectTradingAccount, value);
                view.parent.orderListView.viewModel.SetAccountName(_SelectTradingAccount);
                // The filter list is always cleared first, so a new selection replaces the old
                // filter entries instead of adding to them. If filtering is off or no account is
                // selected, the list stays empty.
                view.parent.viewModel.list_filter_account.Clear();
                if (EnableFilter && _SelectTradingAccount != null)
                {
                    // A group account adds one "BrokerId-AccountId" entry for each sub-account, so
                    // orders of all members pass the filter. A plain account adds just its own
                    // entry.
                    if (_SelectTradingAccount.AccountGroupType == AccountGroupType.ACCOUNTGROUP)
                    {
                        foreach (SubAccount subaccount in _SelectTradingAccount.SubAccounts)
                        {
                            view.parent.viewModel.list_filter_account.Add(subaccount.BrokerId + "-" + subaccount.AccountId);
                        }
                    }
                    else
                    {
                        view.parent.viewModel.list_filter_account.Add(_SelectTradingAccount.BrokerId + "-" + _SelectTradingAccount.AccountId);
                    }
                }
                // Runs even when the filter list was left empty, so the parent re-applies
                // filtering on every account change.
                view.parent.viewModel.DoFilterAccount();
                RaisePropertyChanged("VisibilityQty");
                RaisePropertyChanged("VisibilityQtyType");
            }
        }

        /// <summary>
        /// These two lock objects are registered in the constructor through
        /// EnableCollectionSynchronization. WPF takes them when it reads ListOrderType and
        /// ListPositionEffect, and the lists are filled from the dispatcher delegates.
        /// </summary>
        private readonly object uiThreadLockObject_OrderType = new object();
        private readonly object uiThreadLockObject_PositionEffect = new object();

        private ObservableCollection<ComboBoxItem> _listOrderType;
        public ObservableCollection<ComboBoxItem> ListOrderType
        {
            get { return _listOrderType; }
            set
            {
                if (_listOrderType == value)
                    return;
                SetProperty(ref _listOrderType, value);
            }
        }

        private ObservableCollection<ComboBoxItem> _listPositionEffect;
        public ObservableCollection<ComboBoxItem> ListPositionEffect
        {
            get { return _listPositionEffect; }
            set
            {
                if (_listPositionEffect == value)
                    return;
                SetProperty(ref _listPositionEffect, value);
            }
        }

        private int _positionEffectIndex = -1;
        /// <summary>
        /// Starts at -1. Setting it re-derives PositionEffectTag and PositionEffectString from the
        /// chosen item. An index of -1 or an empty list sets both to "".
        /// </summary>
        public int PositionEffectIndex
        {
            get { return _positionEffectIndex; }
            set
            {
                if (_positionEffectIndex == value)
                    return;
                SetProperty(ref _positionEffectIndex, value);
                if (ListPositionEffect.Count > 0 && _positionEffectIndex >= 0)
                {
                    // For example, index 1 in a list built from "A;O;C" picks the item tagged
                    // "401". That makes PositionEffectTag "401", which switches VisibilityQty to
                    // Visible.
                    PositionEffectTag = ListPositionEffect[_positionEffectIndex].Tag.ToString();
                }
                else
                {
                    PositionEffectTag = "";
                }
                if (ListPositionEffect.Count > 0 && _positionEffectIndex >= 0)
                {
                    PositionEffectString = ListPositionEffect[_positionEffectIndex].Content.ToString();
                }
                else
                {
                    PositionEffectString = "";
                }
            }
        }

        private string _positionEffectTag;
        /// <summary>
        /// The tag is what SendOrder and the quantity rules work from. Each change re-raises both
        /// visibility properties. When quantity entry becomes visible, QtyType1 is forced back to
        /// true.
        /// </summary>
        public string PositionEffectTag
        {
            get { return _positionEffectTag; }
            set
            {
                if (_positionEffectTag == value)
                    return;
                SetProperty(ref _positionEffectTag, value);
                RaisePropertyChanged("VisibilityQty");
                RaisePropertyChanged("VisibilityQtyType");
                // Reading VisibilityQty here also runs its getter, which sets QtyType1 itself in
                // the same cases.
                if (VisibilityQty == Visibility.Visible)
                {
                    QtyType1 = true;
                }
            }
        }

        private string _PositionEffectString;
        public string PositionEffectString
        {
            get { return _PositionEffectString; }
            set
            {
                if (_PositionEffectString == value)
                    return;
                // The field is assigned and the change is raised by hand. This notifies bindings
                // just as SetProperty would.
                _PositionEffectString = value;
                RaisePropertyChanged("PositionEffectString");
            }
        }

        private string _orderTypeTag;
        /// <summary>
        /// Holds the Tag of the chosen order-type item, such as "1099", "1199" or "100". It is ""
        /// when nothing is chosen.
        /// </summary>
        public string OrderTypeTag
        {
            get { return _orderTypeTag; }
            set
            {
                if (_orderTypeTag == value)
                    return;
                SetProperty(ref _orderTypeTag, value);
            }
        }

        private int _orderTypeIndex;
        /// <summary>
        /// Unlike the other index fields, this one starts at 0. The -1 assigned at the start of
        /// GetOrderTypeMatrix therefore always passes the equality check and clears OrderTypeTag.
        /// </summary>
        public int OrderTypeIndex
        {
            get { return _orderTypeIndex; }
            set
            {
                if (_orderTypeIndex == value)
                    return;
                SetProperty(ref _orderTypeIndex, value);
                // The tag is read only when the list has items and the index is non-negative.
                // Otherwise OrderTypeTag becomes "".
                if (ListOrderType.Count > 0 && _orderTypeIndex >= 0)
                {
                    OrderTypeTag = ListOrderType[_orderTypeIndex].Tag.ToString();
                }
                else
                {
                    OrderTypeTag = "";
                }
            }
        }
        
        private int _Tick;
        public int Tick
        {
            get { return _Tick; }
            set
            {
                if (_Tick == value)
                    return;
                SetProperty(ref _Tick, value);
            }
        }

        /// <summary>
        /// Default quantity is 1 lot.
        /// </summary>
        private int _Qty = 1;
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                    return;
                SetProperty(ref _Qty, value);
            }
        }

        /// <summary>
        /// Ratio used with the second quantity mode. It defaults to 100 and is overwritten from the
        /// parent's saved ratio only when that ratio is positive.
        /// </summary>
        private decimal _QtyRatio = 100;
        public decimal QtyRatio
        {
            get { return _QtyRatio; }
            set
            {
                if (_QtyRatio == value)
                    return;
                SetProperty(ref _QtyRatio, value);
            }
        }

        private bool _QtyType1 = true;
        /// <summary>
        /// QtyType1 and QtyType2 are the two quantity modes. The getters of VisibilityQty and
        /// VisibilityQtyType, and the PositionEffectTag setter, force QtyType1 to true for auto
        /// tags and group accounts.
        /// </summary>
        public bool QtyType1
        {
            get { return _QtyType1; }
            set
            {
                if (_QtyType1 == value)
                    return;
                SetProperty(ref _QtyType1, value);
            }
        }

        private bool _QtyType2 = false;
        public bool QtyType2
        {
            get { return _QtyType2; }
            set
            {
                if (_QtyType2 == value)
                    return;
                SetProperty(ref _QtyType2, value);
            }
        }

        private bool _AutoChase = false;
        /// <summary>
        /// When true, SendOrder copies this value into each order's AutoAdditional field.
        /// </summary>
        public bool AutoChase
        {
            get { return _AutoChase; }
            set
            {
                if (_AutoChase == value)
                    return;
                SetProperty(ref _AutoChase, value);
            }
        }

        private decimal _DDelta = 0;
        public decimal DDelta
        {
            get { return _DDelta; }
            set
            {
                if (_DDelta == value)
                    return;
                // The formatted string property is raised as well, because its value is derived
                // from this field rather than stored.
                SetProperty(ref _DDelta, value);
                RaisePropertyChanged("DDeltaString");
            }
        }

        /// <summary>
        /// Read-only display text produced by Common.ConvertPLToDisplay. The empty setter lets a
        /// two-way binding write to it without effect. The other *String properties below follow
        /// the same pattern.
        /// </summary>
        public string DDeltaString
        {
            get { return Common.ConvertPLToDisplay(DDelta); }
            set { }
        }

        private decimal _PctDGamma = 0;
        public decimal PctDGamma
        {
            get { return _PctDGamma; }
            set
            {
                if (_PctDGamma == value)
                    return;
                SetProperty(ref _PctDGamma, value);
                // Keeps the bound text in step with the number after each change.
                RaisePropertyChanged("PctDGammaString");
            }
        }

        public string PctDGammaString
        {
            get { return Common.ConvertPLToDisplay(PctDGamma); }
            set { }
        }

        private decimal _DVega = 0;
        public decimal DVega
        {
            get { return _DVega; }
            set
            {
                if (_DVega == value)
                    return;
                _DVega = value;
                SetProperty(ref _DVega, value);
                // Notifies the formatted Vega text that it should be read again.
                RaisePropertyChanged("DVegaString");
            }
        }

        public string DVegaString
        {
            get { return Common.ConvertPLToDisplay(DVega); }
            set { }
        }

        private decimal _DTheta = 0;
        public decimal DTheta
        {
            get { return _DTheta; }
            set
            {
                if (_DTheta == value)
                    return;
                _DTheta = value;
                SetProperty(ref _DTheta, value);
                // Notifies the formatted Theta text that it should be read again.
                RaisePropertyChanged("DThetaString");
            }
        }

        public string DThetaString
        {
            get { return Common.ConvertPLToDisplay(DTheta); }
            set { }
        }

        private decimal _OrderCost = 0;
        public decimal OrderCost
        {
            get { return _OrderCost; }
            set
            {
                if (_OrderCost == value)
                    return;
                _OrderCost = value;
                SetProperty(ref _OrderCost, value);
                // Notifies the formatted cost text that it should be read again.
                RaisePropertyChanged("OrderCostString");
            }
        }

        public string OrderCostString
        {
            get { return Common.ConvertPLToDisplay(OrderCost); }
            set { }
        }

        /// <summary>
        /// Quantity entry is shown for the auto position-effect tags "4" and "401", or when the
        /// selected account is an account group. In those cases, reading this getter also sets
        /// QtyType1 to true.
        /// </summary>
        public Visibility VisibilityQty
        {
            get
            {
                if (PositionEffectTag == "4" || PositionEffectTag == "401" || (SelectTradingAccount != null && SelectTradingAccount.AccountGroupType == AccountGroupType.ACCOUNTGROUP))
                {
                    QtyType1 = true;
                    return Visibility.Visible;
                }
                else
                    return Visibility.Collapsed;
            }
            set { }
        }

        /// <summary>
        /// This is the exact inverse of VisibilityQty, so the quantity-mode choice is hidden
        /// whenever quantity entry is shown. It also forces QtyType1 to true in the same cases.
        /// </summary>
        public Visibility VisibilityQtyType
        {
            get
            {
                if (PositionEffectTag == "4" || PositionEffectTag == "401" || (SelectTradingAccount != null && SelectTradingAccount.AccountGroupType == AccountGroupType.ACCOUNTGROUP))
                {
                    QtyType1 = true;
                    return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }
            set { }
        }

        private bool _EnableFilter = true;
        /// <summary>
        /// Filtering starts on. Turning it off empties the parent's filter list. Turning it on
        /// refills the list from the selected account, using the same rules as the
        /// SelectTradingAccount setter.
        /// </summary>
        public bool EnableFilter
        {
            get { return _EnableFilter; }
            set
            {
                if (_EnableFilter == value)
                    return;
                SetProperty(ref _EnableFilter, value);
                if (!_EnableFilter)
                {
                    view.parent.viewModel.list_filter_account.Clear();
                }
                else
                {
                    // With no account selected, nothing is added, and the parent filters with an
                    // empty list.
                    if (_SelectTradingAccount != null)
                    {
                        if (_SelectTradingAccount.AccountGroupType == AccountGroupType.ACCOUNTGROUP)
                        {
                            foreach (SubAccount subaccount in _SelectTradingAccount.SubAccounts)
                            {
                                view.parent.viewModel.list_filter_account.Add(subaccount.BrokerId + "-" + subaccount.AccountId);
                            }
                        }
                        else
                        {
                            view.parent.viewModel.list_filter_account.Add(_SelectTradingAccount.BrokerId + "-" + _SelectTradingAccount.AccountId);
                        }
                    }
                }
                // Called on both branches, so every toggle makes the parent re-run its account
                // filter.
                view.parent.viewModel.DoFilterAccount();
            }
        }

        /// <summary>
        /// Creates both choice collections and registers them for cross-thread access before any
        /// symbol is set. ListAccount is not registered here.
        /// </summary>
        public OrderSettingViewModel()
        {
            ListOrderType = new ObservableCollection<ComboBoxItem>();
            ListPositionEffect = new ObservableCollection<ComboBoxItem>();
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ListOrderType, uiThreadLockObject_OrderType);
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ListPositionEffect, uiThreadLockObject_PositionEffect);
        }

        /// <summary>
        /// Rebuilds the position-effect choices for the current Symbol from the instrument's
        /// allowed codes. It then picks a default from the trade preference, or falls back to the
        /// first item. Finally it queues a one-time restore of tags and quantity settings the
        /// parent saved earlier.
        /// </summary>
        private void SetPositionEffectBySymbol()
        {
            try
            {
                // The index is reset before the list is emptied, which clears the tag and label.
                // It also ensures the later assignment of 0 or a found index always passes the
                // equality check and re-derives them.
                PositionEffectIndex = -1;
                ListPositionEffect.Clear();
                // PositionEffect is a ';'-separated list of codes. For example, "A;O;C" for a
                // symbol containing ".SHFE." yields items tagged 4, 401, 5, 0, 2 and 3. The same
                // codes for another symbol yield 4, 401, 0 and 1.
                string PositionEffect = TCoreAPI.Util.GetInstrumentInfo(Symbol).PositionEffect;
                string[] PositionEffectArray = PositionEffect.Split(';');
                ComboBoxItem comboBoxItem = null;
                
                //A、AC:自動平倉
                //O:開倉
                //C:平倉
                if (PositionEffectArray.Contains("A") || PositionEffectArray.Contains("AC"))
                {
                    // Both auto items, tags "4" and "401", are added whenever "A" or "AC" is
                    // present.
                    comboBoxItem = new ComboBoxItem();
                    comboBoxItem.FontSize = 13;
                    comboBoxItem.Tag = "4";
                    comboBoxItem.Content = I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "自动").ToString();
                    ListPositionEffect.Add(comboBoxItem);
                    comboBoxItem = new ComboBoxItem();
                    comboBoxItem.FontSize = 13;
                    comboBoxItem.Tag = "401";
                    comboBoxItem.Content = (I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "自动 (指定卖开)")).ToString();
                    ListPositionEffect.Add(comboBoxItem);
                    if (PositionEffectArray.Contains("C") || PositionEffect == "")
                    {
                        // Only symbols containing ".SHFE." or ".INE." get the extra auto item
                        // tagged "5", and only when closing is also allowed.
                        if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                        {
                            comboBoxItem = new ComboBoxItem();
                            comboBoxItem.FontSize = 13;
                            comboBoxItem.Tag = "5";
                            comboBoxItem.Content = I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "自动 (先平昨再开仓)").ToString();
                            ListPositionEffect.Add(comboBoxItem);
                        }
                    }
                }
                // An empty code string splits into a single empty entry. That matches none of the
                // letters, so it reaches only these "" checks: no auto items are added, but the
                // open and close items are.
                if (PositionEffectArray.Contains("O") || PositionEffect == "")
                {
                    comboBoxItem = new ComboBoxItem();
                    comboBoxItem.FontSize = 13;
                    comboBoxItem.Tag = "0";
                    comboBoxItem.Content = (I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "开仓")).ToString();
                    ListPositionEffect.Add(comboBoxItem);
                }
                if (PositionEffectArray.Contains("C") || PositionEffect == "")
                {
                    // For symbols containing ".SHFE." or ".INE.", closing is split into two items,
                    // tagged "2" and "3". Other symbols get the single close item tagged "1".
                    if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                    {
                        comboBoxItem = new ComboBoxItem();
                        comboBoxItem.FontSize = 13;
                        comboBoxItem.Tag = "2";
                        comboBoxItem.Content = (I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "平今")).ToString();
                        ListPositionEffect.Add(comboBoxItem);
                        comboBoxItem = new ComboBoxItem();
                        comboBoxItem.FontSize = 13;
                        comboBoxItem.Tag = "3";
                        comboBoxItem.Content = (I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "平昨")).ToString();
                        ListPositionEffect.Add(comboBoxItem);
                    }
                    else
                    {
                        comboBoxItem = new ComboBoxItem();
                        comboBoxItem.FontSize = 13;
                        comboBoxItem.Tag = "1";
                        comboBoxItem.Content = (I4Framework.Func.GetResource("PositionEffect." + comboBoxItem.Tag.ToString(), "平仓")).ToString();
                        ListPositionEffect.Add(comboBoxItem);
                    }
                }

                // The trade preference uses its own codes, which are translated to list tags here.
                // A code outside "0" to "6" leaves the tag as "", which matches no item.
                string POSITION_EFFECT = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).POSITION_EFFECT;
                if (string.IsNullOrEmpty(POSITION_EFFECT))
                {
                    if (ListPositionEffect.Count > 0)
                        PositionEffectIndex = 0;
                    else
                        PositionEffectIndex = -1;
                }
                else
                {
                    string tag = "";
                    switch (POSITION_EFFECT)
                    {
                        case "0": tag = "401"; break;
                        case "1": tag = "4"; break;
                        case "2": tag = "5"; break;
                        case "3": tag = "0"; break;
                        case "4": tag = "1"; break;
                        case "5": tag = "2"; break;
                        case "6": tag = "3"; break;
                    }
                    // The first item whose Tag equals the mapped tag is chosen. If no item
                    // matches, the index stays -1 and the fallback below applies.
                    foreach (ComboBoxItem cbi in ListPositionEffect)
                    {
                        if (cbi.Tag.ToString() == tag)
                        {
                            PositionEffectIndex = ListPositionEffect.IndexOf(cbi);
                            break;
                        }
                    }
                }
                // This guarantees a selection whenever the list has items. For example, preference
                // "5" maps to tag "2", which is absent for a symbol without ".SHFE." or ".INE.",
                // so the first item is chosen.
                if (PositionEffectIndex == -1 && ListPositionEffect.Count > 0)
                    PositionEffectIndex = 0;

                // The order list view model copies the new choices before the restore below runs.
                view.parent.orderListView.viewModel.SetPositionEffectList();
                // Posting through the view's sync context defers the restore until the current
                // work, including the queued rebuild, has finished. Saved tags then land on fully
                // built lists.
                view.sync.Post(_ =>
                {
                    try
                    {
                        // A saved tag is applied only if an item with that tag exists. Otherwise
                        // the default picked above stays.
                        if (!string.IsNullOrEmpty(view.parent.m_PositionEffectTag))
                        {
                            foreach (ComboBoxItem cbi in ListPositionEffect)
                            {
                                if (cbi.Tag.ToString() == view.parent.m_PositionEffectTag)
                                {
                                    PositionEffectIndex = ListPositionEffect.IndexOf(cbi);
                                    break;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(view.parent.m_OrderTypeTag))
                        {
                            foreach (ComboBoxItem cbi in ListOrderType)
                            {
                                if (cbi.Tag.ToString() == view.parent.m_OrderTypeTag)
                                {
                                    OrderTypeIndex = ListOrderType.IndexOf(cbi);
                                    break;
                                }
                            }
                        }
                        // Saved quantity modes are restored only for the open and close tags "0"
                        // to "3". The auto tags keep QtyType1 forced on by the visibility rules.
                        if (PositionEffectTag == "0" || PositionEffectTag == "1" || PositionEffectTag == "2" || PositionEffectTag == "3")
                        {
                            QtyType1 = view.parent.m_QtyType1;
                            QtyType2 = view.parent.m_QtyType2;
                            // The ratio is copied only in the second mode and only when positive.
                            // The -1 written below therefore never reaches QtyRatio.
                            if (QtyType2 && view.parent.m_QtyRatio > 0)
                                QtyRatio = view.parent.m_QtyRatio;
                        }
                        // The saved values are cleared after use, so they apply to one rebuild
                        // only. Later symbol changes use the preference default instead.
                        view.parent.m_PositionEffectTag = "";
                        view.parent.m_OrderTypeTag = "";
                        view.parent.m_QtyRatio = -1;
                    }
                    catch (Exception ex)
                    {
                        TCoreAPI.Logger.Exception(this, ex);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Fetches the account service's order-type matrix for the selected account and symbol.
        /// With no account selected, empty broker and account ids are passed. It then rebuilds
        /// ListOrderType with three fixed choices on the UI thread and pushes them to the order
        /// list.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                dict_orderTypeMatrix.Clear();
                string BrokerId = "";
                string AccountId = "";
                if (SelectTradingAccount != null)
                {
                    BrokerId = SelectTradingAccount.BrokerId;
                    AccountId = SelectTradingAccount.AccountId;
                }
                if (!string.IsNullOrEmpty(Symbol))
                {
                    string orderTypeMatrix = AccountAPI.GetTimeInForce(BrokerId, AccountId, Symbol, 0).ToUpper();
                    commonLogs.Debug(this, "[GetOrderTypeMatrix] BrokerId=" + BrokerId + " AccountId=" + AccountId + " Symbol=" + Symbol + " orderTypeMatrix=" + orderTypeMatrix);
                    // The matrix string is expected to look like "LIMIT:ROD,IOC;MARKET:IOC". That
                    // example gives LIMIT mapped to [ROD, IOC] and MARKET mapped to [IOC]. Empty
                    // groups, such as one after a trailing ';', are skipped.
                    foreach (string orderTypeMatrixGroup in orderTypeMatrix.Split(';'))
                    {
                        if (orderTypeMatrixGroup != "")
                        {
                            // A non-empty group without ':' makes the [1] index throw. The outer
                            // catch logs it, leaving the dictionary partly filled and
                            // ListOrderType not rebuilt.
                            string[] orderTypeMatrixItem = orderTypeMatrixGroup.Split(':');
                            List<string> list = orderTypeMatrixItem[1].Split(',').ToList();
                            dict_orderTypeMatrix[orderTypeMatrixItem[0]] = list;
                        }
                    }
                }

                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    // LAST is given the same list instance as LIMIT, not a copy.
                    dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
                }

                // The index is cleared before the list is emptied, so OrderTypeTag becomes "" and
                // the selection never points past the emptied list.
                OrderTypeIndex = -1;
                ListOrderType.Clear();
                // Invoke blocks until the UI thread has added the items, so the list is complete
                // when this method returns.
                view.Dispatcher.Invoke(new Action(
                delegate ()
                {
                    try
                    {
                        ComboBoxItem comboBoxItem = null;
                        comboBoxItem = new ComboBoxItem();
                        comboBoxItem.FontSize = 13;
                        comboBoxItem.Tag = "1099";
                        comboBoxItem.Content = I4Framework.Func.GetResource("OrderTypeDisplay.10", "对方价").ToString();
                        comboBoxItem.Foreground = Brushes.DarkOrange;
                        ListOrderType.Add(comboBoxItem);
                        // The first item, tagged "1099", is selected as soon as it is added, which
                        // sets OrderTypeTag to "1099".
                        OrderTypeIndex = ListOrderType.IndexOf(comboBoxItem);
                        comboBoxItem = new ComboBoxItem();
                        comboBoxItem.FontSize = 13;
                        comboBoxItem.Tag = "1199";
                        comboBoxItem.Content = I4Framework.Func.GetResource("OrderTypeDisplay.11", "本方价").ToString();
                        comboBoxItem.Foreground = Brushes.DarkOrange;
                        ListOrderType.Add(comboBoxItem);
                        comboBoxItem = new ComboBoxItem();
                        comboBoxItem.FontSize = 13;
                        comboBoxItem.Tag = "100";
                        comboBoxItem.Content = comboBoxItem.Content = I4Framework.Func.GetResource("OrderTypeDisplay.100", "最新价").ToString();
                        comboBoxItem.Foreground = Brushes.DarkOrange;
                        ListOrderType.Add(comboBoxItem);
                        if (ListOrderType.Count <= 1)
                            OrderTypeIndex = -1;
                        // The order list view model copies the three choices only after all of
                        // them are in place.
                        view.parent.orderListView.viewModel.SetOrderTypeList();
                    }
                    catch (Exception ex)
                    {
                        TCoreAPI.Logger.Exception(this, ex);
                    }
                }
                ));
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        
        /// <summary>
        /// Sends one order for each checked row of the order list, using the selected account. Each
        /// row supplies its own symbol, side, quantity, position-effect tag, order-type tag and
        /// tick offset. Rows with a quantity of zero or less are skipped, and a single error dialog
        /// is shown after the loop.
        /// </summary>
        public void SendOrder()
        {
            try
            {
                // Without an account nothing is sent and no dialog appears.
                if (SelectTradingAccount == null)
                    return;
                bool IsQtyError = false;
                foreach (OrderListData orderListData in view.parent.orderListView.viewModel.orderListDatas)
                {
                    if (orderListData.IsChecked)
                    {
                        OrderData od = new OrderData();
                        od.Symbol = orderListData.Symbol;
                        // Side 1 becomes a buy (BID). Every other value becomes a sell (ASK).
                        od.BSType = orderListData.Side == 1 ? BSType.BID : BSType.ASK;
                        od.AccountId = SelectTradingAccount.AccountId;
                        od.BrokerId = SelectTradingAccount.BrokerId;
                        od.OrderQty = orderListData.OrderQty;
                        od.UserKey3 = "TQuoteOrderBoxView";
                        if (AutoChase)
                        {
                            od.AutoAdditional = AutoChase;
                        }

                        // Every order carries the same extra command string and the ROD
                        // time-in-force. The order type is set only by the price switch below.
                        od.ExtCommands = "FitOrderFreq=1";
                        
                        od.TimeInForce = TimeInForce.ROD;
                        // Maps the row's position-effect tag to an open/close type. This also
                        // covers "10" and "11", which SetPositionEffectBySymbol never creates. An
                        // unknown tag leaves OpenClose at its default.
                        switch (orderListData.PositionEffectTag)
                        {
                            case "0":
                                od.OpenClose = OpenCloseType.OPEN;
                                break;
                            case "1":
                                od.OpenClose = OpenCloseType.CLOSE;
                                break;
                            case "2":
                                od.OpenClose = OpenCloseType.CLOSETODAY;
                                break;
                            case "3":
                                od.OpenClose = OpenCloseType.CLOSEYTD;
                                break;
                            case "4":
                                od.OpenClose = OpenCloseType.AUTOCLOSE;
                                break;
                            case "401":
                                od.OpenClose = OpenCloseType.AUTOCLOSE2;
                                break;
                            case "5":
                                od.OpenClose = OpenCloseType.AUTOCLOSETODAY;
                                break;
                            case "10":
                                od.OpenClose = OpenCloseType.AUTOCLOSEYDTFIRST;
                                break;
                            case "11":
                                od.OpenClose = OpenCloseType.AUTOCLOSEYDTFIRST2;
                                break;
                        }

                        //画面不支持指定价，用对方、本方、最新价来表示指定价
                        //对方（买看卖，卖看买）
                        //本方（买看买，卖看卖）
                        int TickAbs = Math.Abs(orderListData.Tick);
                        // Builds a price expression as a reference price plus or minus a tick
                        // count. A positive Tick always moves the price up for buys and down for
                        // sells. For example, a buy on the opposite side with Tick 2 gives
                        // "ASK+2T", while a sell gives "BID-2T".
                        switch (orderListData.OrderTypeTag)
                        {
                            case "10": //对方价
                            // Tags "10" and "1099" are treated alike, as are "11" and "1199". Rows
                            // tagged by either scheme are priced the same way.
                            case "1099":
                                od.OrderType = OrderType.BEST;
                                if (od.BSType == BSType.BID)
                                {
                                    // For buys, a negative Tick gives "ASK-nT" with n as its
                                    // absolute value. For example, Tick -3 gives "ASK-3T".
                                    if (orderListData.Tick < 0)
                                        od.DisplayPrice = "ASK-" + TickAbs.ToString() + "T";
                                    else
                                        od.DisplayPrice = "ASK+" + TickAbs.ToString() + "T";
                                }
                                else
                                {
                                    if (orderListData.Tick < 0)
                                        od.DisplayPrice = "BID+" + TickAbs.ToString() + "T";
                                    else
                                        od.DisplayPrice = "BID-" + TickAbs.ToString() + "T";
                                }
                                break;
                            case "11": //本方价
                            case "1199":
                                od.OrderType = OrderType.BEST;
                                if (od.BSType == BSType.BID)
                                {
                                    // Buying on its own side uses the bid. For example, Tick 1
                                    // gives "BID+1T".
                                    if (orderListData.Tick < 0)
                                        od.DisplayPrice = "BID-" + TickAbs.ToString() + "T";
                                    else
                                        od.DisplayPrice = "BID+" + TickAbs.ToString() + "T";
                                }
                                else
                                {
                                    if (orderListData.Tick < 0)
                                        od.DisplayPrice = "ASK+" + TickAbs.ToString() + "T";
                                    else
                                        od.DisplayPrice = "ASK-" + TickAbs.ToString() + "T";
                                }
                                break;
                            // A row whose order-type tag matches none of these cases gets no
                            // DisplayPrice or OrderType from this switch.
                            case "100": //最新价
                                od.OrderType = OrderType.BEST;
                                if (od.BSType == BSType.BID)
                                {
                                    //买单：价格=最新价+TICK
                                    if (orderListData.Tick < 0)
                                        od.DisplayPrice = "LAST-" + TickAbs.ToString() + "T";
                                    else
                                        od.DisplayPrice = "LAST+" + TickAbs.ToString() + "T";
                                }
                                else
                                {
                                    //卖单：价格=最新价-TICK
                                    if (orderListData.Tick < 0)
                                        od.DisplayPrice = "LAST+" + TickAbs.ToString() + "T";
                                    else
                                        od.DisplayPrice = "LAST-" + TickAbs.ToString() + "T";
                                }
                                break;
                        }
                        
                        // This repeats the AutoChase copy made earlier, leaving the field set for
                        // chased orders.
                        if (AutoChase)
                        {
                            od.AutoAdditional = AutoChase;
                        }
                        // Only positive quantities are sent. A row with zero or a negative
                        // quantity is skipped, but the remaining checked rows are still sent.
                        if (od.OrderQty > 0)
                        {
                            TQuoteOrderBoxModule.OrderService.SendOrder(od);
                            // The log line records every order field after the send call,
                            // including fields this method never sets.
                            commonLogs.Debug(this, 
                                "[SendOrder] " +
                                "●[Symbol]" + od.Symbol +
                                " ●[BrokerId]" + od.BrokerId + 
                                " ●[AccountId]" + od.AccountId + 
                                " ●[OrderQty]" + od.OrderQty.ToString() +
                                " ●[UserKey1]" + od.UserKey1 +
                                " ●[UserKey2]" + od.UserKey2 +
                                " ●[UserKey3]" + od.UserKey3 +
                                " ●[BSType]" + od.BSType.ToString() +
                                " ●[OrderType]" + od.OrderType.ToString() +
                                " ●[OpenClose]" + od.OpenClose.ToString() +
                                " ●[TimeInForce]" + od.TimeInForce.ToString() +
                                " ●[DisplayPrice]" + od.DisplayPrice +
                                " ●[StopPrice]" + od.StopPrice +
                                " ●[TouchPrice]" + od.TouchPrice +
                                " ●[TouchField]" + od.TouchField.ToString() +
                                " ●[TouchCondition]" + od.TouchCondition.ToString() +
                                " ●[GroupType]" + od.GroupType.ToString() +
                                " ●[GroupID]" + od.GroupID +
                                " ●[ExtCommands]" + od.ExtCommands +
                                " ●[Synthetic]" + od.Synthetic.ToString() +
                                " ●[SlicedType]" + od.SlicedType.ToString() +
                                " ●[DiscloseQty]" + od.DiscloseQty.ToString() +
                                " ●[AutoAdditional]" + od.AutoAdditional.ToString()
                            );
                        }
                        else
                        {
                            IsQtyError = true;
                        }
                    }
                }

                // The error dialog appears at most once per call, however many rows failed. It is
                // owned by the view's window and has its "no" button hidden, so only one choice
                // remains.
                if (IsQtyError)
                {
                    TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
                    win.txtBlock1.Text = I4Framework.Func.GetResource("OrderError.k-24", "下单数量错误").ToString();
                    win.Owner = Window.GetWindow(view);
                    win.btn_no.Visibility = Visibility.Collapsed;
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Lets outside code raise PropertyChanged for any property name. This is useful for
        /// computed properties such as VisibilityQty or DDeltaString, which have no backing field
        /// to change.
        /// </summary>
        public void DoNotify(string propName)
        {
            RaisePropertyChanged(propName);
        }
    }
}
