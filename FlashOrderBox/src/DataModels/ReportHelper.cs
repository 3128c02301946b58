/*
 * Keeps an in-memory index of order reports, grouping report keys into price buckets so that
 * per-price and per-side working quantities can be totalled. Add files a key the first time it is
 * seen under a limit-price bucket, a computed stop bucket, a trigger-price bucket or an OCO
 * reference group. It also records per-key prices so that RemoveByKey, RemoveByOrdID and the OCO
 * removal methods can later find and empty those same buckets. UpdateQty recomputes the side
 * totals across every key on demand. The removal paths write the surviving keyset into the
 * settings of FlashOrderBoxLite.Singleton.Symbol, so keyset must already be updated before each
 * save.
 */
#nullable enable
using FlashOrderBox.Views;
using Predefine.Domains;
using Predefine.Utilities;
using Prism.Ioc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;

namespace FlashOrderBox.DataModels
{
    public partial class ReportHelper
    {
        /// <summary>
        /// A single static logger shared by every ReportHelper instance.
        /// </summary>
        protected static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = TCoreAPI.Api.Logger("4233101f-8952-4c49-85d2-251e4bd96e1e");

        /// <summary>
        /// Limit-price index: each actual price maps to the set of report keys working at that
        /// price. GetBidQtyL and GetAskQtyL read it, and RemovePriceReportKey drops a bucket once
        /// its last key is removed.
        /// </summary>
        public readonly ConcurrentDictionary<decimal, HashSet<string>> priceMap = new ConcurrentDictionary<decimal, HashSet<string>>();
        /// <summary>
        /// 現價以上的停損單
        /// </summary>
        public readonly ConcurrentDictionary<decimal, HashSet<string>> stopPriceMap = new ConcurrentDictionary<decimal, HashSet<string>>();
        /// <summary>
        /// OCO虛擬單存放處
        /// </summary>
        public readonly ConcurrentDictionary<string, HashSet<string>> ocoPriceMap = new ConcurrentDictionary<string, HashSet<string>>();

        /// <summary>
        /// Per-key quantity change. In this code Add only ever stores 0 here, and UpdateQty reads
        /// it to adjust pending orders.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> changeQtyMap = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Order ID from the latest Add call for each key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> orderIDMap = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Per-key price as first reported. RemoveByKey uses it to find the order's bucket in
        /// priceMap.
        /// </summary>
        public readonly ConcurrentDictionary<string, decimal> actualPriceMap = new ConcurrentDictionary<string, decimal>();
        /// <summary>
        /// Stop bucket each key was filed under in stopPriceMap: the result of
        /// OrderUtility.CalculatePrice, not the raw reported price.
        /// </summary>
        public readonly ConcurrentDictionary<string, decimal> nonActualPriceMap = new ConcurrentDictionary<string, decimal>();
        /// <summary>
        /// Trigger price as passed to Add, stored even when it was not indexed into selectPriceMap.
        /// RemoveByKey then looks up that bucket, which is a no-op if no bucket exists.
        /// </summary>
        public readonly ConcurrentDictionary<string, decimal> triggerPriceMap = new ConcurrentDictionary<string, decimal>();

        /// <summary>
        /// Maps an order ID to a paired order ID. RemoveByOrdID uses the pair to remove matching
        /// keys on both sides.
        /// </summary>
        public readonly ConcurrentDictionary<string, string> contrastOrdIDMap = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Every key that Add has registered and no removal has yet dropped. Count reports its
        /// size, and the removal methods persist it through SaveKeySet.
        /// </summary>
        public HashSet<string> keyset = new HashSet<string>();
        public int BidQty { get; set; }
        public int AskQty { get; set; }
        public int BidQtyMatch { get; set; }
        public int BidQtyWork { get; set; }
        public int AskQtyMatch { get; set; }
        public int AskQtyWork { get; set; }
        public bool IsPendingQtyChange { get; private set; }

        public int Count => keyset.Count;

        /// <summary>
        /// Resets every per-key map, every price index, the keyset and the reports. Unlike the
        /// removal methods, it does not write the settings.
        /// </summary>
        public void Clear()
        {
            changeQtyMap.Clear();
            spentTimeMap.Clear();
            orderIDMap.Clear();
            actualPriceMap.Clear();
            nonActualPriceMap.Clear();
            triggerPriceMap.Clear();

            priceMap.Clear();
            stopPriceMap.Clear();
            ocoPriceMap.Clear();

            contrastOrdIDMap.Clear();

            keyset.Clear();
            ClearReports();
        }

        /// <summary>
        /// Sums leaves quantity of BUY keys in the limit bucket at this price; returns 0 when no
        /// bucket exists. For example, keys with buy 3, sell 2 and buy 1 at 100 give
        /// GetBidQtyL(100) = 4.
        /// </summary>
        public int GetBidQtyL(decimal price)
        {
            if (priceMap.TryGetValue(price, out var keys))
            {
                int qty = 0;
                foreach (var key in keys)
                {
                    if (GetSide(key) == Side.BUY)
                    {
                        qty += GetLeavesQty(key);
                    }
                }
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// Same as GetBidQtyL, but counts only SELL keys; the earlier example gives GetAskQtyL(100)
        /// = 2.
        /// </summary>
        public int GetAskQtyL(decimal price)
        {
            if (priceMap.TryGetValue(price, out var keys))
            {
                int qty = 0;
                foreach (var key in keys)
                {
                    if (GetSide(key) == Side.SELL)
                    {
                        qty += GetLeavesQty(key);
                    }
                }
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// Same summation as GetBidQtyL, but over the stop buckets in stopPriceMap, which are keyed
        /// by the computed stop price.
        /// </summary>
        public int GetBidQtyS(decimal price)
        {
            if (stopPriceMap.TryGetValue(price, out var keys))
            {
                int qty = 0;
                foreach (var key in keys)
                {
                    if (GetSide(key) == Side.BUY)
                    {
                        qty += GetLeavesQty(key);
                    }
                }
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// SELL-side counterpart of GetBidQtyS, over stopPriceMap.
        /// </summary>
        public int GetAskQtyS(decimal price)
        {
            if (stopPriceMap.TryGetValue(price, out var keys))
            {
                int qty = 0;
                foreach (var key in keys)
                {
                    if (GetSide(key) == Side.SELL)
                    {
                        qty += GetLeavesQty(key);
                    }
                }
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// 算出qty
        /// </summary>
        public void UpdateQty()
        {
            // All totals start from zero, so every call is a full recompute over keyset rather
            // than an incremental update.
            BidQty = 0;
            AskQty = 0;
            BidQtyMatch = 0;
            BidQtyWork = 0;
            AskQtyMatch = 0;
            AskQtyWork = 0;
            IsPendingQtyChange = false;

            foreach (var key in keyset)
            {
                var side = GetSide(key);
                var leavesqty = GetLeavesQty(key);
                var changeVal = 0;
                if (changeQtyMap.ContainsKey(key))
                {
                    changeVal = changeQtyMap[key];
                }
                var status = GetOrderStatus(key);
                // Any nonzero change on any key marks the whole book as having a pending quantity
                // change.
                if (changeVal != 0)
                {
                    IsPendingQtyChange = true;
                }

                if (side == Side.BUY && status != OrderStatusEnum.ORDER_Pending_Status)
                {
                    BidQty = BidQty + leavesqty;
                }
                else if (side == Side.SELL && status != OrderStatusEnum.ORDER_Pending_Status)
                {
                    AskQty = AskQty + leavesqty;
                }
                else if (status == OrderStatusEnum.ORDER_Pending_Status)
                {
                    // A pending order counts leaves plus change, unless they cancel to zero; then
                    // only leaves count. For example, leaves 5 with change -2 adds 3, while leaves
                    // 2 with change -2 adds 2.
                    if (leavesqty + changeVal != 0)
                    {
                        if (side == Side.BUY)
                        {
                            BidQty = BidQty + leavesqty + changeVal;
                        }
                        else
                        {
                            AskQty = AskQty + leavesqty + changeVal;
                        }
                    }
                    else
                    {
                        if (side == Side.BUY)
                        {
                            BidQty = BidQty + leavesqty;
                        }
                        else
                        {
                            AskQty = AskQty + leavesqty;
                        }
                    }
                }

                decimal price = GetPrice(key);
                // The settings are deserialized again for each key in the loop, so LastPrice is
                // reread every iteration.
                FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration setting = FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.DeserializeSetting(FlashOrderBoxLite.Singleton.Symbol);
                // Match and Work totals only include keys whose own price equals the last price.
                if (price == setting.LastPrice)
                {
                    // Same pending and change rule as the BidQty and AskQty branches above,
                    // applied to the match totals.
                    if (side == Side.BUY && status != OrderStatusEnum.ORDER_Pending_Status)
                    {
                        BidQtyMatch = BidQtyMatch + leavesqty;
                    }
                    else if (side == Side.SELL && status != OrderStatusEnum.ORDER_Pending_Status)
                    {
                        AskQtyMatch = AskQtyMatch + leavesqty;
                    }
                    else if (status == OrderStatusEnum.ORDER_Pending_Status)
                    {
                        if (leavesqty + changeVal != 0)
                        {
                            if (side == Side.BUY)
                            {
                                BidQtyMatch = BidQtyMatch + leavesqty + changeVal;
                            }
                            else
                            {
                                AskQtyMatch = AskQtyMatch + leavesqty + changeVal;
                            }
                        }
                        else
                        {
                            if (side == Side.BUY)
                            {
                                BidQtyMatch = BidQtyMatch + leavesqty;
                            }
                            else
                            {
                                AskQtyMatch = AskQtyMatch + leavesqty;
                            }
                        }
                    }

                    // Work totals only count keys that start with "Stop_"; the length check keeps
                    // Substring from throwing on keys shorter than five characters.
                    if (key.Length > 5)
                    {
                        if (key.Substring(0, 5) == "Stop_")
                        {
                            if (side == Side.BUY)
                            {
                                BidQtyWork = BidQtyWork + leavesqty;
                            }
                            else
                            {
                                AskQtyWork = AskQtyWork + leavesqty;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every key filed under this order ID. When a paired ID exists, it first removes
        /// each key of the paired order that has the same ClOrdID as the current key.
        /// </summary>
        public void RemoveByOrdID(string OrdID)
        {
            string contrastOrdID = "";
            if (contrastOrdIDMap.ContainsKey(OrdID))
            {
                contrastOrdID = contrastOrdIDMap[OrdID];
            }
            // True only when a pair entry exists and its value is not empty, so an empty paired ID
            // skips the pairing step.
            bool bContrastOrd = contrastOrdIDMap.ContainsKey(OrdID) && !string.IsNullOrEmpty(contrastOrdID);

            foreach (string key in GetSetting(FlashOrderBoxLite.Singleton.Symbol).GetOrdIDSet(OrdID))
            {
                if (bContrastOrd)
                {
                    // The paired key set is copied before the loop, which calls RemoveByKey on
                    // matching keys.
                    var tempKeyset = new HashSet<string>(GetSetting(FlashOrderBoxLite.Singleton.Symbol).GetOrdIDSet(contrastOrdID));
                    foreach (var tempkey in tempKeyset)
                    {
                        if (GetClOrdID(tempkey) == GetClOrdID(key))
                        {
                            RemoveByKey(tempkey);
                        }
                    }
                }
                RemoveByKey(key);
            }
        }

        /// <summary>
        /// Removes one key from every index it may be in. It uses the prices saved at Add time to
        /// reach the right bucket, because the bucket price cannot be derived from the key.
        /// </summary>
        public void RemoveByKey(string key)
        {
            GetSetting(FlashOrderBoxLite.Singleton.Symbol).RemoveByKey(key);
            if (changeQtyMap.ContainsKey(key))
            {
                changeQtyMap.TryRemove(key, out _);
            }
            if (spentTimeMap.ContainsKey(key))
            {
                spentTimeMap.TryRemove(key, out _);
            }
            if (orderIDMap.ContainsKey(key))
            {
                orderIDMap.TryRemove(key, out _);
            }

            // actualPriceMap holds the first price reported for the key, which is the price used
            // for the priceMap bucket.
            if (actualPriceMap.TryGetValue(key, out var actualPrice))
            {
                RemovePriceReportKey(priceMap, key, actualPrice);
            }
            // The stop bucket is found by its computed price; recalculating it from the raw price
            // here would need the side, time in force and symbol again.
            if (nonActualPriceMap.TryGetValue(key, out var nonActualPrice))
            {
                RemovePriceReportKey(stopPriceMap, key, nonActualPrice);
            }
            if (triggerPriceMap.TryGetValue(key, out var triggerPrice))
            {
                RemovePriceReportKey(selectPriceMap, key, triggerPrice);
            }

            // The price records are dropped only after the bucket lookups above have used them.
            actualPriceMap.TryRemove(key, out _);
            nonActualPriceMap.TryRemove(key, out _);
            triggerPriceMap.TryRemove(key, out _);

            // RemoveOCOByKey finds the OCO reference whose set holds the key. It also saves
            // settings when its default flag is true.
            RemoveOCOByKey(key);

            // keyset changes before the save below, so the persisted set no longer contains this
            // key.
            keyset.Remove(key);

            FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration setting = FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.DeserializeSetting(FlashOrderBoxLite.Singleton.Symbol);
            // When the symbol has no settings, the in-memory removal still stands and nothing is
            // written.
            if (setting != null)
            {
                setting.OrderBoook.SaveKeySet(keyset.ToList());
                FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.SerializeSetting(setting);
            }
        }

        /// <summary>
        /// Removes every key grouped under an OCO reference and drops them from keyset. It saves
        /// the settings at most once, and only when asked.
        /// </summary>
        public void RemoveOCO(string OCO, bool UpdateSettingJson = false)
        {
            //OCORef
            if (ocoPriceMap.TryGetValue(OCO, out var data))
            {
                //虛擬
                foreach (var key in data.ToList())
                {
                    // Passing false stops a settings save for each key. The ToList copy is needed
                    // because RemoveOCOByKey removes the key from this same set, and changing a
                    // HashSet while enumerating it throws.
                    RemoveOCOByKey(key, false);
                    keyset.Remove(key);
                }
            }

            if (UpdateSettingJson)
            {
                FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration setting = FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.DeserializeSetting(FlashOrderBoxLite.Singleton.Symbol);
                if (setting != null)
                {
                    setting.OrderBoook.SaveKeySet(keyset.ToList());
                    FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.SerializeSetting(setting);
                }
            }
        }

        /// <summary>
        /// Scans all OCO groups linearly for the first set holding the key, removes it, and drops
        /// the group once it is empty.
        /// </summary>
        public void RemoveOCOByKey(string oco, bool UpdateSettingJson = true)
        {
            // When no set contains the key, FirstOrDefault returns a default pair whose Key is
            // null, so the removal is skipped.
            string? ocoRef = ocoPriceMap.FirstOrDefault(p => p.Value.Contains(oco)).Key;
            if (ocoRef != null && ocoPriceMap.TryGetValue(ocoRef, out var symbol_data))
            {
                symbol_data.Remove(oco);

                if (symbol_data.Count == 0)
                {
                    ocoPriceMap.TryRemove(ocoRef, out _);
                }
            }
            // The save runs whether or not the key was found.
            if (UpdateSettingJson)
            {
                FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration setting = FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.DeserializeSetting(FlashOrderBoxLite.Singleton.Symbol);
                if (setting != null)
                {
                    setting.OrderBoook.SaveKeySet(keyset.ToList());
                    FlashOrderBox.Settings.FlashOrderBoxLiteConfiguration.SerializeSetting(setting);
                }
            }
        }

        /// <summary>
        /// Removes the key from one price bucket and deletes the bucket once it is empty, so the
        /// quantity getters see no bucket and return 0.
        /// </summary>
        static void RemovePriceReportKey(ConcurrentDictionary<decimal, HashSet<string>> map, string key, decimal price)
        {
            if (map.TryGetValue(price, out HashSet<string>? keys))
            {
                keys.Remove(key);
                if (keys.Count == 0)
                {
                    map.TryRemove(price, out _);
                }
            }
        }

        /// <summary>
        /// Registers a report. Indexing into the price maps happens only the first time a key is
        /// seen, but every call refreshes the per-key maps and calls SetOrder. stopTriggerPrice
        /// defaults to (decimal)long.MinValue when the caller passes none.
        /// </summary>
        public void Add(string key, decimal price, int qty, int leavesqty, int accumQty, decimal avgPrice, DateTime spentTime,
            string brokerid, string account, string symbol, Side side, OrderStatusEnum orderstatus, TimeInForce TIFOption,
            DateTime date_expire, string clordid, string orderid, string ocotype, string ocoref, string executetype, DateTime orderDate,
            string reportID = "", bool bRemoveAndInsert = false, decimal stopTriggerPrice = (decimal)long.MinValue)
        {
            if (!keyset.Contains(key))
            {
                keyset.Add(key);
                decimal nonActualPrice;
                // A non-pending report is indexed as it stands. The pending branch below repeats
                // the same filing, but only for positive leaves quantity.
                if (orderstatus != OrderStatusEnum.ORDER_Pending_Status)
                {
                    // OCO type "2" keys go only into their OCO group, never into a price bucket,
                    // and only when the reference is not empty.
                    if (ocotype == "2")
                    {
                        string OCORef = ocoref;
                        if (string.IsNullOrEmpty(OCORef) == false)
                        {
                            if (!ocoPriceMap.ContainsKey(OCORef))
                            {
                                ocoPriceMap[OCORef] = new HashSet<string>();
                            }
                            ocoPriceMap[OCORef].Add(key);
                        }
                    }
                    else
                    {
                        // Util.IsActual and Util.IsNonActual decide which index a price goes to; a
                        // price that passes neither is filed in no bucket.
                        if (Util.IsActual(price))
                        {
                            if (!priceMap.ContainsKey(price))
                            {
                                priceMap[price] = new HashSet<string>();
                            }
                            priceMap[price].Add(key);
                        }
                        else if (Util.IsNonActual(price))
                        {
                            // The stop bucket price depends on side, time in force and symbol.
                            // That is why it is stored in nonActualPriceMap for RemoveByKey to use
                            // later.
                            nonActualPrice = Predefine.OrderUtility.CalculatePrice(Side.BUY == side, price, TIFOption, symbol);
                            if (!stopPriceMap.ContainsKey(nonActualPrice))
                            {
                                stopPriceMap[nonActualPrice] = new HashSet<string>();
                            }
                            stopPriceMap[nonActualPrice].Add(key);
                            nonActualPriceMap[key] = nonActualPrice;
                        }

                        // The trigger index is independent of the price branch above, so a key can
                        // sit in both a price bucket and a trigger bucket.
                        if (Util.IsActual(stopTriggerPrice))
                        {
                            if (!selectPriceMap.ContainsKey(stopTriggerPrice))
                            {
                                selectPriceMap[stopTriggerPrice] = new HashSet<string>();
                            }
                            selectPriceMap[stopTriggerPrice].Add(key);
                        }
                    }
                    // Recorded for both OCO and non-OCO keys, so RemoveByKey can check
                    // selectPriceMap for either.
                    triggerPriceMap[key] = stopTriggerPrice;
                }
                else
                {
                    if (ocotype == "2")
                    {
                        // A pending report with no leaves quantity is still added to keyset and
                        // triggerPriceMap, but it gets no bucket or group.
                        if (leavesqty > 0)
                        {
                            string OCORef = ocoref;
                            if (string.IsNullOrEmpty(OCORef) == false)
                            {
                                if (!ocoPriceMap.ContainsKey(OCORef))
                                {
                                    ocoPriceMap[OCORef] = new HashSet<string>();
                                }
                                ocoPriceMap[OCORef].Add(key);
                            }
                        }
                    }
                    else
                    {
                        if (Util.IsActual(price))
                        {
                            if (leavesqty > 0)
                            {
                                if (!priceMap.ContainsKey(price))
                                {
                                    priceMap[price] = new HashSet<string>();
                                }
                                priceMap[price].Add(key);
                            }
                        }
                        else if (Util.IsNonActual(price))
                        {
                            if (leavesqty > 0)
                            {
                                nonActualPrice = Predefine.OrderUtility.CalculatePrice(Side.BUY == side, price, TIFOption, symbol);
                                if (!stopPriceMap.ContainsKey(nonActualPrice))
                                {
                                    stopPriceMap[nonActualPrice] = new HashSet<string>();
                                }
                                stopPriceMap[nonActualPrice].Add(key);
                                nonActualPriceMap[key] = nonActualPrice;
                            }
                        }

                        if (Util.IsActual(stopTriggerPrice))
                        {
                            if (leavesqty > 0)
                            {
                                if (!selectPriceMap.ContainsKey(stopTriggerPrice))
                                {
                                    selectPriceMap[stopTriggerPrice] = new HashSet<string>();
                                }
                                selectPriceMap[stopTriggerPrice].Add(key);
                            }
                        }
                    }
                    triggerPriceMap[key] = stopTriggerPrice;
                }
            }

            // Kept from the first report, so removal finds the bucket the key was indexed under.
            actualPriceMap.TryAdd(key, price);

            // The change quantity is reset to 0 on every report for the key, including repeat
            // reports.
            changeQtyMap[key] = 0;
            spentTimeMap[key] = spentTime;
            orderIDMap[key] = orderid;

            SetOrder(key, brokerid, account, symbol, side, orderstatus, price, qty, leavesqty, accumQty, avgPrice, spentTime,
            TIFOption, date_expire, clordid, orderid, ocotype, ocoref, executetype, orderDate, reportID, stopTriggerPrice);
        }
    }

}
