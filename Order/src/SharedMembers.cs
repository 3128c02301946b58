// Members of the order app's classes that its other files share: the report queues and margin maps, comparers,
// grid helpers, and the fields and methods the windows' handlers call.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;

namespace Order
{
    public static partial class Common
    {
        /// <summary>The product filter of the report grids (ToggleButtons.productType, set from the tab's Tag).</summary>
        public enum ProductType { ALL = 0, Stock = 1, Future = 2, Option = 3, Customize = 4 }

        public static ConcurrentQueue<LockReportData> onLockReport_queue = new ConcurrentQueue<LockReportData>();
        public static ConcurrentQueue<CombReportData> onCombReport_queue = new ConcurrentQueue<CombReportData>();

        /// <summary>The account summary margin row of each account (ACCOUNT_DATA_TYPE_SUMMARY), by "BrokerID-Account".</summary>
        public static ConcurrentDictionary<string, MarginData> dict_spGidMargin = new ConcurrentDictionary<string, MarginData>();

        /// <summary>Pending margin queries of the query dialog, by "BrokerID-Account"; the summary's arrival drops its entry.</summary>
        public static ConcurrentDictionary<string, MarginDataQuery> dict_queryMargin_QueryDialog = new ConcurrentDictionary<string, MarginDataQuery>();
    }

    /// <summary>A margin query the query dialog waits for (Common.dict_queryMargin_QueryDialog).</summary>
    public class MarginDataQuery
    {
    }

    /// <summary>The trade API's sides as the hub compares them with a position's or closed position's int Side.</summary>
    public enum BSEnum { Buy = 1, Sell = 2 }

    /// <summary>The position reload kinds sent with "ReloadPositionData": the trade API's query data type (10 reloads the positions only).</summary>
    public enum AsyncEvents { ReloadPositionData = 10 }

    /// <summary>The combination position reloads of UserControl4_1 ("ReloadPositionData"), as the trade API's data types of combination positions.</summary>
    public enum Function { Combination = 8, Combination_Query = 11 }

    /// <summary>Reports of one account count once (UserControl2 gathers the accounts of the report list).</summary>
    public class MyComparer : IEqualityComparer<ReportData>
    {
        public bool Equals(ReportData x, ReportData y)
        {
            return x.BrokerID == y.BrokerID && x.Account == y.Account;
        }

        public int GetHashCode(ReportData report)
        {
            if (report == null) return 0;
            return (report.BrokerID + "-" + report.Account).GetHashCode();
        }
    }

    /// <summary>Visual-tree helpers of the grids' style selectors.</summary>
    public static class abc
    {
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            if (child is ContentElement element)
            {
                return ContentOperations.GetParent(element) ?? (element as FrameworkContentElement)?.Parent;
            }
            return VisualTreeHelper.GetParent(child) ?? (child as FrameworkElement)?.Parent;
        }
    }

    public static class UIHelper
    {
        /// <summary>The first child of type T named childName under parent (SetGroupWindow's group buttons).</summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (child as FrameworkElement)?.Name == childName)
                {
                    return found;
                }
                T inner = FindChild<T>(child, childName);
                if (inner != null) return inner;
            }
            return null;
        }
    }

    /// <summary>
    /// The view of a positions window no file holds; the positions grids refresh it when a row's expiry
    /// arrives. Nothing in the repo creates that window, so view stays null and the refresh is skipped.
    /// </summary>
    public static class UserControl5
    {
        public static ICollectionView view;
    }

    public partial class ToggleButtons
    {
        /// <summary>The app property OrderManager_Jalrelor ("1" copies more report fields), read in UserControl_Loaded.</summary>
        private string OrderManager_Jalrelor = "0";

        /// <summary>Shows combination reports handed over by the report worker, then refreshes the report view.</summary>
        private void setCombToReportView(object state)
        {
            if (state is List<CombReportData> list)
            {
                foreach (CombReportData data in list)
                {
                    SendMessageToCombReport(data, false);
                }
            }
            Func.SendMessage(this, MessageType.None, null, "OrderManager_RefreshCombReportData");
        }
    }

    public partial class UserControl4
    {
        /// <summary>The positions grid's quote connection, as OptionTrader's panels make theirs: its own API, its callbacks hooked, then
        /// connected; the subscriptions follow on the connected message (QuoteAPI_OnCommandMsg).</summary>
        private void fq()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI = api;
            Quote.Connect(api, 0);
        }
    }

    public partial class UserControl4_1
    {
        private void fu()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI = api;
            Quote.Connect(api, 0);
        }
    }

    public partial class EditOrderWindow
    {
        private void du()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI = api;
            Quote.Connect(api, 0);
        }
    }

    public partial class DialogWindow
    {
        /// <summary>Dialog types by use: OrderFail is type 6, the plain notice whose text the caller fills.</summary>
        public enum DialogResourceConstant { OrderFail = 6 }
    }

    public partial class CloseSinglePositionWindow
    {
        /// <summary>Closes (part of) one position: its order types are loaded and the position's symbol is quoted.</summary>
        public CloseSinglePositionWindow(PositionData pdata)
        {
            InitializeComponent();
            positionData = pdata;
            orderData = new OrderBoxData();
            Symbol = pdata.Symbol;
            TradeAPI = ToggleButtons.TradeAPI;
            if (TradeAPI != null)
            {
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
            }
            SetSymbol();
            GetOrderTypeMatrix();
            // Its own quote connection, as OptionTrader's panels make theirs: the symbol is subscribed on the connected message.
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            Quote.Connect(QuoteAPI, 0);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (TradeAPI != null)
            {
                TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
            }
            QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
            QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
            if (!string.IsNullOrEmpty(SubbedSymbol))
            {
                Quote.UnSubSymbol(QuoteAPI, 1, SubbedSymbol);
                SubbedSymbol = "";
            }
        }
    }
}
