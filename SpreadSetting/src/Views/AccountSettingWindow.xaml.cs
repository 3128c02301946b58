/*
 * Lets the user choose one trading account for each exchange and product class, and saves the
 * choices to Common.file_account. Window_Loaded calls SetTradingAccount. That method sorts every
 * account in Common.list_tradingAccount into sixteen view-model lists (eight exchanges with two
 * classes each). It also preselects the entry whose BrokerId-AccountId pair matches the value
 * stored under the ACCOUNT section. The OK handler writes each combo box's choice back under the
 * same key and then broadcasts SpreadSetting.UpdateAccount, while Cancel and the template's
 * PART_Close button only set DialogResult to false. The index arithmetic assumes each combo box
 * shows its matching view-model list in the same order.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using SpreadSetting.ViewModels;

namespace SpreadSetting.Views
{
    /// <summary>
    /// AccountSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AccountSettingWindow : Window
    {
        /// <summary>
        /// Spread-setting view model passed in by the caller and stored when the window is created.
        /// </summary>
        private SpreadSettingViewModel parent_viewModel;//宣告viewmodel類型
        /// <summary>
        /// Taken from DataContext in the constructor; SetTradingAccount adds to its lists, so it
        /// has to be non-null by the time the window loads.
        /// </summary>
        AccountSettingWindowViewModel viewModel;//宣告viewmodel類型
        public AccountSettingWindow(SpreadSettingViewModel p_viewModel)
        {
            InitializeComponent();
            this.parent_viewModel = p_viewModel;
            // The `as` cast yields null when the DataContext set by InitializeComponent is not an
            // AccountSettingWindowViewModel, so the XAML has to declare a DataContext of exactly
            // that type.
            viewModel = this.DataContext as AccountSettingWindowViewModel;//綁定viewmodel
            // The shared app property holds the theme name; only the exact value Dark swaps in the
            // BlackWindow resource, and any other value keeps the default window style.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Called after the style is chosen, so the close button of the template in use gets
            // wired to the cancel handler; if that template has no PART_Close part, nothing is
            // attached.
            OnApplyTemplate();
        }

        /// <summary>
        /// 設置交易帳號
        /// </summary>
        private void SetTradingAccount()
        {
            // Each account is tested against every exchange block on its own, so one account can
            // land in several lists. The saved choice is read from the file again for every list
            // entry that is added.
            foreach (var item in Common.list_tradingAccount)
            {
                // Every combo entry built from this account shows the same display text, whichever
                // list it goes into.
                string name = $@"{ item.DisplayName }";
                //SSE
                if (item.OrderExchange.Contains("SSE"))
                {
                    // Exchange and type are matched by substring (Contains), not equality. An
                    // account whose AccountType contains S goes into the SSE stock list.
                    if (item.AccountType.Contains("S"))
                    {
                        //SSE_S
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_SSE_S.Add(citem);
                        // The stored value has the form BrokerId-AccountId; for example, broker
                        // 8888 and account 123456 are saved as 8888-123456. An empty value means
                        // nothing was saved, so no entry is preselected.
                        string selAccount = Util.ReadString("ACCOUNT", "SSE.S", "", Common.file_account);
                        // Count - 1 is the index of the entry just added, so a match selects
                        // exactly this account; if several accounts match, the last one wins.
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_sse_s.SelectedIndex = viewModel.ListTradingAccount_SSE_S.Count - 1;
                    }

                    // For SSE, futures and options share one list, so an account whose type has
                    // both F and O is added here only once.
                    if (item.AccountType.Contains("F") || item.AccountType.Contains("O"))
                    {
                        //SSE_FO
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_SSE_FO.Add(citem);
                        // Key SSE.FO has to match the key written in btn_ok_Click, or the saved
                        // choice will not be restored on the next opening.
                        string selAccount = Util.ReadString("ACCOUNT", "SSE.FO", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_sse_fo.SelectedIndex = viewModel.ListTradingAccount_SSE_FO.Count - 1;
                    }
                }


                //CFFEX              
                if (item.OrderExchange.Contains("CFFEX"))
                {
                    // CFFEX keeps futures and options in separate lists, so an account whose type
                    // contains both F and O appears in both lists.
                    if (item.AccountType.Contains("F"))
                    {
                        //CFFEX_F
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_CFFEX_F.Add(citem);
                        // Same restore rule as the SSE lists: the selection is set only when the
                        // stored BrokerId-AccountId equals this account's pair.
                        string selAccount = Util.ReadString("ACCOUNT", "CFFEX.F", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_cffex_f.SelectedIndex = viewModel.ListTradingAccount_CFFEX_F.Count - 1;
                    }

                    // The O list is checked independently of the F list above, not as an else
                    // branch, which is what allows an account to appear in both.
                    if (item.AccountType.Contains("O"))
                    {
                        //CFFEX_O
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_CFFEX_O.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "CFFEX.O", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_cffex_o.SelectedIndex = viewModel.ListTradingAccount_CFFEX_O.Count - 1;
                    }
                }


                //SZSE
                if (item.OrderExchange.Contains("SZSE"))
                {
                    // SZSE follows the SSE layout: one stock list for type S and one combined list
                    // for F or O.
                    if (item.AccountType.Contains("S"))
                    {
                        //SZSE_S
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_SZSE_S.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "SZSE.S", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_szse_s.SelectedIndex = viewModel.ListTradingAccount_SZSE_S.Count - 1;
                    }

                    // The combined list gets one entry per account, even when the type holds both
                    // F and O.
                    if (item.AccountType.Contains("F") || item.AccountType.Contains("O"))
                    {
                        //SZSE_FO
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_SZSE_FO.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "SZSE.FO", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_szse_fo.SelectedIndex = viewModel.ListTradingAccount_SZSE_FO.Count - 1;
                    }
                }


                //SHFE                
                if (item.OrderExchange.Contains("SHFE"))
                {
                    // SHFE, DCE, CZCE, INE and GFEX below all use the CFFEX layout of separate F
                    // and O lists.
                    if (item.AccountType.Contains("F"))
                    {
                        //SHFE_F
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_SHFE_F.Add(citem);
                        // Each exchange and class pair has its own key in the ACCOUNT section, so
                        // each combo box restores its choice independently.
                        string selAccount = Util.ReadString("ACCOUNT", "SHFE.F", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_shfe_f.SelectedIndex = viewModel.ListTradingAccount_SHFE_F.Count - 1;
                    }

                    if (item.AccountType.Contains("O"))
                    {
                        //SHFE_O
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_SHFE_O.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "SHFE.O", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_shfe_o.SelectedIndex = viewModel.ListTradingAccount_SHFE_O.Count - 1;
                    }
                }


                //DCE                
                if (item.OrderExchange.Contains("DCE"))
                {
                    // An account whose OrderExchange string names several exchanges is added under
                    // each of them.
                    if (item.AccountType.Contains("F"))
                    {
                        //DCE_F
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_DCE_F.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "DCE.F", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_dce_f.SelectedIndex = viewModel.ListTradingAccount_DCE_F.Count - 1;
                    }

                    if (item.AccountType.Contains("O"))
                    {
                        //DCE_O
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_DCE_O.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "DCE.O", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_dce_o.SelectedIndex = viewModel.ListTradingAccount_DCE_O.Count - 1;
                    }
                }


                //CZCE               
                if (item.OrderExchange.Contains("CZCE"))
                {
                    // The pattern repeats unchanged; only the list, the key and the combo box
                    // differ.
                    if (item.AccountType.Contains("F"))
                    {
                        //CZCE_F
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_CZCE_F.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "CZCE.F", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_czce_f.SelectedIndex = viewModel.ListTradingAccount_CZCE_F.Count - 1;
                    }

                    if (item.AccountType.Contains("O"))
                    {
                        //CZCE_O
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_CZCE_O.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "CZCE.O", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_czce_o.SelectedIndex = viewModel.ListTradingAccount_CZCE_O.Count - 1;
                    }
                }


                //INE                
                if (item.OrderExchange.Contains("INE"))
                {
                    // Substring matching applies here too: any OrderExchange text containing INE
                    // enters this block.
                    if (item.AccountType.Contains("F"))
                    {
                        //INE_F
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_INE_F.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "INE.F", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_ine_f.SelectedIndex = viewModel.ListTradingAccount_INE_F.Count - 1;
                    }

                    if (item.AccountType.Contains("O"))
                    {
                        //INE_O
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_INE_O.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "INE.O", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_ine_o.SelectedIndex = viewModel.ListTradingAccount_INE_O.Count - 1;
                    }
                }


                // GFEX uses keys GFEX.F and GFEX.O; those keys are written again in btn_ok_Click.
                if (item.OrderExchange.Contains("GFEX"))
                {
                    if (item.AccountType.Contains("F"))
                    {
                        //GFEX_F
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_GFEX_F.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "GFEX.F", "", Common.file_account);
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_gfex_f.SelectedIndex = viewModel.ListTradingAccount_GFEX_F.Count - 1;
                    }

                    if (item.AccountType.Contains("O"))
                    {
                        //GFEX_O
                        ComboBoxItem citem = new ComboBoxItem();
                        citem.Tag = item;
                        citem.Content = name;
                        viewModel.ListTradingAccount_GFEX_O.Add(citem);
                        string selAccount = Util.ReadString("ACCOUNT", "GFEX.O", "", Common.file_account);
                        // An empty saved value skips the comparison, leaving the GFEX option box
                        // with no selection.
                        if (!string.IsNullOrEmpty(selAccount))
                            if (item.BrokerId + "-" + item.AccountId == selAccount)
                                comboBox_gfex_o.SelectedIndex = viewModel.ListTradingAccount_GFEX_O.Count - 1;
                    }
                }
            }
        }
        /// <summary>
        /// Saves all sixteen selections and then notifies listeners. Setting DialogResult closes a
        /// window opened with ShowDialog, and the rest of the handler still runs after the
        /// assignment. WPF throws if DialogResult is set on a window that was not shown as a
        /// dialog.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            //SSE
            Util.WriteString("ACCOUNT",
                "SSE.S",
                comboBox_sse_s.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_sse_s.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_sse_s.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // An empty selection writes an empty string, which clears the saved choice so that
            // nothing is preselected next time. Otherwise Tag holds the TradingAccount attached in
            // SetTradingAccount, and the value is the same BrokerId-AccountId form compared on
            // load.
            Util.WriteString("ACCOUNT",
                "SSE.FO",
                comboBox_sse_fo.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_sse_fo.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_sse_fo.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            //CFFEX
            Util.WriteString("ACCOUNT",
                "CFFEX.F",
                comboBox_cffex_f.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_cffex_f.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_cffex_f.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // The key order here is irrelevant, because each key is written separately; what
            // matters is that the key names match the ones read in SetTradingAccount.
            Util.WriteString("ACCOUNT",
                "CFFEX.O",
                comboBox_cffex_o.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_cffex_o.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_cffex_o.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            //SZSE
            Util.WriteString("ACCOUNT",
                "SZSE.S",
                comboBox_szse_s.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_szse_s.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_szse_s.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // Writes for exchanges with no matching accounts still run; their combo boxes are
            // empty, so an empty string is stored.
            Util.WriteString("ACCOUNT",
                "SZSE.FO",
                comboBox_szse_fo.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_szse_fo.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_szse_fo.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            //SHFE
            Util.WriteString("ACCOUNT",
                "SHFE.F",
                comboBox_shfe_f.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_shfe_f.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_shfe_f.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // The same cast chain is repeated for each box, because every Tag set in
            // SetTradingAccount is a TradingAccount.
            Util.WriteString("ACCOUNT",
                "SHFE.O",
                comboBox_shfe_o.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_shfe_o.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_shfe_o.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            //DCE
            Util.WriteString("ACCOUNT",
                "DCE.F",
                comboBox_dce_f.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_dce_f.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_dce_f.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // Each pair of writes covers one exchange's F and O keys.
            Util.WriteString("ACCOUNT",
                "DCE.O",
                comboBox_dce_o.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_dce_o.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_dce_o.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            //CZCE
            Util.WriteString("ACCOUNT",
                "CZCE.F",
                comboBox_czce_f.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_czce_f.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_czce_f.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // A value saved here is read back the next time the window opens, through the CZCE.O
            // lookup.
            Util.WriteString("ACCOUNT",
                "CZCE.O",
                comboBox_czce_o.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_czce_o.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_czce_o.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            //INE
            Util.WriteString("ACCOUNT",
                "INE.F",
                comboBox_ine_f.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_ine_f.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_ine_f.SelectedItem).Tag).AccountId}",
                 Common.file_account);
            // A stale saved account that is no longer in the list is overwritten with an empty
            // string, because nothing in the combo box matched it.
            Util.WriteString("ACCOUNT",
                "INE.O",
                comboBox_ine_o.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_ine_o.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_ine_o.SelectedItem).Tag).AccountId}",
                 Common.file_account);

            // GFEX is written last, with the same null check as the others.
            Util.WriteString("ACCOUNT",
             "GFEX.F",
             comboBox_gfex_f.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_gfex_f.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_gfex_f.SelectedItem).Tag).AccountId}",
              Common.file_account);
            Util.WriteString("ACCOUNT",
                "GFEX.O",
                comboBox_gfex_o.SelectedItem == null ? "" : $@"{((TradingAccount)((ComboBoxItem)comboBox_gfex_o.SelectedItem).Tag).BrokerId}-{((TradingAccount)((ComboBoxItem)comboBox_gfex_o.SelectedItem).Tag).AccountId}",
                 Common.file_account);


            // Broadcast after all writes, so any receiver that reads the file sees the new values;
            // the null payload means the message only signals that the saved accounts changed.
            Func.SendMessage(this, I4Framework.Define.MessageType.Public, null, "SpreadSetting.UpdateAccount");
        }
        /// <summary>
        /// Shared by the Cancel button and the template's close button; nothing is written, so the
        /// saved accounts stay as they were.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 重寫函式
        /// </summary>
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null when the current template has no part of that name,
            // and then no handler is attached.
            Button button = GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(btn_cancel_Click);
            }
        }

        /// <summary>
        /// The lists are filled on Loaded, after construction has set the view model and the style.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetTradingAccount();//設置交易帳號
        }
    }
}
