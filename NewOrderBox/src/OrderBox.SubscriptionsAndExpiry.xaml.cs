/*
 * Part of the OrderBox control that requests quote and Greeks subscriptions for the order's symbol
 * and its underlying, and drives a message grid that warns about a nearing contract expiry. It
 * also holds static state shared by every OrderBox instance: the settings file path,
 * breakout-reference tables, the price-limit lists, and the default and user quote dictionaries.
 * The message grid hosts two stacked panels, stackPanel_msg1 for expiry and stackPanel_msg2 for
 * the second message. Each hide method collapses the grid only when the other panel is already
 * collapsed, so the grid stays open while either message is showing.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;


namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// 當前商品策略停利停損選擇quantity
        /// </summary>
        public static int combobox_slice_selectindex = 0;

        private static int m_tick = 0;

        public static int diff_servertime = 0;

        public static string server_date = "";

        //UserSetting檔
        public static string user_setting_file = Prop.AppRootPath + "UserSetting.ini";

        //期權計算突破報價基準所需倍數
        private static Dictionary<string, int> BreakRefMultiple = new Dictionary<string, int>();

        //突破參考報價計算比重
        private static Dictionary<string, decimal> BreakRefPercent = new Dictionary<string, decimal>();

        /// <summary>
        /// 台指選/期權9:46~11:31的限價清單
        /// </summary>
        private static Dictionary<string, List<decimal>> TASPriceLimit = new Dictionary<string, List<decimal>>();

        public static int capacity = 512;

        public static ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_default_quote = new ConcurrentDictionary<string, Dictionary<string, string>>();

        public static ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_user_quote = new ConcurrentDictionary<string, Dictionary<string, string>>();

        public static ConcurrentDictionary<string, string> dict_underlyingO = new ConcurrentDictionary<string, string>();

        private void subscription()
        {
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
            {
                "SubSymbol:" + this.orderData.Symbol
            });
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
            {
                "SubGreeks:" + this.orderData.Symbol
            });
            // Both intent lines are logged before either request is sent. The return strings of
            // SubSymbol (quote type 1) and SubGreeks (empty last argument) are only written to the
            // log, and nothing here acts on a failure.
            string subSymbolResult = Quote.SubSymbol(this.QuoteAPI, 1, this.orderData.Symbol);
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
            {
                "SubSymbol ret=" + subSymbolResult
            });
            string subGreeksResult = Quote.SubGreeks(this.QuoteAPI, this.orderData.Symbol, "");
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
            {
                "SubGreeks ret=" + subGreeksResult
            });
        }

        /// <summary>
        /// 訂閱受監控標的行情
        /// </summary>
        private void subSymbolUnderlying()
        {
            //此功能為拿來監控symbol_underlying的報價是否有延遲
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
           {
                "SubSymbolUnderlying:" + this.symbol_underlying
           });
            // Uses the same quote type 1 as the order's own symbol subscription. Only the returned
            // string is logged.
            string subSymbolResult = Quote.SubSymbol(this.QuoteAPI, 1, this.symbol_underlying);
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
            {
                "SubSymbol Underlying ret=" + subSymbolResult
            });
        }

        /// <summary>
        /// 顯示到期日
        /// </summary>
        private void ShowEndDate()
        {
            // Opening the expiry message shows both the shared grid and the first panel, so a
            // later hide of the second panel leaves the grid open.
            this.grid_msg.Visibility = Visibility.Visible;
            this.stackPanel_msg1.Visibility = Visibility.Visible;
            this.text_endDate.Text = this.m_end_date;
            // Only the "TC.F." and "TC.O." prefixes set text_context. A symbol with any other
            // prefix keeps whatever text the control already had.
            if (this.m_symbol.StartsWith("TC.F."))
            {
                this.text_context.Text = Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
            }
            else if (this.m_symbol.StartsWith("TC.O."))
            {
                this.text_context.Text = Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString();
            }
            // string.Concat joins the parts with no spaces. For example, m_left_day = 3 with the
            // default resource gives "(3day to end)".
            this.text_leftday.Text = string.Concat(new object[]
           {
                "(",
                this.m_left_day,
                Func.GetResource("NewOrderBox.k40", "day to end").ToString(),
                ")"
           });
            // The log records text_leftday, the formatted day count, not text_endDate.
            Func.SystemLogger(Define.LogStatus.Info, this, new string[]
           {
                "m_left_day <= mIn_left_day Symbol = " + this.orderData.Symbol + " EndDate = " + this.text_leftday.Text
           });
        }

        private void hideExpireDatePopup()
        {
            // The grid is collapsed only if the second panel is already collapsed, which keeps a
            // visible second message on screen.
            if (this.stackPanel_msg2.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            // This panel is collapsed on every call, whatever the grid's state.
            this.stackPanel_msg1.Visibility = Visibility.Collapsed;
        }

        private void hideDeltaPopup()
        {
            // Same rule: grid_msg is collapsed only once stackPanel_msg1 is collapsed, so a
            // visible first message keeps the grid open.
            if (this.stackPanel_msg1.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            // As in hideExpireDatePopup, the panel is collapsed on every call.
            this.stackPanel_msg2.Visibility = Visibility.Collapsed;
        }
    }
}
