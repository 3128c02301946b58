/*
 * Converts report objects from the TCore trade API into the application's report entities.
 * FetchSpreadReport builds a SpreadReport and FetchFilledReport builds a FilledReport. Each reads
 * fixed fields and named items from the API object, treats negative or sentinel values as missing,
 * and scales fixed-point prices by 10^10. Each also turns backend UTC dates and times into local
 * display strings and looks up account display names in _accountsShowName while holding
 * _AccountLock's reader lock. If any step throws, both converters log through _logManager and
 * return null. FetchSlicedReport drains queue_sliced_report: it fills one reused report item per
 * message through _tradeApi, converts it, and feeds the result into _orderWorkSet.
 */
using Predefine;
using Prism.Events;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Exceptions;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;
using TCoreAPI;
using Util = TCoreAPI.Util;
using Puzzle.Predefine.Common;


#region Spread Order Report 處理
//名稱：Spread Order Report 處理
//簡述：
//		1. 向 Backend 取得 Spread Order Report 交由內部
//      2. 透過 SpreadReport 的 iTouchField (TouchField) 與 ExecTypeText (ExecTypeText)
//          分別得到 => 目前成交的價格種類、所下的條件單的具體內容

using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 將SpreadReport資料轉成Puzzle SpreadReport Entity
        /// </summary>
        /// <param name="tcoreReport"></param>
        /// <returns></returns>
        protected SpreadReport FetchSpreadReport(TCTradeWrapperAPILib.RptSpreadOrder tcoreReport)
        {
            // The report starts as null so the catch block can reset it, and the caller gets null
            // whenever any step of the conversion throws.
            SpreadReport report = null;
            try
            {
                report = new SpreadReport();

                // ReportID and Key both take SpdReportID, so the spread report ID is the entity's
                // identity as well as its key.
                report.ReportID = tcoreReport.SpdReportID;
                report.Key = tcoreReport.SpdReportID;
                report.UserKey1 = tcoreReport.UserKey1;
                report.Price = tcoreReport.Price;
                // long.MinValue marks a price the backend did not supply. It is shown as "-"
                // instead of being scaled into a large negative number.
                if (report.Price == long.MinValue)
                {
                    report.PriceString = "-";
                }
                else
                {
                    // Backend prices are fixed-point with ten implied decimals. Dividing by the
                    // decimal 10000000000M keeps the digits exact, so a raw value of 15000000000
                    // becomes 1.5.
                    report.PriceString = (report.Price / 10000000000M).ToString();
                }
                report.Symbol = tcoreReport.Symbol;
                report.OrderQty = tcoreReport.OrderQty;
                report.MarketQty = tcoreReport.MarketQty;

                long value;
                //LeavesQty
                value = tcoreReport.GetItemValue("LeavesQty");
                // GetItemValue returns a long, and a negative result is treated as absent. The
                // property then keeps whatever value the new entity started with, rather than
                // taking a negative quantity.
                if (value >= 0)
                {
                    report.LeavesQty = (int)value;
                }
                //CumQty 已成交子單的累加數量
                value = tcoreReport.GetItemValue("CumQty");
                // Same rule as LeavesQty: a negative CumQty item is ignored.
                if (value >= 0)
                {
                    report.CumQty = (int)value;
                }

                // The side is kept twice: mapped to a BSType through GetBSType for logic, and as
                // the raw Side value.
                report.BSType = GetBSType(tcoreReport.Side);
                report.Side = tcoreReport.Side;

                //ExecType
                value = tcoreReport.GetItemValue("ExecType");
                // ExecType is set only when the item is non-negative. If it is not, the status
                // switch below sees the entity's starting value.
                if (value >= 0)
                {
                    report.ExecType = (int)value;
                }

                //RongDuan
                value = tcoreReport.GetItemValue("RongDuan");
                // A missing or negative RongDuan is clamped to 0, which makes the stop branch
                // below pick the plain stop text rather than the breaker-stop text.
                if (value < 0)
                    value = 0;
                report.RongDuan = (int)value;

                //Status
                string status = "";
                // The status text comes from I4Framework.Func.GetResource, with a built-in
                // fallback string. Codes 5 and 8 share one branch, where RongDuan 1 selects a
                // different resource key. Any code not listed is shown as its number, so ExecType
                // 4 gives "4".
                switch (report.ExecType)
                {
                    case 3: //SE_EXECUTION
                        status = I4Framework.Func.GetResource("SpreadReport.ExecType.3", "全部成交").ToString();
                        break;
                    case 5://SE_RESET
                    case 8: //SE_PARTIAL_RESTING
                        //新增熔斷停止
                        if (report.RongDuan == 1)
                            status = I4Framework.Func.GetResource("SpreadReport.ExecType.51", "熔断停止").ToString();
                        else
                            status = I4Framework.Func.GetResource("SpreadReport.ExecType.5", "停止").ToString();
                        break;
                    case 11: //SE_IN_PROCESSING
                        status = I4Framework.Func.GetResource("SpreadReport.ExecType.11", "执行中").ToString();
                        break;
                    case 25: //SE_BROKE_STOP
                        status = I4Framework.Func.GetResource("SpreadReport.ExecType.25", "熔断暂停").ToString();
                        break;
                    case 26: //SE_BROKE_STOP_ONGOING
                        status = I4Framework.Func.GetResource("SpreadReport.ExecType.26", "熔断暂停").ToString();
                        break;
                    default:
                        status = report.ExecType.ToString();
                        break;
                }
                report.Status = status;

                //ExecTypeText
                report.ExecTypeText = tcoreReport.GetItemString("ExecTypeText");
                // The raw ExecTypeText is kept next to the message text that TCoreAPI.Util derives
                // from it, so both forms reach the entity.
                report.ExecTypeTextString = TCoreAPI.Util.ExecTypeTextToErrorMessage(report.ExecTypeText, 0);
                //TimeInForce
                report.TimeInForce = tcoreReport.GetItemString("TimeInForce").Replace('|', ',');

                //TransferPosType
                long _TransferPosType = tcoreReport.GetItemValue("TransferPosType");
                // TransferBasis arrives as a string and is parsed as a decimal further down; an
                // empty or non-numeric string ends up as 0.
                string _TransferBasis = tcoreReport.GetItemString("TransferBasis");
                //MaxOrdQty
                long _MaxOrdQty = tcoreReport.GetItemValue("MaxOrdQty");
                //OrderInterval
                long _OrderInterval = tcoreReport.GetItemValue("OrderInterval");
                long _TakeProfit = tcoreReport.GetItemValue("TakeProfit");
                long _StopLoss = tcoreReport.GetItemValue("StopLoss");
                // Each optional integer item follows the same rule: a negative value means the
                // backend did not send it, and the property is left untouched.
                if (_TransferPosType >= 0)
                {
                    report.TransferPosType = (int)_TransferPosType;
                }
                decimal _TransferBasis_decimal;
                // decimal.TryParse accepts values such as "12.5"; a failed parse gives 0M
                // explicitly, unlike the integer items, which are skipped.
                if (decimal.TryParse(_TransferBasis, out _TransferBasis_decimal))
                {
                    report.TransferBasis = _TransferBasis_decimal;
                }
                else
                {
                    report.TransferBasis = 0M;
                }
                if (_MaxOrdQty >= 0)
                {
                    report.MaxOrdQty = (int)_MaxOrdQty;
                }
                if (_OrderInterval >= 0)
                {
                    report.OrderInterval = (int)_OrderInterval;
                }
                if (_TakeProfit >= 0)
                {
                    report.TakeProfit = (int)_TakeProfit;
                }
                if (_StopLoss >= 0)
                {
                    report.StopLoss = (int)_StopLoss;
                }

                // TransactDate and TransactTime are packed numbers. The code reads the date as
                // yyyyMMdd digits and the time as HHmmss through divisions by 10000 and 100.
                long TransactDate = tcoreReport.GetItemValue("TransactDate");
                long TransactTime = tcoreReport.GetItemValue("TransactTime");

                //Active
                string _Active = tcoreReport.GetItemString("Active");

                //TouchCondition
                //因為是對方價的價格，所以要加上對方價的文字後顯示
                string _TouchCondition = I4Framework.Func.GetResource("OrderTypeDisplay.10", "对方价").ToString() + tcoreReport.GetItemString("TouchCondition");

                // Over and Chase are clamped to 0 rather than skipped, so the report always gets a
                // non-negative count for them.
                long _Over = tcoreReport.GetItemValue("Over");
                if (_Over < 0)
                    _Over = 0;

                long _AvgPrice = tcoreReport.GetItemValue("AvgPrice");
                long _TriggeredPrice = tcoreReport.GetItemValue("TriggeredPrice");
                long _LastTriggeredPrice = tcoreReport.GetItemValue("LastTriggeredPrice");
                long _Slippage = tcoreReport.GetItemValue("Slippage");
                string _Warning = tcoreReport.GetItemString("Warning");

                long _Chase = tcoreReport.GetItemValue("Chase");
                if (_Chase < 0)
                    _Chase = 0;

                // Contracts, Accounts, LegsSide and Warning are comma-separated lists of
                // colon-separated pairs. The loops below display only the part after the first
                // colon of each pair.
                string _Contracts = tcoreReport.GetItemString("Contracts");
                string _Accounts = tcoreReport.GetItemString("Accounts");

                string _BrokerIDA = tcoreReport.GetItemString("BrokerIDA");
                string _BrokerIDB = tcoreReport.GetItemString("BrokerIDB");
                string _BrokerIDC = tcoreReport.GetItemString("BrokerIDC");
                string _BrokerIDD = tcoreReport.GetItemString("BrokerIDD");
                string _BrokerIDE = tcoreReport.GetItemString("BrokerIDE");

                string _AccountA = tcoreReport.GetItemString("AccountA");
                string _AccountB = tcoreReport.GetItemString("AccountB");
                string _AccountC = tcoreReport.GetItemString("AccountC");
                string _AccountD = tcoreReport.GetItemString("AccountD");
                string _AccountE = tcoreReport.GetItemString("AccountE");

                string _LegsSide = tcoreReport.GetItemString("LegsSide");

                string _ActTime = tcoreReport.GetItemString("ActTime");
                long _StartTime = tcoreReport.GetItemValue("StartTime");
                //Accounts
                var _Accounts_array = _Accounts.Split(new char[] { ',' });
                // Builds a comma-joined list of account display names from the raw Accounts item.
                var _Accounts_str = "";
                // _accountsShowName is shared state guarded by _AccountLock. The reader lock
                // (infinite wait) is held for the whole loop and released right after it.
                _AccountLock.AcquireReaderLock(-1);
                foreach (var _acct in _Accounts_array)
                {
                    if (!string.IsNullOrEmpty(_acct))
                    {
                        var _acct_key = _acct;
                        var _acct_key_arr = _acct_key.Split(new char[] { ':' });
                        // For an entry "x:KEY" the lookup key is "KEY"; an entry with no colon is
                        // used whole as the key.
                        if (_acct_key_arr.Length > 1) { _acct_key = _acct_key_arr[1]; }
                        if (_Accounts_str.Length > 0) _Accounts_str += ",";
                        var _acctShowName = "";
                        // A registered show name wins. Otherwise the text after the first hyphen
                        // is shown, so "B01-778899" displays "778899". A key with no hyphen, or
                        // one that starts with a hyphen, is shown unchanged.
                        if (_accountsShowName.TryGetValue(_acct_key, out var _accountShow))
                        { _acctShowName = _accountShow; }
                        else
                        {
                            int _index = _acct_key.IndexOf("-");
                            if (_index > 0)
                                _acctShowName = _acct_key.Substring(_index + 1, _acct_key.Length - _index - 1);
                            else
                                _acctShowName = _acct_key;
                        }

                        _Accounts_str += _acctShowName;
                    }
                }
                _AccountLock.ReleaseReaderLock();
                // _Accounts now holds display names; the untouched raw list is stored separately
                // in BrokerAccounts.
                _Accounts = _Accounts_str;

                //LegsSide
                var _LegsSides_array = _LegsSide.Split(new char[] { ',' });
                var _LegsSides_str = "";
                // A pair whose value is "1" becomes the buy label followed by two ideographic
                // spaces (U+3000). Any other value becomes two ideographic spaces followed by the
                // sell label, so the two labels are offset from each other in the joined string.
                foreach (var _Legs in _LegsSides_array)
                {
                    if (!string.IsNullOrEmpty(_Legs))
                    {
                        // The comma is added before the pair is checked, so a non-empty entry with
                        // no colon still adds a separator but no text.
                        if (_LegsSides_str.Length > 0) _LegsSides_str += ",";
                        var _Legs_str = _Legs.Split(new char[] { ':' });
                        if (_Legs_str.Length > 1)
                        {
                            if (_Legs_str[1] == "1")
                                _LegsSides_str += I4Framework.Func.GetResource("TradeReport.k30", "买").ToString() + "\u3000\u3000";
                            else
                                _LegsSides_str += "\u3000\u3000" + I4Framework.Func.GetResource("TradeReport.k31", "卖").ToString();
                        }
                    }
                }
                _LegsSide = _LegsSides_str;

                //Contracts
                var _Contracts_array = _Contracts.Split(new char[] { ',' });
                var _Contracts_str = "";
                foreach (var _Contract in _Contracts_array)
                {
                    if (!string.IsNullOrEmpty(_Contract))
                    {
                        if (_Contracts_str.Length > 0) _Contracts_str += ",";
                        var _Contract_str = _Contract.Split(new char[] { ':' });
                        if (_Contract_str.Length > 1)
                        {
                            // GetSymbolName is tried first. When it returns an empty result,
                            // GetProductShowName supplies the name for the same contract code.
                            var _conShowName = TCoreAPI.Util.GetSymbolName(_Contract_str[1]);
                            if (_conShowName.IsNullOrEmpty())
                                _conShowName = TCoreAPI.Util.GetProductShowName(_Contract_str[1]);

                            _Contracts_str += _conShowName;
                        }
                    }
                }
                _Contracts = _Contracts_str;

                //Warning
                var _Warning_array = _Warning.Split(new char[] { ',' });
                var _Warning_str = "";
                // Warning entries keep only their text after the colon; entries without a colon
                // add a comma but no text.
                foreach (var _warn in _Warning_array)
                {
                    if (!string.IsNullOrEmpty(_warn))
                    {
                        if (_Warning_str.Length > 0) _Warning_str += ",";
                        var _warng = _warn.Split(new char[] { ':' });
                        if (_warng.Length > 1)
                        {
                            _Warning_str += _warng[1];
                        }
                    }
                }
                _Warning = _Warning_str;

                //Date and Time
                string date = "";
                string time = "";
                // A TransactDate of 0 means only a time was sent. DateTime.Parse on a time-only
                // string takes the current date, and that date is converted along with the time.
                // The shown date is therefore the local date after the UTC shift.
                if (TransactDate == 0)
                {
                    try
                    {
                        date = "-";
                        // Worked example: TransactTime 93015 gives 9, 30 and 15, which formats as
                        // "09:30:15".
                        time = String.Format("{0:00}:{1:00}:{2:00}",
                            (TransactTime / 10000) % 100,
                            (TransactTime / 100) % 100,
                            (TransactTime) % 100);
                        DateTime dt = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                        DateTime localdt = dt.ToLocalTime();
                        time = localdt.ToString("HH:mm:ss");
                        date = localdt.ToString("yyyy'/'MM'/'dd");
                    }
                    catch (Exception ex)
                    {
                        // If parsing fails, time is cleared and date stays "-", because date is
                        // only replaced after a successful conversion.
                        time = "";
                    }
                }
                else if (TransactDate > 0)
                {
                    // An eight-digit yyyyMMdd value becomes "yyyy/MM/dd". A shorter value stays as
                    // raw digits, and a negative TransactDate skips both branches, leaving date
                    // and time empty.
                    date = TransactDate.ToString();
                    try
                    {
                        if (date.Length >= 8)
                        {
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        }
                        time = String.Format("{0:00}:{1:00}:{2:00}",
                            (TransactTime / 10000) % 100,
                            (TransactTime / 100) % 100,
                            (TransactTime) % 100);
                        // Only a full ten-character "yyyy/MM/dd" is parsed as UTC and shifted to
                        // local. Any other date string keeps the unshifted time.
                        if (date.Length == 10)
                        {
                            DateTime dt = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                            DateTime localdt = dt.ToLocalTime();
                            date = localdt.ToString("yyyy'/'MM'/'dd");
                            time = localdt.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception ex)
                    {
                        time = "";
                    }
                }
                try
                {
                    report.TransactDate = date;
                    report.TransactTime = time;
                    DateTime datatimeTo;
                    // TransactDateTime is set only when the combined strings parse. With date "-"
                    // or an empty time it does not parse, and the property keeps its starting
                    // value.
                    if (DateTime.TryParse(date + " " + time, out datatimeTo))
                    {
                        report.TransactDateTime = datatimeTo;
                    }
                }
                catch (Exception ex)
                {

                }

                //StartTime
                try
                {
                    // StartTime must be a 14-digit yyyyMMddHHmmss number. Dividing by 1000000
                    // gives the eight date digits, and the remainder modulo 1000000 gives HHmmss.
                    if (_StartTime > 0 && _StartTime.ToString().Length == 14)
                    {
                        string _date = (_StartTime / 1000000).ToString();
                        _date = _date.Substring(0, 4) + "/" + _date.Substring(4, 2) + "/" + _date.Substring(6, 2);
                        long _sTime = _StartTime % 1000000;
                        string _time = String.Format("{0:00}:{1:00}:{2:00}",
                        (_sTime / 10000) % 100,
                        (_sTime / 100) % 100,
                        (_sTime) % 100);
                        // The start moment is treated as UTC and stored as local time. StartTime
                        // keeps only the local clock part, and a parse failure leaves both
                        // properties unset.
                        DateTime dt = DateTime.SpecifyKind(DateTime.Parse(_date + " " + _time), DateTimeKind.Utc);
                        report.StartDateTime = dt.ToLocalTime();
                        report.StartTime = report.StartDateTime.ToString("HH:mm:ss");
                    }
                }
                catch (Exception ex)
                {
                }

                // "All" maps to the localized all-at-once text. Any other non-empty value gets the
                // localized priority suffix, and an empty value leaves Active unset.
                if (_Active == "All")
                {
                    report.Active = I4Framework.Func.GetResource("SpreadEditor.ExecuteOrder.All", "全部同时").ToString(); ;
                }
                else if (!string.IsNullOrEmpty(_Active))
                {
                    report.Active = _Active + " " + I4Framework.Func.GetResource("SpreadEditor.ExecuteOrder.First", "优先").ToString();
                }
                // The display TouchCondition carries the opposite-price prefix. The item is read
                // again raw here, so iTouchCondition gets its numeric form, and it is set only
                // when that form parses as an int.
                report.TouchCondition = _TouchCondition;
                int iTouchCondition = 0;
                if (int.TryParse(tcoreReport.GetItemString("TouchCondition"), out iTouchCondition))
                {
                    report.iTouchCondition = iTouchCondition;
                }
                int iTouchField = 0;
                // iTouchField is likewise set only when the raw TouchField item is a valid
                // integer.
                if (int.TryParse(tcoreReport.GetItemString("TouchField"), out iTouchField))
                {
                    report.iTouchField = iTouchField;
                }
                // AvgPrice, TriggeredPrice, LastTriggeredPrice and Slippage follow the same scheme
                // as Price: long.MinValue shows "-", and any other value is divided by 10^10.
                report.AvgPrice = _AvgPrice;
                if (report.AvgPrice == long.MinValue)
                {
                    report.AvgPriceString = "-";
                }
                else
                {
                    report.AvgPriceString = (report.AvgPrice / 10000000000M).ToString();
                }
                report.TriggeredPrice = _TriggeredPrice;
                if (report.TriggeredPrice == long.MinValue)
                {
                    report.TriggeredPriceString = "-";
                }
                else
                {
                    report.TriggeredPriceString = (report.TriggeredPrice / 10000000000M).ToString();
                }
                report.LastTriggeredPrice = _LastTriggeredPrice;
                if (report.LastTriggeredPrice == long.MinValue)
                {
                    report.LastTriggeredPriceString = "-";
                }
                else
                {
                    report.LastTriggeredPriceString = (report.LastTriggeredPrice / 10000000000M).ToString();
                }
                report.Slippage = _Slippage;
                if (report.Slippage == long.MinValue)
                {
                    report.SlippageString = "-";
                }
                else
                {
                    report.SlippageString = (report.Slippage / 10000000000M).ToString();
                }
                report.Warning = _Warning;
                report.Over = (int)_Over;
                report.Chase = (int)_Chase;
                report.Contracts = _Contracts;
                report.Accounts = _Accounts;
                // BrokerAccounts reads the raw Accounts item again, keeping the prefixed,
                // unshortened entries that _Accounts no longer has.
                report.BrokerAccounts = tcoreReport.GetItemString("Accounts");
                report.BrokerIDA = _BrokerIDA;
                report.BrokerIDB = _BrokerIDB;
                report.BrokerIDC = _BrokerIDC;
                report.BrokerIDD = _BrokerIDD;
                report.BrokerIDE = _BrokerIDE;

                report.AccountA = _AccountA;
                report.AccountB = _AccountB;
                report.AccountC = _AccountC;
                report.AccountD = _AccountD;
                report.AccountE = _AccountE;

                report.LegsSide = _LegsSide;

                // ActTime is a "from~to" range of HHmmss numbers in UTC. It is rewritten as local
                // "HH:mm~HH:mm" only when both ends parse; otherwise the raw string is kept.
                if (!string.IsNullOrEmpty(_ActTime))
                {
                    try
                    {
                        var _acttime_arr = _ActTime.Split(new char[] { '~' });
                        if (_acttime_arr.Length > 1)
                        {
                            var time_from = _acttime_arr[0];
                            var time_to = _acttime_arr[1];
                            var actt_from = "";
                            var actt_to = "";
                            long actTimeFrom;
                            if (long.TryParse(time_from, out actTimeFrom))
                            {
                                // Worked example: 93000 formats as "09:30:00". It is then treated
                                // as UTC on the current date and reduced to local hours and
                                // minutes.
                                actt_from = String.Format("{0:00}:{1:00}:{2:00}",
                                    (actTimeFrom / 10000) % 100,
                                    (actTimeFrom / 100) % 100,
                                    (actTimeFrom) % 100);
                                actt_from = DateTime.SpecifyKind(DateTime.Parse(actt_from), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm");
                            }

                            long actTimeTo;
                            if (long.TryParse(time_to, out actTimeTo))
                            {
                                actt_to = String.Format("{0:00}:{1:00}:{2:00}",
                                    (actTimeTo / 10000) % 100,
                                    (actTimeTo / 100) % 100,
                                    (actTimeTo) % 100);
                                actt_to = DateTime.SpecifyKind(DateTime.Parse(actt_to), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm");
                            }
                            if (!string.IsNullOrEmpty(actt_from) && !string.IsNullOrEmpty(actt_to))
                            {
                                _ActTime = actt_from + "~" + actt_to;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                report.ActTime = _ActTime;

                long _LegQtyA = tcoreReport.GetItemValue("LegQtyA");
                long _LegQtyB = tcoreReport.GetItemValue("LegQtyB");
                long _LegQtyC = tcoreReport.GetItemValue("LegQtyC");
                long _LegQtyD = tcoreReport.GetItemValue("LegQtyD");
                long _LegQtyE = tcoreReport.GetItemValue("LegQtyE");

                long _CumQtyA = tcoreReport.GetItemValue("CumQtyA");
                long _CumQtyB = tcoreReport.GetItemValue("CumQtyB");
                long _CumQtyC = tcoreReport.GetItemValue("CumQtyC");
                long _CumQtyD = tcoreReport.GetItemValue("CumQtyD");
                long _CumQtyE = tcoreReport.GetItemValue("CumQtyE");

                long _OrderCopies = tcoreReport.GetItemValue("OrderCopies");
                long _ExecCopies = tcoreReport.GetItemValue("ExecCopies");
                long _ExecedCopies = tcoreReport.GetItemValue("ExecedCopies");
                long _WaitCopies = tcoreReport.GetItemValue("WaitCopies");
                long _CumCopies = tcoreReport.GetItemValue("CumCopies");
                string _AllSpdReportID = tcoreReport.GetItemString("AllSpdReportID");
                // Leg quantities, per-leg cumulative quantities and copy counts are all clamped to
                // 0 when negative, so each int property is non-negative.
                if (_LegQtyA < 0)
                    _LegQtyA = 0;
                if (_LegQtyB < 0)
                    _LegQtyB = 0;
                if (_LegQtyC < 0)
                    _LegQtyC = 0;
                if (_LegQtyD < 0)
                    _LegQtyD = 0;
                if (_LegQtyE < 0)
                    _LegQtyE = 0;

                if (_CumQtyA < 0)
                    _CumQtyA = 0;
                if (_CumQtyB < 0)
                    _CumQtyB = 0;
                if (_CumQtyC < 0)
                    _CumQtyC = 0;
                if (_CumQtyD < 0)
                    _CumQtyD = 0;
                if (_CumQtyE < 0)
                    _CumQtyE = 0;

                if (_OrderCopies < 0)
                    _OrderCopies = 0;
                if (_ExecCopies < 0)
                    _ExecCopies = 0;
                if (_ExecedCopies < 0)
                    _ExecedCopies = 0;
                if (_WaitCopies < 0)
                    _WaitCopies = 0;
                if (_CumCopies < 0)
                    _CumCopies = 0;

                report.LegQtyA = (int)_LegQtyA;
                report.LegQtyB = (int)_LegQtyB;
                report.LegQtyC = (int)_LegQtyC;
                report.LegQtyD = (int)_LegQtyD;
                report.LegQtyE = (int)_LegQtyE;

                report.CumQtyA = (int)_CumQtyA;
                report.CumQtyB = (int)_CumQtyB;
                report.CumQtyC = (int)_CumQtyC;
                report.CumQtyD = (int)_CumQtyD;
                report.CumQtyE = (int)_CumQtyE;

                report.OrderCopies = (int)_OrderCopies;
                report.ExecCopies = (int)_ExecCopies;
                report.ExecedCopies = (int)_ExecedCopies;
                report.WaitCopies = (int)_WaitCopies;
                report.CumCopies = (int)_CumCopies;
                // AllSpdReportID is semicolon-separated. An empty string still splits into one
                // empty entry, so the list is never empty.
                string[] SpdArray = _AllSpdReportID.Split(new char[] { ';' });
                report.AllSpdReportID = SpdArray.ToList();
            }
            catch (Exception ex)
            {
                // Any exception here logs the full exception with _shortID and discards the partly
                // filled report, so callers must handle a null result.
                _logManager.Error(String.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}",
                                _shortID, ex.ToString()));
                report = null;
            }
            return report;
        }

        #region FilledReport
        /// <summary>
        /// 將FilledReport資料轉成Puzzle FilledReport Entity
        /// </summary>
        /// <param name="tcoreReport"></param>
        /// <returns></returns>
        protected FilledReport FetchFilledReport(TCTradeWrapperAPILib.RptFilledOrder tcoreReport)
        {
            // Same pattern as the spread conversion: any exception in the body turns the result
            // into null.
            FilledReport report = null;
            try
            {
                report = new FilledReport();
                report.Account = tcoreReport.Account;
                report.BrokerID = tcoreReport.BrokerID;
                string account_key = string.Format("{0}-{1}", report.BrokerID, report.Account);
                //key format BrokerID-Account
                _AccountLock.AcquireReaderLock(-1);
                // The account lookup runs under _AccountLock's reader lock. When no show name is
                // registered, the raw Account is displayed.
                report.ShowAccount = _accountsShowName.ContainsKey(account_key) ? _accountsShowName[account_key] : report.Account;
                _AccountLock.ReleaseReaderLock();
                report.Exchange = tcoreReport.Exchange;
                report.ReportID = tcoreReport.ReportID;
                report.OrderID = tcoreReport.OrderID;
                report.Key = tcoreReport.ReportID;
                report.UserKey1 = tcoreReport.UserKey1;

                string date = "";
                string time = "";
                // The date and time conversion matches the spread report, except that any non-zero
                // TransactDate, negative ones included, takes the string branch. A short or
                // negative value then stays as raw digits.
                if (tcoreReport.TransactDate == 0)
                {
                    try
                    {
                        date = "-";
                        time = String.Format("{0:00}:{1:00}:{2:00}",
                            (tcoreReport.TransactTime / 10000) % 100,
                            (tcoreReport.TransactTime / 100) % 100,
                            (tcoreReport.TransactTime) % 100);

                        DateTime dt = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                        DateTime localdt = dt.ToLocalTime();
                        time = localdt.ToString("HH:mm:ss");
                        date = localdt.ToString("yyyy'/'MM'/'dd");
                    }
                    catch (Exception ex)
                    {
                        time = "";
                    }
                }
                else
                {
                    date = tcoreReport.TransactDate.ToString();
                    try
                    {
                        if (date.Length >= 8)
                        {
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        }
                        time = String.Format("{0:00}:{1:00}:{2:00}",
                            (tcoreReport.TransactTime / 10000) % 100,
                            (tcoreReport.TransactTime / 100) % 100,
                            (tcoreReport.TransactTime) % 100);

                        if (date.Length == 10)
                        {
                            DateTime dt = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                            DateTime localdt = dt.ToLocalTime();
                            date = localdt.ToString("yyyy'/'MM'/'dd");
                            time = localdt.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception ex)
                    {
                        time = "";
                    }
                }
                try
                {
                    report.TransactDate = date;
                    report.TransactTime = time;
                    DateTime datatimeTo;
                    if (DateTime.TryParse(date + " " + time, out datatimeTo))
                    {
                        report.TransactDateTime = datatimeTo;
                    }
                }
                catch (Exception ex)
                {

                }

                // _DigitsOUT is passed by value and not reassigned here, so it stays -1 and
                // DisplayDigit resolves to 2.
                int _DigitsOUT = -1;
                report.MatchPrice = tcoreReport.MatchedPrice;
                report.MatchPriceString = TCoreConvertToDisplay(tcoreReport.Symbol, tcoreReport.MatchedPrice, _DigitsOUT);

                // support 3-leg's Amount
                string _MatchedAmount = tcoreReport.GetItemData("MatchedAmount");
                // A missing MatchedAmount is marked with long.MinValue, like the price sentinels.
                // A non-numeric value becomes 0, because TryParse sets its output to 0 on failure.
                if (string.IsNullOrEmpty(_MatchedAmount))
                {
                    report.MatchAmount = long.MinValue;
                }
                else
                {
                    long _MatchAmount = 0;
                    long.TryParse(_MatchedAmount, out _MatchAmount);
                    report.MatchAmount = _MatchAmount;
                }
                //DisplayDigit

                report.DisplayDigit = (_DigitsOUT > 0) ? _DigitsOUT : 2;
                report.Security = tcoreReport.Security;
                report.Symbol = tcoreReport.Symbol;
                // TradeSymbol comes from the Instrument item, separate from the Symbol field.
                report.TradeSymbol = tcoreReport.GetItemData("Instrument");
                // Product name lookup is the same as for spread contracts: the symbol name first,
                // then the product show name when that is empty.
                report.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                if (report.ProductName.IsNullOrEmpty())
                    report.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                report.SymbolType = GetSymbolType(tcoreReport.SecurityType);
                report.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);
                report.MatchQty = tcoreReport.MatchedQty;
                // A negative matched quantity is rejected outright. The method logs the report ID
                // and returns null before side, open/close or IV are filled.
                if (report.MatchQty < 0)
                {
                    _logManager.Error(String.Format("[{0}] TCoreOrderService FetchFilledReport MatchQty < 0, ReportId[{1}]",
                                                _shortID, report.ReportID));
                    return null;
                }
                report.BSType = GetBSType(tcoreReport.Side);
                report.Side = tcoreReport.Side;

                // New and CoveredOption count as opening trades. Exercises, Close and Expire count
                // as closing trades. Any other value falls back to the side: Buy opens and
                // everything else closes.
                if (tcoreReport.PositionEffect == (int)TCTradeWrapperAPILib.PositionEffect.New ||
                    tcoreReport.PositionEffect == (int)TCTradeWrapperAPILib.PositionEffect.CoveredOption)
                {
                    report.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == (int)TCTradeWrapperAPILib.PositionEffect.LongExercise ||
                    tcoreReport.PositionEffect == (int)TCTradeWrapperAPILib.PositionEffect.ShortExercise ||
                    tcoreReport.PositionEffect == (int)TCTradeWrapperAPILib.PositionEffect.Close ||
                    tcoreReport.PositionEffect == (int)TCTradeWrapperAPILib.PositionEffect.Expire)
                {
                    report.OpenClose = OpenCloseType.Close;
                }
                else
                {
                    if (report.BSType.Equals(BSType.Buy))
                        report.OpenClose = OpenCloseType.Open;
                    else
                        report.OpenClose = OpenCloseType.Close;
                }
                report.PositionEffect = tcoreReport.PositionEffect;
                // The position effect label is looked up under "PositionEffect.k" plus the numeric
                // value, with an empty fallback.
                report.PositionEffectString = I4Framework.Func.GetResource("PositionEffect.k" + tcoreReport.PositionEffect.ToString(), "").ToString();
                long iv = 0;
                // IV and IVString are set only when the IV item parses as a long; otherwise both
                // stay unset.
                if (long.TryParse(tcoreReport.GetItemData("IV"), out iv))
                {
                    report.IV = iv;
                    report.IVString = IVConvertToDisplay(3, iv, 4);// IV需4位小數
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreOrderService FetchFilledReport exception {1}",
                                _shortID, ex.ToString()));
                report = null;
            }
            return report;
        }
        #endregion

        /// <summary>
        /// 處理委託結果資訊
        /// </summary>
        public void FetchSlicedReport()
        {
            // Processes every message currently queued, sleeps once, and returns. Any exception is
            // swallowed, which ends this pass and abandons the rest of the queue until the next
            // call.
            try
            {
                // modify from total -> slice, because api won't broadcast subtotal!
                while (queue_sliced_report.TryDequeue(out var message))
                {
                    // 當client待處理之TmpPollReport存在舊資料時，先清空舊資料再使用
                    if (m_RPTExecutionReport_sliced2 == null)
                    {
                        // One report item is created the first time and reused for every later
                        // message. The else branch wipes it through the ClearAllData item request,
                        // so no message inherits fields from the one before.
                        m_RPTExecutionReport_sliced2 = GetReportItem();
                    }
                    else
                    {
                        m_RPTExecutionReport_sliced2.GetItemData("ClearAllData");
                    }

                    var rpt = m_RPTExecutionReport_sliced2;

                    // GetReportData fills the reused item for the SP order report callback type.
                    // Only a return value of 1 continues; any other result drops the message
                    // without logging.
                    if (_tradeApi.GetReportData((int)TCTradeWrapperAPILib.TM_CallBackType.cbt_SPOrderReport, message, rpt) == 1)
                    {
                        _logManager.Info(String.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionTCReport _tradeApi.GetReportData sliced OrderType={1} ReportID={2} Account={3} BrokerID={4} Symbol={5} Exchange={6} PositionEffect={7} OriginalQty={8} OrderQty={9} CumQty={10} LeavesQty={11} Price={12} AvgPrice={13} ExecType={14} UserKey1={15}",
                                                    _shortID, rpt.OrderType,
                                                    rpt.ReportID, rpt.Account, rpt.BrokerID, rpt.Symbol, rpt.Exchange, rpt.PositionEffect,
                                                    rpt.OriginalQty, rpt.OrderQty, rpt.CumQty, rpt.LeavesQty, rpt.Price, rpt.AvgPrice, rpt.ExecType, rpt.UserKey1));

                        // The filled item goes to the FetchSlicedReport overload that takes a
                        // report item. A null result is skipped, so nothing is fed for it.
                        var resolvedResult = FetchSlicedReport(rpt);
                        if (resolvedResult != null)
                        {
                            // The work-set entry is keyed by the result's ToChannelKey(), so
                            // reports are grouped in _orderWorkSet by that key.
                            var order_report_result = new SlicedReportWorkSetDataContext()
                            {
                                Key = resolvedResult.ToChannelKey(),
                                Value = resolvedResult
                            };
                            _orderWorkSet.Feed(order_report_result);
                        }
                    }
                }
                // The 100 ms pause runs once, after the queue has been emptied, not once per
                // message.
                System.Threading.Thread.Sleep(100);
            }
            catch { }
        }
    }
}
#endregion
