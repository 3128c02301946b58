/*
 * Handles the strategy grid's add-target button, scenario switching, the position column and the
 * startup of the quote connections. All of this works on shared static state in Common
 * (orderDatas, scenarioType, target symbols and quotes) and on the button flags in
 * StrategyOrder.sodata. The add-target handler first switches to scenario type 2 through
 * ChangeScenarioType. It then either raises the quantity of an existing flat target leg, or builds
 * a new leg from Common.target quotes and trade preferences and passes it to AddOrder and
 * ReSendOrder. ChangeScenarioType sets which buttons are enabled, which grid columns show and
 * which framework messages go out. Collection changes on the legs keep the position column and the
 * Greeks totals in step.
 */
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;
using Order;
using PositionData = Order.PositionData;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        #region 增加部位按鈕（目標部位）

        private void btn_AddTarget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switching to scenario type 2 happens before any leg is touched, so buttons and
                // columns are already in target mode. This holds even on the early return below.
                Common.scenarioType = 2;
                ChangeScenarioType();
                int targetIndex = -1;
                foreach (OrderData leg in Common.orderDatas)
                {
                    // The target symbol is the underlying when it starts with "TC.S." and the
                    // future otherwise. IsCFFEX always forces the future. The choice is recomputed
                    // each iteration but is the same every time.
                    string targetSymbol = "";
                    if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        targetSymbol = Common.target_symbol_underlying;
                    }
                    else
                    {
                        targetSymbol = Common.target_symbol_future;
                    }
                    if (Common.IsCFFEX)
                    {
                        targetSymbol = Common.target_symbol_future;
                    }
                    // Only a leg with the target symbol and a zero Position matches. A leg that
                    // already holds a position leads to the new-leg path instead.
                    if (leg.Symbol == targetSymbol && leg.Position == 0)
                    {
                        targetIndex = Common.orderDatas.IndexOf(leg);
                        break;
                    }
                }
                if (targetIndex == -1)
                {
                    string deltashow = "";
                    // On that one system, delta is the ratio of the point values: 200 / 50 with
                    // frac_Delta 2 gives "4.00". Every other system shows 1, such as "1.00".
                    if (Common.TCSystemName == "GALAXY")
                    {
                        deltashow = string.Format("{0:F" + Common.frac_Delta + "}", Common.target_point_value / Common.point_value);
                    }
                    else
                    {
                        deltashow = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                    }
                    OrderData orderData = null;
                    string legSymbol = "";
                    if (Common.IsCFFEX)
                    {
                        legSymbol = Common.target_symbol_future;
                        // With a future month shift, no leg is added on this path, although the
                        // scenario type has already changed.
                        if (Common.futureMonthShift)
                        {
                            return;
                        }
                        orderData = new OrderData(legSymbol, TCoreAPI.Util.GetProductShowName(legSymbol),
                            "", 1, Common.target.TradingPrice_Future, "", decimal.Zero, "", "", Common.target.EndDate_Future,
                            "－", "－", "－", deltashow, "－", "－", "－", Common.target.BestBuyPrice_Future,
                            Common.target.BestSellPrice_Future, Common.target.TradingPrice_Future, 0, 0, 0,
                            Common.target.ReferencePrice_Future, true, "", "－", "－", 0);
                    }
                    else
                    {
                        if (Common.target_symbol_underlying.StartsWith("TC.S."))
                        {
                            legSymbol = Common.target_symbol_underlying;
                            // An underlying leg takes the underlying's quotes but still uses the
                            // future's end date.
                            orderData = new OrderData(legSymbol, TCoreAPI.Util.GetProductShowName(legSymbol),
                            "", 1, Common.target.TradingPrice_Underlying, "", decimal.Zero, "", "", Common.target.EndDate_Future,
                            "－", "－", "－", deltashow, "－", "－", "－", Common.target.BestBuyPrice_Underlying,
                            Common.target.BestSellPrice_Underlying, Common.target.TradingPrice_Underlying, 0, 0, 0,
                            Common.target.ReferencePrice_Underlying, true, "", "－", "－", 0);
                        }
                        else
                        {
                            legSymbol = Common.target_symbol_future;
                            orderData = new OrderData(legSymbol, TCoreAPI.Util.GetProductShowName(legSymbol),
                            "", 1, Common.target.TradingPrice_Future, "", decimal.Zero, "", "", Common.target.EndDate_Future,
                            "－", "－", "－", deltashow, "－", "－", "－", Common.target.BestBuyPrice_Future,
                            Common.target.BestSellPrice_Future, Common.target.TradingPrice_Future, 0, 0, 0,
                            Common.target.ReferencePrice_Future, true, "", "－", "－", 0);
                        }
                    }
                    // The leg keeps a reference to itself in dataobj.
                    orderData.dataobj = orderData;
                    string PRICE = TCoreAPI.Util.GetTradePreferenceSetting(legSymbol).PRICE;
                    // The preference code maps to OrderType2 as "1"→2, "2"→1, "3"→3 and "0"→4. Any
                    // other code leaves OrderType2 as the constructor set it.
                    switch (PRICE)
                    {
                        case "1":
                            orderData.OrderType2 = 2;
                            break;
                        case "2":
                            orderData.OrderType2 = 1;
                            break;
                        case "3":
                            orderData.OrderType2 = 3;
                            break;
                        case "0":
                            orderData.OrderType2 = 4;
                            break;
                    }
                    // The order quantity and the quantity step both come from the symbol's trade
                    // preferences.
                    orderData.Qty = TCoreAPI.Util.GetTradePreferenceSetting(legSymbol).ORDER_QTY;
                    orderData.QtyIncrement = TCoreAPI.Util.GetTradePreferenceSetting(legSymbol).CHANGE_QTY;
                    bool alreadyListed = false;
                    // Every listed leg with the same symbol, such as one already holding a
                    // position, gets the preference quantity added, so the symbol is not listed
                    // twice.
                    foreach (OrderData existing in Common.orderDatas)
                    {
                        if (existing.Symbol == orderData.Symbol)
                        {
                            alreadyListed = true;
                            existing.Qty += orderData.Qty;
                        }
                    }
                    if (!alreadyListed)
                    {
                        // Only a new leg gets its order type from OrderType2, its shown price and
                        // a TimeInForce of 1. It is added under the collection lock and then
                        // subscribed for quotes.
                        orderData.ChangeOrderTypeByOrderType2();
                        orderData.SetShowPrice(true, true);
                        orderData.TimeInForce = 1;
                        lock (Common.orderDatas)
                        {
                            Common.orderDatas.Add(orderData);
                        }
                        SubSymbol(orderData);
                        // The stored parameter string is reset to empty whenever a leg is added.
                        PricePLList.oldparam = string.Empty;
                    }
                    // Every leg's GreeksList is cleared and logged, even when only a quantity was
                    // merged.
                    foreach (OrderData od in Common.orderDatas)
                    {
                        od.GreeksList = null;
                        Func.SystemLogger(LogStatus.Debug, this, new string[]
                        {
                            "[btn_AddTarget_Click] 清除 GreeksList " + od.Symbol
                        });
                    }
                    // AddOrder receives the leg followed by the values "1" and 1, and ReSendOrder
                    // then runs. This happens on both the merged and the added path.
                    List<object> list = new List<object>();
                    list.Add(orderData);
                    list.Add("1");
                    list.Add(1);
                    AddOrder(list);
                    ReSendOrder();
                }
                else
                {
                    // An existing flat target leg grows by its step: Qty 2 with QtyIncrement 1
                    // becomes 3.
                    Common.orderDatas[targetIndex].Qty += Common.orderDatas[targetIndex].QtyIncrement;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at Info level with their stack trace and are not rethrown.
                Func.SystemLogger(LogStatus.Info, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        #endregion
        #region Position 欄位顯示隱藏（是否有部位）

        private void UpdatePositionColumnVisibility()
        {
            try
            {
                bool hasPosition = false;
                // The column shows if any leg has a nonzero Position, positive or negative.
                foreach (OrderData leg in Common.orderDatas)
                {
                    if (leg.Position != 0)
                    {
                        hasPosition = true;
                        break;
                    }
                }
                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                {
                    // The column is found by matching its header against a resource text, and the
                    // loop stops at the first match.
                    if (myDataGrid.Columns[i].Header != null && myDataGrid.Columns[i].Header.ToString() == Func.GetResource("OptionTrader.k03022", "").ToString())
                    {
                        if (hasPosition)
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Visible;

                        }
                        else
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                }
                // ShowHidePriceColumn runs after this, so its settings apply last.
                ShowHidePriceColumn();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// This fires only when legs are added, removed or replaced, not when Qty or Position
        /// changes on an existing leg.
        /// </summary>
        private void orderDatas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePositionColumnVisibility();
            UpdateGreeksTotal();
        }

        #endregion
        #region 切換顯示部位與目標部位

        private void ChangeScenarioType()
        {
            try
            {
                // m_scenarioType mirrors the shared Common.scenarioType, so the caller must set
                // Common.scenarioType first.
                this.m_scenarioType = Common.scenarioType;
                if (Common.scenarioType == 1)
                {
                    // Scenario type 1 disables the target, flip and add-position buttons and
                    // broadcasts "0" to turn analysis off for all orders.
                    StrategyOrder.sodata.AddTargetButtonEnable = false;
                    StrategyOrder.sodata.FlipButtonEnable = false;
                    StrategyOrder.sodata.AddPositionButtonEnable = false;
                    ChangePositionEnableAnalysis();
                    Func.SendMessage(this, MessageType.Port, "0", "OrderManager_EnableAnalysisAll");
                    for (int i = 0; i < this.myDataGrid.Columns.Count; i++)
                    {
                        // Column 10 is never changed here. The eight delta, gamma, theta and vega
                        // columns are also left as they are, and their visibility is handled
                        // elsewhere.
                        if (i != 10)
                        {
                            // Type 1 hides columns 0, 4, 8, 15, 17 and 18 and shows the rest.
                            if (i == 0 || i == 4 || i == 15 || i == 18 || i == 8 || i == 17)
                            {
                                this.myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                            }
                            else if (this.myDataGrid.Columns[i] != this.col_delta1 && this.myDataGrid.Columns[i] != this.col_gamma1 && this.myDataGrid.Columns[i] != this.col_theta1 && this.myDataGrid.Columns[i] != this.col_vega1 && this.myDataGrid.Columns[i] != this.col_delta2 && this.myDataGrid.Columns[i] != this.col_gamma2 && this.myDataGrid.Columns[i] != this.col_theta2 && this.myDataGrid.Columns[i] != this.col_vega2)
                            {
                                this.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                            }
                        }
                    }
                    // The price column is set after the loop so that its rule overrides the loop's
                    // setting.
                    this.ShowHidePriceColumn();
                    // Buy/sell and scenario messages go out only when this instance registers for
                    // messages.
                    if (this.m_registerMessage)
                    {
                        Func.SendMessage(this, MessageType.Port, "", "OptionTrader_DisableBuySell");
                        Func.SendMessage(this, MessageType.Port, StrategyOrder.scenarioSelect.ToString(), "OptionTrader_SelectScenario");
                    }
                }
                else
                {
                    // If neither condition holds, AddTargetButtonEnable keeps its previous value.
                    if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        StrategyOrder.sodata.AddTargetButtonEnable = true;
                    }
                    else if (!Common.futureMonthShift)
                    {
                        StrategyOrder.sodata.AddTargetButtonEnable = true;
                    }
                    StrategyOrder.sodata.FlipButtonEnable = true;
                    StrategyOrder.sodata.AddPositionButtonEnable = true;
                    StrategyOrder.sodata.AnalysisButtonEnable = true;
                    // The lock and the ToList snapshot let the loop mark positions while other
                    // code changes the list. Positions are only set to enabled here and are never
                    // disabled.
                    lock (Order.Common.positionDatas)
                    {
                        foreach (PositionData position in Order.Common.positionDatas.ToList<PositionData>())
                        {
                            // A position is marked when its symbol is subscribed, or when it is
                            // the underlying and there is no future month shift.
                            if (Common.list_sub_symbols.Contains(position.Symbol) || (!Common.futureMonthShift && Common.target_symbol_underlying == position.Symbol))
                            {
                                position.EnableAnalysis = true;
                            }
                        }
                    }
                    Func.SendMessage(this, MessageType.Port, "1", "OrderManager_EnableAnalysisAll");
                    for (int j = 0; j < this.myDataGrid.Columns.Count; j++)
                    {
                        if (j != 10)
                        {
                            // The other scenario hides columns 5, 8, 16, 17 and 18 instead, so
                            // columns 0, 4 and 15 show again.
                            if (j == 5 || j == 16 || j == 18 || j == 8 || j == 17)
                            {
                                this.myDataGrid.Columns[j].Visibility = Visibility.Collapsed;
                            }
                            else if (this.myDataGrid.Columns[j] != this.col_delta1 && this.myDataGrid.Columns[j] != this.col_gamma1 && this.myDataGrid.Columns[j] != this.col_theta1 && this.myDataGrid.Columns[j] != this.col_vega1 && this.myDataGrid.Columns[j] != this.col_delta2 && this.myDataGrid.Columns[j] != this.col_gamma2 && this.myDataGrid.Columns[j] != this.col_theta2 && this.myDataGrid.Columns[j] != this.col_vega2)
                            {
                                this.myDataGrid.Columns[j].Visibility = Visibility.Visible;
                            }
                        }
                    }
                    this.ShowHidePriceColumn();
                    if (this.m_registerMessage)
                    {
                        Func.SendMessage(this, MessageType.Port, "", "OptionTrader_EnableBuySell");
                        Func.SendMessage(this, MessageType.Port, StrategyOrder.scenarioSelect.ToString(), "OptionTrader_DisableSelectScenario");
                    }
                }
                bool hasPosition = false;
                foreach (OrderData leg in Common.orderDatas)
                {
                    if (leg.Position != 0)
                    {
                        hasPosition = true;
                        break;
                    }
                }
                // Column 12 is set last, after both branches, so the position rule wins over the
                // loops.
                if (hasPosition)
                {
                    this.myDataGrid.Columns[12].Visibility = Visibility.Visible;
                }
                else
                {
                    this.myDataGrid.Columns[12].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        #endregion

        private void StrategyOrder_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The analysis button appears only when the app property is "1"; a missing
                // property counts as "0".
                if (Func.GetAppCommonProperty("StrategyAnalysis", "0").ToString() == "1")
                {
                    this.btn_Analysis.Visibility = Visibility.Visible;
                }
                if (this.m_registerMessage)
                {
                    // QuoteAPI is fetched on a background thread, so it can still be null just
                    // after this method returns.
                    if (StrategyOrder.QuoteAPI == null)
                    {
                        new Thread(delegate ()
                        {
                            StrategyOrder.QuoteAPI = Common.GetQuoteAPI();
                        }).Start();
                    }
                    if (StrategyOrder.QuoteAdvAPI == null)
                    {
                        // QuoteAdvAPI is assigned at once, then assigned again by a background
                        // thread.
                        StrategyOrder.QuoteAdvAPI = Common.GetQuoteAdvAPI();
                        new Thread(delegate ()
                        {
                            StrategyOrder.QuoteAdvAPI = Common.GetQuoteAdvAPI();
                        }).Start();
                    }
                }
                else
                {
                    // A non-registering instance hides both buttons even when the property enabled
                    // analysis above.
                    this.btn_Analysis.Visibility = Visibility.Collapsed;
                    this.btn_NewOrder.Visibility = Visibility.Collapsed;
                }
                // The Greeks column type is set on every load, whichever branch ran.
                this.SetGreeksColumnType();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        private void QuoteAdvAPI_OnGreeksListUpadte(string GreeksList)
        {
        }

        private void QuoteAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2 && MsgCode != 0)
                {
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2 && MsgCode != 0)
                {
                    // The three topics are subscribed only for MsgType 2 with MsgCode 1. Every
                    // other combination is ignored.
                    if (MsgCode == 1)
                    {
                        StrategyOrder.QuoteAPI.TopicSub("RETURN_USEDMARGIN");
                        StrategyOrder.QuoteAPI.TopicSub("App_ShortDollarGreeks");
                        StrategyOrder.QuoteAPI.TopicSub("App_MarginIsInteger");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }
    }
}
