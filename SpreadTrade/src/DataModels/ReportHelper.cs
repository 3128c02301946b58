using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;

namespace SpreadTrade.DataModels
{
    /// <summary>
    /// The working spread orders of the subscribed spread, by report id and by price. A report with
    /// a positive OrderQty is working and replaces the earlier state of the same report; a report
    /// without one (filled or cancelled) drops it. Prices are the trading core's fixed point with ten
    /// implied decimals (SpreadReport.Price); priceMap is keyed by the display price (Price / 10^10).
    /// Side 1 is a buy, 2 a sell.
    /// </summary>
    public class ReportHelper
    {
        private const decimal PriceScale = 10000000000m;

        private readonly ConcurrentDictionary<string, SpreadReport> reportMap = new ConcurrentDictionary<string, SpreadReport>();

        /// <summary>Display price -> ids of the working reports at that price.</summary>
        public readonly ConcurrentDictionary<decimal, HashSet<string>> priceMap = new ConcurrentDictionary<decimal, HashSet<string>>();

        public int BidQty { get; private set; }
        public int AskQty { get; private set; }

        public int Count => reportMap.Count;

        public IEnumerable<SpreadReport> AllSpreadReport => reportMap.Values.ToList();

        public void Clear()
        {
            reportMap.Clear();
            priceMap.Clear();
            BidQty = 0;
            AskQty = 0;
        }

        public void Add(SpreadReport report)
        {
            if (report == null || string.IsNullOrEmpty(report.ReportID))
            {
                return;
            }
            Remove(report.ReportID);
            if (report.OrderQty <= 0)
            {
                return;
            }
            reportMap[report.ReportID] = report;
            HashSet<string> keys = priceMap.GetOrAdd(report.Price / PriceScale, p => new HashSet<string>());
            lock (keys)
            {
                keys.Add(report.ReportID);
            }
        }

        private void Remove(string reportID)
        {
            if (!reportMap.TryRemove(reportID, out SpreadReport old))
            {
                return;
            }
            decimal price = old.Price / PriceScale;
            if (priceMap.TryGetValue(price, out HashSet<string> keys))
            {
                lock (keys)
                {
                    keys.Remove(reportID);
                    if (keys.Count == 0)
                    {
                        priceMap.TryRemove(price, out _);
                    }
                }
            }
        }

        /// <summary>The working reports at a price given in the core's fixed point.</summary>
        public List<SpreadReport> GetExecutionReportList(long price)
        {
            List<SpreadReport> list = new List<SpreadReport>();
            if (priceMap.TryGetValue(price / PriceScale, out HashSet<string> keys))
            {
                lock (keys)
                {
                    foreach (string key in keys)
                    {
                        if (reportMap.TryGetValue(key, out SpreadReport report))
                        {
                            list.Add(report);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>Working buy quantity at a price in the core's fixed point; 0 when none rests there.</summary>
        public int GetBidQtyL(long price)
        {
            return GetExecutionReportList(price).Where(r => r.Side == 1).Sum(r => r.OrderQty);
        }

        public int GetAskQtyL(long price)
        {
            return GetExecutionReportList(price).Where(r => r.Side == 2).Sum(r => r.OrderQty);
        }

        /// <summary>One account's working quantity per display price on one side (the view's mapBuyQty/mapSellQty).</summary>
        public Dictionary<string, int> GetQtyByPrice(string account, int side)
        {
            Dictionary<string, int> map = new Dictionary<string, int>();
            foreach (SpreadReport report in reportMap.Values.Where(r => r.Account == account && r.Side == side))
            {
                string price = (report.Price / PriceScale).ToString(System.Globalization.CultureInfo.InvariantCulture);
                map.TryGetValue(price, out int qty);
                map[price] = qty + report.OrderQty;
            }
            return map;
        }

        /// <summary>Totals BidQty and AskQty over every working report.</summary>
        public void UpdateQty()
        {
            List<SpreadReport> all = reportMap.Values.ToList();
            BidQty = all.Where(r => r.Side == 1).Sum(r => r.OrderQty);
            AskQty = all.Where(r => r.Side == 2).Sum(r => r.OrderQty);
        }
    }
}
