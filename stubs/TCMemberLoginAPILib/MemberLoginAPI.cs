// Stand-in for the trading core's COM API (interop library TCMemberLoginAPILib): the member login to the core.
// The connection to the local core is accepted; the member server can't be had, so a login is refused; general-service values and topics the
// program sets are kept in memory and handed back.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCMemberLoginAPILib
{
    public delegate void _IMemberLoginAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _IMemberLoginAPIEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);
    public delegate void _IMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler();
    public delegate void _IMemberLoginAPIEvents_OnMemberStatusEventHandler(string MemberID, int Status);
    public delegate void _IMemberLoginAPIEvents_OnServerTimeDiffEventHandler(int TimeDiff);

    public partial class MemberLoginAPI
    {
        /// <summary>Code the refused login returns and reports.</summary>
        private const int LoginRefusedCode = -1;

        private static readonly List<MemberLoginAPI> _instances = new List<MemberLoginAPI>();

        public event _IMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IMemberLoginAPIEvents_OnSetTopicEventHandler OnSetTopic;
        public event _IMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler OnGeneralServiceUpdate;
        /// <summary>Raised by the member server (status of a member, clock difference); with none to be had, never raised.</summary>
        public event _IMemberLoginAPIEvents_OnMemberStatusEventHandler OnMemberStatus;
        public event _IMemberLoginAPIEvents_OnServerTimeDiffEventHandler OnServerTimeDiff;

        public MemberLoginAPI()
        {
            lock (_instances) { _instances.Add(this); }
        }

        /// <summary>Code of an accepted connection to the local core.</summary>
        private const int ConnectedCode = 1;

        /// <summary>Connects to the local core (host, system name): it carries no login, so it is accepted.</summary>
        public int Connect(object a0, object a1)
        {
            return ConnectedCode;
        }

        /// <summary>The member login (id, password): refused, no member server can check it.</summary>
        public int Login(object a0, object a1)
        {
            OnCommandMsg?.Invoke(0, LoginRefusedCode, "Login refused: no member server for " + Convert.ToString(a0, CultureInfo.InvariantCulture));
            return LoginRefusedCode;
        }

        public void Disconnect()
        {
            lock (_instances) { _instances.Remove(this); }
        }

        public void SetGeneralService(object a0, object a1)
        {
            Store.Call(this, "SetGeneralService", a0, a1);
            OnGeneralServiceUpdate?.Invoke();
        }

        public void TopicPublish<T3>(object a0, object a1, object a2, ref T3 a3)
        {
            TopicPublish(a0, a1, a2, (object)a3);
        }

        /// <summary>Keeps the topic and hands it to the member connections of this process (the core's topic relay).</summary>
        public void TopicPublish(object a0, object a1, object a2, object a3)
        {
            string topic = Convert.ToString(a0, CultureInfo.InvariantCulture);
            Store.Call(this, "TopicPublish", a0, a1, a2);
            List<MemberLoginAPI> targets;
            lock (_instances) { targets = new List<MemberLoginAPI>(_instances); }
            foreach (MemberLoginAPI api in targets)
            {
                if (api.OnSetTopic != null)
                {
                    api.OnSetTopic(topic, Convert.ToInt32(a1, CultureInfo.InvariantCulture), Convert.ToString(a2, CultureInfo.InvariantCulture), ref a3);
                }
            }
        }
    }
}
