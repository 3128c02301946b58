/*
 * Turns settings gathered in the add-strategy dialog, the view model and the strategy grid into
 * strategy orders sent to the order service. The radio buttons, combo boxes and build button write
 * into shared fields and the m_dicData dictionary. AddStrategyBuildButton_Click then copies those
 * into a new or edited StrategyDataViewModel, which is kept both in m_dicStrategyData and in the
 * bound grid list. SendNewStrategyOrderToStop later walks m_dicStrategyData and builds one JSON
 * document per enabled row from that row plus the shared start, stop and close-position settings,
 * passing each to NewStrategyOrder. Every handler catches its own exceptions and only logs them
 * through WriteLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using I4Predefine;
using Xceed.Wpf.Toolkit;
using OptionLottery.ViewModels;
using Prism.Events;
using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OptionLottery.Views
{
  public partial class OpenLotteryView : UserControl
  {
    /// <summary>
    /// 發送新策略單至戰情室
    /// </summary>
    private void SendNewStrategyOrderToStop(bool bIsCancel)
    {
      // A single try covers the whole method, so an exception on any row also stops the rows after
      // it and is only logged. If m_strSelectAccount is not a key in either account dictionary,
      // the method fails before anything is sent.
      try
      {
        // Values read above the loop are shared by every row's JSON; only the per-row fields come
        // from each StrategyDataViewModel.
        string sStrategyType = "OpenLottery";
        string sBrokerID = m_dicShowAccount_BrokerID[m_strSelectAccount];
        string sAccount = m_dicShowAccount_AccountID[m_strSelectAccount];
        // The time is reduced to an HHmm integer: 08:45 gives "0845" and then 845. TryParse leaves
        // 0 if parsing fails.
        string stStartTime = ViewModel.StartTime.ToString("HHmm");
        int intStartTime = 0;
        Int32.TryParse(stStartTime, out intStartTime);
        // Weekday codes run from Monday 1 to Friday 5. JProperty writes the list as a JSON array,
        // so Monday and Wednesday give [1,3] and no ticked days give [].
        List<int> listDayOfWeek = new List<int>();
        if (ViewModel.CheckBoxMonIsChecked == true)
        {
          listDayOfWeek.Add(1);
        }
        if (ViewModel.CheckBoxTueIsChecked == true)
        {
          listDayOfWeek.Add(2);
        }
        if (ViewModel.CheckBoxWedIsChecked == true)
        {
          listDayOfWeek.Add(3);
        }
        if (ViewModel.CheckBoxThuIsChecked == true)
        {
          listDayOfWeek.Add(4);
        }
        if (ViewModel.CheckBoxFriIsChecked == true)
        {
          listDayOfWeek.Add(5);
        }
        // Check boxes become 0 or 1 integers because the order JSON carries flags as numbers; any
        // value other than true gives 0.
        int intCheckBoxStartIsChecked = 0;
        if (ViewModel.CheckBoxStartIsChecked == true)
        {
          intCheckBoxStartIsChecked = 1;
        }
        string stStopTime = ViewModel.StopTime.ToString("HHmm");
        int intStopTime = 0;
        Int32.TryParse(stStopTime, out intStopTime);
        int intCheckBoxStopIsChecked = 0;
        if (ViewModel.CheckBoxStopIsChecked == true)
        {
          intCheckBoxStopIsChecked = 1;
        }
        int intCheckBoxCancelOrderIsChecked = 0;
        if (ViewModel.CheckBoxCancelOrderIsChecked == true)
        {
          intCheckBoxCancelOrderIsChecked = 1;
        }
        int intCheckBoxDealIsChecked = 0;
        if (ViewModel.CheckBoxDealIsChecked == true)
        {
          intCheckBoxDealIsChecked = 1;
        }
        // Maps the order-price enum to its code. For any other value the string stays null and is
        // written as a JSON null.
        string sSettingDealPrice = null;
        switch (ViewModel.objectType_SettingDealPrice)
        {
          case (int)I4Predefine.Predefine.emuOrderPrice.MWP:
            sSettingDealPrice = "MWP";
            break;
          case (int)I4Predefine.Predefine.emuOrderPrice.L:
            sSettingDealPrice = "L";
            break;
          case (int)I4Predefine.Predefine.emuOrderPrice.M:
            sSettingDealPrice = "M";
            break;
        }
        int intSettingStopDealLimitPriceTick = 0;
        // Tick text that is not numeric parses as 0, which stays 0 after the sign is applied.
        Int32.TryParse(ViewModel.SettingStopDealLimitPriceTick, out intSettingStopDealLimitPriceTick);
        //正負值
        if (m_bIsLimitPricePlus == false)
        {
          // The sign comes from a separate flag, so a tick text of 3 with m_bIsLimitPricePlus
          // false is sent as -3.
          intSettingStopDealLimitPriceTick = 0 - intSettingStopDealLimitPriceTick;
        }
        string sSettingCloasPosInfoByProfit = null;
        // Same mapping as the stop-deal price, here for the profit-taking close order.
        switch (ViewModel.objectType_SettingCloasPosInfoByProfit)
        {
          case (int)I4Predefine.Predefine.emuOrderPrice.MWP:
            sSettingCloasPosInfoByProfit = "MWP";
            break;
          case (int)I4Predefine.Predefine.emuOrderPrice.L:
            sSettingCloasPosInfoByProfit = "L";
            break;
          case (int)I4Predefine.Predefine.emuOrderPrice.M:
            sSettingCloasPosInfoByProfit = "M";
            break;
        }
        int intSettingCloasPosInfoByProfitLimitPriceTick = 0;
        Int32.TryParse(ViewModel.SettingCloasPosInfoByProfitLimitPriceTick, out intSettingCloasPosInfoByProfitLimitPriceTick);
        //正負值
        if (m_bIsCloasPosInfoByProfitLimitPricePlus == false)
        {
          // Same sign rule, this time driven by m_bIsCloasPosInfoByProfitLimitPricePlus; for
          // example 2 becomes -2 when that flag is false.
          intSettingCloasPosInfoByProfitLimitPriceTick = 0 - intSettingCloasPosInfoByProfitLimitPriceTick;
        }
        foreach (StrategyDataViewModel objDataViewModel in m_dicStrategyData.Values)
        {
          // Only rows whose status combo text equals the localized Start resource are sent. Any
          // other status skips the row.
          if (objDataViewModel.StatusItem.ComboBoxItem.Equals(Func.GetResource("OptionLottery.StrategyDataGrid.Start", "啟用").ToString()) == true)
          {
            string sStrategyID = objDataViewModel.StrategyID;
            string sStrategyTag = objDataViewModel.StrategyTag;
            // StrategySN is rebuilt from intStrategySN before sending, so the string sent matches
            // the integer; for example 12 becomes "12".
            objDataViewModel.StrategySN = string.Format("{0}", objDataViewModel.intStrategySN);
            string sStrategySN = objDataViewModel.StrategySN;
            // Action is fixed at 0 for every order built in this method.
            int intAction = 0;
            string sSecurity = objDataViewModel.Security;
            string sCP = objDataViewModel.CP;
            decimal dCash = objDataViewModel.Cash;
            //波動區間
            decimal dOpenPriceDn = objDataViewModel.OpenPriceDn;
            decimal dOpenPriceUp = objDataViewModel.OpenPriceUp;
            int intIsStrikePriceAt = 0;
            if (objDataViewModel.IsStrikePriceAt == true)
            {
              intIsStrikePriceAt = 1;
            }
            int intIsStrikePriceIn = 0;
            if (objDataViewModel.IsStrikePriceIn == true)
            {
              intIsStrikePriceIn = 1;
            }
            // The ITM and OTM bounds are sent even when the matching IsITM or IsOTM flag is 0.
            int intStrikePriceInD = objDataViewModel.StrikePriceInD;
            int intStrikePriceInU = objDataViewModel.StrikePriceInU;
            int intIsStrikePriceOut = 0;
            if (objDataViewModel.IsStrikePriceOut == true)
            {
              intIsStrikePriceOut = 1;
            }
            int intStrikePriceOutD = objDataViewModel.StrikePriceOutD;
            int intStrikePriceOutU = objDataViewModel.StrikePriceOutU;
            //指數計價
            int intType = objDataViewModel.Type;
            decimal dPrice = objDataViewModel.Price;
            string sPriceType = objDataViewModel.PriceType;
            // Both change values are cast to decimal, but only one of them is sent, chosen by
            // IsPoint below.
            decimal dUnderlyingChangePoint = (decimal)objDataViewModel.UnderlyingChangePoint;
            decimal dUnderlyingChangePer = (decimal)objDataViewModel.UnderlyingChangePer;
            decimal dRF = objDataViewModel.RF;
            decimal dDY = objDataViewModel.DY;
            decimal dAdjustIV = objDataViewModel.AdjustIV;
            decimal dVolatility = objDataViewModel.Volatility;
            string sEndDate = objDataViewModel.EndDate;
            decimal dTDays = objDataViewModel.TDays;
            decimal dCDays = objDataViewModel.CDays;
            decimal dPriceUp = objDataViewModel.PriceUp;
            decimal dPriceDown = objDataViewModel.PriceDown;
            //結束方式
            string sOrderJson = null;
            // bIsCancel drives both ManuStop flags together: true sends Cancel 1 and ClosePos 1,
            // and false sends 0 for both.
            int intCancel = 0;
            if (bIsCancel == true)
            {
              intCancel = 1;
            }
            else
            {
              intCancel = 0;
            }
            // The row's Type picks the JSON layout. Strike sends a fixed Price, while Cal sends
            // the pricing inputs in OrderPrice and then splits again on IsPoint.
            if (intType == (int)I4Predefine.Predefine.emuOrderType.Strike)
            {
              // Strike layout: Stop holds the stop-time settings including CloasPosInfo, and
              // OrderPrice has only Type and Price.
              sOrderJson = JsonConvert.SerializeObject(
                new JObject(
                  new JProperty("StrategyType", sStrategyType),

                  new JProperty("StrategyID", sStrategyID),
                  new JProperty("StrategyTag", sStrategyTag),
                  new JProperty("StrategySN", sStrategySN),
                  new JProperty("Action", intAction),

                  new JProperty("BrokerID", sBrokerID),
                  new JProperty("Account", sAccount),
                  new JProperty("Symbol",
                    new JObject(
                      new JProperty("Security", sSecurity),
                      new JProperty("CP", sCP)
                    )
                  ),
                  new JProperty("Start",
                    new JObject(
                      new JProperty("Time", intStartTime),
                      new JProperty("DayOfWeek", listDayOfWeek),
                      new JProperty("Run", intCheckBoxStartIsChecked)
                    )
                  ),
                  new JProperty("Stop",
                    new JObject(
                      new JProperty("Enable", intCheckBoxStopIsChecked),
                      new JProperty("Time", intStopTime),
                      new JProperty("Cancel", intCheckBoxCancelOrderIsChecked),
                      new JProperty("ClosePos", intCheckBoxDealIsChecked),
                      new JProperty("CloasPosInfo",
                        new JObject(
                          new JProperty("OrderType", sSettingDealPrice),
                          new JProperty("LimitTicks", intSettingStopDealLimitPriceTick)
                        )
                      )
                    )
                  ),
                  new JProperty("CloasPosInfoByProfit",
                    new JObject(
                      new JProperty("OrderType", sSettingCloasPosInfoByProfit),
                      new JProperty("LimitTicks", intSettingCloasPosInfoByProfitLimitPriceTick)
                    )
                  ),
                  new JProperty("ManuStop",
                    new JObject(
                      new JProperty("Cancel", intCancel),
                      new JProperty("ClosePos", intCancel)
                    )
                  ),

                  new JProperty("Cash", dCash),
                  new JProperty("Condition",
                    new JObject(
                      new JProperty("OpenPrice",
                        new JObject(
                          new JProperty("Dn", dOpenPriceDn),
                          new JProperty("Up", dOpenPriceUp)
                        )
                      ),
                      new JProperty("StrikePrice",
                        new JObject(
                          new JProperty("IsATM", intIsStrikePriceAt),
                          new JProperty("IsITM", intIsStrikePriceIn),
                          new JProperty("ITM_D", intStrikePriceInD),
                          new JProperty("ITM_U", intStrikePriceInU),
                          new JProperty("IsOTM", intIsStrikePriceOut),
                          new JProperty("OTM_D", intStrikePriceOutD),
                          new JProperty("OTM_U", intStrikePriceOutU)
                        )
                      )
                    )
                  ),
                  new JProperty("OrderPrice",
                    new JObject(
                      new JProperty("Type", intType),
                      new JProperty("Price", dPrice)
                    )
                  )
                )
              );
            }
            else if (intType == (int)I4Predefine.Predefine.emuOrderType.Cal)
            {
              //指數
              if (objDataViewModel.IsPoint == true)
              {
                // Point layout: same sections as Strike, but OrderPrice carries PriceType and
                // UnderlyingChange as a point value. It also carries RF, DY, AdjustIV, Volatility,
                // EndDate, TDays, CDays, PriceUp and PriceDn.
                sOrderJson = JsonConvert.SerializeObject(
                  new JObject(
                    new JProperty("StrategyType", sStrategyType),

                    new JProperty("StrategyID", sStrategyID),
                    new JProperty("StrategyTag", sStrategyTag),
                    new JProperty("StrategySN", sStrategySN),
                    new JProperty("Action", intAction),

                    new JProperty("BrokerID", sBrokerID),
                    new JProperty("Account", sAccount),
                    new JProperty("Symbol",
                      new JObject(
                        new JProperty("Security", sSecurity),
                        new JProperty("CP", sCP)
                      )
                    ),
                    new JProperty("Start",
                      new JObject(
                        new JProperty("Time", intStartTime),
                        new JProperty("DayOfWeek", listDayOfWeek),
                        new JProperty("Run", intCheckBoxStartIsChecked)
                      )
                    ),
                    new JProperty("Stop",
                      new JObject(
                        new JProperty("Enable", intCheckBoxStopIsChecked),
                        new JProperty("Time", intStopTime),
                        new JProperty("Cancel", intCheckBoxCancelOrderIsChecked),
                        new JProperty("ClosePos", intCheckBoxDealIsChecked),
                        new JProperty("CloasPosInfo",
                          new JObject(
                            new JProperty("OrderType", sSettingDealPrice),
                            new JProperty("LimitTicks", intSettingStopDealLimitPriceTick)
                          )
                        )
                      )
                    ),
                    new JProperty("CloasPosInfoByProfit",
                      new JObject(
                        new JProperty("OrderType", sSettingCloasPosInfoByProfit),
                        new JProperty("LimitTicks", intSettingCloasPosInfoByProfitLimitPriceTick)
                      )
                    ),
                    new JProperty("ManuStop",
                      new JObject(
                        new JProperty("Cancel", intCancel),
                        new JProperty("ClosePos", intCancel)
                      )
                    ),

                    new JProperty("Cash", dCash),
                    new JProperty("Condition",
                      new JObject(
                        new JProperty("OpenPrice",
                          new JObject(
                            new JProperty("Dn", dOpenPriceDn),
                            new JProperty("Up", dOpenPriceUp)
                          )
                        ),
                        new JProperty("StrikePrice",
                          new JObject(
                            new JProperty("IsATM", intIsStrikePriceAt),
                            new JProperty("IsITM", intIsStrikePriceIn),
                            new JProperty("ITM_D", intStrikePriceInD),
                            new JProperty("ITM_U", intStrikePriceInU),
                            new JProperty("IsOTM", intIsStrikePriceOut),
                            new JProperty("OTM_D", intStrikePriceOutD),
                            new JProperty("OTM_U", intStrikePriceOutU)
                          )
                        )
                      )
                    ),
                    new JProperty("OrderPrice",
                      new JObject(
                        new JProperty("Type", intType),
                        new JProperty("PriceType", sPriceType),
                        new JProperty("UnderlyingChange", dUnderlyingChangePoint),
                        new JProperty("RF", dRF),
                        new JProperty("DY", dDY),
                        new JProperty("AdjustIV", dAdjustIV),
                        new JProperty("Volatility", dVolatility),
                        new JProperty("EndDate", sEndDate),
                        new JProperty("TDays", dTDays),
                        new JProperty("CDays", dCDays),
                        new JProperty("PriceUp", dPriceUp),
                        new JProperty("PriceDn", dPriceDown)
                      )
                    )
                  )
                );
              }
              //百分比
              else
              {
                // Percentage layout differs from the point layout in two places. OrderPrice uses
                // the key UnderlyingChange% with UnderlyingChangePer, and the stop-deal
                // CloasPosInfo sits under ManuStop instead of Stop.
                sOrderJson = JsonConvert.SerializeObject(
                  new JObject(
                    new JProperty("StrategyType", sStrategyType),

                    new JProperty("StrategyID", sStrategyID),
                    new JProperty("StrategyTag", sStrategyTag),
                    new JProperty("StrategySN", sStrategySN),
                    new JProperty("Action", intAction),

                    new JProperty("BrokerID", sBrokerID),
                    new JProperty("Account", sAccount),
                    new JProperty("Symbol",
                      new JObject(
                        new JProperty("Security", sSecurity),
                        new JProperty("CP", sCP)
                      )
                    ),
                    new JProperty("Start",
                      new JObject(
                        new JProperty("Time", intStartTime),
                        new JProperty("DayOfWeek", listDayOfWeek),
                        new JProperty("Run", intCheckBoxStartIsChecked)
                      )
                    ),
                    new JProperty("Stop",
                      new JObject(
                        new JProperty("Enable", intCheckBoxStopIsChecked),
                        new JProperty("Time", intStopTime),
                        new JProperty("Cancel", intCheckBoxCancelOrderIsChecked),
                        new JProperty("ClosePos", intCheckBoxDealIsChecked)
                      )
                    ),
                    new JProperty("CloasPosInfoByProfit",
                      new JObject(
                        new JProperty("OrderType", sSettingCloasPosInfoByProfit),
                        new JProperty("LimitTicks", intSettingCloasPosInfoByProfitLimitPriceTick)
                      )
                    ),
                    new JProperty("ManuStop",
                      new JObject(
                        new JProperty("Cancel", intCancel),
                        new JProperty("ClosePos", intCancel),
                        new JProperty("CloasPosInfo",
                          new JObject(
                            new JProperty("OrderType", sSettingDealPrice),
                            new JProperty("LimitTicks", intSettingStopDealLimitPriceTick)
                          )
                        )
                      )
                    ),

                    new JProperty("Cash", dCash),
                    new JProperty("Condition",
                      new JObject(
                        new JProperty("OpenPrice",
                          new JObject(
                            new JProperty("Dn", dOpenPriceDn),
                            new JProperty("Up", dOpenPriceUp)
                          )
                        ),
                        new JProperty("StrikePrice",
                          new JObject(
                            new JProperty("IsATM", intIsStrikePriceAt),
                            new JProperty("IsITM", intIsStrikePriceIn),
                            new JProperty("ITM_D", intStrikePriceInD),
                            new JProperty("ITM_U", intStrikePriceInU),
                            new JProperty("IsOTM", intIsStrikePriceOut),
                            new JProperty("OTM_D", intStrikePriceOutD),
                            new JProperty("OTM_U", intStrikePriceOutU)
                          )
                        )
                      )
                    ),
                    new JProperty("OrderPrice",
                      new JObject(
                        new JProperty("Type", intType),
                        new JProperty("PriceType", sPriceType),
                        new JProperty("UnderlyingChange%", dUnderlyingChangePer),
                        new JProperty("RF", dRF),
                        new JProperty("DY", dDY),
                        new JProperty("AdjustIV", dAdjustIV),
                        new JProperty("Volatility", dVolatility),
                        new JProperty("EndDate", sEndDate),
                        new JProperty("TDays", dTDays),
                        new JProperty("CDays", dCDays),
                        new JProperty("PriceUp", dPriceUp),
                        new JProperty("PriceDn", dPriceDown)
                      )
                    )
                  )
                );
              }
            }
            // Each row's JSON is logged and then passed to the order service, one call per enabled
            // row.
            WriteLog("TradeAPI.NewStrategyOrder(STOP) ： " + sOrderJson, false, "SendNewStrategyOrderToStop");
            OptionLotteryModule.m_objIOrderService.NewStrategyOrder(sOrderJson);
          }
        }
      }
      catch (Exception ex)
      {
        // The exception text is logged with the error flag; the caller gets no signal that some or
        // all orders were not sent.
        WriteLog(string.Format("{0}", ex), true, "SendNewStrategyOrderToStop");
      }
    }

    #region 增加策略資料

    //增加策略資料關閉
    private void Button_AddStrategy_Close(object sender, RoutedEventArgs e)
    {
      try
      {
        // Closing the dialog only re-enables the main grid and hides the overlay. m_dicData and
        // the choice fields keep their values for the next time it opens.
        MainGrid.IsEnabled = true;
        AddStrategyWindow.Visibility = Visibility.Hidden;
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "Button_AddStrategy_Close");
      }
    }

    private void AddStrategyBuildButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The dialog is hidden first, so the main grid is usable again even if building the row
        // throws below.
        MainGrid.IsEnabled = true;
        AddStrategyWindow.Visibility = Visibility.Hidden;
        // m_bIsEdit chooses between updating the row at m_strEditStrategyID and creating a new
        // one. The edit path throws if that ID is not in m_dicStrategyData, and the catch logs it.
        if (m_bIsEdit == true)
        {
          //編輯策略資料
          m_dicData["CP"] = m_strCallOrPut;
          // Choices recorded by the radio buttons are flattened to strings. Type is "1" for a
          // custom price and "2" otherwise, EndDate is "T" for trading days and "C" otherwise, and
          // IsPoint and IsImplied are "true" or "false".
          m_dicData["Type"] = (m_bIsOrderPriceCustom == true) ? "1" : "2";
          m_dicData["PriceType"] = m_strTarget;
          m_dicData["EndDate"] = (m_bIsTradeDay == true) ? "T" : "C";
          m_dicData["IsPoint"] = (m_bIsTargetUpOrDownPoint == true) ? "true" : "false";
          m_dicData["IsImplied"] = (m_bIsVolatilityImplied == true) ? "true" : "false";
          // EditUpdate receives the shared m_dicData, so any key set elsewhere, such as Security
          // from the product combo, is passed along as well.
          m_dicStrategyData[m_strEditStrategyID].EditUpdate(m_dicData);
        }
        else
        {
          // The counter is raised before use, so a counter of 0 is stored under intStrategyID as
          // "1".
          m_intStrategyID = m_intStrategyID + 1;
          //新增策略資料
          m_dicData["intStrategyID"] = m_intStrategyID.ToString();
          m_dicData["CP"] = m_strCallOrPut;
          m_dicData["Type"] = (m_bIsOrderPriceCustom == true) ? "1" : "2";
          m_dicData["PriceType"] = m_strTarget;
          m_dicData["EndDate"] = (m_bIsTradeDay == true) ? "T" : "C";
          m_dicData["IsPoint"] = (m_bIsTargetUpOrDownPoint == true) ? "true" : "false";
          m_dicData["IsImplied"] = (m_bIsVolatilityImplied == true) ? "true" : "false";
          // TabName is set only on the new-row path, from the header of the parent's selected tab.
          m_dicData["TabName"] = parent.ViewModel.SelectTabItem.Header;
          StrategyDataViewModel objDataViewModel = new StrategyDataViewModel();
          // Update fills the new row from m_dicData and m_strHashCode.
          objDataViewModel.Update(m_dicData, m_strHashCode);
          //若有資料，取得第一筆的策略編號
          if (this.ViewModel.listStrategyDataGrid.Count > 0)
          {
            // A new row copies the StrategySN of the first grid row, so rows added to a non-empty
            // grid share that number. With an empty grid the row keeps whatever Update gave it.
            string sStrategySN = this.ViewModel.listStrategyDataGrid.FirstOrDefault().StrategySN;
            int intStrategySN = 0;
            // TryParse leaves intStrategySN at 0 if the first row's SN is not numeric, while the
            // string is copied unchanged.
            Int32.TryParse(sStrategySN, out intStrategySN);
            objDataViewModel.intStrategySN = intStrategySN;
            objDataViewModel.StrategySN = sStrategySN;
          }
          // The row is stored by StrategyID, replacing any entry with the same ID. It is also
          // added to the bound grid list through the dispatcher, so the add runs on the UI thread.
          m_dicStrategyData[objDataViewModel.StrategyID] = objDataViewModel;
          System.Windows.Application.Current.Dispatcher.Invoke(() =>
          {
            this.ViewModel.listStrategyDataGrid.Add(objDataViewModel);
          });
        }
        //開始按鈕狀態更新
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
          // The Start button is only ever switched on here, once the grid has at least one row;
          // this code never switches it off.
          if (this.ViewModel.listStrategyDataGrid.Count > 0
            && StartButton.IsEnabled == false)
          {
            StartButton.IsEnabled = true;
          }
        });
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "AddStrategyBuildButton_Click");
      }
    }

    private void AddStrategyCancelButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Cancel behaves like closing: no row is built and the collected settings stay as they
        // are.
        MainGrid.IsEnabled = true;
        AddStrategyWindow.Visibility = Visibility.Hidden;
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "AddStrategyCancelButton_Click");
      }
    }

    #endregion

    /// <summary>
    /// Empty handler, so selection changes in the report tabs have no effect here.
    /// </summary>
    private void ReportTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    #region ComboBox

    //下單帳號ComboBox
    private void ComboBox_Account_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        ComboBox objComboBox = sender as ComboBox;
        // An empty selection is forced back to the first item. Setting SelectedIndex raises the
        // event again, which then finds index 0 and stops.
        if (objComboBox.SelectedIndex == -1)
        {
          objComboBox.SelectedIndex = 0;
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "ComboBox_Account_SelectionChanged");
      }
    }

    //商品ComboBox
    private void ComboBox_Product_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        ComboBox objComboBox = sender as ComboBox;
        if (objComboBox.SelectedIndex == -1)
        {
          objComboBox.SelectedIndex = 0;
        }
        //依選擇的商品設定商品ID
        if (ViewModel.ProductComboBoxItem.ComboBoxItem.Equals("臺指選擇權"))
        {
          m_dicData["Security"] = "TC.O.TWF.TXO.HOT";
        }
        else
        {
          m_dicData["Security"] = "TC.O.TWF.TX.HOT";
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "ComboBox_Product_SelectionChanged");
      }
    }

    /// <summary>
    /// 設定商品ComboBox
    /// </summary>
    private void SetProductComboBoxItem()
    {
      try
      {
        //t-1 選擇權商品
        ComboBoxDataViewModel objProductComboBoxData = new ComboBoxDataViewModel();
        // Item order sets the index: this first entry is index 0, which the product combo falls
        // back to when its selection is cleared. The label comes from the resource, with the given
        // text as fallback.
        objProductComboBoxData.ComboBoxItem = ((string)Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.Product.TXO", "臺指選擇權")).ToString();
        ViewModel.listProductComboBox.Add(objProductComboBoxData);
        //t-2 選擇權商品
        objProductComboBoxData = new ComboBoxDataViewModel();
        // This second entry is index 1. The list is not cleared first, so calling this method
        // again appends duplicates.
        objProductComboBoxData.ComboBoxItem = ((string)Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.Product.TX", "臺指周選擇權")).ToString();
        ViewModel.listProductComboBox.Add(objProductComboBoxData);
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "SetProductComboBoxItem");
      }
    }

    //策略狀態Grid的策略狀態ComboBox
    private void StatusComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        ComboBox objComboBox = sender as ComboBox;
        // Only combos bound to a strategy row, marked by a StrategyDataViewModel in Tag, are reset
        // to the first status when their selection is cleared.
        if (objComboBox.Tag != null && objComboBox.Tag is StrategyDataViewModel && objComboBox.SelectedIndex == -1)
        {
          objComboBox.SelectedIndex = 0;
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "StatusComboBox_SelectionChanged");
      }
    }

    #endregion

    #region RadioButton

    private void RadioButton_Call_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // m_strCallOrPut is copied into m_dicData["CP"] when the strategy is built.
        m_strCallOrPut = "C";
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_Call_Checked");
      }
    }

    private void RadioButton_Put_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Put counterpart of the call handler, recording "P".
        m_strCallOrPut = "P";
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_Put_Checked");
      }
    }

    /// <summary>
    /// 自訂下單價格
    /// </summary>
    private void RadioButton_OrderPrice_Custom_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Choosing a custom price disables the calculation inputs and greys all three calculation
        // labels; m_bIsOrderPriceCustom later yields Type "1".
        m_bIsOrderPriceCustom = true;
        // The field is still recorded when no ViewModel is attached; only the visual updates are
        // skipped.
        if (ViewModel != null)
        {
          ViewModel.OrderPriceCalEnabled = false;
          ViewModel.OrderPriceCalEnabledForeground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
          ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
          ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
          ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Custom_Checked");
      }
    }

    /// <summary>
    /// 試算下單價格
    /// </summary>
    private void RadioButton_OrderPrice_Cal_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Switching back to calculation rebuilds the label colours from the current radio states,
        // because the custom-price handler greyed them all.
        m_bIsOrderPriceCustom = false;
        if (ViewModel != null)
        {
          ViewModel.OrderPriceCalEnabled = true;
          ViewModel.OrderPriceCalEnabledForeground = OptionLotteryModule.Text_Enabled_True_Foreground;
          // The checked option of the point/percent pair gets the checked colour, and the other
          // gets the plain enabled colour.
          if (RadioButton_OrderPrice_Cal_TargetUpOrDown_Point.IsChecked == true)
          {
            ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
            ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
          }
          else
          {
            ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
            ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
          }

          // The implied-volatility label is highlighted only when its radio button is checked.
          if (RadioButton_OrderPrice_Cal_Volatility_Implied.IsChecked == true)
          {
            ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
          }
          else
          {
            ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
          }
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Checked");
      }
    }

    /// <summary>
    /// 開盤價
    /// </summary>
    private void RadioButton_OrderPrice_Cal_Target_OpenPrice_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // m_strTarget becomes PriceType of the built row. The four target handlers give "O", "L",
        // "Y" or "R", and the last one checked wins.
        m_strTarget = "O";
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Target_OpenPrice_Checked");
      }
    }

    /// <summary>
    /// 現價
    /// </summary>
    private void RadioButton_OrderPrice_Cal_Target_Price_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        m_strTarget = "L";
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Target_Price_Checked");
      }
    }

    //含盤後價的收盤價
    private void RadioButton_OrderPrice_Cal_Target_YtClosed_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Same field as the other target handlers; only the code written differs.
        m_strTarget = "Y";
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Target_YtClosed_Checked");
      }
    }

    //參考價
    private void RadioButton_OrderPrice_Cal_Target_ReferencePrice_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        m_strTarget = "R";
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Target_ReferencePrice_Checked");
      }
    }

    /// <summary>
    /// 報價漲跌價差
    /// </summary>
    private void RadioButton_OrderPrice_Cal_TargetUpOrDown_Point_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Point mode makes m_dicData["IsPoint"] "true" at build time; a row whose IsPoint is true
        // is sent with the UnderlyingChange key.
        m_bIsTargetUpOrDownPoint = true;
        if (ViewModel != null)
        {
          ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
          ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_TargetUpOrDown_Point_Checked");
      }
    }

    /// <summary>
    /// 報價漲跌百分比
    /// </summary>
    private void RadioButton_OrderPrice_Cal_TargetUpOrDown_Per_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Percentage mode makes m_dicData["IsPoint"] "false" at build time. A row whose IsPoint is
        // false is sent with the UnderlyingChange% key, with its stop-deal close settings under
        // ManuStop.
        m_bIsTargetUpOrDownPoint = false;
        if (ViewModel != null)
        {
          ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
          ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_TargetUpOrDown_Per_Checked");
      }
    }

    /// <summary>
    /// 隱含波動度漲跌百分比
    /// </summary>
    private void RadioButton_OrderPrice_Cal_Volatility_Implied_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Sets m_bIsVolatilityImplied to true and highlights its label; at build time this is
        // written as IsImplied "true".
        m_bIsVolatilityImplied = true;
        if (ViewModel != null)
        {
          ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
        }
      }
      catch (Exception ex)
      {
        WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Volatility_Implied_Checked");
      }
    }

    #endregion
  }
}
