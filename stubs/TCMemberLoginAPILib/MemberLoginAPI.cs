// Stand-in for the trading core's COM API (interop library TCMemberLoginAPILib): the member login to the core, a sign-in
// service whose member server can't be had. The connection to the local core is accepted. A login with an id and a password
// is accepted and told to the program as the member server tells it, through OnMemberStatus(id, 1); a login with an empty id
// or password is refused (Login returns -1 and OnCommandMsg says why). It checks no password against any member list.
// IceEncode gives a character's code as text and IceDecode gives the character back (the stand-in's own plain form, not the
// core's). General-service values and topics the program sets are kept in memory and handed back.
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

        /// <summary>Status OnMemberStatus gives a logged-in member, and the code an accepted login returns.</summary>
        private const int LoggedInStatus = 1;

        private static readonly List<MemberLoginAPI> _instances = new List<MemberLoginAPI>();

        public event _IMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IMemberLoginAPIEvents_OnSetTopicEventHandler OnSetTopic;
        public event _IMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler OnGeneralServiceUpdate;
        /// <summary>The member's status: raised with status 1 by an accepted login.</summary>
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

        /// <summary>The member login (id, password): accepted when both are given, then the member is reported logged in;
        /// refused when either is empty.</summary>
        public int Login(object a0, object a1)
        {
            string id = Convert.ToString(a0, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(Convert.ToString(a1, CultureInfo.InvariantCulture)))
            {
                OnCommandMsg?.Invoke(0, LoginRefusedCode, "Login refused: no id or no password");
                return LoginRefusedCode;
            }
            OnMemberStatus?.Invoke(id, LoggedInStatus);
            return LoggedInStatus;
        }

        /// <summary>One character (its code) in the encoded form a password or id is sent in: the code as text.</summary>
        public dynamic IceEncode(object a0)
        {
            return Convert.ToInt32(a0, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The character of one encoded piece; "" for a piece IceEncode did not make.</summary>
        public string IceDecode(object a0)
        {
            int code;
            return int.TryParse(Convert.ToString(a0, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out code) && code >= 0 && code <= char.MaxValue
                ? ((char)code).ToString() : "";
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
