using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using I4Framework;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using static I4Framework.Define;

namespace NewOrderBox
{
    /// <summary>
    /// The order ticket's constructor, the state its other files share, and the two order builders that btn_ok_Click
    /// calls (the ticket's fields in, one NOPFutOpt parked under an id and sent by
    /// ContinueSendOrder).
    /// </summary>
    public partial class OrderBox : UserControl
    {
        private OrderBoxData orderData;
        private SymbolData symbolData = new SymbolData();
        private FiveData fiveData = new FiveData();
        private TCQuoteAPIEx QuoteAPI;
        private bool Bconn;
        private string topic;
        private string NewOrderBox_Jalrelor;
        private int nowenable;
        private bool issub;

        private int m_type;
        private string m_symbol;
        private string m_account = "";
        private string m_brokerid = "";
        private int m_side;
        private int m_covered;
        private int _qty;
        private int m_orderType;
        private int m_OrderTypeSelect;
        private string OrderType = "";
        private string PositionEffect = "";
        private int ordertype;
        private string price = "0";
        private string textprice = "0";
        private int symbolType;
        private string symbol_underlying = "";
        private string price_underlying = "";
        private bool symbollock;
        private bool acclock;
        private string accountseleted = "";
        private bool isComboboxAccountDropDown;
        private bool auto_close_order_window;
        private bool AutoHide = true;
        private bool needSetPrice;
        private int price_list_flag;

        private long m_bid;
        private long m_ask;
        private long m_mid;
        private long m_tradingPrice;
        private long m_referenctPrice;
        private decimal m_priceInterval = 1;
        private object BreakRefPrice;
        private bool IsTAS;
        private long PriceUpLimit = long.MinValue;
        private long PriceDnLimit = long.MinValue;
        private int m_long_qty;
        private int m_short_qty;
        private int qtymin = 1;
        private int sliceqtymin = 1;

        private string m_end_date = "";
        private int m_left_day = -1;
        private int min_left_day;
        private string m_delta = "";
        private double min_delta;

        private int nowtype;
        private int nowqty;
        private int now_iceberg_enable;
        private int now_iceberg_type;
        private int now_iceberg_qty;
        private int now_iceberg_ratio = 1;

        private readonly Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();
        private readonly List<string> m_list_subSymbol = new List<string>();
        private readonly Dictionary<string, string> Dic_quotesymbol = new Dictionary<string, string>();

        /// <summary>The contract look-up's drop-down list (the items of textBox_contract).</summary>
        private readonly ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        private bool isDoSymbolLookup;
        private int listResultCount = 20;
        private int TotalCount;
        private int PageCount;
        private string PageSelectedValue = "1";

        private Brush brush_up = Brushes.Red;
        private Brush brush_down = Brushes.Green;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returned, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, char[] returned, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileSection(string section, IntPtr returned, int size, string filePath);

        /// <summary>Opens the ticket for a contract, account and side (type: TCoreAPI.Define.Definition.WindowType).</summary>
        public OrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, string Price = "0", bool SymLock = false)
        {
            InitializeComponent();
            textBox_contract.ItemsSource = symbolList;
            ClearData();
            SetData(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price, SymLock);
        }

        /// <summary>Account-kind numbers of the trade API's OnAccountUpdate, as the bus message carries them.</summary>
        private enum OnTradeAPIAccountUpdate { ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_POSITION_PL = 7, ACCOUNT_DATA_TYPE_ACCOUNT_GROUP = 31 }

        /// <summary>Quote data kinds of OnQuoteData (the quote API's DataType numbers).</summary>
        private enum SysParaQuoteDataType { Price = 1, Greeks = 6 }

        /// <summary>The colour codes of OrderBoxData's Color* fields.</summary>
        private enum ColorType { Black = 0, Red = 1, Green = 2 }

        /// <summary>Keeps the contract page of the look-up between 1 and PageCount.</summary>
        private void CheckPageNum()
        {
            int page;
            int.TryParse(PageSelectedValue, out page);
            if (page > PageCount)
                PageSelectedValue = Math.Max(PageCount, 1).ToString();
            else if (page < 1)
                PageSelectedValue = "1";
        }

        /// <summary>With sliced settings off, the slice kind stays on its first entry (set on the UI thread: the caller runs on a worker).</summary>
        private void budongxuan()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ComboBox_slice.SelectedIndex = 0;
                ComboBox_slice.IsEnabled = false;
            }));
        }

        /// <summary>Subscribes the ticket's contract again (after the quote account changed).</summary>
        private void Reconnect()
        {
            UnSubAll();
            subsymbol();
        }

        private void memberAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            TradeAPI_OnAccountUpdate(dataType, accMask, itemCount);
        }

        private void CheckTradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            TradeAPI_OnSetTopic(strTopic, lParam, strParam, ref pvParam);
        }

        private void NewOrderStock(int qty, int side, int orderType, int timeInForce, int tick, int icbType, int disclosedQty, int variance)
        {
            SendNewOrder(qty, side, 4, orderType, timeInForce, tick, icbType, disclosedQty, variance);
        }

        private void NewOrderFutureOption(int qty, int side, int positionEffect, int orderType, int timeInForce, int tick, int icbType, int disclosedQty, int variance)
        {
            SendNewOrder(qty, side, positionEffect, orderType, timeInForce, tick, icbType, disclosedQty, variance);
        }

        /// <summary>
        /// Builds the order from the ticket (prices by order type: 2 limit takes the price box, 3 and 300 stop the stop box,
        /// 4 and 400 stop-limit both; the iceberg variance and the chase ticks as given) and parks it under a new id, then sends
        /// it through ContinueSendOrder.
        /// </summary>
        private void SendNewOrder(int qty, int side, int positionEffect, int orderType, int timeInForce, int tick, int icbType, int disclosedQty, int variance)
        {
            if (MutilControl.TradeAPI == null)
                return;
            NOPFutOpt futopt = new NOPFutOpt();
            futopt.Symbol = orderData.Symbol;
            futopt.BrokerID = orderData.BrokerID;
            futopt.Account = orderData.Account;
            futopt.OrderQty = qty;
            futopt.Side = side;
            futopt.OrderType = orderType;
            futopt.PositionEffect = positionEffect;
            futopt.TimeInForce = timeInForce;
            // The local stop kinds 300 and 400 take their prices as stop (3) and stop-limit (4) do.
            int priceKind = orderType == 300 || orderType == 400 ? orderType / 100 : orderType;
            futopt.Price = priceKind == 2 || priceKind == 4 ? TCoreAPI.Util.ConvertToTrade(orderData.Symbol, priceKind == 4 ? textBox_limitPrice.Text : textBox_price.Text).ToString() : "";
            futopt.StopPrice = priceKind == 3 || priceKind == 4 ? TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString() : "";
            futopt.SlicedType = icbType;
            futopt.DiscloseQty = disclosedQty;
            futopt.Variance = variance;
            if (tick != 0)
            {
                // The chase the tick box asks for, in the form Order's close window sends: tick size x 10^10|ticks|1 s|from bid.
                decimal tickSize;
                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(orderData.Symbol).TickSize, out tickSize);
                futopt.ChasePrice = (long)(tickSize * 10000000000m) + "|" + tick + "|1|M";
            }
            futopt.UserKey1 = "";
            futopt.UserKey2 = "";
            futopt.UserKey3 = "";
            if (timeInForce == 200 || timeInForce == 300)
            {
                futopt.NumberOfRetries = orderData.RetryTimes;
                futopt.RetryInterval = orderData.RetryTimeInterval;
            }
            string id = Guid.NewGuid().ToString();
            MutilControl.dict_futopt[id] = futopt;
            ContinueSendOrder(id);
        }
    }

    /// <summary>The ticket's five-level book (prices as shown, volumes in lots).</summary>
    public class FiveData
    {
        public string Bid1 { get; set; }
        public string Bid2 { get; set; }
        public string Bid3 { get; set; }
        public string Bid4 { get; set; }
        public string Ask1 { get; set; }
        public string Ask2 { get; set; }
        public string Ask3 { get; set; }
        public string Ask4 { get; set; }
        public long BidVolume1 { get; set; }
        public long BidVolume2 { get; set; }
        public long BidVolume3 { get; set; }
        public long BidVolume4 { get; set; }
        public long AskVolume1 { get; set; }
        public long AskVolume2 { get; set; }
        public long AskVolume3 { get; set; }
        public long AskVolume4 { get; set; }
    }
}
