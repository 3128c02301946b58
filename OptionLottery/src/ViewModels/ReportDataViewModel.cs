/*
 * Wraps one order-report row for display: every public property reads and writes a ReportData
 * model and raises a change notification only when the value really changes. Update copies
 * strategy fields from the top level of a dynamic report and order fields from its Data member,
 * reformats dates and times, and turns exec codes into text from a table built in the constructor.
 * UpdateProfit fills the separate profit price and PnL fields and picks a brush by the sign of the
 * PnL. Both methods catch and log any exception instead of passing it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using I4Framework;

namespace OptionLottery.ViewModels
{
    /// <summary>回報資料 ViewModel。</summary>
    public class ReportDataViewModel : ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// Backing store for every public property. It is created with the view model and never
        /// replaced, so it is never null, and all state lives here.
        /// </summary>
        private Models.ReportData m_objModel = new Models.ReportData();
        /// <summary>
        /// Maps exec-type codes, as the exact strings a report carries, to display text. Update
        /// only shows codes found here, so a code such as "16" or "01" leaves ExecType unchanged.
        /// </summary>
        private Dictionary<string, string> m_dicExecType = new Dictionary<string, string>();
        #endregion

        #region CTOR

        public ReportDataViewModel()
        {
            // Each entry takes its text from a resource key and falls back to the given default
            // text. Keys run 0 to 15 plus 21, and each is a string.
            this.m_dicExecType["0"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.0", "委託成功").ToString();
            this.m_dicExecType["1"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.1", "部份委託成功其餘處理中").ToString();
            this.m_dicExecType["2"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.2", "部份委託成功其餘錯誤").ToString();
            this.m_dicExecType["3"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.3", "全部成交").ToString();
            this.m_dicExecType["4"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.4", "部份成交其餘委託處理中").ToString();
            this.m_dicExecType["5"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.5", "部份成交其餘刪單").ToString();
            this.m_dicExecType["6"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.6", "部分成交尚有有效單").ToString();
            this.m_dicExecType["7"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.7", "部份成交其餘錯誤").ToString();
            this.m_dicExecType["8"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.8", "完全刪單成功").ToString();
            this.m_dicExecType["9"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.9", "部份刪單成功").ToString();
            this.m_dicExecType["10"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.10", "委託失敗").ToString();
            this.m_dicExecType["11"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.11", "委託處理中").ToString();
            this.m_dicExecType["12"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.12", "刪改單錯誤").ToString();
            this.m_dicExecType["13"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.13", "洗價中").ToString();
            this.m_dicExecType["14"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.14", "ITS主機已收單").ToString();
            this.m_dicExecType["15"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.15", "等待中").ToString();
            this.m_dicExecType["21"] = Func.GetResource("OptionLottery.ReportDataGrid.Position.ExecType.21", "下單鎖定").ToString();
        }

        /// <summary>
        /// Gets or sets a public property of this class by name through reflection. An unknown name
        /// makes GetProperty return null, and the following call then throws
        /// NullReferenceException. Setting a value of the wrong type makes SetValue throw
        /// ArgumentException.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // Returns the stored display value. For ExecType this is the mapped text, not the
                // raw code.
                return typeof(ReportDataViewModel).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                typeof(ReportDataViewModel).GetProperty(propertyName).SetValue(this, value, null);
            }
        }
        #endregion

        #region Public Property

        /// <summary>策略類型</summary>
        public string StrategyType
        {
            get
            {
                return m_objModel.StrategyType;
            }
            set
            {
                // Every property setter here follows this pattern: return early on an equal value
                // so bindings are not refreshed needlessly. Update relies on this when it writes a
                // property's own value back for a missing field.
                if (this.m_objModel.StrategyType == value)
                {
                    return;
                }
                this.m_objModel.StrategyType = value;
                // The name is passed as text, so it must match the property name exactly, or bound
                // controls will not refresh.
                OnPropertyChanged("StrategyType");
            }
        }

        /// <summary>策略代號</summary>
        public string StrategyID
        {
            get
            {
                return m_objModel.StrategyID;
            }
            set
            {
                if (this.m_objModel.StrategyID == value)
                {
                    return;
                }
                this.m_objModel.StrategyID = value;
                OnPropertyChanged("StrategyID");
            }
        }

        /// <summary>策略序號</summary>
        public string StrategySN
        {
            get
            {
                return m_objModel.StrategySN;
            }
            set
            {
                if (this.m_objModel.StrategySN == value)
                {
                    return;
                }
                this.m_objModel.StrategySN = value;
                OnPropertyChanged("StrategySN");
            }
        }

        /// <summary>策略招式</summary>
        public string MsgType
        {
            get
            {
                return m_objModel.MsgType;
            }
            set
            {
                if (this.m_objModel.MsgType == value)
                {
                    return;
                }
                this.m_objModel.MsgType = value;
                OnPropertyChanged("MsgType");
            }
        }

        /// <summary>策略代號 由Item1後</summary>
        public string ShowStrategyID
        {
            get
            {
                // Set only by Update, as the third '_'-separated part of StrategyID.
                return this.m_objModel.ShowStrategyID;
            }
            set
            {
                if (this.m_objModel.ShowStrategyID == value)
                {
                    return;
                }
                this.m_objModel.ShowStrategyID = value;
                this.OnPropertyChanged("ShowStrategyID");
            }
        }

        /// <summary> 商品代碼 </summary>
        public string Symbol
        {
            get
            {
                return this.m_objModel.Symbol;
            }
            set
            {
                if (this.m_objModel.Symbol == value)
                    return;
                this.m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>日期</summary>
        public string Date
        {
            get
            {
                // Holds the slash-formatted form built by Update, not the raw report text.
                return this.m_objModel.Date;
            }
            set
            {
                if (this.m_objModel.Date == value)
                {
                    return;
                }
                this.m_objModel.Date = value;
                this.OnPropertyChanged("Date");
            }
        }

        /// <summary>時間</summary>
        public string Time
        {
            get
            {
                // Holds the colon-formatted form built by Update.
                return this.m_objModel.Time;
            }
            set
            {
                if (this.m_objModel.Time == value)
                {
                    return;
                }
                this.m_objModel.Time = value;
                this.OnPropertyChanged("Time");
            }
        }

        /// <summary> 成交價格 </summary>
        public string Last
        {
            get
            {
                return this.m_objModel.Last;
            }
            set
            {
                if (this.m_objModel.Last == value)
                    return;

                this.m_objModel.Last = value;
                OnPropertyChanged("Last");
            }
        }

        /// <summary> 委託價格 </summary>
        public string OrderPrice
        {
            get
            {
                // Holds either the raw price text or the fixed market-price text that Update puts
                // in for code "M".
                return this.m_objModel.OrderPrice;
            }
            set
            {
                if (this.m_objModel.OrderPrice == value)
                    return;

                this.m_objModel.OrderPrice = value;
                OnPropertyChanged("OrderPrice");
            }
        }

        /// <summary> 委託數量 </summary>
        public string Qty
        {
            get
            {
                return this.m_objModel.Qty;
            }
            set
            {
                if (this.m_objModel.Qty == value)
                    return;

                this.m_objModel.Qty = value;
                OnPropertyChanged("Qty");
            }
        }

        /// <summary>成交數量</summary>
        public string CumQty
        {
            get
            {
                return this.m_objModel.CumQty;
            }
            set
            {
                if (this.m_objModel.CumQty == value)
                {
                    return;
                }
                this.m_objModel.CumQty = value;
                OnPropertyChanged("CumQty");
            }
        }

        /// <summary> 成交均價 </summary>
        public string AvgPrice
        {
            get
            {
                return this.m_objModel.AvgPrice;
            }
            set
            {
                if (this.m_objModel.AvgPrice == value)
                    return;

                this.m_objModel.AvgPrice = value;
                OnPropertyChanged("AvgPrice");
            }
        }

        /// <summary> 尚餘數量 </summary>
        public string LeavesQty
        {
            get
            {
                return this.m_objModel.LeavesQty;
            }
            set
            {
                if (this.m_objModel.LeavesQty == value)
                    return;

                this.m_objModel.LeavesQty = value;
                OnPropertyChanged("LeavesQty");
            }
        }

        /// <summary> 成交註記 </summary>
        public string ExecType
        {
            get
            {
                // Holds display text taken from m_dicExecType, never the numeric code.
                return this.m_objModel.ExecType;
            }
            set
            {
                if (this.m_objModel.ExecType == value)
                    return;

                this.m_objModel.ExecType = value;
                OnPropertyChanged("ExecType");
            }
        }

        /// <summary> 回報日期 </summary>
        public string UpdateDate
        {
            get
            {
                return this.m_objModel.UpdateDate;
            }
            set
            {
                if (this.m_objModel.UpdateDate == value)
                    return;

                this.m_objModel.UpdateDate = value;
                OnPropertyChanged("UpdateDate");
            }
        }

        /// <summary> 回報時間 </summary>
        public string UpdateTime
        {
            get
            {
                return this.m_objModel.UpdateTime;
            }
            set
            {
                if (this.m_objModel.UpdateTime == value)
                    return;

                this.m_objModel.UpdateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }

        /// <summary> 平倉數量 </summary>
        public string CloseQty
        {
            get
            {
                return this.m_objModel.CloseQty;
            }
            set
            {
                if (this.m_objModel.CloseQty == value)
                    return;

                this.m_objModel.CloseQty = value;
                OnPropertyChanged("CloseQty");
            }
        }

        /// <summary> 留倉數量 </summary>
        public string Position
        {
            get
            {
                return this.m_objModel.Position;
            }
            set
            {
                if (this.m_objModel.Position == value)
                    return;

                this.m_objModel.Position = value;
                OnPropertyChanged("Position");
            }
        }

        /// <summary> 平倉均價 </summary>
        public string CloseAvgPrice
        {
            get
            {
                return this.m_objModel.CloseAvgPrice;
            }
            set
            {
                if (this.m_objModel.CloseAvgPrice == value)
                    return;

                this.m_objModel.CloseAvgPrice = value;
                OnPropertyChanged("CloseAvgPrice");
            }
        }

        /// <summary> 成交價格 </summary>
        public string ProfitLast
        {
            get
            {
                // Filled only by UpdateProfit, so profit updates and order reports each keep their
                // own price.
                return this.m_objModel.ProfitLast;
            }
            set
            {
                if (this.m_objModel.ProfitLast == value)
                    return;

                this.m_objModel.ProfitLast = value;
                OnPropertyChanged("ProfitLast");
            }
        }

        /// <summary> 損益 </summary>
        public string ProfitPnL
        {
            get
            {
                return this.m_objModel.ProfitPnL;
            }
            set
            {
                if (this.m_objModel.ProfitPnL == value)
                    return;

                this.m_objModel.ProfitPnL = value;
                OnPropertyChanged("ProfitPnL");
            }
        }

        /// <summary>損益 - 前景色</summary>
        public Brush ProfitPnL_Foreground
        {
            get
            {
                // Chosen by UpdateProfit from the sign of ProfitPnL.
                return this.m_objModel.ProfitPnL_Foreground;
            }
            set
            {
                // Brushes are compared as objects, so assigning the same shared module brush again
                // raises nothing.
                if (this.m_objModel.ProfitPnL_Foreground == value)
                {
                    return;
                }
                this.m_objModel.ProfitPnL_Foreground = value;
                OnPropertyChanged("ProfitPnL_Foreground");
            }
        }
        #endregion

        #region Public Method

        /// <summary>更新資料</summary>
        public void Update(dynamic dyReport)
        {
            try
            {
                string p;

                #region 策略類型

                // The strategy fields are read from the report object itself, while later fields
                // come from dyReport.Data. When a field is absent, the current value is assigned
                // back and the setter ignores it. The same out variable p is reused for every
                // lookup.
                this.StrategyType = this.IsExistInDynamic(dyReport, "StrategyType", out p) ? p : this.StrategyType;
                #endregion

                #region 策略代號

                this.StrategyID = this.IsExistInDynamic(dyReport, "StrategyID", out p) ? p : this.StrategyID;
                #endregion

                #region 策略序號

                this.StrategySN = this.IsExistInDynamic(dyReport, "StrategySN", out p) ? p : this.StrategySN;
                #endregion

                #region 策略招式

                this.MsgType = this.IsExistInDynamic(dyReport, "MsgType", out p) ? p : this.MsgType;
                #endregion

                #region 策略代號 - 由Item1後

                {
                    // This runs after StrategyID is updated, so it uses the new id. For "A_B_C_D"
                    // the split gives four parts and ShowStrategyID becomes "C". With fewer than
                    // three parts, the previous ShowStrategyID stays.
                    if (!String.IsNullOrEmpty(this.StrategyID) &&
                         this.StrategyID.Split('_').Count() >= 3)
                    {
                        this.ShowStrategyID = this.StrategyID.Split('_')[2];
                    }
                }
                #endregion
                #region 商品代碼

                // If reading Data fails, the catch below logs it, and the strategy fields already
                // assigned above keep their new values.
                this.Symbol = this.IsExistInDynamic(dyReport.Data, "Symbol", out p) ? p : this.Symbol;
                #endregion
                #region 日期
                {
                    // A missing or empty date leaves Date unchanged rather than clearing it.
                    var d = this.IsExistInDynamic(dyReport.Data, "Date", out p) ? p : null;
                    if (!String.IsNullOrEmpty(d))
                    {
                        // For "YYYYMMDD", Insert(6) gives "YYYYMM/DD" and then Insert(4) gives
                        // "YYYY/MM/DD". Inserting at the later index first keeps the earlier index
                        // valid. Text shorter than 6 characters throws, which ends Update early.
                        this.Date = d.Insert(6, "/").Insert(4, "/");
                    }
                }
                #endregion
                #region 時間
                {
                    var t = this.IsExistInDynamic(dyReport.Data, "Time", out p) ? p : null;
                    if (!String.IsNullOrEmpty(t))
                    {
                        // A five-digit time lacks its leading zero: "93015" becomes "093015".
                        if (t.Length == 5) t = "0" + t;
                        if (t.Length == 6)
                        {
                            // "093015" becomes "0930:15" and then "09:30:15". Any length other
                            // than 6 after padding is ignored, so the old Time stays.
                            this.Time = t.Insert(4, ":").Insert(2, ":");
                        }
                    }
                }
                #endregion
                #region 回報日期
                {
                    // Same formatting as Date, but applied to the report's update date.
                    var d = this.IsExistInDynamic(dyReport.Data, "UpdateDate", out p) ? p : null;
                    if (!String.IsNullOrEmpty(d))
                    {
                        this.UpdateDate = d.Insert(6, "/").Insert(4, "/");
                    }
                }
                #endregion
                #region 回報時間
                {
                    var t = this.IsExistInDynamic(dyReport.Data, "UpdateTime", out p) ? p : null;
                    if (!String.IsNullOrEmpty(t))
                    {
                        // Same padding and length rules as Time, for the report's update time.
                        if (t.Length == 5) t = "0" + t;
                        if (t.Length == 6)
                        {
                            this.UpdateTime = t.Insert(4, ":").Insert(2, ":");
                        }
                    }
                }
                #endregion

                #region 成交價格
                // This field and the numeric fields below are copied as raw text, with no parsing
                // or validation.
                this.Last = this.IsExistInDynamic(dyReport.Data, "Last", out p) ? p : this.Last;
                #endregion
                #region 委託價格
                {
                    var d = this.IsExistInDynamic(dyReport.Data, "OrderPrice", out p) ? p : null;
                    if (!String.IsNullOrEmpty(d))
                    {
                        // Only the exact value "M" is replaced, with fixed text that is not read
                        // from resources. Any other non-empty value is shown as is.
                        if (d.Equals("M"))
                            this.OrderPrice = "一定範圍市價";
                        else this.OrderPrice = d;
                    }
                }
                #endregion
                #region 委託數量
                // An absent quantity keeps its previous value, so a partial report does not blank
                // out the row.
                this.Qty = this.IsExistInDynamic(dyReport.Data, "Qty", out p) ? p : this.Qty;
                #endregion
                #region 成交數量
                this.CumQty = this.IsExistInDynamic(dyReport.Data, "CumQty", out p) ? p : this.CumQty;
                #endregion
                #region 平倉數量
                this.CloseQty = this.IsExistInDynamic(dyReport.Data, "CloseQty", out p) ? p : this.CloseQty;
                #endregion
                #region 留倉數量
                this.Position = this.IsExistInDynamic(dyReport.Data, "Position", out p) ? p : this.Position;
                #endregion
                #region 成交均價
                this.AvgPrice = this.IsExistInDynamic(dyReport.Data, "AvgPrice", out p) ? p : this.AvgPrice;
                #endregion
                #region 平倉均價
                this.CloseAvgPrice = this.IsExistInDynamic(dyReport.Data, "CloseAvgPrice", out p) ? p : this.CloseAvgPrice;
                #endregion
                #region 尚餘數量
                this.LeavesQty = this.IsExistInDynamic(dyReport.Data, "LeavesQty", out p) ? p : this.LeavesQty;
                #endregion
                #region 成交註記
                {
                    // The code must be non-empty and present in the table. Otherwise ExecType
                    // keeps its last shown status instead of showing an unknown code.
                    var exec = this.IsExistInDynamic(dyReport.Data, "ExecType", out p) ? p : null;
                    if (!String.IsNullOrEmpty(exec) && this.m_dicExecType.ContainsKey(exec))
                    {
                        this.ExecType = this.m_dicExecType[exec];
                    }
                }
                #endregion


            }
            catch (Exception ex)
            {
                // The full exception text is logged as an exception, and nothing is rethrown.
                // Properties set before the failure keep their new values, so the row can be
                // partly updated.
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>更新獲利</summary>
        /// <param name="dyReport"></param>
        public void UpdateProfit(dynamic dyReport)
        {
            try
            {
                string p;


                #region 成交價格
                {
                    // Reads Data.Last, like Update does, but stores it in ProfitLast so the fill
                    // price in Last is not overwritten.
                    this.ProfitLast = this.IsExistInDynamic(dyReport.Data, "Last", out p) ? p : this.ProfitLast;
                }
                #endregion
                #region 損益
                {
                    Decimal decPnL = 0;
                    // PnL stays text. When the field is absent, the previous ProfitPnL is kept and
                    // still drives the colour below.
                    this.ProfitPnL = this.IsExistInDynamic(dyReport.Data, "PnL", out p) ? p : this.ProfitPnL;
                    // The return value is ignored. Null or unparseable text leaves decPnL at 0,
                    // which selects the par brush.
                    Decimal.TryParse(this.ProfitPnL, out decPnL);
                    // Worked example: "-12.5" parses below zero and gets the down brush, "3" gets
                    // the up brush, and "0" or "abc" gets the par brush. The brush is reassigned
                    // on every call.
                    if (decPnL == 0)
                    {
                        ProfitPnL_Foreground = OptionLotteryModule.Foreground_Par;
                    }
                    else if (decPnL > 0)
                    {
                        ProfitPnL_Foreground = OptionLotteryModule.Foreground_Up;
                    }
                    else
                    {
                        ProfitPnL_Foreground = OptionLotteryModule.Foreground_Down;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged the same way as in Update, and a failure here leaves ProfitLast possibly
                // updated while the PnL colour is not.
                this.WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region Private Method
        /// <summary>是否存在於動態物件中</summary>
        private bool IsExistInDynamic(dynamic dyReport, string name, out string property)
        {
            property = null;
            // The module's DoesPropertyExist decides both the result and the string returned. A
            // true result makes Update and UpdateProfit overwrite the field, and false keeps the
            // current value.
            return OptionLotteryModule.DoesPropertyExist(dyReport, name, out property);
        }

        /// <summary>Method for writing a log.</summary>
        /// <param name="strMsg">Log message.</param>
        /// <param name="bIsException">Determines whether log type is 'Exception'.</param>
        /// <param name="strCaller">Caller name.</param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills in the calling method, so a failure in Update is logged with
            // the prefix "[ReportDataViewModel][Update]".
            OptionLotteryModule.WriteLog("[ReportDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
        #endregion
    }
}
