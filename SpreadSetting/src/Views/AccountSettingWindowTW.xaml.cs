/*
 * Taiwan counterpart of the account window: the user picks one options account and one futures
 * account, saved under TWF.O and TWF.F in Common.file. Window_Loaded fills both lists from
 * Common.list_tradingAccount by AccountType alone and preselects the stored BrokerId-AccountId. OK
 * writes both values back and broadcasts SpreadSetting.UpdateAccount, while Cancel and the
 * template's PART_Close button only set DialogResult to false.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using SpreadSetting.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace SpreadSetting.Views
{
    /// <summary>
    /// AccountSettingWindowTW.xaml 的互動邏輯
    /// </summary>
    public partial class AccountSettingWindowTW : Window
    {
        private SpreadSettingViewModel parent;// 宣告viewmodel類型
        /// <summary>
        /// Taken from DataContext; SetTradingAccount adds to its two lists, so it has to be
        /// non-null when the window loads.
        /// </summary>
        AccountSettingWindowTWViewModel viewmodel;// 宣告viewmodel類型
        public AccountSettingWindowTW(SpreadSettingViewModel p)
        {
            InitializeComponent();

            this.parent = p;
            // The cast yields null unless the XAML DataContext is an
            // AccountSettingWindowTWViewModel.
            this.viewmodel = this.DataContext as AccountSettingWindowTWViewModel;//綁定viewmodel
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }


            // Wires the template's PART_Close button, if present, to the cancel handler.
            OnApplyTemplate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetTradingAccount();//設置交易帳號
        }

        /// <summary>
        /// 設置交易帳號
        /// </summary>
        private void SetTradingAccount()
        {
            // There is no exchange filter: every account whose type contains O goes to TWF_O and
            // every one containing F to TWF_F, so a type with both letters appears in both lists.
            foreach (var item in Common.list_tradingAccount)
            {
                string name = $@"{ item.DisplayName }";

                //TWF                
                if (item.AccountType.Contains("O"))
                {
                    //TWF_O
                    ComboBoxItem citem = new ComboBoxItem();
                    citem.Tag = item;
                    citem.Content = name;
                    viewmodel.ListTradingAccount_TWF_O.Add(citem);
                    // Reads Common.file, not Common.file_account. Count - 1 selects the entry just
                    // added when its BrokerId-AccountId equals the stored value.
                    string selAccount = Util.ReadString("ACCOUNT", "TWF.O", "", Common.file);
                    if (!string.IsNullOrEmpty(selAccount))
                        if (item.BrokerId + "-" + item.AccountId == selAccount)
                            comboBox_twf_o.SelectedIndex = viewmodel.ListTradingAccount_TWF_O.Count - 1;
                }

                if (item.AccountType.Contains("F"))
                {
                    //TWF_F
                    ComboBoxItem citem = new ComboBoxItem();
                    citem.Tag = item;
                    citem.Content = name;
                    viewmodel.ListTradingAccount_TWF_F.Add(citem);
                    string selAccount = Util.ReadString("ACCOUNT", "TWF.F", "", Common.file);
                    if (!string.IsNullOrEmpty(selAccount))
                        if (item.BrokerId + "-" + item.AccountId == selAccount)
                            comboBox_twf_f.SelectedIndex = viewmodel.ListTradingAccount_TWF_F.Count - 1;
                }
            }
        }

     

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Closes a dialog shown with ShowDialog; the two writes and the broadcast below still
            // run after this assignment.
            this.DialogResult = true;

            //TWF
            Util.WriteString("ACCOUNT",
                "TWF.O",
                comboBox_twf_o.SelectedItem == null ? "" : $@"{((TradingAccount)(((ComboBoxItem)comboBox_twf_o.SelectedItem).Tag)).BrokerId}-{((TradingAccount)(((ComboBoxItem)comboBox_twf_o.SelectedItem).Tag)).AccountId}",
                 Common.file);
            // An empty selection stores an empty string, which clears the saved futures account.
            Util.WriteString("ACCOUNT",
                "TWF.F",
                comboBox_twf_f.SelectedItem == null ? "" : $@"{((TradingAccount)(((ComboBoxItem)comboBox_twf_f.SelectedItem).Tag)).BrokerId}-{((TradingAccount)(((ComboBoxItem)comboBox_twf_f.SelectedItem).Tag)).AccountId}",
                 Common.file);


            // Same message name as the other account window, so the same receivers react to either
            // window.
            Func.SendMessage(this, I4Framework.Define.MessageType.Public, null, "SpreadSetting.UpdateAccount");
        }

        /// <summary>
        /// 重寫函式
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Null when the template has no PART_Close part, in which case only the Cancel button
            // closes the window without saving.
            Button button = GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(btn_cancel_Click);
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
