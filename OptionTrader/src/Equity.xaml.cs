/*
 * Shows three figures for the selected trade account: excess equity, open-trade equity and risk,
 * all held in an EquityData object that serves as the DataContext. The constructor sets title text
 * and panel visibility from resources and app settings, and the Loaded handler wires the report
 * menu image once. A framework message named "OptionTrader_ClearMarginData" resets all three
 * figures to long.MinValue at once. An "OptionTrader_UpdateMarginData" message starts a one-shot
 * 500 ms timer whose callback, UpdateMargin, runs on a thread-pool thread. UpdateMargin reads
 * Common.dict_accountMargin, chooses a key for the account or for each grouped account, divides
 * out the 1,000,000 scale and writes the results back into equityData.
 */
using I4Framework;
using static I4Framework.Define;
using Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OptionTrader
{
    /// <summary>
    /// Equity.xaml 的互動邏輯
    /// </summary>
    public partial class Equity : UserControl
    {
        /// <summary>
        /// Set as the DataContext in the constructor and written by UpdateMargin and
        /// OnFrameworkMessageEx. Each of its three figures uses long.MinValue to mean "no data".
        /// </summary>
        private EquityData equityData = new EquityData();
        /// <summary>
        /// Used to cache profit per broker, account and currency key.
        /// </summary>
        private Dictionary<string, decimal> dict_brokerAccountCurrency_pl = new Dictionary<string, decimal>();

        public Equity()
        {
            // The named elements used below, such as text_ExcessEquityTitle and stackPanel_risk,
            // are created by InitializeComponent, so it must run before any of them is touched.
            InitializeComponent();
            this.DataContext = equityData;

            // Margin updates arrive as framework messages, which are handled in
            // OnFrameworkMessageEx.
            Func.RegisterMessage(this, "OptionTrader_UpdateMarginData", false);
            Func.RegisterMessage(this, "OptionTrader_ClearMarginData", false);

            // The title is the resource text with each "[DollarSign]" placeholder replaced by
            // Common.DollarSign. The open-trade title on the next line is built the same way.
            this.text_ExcessEquityTitle.Text = Func.GetResource("OptionTrader.k10271", "").ToString().Replace("[DollarSign]", Common.DollarSign);
            this.text_OpenTradeEquityTitle.Text = Func.GetResource("OptionTrader.k10281", "").ToString().Replace("[DollarSign]", Common.DollarSign);
            // Equity_Loaded does its work only on the first Loaded event, guarded by isFirstLoad.
            this.Loaded += Equity_Loaded;

            // 調整title畫面
            if (Func.GetAppGlobalPermanentData("EnableTitleExcessEquity", "1", false) == "1")
            {
                // Each of the three panels is shown only when its app setting is exactly "1". The
                // default of "1" means an unset setting shows the panel, while any other value,
                // such as "0" or "", collapses it.
                this.stackPanel_excessEquity.Visibility = Visibility.Visible;
            }
            else
            {
                this.stackPanel_excessEquity.Visibility = Visibility.Collapsed;
            }

            if (Func.GetAppGlobalPermanentData("EnableTitleFloatProfit", "1", false) == "1")
            {
                this.stackPanel_openTradeEquity.Visibility = Visibility.Visible;
            }
            else
            {
                this.stackPanel_openTradeEquity.Visibility = Visibility.Collapsed;
            }

            if (Func.GetAppGlobalPermanentData("EnableTitleRisk", "1", false) == "1")
            {
                this.stackPanel_risk.Visibility = Visibility.Visible;
            }
            else
            {
                this.stackPanel_risk.Visibility = Visibility.Collapsed;
            }

            // The raw resource is read again, before the dollar-sign replacement, so the "NULLCOL"
            // check compares the untouched text.
            string szXamlRes = Func.GetResource("OptionTrader.k10271", "").ToString();
            // A missing title or "NULLCOL" hides only the label. The value stays visible.
            if (string.IsNullOrEmpty(szXamlRes) || (szXamlRes == "NULLCOL"))
            {
                this.text_ExcessEquityTitle.Visibility = Visibility.Collapsed;
            }

            szXamlRes = Func.GetResource("OptionTrader.k10281", "").ToString();
            if (string.IsNullOrEmpty(szXamlRes) || (szXamlRes == "NULLCOL"))
            {
                this.text_OpenTradeEquityTitle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cleared on the first Loaded event so the menu handler is attached only once and is not
        /// added again when the control reloads.
        /// </summary>
        bool isFirstLoad = true;

        private void Equity_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs once, because Loaded can fire again when the control is re-added to the
                // tree.
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // The report menu image lives in the main window. It is shown and wired only
                    // when EnableZJOptionReport is "1".
                    var item = Application.Current.MainWindow.FindName("menu_zjOptionReport");
                    // The image is looked up by name in the main window. If no element has that
                    // name, nothing is wired.
                    if (item != null)
                    {
                        Image image = item as Image;
                        // Any value other than "1", including the default "", leaves the image
                        // with its visibility unchanged and without a click handler.
                        string m_EnableZJOptionReport = Func.GetAppGlobalPermanentData("EnableZJOptionReport", "", false);
                        if (m_EnableZJOptionReport == "1")
                        {
                            image.Visibility = Visibility.Visible;
                            image.MouseLeftButtonDown += Menu_zjOptionReport_MouseLeftButtonDown;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the control stays loaded even when the
                // menu image cannot be set up.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns how many margin keys belong to the prefix: the bare prefix itself or the prefix
        /// followed by "-". For example, with prefix "B-A" and keys "B-A", "B-A-USD" and "B-AB",
        /// the count is 2, because "B-AB" lacks the dash. The keys are copied with ToList before
        /// the loop runs.
        /// </summary>
        private int CountMarginKeys(string szPrefix)
        {
            int iCount = 0;
            foreach (string szKey in Common.dict_accountMargin.Keys.ToList())
            {
                if (szKey == szPrefix || szKey.StartsWith(szPrefix + "-"))
                {
                    iCount++;
                }
            }
            return iCount;
        }

        private void StartUpdateMarginTimer()
        {
            // Bursts of update messages fold into one recalculation 500 ms after the first. Later
            // messages are ignored while a run is pending.
            if (timer_updateMargin == null)
            {
                // A period of 0 makes the timer fire once. UpdateMargin then disposes the timer
                // and nulls the field, which lets the next message start a new one.
                timer_updateMargin = new Timer(UpdateMargin, null, 500, 0);
            }
        }

        /// <summary>
        /// Null while no recalculation is pending. StartUpdateMarginTimer sets it, and the first
        /// step of UpdateMargin clears it.
        /// </summary>
        private Timer timer_updateMargin;
        /// <summary>
        /// Timer callback that recomputes the three figures. It takes one of three paths: with no
        /// trade account, everything is reset; for an account group, the members' values are summed
        /// and risk is blanked; for a single account, each figure is updated on its own and risk is
        /// read or computed.
        /// </summary>
        private void UpdateMargin(object state)
        {
            try
            {
                // Clears the timer first, so a message that arrives during this run schedules a
                // fresh update.
                if (timer_updateMargin != null)
                {
                    timer_updateMargin.Dispose();
                    timer_updateMargin = null;
                }

                // With no account selected, there is nothing to look up, so all three figures show
                // "no data".
                if (Common.m_trade_account == null)
                {
                    // long.MinValue is the "no data" marker for every displayed field.
                    equityData.ExcessEquity = long.MinValue;
                    equityData.OpenTradeEquity = long.MinValue;
                    equityData.Risk = long.MinValue;
                }
                else
                {
                    // 檢查帳號，是否與目前的帳號相符
                    int iCount = 0;
                    // Counts keys that equal the broker-account prefix or start with it plus "-".
                    // More than one means several currency entries exist, and the base-currency
                    // key is then used.
                    foreach (string szKey in Common.dict_accountMargin.Keys.ToList())
                    {
                        // This gives the same count as CountMarginKeys("BrokerID-Account"), but
                        // the result is used only by the single-account branch. For example, the
                        // keys "B-A-USD" and "B-A-TWD" give 2.
                        if (szKey == Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account || szKey.StartsWith(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account + "-"))
                        {
                            iCount++;
                        }
                    }

                    // When the selected account's "BrokerID-Account" key has an entry here, that
                    // entry lists the member accounts as keys in the same form. Their figures are
                    // then combined instead of reading one account.
                    if (AccountSelector.accountGroupDetail.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                    {
                        // 有啟用帳號群組
                        decimal decExcessEquity = long.MinValue;
                        // Both totals start at the marker, so a group in which no member reports a
                        // value still shows "no data".
                        decimal decOpenTradeEquity = long.MinValue;
                        foreach (string szAccount in AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account])
                        {
                            string szBrokerIDAccountCurrency = szAccount;
                            // Uses the same key choice as the single-account branch, applied to
                            // each grouped account.
                            if (CountMarginKeys(szAccount) > 1)
                            {
                                szBrokerIDAccountCurrency = szBrokerIDAccountCurrency + "-" + Common.base_currency;
                            }
                            else
                            {
                                // 看看有沒有對應幣別
                                // 沒有的話數字會是亂的
                                if (!Common.dict_accountMargin.ContainsKey(szBrokerIDAccountCurrency))
                                {
                                    // If neither the bare key nor the base-currency key exists,
                                    // the ContainsKey check below skips this member entirely.
                                    szBrokerIDAccountCurrency = szBrokerIDAccountCurrency + "-" + Common.base_currency;
                                }
                            }
                            if (Common.dict_accountMargin.ContainsKey(szBrokerIDAccountCurrency))
                            {
                                decimal decExcessEquity_temp = long.MinValue;
                                // An empty string or the MinValue text is treated as missing.
                                // Otherwise the value is divided by 1,000,000, so 12345000000
                                // becomes 12345. A string that fails to parse becomes 0, not
                                // missing.
                                if (Common.dict_accountMargin[szBrokerIDAccountCurrency].TryExcessEquity != "")
                                {
                                    if (Common.dict_accountMargin[szBrokerIDAccountCurrency].TryExcessEquity != long.MinValue.ToString())
                                    {
                                        // A null string passes both checks above, and TryParse
                                        // then turns it into 0.
                                        decimal.TryParse(Common.dict_accountMargin[szBrokerIDAccountCurrency].TryExcessEquity, out decExcessEquity_temp);
                                        decExcessEquity_temp /= 1000000;
                                    }
                                    else
                                    {
                                        decExcessEquity_temp = long.MinValue;
                                    }
                                }
                                else
                                {
                                    decExcessEquity_temp = long.MinValue;
                                }

                                decimal decOpenTradeEquity_temp = long.MinValue;
                                // FloatProfitByDate goes through the same empty, MinValue and
                                // scale rules as TryExcessEquity above.
                                if (Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate != "")
                                {
                                    if (Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate, out decOpenTradeEquity_temp);
                                        decOpenTradeEquity_temp /= 1000000;
                                    }
                                    else
                                    {
                                        decOpenTradeEquity_temp = long.MinValue;
                                    }
                                }
                                else
                                {
                                    decOpenTradeEquity_temp = long.MinValue;
                                }

                                // Accounts without data are skipped, so the total covers only the
                                // accounts that report a value.
                                if (decExcessEquity_temp != long.MinValue)
                                {
                                    // The first reported value replaces the marker instead of
                                    // being added to it, because adding to long.MinValue would
                                    // give a wrong total. For example, members reporting 100,
                                    // nothing and 50 give a total of 150.
                                    if (decExcessEquity == long.MinValue)
                                    {
                                        decExcessEquity = decExcessEquity_temp;
                                    }
                                    else
                                    {
                                        decExcessEquity += decExcessEquity_temp;
                                    }
                                }
                                if (decOpenTradeEquity_temp != long.MinValue)
                                {
                                    if (decOpenTradeEquity == long.MinValue)
                                    {
                                        decOpenTradeEquity = decOpenTradeEquity_temp;
                                    }
                                    else
                                    {
                                        decOpenTradeEquity += decOpenTradeEquity_temp;
                                    }
                                }
                            }
                        }
                        // The group totals are written even when they are still the marker. A
                        // group without data therefore clears the display, unlike the
                        // single-account branch, which keeps the last figures.
                        equityData.ExcessEquity = decExcessEquity;
                        equityData.OpenTradeEquity = decOpenTradeEquity;
                        // Risk is not shown for a group of accounts.
                        equityData.Risk = long.MinValue; //複數帳號風險無法計算
                    }
                    else
                    {
                        // Starts from the bare "BrokerID-Account" key. The suffix rule below may
                        // then change it to "BrokerID-Account-" plus Common.base_currency.
                        string szBrokerIDAccountCurrency = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;

                        // With several currency rows, the base-currency row is shown. With one
                        // row, the bare key is used if it exists, otherwise the currency-suffixed
                        // key.
                        if (iCount > 1)
                        {
                            // For example, with keys "B-A-USD" and "B-A-TWD" and a base currency
                            // of USD, the chosen key is "B-A-USD".
                            szBrokerIDAccountCurrency = szBrokerIDAccountCurrency + "-" + Common.base_currency;
                        }
                        else
                        {
                            // 看看有沒有對應幣別
                            // 沒有的話數字會是亂的
                            if (!Common.dict_accountMargin.ContainsKey(szBrokerIDAccountCurrency))
                            {
                                szBrokerIDAccountCurrency = szBrokerIDAccountCurrency + "-" + Common.base_currency;
                            }
                        }
                        // When the chosen key is missing, the else branch at the end resets all
                        // three figures.
                        if (Common.dict_accountMargin.ContainsKey(szBrokerIDAccountCurrency))
                        {
                            decimal decExcessEquity = long.MinValue;
                            if (Common.dict_accountMargin[szBrokerIDAccountCurrency].TryExcessEquity != "")
                            {
                                if (Common.dict_accountMargin[szBrokerIDAccountCurrency].TryExcessEquity != long.MinValue.ToString())
                                {
                                    // If parsing fails, TryParse writes 0 over the marker, so a
                                    // bad string is shown as 0 and does not keep the old figure.
                                    decimal.TryParse(Common.dict_accountMargin[szBrokerIDAccountCurrency].TryExcessEquity, out decExcessEquity);
                                    decExcessEquity /= 1000000;
                                }
                                else
                                {
                                    decExcessEquity = long.MinValue;
                                }
                            }
                            else
                            {
                                decExcessEquity = long.MinValue;
                            }
                            // A missing value leaves the last shown figure in place instead of
                            // clearing it.
                            if (decExcessEquity != long.MinValue)
                            {
                                equityData.ExcessEquity = decExcessEquity;
                            }

                            decimal decOpenTradeEquity = long.MinValue;
                            if (Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate != "")
                            {
                                if (Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate != long.MinValue.ToString())
                                {
                                    decimal.TryParse(Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate, out decOpenTradeEquity);
                                    decOpenTradeEquity /= 1000000;
                                }
                                else
                                {
                                    decOpenTradeEquity = long.MinValue;
                                }
                            }
                            else
                            {
                                decOpenTradeEquity = long.MinValue;
                            }
                            if (decOpenTradeEquity != long.MinValue)
                            {
                                equityData.OpenTradeEquity = decOpenTradeEquity;
                            }

                            // 風險計算
                            if (string.IsNullOrEmpty(Common.dict_accountMargin[szBrokerIDAccountCurrency].RiskPct))
                            {
                                // 國內的是帳號的單幣別有, 可以直接取RiskPct回來顯示
                                // 國外的帳號使用MCHK, 所以必須自行計算
                                long nAccMargin = Common.dict_accountMargin[szBrokerIDAccountCurrency].CurrMargin;
                                // CurrMargin uses long.MinValue to mean unset, and nAccOpt starts
                                // at the same marker. Risk is computed only when both have real
                                // values.
                                long nAccOpt = long.MinValue;
                                string szAccOpt = Common.dict_accountMargin[szBrokerIDAccountCurrency].DynamicEquity;
                                // DynamicEquity is parsed only when FloatProfitByDate holds a real
                                // value. Otherwise nAccOpt stays at MinValue and the risk is left
                                // unchanged.
                                if (Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate != "")
                                {
                                    if (Common.dict_accountMargin[szBrokerIDAccountCurrency].FloatProfitByDate != long.MinValue.ToString())
                                    {
                                        // A DynamicEquity that fails to parse gives 0 here, not
                                        // the marker. The zero checks below then set the risk to 0
                                        // under either formula.
                                        long.TryParse(szAccOpt, out nAccOpt);
                                    }
                                }

                                // If either input is missing, equityData.Risk is not written, so
                                // the previously shown risk stays.
                                if ((nAccMargin != long.MinValue) && (nAccOpt != long.MinValue))
                                {
                                    // 國內SPAN mode(api version 5.2.4)下，保證金已經扣掉了OpenDT時所收的權利金
                                    // 所以和動態權益相加才會正確
                                    decimal decMargin = (decimal)nAccMargin;
                                    decimal decDynamicEquity = (decimal)nAccOpt;
                                    // Dividing both values by 1,000,000 leaves their ratio
                                    // unchanged. It only puts them in display units.
                                    decMargin = decMargin / 1000000;
                                    decDynamicEquity = decDynamicEquity / 1000000;
                                    // This starting value is never shown, because each branch
                                    // below writes either 0 or a computed ratio.
                                    decimal decRisk = decimal.MinValue;

                                    // MarginLevelCal "1" gives margin divided by equity. Any other
                                    // value gives equity divided by margin. Both are rounded to 4
                                    // places and then times 100. For example, 2500 / 10000 gives
                                    // 0.25, which becomes 25.
                                    if (Func.GetAppGlobalPermanentData("MarginLevelCal", "1", false) == "1") // 國內期貨期權風險公式
                                    {
                                        // A zero divisor gives a risk of 0 instead of throwing.
                                        if (decDynamicEquity == 0)
                                        {
                                            equityData.Risk = 0;
                                        }
                                        else
                                        {
                                            // For example, a margin of 3000 and an equity of 8000
                                            // give 0.375, which becomes 37.5. A ratio of 1/3
                                            // rounds to 0.3333 and becomes 33.33.
                                            decRisk = decimal.Round((decMargin) / decDynamicEquity, 4, MidpointRounding.AwayFromZero) * 100;
                                            equityData.Risk = decRisk;
                                        }
                                    }
                                    else
                                    {
                                        // 國外風險公式
                                        if (decMargin == 0)
                                        {
                                            equityData.Risk = 0;
                                        }
                                        else
                                        {
                                            // For example, an equity of 12000 and a margin of 8000
                                            // give 1.5, which becomes 150.
                                            decRisk = decimal.Round((decDynamicEquity) / decMargin, 4, MidpointRounding.AwayFromZero) * 100;
                                            equityData.Risk = decRisk;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                long nRiskPct = 0;
                                long.TryParse(Common.dict_accountMargin[szBrokerIDAccountCurrency].RiskPct, out nRiskPct);
                                // RiskPct is a fraction scaled by 1,000,000. For example, 350000
                                // gives 35. A string that fails to parse gives 0.
                                equityData.Risk = Common.Normalize(((decimal)nRiskPct * 100 / (decimal)(1000000)));
                            }
                        }
                        else
                        {
                            // When no margin entry matches the account, every field is reset to
                            // "no data".
                            equityData.ExcessEquity = long.MinValue;
                            equityData.OpenTradeEquity = long.MinValue;
                            equityData.Risk = long.MinValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The timer field was already cleared at the start of this method, so even after
                // an exception the next update message schedules a new run.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Dispatches on the message group name, and MsgData is not read. A clear takes effect at
        /// once but does not cancel a pending update timer, so a run already scheduled still
        /// executes afterwards and rewrites the figures from dict_accountMargin.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionTrader_ClearMarginData")
                {
                    equityData.ExcessEquity = long.MinValue;
                    equityData.OpenTradeEquity = long.MinValue;
                    equityData.Risk = long.MinValue;
                }
                else if (Group.ToString() == "OptionTrader_UpdateMarginData")
                {
                    // Repeated update messages within the 500 ms window add no extra runs, because
                    // the timer is created only when the field is null.
                    StartUpdateMarginTimer();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Menu_zjOptionReport_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Sends an ExecProcess message carrying "A00137" to the "I4_ExecApp" group through
                // the application object. This control does nothing else with the click.
                Func.SendMessage(Application.Current, MessageType.ExecProcess, "A00137", "I4_ExecApp");
            }
            catch (Exception ex)
            {
                // A failure to send is only logged, and the click has no further effect.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
