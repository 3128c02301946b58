/*
 * Shared static helpers and state for the strategy monitor. GetAccount searches the shared trading
 * account list, ConvertFromHOT swaps HOT or HOT2 symbols for a concrete month symbol, and
 * ShowNewOrderPlaceCountMessage shows an order-rate notice that the user can turn off. The class
 * also holds strategy file paths, a 27-colour palette, a strategy-to-colour map and a row
 * background counter. GetAccount finds nothing until list_tradingAccount has been filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using I4Framework;
using System.Timers;

namespace StrategyMonitor
{
    public static class Common
    {
        /// <summary>
        /// 获取交易帐户
        /// </summary>
        public static TradingAccount GetAccount(string symbol, bool isSpread, string brokerID, string accountID)
        {
            TradingAccount account = null;
            // Compares broker and account IDs joined with "-", returning the first matching
            // account, or null when none matches or the list is empty.
            foreach (var item in list_tradingAccount)
            {
                if (item.BrokerId + "-" + item.AccountId == brokerID + "-" + accountID)
                {
                    account = item;
                    break;
                }
            }
            return account;
        }

        /// <summary>
        /// 将hot合约，转换为hot month合约
        /// </summary>
        /// <param name="strSymbol">带hot的合约名</param>
        /// <returns>hot月的合约名</returns>
        public static string ConvertFromHOT(string strSymbol)
        {
            string newSymbol = strSymbol;
            // Only the fifth dot-separated segment is checked. For example, "a.b.c.d.HOT" gives
            // parts[4] == "HOT", so the HotMonth info is looked up.
            var parts = strSymbol.Split('.');
            // Symbols with fewer than five segments, or another fifth segment, are returned
            // unchanged.
            if (parts.Length > 4)
            {
                if (parts[4] == "HOT")
                {
                    newSymbol = Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
                }
                else if (parts[4] == "HOT2")
                {
                    newSymbol = Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
                }
            }
            return newSymbol;
        }

        /// <summary>
        /// 显示每秒下单数提示信息
        /// </summary>
        public static void ShowNewOrderPlaceCountMessage(FrameworkElement element)
        {
            // Any exception while reading settings or showing the dialog is swallowed, so the call
            // never throws to the caller.
            try
            {
                // The global permanent value defaults to "0" (dialog off). A non-empty value in
                // UserSetting.ini under the Common section overrides it.
                string strResult = Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0", true);
                string file = Prop.AppGlobalRootPath + "UserSetting.ini";
                if (File.Exists(file))
                {
                    var setting = Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", "", file);
                    if (!String.IsNullOrEmpty(setting))
                    {
                        strResult = setting;
                    }
                }
                // The dialog appears only when the resolved setting is exactly "1".
                if (strResult == "1")
                {
                    DialogWindow dialog = new DialogWindow(false)
                    {
                        Width = 350,
                        Height = 200,
                        Owner = Window.GetWindow(element),
                    };
                    dialog.txtBlock1.Text = Func.GetResource("CommonDialogMsg.1", "触发每秒下单数限制设定，程式开启自适应，延迟发单。").ToString();
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.checkBox.Visibility = Visibility.Visible;
                    dialog.checkBox.Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示").ToString();
                    dialog.ShowDialog();
                    // IsChecked is a nullable bool, so an indeterminate state counts as unchecked.
                    // Ticking the box writes "0", which stops later calls from showing the dialog.
                    if (dialog.checkBox.IsChecked == true)
                    {
                        Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", "0", file);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 策略数据文件
        /// </summary>
        public static string file = "";
        /// <summary>
        /// Like file, these paths start empty and must be assigned before use.
        /// </summary>
        public static string file_spread = "";
        public static string file_history = "";

        /// <summary>
        /// 颜色列表 27色
        /// </summary>
        public static List<string> list_color = new List<string>()
        {
            "#FF0000",
            "#FFFF00",
            "#00EA01",
            "#00FFFF",
            "#0000F6",
            "#FF00FF",
            "#C29682",
            "#735244",
            "#627A9D",
            "#576C43",
            "#8580B1",
            "#67BDAA",
            "#62B3A2",
            "#CF7A2B",
            "#505BA6",
            "#C15A63",
            "#9C4B56",
            "#5E3C6C",
            "#9DBC40",
            "#E0A32E",
            "#383D96",
            "#469449",
            "#AF363C",
            "#E7C71F",
            "#BB5695",
            "#0885A1",
            "#F3F3F2"
        };

        public static Dictionary<string, string> dict_strategy_color = new Dictionary<string, string>();
        //背景序号
        public static int rowbg = 0;

        /// <summary>
        /// 交易帐户列表
        /// </summary>
        public static List<TradingAccount> list_tradingAccount = new List<TradingAccount>();
    }
}
