/*
 * Backs a WPF settings panel that keeps general trading options consistent across three stores:
 * the per-user UserSetting.ini file, the application's global permanent data
 * (Func.Get/SetAppGlobalPermanentData), and, for some options, the trading and member APIs on
 * MainContent. The constructor copies missing ini keys from global data and localizes labels. On
 * each Loaded event, Reload reads the stores back into the controls and shows or collapses rows
 * according to Common's version flags and global Enable* switches. Each click or selection handler
 * writes back only the option that changed, and several also publish an App_* topic through
 * memberAPI. RestoreTradeCustom and rBtn_plPriceType_Click share one MiddlePrice update of the
 * trade-custom JSON, done under MainContent.TradeCustomLockObj.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace APPManager.SystemManager
{
    public partial class GeneralSetting : UserControl
    {
        /// <summary>
        /// Path of the per-user ini file, built once in the constructor and used by most handlers;
        /// Reload, RestoreTradeCustom and checkBox_ShowFitOrderFreqMessage_Click build the same
        /// path into a local instead.
        /// </summary>
        String user_setting;
        /// <summary>
        /// The path and isFirstLoad are set before InitializeComponent, and the ini seeding runs
        /// before any label is assigned. A failure inside the try is therefore logged, and the
        /// labels below are still localized.
        /// </summary>
        public GeneralSetting()
        {
            user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";
            // Makes the first Loaded event run the one-time setup in UserControl_Loaded.
            isFirstLoad = true;
            InitializeComponent();
            try
            {
                // Keys stored under the AppManager section of the ini; ar_key_n holds keys stored
                // under Common. Both lists go through the same copy-if-missing loop.
                string[] ar_key_s = { "MarginIsInteger", "AvgPriceShowDigitLength", "OrderBoxType", "SyncApConfig", 
                                      "SelfTradePrevention" ,
                                      "OrderBoxClickType", "OrderBoxOpenInWindow"};
                string[] ar_key_n = { "ShortDollarGreeks" };

                foreach (var key in ar_key_s)
                {
                    Logger.Debug(this, "[GeneralSetting] key=" + key);
                    // A null default lets the null check below tell a missing key apart from any
                    // value that was read.
                    string s = Util.ReadString("AppManager", key, null, user_setting);
                    Logger.Debug(this, "[GeneralSetting] 1 s=" + s);
                    if (s == null) //發現UserSetting.ini沒寫設定，改讀全域設定值
                    {
                        // When global data has no value either, nothing is written, so the key
                        // stays absent and later reads fall back to global data again.
                        s = Func.GetAppGlobalPermanentData(key, null, false);
                        Logger.Debug(this, "[GeneralSetting] 2 s=" + s);
                        if (s != null)
                        {
                            // Once the global value is copied into the ini, later reads find it
                            // there. For this key the user file then takes precedence over later
                            // changes to global data, because Reload reads the ini first.
                            Util.WriteString("AppManager", key, s, user_setting);
                        }
                    }
                }

                // Same seeding as above, but into the Common section, which is where Reload and
                // checkBox_shortDollarGreeks_Click read and write ShortDollarGreeks.
                foreach (var key in ar_key_n)
                {
                    Logger.Debug(this, "[GeneralSetting] key=" + key);
                    string s = Util.ReadString("Common", key, null, user_setting);
                    Logger.Debug(this, "[GeneralSetting] 1 s=" + s);
                    if (s == null) //發現UserSetting.ini沒寫設定，改讀全域設定值
                    {
                        s = Func.GetAppGlobalPermanentData(key, null, false);
                        Logger.Debug(this, "[GeneralSetting] 2 s=" + s);
                        if (s != null)
                        {
                            Util.WriteString("Common", key, s, user_setting);
                        }
                    }
                }

                // BrokerMode is copied from the common property to the ini on every construction,
                // replacing whatever the user file held, and Reload shows the checkbox from this
                // copy. Example: a property value of "1" writes BrokerMode=1, so the checkbox
                // appears ticked.
                string BrokerMode = Func.GetAppCommonProperty("BrokerMode", "0").ToString();
                Util.WriteString("Common", "BrokerMode", BrokerMode, user_setting);

                // For TW or TC4 these two global values are forced to "0" after seeding, so global
                // data no longer carries a "1" for them. A value already in the ini is not touched
                // here.
                if (Common.IsTW || Common.IsTC4)
                {
                    Func.SetAppGlobalPermanentData("SelfTradePrevention", "0");
                    Func.SetAppGlobalPermanentData("ShortDollarGreeks", "0");
                }


            }
            catch (Exception ex)
            {
                // A failure anywhere in the seeding is logged and construction continues.
                Logger.Exception(this, ex);
            }
            // Labels come from the resource table through Func.GetResource, with the inline text
            // as fallback. The three price-type texts on the next lines are assigned directly and
            // are not looked up.
            this.text_closeAllReverseMsg.Text = Func.GetResource("GeneralSetting.TradeConfirmMsg", "交易确认提示").ToString();
            this.text_plPriceType.Text = "即時損益試算使用價格";
            this.rBtn_plPriceType1.Content = "成交價";
            this.rBtn_plPriceType2.Content = "對手價";
            this.checkBox_oneInWindow.Content = Func.GetResource("GeneralSetting.OpenInWindow", "分离窗口开启").ToString();
            this.text_CloseWindowConfirmMsg.Text = Func.GetResource("GeneralSetting.CloseWindowConfirmMsg", "關閉視窗提示").ToString();
            this.radioBtn_CloseWindowConfirmMsg_On.Content = Func.GetResource("GeneralSetting.CloseWindowConfirmMsg.On", "顯示確認視窗").ToString();
            this.radioBtn_CloseWindowConfirmMsg_Off.Content = Func.GetResource("GeneralSetting.CloseWindowConfirmMsg.Off", "不顯示確認視窗").ToString();
            this.checkBox_syncSymbol.Content = Func.GetResource("GeneralSetting.SyncSymbol", "连动商品").ToString();
            this.text_ChartTrade.Text = Func.GetResource("GeneralSetting.ChartTrade", "技術圖表交易").ToString();
            this.radioBtn_ChartTradeConfirmMsg_On.Content = Func.GetResource("GeneralSetting.ChartTradeConfirmMsg.On", "顯示確認視窗").ToString();
            this.radioBtn_ChartTradeConfirmMsg_Off.Content = Func.GetResource("GeneralSetting.ChartTradeConfirmMsg.Off", "不顯示確認視窗").ToString();
            this.text_allClosePosition.Text = Func.GetResource("GeneralSetting.AllClosePosition", "未平倉查詢全平").ToString();
            this.rBtn_allClosePosition1.Content = Func.GetResource("GeneralSetting.AllClosePosition.On", "開啟").ToString();
            this.rBtn_allClosePosition2.Content = Func.GetResource("GeneralSetting.AllClosePosition.Off", "關閉").ToString();
        }

        /// <summary>
        /// Saves the broker-mode flag as "1" or "0" to the Common section and then passes the same
        /// value to memberAPI.SetGeneralService. The ini is written first, so if the service call
        /// throws, the ini already holds the new value and the error is logged.
        /// </summary>
        private void checkBox_brokerMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String setting = "";
                // IsChecked is a nullable bool; comparing it with true makes an indeterminate
                // (null) state count as unchecked.
                if (checkBox_brokerMode.IsChecked == true)
                {
                    setting = "1";
                }
                else
                {
                    setting = "0";
                }
                Util.WriteString("Common", "BrokerMode", setting, user_setting);
                MainContent.memberAPI.SetGeneralService("BrokerMode", setting);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes MarginIsInteger only when it differs from the current effective value, which is
        /// the ini entry or, when that is missing or empty, the global value. Example: ini empty,
        /// global "1", box cleared gives setting "0". That differs, so global data and the ini
        /// become "0" and App_MarginIsInteger is published with "0". Ticking the box again later
        /// finds "0" in the ini and writes "1".
        /// </summary>
        private void checkBox_marginIsInteger_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String setting = "1";
                if (checkBox_marginIsInteger.IsChecked == true)
                {
                    setting = "1";
                }
                else
                {
                    setting = "0";
                }


                // Same effective-value rule that Reload uses to tick this box, so the comparison
                // is made against the value the user saw.
                String sOld = Util.ReadString("AppManager", "MarginIsInteger", null, user_setting);
                if (sOld == null || sOld == "")
                {
                    sOld = Func.GetAppGlobalPermanentData("MarginIsInteger");
                }
                // Strings are compared by value. When nothing changed, there is no global write,
                // no ini write and no topic publish.
                if (sOld != setting)
                {
                    // Global data is updated first, then the ini, so both stores agree before the
                    // topic goes out.
                    Func.SetAppGlobalPermanentData("MarginIsInteger", setting);

                    Util.WriteString("AppManager", "MarginIsInteger", setting, user_setting);

                    Logger.Debug(this, "[checkBox_marginIsInteger_Click] MarginIsInteger=" + Util.ReadString("AppManager", "MarginIsInteger", "", user_setting));

                    // When memberAPI is null the topic is skipped without error, while both stores
                    // still hold the new value.
                    if (MainContent.memberAPI != null)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_MarginIsInteger " + setting });
                        MainContent.memberAPI.TopicPublish("App_MarginIsInteger", 0, setting, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The stored value is the selected index as text, so index 0 stores "0" and index 1 stores
        /// "1". With no selection (index -1) the setting is an empty string. That still differs
        /// from any stored non-empty value, so it is saved as empty.
        /// </summary>
        private void comboBox_avgPriceDecimal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                String setting = "";
                if (comboBox_avgPriceDecimal.SelectedIndex >= 0)
                {
                    setting = comboBox_avgPriceDecimal.SelectedIndex.ToString();
                }

                String sOld = Util.ReadString("AppManager", "AvgPriceShowDigitLength", null, user_setting);
                if (sOld == null || sOld == "")
                {
                    sOld = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength");
                }
                if (sOld != setting)
                {
                    Func.SetAppGlobalPermanentData("AvgPriceShowDigitLength", setting);

                    Util.WriteString("AppManager", "AvgPriceShowDigitLength", setting, user_setting);

                    Logger.Debug(this, "[comboBox_avgPriceDecimal_SelectionChanged] AvgPriceShowDigitLength=" + Util.ReadString("AppManager", "AvgPriceShowDigitLength", "", user_setting));

                    if (MainContent.memberAPI != null)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_AvgPriceShowDigitLength " + setting });
                        MainContent.memberAPI.TopicPublish("App_AvgPriceShowDigitLength", 0, setting, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Maps the three radio buttons to action 0, 1 or 2 and sends the result to
        /// TradeAdvAPI.SetSyntheticOrderAction. Nothing is written to the ini or to global data,
        /// which is why UserControl_Loaded reads the value back from the API. If no button is
        /// checked, action stays 0.
        /// </summary>
        private void radioBtn_washOrderSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int action = 0;
                if (radioBtn_washOrderSetting0.IsChecked == true)
                {
                    action = 0;
                }
                else if (radioBtn_washOrderSetting1.IsChecked == true)
                {
                    action = 1;
                }
                else if (radioBtn_washOrderSetting2.IsChecked == true)
                {
                    action = 2;
                }

                // Without a TradeAdvAPI the choice is not stored anywhere.
                if (MainContent.TradeAdvAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "SetSyntheticOrderAction action=" + action });
                    MainContent.TradeAdvAPI.SetSyntheticOrderAction(action);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Stores OrderBoxType "0" in both global data and the ini. Reload ticks radioBtn_orderBox1
        /// only for "0" and treats any other value, including a missing one, as the second option.
        /// No topic is published for this key.
        /// </summary>
        private void radioBtn_orderBox1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SetAppGlobalPermanentData("OrderBoxType", "0");
                Util.WriteString("AppManager", "OrderBoxType", "0", user_setting);
                Logger.Debug(this, "[radioBtn_orderBox1_Click] OrderBoxType=" + Util.ReadString("AppManager", "OrderBoxType", "", user_setting));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Counterpart of radioBtn_orderBox1_Click that stores "1".
        /// </summary>
        private void radioBtn_orderBox2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SetAppGlobalPermanentData("OrderBoxType", "1");
                Util.WriteString("AppManager", "OrderBoxType", "1", user_setting);
                Logger.Debug(this, "[radioBtn_orderBox2_Click] OrderBoxType=" + Util.ReadString("AppManager", "OrderBoxType", "", user_setting));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// True until the first Loaded event. Loaded can fire again when the control is re-added to
        /// the visual tree; only the first time runs the one-time block, while Reload runs every
        /// time.
        /// </summary>
        Boolean isFirstLoad;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //第一次開啟"下單組態設定"視窗，才做初始化跟判斷式
                if (isFirstLoad)
                {
                    // Cleared before the work below. Even if that work throws, later loads skip
                    // this block and go straight to Reload.
                    isFirstLoad = false;
                    if (MainContent.TradeAdvAPI != null)
                    {
                        // Only the values 0, 1 and 2 select a button; any other value leaves all
                        // three buttons as they are.
                        int action = MainContent.TradeAdvAPI.GetSyntheticOrderAction();
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetSyntheticOrderAction action=" + action });
                        if (action == 0)
                        {
                            radioBtn_washOrderSetting0.IsChecked = true;
                        }
                        else if (action == 1)
                        {
                            radioBtn_washOrderSetting1.IsChecked = true;
                        }
                        else if (action == 2)
                        {
                            radioBtn_washOrderSetting2.IsChecked = true;
                        }
                    }

                    // The empty branch keeps checkBox_oneInWindow visible when Common.IsM2 is set
                    // or the system name contains either listed name; every other system hides it.
                    // Reload can still hide it later through Master2_MiniModeSwitch, and no code
                    // here makes it visible again.
                    if (Common.IsM2 || MainContent.TCSystemName.Contains("MCTrader2") || MainContent.TCSystemName.Contains("MCTrader14"))
                    {

                    }
                    else
                    {
                        this.checkBox_oneInWindow.Visibility = Visibility.Hidden;
                    }
                }

                // Reload runs on every Loaded event, so the controls are rebuilt from the current
                // stores each time.
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies each option from its stores into the controls, then sets visibility and row
        /// heights. For most keys the ini wins, and global data is the fallback when the ini value
        /// is missing or empty. Some keys are also written back to the ini so they exist
        /// afterwards. Setting IsChecked in code does not raise Click, so the click handlers do not
        /// run during Reload. Everything runs in one try, so an exception stops the remaining
        /// steps.
        /// </summary>
        public void Reload()
        {
            try
            {
                // This local shadows the field of the same name; both are built from the same
                // expression.
                String user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";

                // ShowNewOrderPlaceCountMessage uses global data (default "0") as the base, and a
                // non-empty ini value replaces it. Example: global "1" and no ini entry gives "1",
                // so the box is ticked; an ini value of "0" gives "0", so the box is cleared.
                String sShowNewOrderPlaceCountMessage = Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0", true);
                // The ini is read only when the file exists. Nothing is written back for this key
                // here, so only the click handler creates it.
                if (System.IO.File.Exists(user_setting))
                {
                    String m_ShowNewOrderPlaceCountMessage = Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", "", user_setting);
                    if (!string.IsNullOrEmpty(m_ShowNewOrderPlaceCountMessage))
                    {
                        sShowNewOrderPlaceCountMessage = m_ShowNewOrderPlaceCountMessage;
                    }
                }

                if (sShowNewOrderPlaceCountMessage == "1")
                {
                    checkBox_ShowFitOrderFreqMessage.IsChecked = true;
                }
                else
                {
                    checkBox_ShowFitOrderFreqMessage.IsChecked = false;
                }

                //下删改单时
                String sShowChangeDeleteOrderMessage = "1";
                // Defaults to "1" when the file or key is missing; any value other than "1"
                // selects radioBtn_changeDeleteOrder0.
                if (System.IO.File.Exists(user_setting))
                {
                    sShowChangeDeleteOrderMessage = Util.ReadString("Common", "ShowChangeDeleteOrderMessage", "1", user_setting);
                }
                if (sShowChangeDeleteOrderMessage == "1")
                {
                    radioBtn_changeDeleteOrder1.IsChecked = true;
                }
                else
                {
                    radioBtn_changeDeleteOrder0.IsChecked = true;
                }
                // Storing the resolved value means a missing key is written as "1".
                Util.WriteString("Common", "ShowChangeDeleteOrderMessage", sShowChangeDeleteOrderMessage, user_setting);

                //DoNotShowCancelCloseWorkingMsg=1 ==> 不顯示刪除視窗
                //DoNotShowCancelCloseWorkingMsg=0 ==> 顯示刪除視窗
                String sDoNotShowCancelCloseWorkingMsg = "0";
                if (System.IO.File.Exists(user_setting))
                {
                    sDoNotShowCancelCloseWorkingMsg = Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", user_setting);
                }
                // The checkbox is the inverse of the key: it is ticked when the key is "0". A
                // missing file or key reads as "0", so the box starts ticked.
                if (sDoNotShowCancelCloseWorkingMsg == "0")
                {
                    checkBox_TradeConfirmMsg.IsChecked = true;
                }
                else
                {
                    checkBox_TradeConfirmMsg.IsChecked = false;
                    // The row is set to Auto here; the TW/TC4 block further down sets every row
                    // except 3 to zero height and then reopens this one.
                    if (Common.IsTW || Common.IsTC4)
                    {
                        this.row_TradeConfirmMsg.Height = GridLength.Auto;
                    }
                }
                // Written back like the previous key, so the key is present in the ini after this
                // step.
                Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", sDoNotShowCancelCloseWorkingMsg, user_setting);


                //ShowCloseWindowConfirmMsg=1 ==> 關閉視窗提示 顯示確認視窗 (台灣版有此設定)
                //ShowCloseWindowConfirmMsg=0 ==> 關閉視窗提示 不顯示確認視窗 (台灣版有此設定)
                if (Common.IsTW || Common.IsTC4)
                {
                    // Only for TW/TC4: the default "1" selects the On button, any other value
                    // selects Off, and the resolved value is stored back. Other versions neither
                    // read nor write this key, and their row is collapsed further down.
                    String sShowCloseWindowConfirmMsg = "1";
                    if (System.IO.File.Exists(user_setting))
                    {
                        sShowCloseWindowConfirmMsg = Util.ReadString("Common", "ShowCloseWindowConfirmMsg", "1", user_setting);
                    }
                    if (sShowCloseWindowConfirmMsg == "1")
                    {
                        radioBtn_CloseWindowConfirmMsg_On.IsChecked = true;
                    }
                    else
                    {
                        radioBtn_CloseWindowConfirmMsg_Off.IsChecked = true;
                    }
                    Util.WriteString("Common", "ShowCloseWindowConfirmMsg", sShowCloseWindowConfirmMsg, user_setting);
                }

                //EnableChartTradeConfirmMsg = 1 ==> 技術圖表交易開啟視窗
                //ChartTradeConfirmMsg=1 ==> 技術圖表交易開啟視窗 開啟確認視窗
                //ChartTradeConfirmMsg=0 ==> 技術圖表交易開啟視窗 關閉確認視窗
                String EnableChartTradeConfirmMsg = "";
                // EnableChartTradeConfirmMsg comes from global data only, with default "1" for TC4
                // and "0" otherwise. The same value later decides whether row_ChartTradeConfirmMsg
                // is shown. Example: TC4 with no stored value gives "1", so the radios are set and
                // the row is made Auto.
                if (Common.IsTC4)
                {
                    EnableChartTradeConfirmMsg = Func.GetAppGlobalPermanentData("EnableChartTradeConfirmMsg", "1", false);
                }
                else
                {
                    EnableChartTradeConfirmMsg = Func.GetAppGlobalPermanentData("EnableChartTradeConfirmMsg", "0", false);
                }
                if (EnableChartTradeConfirmMsg == "1")
                {
                    // Inside the enabled branch, ChartTradeConfirmMsg follows the same steps as
                    // ShowCloseWindowConfirmMsg: read with default "1", select a button, write
                    // back.
                    String sShowChartTradeConfirmMsg = "1";
                    if (System.IO.File.Exists(user_setting))
                    {
                        sShowChartTradeConfirmMsg = Util.ReadString("Common", "ChartTradeConfirmMsg", "1", user_setting);
                    }
                    if (sShowChartTradeConfirmMsg == "1")
                    {
                        radioBtn_ChartTradeConfirmMsg_On.IsChecked = true;
                    }
                    else
                    {
                        radioBtn_ChartTradeConfirmMsg_Off.IsChecked = true;
                    }
                    Util.WriteString("Common", "ChartTradeConfirmMsg", sShowChartTradeConfirmMsg, user_setting);
                }

                //自成交預防
                String sSelfTradePrevention = Util.ReadString("AppManager", "SelfTradePrevention", null, user_setting);
                // A missing or empty ini value falls back to global data with default "1", so with
                // neither store set the box starts ticked. For TW/TC4 the constructor has set the
                // global value to "0", so there the box starts cleared unless the ini holds a
                // value.
                if (sSelfTradePrevention == null || sSelfTradePrevention == "")
                {
                    sSelfTradePrevention = Func.GetAppGlobalPermanentData("SelfTradePrevention", "1");
                }
                if (sSelfTradePrevention == "1")
                {
                    checkBox_SelfTradePrevention.IsChecked = true;
                }
                else
                {
                    checkBox_SelfTradePrevention.IsChecked = false;
                }

                //即時損益試算-中間價
                String strPamar = MainContent.TradeAdvAPI != null ? MainContent.TradeAdvAPI.GetTradeCustom("ALL", "ALL", "") : null;
                JObject jsonData = null;
                try
                {
                    // A null string (no TradeAdvAPI) or text that is not a JSON object throws
                    // inside Parse. The empty catch leaves jsonData null, so the default below
                    // applies.
                    jsonData = JObject.Parse(strPamar);
                }
                catch (Exception)
                {
                }
                // MiddlePrice "0" selects rBtn_plPriceType1 and "2" selects rBtn_plPriceType2; any
                // other value is ignored here.
                if (jsonData != null)
                {
                    if (jsonData["MiddlePrice"] != null)
                    {
                        if (jsonData["MiddlePrice"].ToString() == "0")
                        {
                            rBtn_plPriceType1.IsChecked = true;
                        }
                        else if (jsonData["MiddlePrice"].ToString() == "2")
                        {
                            rBtn_plPriceType2.IsChecked = true;
                        }
                    }
                }
                // If neither button is checked at this point, the first one is chosen, which
                // corresponds to the "0" fallback RestoreTradeCustom uses. A button checked by an
                // earlier Reload stays checked when the API gives no usable value.
                if (rBtn_plPriceType1.IsChecked != true && rBtn_plPriceType2.IsChecked != true)
                {
                    rBtn_plPriceType1.IsChecked = true;
                }

                //未平倉查詢全平(僅台灣版有設定)
                String sEnableAllClosePosition = Func.GetAppGlobalPermanentData("EnableAllClosePosition", "1", false);
                // EnableAllClosePosition uses global data (default "1") as the base, and a
                // non-empty ini value wins. When the ini has no value, the global value is written
                // into it, so later reads take the ini copy. Any value other than "1" selects
                // rBtn_allClosePosition2.
                String m_EnableAllClosePosition = Util.ReadString("Common", "EnableAllClosePosition", "", user_setting);
                if (!string.IsNullOrEmpty(m_EnableAllClosePosition))
                {
                    sEnableAllClosePosition = m_EnableAllClosePosition;
                }
                else
                {
                    Util.WriteString("Common", "EnableAllClosePosition", sEnableAllClosePosition, user_setting);
                }
                if (sEnableAllClosePosition == "1")
                {
                    rBtn_allClosePosition1.IsChecked = true;
                }
                else
                {
                    rBtn_allClosePosition2.IsChecked = true;
                }

                // BrokerMode is read only from the ini, which the constructor filled from the
                // common property.
                String sBrokerMode = Util.ReadString("Common", "BrokerMode", "0", user_setting);
                if (sBrokerMode == "1")
                {
                    this.checkBox_brokerMode.IsChecked = true;
                }
                else
                {
                    this.checkBox_brokerMode.IsChecked = false;
                }

                // Same effective-value rule as checkBox_marginIsInteger_Click. If both stores are
                // empty, whatever GetAppGlobalPermanentData returns without a default is used, and
                // anything other than "1" clears the box.
                String sMarginIsInteger = Util.ReadString("AppManager", "MarginIsInteger", null, user_setting);
                if (sMarginIsInteger == null || sMarginIsInteger == "")
                {
                    sMarginIsInteger = Func.GetAppGlobalPermanentData("MarginIsInteger");
                }
                if (sMarginIsInteger == "1")
                {
                    this.checkBox_marginIsInteger.IsChecked = true;
                }
                else
                {
                    this.checkBox_marginIsInteger.IsChecked = false;
                }

                //EnableShortDollarGreeks=1 : 參數設定UI顯示
                if (Func.GetAppGlobalPermanentData("EnableShortDollarGreeks", "0", false) == "1" || Common.IsM2)
                {
                    // The checkbox is shown when EnableShortDollarGreeks is "1" or Common.IsM2 is
                    // set. Its value then comes from the Common section of the ini, with global
                    // data as fallback.
                    this.checkBox_shortDollarGreeks.Visibility = Visibility.Visible;
                    String sShortDollarGreeks = Util.ReadString("Common", "ShortDollarGreeks", "", user_setting);
                    if (sShortDollarGreeks == null || sShortDollarGreeks == "")
                    {
                        sShortDollarGreeks = Func.GetAppGlobalPermanentData("ShortDollarGreeks");
                    }
                    if (sShortDollarGreeks == "1")
                    {
                        this.checkBox_shortDollarGreeks.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_shortDollarGreeks.IsChecked = false;
                    }
                }
                else
                {
                    // When the option is not offered, the value is forced to "0" in both global
                    // data and the ini, so neither store keeps a "1" while the checkbox is hidden.
                    Func.SetAppGlobalPermanentData("ShortDollarGreeks", "0");
                    Util.WriteString("Common", "ShortDollarGreeks", "0", user_setting);
                    this.checkBox_shortDollarGreeks.Visibility = Visibility.Hidden;
                }

                String sAvgPriceShowDigitLength = Util.ReadString("AppManager", "AvgPriceShowDigitLength", null, user_setting);
                if (sAvgPriceShowDigitLength == null || sAvgPriceShowDigitLength == "")
                {
                    sAvgPriceShowDigitLength = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength");
                }
                // Only 0 and 1 map to combo indexes. A value that does not parse, or any other
                // number such as 2, leaves the current selection unchanged. Example: "1" selects
                // the second item.
                int intAvgPriceShowDigitLength = -1;
                if (Int32.TryParse(sAvgPriceShowDigitLength, out intAvgPriceShowDigitLength))
                {
                    if (intAvgPriceShowDigitLength == 0 || intAvgPriceShowDigitLength == 1)
                    {
                        // Setting SelectedIndex raises SelectionChanged when the index changes.
                        // The handler then finds the stored value equal to the new index and
                        // writes nothing.
                        this.comboBox_avgPriceDecimal.SelectedIndex = intAvgPriceShowDigitLength;
                    }
                }
                //拆大單參數
                String sOrderBoxType = Util.ReadString("AppManager", "OrderBoxType", null, user_setting);
                if (sOrderBoxType == null || sOrderBoxType == "")
                {
                    sOrderBoxType = Func.GetAppGlobalPermanentData("OrderBoxType");
                }
                // "0" selects radioBtn_orderBox1; anything else, including a value still missing
                // after the fallback, selects radioBtn_orderBox2.
                if (sOrderBoxType == "0")
                {
                    this.radioBtn_orderBox1.IsChecked = true;
                }
                else
                {
                    this.radioBtn_orderBox2.IsChecked = true;
                }

                //拆大單參數：分離窗口開啟
                String sOrderBoxOpenInWindow = Util.ReadString("AppManager", "OrderBoxOpenInWindow", null, user_setting);
                if (sOrderBoxOpenInWindow == null || sOrderBoxOpenInWindow == "")
                {
                    // Unlike most keys here, OrderBoxOpenInWindow falls back with an explicit
                    // default of "1". With no stored value the box starts ticked, even where it
                    // has been hidden.
                    sOrderBoxOpenInWindow = Func.GetAppGlobalPermanentData("OrderBoxOpenInWindow", "1");
                }
                if (sOrderBoxOpenInWindow == "1")
                {
                    this.checkBox_oneInWindow.IsChecked = true;
                }
                else
                {
                    this.checkBox_oneInWindow.IsChecked = false;
                }

                //拆大單參數：同步連動商品

                String sOrderBoxSyncSymbol = Util.ReadString("AppManager", "OrderBoxSyncSymbol", null, user_setting);
                // This key is not part of the constructor's seeding, and checkBox_syncSymbol_Click
                // writes only the ini. Global data therefore supplies the value only until the
                // first click.
                if (sOrderBoxSyncSymbol == null || sOrderBoxSyncSymbol == "")
                {
                    sOrderBoxSyncSymbol = Func.GetAppGlobalPermanentData("OrderBoxSyncSymbol");
                }
                if (sOrderBoxSyncSymbol == "1")
                {
                    this.checkBox_syncSymbol.IsChecked = true;
                }
                else
                {
                    this.checkBox_syncSymbol.IsChecked = false;
                }

                String sOrderBoxClickType = Util.ReadString("AppManager", "OrderBoxClickType", null, user_setting);
                if (sOrderBoxClickType == null || sOrderBoxClickType == "")
                {
                    sOrderBoxClickType = Func.GetAppGlobalPermanentData("OrderBoxClickType");
                }
                // "0" selects radioBtn_orderBoxClick1 and anything else selects
                // radioBtn_orderBoxClick2; the controls are then shown only when Common.IsM2 is
                // set.
                if (sOrderBoxClickType == "0")
                {
                    this.radioBtn_orderBoxClick1.IsChecked = true;
                }
                else
                {
                    this.radioBtn_orderBoxClick2.IsChecked = true;
                }
                if (Common.IsM2)
                {
                    this.text_orderBoxClick.Visibility = Visibility.Visible;
                    this.stackPanel_orderBoxClick.Visibility = Visibility.Visible;
                }
                else
                {
                    this.text_orderBoxClick.Visibility = Visibility.Hidden;
                    this.stackPanel_orderBoxClick.Visibility = Visibility.Hidden;
                }

                // Four values are recognized. "0" and "1" set the checkbox normally. "2" and "-1"
                // fix it ticked or cleared, disable it, and hide it along with its label. Any
                // other value, including empty, leaves the checkbox as it was.
                String sSyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting);
                if (sSyncApConfig == null || sSyncApConfig == "")
                {
                    sSyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig");
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "SyncApConfig=" + sSyncApConfig });
                if (sSyncApConfig == "0")
                {
                    this.checkBox_syncApConfig.IsChecked = false;
                }
                else if (sSyncApConfig == "1")
                {
                    this.checkBox_syncApConfig.IsChecked = true;
                }
                else if (sSyncApConfig == "2")//強制開啟
                {
                    this.checkBox_syncApConfig.IsChecked = true;
                    // No code here re-enables or re-shows this checkbox. After a "2" or "-1", it
                    // stays hidden and disabled for the life of this panel, even if the value
                    // later becomes "0" or "1".
                    this.checkBox_syncApConfig.IsEnabled = false;
                    this.checkBox_syncApConfig.Visibility = Visibility.Hidden;
                    this.text_syncApConfig.Visibility = Visibility.Hidden;
                }
                else if (sSyncApConfig == "-1")//強制關閉
                {
                    this.checkBox_syncApConfig.IsChecked = false;
                    this.checkBox_syncApConfig.IsEnabled = false;
                    this.checkBox_syncApConfig.Visibility = Visibility.Hidden;
                    this.text_syncApConfig.Visibility = Visibility.Hidden;
                }

                // The broker-mode controls are visible unless global EnableBrokerMode is "0"; a
                // missing value reads as "1".
                if (Func.GetAppGlobalPermanentData("EnableBrokerMode", "1", false) == "0")
                {
                    this.text_brokerMode.Visibility = Visibility.Hidden;
                    this.checkBox_brokerMode.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.text_brokerMode.Visibility = Visibility.Visible;
                    this.checkBox_brokerMode.Visibility = Visibility.Visible;
                }


                // ShowSetting_ShowChangeDeleteOrderMessage (default "0") decides whether the
                // change/delete confirmation row is shown. It is checked again below to reopen
                // that grid row for TW/TC4.
                String SelfTAdvUserChgDelAlert = Func.GetAppGlobalPermanentData("ShowSetting_ShowChangeDeleteOrderMessage", "0", false);// 0:關閉 1:開啟
                //下删改单时
                if (SelfTAdvUserChgDelAlert == "1")
                {
                    this.text_changeDeleteOrder.Visibility = Visibility.Visible;
                    this.stackPanel_changeDeleteOrder.Visibility = Visibility.Visible;
                    // Labels for this row are assigned only in the visible branch.
                    this.text_changeDeleteOrder.Text = Func.GetResource("GeneralSetting.k15", "下删改单时").ToString();
                    this.radioBtn_changeDeleteOrder0.Content = Func.GetResource("GeneralSetting.k17", "不显示确认视窗").ToString();
                    this.radioBtn_changeDeleteOrder1.Content = Func.GetResource("GeneralSetting.k16", "显示确认视窗").ToString();
                }
                else
                {
                    this.text_changeDeleteOrder.Visibility = Visibility.Hidden;
                    this.stackPanel_changeDeleteOrder.Visibility = Visibility.Hidden;
                }




                // For TW (tested here through Common.version_type) or TC4, every grid row except
                // index 3 is collapsed to zero height, and selected rows are reopened afterwards.
                // Example: with five rows, rows 0, 1, 2 and 4 get height 0 and row 3 keeps its
                // height.
                if (Common.version_type == Common.VersionType.TW || Common.IsTC4)
                {
                    // Errors in this layout block, such as a row index outside RowDefinitions, are
                    // swallowed so the rest of Reload still runs.
                    try
                    {
                        //全部歸0
                        for (int i = 0; i < this.grid.RowDefinitions.Count; i++)
                        {
                            if (i != 3)//但保留交易到內部撮合單
                                this.grid.RowDefinitions[i].Height = new GridLength(0);

                        }

                        this.text_washOrderSetting.Margin = new Thickness(0, 0, 0, 0);
                        this.stackPanel_washOrderSetting.Margin = new Thickness(0, 0, 0, 0);

                        if (SelfTAdvUserChgDelAlert == "1")
                        {
                            // The row is found from the grid position of text_changeDeleteOrder,
                            // so moving that control in XAML changes which row is reopened.
                            int row_idx = Grid.GetRow(text_changeDeleteOrder);
                            if (row_idx >= 0)
                            {
                                this.grid.RowDefinitions[row_idx].Height = GridLength.Auto; //顯示此設定列
                            }
                        }

                        if (sDoNotShowCancelCloseWorkingMsg != "0")
                        {
                            this.row_TradeConfirmMsg.Height = GridLength.Auto;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                // These row assignments run after the TW/TC4 collapse, so they set the final
                // height of their rows in every version. The price-type row needs TW/TC4 and also
                // EnablePLPriceTypeSetting "1".
                String EnablePLPriceTypeSetting = Func.GetAppGlobalPermanentData("EnablePLPriceTypeSetting", "0", false);
                if ((Common.IsTW || Common.IsTC4) && EnablePLPriceTypeSetting == "1")
                {
                    this.row_plPriceType.Height = GridLength.Auto;
                }
                else
                {
                    this.row_plPriceType.Height = new GridLength(0);
                }

                if (Common.IsTW || Common.IsTC4)
                {
                    this.row_CloseWindowConfirmMsg.Height = GridLength.Auto;
                }
                else
                {
                    this.row_CloseWindowConfirmMsg.Height = new GridLength(0);
                }

                // Uses the EnableChartTradeConfirmMsg value resolved earlier, so the row appears
                // exactly when its radios were set.
                if (EnableChartTradeConfirmMsg == "1")
                {
                    this.row_ChartTradeConfirmMsg.Height = GridLength.Auto;
                }
                else
                {
                    this.row_ChartTradeConfirmMsg.Height = new GridLength(0);
                }

                if (Common.IsTW || Common.IsTC4)
                {
                    this.row_allClosePosition.Height = GridLength.Auto;
                }
                else
                {
                    this.row_allClosePosition.Height = new GridLength(0);
                }

                // An empty resource, or the text "NULL" in any letter case, hides the third
                // wash-order option.
                String brokeradv8 = Func.GetResource("GeneralSetting.k04", "").ToString();
                if (String.IsNullOrEmpty(brokeradv8) || brokeradv8.ToUpper() == "NULL")
                {
                    this.radioBtn_washOrderSetting2.Visibility = Visibility.Hidden;
                }

                // Master2_MiniModeSwitch "0" hides checkBox_oneInWindow. The default "1" leaves
                // its visibility as UserControl_Loaded set it.
                String EnableMW2Setting = Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false);
                if (EnableMW2Setting == "0")
                {
                    this.checkBox_oneInWindow.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {

                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Pushes stored preferences back into TradeAdvAPI: the SelfTradePrevention flag for every
        /// version and, for TW/TC4, the MiddlePrice price type. TradeAdvAPI is used directly, so
        /// this must be called after that API exists; any failure is logged by the outer catch.
        /// </summary>
        public void RestoreTradeCustom()
        {
            try
            {
                String user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";

                // Same effective-value rule as Reload: the ini first, then global data with
                // default "1".
                String sSelfTradePrevention = Util.ReadString("AppManager", "SelfTradePrevention", null, user_setting);
                if (sSelfTradePrevention == null || sSelfTradePrevention == "")
                {
                    sSelfTradePrevention = Func.GetAppGlobalPermanentData("SelfTradePrevention", "1");
                }
                if (sSelfTradePrevention == "1")
                {
                    MainContent.TradeAdvAPI.SetTradeCustom("SelfTradePrevention", "", "1");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[RestoreTradeCustom] SetTradeCustom SelfTradePrevention 1" });
                }
                else
                {
                    MainContent.TradeAdvAPI.SetTradeCustom("SelfTradePrevention", "", "0");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[RestoreTradeCustom] SetTradeCustom SelfTradePrevention 0" });
                }

                if (Common.IsTW || Common.IsTC4)
                {
                    String sTradePreferenceIni = Prop.AppRootPath + "TradePreference.ini";
                    // PL_PRICE_TYPE is looked up in TradePreference.ini, then in
                    // TradePreference_default.ini, and otherwise defaults to "0". These files sit
                    // under Prop.AppRootPath, not the global root used for UserSetting.ini.
                    // Example: empty in the first file and "2" in the default file gives "2".
                    String def_PL_PRICE_TYPE = Util.ReadString("ALL", "PL_PRICE_TYPE", "", sTradePreferenceIni);
                    if (string.IsNullOrEmpty(def_PL_PRICE_TYPE))
                    {
                        String TradePreferenceIni = Prop.AppRootPath + "TradePreference_default.ini";
                        def_PL_PRICE_TYPE = Util.ReadString("ALL", "PL_PRICE_TYPE", "", TradePreferenceIni);
                    }
                    if (string.IsNullOrEmpty(def_PL_PRICE_TYPE))
                    {
                        def_PL_PRICE_TYPE = "0";
                    }

                    // The lock makes this read-modify-write of the ALL/ALL JSON exclusive with
                    // rBtn_plPriceType_Click and with any other code locking
                    // MainContent.TradeCustomLockObj. Without it, one writer could overwrite the
                    // other's MiddlePrice between the get and the set.
                    lock (MainContent.TradeCustomLockObj)
                    {
                        //即時損益試算-中間價
                        String strPamar = MainContent.TradeAdvAPI.GetTradeCustom("ALL", "ALL", "");
                        JObject jsonData = null;
                        try
                        {
                            jsonData = JObject.Parse(strPamar);
                        }
                        catch (Exception)
                        {
                        }
                        // A null or unparseable string is replaced by an empty object, so in that
                        // case the set below sends only MiddlePrice.
                        if (jsonData == null)
                        {
                            jsonData = new JObject();
                        }

                        // Nothing is sent when MiddlePrice already equals the preference. Example:
                        // a stored {"MiddlePrice":"0","X":1} with preference "2" becomes
                        // {"MiddlePrice":"2","X":1} and is sent, keeping the other keys.
                        if (jsonData["MiddlePrice"] == null || jsonData["MiddlePrice"].ToString() != def_PL_PRICE_TYPE)
                        {
                            ////變更
                            jsonData["MiddlePrice"] = def_PL_PRICE_TYPE;
                            strPamar = jsonData.ToString(Formatting.None);

                            //SetTradeCustom Account=ALL Symbol=ALL strPamar={"MiddlePrice":"0"}
                            MainContent.TradeAdvAPI.SetTradeCustom("ALL", "ALL", strPamar);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[RestoreTradeCustom] SetTradeCustom Account=ALL Symbol=ALL strPamar=" + strPamar + " MiddlePrice=" + def_PL_PRICE_TYPE });

                            // After the ALL/ALL value changes, any MiddlePrice under the FUTURE,
                            // OPTION or STOCK entries is removed, so those kinds no longer carry
                            // their own value. Entries without the key, or whose text does not
                            // parse, are not written.
                            foreach (var symbolKind in new string[] { "FUTURE", "OPTION", "STOCK" })
                            {
                                ////先GET
                                strPamar = MainContent.TradeAdvAPI.GetTradeCustom("ALL", symbolKind, "");
                                jsonData = null;
                                try
                                {
                                    jsonData = JObject.Parse(strPamar);
                                }
                                catch (Exception)
                                {
                                }
                                ////如果是有的設定值才需要清除掉
                                if (jsonData != null && jsonData["MiddlePrice"] != null)
                                {
                                    jsonData.Remove("MiddlePrice");

                                    strPamar = jsonData.ToString(Formatting.None);

                                    MainContent.TradeAdvAPI.SetTradeCustom("ALL", symbolKind, strPamar);
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[RestoreTradeCustom] 清除設定 SetTradeCustom Account=ALL Symbol=" + symbolKind + " strPamar=" + strPamar + " MiddlePrice=" + def_PL_PRICE_TYPE });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region 從web登入取得AP_CONFG
        /// <summary>
        /// Ticking opens DialogWindow 85 modally and acts on how it closes. On true, if both
        /// RiskSetting strings are empty it shows DialogWindow 86 and clears the box; otherwise it
        /// saves SyncApConfig=1 and calls RiskSetting_ApConfig_To_Local. On false with is_ignore it
        /// clears the box; on false otherwise it saves "1" and calls RiskSetting_Local_To_ApConfig.
        /// A null DialogResult changes nothing. Unticking saves "0" to both stores with no dialog.
        /// </summary>
        private void CheckBox_syncApConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_syncApConfig.IsChecked == true)
                {
                    DialogWindow win = new DialogWindow(85, true, "", "", true);
                    try
                    {
                        // The owner is the settings window when it is loaded, otherwise the main
                        // window when that is loaded; if neither is loaded, the dialog has no
                        // owner.
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            win.Owner = MainContent.allSettingWin;
                        }
                        else if (Application.Current.MainWindow.IsLoaded)
                        {
                            win.Owner = Application.Current.MainWindow;
                        }

                        // A MainWindowPostfix of "4" centers the dialog on screen even when an
                        // owner was set.
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception) //Owner設定若有會掛掉，就直接設定
                    {
                        // If setting the owner throws, the dialog is centered on screen, shown in
                        // the taskbar, and titled from the login-window resource plus the culture
                        // postfix.
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = "" + Func.GetResource("App.LoginWindowTitle", "" + Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    win.ShowDialog();
                    // ShowDialog blocks until the dialog closes; the outcome is then read from
                    // DialogResult.
                    if (win.DialogResult.HasValue)
                    {
                        if (win.DialogResult.Value == true)
                        {
                            // When both strings are empty, the box is cleared, no setting is
                            // saved, and a second dialog is shown using the same owner rules.
                            if (RiskSetting.userSettingData == "" && RiskSetting.defaultSettingData == "")
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckBox_syncApConfig_Click] userSettingData and defaultSettingData is empty --> SyncApConfig=0" });
                                checkBox_syncApConfig.IsChecked = false;
                                DialogWindow win2 = new DialogWindow(86, true, "", "", true);
                                try
                                {
                                    if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                                    {
                                        win2.Owner = MainContent.allSettingWin;
                                    }
                                    else if (Application.Current.MainWindow.IsLoaded)
                                    {
                                        win2.Owner = Application.Current.MainWindow;
                                    }
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception) //Owner設定若有會掛掉，就直接設定
                                {
                                    win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win2.ShowInTaskbar = true;
                                    win2.Title = "" + Func.GetResource("App.LoginWindowTitle", "" + Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                }
                                win2.ShowDialog();
                            }
                            else
                            {
                                // Global data is written first, then the ini, then RiskSetting is
                                // called, so the flag is stored even if that call throws.
                                Func.SetAppGlobalPermanentData("SyncApConfig", "1");
                                Util.WriteString("AppManager", "SyncApConfig", "1", user_setting);//存入userSetting.ini
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "Change SyncApConfig=1" });
                                RiskSetting.self.RiskSetting_ApConfig_To_Local();
                            }
                        }
                        else
                        {
                            if (win.is_ignore)
                            {
                                checkBox_syncApConfig.IsChecked = false;
                            }
                            else
                            {
                                Func.SetAppGlobalPermanentData("SyncApConfig", "1");
                                Util.WriteString("AppManager", "SyncApConfig", "1", user_setting);//存入userSetting.ini
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "Change SyncApConfig=1" });
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "is_COMMAND_MSG_BROKER_READY=" + TradeAccount.is_COMMAND_MSG_BROKER_READY });
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "is_COMMAND_MSG_PERMISSION_READY=" + Setting.is_COMMAND_MSG_PERMISSION_READY });
                                RiskSetting.self.RiskSetting_Local_To_ApConfig();
                            }
                        }
                    }
                }
                else
                {
                    Func.SetAppGlobalPermanentData("SyncApConfig", "0");
                    Util.WriteString("AppManager", "SyncApConfig", "0", user_setting);//存入userSetting.ini
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "Change SyncApConfig=0" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// Unlike checkBox_marginIsInteger_Click, this writes and publishes on every click without
        /// comparing against the stored value. The key lives in the Common section of the ini.
        /// </summary>
        private void checkBox_shortDollarGreeks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String setting = "1";
                if (checkBox_shortDollarGreeks.IsChecked == true)
                {
                    setting = "1";
                }
                else
                {
                    setting = "0";
                }

                Func.SetAppGlobalPermanentData("ShortDollarGreeks", setting);

                Util.WriteString("Common", "ShortDollarGreeks", setting, user_setting);

                Logger.Debug(this, "[checkBox_shortDollarGreeks_Click] ShortDollarGreeks=" + Util.ReadString("Common", "ShortDollarGreeks", "", user_setting));

                if (MainContent.memberAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_ShortDollarGreeks " + setting });
                    MainContent.memberAPI.TopicPublish("App_ShortDollarGreeks", 0, setting, "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes "1" or "0" to the Common section only when the ini file already exists, the same
        /// condition under which Reload reads it. Global data is not changed, so Reload's global
        /// default applies whenever the key is missing.
        /// </summary>
        private void checkBox_ShowFitOrderFreqMessage_Click(object sender, RoutedEventArgs e)
        {
            String user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";

            if (System.IO.File.Exists(user_setting))
            {
                String val = checkBox_ShowFitOrderFreqMessage.IsChecked.Value ? "1" : "0";
                Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", val, user_setting);
            }
        }

        /// <summary>
        /// The change/delete message choice is stored only in the ini; Reload reads it back with
        /// default "1".
        /// </summary>
        private void radioBtn_changeDeleteOrder0_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteString("Common", "ShowChangeDeleteOrderMessage", "0", user_setting);
        }

        private void radioBtn_changeDeleteOrder1_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteString("Common", "ShowChangeDeleteOrderMessage", "1", user_setting);
        }

        /// <summary>
        /// The flag is written to global data, to the user file and to TradeAdvAPI. When
        /// TradeAdvAPI is null, only global data and the user file are updated.
        /// </summary>
        private void checkBox_SelfTradePrevention_Click(object sender, RoutedEventArgs e)
        {
            // Reload and RestoreTradeCustom read this flag from the ini first, so the ini write
            // determines what the next restore pushes to TradeAdvAPI.
            if (checkBox_SelfTradePrevention.IsChecked == true)
            {
                Func.SetAppGlobalPermanentData("SelfTradePrevention", "1");
                Util.WriteString("AppManager", "SelfTradePrevention", "1", user_setting);
                if (MainContent.TradeAdvAPI != null)
                    MainContent.TradeAdvAPI.SetTradeCustom("SelfTradePrevention", "", "1");
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[checkBox_SelfTradePrevention_Click] SetTradeCustom SelfTradePrevention 1" });
            }
            else
            {
                Func.SetAppGlobalPermanentData("SelfTradePrevention", "0");
                Util.WriteString("AppManager", "SelfTradePrevention", "0", user_setting);
                if (MainContent.TradeAdvAPI != null)
                    MainContent.TradeAdvAPI.SetTradeCustom("SelfTradePrevention", "", "0");
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[checkBox_SelfTradePrevention_Click] SetTradeCustom SelfTradePrevention 0" });
            }
            Logger.Debug(this, "[checkBox_SelfTradePrevention_Click] SelfTradePrevention=" + Util.ReadString("AppManager", "SelfTradePrevention", "", user_setting));
        }

        private void checkBox_TradeConfirmMsg_Click(object sender, RoutedEventArgs e)
        {
            // The key is the inverse of the box: a ticked box stores
            // DoNotShowCancelCloseWorkingMsg "0", matching how Reload reads it.
            if (checkBox_TradeConfirmMsg.IsChecked == true)
            {
                Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "0", user_setting);
            }
            else
            {
                Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", user_setting);
            }
        }

        /// <summary>
        /// Stores OrderBoxClickType "0" in both stores and publishes it on App_OrderBoxClickType;
        /// radioBtn_orderBoxClick2_Click does the same with "1".
        /// </summary>
        private void radioBtn_orderBoxClick1_Click(object sender, RoutedEventArgs e)
        {
            String setting = "0";
            Func.SetAppGlobalPermanentData("OrderBoxClickType", setting);
            Util.WriteString("AppManager", "OrderBoxClickType", setting, user_setting);
            Logger.Debug(this, "[radioBtn_orderBoxClick1_Click] OrderBoxClickType=" + Util.ReadString("AppManager", "OrderBoxClickType", "", user_setting));

            if (MainContent.memberAPI != null)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_OrderBoxClickType " + setting });
                MainContent.memberAPI.TopicPublish("App_OrderBoxClickType", 0, setting, "");
            }
        }

        private void radioBtn_orderBoxClick2_Click(object sender, RoutedEventArgs e)
        {
            String setting = "1";
            Func.SetAppGlobalPermanentData("OrderBoxClickType", setting);
            Util.WriteString("AppManager", "OrderBoxClickType", setting, user_setting);
            Logger.Debug(this, "[radioBtn_orderBoxClick2_Click] OrderBoxClickType=" + Util.ReadString("AppManager", "OrderBoxClickType", "", user_setting));

            if (MainContent.memberAPI != null)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_OrderBoxClickType " + setting });
                MainContent.memberAPI.TopicPublish("App_OrderBoxClickType", 0, setting, "");
            }
        }

        /// <summary>
        /// Stores OrderBoxOpenInWindow in both stores; no topic is published for this key.
        /// </summary>
        private void checkBox_oneInWindow_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_oneInWindow.IsChecked == true)
            {
                Func.SetAppGlobalPermanentData("OrderBoxOpenInWindow", "1");
                Util.WriteString("AppManager", "OrderBoxOpenInWindow", "1", user_setting);
            }
            else
            {
                Func.SetAppGlobalPermanentData("OrderBoxOpenInWindow", "0");
                Util.WriteString("AppManager", "OrderBoxOpenInWindow", "0", user_setting);
            }
            Logger.Debug(this, "[checkBox_oneInWindow_Click] OrderBoxOpenInWindow=" + Util.ReadString("AppManager", "OrderBoxOpenInWindow", "", user_setting));
        }

        /// <summary>
        /// Writes only the ini. Because Reload prefers the ini, the global OrderBoxSyncSymbol no
        /// longer affects the checkbox after the first click.
        /// </summary>
        private void checkBox_syncSymbol_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_syncSymbol.IsChecked == true)
            {
                Util.WriteString("AppManager", "OrderBoxSyncSymbol", "1", user_setting);
            }
            else
            {
                Util.WriteString("AppManager", "OrderBoxSyncSymbol", "0", user_setting);
            }
        }

        /// <summary>
        /// Shared by both price-type buttons; each button's Tag supplies the MiddlePrice value, so
        /// it has to hold a value Reload maps back ("0" or "2"). Only TW/TC4 act on the click. The
        /// JSON steps match RestoreTradeCustom. After a change, the choice is also saved as
        /// PL_PRICE_TYPE in TradePreference.ini and published as App_UpdatePLPriceTypeSetting.
        /// </summary>
        private void rBtn_plPriceType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Common.IsTW || Common.IsTC4)
                {
                    System.Windows.Controls.RadioButton rBtn = sender as RadioButton;
                    // A click on a button that is already checked still passes this test, but then
                    // finds MiddlePrice unchanged and sends nothing.
                    if (rBtn.IsChecked == true)
                    {
                        String plPriceType = rBtn.Tag.ToString();

                        lock (MainContent.TradeCustomLockObj)
                        {
                            //即時損益試算-中間價
                            String strPamar = MainContent.TradeAdvAPI.GetTradeCustom("ALL", "ALL", "");
                            JObject jsonData = null;
                            try
                            {
                                jsonData = JObject.Parse(strPamar);
                            }
                            catch (Exception)
                            {
                            }
                            if (jsonData == null)
                            {
                                jsonData = new JObject();
                            }

                            if (jsonData["MiddlePrice"] == null || jsonData["MiddlePrice"].ToString() != plPriceType)
                            {
                                ////變更
                                jsonData["MiddlePrice"] = plPriceType;
                                strPamar = jsonData.ToString(Formatting.None);

                                //SetTradeCustom Account=ALL Symbol=ALL strPamar={"MiddlePrice":"0"}
                                MainContent.TradeAdvAPI.SetTradeCustom("ALL", "ALL", strPamar);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[rBtn_plPriceType_Click] SetTradeCustom Account=ALL Symbol=ALL strPamar=" + strPamar + " MiddlePrice=" + plPriceType });

                                foreach (var symbolKind in new string[] { "FUTURE", "OPTION", "STOCK" })
                                {
                                    ////先GET
                                    strPamar = MainContent.TradeAdvAPI.GetTradeCustom("ALL", symbolKind, "");
                                    jsonData = null;
                                    try
                                    {
                                        jsonData = JObject.Parse(strPamar);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    ////如果是有的設定值才需要清除掉
                                    if (jsonData != null && jsonData["MiddlePrice"] != null)
                                    {
                                        jsonData.Remove("MiddlePrice");

                                        strPamar = jsonData.ToString(Formatting.None);

                                        MainContent.TradeAdvAPI.SetTradeCustom("ALL", symbolKind, strPamar);
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[rBtn_plPriceType_Click] 清除設定 SetTradeCustom Account=ALL Symbol=" + symbolKind + " strPamar=" + strPamar + " MiddlePrice=" + plPriceType });
                                    }
                                }

                                // Saved under Prop.AppRootPath, the first file RestoreTradeCustom
                                // reads PL_PRICE_TYPE from, so a later restore reapplies this
                                // choice.
                                String sTradePreferenceIni = Prop.AppRootPath + "TradePreference.ini";
                                Common.WriteString("ALL", "PL_PRICE_TYPE", plPriceType, sTradePreferenceIni);

                                MainContent.memberAPI.TopicPublish("App_UpdatePLPriceTypeSetting", 0, plPriceType, "");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only the ini is written; Reload reads this key only for TW/TC4.
        /// </summary>
        private void radioBtn_CloseWindowConfirmMsg_On_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteString("Common", "ShowCloseWindowConfirmMsg", "1", user_setting);
        }

        private void radioBtn_CloseWindowConfirmMsg_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteString("Common", "ShowCloseWindowConfirmMsg", "0", user_setting);
        }

        /// <summary>
        /// Stored in the ini only; Reload reads it back only while EnableChartTradeConfirmMsg is
        /// "1".
        /// </summary>
        private void radioBtn_ChartTradeConfirmMsg_On_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteString("Common", "ChartTradeConfirmMsg", "1", user_setting);
        }

        private void radioBtn_ChartTradeConfirmMsg_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteString("Common", "ChartTradeConfirmMsg", "0", user_setting);
        }

        /// <summary>
        /// The clicked button's Tag is stored as EnableAllClosePosition; Reload treats "1" as on
        /// and anything else as off. Only TW/TC4 save or publish, and the topic is skipped when
        /// memberAPI is null.
        /// </summary>
        private void rBtn_allClosePosition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Common.IsTW || Common.IsTC4)
                {
                    System.Windows.Controls.RadioButton rBtn = sender as RadioButton;
                    if (rBtn.IsChecked == true)
                    {
                        String setting = rBtn.Tag.ToString();
                        Util.WriteString("Common", "EnableAllClosePosition", setting, user_setting);
                        if (MainContent.memberAPI != null)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_EnableAllClosePosition " + setting });
                            MainContent.memberAPI.TopicPublish("App_EnableAllClosePosition", 0, setting, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
    }
}
