/*
 * Holds one row of request data for a grid, keeping every value in a Model.ExerciseData instance
 * and raising a change notification whenever a stored value actually changes. The constructor
 * copies raw string codes into the properties, then works out a display contract and contract name
 * through the module helpers and a symbol lookup, with fallbacks back to the symbol itself.
 * Read-only "String" properties turn stored codes into localized text through Func.GetResource.
 * ActionType and ExecStatus both re-run the button-enable rule. ExecStatus also sets row
 * visibility from the parent view model's ListType, so that parent must be assigned before
 * ExecStatus is first written.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ExerciseStatus.ViewModels
{
    /// <summary>
    /// Each public property reads and writes through m_objModel rather than its own field, so the
    /// model and the bound view always agree; the private symbol fields are the only state kept
    /// outside it.
    /// </summary>
    public class ExerciseDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent view model, read only by the ExecStatus setter to get ListType; it must be
        /// non-null before any ExecStatus assignment that changes the stored value, or that setter
        /// throws.
        /// </summary>
        private ExerciseStatusViewModel viewModel;

        /// <summary>
        /// Backing store for every public property, created with the instance so the getters can
        /// run before any value has been assigned.
        /// </summary>
        private Model.ExerciseData m_objModel = new Model.ExerciseData();

        /// <summary>
        /// These four values feed only the product and name lookup in the constructor; they are not
        /// exposed and raise no notifications.
        /// </summary>
        private string _SymbolA = "";
        private string _SymbolB = "";
        private string _SpreadType = "";
        private string _SpreadTypeString = "";
        /// <summary>
        /// Starts out pointing at this instance; the dataobj property can later replace it with any
        /// object.
        /// </summary>
        private object _dataobj = null;

        /// <summary>
        /// The parameters arrive as raw strings, mostly codes, and are stored as given; the derived
        /// display strings are worked out later, from the stored values.
        /// </summary>
        public ExerciseDataViewModel(ExerciseStatusViewModel viewModel, string loginID, string userName, string brokerID, string brokerName, string showAccount, string account, string accountName, string symbol, string volume, string offsetFlag, string hedgeFlag, 
                    string actionType, string posiDirection, string reservePositionFlag, string closeFlag, string requestID, string exchangeID, string exchangeInstID, string tradingDay, string settlementID, string insertDate, string insertTime, string cancelTime, 
                    string execResult, string statusMsg, string execOrderSysID, string execStatus, string updateTime, string setPRIADJ, string selfCloseFlag, string symbolA, string symbolB, string spreadType  , string spreadTypeString  , string product, string isOffset, 
                    string selfCloseRef, string underlying)
        {
            // Set first so dataobj already refers to the row before any setter below raises a
            // notification.
            _dataobj = this;

            // Must come before the ExecStatus assignment below, because the ExecStatus setter
            // reads viewModel.ListType.
            this.viewModel = viewModel;

            // Each assignment goes through the property setter, so it raises notifications and,
            // for ActionType and ExecStatus, re-evaluates BtnEnable with whatever fields are set
            // at that point.
            this.LoginID = loginID;          
            this.UserName = userName;
            this.BrokerID = brokerID;
            this.BrokerName = brokerName;
            this.ShowAccount = showAccount;
            this.Account = account;
            this.AccountName = accountName;
            this.Symbol = symbol;
            this.Volume = volume;            
            this.OffsetFlag = offsetFlag;            
            this.HedgeFlag = hedgeFlag;            
            this.ActionType = actionType;    
            this.PosiDirection = posiDirection;    
            this.ReservePositionFlag = reservePositionFlag;            
            this.CloseFlag = closeFlag;            
            this.RequestID = requestID;            
            this.ExchangeID = exchangeID;            
            this.ExchangeInstID = exchangeInstID;         
            this.TradingDay = tradingDay;            
            this.SettlementID = settlementID;            
            this.InsertDate = insertDate;            
            this.InsertTime = insertTime;            
            this.CancelTime = cancelTime;            
            this.ExecResult = execResult;            
            this.StatusMsg = statusMsg;            
            // ExecOrderSysID is assigned before ExecStatus so the visibility check in the
            // ExecStatus setter sees the final order system ID and not an empty one.
            this.ExecOrderSysID = execOrderSysID;            
            this.ExecStatus = execStatus;            
            this.UpdateTime = updateTime;
            this.SetPRIADJ = setPRIADJ;
            this.SelfCloseFlag = selfCloseFlag;
            // Written straight into the fields with no notification; GetSymbolAB below receives
            // them by ref and may overwrite them.
            this._SymbolA = symbolA;
            this._SymbolB = symbolB;
            this._SpreadType = spreadType;
            this._SpreadTypeString = spreadTypeString;
            this.Product = product;
            this.IsOffset = isOffset;
            this.SelfCloseRef = selfCloseRef;
            this.Underlying = underlying;
            // Runs again once every field is in place, because a setter skips ChangeBtnEnable when
            // the incoming value equals the one already stored, so BtnEnable could otherwise keep
            // a stale state.
            ChangeBtnEnable();

            // Passing by ref lets the helper fill in or replace the two leg symbols derived from
            // Symbol before they are used for the product lookup.
            ExerciseStatusModule.GetSymbolAB(this.Symbol, ref _SymbolA, ref _SymbolB);
            string strProduct = "";
            string strProductName = "";
            // Both outputs start empty and are filled by reference; if the helper leaves
            // strProduct empty, the next lines fall back to other sources.
            ExerciseStatusModule.GetProductAndProductName(this.Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref strProduct, ref strProductName);
            Contract = strProduct;
            // First fallback: when the helper gives no product, the contract comes from the
            // symbol-name utility instead.
            if (string.IsNullOrEmpty(Contract)) Contract = TCoreAPI.Util.GetSymbolName(Symbol);
            ContractName = strProductName;
            try
            {
                // The lookup runs only when no name came back from the helper and there is a
                // symbol to search for; with an empty symbol the name falls through to the final
                // fallback.
                if (string.IsNullOrEmpty(this.ContractName) && !string.IsNullOrEmpty(this.Symbol))
                {
                    // Takes the first lookup result as a comma-separated record and uses its
                    // second field as the name, so an entry "A,Name,B" yields "Name".
                    List<string> lsAccounts = TCoreAPI.Util.SymbolLookup(0, this.Symbol);
                    // A blank first entry is skipped. An entry with no comma makes index [1]
                    // throw, which the catch logs, leaving ContractName empty for the fallback
                    // below.
                    if (lsAccounts.Count > 0 && lsAccounts[0].Trim() != "")
                    {
                        this.ContractName = lsAccounts[0].Split(',')[1];
                    }
                }
            }
            catch (Exception ee)
            {
                // Logs the full exception text; because WriteLog fills in its caller name
                // automatically, the message is tagged with the constructor's member name.
                WriteLog(string.Format("{0}", ee), true);
            }
            // Last resort for both values: when every lookup above came back empty, the grid shows
            // the raw symbol, so neither column is ever left blank after construction.
            if (string.IsNullOrEmpty(this.Contract))
            {
                this.Contract = this.Symbol;
            }
            if (string.IsNullOrEmpty(this.ContractName))
            {
                this.ContractName = this.Symbol;
            }
        }
        #region private function
        /// <summary>
        /// Enables the button only when ActionType is "1", "2" or "3" and ExecStatus is "1", "2" or
        /// "4". For example, ActionType "3" with ExecStatus "2" gives true, ActionType "1" with
        /// ExecStatus "3" gives false, and any other ActionType gives false whatever the status.
        /// </summary>
        private void ChangeBtnEnable()
        {
            if (ActionType == "1" || ActionType == "2")
            {
                if (ExecStatus == "1" || ExecStatus == "2" || ExecStatus == "4")
                {
                    this.BtnEnable = true;
                }
                else
                {
                    this.BtnEnable = false;
                }
            }
            else if (ActionType == "3")
            {
                if (ExecStatus == "1" || ExecStatus == "2" || ExecStatus == "4")
                {
                    this.BtnEnable = true;
                }
                else
                {
                    this.BtnEnable = false;
                }
            }
            else
            {
                this.BtnEnable = false;
            }
        }
        #endregion

        #region 顯示用
        /// <summary>
        /// Reads or writes a property by its exact, case-sensitive name through reflection. A name
        /// with no matching public property makes GetProperty return null, so the call throws.
        /// Writing to one of the "String" properties has no effect, because their setters are
        /// empty.
        /// </summary>
        public object this[string propertyName]
        {
            get { return typeof(ExerciseDataViewModel).GetProperty(propertyName).GetValue(this, null); }
            set { typeof(ExerciseDataViewModel).GetProperty(propertyName).SetValue(this, value); }
        }
        #endregion

        #region 屬性
        /// <summary>
        /// Same pattern for each stored property: an equal value returns early, so no notification
        /// fires and no dependent logic reruns.
        /// </summary>
        public string LoginID
        {
            get { return this.m_objModel.LoginID; }
            set
            {
                if (this.m_objModel.LoginID == value)
                    return;
                this.m_objModel.LoginID = value;
                OnPropertyChanged("LoginID");
            }
        }

        public string UserName
        {
            get { return this.m_objModel.UserName; }
            set
            {
                if (this.m_objModel.UserName == value)
                    return;
                this.m_objModel.UserName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string BrokerID
        {
            get { return this.m_objModel.BrokerID; }
            set
            {
                if (this.m_objModel.BrokerID == value)
                    return;
                this.m_objModel.BrokerID = value;
                OnPropertyChanged("BrokerID");
            }
        }

        public string BrokerName
        {
            get { return this.m_objModel.BrokerName; }
            set
            {
                if (this.m_objModel.BrokerName == value)
                    return;
                this.m_objModel.BrokerName = value;
                OnPropertyChanged("BrokerName");
            }
        }

        public string Account
        {
            get { return this.m_objModel.Account; }
            set
            {
                if (this.m_objModel.Account == value)
                    return;
                this.m_objModel.Account = value;
                OnPropertyChanged("Account");
            }
        }

        public string AccountName
        {
            get { return this.m_objModel.AccountName; }
            set
            {
                if (this.m_objModel.AccountName == value)
                    return;
                this.m_objModel.AccountName = value;
                OnPropertyChanged("AccountName");
            }
        }

        public string ShowAccount
        {
            get { return this.m_objModel.ShowAccount; }
            set
            {
                if (this.m_objModel.ShowAccount == value)
                    return;
                this.m_objModel.ShowAccount = value;
                OnPropertyChanged("ShowAccount");
            }
        }

        /// <summary>
        /// Changing Symbol here does not redo the contract lookup; Contract and ContractName are
        /// derived only once, in the constructor.
        /// </summary>
        public string Symbol
        {
            get { return this.m_objModel.Symbol; }
            set
            {
                if (this.m_objModel.Symbol == value)
                    return;
                this.m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        public string IsOffset
        {
            get { return this.m_objModel.IsOffset; }
            set
            {
                if (this.m_objModel.IsOffset == value)
                    return;
                this.m_objModel.IsOffset = value;
                OnPropertyChanged("IsOffset");
            }
        }

        public string SelfCloseRef
        {
            get { return this.m_objModel.SelfCloseRef; }
            set
            {
                if (this.m_objModel.SelfCloseRef == value)
                    return;
                this.m_objModel.SelfCloseRef = value;
                OnPropertyChanged("SelfCloseRef");
            }
        }

        public string Underlying
        {
            get { return this.m_objModel.Underlying; }
            set
            {
                if (this.m_objModel.Underlying == value)
                    return;
                this.m_objModel.Underlying = value;
                OnPropertyChanged("Underlying");
            }
        }

        public string Product
        {
            get { return this.m_objModel.Product; }
            set
            {
                if (this.m_objModel.Product == value)
                    return;
                this.m_objModel.Product = value;
                OnPropertyChanged("Product");
            }
        }

        public string Contract
        {
            get { return this.m_objModel.Contract; }
            set
            {
                if (this.m_objModel.Contract == value)
                    return;
                this.m_objModel.Contract = value;
                OnPropertyChanged("Contract");
            }
        }

        public string ContractName
        {
            get { return this.m_objModel.ContractName; }
            set
            {
                if (this.m_objModel.ContractName == value)
                    return;
                this.m_objModel.ContractName = value;
                OnPropertyChanged("ContractName");
            }
        }

        /// <summary>
        /// Volume is kept as text exactly as received; nothing here parses or checks it.
        /// </summary>
        public string Volume
        {
            get { return this.m_objModel.Volume; }
            set
            {
                if (this.m_objModel.Volume == value)
                    return;
                this.m_objModel.Volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public string OffsetFlag
        {
            get { return this.m_objModel.OffsetFlag; }
            set
            {
                if (this.m_objModel.OffsetFlag == value)
                    return;
                this.m_objModel.OffsetFlag = value;
                // OffsetFlagString is computed from this value, so it is notified too, letting
                // bound text refresh together with the code.
                OnPropertyChanged("OffsetFlag");
                OnPropertyChanged("OffsetFlagString");
            }
        }

        /// <summary>
        /// Only codes "1", "2" and "3" have text; any other code, including empty, shows as an
        /// empty string.
        /// </summary>
        public string OffsetFlagString
        {
            get
            {
                if (OffsetFlag == "1") return Func.GetResource("ExerciseStatus.k11.1", "Close").ToString();
                if (OffsetFlag == "2") return Func.GetResource("ExerciseStatus.k11.2", "Close Today").ToString();
                if (OffsetFlag == "3") return Func.GetResource("ExerciseStatus.k11.3", "Close Yesterday").ToString();
                return "";
            }
            // Assignments are discarded; the value always comes from the getter.
            set
            {

            }
        }

        public string HedgeFlag
        {
            get { return this.m_objModel.HedgeFlag; }
            set
            {
                if (this.m_objModel.HedgeFlag == value)
                    return;
                this.m_objModel.HedgeFlag = value;
                // HedgeFlagString is derived from this code and is notified alongside it.
                OnPropertyChanged("HedgeFlag");
                OnPropertyChanged("HedgeFlagString");
            }
        }
        public string HedgeFlagString
        {
            get
            {
                // Builds the resource key from a fixed prefix plus the code, so code "1" looks up
                // "HedgeFlag.1", and passes the raw code as the second argument.
                return Func.GetResource("HedgeFlag." + HedgeFlag, HedgeFlag).ToString();
            }
            set
            {

            }
        }

        public string ActionType
        {
            get { return this.m_objModel.ActionType; }
            set
            {
                if (this.m_objModel.ActionType == value)
                    return;
                this.m_objModel.ActionType = value;
                // Three members depend on ActionType: its display text, the cancel-button caption
                // and the enable state, which is why all three are refreshed here.
                OnPropertyChanged("ActionType");
                OnPropertyChanged("ActionTypeString");
                OnPropertyChanged("CancelString");
                ChangeBtnEnable();
            }
        }
        public string ActionTypeString
        {
            get
            {
                // Key is "ActionType." followed by the code, with the raw code as the second
                // argument, in the same way as the other code-to-text properties.
                return Func.GetResource("ActionType." + ActionType, ActionType).ToString();
            }
            set
            {

            }
        }

        public string PosiDirection
        {
            get { return this.m_objModel.PosiDirection; }
            set
            {
                if (this.m_objModel.PosiDirection == value)
                    return;
                this.m_objModel.PosiDirection = value;
                OnPropertyChanged("PosiDirection");
                OnPropertyChanged("PosiDirectionString");
            }
        }
        public string PosiDirectionString
        {
            get
            {
                // Key is "PosiDirection." followed by the code; the raw code is passed as the
                // second argument.
                return Func.GetResource("PosiDirection." + PosiDirection, PosiDirection).ToString();
            }
            set
            {

            }
        }

        public string ReservePositionFlag
        {
            get { return this.m_objModel.ReservePositionFlag; }
            set
            {
                if (this.m_objModel.ReservePositionFlag == value)
                    return;
                this.m_objModel.ReservePositionFlag = value;
                OnPropertyChanged("ReservePositionFlag");
                OnPropertyChanged("ReservePositionFlagString");
            }
        }
        public string ReservePositionFlagString
        {
            get
            {
                // Key is "ReservePositionFlag." followed by the code; the raw code is passed as
                // the second argument.
                return Func.GetResource("ReservePositionFlag." + ReservePositionFlag, ReservePositionFlag).ToString();
            }
            set
            {

            }
        }

        public string CloseFlag
        {
            get { return this.m_objModel.CloseFlag; }
            set
            {
                if (this.m_objModel.CloseFlag == value)
                    return;
                this.m_objModel.CloseFlag = value;
                OnPropertyChanged("CloseFlag");
                OnPropertyChanged("CloseFlagString");
            }
        }
        public string CloseFlagString
        {
            get
            {
                // Key is "CloseFlag." followed by the code; the raw code is passed as the second
                // argument.
                return Func.GetResource("CloseFlag." + CloseFlag, CloseFlag).ToString();
            }
            set
            {

            }
        }

        public string RequestID
        {
            get { return this.m_objModel.RequestID; }
            set
            {
                if (this.m_objModel.RequestID == value)
                    return;
                this.m_objModel.RequestID = value;
                OnPropertyChanged("RequestID");
            }
        }

        public string ExchangeID
        {
            get { return this.m_objModel.ExchangeID; }
            set
            {
                if (this.m_objModel.ExchangeID == value)
                    return;
                this.m_objModel.ExchangeID = value;
                OnPropertyChanged("ExchangeID");
            }
        }

        public string ExchangeInstID
        {
            get { return this.m_objModel.ExchangeInstID; }
            set
            {
                if (this.m_objModel.ExchangeInstID == value)
                    return;
                this.m_objModel.ExchangeInstID = value;
                OnPropertyChanged("ExchangeInstID");
            }
        }

        public string TradingDay
        {
            get { return this.m_objModel.TradingDay; }
            set
            {
                if (this.m_objModel.TradingDay == value)
                    return;
                this.m_objModel.TradingDay = value;
                OnPropertyChanged("TradingDay");
            }
        }

        public string SettlementID
        {
            get { return this.m_objModel.SettlementID; }
            set
            {
                if (this.m_objModel.SettlementID == value)
                    return;
                this.m_objModel.SettlementID = value;
                OnPropertyChanged("SettlementID");
            }
        }

        public string InsertDate
        {
            get { return this.m_objModel.InsertDate; }
            set
            {
                if (this.m_objModel.InsertDate == value)
                    return;
                this.m_objModel.InsertDate = value;
                OnPropertyChanged("InsertDate");
            }
        }

        public string InsertTime
        {
            get { return this.m_objModel.InsertTime; }
            set
            {
                if (this.m_objModel.InsertTime == value)
                    return;
                this.m_objModel.InsertTime = value;
                OnPropertyChanged("InsertTime");
            }
        }

        public string CancelTime
        {
            get { return this.m_objModel.CancelTime; }
            set
            {
                if (this.m_objModel.CancelTime == value)
                    return;
                this.m_objModel.CancelTime = value;
                OnPropertyChanged("CancelTime");
            }
        }

        public string ExecResult
        {
            get { return this.m_objModel.ExecResult; }
            set
            {
                if (this.m_objModel.ExecResult == value)
                    return;
                this.m_objModel.ExecResult = value;
                OnPropertyChanged("ExecResult");
            }
        }

        public string StatusMsg
        {
            get { return this.m_objModel.StatusMsg; }
            set
            {
                if (this.m_objModel.StatusMsg == value)
                    return;
                this.m_objModel.StatusMsg = value;
                OnPropertyChanged("StatusMsg");
            }
        }

        /// <summary>
        /// Written only by ChangeBtnEnable in the shown code; it changes whenever ActionType or
        /// ExecStatus changes.
        /// </summary>
        public bool BtnEnable
        {
            get { return this.m_objModel.BtnEnable; }
            set
            {
                if (this.m_objModel.BtnEnable == value)
                    return;
                this.m_objModel.BtnEnable = value;
                OnPropertyChanged("BtnEnable");
            }
        }

        public string ExecOrderSysID
        {
            get { return this.m_objModel.ExecOrderSysID; }
            set
            {
                if (this.m_objModel.ExecOrderSysID == value)
                    return;
                this.m_objModel.ExecOrderSysID = value;
                OnPropertyChanged("ExecOrderSysID");
            }
        }

        public string ExecStatus
        {
            get { return this.m_objModel.ExecStatus; }
            set
            {
                if (this.m_objModel.ExecStatus == value)
                    return;
                this.m_objModel.ExecStatus = value;
                // Besides its own notifications, a new status re-runs the enable rule and
                // recomputes whether the row is shown.
                OnPropertyChanged("ExecStatus");
                OnPropertyChanged("ExecStatusString");
                ChangeBtnEnable();
                // With ListType 1, a row is hidden when it has no order system ID or its status is
                // "-1" or "-2". For example, ExecOrderSysID "" with status "2" is hidden, while a
                // non-empty ID with status "4" is visible. Any other ListType always shows the
                // row.
                if (viewModel.ListType == 1)
                {
                    // Visibility is worked out only here, so a later change to ExecOrderSysID
                    // alone does not show or hide the row until ExecStatus changes again.
                    if (this.ExecOrderSysID == "" || this.ExecStatus == "-1" || this.ExecStatus == "-2")
                    {
                        RowVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        RowVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    RowVisibility = Visibility.Visible;
                }
            }
        }
        public string ExecStatusString
        {
            get
            {
                // Always starts with the code and a colon, so status "2" becomes "2:" followed by
                // the looked-up text, with an empty string as the second argument.
                return ExecStatus + ":" + Func.GetResource("ExecStatus." + ExecStatus, "").ToString();
            }
            set
            {

            }
        }
        public string CancelString
        {
            get
            {
                // The caption follows ActionType. Codes other than "1", "2" and "3" reuse the k27
                // key with the shorter second argument "Cancel".
                if (ActionType == "1") return Func.GetResource("ExerciseStatus.k27", "Cancel Exercise").ToString();
                if (ActionType == "2") return Func.GetResource("ExerciseStatus.k31", "Cancel Waiver").ToString();
                if (ActionType == "3") return Func.GetResource("ExerciseStatus.k34", "Cancel Self Close").ToString();
                return Func.GetResource("ExerciseStatus.k27", "Cancel").ToString();
            }
            set
            {

            }
        }

        public string UpdateTime
        {
            get { return this.m_objModel.UpdateTime; }
            set
            {
                if (this.m_objModel.UpdateTime == value)
                    return;
                this.m_objModel.UpdateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }

        public string SetPRIADJ
        {
            get { return this.m_objModel.SetPRIADJ; }
            set
            {
                if (this.m_objModel.SetPRIADJ == value)
                    return;
                this.m_objModel.SetPRIADJ = value;
                OnPropertyChanged("SetPRIADJ");
            }
        }
        /// <summary>
        /// SelfCloseFlagString depends on both this value and ExchangeID or Symbol, but only
        /// changes to this value notify it.
        /// </summary>
        public string SelfCloseFlag
        {
            get { return this.m_objModel.SelfCloseFlag; }
            set
            {
                if (this.m_objModel.SelfCloseFlag == value)
                    return;
                this.m_objModel.SelfCloseFlag = value;
                OnPropertyChanged("SelfCloseFlag");
                OnPropertyChanged("SelfCloseFlagString");
            }
        }
        public string SelfCloseFlagString
        {
            get
            {
                // An exchange ID containing "DCE" in any letter case, or a symbol containing
                // ".DCE.", selects the four-code table; every other exchange recognizes only codes
                // "1" and "3".
                if (this.ExchangeID.ToUpper().Contains("DCE") || this.Symbol.Contains(".DCE."))//大连要支持2和4
                {
                    if (SelfCloseFlag == "1") return Func.GetResource("SelfCloseWindow.DCE.1", "行权后期货对冲").ToString();
                    if (SelfCloseFlag == "2") return Func.GetResource("SelfCloseWindow.DCE.2", "期权对冲").ToString();
                    if (SelfCloseFlag == "3") return Func.GetResource("SelfCloseWindow.DCE.3", "履约后期货对冲").ToString();
                    if (SelfCloseFlag == "4") return Func.GetResource("SelfCloseWindow.DCE.4", "期货对冲").ToString();
                }
                else
                {
                    if (SelfCloseFlag == "1") return Func.GetResource("SelfCloseWindow.k02", "买方期权仓位自对冲").ToString();
                    if (SelfCloseFlag == "3") return Func.GetResource("SelfCloseWindow.k03", "卖方履约后的期货仓位自对冲").ToString();
                }
                // An unmatched code is shown as is. For example, "2" on a non-DCE row comes back
                // as "2".
                return SelfCloseFlag;
            }
            set
            {

            }
        }

        /// <summary>
        /// Set from the ExecStatus setter; the grid binds to it to show or hide the row.
        /// </summary>
        public Visibility RowVisibility
        {
            get { return this.m_objModel.RowVisibility; }
            set
            {
                if (this.m_objModel.RowVisibility == value)
                    return;
                this.m_objModel.RowVisibility = value;
                OnPropertyChanged("RowVisibility");
            }
        }

        #endregion

        /// <summary>
        /// Plain get and set with no notification, so replacing the object does not update any
        /// binding.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }

        /// <summary>
        /// CallerMemberName fills strCaller with the calling member's name, so each log line reads
        /// "[ExerciseStatusView][caller]message" before it is handed to the module logger together
        /// with the exception flag.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCaller = null)
        {
            string strTemp = $"[ExerciseStatusView][{strCaller}]{strMsg}";
            ExerciseStatusModule.WriteLog(strTemp, bIsException);
        }
    }
}
