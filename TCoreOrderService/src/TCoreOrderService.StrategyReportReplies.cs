/*
 * Answers three kinds of report query for the order service by raising callbacks.
 * ReplyStrategyReport rebuilds one StrategyReport per leg of a strategy order. It merges each
 * leg's stored order setting with its stored report text from the order-strategy history file,
 * caches each built report in dict_strategy_report, and hands the results to
 * OnQueryStrategyReport. QuerySpreadReport and QuerySlicedReport only wrap a symbol filter and
 * transaction ID in a ReportRequest and feed it to _reportStore. ReplySpreadReport and
 * ReplySlicedReport copy matching in-memory reports under their reader locks, sort them by time
 * and deliver them. In every reply only the last delivered report carries a true finish flag, and
 * exceptions are logged rather than thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using TCoreAPI;
using System.IO;
using System.Linq;
using Puzzle.Predefine.Domains;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        /// <summary>
        /// 組合單回報
        /// </summary>
        /// <param name="request"></param>
        private void ReplyStrategyReport(ReportRequest request)
        {
            // The callback calls sit inside this try as well, so an exception thrown by an
            // OnQueryStrategyReport subscriber is logged below and the remaining reports for this
            // request are not delivered.
            try
            {
                // With no subscriber the method does no work at all: the history file is not read
                // and dict_strategy_report is not filled for this request.
                if (OnQueryStrategyReport != null)
                {
                    // Reports are gathered while the reader lock is held, but they are passed to
                    // the callback only after the lock has been released.
                    List<StrategyReport> reportInformStrategy = new List<StrategyReport>();
                    // Both GUIDs are required because every lookup, in the history file and in
                    // dict_strategy_report, uses the combined name StrategyGuid + "_" + OrderGuid.
                    // If either GUID is empty the list stays empty and no callback fires.
                    if (!string.IsNullOrEmpty(request.StrategyGuid) && !string.IsNullOrEmpty(request.OrderGuid))
                    {
                        // Waits with no timeout until no writer holds _StrategyReportLock. The
                        // release call comes after the catch, so it is reached whether the body
                        // finishes normally or throws.
                        _StrategyReportLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            // A missing history file is not treated as an error; the request just
                            // gets an empty reply with no callbacks.
                            if (System.IO.File.Exists(TCoreOrderService.OrderStrategyHistoryFile))
                            {
                                // Fetches the key names stored under the combined GUID name; a
                                // null result is handled the same as an empty one.
                                string[] keys = TCoreAPI.Util.ReadKeys(request.StrategyGuid + "_" + request.OrderGuid, TCoreOrderService.OrderStrategyHistoryFile);
                                {
                                    // keys2 keeps only keys that begin with "TC.", with duplicates
                                    // dropped and first-seen order kept. For example, keys
                                    // ["SendTime", "TC.A", "OrderSetting_TC.A", "TC.A"] would
                                    // reduce to ["TC.A"]. The setting entries are read later by
                                    // name for each leg.
                                    List<string> keys2 = new List<string>();
                                    if (keys != null)
                                    {
                                        foreach (string tmpkey in keys)
                                        {
                                            if (tmpkey.StartsWith("TC.") && (keys2.Contains(tmpkey) == false))
                                            {
                                                keys2.Add(tmpkey);
                                            }
                                        }
                                    }
                                    // keys2 is never null at this point. The count check means
                                    // SendTime is parsed only when at least one leg key exists.
                                    if (keys2 != null && keys2.Count > 0)
                                    {
                                        // Uses DateTime.Parse, not TryParse, so an empty or
                                        // malformed SendTime throws. The catch below logs it, and
                                        // because no leg has been processed yet the reply is
                                        // empty. The parsed time is the default TransactDateTime
                                        // for every leg built in this call.
                                        System.DateTime sendtime = System.DateTime.Parse(TCoreAPI.Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, "SendTime", "", TCoreOrderService.OrderStrategyHistoryFile, "utf-8", 1024));
                                        foreach (string key in keys2)
                                        {
                                            // A leg may have an OrderSetting_<leg> entry holding
                                            // the order as it was sent. Any value found here takes
                                            // priority over the matching field in the leg's report
                                            // text.
                                            string ordersetting = TCoreAPI.Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, "OrderSetting_" + key, "", TCoreOrderService.OrderStrategyHistoryFile, "utf-8", 1024);
                                            // UNKNOWN, -1 and _UNDEFINE mean "not given by the
                                            // setting". Each field left at its marker is filled
                                            // from the report text further down.
                                            OrderType ordertype = OrderType.UNKNOWN;
                                            int timeinforce = -1, qty = -1, side = -1;
                                            OpenCloseType openclose = OpenCloseType._UNDEFINE;
                                            // An empty setting leaves every marker in place, so
                                            // all of these fields come from the report text.
                                            if (!string.IsNullOrEmpty(ordersetting))
                                            {
                                                // Only text starting with '{' is parsed as JSON.
                                                // Other text, or JSON that is not an object, falls
                                                // through to the comma-separated form.
                                                Newtonsoft.Json.Linq.JObject jo = ordersetting.TrimStart().StartsWith("{") ? Newtonsoft.Json.JsonConvert.DeserializeObject(ordersetting) as Newtonsoft.Json.Linq.JObject : null;
                                                // Every JSON property is optional. A missing
                                                // property or an unmatched value keeps its marker;
                                                // for example, {"OrderType":"STOP"} leaves UNKNOWN,
                                                // because only MARKET, LIMIT, HIT and JOIN are
                                                // matched here.
                                                if (jo != null)
                                                {
                                                    if (jo["OrderType"] != null)
                                                    {
                                                        // The match is exact and case-sensitive on the
                                                        // token's string form, so "limit" would not match.
                                                        switch (jo["OrderType"].ToString())
                                                        {
                                                            case "MARKET":
                                                                ordertype = OrderType.MARKET; break;
                                                            case "LIMIT":
                                                                ordertype = OrderType.LIMIT; break;

                                                            case "HIT":
                                                                ordertype = OrderType.HIT; break;

                                                            case "JOIN":
                                                                ordertype = OrderType.JOIN; break;

                                                        }
                                                    }
                                                    if (jo["OpenClose"] != null)
                                                    {
                                                        // CoveredFlag_Open and CoveredFlag_Close map to
                                                        // CoveredOpen and CoveredClose. Any other value
                                                        // keeps _UNDEFINE, so the report's position effect
                                                        // decides instead.
                                                        switch (jo["OpenClose"].ToString())
                                                        {
                                                            case "Auto":
                                                                openclose = OpenCloseType.Auto; break;

                                                            case "Open":
                                                                openclose = OpenCloseType.Open; break;

                                                            case "Close":
                                                                openclose = OpenCloseType.Close; break;

                                                            case "CoveredFlag_Open":
                                                                openclose = OpenCloseType.CoveredOpen; break;

                                                            case "CoveredFlag_Close":
                                                                openclose = OpenCloseType.CoveredClose; break;
                                                        }
                                                    }
                                                    if (jo["TimeInForce"] != null)
                                                    {
                                                        // TimeInForce arrives as a name but is stored as the
                                                        // enum's integer value. That is the same numeric
                                                        // form the comma-separated setting and the report
                                                        // text use.
                                                        switch (jo["TimeInForce"].ToString())
                                                        {
                                                            case "ROD":
                                                                timeinforce = (int)TimeInForceType.ROD; break;

                                                            case "IOC":
                                                                timeinforce = (int)TimeInForceType.IOC; break;

                                                            case "FOK":
                                                                timeinforce = (int)TimeInForceType.FOK; break;
                                                        }
                                                    }
                                                    if (jo["OrderQty"] != null)
                                                    {
                                                        // int.TryParse sets its out value to 0 on failure.
                                                        // Resetting it to -1 keeps a non-numeric OrderQty
                                                        // meaning "not given" instead of a quantity of zero.
                                                        if (int.TryParse(jo["OrderQty"].ToString(), out qty) == false)
                                                        {
                                                            qty = -1;
                                                        }
                                                    }
                                                    if (jo["Side"] != null)
                                                    {
                                                        if (int.TryParse(jo["Side"].ToString(), out side) == false)
                                                        {
                                                            side = -1;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The comma form is positional: [0] order type, [2]
                                                    // time in force as an integer, [3] quantity, [4]
                                                    // side; field [1] is not read. For example,
                                                    // "LIMIT,x,1,5,2" gives LIMIT, time in force 1, qty
                                                    // 5 and side 2. Split always returns at least one
                                                    // element, so pair[0] exists even when the text has
                                                    // no comma.
                                                    string[] pair = ordersetting.Split(',');
                                                    if (pair.Length > 0)
                                                    {
                                                        switch (pair[0])
                                                        {
                                                            case "MARKET":
                                                                ordertype = OrderType.MARKET; break;
                                                            case "LIMIT":
                                                                ordertype = OrderType.LIMIT; break;

                                                            case "HIT":
                                                                ordertype = OrderType.HIT; break;

                                                            case "JOIN":
                                                                ordertype = OrderType.JOIN; break;

                                                        }
                                                    }
                                                    // Missing trailing fields leave their markers. This
                                                    // form has no open/close field, so openclose stays
                                                    // _UNDEFINE on this path.
                                                    if (pair.Length > 2)
                                                    {
                                                        // As in the JSON branch, a failed parse is set back
                                                        // to -1, because TryParse would have left 0.
                                                        if (int.TryParse(pair[2], out timeinforce) == false)
                                                        {
                                                            timeinforce = -1;
                                                        }
                                                    }
                                                    if (pair.Length > 3)
                                                    {
                                                        if (int.TryParse(pair[3], out qty) == false)
                                                        {
                                                            qty = -1;
                                                        }
                                                    }
                                                    if (pair.Length > 4)
                                                    {
                                                        if (int.TryParse(pair[4], out side) == false)
                                                        {
                                                            side = -1;
                                                        }
                                                    }
                                                }
                                            }
                                            // The leg's report text is stored under the leg key
                                            // itself. An empty value skips the leg entirely, even
                                            // when the leg has an order setting.
                                            string report = TCoreAPI.Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, key, "", TCoreOrderService.OrderStrategyHistoryFile, "utf-8", 1024);
                                            // The "TC." test repeats the filter already applied to
                                            // keys2, so here only the empty check can reject a
                                            // leg.
                                            if (!string.IsNullOrEmpty(report) && key.StartsWith("TC."))
                                            {
                                                StrategyReport rep = null;
                                                string leg = key;
                                                // A report already cached for this strategy order
                                                // and leg is reused as it is. In that case the
                                                // report text and the setting parsed above are
                                                // ignored; this method never refreshes a cached leg
                                                // from the file.
                                                if (dict_strategy_report.ContainsKey(request.StrategyGuid + "_" + request.OrderGuid) && dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid].ContainsKey(leg))
                                                {
                                                    rep = dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][leg];
                                                }
                                                if (rep == null)
                                                {
                                                    // The report text is positional by comma: [0] send
                                                    // qty, [1] cum qty, [2] leaves qty, [3] exec type,
                                                    // [4] order type name, [5] price, [6] average price,
                                                    // [7] position effect, [8] time in force, [9]
                                                    // transaction time, [10] broker ID, [11] account,
                                                    // [12] side, [13] order qty, [14] report ID.
                                                    // Properties for fields past the end of the array
                                                    // keep the new object's defaults.
                                                    string[] r = report.Split(',');
                                                    rep = new StrategyReport();
                                                    rep.TransactDateTime = sendtime;
                                                    // The symbol is the leg key up to its first comma,
                                                    // or the whole key if it has no comma. It keeps the
                                                    // "TC." prefix.
                                                    rep.Symbol = leg.Split(',')[0];
                                                    // Strategy holds the combined GUID name, the same
                                                    // value used as the outer cache key.
                                                    rep.Strategy = request.StrategyGuid + "_" + request.OrderGuid;
                                                    rep.SendQty = qty;
                                                    // The quantity from the setting wins. Report field
                                                    // [0] is used only when the setting gave none; for
                                                    // example, setting qty -1 with report "10,4,6" gives
                                                    // SendQty 10, CumQty 4 and LeavesQty 6.
                                                    if (rep.SendQty == -1 && r.Length > 0)
                                                    {
                                                        int _qty;
                                                        if (int.TryParse(r[0], out _qty))
                                                        {
                                                            rep.SendQty = _qty;
                                                        }
                                                    }
                                                    // Each numeric field is assigned only inside the
                                                    // TryParse success branch, so an unparseable value
                                                    // leaves the property unchanged instead of writing
                                                    // 0.
                                                    if (r.Length > 1)
                                                    {
                                                        int cumqty;
                                                        if (int.TryParse(r[1], out cumqty))
                                                        {
                                                            rep.CumQty = cumqty;
                                                        }
                                                    }
                                                    if (r.Length > 2)
                                                    {
                                                        int leavesqty;
                                                        if (int.TryParse(r[2], out leavesqty))
                                                        {
                                                            rep.LeavesQty = leavesqty;
                                                        }
                                                    }
                                                    if (r.Length > 3)
                                                    {
                                                        int exectype;
                                                        if (int.TryParse(r[3], out exectype))
                                                        {
                                                            rep.ExecType = exectype;
                                                        }
                                                    }
                                                    rep.OrderType = ordertype;
                                                    // The report's order type name is used only when the
                                                    // setting produced UNKNOWN. Several names differ
                                                    // from the enum: TSTOP maps to T_STOP, BST to
                                                    // BEST5MKT and MTL to MKTL. An unlisted name leaves
                                                    // UNKNOWN.
                                                    if (rep.OrderType == OrderType.UNKNOWN && r.Length > 4)
                                                    {
                                                        switch (r[4])
                                                        {
                                                            case "Undefined": rep.OrderType = OrderType.UNKNOWN; break;
                                                            case "MARKET": rep.OrderType = OrderType.MARKET; break;
                                                            case "LIMIT": rep.OrderType = OrderType.LIMIT; break;
                                                            case "STOP": rep.OrderType = OrderType.STOP; break;
                                                            case "STOPLIMIT": rep.OrderType = OrderType.STOPLIMIT; break;
                                                            case "TSTOP": rep.OrderType = OrderType.T_STOP; break;
                                                            case "TSTPLMT": rep.OrderType = OrderType.T_STOPLIMIT; break;

                                                            case "MIT": rep.OrderType = OrderType.MIT; break;
                                                            case "LIT": rep.OrderType = OrderType.LIT; break;
                                                            case "TLMT": rep.OrderType = OrderType.TLMT; break;
                                                            case "HIT": rep.OrderType = OrderType.HIT; break;
                                                            case "JOIN": rep.OrderType = OrderType.JOIN; break;
                                                            case "DTS": rep.OrderType = OrderType.DTS; break;
                                                            case "DTSL": rep.OrderType = OrderType.DTSL; break;
                                                            case "BE": rep.OrderType = OrderType.BE; break;

                                                            case "MID": rep.OrderType = OrderType.MID; break;

                                                            case "BST": rep.OrderType = OrderType.BEST5MKT; break;
                                                            case "BSTL": rep.OrderType = OrderType.BEST5MKTLMT; break;
                                                            case "LVL5MKT": rep.OrderType = OrderType.LEVEL5MKT; break;
                                                            case "LVL5MKTL": rep.OrderType = OrderType.LEVEL5MKTLMT; break;
                                                            case "MTL": rep.OrderType = OrderType.MKTL; break;
                                                            case "MWP": rep.OrderType = OrderType.MWP; break;
                                                        }
                                                    }
                                                    if (r.Length > 5)
                                                    {
                                                        // Prices stay as the raw text of their fields; they
                                                        // are not parsed into numbers.
                                                        rep.PriceString = r[5];
                                                    }
                                                    if (r.Length > 6)
                                                    {
                                                        // The average price is taken only when CumQty is
                                                        // above zero. A leg with no fills, or whose field
                                                        // [1] did not parse, gets no AvgPriceString even if
                                                        // field [6] has text.
                                                        if (rep.CumQty > 0)
                                                        {
                                                            rep.AvgPriceString = r[6];
                                                        }
                                                    }
                                                    if (r.Length > 7)
                                                    {
                                                        int value = 0;
                                                        if (int.TryParse(r[7], out value))
                                                        {
                                                            // The raw position effect is always stored when it
                                                            // parses, and OpenClose is derived from it, with
                                                            // Unknown mapping to Auto. A value outside the
                                                            // listed cases leaves OpenClose unchanged.
                                                            rep.PositionEffect = value;
                                                            switch (value)
                                                            {
                                                                case (int)PositionEffectType.Open:
                                                                    rep.OpenClose = OpenCloseType.Open; break;
                                                                case (int)PositionEffectType.Close:
                                                                    rep.OpenClose = OpenCloseType.Close; break;
                                                                case (int)PositionEffectType.CoveredClose:
                                                                    rep.OpenClose = OpenCloseType.CoveredClose; break;
                                                                case (int)PositionEffectType.CoveredOpen:
                                                                    rep.OpenClose = OpenCloseType.CoveredOpen; break;
                                                                case (int)PositionEffectType.Unknown:
                                                                    rep.OpenClose = OpenCloseType.Auto; break;
                                                                case (int)PositionEffectType.Exchange:
                                                                    rep.OpenClose = OpenCloseType.Exchange; break;
                                                                case (int)PositionEffectType.CloseToday:
                                                                    rep.OpenClose = OpenCloseType.CloseToday; break;
                                                                case (int)PositionEffectType.CloseYesterday:
                                                                    rep.OpenClose = OpenCloseType.CloseYesterday; break;
                                                                case (int)PositionEffectType.ForceClose:
                                                                    rep.OpenClose = OpenCloseType.ForceClose; break;
                                                            }
                                                        }
                                                    }
                                                    // An open/close value from the JSON setting is
                                                    // applied after the position-effect mapping, so it
                                                    // overrides that mapping.
                                                    if (openclose != OpenCloseType._UNDEFINE)
                                                    {
                                                        rep.OpenClose = openclose;
                                                    }
                                                    // The time in force from the setting is used first.
                                                    // Report field [8] is read only when the setting
                                                    // left -1, and if that field fails to parse the
                                                    // value stays -1.
                                                    rep.TimeInForce = timeinforce;
                                                    if (rep.TimeInForce == -1 && r.Length > 8)
                                                    {
                                                        int value = -1;
                                                        if (int.TryParse(r[8], out value))
                                                        {
                                                            rep.TimeInForce = value;
                                                        }
                                                    }
                                                    if (r.Length > 9)
                                                    {
                                                        System.DateTime dt;
                                                        // A parseable field [9] replaces the SendTime
                                                        // default with the report's own transaction time;
                                                        // otherwise SendTime stays.
                                                        if (System.DateTime.TryParse(r[9], out dt))
                                                        {
                                                            rep.TransactDateTime = dt;
                                                        }
                                                    }
                                                    if (r.Length > 10)
                                                    {
                                                        rep.BrokerID = r[10];
                                                    }
                                                    if (r.Length > 11)
                                                    {
                                                        rep.Account = r[11];
                                                    }
                                                    // The side from the setting wins, and report field
                                                    // [12] is consulted only when the setting gave -1.
                                                    if (side != -1)
                                                    {
                                                        rep.Side = side;
                                                    }
                                                    else
                                                    {
                                                        if (r.Length > 12)
                                                        {
                                                            int _side = 0;
                                                            if (int.TryParse(r[12], out _side))
                                                            {
                                                                rep.Side = _side;
                                                            }
                                                        }
                                                    }
                                                    // Only side values 1 and 2 are mapped, to B and S.
                                                    // Any other side leaves BSType as the new report
                                                    // started.
                                                    if (rep.Side == 1)
                                                    {
                                                        rep.BSType = BSType.B;
                                                    }
                                                    else if (rep.Side == 2)
                                                    {
                                                        rep.BSType = BSType.S;
                                                    }

                                                    // OrderQty comes only from field [13], separately
                                                    // from SendQty, which comes from the setting or
                                                    // field [0].
                                                    if (r.Length > 13)
                                                    {
                                                        var intValue = 0;
                                                        if (int.TryParse(r[13], out intValue))
                                                        {
                                                            rep.OrderQty = intValue;
                                                        }
                                                    }

                                                    if (r.Length > 14)
                                                    {
                                                        rep.ReportID = r[14];
                                                    }

                                                    // The cache is two-level: the combined GUID name
                                                    // first, then the leg key. The inner dictionary is
                                                    // created on first use.
                                                    if (!dict_strategy_report.ContainsKey(request.StrategyGuid + "_" + request.OrderGuid))
                                                    {
                                                        dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid] = new Dictionary<string, StrategyReport>();
                                                    }
                                                    // The leg entry is written only when it is absent,
                                                    // so this method never replaces an existing cached
                                                    // entry for a leg.
                                                    if (!dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid].ContainsKey(leg))
                                                    {
                                                        dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][leg] = rep;
                                                    }
                                                    if (!string.IsNullOrEmpty(rep.ReportID))
                                                    {
                                                        // A non-empty report ID also files the report in the
                                                        // cached leg entry's AllReports under that ID. A
                                                        // repeated ID overwrites the earlier entry.
                                                        dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][leg].AllReports[rep.ReportID] = rep;
                                                    }
                                                }
                                                // Cached and newly built reports both go into the
                                                // reply, one per distinct leg key.
                                                if (rep != null)
                                                {
                                                    reportInformStrategy.Add(rep);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception logged here ends the leg loop, but reports already
                            // added to reportInformStrategy are still delivered below.
                            _logManager.Error(this, ex);
                        }
                        _StrategyReportLock.ReleaseReaderLock();
                    }
                    // Reports go out in leg-key order, and only the last call passes true as the
                    // finish flag; three legs give false, false, true. With no legs no call is
                    // made at all, so the caller receives no finish indicator for this TxID.
                    for (int i = 0; i < reportInformStrategy.Count; i++)
                    {
                        StrategyReport rep = reportInformStrategy[i];
                        if (i == (reportInformStrategy.Count - 1))
                        {
                            OnQueryStrategyReport(rep, request.TxID, request.StrategyGuid, request.OrderGuid, true);
                        }
                        else
                        {
                            OnQueryStrategyReport(rep, request.TxID, request.StrategyGuid, request.OrderGuid, false);
                        }
                    }
                    reportInformStrategy.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 查詢並回覆特定商品的成交彙總回報
        /// </summary>
        public void QuerySpreadReport(string symbol, string txid)
        {
            // Without a report store the query is dropped after a warning, and no callback fires
            // for this txid.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QuerySpreadReport[{1}] txid[{2}] fail, _reportStore is null", _shortID, symbol, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QuerySpreadReport[{1}] txid[{2}]"
                , _shortID
                , symbol
                , txid));
            // A null or empty symbol leaves the set empty, and the reply methods treat an empty
            // set as "every symbol".
            HashSet<string> interestedSymbols = new HashSet<string>();
            if (!string.IsNullOrEmpty(symbol))
            {
                interestedSymbols.Add(symbol);
            }
            // Only the command, TxID and symbol filter are set on the request. This method returns
            // after feeding it and delivers no reports itself.
            ReportRequest request = new ReportRequest()
            {
                Command = ReportCommand.SpreadReportRequest,
                TxID = txid,
                Symbols = interestedSymbols
            };
            // The context pairs the request's channel key with the request itself as the value.
            ReportCommandContext context = new ReportCommandContext()
            {
                Key = request.ToChannelKey(),
                Value = request
            };
            this._reportStore.Feed(context);
        }

        /// <summary>
        /// 回覆特定商品的成交彙總回報
        /// </summary>
        /// <param name="request"></param>
        private void ReplySpreadReport(ReportRequest request)
        {
            // The callback calls are inside this try, so a subscriber exception is logged and
            // stops any further deliveries for this request.
            try
            {
                // With no subscriber nothing is read and nothing is sent.
                if (OnQuerySpreadReport != null)
                {
                    // [Parameters]
                    // TxID(String): QuerySpreadReport與ReplySpreadReport之間的ID
                    // FinishIndicator(Bool): Report最後1次指標

                    SpreadReport report = null;
                    List<SpreadReport> spreadReports = new List<SpreadReport>();

                    // Reports are gathered only when the request's account key is empty. For any
                    // other account key the list stays empty, and as with no matches no callback
                    // is made.
                    if (ReportRequest.IsEmptyAccountAccountKey(request.ToAccountKey()) == true)
                    {
                        #region 已收到成交回報的彙總回報
                        // Waits with no timeout for _SpreadReportLock. The release call comes
                        // after the catch, so it also runs when the copy loop throws.
                        _SpreadReportLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            // Walks _spreadReport_list_all from the last index to the first and
                            // looks each key up in _spreadReport_all, so every key in the list has
                            // to be present in that collection.
                            for (int k = _spreadReport_list_all.Count - 1; k >= 0; k--)
                            {
                                string report_key = _spreadReport_list_all[k];
                                report = this._spreadReport_all[report_key];
                                // An empty Symbols set matches every report; otherwise only exact
                                // symbol matches are kept.
                                if (request.Symbols.Count <= 0 || request.Symbols.Contains(report.Symbol))
                                {
                                    spreadReports.Add(report);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _SpreadReportLock.ReleaseReaderLock();
                        #endregion
                    }
                    // OrderBy is a stable sort, so reports with equal TransactDateTime keep the
                    // reversed order from the walk above. For example, times 09:00 (index 0),
                    // 09:01 (index 1) and 09:00 (index 2) come out as index 2, index 0, index 1.
                    spreadReports = spreadReports.OrderBy(x => x.TransactDateTime).ToList();
                    // Only the last report is sent with a true finish flag. An empty result
                    // produces no call.
                    for (int k = 0; k < spreadReports.Count; k++)
                    {
                        report = spreadReports[k];
                        if (k == (spreadReports.Count - 1))
                        {
                            OnQuerySpreadReport(report, request.TxID, true);
                        }
                        else
                        {
                            OnQuerySpreadReport(report, request.TxID, false);
                        }
                    }
                    spreadReports.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 查詢並回覆特定商品的成交彙總回報
        /// </summary>
        public void QuerySlicedReport(string symbol, string txid)
        {
            // Follows the same flow as QuerySpreadReport, except that the request carries
            // SlicedReportRequest, which selects the sliced-report reply.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QuerySpreadReport[{1}] txid[{2}] fail, _reportStore is null", _shortID, symbol, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QuerySpreadReport[{1}] txid[{2}]"
                , _shortID
                , symbol
                , txid));
            // As with spread reports, a null or empty symbol leaves the filter empty, meaning
            // every symbol.
            HashSet<string> interestedSymbols = new HashSet<string>();
            if (!string.IsNullOrEmpty(symbol))
            {
                interestedSymbols.Add(symbol);
            }
            ReportRequest request = new ReportRequest()
            {
                Command = ReportCommand.SlicedReportRequest,
                TxID = txid,
                Symbols = interestedSymbols
            };
            ReportCommandContext context = new ReportCommandContext()
            {
                Key = request.ToChannelKey(),
                Value = request
            };
            // Feeding is the only action; the reports are delivered later through
            // OnQuerySlicedReport.
            this._reportStore.Feed(context);
        }

        /// <summary>
        /// 回覆特定商品的成交彙總回報
        /// </summary>
        /// <param name="request"></param>
        private void ReplySlicedReport(ReportRequest request)
        {
            try
            {
                // With no OnQuerySlicedReport subscriber nothing is read and nothing is sent.
                if (this.OnQuerySlicedReport != null)
                {
                    // [Parameters]
                    // TxID(String): QuerySlicedReport與ReplySlicedReport之間的ID
                    // FinishIndicator(Bool): Report最後1次指標

                    SlicedReport report = null;
                    List<SlicedReport> slicedReports = new List<SlicedReport>();

                    // As in the spread reply, only a request with an empty account key collects
                    // any reports.
                    if (ReportRequest.IsEmptyAccountAccountKey(request.ToAccountKey()) == true)
                    {
                        #region 已收到成交回報的彙總回報
                        // Waits with no timeout for _SlicedReportLock. The release call after the
                        // catch also runs when the loop throws.
                        _SlicedReportLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            // Walks _slicedReport_list_all from the last index to the first and
                            // resolves each key through _slicedReport_all, keeping reports whose
                            // symbol passes the filter.
                            for (int k = _slicedReport_list_all.Count - 1; k >= 0; k--)
                            {
                                string report_key = this._slicedReport_list_all[k];
                                report = _slicedReport_all[report_key];
                                if (request.Symbols.Count <= 0 || request.Symbols.Contains(report.Symbol))
                                {
                                    slicedReports.Add(report);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _SlicedReportLock.ReleaseReaderLock();
                        #endregion
                    }

                    // Sorts by AddTime rather than a transaction time. The sort is stable, so
                    // reports with equal AddTime keep the reversed list order, newest index first.
                    slicedReports = slicedReports.OrderBy(x => x.AddTime).ToList();
                    // Only the last sliced report is sent with a true finish flag; with no matches
                    // OnQuerySlicedReport is not called.
                    for (int k = 0; k < slicedReports.Count; k++)
                    {
                        report = slicedReports[k];
                        if (k == (slicedReports.Count - 1))
                        {
                            OnQuerySlicedReport(report, request.TxID, true);
                        }
                        else
                        {
                            OnQuerySlicedReport(report, request.TxID, false);
                        }
                    }
                    slicedReports.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors from the copy, the sort or a subscriber end the reply here, after any
                // reports already sent.
                _logManager.Error(this, ex);
            }
        }
    }
}
