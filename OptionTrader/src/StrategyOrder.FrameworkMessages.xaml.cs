/*
 * Routes framework messages to the strategy-order panel, picking the handler from the text of
 * Group. A switch covers account and exchange changes, margin and Greek refreshes, the order box
 * dialog, deletes, resends and position analysis. A following if/else chain covers product
 * changes, position updates, adding a strategy, resends and filtering. Most handlers share the
 * same order of steps: unsubscribe the rows in Common.orderDatas, change the collection with
 * orderDatas_CollectionChanged detached, subscribe the remaining rows again, then call
 * ReSendOrder. Any exception is logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Order;
using System.Windows.Markup;
using I4Framework;
using TCoreAPI;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// MsgData is read differently for each Group value, so each branch casts or
        /// pattern-matches it to the shape its sender supplies. After the switch, Group is tested
        /// again by the if/else chain; only the groups named there run a second handler.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Any exception from any branch, including failed int.Parse or decimal.Parse calls,
            // bad casts and short arrays, ends in the catch below and is only logged.
            try
            {
                // If Group is null, ToString throws here and the catch logs it.
                switch (Group.ToString())
                {
                    case "OptionTrader_ChangeAccount":
                        // On an account change every row is unsubscribed and then subscribed
                        // again. PricePLList.oldparam is emptied on each pass, so the next margin
                        // comparison does not reuse the old parameters.
                        foreach (OrderData item in Common.orderDatas)
                        {
                            UnSubSymbol(item);
                            SubSymbol(item);
                            //保證金差異
                            PricePLList.oldparam = string.Empty;
                            //商品計算試算表
                            UnSubCustomGreeks(item.Symbol, item.Side);
                            //重置有些下單種類有用OrderType2判斷互斥時的問題
                            item.ChangeOrderTypeByOrderType2();
                        }
                        break;
                    // Common.IsSSE selects between two sets of resource keys for the detla, gamma
                    // and vega labels and the add-target button text. The second argument of
                    // Func.GetResource is the text used for the button when no resource is found.
                    case "OptionTrader_OrderChangeExchage":
                        if (Common.IsSSE)
                        {
                            //商品計算試算表
                            detla = Func.GetResource("OptionTrader.k03172", "").ToString();
                            gamma = Func.GetResource("OptionTrader.k03182", "").ToString();
                            vega = Func.GetResource("OptionTrader.k03202", "").ToString();

                            btn_AddTarget.Content = Func.GetResource("OptionTrader.k03291", "加入标的").ToString();
                        }
                        else
                        {
                            //商品計算試算表
                            detla = Func.GetResource("OptionTrader.k03171", "").ToString();
                            gamma = Func.GetResource("OptionTrader.k03181", "").ToString();
                            vega = Func.GetResource("OptionTrader.k03201", "").ToString();
                            btn_AddTarget.Content = Func.GetResource("OptionTrader.k0329", "加入标的期货").ToString();
                        }
                        break;
                    case "OptionTrader_UpdatePointAndMargin":
                        // Margin and points are updated before the Greek totals are summed again.
                        UpdatePointAndMargin();
                        UpdateGreeksTotal();
                        break;
                    case "OptionTrader_ShowHidePriceColumn":
                        ShowHidePriceColumn();
                        break;
                    case "OptionTrader_ChangeScenarioType":
                        ChangeScenarioType();
                        break;
                    case "LastFiveOrderBox_ShowOptionOrderBox":
                        // MsgData is expected to be a list whose first entry is a
                        // TCoreAPI.DataObject, followed by the side, symbol, time-in-force and
                        // position-effect values as text. Any other MsgData shape skips this case.
                        if (MsgData is List<object> list_data)
                        {
                            TCoreAPI.DataObject value = list_data[0] as TCoreAPI.DataObject;
                            string Side = list_data[1].ToString();
                            string Symbol = list_data[2].ToString();
                            string TimeInForce = list_data[3].ToString();
                            string PositionEffect = list_data[4].ToString();

                            // The dialog window is given the main window's icon and made its
                            // owner, so ShowDialog below opens it modally over the main window.
                            OptionOrderBoxWindow w = new OptionOrderBoxWindow();
                            w.Icon = Application.Current.MainWindow.Icon;
                            OptionOrderBox content = new OptionOrderBox(0);
                            w.Content = content;
                            w.Owner = Application.Current.MainWindow;

                            string frac = "";
                            // For GALAXY the value is the ratio target_point_value / point_value,
                            // written with frac_Delta decimals; for example, 50 / 10 with
                            // frac_Delta 2 gives "5.00". In every other case it is 1 with the same
                            // format, "1.00" for frac_Delta 2.
                            if (Common.TCSystemName == "GALAXY")
                            {
                                frac = string.Format("{0:F" + Common.frac_Delta + "}", Common.target_point_value / Common.point_value);
                            }
                            else
                            {
                                frac = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                            }
                            var PARSE_StrikePrice = decimal.Zero;
                            // If the strike text does not parse, PARSE_StrikePrice stays zero. The
                            // strike map lookup then returns the display text for that key, or
                            // null when the key is absent.
                            decimal.TryParse(value.StrikePrice, out PARSE_StrikePrice);
                            var ShowStrikePrice = "";
                            Common.strike_strikePrice_map.TryGetValue(PARSE_StrikePrice, out ShowStrikePrice);
                            var pri_adj = "";
                            // The symbol is split on '.', and its fourth part is checked against
                            // each suffix in Common.SetPRIADJ. The first match is used; a symbol
                            // with fewer than four parts throws and is logged by the catch.
                            var temp_symbol = value.Symbol.Split(new char[] { '.' });
                            foreach (var item in Common.SetPRIADJ)
                            {
                                if (temp_symbol[3].EndsWith(item))
                                {
                                    pri_adj = item;
                                    break;//只加入一個，避免逗號無法判斷商品
                                }
                            }
                            // The arguments are positional. The Side string from the message is
                            // passed apart from int.Parse(value.Side), and value.Price is passed
                            // three times. decimal.Parse on StrikePrice throws on text that
                            // TryParse rejected above.
                            OrderData od = new OrderData(
                                value.Symbol
                                , TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(value.Symbol, pri_adj)
                                , value.SecurityName, int.Parse(value.Side)
                                , value.Price
                                , ""
                                , decimal.Parse(value.StrikePrice)
                                , ShowStrikePrice
                                , value.CallPut
                                , Side
                                , "－"
                                , "－"
                                , "－"
                                , frac
                                , "－"
                                , "－"
                                , "－"
                                , value.Price
                                , value.Price
                                , TCoreAPI.Util.ConvertToDisplay(value.Symbol, value.TradingPrice)

                                , 0
                                , 0
                                , 0

                                , TCoreAPI.Util.ConvertToDisplay(value.Symbol, value.ReferencePrice)
                                , true
                                , ""
                                , "－"
                                , "－"
                                , 0);
                            // The row's dataobj points back to the row itself.
                            od.dataobj = od;
                            // OrderType2 must be set before ChangeOrderTypeByOrderType2, because
                            // that call derives the order type from OrderType2.
                            od.OrderType2 = 4;
                            od.Qty = int.Parse(value.Qty);
                            od.ChangeOrderTypeByOrderType2();
                            // TimeInForce and PositionEffect come from the message list as text,
                            // and int.Parse throws if either is not numeric.
                            od.TimeInForce = int.Parse(TimeInForce);
                            od.PositionEffect = int.Parse(PositionEffect);

                            List<OrderData> od_list = new List<OrderData>();
                            od_list.Add(od);
                            // The one-row list is broadcast as OptionTrader_AddOrderData before
                            // ShowDialog, because ShowDialog blocks this handler until the window
                            // closes.
                            Func.SendMessage(this, Define.MessageType.Order, od_list, "OptionTrader_AddOrderData");

                            w.ShowDialog();
                        }
                        break;
                    case "OptionTrader_SymbolClassificationsUpdate":
                        // This sets a countdown that the next OrderManager_UpdatePosition message
                        // uses up: that message skips the position sync and calls GetGridCheckbox
                        // instead.
                        IsSymbolClassificationsUpdate = 1;
                        break;
                    case "OptionTrader_AddOrderToStrategyOrder":
                        // If MsgData is not a List<object>, the as-cast gives null and AddOrder
                        // receives null.
                        var list_value = MsgData as List<object>;
                        AddOrder(list_value);
                        ReSendOrder();
                        break;
                    case "OptionTrader_DeleteOrder":
                        //先都先清空訊息
                        foreach (var item in Common.orderDatas)
                        {
                            // Every row is unsubscribed before any removal, and the rows that
                            // remain are subscribed again at the end of this case.
                            UnSubSymbol(item);
                            //保證金差異
                            PricePLList.oldparam = string.Empty;
                            //商品計算試算表
                            UnSubCustomGreeks(item.Symbol, item.Side);
                        }

                        if (MsgData is List<object> list_detele)
                        {
                            var msgdata = list_detele[0] as OptionData;
                            // The second list entry is the side as text, and int.Parse throws if
                            // it is not numeric.
                            var msgSide = int.Parse(list_detele[1].ToString());

                            if (msgdata != null)
                            {
                                // The handler is detached so that the removals below do not each
                                // fire orderDatas_CollectionChanged; it is attached again after
                                // the grouping cleanup.
                                Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                                //先刪除多餘的NewStrategy
                                var order = Common.orderDatas.FirstOrDefault(x => x.Symbol == msgdata.Symbol && x.Side == msgSide);
                                if (order != null)
                                {
                                    Common.orderDatas.Remove(order);
                                }

                                //查詢口數是否已經清空
                                //因為在OrderListView進入這行時，已經刪除該部位的口數了
                                //所以只要Position是空，都確認為口數是空的
                                var position = Order.Common.positionDatas.FirstOrDefault(x => x.Symbol == msgdata.Symbol && x.Side == (msgSide == 1 ? 1 : 2));
                                if (position != null)
                                {
                                    position.IsAnalysis = false;
                                }

                                //一併刪除多刪資料
                                //組合跨式，刪除其中一個部位後，將部位減少到單一部位時，
                                //刪除最後一組群組，並且解除部分引用
                                if (Common.scenarioType == 2)
                                {
                                    //先找出沒有被選擇的OrderData
                                    foreach (var item in Common.orderDatas.Cast<OrderData>().ToList())
                                    {
                                        // In combination mode, a row with IsDetail false heads a
                                        // group. The selected rows sharing its Group are counted.
                                        // If fewer than two remain, those rows are moved to Group
                                        // 0 with dataobj2 cleared, and the head row is removed.
                                        // Example: group 3 with a head row and two legs loses one
                                        // leg, the count is 1, and the remaining leg becomes
                                        // ungrouped.
                                        if (!item.IsDetail)
                                        {
                                            //只要沒有選取的OrderData，確認裡面項目數，如果自己單組的話 Group == 0
                                            var count = 0;
                                            // ToList takes a snapshot, so removing items from
                                            // Common.orderDatas during the outer loop does not
                                            // break this enumeration.
                                            foreach (var item_2 in Common.orderDatas.Cast<OrderData>().ToList())
                                            {
                                                if (item_2.Group == item.Group)
                                                {
                                                    if (item_2.IsDetail)
                                                    {
                                                        count++;
                                                    }
                                                }
                                            }

                                            //重新檢查數量是否只剩下一個
                                            if (count < 2)
                                            {
                                                foreach (var item_2 in Common.orderDatas.Cast<OrderData>().ToList())
                                                {
                                                    if (item_2.Group == item.Group)
                                                    {
                                                        if (item_2.IsDetail)
                                                        {
                                                            item_2.Group = 0;
                                                            item_2.dataobj2 = null;
                                                        }
                                                    }
                                                }

                                                Common.orderDatas.Remove(item);
                                            }
                                        }
                                    }
                                }

                                Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;
                            }
                        }
                        // IsDeteleOrder is set before the remaining rows are subscribed again and
                        // ReSendOrder runs.
                        Common.IsDeteleOrder = true;
                        foreach (var item in Common.orderDatas)
                        {
                            SubSymbol(item);
                        }

                        ReSendOrder();
                        break;
                    case "OptionTrader_ReSendOrder":
                        // IsAnalysisAll becomes true only when the list is non-empty and every row
                        // has both IsAnalysis and IsDetail. An empty list leaves it false.
                        sodata.IsAnalysisAll = false;
                        if (Common.orderDatas.Count > 0)
                        {
                            var isOkAll = true;
                            foreach (var item in Common.orderDatas)
                            {
                                if (!item.IsAnalysis || !item.IsDetail)
                                {
                                    isOkAll = false;
                                    break;
                                }
                            }
                            sodata.IsAnalysisAll = isOkAll;
                        }
                        ReSendOrder();
                        break;
                    case "OptionTrader_ChangeSubSymbol":
                        // MsgData must be a string array holding the old symbol at index 0 and the
                        // new symbol at index 1; any other type makes the cast throw.
                        string[] arr = (string[])MsgData;
                        string old_symbol = arr[0];
                        string new_symbol = arr[1];
                        new Thread(() =>
                        {
                        }).Start();
                        break;
                    case "OrderManager_PositionAddAnalysis":
                        // The handler is detached while position rows are added, so each addition
                        // does not fire orderDatas_CollectionChanged.
                        Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                        if (MsgData is Order.PositionData positiondata)
                        {
                            // MsgData can be either a single PositionData or a list of them; both
                            // shapes go through the same AddPositionDataToAnalysis.
                            AddPositionDataToAnalysis(positiondata);
                        }
                        else if (MsgData is List<Order.PositionData> positionlist)
                        {
                            foreach (var item in positionlist)
                            {
                                AddPositionDataToAnalysis(item);
                            }
                        }

                        Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;

                        // Column visibility is updated only after all positions have been added
                        // and the handler is attached again.
                        UpdatePositionColumnVisibility();

                        //計算損益
                        if (StrategyAnalysis.analysisData == null) StrategyAnalysis.analysisData = new AnalysisData();
                        // The analysis data and view are created if missing, and PositionPL is
                        // reset to zero before summing, so each message recomputes the total
                        // instead of adding to it.
                        StrategyAnalysis.analysisData.PositionPL = decimal.Zero;
                        if (StrategyAnalysis.self == null) StrategyAnalysis.self = new StrategyAnalysis();
                        StrategyAnalysis.self.ClearData();

                        // For each row that has IsAnalysis and IsDetail, DayPL is added from every
                        // shown and analysed position with the same symbol and the current trade
                        // account's broker and account, but only when the row's Position is
                        // non-zero.
                        foreach (var item in Common.orderDatas)
                        {
                            if (item.IsAnalysis && item.IsDetail)
                            {
                                // The lock on positionDatas is held while the snapshot is taken
                                // and summed.
                                lock (Order.Common.positionDatas)
                                {
                                    foreach (var item_2 in Order.Common.positionDatas.ToList())
                                    {
                                        if (item_2.IsShow && item_2.IsAnalysis)
                                        {
                                            if (item_2.Symbol == item.Symbol && item_2.BrokerID == Common.m_trade_account.BrokerID && item_2.Account == Common.m_trade_account.Account)
                                            {
                                                if (item.Position != 0)
                                                {
                                                    StrategyAnalysis.analysisData.PositionPL += item_2.DayPL;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        ReSendOrder();
                        break;
                    case "OrderManager_PositionRemoveAnalysis":
                        // Removal follows the same pattern as adding: handler detached, a single
                        // item or a list processed, handler attached again, then a resend.
                        Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                        if (MsgData is Order.PositionData positiondata_2)
                        {
                            RemovePositionDataFromAnalysis(positiondata_2);
                        }
                        else if (MsgData is List<Order.PositionData> positionlist_2)
                        {
                            foreach (var item in positionlist_2)
                            {
                                RemovePositionDataFromAnalysis(item);
                            }
                        }

                        Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;

                        ReSendOrder();
                        break;
                }
                // IsSymbolUpdate works as a one-shot flag. When it is set it is cleared and the
                // order list is kept; otherwise btn_DeleteAll_Click is called with null arguments
                // and the whole order list is cleared.
                if (Group.ToString() == "OptionTrader_ChangeProduct" || Group.ToString() == "OptionTrader_DeleteAllStrategy")
                {
                    //動作為Common.SSE = true時，一定是使用者點選左右鍵，這時不需要做歸0動作
                    if (IsSymbolUpdate)
                    {
                        IsSymbolUpdate = false;
                    }
                    else
                    {
                        //每次登入預設就是期權模式，使用者使用其他商品群組時，將下單清單歸0
                        btn_DeleteAll_Click(null, null);
                    }
                }
                else if (Group.ToString() == "OrderManager_UpdatePosition")
                {
                    // While the countdown set by OptionTrader_SymbolClassificationsUpdate is
                    // positive, each position update decrements it and returns without syncing.
                    // When it reaches 0, GetGridCheckbox runs first.
                    if (IsSymbolClassificationsUpdate > 0)
                    {
                        IsSymbolClassificationsUpdate--;
                        if (IsSymbolClassificationsUpdate == 0)
                        {
                            GetGridCheckbox();
                        }

                        return;
                    }

                    // Symbols filled from a one-sided position are recorded here so that later
                    // rows with the same symbol are skipped. When both long and short quantities
                    // exist the symbol is not recorded, so each row gets its own side. Example:
                    // long 3 and short 2 give a row with Position 1 the value 3 with the long
                    // average, and a row with Position -1 the value -2 with the short average.
                    List<string> analysis_symbol = new List<string>();
                    //------加減倉不分開版
                    foreach (OrderData od in Common.orderDatas.Cast<OrderData>().ToList())
                    {
                        if (!analysis_symbol.Contains(od.Symbol))
                        {
                            // Rows with Position 0 and an empty AvgPrice are not synced.
                            if (od.Position != 0 || od.AvgPrice != "")
                            {
                                lock (Order.Common.positionDatas)
                                {
                                    foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                                    {
                                        // Positions are matched on symbol and account only, and
                                        // every match is marked for analysis even when it has no
                                        // quantity.
                                        if (pd.Symbol == od.Symbol && pd.Account == Common.m_trade_account.Account)
                                        {
                                            pd.IsAnalysis = true;
                                            //在建構式中剛開始Position和AvgPrice會是0和空
                                            //如果收到OnRes方法時且有部位的狀況在這裡填入值
                                            if (pd.SumLongQty > 0 && pd.SumShortQty > 0)
                                            {
                                                if (od.Position > 0)
                                                {
                                                    od.Position = pd.SumLongQty;
                                                    od.AvgPrice = pd.LongAvgPriceString;
                                                }
                                                if (od.Position < 0)
                                                {
                                                    od.Position = -pd.SumShortQty;
                                                    od.AvgPrice = pd.ShortAvgPriceString;
                                                }
                                            }
                                            else if (pd.SumLongQty > 0)
                                            {
                                                od.Position = pd.SumLongQty;
                                                od.AvgPrice = pd.LongAvgPriceString;

                                                //有部位已經算過的商品，不需要再次計算
                                                analysis_symbol.Add(od.Symbol);
                                            }
                                            else if (pd.SumShortQty > 0)
                                            {
                                                od.Position = -pd.SumShortQty;
                                                od.AvgPrice = pd.ShortAvgPriceString;

                                                //有部位已經算過的商品，不需要再次計算
                                                analysis_symbol.Add(od.Symbol);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Analysis enabling is recalculated once, after all rows have been synced.
                    ChangePositionEnableAnalysis();
                }
                else if (Group.ToString() == "OptionTrader_AddStrategy")
                {

                    //先將所有部位分析關閉
                    foreach (var item in Order.Common.list_all_position.ToList())
                    {
                        // Adding a strategy first turns off analysis on every position. It then
                        // broadcasts DeleteAllOrder and DisableBuySell before the list is rebuilt.
                        item.IsAnalysis = false;
                    }
                    sodata.IsAnalysisAll = false;
                    Func.SendMessage(this, Define.MessageType.Order, "", "OptionTrader_DeleteAllOrder");
                    Func.SendMessage(this, Define.MessageType.Order, "", "OptionTrader_DisableBuySell");

                    //多空單都先取消訂閱
                    foreach (OrderData item in Common.orderDatas.Cast<OrderData>().ToList())
                    {
                        //先都先清空訊息
                        UnSubSymbol(item);
                        //保證金差異
                        PricePLList.oldparam = string.Empty;
                        //商品計算試算表
                        UnSubCustomGreeks(item.Symbol, item.Side);
                    }

                    // The list is rebuilt only when MsgData is a List<OrderData>. The unsubscribe
                    // loop above runs either way.
                    if (MsgData is List<OrderData> list)
                    {
                        Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                        switch (Common.scenarioType)//1:策略 2:組合
                        {
                            // Strategy mode replaces the whole list. When more than one row
                            // arrives, they all get Group 1.
                            case 1://策略
                                lock (Common.orderDatas)
                                {
                                    Common.orderDatas.Clear();
                                }
                                foreach (var item in list)
                                {
                                    //當一次加入2個委託時就是駿價差套利，兩個同組合
                                    if (list.Count > 1)
                                    {
                                        item.Group = 1;
                                    }

                                    lock (Common.orderDatas)
                                    {
                                        Common.orderDatas.Add(item);
                                    }

                                    SubSymbol(item);
                                }
                                break;
                            case 2://組合
                                // groupNo ends as the largest positive Group already present plus
                                // 1, or 1 if there is none; for example, existing groups 1 and 3
                                // give 4.
                                var groupNo = 1;
                                //取得目前最後一筆的Group數字，+1
                                lock (Common.orderDatas)
                                {
                                    foreach (var item in Common.orderDatas)
                                    {
                                        if (item.Group > 0 && groupNo <= item.Group)
                                        {
                                            groupNo = item.Group + 1;
                                        }
                                    }
                                }

                                //Group的數字需要另外管理，不能用Qty來累加，否則當使用者將Qty調整，Group數字會對不上
                                foreach (var item in list)
                                {
                                    // Only multi-row additions are grouped; a single added row
                                    // keeps whatever Group it came with.
                                    if (list.Count > 1)
                                    {
                                        item.Group = groupNo;
                                    }

                                    var index = -1;
                                    lock (Common.orderDatas)
                                    {
                                        foreach (var item_2 in Common.orderDatas)
                                        {
                                            if (item.Symbol == item_2.Symbol && item.Side == item_2.Side)
                                            {
                                                index = Common.orderDatas.IndexOf(item_2);
                                                break;
                                            }
                                        }
                                    }

                                    // A row matching an existing symbol and side is not added.
                                    // Instead, the existing row's Qty grows by 1 whatever the
                                    // incoming row's Qty is, and no new subscription is made.
                                    if (index >= 0)
                                    {
                                        var od_edit = Common.orderDatas[index];
                                        od_edit.Qty += 1;
                                    }
                                    else
                                    {
                                        lock (Common.orderDatas)
                                        {
                                            Common.orderDatas.Add(item);
                                        }
                                        SubSymbol(item);
                                    }
                                }
                                break;
                        }

                        Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;

                        ReSendOrder();
                    }

                    // Expanded-group state is cleared only in strategy mode, where the list was
                    // replaced.
                    if (Common.scenarioType == 1)
                    {
                        list_expand_group.Clear();
                    }

                    // The filter is applied again after every strategy addition, including when
                    // MsgData was not a list.
                    SetFilter();
                }
                else if (Group.ToString() == "OptionTrader_ReSendOrderDataList")
                {
                    // This only resends the current order list; the list itself is not changed.
                    ReSendOrder();
                }
                else if (Group.ToString() == "OptionTrader_SetFilter")
                {
                    // This only reapplies the filter; rows and subscriptions are unchanged.
                    SetFilter();
                }
            }
            catch (Exception e)
            {
                // Both the message and the stack trace are logged, and the handler returns
                // normally.
                Func.SystemLogger(Define.LogStatus.None, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
