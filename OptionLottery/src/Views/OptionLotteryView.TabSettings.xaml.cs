/*
 * Restores a saved strategy configuration from a JSON string onto an OpenLotteryView, its view
 * model, two toggle buttons and two sign flags. SetSetting parses the JSON dynamically, then
 * applies the account, strategy type, start and stop times, weekday start flags, stop options,
 * profit-based close options and profit/loss thresholds in that order. Optional sections are
 * tested with IsExistTitleInDynamic and optional keys with IsExistInDynamic, with a default used
 * when absent. Toggle buttons are set through the application dispatcher, while view model
 * properties are assigned directly. An exception is logged rather than rethrown, so fields applied
 * before it stay applied.
 */
namespace OptionLottery.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using CommonServiceLocator;
    using Prism.Events;
    using Puzzle.Predefine.Domains;
    using OptionLottery.Views;
    using OptionLottery.ViewModels;
    using System;
    using TCoreAPI;
    using System.Security.Cryptography;
    using Newtonsoft.Json;
    using System.Windows.Threading;
    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// OptionLotteryView.xaml
    /// </summary>
    public partial class OptionLotteryView : Widget
    {

        /// <summary>
        /// 設定檔
        /// </summary>
        /// <param name="targetView"></param>
        /// <param name="SettingJSON"></param>
        private void SetSetting(OpenLotteryView targetView, string SettingJSON)
        {
            try
            {
                // The StartTime, StartSettingCheckBox and StopTime entries are read without an
                // existence check, so a failure reading any of them ends in the catch block and
                // skips every later section.
                dynamic dynamicJSON = JsonConvert.DeserializeObject(SettingJSON);
                string strTemp = dynamicJSON["Account"];
                if (string.IsNullOrEmpty(strTemp))
                {
                    targetView.ViewModel.AccountComboBoxIndex = -1;
                }
                else
                {
                    targetView.ViewModel.m_strSaveAccount = strTemp;
                    // Each item that does not match resets the index to -1 before the next one is
                    // tried. A match sets AccountComboBoxItem and stops the loop. With no match
                    // the index ends at -1, but the saved account text is still kept in
                    // m_strSaveAccount.
                    foreach (ComboBoxDataViewModel item in targetView.ViewModel.listAccountComboBox)
                    {
                        if (item.ComboBoxItem.Equals(strTemp))
                        {
                            targetView.ViewModel.AccountComboBoxItem = item;
                            break;
                        }
                        targetView.ViewModel.AccountComboBoxIndex = -1;
                    }
                }

                strTemp = dynamicJSON["StrategyType"];
                targetView.ViewModel.StrategyTypeText = strTemp;

                DateTime dt = new DateTime();
                // The time is stored as digits without a colon, so "0845" becomes "08:45" before
                // parsing. A string shorter than two characters makes Insert throw. A failed parse
                // leaves dt at DateTime.MinValue.
                DateTime.TryParse(dynamicJSON["StartTime"].Insert(2, ":"), out dt);
                targetView.ViewModel.StartTime = dt;

                //是否啟動設定
                if (dynamicJSON["StartSettingCheckBox"]["Mon"] == "1") targetView.ViewModel.CheckBoxMonIsChecked = true;
                if (dynamicJSON["StartSettingCheckBox"]["Tue"] == "1") targetView.ViewModel.CheckBoxTueIsChecked = true;
                if (dynamicJSON["StartSettingCheckBox"]["Wed"] == "1") targetView.ViewModel.CheckBoxWedIsChecked = true;
                if (dynamicJSON["StartSettingCheckBox"]["Thu"] == "1") targetView.ViewModel.CheckBoxThuIsChecked = true;
                if (dynamicJSON["StartSettingCheckBox"]["Fri"] == "1") targetView.ViewModel.CheckBoxFriIsChecked = true;
                if (dynamicJSON["StartSettingCheckBox"]["Run"] == "1") targetView.ViewModel.CheckBoxStartIsChecked = true;

                // The same dt is reused. TryParse overwrites it whether or not it succeeds, so the
                // start time cannot leak into StopTime.
                DateTime.TryParse(dynamicJSON["StopTime"].Insert(2, ":"), out dt);
                targetView.ViewModel.StopTime = dt;

                //是否關閉設定
                if (IsExistTitleInDynamic(dynamicJSON, "StopSettingCheckBox"))
                {
                    // As with the weekday boxes, these flags are only set to true and are never
                    // cleared.
                    if (dynamicJSON["StopSettingCheckBox"]["Enable"] == "1") targetView.ViewModel.CheckBoxStopIsChecked = true;
                    if (dynamicJSON["StopSettingCheckBox"]["Cancel"] == "1") targetView.ViewModel.CheckBoxCancelOrderIsChecked = true;
                    if (dynamicJSON["StopSettingCheckBox"]["Closepos"] == "1") targetView.ViewModel.CheckBoxDealIsChecked = true;
                }

                string strJSon = null;
                string strValue = null;
                // With no stop section, the close type, toggle, sign flag and limit tick are reset
                // to fixed defaults, so nothing from an earlier load survives.
                if (!IsExistTitleInDynamic(dynamicJSON, "StopSettingCheckBox"))
                {
                    targetView.ViewModel.objectType_SettingDealPrice = 1;//不平倉
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        targetView.SettingMPToggleButton.IsChecked = false;
                    }));
                    targetView.m_bIsLimitPricePlus = true;//平倉價外加為正
                    targetView.ViewModel.SettingStopDealLimitPriceTick = "0";
                }
                else
                {
                    int i;
                    // A missing key defaults to "1". An unparseable value such as "x" leaves i at
                    // 0, and 0 is stored as the close type.
                    strJSon = IsExistInDynamic(dynamicJSON["StopSettingCheckBox"], "CloseposChose", out strValue) ? strValue : "1";
                    int.TryParse(strJSon, out i);
                    targetView.ViewModel.objectType_SettingDealPrice = i;

                    //是否啟動正負價設定
                    strJSon = IsExistInDynamic(dynamicJSON["StopSettingCheckBox"], "IsLimitPricePlus", out strValue) ? strValue : "1";

                    // Invoke runs synchronously on the UI thread, so the toggle is updated before
                    // the sign flag below is set.
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        // "1" means a positive offset and leaves the toggle unchecked. Any other
                        // value, such as "0", checks it. The toggle and m_bIsLimitPricePlus are
                        // kept as opposites.
                        targetView.SettingMPToggleButton.IsChecked = (strJSon.Equals("1")) ? false : true;
                    }));
                    targetView.m_bIsLimitPricePlus = (strJSon.Equals("1")) ? true : false;//平倉價外加為正

                    //取得價外限價條(%/跳)
                    strJSon = IsExistInDynamic(dynamicJSON["StopSettingCheckBox"], "LimitPriceTick", out strValue) ? strValue : "0";

                    // The tick is stored as the raw string, with no numeric validation at this
                    // point.
                    targetView.ViewModel.SettingStopDealLimitPriceTick = strJSon;
                }

                //以損益金點平倉
                if (!IsExistTitleInDynamic(dynamicJSON, "CloasPosInfoByProfit"))
                {
                    targetView.ViewModel.objectType_SettingCloasPosInfoByProfit = 1;//不啟動
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        targetView.SettingCloasPosInfoByProfitMPToggleButton.IsChecked = false;
                    }));
                    targetView.m_bIsCloasPosInfoByProfitLimitPricePlus = true;//平倉價外加為正
                    targetView.ViewModel.SettingCloasPosInfoByProfitLimitPriceTick = "0";
                }
                else
                {
                    int i;
                    // This branch mirrors the stop section but reads the close type from the key
                    // "ObjectType". It drives the profit-based toggle and its own sign flag.
                    strJSon = IsExistInDynamic(dynamicJSON["CloasPosInfoByProfit"], "ObjectType", out strValue) ? strValue : "1";
                    int.TryParse(strJSon, out i);
                    targetView.ViewModel.objectType_SettingCloasPosInfoByProfit = i;

                    //是否啟動正負價設定
                    strJSon = IsExistInDynamic(dynamicJSON["CloasPosInfoByProfit"], "IsLimitPricePlus", out strValue) ? strValue : "1";

                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        targetView.SettingCloasPosInfoByProfitMPToggleButton.IsChecked = (strJSon.Equals("1")) ? false : true;
                    }));
                    targetView.m_bIsCloasPosInfoByProfitLimitPricePlus = (strJSon.Equals("1")) ? true : false;//平倉價外加為正

                    //取得價外限價條(%/跳)
                    strJSon = IsExistInDynamic(dynamicJSON["CloasPosInfoByProfit"], "LimitPriceTick", out strValue) ? strValue : "0";
                    // As in the stop section, a missing LimitPriceTick falls back to "0" and is
                    // stored unvalidated.
                    targetView.ViewModel.SettingCloasPosInfoByProfitLimitPriceTick = strJSon;
                }

                //停損停利設定
                if (!IsExistTitleInDynamic(dynamicJSON, "ProfitAndLoss"))
                {
                    // Without a ProfitAndLoss section, both checks are cleared and both amounts
                    // reset to "10".
                    targetView.ViewModel.CheckBoxProfitIsChecked = false;
                    targetView.ViewModel.TextBoxProfit = "10";

                    targetView.ViewModel.CheckBoxLossIsChecked = false;
                    targetView.ViewModel.TextBoxLoss = "10";
                }
                else
                {
                    //是否啟動停利設定
                    strJSon = IsExistInDynamic(dynamicJSON["ProfitAndLoss"], "ProfitIsCheck", out strValue) ? strValue : "0";
                    // Only "1" enables take-profit. Other values leave the checkbox unchanged,
                    // unlike the section-missing branch, which clears it.
                    if (strJSon == "1")
                        targetView.ViewModel.CheckBoxProfitIsChecked = true;

                    //取得停利設定金額
                    strJSon = IsExistInDynamic(dynamicJSON["ProfitAndLoss"], "Profit", out strValue) ? strValue : "10";
                    targetView.ViewModel.TextBoxProfit = strJSon;

                    //是否啟動止損設定
                    strJSon = IsExistInDynamic(dynamicJSON["ProfitAndLoss"], "LossIsCheck", out strValue) ? strValue : "0";
                    // Stop-loss follows the same rule: only "1" sets it, and a missing amount
                    // falls back to "10".
                    if (strJSon == "1")
                        targetView.ViewModel.CheckBoxLossIsChecked = true;

                    //取得止損設定金額
                    strJSon = IsExistInDynamic(dynamicJSON["ProfitAndLoss"], "Loss", out strValue) ? strValue : "10";
                    targetView.ViewModel.TextBoxLoss = strJSon;
                }
            }
            catch (Exception Ex)
            {
                // The whole exception text, including the stack trace, is logged under the tag
                // "SetSetting", and the method returns normally.
                WriteLog(string.Format("{0}", Ex), true, "SetSetting");
            }
        }
    }
}
