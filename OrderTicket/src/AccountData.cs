/*
 * Holds one account row of the order ticket as a bindable object and derives that account's order
 * quantity from the ticket-level quantity. Each setter stores the value, skips equal values, and
 * raises PropertyChanged for the property plus any dependent display properties, so bound views
 * stay in step. QtyOrMultiplier and QtyOrMultiplier2 feed CalcOrderQty. CalcOrderQty branches on
 * GrpAcctOrdType and MultiplierType, and then either sets OrderQty, hands the work to the view, or
 * writes a summed quantity back to the view model. The OrderQty and Enable setters then call back
 * into the owning view and ask its view model to refresh TotalQty, so the public view field ties
 * each row to shared ticket state.
 */
using Puzzle.Predefine.Domains.Services.Order;
using I4Framework;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace OrderTicket
{
    public class AccountData : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning view, assigned after construction. CalcOrderQty does nothing while it is null,
        /// but the OrderQty and Enable setters call into it and its viewModel directly, so it must
        /// be set before those properties change.
        /// </summary>
        public Views.OrderTicketView view;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers nothing happens.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Grouping mode that decides how CalcOrderQty derives OrderQty and which of the two
        /// quantity displays is visible.
        /// </summary>
        private GrpAcctOrdTypeType _GrpAcctOrdType = GrpAcctOrdTypeType.단일주문;
        public GrpAcctOrdTypeType GrpAcctOrdType
        {
            get
            {
                return this._GrpAcctOrdType;
            }
            set
            {
                if (this._GrpAcctOrdType == value)
                {
                    return;
                }
                this._GrpAcctOrdType = value;
                // Both visibility properties read GrpAcctOrdType, so they are raised again here so
                // that bindings query them anew.
                this.Notify("GrpAcctOrdType");
                this.Notify("VisibilityOrderQtyInput");
                this.Notify("VisibilityOrderQtyText");
            }
        }

        /// <summary>
        /// In single-order mode this selects the multiplier form: "2" uses the decimal
        /// QtyOrMultiplier2, and any other value uses the integer QtyOrMultiplier.
        /// </summary>
        private string _MultiplierType = "1";
        public string MultiplierType
        {
            get
            {
                return this._MultiplierType;
            }
            set
            {
                if (this._MultiplierType == value)
                {
                    return;
                }
                this._MultiplierType = value;
                this.Notify("MultiplierType");
                this.Notify("VisibilityOrderQtyInput");
                this.Notify("VisibilityOrderQtyText");
            }
        }

        private string _BrokerID = "";
        public string BrokerID
        {
            get
            {
                return this._BrokerID;
            }
            set
            {
                if (this._BrokerID == value)
                {
                    return;
                }
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }

        private string _Account = "";
        public string Account
        {
            get
            {
                return this._Account;
            }
            set
            {
                if (this._Account == value)
                {
                    return;
                }
                this._Account = value;
                this.Notify("Account");
            }
        }

        private string _AccountName = "";
        public string AccountName
        {
            get
            {
                return this._AccountName;
            }
            set
            {
                if (this._AccountName == value)
                {
                    return;
                }
                this._AccountName = value;
                this.Notify("AccountName");
            }
        }

        private string _Group = "";
        public string Group
        {
            get
            {
                return this._Group;
            }
            set
            {
                if (this._Group == value)
                {
                    return;
                }
                this._Group = value;
                this.Notify("Group");
            }
        }

        private string _AccountType = "";
        public string AccountType
        {
            get
            {
                return this._AccountType;
            }
            set
            {
                if (this._AccountType == value)
                {
                    return;
                }
                this._AccountType = value;
                this.Notify("AccountType");
                this.Notify("ShowAccountType");
            }
        }

        /// <summary>
        /// The setter discards values; the AccountType setter raises this name so that bindings
        /// refresh.
        /// </summary>
        public string ShowAccountType
        {
            get
            {
                // A slash is inserted after each character and the trailing one is dropped, so
                // "SF" becomes "S/F/" and then "S/F". Each letter is then replaced by its resource
                // text, giving "Stock/Future" with the default texts.
                string accountType = Regex.Replace(AccountType, ".{1}", "$0/").Trim();
                accountType = accountType.Substring(0, accountType.Length - 1);
                accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                return accountType;
            }
            set
            {

            }
        }

        private int _OrderQty = 1;
        public int OrderQty
        {
            get
            {
                return this._OrderQty;
            }
            set
            {
                if (this._OrderQty == value)
                {
                    return;
                }
                this._OrderQty = value;
                this.Notify("OrderQty");

                // In the two shared distribution modes the view's GetAccountOrderQty handles the
                // quantities (see CalcOrderQty). For that reason only the other modes push the new
                // quantity back into the view's group quantities.
                if (this.GrpAcctOrdType != GrpAcctOrdTypeType.같은숫자배분공유 &&
                    this.GrpAcctOrdType != GrpAcctOrdTypeType.비율배분공유)
                {
                    this.view.UpdateGroupAccountOrderQty();
                }

                // viewModel can still be null here, so TotalQty is refreshed only once it exists.
                if (this.view.viewModel != null)
                {
                    this.view.viewModel.Notify("TotalQty");
                }

            }
        }

        private int _NetPos;
        public int NetPos
        {
            get
            {
                return this._NetPos;
            }
            set
            {
                if (this._NetPos == value)
                {
                    return;
                }
                this._NetPos = value;
                this.Notify("NetPos");
            }
        }

        private int _NetQty;
        public int NetQty
        {
            get
            {
                return this._NetQty;
            }
            set
            {
                if (this._NetQty == value)
                {
                    return;
                }
                this._NetQty = value;
                this.Notify("NetQty");
            }
        }

        private bool _TradingEnable = true;
        public bool TradingEnable
        {
            get
            {
                return this._TradingEnable;
            }
            set
            {
                if (this._TradingEnable == value)
                {
                    return;
                }
                this._TradingEnable = value;
                this.Notify("TradingEnable");
            }
        }

        private bool _ShortShell;
        public bool ShortShell
        {
            get
            {
                return this._ShortShell;
            }
            set
            {
                if (this._ShortShell == value)
                {
                    return;
                }
                this._ShortShell = value;
                this.Notify("ShortShell");
            }
        }

        private bool _Enable = true;
        public bool Enable
        {
            get { return this._Enable; }
            set
            {
                if (this._Enable == value)
                {
                    return;
                }
                this._Enable = value;
                this.Notify("Enable");

                // Unlike the OrderQty setter, this refreshes the view's group quantities whatever
                // the grouping mode.
                this.view.UpdateGroupAccountOrderQty();

                if (this.view.viewModel != null)
                {
                    this.view.viewModel.Notify("TotalQty");
                }
            }
        }

        /// <summary>
        /// Separate from Enable: changing this only raises a notification and triggers no quantity
        /// refresh.
        /// </summary>
        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            set
            {
                if (this._IsEnabled == value)
                {
                    return;
                }
                this._IsEnabled = value;
                this.Notify("IsEnabled");
            }
        }

        /// <summary>
        /// Visible only for modes other than 단일주문, 같은숫자배분공유 and 비율배분공유. VisibilityOrderQtyText is
        /// its exact complement, so exactly one of the two displays shows; both setters discard
        /// values.
        /// </summary>
        public Visibility VisibilityOrderQtyInput
        {
            get
            {
                if (this.GrpAcctOrdType != GrpAcctOrdTypeType.단일주문 &&
                    this.GrpAcctOrdType != GrpAcctOrdTypeType.같은숫자배분공유 &&
                    this.GrpAcctOrdType != GrpAcctOrdTypeType.비율배분공유)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set
            {

            }
        }

        public Visibility VisibilityOrderQtyText
        {
            get
            {
                if (this.GrpAcctOrdType != GrpAcctOrdTypeType.단일주문 &&
                   this.GrpAcctOrdType != GrpAcctOrdTypeType.같은숫자배분공유 &&
                   this.GrpAcctOrdType != GrpAcctOrdTypeType.비율배분공유)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set
            {

            }
        }

        /// <summary>
        /// Integer multiplier or direct quantity, depending on the mode; a new value recomputes
        /// OrderQty through CalcOrderQty. The Increment and Min counterparts only notify and
        /// trigger no recalculation.
        /// </summary>
        private int _QtyOrMultiplier = 1;
        public int QtyOrMultiplier
        {
            get { return this._QtyOrMultiplier; }
            set
            {
                if (this._QtyOrMultiplier == value)
                {
                    return;
                }
                this._QtyOrMultiplier = value;
                this.Notify("QtyOrMultiplier");

                this.CalcOrderQty();
            }
        }

        private int _QtyOrMultiplierIncrement = 1;
        public int QtyOrMultiplierIncrement
        {
            get { return this._QtyOrMultiplierIncrement; }
            set
            {
                if (this._QtyOrMultiplierIncrement == value)
                {
                    return;
                }
                this._QtyOrMultiplierIncrement = value;
                this.Notify("QtyOrMultiplierIncrement");
            }
        }

        private int _QtyOrMultiplierMin = 1;
        public int QtyOrMultiplierMin
        {
            get { return this._QtyOrMultiplierMin; }
            set
            {
                if (this._QtyOrMultiplierMin == value)
                {
                    return;
                }
                this._QtyOrMultiplierMin = value;
                this.Notify("QtyOrMultiplierMin");
            }
        }

        /// <summary>
        /// Decimal multiplier used when MultiplierType is "2"; changing it also reruns
        /// CalcOrderQty.
        /// </summary>
        private decimal _QtyOrMultiplier2 = 1.00m;
        public decimal QtyOrMultiplier2
        {
            get { return this._QtyOrMultiplier2; }
            set
            {
                if (this._QtyOrMultiplier2 == value)
                {
                    return;
                }
                this._QtyOrMultiplier2 = value;
                this.Notify("QtyOrMultiplier2");

                this.CalcOrderQty();
            }
        }

        private decimal _QtyOrMultiplierIncrement2 = 0.01m;
        public decimal QtyOrMultiplierIncrement2
        {
            get { return this._QtyOrMultiplierIncrement2; }
            set
            {
                if (this._QtyOrMultiplierIncrement2 == value)
                {
                    return;
                }
                this._QtyOrMultiplierIncrement2 = value;
                this.Notify("QtyOrMultiplierIncrement2");
            }
        }

        private decimal _QtyOrMultiplierMin2 = 0.01m;
        public decimal QtyOrMultiplierMin2
        {
            get { return this._QtyOrMultiplierMin2; }
            set
            {
                if (this._QtyOrMultiplierMin2 == value)
                {
                    return;
                }
                this._QtyOrMultiplierMin2 = value;
                this.Notify("QtyOrMultiplierMin2");
            }
        }


        /// <summary>
        /// Rounding mode for the decimal multiplier in CalcOrderQty. For a product of 75.5, mode 0
        /// gives 76 (half away from zero), 1 gives 75 and 2 gives 76.
        /// </summary>
        private int _Accuracy;
        public int Accuracy
        {
            get
            {
                return this._Accuracy;
            }
            set
            {
                if (this._Accuracy == value)
                {
                    return;
                }
                this._Accuracy = value;
                this.Notify("Accuracy");
            }
        }
       

        /// <summary>
        /// Writes the backing fields directly, so construction raises no notifications and does not
        /// run CalcOrderQty; nothing reaches the still-null view. The int cast truncates: a
        /// qtyOrMultiplier of 1.51 gives QtyOrMultiplier 1 and QtyOrMultiplier2 1.51.
        /// </summary>
        public AccountData(string brokerid, string account, string accountName, string type, decimal qtyOrMultiplier, GrpAcctOrdTypeType grpAcctOrdType, int accuracy, string multiplierType)
        {
            this._BrokerID = brokerid;
            this._Account = account;
            this._AccountName = accountName;
            this._AccountType = type;
            this._GrpAcctOrdType = grpAcctOrdType;
            this._MultiplierType = multiplierType;
            this._QtyOrMultiplier = (int)qtyOrMultiplier;
            this._QtyOrMultiplier2 = qtyOrMultiplier;
            this._Accuracy = accuracy; 
        }

        /// <summary>
        /// Always empty; the setter discards values.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        /// <summary>
        /// Recomputes OrderQty from the view model's ticket quantity and this row's multiplier;
        /// does nothing while view is null.
        /// </summary>
        public void CalcOrderQty()
        {
            if (this.view != null)
            {
                if (this.GrpAcctOrdType == GrpAcctOrdTypeType.단일주문)
                {
                    // 거래량을 배수로 계산
                    if (this.MultiplierType == "2")
                    {
                        // 계산된 거래량 = 주문거래량 * 소수배수(50 * 1.51 = 75.50)
                        int qty = 0;

                        // For symbols starting with "TC.S", the ticket quantity is divided by 100,
                        // multiplied and rounded, then multiplied by 100 again, so the result is a
                        // multiple of 100. With Qty 250 and QtyOrMultiplier2 1.51, 2.5 × 1.51 =
                        // 3.775, which becomes 4 with Accuracy 0 (3 with Accuracy 1) and then 400
                        // (or 300).
                        if (this.view.viewModel.Symbol.StartsWith("TC.S"))
                        {
                            decimal usStockQty = this.view.viewModel.Qty * 0.01m;
                            switch (this.Accuracy)
                            {
                                case 0: usStockQty = (int)Math.Round(this.QtyOrMultiplier2 * usStockQty, 0, MidpointRounding.AwayFromZero); break; // 반올림
                                case 1: usStockQty = (int)Math.Floor(this.QtyOrMultiplier2 * usStockQty); break; // 절삭
                                case 2: usStockQty = (int)Math.Ceiling(this.QtyOrMultiplier2 * usStockQty); break; // 올림
                            }
                            usStockQty *= 100;
                            qty = (int)usStockQty;
                        }
                        else
                        {
                            // With Qty 50 and QtyOrMultiplier2 1.51 the product is 75.5, giving 76
                            // with Accuracy 0, 75 with 1 and 76 with 2. Any other Accuracy leaves
                            // qty at 0.
                            switch (this.Accuracy)
                            {
                                case 0: qty = (int)Math.Round(this.QtyOrMultiplier2 * this.view.viewModel.Qty, 0, MidpointRounding.AwayFromZero); break; // 반올림
                                case 1: qty = (int)Math.Floor(this.QtyOrMultiplier2 * this.view.viewModel.Qty); break; // 절삭
                                case 2: qty = (int)Math.Ceiling(this.QtyOrMultiplier2 * this.view.viewModel.Qty); break; // 올림
                            }
                        }
                            
                        // A negative multiplier or ticket quantity would give a negative result,
                        // so it is clamped to 0.
                        if (qty < 0)
                        {
                            qty = 0;
                        }

                        this.OrderQty = qty;
                    }

                    // 거래량을 배수로 계산
                    else
                    {
                        // 계산된 거래량 = 주문거래량 * 정수배수
                        int qty = 0;

                        // Same scaling by 100, using the integer multiplier and
                        // half-away-from-zero rounding: Qty 250 and QtyOrMultiplier 3 give 2.5 × 3
                        // = 7.5, rounded to 8 and then 800.
                        if (this.view.viewModel.Symbol.StartsWith("TC.S"))
                        {
                            decimal usStockQty = this.view.viewModel.Qty * 0.01m;
                            usStockQty = (int)Math.Round(this.QtyOrMultiplier * usStockQty, 0, MidpointRounding.AwayFromZero);
                            usStockQty *= 100;
                            qty = (int)usStockQty;
                        }
                        else
                        {
                            qty = (int)Math.Round((double)this.QtyOrMultiplier * this.view.viewModel.Qty, 0, MidpointRounding.AwayFromZero);
                        }

                        
                        if (qty < 0)
                        {
                            qty = 0;
                        }

                        this.OrderQty = qty;
                    }
                }
                else if (this.GrpAcctOrdType == GrpAcctOrdTypeType.같은숫자배분공유 ||
                         this.GrpAcctOrdType == GrpAcctOrdTypeType.비율배분공유)
                {
                    // In the two shared distribution modes OrderQty is not set here; the
                    // calculation is handed to the view's GetAccountOrderQty instead.
                    this.view.GetAccountOrderQty();
                }
                else if (this.GrpAcctOrdType == GrpAcctOrdTypeType.숫자승수)
                {
                    // In 숫자승수 mode each row's multiplier is its own quantity, and the ticket
                    // quantity becomes the sum over enabled rows. Enabled rows with 2, 3 and 5
                    // plus a disabled row with 4 give Qty 10.
                    this.OrderQty = this.QtyOrMultiplier;

                    int sumOfQty = 0;
                    foreach (AccountData accountData in this.view.viewModel.accountDatas)
                    {
                        if (accountData.Enable)
                        {
                            sumOfQty += accountData.QtyOrMultiplier;
                        }
                    }

                    this.view.viewModel.Qty = sumOfQty;
                }
               
                else
                {
                    // Any other mode uses QtyOrMultiplier directly as the quantity.
                    this.OrderQty = this.QtyOrMultiplier;
                }
            }
        }
    }
}
