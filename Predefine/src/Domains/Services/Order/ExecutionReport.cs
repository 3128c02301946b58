/*
 * Holds one order report as a bindable row: order identity, symbol, prices kept both as raw long
 * values and as preformatted strings, quantities, state codes and display text. Every settable
 * property goes through Prism's SetProperty, and a few setters also raise change events for
 * derived read-only properties such as BuySell and IsActive. The button-enable properties combine
 * quantity checks with a fixed list of ExecType codes. Reports nest through Parent and Children,
 * and the expand and visibility flags push their state down the tree so that VisibleDescendants
 * yields only rows to be shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using System.Windows;

using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Enum.Services.Order;

using Prism.Mvvm;

using Puzzle.Predefine;
using static System.Windows.Application;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Implements IReportTemplate through the key methods at the end, and IHierarchyData over its
    /// own type, so a report can also act as a tree node whose children are other reports.
    /// </summary>
    public class ExecutionReport : BindableBase, IReportTemplate, IHierarchyData<ExecutionReport>
    {
        #region CacelButton, ModifyButton, MarketOrderButton enable

        /// <summary>
        /// ExecType codes for which ChangeBtnEnable, CancelBtnEnable and MarketBtnEnable all return
        /// false whatever the quantities are; the check is a linear Contains over this array, so
        /// adding a code here disables all three buttons at once.
        /// </summary>
        private readonly int[] _cantModifystatus = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

        /// <summary>
        /// 保存單 未回報前或是已刪或不合法，狀態時都不能刪除或是改價
        /// </summary>
        public bool ChangeBtnEnable
        {
            get
            {
                // Change is gated on OrderQty rather than LeavesQty. For example, OrderQty 10 with
                // ExecType 1 gives true, OrderQty 10 with ExecType 5 gives false because 5 is in
                // the list, and OrderQty 0 gives false for any ExecType.
                if (OrderQty <= 0 || _cantModifystatus.Contains(ExecType))
                    return false;

                return true;
            }
        }
        /// <summary>
        /// 刪除按鈕啟用狀態
        /// </summary>
        public bool CancelBtnEnable
        {
            get
            {
                // Cancel is gated on LeavesQty instead, so an order with nothing left (LeavesQty
                // 0) cannot be cancelled even when its ExecType is allowed; IsActive reuses this
                // result.
                if (LeavesQty <= 0 || _cantModifystatus.Contains(ExecType))
                    return false;

                return true;
            }
        }

        public bool MarketBtnEnable
        {
            get
            {
                // Same test as CancelBtnEnable, evaluated separately, so the two give the same
                // answer for every combination of LeavesQty and ExecType.
                if (LeavesQty <= 0 || _cantModifystatus.Contains(ExecType))
                    return false;

                return true;
            }
        }

        #endregion

        /// <summary>
        /// 通用的理由，
        /// </summary>
        private string _key;

        /// <summary>
        /// 回報消息ID
        /// </summary>
        private string _OrderID;
        private string _BrokerID;
        private string _Account;
        private string _AccountName;
        private string _ShowAccount;

        /// <summary>
        /// 對應查詢主鍵的委託書號, 用來管理回報消息的Key。
        /// </summary>
        private string _ReportID;

        /// <summary>
        /// 商品代碼
        /// </summary>
        private string _Symbol;
        private string _TradeSymbol;
        private SymbolType _SymbolType;
        private string _Exchange;

        /// <summary>
        /// 委託價(或成交價)
        /// </summary>
        private long _Price;
        private string _PriceString;

        //為了彈性支援分小數位數顯示報價, 輸出委託價時也要使用此欄位處理。
        private int _DisplayDigit;

        private string _SlicedType;

        private string _DiscloseQty;
        private string _Group;
        private string _TransactDate;
        private string _TransactTime;
        /// <summary>
        /// The DateTime value is stored apart from the TransactDate and TransactTime strings, and
        /// nothing in this class derives one from the other, so code that sets one must set the
        /// others to keep them consistent.
        /// </summary>
        private DateTime _TransactDateTime;

        private string _OrderTime;
        private string _FilledTime;

        private OrderType _OrderType;
        private string _OrderTypeString;
        private int _OrderQty;
        private int _SendQty;
        private int _CumQty;
        private BSType _BSType;
        private int _LeavesQty;
        private int _OriginalQty;
        private long _AvgPrice;
        private string _AvgPriceString;
        private int _ExecType;
        private OrderState _OrderState;
        private OpenCloseType _OpenClose;
        private string _Message;
        private int _ErrorCode;
        private string _ProductName;
        private string _Status;
        private string _UserKey1;
        private string _TimeInForceString;
        private int _Side;
        private bool _IsHidden;
        private bool _IsSelected;
        private string _GrpAccOrdType;
        private string _GrpAccOrdTypeString;

        public string ChasePrice
        {
            get
            {
                return _ChasePrice;
            }
            set
            {
                SetProperty(ref _ChasePrice, value);
            }
        }

        private string _ChasePrice;

        /// <summary>
        /// 主帳所屬的經紀公司編號
        /// </summary>
        public string GroupBrokerId
        {
            get { return _GroupBrokerId; }
            set { SetProperty(ref _GroupBrokerId, value); }
        }
        private string _GroupBrokerId;

        /// <summary>
        /// 主帳上的帳號。用於分類未全成的帳號。
        /// </summary>
        public string GroupAccount
        {
            get { return _GroupAccount; }
            set { SetProperty(ref _GroupAccount, value); }
        }
        private string _GroupAccount;

        public bool IsLast
        {
            get { return _IsLast; }
            set { SetProperty(ref _IsLast, value); }
        }

        public string TransactDate
        {
            get { return _TransactDate; }
            set { SetProperty(ref _TransactDate, value); }
        }

        public string TransactTime
        {
            get { return _TransactTime; }
            set { SetProperty(ref _TransactTime, value); }
        }

        public DateTime TransactDateTime
        {
            get { return _TransactDateTime; }
            set { SetProperty(ref _TransactDateTime, value); }
        }

        /// <summary>
        /// 委託時間
        /// </summary>
        public string OrderTime { get => _OrderTime; set => SetProperty(ref _OrderTime, value); }
        /// <summary>
        /// 成交時間
        /// </summary>
        public string FilledTime { get => _FilledTime; set => SetProperty(ref _FilledTime, value); }

        /// <summary>
        /// 由相同客戶代號、送單人、證券帳號以及市場代號整批下單
        /// </summary>
        public string Group { get => _Group; set => SetProperty(ref _Group, value); }

        /// <summary>
        /// 條件單分批單類型
        /// </summary>
        public string SlicedType { get => _SlicedType; set => SetProperty(ref _SlicedType, value); }

        /// <summary>
        /// 揭露量
        /// </summary>
        public string DiscloseQty { get => _DiscloseQty; set => SetProperty(ref _DiscloseQty, value); }

        /// <summary>
        /// 觸發價
        /// </summary>
        public long TouchPrice { get => _TouchPrice; set => SetProperty(ref _TouchPrice, value); }
        private long _TouchPrice;

        /// <summary>
        /// 觸發價格字串
        /// </summary>
        public string TouchPriceString { get => _TouchPriceString; set => SetProperty(ref _TouchPriceString, value); }
        private string _TouchPriceString;

        /// <summary>
        /// 設定或將被設定給 FilledReport 集合使用，用以表明此物件是否屬於恢復回報。
        /// </summary>
        public bool IsRecoveredReport { get; set; }

        public string OrderID
        {
            get { return _OrderID; }
            set { SetProperty(ref _OrderID, value); }
        }

        public string Key
        {
            get { return _key; }
            set { SetProperty(ref _key, value); }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set { SetProperty(ref _BrokerID, value); }
        }

        public string Account
        {
            get { return _Account; }
            set { SetProperty(ref _Account, value); }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set { SetProperty(ref _AccountName, value); }
        }

        public string ShowAccount
        {
            get { return _ShowAccount; }
            set { SetProperty(ref _ShowAccount, value); }
        }

        public SymbolType SymbolType
        {
            get { return _SymbolType; }
            set { SetProperty(ref _SymbolType, value); }
        }

        /// <summary>
        /// 開平倉，應該只有股票會填入
        /// </summary>
        public int PositionEffect { get => _PositionEffect; set => SetProperty(ref _PositionEffect, value); }
        private int _PositionEffect;
        public int TimeInForce { get => _TimeInForce; set => SetProperty(ref _TimeInForce, value); }
        private int _TimeInForce;
        public string Synthetic { get => _Synthetic; set => SetProperty(ref _Synthetic, value); }
        private string _Synthetic;

        public string ReportID
        {
            get { return _ReportID; }
            set { SetProperty(ref _ReportID, value); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { SetProperty(ref _Symbol, value); }
        }

        public string TradeSymbol
        {
            get { return _TradeSymbol; }
            set { SetProperty(ref _TradeSymbol, value); }
        }

        public string Exchange
        {
            get { return _Exchange; }
            set { SetProperty(ref _Exchange, value); }
        }

        public long Price
        {
            get { return _Price; }
            set { SetProperty(ref _Price, value); }
        }

        public string PriceString
        {
            get { return _PriceString; }
            set { SetProperty(ref _PriceString, value); }
        }

        public long StrikePrice
        {
            get { return _StrikePrice; }
            set { SetProperty(ref _StrikePrice, value); }
        }
        private long _StrikePrice;

        public string StrikePriceString
        {
            get { return _StrikePriceString; }
            set { SetProperty(ref _StrikePriceString, value); }
        }
        private string _StrikePriceString;

        public bool IsBondType
        {
            get { return _IsBondType; }
            set { SetProperty(ref _IsBondType, value); }
        }
        private bool _IsBondType;

        public OrderType OrderType
        {
            get { return _OrderType; }
            set { SetProperty(ref _OrderType, value); }
        }

        public BSType BSType
        {
            get { return _BSType; }

            set
            {
                SetProperty(ref _BSType, value);
                // BuySell is computed from BSType and has no setter of its own, so its change is
                // raised here by hand; without this a bound cell would keep showing the old side.
                RaisePropertyChanged(nameof(BuySell));
            }
        }
        public string BuySell
        {
            get
            {
                if (BSType == BSType.Buy)
                {
                    // Each read looks the label up in the running WPF application's resources, and
                    // FindResource throws if the key is missing. The buy label gets a full-width
                    // ideographic space on its right and the sell label one on its left, which
                    // offsets the two texts in a column; any other BSType gives an empty string.
                    return Application.Current.FindResource("TradeReport.k30").ToString() + "　";
                }
                else if (BSType == BSType.Sell)
                {
                    return "　" + Application.Current.FindResource("TradeReport.k31").ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public string PositionEffectString
        {
            get
            {
                // 碎股報價並不存在
                if (_Symbol.StartsWith("TC.S."))
                    return "";

                string result = "-";
                // A negative OpenClose gives "-". Otherwise the text comes from a resource keyed
                // by PositionEffect, so PositionEffect 2 looks up "PositionEffect.k2". The sign
                // test uses OpenClose while the key uses PositionEffect, so both values must be
                // set.
                if ((int)OpenClose >= 0)
                    result = Application.Current.FindResource($"PositionEffect.k{PositionEffect}").ToString();

                return result;
            }
        }

        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set { SetProperty(ref _OrderTypeString, value); }
        }

        public int OrderQty
        {
            get { return _OrderQty; }
            set { SetProperty(ref _OrderQty, value); }
        }

        public int SendQty
        {
            get { return _SendQty; }
            set { SetProperty(ref _SendQty, value); }
        }

        public int CumQty
        {
            get { return _CumQty; }
            set { SetProperty(ref _CumQty, value); }
        }

        public string OrderQtyString
        {
            get { return OrderQty.ToString(); }
        }

        public string SendQtyString
        {
            get { return SendQty.ToString(); }
        }

        public int LeavesQty
        {
            get { return _LeavesQty; }
            set { SetProperty(ref _LeavesQty, value); }
        }

        public int OriginalQty
        {
            get { return _OriginalQty; }
            set { SetProperty(ref _OriginalQty, value); }
        }

        public long AvgPrice
        {
            get { return _AvgPrice; }
            set { SetProperty(ref _AvgPrice, value); }
        }

        public string AvgPriceString
        {
            get { return _AvgPriceString; }
            set { SetProperty(ref _AvgPriceString, value); }
        }

        public OpenCloseType OpenClose
        {
            get { return _OpenClose; }
            set { SetProperty(ref _OpenClose, value); }
        }

        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                SetProperty(ref _ExecType, value);
                // IsActive depends on ExecType through CancelBtnEnable, so its change is announced
                // whenever ExecType is assigned.
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// 已經刪除
        /// </summary>
        public OrderState OrderState
        {
            get { return _OrderState; }
            set { SetProperty(ref _OrderState, value); }
        }

        public string Message
        {
            get { return _Message; }
            set { SetProperty(ref _Message, value); }
        }

        /// <summary>
        /// 組合單
        /// </summary>
        public bool IsMultiLegs { get => _IsMultiLegs; set => SetProperty(ref _IsMultiLegs, value); }
        private bool _IsMultiLegs;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { SetProperty(ref _ErrorCode, value); }
        }

        public string ExecTypeText { get => _ExecTypeText; set => SetProperty(ref _ExecTypeText, value); }
        private string _ExecTypeText;
        public string ExecTypeTextString { get => _ExecTypeTextString; set => SetProperty(ref _ExecTypeTextString, value); }
        private string _ExecTypeTextString;
        public string ProductName
        {
            get { return _ProductName; }
            set { SetProperty(ref _ProductName, value); }
        }

        public string GrpAccOrdType
        {
            get { return _GrpAccOrdType; }
            set
            {
                SetProperty(ref _GrpAccOrdType, value);
            }
        }
        public string GrpAccOrdTypeString
        {
            get { return _GrpAccOrdTypeString; }
            set { SetProperty(ref _GrpAccOrdTypeString, value); }
        }

        /// <summary>
        /// 組合單類別
        /// U 組合策略單
        /// T 鉅額組合策略單
        /// </summary>
        public string GrpOrdType { get => _GrpOrdType; set => SetProperty(ref _GrpOrdType, value); }
        private string _GrpOrdType;
        public string GrpOrdTypeString { get => _GrpOrdTypeString; set => SetProperty(ref _GrpOrdTypeString, value); }
        private string _GrpOrdTypeString;

        public string TouchCondition { get => _TouchCondition; set => SetProperty(ref _TouchCondition, value); }
        private string _TouchCondition;

        public int iTouchCondition { get => _iTouchCondition; set => SetProperty(ref _iTouchCondition, value); }
        private int _iTouchCondition;

        public int iTouchField { get => _iTouchField; set => SetProperty(ref _iTouchField, value); }
        private int _iTouchField;

        public string Strategy { get => _Strategy; set => SetProperty(ref _Strategy, value); }
        private string _Strategy;
        public string UserKey1
        {
            get { return _UserKey1; }
            set { SetProperty(ref _UserKey1, value); }
        }

        public string Status
        {
            get { return _Status; }
            set { SetProperty(ref _Status, value); }
        }

        public long StopPrice
        {
            get { return _StopPrice; }
            set { SetProperty(ref _StopPrice, value); }
        }
        private long _StopPrice;

        public string StopPriceString
        {
            get { return _StopPriceString; }
            set { SetProperty(ref _StopPriceString, value); }
        }
        private string _StopPriceString;

        public int Side
        {
            get { return _Side; }
            set { SetProperty(ref _Side, value); }
        }

        public GroupOrderType GroupOrderType
        {
            get { return _GroupOrderType; }
            set { SetProperty(ref _GroupOrderType, value); }
        }

        public bool IsHidden
        {
            get { return _IsHidden; }
            set { SetProperty(ref _IsHidden, value); }
        }

        public bool IsActive
        {
            get
            {
                // Mirrors CancelBtnEnable: true only while LeavesQty is positive and ExecType is
                // outside the blocked list.
                if (CancelBtnEnable)
                    return true;
                else
                    return false;
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        public int DisplayDigit
        {
            get { return _DisplayDigit; }
            set { SetProperty(ref _DisplayDigit, value); }
        }

        /// <summary>
        /// 未上市櫃. 上市櫃委託   空白
        /// 盤前 .(0830~0900)        揭示資訊 + 鉅額交易
        /// 開始 (開始時間~0915)  競價(或類似階段)
        /// 盤中 (0915~13:30)        撮合階段
        /// 收盤 (13:30~13:35)      收盤動作
        /// 收盤後.(13:35~14:00)  收盤資訊+配對交易
        /// 靜態量 (非交易時段)   靜態量
        /// </summary>
        public string RowTitle { get => string.Empty; set { } }

        /// <summary>
        /// 未完整委託筆數
        /// 上市櫃如果依法令分割為兩筆以上，則各筆均應填寫未完整委託筆數，第1筆填2、2 筆填1、逐筆依序遞減
        /// </summary>
        public string WorkingQty { get => string.Empty; set { } }

        /// <summary>
        /// 已完整委託筆數
        /// 上市櫃如果依法令分割為兩筆以上，則各筆均應填寫已完整委託筆數，逐筆依序遞增
        /// </summary>
        public string ExecutedQty { get => string.Empty; set { } }

        public string TimeInForceString
        {
            get
            {
                return _TimeInForceString;
            }
            set
            {
                SetProperty(ref _TimeInForceString, value);
            }
        }
        public List<string> SubIds
        {
            get { return _SubIds; }
            set { SetProperty(ref _SubIds, value); }
        }
        /// <summary>
        /// Public field that gets a fresh random Guid for each instance when it is constructed.
        /// Being a field rather than a property, it raises no change notification and cannot be the
        /// target of a WPF binding path.
        /// </summary>
        public Guid tempguid = Guid.NewGuid();
        /// <summary>
        /// SubIds starts as an empty list. SetProperty fires only when a different list instance is
        /// assigned, so adding items to the existing list notifies no one.
        /// </summary>
        private List<string> _SubIds = new List<string>();

        /// <summary>
        /// A new report counts as the last one until IsLast is set to false.
        /// </summary>
        private bool _IsLast = true;
        private ObservableCollection<FilledReport> _DetailData = new ObservableCollection<FilledReport>();

        // 策略單類型
        // N 非組合單 (單式委託書)
        // U 組合策略單
        // T 鉅額組合策略單
        private GroupOrderType _GroupOrderType = GroupOrderType.Normal;

        /// <summary>
        /// Assigning Parent does not add this report to the parent's Children or change iLevel;
        /// both links and the level have to be set separately.
        /// </summary>
        public ExecutionReport Parent { get { return _parent; } set { SetProperty(ref _parent, value); } }
        public bool bIsLastChild
        {
            get
            {
                if (Parent != null)
                {
                    // True only when this report is the first entry of its parent's Children (a
                    // reference comparison); a report with no parent gives false.
                    return Parent.Children.FirstOrDefault() == this ? true : false;
                }
                else
                {
                    return false;
                }
            }
        }
        private bool _isVisible = true;
        public bool bIsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);
                // Expand or Collapse runs on every assignment, even when the value is unchanged,
                // because the call does not depend on SetProperty's result.
                if (_isExpanded) Expand(); else Collapse();
            }
        }
        public bool bIsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
                // Visibility cascades to children only through ShowChildren and HideChildren,
                // which each act only in one expansion state.
                if (_isVisible) ShowChildren(); else HideChildren();
            }
        }
        public int iLevel { get { return _level; } set { SetProperty(ref _level, value); } }
        public bool bHasChildren { get { return Children.Count > 0; } }
        public List<ExecutionReport> Children { get { return _children; } set { SetProperty(ref _children, value); } }

        #region Private
        private List<ExecutionReport> _children = new List<ExecutionReport>();
        private bool _isExpanded;
        private int _level;
        private ExecutionReport _parent;
        #endregion

        #region Method
        public IEnumerable<ExecutionReport> VisibleDescendants
        {
            // Depth-first pre-order walk: each visible child is followed by its own visible
            // descendants, and an invisible child cuts off its whole subtree. For example, A with
            // children B (visible, with visible child C) and D (invisible) yields B then C. The
            // sequence is lazy, so it reflects the flags at the moment it is enumerated.
            get { return Children.Where(x => x.bIsVisible).SelectMany(x => new[] { x }.Concat(x.VisibleDescendants)); }
        }
        /// <summary>
        /// Hides every child and recurses so that deeper levels are hidden too, without clearing
        /// the children's own bIsExpanded. Each hide also runs the child's bIsVisible setter, which
        /// calls HideChildren on it.
        /// </summary>
        private void Collapse() { foreach (var x in Children) { x.bIsVisible = false; x.Collapse(); } }
        /// <summary>
        /// Only direct children are made visible here. Each child's bIsVisible setter then calls
        /// ShowChildren, which reveals that child's own children only if the child is expanded, so
        /// subtrees that were expanded before reopen as they were.
        /// </summary>
        private void Expand() { foreach (var x in Children) { x.bIsVisible = true; } }
        /// <summary>
        /// Acts only on a node that is not expanded: it first recurses into each child, then hides
        /// that child. On an expanded node it does nothing.
        /// </summary>
        private void HideChildren() { if (!bIsExpanded) { foreach (var x in Children) { x.HideChildren(); x.bIsVisible = false; } } }
        /// <summary>
        /// Acts only on an expanded node and shows its direct children, whose setters carry the
        /// walk further down.
        /// </summary>
        private void ShowChildren() { if (bIsExpanded) { foreach (var x in Children) { x.bIsVisible = true; } } }
        #endregion

        /// <summary>
        /// The report key is Key as it stands, with no normalisation, so a null Key gives a null
        /// key.
        /// </summary>
        public string ToReportKey() => this.Key;

        public string ToAccountKey()
        {
            // Builds the account key from Exchange, BrokerID and Account with the shared format in
            // PuzzleConstant; FilledReport uses the same format, so an order and its fills yield
            // the same account key.
            return string.Format(PuzzleConstant.AccountKeyFormat, this.Exchange, this.BrokerID, this.Account);
        }

        public string ToChannelKey()
        {
            // A report with a non-empty _Group goes to a group channel that leaves out exchange,
            // broker and account, so Symbol "X" with Group "G1" gives "Report-X-G1". Otherwise the
            // shared channel format is used, the same one that FilledReport.ToChannelKey uses.
            if (!string.IsNullOrEmpty(_Group))
            {
                return $"Report-{this.Symbol}-{_Group}";
            }
            else
            {
                return string.Format(PuzzleConstant.ReportChannelKeyFormat, this.Exchange, this.Symbol, BrokerID, Account);
            }
        }
    }
}
