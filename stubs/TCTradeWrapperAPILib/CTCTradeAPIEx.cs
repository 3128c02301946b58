// Stand-in for the trading core's COM API (interop library TCTradeWrapperAPILib): the trade connection.
// The trade server can't be had: a connection (login) is refused; orders are kept in memory and each one sent
// gives the execution report the program reads back with GetReportData (new, replaced, cancelled). Fills come
// only from FeedFill (a test's own call); no price, fill or account is made up.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCTradeWrapperAPILib
{
    public delegate void _ICTCTradeAPIExEvents_OnExecutionReportEventHandler(string ReportID);
    public delegate void _ICTCTradeAPIExEvents_OnFilledReportEventHandler(string ReportID);
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, string strMsgString);
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, string AcctMask, int nCount);
    public delegate void _ICTCTradeAPIExEvents_OnReportResetEventHandler();
    public delegate void _ICTCTradeAPIExEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);

    public partial class CTCTradeAPIEx
    {
        /// <summary>Code the refused connection returns and reports (no trade server can check the login).</summary>
        private const int LoginRefusedCode = -1;
        /// <summary>Code of a replace or cancel for a report the stand-in never sent.</summary>
        private const int UnknownReportCode = -2;
        /// <summary>Exec types of a whole fill and of a replaced order, beside those the enum names.</summary>
        private const int FilledExecType = 2;
        private const int ReplacedExecType = 5;

        private static readonly List<CTCTradeAPIEx> _instances = new List<CTCTradeAPIEx>();
        private readonly Dictionary<string, Dictionary<string, object>> _reports = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, Dictionary<string, object>> _fills = new Dictionary<string, Dictionary<string, object>>();
        private readonly List<string> _reportOrder = new List<string>();
        private readonly HashSet<string> _topics = new HashSet<string>();
        private int _nextOrder;
        private int _nextFill;

        public event _ICTCTradeAPIExEvents_OnExecutionReportEventHandler OnExecutionReport;
        public event _ICTCTradeAPIExEvents_OnFilledReportEventHandler OnFilledReport;
        public event _ICTCTradeAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ICTCTradeAPIExEvents_OnReportResetEventHandler OnReportReset;
        public event _ICTCTradeAPIExEvents_OnSetTopicEventHandler OnSetTopic;

        public CTCTradeAPIEx()
        {
            lock (_instances) { _instances.Add(this); }
        }

        /// <summary>Refused: the login can't be checked without the trade server.</summary>
        public int Connect(object a0, object a1, object a2, object a3)
        {
            OnCommandMsg?.Invoke(0, LoginRefusedCode, "Login refused: no trade server " + Convert.ToString(a0));
            return LoginRefusedCode;
        }

        public void Disconnect()
        {
            lock (_instances) { _instances.Remove(this); }
        }

        public int NewOrder2<T1>(object a0, ref T1 a1)
        {
            return NewOrder2(a0, (object)a1);
        }

        /// <summary>Keeps the order and answers with its execution report: a new, working order of the quantity sent.</summary>
        public int NewOrder2(object a0, object a1)
        {
            if (a1 == null) return UnknownReportCode;
            var report = new Dictionary<string, object>();
            foreach (var property in a1.GetType().GetProperties())
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    report[property.Name] = property.GetValue(a1, null);
                }
            }
            string reportId;
            lock (_reports)
            {
                _nextOrder++;
                reportId = _nextOrder.ToString(CultureInfo.InvariantCulture);
                int qty = Convert.ToInt32(report.ContainsKey("OrderQty") ? report["OrderQty"] ?? 0 : 0, CultureInfo.InvariantCulture);
                report["ReportID"] = reportId;
                report["OrderID"] = reportId;
                report["SecurityType"] = Convert.ToString(a0, CultureInfo.InvariantCulture);
                report["OriginalQty"] = qty;
                report["CumQty"] = 0;
                report["LeavesQty"] = qty;
                report["AvgPrice"] = 0L;
                report["ExecType"] = (int)eTCReportExecType.NormalNew;
                report["ErrorCode"] = "0";
                report["TransactDate"] = int.Parse(DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                report["TransactTime"] = DateTime.UtcNow.ToString("HHmmssfff", CultureInfo.InvariantCulture);
                _reports[reportId] = report;
                _reportOrder.Add(reportId);
            }
            OnExecutionReport?.Invoke(reportId);
            return 1;
        }

        /// <summary>Copies a kept report (type 0: by id, into an RPTExecutionReport or RptFilledOrder), or lists them all (type 3, into RPTReports).</summary>
        public int GetReportData(object a0, object a1, object a2)
        {
            int type = Convert.ToInt32(a0, CultureInfo.InvariantCulture);
            string id = Convert.ToString(a1, CultureInfo.InvariantCulture);
            lock (_reports)
            {
                if (type == 3 && a2 is RPTReports list)
                {
                    list.ReportIDs.Clear();
                    list.ReportIDs.AddRange(_reportOrder);
                    return 1;
                }
                Dictionary<string, object> values;
                if (a2 is RptFilledOrder filled)
                {
                    if (!_fills.TryGetValue(id, out values)) return 0;
                    filled.Fill(values);
                    return 1;
                }
                if (a2 is RPTExecutionReport report)
                {
                    if (!_reports.TryGetValue(id, out values)) return 0;
                    report.Fill(values);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Cancels what is left of a working order, with its execution report.</summary>
        public int CancelOrder(object a0, object a1)
        {
            string id = Convert.ToString(a0, CultureInfo.InvariantCulture);
            lock (_reports)
            {
                Dictionary<string, object> report;
                if (!_reports.TryGetValue(id, out report) || Convert.ToInt32(report["LeavesQty"], CultureInfo.InvariantCulture) <= 0) return UnknownReportCode;
                report["LeavesQty"] = 0;
                report["ExecType"] = (int)eTCReportExecType.Canceled;
            }
            OnExecutionReport?.Invoke(id);
            return 1;
        }

        /// <summary>Changes price, stop price, quantity or time in force of a working order, with its execution report.</summary>
        public int ReplaceOrder(object a0)
        {
            NOPReplaceOrder replace = a0 as NOPReplaceOrder;
            if (replace == null) return UnknownReportCode;
            string id = Convert.ToString(replace.ReportID, CultureInfo.InvariantCulture);
            lock (_reports)
            {
                Dictionary<string, object> report;
                if (!_reports.TryGetValue(id, out report) || Convert.ToInt32(report["LeavesQty"], CultureInfo.InvariantCulture) <= 0) return UnknownReportCode;
                if (!string.IsNullOrEmpty(Convert.ToString(replace.Price, CultureInfo.InvariantCulture))) report["Price"] = replace.Price;
                if (!string.IsNullOrEmpty(Convert.ToString(replace.StopPrice, CultureInfo.InvariantCulture))) report["StopPrice"] = replace.StopPrice;
                if (replace.TimeInForce != null) report["TimeInForce"] = replace.TimeInForce;
                int qty = Convert.ToInt32(replace.OrderQty ?? 0, CultureInfo.InvariantCulture);
                if (qty > 0)
                {
                    int cum = Convert.ToInt32(report["CumQty"], CultureInfo.InvariantCulture);
                    report["OrderQty"] = qty;
                    report["LeavesQty"] = Math.Max(0, qty - cum);
                }
                report["ExecType"] = ReplacedExecType;
            }
            OnExecutionReport?.Invoke(id);
            return 1;
        }

        /// <summary>
        /// Feed: a fill the exchange would report for a working order (a test's own call). Updates the order's
        /// cumulative and left quantity and average price, keeps the fill, and raises OnFilledReport and
        /// OnExecutionReport. Returns the fill's id, or null when the order is unknown or has nothing left.
        /// </summary>
        public string FeedFill(string reportId, int quantity, long price)
        {
            string fillId;
            lock (_reports)
            {
                Dictionary<string, object> report;
                if (!_reports.TryGetValue(reportId, out report)) return null;
                int leaves = Convert.ToInt32(report["LeavesQty"], CultureInfo.InvariantCulture);
                if (quantity <= 0 || quantity > leaves) return null;
                int cum = Convert.ToInt32(report["CumQty"], CultureInfo.InvariantCulture);
                long avg = Convert.ToInt64(report["AvgPrice"], CultureInfo.InvariantCulture);
                report["AvgPrice"] = (avg * cum + price * quantity) / (cum + quantity);
                report["CumQty"] = cum + quantity;
                report["LeavesQty"] = leaves - quantity;
                report["ExecType"] = leaves == quantity ? FilledExecType : (int)eTCReportExecType.Cum;
                _nextFill++;
                fillId = reportId + "-" + _nextFill.ToString(CultureInfo.InvariantCulture);
                var fill = new Dictionary<string, object>(report);
                fill["ReportID"] = fillId;
                fill["OrderID"] = reportId;
                fill["MatchedQty"] = quantity;
                fill["MatchedPrice"] = price;
                _fills[fillId] = fill;
            }
            OnFilledReport?.Invoke(fillId);
            OnExecutionReport?.Invoke(reportId);
            return fillId;
        }

        public void TopicSub(object a0)
        {
            lock (_topics) { _topics.Add(Convert.ToString(a0, CultureInfo.InvariantCulture)); }
        }

        public void TopicPublish<T3>(object a0, object a1, object a2, ref T3 a3)
        {
            TopicPublish(a0, a1, a2, (object)a3);
        }

        /// <summary>Hands a topic to every trade connection of this process that subscribed it (the core's topic relay).</summary>
        public void TopicPublish(object a0, object a1, object a2, object a3)
        {
            string topic = Convert.ToString(a0, CultureInfo.InvariantCulture);
            List<CTCTradeAPIEx> targets;
            lock (_instances) { targets = new List<CTCTradeAPIEx>(_instances); }
            foreach (CTCTradeAPIEx api in targets)
            {
                bool subscribed;
                lock (api._topics) { subscribed = api._topics.Contains(topic); }
                if (subscribed && api.OnSetTopic != null)
                {
                    api.OnSetTopic(topic, Convert.ToInt32(a1, CultureInfo.InvariantCulture), Convert.ToString(a2, CultureInfo.InvariantCulture), ref a3);
                }
            }
        }
    }
}
