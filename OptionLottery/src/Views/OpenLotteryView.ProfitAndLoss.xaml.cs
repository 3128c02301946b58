/*
 * Sends a take-profit and stop-loss strategy order built from the view model's checkbox and text
 * settings. doProfitAndLoss waits briefly, empties ProfitAndLossQueue so that a burst of queued
 * requests becomes one order, serializes the settings to JSON and passes them to the order
 * service. WriteLog tags each message with this view's hash code and the calling member's name.
 */
using OptionLottery.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

//引用Json
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OptionLottery.Views
{
    public partial class OpenLotteryView : UserControl
    {
        #region ---PL---
        /// <param name="strMsg">内容</param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // The caller name comes from CallerMemberName, so each message shows which method
            // logged it.
            OptionLotteryModule.WriteLog("[OpenLotteryView][" + m_strHashCode + "][" + strCaller + "]" + strMsg, bIsException);
        }
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Returning null gives this control no UI Automation peer.
            return null;
        }
        #endregion

        public void doProfitAndLoss(object status)
        {
            try
            {
                // The pause lets more requests queue up before the drain, so they share one order.
                Thread.Sleep(500);

                if (ProfitAndLossQueue.Count > 0)
                {
                    // Every pending entry is removed and its value discarded; only the current
                    // view model state is sent.
                    string dequeueValue;
                    while (ProfitAndLossQueue.TryDequeue(out dequeueValue)) ;//取出



                    String StrategyType = "OpenLottery";
                    // For tab "TabA" and hash code "1234" the tag is "TabA_1234_".
                    String StrategyTag = m_strNowTabName + "_" + m_strHashCode + "_";
                    int Action = 3;
                    double nowValue = 0;
                    int ProfitEnable = (ViewModel.CheckBoxProfitIsChecked == true) ? 1 : 0;
                    // TryParse sets nowValue to 0 on failure, so text like "abc" sends a value of
                    // 0.
                    double.TryParse(ViewModel.TextBoxProfit, out nowValue);
                    double ProfitValue = nowValue;
                    int LossEnable = (ViewModel.CheckBoxLossIsChecked == true) ? 1 : 0;
                    double.TryParse(ViewModel.TextBoxLoss, out nowValue);
                    double LossValue = nowValue;

                    JObject Data = new JObject(
                        new JProperty("StrategyType", StrategyType),
                        new JProperty("StrategyTag", StrategyTag),
                        new JProperty("Action", Action),
                        new JProperty("Profit", new JObject(
                            new JProperty("Enable", ProfitEnable),
                            new JProperty("Value%", ProfitValue)
                            )),
                        new JProperty("Loss", new JObject(
                            new JProperty("Enable", LossEnable),
                            new JProperty("Value%", LossValue)
                            ))
                        );
                    string DataString = null;
                    DataString = JsonConvert.SerializeObject(Data);

                    // The JSON is logged before it is submitted, so it is on record even if
                    // submission throws.
                    WriteLog("TradeAPI.NewStrategyOrder(ProfitAndLoss) ： " + DataString);
                    OptionLotteryModule.m_objIOrderService.NewStrategyOrder(DataString);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with the exception flag instead of being passed to the
                // caller.
                WriteLog($"PositionUpdate:{ex}", true);
            }
        }
    }
}
