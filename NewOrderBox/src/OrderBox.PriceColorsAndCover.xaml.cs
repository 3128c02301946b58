/*
 * Sends per-account cover-quantity queries for Shanghai-listed symbols, maps a price to a colour
 * code against its reference and limit prices, collapses empty depth rows in the quote grid, and
 * ties the position-effect choice to which order buttons are enabled. It reads control state
 * (m_symbol, m_brokerid, m_account, symbolData) and static MutilControl data (account groups, the
 * trade API and the two cover/stock dictionaries). The row-toggling work is posted to the
 * Dispatcher, so it runs later on the UI thread.
 */
using System; using System.Collections.Generic; using System.IO; using System.Linq; using System.Text; using System.Windows; using System.Windows.Controls; using System.Windows.Data; using System.Windows.Documents; using System.Windows.Input; using System.Windows.Media; using System.Windows.Media.Effects; using System.Windows.Media.Imaging; using System.Windows.Navigation; using System.Windows.Shapes; using System.Windows.Threading; using System.Xml; using System.Xml.Linq; using System.Xml.XPath; using System.Threading; using Newtonsoft.Json; using System.Text.RegularExpressions; using I4Framework; using Newtonsoft.Json.Linq; using System.Diagnostics; using System.Net; using Xceed.Wpf.Toolkit; using TCoreAPI;

namespace NewOrderBox {
    public partial class OrderBox : UserControl {

        public void DoCoverQty_Underlying() {
            try {
                // Both shared dictionaries are cleared before the eligibility check, so a symbol
                // that fails the check below still leaves them empty.
                MutilControl.dict_enable_cover_qty.Clear();
                MutilControl.dict_enable_stk.Clear();
                // Queries go out only for symbols containing ".SSE." that have an underlying and a
                // broker and account set.
                if (m_symbol.Contains(".SSE.") && symbol_underlying != "" && string.IsNullOrEmpty(m_brokerid) == false && string.IsNullOrEmpty(m_account) == false) {
                    List<string> accMaskList = new List<string>();
                    // The key is broker and account joined by a dash: broker "B1" and account "A9"
                    // give "B1-A9". If that key names an account group, one query is sent per
                    // member mask; otherwise only the single account is queried.
                    if(MutilControl.accountGroupDetail.ContainsKey(m_brokerid + "-" + m_account)) {
                        accMaskList = MutilControl.accountGroupDetail[m_brokerid + "-" + m_account].ToList();
                    } else {
                        accMaskList.Add(m_brokerid + "-" + m_account);
                    }
                    foreach (string accMask in accMaskList) {
                        string param = "SYMBOL=";
                        string queryName = "COVER_QTY";

                        // With no trade API set, nothing is sent and nothing is logged.
                        if (MutilControl.TradeAPI != null) {
                            int GeneralQuery_RequestID = 0;
                            MutilControl.TradeAPI.GeneralQuery(GeneralQuery_RequestID, queryName, param, 1, accMask);
                            Func.SystemLogger(Define.LogStatus.Debug, this, "[DoCoverQty_Underlying] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + accMask);
                        }
                    }                    
                }
            } catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns 0 for neutral, 1 above reference, 2 below reference, 3 at or over upper, and 4
        /// at or under lower. Any type other than 0 or 1 returns 0, and long.MinValue marks a
        /// missing value.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower) {
            if (value == long.MinValue) {
                return 0;
            }
            //Truong hop ko co tran tren
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue) {
                type = 0;
            }
            //Truong hop bien nen mau mac dinh
            if (type == 0) {
                if (value == 0) {
                    return 0;
                }
                if (value == reference) {
                    return 0;
                }
                if (value > reference) {
                    return 1;
                }
                if (value < reference) {
                    return 2;
                }
                return 0;
            }

            //Truong hop bien nen mau theo Setting 5 mau + San
            if (type == 1) {
                if (value == 0) {
                    return 0;
                }
                if (value == reference) {
                    return 0;
                }
                // The limit checks come before the reference comparisons so limit colours win.
                // With reference 100, upper 110 and lower 90, a value of 112 gives 3 and 105 gives
                // 1. A value equal to reference returns 0 before these checks run.
                if (value >= upper) {
                    return 3;
                }
                if (value <= lower) {
                    return 4;
                }
                if (value > reference) {
                    return 1;
                }
                if (value < reference) {
                    return 2;
                }
                return 0;
            }

            return 0;
        }

        private void ShowHideBidAsk() {
            // BeginInvoke queues the work without waiting, so callers on other threads return at
            // once.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate () {
                try {
                    // Grid rows 5 to 8 hold depth levels 1 to 4. A row collapses to zero height
                    // only when both its bid and ask are empty strings; otherwise it sizes to its
                    // content.
                    if (symbolData.Bid1 == "" && symbolData.Ask1 == "") {
                        grid_quote.RowDefinitions[5].Height = new GridLength(0);
                    } else {
                        grid_quote.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Auto);
                    }
                    if (symbolData.Bid2 == "" && symbolData.Ask2 == "") {
                        grid_quote.RowDefinitions[6].Height = new GridLength(0);
                    } else {
                        grid_quote.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                    }
                    if (symbolData.Bid3 == "" && symbolData.Ask3 == "") {
                        grid_quote.RowDefinitions[7].Height = new GridLength(0);
                    } else {
                        grid_quote.RowDefinitions[7].Height = new GridLength(1, GridUnitType.Auto);
                    }
                    if (symbolData.Bid4 == "" && symbolData.Ask4 == "") {
                        grid_quote.RowDefinitions[8].Height = new GridLength(0);
                    } else {
                        grid_quote.RowDefinitions[8].Height = new GridLength(1, GridUnitType.Auto);
                    }
                } catch(Exception ex) {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void combobox_PositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // PositionEffect is reset first, so having no selection or an item without a Tag
                // leaves it empty and leaves both buttons as they were.
                PositionEffect = "";
                ComboBoxItem selected = combobox_PositionEffect.SelectedItem as ComboBoxItem;
                if (selected != null && selected.Tag != null) {
                    PositionEffect = selected.Tag.ToString();
                    if (selected.Tag.ToString() == "10") { // Close
                        btn_buy.IsEnabled = false;
                        btn_sell.IsEnabled = true;
                    } else if (selected.Tag.ToString() == "11") { // (0-0) Cover
                        btn_buy.IsEnabled = true;
                        btn_sell.IsEnabled = false;
                    } else {
                        btn_buy.IsEnabled = true;
                        btn_sell.IsEnabled = true;
                    }
                }
                // The buy/sell market buttons are refreshed on every selection change, including
                // when PositionEffect ends up empty.
                SetBuySellMarketButton();
            } catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
