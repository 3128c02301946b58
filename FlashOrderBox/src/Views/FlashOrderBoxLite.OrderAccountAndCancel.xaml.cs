/*
 * Builds and sends orders from the lite flash order box, cancels working orders, and rebuilds
 * account-dependent state when the trading account changes. NewOrderStockFutureOption runs on a
 * worker thread and turns integer codes for side, position effect and order type into an
 * OrderData. For a group account it expands the order into one sub-order per row of accountDatas,
 * then may show a confirmation window and may run a trade-cost check before calling
 * TradeAPI.SendOrder. The trade-cost check blocks the worker on Done until CheckTradeCostTimeout
 * records the user's choice in the shared checkTradeCostResult field and sets Done, with
 * dict_timer linking each check id to its timer. AcceptTradingAccount fills SelectedAccount and
 * accountDatas on the UI thread, then reloads order-type matrices, positions, reports and margin,
 * while CancelOrder cancels either every order for the symbol or the execution reports of one
 * side.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxLite.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxLite
    {
        #region 下單邏輯
        /// <summary>
        /// Guards the reset, wait and read of checkTradeCostResult so two order threads cannot
        /// overwrite each other's result between the check and the read.
        /// </summary>
        private readonly object tradeCostLock = new object();
        /// <summary>
        /// 群組下單 GrpAcctOrdType 群組下單類型 SyncOrdQty 持倉數量
        /// </summary>
        public void NewOrderStockFutureOption(int qty, int side, int positionEffect, int orderType, int timeInForce, string price = "0", int synthetic = 0, int SlicedType = -1, int DiscloseQty = -1, int Variance = -1)
        {
            // The whole order build runs on a new thread and the method returns at once without a
            // result. This matters because Done.WaitOne further down would otherwise block the UI
            // dispatcher, and CheckTradeCostTimeout has to post its prompt to that dispatcher
            // before Done can be set.
            Thread T = new Thread(() =>
            {
                // This outer catch also covers the account reads below, so a null SelectedAccount
                // is logged instead of ending the thread with an unhandled exception.
                try
                {
                    // Broker and account are read once from SelectedAccount, which
                    // AcceptTradingAccount fills. An account switch after this point does not
                    // change the order that is already being built.
                    var bID = SelectedAccount.BrokerID;
                    var aID = SelectedAccount.Account;

                    try
                    {
                        OrderData od = new OrderData();
                        // UserKey3 tags the order with this view's name, and CopyOrderData carries
                        // the tag into the copy.
                        od.UserKey3 = "FlashOrderBoxLite";
                        od.Synthetic = synthetic;
                        od.Symbol = Symbol;
                        od.BrokerId = bID;
                        od.AccountId = aID;
                        od.OrderQty = qty;
                        // -1 means the caller did not supply the value, so SlicedType, DiscloseQty
                        // and Variance keep whatever OrderData already holds. Any other value,
                        // including 0, is assigned.
                        if (SlicedType != -1)
                        {
                            od.SlicedType = SlicedType;
                        }
                        if (DiscloseQty != -1)
                        {
                            od.DiscloseQty = DiscloseQty;
                        }
                        if (Variance != -1)
                        {
                            od.Variance = Variance;
                        }
                        // The integers are cast directly, so the caller's codes must equal the
                        // numeric values of the OrderType and TimeInForce enums. The switch below
                        // reads the raw orderType code, not the cast value.
                        od.OrderType = (OrderType)orderType;
                        od.TimeInForce = (TimeInForce)timeInForce;


                        // Side 1 is buy and side 2 is sell. Any other value is logged and the
                        // order is abandoned before anything is sent, with no dialog shown to the
                        // user.
                        if (side == 1)
                        {
                            od.BSType = BSType.Buy;
                        }
                        else if (side == 2)
                        {
                            od.BSType = BSType.Sell;
                        }
                        else
                        {
                            commonLogs.Error(this, "unknow Side = " + side);
                            return;
                        }

                        // Open/close is mapped only for symbols starting with "TC.F" or "TC.O".
                        // For every other symbol positionEffect is ignored and OpenClose keeps its
                        // OrderData default.
                        if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.O"))
                        {
                            if (positionEffect == 0)
                            {
                                od.OpenClose = OpenCloseType.OpenNew;
                            }
                            else if (positionEffect == 1)
                            {
                                od.OpenClose = OpenCloseType.Auto;
                            }
                            else if (positionEffect == 4)
                            {
                                od.OpenClose = OpenCloseType.ClosePosition;
                            }
                            else if (positionEffect == 5)
                            {
                                od.OpenClose = OpenCloseType.ReversePosition;
                            }
                            else if (positionEffect == 401)
                            {
                                // Code 401 depends on the side: a sell (side 2) opens new, and a
                                // buy closes a position. For example, positionEffect 401 with side
                                // 1 gives ClosePosition.
                                if (side == 2)
                                {
                                    od.OpenClose = OpenCloseType.OpenNew;
                                }
                                else
                                {
                                    od.OpenClose = OpenCloseType.ClosePosition;
                                }
                            }
                            else if (positionEffect == 2)
                            {
                                od.OpenClose = OpenCloseType.CoverToday;
                            }
                            else if (positionEffect == 3)
                            {
                                od.OpenClose = OpenCloseType.CoverPartial;
                            }
                            else if (positionEffect == 10)
                            {
                                od.OpenClose = OpenCloseType.Awesome; /*Option T牌 AutoFill*/
                            }
                            else if (positionEffect == 11)
                            {
                                od.OpenClose = OpenCloseType.Smart; /*Option T牌 AutoFill*/
                            }
                            else
                            {
                                // An unknown position-effect code for these symbol prefixes
                                // abandons the order after logging, the same way an unknown side
                                // does.
                                commonLogs.Error(this, "unknow PositionEffect = " + positionEffect);
                                return;
                            }

                        }


                        // Only codes 1, 2, 3, 5 and 9 set price fields. Any other code leaves all
                        // price fields untouched and the order still continues. The price string
                        // is passed through as text and is not parsed here.
                        switch (orderType)
                        {
                            case 1:
                                // For code 1 the price argument is ignored and Price is forced to
                                // 0.
                                od.Price = 0;
                                break;
                            case 2:
                                od.DisplayPrice = price;
                                break;
                            case 3:
                                // For code 3 the price argument becomes the stop price. TouchField
                                // comes from StopPriceType and is mirrored by side: StopPriceType
                                // 1 gives 3 for a buy but 2 for a sell, 2 gives 2 for a buy but 3
                                // for a sell, and 0 gives 1 for both. Any other StopPriceType
                                // leaves TouchField unset.
                                od.StopPrice = price;
                                if (side == 1)
                                {
                                    if (StopPriceType == 0)
                                    {
                                        od.TouchField = 1;
                                    }
                                    else if (StopPriceType == 1)
                                    {
                                        od.TouchField = 3;
                                    }
                                    else if (StopPriceType == 2)
                                    {
                                        od.TouchField = 2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == 0)
                                    {
                                        od.TouchField = 1;
                                    }
                                    else if (StopPriceType == 1)
                                    {
                                        od.TouchField = 2;
                                    }
                                    else if (StopPriceType == 2)
                                    {
                                        od.TouchField = 3;
                                    }
                                }
                                break;
                            case 5:
                                // Code 5 uses the same stop-price and TouchField mapping as code
                                // 3, and also forces DisplayPrice to "0", TrailingAmount to 0 and
                                // TrailingType to 1.
                                od.StopPrice = price;
                                od.DisplayPrice = "0";
                                od.TrailingAmount = 0;
                                od.TrailingType = 1;

                                if (side == 1)
                                {
                                    if (StopPriceType == 0)
                                    {
                                        od.TouchField = 1;
                                    }
                                    else if (StopPriceType == 1)
                                    {
                                        od.TouchField = 3;
                                    }
                                    else if (StopPriceType == 2)
                                    {
                                        od.TouchField = 2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == 0)
                                    {
                                        od.TouchField = 1;
                                    }
                                    else if (StopPriceType == 1)
                                    {
                                        od.TouchField = 2;
                                    }
                                    else if (StopPriceType == 2)
                                    {
                                        od.TouchField = 3;
                                    }
                                }
                                // TrailingField copies the TouchField chosen just above, so this
                                // assignment has to stay after the side/StopPriceType mapping.
                                od.TrailingField = od.TouchField;
                                break;
                            case 9:
                                // Code 9 puts the price argument into DisplayPrice instead of
                                // StopPrice, and otherwise applies the same trailing settings and
                                // TouchField mapping as code 5.
                                od.DisplayPrice = price;
                                od.TrailingAmount = 0;
                                od.TrailingType = 1;
                                if (side == 1)
                                {
                                    if (StopPriceType == 0)
                                    {
                                        od.TouchField = 1;
                                    }
                                    else if (StopPriceType == 1)
                                    {
                                        od.TouchField = 3;
                                    }
                                    else if (StopPriceType == 2)
                                    {
                                        od.TouchField = 2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == 0)
                                    {
                                        od.TouchField = 1;
                                    }
                                    else if (StopPriceType == 1)
                                    {
                                        od.TouchField = 2;
                                    }
                                    else if (StopPriceType == 2)
                                    {
                                        od.TouchField = 3;
                                    }
                                }
                                od.TrailingField = od.TouchField;
                                break;
                        }


                        // For a group account, every row of accountDatas becomes a SubAcctOrdData,
                        // including disabled rows, which are added with SendOrder false.
                        if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {/* 群組帳號下單 */
                            int acc_count = 0;
                            bool is_quantity_error = false;
                            foreach (var acc in this.accountDatas)
                            {
                                /* SendOrder: false --> ft 不會收到, 且會上筆註銷已經下出去的 tc 委託*/
                                var sub = new SubAcctOrdData();
                                sub.SendOrder = acc.Enable;// true 勾選出單 false 不出單
                                sub.SubBrokerId = acc.BrokerID;
                                sub.SubAccount = acc.Account;
                                // In Allocation mode, the MultiplierType string "1" selects
                                // QtyOrMultiplier and any other value selects QtyOrMultiplier2.
                                // All other group modes always use QtyOrMultiplier.
                                if (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Allocation)
                                {
                                    if (this.m_tradingAccount.MultiplierType == "1")
                                    {
                                        sub.QtyOrMtpl = acc.QtyOrMultiplier;
                                    }
                                    else
                                    {
                                        sub.QtyOrMtpl = acc.QtyOrMultiplier2;
                                    }
                                    // Only Allocation mode validates quantities. An enabled row
                                    // whose computed OrderQty is 0 or negative flags an error, and
                                    // disabled rows are never checked.
                                    if (acc.OrderQty <= 0 && acc.Enable == true)
                                    {
                                        is_quantity_error = true;
                                    }
                                }
                                else
                                {
                                    sub.QtyOrMtpl = acc.QtyOrMultiplier;
                                }
                                // For a sell, a sub-account marked ShortSell gets OpenNew on its
                                // own sub-order, whatever OpenClose the parent order was given
                                // above.
                                if (acc.ShortSell && od.BSType == BSType.Sell)
                                {
                                    sub.OpenClose = OpenCloseType.OpenNew/* 1 */;
                                }
                                od.SubAcctOrder.Add(sub);
                                // acc_count counts only enabled rows, so a group with every row
                                // disabled is caught by the check below.
                                if (acc.Enable == true)
                                {
                                    acc_count++;
                                }
                            }

                            /* 檢查子帳號數量錯誤 */
                            if (is_quantity_error == true)
                            {
                                // The error dialog runs modally on the UI thread. Invoke keeps the
                                // worker waiting until the user dismisses it, and then the order
                                // is dropped.
                                this.Dispatcher.Invoke(() =>
                                {
                                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                    dialog.txtBlock1.Text = I4Framework.Func.GetResource("OrderError.k-24", "下单数量错误").ToString();
                                    dialog.Owner = Window.GetWindow(this);
                                    dialog.btn_no.Visibility = Visibility.Collapsed;
                                    dialog.ShowDialog();
                                });
                                return;
                            }
                            else if (acc_count == 0)
                            {
                                // With no enabled sub-accounts nothing is sent, and the user gets
                                // no message; only a debug log records it.
                                commonLogs.Debug("[NewOrder] 群組帳號 acc_count=" + acc_count + " --> 不下單");
                                return;
                            }
                        }

                        // Order codes 1 and 3 leave AutoAdditional at its OrderData default. For
                        // other codes, the chase switch is read when the order is built, not when
                        // the view loads.
                        if (orderType != 1 && orderType != 3) //客户另外输入的单子才需要，FT/AP那边是系统打进来的就不用设置
                        {                                     //flag是否自动追单绑定的是界面的开关
                            od.AutoAdditional = OrderSetting.EnableChase;
                        }

                        // The callback is attached to the order itself, so errors reported through
                        // it later appear as a modal dialog owned by this view's window,
                        // marshalled onto its dispatcher.
                        od.OnErrorCallback = (string message) =>
                          {
                              this.Dispatcher.Invoke(() =>
                              {
                                  TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                  dialog.Owner = Window.GetWindow(this);
                                  dialog.txtBlock1.Text = message;
                                  dialog.checkBox.Visibility = Visibility.Collapsed;
                                  dialog.btn_no.Visibility = Visibility.Collapsed;
                                  dialog.ShowDialog();
                              });
                          };

                        // For market orders, a false result from GetNoMktTransByOrderMatrix ends
                        // the method quietly. UserKey1 is set to its marker string only after the
                        // check passes.
                        if (od.OrderType == OrderType.MKT)
                        {
                            if (!TradeAPI.GetNoMktTransByOrderMatrix(od))
                            {
                                return;
                            }
                            od.UserKey1 = "DoNotGetNoMktTransByOrderMatrix";
                        }
                        #region 委托确认窗口
                        try
                        {
                            // The setting is reread from the user settings file on every order.
                            // Only the exact text "1" shows the confirmation window, and a missing
                            // key defaults to "0", which sends without confirming.
                            var ShowOrderConfirmWindow = Util.ReadString(user_setting_section, "ShowOrderConfirmWindow", "0"
                                , user_setting_file, "utf-8", 1024);
                            if (ShowOrderConfirmWindow == "1")
                            {
                                // bCancel is written inside the UI lambda and read after Invoke
                                // returns. Invoke is synchronous, so the value written by the
                                // window is visible here.
                                bool bCancel = false;/*bCancel = true 取消下单*/
                                this.Dispatcher.Invoke(() =>
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[NewOrder] ShowOrderConfirmWindow=" + ShowOrderConfirmWindow);
                                    string sSide = "";
                                    if (od.BSType == BSType.Buy)
                                    {
                                        sSide = Func.GetResource("FlashOrderBox.Bid", "买").ToString();
                                    }
                                    else
                                    {
                                        sSide = Func.GetResource("FlashOrderBox.Ask", "卖").ToString();
                                    }
                                    string sPositionEffect;
                                    // If the selected item is not a ComboBoxItem, the as-cast
                                    // yields null and the Content access throws. The catch around
                                    // this region then logs the error and drops the order.
                                    sPositionEffect = (combobox_PositionEffect.SelectedItem as ComboBoxItem).Content.ToString();

                                    #region 組出委託價文字
                                    string sPrice = "";
                                    // A numeric DisplayPrice is shown exactly as entered.
                                    // Otherwise every branch shows the localized market label, for
                                    // example for code 1 or code 3, which leave DisplayPrice unset
                                    // here.
                                    if (decimal.TryParse(od.DisplayPrice, out decimal oOutPut))
                                    {
                                        sPrice = od.DisplayPrice;// -> 委托价输入格的文本
                                    }
                                    else if (od.OrderType == OrderType.STOP)
                                    {
                                        sPrice = Func.GetResource("FlashOrderBox.Market", "市价").ToString();
                                    }
                                    else if (od.OrderType == OrderType.MKT)
                                    {
                                        sPrice = Func.GetResource("FlashOrderBox.Market", "市价").ToString();
                                    }
                                    else
                                    {
                                        sPrice = Func.GetResource("FlashOrderBox.Market", "市价").ToString();
                                    }
                                    #endregion

                                    string sStopPrice = "";
                                    // The stop text is filled only when StopPrice parses as a
                                    // decimal. It stays empty for code 1, 2 and 9 orders, whose
                                    // StopPrice is not set by this method.
                                    if (decimal.TryParse(od.StopPrice, out oOutPut)) // ->触发价输入格的文本
                                    {
                                        /* 停損/停損限價不轉千分位 */
                                        sStopPrice = od.StopPrice;
                                    }


                                    string sTouchPrice = "";
                                    // This method never sets TouchPrice, so the touch text comes
                                    // only from whatever value OrderData holds by default.
                                    if (decimal.TryParse(od.TouchPrice, out oOutPut))// ->跟踪价输入格的文本
                                    {
                                        //路线图跟踪改为不转换千分位
                                        sTouchPrice = od.TouchPrice;
                                    }



                                    // For a group account, the confirmation shows the sum of
                                    // OrderQty over enabled rows. For example, enabled rows of 3
                                    // and 5 and a disabled row of 7 show 8. Otherwise it shows the
                                    // single order quantity.
                                    int totalQty = 0;
                                    if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                                    {
                                        foreach (var acc in accountDatas)
                                        {
                                            if (acc.Enable)
                                            {
                                                totalQty += acc.OrderQty;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        totalQty = od.OrderQty;
                                    }

                                    var w = new OrderConfirmWindow(m_tradingAccount, od.Symbol, sSide, sPositionEffect, sPrice, sStopPrice, sTouchPrice, totalQty, null, this);
                                    // A non-empty stop text opens the stop-price columns (20
                                    // pixels plus a star column). The touch columns open only when
                                    // the stop text is empty, so when both are set only the stop
                                    // pair is widened.
                                    if (!string.IsNullOrEmpty(sStopPrice) || !string.IsNullOrEmpty(sTouchPrice))/*如果是有止损条件中的单子时，界面展示不一样  都不为空的情况只有TC 条件委托中的 动态止损单才会有*/
                                    {
                                        if (!string.IsNullOrEmpty(sStopPrice))
                                        {
                                            w.col_stopPrice1.Width = new GridLength(20);
                                            w.col_stopPrice2.Width = new GridLength(1, GridUnitType.Star);
                                        }
                                        else if (!string.IsNullOrEmpty(sTouchPrice))
                                        {
                                            w.col_touchPrice1.Width = new GridLength(20);
                                            w.col_touchPrice2.Width = new GridLength(1, GridUnitType.Star);
                                        }
                                    }
                                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[NewOrder] OrderConfirmWindow ShowDialog...");
                                    w.ShowDialog();
                                    // Closing the window without choosing leaves DialogResult
                                    // null, and that is treated the same as an explicit No.
                                    if (w.DialogResult == null || w.DialogResult == false)
                                    {
                                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[NewOrder] OrderConfirmWindow DialogResult=false --> return");
                                        bCancel = true;
                                    }
                                });
                                if (bCancel == true)
                                {
                                    return;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any exception while reading the setting or showing the confirmation
                            // drops the order after logging, so nothing is sent.
                            commonLogs.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                            return;
                        }
                        #endregion

                        // This defaults to true so orders that skip the trade-cost check are sent.
                        // It is a shared field, so orders on separate threads take the check one
                        // at a time under a lock.
                        bool tradeCostOk;
                        // The wait on Done happens inside this lock, so a second order thread
                        // queues here until the first one's check has been answered.
                        lock (tradeCostLock)
                        {
                        // The result is reset to true for every order, so a check that is skipped,
                        // or that returns an empty id, lets the order proceed.
                        this.checkTradeCostResult = true;//TC黑名单检查结果
                        #region 后端交易风险检查结果对话框
                        // Only sell orders are checked, and only when the CheckTradeCost setting
                        // is exactly "1".
                        if (CheckTradeCost == "1" && od.BSType == BSType.Sell)
                        {
                            // A non-empty return value serves as the check's id. It keys
                            // dict_timer and is passed to the timeout callback. An empty return
                            // means no waiting.
                            var ret = TradeAPI.DoCheckTradeCost(od);
                            if (!string.IsNullOrEmpty(ret))
                            {
                                // The timer fires once after 5000 ms; a period of 0 means it never
                                // repeats, and its state is the id from the check.
                                var timer = new Timer(CheckTradeCostTimeout, ret, 5000, 0);
                                // The timer is stored under its id so CheckTradeCostTimeout can
                                // find it, dispose it and remove it.
                                this.dict_timer[ret] = timer;
                                this.checkTradeCostResult = false;
                                // The loading overlay is shown and the view is disabled.
                                // BeginInvoke is used so the worker reaches its wait without
                                // waiting for the UI thread.
                                this.viewModel.LoadingVisibility = Visibility.Visible;
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    this.IsEnabled = false;
                                }));
                                // Reset clears any signal left from an earlier order, so the
                                // WaitOne that follows lasts until Done is set for this check.
                                // After that, checkTradeCostResult holds the user's answer.
                                this.Done.Reset();
                                this.Done.WaitOne();
                            }
                        }
                        #endregion
                        // The result is copied while still holding the lock, so another order
                        // thread cannot reset the field before it is read.
                        tradeCostOk = this.checkTradeCostResult;
                        }
                        if (!tradeCostOk)
                        {
                            return;
                        }

                        TradeAPI.SendOrder(od);

                        // The copy's return value is not used here.
                        CopyOrderData(od);
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(this, e);
                    }
                }
                catch (Exception e)
                {
                    commonLogs.Error(this, e);
                }

            });
            T.Start();
        }
        /// <summary>
        /// Runs on a timer thread 5 seconds after a trade-cost check starts. It hides the loading
        /// overlay, disposes and removes the timer for the id in state, then asks the user on the
        /// UI thread whether to continue. The answer is stored in checkTradeCostResult before Done
        /// is set, which wakes the waiting order thread.
        /// </summary>
        private void CheckTradeCostTimeout(object state)
        {
            try
            {
                // The view-model property is set directly from the timer thread, before any
                // dispatcher hop.
                this.viewModel.LoadingVisibility = Visibility.Collapsed;
                var ordid = state.ToString();
                // If the id is no longer in dict_timer, the removal is skipped but the continue
                // prompt is still shown.
                if (this.dict_timer.TryGetValue(ordid, out Timer timer))
                {
                    if (timer != null)
                    {
                        timer.Dispose();
                    }
                    this.dict_timer.TryRemove(ordid, out Timer xtimer);
                }
                // BeginInvoke lets the timer thread return at once instead of waiting while the
                // modal prompt is open.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.IsEnabled = true;
                    var win = new TCoreAPI.DialogWindow(false);
                    win.txtBlock1.Text = I4Framework.Func.GetResource("FlashOrderBox.CheckTradeCostTimeout", "检查交易成本逾时，是否继续下单？").ToString();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    // Only an explicit true continues the order. No, or closing the prompt, leaves
                    // the result false and the order is dropped.
                    if (win.DialogResult.HasValue && win.DialogResult.Value)
                    {
                        this.checkTradeCostResult = true;
                    }
                    else
                    {
                        this.checkTradeCostResult = false;
                    }
                    // Done is set only after the result has been written, so the woken order
                    // thread reads the user's choice and not a stale value.
                    this.Done.Set();
                }));
            }
            catch (Exception exception)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }
        /// <summary>
        /// 把原始下单用的OrderData对象复制一份，去除不需要的属性，确保safe
        /// </summary>
        /// <returns></returns>
        private OrderData CopyOrderData(OrderData od)
        {
            // Builds a new OrderData by assigning properties one by one. Reference-typed values
            // such as the OnErrorCallback delegate are shared with the original, not duplicated.
            // Any OrderData property not listed keeps its default in the copy.
            OrderData newData = new OrderData()
            {
                AccountId = od.AccountId,
                AutoAdditional = od.AutoAdditional,
                Breakeven = od.Breakeven,
                BreakevenOffset = od.BreakevenOffset,
                BrokerId = od.BrokerId,
                BSType = od.BSType,
                ByTickSize = od.ByTickSize,
                DiscloseQty = od.DiscloseQty,
                DisplayPrice = od.DisplayPrice,
                Exchange = od.Exchange,
                ExtCommands = od.ExtCommands,
                GroupID = od.GroupID,
                GroupType = od.GroupType,
                Interval = od.Interval,
                LeftoverAction = od.LeftoverAction,
                OnErrorCallback = od.OnErrorCallback,
                OpenClose = od.OpenClose,
                OrderAction = od.OrderAction,
                OrderQty = od.OrderQty,
                OrderType = od.OrderType,
                Price = od.Price,
                ProtectMarket = od.ProtectMarket,
                SlicedType = od.SlicedType,
                StopLossPrice = od.StopLossPrice,
                StopPrice = od.StopPrice,
                Strategy = od.Strategy,
                SubAcctOrder = od.SubAcctOrder,
                Symbol = od.Symbol,
                SymbolType = od.SymbolType,
                Synthetic = od.Synthetic,
                TakeProfitPrice = od.TakeProfitPrice,
                TimeInForce = od.TimeInForce,
                TouchCondition = od.TouchCondition,
                TouchField = od.TouchField,
                TouchPrice = od.TouchPrice,
                TrailingAmount = od.TrailingAmount,
                TrailingField = od.TrailingField,
                TrailingType = od.TrailingType,
                UserKey1 = od.UserKey1,
                UserKey2 = od.UserKey2,
                UserKey3 = od.UserKey3,
                Variance = od.Variance,
                ChasePrice = od.ChasePrice
            };
            return newData;
        }

        #endregion
        #region 更新帳號數據、QTY+、追單量++、ordertype

        /// <summary>
        /// 1. person change account
        /// 2. tfo change account
        /// </summary>
        /// <param name="tradingAccount"></param>
        private void AcceptTradingAccount(TradingAccount tradingAccount)
        {
            // Handles a change of trading account, which may be null. The position buttons are
            // disabled and SelectedAccount is cleared first. Then, only for a non-null account,
            // SelectedAccount and the group rows are rebuilt on the UI thread. The reload calls at
            // the end run in either case.
            try
            {
                //紀錄初始帳戶訊息

                isFirstPositionTrack = true;
                // All four position-action switches are turned off at the start of every account
                // change.
                viewModel.EnableCloseNet = false;
                viewModel.EnableLockNet = false;
                viewModel.EnableFlat = false;

                viewModel.EnableReverse = false;

                // Invoke waits, so SelectedAccount is fully cleared before m_tradingAccount is
                // replaced and the new values are copied in.
                Dispatcher.Invoke(() => {
                    //報價、欄平、反手按鈕 可視性變動
                    this.SelectedAccount.AccountDataClear();
                });

                // The field is assigned even when the account is null, so later calls such as
                // CancelAll see no account and skip cancelling.
                m_tradingAccount = tradingAccount;
                if (tradingAccount != null)
                {
                    commonLogs.Debug(this,
                        "[AcceptTradingAccount] BrokerId=" + tradingAccount.BrokerId +
                        " AccountId=" + tradingAccount.AccountId +
                        " OrderExchange=" + tradingAccount.OrderExchange);
                    Dispatcher.Invoke(() =>
                    {
                        SelectedAccount.Account = tradingAccount.AccountId;
                        SelectedAccount.BrokerID = tradingAccount.BrokerId;
                        SelectedAccount.BrokerGroup = tradingAccount.BrokerGroup;
                        SelectedAccount.BrokerName = tradingAccount.BrokerName;
                        SelectedAccount.AccountDisplay = tradingAccount.DisplayName;
                        SelectedAccount.OrderExchange = tradingAccount.OrderExchange;
                        SelectedAccount.Symbol = this.Symbol;

                        //群组下单需要加上 Qty 字样
                        viewModel.QtyVisibility = Visibility.Visible;
                        viewModel.SyncQtyVisibility = Visibility.Collapsed;

                        #region 更新 委托类型、效期类型、仓位效果Combobox 選項
                        // With no symbol, only the quantity box is reset to IncrementQty. The
                        // combo defaults and matrix loading below are skipped, but the old broker
                        // and account are still recorded.
                        if (string.IsNullOrEmpty(this.Symbol))
                        {
                            viewModel.NumberSetterControlViewModel.CurrentNumber = IncrementQty;
                        }
                        else
                        {
                            // Preference-based defaults apply only when the broker or account
                            // differs from the last accepted one. Re-accepting the same account
                            // keeps the user's current combo selections.
                            if (old_brokerID != tradingAccount.BrokerId || old_accountID != tradingAccount.AccountId)
                            {
                                //目前新单起效规则为：与DW默认值相同
                                var posEffect = Util.GetTradePreferenceSetting(this.Symbol).POSITION_EFFECT;
                                // A preference of "0" selects index 1 and "1" selects index 0. Any
                                // other value leaves the current selection unchanged.
                                if (posEffect == "0")
                                {
                                    this.combobox_PositionEffect.SelectedIndex = 1;/*平倉優先*/
                                }
                                else if (posEffect == "1")
                                {
                                    this.combobox_PositionEffect.SelectedIndex = 0;/*自动*/
                                }

                                //按成交偏好预设委托类型
                                GetTradePreferenceSetting(this.Symbol);
                                //取得單別相關矩陣資料
                                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, true);
                            }
                        }
                        // The previous broker and account are recorded after the comparison, so
                        // the next call compares against this account.
                        old_brokerID = tradingAccount.BrokerId;
                        old_accountID = tradingAccount.AccountId;
                        #endregion

                        //群組帳號可視性變動
                        accountDatas.Clear();

                        if (this.item_ShowGroupAccountSetting != null)
                        {
                            this.item_ShowGroupAccountSetting.Visibility = Visibility.Collapsed;
                        }


                        // A plain account hides the group grid and total quantity, and collapses
                        // the label column in front of the quantity box to zero width.
                        if (tradingAccount.AccountGroupType != AccountGroupType.Group)/*一般帳號下單 */
                        {
                            grid_group_account.Visibility = Visibility.Collapsed;
                            this.text_totalOrderQty.Visibility = Visibility.Collapsed;
                            /* qty前面隱藏 */
                            grid_qty.ColumnDefinitions[0].Width = new GridLength(0);
                            grid_qty.ColumnDefinitions[0].MinWidth = 0;
                        }
                        else//群组帳戶
                        {
                            if (this.item_ShowGroupAccountSetting != null)
                            {
                                this.item_ShowGroupAccountSetting.Visibility = Visibility.Visible;
                            }

                            if (this.FlashOrderBoxLite_ShowGroupAccountSetting == "1")
                            {
                                this.grid_group_account.Visibility = Visibility.Visible;
                            }

                            // Allocation and SyncOrdQty share the same layout: the quantity label
                            // column is auto with a 35-pixel minimum, and grid_qtySetting column 0
                            // is auto, column 1 is 20 pixels and every later column is 33. They
                            // differ in the account grid, where Allocation shows column 3 and
                            // labels column 4 Multiplier.
                            if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Allocation)
                            {
                                /* 群組類型 = FT 比率 */
                                viewModel.QtyVisibility = Visibility.Visible;
                                viewModel.SyncQtyVisibility = Visibility.Collapsed;
                                this.text_totalOrderQty.Visibility = Visibility.Visible;
                                /* qty標題寬度調整 */
                                grid_qty.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                                grid_qty.ColumnDefinitions[0].MinWidth = 35;
                                /* 子帳戶標題長度調整 */
                                for (int i = 0; i < grid_qtySetting.ColumnDefinitions.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                                    }
                                    else if (i == 1)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(20);
                                    }
                                    else
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(33);
                                    }
                                }

                                /* FT群组帳號乘數Header = Multiplier */
                                dataGrid_account.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                dataGrid_account.Columns[4].Header = Func.GetResource("FlashOrderBox.GroupAccount.Multiplier", "乘数").ToString();
                            }
                            else if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.SyncOrdQty)
                            {
                                /* 群組類型 = FT 同步數量 */
                                viewModel.QtyVisibility = Visibility.Collapsed;
                                // In SyncOrdQty mode the normal quantity box is hidden. The sync
                                // box appears only when EnableFlashSyncQty is exactly "1",
                                // otherwise both stay collapsed.
                                if (this.EnableFlashSyncQty == "1")
                                {
                                    viewModel.SyncQtyVisibility = Visibility.Visible;
                                }
                                this.text_totalOrderQty.Visibility = Visibility.Visible;
                                /* qty標題寬度調整 */
                                grid_qty.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                                grid_qty.ColumnDefinitions[0].MinWidth = 35;
                                /* 子帳戶標題長度調整 */
                                for (int i = 0; i < grid_qtySetting.ColumnDefinitions.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                                    }
                                    else if (i == 1)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(20);
                                    }
                                    else
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(33);
                                    }
                                }

                                /* FT群组帳號數量Header = OrderQty */
                                dataGrid_account.Columns[3].Width = new DataGridLength(0);
                                dataGrid_account.Columns[4].Header = Func.GetResource("FlashOrderBox.GroupAccount.OrderQty", "数量").ToString();
                            }
                            else if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Average_Allocation ||/*23 平均比例(%) */
                                     tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Average_Allocation_Non_Zero_Position) /* 24 平均比例 (非零仓位) */
                            {
                                /* 群組平均比例(%)也顯示 群組QTY輸入框 */
                                this.viewModel.QtyVisibility = Visibility.Visible;
                                // The two average-allocation modes keep the group quantity input
                                // but hide the total and the label column. Only grid_qtySetting
                                // gets the auto/20/33 widths; the account grid columns are left as
                                // they were.
                                this.viewModel.SyncQtyVisibility = Visibility.Collapsed;
                                text_totalOrderQty.Visibility = Visibility.Collapsed;
                                grid_qty.ColumnDefinitions[0].Width = new GridLength(0);
                                grid_qty.ColumnDefinitions[0].MinWidth = 0;
                                for (int i = 0; i < grid_qtySetting.ColumnDefinitions.Count; i++)
                                {
                                    if (i == 0) { this.grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto); }
                                    else if (i == 1) { this.grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(20); }
                                    else { this.grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(33); }
                                }
                            }

                            #region 変更群組下單格網可視性

                            ChangeGridVisibleByRecord();

                            #endregion

                            // One AccountData row is created per sub-account, in the order the
                            // group lists them.
                            foreach (var sub in tradingAccount.SubAccounts)
                            {
                                decimal qty = sub.QtyOrMultiplier;
                                bool enable = true;

                                // Called for every sub-account, before the saved quantity and
                                // enabled lookups that follow.
                                ParseSyncOrderQtyData();
                                // Saved per-sub-account values apply only in SyncOrdQty mode, and
                                // only when m_groupBrokerAcc matches this group's "broker-account"
                                // key. For example, broker B1 and account A9 give "B1-A9". Missing
                                // entries keep QtyOrMultiplier and leave the row enabled.
                                if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.SyncOrdQty && m_groupBrokerAcc == tradingAccount.BrokerId + "-" + tradingAccount.AccountId)
                                {
                                    int iqty;
                                    if (dict_subAcc_qty.TryGetValue(sub.BrokerId + "-" + sub.AccountId, out iqty))
                                    {
                                        qty = iqty;
                                    }
                                    bool bb;
                                    if (dict_subAcc_enable.TryGetValue(sub.BrokerId + "-" + sub.AccountId, out bb))
                                    {
                                        enable = bb;
                                    }
                                }

                                var acc = new AccountData(sub.BrokerId, sub.AccountId, sub.AccountName, sub.AccountType, qty, tradingAccount.GrpAcctOrdType, sub.Accuracy, tradingAccount.MultiplierType);

                                // The row is linked to this view before its order quantity is
                                // computed.
                                acc.viewLite = this;
                                acc.CalcOrderQty();
                                // Step sizes, minimums and enabled state are set only when
                                // symbolInfo exists. Otherwise the row keeps what the AccountData
                                // constructor gave it.
                                if (this.symbolInfo != null)
                                {
                                    int iNum = Util.GetTradePreferenceSetting(this.Symbol).CHANGE_QTY; //D.W 数量输入格增加/减少数量
                                    // In SyncOrdQty mode the step is the preference's CHANGE_QTY,
                                    // and the minimum is 100 for symbols starting with "TC.S" and
                                    // 1 for others. Every other mode uses step 1 and minimum 1.
                                    if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.SyncOrdQty)
                                    {
                                        acc.QtyOrMultiplierIncrement = iNum;
                                        //现货群组下需要以100张开始变化
                                        if (Symbol.StartsWith("TC.S"))
                                        {
                                            acc.QtyOrMultiplierMin = 100;
                                        }
                                        else
                                        {
                                            acc.QtyOrMultiplierMin = 1;
                                        }
                                    }
                                    else
                                    {
                                        acc.QtyOrMultiplierIncrement = 1;
                                        acc.QtyOrMultiplierMin = 1;
                                    }
                                    // A row is enabled only when its AccountType contains the
                                    // letter matching the symbol's prefix. For example, a "TC.F."
                                    // symbol with AccountType "SF" enables the row, while
                                    // AccountType "S" disables it.
                                    if (Symbol.StartsWith("TC.S.") && acc.AccountType.Contains("S"))
                                    {
                                        acc.IsEnabled = true;
                                        acc.Enable = true;
                                    }
                                    else if (Symbol.StartsWith("TC.F.") && acc.AccountType.Contains("F"))
                                    {
                                        acc.IsEnabled = true;
                                        acc.Enable = true;
                                    }
                                    else if (Symbol.StartsWith("TC.O.") && acc.AccountType.Contains("O"))
                                    {
                                        acc.IsEnabled = true;
                                        acc.Enable = true;
                                    }
                                    else
                                    {
                                        acc.IsEnabled = false;
                                        acc.Enable = false;
                                    }
                                    // A saved disabled flag turns off a matching row, but a saved
                                    // enabled flag cannot turn on a row whose account type does
                                    // not match the symbol.
                                    if (enable == false)
                                    {
                                        acc.Enable = enable;
                                    }
                                }
                                accountDatas.Add(acc);
                            }
                            // Called once, after every row has been added.
                            this.UpdateGroupAccountOrderQty(-1);
                        }
                    });
                }

                //取得期权T牌可用单别矩阵数据
                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, false);
                //取得交易所可用TIF
                GetMarketTIF();
                // These reload calls run on the calling thread, outside the Invoke, and they run
                // even when the new account is null. The order-type matrix call just above reads
                // SelectedAccount as it was filled inside the Invoke.
                QueryPosition();
                //重新载入报表
                ReLoadReport();
                //重新载入可下单资金
                ReLoadMargin();
                // Called last, after all the reloads.
                UpdateCancelButton();
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }


        #endregion

        #region estmated margin

        /// <summary>
        /// 根据持仓信息决定颜色
        /// </summary>
        private void CheckMarginInfoVisible()
        {
            // Runs asynchronously on the UI thread. A flat position gets colours 6/4, long
            // quantity 0 with short nonzero gets 1/6, and short quantity 0 with long nonzero gets
            // 3/6. When both quantities are nonzero, the colours are left unchanged.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 6;
                        SelectedAccount.ColorForeground = 4;
                    }
                    else if (SelectedAccount.LongQty == 0)
                    {
                        SelectedAccount.ColorBackground = 1;
                        SelectedAccount.ColorForeground = 6;
                    }
                    else if (SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 3;
                        SelectedAccount.ColorForeground = 6;
                    }

                }
                catch (Exception exception)
                {
                    commonLogs.Error(this, exception);
                }
            }));
        }
        #endregion

        #region 撤單邏輯


        /// <summary>
        /// Each button passes its side code to CancelOrder and records its statistics event after
        /// the cancel requests have gone out.
        /// </summary>
        private void btnCancelSell_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(2);
            SendStatisticsData("Button_btnCancelSell");
        }
        private void btnCancelBuy_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(1);
            SendStatisticsData("Button_btnCancelBuy");
        }
        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(0);
            SendStatisticsData("Button_CancelAll");
        }
        /// <summary>
        /// 撤单
        /// </summary>
        private void CancelOrder(int side) //0: 全撤, 1: 撤买, 2: 撤卖
        {
            try
            {
                commonLogs.Debug(this, "[CancelOrder] side=" + side);
                // Side 0 cancels everything for the symbol in one call, but only when both an
                // account and a symbol are set; otherwise it does nothing.
                if (side == 0)
                {
                    if (m_tradingAccount != null && !string.IsNullOrEmpty(Symbol))
                    {
                        TradeAPI.CancelAllOrders(m_tradingAccount.BrokerId, m_tradingAccount.AccountId, Symbol);
                    }
                }
                else
                {
                    // For side 1 or 2, every execution report with a matching Side gets its own
                    // cancel request. This code applies no other filter to the reports.
                    foreach (var er in this.reportHelper.AllExecutionReport)
                    {
                        if (er.Side == side)
                        {
                            //流控改为预设拦截，这里需要指定 FitOrderFreq 来避免被流控拦截
                            TradeAPI.CancelOrder(er.ReportID, "FlowControl;FitOrderFreq=1");
                        }
                    }
                }


            }
            catch (Exception e)
            {
                // An exception stops the loop, so any remaining reports of that side are not sent
                // a cancel; it is only logged.
                commonLogs.Error(this, e);
            }

        }
        #endregion
    }
}
