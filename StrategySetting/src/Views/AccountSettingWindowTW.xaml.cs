/*
 * Lets the user pick one trading account for TWF options and one for TWF futures, and stores each
 * choice as "BrokerId-AccountId" under the ACCOUNT section of Common.file. On load, both
 * view-model lists are filled from Common.list_tradingAccount, and the entry matching the stored
 * key is preselected. OK writes both keys back, sets DialogResult true and sends an update
 * message. Cancel, or the template's close button, sets DialogResult false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using StrategySetting.ViewModels;
using static I4Framework.Define;

namespace StrategySetting.Views
{
    /// <summary>
    /// AccountSettingWindowTW.xaml 的互動邏輯
    /// </summary>
    public partial class AccountSettingWindowTW : Window
    {

        StrategySettingViewModel parent;
        AccountSettingWindowTWViewModel viewmodel;

        public AccountSettingWindowTW(StrategySettingViewModel p)
        {
            InitializeComponent();
            this.parent = p;
            // InitializeComponent runs first, so a DataContext declared in XAML is already in
            // place here.
            viewmodel = this.DataContext as AccountSettingWindowTWViewModel;
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            // Called explicitly so that, if the template exposes PART_Close, its click is wired to
            // the cancel handler.
            this.OnApplyTemplate();
        }
        /// <summary>
        /// 介面載入事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetTradingAccount();
        }

        private void SetTradingAccount()
        {
            try
            {
                // ToList iterates over a snapshot, so changes to the shared list cannot disturb
                // the loop.
                foreach (TradingAccount account in Common.list_tradingAccount.ToList())
                {
                    string displayname = account.DisplayName;
                    ComboBoxItem item = null;
                    // An account whose type contains both "O" and "F" gets a separate ComboBoxItem
                    // in each list, because a WPF item can belong to only one items control.
                    if (account.AccountType.Contains("O"))
                    {
                        item = new ComboBoxItem();
                        item.Tag = account;
                        item.Content = displayname; //下拉式選單要顯示的字
                        this.viewmodel.ListTradingAccount_TWF_O.Add(item);

                        string accountTag = Util.ReadString("ACCOUNT", "TWF.O", "", Common.file);
                        if (!string.IsNullOrEmpty(accountTag))
                        {
                            if (account.BrokerId + "-" + account.AccountId == accountTag)
                            {
                                // The item was just appended, so Count - 1 is its index. For
                                // example, broker "B1" with account "123" matches a stored
                                // "B1-123".
                                this.comboBox_twf_o.SelectedIndex = viewmodel.ListTradingAccount_TWF_O.Count - 1;
                            }
                        }
                    }
                    if (account.AccountType.Contains("F"))
                    {
                        item = new ComboBoxItem();
                        item.Tag = account;
                        item.Content = displayname; //下拉式選單要顯示的字
                        this.viewmodel.ListTradingAccount_TWF_F.Add(item);

                        string accountTag = Util.ReadString("ACCOUNT", "TWF.F", "", Common.file);
                        if (!string.IsNullOrEmpty(accountTag))
                        {
                            if (account.BrokerId + "-" + account.AccountId == accountTag)
                            {
                                this.comboBox_twf_f.SelectedIndex = viewmodel.ListTradingAccount_TWF_F.Count - 1;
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

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // An empty string is saved when nothing is selected, which clears the earlier choice.
            Util.WriteString("ACCOUNT", "TWF.O", this.comboBox_twf_o.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_twf_o.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_twf_o.SelectedItem).Tag).AccountId, Common.file);
            Util.WriteString("ACCOUNT", "TWF.F", this.comboBox_twf_f.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_twf_f.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_twf_f.SelectedItem).Tag).AccountId, Common.file);
            // Tells listeners of StrategySetting.UpdateAccount that the saved accounts have
            // changed.
            Func.SendMessage(this, MessageType.Move, null, "StrategySetting.UpdateAccount");
        }

        public override void OnApplyTemplate()
        {
            var btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                // Routes the window chrome's close button through the same path as Cancel.
                btn_close.Click += btn_cancel_Click;
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, setting DialogResult also closes it.
            this.DialogResult = false;
        }
    }
}
