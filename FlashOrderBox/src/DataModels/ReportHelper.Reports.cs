#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// ReportHelper's other half: the working-order store the ladder views
    /// fill with the order service's reports (Add) and read back by ladder price and side. Execution
    /// reports are kept by ReportID; a report's key is its ReportID, so the key-based half (priceMap,
    /// stopPriceMap, keyset, GetBid/AskQtyL/S, UpdateQty, Count) answers for them too.
    /// </summary>
    public partial class ReportHelper
    {
        /// <summary>Side of a held order.</summary>
        public enum Side { BUY, SELL }

        /// <summary>Status of a held order: pending (not yet acknowledged by the core) or working.</summary>
        public enum OrderStatusEnum { ORDER_Pending_Status, ORDER_Working_Status }

        /// <summary>Time of the last report per key.</summary>
        public readonly ConcurrentDictionary<string, DateTime> spentTimeMap = new ConcurrentDictionary<string, DateTime>();
        /// <summary>Stop trigger price: each trigger price maps to the keys waiting on it.</summary>
        public readonly ConcurrentDictionary<decimal, HashSet<string>> selectPriceMap = new ConcurrentDictionary<decimal, HashSet<string>>();
        /// <summary>Spread ladder index: spread price to the ReportIDs of the working spread orders at it.</summary>
        public readonly ConcurrentDictionary<decimal, HashSet<string>> priceMapSpread = new ConcurrentDictionary<decimal, HashSet<string>>();

        private readonly ConcurrentDictionary<string, OrderEntry> orderMap = new ConcurrentDictionary<string, OrderEntry>();
        private readonly ConcurrentDictionary<string, ExecutionReport> executionReportMap = new ConcurrentDictionary<string, ExecutionReport>();
        private readonly ConcurrentDictionary<string, SpreadReport> spreadReportMap = new ConcurrentDictionary<string, SpreadReport>();
        private readonly ConcurrentDictionary<string, decimal> spreadPriceMap = new ConcurrentDictionary<string, decimal>();

        /// <summary>The core's prices are longs scaled by 10^10; the ladder rows hold the displayed decimal.</summary>
        private const decimal PriceScale = 10000000000m;

        /// <summary>Set by the view before reports arrive: a spread box counts spread reports too.</summary>
        public bool IsSpread { get; set; }

        /// <summary>Working quantity of the buy and sell spread orders (added to BidQty/AskQty by a spread box).</summary>
        public int BidQty2 => spreadReportMap.Values.Where(r => r.Side == 1).Sum(r => r.LeavesQty);
        public int AskQty2 => spreadReportMap.Values.Where(r => r.Side == 2).Sum(r => r.LeavesQty);

        /// <summary>Every working order's report.</summary>
        public List<ExecutionReport> AllExecutionReport => executionReportMap.Values.ToList();
        /// <summary>Every working spread order's report.</summary>
        public List<SpreadReport> AllSpreadReport => spreadReportMap.Values.ToList();

        /// <summary>
        /// Keeps the report while its order works (LeavesQty above 0 and not filled, cancelled,
        /// rejected, eliminated, expired or failed), indexed at its ladder price: the stop price for an
        /// order with a positive stop price (stopPriceMap), else the limit price (priceMap); an order
        /// with no price is held but on no ladder row. A later report of the same ReportID replaces it,
        /// moving it to its new price; a finished order is dropped.
        /// </summary>
        public void Add(ExecutionReport report)
        {
            string key = report.ReportID;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            DropReportKey(key);
            if (!IsWorking(report))
            {
                return;
            }

            executionReportMap[key] = report;
            keyset.Add(key);
            changeQtyMap[key] = 0;
            spentTimeMap[key] = report.TransactDateTime;
            orderIDMap[key] = report.OrderID;

            bool isStop = report.StopPrice > 0 && report.StopPrice != long.MinValue;
            decimal price = ToLadderPrice(report.Price);
            if (isStop)
            {
                decimal stopPrice = ToLadderPrice(report.StopPrice);
                nonActualPriceMap[key] = stopPrice;
                stopPriceMap.GetOrAdd(stopPrice, _ => new HashSet<string>()).Add(key);
            }
            else if (Util.IsActual(price))
            {
                actualPriceMap[key] = price;
                priceMap.GetOrAdd(price, _ => new HashSet<string>()).Add(key);
            }

            orderMap[key] = new OrderEntry
            {
                Side = report.Side == 2 ? Side.SELL : Side.BUY,
                Status = report.OrderState == OrderState.Pending ? OrderStatusEnum.ORDER_Pending_Status : OrderStatusEnum.ORDER_Working_Status,
                Price = isStop ? ToLadderPrice(report.StopPrice) : price,
                LeavesQty = report.LeavesQty,
                ClOrdID = report.OrderID,
            };
        }

        /// <summary>
        /// Keeps a spread order's report while it works (LeavesQty above 0), under its spread price
        /// in priceMapSpread; a finished one is dropped.
        /// </summary>
        public void Add(SpreadReport report)
        {
            string key = report.ReportID;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            if (spreadReportMap.TryRemove(key, out _) && spreadPriceMap.TryRemove(key, out var oldPrice))
            {
                RemovePriceReportKey(priceMapSpread, key, oldPrice);
            }
            if (report.LeavesQty <= 0)
            {
                return;
            }
            decimal price = ToLadderPrice(report.Price);
            spreadReportMap[key] = report;
            spreadPriceMap[key] = price;
            priceMapSpread.GetOrAdd(price, _ => new HashSet<string>()).Add(key);
        }

        /// <summary>The working orders at this ladder price (limit or stop), both sides.</summary>
        public List<ExecutionReport> GetExecutionReportList(decimal price)
        {
            var keys = new List<string>();
            if (priceMap.TryGetValue(price, out var limitKeys))
            {
                keys.AddRange(limitKeys);
            }
            if (stopPriceMap.TryGetValue(price, out var stopKeys))
            {
                keys.AddRange(stopKeys);
            }
            var list = new List<ExecutionReport>();
            foreach (var key in keys)
            {
                if (executionReportMap.TryGetValue(key, out var report))
                {
                    list.Add(report);
                }
            }
            return list;
        }

        /// <summary>The working spread orders at this spread price, both sides.</summary>
        public List<SpreadReport> GetSpreadReportList(decimal price)
        {
            var list = new List<SpreadReport>();
            if (priceMapSpread.TryGetValue(price, out var keys))
            {
                foreach (var key in keys)
                {
                    if (spreadReportMap.TryGetValue(key, out var report))
                    {
                        list.Add(report);
                    }
                }
            }
            return list;
        }

        /// <summary>Copies being executed (ExecCopies) of the buy spread orders at this price.</summary>
        public int GetBidExecCopies(decimal price) => GetSpreadReportList(price).Where(r => r.Side == 1).Sum(r => r.ExecCopies);
        public int GetAskExecCopies(decimal price) => GetSpreadReportList(price).Where(r => r.Side == 2).Sum(r => r.ExecCopies);
        /// <summary>Copies still waiting (WaitCopies) of the buy spread orders at this price.</summary>
        public int GetBidWaitCopies(decimal price) => GetSpreadReportList(price).Where(r => r.Side == 1).Sum(r => r.WaitCopies);
        public int GetAskWaitCopies(decimal price) => GetSpreadReportList(price).Where(r => r.Side == 2).Sum(r => r.WaitCopies);

        public Side GetSide(string key) => orderMap.TryGetValue(key, out var order) ? order.Side : Side.BUY;
        public int GetLeavesQty(string key) => orderMap.TryGetValue(key, out var order) ? order.LeavesQty : 0;
        public OrderStatusEnum GetOrderStatus(string key) => orderMap.TryGetValue(key, out var order) ? order.Status : OrderStatusEnum.ORDER_Working_Status;
        public decimal GetPrice(string key) => orderMap.TryGetValue(key, out var order) ? order.Price : 0;
        public string GetClOrdID(string key) => orderMap.TryGetValue(key, out var order) ? order.ClOrdID : "";

        /// <summary>The saved order book of the symbol.</summary>
        public FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration GetSetting(string symbol)
        {
            return FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.DeserializeSetting(symbol);
        }

        /// <summary>Stores the order fields of a key given to the key-based Add.</summary>
        public void SetOrder(string key, string brokerid, string account, string symbol, Side side, OrderStatusEnum orderstatus,
            decimal price, int qty, int leavesqty, int accumQty, decimal avgPrice, DateTime spentTime, TimeInForce TIFOption,
            DateTime date_expire, string clordid, string orderid, string ocotype, string ocoref, string executetype,
            DateTime orderDate, string reportID, decimal stopTriggerPrice)
        {
            orderMap[key] = new OrderEntry { Side = side, Status = orderstatus, Price = price, LeavesQty = leavesqty, ClOrdID = clordid };
        }

        /// <summary>Forgets the held reports and the spread ladder (part of Clear).</summary>
        private void ClearReports()
        {
            selectPriceMap.Clear();
            priceMapSpread.Clear();
            orderMap.Clear();
            executionReportMap.Clear();
            spreadReportMap.Clear();
            spreadPriceMap.Clear();
        }

        private static bool IsWorking(ExecutionReport report)
        {
            switch (report.OrderState)
            {
                case OrderState.Fill:
                case OrderState.Cancel:
                case OrderState.Reject:
                case OrderState.Elimination:
                case OrderState.Expired:
                case OrderState.TriggerFail:
                    return false;
            }
            return report.LeavesQty > 0;
        }

        private static decimal ToLadderPrice(long price) => price == long.MinValue ? (decimal)long.MinValue : price / PriceScale;

        /// <summary>Forgets a report key in the in-memory maps only (no order-book save).</summary>
        private void DropReportKey(string key)
        {
            if (actualPriceMap.TryRemove(key, out var price))
            {
                RemovePriceReportKey(priceMap, key, price);
            }
            if (nonActualPriceMap.TryRemove(key, out var stopPrice))
            {
                RemovePriceReportKey(stopPriceMap, key, stopPrice);
            }
            executionReportMap.TryRemove(key, out _);
            orderMap.TryRemove(key, out _);
            changeQtyMap.TryRemove(key, out _);
            spentTimeMap.TryRemove(key, out _);
            orderIDMap.TryRemove(key, out _);
            keyset.Remove(key);
        }

        private sealed class OrderEntry
        {
            public Side Side;
            public OrderStatusEnum Status;
            public decimal Price;
            public int LeavesQty;
            public string ClOrdID = "";
        }
    }
}
