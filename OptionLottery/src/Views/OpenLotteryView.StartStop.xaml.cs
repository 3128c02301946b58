/*
 * Starts and stops the view's strategies on the order service. Starting checks that there are
 * strategies and an account, unsubscribes the account-update handler, locks the controls and
 * clears the last run's position and report data. It then reads the shared schedule and
 * close-position settings and sends the delete orders queued in the previous run. Next it turns
 * each enabled strategy into a JSON new-strategy order and queues a matching delete order through
 * SetDeleteJSON. Stopping checks the position grid for open quantity and asks whether to cancel
 * and close. It then calls SendNewStrategyOrderToStop, unlocks the controls, saves, clears
 * m_bIsStart and resubscribes the handler. m_listDeleteStrategy carries each run's delete orders
 * over to the next start, so a start must come before its stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCoreAPI;
using System.Collections.Generic;
using OptionLottery.ViewModels;
using System.Security.Policy;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace OptionLottery.Views
{
    /// <summary>
    /// OpenLotteryView.xaml 的互動邏輯
    /// </summary>
    public partial class OpenLotteryView : UserControl
    {
        /// <summary>
        /// 按下啟用按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_SettingStart(object sender, RoutedEventArgs e)
        {
            // All of the start logic is in this one try. Any exception ends the start at that
            // point and is only logged. No control that was already disabled is re-enabled on that
            // path.
            try
            {
                // Normal steps are logged with false as the second argument. The catch blocks pass
                // true together with the exception text.
                WriteLog("啟用", false, "Button_SettingStart");

                // Starting needs at least one strategy and a selected account. Either check
                // failing shows a single-button dialog and changes nothing else.
                if (m_dicStrategyData.Count == 0)
                {
                    // The dialog's owner is the window that hosts parent. ShowDialog therefore
                    // stays modal over that window.
                    Window window = Window.GetWindow(parent);
                    // GetResource takes a resource key and fallback text. Its result is turned
                    // into the message string with ToString.
                    string strErrMsg = I4Framework.Func.GetResource("OptionLottery.ErrorDialog.StrategyEmpty", "請新增策略").ToString();
                    // The object initializer sets members of the dialog's own txtBlock1 and
                    // btn_no. Collapsing btn_no leaves a single button to close the dialog.
                    DialogWindow window1 = new DialogWindow(false)
                    {
                        Owner = window,
                        txtBlock1 = { Text = strErrMsg },
                        Width = 350,
                        btn_no = { Visibility = Visibility.Collapsed }
                    };
                    // ShowDialog blocks until the dialog closes. Its result is not read, and the
                    // handler returns with m_bIsStart and all controls unchanged.
                    window1.ShowDialog();
                }
                else if (ViewModel.AccountComboBoxItem == null || string.IsNullOrEmpty(ViewModel.AccountComboBoxItem.ComboBoxItem))
                {
                    // The account check runs only when at least one strategy exists. With no
                    // strategies and no account, only the strategy message is shown.
                    Window window = Window.GetWindow(parent);
                    // This is the same dialog as the empty-strategy case, but it loads the account
                    // resource key.
                    string strErrMsg = I4Framework.Func.GetResource("OptionLottery.ErrorDialog.AccountEmpty", "請設置帳號").ToString();
                    DialogWindow window1 = new DialogWindow(false)
                    {
                        Owner = window,
                        txtBlock1 = { Text = strErrMsg },
                        Width = 350,
                        btn_no = { Visibility = Visibility.Collapsed }
                    };
                    // After this dialog closes, nothing is sent and the event subscription is left
                    // as it was.
                    window1.ShowDialog();
                }
                else
                {
                    //解決下單報價導致回報順序問題
                    lock (OptionLotteryModule.m_objIOrderService)
                    {
                        // Account updates are unsubscribed while strategies run and resubscribed
                        // only in Button_SettingStop; the lock keeps this change from overlapping
                        // other users of the order service, which lock on the same object.
                        OptionLotteryModule.m_objIOrderService.OnAccountUpdate -= ViewModel.OnAccountUpdate;
                    }

                    // m_bIsStart is set before any order is built. It is only set back to false in
                    // Button_SettingStop, after the stop orders are sent.
                    m_bIsStart = true;
                    // The selected display text is kept in m_strSelectAccount for this run. It is
                    // also the key for the two lookups that follow.
                    m_strSelectAccount = ViewModel.AccountComboBoxItem.ComboBoxItem;
                    // The displayed account text is used to look up both the broker and the
                    // account ID. A text missing from either dictionary throws, and the catch at
                    // the end only logs it.
                    string brokerID = m_dicShowAccount_BrokerID[m_strSelectAccount];
                    // brokerID and account are read once, here. The same pair goes into every
                    // new-strategy order this run sends.
                    string account = m_dicShowAccount_AccountID[m_strSelectAccount];

                    // All three buttons and the settings panel are disabled while orders are
                    // built. StopButton is re-enabled only after every order has been sent, so a
                    // stop cannot interleave with a start.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Dispatcher.Invoke waits until the UI thread has run this block. The
                        // buttons and panel are disabled before any order work starts.
                        StartButton.IsEnabled = false;
                        SettingPanel.IsEnabled = false;
                        StopButton.IsEnabled = false;
                    }));


                    // Editing, deleting, copying and changing status are locked for each strategy
                    // until Button_SettingStop unlocks them.
                    foreach (StrategyDataViewModel strategyDataViewModel in m_dicStrategyData.Values)
                    {
                        // Locking the status combo box keeps each strategy's status text fixed.
                        // The enabled check later in this method compares that text.
                        strategyDataViewModel.StatusComboboxEnabled = false;
                        strategyDataViewModel.DeleteButtonEnabled = false;
                        strategyDataViewModel.EditButtonEnabled = false;
                        strategyDataViewModel.CopyButtonEnabled = false;
                    }

                    // This log entry marks the point where the data from the previous run is
                    // discarded.
                    WriteLog("Clear Position", false, "Button_SettingStart");

                    // Dispatcher.Invoke runs the clear on the UI thread and returns only after it
                    // is done. Rows from the last run are gone before new orders are sent.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Position rows and report data from an earlier run are cleared so that
                        // this run's reports start empty.
                        ViewModel.listPositionDataGrid.Clear();
                    }));

                    // m_dicReportData is cleared on the calling thread, not through the
                    // dispatcher, right after the grid.
                    m_dicReportData.Clear();
                    // The same strategyType string goes into both the new orders and the delete
                    // orders. A queued delete therefore carries the same StrategyType as the order
                    // it pairs with.
                    string strategyType = "OpenLottery";
                    // A time of 09:05 formats as "0905" and parses to the integer 905. The service
                    // receives HHmm as a number without its leading zero.
                    string settingTimeTmp = ViewModel.StartTime.ToString("HHmm");
                    // This value stays 0 if the text does not parse. int.TryParse also writes 0
                    // into its out value when parsing fails.
                    int NewStrategyOrderStartTime = 0;
                    int.TryParse(settingTimeTmp, out NewStrategyOrderStartTime);
                    // Weekdays are numbered 1 (Monday) to 5 (Friday). If no box is checked, an
                    // empty DayOfWeek array is sent.
                    List<int> NewStrategyOrderStartDayOfWeek = new List<int>();
                    // Each checked weekday box adds its number in order. For example, Monday and
                    // Wednesday checked give the list [1, 3].
                    if (ViewModel.CheckBoxMonIsChecked)
                    {
                        NewStrategyOrderStartDayOfWeek.Add(1);
                    }
                    if (ViewModel.CheckBoxTueIsChecked)
                    {
                        NewStrategyOrderStartDayOfWeek.Add(2);
                    }
                    if (ViewModel.CheckBoxWedIsChecked)
                    {
                        NewStrategyOrderStartDayOfWeek.Add(3);
                    }
                    if (ViewModel.CheckBoxThuIsChecked)
                    {
                        NewStrategyOrderStartDayOfWeek.Add(4);
                    }
                    if (ViewModel.CheckBoxFriIsChecked)
                    {
                        NewStrategyOrderStartDayOfWeek.Add(5);
                    }
                    // Comparing with true turns false into 0. If the property is nullable, null
                    // also becomes 0, so Run is always 0 or 1.
                    int NewStrategyOrderStartRun = ViewModel.CheckBoxStartIsChecked == true ? 1 : 0;

                    // The stop time uses the same HHmm encoding as the start time. For example,
                    // 13:30 becomes "1330" and is sent as 1330.
                    string settingStopTimeTmp = ViewModel.StopTime.ToString("HHmm");
                    int NewStrategyOrderStopTime = 0;
                    int.TryParse(settingStopTimeTmp, out NewStrategyOrderStopTime);
                    // Enable, Cancel and ClosePos are each sent as 1 or 0 under Stop. Each comes
                    // from its own checkbox.
                    int NewStrategyOrderStopEnable = ViewModel.CheckBoxStopIsChecked == true ? 1 : 0;
                    int NewStrategyOrderStopCancel = ViewModel.CheckBoxCancelOrderIsChecked == true ? 1 : 0;
                    int NewStrategyOrderStopClosePos = ViewModel.CheckBoxDealIsChecked == true ? 1 : 0;

                    // settingDealPrice starts as null, so a selection outside 1 to 3 reaches the
                    // JSON as a null OrderType.
                    string settingDealPrice = null;
                    // Selections 1, 2 and 3 map to "MWP", "L" and "M". Any other value leaves
                    // OrderType null in the JSON.
                    switch (ViewModel.objectType_SettingDealPrice)
                    {
                        case 1:
                            settingDealPrice = "MWP";
                            break;
                        case 2:
                            settingDealPrice = "L";
                            break;
                        case 3:
                            settingDealPrice = "M";
                            break;
                    }

                    // The limit tick text is read from the view model as a string, so typed text
                    // such as "abc" or "" ends up as 0 ticks.
                    int NewStrategyOrderStopCloasPosInfoLimitTicks = 0;
                    int.TryParse(ViewModel.SettingStopDealLimitPriceTick, out NewStrategyOrderStopCloasPosInfoLimitTicks);
                    if (!m_bIsLimitPricePlus)
                    {
                        // When the minus sign is selected, the tick count is negated. For example,
                        // "3" with minus selected is sent as LimitTicks -3. Text that does not
                        // parse becomes 0.
                        NewStrategyOrderStopCloasPosInfoLimitTicks = 0 - NewStrategyOrderStopCloasPosInfoLimitTicks;
                    }

                    // The close-by-profit order type uses the same 1, 2 and 3 mapping as the stop
                    // close type. It reads its own selection,
                    // objectType_SettingCloasPosInfoByProfit.
                    string settingCloasPosInfoByProfit = null;
                    switch (ViewModel.objectType_SettingCloasPosInfoByProfit)
                    {
                        case 1:
                            settingCloasPosInfoByProfit = "MWP";
                            break;
                        case 2:
                            settingCloasPosInfoByProfit = "L";
                            break;
                        case 3:
                            settingCloasPosInfoByProfit = "M";
                            break;
                    }

                    // This is parsed the same way as the stop ticks. For example, "2" with the
                    // minus sign selected is sent as -2.
                    int NewStrategyOrderStopCloasPosInfoByProfitLimitTicks = 0;
                    int.TryParse(ViewModel.SettingCloasPosInfoByProfitLimitPriceTick, out NewStrategyOrderStopCloasPosInfoByProfitLimitTicks);
                    if (!m_bIsCloasPosInfoByProfitLimitPricePlus)
                    {
                        // This follows the same sign rule as the stop close-position ticks, using
                        // the separate m_bIsCloasPosInfoByProfitLimitPricePlus flag.
                        NewStrategyOrderStopCloasPosInfoByProfitLimitTicks = 0 - NewStrategyOrderStopCloasPosInfoByProfitLimitTicks;
                    }

                    // m_dicStrategyID_SN is emptied here, so after the loop below it holds only
                    // this run's ID-to-serial pairs.
                    m_dicStrategyID_SN.Clear();

                    //停用後開啟工具先刪除未啟用的定策略----20210120--start
                    foreach (string strategyOrder in m_listDeleteStrategy)
                    {
                        // The delete orders queued by SetDeleteJSON during the last run are sent
                        // before any new order. A strategy that was deleted or disabled after that
                        // run therefore stops on the order service instead of still running.
                        OptionLotteryModule.m_objIOrderService.NewStrategyOrder(strategyOrder);
                    }
                    // The queue is cleared before this run's strategies add their own delete
                    // orders, so each start queues exactly one delete per strategy it sends.
                    m_listDeleteStrategy.Clear();
                    //停用後開啟工具先刪除未啟用的定策略----20210120--end

                    foreach (StrategyDataViewModel strategyDataViewModel in m_dicStrategyData.Values)
                    {
                        // The serial number goes up by one on every start and wraps to 0 once it
                        // reaches 200000, so it always stays in 0..199999. For example, 199999
                        // becomes 0 on the next start, not 200000.
                        strategyDataViewModel.intStrategySN += 1;
                        // Using >= instead of == also catches a stored value that is already above
                        // the limit. That value is reset to 0 too.
                        if (strategyDataViewModel.intStrategySN >= 200000)
                        {
                            // After wrapping, this start sends serial number 0. The matching
                            // delete order is queued with 0 as well.
                            strategyDataViewModel.intStrategySN = 0;
                        }
                        // StrategySN holds the decimal text of the number, for example 42 becomes
                        // "42". This string is what both the new order and the queued delete order
                        // carry.
                        strategyDataViewModel.StrategySN = string.Format("{0}", strategyDataViewModel.intStrategySN);
                        // Every strategy gets a new serial number and an entry in
                        // m_dicStrategyID_SN, even one that is not enabled and sends no order.
                        m_dicStrategyID_SN[strategyDataViewModel.StrategyID] = strategyDataViewModel.StrategySN;
                        // Only strategies whose status text equals the localized "enabled"
                        // resource get an order. Because this compares display text, a change to
                        // that resource string changes which strategies run.
                        if (strategyDataViewModel.StatusItem.ComboBoxItem.Equals(I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Start", "啟用").ToString()))
                        {
                            // The ID, tag and serial number are read once here. The same values go
                            // into the new order and into SetDeleteJSON, so the two orders match.
                            string NewStrategyOrderStrategyID = strategyDataViewModel.StrategyID;
                            string NewStrategyOrderStrategyTag = strategyDataViewModel.StrategyTag;
                            string NewStrategyOrderStrategySN = strategyDataViewModel.StrategySN;

                            //Action (int)
                            //0:Modify
                            //1:New
                            //2:Delete
                            int NewStrategyOrderAction = 1;

                            // Security and CP are placed together under the Symbol object in every
                            // payload shape.
                            string NewStrategyOrderSymbolSecurity = strategyDataViewModel.Security;
                            string NewStrategyOrderSymbolCP = strategyDataViewModel.CP;
                            // Cash is sent at the top level of the payload and not inside
                            // Condition.
                            decimal NewStrategyOrderCash = strategyDataViewModel.Cash;

                            // OpenPrice Dn and Up are sent as given. No check here that Dn is at
                            // or below Up.
                            decimal NewStrategyOrderConditionOpenPriceDn = strategyDataViewModel.OpenPriceDn;
                            decimal NewStrategyOrderConditionOpenPriceUp = strategyDataViewModel.OpenPriceUp;
                            // Each strike-price flag becomes 1 or 0. The ITM and OTM bounds are
                            // sent as integers in every payload shape.
                            int NewStrategyOrderConditionStrikePriceIsATM = strategyDataViewModel.IsStrikePriceAt == true ? 1 : 0;
                            int NewStrategyOrderConditionStrikePriceIsITM = strategyDataViewModel.IsStrikePriceIn == true ? 1 : 0;
                            int NewStrategyOrderConditionStrikePriceITM_D = strategyDataViewModel.StrikePriceInD;
                            int NewStrategyOrderConditionStrikePriceITM_U = strategyDataViewModel.StrikePriceInU;
                            int NewStrategyOrderConditionStrikePriceIsOTM = strategyDataViewModel.IsStrikePriceOut == true ? 1 : 0;
                            int NewStrategyOrderConditionStrikePriceOTM_D = strategyDataViewModel.StrikePriceOutD;
                            int NewStrategyOrderConditionStrikePriceOTM_U = strategyDataViewModel.StrikePriceOutU;
                            // Type decides which of the three JSON shapes is built below. Only 1
                            // and 2 produce a payload.
                            int NewStrategyOrderOrderPriceType = strategyDataViewModel.Type;
                            // Price is used only by the Type 1 payload. The Type 2 payloads leave
                            // it out.
                            decimal NewStrategyOrderOrderPricePrice = strategyDataViewModel.Price;

                            // PriceType, the underlying-change values, RF, DY and the fields below
                            // are used only by the Type 2 payloads.
                            string NewStrategyOrderOrderPricePriceType = strategyDataViewModel.PriceType;
                            // The point and percent values are both read for every strategy. Each
                            // Type 2 payload then sends only the one that IsPoint selects.
                            decimal NewStrategyOrderOrderPricePriceUnderlyingChangePoint = (decimal)strategyDataViewModel.UnderlyingChangePoint;
                            decimal NewStrategyOrderOrderPricePriceUnderlyingChangePercent = (decimal)strategyDataViewModel.UnderlyingChangePer;
                            // RF and DY are copied as they are and sent under OrderPrice in both
                            // Type 2 variants.
                            decimal NewStrategyOrderOrderPriceRF = strategyDataViewModel.RF;
                            decimal NewStrategyOrderOrderPriceDY = strategyDataViewModel.DY;
                            

                            // AdjustIV is read as a positive amount, and the separate
                            // IsAdjustIVPlus flag below sets its sign.
                            decimal NewStrategyOrderOrderPriceAdjustIV = strategyDataViewModel.AdjustIV;
                            if (strategyDataViewModel.IsAdjustIVPlus == false)
                            {
                                // The sign flag is applied here so that AdjustIV is sent as a
                                // signed value. For example, 0.5 with minus selected is sent as
                                // -0.5.
                                NewStrategyOrderOrderPriceAdjustIV = 0 - NewStrategyOrderOrderPriceAdjustIV;
                            }
                            // Volatility, EndDate, TDays, CDays, PriceUp and PriceDn are sent
                            // unchanged. EndDate is the only one passed as a string.
                            decimal NewStrategyOrderOrderPriceVolatility = strategyDataViewModel.Volatility;
                            string NewStrategyOrderOrderPriceEndDate = strategyDataViewModel.EndDate;
                            decimal NewStrategyOrderOrderPriceTDays = strategyDataViewModel.TDays;
                            decimal NewStrategyOrderOrderPriceCDays = strategyDataViewModel.CDays;
                            decimal NewStrategyOrderOrderPricePriceUp = strategyDataViewModel.PriceUp;
                            decimal NewStrategyOrderOrderPricePriceDn = strategyDataViewModel.PriceDown;

                            // StrategyOrder starts as null and is set only by one of the branches
                            // below.
                            string StrategyOrder = null;

                            // Any Type other than 1 or 2 leaves StrategyOrder null. Null is still
                            // logged, still queued for delete, and still passed to
                            // NewStrategyOrder.
                            if (NewStrategyOrderOrderPriceType == 1)
                            {
                                // Type 1 (fixed price) sends only Type and Price under OrderPrice.
                                // The volatility and underlying-change fields are left out.
                                StrategyOrder = JsonConvert.SerializeObject(new JObject(
                                    new JProperty("StrategyType", strategyType),
                                    new JProperty("StrategyID", NewStrategyOrderStrategyID),
                                    new JProperty("StrategyTag", NewStrategyOrderStrategyTag),
                                    new JProperty("StrategySN", NewStrategyOrderStrategySN),
                                    new JProperty("Action", NewStrategyOrderAction),
                                    new JProperty("BrokerID", brokerID),
                                    new JProperty("Account", account),
                                    new JProperty("Symbol",
                                        new JObject(
                                            new JProperty("Security", NewStrategyOrderSymbolSecurity),
                                            new JProperty("CP", NewStrategyOrderSymbolCP)
                                        )                                    
                                    ),
                                    new JProperty("Start",
                                        new JObject(
                                            new JProperty("Time", NewStrategyOrderStartTime),
                                            new JProperty("DayOfWeek", NewStrategyOrderStartDayOfWeek),
                                            new JProperty("Run", NewStrategyOrderStartRun)
                                        )
                                    ),
                                    new JProperty("Stop",
                                        new JObject(
                                            new JProperty("Enable", NewStrategyOrderStopEnable),
                                            new JProperty("Time", NewStrategyOrderStopTime),
                                            new JProperty("Cancel", NewStrategyOrderStopCancel),
                                            new JProperty("ClosePos", NewStrategyOrderStopClosePos),
                                            new JProperty("CloasPosInfo",
                                                new JObject(
                                                    new JProperty("OrderType", settingDealPrice),
                                                    new JProperty("LimitTicks", NewStrategyOrderStopCloasPosInfoLimitTicks)
                                                )
                                            )
                                        )
                                    ),
                                    new JProperty("CloasPosInfoByProfit",
                                        new JObject(
                                            new JProperty("OrderType", settingCloasPosInfoByProfit),
                                            new JProperty("LimitTicks", NewStrategyOrderStopCloasPosInfoByProfitLimitTicks)
                                        )
                                    ),
                                    new JProperty("Cash", NewStrategyOrderCash),
                                    new JProperty("Condition",
                                        new JObject(
                                            new JProperty("OpenPrice",
                                                new JObject(
                                                    new JProperty("Dn", NewStrategyOrderConditionOpenPriceDn),
                                                    new JProperty("Up", NewStrategyOrderConditionOpenPriceUp)
                                                )                                            
                                            ),
                                            new JProperty("StrikePrice",
                                                new JObject(
                                                    new JProperty("IsATM", NewStrategyOrderConditionStrikePriceIsATM),
                                                    new JProperty("IsITM", NewStrategyOrderConditionStrikePriceIsITM),
                                                    new JProperty("ITM_D", NewStrategyOrderConditionStrikePriceITM_D),
                                                    new JProperty("ITM_U", NewStrategyOrderConditionStrikePriceITM_U),
                                                    new JProperty("IsOTM", NewStrategyOrderConditionStrikePriceIsOTM),
                                                    new JProperty("OTM_D", NewStrategyOrderConditionStrikePriceOTM_D),
                                                    new JProperty("OTM_U", NewStrategyOrderConditionStrikePriceOTM_U)
                                                )
                                            )                                        
                                        )
                                    ),
                                    new JProperty("OrderPrice",
                                        new JObject(
                                            new JProperty("Type", NewStrategyOrderOrderPriceType),
                                            new JProperty("Price", NewStrategyOrderOrderPricePrice)                                        
                                        )
                                    )
                                ));
                            }
                            else if (NewStrategyOrderOrderPriceType == 2)
                            {
                                // IsPoint decides how the underlying move is sent: as points under
                                // "UnderlyingChange", or as a percent under "UnderlyingChange%".
                                // The two payloads differ only in that key.
                                if (strategyDataViewModel.IsPoint)
                                {
                                    // This payload matches the Type 1 payload except for the
                                    // OrderPrice object. Here OrderPrice carries the pricing
                                    // fields and the change in points under "UnderlyingChange".
                                    StrategyOrder = JsonConvert.SerializeObject(new JObject(
                                        new JProperty("StrategyType", strategyType),
                                        new JProperty("StrategyID", NewStrategyOrderStrategyID),
                                        new JProperty("StrategyTag", NewStrategyOrderStrategyTag),
                                        new JProperty("StrategySN", NewStrategyOrderStrategySN),
                                        new JProperty("Action", NewStrategyOrderAction),
                                        new JProperty("BrokerID", brokerID),
                                        new JProperty("Account", account),
                                        new JProperty("Symbol",
                                            new JObject(
                                                new JProperty("Security", NewStrategyOrderSymbolSecurity),
                                                new JProperty("CP", NewStrategyOrderSymbolCP)
                                            )
                                        ),
                                        new JProperty("Start",
                                            new JObject(
                                                new JProperty("Time", NewStrategyOrderStartTime),
                                                new JProperty("DayOfWeek", NewStrategyOrderStartDayOfWeek),
                                                new JProperty("Run", NewStrategyOrderStartRun)
                                            )
                                        ),
                                        new JProperty("Stop",
                                            new JObject(
                                                new JProperty("Enable", NewStrategyOrderStopEnable),
                                                new JProperty("Time", NewStrategyOrderStopTime),
                                                new JProperty("Cancel", NewStrategyOrderStopCancel),
                                                new JProperty("ClosePos", NewStrategyOrderStopClosePos),
                                                new JProperty("CloasPosInfo",
                                                    new JObject(
                                                        new JProperty("OrderType", settingDealPrice),
                                                        new JProperty("LimitTicks", NewStrategyOrderStopCloasPosInfoLimitTicks)
                                                    )
                                                )
                                            )
                                        ),
                                        new JProperty("CloasPosInfoByProfit",
                                            new JObject(
                                                new JProperty("OrderType", settingCloasPosInfoByProfit),
                                                new JProperty("LimitTicks", NewStrategyOrderStopCloasPosInfoByProfitLimitTicks)
                                            )
                                        ),
                                        new JProperty("Cash", NewStrategyOrderCash),
                                        new JProperty("Condition",
                                            new JObject(
                                                new JProperty("OpenPrice",
                                                    new JObject(
                                                        new JProperty("Dn", NewStrategyOrderConditionOpenPriceDn),
                                                        new JProperty("Up", NewStrategyOrderConditionOpenPriceUp)
                                                    )                                                
                                                ),
                                                new JProperty("StrikePrice",
                                                    new JObject(
                                                        new JProperty("IsATM", NewStrategyOrderConditionStrikePriceIsATM),
                                                        new JProperty("IsITM", NewStrategyOrderConditionStrikePriceIsITM),
                                                        new JProperty("ITM_D", NewStrategyOrderConditionStrikePriceITM_D),
                                                        new JProperty("ITM_U", NewStrategyOrderConditionStrikePriceITM_U),
                                                        new JProperty("IsOTM", NewStrategyOrderConditionStrikePriceIsOTM),
                                                        new JProperty("OTM_D", NewStrategyOrderConditionStrikePriceOTM_D),
                                                        new JProperty("OTM_U", NewStrategyOrderConditionStrikePriceOTM_U)
                                                    )
                                                )                                            
                                            )
                                        ),
                                        new JProperty("OrderPrice",
                                            new JObject(
                                                new JProperty("Type", NewStrategyOrderOrderPriceType),
                                                new JProperty("PriceType", NewStrategyOrderOrderPricePriceType),
                                                new JProperty("UnderlyingChange", NewStrategyOrderOrderPricePriceUnderlyingChangePoint),
                                                new JProperty("RF", NewStrategyOrderOrderPriceRF),
                                                new JProperty("DY", NewStrategyOrderOrderPriceDY),
                                                new JProperty("AdjustIV", NewStrategyOrderOrderPriceAdjustIV),
                                                new JProperty("Volatility", NewStrategyOrderOrderPriceVolatility),
                                                new JProperty("EndDate", NewStrategyOrderOrderPriceEndDate),
                                                new JProperty("TDays", NewStrategyOrderOrderPriceTDays),
                                                new JProperty("CDays", NewStrategyOrderOrderPriceCDays),
                                                new JProperty("PriceUp", NewStrategyOrderOrderPricePriceUp),
                                                new JProperty("PriceDn", NewStrategyOrderOrderPricePriceDn)
                                            )
                                        )
                                    ));
                                }
                                else
                                {
                                    // This percent variant is the same as the point payload above
                                    // except that its OrderPrice key is "UnderlyingChange%".
                                    StrategyOrder = JsonConvert.SerializeObject(new JObject(
                                        new JProperty("StrategyType", strategyType),
                                        new JProperty("StrategyID", NewStrategyOrderStrategyID),
                                        new JProperty("StrategyTag", NewStrategyOrderStrategyTag),
                                        new JProperty("StrategySN", NewStrategyOrderStrategySN),
                                        new JProperty("Action", NewStrategyOrderAction),
                                        new JProperty("BrokerID", brokerID),
                                        new JProperty("Account", account),
                                        new JProperty("Symbol",
                                            new JObject(
                                                new JProperty("Security", NewStrategyOrderSymbolSecurity),
                                                new JProperty("CP", NewStrategyOrderSymbolCP)
                                            )
                                        ),
                                        new JProperty("Start",
                                            new JObject(
                                                new JProperty("Time", NewStrategyOrderStartTime),
                                                new JProperty("DayOfWeek", NewStrategyOrderStartDayOfWeek),
                                                new JProperty("Run", NewStrategyOrderStartRun)
                                            )
                                        ),
                                        new JProperty("Stop",
                                            new JObject(
                                                new JProperty("Enable", NewStrategyOrderStopEnable),
                                                new JProperty("Time", NewStrategyOrderStopTime),
                                                new JProperty("Cancel", NewStrategyOrderStopCancel),
                                                new JProperty("ClosePos", NewStrategyOrderStopClosePos),
                                                new JProperty("CloasPosInfo",
                                                    new JObject(
                                                        new JProperty("OrderType", settingDealPrice),
                                                        new JProperty("LimitTicks", NewStrategyOrderStopCloasPosInfoLimitTicks)
                                                    )
                                                )
                                            )
                                        ),
                                        new JProperty("CloasPosInfoByProfit",
                                            new JObject(
                                                new JProperty("OrderType", settingCloasPosInfoByProfit),
                                                new JProperty("LimitTicks", NewStrategyOrderStopCloasPosInfoByProfitLimitTicks)
                                            )
                                        ),
                                        new JProperty("Cash", NewStrategyOrderCash),
                                        new JProperty("Condition",
                                            new JObject(
                                                new JProperty("OpenPrice",
                                                    new JObject(
                                                        new JProperty("Dn", NewStrategyOrderConditionOpenPriceDn),
                                                        new JProperty("Up", NewStrategyOrderConditionOpenPriceUp)
                                                    )
                                                ),
                                                new JProperty("StrikePrice",
                                                    new JObject(
                                                        new JProperty("IsATM", NewStrategyOrderConditionStrikePriceIsATM),
                                                        new JProperty("IsITM", NewStrategyOrderConditionStrikePriceIsITM),
                                                        new JProperty("ITM_D", NewStrategyOrderConditionStrikePriceITM_D),
                                                        new JProperty("ITM_U", NewStrategyOrderConditionStrikePriceITM_U),
                                                        new JProperty("IsOTM", NewStrategyOrderConditionStrikePriceIsOTM),
                                                        new JProperty("OTM_D", NewStrategyOrderConditionStrikePriceOTM_D),
                                                        new JProperty("OTM_U", NewStrategyOrderConditionStrikePriceOTM_U)
                                                    )
                                                )                                         
                                            )
                                        ),
                                        new JProperty("OrderPrice",
                                            new JObject(
                                                new JProperty("Type", NewStrategyOrderOrderPriceType),
                                                new JProperty("PriceType", NewStrategyOrderOrderPricePriceType),
                                                new JProperty("UnderlyingChange%", NewStrategyOrderOrderPricePriceUnderlyingChangePercent),
                                                new JProperty("RF", NewStrategyOrderOrderPriceRF),
                                                new JProperty("DY", NewStrategyOrderOrderPriceDY),
                                                new JProperty("AdjustIV", NewStrategyOrderOrderPriceAdjustIV),
                                                new JProperty("Volatility", NewStrategyOrderOrderPriceVolatility),
                                                new JProperty("EndDate", NewStrategyOrderOrderPriceEndDate),
                                                new JProperty("TDays", NewStrategyOrderOrderPriceTDays),
                                                new JProperty("CDays", NewStrategyOrderOrderPriceCDays),
                                                new JProperty("PriceUp", NewStrategyOrderOrderPricePriceUp),
                                                new JProperty("PriceDn", NewStrategyOrderOrderPricePriceDn)
                                            )
                                        )
                                    ));
                                }
                            }

                            // The whole JSON is logged before it is sent. A null StrategyOrder
                            // adds nothing to the log text.
                            WriteLog("TradeAPI.NewStrategyOrder(START) ： " + StrategyOrder, false, "Button_SettingStart");

                            //在命令中記錄刪除的JSON  解決啟用後刪除的策略在停用後依然執行
                            SetDeleteJSON(strategyType, NewStrategyOrderStrategyID, NewStrategyOrderStrategyTag, NewStrategyOrderStrategySN);

                            // The delete order is queued before this send. It stays queued for the
                            // next start even if NewStrategyOrder throws. This call is made
                            // without the lock on m_objIOrderService.
                            OptionLotteryModule.m_objIOrderService.NewStrategyOrder(StrategyOrder);
                        }
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Only StopButton is re-enabled here. StartButton and SettingPanel stay
                        // disabled until Button_SettingStop enables them again.
                        StopButton.IsEnabled = true;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Formatting the exception with "{0}" calls its ToString, so the log gets the
                // exception type, message and stack trace.
                WriteLog(string.Format("{0}", ex), true, "Button_SettingStart");
            }
        }


        /// <summary>
        /// Builds a delete order (Action 2) that carries only the type, ID, tag and serial number,
        /// and queues it in m_listDeleteStrategy to be sent at the next start.
        /// </summary>
        private void SetDeleteJSON(string strategyType, string strategyID, string strategyTag, string strategySN)
        {
            // A failure here is logged under its own method name. Button_SettingStart then goes on
            // and sends the new order anyway.
            try
            {
                //在命令中記錄刪除的JSON  解決啟用後刪除的策略在停用後依然執行
                string StrategyOrder = null;

                // The result is compact JSON with only five members. An example is
                // {"StrategyType":"OpenLottery","StrategyID":…,"StrategyTag":…,"StrategySN":"42","Action":2}.
                // Using the same serial number ties the delete to that exact run.
                StrategyOrder = JsonConvert.SerializeObject(new JObject(
                    new JProperty("StrategyType", strategyType),
                    new JProperty("StrategyID", strategyID),
                    new JProperty("StrategyTag", strategyTag),
                    new JProperty("StrategySN", strategySN),
                    new JProperty("Action", 2)  //2:Delete
                ));

                // Only a non-empty JSON string is queued, so a failed serialization adds nothing.
                if (string.IsNullOrEmpty(StrategyOrder) == false)
                {
                    // The queue is emptied only in Button_SettingStart, just after its delete
                    // orders are sent. Entries therefore build up across one run and last until
                    // the next start.
                    m_listDeleteStrategy.Add(StrategyOrder);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under "SetDeleteJSON", so it can be told apart from
                // errors in the start handler.
                WriteLog(string.Format("{0}", ex), true, "SetDeleteJSON");
            }

        }

        /// <summary>
        /// 按下停用按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_SettingStop(object sender, RoutedEventArgs e)
        {
            // As in the start handler, any exception ends the stop at that step and is only
            // logged.
            try
            {
                // The position grid is locked for the whole stop sequence, so the scan below does
                // not run while the list is being changed under the same lock.
                lock (ViewModel.listPositionDataGrid)
                {
                    // The log entry is written inside the lock, after the position grid has been
                    // taken.
                    WriteLog("停用", false, "Button_SettingStop");

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // StopButton is disabled at once so it cannot be pressed again while the
                        // stop runs. Nothing in this handler enables it again.
                        StopButton.IsEnabled = false;
                    }));

                    // The dialog is shown only if some row has a positive position or unfilled
                    // quantity. Rows showing "-" or non-numeric text count as zero.
                    Boolean isCloseNotSend = false;
                    // The scan ends at the first row with open quantity. Only whether such a row
                    // exists matters, not how many there are.
                    foreach (ReportDataViewModel reportDataViewModel in ViewModel.listPositionDataGrid)
                    {
                        // For example, "2" parses to 2 and sets the flag, while "0" does not. A
                        // negative text such as "-1" parses to -1 and does not set the flag
                        // either.
                        if (!reportDataViewModel.Position.Equals("-"))
                        {
                            int iQty = 0;
                            int.TryParse(reportDataViewModel.Position, out iQty);
                            if (iQty > 0)
                            {
                                isCloseNotSend = true;
                                break;
                            }
                        }
                        // LeavesQty is checked by the same rule, so an unfilled quantity alone
                        // also brings up the dialog.
                        if (!reportDataViewModel.LeavesQty.Equals("-"))
                        {
                            int iQty = 0;
                            int.TryParse(reportDataViewModel.LeavesQty, out iQty);
                            if (iQty > 0)
                            {
                                isCloseNotSend = true;
                                break;
                            }
                        }
                    }

                    if (isCloseNotSend)
                    {
                        // This dialog's owner comes from the window that hosts this control
                        // itself. The start dialogs use parent instead.
                        Window window = Window.GetWindow(this);
                        // Both buttons stay visible, and their texts are set to the localized Yes
                        // and No resources.
                        DialogWindow window1 = new DialogWindow(false)
                        {
                            Owner = window,
                            txtBlock1 = { Text = I4Framework.Func.GetResource("OptionLottery.ErrorDialog.StopNeedDelete", "是否刪除未成交委託與平倉已成交部位？").ToString() },
                            btn_ok = { Content = I4Framework.Func.GetResource("OptionLottery.ErrorDialog.Yes", "是").ToString() },
                            btn_no = { Content = I4Framework.Func.GetResource("OptionLottery.ErrorDialog.No", "否").ToString() },
                            Width = 350
                        };
                        // DialogResult is a nullable bool. It is true only when the dialog was
                        // closed with its OK button.
                        window1.ShowDialog();
                        // Only an explicit Yes cancels orders and closes positions. No, or closing
                        // the dialog, stops the strategies without doing either.
                        if (window1.DialogResult == true)
                        {
                            //刪除
                            SendNewStrategyOrderToStop(true);
                        }
                        else
                        {
                            // No, or closing the dialog, still sends the stop. It passes false,
                            // just like the case with no open quantity.
                            SendNewStrategyOrderToStop(false);
                        }
                    }
                    else
                    {
                        // If no row has open quantity, no dialog is shown and the stop is sent
                        // with false.
                        SendNewStrategyOrderToStop(false);
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // StartButton and the settings panel are re-enabled here. StopButton stays
                        // disabled until the next start finishes sending its orders.
                        StartButton.IsEnabled = true;
                        SettingPanel.IsEnabled = true;
                    }));

                    foreach (StrategyDataViewModel strategyDataViewModel in m_dicStrategyData.Values)
                    {
                        // These flags undo the per-strategy locks set in Button_SettingStart, so
                        // each strategy can be edited, deleted, copied or have its status changed
                        // again.
                        strategyDataViewModel.StatusComboboxEnabled = true;
                        strategyDataViewModel.DeleteButtonEnabled = true;
                        strategyDataViewModel.EditButtonEnabled = true;
                        strategyDataViewModel.CopyButtonEnabled = true;
                    }


                    // Settings are saved only after the stop orders have been sent and the
                    // controls unlocked.
                    parent.doSave(m_strNowTabName);
                    // SetIsSaveTabName is called only after doSave for the current tab name.
                    parent.SetIsSaveTabName();

                    // m_bIsStart is cleared before account updates are resubscribed, so the
                    // handler sees the stopped state.
                    m_bIsStart = false;


                    //解決下單報價導致回報順序問題
                    lock (OptionLotteryModule.m_objIOrderService)
                    {
                        // Start removes this handler and Stop adds it back once. A start followed
                        // by a stop therefore leaves one subscription, under the same lock object
                        // as the removal.
                        OptionLotteryModule.m_objIOrderService.OnAccountUpdate += ViewModel.OnAccountUpdate;
                    }

                    // After resubscribing, the handler is called once by hand to pick up any
                    // account changes missed while unsubscribed.
                    ViewModel.OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the error flag under "Button_SettingStop". Steps
                // after the one that failed do not run.
                WriteLog(string.Format("{0}", ex), true, "Button_SettingStop");
            }
        }
    }
}
