/*
 * Holds one account's row in a group order box: its identity, position, enable flags and the
 * multiplier that turns the box's total quantity into this account's order quantity. Each setter
 * stores a changed value and raises PropertyChanged so bound WPF controls refresh, and several
 * setters also announce derived display properties. Changing a multiplier runs CalcOrderQty, which
 * reads the current total from whichever of view or viewLite is set and writes OrderQty. OrderQty
 * and Enable changes then call back into that same view to refresh the group totals. These
 * callbacks do nothing until one of the two view fields is assigned.
 */
using FlashOrderBox;
using FlashOrderBox.Views;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace FlashOrderBox.DataModels
{
    public class AccountData : INotifyPropertyChanged
    {
        #region Notify UI
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property only when a handler is attached; the name
        /// must match the bound property exactly, or the UI will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// Full and lite hosting views. Code below checks view first and falls back to viewLite
        /// only when view is null, so when both are set only view receives callbacks.
        /// </summary>
        public FlashOrderBoxView view;
        public FlashOrderBoxLite viewLite;
        ////////////////////////////////////////////////////////////////////////////////
        #region 宣告變數
        /// <summary>
        /// 宣告成員變數
        /// </summary>
        private GrpAcctOrdTypeType _GrpAcctOrdType = GrpAcctOrdTypeType.Lot;
        /// <summary>
        /// Compared as text in CalcOrderQty: "2" takes the reverse-selection branch and every other
        /// value takes the forward branch.
        /// </summary>
        private string _MultiplierType = "1";
        private string _BrokerID = ""; //券商代號
        private string _Account = ""; //帳號
        private string _AccountName = ""; //帳號
        private string _Group = ""; //群組
        private string _AccountType = ""; //帳號類型
        private int _OrderQty = 1; //委託量
        private int _NetPos = 0; //淨部位
        private int _NetQty = 0; //下單餘額(有些券商沒有)
        private Boolean _TradingEnable = true;  //下單是否可下
        private Boolean _ShortSell = false;  //可下放空單
        /// <summary>
        /// Enable and IsEnabled are separate flags, and only Enable triggers a group-total refresh
        /// in the view.
        /// </summary>
        private Boolean _Enable = true; //可使用
        private Boolean _IsEnabled = true; //可使用
        /// <summary>
        /// There are two multiplier sets. The int trio is used by the forward branch of
        /// CalcOrderQty and by the lite view, and the decimal trio with suffix 2 is used by the
        /// reverse branch.
        /// </summary>
        private int _QtyOrMultiplier = 1;
        private int _QtyOrMultiplierIncrement = 1;
        private int _QtyOrMultiplierMin = 1;
        private decimal _QtyOrMultiplier2 = 1.00M;
        private decimal _QtyOrMultiplierIncrement2 = 0.01M;
        private decimal _QtyOrMultiplierMin2 = 0.01M;
        /// <summary>
        /// Chooses the rounding in the reverse branch of CalcOrderQty: 0 rounds half away from
        /// zero, 1 floors and 2 ceils.
        /// </summary>
        private int _Accuracy = 0;
        /// <summary>
        /// 建構子
        /// </summary>
        public AccountData(string brokerid, string account, string accountName, string type, decimal qtyOrMultiplier, GrpAcctOrdTypeType grpAcctOrdType, int accuracy, string multiplierType)
        {
            this._BrokerID = brokerid;
            this._Account = account;
            this._AccountName = accountName;
            this._AccountType = type;
            this._GrpAcctOrdType = grpAcctOrdType;
            this._MultiplierType = multiplierType;
            // Both multiplier fields start from the same argument. The int copy truncates toward
            // zero, so 2.7 becomes 2 here while QtyOrMultiplier2 keeps 2.7. Fields are assigned
            // directly, so no notifications and no CalcOrderQty run during construction.
            this._QtyOrMultiplier = (int)qtyOrMultiplier;
            this._QtyOrMultiplier2 = qtyOrMultiplier;
            this._Accuracy = accuracy;
        }
        #endregion

        #region UI作業
        /// <summary>
        /// 跟UI的分隔線,由於不知道怎麼設定GridRow的Header為一行空白
        /// </summary>
        public string RowTitle
        {
            // Always returns an empty string and the setter discards its input, which gives the
            // grid a blank row header.
            get
            {
                var result = "";
                return result;

            }
            set { }
        }

        /// <summary>
        /// 群組方式
        /// </summary>
        public GrpAcctOrdTypeType GrpAcctOrdType
        {
            set
            {
                // Both visibility properties are derived from this value, so they are announced
                // along with it.
                if (this._GrpAcctOrdType != value)
                {
                    this._GrpAcctOrdType = value;
                    Notify("GrpAcctOrdType");
                    Notify("VisibilityOrderQtyInput");
                    Notify("VisibilityOrderQtyText");
                }
            }
            get { return this._GrpAcctOrdType; }
        }

        /// <summary>
        /// 群下單方式：正選、反選
        /// </summary>
        public string MultiplierType
        {
            set
            {
                // The visibility properties are also announced here, although their getters read
                // only the order-type field.
                if (this._MultiplierType != value)
                {
                    this._MultiplierType = value;
                    Notify("MultiplierType");
                    Notify("VisibilityOrderQtyInput");
                    Notify("VisibilityOrderQtyText");
                }
            }
            get { return this._MultiplierType; }
        }
        /// <summary>
        /// 群下單方式：券商代號
        /// </summary>
        public string BrokerID
        {
            set
            {
                if (this._BrokerID != value)
                {
                    this._BrokerID = value;
                    Notify("BrokerID");
                }
            }
            get { return this._BrokerID; }
        }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account //帳號
        {
            set
            {
                if (this._Account != value)
                {
                    this._Account = value;
                    Notify("Account");
                }
            }
            get { return this._Account; }
        }
        /// <summary>
        /// 帳號名稱
        /// </summary>
        public string AccountName
        {
            set
            {
                if (this._AccountName != value)
                {
                    this._AccountName = value;
                    Notify("AccountName");
                }
            }
            get { return this._AccountName; }
        }
        /// <summary>
        /// 群組
        /// </summary>
        public string Group //群組
        {
            set
            {
                if (this._Group != value)
                {
                    this._Group = value;
                    Notify("Group");
                }
            }
            get { return this._Group; }
        }
        /// <summary>
        /// 帳號類型
        /// </summary>
        public string AccountType //帳號類型
        {
            set
            {
                if (this._AccountType != value)
                {
                    this._AccountType = value;
                    Notify("AccountType");
                    // ShowAccountType is computed from AccountType, so it has to be announced
                    // again whenever AccountType changes.
                    Notify("ShowAccountType");
                }
            }
            get { return this._AccountType; }
        }
        /// <summary>
        /// 帳號類別實際顯示的值
        /// </summary>
        public string ShowAccountType
        {
            set { }
            get
            {
                // ref : https://stackoverflow.com/questions/3495694/c-sharp-add-character-to-a-string-at-a-certain-index
                var result = Regex.Replace(AccountType, ".{1}", "$0/").Trim();
                // Guards the empty case: an empty AccountType yields an empty string and Substring
                // is skipped.
                if (result.Length > 0)
                {
                    result = result.Substring(0, result.Length - 1);
                }
                // Each type letter is then replaced by the text GetResource returns for it, so
                // "S/F" becomes the stock and future labels joined by a slash.
                result = result.Replace("S", I4Framework.Func.GetResource("AccountType.S", "Stock").ToString());
                result = result.Replace("F", I4Framework.Func.GetResource("AccountType.F", "Future").ToString());
                result = result.Replace("O", I4Framework.Func.GetResource("AccountType.O", "Option").ToString());
                return result;
            }
        }
        /// <summary>
        /// 委託量
        /// </summary>
        public int OrderQty //委託量
        {
            set
            {
                if (this._OrderQty != value)
                {
                    this._OrderQty = value;
                    Notify("OrderQty");
                    // In the two multiplier modes the view computes quantities itself, because
                    // CalcOrderQty calls GetAccountOrderQty there. Only the other modes push this
                    // change back to the view's group total.
                    if (this.GrpAcctOrdType != GrpAcctOrdTypeType.FIXEDMULTIPLIER &&
                        this.GrpAcctOrdType != GrpAcctOrdTypeType.VARIABLEMULTIPLIER)
                    {
                        // 使用 this.view.xx 或 this.viewLite.xx 呼叫時，會進入同一個功能，儘管裡面會有 if else，但較方便維護
                        if (this.view != null)
                        {
                            // Every call from this class passes -1 as the argument.
                            this.view.UpdateGroupAccountOrderQty(-1);
                        }
                        else if (this.viewLite != null)
                        {
                            this.viewLite.UpdateGroupAccountOrderQty(-1);
                        }
                    }
                }
            }
            get { return this._OrderQty; }
        }
        /// <summary>
        /// 淨部位
        /// </summary>
        public int NetPos //淨部位
        {
            set
            {
                if (this._NetPos != value)
                {
                    this._NetPos = value;
                    Notify("NetPos");
                }
            }
            get { return this._NetPos; }
        }
        /// <summary>
        /// 下單餘額(下單時的保證金或米單或賣單)
        /// </summary>
        public int NetQty
        {
            set
            {
                if (this._NetQty != value)
                {
                    this._NetQty = value;
                    Notify("NetQty");
                }
            }
            get { return this._NetQty; }
        }
        /// <summary>
        /// 下單是否可下
        /// </summary>
        public Boolean TradingEnable //是否可下單
        {
            set
            {
                if (this._TradingEnable != value)
                {
                    this._TradingEnable = value;
                    Notify("TradingEnable");
                }
            }
            get { return this._TradingEnable; }
        }
        /// <summary>
        /// 可下放空單
        /// </summary>
        public Boolean ShortSell
        {
            set
            {
                if (this._ShortSell != value)
                {
                    this._ShortSell = value;
                    Notify("ShortSell");
                }
            }
            get { return this._ShortSell; }
        }

        /// <summary>
        /// 群組的帳號是否可下單
        /// </summary>
        public Boolean Enable
        {
            set
            {
                if (this._Enable != value)
                {
                    this._Enable = value;
                    // Unlike OrderQty, toggling Enable refreshes the view's group total in every
                    // order-type mode.
                    Notify("Enable");

                    // 使用 this.view.xx 或 this.viewLite.xx 呼叫時，會進入同一個功能，儘管裡面會有 if else，但較方便維護
                    if (this.view != null)
                    {
                        this.view.UpdateGroupAccountOrderQty(-1);
                    }
                    else if (this.viewLite != null)
                    {
                        this.viewLite.UpdateGroupAccountOrderQty(-1);
                    }
                }
            }
            get { return this._Enable; }
        }

        /// <summary>
        /// 是否可使用
        /// </summary>
        public Boolean IsEnabled
        {
            set
            {
                if (this._IsEnabled != value)
                {
                    this._IsEnabled = value;
                    Notify("IsEnabled");
                }
            }
            get { return this._IsEnabled; }
        }
        /// <summary>
        /// 數量是否可編輯
        /// </summary>
        public Visibility VisibilityOrderQtyInput
        {
            set { }
            get
            {
                // Visible only for order types other than Lot and the two multiplier types.
                // VisibilityOrderQtyText uses the same test with opposite results, so exactly one
                // of the two is visible.
                if (this._GrpAcctOrdType != GrpAcctOrdTypeType.Lot &&
                    this._GrpAcctOrdType != GrpAcctOrdTypeType.FIXEDMULTIPLIER &&
                    this._GrpAcctOrdType != GrpAcctOrdTypeType.VARIABLEMULTIPLIER)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// 數量的說明文字
        /// </summary>
        public Visibility VisibilityOrderQtyText
        {
            set { }
            get
            {
                if (this._GrpAcctOrdType != GrpAcctOrdTypeType.Lot &&
                    this._GrpAcctOrdType != GrpAcctOrdTypeType.FIXEDMULTIPLIER &&
                    this._GrpAcctOrdType != GrpAcctOrdTypeType.VARIABLEMULTIPLIER)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// 群組倍數
        /// </summary>
        public int QtyOrMultiplier
        {
            set
            {
                if (_QtyOrMultiplier != value)
                {
                    _QtyOrMultiplier = value;
                    Notify("QtyOrMultiplier");
                    // A changed multiplier at once recomputes this account's OrderQty, and that
                    // assignment can in turn trigger the OrderQty setter's view refresh.
                    CalcOrderQty();
                }
            }
            get { return _QtyOrMultiplier; }
        }
        /// <summary>
        /// 群組倍數增量
        /// </summary>
        public int QtyOrMultiplierIncrement
        {
            set
            {
                if (_QtyOrMultiplierIncrement != value)
                {
                    _QtyOrMultiplierIncrement = value;
                    Notify("QtyOrMultiplierIncrement");
                }
            }
            get { return _QtyOrMultiplierIncrement; }
        }
        /// <summary>
        /// 最低群組倍數
        /// </summary>
        public int QtyOrMultiplierMin
        {
            set
            {
                if (_QtyOrMultiplierMin != value)
                {
                    _QtyOrMultiplierMin = value;
                    Notify("QtyOrMultiplierMin");
                }
            }
            get { return _QtyOrMultiplierMin; }
        }
        /// <summary>
        /// 群組倍數--TC.S.專用
        /// </summary>
        public decimal QtyOrMultiplier2
        {
            set
            {
                if (_QtyOrMultiplier2 != value)
                {
                    _QtyOrMultiplier2 = value;
                    Notify("QtyOrMultiplier2");
                    // Same recomputation as the int multiplier; only the reverse branch of
                    // CalcOrderQty reads this decimal value.
                    CalcOrderQty();
                }
            }
            get { return _QtyOrMultiplier2; }
        }
        /// <summary>
        /// 群組倍數增量--TC.S.專用
        /// </summary>
        public decimal QtyOrMultiplierIncrement2
        {
            set
            {
                if (_QtyOrMultiplierIncrement2 != value)
                {
                    _QtyOrMultiplierIncrement2 = value;
                    Notify("QtyOrMultiplierIncrement2");
                }
            }
            get { return _QtyOrMultiplierIncrement2; }
        }
        /// <summary>
        /// 最低群組倍數--TC.S.專用
        /// </summary>
        public decimal QtyOrMultiplierMin2
        {
            set
            {
                if (_QtyOrMultiplierMin2 != value)
                {
                    _QtyOrMultiplierMin2 = value;
                    Notify("QtyOrMultiplierMin2");
                }
            }
            get { return _QtyOrMultiplierMin2; }
        }

        /// <summary>
        /// 群組倍數的精準度
        /// </summary>
        public int Accuracy
        {
            set
            {
                if (_Accuracy != value)
                {
                    _Accuracy = value;
                    Notify("Accuracy");
                }
            }
            get { return _Accuracy; }
        }

        /// <summary>
        /// 以縮單的總單量依各帳號倍數計算各帳號單量
        /// </summary>
        /// <Note>
        /// 使用 this.view.xx 或 this.viewLite.xx 呼叫時，會進入同一個功能，儘管裡面會有 if else，但較方便維護
        /// </Note>
        public void CalcOrderQty()
        {
            // Does nothing when neither view is assigned. The full view supports both selection
            // branches, the symbol-prefix handling and Accuracy, while the lite view only
            // multiplies the int multiplier by its current number.
            if (this.view != null)
            {
                if (this.GrpAcctOrdType == GrpAcctOrdTypeType.Lot)
                {
                    int Qty;
                    decimal dQty;
                    // Reverse branch: scales the box's current number by the decimal multiplier
                    // and rounds according to Accuracy. For a symbol without the "TC.S" prefix,
                    // multiplier 1.5 and current number 3 give 4.5, which becomes 5 with Accuracy
                    // 0, 4 with 1 and 5 with 2.
                    if (this.MultiplierType == "2") //反選時最多不超過縮動的總張數
                    {
                        Qty = 0;
                        // Symbols starting with "TC.S" are computed in units of 100. A current
                        // number of 300 becomes 3, times 1.5 gives 4.5, which rounds to 5 and is
                        // stored as 500, so for Accuracy 0 to 2 the result stays a multiple of
                        // 100.
                        if (view.SubedSymbol.StartsWith("TC.S"))
                        {
                            dQty = view.viewModel.NumberSetterControlViewModel.CurrentNumber;
                            dQty = dQty / 100;
                            switch (this.Accuracy)
                            {
                                case 0:
                                    dQty = (int)Math.Round((this.QtyOrMultiplier2 * dQty), 0, MidpointRounding.AwayFromZero); //小數第1位進位
                                    break;
                                case 1:
                                    dQty = (int)Math.Floor((this.QtyOrMultiplier2 * dQty)); //小數無條件捨去
                                    break;
                                case 2:
                                    dQty = (int)Math.Ceiling((this.QtyOrMultiplier2 * dQty)); //小數無條件進位
                                    break;
                            }
                            dQty = dQty * 100;
                            Qty = (int)dQty;
                        }
                        else
                        {

                            switch (this.Accuracy)
                            {
                                case 0:
                                    Qty = (int)Math.Round((this.QtyOrMultiplier2 * view.viewModel.NumberSetterControlViewModel.CurrentNumber), 0, MidpointRounding.AwayFromZero); //小數第1位進位
                                    break;
                                case 1:
                                    Qty = (int)Math.Floor((this.QtyOrMultiplier2 * view.viewModel.NumberSetterControlViewModel.CurrentNumber)); //小數無條件捨去
                                    break;
                                case 2:
                                    Qty = (int)Math.Ceiling((this.QtyOrMultiplier2 * view.viewModel.NumberSetterControlViewModel.CurrentNumber)); //小數無條件進位
                                    break;
                                // For symbols without the prefix, any Accuracy outside 0 to 2
                                // yields a quantity of zero.
                                default:
                                    Qty = 0;
                                    break;
                            }

                            
                        }
                        // Negative products, such as those from a negative multiplier, are clamped
                        // to zero before being stored.
                        if (Qty < 0)
                        {
                            Qty = 0;
                        }
                        // Assigning through the property notifies the UI and, in Lot mode, asks
                        // the view to refresh its group total.
                        this.OrderQty = Qty;
                    }
                    else //正選
                    {
                        // Forward branch: always rounds half away from zero with the int
                        // multiplier and never reads Accuracy. With multiplier 2 and current
                        // number 250 on a "TC.S" symbol, 2.5 times 2 gives 5, which is stored as
                        // 500.
                        Qty = 0;
                        if (view.SubedSymbol.StartsWith("TC.S"))
                        {
                            decimal fQty = view.viewModel.NumberSetterControlViewModel.CurrentNumber;
                            fQty = fQty / 100;
                            fQty = (int)Math.Round(((decimal)this.QtyOrMultiplier * fQty), 0, MidpointRounding.AwayFromZero);
                            fQty = fQty * 100;
                            Qty = (int)fQty;
                        }
                        else
                        {
                            Qty = (int)Math.Round(((decimal)this.QtyOrMultiplier * view.viewModel.NumberSetterControlViewModel.CurrentNumber), 0, MidpointRounding.AwayFromZero);
                        }

                        if (Qty < 0)
                        {
                            Qty = 0;
                        }
                        this.OrderQty = Qty;
                    }
                }
                else if (this.GrpAcctOrdType == GrpAcctOrdTypeType.FIXEDMULTIPLIER ||
                         this.GrpAcctOrdType == GrpAcctOrdTypeType.VARIABLEMULTIPLIER)
                {
                    // In the multiplier modes the view computes the per-account quantities, not
                    // this method.
                    view.GetAccountOrderQty();
                }
                else
                {
                    // Any other order type uses the multiplier itself as the quantity, whatever
                    // the box's current number is.
                    this.OrderQty = this.QtyOrMultiplier;
                }
            }
            else if (this.viewLite != null)
            {
                if (this.GrpAcctOrdType == GrpAcctOrdTypeType.Lot)
                {
                    // Lite view: a plain product of the int multiplier and the current number,
                    // with no rounding options, no prefix handling and no clamping at zero.
                    OrderQty = this.QtyOrMultiplier * viewLite.viewModel.NumberSetterControlViewModel.CurrentNumber;
                }
                else if (this.GrpAcctOrdType == GrpAcctOrdTypeType.FIXEDMULTIPLIER ||
                        this.GrpAcctOrdType == GrpAcctOrdTypeType.VARIABLEMULTIPLIER)
                {
                    viewLite.GetAccountOrderQty();
                }
                else
                {
                    OrderQty = this.QtyOrMultiplier;
                }
            }
        }
        #endregion
    }
}
