/*
 * Holds one account's margin figures as a bindable row: most amounts are a decimal property whose
 * setter stores the value, raises PropertyChanged for a formatted *String twin (and often for
 * itself) and, for some inputs, runs recalculation helpers. The *String getters turn the stored
 * decimal into display text through DecimalConverttoString or through their own percent and ratio
 * formats. Derived values flow one way: EndingBalance and OpenTradeEquity drive Equity and
 * SumEquity, and the two option net market values drive SumEquity and OptionValue.
 * CalcSumMarketValue and CalcNetMarketValue total the matching entries of the shared
 * Common.list_all_position into sums whose setters refresh the leverage and short/long ratios,
 * which divide by Dynamic_Query. NotifyAll re-announces the formatted columns after bulk changes,
 * and FloatProfitForOptionTrader forwards its value as an application message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NewOrderBox;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// View model for one account's margin row. The long.MinValue marker means "value not received"
    /// and every *String property shows it as "-". Each setter returns early on an unchanged value,
    /// which keeps chained recalculations from notifying repeatedly.
    /// </summary>
    public class MarginData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by Notify with a property name only; WPF bindings on this row then re-read that
        /// getter, so the *String getters run again and pick up the current backing field and
        /// formatting settings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property. Bindings match on this exact string, so
        /// it must equal the property name.
        /// </summary>
        protected void Notify(string propName)
        {
            // With no subscriber, such as a row built before it is bound, nothing is raised; the
            // setters still store their values, so a later binding reads them directly.
            if (this.PropertyChanged != null)
            {
                // The row itself is the sender, so one handler attached to many rows can tell
                // which account changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Identity fields filled by the constructor. BrokerID and Account also form the
        /// "BrokerID-Account" text that CalcSumMarketValue and CalcNetMarketValue compare positions
        /// against, and the keys of the FloatProfitForOptionTrader message.
        /// </summary>
        private string _AccountName;
        private string _LoginID;
        private string _BrokerID;
        private string _Account;
        /// <summary>
        /// Not a constructor parameter, so it stays null until assigned.
        /// </summary>
        private string _UserName;
        /// <summary>
        /// The balance fields from here to _PreMargin, except _OpenTradeEquityFuture, _UsedMargin
        /// and _ExcessEquity_Query, receive constructor arguments that default to the missing
        /// marker.
        /// </summary>
        private decimal _BeginningBalance;
        private decimal _PreCredit;
        private decimal _PreMortgage;
        private decimal _Mortgage;
        private decimal _Deposit;
        private decimal _Withdraw;
        /// <summary>
        /// Read by CalculateEquity and CalculateSumEquity; the EndingBalance setter recomputes
        /// both.
        /// </summary>
        private decimal _EndingBalance;
        private decimal _GrossPL;
        private decimal _GrossOptionPL;
        /// <summary>
        /// Also read by CalculateEquity and CalculateSumEquity; the OpenTradeEquity setter
        /// recomputes both.
        /// </summary>
        private decimal _OpenTradeEquity;
        /// <summary>
        /// Not set by the constructor, so it starts at 0 and its column shows a formatted zero
        /// rather than "-" until assigned.
        /// </summary>
        private decimal _OpenTradeEquityFuture;
        private decimal _Commission;
        private decimal _CurrMargin;
        /// <summary>
        /// Also starts at 0; it is not in the constructor and feeds no calculation here.
        /// </summary>
        private decimal _UsedMargin;
        private decimal _FrozenMargin;
        private decimal _FrozenCommission;
        private decimal _OptionPremium;
        private decimal _FrozenCash;
        private decimal _Credit;
        private decimal _ExcessEquity;
        /// <summary>
        /// Not set by the constructor and not derived here; it changes only through the
        /// ExcessEquity_Query setter.
        /// </summary>
        private decimal _ExcessEquity_Query;
        private decimal _ReserveBalance;
        private decimal _WithdrawQuota;
        private decimal _PreMargin;
        /// <summary>
        /// Starts at 0 and is set from outside; its setter passes changes on to the dependent
        /// calculations.
        /// </summary>
        private decimal _Dynamic;
        /// <summary>
        /// The divisor of both ratio calculations. Left at its default 0, CalcMarginLeverageRatio
        /// and CalcShortLongRatio store the missing marker instead of dividing.
        /// </summary>
        private decimal _Dynamic_Query;
        /// <summary>
        /// Free text shown as stored; it starts null and is not in the constructor.
        /// </summary>
        private string _Risk;
        /// <summary>
        /// Numeric, unlike _Risk; RefRiskString formats it with three decimals and a percent sign.
        /// </summary>
        private decimal _RefRisk;
        /// <summary>
        /// Defaults to "-" through the constructor parameter. In this class it is read only as the
        /// fallback currency of the FloatProfitForOptionTrader message; the rate lookups use each
        /// position's own client currency instead.
        /// </summary>
        private string _CurrencyToClient;
        /// <summary>
        /// Target currency for the position conversions in CalcSumMarketValue and
        /// CalcNetMarketValue, and the first choice of currency in the FloatProfitForOptionTrader
        /// message. It starts null; string concatenation treats null as empty, so the lookup key
        /// then ends in the slash.
        /// </summary>
        private string _CurrencyToSystem;
        /// <summary>
        /// Set to "" by the constructor rather than left null.
        /// </summary>
        private string _AccountType;
        /// <summary>
        /// This and _OTEnPL are the last two constructor arguments and start as the marker when
        /// omitted.
        /// </summary>
        private decimal _CashIn;
        private decimal _OTEnPL;
        private decimal _NetLiquidityValue;
        /// <summary>
        /// Starts at 0; its setter is one of those that call CalcExcessEquity.
        /// </summary>
        private decimal _DeliveryMargin;
        private decimal _PreFundMortgageIn;
        private decimal _PreFundMortgageOut;
        private decimal _FundMortgageIn;
        private decimal _FundMortgageOut;
        private decimal _FundMortgageAvailable;
        private decimal _MortgageableFund;
        private decimal _SpecProductMargin;
        private decimal _SpecProductFrozenMargin;
        private decimal _SpecProductCommission;
        private decimal _SpecProductFrozenCommission;
        private decimal _SpecProductPositionProfit;
        private decimal _SpecProductCloseProfit;
        private decimal _SpecProductPositionProfitByAlg;
        private decimal _SpecProductExchangeMargin;
        /// <summary>
        /// Set by CalcShortLongRatio; holds the missing marker when Dynamic_Query is 0 or either
        /// input is the marker.
        /// </summary>
        private decimal _ShortLongRatio;
        /// <summary>
        /// Set by CalcMarginLeverageRatio under the same conditions as _ShortLongRatio.
        /// </summary>
        private decimal _MarginLeverageRatio;
        /// <summary>
        /// Sums of position values converted into CurrencyToSystem by CalcSumMarketValue and
        /// CalcNetMarketValue. They start at 0, which the ratio calculations treat as a real value,
        /// so a ratio can show 0.00 before any position is summed.
        /// </summary>
        private decimal _SumMarketValue;
        private decimal _SumNetMarketValue;
        /// <summary>
        /// Text values stored and shown as given; the rates used in the sums come from each
        /// position's numeric ExchangeRate or from Util.GetCurrencyExchangeRate, not from these
        /// fields.
        /// </summary>
        private string _CurrencyConversionRate;
        private string _ExchangeRate;
        /// <summary>
        /// Stored as text and not parsed here.
        /// </summary>
        private string _TransactDate;
        private string _TransactTime;

        //複幣別新增欄位
        private decimal _GrossAssetValue;
        /// <summary>
        /// Starts at 0 and is not derived here; it only stores and notifies.
        /// </summary>
        private decimal _BondNetMarketValue;
        // 逐檔試撮2017/10/20
        private decimal _NetPL;
        private decimal _ExchangeClearinigFee;
        private decimal _ExerciseIncome;
        /// <summary>
        /// Derived by CalculateEquity, as _SumEquity is by CalculateSumEquity; both start at 0, not
        /// the marker, until a triggering setter runs.
        /// </summary>
        private decimal _Equity;
        /// <summary>
        /// Both option sides start at 0, which CalculateSumEquity and the OptionValue rebuild treat
        /// as a present value.
        /// </summary>
        private decimal _LongOptionNetMarketValue;
        private decimal _ShortOptionNetMarketValue;
        private decimal _SumEquity;
        private decimal _MarginExcess;
        private decimal _AdjustedEquity;
        private decimal _MarginDeficit;
        private decimal _BrokerageFee;
        private decimal _CashActivity;
        /// <summary>
        /// Stored only through its setter; the option sum built from the long and short sides goes
        /// to _OptionValue instead.
        /// </summary>
        private decimal _OptionNetMarketValue;
        private decimal _AccountValueAtMarket;
        private decimal _InitialMarginRequirement;
        private decimal _PreDeposit;
        private decimal _ExchangeMargin;
        private decimal _ExchangeDeliveryMargin;
        private decimal _ConvertedAccountValueAtMkt;
        private decimal _IncomeBalance;
        private decimal _InterestBase;
        private decimal _Interest;
        private decimal _DayTradeMargin;
        private decimal _EFTXMargin;
        private decimal _WithholdPremiun;
        private decimal _PreTotalEquity;
        private decimal _ToatlRiskInterests_Night;
        private decimal _OpenFutureEquity_Night;
        private decimal _RiskInterests_Night;
        /// <summary>
        /// This, _RiskRate and _RiskPct start at 0, so their columns go through the normal
        /// formatting rather than showing "-" until set.
        /// </summary>
        private decimal _AvailableAmount;
        private decimal _RiskRate;
        private decimal _RiskPct;
        /// <summary>
        /// This and _MsgTotalEquity have no formatted twin; their setters raise only the raw name.
        /// </summary>
        private decimal _MaintenanceMarginRequirement;
        private decimal _MsgTotalEquity;
        /// <summary>
        /// Fields starting at long.MinValue show "-" until data arrives. Fields left at the default
        /// 0 show as "0" or "0.00" instead.
        /// </summary>
        private decimal _MVO = long.MinValue;
        /// <summary>
        /// Starts as the marker like _MVO; its setter also runs CalcDynamic, which the MVO setter
        /// does not.
        /// </summary>
        private decimal _MVS = long.MinValue;
        /// <summary>
        /// Collapsed by default, so elements bound to it take no layout space until it is set to
        /// Visible.
        /// </summary>
        private Visibility _MultipleCurrencyVisibility = Visibility.Collapsed;
        /// <summary>
        /// Taken from ToggleButtons.ExpandImage when the row is created; a later change there does
        /// not reach existing rows, which keep the reference read at construction.
        /// </summary>
        private BitmapImage _ExpandImage = ToggleButtons.ExpandImage;
        /// <summary>
        /// False by default; bound through ChkStatus.
        /// </summary>
        private bool _ChkStatus;
        /// <summary>
        /// Empty by default, so OBString first looks up the key "MarginTC.k86." with nothing
        /// appended and, if that resource is empty, returns "" as well.
        /// </summary>
        private string _OB = "";
        /// <summary>
        /// Starts at 0 and is shown through PnLString.
        /// </summary>
        private decimal _PnL;
        /// <summary>
        /// The purchase limit amounts start as the marker and show "-" until assigned.
        /// </summary>
        private decimal _SHPurchaseLimitAmt = long.MinValue;
        private decimal _SHPurchaseLimitAmtRest = long.MinValue;
        private decimal _SZPurchaseLimitAmt = long.MinValue;
        private decimal _SZPurchaseLimitAmtRest = long.MinValue;
        /// <summary>
        /// This and the four upper-case fields below also start as the marker.
        /// </summary>
        private decimal _StockMarketValue = long.MinValue;
        private decimal _HEDGE_EXCH_RISK_DEGREE = long.MinValue;
        private decimal _COMB_BAIL_BALANCE = long.MinValue;
        private decimal _SPLIT_MARGIN = long.MinValue;
        private decimal _SHORT_BALANCE = long.MinValue;
        /// <summary>
        /// Plain text, empty by default; OPTRISK_TYPE has no formatted twin.
        /// </summary>
        private string _OPTRISK_TYPE = "";
        /// <summary>
        /// This and _EstCommission start at 0, so they show a formatted zero before a value
        /// arrives.
        /// </summary>
        private decimal _TdBSPnL;
        private decimal _EstCommission;

        /// <summary>
        /// The floating profit fields start as the marker, so the first real value given to
        /// FloatProfitForOptionTrader passes its setter's equality check and, with a broker and
        /// account set, triggers the message.
        /// </summary>
        private decimal _FloatProfitByTrade = long.MinValue;
        private decimal _FloatProfitByDate = long.MinValue;
        private decimal _FloatProfitForOptionTrader = long.MinValue;

        /// <summary>
        /// These start at 0; their *String twins read them through the public getters.
        /// </summary>
        private decimal _FPL;
        private decimal _UPLForFuture;
        private decimal _UPLForOptions;

        /// <summary>
        /// Rebuilt from the long and short option net market values whenever either of them
        /// changes.
        /// </summary>
        private decimal _OptionValue;

        /// <summary>
        /// Stored values with formatted twins; nothing in this class derives them.
        /// </summary>
        private decimal _S49;
        private decimal _S70;
        private decimal _S71;
        private decimal _S72;

        /// <summary>
        /// Starts at 0; FrozenpPremiumString formats it like the other amounts.
        /// </summary>
        private decimal _FrozenpPremium;

        public decimal HEDGE_EXCH_RISK_DEGREE
        {
            get { return _HEDGE_EXCH_RISK_DEGREE; }
            set
            {
                if (value == _HEDGE_EXCH_RISK_DEGREE)
                    return;
                _HEDGE_EXCH_RISK_DEGREE = value;
                // Both the raw name and the _String name are raised, so bindings to either
                // refresh; COMB_BAIL_BALANCE, SPLIT_MARGIN and SHORT_BALANCE raise the same pair.
                Notify("HEDGE_EXCH_RISK_DEGREE");
                Notify("HEDGE_EXCH_RISK_DEGREE_String");
            }
        }

        /// <summary>
        /// The stored value is shown with a "%" appended but is not multiplied by 100, unlike
        /// RiskRateString.
        /// </summary>
        public string HEDGE_EXCH_RISK_DEGREE_String
        {
            get
            {
                // The marker check runs before Common.Normalize, so the marker is shown as "-" and
                // never passed to it.
                if (_HEDGE_EXCH_RISK_DEGREE == long.MinValue)
                    return "-";
                // Common.Normalize is applied before the percent sign is appended.
                return Common.Normalize(_HEDGE_EXCH_RISK_DEGREE) + "%";
            }
            // The setter discards input; the text is always derived from the backing field. The
            // other *String properties follow the same pattern.
            set { }
        }

        public decimal COMB_BAIL_BALANCE
        {
            get { return _COMB_BAIL_BALANCE; }
            set
            {
                if (value == _COMB_BAIL_BALANCE)
                    return;
                _COMB_BAIL_BALANCE = value;
                Notify("COMB_BAIL_BALANCE");
                Notify("COMB_BAIL_BALANCE_String");
            }
        }

        public string COMB_BAIL_BALANCE_String
        {
            get
            {
                // DecimalConverttoString applies the marker check and the Common.isDecimal choice,
                // so this column follows the same rules as the balance columns.
                return DecimalConverttoString(_COMB_BAIL_BALANCE);
            }
            set { }
        }

        public decimal SPLIT_MARGIN
        {
            get { return _SPLIT_MARGIN; }
            set
            {
                if (value == _SPLIT_MARGIN)
                    return;
                _SPLIT_MARGIN = value;
                Notify("SPLIT_MARGIN");
                Notify("SPLIT_MARGIN_String");
            }
        }
        /// <summary>
        /// Example with Common.isDecimal "1": 1500.4 shows as "1,500"; otherwise it shows as
        /// "1,500.40" under an English culture.
        /// </summary>
        public string SPLIT_MARGIN_String
        {
            get
            {
                return DecimalConverttoString(_SPLIT_MARGIN);
            }
            set { }
        }

        public decimal SHORT_BALANCE
        {
            get { return _SHORT_BALANCE; }
            set
            {
                if (value == _SHORT_BALANCE)
                    return;
                _SHORT_BALANCE = value;
                Notify("SHORT_BALANCE");
                Notify("SHORT_BALANCE_String");
            }
        }

        public string SHORT_BALANCE_String
        {
            get
            {
                return DecimalConverttoString(_SHORT_BALANCE);
            }
            set { }
        }

        public string OPTRISK_TYPE
        {
            get { return _OPTRISK_TYPE; }
            set
            {
                if (value == _OPTRISK_TYPE)
                    return;
                _OPTRISK_TYPE = value;
                // Only the raw name is raised, because there is no formatted twin for this text.
                Notify("OPTRISK_TYPE");
            }
        }

        public decimal PnL
        {
            get { return _PnL; }
            set
            {
                if (value == _PnL)
                    return;
                _PnL = value;
                // PnL and PnLString are also raised together by NotifyAll, so a refresh reaches
                // both kinds of binding.
                Notify("PnL");
                Notify("PnLString");
            }
        }

        public string PnLString
        {
            get
            {
                return DecimalConverttoString(_PnL);
            }
            set { }
        }

        public decimal TdBSPnL
        {
            get { return _TdBSPnL; }
            set
            {
                if (value == _TdBSPnL)
                    return;
                _TdBSPnL = value;
                Notify("TdBSPnL");
                Notify("TdBSPnLString");
            }
        }

        public string TdBSPnLString
        {
            // Starts at 0, so it shows a formatted zero rather than "-" before a value arrives.
            get { return DecimalConverttoString(_TdBSPnL); }
            set { }
        }

        public decimal EstCommission
        {
            get { return _EstCommission; }
            set
            {
                if (value == _EstCommission)
                    return;
                _EstCommission = value;
                Notify("EstCommission");
                Notify("EstCommissionString");
            }
        }

        public string EstCommissionString
        {
            get { return DecimalConverttoString(_EstCommission); }
            set { }
        }

        public decimal FPL
        {
            get
            {
                return _FPL;
            }
            set
            {
                if (value == _FPL)
                    return;
                _FPL = value;
                Notify("FPL");
                Notify("FPLString");
            }
        }

        public string FPLString
        {
            get
            {
                // Reads through the FPL getter rather than the field; both return the stored
                // value, so the two spellings are interchangeable here.
                return DecimalConverttoString(this.FPL);
            }
            set { }
        }

        public decimal UPLForFuture
        {
            get { return _UPLForFuture; }
            set
            {
                if (value == _UPLForFuture)
                    return;
                _UPLForFuture = value;
                Notify("UPLForFuture");
                Notify("UPLForFutureString");
            }
        }

        public string UPLForFutureString
        {
            get
            {
                return DecimalConverttoString(this.UPLForFuture);
            }
            set { }
        }

        public decimal UPLForOptions
        {
            get { return _UPLForOptions; }
            set
            {
                if (value == _UPLForOptions)
                    return;
                _UPLForOptions = value;
                Notify("UPLForOptions");
                Notify("UPLForOptionsString");
            }
        }

        public string UPLForOptionsString
        {
            get
            {
                return DecimalConverttoString(this.UPLForOptions);
            }
            set { }
        }

        public decimal OptionValue
        {
            get { return _OptionValue; }
            set
            {
                if (value == _OptionValue)
                    return;
                // Also written by the LongOptionNetMarketValue and ShortOptionNetMarketValue
                // setters; when their rebuilt sum is unchanged, the early return keeps
                // OptionValueString from being raised again.
                _OptionValue = value;
                Notify("OptionValue");
                Notify("OptionValueString");
            }
        }

        public string OptionValueString
        {
            get
            {
                return DecimalConverttoString(this.OptionValue);
            }
            set { }
        }

        public decimal S49
        {
            get { return _S49; }
            set
            {
                if (value == _S49)
                    return;
                // Like the other S-numbered values, this only stores and notifies; no calculation
                // here reads it.
                _S49 = value;
                Notify("S49");
                Notify("S49String");
            }
        }

        public string S49String
        {
            get
            {
                return DecimalConverttoString(this.S49);
            }
            set { }
        }

        public decimal S70
        {
            get { return _S70; }
            set
            {
                if (value == _S70)
                    return;
                _S70 = value;
                Notify("S70");
                Notify("S70String");
            }
        }

        public string S70String
        {
            get
            {
                return DecimalConverttoString(this.S70);
            }
            set { }
        }

        public decimal S71
        {
            get { return _S71; }
            set
            {
                if (value == _S71)
                    return;
                _S71 = value;
                Notify("S71");
                Notify("S71String");
            }
        }

        public string S71String
        {
            get
            {
                return DecimalConverttoString(this.S71);
            }
            set { }
        }

        public decimal S72
        {
            get { return _S72; }
            set
            {
                if (value == _S72)
                    return;
                _S72 = value;
                Notify("S72");
                Notify("S72String");
            }
        }

        public string S72String
        {
            get
            {
                return DecimalConverttoString(this.S72);
            }
            set { }
        }

        public decimal FrozenpPremium
        {
            get { return _FrozenpPremium; }
            set
            {
                if (value == _FrozenpPremium)
                    return;
                _FrozenpPremium = value;
                Notify("FrozenpPremium");
                Notify("FrozenpPremiumString");
            }
        }

        public string FrozenpPremiumString
        {
            get
            {
                return DecimalConverttoString(this.FrozenpPremium);
            }
            set { }
        }

        private decimal _MarginLevel;

        public decimal MarginLevel
        {
            get
            {
                return _MarginLevel;
            }
            set
            {
                if (value == _MarginLevel)
                    return;
                // Only this setter changes MarginLevel; no calculation in this class writes it.
                _MarginLevel = value;
                Notify("MarginLevel");
                Notify("MarginLevelString");
            }
        }

        /// <summary>
        /// Uses "N" formatting regardless of Common.isDecimal. Shows "-" for the missing marker.
        /// </summary>
        public string MarginLevelString
        {
            get
            {
                if (this.MarginLevel == long.MinValue)
                    return "-";
                // "N" uses the current culture's default of two decimals, e.g. 1.5 shows as "1.50"
                // under an English culture.
                return MarginLevel.ToString("N");
            }
            set
            {

            }
        }


        #region 物件定義、初始化、事件

        /// <summary>
        /// Every amount parameter defaults to the missing marker, so a row built with no arguments
        /// shows "-" in those columns.
        /// </summary>
        public MarginData(string accountName = "", string loginID = "", string brokerID = "", string account = "", decimal beginningBalance = long.MinValue, decimal preCredit = long.MinValue, decimal preMortgage = long.MinValue, decimal mortgage = long.MinValue, decimal deposit = long.MinValue, decimal withdraw = long.MinValue, decimal endingBalance = long.MinValue, decimal grossPL = long.MinValue,
            decimal grossOptionPL = long.MinValue, decimal openTradeEquity = long.MinValue, decimal commission = long.MinValue, decimal currMargin = long.MinValue, decimal frozenMargin = long.MinValue, decimal frozenCommission = long.MinValue, decimal optionPremium = long.MinValue, decimal frozenCash = long.MinValue, decimal credit = long.MinValue,
            decimal excessEquity = long.MinValue, decimal reserveBalance = long.MinValue, decimal withdrawQuota = long.MinValue, decimal preMargin = long.MinValue, string currencytoclient = "-", decimal cashIn = long.MinValue, decimal otenpl = long.MinValue)
        {
            // Fields are written directly, not through the setters, so no PropertyChanged is
            // raised and no recalculation runs while the row is built. Example: constructed with
            // endingBalance 500 and openTradeEquity 200, Equity and SumEquity stay at 0 until one
            // of their input setters is assigned a changed value.
            this._AccountName = accountName;
            this._LoginID = loginID;
            this._BrokerID = brokerID;
            this._Account = account;
            this._BeginningBalance = beginningBalance;
            this._PreCredit = preCredit;
            this._PreMortgage = preMortgage;
            this._Mortgage = mortgage;
            this._Deposit = deposit;
            this._Withdraw = withdraw;
            this._EndingBalance = endingBalance;
            this._GrossPL = grossPL;
            this._GrossOptionPL = grossOptionPL;
            this._OpenTradeEquity = openTradeEquity;
            this._Commission = commission;
            this._CurrMargin = currMargin;
            this._FrozenMargin = frozenMargin;
            this._FrozenCommission = frozenCommission;
            this._OptionPremium = optionPremium;
            this._FrozenCash = frozenCash;
            this._Credit = credit;
            this._ExcessEquity = excessEquity;
            this._ReserveBalance = reserveBalance;
            this._WithdrawQuota = withdrawQuota;
            this._PreMargin = preMargin;
            // The client currency defaults to "-" here, not to an empty string.
            this._CurrencyToClient = currencytoclient;
            this._CashIn = cashIn;
            this._OTEnPL = otenpl;
            // The only text field given a fixed value here; _UserName, _Risk, _CurrencyToSystem,
            // _TransactDate, _TransactTime, _ExchangeRate and _CurrencyConversionRate stay null.
            this._AccountType = "";
        }

        #endregion

        #region 金額

        /// <summary>
        /// Raises change notifications for the formatted columns so bindings re-read them all at
        /// once, for example after a bulk update of the backing fields.
        /// </summary>
        public void NotifyAll()
        {
            // Only names are raised; no value changes. Because DecimalConverttoString reads
            // Common.isDecimal at each get, calling this after that setting changes makes the
            // listed formatted columns redraw with the new format.
            this.Notify("BeginningBalanceString");
            this.Notify("PreCreditString");
            this.Notify("PreMortgageString");
            this.Notify("MortgageString");
            this.Notify("DepositString");
            this.Notify("WithdrawString");
            this.Notify("EndingBalanceString");
            this.Notify("GrossPLString");
            this.Notify("GrossOptionPL");
            this.Notify("OpenTradeEquityString");
            this.Notify("OpenTradeEquityFutureString");
            this.Notify("CommissionString");
            this.Notify("CurrMarginString");
            this.Notify("FrozenMarginString");
            this.Notify("FrozenCommissionString");
            this.Notify("OptionPremiumString");
            this.Notify("FrozenCashString");
            this.Notify("CreditString");
            this.Notify("ExcessEquityString");
            this.Notify("ExcessEquity_QueryString");
            this.Notify("ReserveBalanceString");
            this.Notify("WithdrawQuotaString");
            this.Notify("PreMarginString");
            this.Notify("DynamicString");
            this.Notify("Dynamic_QueryString");
            this.Notify("CashInString");
            this.Notify("OTEnPLString");
            this.Notify("NetLiquidityValueString");
            this.Notify("MVOString");
            this.Notify("MVSString");
            this.Notify("DeliveryMarginString");
            this.Notify("PreFundMortgageInString");
            this.Notify("PreFundMortgageOutString");
            this.Notify("FundMortgageInString");
            this.Notify("FundMortgageOutString");
            this.Notify("FundMortgageAvailableString");
            this.Notify("MortgageableFundString");
            this.Notify("SpecProductMarginString");
            this.Notify("SpecProductFrozenMarginString");
            this.Notify("SpecProductCommissionString");
            this.Notify("SpecProductFrozenCommissionString");
            this.Notify("SpecProductPositionProfitString");
            this.Notify("SpecProductCloseProfitString");
            this.Notify("SpecProductPositionProfitByAlgString");
            this.Notify("SpecProductExchangeMarginString");
            this.Notify("ConvertedAccountValueAtMktString");
            this.Notify("NetPLString");
            this.Notify("ExchangeClearinigFeeString");
            this.Notify("UPLForOptionsString");
            this.Notify("ExerciseIncomeString");
            this.Notify("EquityString");
            this.Notify("LongOptionNetMarketValueString");
            this.Notify("ShortOptionNetMarketValueString");
            this.Notify("SumEquityString");
            this.Notify("MarginExcessString");
            this.Notify("AdjustedEquityString");
            this.Notify("MarginDeficitString");
            this.Notify("BrokerageFeeString");
            this.Notify("CashActivityString");
            this.Notify("OptionNetMarketValueString");
            this.Notify("AccountValueAtMarketString");
            this.Notify("InitialMarginRequirementString");
            this.Notify("PreDepositString");
            this.Notify("ExchangeMarginString");
            this.Notify("ExchangeDeliveryMarginString");
            this.Notify("IncomeBalanceString");
            this.Notify("InterestBaseString");
            this.Notify("InterestString");
            this.Notify("DayTradeMarginString");
            this.Notify("EFTXMarginString");
            this.Notify("WithholdPremiunString");
            this.Notify("PreTotalEquityString");
            this.Notify("ToatlRiskInterests_NightString");
            this.Notify("OpenFutureEquity_NightString");
            this.Notify("RiskInterests_NightString");
            this.Notify("FloatProfitByTradeString");
            this.Notify("FloatProfitByDateString");
            this.Notify("SumNetMarketValueString");
            this.Notify("SumMarketValueString");
            this.Notify("BondNetMarketValueString");
            this.Notify("GrossAssetValueString");
            // The upper-case amounts use an underscore before "String"; these texts must match the
            // property names exactly, or bindings ignore the event.
            this.Notify("COMB_BAIL_BALANCE_String");
            this.Notify("SPLIT_MARGIN_String");
            this.Notify("SHORT_BALANCE_String");
            this.Notify("SHPurchaseLimitAmtString");
            this.Notify("SHPurchaseLimitAmtRestString");
            this.Notify("SZPurchaseLimitAmtString");
            this.Notify("SZPurchaseLimitAmtRestString");
            // From here on, the raw names are raised alongside the formatted ones, for bindings
            // that use the raw decimals.
            this.Notify("PnL");
            this.Notify("PnLString");
            this.Notify("TdBSPnL");
            this.Notify("TdBSPnLString");
            this.Notify("EstCommission");
            this.Notify("EstCommissionString");
            this.Notify("StockMarketValue");
            this.Notify("StockMarketValueString");
        }

        #endregion

        #region 計算

        private void CalcExcessEquity()
        {

        }

        public void CalcDynamic()
        {

        }

        private void CalcOTEnPL()
        {

        }

        private void CalcNetLiquidityValue()
        {

        }

        private void CalcMVS()
        {

        }

        private void UpdateRefRisk()
        {

        }

        /// <summary>
        /// Leverage is SumMarketValue divided by Dynamic_Query. Example: 7200 / 3600 = 2. If either
        /// input is missing, or Dynamic_Query is 0, the ratio is set to the missing marker and
        /// shows as "-".
        /// </summary>
        public void CalcMarginLeverageRatio()
        {
            // Exceptions are logged rather than rethrown, so the SumMarketValue setter that calls
            // this cannot fail because of it.
            try
            {
                // The zero check is needed because decimal division by zero throws
                // DivideByZeroException.
                if (this.Dynamic_Query != long.MinValue && this.SumMarketValue != long.MinValue && this.Dynamic_Query != 0)
                {
                    // Assigned through the property, so MarginLeverageRatioString is raised only
                    // when the ratio actually changes.
                    this.MarginLeverageRatio = this.SumMarketValue / this.Dynamic_Query;
                }
                else
                {
                    // The marker makes MarginLeverageRatioString show "-" instead of a number.
                    this.MarginLeverageRatio = long.MinValue;
                }
            }
            catch (Exception ex)
            {
                // On an exception the ratio keeps its previous value; only a log entry at NORMAL
                // level with message and stack trace is written.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Totals the absolute market value of every position in Common.list_all_position that
        /// belongs to this account, converted into CurrencyToSystem. Example: AbsMarketValue 1000
        /// at rate 7.2 plus 500 at rate 1 gives 7700. Assigning the total to SumMarketValue also
        /// recomputes MarginLeverageRatio.
        /// </summary>
        public void CalcSumMarketValue()
        {
            try
            {
                // The running total is kept in CurrencyToSystem units; each position is converted
                // before it is added.
                decimal resultValue = 0;

                // ToList iterates over a copy, so changes to the shared position list during the
                // loop cannot break the enumeration.
                foreach (var data in Common.list_all_position.ToList())
                {
                    // A position belongs to this account when its "BrokerID-Account" key matches
                    // this one exactly, compared as text.
                    if (this.BrokerID + "-" + this.Account == data.BrokerID + "-" + data.Account)
                    {
                        // A position's own ExchangeRate wins. Otherwise the rate is looked up by
                        // the "client/system" currency pair.
                        decimal resultF = 1;
                        // A zero or missing position rate is not used, so the currency lookup runs
                        // instead.
                        if (data.ExchangeRate != long.MinValue && data.ExchangeRate != decimal.Zero)
                        {
                            // Example: a position with ExchangeRate 7.2 uses 7.2 directly,
                            // whatever CurrencyToSystem is.
                            resultF = data.ExchangeRate;
                        }
                        else
                        {
                            // The lookup key is the position's client currency, a slash and this
                            // row's system currency, e.g. "USD/TWD"; the returned text is parsed
                            // on the next line.
                            string rate = Util.GetCurrencyExchangeRate(data.CurrencyToClient + "/" + this.CurrencyToSystem);
                            // If the looked-up rate does not parse, TryParse sets resultF to 0, so
                            // that position adds nothing to the total.
                            decimal.TryParse(rate, out resultF);
                        }

                        // Positions without a market value (long.MinValue) are skipped rather than
                        // treated as zero.
                        if (data.AbsMarketValue != long.MinValue)
                        {
                            resultValue += data.AbsMarketValue * resultF;
                        }
                    }
                }
                // With no matching positions the total is 0, not the missing marker.
                this.SumMarketValue = resultValue;
            }
            catch (Exception ex)
            {
                // A failure leaves SumMarketValue at its previous value, because the assignment is
                // the last step of the try block.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Short/long ratio is SumNetMarketValue divided by Dynamic_Query. Example: -1800 / 3600 =
        /// -0.5. Missing inputs or a zero divisor give the missing marker.
        /// </summary>
        public void CalcShortLongRatio()
        {
            try
            {
                // Same guards as CalcMarginLeverageRatio: both inputs must be present and the
                // divisor non-zero.
                if (this.Dynamic_Query != long.MinValue && this.SumNetMarketValue != long.MinValue && this.Dynamic_Query != 0)
                {
                    // Example: SumNetMarketValue 900 and Dynamic_Query 3600 give 0.25, shown as
                    // "0.25".
                    this.ShortLongRatio = this.SumNetMarketValue / this.Dynamic_Query;
                }
                else
                {
                    this.ShortLongRatio = long.MinValue;
                }
            }
            catch (Exception ex)
            {
                // As with the leverage ratio, a failure is logged and the previous ratio stays.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same walk as CalcSumMarketValue, but it sums each position's SumNetMarketValue. The
        /// result goes to SumNetMarketValue, which then recomputes ShortLongRatio.
        /// </summary>
        public void CalcNetMarketValue()
        {
            try
            {
                // The total starts at 0 and, like the gross sum, is kept in CurrencyToSystem
                // units.
                decimal resultValue = 0;

                // ToList iterates over a copy of the shared list, for the same reason as in
                // CalcSumMarketValue.
                foreach (var data in Common.list_all_position.ToList())
                {
                    // String == compares ordinally and case-sensitively, so "b1-A" and "B1-A"
                    // count as different accounts.
                    if (this.BrokerID + "-" + this.Account == data.BrokerID + "-" + data.Account)
                    {
                        // The same rate choice as in CalcSumMarketValue: a non-zero position rate
                        // first, then the lookup.
                        decimal resultF = 1;
                        if (data.ExchangeRate != long.MinValue && data.ExchangeRate != decimal.Zero)
                        {
                            resultF = data.ExchangeRate;
                        }
                        else
                        {
                            string rate = Util.GetCurrencyExchangeRate(data.CurrencyToClient + "/" + this.CurrencyToSystem);
                            // An unparsable rate becomes 0 and drops that position from the net
                            // total.
                            decimal.TryParse(rate, out resultF);
                        }

                        // Each position's SumNetMarketValue is added as stored, sign included,
                        // whereas the gross sum adds AbsMarketValue. Example: 1000 at rate 1 and
                        // -2800 at rate 1 give -1800.
                        if (data.SumNetMarketValue != long.MinValue)
                        {
                            resultValue += data.SumNetMarketValue * resultF;
                        }
                    }
                }
                // With no matching positions the total is 0, not the missing marker.
                this.SumNetMarketValue = resultValue;
            }
            catch (Exception ex)
            {
                // Logged like the other calculations; SumNetMarketValue keeps its previous value.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 屬性

        /// <summary>
        /// Constant empty text; the setter discards input, so a column bound to it stays blank.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public string ShowAccount
        {
            // The displayed account text is built from both BrokerID and Account.
            get { return Common.GetShowAccount(this.BrokerID, this.Account); }
            set { }
        }

        public string AccountName
        {
            get { return this._AccountName; }
            set
            {
                if (value == this._AccountName)
                    return;
                this._AccountName = value;
                this.Notify("AccountName");
                // ShowAccount is raised as well, so a column bound to it re-reads
                // Common.GetShowAccount.
                this.Notify("ShowAccount");
            }
        }

        public string LoginID
        {
            get { return this._LoginID; }
            set
            {
                if (value == this._LoginID)
                    return;
                this._LoginID = value;
                this.Notify("LoginID");
            }
        }

        public string BrokerID
        {
            get { return this._BrokerID; }
            set
            {
                if (value == this._BrokerID)
                    return;
                this._BrokerID = value;
                // A new BrokerID changes which positions the market value sums match, but they are
                // not recomputed here; call CalcSumMarketValue and CalcNetMarketValue after
                // changing it.
                this.Notify("BrokerID");
            }
        }

        public string Account
        {
            get { return this._Account; }
            set
            {
                if (value == this._Account)
                    return;
                this._Account = value;
                this.Notify("Account");
                // As with BrokerID, a new Account takes effect in the sums only on their next
                // calculation.
                this.Notify("ShowAccount");
            }
        }

        public string UserName
        {
            get { return this._UserName; }
            set
            {
                if (value == this._UserName)
                    return;
                this._UserName = value;
                this.Notify("UserName");
            }
        }

        public decimal BeginningBalance
        {
            get { return this._BeginningBalance; }
            set
            {
                if (value == this._BeginningBalance)
                    return;
                this._BeginningBalance = value;
                // Like most amount setters, only the *String name is raised, so a column must bind
                // to BeginningBalanceString to update.
                this.Notify("BeginningBalanceString");
            }
        }

        public string BeginningBalanceString
        {
            get
            {
                return DecimalConverttoString(_BeginningBalance);
            }
            set { }
        }

        public decimal PreCredit
        {
            get { return this._PreCredit; }
            set
            {
                if (value == this._PreCredit)
                    return;
                this._PreCredit = value;
                this.Notify("PreCreditString");
            }
        }

        public string PreCreditString
        {
            get
            {
                return DecimalConverttoString(_PreCredit);
            }
            set { }
        }

        public decimal PreMortgage
        {
            get
            {
                return this._PreMortgage;
            }
            set
            {
                if (value == this._PreMortgage)
                    return;
                this._PreMortgage = value;
                this.Notify("PreMortgageString");
            }
        }

        public string PreMortgageString
        {
            get
            {
                return DecimalConverttoString(_PreMortgage);
            }
            set { }
        }

        public decimal Mortgage
        {
            get { return this._Mortgage; }
            set
            {
                if (value == this._Mortgage)
                    return;
                this._Mortgage = value;
                this.Notify("MortgageString");
            }
        }

        public string MortgageString
        {
            get
            {
                return DecimalConverttoString(_Mortgage);
            }
            set { }
        }

        public decimal Deposit
        {
            get { return this._Deposit; }
            set
            {
                if (value == this._Deposit)
                    return;
                this._Deposit = value;
                this.Notify("DepositString");
            }
        }

        public string DepositString
        {
            get
            {
                return DecimalConverttoString(_Deposit);
            }
            set { }
        }

        public decimal Withdraw
        {
            get { return this._Withdraw; }
            set
            {
                if (value == this._Withdraw)
                    return;
                this._Withdraw = value;
                this.Notify("WithdrawString");
            }
        }

        public string WithdrawString
        {
            get
            {
                return DecimalConverttoString(_Withdraw);
            }
            set { }
        }

        public decimal EndingBalance
        {
            get { return this._EndingBalance; }
            set
            {
                if (value == this._EndingBalance)
                    return;
                this._EndingBalance = value;
                this.Notify("EndingBalanceString");
                // The field is assigned before the recalculations, because they read the backing
                // fields rather than the incoming value.
                this.CalcDynamic();
                // Example: EndingBalance 1000 with OpenTradeEquity 250 gives Equity 1250; with
                // OpenTradeEquity still the marker it gives 1000.
                this.CalculateEquity();
                // With LongOptionNetMarketValue 300 and ShortOptionNetMarketValue -50 as well,
                // SumEquity becomes 1000 + 250 + 300 - 50 = 1500.
                this.CalculateSumEquity();
            }
        }

        public string EndingBalanceString
        {
            get
            {
                return DecimalConverttoString(_EndingBalance);
            }
            set { }
        }

        public decimal GrossPL
        {
            get { return this._GrossPL; }
            set
            {
                if (value == this._GrossPL)
                    return;
                this._GrossPL = value;
                // GrossPL raises both its formatted and its raw name, unlike BeginningBalance.
                this.Notify("GrossPLString");
                this.Notify("GrossPL");
                this.CalcDynamic();
                this.CalcOTEnPL();
            }
        }

        public string GrossPLString
        {
            get
            {
                return DecimalConverttoString(_GrossPL);
            }
            set { }
        }

        public decimal GrossOptionPL
        {
            get { return this._GrossOptionPL; }
            set
            {
                if (value == this._GrossOptionPL)
                    return;
                this._GrossOptionPL = value;
                this.Notify("GrossOptionPLString");
                this.Notify("GrossOptionPL");
            }
        }

        public string GrossOptionPLString
        {
            get
            {
                return DecimalConverttoString(_GrossOptionPL);
            }
            set { }
        }

        public decimal OpenTradeEquity
        {
            get
            {
                return this._OpenTradeEquity;
            }
            set
            {
                if (value == this._OpenTradeEquity)
                    return;
                this._OpenTradeEquity = value;
                this.Notify("OpenTradeEquity");
                this.Notify("OpenTradeEquityString");
                // OpenTradeEquity feeds both Equity and SumEquity, so both are recomputed here.
                this.CalcDynamic();
                this.CalcOTEnPL();
                this.CalculateEquity();
                this.CalculateSumEquity();
            }
        }

        public string BondNetMarketValueString
        {
            get
            {
                return DecimalConverttoString(_BondNetMarketValue);
            }
            set { }
        }

        public decimal BondNetMarketValue
        {
            get { return _BondNetMarketValue; }
            set
            {
                if (value == this._BondNetMarketValue)
                    return;
                this._BondNetMarketValue = value;
                this.Notify("BondNetMarketValue");
                this.Notify("BondNetMarketValueString");
            }
        }

        public string GrossAssetValueString
        {
            get
            {
                return DecimalConverttoString(_GrossAssetValue);
            }
            set { }
        }

        public decimal GrossAssetValue
        {
            get { return _GrossAssetValue; }
            set
            {
                if (value == this._GrossAssetValue)
                    return;
                this._GrossAssetValue = value;
                this.Notify("GrossAssetValue");
                this.Notify("GrossAssetValueString");
            }
        }

        public decimal SHPurchaseLimitAmt
        {
            get { return this._SHPurchaseLimitAmt; }
            set
            {
                if (value == this._SHPurchaseLimitAmt)
                    return;
                this._SHPurchaseLimitAmt = value;
                this.Notify("SHPurchaseLimitAmt");
                this.Notify("SHPurchaseLimitAmtString");
            }
        }

        public string SHPurchaseLimitAmtString
        {
            get
            {
                // Starts as the marker, so the column reads "-" until a limit arrives.
                return DecimalConverttoString(_SHPurchaseLimitAmt);
            }
            set { }
        }

        public decimal SHPurchaseLimitAmtRest
        {
            get { return this._SHPurchaseLimitAmtRest; }
            set
            {
                if (value == this._SHPurchaseLimitAmtRest)
                    return;
                this._SHPurchaseLimitAmtRest = value;
                this.Notify("SHPurchaseLimitAmtRest");
                this.Notify("SHPurchaseLimitAmtRestString");
            }
        }

        public string SHPurchaseLimitAmtRestString
        {
            get
            {
                return DecimalConverttoString(_SHPurchaseLimitAmtRest);
            }
            set { }
        }

        public decimal SZPurchaseLimitAmt
        {
            get { return this._SZPurchaseLimitAmt; }
            set
            {
                if (value == this._SZPurchaseLimitAmt)
                    return;
                this._SZPurchaseLimitAmt = value;
                this.Notify("SZPurchaseLimitAmt");
                this.Notify("SZPurchaseLimitAmtString");
            }
        }

        public string SZPurchaseLimitAmtString
        {
            get
            {
                return DecimalConverttoString(_SZPurchaseLimitAmt);
            }
            set { }
        }

        public decimal SZPurchaseLimitAmtRest
        {
            get { return this._SZPurchaseLimitAmtRest; }
            set
            {
                if (value == this._SZPurchaseLimitAmtRest)
                    return;
                this._SZPurchaseLimitAmtRest = value;
                this.Notify("SZPurchaseLimitAmtRest");
                this.Notify("SZPurchaseLimitAmtRestString");
            }
        }

        public string SZPurchaseLimitAmtRestString
        {
            get
            {
                return DecimalConverttoString(_SZPurchaseLimitAmtRest);
            }
            set { }
        }

        public decimal StockMarketValue
        {
            get { return _StockMarketValue; }
            set
            {
                if (value == this._StockMarketValue)
                    return;
                this._StockMarketValue = value;
                this.Notify("StockMarketValue");
                this.Notify("StockMarketValueString");
            }
        }

        public string StockMarketValueString
        {
            get
            {
                return DecimalConverttoString(_StockMarketValue);
            }
            set { }
        }

        public string OpenTradeEquityString
        {
            get
            {
                // OpenTradeEquity's formatted twin, placed apart from its property.
                return DecimalConverttoString(_OpenTradeEquity);
            }
            set { }
        }

        public decimal OpenTradeEquityFuture
        {
            get
            {
                return this._OpenTradeEquityFuture;
            }
            set
            {
                if (value == this._OpenTradeEquityFuture)
                    return;
                this._OpenTradeEquityFuture = value;
                this.Notify("OpenTradeEquityFuture");
                this.Notify("OpenTradeEquityFutureString");
                // Unlike OpenTradeEquity, this value does not feed Equity or SumEquity.
                this.CalcDynamic();
                this.CalcOTEnPL();
            }
        }

        public string OpenTradeEquityFutureString
        {
            get
            {
                return DecimalConverttoString(_OpenTradeEquityFuture);
            }
            set { }
        }

        public decimal Commission
        {
            get { return this._Commission; }
            set
            {
                if (value == this._Commission)
                    return;
                this._Commission = value;
                this.Notify("CommissionString");
                this.CalcDynamic();
            }
        }

        public string CommissionString
        {
            get
            {
                return DecimalConverttoString(_Commission);
            }
            set { }
        }

        public decimal CurrMargin
        {
            get { return this._CurrMargin; }
            set
            {
                if (value == this._CurrMargin)
                    return;
                this._CurrMargin = value;
                this.Notify("CurrMarginString");
                this.UpdateRefRisk();
                this.CalcExcessEquity();
            }
        }

        public string CurrMarginString
        {
            get
            {
                return DecimalConverttoString(_CurrMargin);
            }
            set { }
        }

        public decimal UsedMargin
        {
            get { return this._UsedMargin; }
            set
            {
                if (value == this._UsedMargin)
                    return;
                this._UsedMargin = value;
                this.Notify("UsedMarginString");
            }
        }

        public string UsedMarginString
        {
            get
            {
                return DecimalConverttoString(_UsedMargin);
            }
            set { }
        }

        public decimal FrozenMargin
        {
            get { return this._FrozenMargin; }
            set
            {
                if (value == this._FrozenMargin)
                    return;
                this._FrozenMargin = value;
                this.Notify("FrozenMarginString");
                this.CalcExcessEquity();
            }
        }

        public string FrozenMarginString
        {
            get
            {
                return DecimalConverttoString(_FrozenMargin);
            }
            set { }
        }

        public decimal FrozenCommission
        {
            get { return this._FrozenCommission; }
            set
            {
                if (value == this._FrozenCommission)
                    return;
                this._FrozenCommission = value;
                this.Notify("FrozenCommissionString");
                this.CalcExcessEquity();
            }
        }

        public string FrozenCommissionString
        {
            get
            {
                return DecimalConverttoString(_FrozenCommission);
            }
            set { }
        }

        public decimal OptionPremium
        {
            get { return this._OptionPremium; }
            set
            {
                if (value == this._OptionPremium)
                    return;
                this._OptionPremium = value;
                this.Notify("OptionPremiumString");
                this.CalcDynamic();
            }
        }

        public string OptionPremiumString
        {
            get
            {
                return DecimalConverttoString(_OptionPremium);
            }
            set { }
        }

        public decimal FrozenCash
        {
            get { return this._FrozenCash; }
            set
            {
                if (value == this._FrozenCash)
                    return;
                this._FrozenCash = value;
                this.Notify("FrozenCashString");
                this.CalcExcessEquity();
            }
        }

        public string FrozenCashString
        {
            get
            {
                return DecimalConverttoString(_FrozenCash);
            }
            set { }
        }

        public decimal Credit
        {
            get { return this._Credit; }
            set
            {
                if (value == this._Credit)
                    return;
                this._Credit = value;
                this.Notify("CreditString");
                this.CalcExcessEquity();
            }
        }

        public string CreditString
        {
            get
            {
                return DecimalConverttoString(_Credit);
            }
            set { }
        }

        public decimal ExcessEquity
        {
            get { return this._ExcessEquity; }
            set
            {
                if (value == this._ExcessEquity)
                    return;
                this._ExcessEquity = value;
                // Set from outside; raising ExcessEquityString is its only effect.
                this.Notify("ExcessEquityString");
            }
        }

        public string ExcessEquityString
        {
            get
            {
                return DecimalConverttoString(_ExcessEquity);
            }
            set { }
        }

        public decimal ExcessEquity_Query
        {
            get { return this._ExcessEquity_Query; }
            set
            {
                if (value == this._ExcessEquity_Query)
                    return;
                this._ExcessEquity_Query = value;
                // Kept separate from ExcessEquity; nothing here copies one into the other.
                this.Notify("ExcessEquity_QueryString");
            }
        }

        public string ExcessEquity_QueryString
        {
            get
            {
                return DecimalConverttoString(_ExcessEquity_Query);
            }
            set { }
        }

        public decimal ReserveBalance
        {
            get { return this._ReserveBalance; }
            set
            {
                if (value == this._ReserveBalance)
                    return;
                this._ReserveBalance = value;
                this.Notify("ReserveBalanceString");
            }
        }

        public string ReserveBalanceString
        {
            get
            {
                return DecimalConverttoString(_ReserveBalance);
            }
            set { }
        }

        public decimal WithdrawQuota
        {
            get { return this._WithdrawQuota; }
            set
            {
                if (value == this._WithdrawQuota)
                    return;
                this._WithdrawQuota = value;
                this.Notify("WithdrawQuotaString");
            }
        }

        public string WithdrawQuotaString
        {
            get
            {
                return DecimalConverttoString(_WithdrawQuota);
            }
            set { }
        }

        public decimal PreMargin
        {
            get { return this._PreMargin; }
            set
            {
                if (value == this._PreMargin)
                    return;
                this._PreMargin = value;
                this.Notify("PreMarginString");

            }
        }

        public string PreMarginString
        {
            get
            {
                return DecimalConverttoString(_PreMargin);
            }
            set { }
        }

        public decimal Dynamic
        {
            get { return this._Dynamic; }
            set
            {
                if (value == this._Dynamic)
                    return;
                this._Dynamic = value;
                this.Notify("DynamicString");
                // A change in Dynamic is pushed on to the values derived from it.
                this.CalcNetLiquidityValue();
                this.CalcExcessEquity();
            }
        }

        public string DynamicString
        {
            get
            {
                return DecimalConverttoString(_Dynamic);
            }
            set { }
        }

        public decimal Dynamic_Query
        {
            get { return this._Dynamic_Query; }
            set
            {
                if (value == this._Dynamic_Query)
                    return;
                this._Dynamic_Query = value;
                // Changing Dynamic_Query does not recompute the two ratios that divide by it.
                // After changing it, call CalcMarginLeverageRatio and CalcShortLongRatio, because
                // a recomputed sum that comes out unchanged returns early and refreshes nothing.
                this.Notify("Dynamic_QueryString");
            }
        }

        public string Dynamic_QueryString
        {
            get
            {
                return DecimalConverttoString(_Dynamic_Query);
            }
            set { }
        }

        public string Risk
        {
            get { return this._Risk; }
            set
            {
                if (value == this._Risk)
                    return;
                this._Risk = value;
                // Risk has no formatted twin; the raw text is shown.
                this.Notify("Risk");
            }
        }

        public decimal RefRisk
        {
            get { return this._RefRisk; }
            set
            {
                if (value == this._RefRisk)
                    return;
                this._RefRisk = value;
                // Only RefRiskString is raised; a binding to RefRisk itself is not told of the
                // change.
                this.Notify("RefRiskString");
            }
        }

        public string RefRiskString
        {
            // No missing-marker check here: the value is always formatted with three decimals and
            // a "%", so 12.5 shows as "12.500%".
            get { return this._RefRisk.ToString("F3") + "%"; }
            set { }
        }

        public string CurrencyToClient
        {
            get { return this._CurrencyToClient; }
            set
            {
                if (value == this._CurrencyToClient)
                    return;
                this._CurrencyToClient = value;
                // Read at send time by FloatProfitForOptionTrader when CurrencyToSystem is empty.
                this.Notify("CurrencyToClient");
            }
        }

        public string CurrencyToSystem
        {
            get { return this._CurrencyToSystem; }
            set
            {
                if (value == this._CurrencyToSystem)
                    return;
                this._CurrencyToSystem = value;
                // Changing it does not reconvert the market value sums; run CalcSumMarketValue and
                // CalcNetMarketValue afterwards so they use the new target currency.
                this.Notify("CurrencyToSystem");
            }
        }

        public string AccountType
        {
            get { return this._AccountType; }
            set
            {
                if (value == this._AccountType)
                    return;
                this._AccountType = value;
                this.Notify("AccountType");
            }
        }

        public decimal CashIn
        {
            get { return this._CashIn; }
            set
            {
                if (value == this._CashIn)
                    return;
                this._CashIn = value;
                this.Notify("CashInString");
                this.CalcDynamic();
            }
        }

        public string CashInString
        {
            get { return DecimalConverttoString(this._CashIn); }
            set { }
        }

        public decimal OTEnPL
        {
            get { return this._OTEnPL; }
            set
            {
                if (value == this._OTEnPL)
                    return;
                this._OTEnPL = value;
                this.Notify("OTEnPL");
                this.Notify("OTEnPLString");
            }
        }

        public string OTEnPLString
        {
            get
            {
                return DecimalConverttoString(_OTEnPL);
            }
            set { }
        }

        public decimal NetLiquidityValue
        {
            get { return this._NetLiquidityValue; }
            set
            {
                if (value == this._NetLiquidityValue)
                    return;
                this._NetLiquidityValue = value;
                this.Notify("NetLiquidityValueString");
                this.UpdateRefRisk();
            }
        }

        public string NetLiquidityValueString
        {
            get
            {
                return DecimalConverttoString(_NetLiquidityValue);
            }
            set { }
        }

        public decimal MVO
        {
            get { return this._MVO; }
            set
            {
                if (value == this._MVO)
                    return;
                this._MVO = value;
                this.Notify("MVOString");
                // Market value changes are pushed on to the dependent calculations.
                this.CalcNetLiquidityValue();
            }
        }

        public string MVOString
        {
            get
            {
                return DecimalConverttoString(_MVO);
            }
            set { }
        }

        public decimal MVS
        {
            get { return this._MVS; }
            set
            {
                if (value == this._MVS)
                    return;
                this._MVS = value;
                this.Notify("MVSString");
                this.CalcNetLiquidityValue();
                this.CalcDynamic();
            }
        }

        public string MVSString
        {
            get
            {
                return DecimalConverttoString(_MVS);
            }
            set { }
        }

        public decimal DeliveryMargin
        {
            get { return this._DeliveryMargin; }
            set
            {
                if (value == this._DeliveryMargin)
                    return;
                this._DeliveryMargin = value;
                this.Notify("DeliveryMarginString");
                this.CalcExcessEquity();
            }
        }

        public string DeliveryMarginString
        {
            get
            {
                return DecimalConverttoString(_DeliveryMargin);
            }
            set { }
        }

        /// <summary>
        /// The fund mortgage and special product amounts from here down are plain stored values:
        /// each setter raises only its formatted name and triggers no calculation.
        /// </summary>
        public decimal PreFundMortgageIn
        {
            get { return this._PreFundMortgageIn; }
            set
            {
                if (value == this._PreFundMortgageIn)
                    return;
                this._PreFundMortgageIn = value;
                this.Notify("PreFundMortgageInString");
            }
        }

        public decimal PreFundMortgageOut
        {
            get { return this._PreFundMortgageOut; }
            set
            {
                if (value == this._PreFundMortgageOut)
                    return;
                this._PreFundMortgageOut = value;
                this.Notify("PreFundMortgageOutString");
            }
        }

        public decimal FundMortgageIn
        {
            get { return this._FundMortgageIn; }
            set
            {
                if (value == this._FundMortgageIn)
                    return;
                this._FundMortgageIn = value;
                this.Notify("FundMortgageInString");
            }
        }

        public decimal FundMortgageOut
        {
            get { return this._FundMortgageOut; }
            set
            {
                if (value == this._FundMortgageOut)
                    return;
                this._FundMortgageOut = value;
                this.Notify("FundMortgageOutString");
            }
        }

        public decimal FundMortgageAvailable
        {
            get { return this._FundMortgageAvailable; }
            set
            {
                if (value == this._FundMortgageAvailable)
                    return;
                this._FundMortgageAvailable = value;
                this.Notify("FundMortgageAvailableString");
            }
        }

        public decimal MortgageableFund
        {
            get { return this._MortgageableFund; }
            set
            {
                if (value == this._MortgageableFund)
                    return;
                this._MortgageableFund = value;
                this.Notify("MortgageableFundString");
            }
        }

        public decimal SpecProductMargin
        {
            get { return this._SpecProductMargin; }
            set
            {
                if (value == this._SpecProductMargin)
                    return;
                this._SpecProductMargin = value;
                this.Notify("SpecProductMarginString");
            }
        }

        public decimal SpecProductFrozenMargin
        {
            get { return this._SpecProductFrozenMargin; }
            set
            {
                if (value == this._SpecProductFrozenMargin)
                    return;
                this._SpecProductFrozenMargin = value;
                this.Notify("SpecProductFrozenMarginString");
            }
        }

        public decimal SpecProductCommission
        {
            get { return this._SpecProductCommission; }
            set
            {
                if (value == this._SpecProductCommission)
                    return;
                this._SpecProductCommission = value;
                this.Notify("SpecProductCommissionString");
            }
        }

        public decimal SpecProductFrozenCommission
        {
            get { return this._SpecProductFrozenCommission; }
            set
            {
                if (value == this._SpecProductFrozenCommission)
                    return;
                this._SpecProductFrozenCommission = value;
                this.Notify("SpecProductFrozenCommissionString");
            }
        }

        public decimal SpecProductPositionProfit
        {
            get { return this._SpecProductPositionProfit; }
            set
            {
                if (value == this._SpecProductPositionProfit)
                    return;
                this._SpecProductPositionProfit = value;
                this.Notify("SpecProductPositionProfitString");
            }
        }

        public decimal SpecProductCloseProfit
        {
            get { return this._SpecProductCloseProfit; }
            set
            {
                if (value == this._SpecProductCloseProfit)
                    return;
                this._SpecProductCloseProfit = value;
                this.Notify("SpecProductCloseProfitString");
            }
        }

        public decimal SpecProductPositionProfitByAlg
        {
            get { return this._SpecProductPositionProfitByAlg; }
            set
            {
                if (value == this._SpecProductPositionProfitByAlg)
                    return;
                this._SpecProductPositionProfitByAlg = value;
                this.Notify("SpecProductPositionProfitByAlgString");
            }
        }

        public decimal SpecProductExchangeMargin
        {
            get { return this._SpecProductExchangeMargin; }
            set
            {
                if (value == this._SpecProductExchangeMargin)
                    return;
                this._SpecProductExchangeMargin = value;
                this.Notify("SpecProductExchangeMarginString");
            }
        }

        /// <summary>
        /// Formatted twins of the fund mortgage amounts, grouped apart from their properties; each
        /// goes through DecimalConverttoString.
        /// </summary>
        public string PreFundMortgageInString
        {
            get
            {
                return DecimalConverttoString(_PreFundMortgageIn);
            }
            set { }
        }

        public string PreFundMortgageOutString
        {
            get
            {
                return DecimalConverttoString(_PreFundMortgageOut);
            }
            set { }
        }
        public string FundMortgageInString
        {
            get
            {
                return DecimalConverttoString(_FundMortgageIn);
            }
            set { }
        }
        public string FundMortgageOutString
        {
            get
            {
                return DecimalConverttoString(_FundMortgageOut);
            }
            set { }
        }
        public string FundMortgageAvailableString
        {
            get
            {
                return DecimalConverttoString(_FundMortgageAvailable);
            }
            set { }
        }
        public string MortgageableFundString
        {
            get
            {
                return DecimalConverttoString(_MortgageableFund);
            }
            set { }
        }

        /// <summary>
        /// Formatted twins of the special product amounts, formatted the same way.
        /// </summary>
        public string SpecProductMarginString
        {
            get
            {
                return DecimalConverttoString(_SpecProductMargin);
            }
            set { }
        }
        public string SpecProductFrozenMarginString
        {
            get
            {
                return DecimalConverttoString(_SpecProductFrozenMargin);
            }
            set { }
        }
        public string SpecProductCommissionString
        {
            get
            {
                return DecimalConverttoString(_SpecProductCommission);
            }
            set { }
        }
        public string SpecProductFrozenCommissionString
        {
            get
            {
                return DecimalConverttoString(_SpecProductFrozenCommission);
            }
            set { }
        }
        public string SpecProductPositionProfitString
        {
            get
            {
                return DecimalConverttoString(_SpecProductPositionProfit);
            }
            set { }
        }
        public string SpecProductCloseProfitString
        {
            get
            {
                return DecimalConverttoString(_SpecProductCloseProfit);
            }
            set { }
        }
        public string SpecProductPositionProfitByAlgString
        {
            get
            {
                return DecimalConverttoString(_SpecProductPositionProfitByAlg);
            }
            set { }
        }

        public string SpecProductExchangeMarginString
        {
            get
            {
                return DecimalConverttoString(_SpecProductExchangeMargin);
            }
            set { }
        }

        public Visibility MultipleCurrencyVisibility
        {
            get { return this._MultipleCurrencyVisibility; }
            set
            {
                if (value == this._MultipleCurrencyVisibility)
                    return;
                this._MultipleCurrencyVisibility = value;
                this.Notify("MultipleCurrencyVisibility");
            }
        }

        public BitmapImage ExpandImage
        {
            get { return this._ExpandImage; }
            set
            {
                // BitmapImage does not overload ==, so this compares references: assigning a
                // different object with the same picture still notifies.
                if (value == this._ExpandImage)
                    return;
                this._ExpandImage = value;
                this.Notify("ExpandImage");
            }
        }

        public string TransactDate
        {
            get { return this._TransactDate; }
            set
            {
                if (value == this._TransactDate)
                    return;
                this._TransactDate = value;
                this.Notify("TransactDate");
            }
        }

        public string ExchangeRate
        {
            get { return this._ExchangeRate; }
            set
            {
                if (value == this._ExchangeRate)
                    return;
                this._ExchangeRate = value;
                // Text only; it is not parsed, and it is not the rate used by the market value
                // sums.
                this.Notify("ExchangeRate");
            }
        }

        public string CurrencyConversionRate
        {
            get { return this._CurrencyConversionRate; }
            set
            {
                if (value == this._CurrencyConversionRate)
                    return;
                this._CurrencyConversionRate = value;
                this.Notify("CurrencyConversionRate");
            }
        }

        public string TransactTime
        {
            get { return this._TransactTime; }
            set
            {
                if (value == this._TransactTime)
                    return;
                this._TransactTime = value;
                this.Notify("TransactTime");
            }
        }
        public string OB
        {
            get { return this._OB; }
            set
            {
                if (value == this._OB)
                    return;
                this._OB = value;
                this.Notify("OB");
                // OBString is raised too, because its label is derived from OB at read time.
                this.Notify("OBString");
            }
        }

        /// <summary>
        /// The label comes from the "MarginTC.k86.&lt;OB&gt;" resource. If that resource is empty,
        /// codes "1" and "2" fall back to fixed text; any other code gives an empty string.
        /// </summary>
        public string OBString
        {
            get
            {
                // The resource is looked up at each read, with "" as the default argument, so the
                // label follows whatever resources are loaded when a binding re-reads it.
                string resStr = I4Framework.Func.GetResource("MarginTC.k86." + this.OB, "").ToString();
                // Null or empty text from the resource is what lets the fixed fallback below
                // apply.
                if (string.IsNullOrEmpty(resStr))
                {
                    if (this.OB == "1")
                    {
                        resStr = "國外";
                    }
                    else if (this.OB == "2")
                    {
                        resStr = "國內";
                    }
                }

                return resStr;
            }
            set { }
        }

        public decimal ConvertedAccountValueAtMkt
        {
            get { return this._ConvertedAccountValueAtMkt; }
            set
            {
                if (value == this._ConvertedAccountValueAtMkt)
                    return;
                this._ConvertedAccountValueAtMkt = value;
                this.Notify("ConvertedAccountValueAtMktString");
            }
        }
        // 逐檔試撮2017/10/20
        public decimal NetPL
        {
            get { return this._NetPL; }
            set
            {
                if (value == this._NetPL)
                    return;
                this._NetPL = value;
                this.Notify("NetPLString");
            }
        }
        public decimal ExchangeClearinigFee
        {
            get { return this._ExchangeClearinigFee; }
            set
            {
                if (value == this._ExchangeClearinigFee)
                    return;
                this._ExchangeClearinigFee = value;
                this.Notify("ExchangeClearinigFeeString");
            }
        }
        public decimal ExerciseIncome
        {
            get { return this._ExerciseIncome; }
            set
            {
                if (value == this._ExerciseIncome)
                    return;
                this._ExerciseIncome = value;
                this.Notify("ExerciseIncomeString");
            }
        }
        public decimal Equity
        {
            get { return this._Equity; }
            set
            {
                if (value == this._Equity)
                    return;
                this._Equity = value;
                // Also written by CalculateEquity from the EndingBalance and OpenTradeEquity
                // setters.
                this.Notify("EquityString");
            }
        }
        public decimal LongOptionNetMarketValue
        {
            get { return this._LongOptionNetMarketValue; }
            set
            {
                if (value == this._LongOptionNetMarketValue)
                    return;
                this._LongOptionNetMarketValue = value;

                this.Notify("LongOptionNetMarketValueString");
                // SumEquity is recomputed before OptionValue; both read only the backing fields,
                // so the order does not change the results.
                this.CalculateSumEquity();

                // OptionValue is rebuilt from both sides, with a missing side counted as 0.
                // Example: long 300 and short missing gives 300. When both are missing the result
                // is 0, not the marker.
                decimal optionValue = 0;
                if (this._LongOptionNetMarketValue != long.MinValue)
                    optionValue += this._LongOptionNetMarketValue;
                if (this._ShortOptionNetMarketValue != long.MinValue)
                    optionValue += this._ShortOptionNetMarketValue;
                // Goes through the OptionValue setter, which raises OptionValue and
                // OptionValueString only if the sum changed. Example: long 300 with short -120
                // gives 180.
                this.OptionValue = optionValue;
            }
        }
        public decimal ShortOptionNetMarketValue
        {
            get { return this._ShortOptionNetMarketValue; }
            set
            {
                if (value == this._ShortOptionNetMarketValue)
                    return;
                this._ShortOptionNetMarketValue = value;

                this.Notify("ShortOptionNetMarketValueString");
                this.CalculateSumEquity();

                // Same rebuild as in LongOptionNetMarketValue, so OptionValue stays consistent
                // whichever side changes.
                decimal optionValue = 0;
                if (this._LongOptionNetMarketValue != long.MinValue)
                    optionValue += this._LongOptionNetMarketValue;
                if (this._ShortOptionNetMarketValue != long.MinValue)
                    optionValue += this._ShortOptionNetMarketValue;
                this.OptionValue = optionValue;
            }
        }
        public decimal SumEquity
        {
            get { return this._SumEquity; }
            set
            {
                if (value == this._SumEquity)
                    return;
                this._SumEquity = value;
                // Also written by CalculateSumEquity; only SumEquityString is raised.
                this.Notify("SumEquityString");
            }
        }
        public decimal MarginExcess
        {
            get { return this._MarginExcess; }
            set
            {
                if (value == this._MarginExcess)
                    return;
                this._MarginExcess = value;
                this.Notify("MarginExcessString");
            }
        }
        public decimal AdjustedEquity
        {
            get { return this._AdjustedEquity; }
            set
            {
                if (value == this._AdjustedEquity)
                    return;
                this._AdjustedEquity = value;
                this.Notify("AdjustedEquityString");
            }
        }
        public decimal MarginDeficit
        {
            get { return this._MarginDeficit; }
            set
            {
                if (value == this._MarginDeficit)
                    return;
                this._MarginDeficit = value;
                this.Notify("MarginDeficitString");
            }
        }
        public decimal BrokerageFee
        {
            get { return this._BrokerageFee; }
            set
            {
                if (value == this._BrokerageFee)
                    return;
                this._BrokerageFee = value;
                this.Notify("BrokerageFeeString");
            }
        }
        public decimal CashActivity
        {
            get { return this._CashActivity; }
            set
            {
                if (value == this._CashActivity)
                    return;
                this._CashActivity = value;
                this.Notify("CashActivityString");
            }
        }
        public decimal OptionNetMarketValue
        {
            get { return this._OptionNetMarketValue; }
            set
            {
                if (value == this._OptionNetMarketValue)
                    return;
                this._OptionNetMarketValue = value;
                this.Notify("OptionNetMarketValueString");
            }
        }
        public decimal AccountValueAtMarket
        {
            get { return this._AccountValueAtMarket; }
            set
            {
                if (value == this._AccountValueAtMarket)
                    return;
                this._AccountValueAtMarket = value;
                this.Notify("AccountValueAtMarketString");
            }
        }
        public decimal InitialMarginRequirement
        {
            get { return this._InitialMarginRequirement; }
            set
            {
                if (value == this._InitialMarginRequirement)
                    return;
                this._InitialMarginRequirement = value;
                this.Notify("InitialMarginRequirementString");
            }
        }
        public decimal PreDeposit
        {
            get { return this._PreDeposit; }
            set
            {
                if (value == this._PreDeposit)
                    return;
                this._PreDeposit = value;
                this.Notify("PreDepositString");
            }
        }
        public decimal ExchangeMargin
        {
            get { return this._ExchangeMargin; }
            set
            {
                if (value == this._ExchangeMargin)
                    return;
                this._ExchangeMargin = value;
                this.Notify("ExchangeMarginString");
            }
        }
        public decimal ExchangeDeliveryMargin
        {
            get { return this._ExchangeDeliveryMargin; }
            set
            {
                if (value == this._ExchangeDeliveryMargin)
                    return;
                this._ExchangeDeliveryMargin = value;
                this.Notify("ExchangeDeliveryMarginString");
            }
        }
        public decimal IncomeBalance
        {
            get { return this._IncomeBalance; }
            set
            {
                if (value == this._IncomeBalance)
                    return;
                this._IncomeBalance = value;
                this.Notify("IncomeBalanceString");
            }
        }
        public decimal InterestBase
        {
            get { return this._InterestBase; }
            set
            {
                if (value == this._InterestBase)
                    return;
                this._InterestBase = value;
                this.Notify("InterestBaseString");
            }
        }
        public decimal Interest
        {
            get { return this._Interest; }
            set
            {
                if (value == this._Interest)
                    return;
                this._Interest = value;
                this.Notify("InterestString");
            }
        }
        public decimal DayTradeMargin
        {
            get { return this._DayTradeMargin; }
            set
            {
                if (value == this._DayTradeMargin)
                    return;
                this._DayTradeMargin = value;
                this.Notify("DayTradeMarginString");
            }
        }
        public decimal EFTXMargin
        {
            get { return this._EFTXMargin; }
            set
            {
                if (value == this._EFTXMargin)
                    return;
                this._EFTXMargin = value;
                this.Notify("EFTXMarginString");
            }
        }


        public decimal WithholdPremiun
        {
            get
            {
                return _WithholdPremiun;
            }
            set
            {
                if (value == this._WithholdPremiun)
                    return;
                this._WithholdPremiun = value;
                this.Notify("WithholdPremiunString");
            }
        }

        public decimal PreTotalEquity
        {
            get
            {
                return _PreTotalEquity;
            }
            set
            {
                if (value == this._PreTotalEquity)
                    return;
                this._PreTotalEquity = value;
                this.Notify("PreTotalEquityString");
            }
        }

        public decimal ToatlRiskInterests_Night
        {
            get
            {
                return _ToatlRiskInterests_Night;
            }
            set
            {
                if (value == this._ToatlRiskInterests_Night)
                    return;
                this._ToatlRiskInterests_Night = value;
                this.Notify("ToatlRiskInterests_NightString");
            }
        }

        public decimal OpenFutureEquity_Night
        {
            get
            {
                return _OpenFutureEquity_Night;
            }
            set
            {
                if (value == this._OpenFutureEquity_Night)
                    return;
                this._OpenFutureEquity_Night = value;
                this.Notify("OpenFutureEquity_NightString");
            }
        }

        public decimal RiskInterests_Night
        {
            get
            {
                return _RiskInterests_Night;
            }
            set
            {
                if (value == this._RiskInterests_Night)
                    return;
                this._RiskInterests_Night = value;
                this.Notify("RiskInterests_NightString");
            }
        }


        public decimal MaintenanceMarginRequirement
        {
            get
            {
                return _MaintenanceMarginRequirement;
            }
            set
            {
                if (value == this._MaintenanceMarginRequirement)
                    return;
                this._MaintenanceMarginRequirement = value;
                // Only the raw name is raised; this value has no formatted twin.
                this.Notify("MaintenanceMarginRequirement");
            }
        }
        public decimal MsgTotalEquity
        {
            get
            {
                return _MsgTotalEquity;
            }
            set
            {
                if (value == this._MsgTotalEquity)
                    return;
                this._MsgTotalEquity = value;
                // Raw name only, as for MaintenanceMarginRequirement.
                this.Notify("MsgTotalEquity");
            }
        }
        public decimal AvailableAmount
        {
            get
            {
                return _AvailableAmount;
            }
            set
            {
                if (value == this._AvailableAmount)
                    return;
                this._AvailableAmount = value;
                this.Notify("AvailableAmount");
                this.Notify("AvailableAmountString");
            }
        }
        public decimal RiskRate
        {
            get
            {
                return _RiskRate;
            }
            set
            {
                if (value == this._RiskRate)
                    return;
                this._RiskRate = value;
                this.Notify("RiskRate");
                // RiskRateString is raised with the raw name; its text is the stored fraction
                // times 100.
                this.Notify("RiskRateString");
            }
        }
        public decimal RiskPct
        {
            get
            {
                return _RiskPct;
            }
            set
            {
                if (value == this._RiskPct)
                    return;
                this._RiskPct = value;
                this.Notify("RiskPct");
                this.Notify("RiskPctString");
            }
        }

        public decimal ShortLongRatio
        {
            get { return this._ShortLongRatio; }
            set
            {
                if (value == this._ShortLongRatio)
                    return;
                this._ShortLongRatio = value;
                // Set by CalcShortLongRatio; only the formatted name is raised.
                this.Notify("ShortLongRatioString");
            }
        }

        public decimal MarginLeverageRatio
        {
            get { return this._MarginLeverageRatio; }
            set
            {
                if (value == this._MarginLeverageRatio)
                    return;
                this._MarginLeverageRatio = value;
                this.Notify("MarginLeverageRatioString");
            }
        }

        public decimal SumMarketValue
        {
            get { return this._SumMarketValue; }
            set
            {
                if (value == this._SumMarketValue)
                    return;
                this._SumMarketValue = value;
                this.Notify("SumMarketValueString");
                // Leverage depends on this sum, so it is refreshed whenever the sum changes.
                this.CalcMarginLeverageRatio();
            }
        }

        public decimal SumNetMarketValue
        {
            get { return this._SumNetMarketValue; }
            set
            {
                if (value == this._SumNetMarketValue)
                    return;
                this._SumNetMarketValue = value;
                this.Notify("SumNetMarketValueString");
                // The short/long ratio depends on this sum, so it is refreshed whenever the sum
                // changes.
                this.CalcShortLongRatio();
            }
        }

        public decimal FloatProfitByTrade
        {
            get { return this._FloatProfitByTrade ;}
            set
            {
                if (value == this._FloatProfitByTrade)
                    return;
                this._FloatProfitByTrade = value;
                // Both names are raised, and NotifyAll raises FloatProfitByTradeString as well.
                this.Notify("FloatProfitByTradeString");
                this.Notify("FloatProfitByTrade");
            }
        }

        public decimal FloatProfitByDate
        {
            get { return this._FloatProfitByDate;  }
            set
            {
                if (value == this._FloatProfitByDate)
                    return;
                this._FloatProfitByDate = value;
                this.Notify("FloatProfitByDateString");
                this.Notify("FloatProfitByDate");
            }
        }

        public string FloatProfitByTradeString
        {
            get { return DecimalConverttoString(_FloatProfitByTrade); }
            set { }
        }

        public string FloatProfitByDateString
        {
            get { return DecimalConverttoString(_FloatProfitByDate); }
            set { }
        }

        /// <summary>
        /// Stores the option trader's floating profit. Whenever the value changes, it also sends it
        /// to the order manager keyed by broker and account.
        /// </summary>
        public decimal FloatProfitForOptionTrader
        {
            get { return this._FloatProfitForOptionTrader; }
            set
            {
                if (value == this._FloatProfitForOptionTrader)
                    return;
                this._FloatProfitForOptionTrader = value;
                // The value is kept even when the account identity is blank; only the message is
                // suppressed.
                if (this.Account == "" || this.BrokerID == "")
                    return;
                // Built fresh for each send, so the receiver does not share a list with this row.
                List<string> messageList = new List<string>();
                string currency = this.CurrencyToSystem;
                // When no system currency is set, the client currency is used for the message key.
                if (currency == "")
                {
                    currency = this.CurrencyToClient;
                }
                // The message holds three entries in this order: "BrokerID-Account-Currency", the
                // profit as text, and "BrokerID-Account". The receiver of
                // "OrderManager_ChangeAccountPositionPL" reads them by position.
                messageList.Add(this.BrokerID + "-" + this.Account + "-" + currency);
                // The missing marker is sent as its raw number; it is not converted to "-".
                messageList.Add(this._FloatProfitForOptionTrader.ToString());
                // Example: BrokerID "F1", Account "123", CurrencyToSystem "USD" and profit 250
                // give the entries "F1-123-USD", "250" and "F1-123".
                messageList.Add(this.BrokerID + "-" + this.Account);
                // Sent as a TOOL message. No PropertyChanged is raised for this property, so the
                // message is its only outward effect.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.TOOL, messageList, "OrderManager_ChangeAccountPositionPL");
            }
        }


        public string ConvertedAccountValueAtMktString
        {
            get
            {
                return DecimalConverttoString(_ConvertedAccountValueAtMkt);
            }
            set { }
        }
        // 逐檔試撮2017/10/20
        public string NetPLString
        {
            get { return DecimalConverttoString(_NetPL); }
            set { }
        }
        public string ExchangeClearinigFeeString
        {
            get
            {
                return DecimalConverttoString(_ExchangeClearinigFee);
            }
            set { }
        }
        public string ExerciseIncomeString
        {
            get
            {
                return DecimalConverttoString(_ExerciseIncome);
            }
            set { }
        }
        public string EquityString
        {
            get { return DecimalConverttoString(_Equity); }
            set { }
        }
        public string LongOptionNetMarketValueString
        {
            get
            {
                return DecimalConverttoString(_LongOptionNetMarketValue);
            }
            set { }
        }
        public string ShortOptionNetMarketValueString
        {
            get
            {
                return DecimalConverttoString(_ShortOptionNetMarketValue);
            }
            set { }
        }
        public string SumEquityString
        {
            get { return DecimalConverttoString(_SumEquity); }
            set { }
        }
        public string MarginExcessString
        {
            get
            {
                return DecimalConverttoString(_MarginExcess);
            }
            set { }
        }
        public string AdjustedEquityString
        {
            get
            {
                return DecimalConverttoString(_AdjustedEquity);
            }
            set { }
        }
        public string MarginDeficitString
        {
            get
            {
                return DecimalConverttoString(_MarginDeficit);
            }
            set { }
        }
        public string BrokerageFeeString
        {
            get
            {
                return DecimalConverttoString(_BrokerageFee);
            }
            set { }
        }
        public string CashActivityString
        {
            get
            {
                return DecimalConverttoString(_CashActivity);
            }
            set { }
        }
        public string OptionNetMarketValueString
        {
            get
            {
                return DecimalConverttoString(_OptionNetMarketValue);
            }
            set { }
        }
        public string AccountValueAtMarketString
        {
            get
            {
                return DecimalConverttoString(_AccountValueAtMarket);
            }
            set { }
        }
        public string InitialMarginRequirementString
        {
            get
            {
                return DecimalConverttoString(_InitialMarginRequirement);
            }
            set { }
        }
        public string PreDepositString
        {
            get { return DecimalConverttoString(_PreDeposit); }
            set { }
        }
        public string ExchangeMarginString
        {
            get
            {
                return DecimalConverttoString(_ExchangeMargin);
            }
            set { }
        }
        public string ExchangeDeliveryMarginString
        {
            get
            {
                return DecimalConverttoString(_ExchangeDeliveryMargin);
            }
            set { }
        }
        public string IncomeBalanceString
        {
            get
            {
                return DecimalConverttoString(_IncomeBalance);
            }
            set { }
        }
        public string InterestBaseString
        {
            get
            {
                return DecimalConverttoString(_InterestBase);
            }
            set { }
        }
        public string InterestString
        {
            get
            {
                return DecimalConverttoString(_Interest);
            }
            set { }
        }
        public string DayTradeMarginString
        {
            get { return DecimalConverttoString(_DayTradeMargin); }
            set { }
        }
        public string EFTXMarginString
        {
            get { return DecimalConverttoString(_EFTXMargin); }
            set { }
        }

        public string WithholdPremiunString
        {
            get
            {
                return DecimalConverttoString(_WithholdPremiun);
            }
            set { }
        }

        public string PreTotalEquityString
        {
            get
            {
                return DecimalConverttoString(_PreTotalEquity);
            }
            set { }
        }

        public string ToatlRiskInterests_NightString
        {
            get
            {
                return DecimalConverttoString(_ToatlRiskInterests_Night);
            }
            set { }
        }

        public string OpenFutureEquity_NightString
        {
            get
            {
                return DecimalConverttoString(_OpenFutureEquity_Night);
            }
            set { }
        }

        public string RiskInterests_NightString
        {
            get
            {
                return DecimalConverttoString(_RiskInterests_Night);
            }
            set { }
        }

        /// <summary>
        /// Ratios ignore Common.isDecimal and always use "N" formatting.
        /// </summary>
        public string ShortLongRatioString
        {
            get
            {
                // Negative ratios keep their sign, e.g. -0.5 shows as "-0.50" under an English
                // culture.
                if (this._ShortLongRatio != long.MinValue)
                {
                    return this._ShortLongRatio.ToString("N");
                }
                else
                {
                    return "-";
                }
            }
            set { }
        }

        public string MarginLeverageRatioString
        {
            get
            {
                if (this._MarginLeverageRatio != long.MinValue)
                {
                    // Example: a leverage of 2 shows as "2.00".
                    return this._MarginLeverageRatio.ToString("N");
                }
                else
                {
                    return "-";
                }
            }
            set { }
        }

        public string SumMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumMarketValue);
            }
            set { }
        }

        public string SumNetMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumNetMarketValue);
            }
            set { }
        }


        public string AvailableAmountString
        {
            get
            {
                return DecimalConverttoString(_AvailableAmount);
            }
            set { }
        }
        /// <summary>
        /// RiskRate is stored as a fraction and shown as a percentage with two decimals. Example:
        /// 0.1234 shows as "12.34%".
        /// </summary>
        public string RiskRateString
        {
            get
            {
                if (this.RiskRate == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    return (Common.Normalize(this.RiskRate * 100)).ToString("F2") + "%";
                }
            }
            set { }
        }
        /// <summary>
        /// Same scaling as RiskRateString: 0.05 shows as "5.00%".
        /// </summary>
        public string RiskPctString
        {
            get
            {
                if (this.RiskPct == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    return (Common.Normalize(this.RiskPct * 100)).ToString("F2") + "%";
                }
            }
            set { }
        }

        /// <summary>
        /// Formats an amount for display. The long.MinValue marker means "no value" and shows as
        /// "-". When Common.isDecimal is "1", amounts have no decimal places ("N0", so 1234.56
        /// shows as "1,235"). Otherwise "N" uses the current culture's default of two decimals
        /// ("1,234.56").
        /// </summary>
        public string DecimalConverttoString(Decimal deci)
        {
            // The marker check comes first, so "-" is returned whatever Common.isDecimal holds.
            if (deci == long.MinValue)
                return "-";
            // Read at each call; any value other than "1" falls to the "N" branch.
            if (Common.isDecimal == "1")
            {
                return deci.ToString("N0");
            }
            else
            {
                return deci.ToString("N");
            }

        }

        /// <summary>
        /// Equity is EndingBalance plus OpenTradeEquity, with a missing side counted as 0. Example:
        /// 500 and missing gives 500. Only when both are missing is Equity set to the marker.
        /// </summary>
        private void CalculateEquity()
        {
            // The zeroed copies feed the sum, so a missing side adds nothing.
            decimal endingBalance = this._EndingBalance == long.MinValue ? 0 : this._EndingBalance;
            decimal openTradeEquity = this._OpenTradeEquity == long.MinValue ? 0 : this._OpenTradeEquity;

            // Presence is tested on the fields themselves, because a real 0 must still count as
            // set. Example: EndingBalance 0 and OpenTradeEquity missing give Equity 0, not the
            // marker.
            bool isSetendingBalance = (this._EndingBalance == long.MinValue ? false : true);
            bool isSetopenTradeEquity = (this._OpenTradeEquity == long.MinValue ? false : true);

            if (!isSetendingBalance && !isSetopenTradeEquity)
            {
                // Assigned through the property, so EquityString is raised and then shows "-".
                this.Equity = long.MinValue;
                return;
            }

            this.Equity = openTradeEquity + endingBalance;
        }

        /// <summary>
        /// SumEquity adds EndingBalance, OpenTradeEquity and both option net market values, with
        /// missing parts counted as 0. Example: 500 + 200 + 300 + (-100) = 900. It becomes the
        /// marker only when all four are missing.
        /// </summary>
        private void CalculateSumEquity()
        {
            decimal endingBalance = this._EndingBalance == long.MinValue ? 0 : this._EndingBalance;
            decimal openTradeEquity = this._OpenTradeEquity == long.MinValue ? 0 : this._OpenTradeEquity;
            bool isSetendingBalance = (this._EndingBalance == long.MinValue ? false : true);
            bool isSetopenTradeEquity = (this._OpenTradeEquity == long.MinValue ? false : true);

            // The option values start at 0 rather than the marker, so they count as set unless
            // explicitly given the marker; SumEquity becomes the marker only after all four inputs
            // hold it.
            decimal longOptionNetMarketValue = this._LongOptionNetMarketValue == long.MinValue ? 0 : this._LongOptionNetMarketValue;
            decimal shortOptionNetMarketValue = this._ShortOptionNetMarketValue == long.MinValue ? 0 : this._ShortOptionNetMarketValue;
            bool isSetlongOptionNetMarketValue = (this._LongOptionNetMarketValue == long.MinValue ? false : true);
            bool isSetshortOptionNetMarketValue = (this._ShortOptionNetMarketValue == long.MinValue ? false : true);

            if (!isSetendingBalance && !isSetopenTradeEquity && !isSetlongOptionNetMarketValue && !isSetshortOptionNetMarketValue)
            {
                // The marker goes through the setter, so SumEquityString shows "-".
                this.SumEquity = long.MinValue;
                return;
            }

            // Example: EndingBalance missing, OpenTradeEquity 200 and both option values 0 give
            // 200.
            this.SumEquity = openTradeEquity + endingBalance + longOptionNetMarketValue + shortOptionNetMarketValue;
        }


        #endregion

        #region ComboBox
        /* 來產生detali */
        private ObservableCollection<MarginData> _DetailData = new ObservableCollection<MarginData>();
        /// <summary>
        /// Child rows shown under this row when it is expanded; each detail is itself a MarginData.
        /// </summary>
        public ObservableCollection<MarginData> DetailData
        {
            get { return this._DetailData; }
            set
            {
                // Replacing the collection raises DetailData; items added to or removed from the
                // current collection are reported by ObservableCollection itself.
                if (value == this._DetailData)
                    return;
                this._DetailData = value;
                this.Notify("DetailData");
            }
        }


        public bool ChkStatus
        {
            get { return this._ChkStatus; }
            set
            {
                if (value == this._ChkStatus)
                    return;
                this._ChkStatus = value;
                // Raised under its own name; there is no formatted twin.
                this.Notify("ChkStatus");
            }
        }
        #endregion
    }
}
