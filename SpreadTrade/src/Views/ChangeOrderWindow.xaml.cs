/*
 * A popup that changes the total resting quantity of the parent view's limit orders on one side at
 * the selected price. On load it collects the matching orders from the parent's report map, adds
 * up their LeavesQty and shows that sum as the starting quantity. It keeps the orders in
 * descending ToIntTime order. Confirming a larger quantity sends the difference as an amend or a
 * new order. Confirming a smaller quantity cancels or amends orders in list order until the
 * difference is used up. Cancel, confirm and loss of focus each close the window and reset the
 * parent grid's cursors.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Predefine.Utilities;
using PositionEffect = Puzzle.Predefine.Domains.Services.Order.OpenCloseType;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static SpreadTrade.Views.SpreadTradeView;

namespace SpreadTrade.Views
{
    /// <summary>
    /// ChangeOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ChangeOrderWindow : Window
    {
        SpreadTradeView parent;
        int m_side = 1;//買賣
        int[] orderType_synthetic = { (int)OrderType.STRATEGY_MKT, (int)PositionEffect.COVER };//合成市價or合成平倉
        int[] orderType_synthetic_limit = { (int)OrderType.STRATEGY_LIMIT, (int)PositionEffect.COVER };//合成限價且低倉
        /// <summary>
        /// Filled on load in descending ToIntTime order. The decrease path walks this list front to
        /// back, so orders with the largest time values are reduced first.
        /// </summary>
        List<ExecutionReport> list_report = new List<ExecutionReport>();//掛單群
        List<int> list_reportTime = new List<int>();//掛單時間群
        /// <summary>
        /// Both fields copy SpreadTradeModule's statics when this type is first initialized, so the
        /// module's OnInitialized must have run before the first window is created.
        /// </summary>
        private static readonly ICommonLogs commonLogs = SpreadTradeModule.CommonLogs;
        private static readonly IOrderService orderService = SpreadTradeModule.OrderService;
        /// <summary>
        /// The sum of LeavesQty over the matched orders. Image_ok compares the entered quantity
        /// with it to choose between increasing, decreasing and sending nothing.
        /// </summary>
        int m_qty = 0;//合併掛單量
        /// <summary>
        /// Orders are gathered only when this is 0. Any other value leaves the list empty and the
        /// starting quantity at 0.
        /// </summary>
        int m_synthetic = 0;
        Dictionary<string, Dictionary<string, ExecutionReport>> tmpDict;
        /// <summary>
        /// Used as an out target. It is null when either lookup in the load handler fails, and the
        /// time list is then empty, so the second loop does not touch it.
        /// </summary>
        Dictionary<string, ExecutionReport> tmpReportMap;
        /// <summary>
        /// Any exception, including one from InitializeComponent, is logged and swallowed, so the
        /// caller still gets a window object.
        /// </summary>
        public ChangeOrderWindow(SpreadTradeView p, int side, int synthetic)
        {
            try
            {
                commonLogs.Debug("side=" + side.ToString() + " synthetic=" + synthetic.ToString(), 52);
                InitializeComponent();
                parent = p;
                m_side = side;
                m_synthetic = synthetic;
                image_ok.MouseLeftButtonUp += Image_ok_MouseLeftButtonUp;
                image_cancel.MouseLeftButtonUp += Image_cancel_MouseLeftButtonUp;
                this.Loaded += ChangeOrderWindow_Loaded;
                Closing += ChangeOrderWindow_Closing;
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 66);
            }
        }

        private void ChangeOrderWindow_Closing(object sender, CancelEventArgs e)
        {
            // Clears the parent's handle to this window. This runs on every close path, including
            // the queued close in the Deactivated handler.
            parent.changeOrderWin = null;
        }

        private void ChangeOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The outer key joins account, broker ID and subscribed symbol with commas. For
                // example, A1, B2 and S give "A1,B2,S". The inner map is keyed by the parent's
                // selected price string.
                string strSubID = parent.SelectedAccount.Account + "," + parent.SelectedAccount.BrokerID + "," + parent.SubedSymbol;
                if (parent.reportMapbyPrice.TryGetValue(strSubID, out tmpDict) &&
                   tmpDict.TryGetValue(parent.strRpWinPrice, out tmpReportMap))
                {
                    foreach (ExecutionReport executionReport in tmpReportMap.Values.ToList())
                    {
                        if (executionReport.Side == m_side && m_synthetic == 0 && executionReport.OrderType == OrderType.LIMIT)
                        {
                            m_qty += executionReport.LeavesQty;
                            list_reportTime.Add(executionReport.TransactDateTime.ToIntTime());
                        }
                    }

                }
                // Sorting and then reversing puts the times in descending order. For example,
                // [3,1,2] becomes [1,2,3] and then [3,2,1].
                list_reportTime.Sort();
                list_reportTime.Reverse();
                foreach (int i in list_reportTime)
                {
                    // Each time value appends the matching orders that carry it. When two orders
                    // share a time, that value appears twice in list_reportTime, and the Contains
                    // check stops the second pass from adding them again.
                    foreach (ExecutionReport executionReport in tmpReportMap.Values.ToList())
                    {
                        if (executionReport.TransactDateTime.ToIntTime() == i
                            && executionReport.Side == m_side && m_synthetic == 0 && executionReport.OrderType == OrderType.LIMIT
                            && !list_report.Contains(executionReport))
                        {
                            list_report.Add(executionReport);
                        }
                    }
                }
                // The spinner starts at the current total, so confirming without changing it sends
                // no order.
                intUpDown_qty.Value = m_qty;
                //重置cursor
                for (int i = 0; i < parent.QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    // While the window is open, every row this loop visits gets the Pen cursor,
                    // except centre cells that already show Hand.
                    if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Pen;
                    }
                    parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Pen;
                }
                // Attached only after loading has finished, so the window cannot be closed by
                // losing focus before its order list is built.
                Deactivated += ChangeOrderWindow_Deactivated;
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 139);
            }
        }
        private void ChangeOrderWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // The close is queued at ContextIdle priority and runs only if the window is still
                // visible when the queued action executes.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                {
                    if (this.Visibility == Visibility.Visible)
                    {
                        Close();
                        // Clears the parent's pending price. Unlike cancel and OK, this path
                        // leaves enableChangeBuyVolume and enableChangeSellVolume unchanged.
                        parent.changeVolumePrice = "";
                        //[mod] 切換前 檢查cursor
                        for (int i = 0; i < parent.QuoteDataGridItemsSource.Count() - 1; i++)
                        {
                            if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                            {
                                parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                            }
                            // Rows whose buy or sell cell shows Hand get a Hand change-price
                            // cursor, and the other rows go back to Arrow. Cancel and OK repeat
                            // the same reset.
                            if (parent.QuoteDataGridItemsSource[i].BuyCursor == Cursors.Hand || parent.QuoteDataGridItemsSource[i].SellCursor == Cursors.Hand)
                            {
                                parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Hand;
                            }
                            else
                            {
                                parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Arrow;
                            }

                        }
                        // Hands focus back to the window that hosts the parent view.
                        Window.GetWindow(parent).Activate();
                    }

                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 173);
            }

        }
        private void Image_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Detached before Close so that closing does not also trigger the queued
                // Deactivated close and reset.
                Deactivated -= ChangeOrderWindow_Deactivated;
                Close();
                parent.enableChangeBuyVolume = false;
                parent.enableChangeSellVolume = false;
                parent.changeVolumePrice = "";
                //[mod] 切換前 檢查cursor
                for (int i = 0; i < parent.QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                    }
                    if (parent.QuoteDataGridItemsSource[i].BuyCursor == Cursors.Hand || parent.QuoteDataGridItemsSource[i].SellCursor == Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Hand;
                    }
                    else
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 200);
            }
        }
        private void Image_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Value is a nullable int, so .Value throws when the spinner is empty. The catch
                // then logs the error, and the window stays open with no order sent.
                int qty = intUpDown_qty.Value.Value;
                // Equal quantities send nothing and fall through to the shared close-and-reset
                // steps.
                if (qty > m_qty)
                {
                    //增加掛單量
                    int delta = qty - m_qty;
                    if (list_report.Count() == 1)
                    {
                        ExecutionReport er = list_report[0];

                        // A report with Synthetic "1" is amended in place with the negated
                        // difference. For example, going from 5 to 8 sends OrderQty -3. Any other
                        // report gets a separate new order for the difference that copies its
                        // terms.
                        if (er.Synthetic == "1")
                        {
                            OrderData order = new OrderData();

                            order.UserKey3 = "SpreadTradeView";
                            order.OrderAction = OrderAction.Amend;
                            order.ReportID = er.ReportID;
                            order.OrderQty = -delta;

                            orderService.SendOrder(order);
                        }
                        else
                        {
                            OrderData order = new OrderData();

                            order.UserKey3 = "SpreadTradeView";
                            order.Symbol = er.Symbol;
                            order.BrokerId = er.BrokerID;
                            order.AccountId = er.Account;
                            order.OrderQty = delta;
                            order.BSType = er.BSType;
                            order.OrderType = er.OrderType;
                            order.TimeInForce = (TimeInForce)er.TimeInForce;
                            order.Price = er.Price;
                            order.StopPrice = er.StopPrice.ToString();
                            // Every copied order is sent with the Spread symbol type, whatever the
                            // source report's type.
                            order.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Spread;
                            orderService.SendOrder(order);
                        }

                    }
                    else
                    {
                        // targetIndex starts one past the end and moves into range only when some
                        // order's Price equals the converted selected price. Without a match, or
                        // with an empty list, no order is sent.
                        int targetIndex = list_report.Count();
                        int side = 0;
                        int ordertype = 2;
                        int timeinforce = 1;
                        int synthetic = 0;
                        int posEffect = 4;
                        // Converts the selected price string into the same integer form as
                        // ExecutionReport.Price, so the equality test below can match.
                        long tmpPrice = TCoreAPI.Util.ConvertToTrade(parent.SubedSymbol, parent.strRpWinPrice);
                        //取得預設委託條件
                        for (int i = 0; i < list_report.Count; i++)
                        {
                            if (list_report[i].Price == tmpPrice)
                            {
                                timeinforce = list_report[i].TimeInForce;
                                ordertype = (int)list_report[i].OrderType;
                                side = list_report[i].Side;
                                posEffect = list_report[i].PositionEffect;
                                // TryParse sets synthetic to 0 when the report's Synthetic text is
                                // not a number.
                                int.TryParse(list_report[i].Synthetic, out synthetic);
                                targetIndex = i;
                                break;
                            }
                        }
                        commonLogs.Debug("[New Order] 增量 qty=" + qty.ToString() + " side=" + side.ToString() + " OrderType=" + ordertype.ToString()
                            + "PositionEffect=" + posEffect.ToString() + " TimeInForce=" + timeinforce.ToString() + " price=" + parent.strRpWinPrice
                            + "synthetic" + synthetic.ToString(), 270);
                        if (qty > 0 && targetIndex < list_report.Count())
                        {
                            // The difference is passed, as the single-order path does; the order
                            // terms read from the matching order are only logged.
                            parent.NewSpreadOrder(delta, side, parent.strRpWinPrice);
                        }


                    }


                }
                else if (qty < m_qty)
                {
                    //減少掛單量
                    int delta = m_qty - qty;
                    foreach (ExecutionReport item in list_report)
                    {
                        if (delta <= 0)
                        {
                            break;
                        }
                        //刪單逐筆扣除
                        if (delta >= item.LeavesQty)
                        {
                            // An order no larger than the remaining delta is cancelled outright,
                            // and its whole LeavesQty is taken off the delta.
                            orderService.CancelSpreadOrder(item.ReportID);
                            delta -= item.LeavesQty;
                        }
                        //amend 部分刪單
                        else
                        {
                            OrderData order = new OrderData();

                            order.UserKey3 = "SpreadTradeView";
                            order.OrderAction = OrderAction.Amend;
                            order.ReportID = item.ReportID;
                            // The amend carries the amount still to be removed. Setting delta to 0
                            // makes the next pass break out of the loop.
                            order.OrderQty = delta;
                            orderService.SendOrder(order);
                            delta = 0;
                        }

                    }
                }
                // Same detach-then-close order as cancel, so the Deactivated handler does not run
                // a second reset.
                Deactivated -= ChangeOrderWindow_Deactivated;
                Close();
                parent.enableChangeBuyVolume = false;
                parent.enableChangeSellVolume = false;
                parent.changeVolumePrice = "";
                //[mod] 切換前 檢查cursor
                for (int i = 0; i < parent.QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                    }
                    if (parent.QuoteDataGridItemsSource[i].BuyCursor == Cursors.Hand || parent.QuoteDataGridItemsSource[i].SellCursor == Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Hand;
                    }
                    else
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 325);
            }
        }

    }
}
