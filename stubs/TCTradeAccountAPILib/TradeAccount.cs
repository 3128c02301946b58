// Stand-in for the trading core's COM API (interop library TCTradeAccountAPILib): the trade-account logins.
// The brokers' servers can't be had, so the connection and every login are refused; settings the program stores
// (auto login, account groups, trade alerts) are kept in memory and handed back.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCTradeAccountAPILib
{
    public delegate void _ITradeAccountEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);
    public delegate void _ITradeAccountEvents_OnAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountEvents_OnGroupAccountUpdateEventHandler(int lCount);

    public partial class TradeAccount
    {
        /// <summary>Code and status of a refused connection or login.</summary>
        private const int LoginRefusedStatus = -1;

        private readonly List<KeyValuePair<string, string>> _groups = new List<KeyValuePair<string, string>>();

        /// <summary>A login's result; the sender of OnTradeStatus.</summary>
        private sealed class TradeStatusResult : ITradeStatusResult
        {
            public string BrokerID { get; set; }
            public string InventorID { get; set; }
            public string InventorName { get; set; }
            public int Status { get; set; }
        }

        /// <summary>Raised with an ITradeStatusResult as sender.</summary>
        public event EventHandler OnTradeStatus;
        public event _ITradeAccountEvents_OnCommandMsgEventHandler OnCommandMsg;
        /// <summary>Raised by the brokers' servers when accounts change; with none to be had, never raised.</summary>
        public event _ITradeAccountEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ITradeAccountEvents_OnGroupAccountUpdateEventHandler OnGroupAccountUpdate;

        /// <summary>Refused: no trade-core server can check the connection.</summary>
        public int Connect(object a0, object a1)
        {
            OnCommandMsg?.Invoke(0, LoginRefusedStatus, "Connection refused: no trade-core server " + Convert.ToString(a0, CultureInfo.InvariantCulture));
            return LoginRefusedStatus;
        }

        /// <summary>Refused: no broker server can check the login; the refusal comes back as a trade status.</summary>
        public void Login(object a0, object a1, object a2, object a3)
        {
            string server = Convert.ToString(a0, CultureInfo.InvariantCulture);
            var result = new TradeStatusResult { BrokerID = server, InventorID = Convert.ToString(a1, CultureInfo.InvariantCulture), InventorName = "", Status = LoginRefusedStatus };
            OnTradeStatus?.Invoke(result, EventArgs.Empty);
            OnCommandMsg?.Invoke(0, LoginRefusedStatus, "Login refused: no broker server " + server);
        }

        public void Logout(object a0, object a1) { }

        public void Disconnect() { }

        /// <summary>Keeps an account group the program made (name and account list) and tells the new group count.</summary>
        public void AddGroupAccount(object a0, object a1)
        {
            int count;
            lock (_groups)
            {
                string name = Convert.ToString(a0, CultureInfo.InvariantCulture);
                _groups.RemoveAll(g => g.Key == name);
                _groups.Add(new KeyValuePair<string, string>(name, Convert.ToString(a1, CultureInfo.InvariantCulture)));
                count = _groups.Count;
            }
            OnGroupAccountUpdate?.Invoke(count);
        }

        public void RemoveGroupAccount(object a0)
        {
            int count;
            lock (_groups)
            {
                string name = Convert.ToString(a0, CultureInfo.InvariantCulture);
                _groups.RemoveAll(g => g.Key == name);
                count = _groups.Count;
            }
            OnGroupAccountUpdate?.Invoke(count);
        }

        /// <summary>
        /// Fills group <c>a0</c> into <c>a1</c> (a user-added group with its name; its accounts would come from the
        /// brokers' servers, so it has none); 1 when there is such a group, 0 otherwise.
        /// </summary>
        public int GetGroupAccount(object a0, object a1)
        {
            GroupAccountItem item = a1 as GroupAccountItem;
            lock (_groups)
            {
                int index = Convert.ToInt32(a0, CultureInfo.InvariantCulture);
                if (item == null || index < 0 || index >= _groups.Count) return 0;
                item.UserAdd = 1;
                Store.Put(item, "GetGroupName", _groups[index].Key);
                return 1;
            }
        }
    }
}
