/*
 * Handles drag-and-drop repricing of working orders on the quote ladder, the account selection
 * checkboxes, and publishing usage statistics for this widget. A drop on a buy or sell row reads
 * the dragged price and side from the drag data. It then collects the execution reports at that
 * price, expanding merged price levels through dict_bid_merge_price or dict_ask_merge_price. Each
 * eligible report gets a replace request at the row's price. The shared ChangeOrderPrice field
 * holds the dragged price only for the length of a drop and is reset to zero at the end of it.
 * Account checkboxes keep accountDatas and the view model's select-all flag in step.
 */
using FlashOrderBox.DataModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Services.Order;
using System.Net.NetworkInformation;
using Prism.Events;
using Puzzle.Predefine.Enum.Services.Order;
using System.Windows.Media.Animation;
using Prism.Regions;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxLite.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        #region 拖拽下單
        /// <summary>
        /// Reprices buy orders dragged from one ladder row and dropped on another; drops that carry
        /// no ChangeOrderPrice data are ignored.
        /// </summary>
        private void Grid_DropBuy(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("ChangeOrderPrice"))
            {
                // The target row's view model comes from the Grid's Tag, and its Price string is
                // the new price.
                var grid = sender as Grid;
                var model = grid.Tag as QuoteDataViewModel;

                // The drop indicator is hidden even when the side check below rejects the drop.
                model.BuyChangeOrderPriceVisibility = Visibility.Collapsed;

                // Only drags started from the buy side (Side "1") are applied here, so a sell
                // order dropped on the buy column does nothing.
                if (e.Data.GetData("Side").ToString() == "1")
                {
                    ChangeOrderPrice = Predefine.Utilities.ExtensionMethods.ToDecimal(e.Data.GetData("ChangeOrderPrice"));

                    decimal price;
                    if (decimal.TryParse(model.Price, out price))
                    {
                        // Dropping back onto the same price sends no replace requests.
                        if (price != ChangeOrderPrice)
                        {
                            //修改价格
                            List<ExecutionReport> list = new List<ExecutionReport>();
                            // A displayed level may merge several underlying prices; when the
                            // dragged price is a key, buy reports at every merged price are
                            // gathered, otherwise only those at the exact price.
                            if (dict_bid_merge_price.ContainsKey(ChangeOrderPrice))
                            {
                                foreach (decimal k in dict_bid_merge_price[ChangeOrderPrice])
                                {
                                    list.AddRange(reportHelper.GetExecutionReportList(Convert.ToDecimal(k)).Where(r => r.Side == 1));
                                }
                            }
                            else
                            {
                                list.AddRange(reportHelper.GetExecutionReportList(ChangeOrderPrice).Where(r => r.Side == 1));
                            }

                            foreach (ExecutionReport report in list)
                            {
                                // Reports whose ExecType is in status, or is 31 or 20, are
                                // skipped, as are LimitIfTouched and MarketIfTouched orders.
                                if (!status.Contains(report.ExecType) && report.ExecType != 31 && report.ExecType != 20 && report.OrderType != OrderType.LimitIfTouched && report.OrderType != OrderType.MarketIfTouched)
                                {
                                    // A report passes when its Group names none of OTO, OCO or
                                    // OTOCO, or when it is a Limit order regardless of group,
                                    // since && binds tighter than ||.
                                    if (!report.Group.Contains("OTO") && !report.Group.Contains("OCO") && !report.Group.Contains("OTOCO") || report.OrderType == OrderType.Limit)
                                    {
                                        // The price field that is not being moved stays at
                                        // long.MinValue.
                                        decimal newPrice = long.MinValue;
                                        decimal newStopPrice = long.MinValue;
                                        // Example: dragging from 10.5 to a row priced 10.7 gives a
                                        // plain limit order newPrice 10.7, while an order with
                                        // StopPrice above zero gets newStopPrice 10.7 instead.
                                        if (report.StopPrice > 0)
                                        {
                                            newStopPrice = price;
                                        }
                                        else
                                        {
                                            newPrice = price;
                                        }
                                        int type = 0;
                                        if (report.OrderType == OrderType.LimitIfTouched || report.OrderType == OrderType.MarketIfTouched)
                                        {
                                            type = 4;
                                        }
                                        // One replace request is sent per eligible report, keyed
                                        // by its ReportID and Symbol.
                                        TradeAPI.ReplaceOrder(type, report.ReportID, 0, report.Symbol, newPrice, newStopPrice, -1, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }

                // Reset so the dragged price does not carry over into the next drop.
                ChangeOrderPrice = default(decimal);
            }
        }


        /// <summary>
        /// Copies the select-all state onto every account row.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            foreach (var data in accountDatas)
            {
                data.Enable = viewModel.SelectAllAccount;
            }
        }

        /// <summary>
        /// After a single account is toggled, the view model recomputes whether all accounts are
        /// now selected.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            viewModel.UpdateSelectAllAccountStatus();
        }

        #endregion

        /// <summary>
        /// Sell-side counterpart of Grid_DropBuy, acting on Side "2" reports and
        /// dict_ask_merge_price.
        /// </summary>
        private void Grid_DropSell(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("ChangeOrderPrice"))
            {
                var grid = sender as Grid;
                var model = grid.Tag as QuoteDataViewModel;

                model.SellChangeOrderPriceVisibility = Visibility.Collapsed;

                // Only drags started from the sell side (Side "2") are applied on this column.
                if (e.Data.GetData("Side").ToString() == "2")
                {
                    ChangeOrderPrice = Predefine.Utilities.ExtensionMethods.ToDecimal(e.Data.GetData("ChangeOrderPrice"));

                    decimal price;
                    if (decimal.TryParse(model.Price, out price))
                    {
                        if (price != ChangeOrderPrice)
                        {
                            //修改价格
                            List<ExecutionReport> list = new List<ExecutionReport>();
                            // Merged ask levels are expanded the same way as bid levels, keeping
                            // only sell reports.
                            if (dict_ask_merge_price.ContainsKey(ChangeOrderPrice))
                            {
                                foreach (decimal k in dict_ask_merge_price[ChangeOrderPrice])
                                {
                                    list.AddRange(reportHelper.GetExecutionReportList(Convert.ToDecimal(k)).Where(r => r.Side == 2));
                                }
                            }
                            else
                            {
                                list.AddRange(reportHelper.GetExecutionReportList(ChangeOrderPrice).Where(r => r.Side == 2));
                            }

                            foreach (ExecutionReport report in list)
                            {
                                // Uses the same eligibility filters as the buy handler.
                                if (!status.Contains(report.ExecType) && report.ExecType != 31 && report.ExecType != 20 && report.OrderType != OrderType.LimitIfTouched && report.OrderType != OrderType.MarketIfTouched)
                                {
                                    if (!report.Group.Contains("OTO") && !report.Group.Contains("OCO") && !report.Group.Contains("OTOCO") || report.OrderType == OrderType.Limit)
                                    {

                                        decimal newPrice = long.MinValue;
                                        decimal newStopPrice = long.MinValue;
                                        if (report.StopPrice > 0)
                                        {
                                            newStopPrice = price;
                                        }
                                        else
                                        {
                                            newPrice = price;
                                        }
                                        int type = 0;
                                        if (report.OrderType == OrderType.LimitIfTouched || report.OrderType == OrderType.MarketIfTouched)
                                        {
                                            type = 4;
                                        }
                                        TradeAPI.ReplaceOrder(type, report.ReportID, 0, report.Symbol, newPrice, newStopPrice, -1, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }

                // Cleared after every drop that carried ChangeOrderPrice data, whether or not any
                // order was replaced.
                ChangeOrderPrice = default(decimal);
            }
        }

        /// <summary>
        /// Publishes a statistics action through SendStatisticsDataPlatform, tagged with this
        /// widget instance.
        /// </summary>
        public void SendStatisticsData(string action)
        {
            // The hash code lets receivers tell apart actions coming from different widget
            // instances.
            Tuple<int, string> actionWrapper = Tuple.Create<int, string>(this.GetHashCode(), action);
            SendStatisticsDataPlatform.Publish(actionWrapper);
        }
    }
}
