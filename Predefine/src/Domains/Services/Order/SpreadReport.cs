/*
 * Holds the state of one spread order report as a bindable object for WPF views. Every settable
 * property stores into its own private field through Prism's SetProperty, which raises
 * PropertyChanged only when the new value differs from the old one. Raw numbers and their display
 * strings (Price and PriceString, AvgPrice and AvgPriceString, TriggeredPrice and
 * TriggeredPriceString, and so on) are separate properties that nothing here keeps in step, so
 * whoever fills the report sets both. BuySell and OrderQtyString are computed on each read. Three
 * key methods build lookup strings from the identifying fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Services;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// 组合交易报单
    /// </summary>
    public class SpreadReport : BindableBase, IReportTemplate
    {
        #region 属性
        /// <summary>
        /// Returned unchanged by ToReportKey; nothing in this class builds it from BrokerID and
        /// ReportID, so whoever assigns it must compose it.
        /// </summary>
        private string _key;

        /// <summary>
        /// 键 BrokerID+ReportID
        /// </summary>
        public string Key
        {
            get => _key;
            set => SetProperty(ref _key, value);
        }

        /// <summary>
        /// Starts true for each new instance, while every other field starts at null, 0 or its type
        /// default; this class never changes it after that.
        /// </summary>
        private bool _IsLast = true;

        public bool IsLast
        {
            get => _IsLast; set => SetProperty(ref _IsLast, value);
        }

        private string _BrokerID;

        /// <summary>
        /// 交易系统标识
        /// </summary>
        public string BrokerID
        {
            get => _BrokerID;
            set => SetProperty(ref _BrokerID, value);
        }

        private string _Account;

        /// <summary>
        /// 交易账户
        /// </summary>
        public string Account
        {
            get => _Account;
            set => SetProperty(ref _Account, value);
        }

        private string _AccountName;

        /// <summary>
        /// 交易账户名称
        /// </summary>
        public string AccountName
        {
            get => _AccountName;
            set => SetProperty(ref _AccountName, value);
        }

        /// <summary>
        /// Display text set on its own; it is not built from Account or AccountName, so changing
        /// either of those leaves it as it was.
        /// </summary>
        private string _ShowAccount;

        /// <summary>
        /// 账户名
        /// </summary>
        public string ShowAccount
        {
            get => _ShowAccount;
            set => SetProperty(ref _ShowAccount, value);
        }

        private string _ReportID;

        /// <summary>
        /// 报单编号
        /// </summary>
        public string ReportID
        {
            // Not tied to Key: changing ReportID leaves Key, and so ToReportKey, unchanged.
            get => _ReportID;
            set => SetProperty(ref _ReportID, value);
        }

        private string _Symbol;

        /// <summary>
        /// 合约编码
        /// </summary>
        public string Symbol
        {
            get => _Symbol;
            set => SetProperty(ref _Symbol, value);
        }

        /// <summary>
        /// Integer price; PriceString is a separate display value and is not derived from it, so
        /// setting only one of the two leaves the other out of date.
        /// </summary>
        private long _Price;

        /// <summary>
        /// 报单价格
        /// </summary>
        public long Price
        {
            get => _Price;
            set => SetProperty(ref _Price, value);
        }

        private string _PriceString;

        /// <summary>
        /// 报单价格
        /// </summary>
        public string PriceString
        {
            get => _PriceString;
            set => SetProperty(ref _PriceString, value);
        }

        private BSType _BSType;

        /// <summary>
        /// 买卖类型
        /// </summary>
        public BSType BSType
        {
            get => _BSType;
            // BuySell has no field of its own, so this setter raises its change notice by hand.
            // The notice is raised even when SetProperty finds BSType unchanged and raises nothing
            // for BSType itself.
            set { SetProperty(ref _BSType, value); RaisePropertyChanged(nameof(BuySell)); }
        }

        /// <summary>
        /// 买卖类型
        /// </summary>
        public string BuySell
        {
            get
            {
                // A Buy value yields the localized resource text followed by a full-width space. A
                // Sell value yields a full-width space followed by its text, so the two are padded
                // on opposite sides. Any other BSType yields an empty string. FindResource needs a
                // running WPF Application and throws if the key is absent from its resources.
                if (BSType == Predefine.Domains.Services.Order.BSType.Buy)
                    return System.Windows.Application.Current.FindResource("TradeReport.k30").ToString() + "　";
                else if (BSType == Predefine.Domains.Services.Order.BSType.Sell)
                    return "　" + System.Windows.Application.Current.FindResource("TradeReport.k31").ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// Kept apart from CumQty and LeavesQty; none of the three is derived from the others.
        /// </summary>
        private int _OrderQty;
        /// <summary>
        /// 订单期望数量 客户端指定的期望交易量
        /// </summary>
        public int OrderQty
        {
            get => _OrderQty;
            set => SetProperty(ref _OrderQty, value);
        }

        /// <summary>
        /// 主动成交量
        /// </summary>
        private int _MarketQty;
        /// <summary>
        /// Stored as given; this class does not check that MarketQty plus TCoreQty matches CumQty.
        /// For example, 3 and 2 leave CumQty at whatever was last assigned, not 5.
        /// </summary>
        public int MarketQty
        {
            get => _MarketQty;
            set => SetProperty(ref _MarketQty, value);
        }

        /// <summary>
        /// 被动成交量
        /// </summary>
        private int _TCoreQty;
        public int TCoreQty
        {
            get => _TCoreQty;
            set => SetProperty(ref _TCoreQty, value);
        }

        /// <summary>
        /// Stored as reported, not computed: OrderQty 10 and CumQty 4 do not set this to 6 unless a
        /// caller assigns 6.
        /// </summary>
        private int _LeavesQty;

        /// <summary>
        /// 剩余数量
        /// </summary>
        public int LeavesQty
        {
            get => _LeavesQty;
            set => SetProperty(ref _LeavesQty, value);
        }

        private int _CumQty;

        /// <summary>
        /// 累计成交
        /// </summary>
        public int CumQty
        {
            get => _CumQty;
            set => SetProperty(ref _CumQty, value);
        }

        /// <summary>
        /// Computed from OrderQty on every read, for example 10 gives "10"; it has no field and no
        /// setter.
        /// </summary>
        public string OrderQtyString => OrderQty.ToString() ;

        private string _Strategy;
        /// <summary>
        /// 策略
        /// </summary>
        public string Strategy { get => _Strategy; set => SetProperty(ref _Strategy, value); }

        private string _UserKey1;
        /// <summary>
        /// 用户自定义字段
        /// 发单人
        /// </summary>
        public string UserKey1 { get => _UserKey1; set => SetProperty(ref _UserKey1, value); }

        private string _UserKey2;
        /// <summary>
        /// 用户自定义字段
        /// 手机序列号
        /// </summary>
        public string UserKey2 { get => _UserKey2; set => SetProperty(ref _UserKey2, value); }

        private string _UserKey3;
        /// <summary>
        /// 用户自定义字段 
        /// 终端mac地址
        /// </summary>
        public string UserKey3 { get => _UserKey3; set => SetProperty(ref _UserKey3, value); }

        /// <summary>
        /// Set apart from BSType, and this class does not keep the two consistent.
        /// </summary>
        private int _Side;
        /// <summary>
        /// 合约买卖方向
        /// 2卖 1买 -1卖平 -2买平
        /// </summary>
        public int Side { get => _Side; set => SetProperty(ref _Side, value); }

        /// <summary>
        /// 状态
        /// </summary>
        private string _Status;
        public string Status { get => _Status; set => SetProperty(ref _Status, value); }

        /// <summary>
        /// ExecType类型(未报,拒绝,New,部成，全成，Replaced已替代，Cancel已撤单，Rejected已拒绝...)
        /// 9 超时success
        /// 16 订单插入失败
        /// </summary>
        private int _ExecType = Int32.MinValue;
        /// <summary>
        /// Starts at Int32.MinValue rather than 0, so a report that has never been given an
        /// ExecType can be told apart from one assigned code 0.
        /// </summary>
        public int ExecType
        {
            get => _ExecType;
            set => SetProperty(ref _ExecType, value);
        }
        private readonly int[] _cantModifystatus = new int[] { 3, 5, 7,8,10,11,12, 15, 18, 21, 22 };

        /// <summary>
        /// ExecType状态描述
        /// </summary>
        private string _ExecTypeText;
        /// <summary>
        /// Assigned by the caller and not derived from ExecType here, so a new ExecType leaves this
        /// text, and ExecTypeTextString, unchanged until they are assigned too.
        /// </summary>
        public string ExecTypeText { get => _ExecTypeText; set => SetProperty(ref _ExecTypeText, value); }

        /// <summary>
        /// ExecTypeString描述
        /// </summary>
        private string _ExecTypeTextString;
        public string ExecTypeTextString
        {
            get => _ExecTypeTextString; set => SetProperty(ref _ExecTypeTextString, value);
        }

        private string _TransactDate;

        /// <summary>
        /// 委托日期
        /// </summary>
        public string TransactDate
        {
            get => _TransactDate;
            set => SetProperty(ref _TransactDate, value);
        }

        private string _TransactTime;

        /// <summary>
        /// 委托时间
        /// </summary>
        public string TransactTime
        {
            get => _TransactTime;
            set => SetProperty(ref _TransactTime, value);
        }

        /// <summary>
        /// 委托时间+合成
        /// </summary>
        private DateTime _TransactDateTime;
        /// <summary>
        /// Held apart from TransactDate and TransactTime; assigning those strings does not update
        /// this value, and assigning this does not update them.
        /// </summary>
        public DateTime TransactDateTime
        {
            get => _TransactDateTime;
            set => SetProperty(ref _TransactDateTime, value);
        }


        private string _StartTime;
        /// <summary>
        /// Same pattern as the transact fields: the string and StartDateTime are set separately and
        /// are not parsed from each other.
        /// </summary>
        public string StartTime { get => _StartTime; set => SetProperty(ref _StartTime, value); }

        private DateTime _StartDateTime;
        public DateTime StartDateTime { get => _StartDateTime; set => SetProperty(ref _StartDateTime, value); }

        private string _Active;
        public string Active { get => _Active; set => SetProperty(ref _Active, value); }


        /// <summary>
        /// 触发条件报价
        /// </summary>
        private string _TouchCondition;
        /// <summary>
        /// String form of the trigger condition; iTouchCondition below is a separate int and
        /// neither is converted from the other here.
        /// </summary>
        public string TouchCondition { get => _TouchCondition; set => SetProperty(ref _TouchCondition, value); }
        /// <summary>
        /// 触发条件报价 
        /// </summary>
        private int _iTouchCondition;
        public int iTouchCondition { get => _iTouchCondition; set => SetProperty(ref _iTouchCondition, value); }

        /// <summary>
        /// 触发条件字段
        /// </summary>
        private int _iTouchField;
        public int iTouchField { get => _iTouchField; set => SetProperty(ref _iTouchField, value); }

        public int _Over;
        public int Over { get => _Over; set => SetProperty(ref _Over, value); }

        /// <summary>
        /// Integer average fill price; AvgPriceString is set on its own and is not formatted from
        /// this value.
        /// </summary>
        private long _AvgPrice;
        /// <summary>
        /// 成交均价
        /// </summary>
        public long AvgPrice { get => _AvgPrice; set => SetProperty(ref _AvgPrice, value); }

        private string _AvgPriceString;
        /// <summary>
        /// 成交均价
        /// </summary>
        public string AvgPriceString { get => _AvgPriceString; set => SetProperty(ref _AvgPriceString, value); }

        /// <summary>
        /// Integer trigger price with a separate string form, TriggeredPriceString; the same
        /// pairing holds for LastTriggeredPrice and Slippage further down.
        /// </summary>
        private long _TriggeredPrice;
        /// <summary>
        /// 触发价格
        /// </summary>
        public long TriggeredPrice { get => _TriggeredPrice; set => SetProperty(ref _TriggeredPrice, value); }

        private string _TriggeredPriceString;
        /// <summary>
        /// 触发价格
        /// </summary>
        public string TriggeredPriceString
        {
            get => _TriggeredPriceString; set => SetProperty(ref _TriggeredPriceString, value);
        }

        /// <summary>
        /// 主动触发价格
        /// </summary>
        private long _LastTriggeredPrice;
        /// <summary>
        /// 最后一笔触发价 
        /// </summary>
        public long LastTriggeredPrice { get => _LastTriggeredPrice; set => SetProperty(ref _LastTriggeredPrice, value); }

        /// <summary>
        /// 主动触发价格
        /// </summary>
        private string _LastTriggeredPriceString;
        /// <summary>
        /// 最后一笔触发价 
        /// </summary>
        public string LastTriggeredPriceString
        {
            get => _LastTriggeredPriceString; set => SetProperty(ref _LastTriggeredPriceString, value);
        }

        /// <summary>
        /// 滑价
        /// </summary>
        private long _Slippage;
        /// <summary>
        /// 滑价
        /// </summary>
        public long Slippage { get => _Slippage; set => SetProperty(ref _Slippage, value); }

        /// <summary>
        /// 滑价
        /// </summary>
        private string _SlippageString;
        /// <summary>
        /// 滑价
        /// </summary>
        public string SlippageString
        {
            // Display form of Slippage, assigned independently of the long value above it.
            get => _SlippageString; set => SetProperty(ref _SlippageString, value);
        }

        /// <summary>
        /// 错误码
        /// </summary>
        private string _Warning;
        /// <summary>
        /// 错误码
        /// </summary>
        public string Warning
        {
            get => _Warning;
            set => SetProperty(ref _Warning, value);
        }

        private int _Chase;
        /// <summary>
        /// 报价方式
        /// </summary>
        public int Chase
        {
            // Plain integer code; this class neither limits its range nor maps it to text.
            get => _Chase;
            set => SetProperty(ref _Chase, value);
        }

        /// <summary>
        /// 成分合约
        /// </summary>
        public string Contracts
        {
            // Held as one string; the per-leg A to E fields below are separate properties and are
            // not parsed out of it.
            get => _Contracts;
            set => SetProperty(ref _Contracts, value);
        }
        private string _Contracts;

        /// <summary>
        /// Like Contracts, one combined string; AccountA to AccountE are not split from it, and
        /// changing one side leaves the other as it was.
        /// </summary>
        public string Accounts
        {
            get => _Accounts;
            set => SetProperty(ref _Accounts, value);
        }
        private string _Accounts;

        public string BrokerAccounts
        {
            get => _BrokerAccounts;
            set => SetProperty(ref _BrokerAccounts, value);
        }
        private string _BrokerAccounts;

        /// <summary>
        /// 交易系统标识A
        /// </summary>
        public string BrokerIDA
        {
            // Legs have five fixed slots, A to E, each with its own property and field and no
            // indexer over them. A spread with fewer legs leaves the unused slots at null or 0
            // unless a caller fills them.
            get => _BrokerIDA;
            set => SetProperty(ref _BrokerIDA, value);
        }
        private string _BrokerIDA;
        /// <summary>
        /// 交易系统标识B
        /// </summary>
        public string BrokerIDB
        {
            get => _BrokerIDB;
            set => SetProperty(ref _BrokerIDB, value);
        }
        private string _BrokerIDB;
        /// <summary>
        /// 交易系统标识C
        /// </summary>
        public string BrokerIDC
        {
            get => _BrokerIDC;
            set => SetProperty(ref _BrokerIDC, value);
        }
        private string _BrokerIDC;
        /// <summary>
        /// 交易系统标识D
        /// </summary>
        public string BrokerIDD
        {
            get => _BrokerIDD;
            set => SetProperty(ref _BrokerIDD, value);
        }
        private string _BrokerIDD;
        /// <summary>
        /// 交易系统标识E
        /// </summary>
        public string BrokerIDE
        {
            get => _BrokerIDE;
            set => SetProperty(ref _BrokerIDE, value);
        }
        private string _BrokerIDE;

        /// <summary>
        /// 成分账户代码A
        /// </summary>
        public string AccountA
        {
            // The account for leg A, set apart from Account, which ToAccountKey and ToChannelKey
            // use.
            get => _AccountA;
            set => SetProperty(ref _AccountA, value);
        }
        private string _AccountA;

        /// <summary>
        /// 成分账户代码B
        /// </summary>
        public string AccountB
        {
            get => _AccountB; set => SetProperty(ref _AccountB, value);
        }
        private string _AccountB;

        /// <summary>
        /// 成分账户代码C
        /// </summary>
        public string AccountC
        {
            get => _AccountC;
            set => SetProperty(ref _AccountC, value);
        }
        private string _AccountC;

        /// <summary>
        /// 成分账户代码D
        /// </summary>
        public string AccountD
        {
            get => _AccountD;
            set => SetProperty(ref _AccountD, value);
        }
        private string _AccountD;

        /// <summary>
        /// 成分账户代码E
        /// </summary>
        public string AccountE
        {
            get => _AccountE;
            set => SetProperty(ref _AccountE, value);
        }
        private string _AccountE;

        /// <summary>
        /// 指示器
        /// </summary>
        public string LegsSide
        {
            // Free-form string; no format or per-leg length is enforced here.
            get => _LegsSide;
            set => SetProperty(ref _LegsSide, value);
        }
        private string _LegsSide;

        /// <summary>
        /// 网关时间
        /// </summary>
        public string ActTime
        {
            get => _ActTime;
            set => SetProperty(ref _ActTime, value);
        }
        private string _ActTime;

        /// <summary>
        /// 失效类型
        /// </summary>
        public string TimeInForce
        {
            get => _TimeInForce;
            set => SetProperty(ref _TimeInForce, value);
        }
        private string _TimeInForce;

        /// <summary>
        /// 最大下单量
        /// </summary>
        public int MaxOrdQty
        {
            get => _MaxOrdQty;
            set => SetProperty(ref _MaxOrdQty, value);
        }
        private int _MaxOrdQty;

        /// <summary>
        /// 下单间隔
        /// </summary>
        public int OrderInterval
        {
            get => _OrderInterval;
            set => SetProperty(ref _OrderInterval, value);
        }
        private int _OrderInterval;

        /// <summary>
        /// 止盈
        /// </summary>
        public int TakeProfit
        {
            get => _TakeProfit;
            set => SetProperty(ref _TakeProfit, value);
        }
        private int _TakeProfit;

        /// <summary>
        /// 止损
        /// </summary>
        public int StopLoss
        {
            get => _StopLoss;
            set => SetProperty(ref _StopLoss, value);
        }
        private int _StopLoss;

        /// <summary>
        /// 转换价值基准
        /// </summary>
        public decimal TransferBasis
        {
            // Stored as decimal, unlike the long price fields, so it can hold a fraction without
            // integer scaling.
            get => _TransferBasis;
            set => SetProperty(ref _TransferBasis, value);
        }
        private decimal _TransferBasis;

        /// <summary>
        /// 转换仓位成分合约持仓方向
        /// </summary>
        public int TransferPosType { get => _TransferPosType; set => SetProperty(ref _TransferPosType, value); }
        /// <summary>
        /// Integer direction code for transfer legs; this class does not restrict its values.
        /// </summary>
        private int _TransferPosType;

        /// <summary>
        /// 成分合约数量A
        /// </summary>
        public int LegQtyA
        {
            // Per-leg quantities; nothing here relates them to OrderQty or checks that they are
            // positive.
            get => _LegQtyA;
            set => SetProperty(ref _LegQtyA, value);
        }
        private int _LegQtyA;
        /// <summary>
        /// 成分合约数量B
        /// </summary>
        public int LegQtyB
        {
            get => _LegQtyB;
            set => SetProperty(ref _LegQtyB, value);
        }
        private int _LegQtyB;
        /// <summary>
        /// 成分合约数量C
        /// </summary>
        public int LegQtyC
        {
            get => _LegQtyC;
            set => SetProperty(ref _LegQtyC, value);
        }
        private int _LegQtyC;
        /// <summary>
        /// 成分合约数量D
        /// </summary>
        public int LegQtyD
        {
            get => _LegQtyD;
            set => SetProperty(ref _LegQtyD, value);
        }
        private int _LegQtyD;
        /// <summary>
        /// 成分合约数量E
        /// </summary>
        public int LegQtyE
        {
            get => _LegQtyE;
            set => SetProperty(ref _LegQtyE, value);
        }
        private int _LegQtyE;

        /// <summary>
        /// 成分合约累计成交量A
        /// </summary>
        public int CumQtyA
        {
            // Per-leg cumulative fills, independent of CumQty: setting CumQtyA to 3 and CumQtyB to
            // 3 does not change CumQty.
            get => _CumQtyA;
            set => SetProperty(ref _CumQtyA, value);
        }
        private int _CumQtyA;
        /// <summary>
        /// 成分合约累计成交量B
        /// </summary>
        public int CumQtyB
        {
            get => _CumQtyB;
            set => SetProperty(ref _CumQtyB, value);
        }
        private int _CumQtyB;
        /// <summary>
        /// 成分合约累计成交量C
        /// </summary>
        public int CumQtyC
        {
            get => _CumQtyC;
            set => SetProperty(ref _CumQtyC, value);
        }
        private int _CumQtyC;
        /// <summary>
        /// 成分合约累计成交量D
        /// </summary>
        public int CumQtyD
        {
            get => _CumQtyD;
            set => SetProperty(ref _CumQtyD, value);
        }
        private int _CumQtyD;
        /// <summary>
        /// 成分合约累计成交量E
        /// </summary>
        public int CumQtyE
        {
            get => _CumQtyE;
            set => SetProperty(ref _CumQtyE, value);
        }
        private int _CumQtyE;

        /// <summary>
        /// 新订单份数
        /// </summary>
        public int OrderCopies { get => _OrderCopies; set => SetProperty(ref _OrderCopies, value); }
        /// <summary>
        /// The five copy counters are independent fields. For example, WaitCopies is not recomputed
        /// as OrderCopies minus ExecedCopies when either of those changes.
        /// </summary>
        private int _OrderCopies;
        /// <summary>
        /// 执行份数
        /// </summary>
        public int ExecCopies { get => _ExecCopies; set => SetProperty(ref _ExecCopies, value); }
        private int _ExecCopies;
        /// <summary>
        /// 完成份数
        /// </summary>
        public int ExecedCopies { get => _ExecedCopies; set => SetProperty(ref _ExecedCopies, value); }
        private int _ExecedCopies;
        /// <summary>
        /// 未执行份数
        /// </summary>
        public int WaitCopies { get => _WaitCopies; set => SetProperty(ref _WaitCopies, value); }
        private int _WaitCopies;
        /// <summary>
        /// 累计完成份数
        /// </summary>
        public int CumCopies { get => _CumCopies; set => SetProperty(ref _CumCopies, value); }
        private int _CumCopies;
        /// <summary>
        /// Starts as an empty list, so reads need no null check until null is assigned. SetProperty
        /// compares list references, so Add or Remove on the current list raises no notification;
        /// only assigning a different list does.
        /// </summary>
        private List<string> _AllSpdReportID = new();
        public List<string> AllSpdReportID { get => _AllSpdReportID; set => SetProperty(ref _AllSpdReportID, value); }
        private int _RongDuan;
        public int RongDuan { get => _RongDuan; set => SetProperty(ref _RongDuan, value); }
        #endregion
        /// <summary>
        /// Each instance gets a new Guid when it is constructed. It is a plain field, so changing
        /// it raises no change notice.
        /// </summary>
        public Guid tempguid = Guid.NewGuid();
        /// <summary>
        /// Returns Key as stored, which is null if it was never set.
        /// </summary>
        public string ToReportKey() => Key;

        /// <summary>
        /// Joins BrokerID and Account with a hyphen: "B1" and "A1" give "B1-A1". Interpolation
        /// turns a null part into an empty one, so a missing BrokerID gives "-A1".
        /// </summary>
        public string ToAccountKey() => $"{BrokerID}-{Account}";
        /// <summary>
        /// Puts Symbol before the account pair, for example "S1-B1-A1". It uses the single BrokerID
        /// and Account, not the per-leg A to E values.
        /// </summary>
        public string ToChannelKey() => $"{Symbol}-{BrokerID}-{Account}";
    }

}
