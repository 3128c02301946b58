// Stand-in for the trading core's COM API (interop library TCTradeAdvAPILib): the advanced trade services.
// The core's server can't be had, so a connection is refused; settings the program stores are kept in memory.
using System;
using System.Globalization;

namespace TCTradeAdvAPILib
{
    public delegate void _ITradeAdvAPIEvents_OnQuoteAlertUpdateEventHandler(string strData);
    public delegate void _ITradeAdvAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public partial class TradeAdvAPI
    {
        /// <summary>Code the refused connection returns and reports.</summary>
        private const int LoginRefusedCode = -1;

        public event _ITradeAdvAPIEvents_OnQuoteAlertUpdateEventHandler OnQuoteAlertUpdate;
        public event _ITradeAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

        /// <summary>Refused: no server can check the connection.</summary>
        public int Connect(object a0, object a1)
        {
            OnCommandMsg?.Invoke(0, LoginRefusedCode, "Connection refused: no trade-core server " + Convert.ToString(a0, CultureInfo.InvariantCulture));
            return LoginRefusedCode;
        }

        public void AdvAPI_Connect2(object a0)
        {
            OnCommandMsg?.Invoke(0, LoginRefusedCode, "Connection refused: no trade-core server");
        }

        public void Disconnect() { }
    }
}
