using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using I4Framework;
using TCTradeWrapperAPILib;

namespace NewOrderBox
{
    /// <summary>
    /// The state every order ticket shares: the trade API, the account maps (the host's, and the two filled here from
    /// the trade API), the position maps, the pending orders of the trade-cost check, and the open ticket windows. Order
    /// opens tickets through ShowOrderBox.
    /// </summary>
    public static class MutilControl
    {
        private static CTCTradeAPIEx tradeAPI;

        /// <summary>The shared trade API (the host page sets it); its account updates are heard here once.</summary>
        public static CTCTradeAPIEx TradeAPI
        {
            get { return tradeAPI; }
            set
            {
                if (tradeAPI == value)
                    return;
                if (tradeAPI != null)
                    tradeAPI.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                tradeAPI = value;
                if (tradeAPI != null)
                    tradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            }
        }

        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        public static ConcurrentDictionary<string, ADIAccount> dic_BrokerIDAccount2ADIAccount = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, ADIAccount> dic_BrokerIDAccount2Group = new ConcurrentDictionary<string, ADIAccount>();
        public static Dictionary<string, string> dict_brokerGroup = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_brokerID_brokerGroup = new Dictionary<string, string>();
        public static ConcurrentDictionary<string, List<PositionData>> dict_position = new ConcurrentDictionary<string, List<PositionData>>();
        public static Dictionary<string, Dictionary<string, int>> dict_enable_cover_qty = new Dictionary<string, Dictionary<string, int>>();
        public static Dictionary<string, Dictionary<string, int>> dict_enable_stk = new Dictionary<string, Dictionary<string, int>>();
        public static Dictionary<string, Timer> dict_timer = new Dictionary<string, Timer>();
        public static Dictionary<string, NOPFutOpt> dict_futopt = new Dictionary<string, NOPFutOpt>();

        /// <summary>
        /// Shows a ticket for the contract: an open window whose contract is not locked takes the new data, else a new
        /// window opens (type: TCoreAPI.Define.Definition.WindowType).
        /// </summary>
        public static OrderBoxWindow ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying, List<string> list_account, int orderTypes, int price)
        {
            OrderBoxWindow window = OrderBoxWindow.Open.Where(w => !w.Value).Select(w => w.Key).FirstOrDefault();
            if (window != null && window.Content is OrderBox box)
            {
                box.SetData(type, account, brokerid, symbol, qty, side, underlying, list_account, orderTypes, price.ToString(), false);
            }
            else
            {
                window = new OrderBoxWindow { Content = new OrderBox(type, account, brokerid, symbol, qty, side, underlying, list_account, orderTypes, price.ToString(), false) };
                OrderBoxWindow.Open[window] = false;
                window.Closed += (sender, e) => OrderBoxWindow.Open.Remove((OrderBoxWindow)sender);
                window.Owner = Application.Current?.MainWindow;
            }
            window.Show();
            window.Activate();
            return window;
        }

        /// <summary>
        /// The kinds the ticket switches on (1 accounts, 31 account groups, 7 position P&amp;L): rebuilds the ticket's
        /// account map (1) or group map (31) from the trade API's rows, keyed "BrokerID-Account", then tells the open
        /// tickets the kind as text ("NewOrderBox_OnAccountUpdate").
        /// </summary>
        private static void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            if (dataType != 1 && dataType != 7 && dataType != 31)
                return;
            if (dataType != 7)
            {
                ConcurrentDictionary<string, ADIAccount> map = new ConcurrentDictionary<string, ADIAccount>();
                for (int i = 0; i < itemCount; i++)
                {
                    ADIAccount account = new ADIAccount();
                    // An account lacking its id, broker or type is dropped, as the order manager's list does.
                    if (tradeAPI.GetAccountData(dataType, i, "", account) > 0 && (dataType == 31 || !(string.IsNullOrEmpty(account.Account) || string.IsNullOrEmpty(account.BrokerID) || string.IsNullOrEmpty(account.AccountType))))
                        map[account.BrokerID + "-" + account.Account] = account;
                }
                if (dataType == 1)
                    dic_BrokerIDAccount2ADIAccount = map;
                else
                    dic_BrokerIDAccount2Group = map;
            }
            Func.SendMessage(null, Define.MessageType.MESSAGE_TYPE_GENERAL, dataType.ToString(), "NewOrderBox_OnAccountUpdate");
        }

        /// <summary>Records whether the ticket's contract is locked (a locked ticket is not reused by ShowOrderBox).</summary>
        public static void ChangeStateWin(OrderBox box, bool symbolLock)
        {
            OrderBoxWindow window = box.Parent as OrderBoxWindow;
            if (window != null && OrderBoxWindow.Open.ContainsKey(window))
                OrderBoxWindow.Open[window] = symbolLock;
        }
    }

    /// <summary>The window that holds one order ticket.</summary>
    public class OrderBoxWindow : Window
    {
        /// <summary>The open ticket windows and whether each one's contract is locked.</summary>
        internal static readonly Dictionary<OrderBoxWindow, bool> Open = new Dictionary<OrderBoxWindow, bool>();

        public OrderBoxWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>Closes the window (the ticket's close and after-order paths).</summary>
        public void WindowClose()
        {
            Close();
        }
    }
}
