/*
 * Lets the user change an existing working order's price, stop or touch price and quantity,
 * starting from one report row. The constructor copies the report's values into bindable
 * properties and shows or hides editors by order type, group and exec type. It also subscribes the
 * symbol's quotes so the first quote can supply upper and lower limit prices. The spinners move
 * prices by tick and quantity by a lot unit. On confirm, the edited values are compared with the
 * report to pick a replace mode, checked against the limits and lot rules, and sent through the
 * order service's ReplaceOrder.
 */
using I4Framework;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using static System.Windows.Application;

namespace ReportModule.Views
{
    /// <summary>
    /// EditOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class EditOrderWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Order row being edited, set once in the constructor; the spin handlers, the edit handler
        /// and ChangeOrderPriceVolume all read the symbol, original values and IDs from it.
        /// </summary>
        ReportData report;
        /// <summary>
        /// Static quote service shared by every instance of this window, so subscribing and
        /// unsubscribing must stay paired per window.
        /// </summary>
        private static readonly IQuoteService QuoteService = ReportModule.QuoteService;
        /// <summary>
        /// Tick size parsed from the instrument info in the constructor; it stays 0 when parsing
        /// fails, and the price spinners then do nothing.
        /// </summary>
        private decimal m_priceInterval = 0;
        private string _strikePrice;
        private string _contract;
        private OrderType _orderType;
        private string _orderTypeString;
        private string _timeInForceString;
        private string _stopPrice;
        private int _qty;
        private int _timeInForce;

        private string _price;
        private IOrderService _orderService;
        /// <summary>
        /// Lot size for quantity stepping: 100 for symbols starting with "TC.S.", otherwise 1. It
        /// is the spinner increment and the lowest value the quantity spinner allows.
        /// </summary>
        int unit = 1;
        private string _symbol;
        /// <summary>
        /// Symbol currently subscribed for quotes; an empty string means no subscription is open,
        /// either because none was made or because the first quote already ended it.
        /// </summary>
        private string SubbedSymbol = "";
        /// <summary>
        /// Order type values, compared as ints, for which the limit price editor is shown.
        /// </summary>
        int[] OrderType_CanChangePrice = { 2, 4, 6, 8, 30 };
        /// <summary>
        /// Limit prices taken from the first quote; long.MinValue means no limit is known yet, and
        /// the range checks in btn_edit_Click are skipped in that case.
        /// </summary>
        private decimal dUpper = long.MinValue;
        private decimal dLower = long.MinValue;


        /// <summary>
        /// Initial values come only from rd; the quantity, price and stop editors are set up before
        /// the quote subscription is opened at the end of the report block.
        /// </summary>
        public EditOrderWindow(ReportData rd)
        {
            InitializeComponent();

            report = rd;
            this.KeyDown += EditOrderWindow_KeyDown; ;
            // Attached before SubSymbol is called further down, so a quote that arrives right
            // after subscribing is not missed.
            QuoteService.OnQuoteData += QuoteService_OnQuoteData;
            Closed += EditOrderWindow_Closed;
            Loaded += EditOrderWindow_Loaded;
            // The window binds to its own properties, so the setters below raise PropertyChanged
            // to refresh the fields.
            DataContext = this;
            Icon = Prop.MainWindow.Icon;

            IOrderServiceFactory orderServiceFactory =
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            // The service is resolved once per window; ChangeOrderPriceVolume skips sending when
            // it comes back null.
            _orderService = orderServiceFactory.FetchOrderService();

            if (report != null)
            {
                StrikePrice = report.StrikePriceString;
                Contract = report.ProductName;
                Symbol = report.Symbol;
                OrderType = report.OrderType;
                OrderTypeString = report.OrderTypeString;
                TimeInForce = report.TimeInForce;
                TimeInForceString = report.TimeInForceString;
                StopPrice = report.StopPriceString;
                Price = report.PriceString;
                Qty = report.LeavesQty;

                // Symbols with this prefix step quantity in lots of 100; all others step by 1.
                if (rd.Symbol.StartsWith("TC.S."))
                {
                    unit = 100;
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = unit;

                }
                else
                {
                    unit = 1;
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = unit;
                }

                // With a remaining quantity below one lot, for example 50 when unit is 100, the
                // quantity spinner is disabled.
                if (Qty < unit)
                {
                    buttonSpinner_qty.IsEnabled = false;
                }
                else
                {
                    buttonSpinner_qty.IsEnabled = true;
                }

                // Market orders have no editable price, so both the price spinner and its text box
                // are disabled.
                if (OrderType == OrderType.Market)
                {
                    buttonSpinner_price.IsEnabled = false;
                    text_price.IsEnabled = false;
                }

                // A strike price of "-" hides the strike row.
                if (StrikePrice == "-")
                {
                    title_strikeprice.Visibility = Visibility.Hidden;
                    text_strikeprice.Visibility = Visibility.Hidden;
                }
                else
                {
                    title_strikeprice.Visibility = Visibility.Visible;
                    text_strikeprice.Visibility = Visibility.Visible;
                }

                // The tick size string is parsed into m_priceInterval; when parsing fails, the
                // value is left at 0.
                decimal.TryParse(Util.GetInstrumentInfo(report.Symbol).TickSize, out  m_priceInterval);


                // Stop and touch type orders show the trigger price editor. Its label reads "Stop
                // Price" for Stop and StopLimit and "Touch Price" for the MIT and LIT types.
                if (report.OrderType == OrderType.Stop || report.OrderType == OrderType.StopLimit || report.OrderType == OrderType.MIT || report.OrderType == OrderType.MITLimit ||
                     report.OrderType == OrderType.LIT || report.OrderType == OrderType.LITLimit)
                {
                    title_stopPrice.Visibility = Visibility.Visible;
                    buttonSpinner_stopPrice.Visibility = Visibility.Visible;
                    if (report.OrderType == OrderType.Stop || report.OrderType == OrderType.StopLimit)
                        title_stopPrice.Text = Func.GetResource("EditOrder.k10", "Stop Price").ToString();
                    else
                        title_stopPrice.Text = Func.GetResource("EditOrder.k11", "Touch Price").ToString();
                }
                else
                {
                    title_stopPrice.Visibility = Visibility.Hidden;
                    buttonSpinner_stopPrice.Visibility = Visibility.Hidden;
                }

                // The limit price editor is shown only when the order type's int value is in
                // OrderType_CanChangePrice.
                if (OrderType_CanChangePrice.Contains((int)report.OrderType))
                {
                    title_price.Visibility = Visibility.Visible;
                    buttonSpinner_price.Visibility = Visibility.Visible;
                }
                else
                {
                    title_price.Visibility = Visibility.Hidden;
                    buttonSpinner_price.Visibility = Visibility.Hidden;
                }
                // The symbol is remembered so that the quote handler and the Closed handler can
                // match it and later unsubscribe it.
                SubbedSymbol = report.Symbol;
                QuoteService.SubSymbol(SubbedSymbol);
            }

            btn_edit.Click += btn_edit_Click;
            btn_cancel.Click += btn_cancel_Click;
            buttonSpinner_price.Spin += ButtonSpinner_price_Spin;
            buttonSpinner_stopPrice.Spin += ButtonSpinner_stopPrice_Spin;
            buttonSpinner_qty.Spin += ButtonSpinner_qty_Spin;


            // With the dark theme setting, the window uses the BlackWindow style and a dark gray
            // spinner background.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
                buttonSpinner_qty.Background = new BrushConverter().ConvertFromString("#666666") as SolidColorBrush;
            }

            // For these exec types, for MIT and MITLimit orders, and for orders whose group
            // contains OTO, OCO or OTOCO, the quantity editor is hidden, so only prices can be
            // changed.
            if(new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22, 27, 28 }.Contains(rd.ExecType) || rd.ExecType == 31 || rd.OrderType == OrderType.MIT || rd.OrderType == OrderType.MITLimit ||
                rd.Group.Contains("OTO") || rd.Group.Contains("OCO") || rd.Group.Contains("OTOCO"))
            {
                text_qty.Visibility = Visibility.Hidden;
                buttonSpinner_qty.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// If no quote came before closing, SubbedSymbol is still set and the subscription is
        /// released here. Once the quote handler has cleared it, no second unsubscribe is made.
        /// </summary>
        private void EditOrderWindow_Closed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(SubbedSymbol))
            {
                QuoteService.UnSubSymbol(SubbedSymbol);
            }
        }

        private void EditOrderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape closes the window without sending anything.
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every property below follows the same pattern: the setter returns early on an equal
        /// value, so no PropertyChanged is raised when nothing changed.
        /// </summary>
        public string StrikePrice
        {
            get { return _strikePrice; }
            set
            {
                if (_strikePrice == value)
                    return;

                _strikePrice = value;
                OnPropertyChanged(nameof(StrikePrice));
            }
        }
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol == value)
                    return;

                _symbol = value;
                OnPropertyChanged(nameof(Symbol));
            }
        }
        public string Contract
        {
            get { return _contract; }
            set
            {
                if (_contract == value)
                    return;

                _contract = value;
                OnPropertyChanged(nameof(Contract));
            }
        }
        public OrderType OrderType
        {
            get => _orderType;
            set
            {
                if (_orderType == value)
                    return;

                _orderType = value;
                OnPropertyChanged(nameof(OrderType));
            }
        }
        public string OrderTypeString
        {
            get { return _orderTypeString; }
            set
            {
                if (_orderTypeString == value)
                    return;

                _orderTypeString = value;
                OnPropertyChanged(nameof(OrderTypeString));
            }
        }
        public int TimeInForce
        {
            get { return _timeInForce; }
            set
            {
                if (_timeInForce == value)
                    return;

                _timeInForce = value;
                OnPropertyChanged(nameof(TimeInForce));
            }
        }
        public string TimeInForceString
        {
            get { return _timeInForceString; }
            set
            {
                if (_timeInForceString == value)
                    return;

                _timeInForceString = value;
                OnPropertyChanged(nameof(TimeInForceString));
            }
        }
        public string Price
        {
            get { return _price; }
            set
            {
                if (_price == value)
                    return;

                _price = value;
                OnPropertyChanged(nameof(Price));
            }
        }
        public string StopPrice
        {
            get { return _stopPrice; }
            set
            {
                if (_stopPrice == value)
                    return;

                _stopPrice = value;
                OnPropertyChanged(nameof(StopPrice));
            }
        }
        public int Qty
        {
            get { return _qty; }
            set
            {
                if (_qty == value)
                    return;

                _qty = value;
                OnPropertyChanged(nameof(Qty));
            }
        }

        /// <summary>
        /// Moves the stop or touch price one tick up or down. The displayed string is converted to
        /// the trade form, divided by 10^10 into a decimal, and stepped by GetPriceByTick. It is
        /// then multiplied back into a long and shown again in display form.
        /// </summary>
        private void ButtonSpinner_stopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int iDirection = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                    iDirection = 1;
                else
                    iDirection = -1;
                // No known tick size means there is no step to apply, so the spin is ignored.
                if (m_priceInterval == 0)
                    return;

                if (m_priceInterval > 0)
                {
                    try
                    {
                        // Example: a converted value of 123450000000000 divided by 10^10 gives
                        // 12345, which is then moved by one tick in iDirection.
                        decimal stopprice_dec = (decimal)(Util.ConvertToTrade(report.Symbol, StopPrice)) / (decimal)10000000000;
                        stopprice_dec = Util.GetPriceByTick(report.Symbol, stopprice_dec, iDirection);
                        // Scaled back by the same 10^10 factor so that ConvertToDisplay receives
                        // the long form it takes.
                        long price_long = (long)(stopprice_dec * 10000000000);
                        string display_str = Util.ConvertToDisplay(report.Symbol, price_long);

                        StopPrice = display_str;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same tick stepping as the stop price spinner, applied to the limit price in Price.
        /// </summary>
        private void ButtonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {

            try
            {
                int iDirection = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                    iDirection = 1;
                else
                    iDirection = -1;
                if (m_priceInterval == 0)
                    return;

                if (m_priceInterval > 0)
                {
                    try
                    {
                        decimal price_dec = (decimal)(Util.ConvertToTrade(report.Symbol, Price)) / (decimal)10000000000;
                        price_dec = Util.GetPriceByTick(report.Symbol, price_dec, iDirection);
                        long price_long = (long)(price_dec * 10000000000);
                        string display_str = Util.ConvertToDisplay(report.Symbol, price_long);

                        Price = display_str;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps the quantity by the spinner increment, which is set to unit, and clamps it at
        /// unit. Example: with unit 100 and a value of 100, a decrease gives 0, which is raised
        /// back to 100.
        /// </summary>
        private void ButtonSpinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int iDirection = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                    iDirection = 1;
                else
                    iDirection = -1;
                try
                {

                    intUpDown_qty.Value = intUpDown_qty.Value + (iDirection * intUpDown_qty.Increment);
                    if (intUpDown_qty.Value < unit)
                    {
                        intUpDown_qty.Value = unit;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {

            Close();
        }

        /// <summary>
        /// Chooses a replace mode by comparing the edited fields with the report. 0 is used when
        /// only a price changed, 1 when only the quantity changed, and 2 when both changed. MIT and
        /// MITLimit always use 4, and -1 means nothing changed. The method then validates prices
        /// and lot multiples, sends the replace, and closes the window. A failed check shows a
        /// dialog and returns with the window still open.
        /// </summary>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ReplaceExecType = -1;
                decimal iPrice = long.MinValue;
                decimal iStopPrice = long.MinValue;
                // The parsed prices are used only for the limit range checks below. Submission
                // parses the values again with its own fallback.
                decimal.TryParse(Price, out iPrice);
                decimal.TryParse(StopPrice, out iStopPrice);

                switch (report.OrderType)
                {
                    // A market order can only change its quantity, so a price edit alone leaves
                    // the mode at -1.
                    case OrderType.Market:
                        if (report.LeavesQty != Qty)
                        {
                            ReplaceExecType = 1;

                        }
                        break;
                    case OrderType.Limit:
                        if (report.PriceString != Price && report.LeavesQty != Qty)
                        {
                            ReplaceExecType = 2;
                        }
                        else if (report.LeavesQty != Qty)
                        {
                            ReplaceExecType = 1;
                        }
                        else if (report.PriceString != Price)
                        {
                            ReplaceExecType = 0;
                        }
                        break;
                    // MIT types always get mode 4, whatever was edited, because their quantity
                    // editor is hidden and no change check is made.
                    case OrderType.MIT:
                    case OrderType.MITLimit:
                        ReplaceExecType = 4;
                        break;
                    case OrderType.Stop:
                    case OrderType.LIT:
                        {
                            if (report.StopPriceString != StopPrice && report.LeavesQty != Qty)
                            {
                                ReplaceExecType = 2;
                            }
                            else if (report.LeavesQty != Qty)
                            {
                                ReplaceExecType = 1;
                            }
                            else if (report.StopPriceString != StopPrice)
                            {
                                ReplaceExecType = 0;
                            }
                            break;
                        }
                    case OrderType.StopLimit:
                    case OrderType.LITLimit:
                        {
                            // For StopLimit and LITLimit, a change to either price counts as a
                            // price change. When the quantity also changed, mode 2 is set and the
                            // break leaves the switch at once.
                            if ((report.PriceString != Price || report.StopPriceString != StopPrice))
                            {
                                if (report.LeavesQty != Qty)
                                {
                                    ReplaceExecType = 2;
                                    break;
                                }
                            }
                            if (report.LeavesQty != Qty)
                            {
                                ReplaceExecType = 1;
                            }
                            else if ((report.PriceString != Price || report.StopPriceString != StopPrice))
                            {
                                ReplaceExecType = 0;
                            }
                            break;
                        }
                    // Other order types compare only the limit price and the quantity, like Limit.
                    default:
                        if (report.PriceString != Price && report.LeavesQty != Qty)
                        {
                            ReplaceExecType = 2;
                        }
                        else if (report.LeavesQty != Qty)
                        {
                            ReplaceExecType = 1;
                        }
                        else if (report.PriceString != Price)
                        {
                            ReplaceExecType = 0;
                        }
                        break;
                }

                // The chosen mode is logged before any validation, so rejected edits also appear
                // in the log.
                Func.SystemLogger(Define.LogStatus.Info, Current, "[btn_edit_Click] ReplaceExecType=" + ReplaceExecType + " Symbol=" + report.Symbol);

                bool isTAS = false;
                // TAS symbols, detected by this prefix, are checked against the quote limits only;
                // the zero or negative price check further down applies only to non-TAS symbols.
                if (report.Symbol.StartsWith("TC.F.INE.scTAS"))
                {
                    isTAS = true;
                }

                // Price checks run only when a price is part of the change, that is for modes 0
                // and 2. Mode 4 is not checked here.
                if (ReplaceExecType == 0 || ReplaceExecType == 2)
                {
                    if (isTAS)
                    {
                        // A price is rejected when it is below the lower limit and its editor is
                        // visible; hidden editors are never checked. Example: with dLower 95 and a
                        // visible price of 90, the dialog is shown and nothing is sent.
                        if (dLower != long.MinValue)
                        {
                            if ((iPrice != long.MinValue && dLower > iPrice && buttonSpinner_price.Visibility == Visibility.Visible)
                                || ((iStopPrice != long.MinValue && dLower > iStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                            {
                                Func.SystemLogger(Define.LogStatus.Info, Current, "[ChangeOrderPriceVolume] 1隻腳 SymbolLower=" + dLower + " Price=" + iPrice + " StopPrice=" + iStopPrice);
                                new DialogWindow(false)
                                {
                                    Owner = Current.MainWindow,
                                    txtBlock1 =
                                    {
                                        Text = Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString()
                                    },
                                    btn_no =
                                    {
                                        Visibility = Visibility.Hidden
                                    },
                                    btn_ok =
                                    {
                                        Margin = new Thickness(0)
                                    }
                                }.ShowDialog();
                                return;
                            }
                        }
                        // The same check against the upper limit, for example a visible price of
                        // 110 with dUpper 105.
                        if (dUpper != long.MinValue)
                        {
                            if ((iPrice != long.MinValue && dUpper < iPrice && buttonSpinner_price.Visibility == Visibility.Visible)
                            || ((iStopPrice != long.MinValue && dUpper < iStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                            {
                                Func.SystemLogger(Define.LogStatus.Info, Current, "[ChangeOrderPriceVolume] 1隻腳 SymbolUpper=" + dUpper + " Price=" + iPrice + " StopPrice=" + iStopPrice);
                                new DialogWindow(false)
                                {
                                    Owner = Current.MainWindow,
                                    txtBlock1 =
                                    {
                                        Text = Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString()
                                    },
                                    btn_no =
                                    {
                                        Visibility = Visibility.Hidden
                                    },
                                    btn_ok =
                                    {
                                        Margin = new Thickness(0)
                                    }
                                }.ShowDialog();
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (dLower != long.MinValue)
                        {
                            if ((iPrice != long.MinValue && dLower > iPrice && buttonSpinner_price.Visibility == Visibility.Visible)
                                || ((iStopPrice != long.MinValue && dLower > iStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                            {
                                Func.SystemLogger(Define.LogStatus.Info, Current, "[ChangeOrderPriceVolume] 1隻腳 SymbolLower=" + dLower + " Price=" + iPrice + " StopPrice=" + iStopPrice);
                                new DialogWindow(false)
                                {
                                    Owner = Current.MainWindow,
                                    txtBlock1 =
                                    {
                                        Text = Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString()
                                    },
                                    btn_no =
                                    {
                                        Visibility = Visibility.Hidden
                                    },
                                    btn_ok =
                                    {
                                        Margin = new Thickness(0)
                                    }
                                }.ShowDialog();
                                return;
                            }
                        }
                        if (dUpper != long.MinValue)
                        {
                            if ((iPrice != long.MinValue && dUpper < iPrice && buttonSpinner_price.Visibility == Visibility.Visible)
                            || ((iStopPrice != long.MinValue && dUpper < iStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                            {
                                Func.SystemLogger(Define.LogStatus.Info, Current, "[ChangeOrderPriceVolume] 1隻腳 SymbolUpper=" + dUpper + " Price=" + iPrice + " StopPrice=" + iStopPrice);
                                new DialogWindow(false)
                                {
                                    Owner = Current.MainWindow,
                                    txtBlock1 =
                                    {
                                        Text = Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString()
                                    },
                                    btn_no =
                                    {
                                        Visibility = Visibility.Hidden
                                    },
                                    btn_ok =
                                    {
                                        Margin = new Thickness(0)
                                    }
                                }.ShowDialog();
                                return;
                            }
                        }
                        // For non-TAS symbols, a visible price or stop price of zero or less is
                        // also rejected, with the same message dialog.
                        if ((iPrice != long.MinValue && iPrice <= Decimal.Zero && buttonSpinner_price.Visibility == Visibility.Visible)
                            || ((iStopPrice != long.MinValue && iStopPrice <= Decimal.Zero && buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                        {
                            Func.SystemLogger(Define.LogStatus.Info, Current, "[ChangeOrderPriceVolume] 1隻腳 Price<=0 or StopPrice<=0 Price=" + iPrice + " StopPrice=" + iStopPrice);
                            new DialogWindow(false)
                            {
                                Owner = Current.MainWindow,
                                txtBlock1 =
                                {
                                    Text = Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString()
                                },
                                btn_no =
                                {
                                    Visibility = Visibility.Hidden
                                },
                                btn_ok =
                                {
                                    Margin = new Thickness(0)
                                }
                            }.ShowDialog();
                            return;
                        }
                    }
                }
                // Quantity lot checks apply only when the quantity is part of the change, in modes
                // 1 and 2, and only for "TC.S." symbols.
                if (ReplaceExecType == 1 || ReplaceExecType == 2)
                {
                    string symbol = report.Symbol;
                    if (symbol.StartsWith("TC.S."))
                    {
                        // The divisor starts at 100. For bond type "0" it becomes the long unit on
                        // side 1 and the short unit on side 2. For type "1" it becomes the short
                        // unit only on side 2.
                        string bondsType = Util.GetBondsType(symbol);
                        int longTradingUnit = Util.GetBondsLongTradingUnit(symbol);
                        int shortTradingUnit = Util.GetBondsShortTradingUnit(symbol);

                        int divide_number = 100;
                        int iQty = Qty;
                        if (bondsType == "")
                        {
                            divide_number = 100;
                        }
                        else if (bondsType == "0")
                        {
                            if (report.Side == 1)
                            {
                                divide_number = longTradingUnit;
                            }
                            else if (report.Side == 2)
                            {
                                divide_number = shortTradingUnit;
                            }
                        }
                        else if (bondsType == "1" && report.Side == 2)
                        {
                            divide_number = shortTradingUnit;
                        }

                        // Only side 1 is rejected for a quantity that is not a multiple. Example:
                        // Qty 150 with divisor 100 leaves 50, so the dialog is shown. The message
                        // names sheets when a bond type is present and shares otherwise.
                        if (report.Side == 1 && iQty % divide_number != 0)
                        {
                            DialogWindow noFix = new DialogWindow(false);
                            noFix.Owner = Current.MainWindow;
                            if (bondsType != "")
                            {
                                noFix.txtBlock1.Text = Func.GetResource("EditOrder.k13", "輸入張數不是最小變動的倍數").ToString();
                            }
                            else
                            {
                                noFix.txtBlock1.Text = Func.GetResource("EditOrder.k14", "輸入股數不是最小變動的倍數").ToString();
                            }
                            noFix.btn_no.Visibility = Visibility.Hidden;
                            noFix.btn_ok.Margin = new Thickness(0);
                            noFix.ShowDialog();
                            return;
                        }
                    }
                }
                // When nothing changed, ReplaceExecType is -1, nothing is sent, and the window
                // just closes.
                if (ReplaceExecType >= 0)
                {
                    // An unparsable price or stop price is sent as long.MinValue instead of 0.
                    if (!decimal.TryParse(Price, out decimal iNewPriceDec))
                    {
                        iNewPriceDec = long.MinValue;
                    }
                    if (!decimal.TryParse(StopPrice, out decimal iNewStopPriceDec))
                    {
                        iNewStopPriceDec = long.MinValue;
                    }
                    // The quantity is sent as the decrease from the remaining amount. Example: 5
                    // remaining edited to 3 gives 2.
                    int iChangeQty = report.LeavesQty - Qty;
                    int touchField = 0;
                    int touchCondition = 0;
                    // For LIT types with a parsed trigger price, the report's touch field and
                    // condition are passed on, and modes 0 and 2 are remapped to the
                    // RebackOrderType touch values. Mode 1 stays unchanged.
                    if (report.OrderType == OrderType.LIT || report.OrderType == OrderType.LITLimit)
                    {
                        if (iNewStopPriceDec != long.MinValue)
                        {
                            touchField = report.TouchField;
                            touchCondition = report.TouchCondition;
                            switch (ReplaceExecType)
                            {
                                case 0:
                                    ReplaceExecType = (int)RebackOrderType.TouchNoChange;  //touch不改
                                    break;
                                case 2:
                                    ReplaceExecType = (int)RebackOrderType.TouchChange;    //touch改
                                    break;
                            }
                        }
                    }
                    this.ChangeOrderPriceVolume(ReplaceExecType, report, iChangeQty, iNewPriceDec, iNewStopPriceDec, touchField, touchCondition);
                }
                // Reached after a send, and also when nothing changed; only a failed validation
                // returns before this point.
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards the replace to the order service, taking the report ID and symbol from the
        /// window's report field. The last argument is always 0.
        /// </summary>
        public void ChangeOrderPriceVolume(int ReplaceExecType, ReportData rpoert, int iChangeQty, decimal price, decimal stop_price, int touchField, int touchCondition)
        {
            if (_orderService != null)
            {
                _orderService.ReplaceOrder(ReplaceExecType
                    , report.ReportID, iChangeQty
                    , report.Symbol, price
                    , stop_price, touchField, touchCondition, 0);
            }
        }

        /// <summary>
        /// Wires the templated close button and title bar, if the applied style provides parts with
        /// these names; without them the window keeps no custom close or drag handling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                if (GetTemplateChild("PART_Close") is Button btn)
                {
                    btn.Click += btn_close_Click;
                }
                if (GetTemplateChild("PART_TITLEBAR") is Border bdr)
                {
                    bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by its custom title bar.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }
        /// <summary>
        /// Blocks copy, cut and paste on any element that routes this handler, so values can only
        /// be typed or spun.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy
                || e.Command == ApplicationCommands.Cut
                || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the bound properties. CallerMemberName fills the name when no
        /// argument is given.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Detaches this window's handler from the shared static quote event.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
        }

        /// <summary>
        /// Acts only on the first quote for the subscribed symbol. It unsubscribes at once, clears
        /// SubbedSymbol, and keeps the upper and lower limits. An unparsable limit is stored as
        /// long.MinValue, which turns off that side's range check.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quote)
        {
            if (symbol == SubbedSymbol)
            {
                QuoteService.UnSubSymbol(SubbedSymbol);
                SubbedSymbol = "";
                if (!decimal.TryParse(quote.UpperLimitPriceString, out dUpper)) dUpper = long.MinValue;
                if (!decimal.TryParse(quote.LowerLimitPriceString, out dLower)) dLower = long.MinValue;
            }
        }

        private void EditOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
