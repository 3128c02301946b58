/*
 * Wraps one order record for an order summary grid, exposing its fields as change-notifying
 * properties over an OrderData model. Update takes a report object built from JSON and reads
 * strategy fields from its top level and order fields from its nested "Data" object. Along the way
 * it reformats date and time strings, turns price codes into readable labels, and maps result and
 * action codes through two dictionaries that the constructor fills with localized text. A string
 * indexer lets callers get or set any public property by name through reflection, and any
 * exception inside Update is written to the log instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using OptionLottery.Models;

using I4Framework;

namespace OptionLottery.ViewModels
{
    /// <summary>
    /// 委托総表資料的ViewModel
    /// </summary>
    public class OrderDataViewModel : ViewModelBase
    {
        #region "索引子 依屬性名稱存取"
        /// <summary> 依屬性名稱取得或設定屬性值 </summary>
        /// <param name="propertyName">屬性名稱</param>
        public object this[string propertyName]
        {
            get
            {
                // The name must match a public property exactly; for an unknown name GetProperty
                // returns null and the call throws before any value is read.
                return typeof(OrderDataViewModel).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                // The value must fit the property's type. SegType is an int, so assigning a string
                // through the indexer makes reflection throw instead of converting it.
                typeof(OrderDataViewModel).GetProperty(propertyName).SetValue(this, value, null);
            }
        }
        #endregion

        #region "建構式 OrderDataViewModel"
        /// <summary> 委托総表資料的ViewModel的建構子 </summary>
        public OrderDataViewModel()
        {
            // The keys are the raw string codes that the report carries, negative ones included.
            // Update looks them up by exact string, so a code such as "01" or " 1" finds no entry.
            m_dicResultExecType["0"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.0", "送單中").ToString();
            m_dicResultExecType["1"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.1", "委托成功").ToString();
            m_dicResultExecType["-1"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.-1", "委托失敗").ToString();
            m_dicResultExecType["2"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.2", "平倉成功").ToString();
            m_dicResultExecType["-2"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.-2", "平倉失敗").ToString();
            m_dicResultExecType["3"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.3", "刪單成功").ToString();
            m_dicResultExecType["-3"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.-3", "刪單失敗").ToString();
            m_dicResultExecType["-101"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Result.-101", "帳號未就緒").ToString();

            // Action codes use their own dictionary, separate from the result codes, so the key
            // "1" can mean different things in the two tables.
            m_dicActionExecType["1"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Action.1", "開").ToString();
            m_dicActionExecType["2"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Action.2", "平").ToString();
            m_dicActionExecType["3"] = Func.GetResource("OptionLottery.ReportDataGrid.OrderRecord.Action.3", "刪").ToString();
        }
        #endregion

        #region "変数宣告"
        /// <summary> 委托総表資料</summary>
        private OrderData m_objModel = new OrderData();

        /// <summary> 委托狀態回報辭典Dictionary </summary>
        private Dictionary<string, string> m_dicResultExecType = new Dictionary<string, string>();

        /// <summary> 下單OR刪單回報辭典Dictionary </summary>
        private Dictionary<string, string> m_dicActionExecType = new Dictionary<string, string>();
        #endregion

        #region "委托総表欄位資料屬性"
        /// <summary> 策略類型 屬性 </summary>
        public string StrategyType
        {
            get
            {
                return m_objModel.StrategyType;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.StrategyType == value)
                {
                    return;
                }
                m_objModel.StrategyType = value;

                // The model is updated before the notification is raised, so any handler that
                // reads StrategyType during the event already sees the new value.
                OnPropertyChanged("StrategyType");
            }
        }

        /// <summary> 策略編號 屬性 </summary>
        public string StrategyID
        {
            get
            {
                return m_objModel.StrategyID;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.StrategyID == value)
                {
                    return;
                }
                // StrategyID also drives ShowStrategyID, which Update recomputes from it after the
                // top-level fields are read.
                m_objModel.StrategyID = value;

                OnPropertyChanged("StrategyID");
            }
        }

        /// <summary> 策略編號SN(delOrder) 屬性 </summary>
        public string StrategySN
        {
            get
            {
                return m_objModel.StrategySN;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.StrategySN == value)
                {
                    return;
                }
                m_objModel.StrategySN = value;

                OnPropertyChanged("StrategySN");
            }
        }

        /// <summary> 委託類型 屬性 </summary>
        public string MsgType
        {
            get
            {
                return m_objModel.MsgType;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.MsgType == value)
                {
                    return;
                }
                m_objModel.MsgType = value;

                OnPropertyChanged("MsgType");
            }
        }

        /// <summary> 輸出顯示的策略編號 屬性 </summary>
        public string ShowStrategyID
        {
            get
            {
                return m_objModel.ShowStrategyID;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.ShowStrategyID == value)
                {
                    return;
                }
                // Update derives this value from the third underscore-separated segment of
                // StrategyID. If a later ID has fewer segments, the old value stays.
                m_objModel.ShowStrategyID = value;

                OnPropertyChanged("ShowStrategyID");
            }
        }

        /// <summary> 商品名稱 屬性 </summary>
        public string Symbol
        {
            get
            {
                return m_objModel.Symbol;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Symbol == value)
                {
                    return;
                }
                m_objModel.Symbol = value;

                OnPropertyChanged("Symbol");
            }
        }

        /// <summary> 成交日期 屬性 </summary>
        public string Date
        {
            get
            {
                return m_objModel.Date;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Date == value)
                {
                    return;
                }
                // Holds the slash-separated form that Update builds, not the raw digits from the
                // report.
                m_objModel.Date = value;

                OnPropertyChanged("Date");
            }
        }

        /// <summary> 成交時間 屬性 </summary>
        public string Time
        {
            get
            {
                return m_objModel.Time;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Time == value)
                {
                    return;
                }
                m_objModel.Time = value;

                // Holds the colon-separated form; Update sets it only when the raw time has five
                // or six characters.
                OnPropertyChanged("Time");
            }
        }

        /// <summary> 委託價格 屬性 </summary>
        public string OrderPrice
        {
            get
            {
                return m_objModel.OrderPrice;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.OrderPrice == value)
                {
                    return;
                }
                m_objModel.OrderPrice = value;

                // Holds a display label or the raw code, as chosen by the price-code branches in
                // Update.
                OnPropertyChanged("OrderPrice");
            }
        }

        /// <summary> 成交口數 屬性 </summary>
        public string Qty
        {
            get
            {
                return m_objModel.Qty;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Qty == value)
                {
                    return;
                }
                m_objModel.Qty = value;

                OnPropertyChanged("Qty");
            }
        }

        /// <summary> 接口回應結果 屬性 </summary>
        public string Result
        {
            get
            {
                return m_objModel.Result;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Result == value)
                {
                    return;
                }
                m_objModel.Result = value;

                // Holds the localized label from m_dicResultExecType, never the numeric code
                // itself.
                OnPropertyChanged("Result");
            }
        }

        /// <summary> 動作 屬性 </summary>
        public string Action
        {
            get
            {
                return m_objModel.Action;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Action == value)
                {
                    return;
                }
                m_objModel.Action = value;

                // Holds the localized label from m_dicActionExecType; an unknown code leaves the
                // previous label in place.
                OnPropertyChanged("Action");
            }
        }

        /// <summary> 回應時間 屬性 </summary>
        public string Stamp
        {
            get
            {
                return m_objModel.Stamp;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.Stamp == value)
                {
                    return;
                }
                m_objModel.Stamp = value;

                // Copied from the report exactly as given, with no reformatting.
                OnPropertyChanged("Stamp");
            }
        }

        /// <summary> 歷史資料分段代號 屬性 </summary>
        public int SegType
        {
            get
            {
                return m_objModel.SegType;
            }
            set
            {
                // 沒有資料改變時, 直接跳出
                if (m_objModel.SegType == value)
                {
                    return;
                }
                // This is the only int property, and Update never assigns it. It changes only
                // through this setter or the indexer.
                m_objModel.SegType = value;

                OnPropertyChanged("SegType");
            }
        }
        #endregion

        #region "IsExistInDynamic 檢查Dynamic動態物件, 某個propertyName是否存在"
        /// <summary>
        /// IsExistInDynamic 檢查Dynamic動態物件, 某個propertyName是否存在
        /// </summary>
        /// <param name="dyReport">Dynamic物件</param>
        /// <param name="name">名稱(本次為Dictionary的key)</param>
        /// <param name="property">out 為Dynamic動態物件的property</param>
        /// <returns>該key是否存在</returns>
        private bool IsExistInDynamic(dynamic dyReport, string name, out string property)
        {
            property = null;
            // Both the boolean and the out string come from OptionLotteryModule.DoesPropertyExist.
            // Update uses the out value only when this returns true.
            return OptionLotteryModule.DoesPropertyExist(dyReport, name, out property);
        }
        #endregion

        #region "委托総表更新資料"
        /// <summary>
        /// 委托総表更新資料
        /// </summary>
        /// <param name="dyReport">回報dynamic, 需先將json透過JsonConvert.DeserializeObject<dynamic>(strjson)轉換</param>
        public void Update(dynamic dyReport)
        {
            try
            {
                // One out variable serves every lookup. Each ternary reads it only after a true
                // return, so a value left over from an earlier field is never assigned to a later
                // one.
                string order;

                // When the key is missing, the property is assigned its own current value; the
                // setter sees no change and raises no notification.
                StrategyType = IsExistInDynamic(dyReport, "StrategyType", out order) ? order : StrategyType;
                StrategyID = IsExistInDynamic(dyReport, "StrategyID", out order) ? order : StrategyID;
                StrategySN = IsExistInDynamic(dyReport, "StrategySN", out order) ? order : StrategySN;

                MsgType = IsExistInDynamic(dyReport, "MsgType", out order) ? order : MsgType;

                // For example, an ID "A_B_C_D" splits into four parts, so ShowStrategyID becomes
                // "C". With only two segments, the check fails and ShowStrategyID is left alone.
                if (!string.IsNullOrEmpty(StrategyID) && StrategyID.Split('_').Count() >= 3)
                {
                    ShowStrategyID = StrategyID.Split('_')[2];
                }

                // From here on every field is read from the nested "Data" object. If any step
                // throws, the fields already assigned keep their new values and the rest are
                // skipped.
                Symbol = IsExistInDynamic(dyReport["Data"], "Symbol", out order) ? order : Symbol;

                string datekind = IsExistInDynamic(dyReport["Data"], "Date", out order) ? order : null;
                if (!string.IsNullOrEmpty(datekind))
                {
                    // Inserting at index 6 before index 4 keeps index 4 valid, because the first
                    // insertion shifts only the characters after it. For example, "12345678"
                    // becomes "123456/78" and then "1234/56/78". A string shorter than six
                    // characters throws, and the catch below handles it.
                    Date = datekind.Insert(6, "/").Insert(4, "/");
                }

                string timekind = IsExistInDynamic(dyReport["Data"], "Time", out order) ? order : null;
                if (!string.IsNullOrEmpty(timekind))
                {
                    // A five-digit time is assumed to have lost its leading zero. For example,
                    // "93015" becomes "093015", then "0930:15", then "09:30:15". Lengths other
                    // than five or six leave Time unchanged.
                    if (timekind.Length == 5)
                    {
                        timekind = "0" + timekind;
                    }

                    if (timekind.Length == 6)
                    {
                        Time = timekind.Insert(4, ":").Insert(2, ":");
                    }
                }

                string orderkind = IsExistInDynamic(dyReport["Data"], "OrderPrice", out order) ? order : null;

                if (!string.IsNullOrEmpty(orderkind))
                {
                    // The exact codes "M" and "MWP" are tested before the "L" test. Any other code
                    // without an "L" falls through to the last branch and is shown unchanged.
                    if (orderkind.Equals("M"))
                    {
                        OrderPrice = Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.M", "市價").ToString();
                    }
                    else if (orderkind.Equals("MWP"))
                    {
                        OrderPrice = Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.MWP", "一定範圍市價").ToString();
                    }
                    else  if (orderkind.Contains("L"))
                    {
                        // A minus sign is checked before a plus sign, so a code holding both is
                        // split on the minus. An "L" code with neither sign shows the bare
                        // limit label.
                        if (orderkind.Contains("-"))
                        {
                            // For example, "L-2" splits into "L" and "2" and shows the limit label
                            // followed by "減 2". "L-2-3" gives three parts and shows only the bare
                            // label.
                            string[] minus = orderkind.Split('-');
                            if (minus.Length == 2)
                            {
                                OrderPrice = string.Format("{0}, 減 {1}", Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.L", "限價"), minus[1]);
                            }
                            else
                            {
                                OrderPrice = string.Format("{0}", Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.L", "限價"));
                            }
                        }
                        else if (orderkind.Contains("+"))
                        {
                            // For example, "L+1" splits into two parts and shows the limit label
                            // followed by "加 1". Extra plus signs give more than two parts and
                            // fall back to the bare label.
                            string[] plus = orderkind.Split('+');
                            if (plus.Length == 2)
                            {
                                OrderPrice = string.Format("{0}, 加 {1}", Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.L", "限價"), plus[1]);
                            }
                            else
                            {
                                OrderPrice = string.Format("{0}", Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.L", "限價"));
                            }
                        }
                        else
                        {
                            OrderPrice = string.Format("{0}", Func.GetResource("OptionLottery.ReportDataGrid.Position.OrderPrice.L", "限價"));
                        }
                    }
                    else
                    {
                        // Unrecognized price codes are shown exactly as received, so new codes
                        // still appear in the grid.
                        OrderPrice = orderkind;
                    }
                }

                // The quantity is copied as a string, with no numeric parsing or validation.
                Qty = IsExistInDynamic(dyReport["Data"], "Qty", out order) ? order : Qty;

                string resultkind = IsExistInDynamic(dyReport["Data"], "Result", out order) ? order : null;
                if (!string.IsNullOrEmpty(resultkind))
                {
                    // An unknown result code leaves Result at its previous label rather than
                    // showing the raw code.
                    if (m_dicResultExecType.ContainsKey(resultkind))
                    {
                        Result = m_dicResultExecType[resultkind];
                    }
                }

                string actionVal = IsExistInDynamic(dyReport["Data"], "Action", out order) ? order : null;
                if (!string.IsNullOrEmpty(actionVal))
                {
                    // 回報api的 Action 有三種
                    // 1:開, 2:平, 3:刪
                    if (m_dicActionExecType.ContainsKey(actionVal))
                    {
                        // The lookup uses the dictionary filled in the constructor. Codes other
                        // than "1", "2" and "3" change nothing.
                        Action = m_dicActionExecType[actionVal];
                    }
                }

                // Stamp is read last, so any exception earlier in the method leaves it unchanged.
                Stamp = IsExistInDynamic(dyReport["Data"], "Stamp", out order) ? order : Stamp;
            }
            catch (Exception ex)
            {
                // The exception's full text, including its stack trace, is logged as an exception
                // entry. The method then returns normally, so callers cannot tell that the update
                // stopped partway.
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region "WriteLog 寫入本地端Log"
        /// <summary>
        /// WriteLog 寫入本地端Log
        /// </summary>
        /// <param name="strMsg">欲寫入出訊息</param>
        /// <param name="bIsException">是否為例外事件, 需特別處理的</param>
        /// <param name="strCaller">寫入此log的所在位置</param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills in the calling member's name. A call from Update therefore
            // produces a prefix of "[OrderDataViewModel][Update]" before the message.
            OptionLotteryModule.WriteLog("[OrderDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
        #endregion
    }
}
