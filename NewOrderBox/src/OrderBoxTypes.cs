/*
 * Defines the data shapes behind an order ticket. SymbolData is a bindable quote model that raises
 * a change notice on every assignment, and the next few classes are plain holders for positions,
 * look-up rows and symbol-change parameters. CheckTradeAPI relays events from the shared static
 * MutilControl.TradeAPI to its own subscribers and asks that API for account data, whose results
 * arrive later through OnAccountUpdate rather than as a return value. TCData fixes the numeric
 * order sides.
 */
using System.ComponentModel;
using System.Windows.Media;

using TCTradeWrapperAPILib;

namespace NewOrderBox
{
    /// <summary>The quote panel of the ticket (grid_quote's DataContext): prices as shown.</summary>
    public class SymbolData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only symbol and product start as empty strings; every other quote string stays null
        /// until its first assignment.
        /// </summary>
        private string symbol = "", product = "", open, high, low, volume, change, changePercent, bid, ask, bidVolume, askVolume, mid;
        /// <summary>
        /// Four numbered levels per side, held as display strings separately from the top-level Bid
        /// and Ask.
        /// </summary>
        private string bid1, bid2, bid3, bid4, ask1, ask2, ask3, ask4;
        private string bidVolume1, bidVolume2, bidVolume3, bidVolume4, askVolume1, askVolume2, askVolume3, askVolume4;
        private int leftDay;
        /// <summary>
        /// Colour for the change figures, assigned by the caller; nothing here derives it from the
        /// sign of Change.
        /// </summary>
        private Brush color_Change;

        /// <summary>
        /// Assigns and notifies without comparing old and new values, so setting the same price
        /// again still makes every bound element refresh.
        /// </summary>
        private void Set<T>(ref T field, T value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string Symbol { get { return symbol; } set { Set(ref symbol, value, nameof(Symbol)); } }
        public string Product { get { return product; } set { Set(ref product, value, nameof(Product)); } }
        public string Open { get { return open; } set { Set(ref open, value, nameof(Open)); } }
        public string High { get { return high; } set { Set(ref high, value, nameof(High)); } }
        public string Low { get { return low; } set { Set(ref low, value, nameof(Low)); } }
        public string Volume { get { return volume; } set { Set(ref volume, value, nameof(Volume)); } }
        public string Change { get { return change; } set { Set(ref change, value, nameof(Change)); } }
        public string ChangePercent { get { return changePercent; } set { Set(ref changePercent, value, nameof(ChangePercent)); } }
        public string Bid { get { return bid; } set { Set(ref bid, value, nameof(Bid)); } }
        public string Ask { get { return ask; } set { Set(ref ask, value, nameof(Ask)); } }
        public string BidVolume { get { return bidVolume; } set { Set(ref bidVolume, value, nameof(BidVolume)); } }
        public string AskVolume { get { return askVolume; } set { Set(ref askVolume, value, nameof(AskVolume)); } }
        public string Mid { get { return mid; } set { Set(ref mid, value, nameof(Mid)); } }
        public int LeftDay { get { return leftDay; } set { Set(ref leftDay, value, nameof(LeftDay)); } }
        public Brush Color_Change { get { return color_Change; } set { Set(ref color_Change, value, nameof(Color_Change)); } }
        public string Bid1 { get { return bid1; } set { Set(ref bid1, value, nameof(Bid1)); } }
        public string Bid2 { get { return bid2; } set { Set(ref bid2, value, nameof(Bid2)); } }
        public string Bid3 { get { return bid3; } set { Set(ref bid3, value, nameof(Bid3)); } }
        public string Bid4 { get { return bid4; } set { Set(ref bid4, value, nameof(Bid4)); } }
        public string Ask1 { get { return ask1; } set { Set(ref ask1, value, nameof(Ask1)); } }
        public string Ask2 { get { return ask2; } set { Set(ref ask2, value, nameof(Ask2)); } }
        public string Ask3 { get { return ask3; } set { Set(ref ask3, value, nameof(Ask3)); } }
        public string Ask4 { get { return ask4; } set { Set(ref ask4, value, nameof(Ask4)); } }
        public string BidVolume1 { get { return bidVolume1; } set { Set(ref bidVolume1, value, nameof(BidVolume1)); } }
        public string BidVolume2 { get { return bidVolume2; } set { Set(ref bidVolume2, value, nameof(BidVolume2)); } }
        public string BidVolume3 { get { return bidVolume3; } set { Set(ref bidVolume3, value, nameof(BidVolume3)); } }
        public string BidVolume4 { get { return bidVolume4; } set { Set(ref bidVolume4, value, nameof(BidVolume4)); } }
        public string AskVolume1 { get { return askVolume1; } set { Set(ref askVolume1, value, nameof(AskVolume1)); } }
        public string AskVolume2 { get { return askVolume2; } set { Set(ref askVolume2, value, nameof(AskVolume2)); } }
        public string AskVolume3 { get { return askVolume3; } set { Set(ref askVolume3, value, nameof(AskVolume3)); } }
        public string AskVolume4 { get { return askVolume4; } set { Set(ref askVolume4, value, nameof(AskVolume4)); } }
    }

    /// <summary>One position of an account as the ticket counts it (MutilControl.dict_position).</summary>
    public class PositionData
    {
        public string Symbol { get; set; }
        public int TQty { get; set; }
        public int YQty { get; set; }
        public int Available { get; set; }
    }

    /// <summary>One row of the contract look-up: the symbol id and its name.</summary>
    public class SymbolLookupData
    {
        /// <summary>
        /// Neither argument is checked, so null ids or names are stored as given.
        /// </summary>
        public SymbolLookupData(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; }
        public string Name { get; }

        /// <summary>
        /// Lists and combo boxes that show these objects directly display the name, while the ID
        /// stays available on the selected item.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The sender of a "NewOrderBox_ChangeSymbol" message: a control carrying its ticket parameters.</summary>
    public class ControlCtrl
    {
        /// <summary>
        /// Typed as object, so a receiver must cast it, for example to OrderBoxParam, and handle a
        /// null or a different type.
        /// </summary>
        public object CustomControlData { get; set; }
    }

    /// <summary>The ticket parameters a ChangeSymbol sender carries: the new contract and the control that picked it.</summary>
    public class OrderBoxParam
    {
        public string Symbol { get; set; }
        public ControlCtrl childControlCtrl { get; set; }
    }

    /// <summary>A contract picker control: its picked product and contract ids.</summary>
    public class NoSymbol : ControlCtrl
    {
        /// <summary>
        /// Created up front so reading pc.id never hits a null pc, though id and Symbol_id
        /// themselves start null.
        /// </summary>
        public ProductContract pc { get; set; } = new ProductContract();

        public class ProductContract
        {
            public string id { get; set; }
            public string Symbol_id { get; set; }
        }
    }

    /// <summary>
    /// The account check of the ticket over the shared trade API: passes its account updates and topics on, and asks
    /// it for one account's data.
    /// </summary>
    public class CheckTradeAPI
    {
        /// <summary>
        /// Mirrors the trade API's account-update parameters so the forwarding lambda can pass them
        /// through unchanged.
        /// </summary>
        public delegate void OnAccountUpdateEventHandler(int dataType, string accMask, int itemCount);

        public event OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ICTCTradeAPIExEvents_OnSetTopicEventHandler OnSetTopic;

        /// <summary>
        /// Subscription happens only here: if TradeAPI is still null when this object is built, no
        /// handlers are attached and neither event ever fires for this instance, even if the API is
        /// set later.
        /// </summary>
        public CheckTradeAPI()
        {
            if (MutilControl.TradeAPI == null)
                return;
            // The null-conditional invoke lets the API raise updates while this object has no
            // subscribers.
            MutilControl.TradeAPI.OnAccountUpdate += (type, mask, count) => OnAccountUpdate?.Invoke(type, mask, count);
            // pvParam travels by ref, so a value a subscriber writes into it goes back to the API
            // that raised the topic.
            MutilControl.TradeAPI.OnSetTopic += (string topic, int lParam, string strParam, ref object pvParam) => OnSetTopic?.Invoke(topic, lParam, strParam, ref pvParam);
        }

        /// <summary>Asks the trade API for the account's positions (the answer comes back through OnAccountUpdate).</summary>
        public void RequestOrderBox_v2(string brokerGroup, string account)
        {
            // With no TradeAPI the request is silently skipped, and since nothing is returned the
            // caller cannot tell that no update will follow.
            MutilControl.TradeAPI?.QueryAccountData(5, brokerGroup, account);
        }
    }
}

namespace NewOrderBox
{
    /// <summary>The trading core's order sides (TCTradeWrapperAPILib.NOPSide numbers).</summary>
    public static class TCData
    {
        /// <summary>
        /// There is no zero member, so default(SIDE) and an uninitialised field equal neither BUY
        /// nor SELL.
        /// </summary>
        public enum SIDE { BUY = 1, SELL = 2 }
    }
}
