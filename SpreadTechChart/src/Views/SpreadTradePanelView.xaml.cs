/*
 * Keeps per-leg lists in step with all-legs choices: comboBox_spreadAccount and
 * comboBox_spread_positionEffect hold one SymbolItemView per leg, while comboBox_allSpreadAccount
 * and comboBox_allSpreadPositionEffect hold one choice applied to every leg. Picking in an
 * all-legs combo pushes the matching index into each leg's view model; the SetSelected methods go
 * the other way, selecting the shared value when all legs agree or a fixed entry when they differ.
 * Those methods detach the all-legs SelectionChanged handler while selecting, so their own choice
 * is not pushed back onto the legs. GetSpreadAccount copies each leg's broker and account, keyed
 * by leg ID A to E, into public fields.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using SpreadTechChart.Models;
using SpreadTechChart.ViewModels;
using SpreadTechChart.Views.Interfaces;
using static SpreadTechChart.SpreadTechChartModule;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// SpreadTradePanelView.xaml 的交互逻辑
    /// </summary>
    public partial class SpreadTradePanelView : UserControl, ISetParentView
    {

        public Control ParentView { get; set; }

        private readonly SpreadTradePanelViewModel vm;

        public SpreadTradePanelView()
        {
            InitializeComponent();

            // DataContext must already be a SpreadTradePanelViewModel; otherwise vm is null and
            // the next line throws.
            vm = this.DataContext as SpreadTradePanelViewModel;
            vm.View = this;
            // Resource lookup for the item's text, falling back to the given default when the key
            // has no resource.
            this.comboBoxItem_spread_closeYesterdayThenOpen.Content = I4Framework.Func.GetResource("SpreadTechChart.TradePanel.PositionAction.CloseYesterdayThenOpen", "优先平昨再开今").ToString();
        }

        public void SetParentView(Control control)
        {
            this.ParentView = control;
        }

        /// <summary>
        /// Whatever item is clicked, the selection is put back to the first item; the nested
        /// SelectionChanged this raises finds index 0 and changes nothing more.
        /// </summary>
        private void comboBox_spreadAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            comboBox_spreadAccount.SelectedIndex = 0;
        }

        /// <summary>
        /// Applies the chosen account to every leg: the item's TradingAccount becomes a
        /// BrokerId-AccountId key, e.g. broker B1 and account A7 give "B1-A7", and each leg's
        /// TradingAccountIndex moves to the entry whose Tag text equals that key.
        /// </summary>
        private void comboBox_allSpreadAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_allSpreadAccount.SelectedItem == null)
                return;
            var select = comboBox_allSpreadAccount.SelectedItem as ComboBoxItem;
            // The hidden mixed-accounts entry at index 0 has no Tag, so selecting it leaves the
            // legs unchanged.
            if (select.Tag == null)
                return;

            var account = select.Tag as TradingAccount;
            var brokerAcc = account.BrokerId + "-" + account.AccountId;

            foreach (object o in comboBox_spreadAccount.Items)
            {
                var temp = o as SymbolItemView;
                if (temp != null)
                {
                    foreach (var item in temp.viewModel.TradingAccountList)
                    {
                        if (item.Tag != null)
                        {
                            // A leg with no matching entry keeps its current account; if several
                            // entries match, the last one wins.
                            if (item.Tag.ToString() == brokerAcc)
                            {
                                temp.viewModel.TradingAccountIndex = temp.viewModel.TradingAccountList.IndexOf(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-leg broker and account IDs for legs A to E, rewritten by GetSpreadAccount; empty
        /// when that leg is missing or has no account.
        /// </summary>
        public string BrokerIDA = "";
        public string BrokerIDB = "";
        public string BrokerIDC = "";
        public string BrokerIDD = "";
        public string BrokerIDE = "";

        public string AccountA = "";
        public string AccountB = "";
        public string AccountC = "";
        public string AccountD = "";
        public string AccountE = "";

        /// <summary>
        /// Rebuilds all ten fields from local values that start empty, so a leg that is gone or has
        /// lost its account clears its pair instead of keeping an old value.
        /// </summary>
        public void GetSpreadAccount()
        {


            string bkA = "";
            string bkB = "";
            string bkC = "";
            string bkD = "";
            string bkE = "";

            string acA = "";
            string acB = "";
            string acC = "";
            string acD = "";
            string acE = "";

            foreach (object o in comboBox_spreadAccount.Items)
            {
                var item = o as SymbolItemView;
                if (item != null)
                {
                    // Logs each leg's ID, with its account ID when one is set.
                    if (item.viewModel.TradingAccount == null)
                    {
                        CommonLogs.Debug(this, "[GetSpreadAccount] " + item.viewModel.ID);
                    }
                    else
                    {
                        CommonLogs.Debug(this, "[GetSpreadAccount] " + item.viewModel.ID + " " + item.viewModel.TradingAccount.AccountId);
                    }

                    if (item.viewModel.TradingAccount != null)
                    {
                        // IDs outside A to E are skipped; if two legs share an ID, the later one
                        // in the list wins.
                        switch (item.viewModel.ID)
                        {
                            case "A":
                                bkA = item.viewModel.TradingAccount.BrokerId;
                                acA = item.viewModel.TradingAccount.AccountId;  
                                break;
                            case "B":
                                bkB = item.viewModel.TradingAccount.BrokerId;
                                acB = item.viewModel.TradingAccount.AccountId;
                                break;
                            case "C":
                                bkC = item.viewModel.TradingAccount.BrokerId;
                                acC = item.viewModel.TradingAccount.AccountId;
                                break;
                            case "D":
                                bkD = item.viewModel.TradingAccount.BrokerId;
                                acD = item.viewModel.TradingAccount.AccountId;
                                break;
                            case "E":
                                bkE = item.viewModel.TradingAccount.BrokerId;
                                acE = item.viewModel.TradingAccount.AccountId;
                                break;
                        }
                    }

                }
            }

            if (this.BrokerIDA != bkA)
            {
                this.BrokerIDA = bkA;
            }

            if (this.BrokerIDB != bkB)
            {
                this.BrokerIDB = bkB;
            }

            if (this.BrokerIDC != bkC)
            {
                this.BrokerIDC = bkC;
            }

            if (this.BrokerIDD != bkD)
            {
                this.BrokerIDD = bkD;
            }

            if (this.BrokerIDE != bkE)
            {
                this.BrokerIDE = bkE;
            }

            if (this.AccountA != acA)
            {
                this.AccountA = acA;
            }

            if (this.AccountB != acB)
            {
                this.AccountB = acB;
            }

            if (this.AccountC != acC)
            {
                this.AccountC = acC;
            }

            if (this.AccountD != acD)
            {
                this.AccountD = acD;
            }

            if (this.AccountE != acE)
            {
                this.AccountE = acE;
            }

            // Logs the five pairs as broker-account, empty ones included.
            CommonLogs.Debug(this, "[GetSpreadAccount] " + string.Format("{0}-{1},{2}-{3},{4}-{5},{6}-{7},{8}-{9}"

                , this.BrokerIDA, this.AccountA, this.BrokerIDB, this.AccountB, this.BrokerIDC, this.AccountC, this.BrokerIDD, this.AccountD, this.BrokerIDE, this.AccountE)
                );
        }

        /// <summary>
        /// Mirrors the legs in the all-legs account combo: when every leg with an account uses one
        /// BrokerId-AccountId, that entry is selected; when any two differ, index 0, the hidden
        /// mixed-accounts entry, is selected. If no leg has an account the key stays empty, which
        /// no entry matches because each entry key contains a hyphen, so the current selection is
        /// kept.
        /// </summary>
        public void SetSelectedAccountForAllSpread()
        {
            try
            {
                // Detached so the programmatic selection below does not push an account back onto
                // every leg.
                comboBox_allSpreadAccount.SelectionChanged -= comboBox_allSpreadAccount_SelectionChanged;

                var diff = false;
                string brokerAcc = "";

                foreach (object o in comboBox_spreadAccount.Items)
                {
                    var item = o as SymbolItemView;
                    if (item != null && item.viewModel.TradingAccount != null)
                    {
                        var temp = item.viewModel.TradingAccount.BrokerId + "-" + item.viewModel.TradingAccount.AccountId;
                        if (brokerAcc == "")
                        {
                            brokerAcc = temp;
                        }
                        else if (brokerAcc != temp)
                        {
                            diff = true;
                            // One mismatch is enough to show the mixed entry.
                            break;
                        }

                    }
                }

                if (diff)
                {
                    comboBox_allSpreadAccount.SelectedIndex = 0;
                }
                else
                {
                    foreach (ComboBoxItem item in comboBox_allSpreadAccount.Items)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag is TradingAccount ta)
                            {
                                if ((ta.BrokerId + "-" + ta.AccountId) == brokerAcc)
                                {
                                    comboBox_allSpreadAccount.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Shows the chosen entry's text in comboBoxItem_spreadAccount; with nothing
                // selected, that text is left as it was.
                if (comboBox_allSpreadAccount.SelectedItem != null)
                {
                    this.comboBoxItem_spreadAccount.Content = ((ComboBoxItem)comboBox_allSpreadAccount.SelectedItem).Content;
                }

                comboBox_allSpreadAccount.SelectionChanged += comboBox_allSpreadAccount_SelectionChanged;

            }
            catch (Exception ex)
            {

                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the all-legs account list from the order service, skipping demo-group accounts
        /// and tagging each entry with its TradingAccount, then selects the entry that matches the
        /// legs.
        /// </summary>
        public void SetAccountForAllSpread()
        {
            // Detached while the items are cleared and refilled, since clearing can change the
            // selection and would otherwise fire the push-to-legs handler.
            comboBox_allSpreadAccount.SelectionChanged -= comboBox_allSpreadAccount_SelectionChanged;


            comboBox_allSpreadAccount.Items.Clear();

            foreach (var item in SpreadTechChartModule.OrderService.GetTradingAccount())
            {
                if (item.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Demo)
                    continue;

                var i = new ComboBoxItem();
                i.Content = item.DisplayName;
                i.Tag = item;
                comboBox_allSpreadAccount.Items.Add(i);
            }

            var tradingAccount = new ComboBoxItem();
            tradingAccount.Content = I4Framework.Func.GetResource("FlashOrderBox.MultiAccount", "多账戶").ToString();
            tradingAccount.Visibility = Visibility.Collapsed;
            // Inserted at index 0 after the loop, so real accounts start at index 1; being
            // collapsed it is not offered in the drop-down but can still be the selection when
            // legs differ.
            comboBox_allSpreadAccount.Items.Insert(0, tradingAccount);

            comboBox_allSpreadAccount.SelectionChanged += comboBox_allSpreadAccount_SelectionChanged;

            SetSelectedAccountForAllSpread();
        }

        /// <summary>
        /// Only reselects; unlike the account list, the position-effect choices are not rebuilt
        /// here.
        /// </summary>
        public void SetPositionEffectForAllSpread()
        {
            SetSelectedPositionEffectForAllSpread();
        }

        /// <summary>
        /// Same agree-or-differ rule as SetSelectedAccountForAllSpread, comparing the Tag text of
        /// each leg's selected position-effect item; legs with a negative index, meaning nothing
        /// selected, are skipped. The handler is reattached in finally, so it is restored even when
        /// an exception is logged.
        /// </summary>
        public void SetSelectedPositionEffectForAllSpread()
        {
            try
            {
                comboBox_allSpreadPositionEffect.SelectionChanged -= comboBox_allSpreadPositionEffect_SelectionChanged;


                var diff = false;
                string target = "";

                foreach (object o in comboBox_spread_positionEffect.Items)
                {
                    var item = o as SymbolItemView;
                    if (item != null && item.viewModel.PositionEffectIndex >= 0)
                    {
                        // Legs whose chosen item has no Tag are left out of the comparison.
                        var comboboxItem = (item.comboBox_positionEffect.Items[item.viewModel.PositionEffectIndex] as ComboBoxItem);
                        if (comboboxItem?.Tag == null)
                            continue;
                        var temp = comboboxItem.Tag.ToString();
                        // The first contributing leg sets the target; if none contributes it stays
                        // empty and only an item whose Tag text is empty could be selected.
                        if (target == "")
                        {
                            target = temp;
                        }
                        else if (target != temp)
                        {
                            diff = true;
                            break;
                        }
                    }
                }

                if (diff)
                {
                    // Differing legs select the fixed item at index 7 rather than any leg's value.
                    comboBox_allSpreadPositionEffect.SelectedIndex = 7;
                }
                else
                {
                    foreach (ComboBoxItem item in comboBox_allSpreadPositionEffect.Items)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() == target)
                            {
                                comboBox_allSpreadPositionEffect.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }

                // Copies the chosen text into comboBoxItem_spreadPositionEffect.
                if (comboBox_allSpreadPositionEffect.SelectedItem != null)
                {
                    this.comboBoxItem_spreadPositionEffect.Content = ((ComboBoxItem)comboBox_allSpreadPositionEffect.SelectedItem).Content;
                }

            }
            catch (Exception ex)
            {

                CommonLogs.Error(this, ex);
            }
            finally
            {
                comboBox_allSpreadPositionEffect.SelectionChanged += comboBox_allSpreadPositionEffect_SelectionChanged;
            }
        }


        /// <summary>
        /// Applies the chosen position effect to every leg: each leg's PositionEffectIndex moves to
        /// the item whose Tag text equals the chosen Tag text; an untagged choice changes nothing,
        /// a leg with no match keeps its index, and with several matches the last wins.
        /// </summary>
        private void comboBox_allSpreadPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_allSpreadPositionEffect.SelectedItem == null)
                return;
            var select = comboBox_allSpreadPositionEffect.SelectedItem as ComboBoxItem;
            if (select.Tag == null)
                return;


            var positionEffect = select.Tag.ToString();


            foreach (object o in comboBox_spread_positionEffect.Items)
            {
                var temp = o as SymbolItemView;
                if (temp != null)
                {
                    foreach (ComboBoxItem item in temp.comboBox_positionEffect.Items)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() == positionEffect)
                            {
                                temp.viewModel.PositionEffectIndex = temp.comboBox_positionEffect.Items.IndexOf(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same reset-to-first-item rule as the per-leg account list.
        /// </summary>
        private void comboBox_spread_positionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            comboBox_spread_positionEffect.SelectedIndex = 0;
        }
    }
}
