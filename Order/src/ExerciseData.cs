/*
 * Wraps one option exercise, abandon or self-close record as a bindable row. The constructor
 * copies the string fields, works out whether the row's action button is enabled, and resolves a
 * contract code and display name. Resolution goes through Common helpers, then TCoreAPI.Util
 * lookups cached across instances in Common.dict_symbolLookUp, and finally falls back to Symbol.
 * Setters raise PropertyChanged through Notify; setters of raw flags also notify their derived
 * ...String property, and the ActionType and ExecStatus setters re-run ChangeButtonEnable so
 * BtnEnable keeps up. The ...String getters turn codes into text through Func.GetResource keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using I4Framework;


namespace Order
{
    public class ExerciseData : INotifyPropertyChanged
    {

        private string _LoginID;
        private string _UserName;
        private string _BrokerID;
        private string _BrokerName;
        private string _Account;
        private string _AccountName;
        private string _Symbol;
        private string _SymbolA;
        private string _SymbolB;
        private string _SpreadType;
        private string _SpreadTypeString;
        private string _IsOffset;
        private string _SelfCloseRef;
        private string _Underlying;
        private string _Product;
        private string _Contract;
        private string _ContractName;
        private string _Volume;
        private string _OffsetFlag;
        private string _HedgeFlag;
        private string _ActionType;
        private string _PosiDirection;
        private string _ReservePositionFlag;
        private string _CloseFlag;
        private string _RequestID;
        private string _ExchangeID;
        private string _ExchangeInstID;
        private string _TradingDay;
        private string _SettlementID;
        private string _InsertDate;
        private string _InsertTime;
        private string _CancelTime;
        private string _ExecResult;
        private string _StatusMsg;


        /// <summary>
        /// Whether the row's action button is enabled; the constructor writes this field directly,
        /// while later changes go through the BtnEnable setter from ChangeButtonEnable.
        /// </summary>
        private bool _BtnEnable;

        private string _ExecOrderSysID;
        private string _ExecStatus;
        private string _UpdateTime;
        private string _SetPRIADJ;
        private string _SelfCloseFlag;



        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Object reference exposed through dataobj; the constructor points it at this instance,
        /// and the public setter can replace it later.
        /// </summary>
        private object _dataobj;

        /// <summary>
        /// Contract and ContractName have no parameters; they are produced only by the resolution
        /// steps at the end. The symbolA and symbolB arguments are stored first but can be
        /// overwritten by the ref call to Common.GetSymbolAB.
        /// </summary>
        public ExerciseData(string loginID,
                            string userName,
                            string brokerID,
                            string brokerName,
                            string account,
                            string accountName,
                            string symbol,
                            string volume,
                            string offsetFlag,
                            string hedgeFlag,
                            string actionType,
                            string posiDirection,
                            string reservePositionFlag,
                            string closeFlag,
                            string requestID,
                            string exchangeID,
                            string exchangeInstID,
                            string tradingDay,
                            string settlementID,
                            string insertDate,
                            string insertTime,
                            string cancelTime,
                            string execResult,
                            string statusMsg,
                            string execOrderSysID,
                            string execStatus,
                            string updateTime,
                            string setPRIADJ,
                            string selfCloseFlag,
                            string symbolA,
                            string symbolB,
                            string spreadType,
                            string spreadTypeString,
                            string product,
                            string isOffset,
                            string selfCloseRef,
                            string underlying)
        {
            // Defaults dataobj to the row itself.
            _dataobj = this;

            _LoginID = loginID;
            _UserName = userName;
            _BrokerID = brokerID;
            _BrokerName = brokerName;
            _Account = account;
            _AccountName = accountName;
            _Symbol = symbol;
            _Volume = volume;
            _OffsetFlag = offsetFlag;
            _HedgeFlag = hedgeFlag;
            _ActionType = actionType;
            _PosiDirection = posiDirection;
            _ReservePositionFlag = reservePositionFlag;
            _CloseFlag = closeFlag;
            _RequestID = requestID;
            _ExchangeID = exchangeID;
            _ExchangeInstID = exchangeInstID;
            _TradingDay = tradingDay;
            _SettlementID = settlementID;
            _InsertDate = insertDate;
            _InsertTime = insertTime;
            _CancelTime = cancelTime;
            _ExecResult = execResult;
            _StatusMsg = statusMsg;
            _ExecOrderSysID = execOrderSysID;
            _ExecStatus = execStatus;
            _UpdateTime = updateTime;
            _SetPRIADJ = setPRIADJ;
            _SelfCloseFlag = selfCloseFlag;
            _SymbolA = symbolA;
            _SymbolB = symbolB;
            _SpreadType = spreadType;
            _SpreadTypeString = spreadTypeString;
            // These four go through their setters rather than the fields. The Notify calls have no
            // effect at this point, because no handler can be attached before construction
            // finishes.
            this.Product = product;
            this.IsOffset = isOffset;
            this.SelfCloseRef = selfCloseRef;
            this.Underlying = underlying;
            // Same rule as ChangeButtonEnable, applied to the field so no event fires: the button
            // is enabled only when ActionType is "1", "2" or "3" and ExecStatus is "1", "2" or
            // "4". For example, ActionType "3" with ExecStatus "4" enables it. ActionType "3" with
            // ExecStatus "3", or ActionType "5" with any status, disables it.
            if (_ActionType == "1" || _ActionType == "2")
            {
                //行权/放弃行权
                if (_ExecStatus == "1" || _ExecStatus == "2" || _ExecStatus == "4")
                {
                    _BtnEnable = true;
                }
                else
                {
                    _BtnEnable = false;
                }
            }
            else if (_ActionType == "3")
            {
                //对冲
                if (_ExecStatus == "1" || _ExecStatus == "2" || _ExecStatus == "4")
                {
                    _BtnEnable = true;
                }
                else
                {
                    _BtnEnable = false;
                }
            }
            else
            {
                _BtnEnable = false;
            }


            // Symbol is handed to Common.GetSymbolAB with the two legs passed by ref, so the leg
            // values can change before the contract code and name are derived from them in the
            // next call.
            Common.GetSymbolAB(_Symbol, ref _SymbolA, ref _SymbolB);
            Common.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Contract, ref _ContractName);

            // When the Common helper leaves no contract code, TCoreAPI.Util.GetSymbolName supplies
            // one. The check near the end covers the case where this also yields null or empty.
            if (string.IsNullOrEmpty(_Contract))
            {
                _Contract = TCoreAPI.Util.GetSymbolName(this.Symbol);
            }
            // Any exception in the name lookup is logged and swallowed, so construction still
            // completes and falls back to Symbol. This includes the IndexOutOfRangeException from
            // Split when the first entry has no comma.
            try
            {
                //查询交易所返回名称
                if (string.IsNullOrEmpty(_ContractName) && !string.IsNullOrEmpty(this.Symbol))
                {
                    //获取UI合约名称
                    List<string> lstInfo;
                    // Reached only when no name is known yet and Symbol is non-empty.
                    // Common.dict_symbolLookUp holds earlier lookup results per symbol for all
                    // instances, so a cached symbol skips the TCoreAPI.Util.SymbolLookup call.
                    if (Common.dict_symbolLookUp.TryGetValue(_Symbol, out lstInfo))
                    {
                        // Guards the [0] index: an empty cached list leaves the name empty, and it
                        // then falls back to Symbol.
                        if (lstInfo.Count > 0)
                        {
                            // The name is the second comma-separated field of the first entry; an
                            // entry "a,b,c" gives "b". A blank first entry leaves the name empty
                            // for the fallback below.
                            if (lstInfo[0].Trim() != "")
                            {
                                //内容不为空时，拆分表头和内容
                                _ContractName = lstInfo[0].Split(',')[1];
                            }
                        }
                    }
                    else
                    {
                        // On a cache miss, the symbol is looked up through
                        // TCoreAPI.Util.SymbolLookup.
                        List<string> list_Contract = TCoreAPI.Util.SymbolLookup(0, _Symbol);
                        if (list_Contract.Count > 0)
                        {
                            // Only a non-empty result is cached, as a new list made by ToList. A
                            // symbol with no entries is therefore queried again by every later
                            // instance.
                            Common.dict_symbolLookUp[_Symbol] = list_Contract.ToList();
 
                            // Same extraction as the cached path: the second comma field of the
                            // first entry, skipped when that entry is blank.
                            if (list_Contract[0].Trim() != "")
                            {
                                //内容不为空时，拆分表头和内容
                                _ContractName = list_Contract[0].Split(',')[1];
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the message and stack trace through Func.SystemLogger at error level, with
                // this instance as the source.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Final fallbacks: whatever is still null or empty becomes Symbol, so Contract and
            // ContractName are non-empty whenever Symbol is non-empty.
            if (string.IsNullOrEmpty(_Contract))
            {
                _Contract = Symbol;
            }
            if (string.IsNullOrEmpty(_ContractName))
            {
                _ContractName = Symbol;
            }
        }
        /// <summary>
        /// Recomputes the button state through the BtnEnable setter, so an actual change raises a
        /// BtnEnable notification. It is called by the ActionType and ExecStatus setters after they
        /// store their new value, and uses the same rule as the constructor.
        /// </summary>
        private void ChangeButtonEnable()
        {
            // Example: moving ExecStatus from "4" to "3" while ActionType is "1" switches the
            // button off.
            if (ActionType == "1" || ActionType == "2")
            {
                //行权/放弃行权
                if (ExecStatus == "1" || ExecStatus == "2" || ExecStatus == "4")
                {
                    BtnEnable = true;
                }
                else
                {
                    BtnEnable = false;
                }
            }
            else if (ActionType == "3")
            {
                //对冲
                if (ExecStatus == "1" || ExecStatus == "2" || ExecStatus == "4")
                {
                    BtnEnable = true;
                }
                else
                {
                    BtnEnable = false;
                }
            }
            else
            {
                BtnEnable = false;
            }
        }

        /// <summary>
        /// Always returns an empty string; the setter discards anything assigned.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }



        /// <summary>
        /// Computed on every read by Common.GetShowAccount from BrokerID and Account, with no
        /// backing field. That is why the BrokerID and Account setters also raise a ShowAccount
        /// notification. Assignments are discarded.
        /// </summary>
        public string ShowAccount
        {
            get { return Common.GetShowAccount(BrokerID, Account); }
            set
            {

            }
        }

        public string LoginID
        {
            get { return _LoginID; }
            set
            {
                // Every setter in this class returns early when the value is unchanged; string
                // equality is by value, so assigning the same text raises no event.
                if (_LoginID == value) return;
                _LoginID = value;
                Notify("LoginID");
            }
        }


        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (_UserName == value) return;
                _UserName = value;
                Notify("UserName");
            }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
                Notify("BrokerID");
                Notify("ShowAccount");
            }
        }

        public string BrokerName
        {
            get { return _BrokerName; }
            set
            {
                if (_BrokerName == value) return;
                _BrokerName = value;
                Notify("BrokerName");
            }
        }

        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                _Account = value;
                Notify("Account");
                Notify("ShowAccount");

            }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value) return;
                _AccountName = value;
                Notify("AccountName");
            }
        }

        /// <summary>
        /// 组合代码
        /// </summary>
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }


        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
        }

        public string IsOffset
        {
            get { return _IsOffset; }
            set
            {
                if (_IsOffset == value) return;
                _IsOffset = value;
                Notify("IsOffset");
            }
        }

        public string SelfCloseRef
        {
            get { return _SelfCloseRef; }
            set
            {
                if (_SelfCloseRef == value) return;
                _SelfCloseRef = value;
                Notify("SelfCloseRef");
            }
        }

        public string Underlying
        {
            get { return _Underlying; }
            set
            {
                if (_Underlying == value) return;
                _Underlying = value;
                Notify("Underlying");
            }
        }

        /// <summary>
        /// 合约代码
        /// </summary>
        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract == value) return;
                _Contract = value;
                Notify("Contract");
            }
        }

        /// <summary>
        /// 合约名称
        /// </summary>
        public string ContractName
        {
            get { return _ContractName; }
            set
            {
                if (_ContractName == value) return;
                _ContractName = value;
                Notify("ContractName");
            }
        }

        public string Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value) return;
                _Volume = value;
                Notify("Volume");
            }
        }

        /// <summary>
        /// 开平标记
        /// </summary>
        public string OffsetFlag
        {
            get { return _OffsetFlag; }
            set
            {
                if (_OffsetFlag == value) return;
                _OffsetFlag = value;
                Notify("OffsetFlag");
                // OffsetFlagString is derived from OffsetFlag, so it is notified here too;
                // otherwise a bound display would keep the old text.
                Notify("OffsetFlagString");
            }
        }

        /// <summary>
        /// (平)开平标记字符串
        /// </summary>
        public string OffsetFlagString
        {
            get
            {
                // Maps "1", "2" and "3" to the resource keys ExerciseStatus.k11.1 to k11.3,
                // passing English text as the second argument. Any other value, including null,
                // yields an empty string.
                if (OffsetFlag == "1") return Func.GetResource("ExerciseStatus.k11.1", "Close").ToString();
                if (OffsetFlag == "2") return Func.GetResource("ExerciseStatus.k11.2", "Close Today").ToString();
                if (OffsetFlag == "3") return Func.GetResource("ExerciseStatus.k11.3", "Close Yesterday").ToString();
                return "";

            }
            set
            {
            }

        }
        /// <summary>
        /// 投机套利保值标志
        /// </summary>
        public string HedgeFlag
        {
            get { return _HedgeFlag; }
            set
            {
                if (_HedgeFlag == value) return;
                _HedgeFlag = value;
                Notify("HedgeFlag");
                Notify("HedgeFlagString");
            }
        }

        /// <summary>
        /// (投机hedge)投机套利保值字符串
        /// </summary>
        public string HedgeFlagString
        {
            // The key is built from the raw flag, so HedgeFlag "1" looks up "HedgeFlag.1", with
            // the raw flag as the second argument. ActionTypeString, PosiDirectionString,
            // ReservePositionFlagString and CloseFlagString use the same pattern.
            get { return Func.GetResource("HedgeFlag." + HedgeFlag, HedgeFlag).ToString(); }
            set
            {
            }
        }

        /// <summary>
        /// 动作类型
        /// </summary>
        public string ActionType
        {
            get { return _ActionType; }
            set
            {
                if (_ActionType == value) return;
                _ActionType = value;
                // ActionType feeds ActionTypeString and CancelString, so both are notified.
                // ChangeButtonEnable then re-evaluates the button, because its rule depends on the
                // action.
                Notify("ActionType");
                Notify("ActionTypeString");
                Notify("CancelString");
                ChangeButtonEnable();
            }
        }
        /// <summary>
        /// (期权执行)动作类型字符串
        /// </summary>
        public string ActionTypeString
        {
            get { return Func.GetResource("ActionType." + ActionType, ActionType).ToString(); }
            set
            {
            }
        }

        /// <summary>
        /// (期权执行)持仓方向
        /// </summary>
        public string PosiDirection
        {
            get { return _PosiDirection; }
            set
            {
                if (_PosiDirection == value) return;
                _PosiDirection = value;
                Notify("PosiDirection");
                Notify("PosiDirectionString");
            }
        }

        /// <summary>
        /// (期权执行)持仓方向字符串
        /// </summary>
        public string PosiDirectionString
        {
            get { return Func.GetResource("PosiDirection." + PosiDirection, PosiDirection).ToString(); }
            set
            {
            }
        }


        /// <summary>
        /// (期权执行)是否执行后保留期货头寸的标记
        /// </summary>
        public string ReservePositionFlag
        {
            get { return _ReservePositionFlag; }
            set
            {
                if (_ReservePositionFlag == value) return;
                _ReservePositionFlag = value;
                Notify("ReservePositionFlag");
                Notify("ReservePositionFlagString");
            }
        }

        /// <summary>
        /// (期权执行)是否执行后保留期货头寸的标记字符串
        /// </summary>
        public string ReservePositionFlagString
        {
            get { return Func.GetResource("ReservePositionFlag." + ReservePositionFlag, ReservePositionFlag).ToString(); }
            set
            {
            }
        }

        /// <summary>
        /// (期权执行)对冲平仓标志
        /// </summary>
        public string CloseFlag
        {
            get { return _CloseFlag; }
            set
            {
                if (_CloseFlag == value) return;
                _CloseFlag = value;
                Notify("CloseFlag");
                Notify("CloseFlagString");
            }
        }

        /// <summary>
        /// (期权执行)对冲平仓标志字符串
        /// </summary>
        public string CloseFlagString
        {
            get { return Func.GetResource("CloseFlag." + CloseFlag, CloseFlag).ToString(); }
            set
            {
            }
        }

        public string RequestID
        {
            get { return _RequestID; }
            set
            {
                if (_RequestID == value) return;
                _RequestID = value;
                Notify("RequestID");
            }
        }
        public string ExchangeID
        {
            get { return _ExchangeID; }
            set
            {
                if (_ExchangeID == value) return;
                _ExchangeID = value;
                Notify("ExchangeID");
            }
        }

        public string ExchangeInstID
        {
            get { return _ExchangeInstID; }
            set
            {
                if (_ExchangeInstID == value) return;
                _ExchangeInstID = value;
                Notify("ExchangeInstID");
            }
        }

        /// <summary>
        /// 交易日
        /// </summary>
        public string TradingDay
        {
            get { return _TradingDay; }
            set
            {
                if (_TradingDay == value) return;
                _TradingDay = value;
                Notify("TradingDay");
            }
        }

        /// <summary>
        /// 结算编号
        /// </summary>
        public string SettlementID
        {
            get { return _SettlementID; }
            set
            {
                if (_SettlementID == value) return;
                _SettlementID = value;
                Notify("SettlementID");
            }
        }

        /// <summary>
        /// 报单日期
        /// </summary>
        public string InsertDate
        {
            get { return _InsertDate; }
            set
            {
                if (_InsertDate == value) return;
                _InsertDate = value;
                Notify("InsertDate");
            }
        }

        /// <summary>
        /// 委托时间
        /// </summary>
        public string InsertTime
        {
            get { return _InsertTime; }
            set
            {
                if (_InsertTime == value) return;
                _InsertTime = value;
                Notify("InsertTime");
            }
        }

        /// <summary>
        /// 撤销时间
        /// </summary>
        public string CancelTime
        {
            get { return _CancelTime; }
            set
            {
                if (_CancelTime == value) return;
                _CancelTime = value;
                Notify("CancelTime");
            }
        }

        public string ExecResult
        {
            get { return _ExecResult; }
            set
            {
                if (_ExecResult == value) return;
                _ExecResult = value;
                Notify("ExecResult");
            }
        }
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg == value) return;
                _StatusMsg = value;
                Notify("StatusMsg");
            }
        }

        /// <summary>
        /// State of the row's action button; normally driven by ChangeButtonEnable rather than
        /// assigned directly.
        /// </summary>
        public bool BtnEnable
        {
            get { return _BtnEnable; }
            set
            {
                if (_BtnEnable == value) return;
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }

        /// <summary>
        /// 行权编号
        /// </summary>
        public string ExecOrderSysID
        {
            get { return _ExecOrderSysID; }
            set
            {
                if (_ExecOrderSysID == value) return;
                _ExecOrderSysID = value;
                Notify("ExecOrderSysID");
            }
        }

        /// <summary>
        /// 报单状态
        /// </summary>
        public string ExecStatus
        {
            get { return _ExecStatus; }
            set
            {
                if (_ExecStatus == value) return;
                _ExecStatus = value;
                // ExecStatus also drives the button rule, so ChangeButtonEnable runs after the new
                // status is stored. For example, ExecStatus "4" with ActionType "1" turns the
                // button on.
                Notify("ExecStatus");
                Notify("ExecStatusString");
                ChangeButtonEnable();
            }
        }

        public string ExecStatusString
        {
            // Always starts with the raw status and a colon: ExecStatus "2" gives "2:" followed by
            // the text for key ExecStatus.2, with an empty string as the second argument. A null
            // status builds key "ExecStatus." and starts the result with just ":".
            get { return ExecStatus + ":" + Func.GetResource("ExecStatus." + ExecStatus, "").ToString(); }
            set
            {
            }
        }

        /// <summary>
        /// Caption for the cancel action, with no backing field; it refreshes through the
        /// notification raised by the ActionType setter.
        /// </summary>
        public string CancelString
        {
            get
            {
                // ActionType "1", "2" and "3" each get their own caption key. Any other value
                // reuses key ExerciseStatus.k27 with the plainer second argument "Cancel".
                if (ActionType == "1") return Func.GetResource("ExerciseStatus.k27", "Cancel Exercise").ToString();
                if (ActionType == "2") return Func.GetResource("ExerciseStatus.k31", "Cancel Waiver").ToString();
                if (ActionType == "3") return Func.GetResource("ExerciseStatus.k34", "Cancel Self Close").ToString();
                return Func.GetResource("ExerciseStatus.k27", "Cancel").ToString();
            }
            set
            {
            }
        }


        /// <summary>
        /// 最后修改时间
        /// </summary>
        public string UpdateTime
        {
            get { return _UpdateTime; }
            set
            {
                if (_UpdateTime == value) return;
                _UpdateTime = value;
                Notify("UpdateTime");
            }
        }

        /// <summary>
        /// 有效期前价差
        /// </summary>
        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set
            {
                if (_SetPRIADJ == value) return;
                _SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }

        /// <summary>
        /// 自仓平仓方式
        /// </summary>
        public string SelfCloseFlag
        {
            get { return _SelfCloseFlag; }
            set
            {
                if (_SelfCloseFlag == value) return;
                _SelfCloseFlag = value;
                // SelfCloseFlagString is derived from this flag, so it is notified together with
                // it.
                Notify("SelfCloseFlag");
                Notify("SelfCloseFlagString");
            }
        }

        /// <summary>
        /// 自仓平仓方式字符串
        /// </summary>
        public string SelfCloseFlagString
        {
            get
            {
                // The mapping is chosen by exchange. If the upper-cased ExchangeID contains "DCE"
                // or Symbol contains ".DCE.", four modes keyed SelfCloseWindow.Mode.1 to Mode.4
                // are used. ExchangeID must be non-null here, since ToUpper is called on it before
                // anything else.
                if (ExchangeID.ToUpper().Contains("DCE") || Symbol.Contains(".DCE."))
                {
                    if (SelfCloseFlag == "1")
                        return Func.GetResource("SelfCloseWindow.Mode.1", "行权后期货对冲").ToString();
                    if (SelfCloseFlag == "2")
                        return Func.GetResource("SelfCloseWindow.Mode.2", "期权对冲").ToString();
                    if (SelfCloseFlag == "3")
                        return Func.GetResource("SelfCloseWindow.Mode.3", "履约后期货对冲").ToString();
                    if (SelfCloseFlag == "4")
                        return Func.GetResource("SelfCloseWindow.Mode.4", "期货对冲").ToString();

                    // Flags outside "1" to "4" are shown as their raw text.
                    return SelfCloseFlag;
                }
                else
                {
                    // Other exchanges map only "1" and "3", to keys SelfCloseWindow.k02 and k03,
                    // with the raw flag as the second argument. Unmatched flags are returned
                    // as-is, so "2" shows as "2".
                    if (SelfCloseFlag == "1")
                        return Func.GetResource("SelfCloseWindow.k02", SelfCloseFlag).ToString();
                    if (SelfCloseFlag == "3")
                        return Func.GetResource("SelfCloseWindow.k03", SelfCloseFlag).ToString();

                    return SelfCloseFlag;
                }
            }
            set { }
        }

        /// <summary>
        /// Returns the reference set in the constructor (this instance) unless it has been
        /// reassigned. Unlike the other properties, its setter has no equality check and raises no
        /// notification.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }


    }
}
