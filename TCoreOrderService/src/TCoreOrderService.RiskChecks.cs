using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService
    {
        /// <summary>Raw prices, greeks and amounts of the trade API are scaled by 10^10.</summary>
        private const decimal _tenBillion = 10000000000m;

        /// <summary>
        /// Creates the trade API, hooks its events to the service's handlers, builds the report queues and
        /// connects (Connect sends the service key).
        /// </summary>
        private void Init()
        {
            _tradeApi = new CTCTradeAPIEx();
            _tradeApi.OnCommandMsg += TradeAPI_OnCommandMsg;
            _tradeApi.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            _tradeApi.OnExecutionReport += TradeAPI_OnExecutionReport;
            _tradeApi.OnFilledReport += TradeAPI_OnFilledReport;
            _tradeApi.OnReportReset += TradeAPI_OnReportReset;
            _tradeApi.OnSetTopic += TradeApi_OnSetTopic;
            _tradeAdvAPI = GetTradeAdvAPI();
            _tradeAdvAPI.OnCommandMsg += TradeAdvAPI_OnCommandMsg;
            FeedReportReset(_serviceGUID);
            Connect(_tradeApi);
        }

        /// <summary>An implied volatility (scaled by 10^10) as display text, the quote service's rule: type 1 in percent when IVDisplayType is 0, type 3 divided by 100 when IVDisplayType is 1.</summary>
        private string IVConvertToDisplay(int nType, long lng, int frac)
        {
            if (lng == long.MinValue) return "-";
            decimal value = lng / _tenBillion;
            if (nType == 1 && _gobalSetting.IVDisplayType == 0) value *= 100;
            if (nType == 3 && _gobalSetting.IVDisplayType == 1) value /= 100;
            return Math.Round(value, frac, MidpointRounding.AwayFromZero).ToString("F" + frac);
        }

        #region Risk Management
        /// <summary>
        /// The price band around a reference price: the wider of the product's percentage band and its band of
        /// ticks (global settings BreakRefPercent and BreakRefMultiple, by product type, the third part of the
        /// symbol). Without a band for the product the limits are decimal.MaxValue and 0.
        /// </summary>
        public void GetBreakRefUpDownPrice(string symbol, decimal price, decimal breakReferencePrice, out decimal upPrice, out decimal downPrice)
        {
            upPrice = decimal.MaxValue;
            downPrice = 0;
            decimal.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("2", symbol), out decimal tickSize);
            string[] parts = symbol.Split('.');
            if (tickSize <= 0 || parts.Length < 3 || _gobalSetting == null) return;
            if (_gobalSetting.BreakRefMultiple.TryGetValue(parts[2], out int multiple)
                && _gobalSetting.BreakRefPercent.TryGetValue(parts[2], out decimal percent) && percent < 1)
            {
                upPrice = Math.Max(breakReferencePrice * (1 + percent), breakReferencePrice + tickSize * multiple);
                downPrice = Math.Max(0, Math.Min(breakReferencePrice * (1 - percent), breakReferencePrice - tickSize * multiple));
            }
        }

        /// <summary>True when a buy is priced above the band of the reference price, or a sell below it.</summary>
        public bool CheckBreakRefPrice(string symbol, decimal price, decimal referencePrice, Int32 side)
        {
            GetBreakRefUpDownPrice(symbol, price, referencePrice, out decimal upPrice, out decimal downPrice);
            return side == (int)BSType.Buy ? price > upPrice : price < downPrice;
        }

        /// <summary>True when the order price lies outside the band around the market: the mid price, else the last trade, else the break reference price.</summary>
        public bool CheckOrderPriceShift(string broker_acc, string symbol, Int32 side, decimal price, decimal tradingPrice, decimal bid, decimal ask, decimal mid, decimal breakPrice)
        {
            decimal market = mid > 0 ? mid : tradingPrice > 0 ? tradingPrice : breakPrice;
            return market > 0 && CheckBreakRefPrice(symbol, price, market, side);
        }

        /// <summary>
        /// A spread's position from its legs ("symbol,brokerId-accountId,legQty", a sell leg with a negative
        /// quantity): [0] spreads held bought (each buy leg long, each sell leg short, in whole legs),
        /// [1] spreads held sold, [2] the legs' P&amp;L, [3] their today's P&amp;L, [4] their margin.
        /// </summary>
        public List<decimal> CalcSpreadPositionQty(List<string> list_symbol_accountKey)
        {
            decimal buySell = decimal.MaxValue, sellBuy = decimal.MaxValue, pnl = 0, pnl2 = 0, margin = 0;
            foreach (string leg in list_symbol_accountKey)
            {
                string[] parts = leg.Split(',');
                decimal ratio = parts.Length > 2 && decimal.TryParse(parts[2], out decimal q) && q != 0 ? q : 1;
                long longQty = 0, shortQty = 0;
                foreach (Position pos in _positions.Values.SelectMany(map => map.Values.ToList()).ToList())
                {
                    if (pos.Symbol != parts[0] || pos.BrokerID + "-" + pos.AccountID != parts[1]) continue;
                    longQty += pos.SumLongQty;
                    shortQty += pos.SumShortQty;
                    pnl += pos.PnL;
                    pnl2 += pos.TdBSPnL;
                    margin += pos.UsedMargin;
                }
                buySell = Math.Min(buySell, Math.Floor((ratio > 0 ? longQty : shortQty) / Math.Abs(ratio)));
                sellBuy = Math.Min(sellBuy, Math.Floor((ratio > 0 ? shortQty : longQty) / Math.Abs(ratio)));
            }
            if (list_symbol_accountKey.Count == 0) buySell = sellBuy = 0;
            return new List<decimal> { buySell, sellBuy, pnl, pnl2, margin };
        }
        #endregion
    }
}
