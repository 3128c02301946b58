/*
 * Pops up a quantity editor for the resting orders on one side of a flash order box and turns the
 * edited total into order actions. It can be opened from either the full or the lite box; each
 * constructor sets only one parent field, and every handler branches on whichever is non-null. On
 * load it gathers matching limit reports newest first and primes the parent's price-column
 * cursors. OK then sends a new or amended order when the total rises, or cancels and shrinks
 * orders when it falls. Each way out closes the window, clears the parent's change-order state and
 * restores its cursors.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace FlashOrderBox.Views
{
    public partial class ChangeOrderWindow : Window
    {
        /// <summary>
        /// These static fields are read from the module's properties when this type is first used,
        /// so the window must not be created before FlashOrderBoxModule.OnInitialized has run, or
        /// they stay null for the life of the process.
        /// </summary>
        private static readonly ICommonLogs commonLogs = FlashOrderBoxModule.CommonLogs;
        /// <summary>
        /// Only one of parent and parentLite is set, depending on which constructor ran; each
        /// handler checks parent first.
        /// </summary>
        private FlashOrderBoxView parent;
        private FlashOrderBoxLite parentLite;
        /// <summary>
        /// Starting total quantity: Loaded shows it in the up-down box and OK compares the edited
        /// value against it.
        /// </summary>
        private int m_qty;
        /// <summary>
        /// Side whose reports are gathered on load; defaults to Buy.
        /// </summary>
        private int m_side = (int)OrderSide.Buy;
        private int m_synthetic;
        private int[] orderType_synthetic = { (int)OrderType.Market, (int)OrderType.Hit };
        private int[] orderType_synthetic_limit = { (int)OrderType.StopLimit, (int)OrderType.Hit };
        private static readonly IOrderService orderService = FlashOrderBoxModule.OrderService;
        private Dictionary<string, Dictionary<string, ExecutionReport>> tmpDict;
        private Dictionary<string, ExecutionReport> tmpReportMap;
        /// <summary>
        /// Reports the window acts on, built on load in descending report time; list_reportTime
        /// supplies those times as integers, compared against ToIntTime of each report.
        /// </summary>
        private List<ExecutionReport> list_report = new List<ExecutionReport>();
        private List<int> list_reportTime = new List<int>();
        /// <summary>
        /// Both constructors only store the parent, side and synthetic flag and hook the handlers.
        /// Any exception, including one from InitializeComponent, is logged and not rethrown, so
        /// the caller still gets a window object.
        /// </summary>
        public ChangeOrderWindow(FlashOrderBoxView p, int side, int synthetic)
        {
            try
            {
                commonLogs.Debug("side=" + side + " synthetic=" + synthetic);
                this.InitializeComponent();
                this.parent = p;
                this.m_side = side;
                this.m_synthetic = synthetic;
                this.image_ok.MouseLeftButtonUp += new MouseButtonEventHandler(this.image_ok_MouseLeftButtonUp);
                this.image_cancel.MouseLeftButtonUp += new MouseButtonEventHandler(this.image_cancel_MouseLeftButtonUp);
                this.Loaded += new RoutedEventHandler(this.ChangeOrderWindow_Loaded);
                this.Closing += new System.ComponentModel.CancelEventHandler(this.ChangeOrderWindow_Closing);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public ChangeOrderWindow(FlashOrderBoxLite p, int side, int synthetic)
        {
            try
            {
                commonLogs.Debug("side=" + side + " synthetic=" + synthetic);
                this.InitializeComponent();
                this.parentLite = p;
                this.m_side = side;
                this.m_synthetic = synthetic;
                this.image_ok.MouseLeftButtonUp += new MouseButtonEventHandler(this.image_ok_MouseLeftButtonUp);
                this.image_cancel.MouseLeftButtonUp += new MouseButtonEventHandler(this.image_cancel_MouseLeftButtonUp);
                this.Loaded += new RoutedEventHandler(this.ChangeOrderWindow_Loaded);
                this.Closing += new System.ComponentModel.CancelEventHandler(this.ChangeOrderWindow_Closing);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clearing the parent's changeOrderWin reference on closing lets the parent open a fresh
        /// window next time, whichever path closed this one.
        /// </summary>
        private void ChangeOrderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.parent != null)
            {
                this.parent.changeOrderWin = null;
            }
            else if (this.parentLite != null)
            {
                this.parentLite.changeOrderWin = null;
            }
        }

        private void ChangeOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string dictKey = "";
                if (this.parent != null)
                {
                    dictKey = this.parent.SelectedAccount.Account + "," + this.parent.SelectedAccount.BrokerID + "," + this.parent.Symbol;
                }
                else if (this.parentLite != null)
                {
                    dictKey = this.parentLite.SelectedAccount.Account + "," + this.parentLite.SelectedAccount.BrokerID + "," + this.parentLite.Symbol;
                }
                // Sorting and then reversing puts the newest time first, so list_report ends up
                // newest first, which is the order the decrease path later cancels in.
                this.list_reportTime.Sort();
                this.list_reportTime.Reverse();
                foreach (int time in this.list_reportTime)
                {
                    // A report is taken only if its time matches, its side matches m_side, the
                    // window was opened with synthetic 0 and it is a limit order. The Contains
                    // check stops a report from being added twice when the same time appears more
                    // than once. When synthetic is not 0, nothing is collected.
                    foreach (var value in this.tmpReportMap.Values.ToList())
                    {
                        if (value.TransactDateTime.ToIntTime() == time && value.Side == this.m_side && this.m_synthetic == 0 && value.OrderType == OrderType.Limit && !this.list_report.Contains(value))
                        {
                            this.list_report.Add(value);
                        }
                    }
                }
                // Shows the starting total so OK can tell an increase from a decrease.
                this.intUpDown_qty.Value = this.m_qty;
                if (this.parent != null)
                {
                    // Every row but the last whose cursor is not Hand gets ScrollNS when drag
                    // price change is enabled, or Pen otherwise. Hand rows are left alone, and the
                    // exit paths later reset the same rows to Arrow.
                    for (int i = 0; i < this.parent.QuoteDataGridItemsSource.Count() - 1; i++)
                    {
                        if (this.parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                        {
                            if (FlashOrderBoxView.EnableDragChangePrice)
                            {
                                this.parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.ScrollNS;
                            }
                            else
                            {
                                this.parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Pen;
                            }
                        }
                    }
                }
                else if (this.parentLite != null)
                {
                    // The same cursor priming is applied for the lite parent, still reading the
                    // setting from FlashOrderBoxView's static flag.
                    for (int i = 0; i < this.parentLite.QuoteDataGridItemsSource.Count() - 1; i++)
                    {
                        if (this.parentLite.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                        {
                            if (FlashOrderBoxView.EnableDragChangePrice)
                            {
                                this.parentLite.QuoteDataGridItemsSource[i].CenterCursor = Cursors.ScrollNS;
                            }
                            else
                            {
                                this.parentLite.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Pen;
                            }
                        }
                    }
                }
                // Deactivated is hooked only after loading, so focus changes during construction
                // and loading do not reach its handler.
                this.Deactivated += new EventHandler(this.ChangeOrderWindow_Deactivated);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void ChangeOrderWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // The work is queued at ContextIdle rather than done inside the event, and the
                // Visibility check skips it if the window is no longer visible by then. Losing
                // focus acts like cancel, except that the parent's enableChangeBuyVolume and
                // enableChangeSellVolume flags are left as they are and the parent window is
                // reactivated.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    if (this.Visibility == Visibility.Visible)
                    {
                        this.Close();
                        if (this.parent != null)
                        {
                            this.parent.changeVolumePrice = "";
                            for (int i = 0; i < this.parent.QuoteDataGridItemsSource.Count() - 1; i++)
                            {
                                if (this.parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                                {
                                    this.parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                                }
                            }
                            Window.GetWindow(this.parent).Activate();
                        }
                        else if (this.parentLite != null)
                        {
                            this.parentLite.changeVolumePrice = "";
                            for (int i = 0; i < this.parentLite.QuoteDataGridItemsSource.Count() - 1; i++)
                            {
                                if (this.parentLite.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                                {
                                    this.parentLite.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                                }
                            }
                            Window.GetWindow(this.parentLite).Activate();
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void image_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Deactivated handler is removed before Close so that the deactivation raised
                // while closing does not queue a second close and reset.
                this.Deactivated -= new EventHandler(this.ChangeOrderWindow_Deactivated);
                this.Close();
                if (this.parent != null)
                {
                    // Cancel sends nothing; it only clears the parent's buy and sell volume-change
                    // flags and its changeVolumePrice, then resets cursors to Arrow.
                    this.parent.enableChangeBuyVolume = false;
                    this.parent.enableChangeSellVolume = false;
                    this.parent.changeVolumePrice = "";
                    for (int i = 0; i < this.parent.QuoteDataGridItemsSource.Count() - 1; i++)
                    {
                        if (this.parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                        {
                            this.parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                        }
                    }
                }
                else if (this.parentLite != null)
                {
                    this.parentLite.enableChangeBuyVolume = false;
                    this.parentLite.enableChangeSellVolume = false;
                    this.parentLite.changeVolumePrice = "";
                    for (int i = 0; i < this.parentLite.QuoteDataGridItemsSource.Count() - 1; i++)
                    {
                        if (this.parentLite.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                        {
                            this.parentLite.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Value is a nullable int; an empty box throws here, the catch logs it, and the
                // window stays open with nothing sent.
                int qty = this.intUpDown_qty.Value.Value;
                // An increase is sent as the difference; for example, 5 raised to 8 gives
                // newOrderQty 3.
                if (qty > this.m_qty)
                {
                    int newOrderQty = qty - this.m_qty;
                    // With exactly one report, the added quantity is tied to that order. A report
                    // with Synthetic "1" gets a ChangeQty carrying the negated difference, so 5 to
                    // 8 sends -3. Any other report is copied into a new order for the difference,
                    // with the same symbol, account, side, type, time in force and prices, marked
                    // as a future.
                    if (this.list_report.Count == 1)
                    {
                        ExecutionReport report = this.list_report[0];
                        if (report.Synthetic == "1")
                        {
                            OrderData data = new OrderData()
                            {
                                UserKey3 = "FlashOrderBoxView",
                                OrderAction = OrderAction.ChangeQty,
                                ReportID = report.ReportID,
                                OrderQty = 0 - newOrderQty
                            };
                            orderService.SendOrder(data);
                        }
                        else
                        {
                            OrderData data = new OrderData()
                            {
                                UserKey3 = "FlashOrderBoxView",
                                Symbol = report.Symbol,
                                BrokerId = report.BrokerID,
                                AccountId = report.Account,
                                OrderQty = newOrderQty,
                                BSType = report.BSType,
                                OrderType = report.OrderType,
                                TimeInForce = (TimeInForce)report.TimeInForce,
                                Price = report.Price,
                                StopPrice = report.StopPrice.ToString(),
                                SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Future
                            };
                            orderService.SendOrder(data);
                        }
                    }
                    else
                    {
                        // With zero or several reports, index starts at Count as a not-found
                        // marker; if no report matches, the defaults below only reach the log
                        // line.
                        int index = this.list_report.Count;
                        int side = 0;
                        int orderType = (int)OrderType.Limit;
                        int tif = (int)TimeInForce.ImmediateOrCancel;
                        int synthetic = 0;
                        int positionEffect = 4;
                        long strTrade = 0;
                        string strPrice = "";
                        if (this.parent != null)
                        {
                            strPrice = this.parent.strRpWinPrice;
                        }
                        else if (this.parentLite != null)
                        {
                            strPrice = this.parentLite.strRpWinPrice;
                        }
                        string symbol = "";
                        if (this.parent != null)
                        {
                            symbol = this.parent.Symbol;
                        }
                        else if (this.parentLite != null)
                        {
                            symbol = this.parentLite.Symbol;
                        }
                        // The parent's strRpWinPrice is converted into the same trade units as
                        // report.Price, and the first report at exactly that price supplies side,
                        // type, time in force, position effect and synthetic flag. For example,
                        // with reports at 100 and 101 and a converted price of 101, index becomes
                        // 1.
                        strTrade = TCoreAPI.Util.ConvertToTrade(symbol, strPrice);
                        for (int i = 0; i < this.list_report.Count; i++)
                        {
                            if (this.list_report[i].Price == strTrade)
                            {
                                tif = this.list_report[i].TimeInForce;
                                orderType = (int)this.list_report[i].OrderType;
                                side = this.list_report[i].Side;
                                positionEffect = this.list_report[i].PositionEffect;
                                // A non-numeric Synthetic leaves synthetic at 0, because TryParse
                                // sets its output to 0 on failure.
                                int.TryParse(this.list_report[i].Synthetic, out synthetic);
                                index = i;
                                break;
                            }
                        }
                        commonLogs.Debug("[New Order] 增量 qty=" + qty + " side=" + side + " OrderType=" + orderType + "PositionEffect=" + positionEffect + " TimeInForce=" + tif + " price=" + strPrice + "synthetic" + synthetic);
                        // This path sends the difference, as the single-order path does. The -1
                        // values are passed as they stand.
                        if (qty > 0 && index < this.list_report.Count)
                        {
                            if (this.parent != null)
                            {
                                this.parent.NewOrderStockFutureOption(newOrderQty, side, positionEffect, orderType, tif, strPrice, synthetic, -1, -1, -1);
                            }
                            else if (this.parentLite != null)
                            {
                                this.parentLite.NewOrderStockFutureOption(newOrderQty, side, positionEffect, orderType, tif, strPrice, synthetic, -1, -1, -1);
                            }
                        }
                    }
                }
                else if (qty < this.m_qty)
                {
                    // A decrease walks list_report newest first. Whole orders are cancelled while
                    // the remaining reduction covers their LeavesQty, and the first larger order
                    // gets a ChangeQty with what is left. For example, 10 down to 4 gives 6: with
                    // LeavesQty 2 and 5, the first is cancelled leaving 4, and the second gets
                    // ChangeQty 4. Any reduction left after the last report is not applied.
                    int newOrderQty = this.m_qty - qty;
                    foreach (ExecutionReport report in this.list_report)
                    {
                        if (newOrderQty <= 0)
                        {
                            break;
                        }
                        if (newOrderQty >= report.LeavesQty)
                        {
                            orderService.CancelOrder(report.ReportID, "");
                            commonLogs.Debug("[CancelOrder] ReportID=" + report.ReportID);
                            newOrderQty = newOrderQty - report.LeavesQty;
                        }
                        else
                        {
                            OrderData data = new OrderData()
                            {
                                UserKey3 = "FlashOrderBoxView",
                                OrderAction = OrderAction.ChangeQty,
                                ReportID = report.ReportID,
                                OrderQty = newOrderQty
                            };
                            orderService.SendOrder(data);
                            newOrderQty = 0;
                        }
                    }
                }
                // Equal quantities fall through to here with no order action; any OK that
                // completes without an exception ends with the same close and reset as cancel,
                // with Deactivated removed first.
                this.Deactivated -= new EventHandler(this.ChangeOrderWindow_Deactivated);
                this.Close();
                if (this.parent != null)
                {
                    this.parent.enableChangeBuyVolume = false;
                    this.parent.enableChangeSellVolume = false;
                    this.parent.changeVolumePrice = "";
                    for (int i = 0; i < this.parent.QuoteDataGridItemsSource.Count() - 1; i++)
                    {
                        if (this.parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                        {
                            this.parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                        }
                    }
                }
                else if (this.parentLite != null)
                {
                    this.parentLite.enableChangeBuyVolume = false;
                    this.parentLite.enableChangeSellVolume = false;
                    this.parentLite.changeVolumePrice = "";
                    for (int i = 0; i < this.parentLite.QuoteDataGridItemsSource.Count() - 1; i++)
                    {
                        if (this.parentLite.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                        {
                            this.parentLite.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
