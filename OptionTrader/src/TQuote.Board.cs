using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;

namespace OptionTrader
{
    // The T-board's link to the strategy legs and its derived columns (leverage, premium rate, break-even chance,
    // held position), as the quote handler in TQuote.cs computes them for one row.
    public partial class TQuote
    {
        /// <summary>Adds a leg for the option with the side ("1" buy, "2" sell) to the strategy, or deletes it.</summary>
        private void AddDeleteOrder(OptionData optionData, string side, string action)
        {
            List<object> data = new List<object> { optionData, side };
            if (action == "Add")
                Func.SendMessage(this, MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_AddOrderToStrategyOrder");
            else
                Func.SendMessage(this, MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_DeleteOrder");
        }

        /// <summary>A leg check box of the strike grid (Tag "side,callput"): checking adds the leg, unchecking deletes
        /// it.</summary>
        private void LegCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            PriceData priceData = box != null ? box.DataContext as PriceData : null;
            if (priceData == null || box.Tag == null)
                return;
            string[] tag = box.Tag.ToString().Split(',');
            Dictionary<decimal, OptionData> options = tag[1] == "c" ? Common.dict_optionDatas_call : Common.dict_optionDatas_put;
            OptionData optionData;
            if (options.TryGetValue(priceData.Price, out optionData))
                AddDeleteOrder(optionData, tag[0], box.IsChecked == true ? "Add" : "Delete");
        }

        /// <summary>A marked leg locks the other side of the same option: a bought call cannot also be sold, and so on.
        /// In the template mode (scenario 1) the boxes stay as the templates set them.</summary>
        private void LockBuySell()
        {
            if (noDisableCheckBox || Common.scenarioType == (int)ScenarioType.Simulation)
                return;
            foreach (PriceData data in Common.priceDatas)
            {
                data.EnableBuyCall = !data.CheckSellCall;
                data.EnableSellCall = !data.CheckBuyCall;
                data.EnableBuyPut = !data.CheckSellPut;
                data.EnableSellPut = !data.CheckBuyPut;
            }
        }

        /// <summary>A template's legs go as one spread order when the template is a spread, else one by one.</summary>
        private void SetOrderType()
        {
            Common.newOrderType = Common.array_spread.Contains(Common.scenarioSelect) && Common.enable_spread_order ? 1 : 0;
        }

        /// <summary>Leverage (underlying / option price), real leverage (times |delta|) and premium rate of every row
        /// against the underlying's price.</summary>
        private void UpdateLeverageAndPremiumRate()
        {
            decimal underlying = Common.target_price_underlying;
            foreach (OptionData data in Common.optionDatasCall.Concat(Common.optionDatasPut).ToList())
            {
                decimal price, ask, delta;
                decimal.TryParse(data.TradingPrice, out price);
                decimal.TryParse(data.Ask, out ask);
                decimal.TryParse(data.Delta, out delta);
                decimal leverage = price * Common.point_value != 0 ? underlying / price : 0;
                data.Leverage = string.Format("{0:F2}", leverage);
                data.RealLeverage = string.Format("{0:F2}", leverage * Math.Abs(delta));
                decimal rate = 0;
                if (underlying != 0)
                    rate = IsCall(data) ? (data.StrikePrice + ask) / underlying - 1 : 1 - (data.StrikePrice - ask) / underlying;
                data.PremiumRate = string.Format("{0:F2}", rate * 100);
            }
        }

        /// <summary>The chance of every row ending past its break-even price (strike plus or minus the ask) by the
        /// selected days.</summary>
        private void UpdateBreakEvenRate()
        {
            foreach (OptionData data in Common.optionDatasCall.Concat(Common.optionDatasPut).ToList())
            {
                decimal ask;
                decimal.TryParse(data.Ask, out ask);
                bool call = IsCall(data);
                decimal breakEven = call ? data.StrikePrice + ask : data.StrikePrice - ask;
                List<double> prob = PLCommon.CalcProb(Common.select_left_day, new List<decimal> { breakEven });
                data.BreakEvenRate = string.Format("{0:F2}", (call ? prob[1] : prob[0]) * 100) + "%";
            }
        }

        /// <summary>The net position (long less short) the trade account and its group accounts hold in each row's
        /// option; one pass per burst of position updates.</summary>
        private void UpdatePositionValue(object state)
        {
            try
            {
                if (queue_UpdatePositionValue.Count == 0)
                    return;
                queue_UpdatePositionValue.Clear();
                if (timer_UpdatePositionValue != null)
                {
                    timer_UpdatePositionValue.Dispose();
                    timer_UpdatePositionValue = null;
                }
                Dictionary<string, int> positions = new Dictionary<string, int>();
                if (Common.m_trade_account != null)
                {
                    string key = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                    List<string> accounts = new List<string> { key };
                    List<string> group;
                    if (AccountSelector.accountGroupDetail.TryGetValue(key, out group))
                        accounts.AddRange(group);
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                        {
                            if (!accounts.Contains(pd.BrokerID + "-" + pd.Account))
                                continue;
                            int net;
                            positions.TryGetValue(pd.Symbol, out net);
                            positions[pd.Symbol] = net + pd.SumLongQty - pd.SumShortQty;
                        }
                    }
                }
                foreach (OptionData data in Common.optionDatasCall.Concat(Common.optionDatasPut).ToList())
                {
                    int net;
                    positions.TryGetValue(data.Symbol, out net);
                    data.Position = net;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static bool IsCall(OptionData data)
        {
            return data.CallPut != null && data.CallPut.ToLower().StartsWith("c");
        }
    }
}
