/*
 * Holds the bindable state of a spread order ticket: the spread and its legs A to E, live quote
 * fields, and the order settings the user edits. Setting SpreadSymbol moves the quote subscription
 * to the new symbol, and QuoteService_OnQuoteData fills Bid, Ask and TradingPrice from it.
 * SetService must be called to attach the quote and account handlers, and UnSetService detaches
 * them. NewOrder reads the leg rows in view.stackPanel_spreadSymbol and the account list in
 * OrderSpread.ini, checks them against the logged-in trading accounts, and may ask for
 * confirmation. It then sends OrderCopy separate spread orders through the order service.
 */
using SpreadOrderTicket.Views;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using System.Threading;
using System.Windows.Documents;
using System.Diagnostics;

namespace SpreadOrderTicket.ViewModels
{    
    public class SpreadOrderTicketViewModel : BindableBase
    {
        /// <summary>
        /// These static fields copy the module's service references once, when the class is first
        /// used. The module must have set them by then, and later reassignments on the module are
        /// not seen here.
        /// </summary>
        private static readonly IOrderService orderService = SpreadOrderTicketModule.OrderService;
        private static readonly IQuoteService quoteService = SpreadOrderTicketModule.QuoteService;
        private static readonly ICommonLogs commonLogs = SpreadOrderTicketModule.CommonLogs;

        /// <summary>
        /// Must be set before NewOrder or an account update runs, because both read the leg rows
        /// and the dispatcher from it.
        /// </summary>
        public SpreadOrderTicketView view;
        private string _SpreadGuid;
        public string SpreadGuid { get { return _SpreadGuid; } set { SetProperty(ref _SpreadGuid, value); } }
        private string _SpreadSymbol;
        /// <summary>
        /// On a real change, the old quote is dropped and the old symbol is unsubscribed, which
        /// also clears the shown quote through ClearData. Then the new symbol is subscribed, and
        /// only after that is the field stored. Assigning the same value does none of this.
        /// </summary>
        public string SpreadSymbol { get { return _SpreadSymbol; } set { if (_SpreadSymbol != value) { this.last_quoteData = null; this.UnSubSymbol(_SpreadSymbol); this.SubSymbol(value); }; SetProperty(ref _SpreadSymbol, value); } }
        private string _SpreadName;
        public string SpreadName { get { return _SpreadName; } set { SetProperty(ref _SpreadName, value); } }
        private string _SymbolA;
        /// <summary>
        /// Looks up the display name through SymbolInfoService. An empty symbol or one the service
        /// doesn't know leaves SymbolNameA as "". The setters for B to E follow the same pattern.
        /// </summary>
        public string SymbolA { get { return _SymbolA; } set { SetProperty(ref _SymbolA, value); if (!string.IsNullOrEmpty(_SymbolA)) { var si = SpreadOrderTicketModule.SymbolInfoService.GetSymbolInfo(_SymbolA); if (si != null) { this.SymbolNameA = si.SymbolName; } else { this.SymbolNameA = ""; } } else { this.SymbolNameA = ""; } } }
        private string _SymbolB;
        public string SymbolB { get { return _SymbolB; } set { SetProperty(ref _SymbolB, value); if (!string.IsNullOrEmpty(_SymbolB)) { var si = SpreadOrderTicketModule.SymbolInfoService.GetSymbolInfo(_SymbolB); if (si != null) { this.SymbolNameB = si.SymbolName; } else { this.SymbolNameB = ""; } } else { this.SymbolNameB = ""; } } }
        private string _SymbolC;
        public string SymbolC { get { return _SymbolC; } set { SetProperty(ref _SymbolC, value); if (!string.IsNullOrEmpty(_SymbolC)) { var si = SpreadOrderTicketModule.SymbolInfoService.GetSymbolInfo(_SymbolC); if (si != null) { this.SymbolNameC = si.SymbolName; } else { this.SymbolNameC = ""; } } else { this.SymbolNameC = ""; } } }
        private string _SymbolD;
        public string SymbolD { get { return _SymbolD; } set { SetProperty(ref _SymbolD, value); if (!string.IsNullOrEmpty(_SymbolD)) { var si = SpreadOrderTicketModule.SymbolInfoService.GetSymbolInfo(_SymbolD); if (si != null) { this.SymbolNameD = si.SymbolName; } else { this.SymbolNameD = ""; } } else { this.SymbolNameD = ""; } } }
        private string _SymbolE;
        public string SymbolE { get { return _SymbolE; } set { SetProperty(ref _SymbolE, value); if (!string.IsNullOrEmpty(_SymbolE)) { var si = SpreadOrderTicketModule.SymbolInfoService.GetSymbolInfo(_SymbolE); if (si != null) { this.SymbolNameE = si.SymbolName; } else { this.SymbolNameE = ""; } } else { this.SymbolNameE = ""; } } }
        private string _SymbolNameA;
        public string SymbolNameA { get { return _SymbolNameA; } set { SetProperty(ref _SymbolNameA, value); } }
        private string _SymbolNameB;
        public string SymbolNameB { get { return _SymbolNameB; } set { SetProperty(ref _SymbolNameB, value); } }
        private string _SymbolNameC;
        public string SymbolNameC { get { return _SymbolNameC; } set { SetProperty(ref _SymbolNameC, value); } }
        private string _SymbolNameD;
        public string SymbolNameD { get { return _SymbolNameD; } set { SetProperty(ref _SymbolNameD, value); } }
        private string _SymbolNameE;
        public string SymbolNameE { get { return _SymbolNameE; } set { SetProperty(ref _SymbolNameE, value); } }
        private string _Formula;
        public string Formula { get { return _Formula; } set { SetProperty(ref _Formula, value); } }
        private string _Bid;
        public string Bid { get { return _Bid; } set { SetProperty(ref _Bid, value); } }
        private string _Ask;
        public string Ask { get { return _Ask; } set { SetProperty(ref _Ask, value); } }
        /// <summary>
        /// "-" is the placeholder that ClearData also restores when no quote is shown.
        /// </summary>
        private string _BidVolume = "-";
        public string BidVolume { get { return _BidVolume; } set { SetProperty(ref _BidVolume, value); } }
        private string _AskVolume = "-";
        public string AskVolume { get { return _AskVolume; } set { SetProperty(ref _AskVolume, value); } }
        private string _TradingPrice;
        public string TradingPrice { get { return _TradingPrice; } set { SetProperty(ref _TradingPrice, value); } }
        private decimal _SpreadPrice;
        public decimal SpreadPrice { get { return _SpreadPrice; } set { SetProperty(ref _SpreadPrice, value); } }
        /// <summary>
        /// Starts at 1 and is overwritten by the tick size of the first usable quote.
        /// </summary>
        private decimal _TickSize = 1;
        public decimal TickSize { get { return _TickSize; } set { SetProperty(ref _TickSize, value); } }
        private bool _IsSplitOrder;
        public bool IsSplitOrder { get { return _IsSplitOrder; } set { SetProperty(ref _IsSplitOrder, value); } }
        /// <summary>
        /// Used only when IsSplitOrder is true. Otherwise NewOrder sends 0 as MaxOrderQty.
        /// </summary>
        private int _MaxQty = 1;
        public int MaxQty { get { return _MaxQty; } set { SetProperty(ref _MaxQty, value); } }
        private int _ChaseTimes = 5;
        public int ChaseTimes { get { return _ChaseTimes; } set { SetProperty(ref _ChaseTimes, value); } }
        /// <summary>
        /// Number of separate orders one NewOrder call sends. A value of 0 or less sends none.
        /// </summary>
        public int _OrderCopy = 1;
        public int OrderCopy { get { return _OrderCopy; } set { SetProperty(ref _OrderCopy, value); } }
        /// <summary>
        /// Becomes the OrderQty of each copy.
        /// </summary>
        public int _OrderMultiple = 1;
        public int OrderMultiple { get { return _OrderMultiple; } set { SetProperty(ref _OrderMultiple, value); } }
        /// <summary>
        /// Any value above 0 here or in StopLoss marks the order with Consecutive = 1.
        /// </summary>
        public int _TakeProfit = 0;
        public int TakeProfit { get { return _TakeProfit; } set { SetProperty(ref _TakeProfit, value); } }
        public int _StopLoss = 0;
        public int StopLoss { get { return _StopLoss; } set { SetProperty(ref _StopLoss, value); } }
        public bool _EnableStartTime = false;
        public bool EnableStartTime { get { return _EnableStartTime; } set { SetProperty(ref _EnableStartTime, value); } }
        public bool _EnableEndTime = false;
        public bool EnableEndTime { get { return _EnableEndTime; } set { SetProperty(ref _EnableEndTime, value); } }
        /// <summary>
        /// Parsing only a time gives that time on the current date at construction, so the default
        /// start is 21:00 today and the default end is 15:00 today.
        /// </summary>
        public DateTime _StartTime = DateTime.ParseExact("21:00", "HH:mm", CultureInfo.InvariantCulture);
        public DateTime StartTime { get { return _StartTime; } set { SetProperty(ref _StartTime, value); } }
        public DateTime _EndTime = DateTime.ParseExact("15:00", "HH:mm", CultureInfo.InvariantCulture);
        public DateTime EndTime { get { return _EndTime; } set { SetProperty(ref _EndTime, value); } }

        /// <summary>
        /// -1 means the number of decimals is not known yet. The first quote whose tick size parses
        /// replaces it.
        /// </summary>
        public int spread_tick_size_digit = -1;

        public SpreadOrderTicketViewModel()
        {
        }

        /// <summary>
        /// side 1 means buy and any other value means sell. Nothing is sent unless every leg row
        /// has a BrokerAcc and every account in the spread's Account entry is logged in. Time
        /// checks and the optional confirmation then run once for each copy.
        /// </summary>
        public void NewOrder(int side)
        {
            // This loop hard-casts, so every child must be a SymbolItemView. The later loops skip
            // other children instead.
            foreach (var item in view.stackPanel_spreadSymbol.Children)
            {
                if (string.IsNullOrEmpty(((SymbolItemView)item).viewModel.BrokerAcc))
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[NewSpreadOrder] BrokerAcc is empty --> return");
                    // The dialog runs on the view's dispatcher, and Wait holds this method until
                    // that operation completes.
                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                        d.txtBlock1.Text = Func.GetResource("SpreadOrderTicket.PleaseSetAccount", "请先设置价差账号").ToString();
                        d.Owner = Window.GetWindow(this.view);
                        d.btn_no.Visibility = Visibility.Hidden;
                        d.ShowDialog();
                    })).Wait();
                    return;
                }
            }
            var list_trading_account = orderService.GetTradingAccount();
            var err = false;

            // The spread file beside the entry program, where LoadSpread reads the spread and the spread editor (SpreadEditor) writes Account.
            string user_setting_file = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location).Directory.FullName + @"\OrderSpread.ini";
            // The value is split on commas, and each part must match a logged-in account. An empty
            // value, or a trailing comma as in "X-1,", yields an empty part that counts as an
            // error. All parts are checked first, then one dialog covers every error.
            foreach (string account in TCoreAPI.Util.ReadString(SpreadGuid, "Account", "", user_setting_file, "utf-8", 1024).Split(','))
            {
                if (string.IsNullOrEmpty(account))
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[NewSpreadOrder] Account is empty --> return");
                    err = true;
                }
                else
                {
                    bool die = false;
                    foreach (TradingAccount item in list_trading_account)
                    {
                        // The key is built as BrokerId-AccountId, so the ini entries must use the
                        // same form.
                        if (item.BrokerId + "-" + item.AccountId == account)
                        {
                            die = true;
                            break;
                        }
                    }

                    if (!die)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[NewSpreadOrder] Account is not match --> return");
                        err = true;
                    }
                }
            }
            if (err)
            {
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                    d.txtBlock1.Text = Func.GetResource("SpreadOrderTicket.PleaseLoginAccount", "请先登录价差账号").ToString();
                    d.Owner = Window.GetWindow(this.view);
                    d.btn_no.Visibility = Visibility.Hidden;
                    d.ShowDialog();
                })).Wait();
                return;
            }

            SpreadOrderData order_data = null;
            // Each copy repeats the price, time and confirmation steps. A cancel returns at once
            // and sends no further copies, but copies already sent stay sent.
            for (int order_num = 0; order_num < OrderCopy; order_num++)
            {
                decimal tmp_price = 0;
                decimal.TryParse(TradingPrice, out tmp_price);
                // A SpreadPrice of 0 falls back to the parsed TradingPrice. For example, with
                // SpreadPrice 0 and TradingPrice "12.50" the price is 12.50. An unparseable price
                // gives 0.
                decimal price = SpreadPrice == 0 ? tmp_price : SpreadPrice;
                int max_order_qty = IsSplitOrder ? MaxQty : 0;
                int order_qty = OrderMultiple;
                // Rebuilds both times as today's date with the same hour and minute, dropping
                // seconds and any older date. A start of 21:00 yesterday becomes 21:00 today.
                // Assigning through the properties also refreshes the bound controls.
                StartTime = DateTime.ParseExact(StartTime.ToString("HH:mm"), "HH:mm", CultureInfo.InvariantCulture);
                EndTime = DateTime.ParseExact(EndTime.ToString("HH:mm"), "HH:mm", CultureInfo.InvariantCulture);
                if (EnableStartTime && EnableEndTime)
                {
                    // With start at 21:00 and end at 15:00, the user is asked to accept an end of
                    // 15:00 tomorrow. Only HHmmss is sent, so the shown date exists only in the
                    // message. Declining ends NewOrder.
                    if (EndTime < StartTime)
                    {
                        // Unlike the other dialogs, this one and the next are created directly on
                        // the calling thread, not through the dispatcher.
                        TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                        d.txtBlock1.Text = Func.GetResource("SpreadOrderTicket.EndTimeBeforeStartTimeMessage", "结束时间早于开始时间，确认将结束时间设置为 [TIME] ？").ToString().Replace("[TIME]", EndTime.AddDays(1).ToString("yyyy/MM/dd HH:mm"));
                        d.Owner = Window.GetWindow(this.view);
                        d.ShowDialog();
                        if (d.DialogResult != true)
                        {
                            return;
                        }
                        
                    }
                }
                else if (EnableEndTime)
                {
                    // With only an end time enabled, it is compared with the current time. An end
                    // of 15:00 checked at 16:30 asks for confirmation. An enabled start time alone
                    // is never checked.
                    if (EndTime < DateTime.Now)
                    {
                        TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                        d.txtBlock1.Text = Func.GetResource("SpreadOrderTicket.EndTimeBeforeNowMessage", "结束时间早于当前时间，确认将结束时间设置为 [TIME] ？").ToString().Replace("[TIME]", EndTime.AddDays(1).ToString("yyyy/MM/dd HH:mm"));
                        d.Owner = Window.GetWindow(this.view);
                        d.ShowDialog();
                        if (d.DialogResult != true)
                        {
                            return;
                        }
                    }
                }
                // Times go out as HHmmss, for example "210000", or "" when disabled. The price
                // uses decimal.ToString(), which formats with the current culture.
                order_data = new SpreadOrderData()
                {
                    SpreadGuid = this.SpreadGuid,
                    Symbol = this.SpreadSymbol,
                    ChaseTimes = ChaseTimes,
                    BSType = side == 1 ? BSType.BUY : BSType.SELL,
                    Price = price.ToString(),
                    OrderQty = order_qty,
                    MaxOrderQty = max_order_qty,
                    TakeProfit = TakeProfit,
                    StopLoss = StopLoss,
                    StartTime = EnableStartTime ? StartTime.ToString("HHmmss") : "",
                    EndTime = EnableEndTime ? EndTime.ToString("HHmmss") : "",
                };
                if (TakeProfit > 0 || StopLoss > 0)
                {
                    order_data.Consecutive = 1;
                }

                // Read from the view's own settings section on every copy. Only the exact value
                // "1" turns the confirmation on.
                bool showOrderConfirmWindow = TCoreAPI.Util.ReadString(SpreadOrderTicketView.user_setting_section, "SpreadShowOrderConfirmWindow", "0", SpreadOrderTicketView.user_setting_file) == "1";
                if (showOrderConfirmWindow)
                {
                    bool bCancel = false;
                    // The dialog runs through the dispatcher and Wait(). Exceptions inside it are
                    // logged and treated as cancelled, so no unconfirmed order goes out.
                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Only legs with a resolved TradingAccount are listed, as
                            // BrokerId-AccountId, for the confirm window.
                            List<string> brokerSettingIDs = new List<string>();
                            foreach (var item in view.stackPanel_spreadSymbol.Children)
                            {
                                SymbolItemView symbol = item as SymbolItemView;
                                if (symbol != null)
                                {
                                    if (symbol.viewModel.TradingAccount != null)
                                        brokerSettingIDs.Add(symbol.viewModel.TradingAccount.BrokerId + "-" + symbol.viewModel.TradingAccount.AccountId);
                                }
                            }
                            SpreadOrderConfirmWindow window = new SpreadOrderConfirmWindow(this.SpreadGuid, side, order_data.Price, brokerSettingIDs, view);
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[NewSpreadOrder] OrderConfirmWindow ShowDialog...");
                            window.ShowDialog();
                            if (window.DialogResult != true)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[NewSpreadOrder] OrderConfirmWindow DialogResult=false --> return");
                                bCancel = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.MSG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            // An exception inside the dispatcher call would not reach this thread,
                            // so the flag is the only signal back to NewOrder.
                            bCancel = true;
                        }
                    })).Wait();

                    if (bCancel)
                    {
                        return;
                    }
                }
                // Each copy has a fresh order_data, so this is set again for every order.
                order_data.ExtCommands = "FitOrderFreq=1";


                // Legs without a TradingAccount, or with an ID outside A to E, leave that leg's
                // broker and account unset.
                foreach (var item in view.stackPanel_spreadSymbol.Children)
                {
                    SymbolItemView symbol = item as SymbolItemView;
                    if (symbol != null)
                    {
                        if (symbol.viewModel.TradingAccount != null)
                            switch (symbol.viewModel.ID)
                            {
                                case "A":
                                    order_data.BrokerA = symbol.viewModel.TradingAccount.BrokerId;
                                    order_data.AccountA = symbol.viewModel.TradingAccount.AccountId;
                                    break;
                                case "B":
                                    order_data.BrokerB = symbol.viewModel.TradingAccount.BrokerId;
                                    order_data.AccountB = symbol.viewModel.TradingAccount.AccountId;
                                    break;
                                case "C":
                                    order_data.BrokerC = symbol.viewModel.TradingAccount.BrokerId;
                                    order_data.AccountC = symbol.viewModel.TradingAccount.AccountId;
                                    break;
                                case "D":
                                    order_data.BrokerD = symbol.viewModel.TradingAccount.BrokerId;
                                    order_data.AccountD = symbol.viewModel.TradingAccount.AccountId;
                                    break;
                                case "E":
                                    order_data.BrokerE = symbol.viewModel.TradingAccount.BrokerId;
                                    order_data.AccountE = symbol.viewModel.TradingAccount.AccountId;
                                    break;
                            }
                    }
                }

                // Unlike the account loop, every leg row gets a PositionEffect entry, and it is ""
                // when nothing is selected.
                foreach (var item in view.stackPanel_spreadSymbol.Children)
                {
                    SymbolItemView symbol = item as SymbolItemView;
                    if (symbol != null)
                    {
                        string position_effect = "";
                        if (symbol.comboBox_positionEffect.SelectedItem != null)
                        {
                            // The selected item must be a ComboBoxItem with a non-null Tag.
                            position_effect = ((ComboBoxItem)symbol.comboBox_positionEffect.SelectedItem).Tag.ToString();
                        }
                        switch (symbol.viewModel.ID)
                        {
                            case "A":
                                order_data.SetExtraStr("PositionEffectA", position_effect);
                                break;
                            case "B":
                                order_data.SetExtraStr("PositionEffectB", position_effect);
                                break;
                            case "C":
                                order_data.SetExtraStr("PositionEffectC", position_effect);
                                break;
                            case "D":
                                order_data.SetExtraStr("PositionEffectD", position_effect);
                                break;
                            case "E":
                                order_data.SetExtraStr("PositionEffectE", position_effect);
                                break;
                        }
                    }
                }

                orderService.SendSpreadOrder(order_data);
            }
        }

        

        /// <summary>
        /// C# events add the same handler again on each call, so SetService and UnSetService are
        /// expected in pairs.
        /// </summary>
        public void SetService()
        {
            quoteService.OnQuoteData += QuoteService_OnQuoteData;
            orderService.OnAccountUpdate += OrderService_OnAccountUpdate;
        }

        public void UnSetService()
        {
            quoteService.OnQuoteData -= QuoteService_OnQuoteData;
            orderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
        }

        private void SubSymbol(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                quoteService.SubSymbol(symbol);
            }
        }

        /// <summary>
        /// The display is cleared even for an empty symbol. This is how the first SpreadSymbol
        /// assignment resets the quote fields.
        /// </summary>
        public void UnSubSymbol(string symbol)
        {            
            if (!string.IsNullOrEmpty(symbol))
            {
                quoteService.UnSubSymbol(symbol);
            }
            ClearData();
        }

        private void ClearData()
        {
            Bid = "";
            Ask = "";
            BidVolume = "-";
            AskVolume = "-";
            TradingPrice = "";
            SpreadPrice = 0;
        }

        /// <summary>
        /// Latest quote for the current SpreadSymbol. The SpreadSymbol setter nulls it on change.
        /// </summary>
        public QuoteData last_quoteData;
        /// <summary>
        /// Quotes for any other symbol are ignored.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            if (symbol == SpreadSymbol)
            {
                last_quoteData = quote;
                if (spread_tick_size_digit == -1)
                {
                    var tick = quote.TickSizeString;
                    // TickSize is zeroed first. If the tick string does not parse, TickSize stays
                    // 0 and the digit count stays -1, so the next quote tries again.
                    this.TickSize = 0;
                    decimal _TickSize = 0;
                    if (decimal.TryParse(tick, out _TickSize))
                    {
                        this.TickSize = _TickSize;
                        var TickSize = tick.ToString();
                        if (TickSize.IndexOf('.') > 0)
                        {
                            // For tick "0.05", the dot is at index 1 and the length is 4, so 4 - 1
                            // - 1 = 2 decimals. A bid of 1234.5 then shows as "1234.50". A tick of
                            // "5" gives 0 decimals.
                            spread_tick_size_digit = TickSize.Length - TickSize.IndexOf('.') - 1;
                        }
                        else
                        {
                            spread_tick_size_digit = 0;
                        }
                    }
                }
                var bid = quote.BidString;
                var ask = quote.AskString;
                decimal bidd = 0;
                decimal askk = 0;
                // An unparseable bid or ask shows as 0 at the current precision.
                decimal.TryParse(bid, out bidd);
                decimal.TryParse(ask, out askk);
                bid = bidd.ToString("F" + spread_tick_size_digit.ToString());
                ask = askk.ToString("F" + spread_tick_size_digit.ToString());

                this.Bid = bid;
                this.BidVolume = quote.BidVolume.ToString();
                this.Ask = ask;
                this.AskVolume = quote.AskVolume.ToString();
                this.TradingPrice = quote.TradingPriceString;
                decimal tmp_tradingPrice = 0;
                decimal.TryParse(this.TradingPrice, out tmp_tradingPrice);
                // The raw trading price is replaced by its value rounded to the tick precision,
                // for example "1234.567" with 2 decimals becomes "1234.57".
                this.TradingPrice = tmp_tradingPrice.ToString("F" + spread_tick_size_digit.ToString());
                // SpreadPrice is seeded from the trading price only while it is 0. A user-entered
                // price is kept, and ClearData resets it to 0 so a new symbol seeds it again. A
                // trading price of 0 leaves it to be seeded by a later quote.
                if (this.SpreadPrice == 0)
                {
                    decimal tmp = 0;
                    decimal.TryParse(this.TradingPrice, out tmp);
                    SpreadPrice = tmp;
                }
            }
        }

        /// <summary>
        /// The work is queued on the view's dispatcher without waiting. Each leg row first
        /// refreshes its own account, then the view updates the accounts for all spreads.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                foreach (var item in view.stackPanel_spreadSymbol.Children)
                {
                    SymbolItemView symbol = item as SymbolItemView;

                    if (symbol != null)
                    {
                        symbol.viewModel.SetAccount();
                    }
                }
                view.SetAccountForAllSpread();
            }));
        }

    }
}
