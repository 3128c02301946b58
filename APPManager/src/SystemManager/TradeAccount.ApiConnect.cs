// TradeAccount's connection state and the connection of the trade-account API.
using System;
using System.Collections.Generic;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class TradeAccount
    {
        // Connections being (re)connected, by broker id, and the one the trade-account API last connected.
        public static Dictionary<string, ConnectionData> dict_conn_broker_id = new Dictionary<string, ConnectionData>();
        public static ConnectionData dict_conn_current = null;
        // Login notifications waiting for the UI thread: key -> (broker id, investor id, status).
        public static Dictionary<string, Tuple<string, string, int>> dict_conn_notify_msg = new Dictionary<string, Tuple<string, string, int>>();
        // Set when a connection reuses the broker the user picked before, so the account update clears that pick.
        private bool need_clear_select_brokerid = false;
    
        /// <summary>
        /// Hooks this page's handlers to the trade-account API (the trading core's COM object) and connects it to the
        /// core that the member API uses (TCHostAddress, TCSystemName). Its OnCommandMsg then reports online/offline;
        /// run on a worker thread by TradeAccountAPIConnect.
        /// </summary>
        public void ConnectTradeAccountAPI()
        {
            try
            {
                var api = MainContent.TradeAccountAPI;
                if (api == null)
                    return;
                api.OnTradeStatus -= TradeAccountAPI_OnTradeStatus;
                api.OnTradeStatus += TradeAccountAPI_OnTradeStatus;
                api.OnCommandMsg -= TradeAccountAPI_OnCommandMsg;
                api.OnCommandMsg += TradeAccountAPI_OnCommandMsg;
                api.OnAccountUpdate -= TradeAccountAPI_OnAccountUpdate;
                api.OnAccountUpdate += TradeAccountAPI_OnAccountUpdate;
                api.OnGroupAccountUpdate -= TradeAccountAPI_OnGroupAccountUpdate;
                api.OnGroupAccountUpdate += TradeAccountAPI_OnGroupAccountUpdate;
                string hostAddress = Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
                int ret = api.Connect(hostAddress, MainContent.TCSystemName);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ConnectTradeAccountAPI] Connect return=" + ret);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Logs one connection in again (the retry after a server error), through the connection window's login.</summary>
        public void TradeAccountAPIConnect(ConnectionData data)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MainContent.connWin == null)
                    MainContent.connWin = new ConnectionWindow();
                MainContent.connWin.DoLogInOut(data);
            }));
        }
    }
}
