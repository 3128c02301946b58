// Stand-in for the trading core's COM API (interop library TCQuoteWrapperAPILib): the quote connection.
// The quote server can't be had: a login (Create/Start) is refused, the credential-less connection to the local
// core is accepted, subscriptions and topics are kept in memory, and quotes reach the program only once quote
// data has been put in through FeedQuoteData (a test's own call).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TCQuoteWrapperAPILib
{
    public delegate void _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(int SecurityType, int DataType, object QuoteData);
    public delegate void _ITCQuoteAPIExEvents_OnQuoteDataSynEventHandler(int SecurityType, int DataType, object QuoteData, string bstrModifiedFields);
    public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _ITCQuoteAPIExEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);
    public delegate void _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler(string strQueryName, string strData);
    public delegate void _ITCQuoteAPIExEvents_OnServerTimeDiffEventHandler(int TimeDiff);
    public delegate void _ITCQuoteWrapperAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
    public delegate void _ITCQuoteWrapperAPIExEvents_OnGeneralServiceUpdateEventHandler();

    public partial class TCQuoteAPIEx
    {
        private static readonly List<TCQuoteAPIEx> _instances = new List<TCQuoteAPIEx>();
        private static readonly Dictionary<string, string> _userConfig = new Dictionary<string, string>();
        private readonly HashSet<string> _quoteSubscriptions = new HashSet<string>();
        private readonly HashSet<string> _topics = new HashSet<string>();
        private readonly HashSet<string> _userConfigSubscriptions = new HashSet<string>();

        /// <summary>Message code of the refused login (no connected or init-done code ever follows it).</summary>
        private const int LoginRefusedCode = -1;

        public event _ITCQuoteAPIExEvents_OnQuoteDataEventHandler OnQuoteData;
        public event _ITCQuoteAPIExEvents_OnQuoteDataSynEventHandler OnQuoteDataSyn;
        public event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnSetTopic;
        public event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnTopicUpdate;
        /// <summary>Seconds between the core's clock and this machine's: the local core shares the clock, so 0 on Connect.</summary>
        public event _ITCQuoteAPIExEvents_OnServerTimeDiffEventHandler OnServerTimeDiff;
        public event _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler OnUserConfigUpdate;
        public event _ITCQuoteWrapperAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;
        /// <summary>The core's general-service data (GetGeneralService) is there: raised once the connection is accepted.</summary>
        public event _ITCQuoteWrapperAPIExEvents_OnGeneralServiceUpdateEventHandler OnGeneralServiceUpdate;

        public TCQuoteAPIEx()
        {
            lock (_instances) { _instances.Add(this); }
        }

        /// <summary>Server, port and login of the last Create; the login is not checked, so Start refuses it.</summary>
        public string LoginServer { get; private set; }

        public void Create(object a0, object a1, object a2, object a3, object a4)
        {
            LoginServer = Convert.ToString(a0) + ":" + Convert.ToString(a1) + "/" + Convert.ToString(a2);
        }

        /// <summary>Starts the connection: no quote server can check the login, so it is refused with a command message.</summary>
        public void Start()
        {
            OnCommandMsg?.Invoke((int)CommandMsgType.BASIC, LoginRefusedCode, "Login refused: no quote server " + LoginServer);
        }

        /// <summary>Message type and code of the connection to the local core (no login or key goes with it).</summary>
        private const int ConnectionStatusMsg = 2;
        private const int ConnectedCode = 1;

        /// <summary>
        /// Connects to the local core: it carries no login, so it is accepted (1, and OnCommandMsg with the
        /// connected code, then OnGeneralServiceUpdate); quotes still come only from FeedQuoteData.
        /// </summary>
        public int Connect(object a0)
        {
            connected = true;
            OnCommandMsg?.Invoke(ConnectionStatusMsg, ConnectedCode, "Connected (connect type " + Convert.ToString(a0) + ")");
            OnServerTimeDiff?.Invoke(0);
            OnGeneralServiceUpdate?.Invoke();
            return ConnectedCode;
        }

        private bool connected;

        public bool IsConnected() { return connected; }

        /// <summary>The logged-in quote account's fund name and token login: no login is accepted, so none is known.</summary>
        public string FundName => "";
        public bool IsToken => false;

        /// <summary>The account subscriptions and trust-account request go to the broker's server, which can't be had:
        /// nothing comes back.</summary>
        public void SubCAApp_Account(string brokerGroupAccount) { }
        public void ReqTrustAccount() { }

        /// <summary>Feed: a command message of the core (a test's own call), raised on every quote connection of the process.</summary>
        public static void FeedCommandMsg(int msgType, int msgCode, string msgString)
        {
            List<TCQuoteAPIEx> targets;
            lock (_instances) { targets = new List<TCQuoteAPIEx>(_instances); }
            foreach (TCQuoteAPIEx api in targets) api.OnCommandMsg?.Invoke(msgType, msgCode, msgString);
        }

        public void SubSymbol(object a0) { Subscribe((int)DataType.QUOTE, a0, true); }

        public void UnSubSymbol(object a0) { Subscribe((int)DataType.QUOTE, a0, false); }

        public void SubGreeks(object a0, object a1) { Subscribe((int)DataType.GREEKS, a0, true); }

        public void UnSubGreeks(object a0, object a1) { Subscribe((int)DataType.GREEKS, a0, false); }

        private void Subscribe(int dataType, object symbol, bool on)
        {
            lock (_quoteSubscriptions)
            {
                if (on) _quoteSubscriptions.Add(SubscriptionKey(dataType, Convert.ToString(symbol)));
                else _quoteSubscriptions.Remove(SubscriptionKey(dataType, Convert.ToString(symbol)));
            }
        }

        public void Disconnect()
        {
            lock (_quoteSubscriptions) { _quoteSubscriptions.Clear(); }
            lock (_instances) { _instances.Remove(this); }
        }

        private static string SubscriptionKey(int dataType, string symbol)
        {
            return dataType + "|" + symbol;
        }

        /// <summary>Keeps the subscription; the answer is empty, as no quote server adds anything to it.</summary>
        public string SubQuote(object a0, object a1)
        {
            DataParameters p = a1 as DataParameters;
            lock (_quoteSubscriptions) { _quoteSubscriptions.Add(SubscriptionKey(Convert.ToInt32(a0), p == null ? "" : Convert.ToString(p.Symbol))); }
            return "";
        }

        public string UnsubQuote(object a0, object a1)
        {
            DataParameters p = a1 as DataParameters;
            lock (_quoteSubscriptions) { _quoteSubscriptions.Remove(SubscriptionKey(Convert.ToInt32(a0), p == null ? "" : Convert.ToString(p.Symbol))); }
            return "";
        }

        /// <summary>
        /// Feed: puts one piece of quote data in, as the quote server would send it. It is handed to the program
        /// (OnQuoteData and OnQuoteDataSyn) only on connections that subscribed its data type and symbol.
        /// Returns how many connections got it.
        /// </summary>
        public static int FeedQuoteData(int securityType, int dataType, object quoteData, string modifiedFields = "")
        {
            PropertyInfo symbolProperty = quoteData == null ? null : quoteData.GetType().GetProperty("Symbol");
            string symbol = symbolProperty == null ? "" : Convert.ToString(symbolProperty.GetValue(quoteData, null));
            List<TCQuoteAPIEx> targets;
            lock (_instances) { targets = new List<TCQuoteAPIEx>(_instances); }
            int delivered = 0;
            foreach (TCQuoteAPIEx api in targets)
            {
                bool subscribed;
                lock (api._quoteSubscriptions) { subscribed = api._quoteSubscriptions.Contains(SubscriptionKey(dataType, symbol)); }
                if (!subscribed) continue;
                delivered++;
                api.OnQuoteData?.Invoke(securityType, dataType, quoteData);
                api.OnQuoteDataSyn?.Invoke(securityType, dataType, quoteData, modifiedFields);
            }
            return delivered;
        }

        /// <summary>Feed: the symbol classifications the quote server would send; GetSymbolClassifications answers from them and every connection hears OnSymbolClassificationsUpdate.</summary>
        public static void FeedSymbolClassifications(string param1, string param2, string param3, string param4, string param5, string classifications)
        {
            Store.Put(_core, "GetSymbolClassifications", classifications, param1, param2, param3, param4, param5);
            List<TCQuoteAPIEx> targets;
            lock (_instances) { targets = new List<TCQuoteAPIEx>(_instances); }
            foreach (TCQuoteAPIEx api in targets) api.OnSymbolClassificationsUpdate?.Invoke();
        }

        public void TopicSub(object a0)
        {
            lock (_topics) { _topics.Add(Convert.ToString(a0)); }
        }

        public void TopicUnsub(object a0)
        {
            lock (_topics) { _topics.Remove(Convert.ToString(a0)); }
        }

        public void TopicDes(object a0) { TopicUnsub(a0); }

        /// <summary>Hands a topic to every quote connection of this process that subscribed it (the core's topic relay).</summary>
        public void TopicPublish<T>(object a0, object a1, object a2, ref T a3)
        {
            object param = a3;
            TopicPublish(a0, a1, a2, param);
        }

        public void TopicPublish(object a0, object a1, object a2, object a3 = null)
        {
            string topic = Convert.ToString(a0);
            List<TCQuoteAPIEx> targets;
            lock (_instances) { targets = new List<TCQuoteAPIEx>(_instances); }
            foreach (TCQuoteAPIEx api in targets)
            {
                bool subscribed;
                lock (api._topics) { subscribed = api._topics.Contains(topic); }
                if (subscribed && api.OnSetTopic != null)
                {
                    api.OnSetTopic(topic, Convert.ToInt32(a1), Convert.ToString(a2), ref a3);
                }
                if (subscribed && api.OnTopicUpdate != null)
                {
                    api.OnTopicUpdate(topic, Convert.ToInt32(a1), Convert.ToString(a2), ref a3);
                }
            }
        }

        public void SetUserConfig(object a0, object a1, object a2)
        {
            string key = Convert.ToString(a0) + "|" + Convert.ToString(a1);
            lock (_userConfig) { _userConfig[key] = Convert.ToString(a2); }
            List<TCQuoteAPIEx> targets;
            lock (_instances) { targets = new List<TCQuoteAPIEx>(_instances); }
            foreach (TCQuoteAPIEx api in targets)
            {
                bool subscribed;
                lock (api._userConfigSubscriptions) { subscribed = api._userConfigSubscriptions.Contains(key); }
                if (subscribed) api.OnUserConfigUpdate?.Invoke(Convert.ToString(a0), Convert.ToString(a2));
            }
        }

        public void SubUserConfig(object a0, object a1)
        {
            lock (_userConfigSubscriptions) { _userConfigSubscriptions.Add(Convert.ToString(a0) + "|" + Convert.ToString(a1)); }
        }

        /// <summary>The value last set under that query name; null until one was.</summary>
        public dynamic GetUserConfig(string queryName)
        {
            lock (_userConfig)
            {
                foreach (KeyValuePair<string, string> entry in _userConfig)
                    if (entry.Key.StartsWith(queryName + "|")) return entry.Value;
            }
            return null;
        }

        /// <summary>Answers with OnUserConfigUpdate when a value was set for that name; otherwise nothing comes back.</summary>
        public void QueryUserConfig(object a0, object a1)
        {
            string value;
            bool found;
            lock (_userConfig) { found = _userConfig.TryGetValue(Convert.ToString(a0) + "|" + Convert.ToString(a1), out value); }
            if (found) OnUserConfigUpdate?.Invoke(Convert.ToString(a0), value);
        }
    }
}
