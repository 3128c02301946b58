/*
 * A WPF order panel for an option quote sheet that gathers order settings through a MyGreeksData
 * instance and passes orders, price-type switches, account filtering and account choices to the
 * MainControl supplied through the dependency property. NewOrder checks for an account and chosen
 * symbols, may show a confirmation dialog, then forwards quantity, chase value and disclosure
 * settings to MainControl.NewOrder. The quick-order flag and a per-product default account are
 * kept in UserSetting.ini under the application root. greeksData is null until the Loaded handler
 * runs, so handlers that read it depend on Loaded having fired first.
 */
using I4Framework;
using Newtonsoft.Json;
using OptionSheets.Views;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace OptionSheets
{
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Registered so the host can supply the MainControl through XAML or binding; the handlers
        /// below read it directly.
        /// </summary>
        public static readonly DependencyProperty MainControlProperty
            = DependencyProperty.Register(nameof(MainControl), typeof(MainControl), typeof(UserControl1));
        public MainControl MainControl
        {
            get { return (MainControl)GetValue(MainControlProperty); }
            set { SetValue(MainControlProperty, value); }
        }
        /// <summary>
        /// Static settings path used by SaveDefaultAccountByProduct; other handlers build the same
        /// path in a local variable.
        /// </summary>
        static string user_setting = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Created in UserControl_Loaded and bound as the grid's DataContext; NewOrder and the
        /// chase handlers read quantity, chase and disclosure values from it.
        /// </summary>
        public MyGreeksData greeksData = null;
        /// <summary>
        /// Set by the first mouse press on the account combo box and not cleared in this class, so
        /// from then on every account change saves the default account.
        /// </summary>
        bool bSelectAccountByUser = false;

        public UserControl1()
        {
            InitializeComponent();
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When orderByHotKey is true, or the quick-order box is checked, no confirmation dialog is
        /// shown. If neither the buy nor the sell symbol list has entries, nothing is sent and no
        /// message appears.
        /// </summary>
        public void NewOrder(bool orderByHotKey)
        {
            try
            {
                // Without a trading account a dialog is shown, looked up by resource key, and no
                // order is built.
                if (MainControl.SelectTradingAccount is null)
                {
                    MainControl.ShowDialogWindow("OptionSheets.OrderConfirmWindow.DialogWindow.k01");
                    return;
                }

                if (MainControl.list_buy_symbol.Count > 0 || MainControl.list_sell_symbol.Count > 0)//有選交易商品
                {
                    if (!orderByHotKey)
                    {
                        if ((bool)checkBox_quickOrder.IsChecked == false)
                        {
                            // The dialog gets the account, the bound quantity, the MainControl and
                            // this panel.
                            OrderConfirmWindow f = new OrderConfirmWindow(MainControl.SelectTradingAccount, greeksData.OrderQty, MainControl, this);
                            f.ShowDialog();

                            //確定委託
                            if (f.DialogResult.HasValue && f.DialogResult == false)
                            {
                                // Only an explicit false result cancels; any other result goes on
                                // to send the order.
                                return;
                            }
                        }
                    }

                    if (MainControl != null)
                    {
                        // ChaseType 0 means tick chase, where the integer Chase is widened to
                        // decimal (3 ticks becomes 3m); any other value means price-difference
                        // chase using Chase_d.
                        if (greeksData.ChaseType == 0)//跳價
                        {
                            MainControl.NewOrder(MainControl.SelectTradingAccount, greeksData.OrderQty, (decimal)greeksData.Chase, 2, greeksData.EnableSliced, greeksData.DiscloseQty, greeksData.DiscloseType, greeksData.ChaseType);
                        }
                        else//差價
                        {
                            MainControl.NewOrder(MainControl.SelectTradingAccount, greeksData.OrderQty, greeksData.Chase_d, 2, greeksData.EnableSliced, greeksData.DiscloseQty, greeksData.DiscloseType, greeksData.ChaseType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void btn_newOrder_Click(object sender, RoutedEventArgs e)
        {
            NewOrder(false);
        }

        /// <summary>
        /// Stops copy, cut and paste so text can enter the box only through PreviewTextInput
        /// checks.
        /// </summary>
        private void IntegerUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            //Restict Copy/Cut/Paste
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Setting Handled to true discards the typed text, so only text
        /// Common.IsTextAllowed_PosInt accepts reaches the box.
        /// </summary>
        private void IntegerUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //Restict input
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void IntegerUpDown_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Tells MainControl that an input box is being edited; the matching lost-focus handler
            // clears it.
            MainControl.inInputFocus = true;
        }

        private void IntegerUpDown_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = false;
        }

        private void intUpDown_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = true;
        }

        private void intUpDown_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = false;
        }

        /// <summary>
        /// Type 0 comes from the mid radio button and type 1 from the hit radio button; other
        /// values do nothing. Work is done only when the type actually changes, so clicking the
        /// same button again neither recalculates nor resets the chase type.
        /// </summary>
        public void ChangePriceType(int type)
        {
            try
            {
                if (type == 0)
                {
                    if (MainControl.PriceType != 0)
                    {
                        MainControl.PriceType = 0;
                        // The cost is recalculated right after PriceType changes so it reflects
                        // the new pricing.
                        MainControl.CalcOrderCost();

                        // Mid pricing hides the ticks label and shows the chase type combo box;
                        // hit pricing does the reverse.
                        textBlock_ticks.Visibility = Visibility.Collapsed;
                        comboBox_tickChaseType.Visibility = Visibility.Visible;
                        // Both branches reset the chase to tick mode.
                        greeksData.ChaseType = 0;
                    }
                }
                else if (type == 1)
                {
                    if (MainControl.PriceType != 1)
                    {
                        MainControl.PriceType = 1;
                        MainControl.CalcOrderCost();

                        textBlock_ticks.Visibility = Visibility.Visible;
                        comboBox_tickChaseType.Visibility = Visibility.Collapsed;
                        greeksData.ChaseType = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void radioButton_mid_Click(object sender, RoutedEventArgs e)
        {
            ChangePriceType(0);
        }

        private void radioButton_hit_Click(object sender, RoutedEventArgs e)
        {
            ChangePriceType(1);
        }

        private void decimalUpDown_chase_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                decimal i = 0;
                if (decimal.TryParse(decimalUpDown_chase.Value.ToString(), out i))
                {
                    // Cuts the value to two decimals toward zero: 1.237 becomes (int)123.7 = 123,
                    // then 1.23; -1.237 becomes -1.23.
                    i = (int)(i * 100) / (decimal)100;
                    decimalUpDown_chase.Value = i;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void decimalUpDown_chase_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            //Restict Copy/Cut/Paste
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the integer boxes, this check allows decimal text.
        /// </summary>
        private void decimalUpDown_chase_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //Restict input
            e.Handled = !TCoreAPI.Util.IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Shows the box that fits greeksData.ChaseType and copies the value across so the chase
        /// carries over when the mode changes.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (greeksData.ChaseType == 0)//跳價
                {
                    intUpDown_chase.Visibility = Visibility.Visible;
                    decimalUpDown_chase.Visibility = Visibility.Collapsed;
                    // The cast truncates, so 2.75 in the decimal box becomes 2 ticks.
                    intUpDown_chase.Value = (int)decimalUpDown_chase.Value;
                }
                else//差價
                {
                    intUpDown_chase.Visibility = Visibility.Collapsed;
                    decimalUpDown_chase.Visibility = Visibility.Visible;
                    decimalUpDown_chase.Value = intUpDown_chase.Value;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter or Escape only moves focus to the order button; no order is sent here.
                if (e.Key == Key.Return || e.Key == Key.Escape)//確定ENTER 關閉ESC
                {
                    btn_newOrder.Focus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_quickOrder_Click(object sender, RoutedEventArgs e)
        {
            // The flag is written as "1" or "0" under section OptionQuoteSheets, key QuickOrder,
            // and only when the settings file already exists.
            string user_setting = Prop.AppRootPath + "UserSetting.ini";
            if (File.Exists(user_setting))
            {
                string sValue = "0";
                if (checkBox_quickOrder.IsChecked.GetValueOrDefault())
                    sValue = "1";

                TCoreAPI.Util.WriteString("OptionQuoteSheets", "QuickOrder", sValue, user_setting, "utf-8");
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The quick-order box is checked only when the stored value is exactly "1"; otherwise
            // it keeps its XAML state.
            string user_setting = Prop.AppRootPath + "UserSetting.ini";
            if (File.Exists(user_setting))
            {
                string sValue = TCoreAPI.Util.ReadString("OptionQuoteSheets", "QuickOrder", "0", user_setting, "utf-8");
                if (sValue == "1")
                    checkBox_quickOrder.IsChecked = true;
            }

            // greeksData is created here, so handlers that read it work only after Loaded.
            greeksData = new MyGreeksData(this);
            grid.DataContext = greeksData;
        }

        /// <summary>
        /// Rebuilds the filter list from scratch: a group account adds each sub-account as
        /// "BrokerId-AccountId", another account adds itself, and an unchecked box or no account
        /// leaves the list empty. DoFilterAccount runs in every case.
        /// </summary>
        private void checkBox_filterAccount_Click(object sender, RoutedEventArgs e)
        {
            MainControl.list_filter_account.Clear();
            if (checkBox_filterAccount.IsChecked.GetValueOrDefault() && MainControl.SelectTradingAccount != null)
            {
                if (MainControl.SelectTradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    foreach (var acc in MainControl.SelectTradingAccount.SubAccounts)
                    {
                        MainControl.list_filter_account.Add(acc.BrokerId + "-" + acc.AccountId);
                    }
                }
                else
                {
                    MainControl.list_filter_account.Add(MainControl.SelectTradingAccount.BrokerId + "-" + MainControl.SelectTradingAccount.AccountId);
                }
            }

            MainControl.DoFilterAccount();
        }

        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // b_click_ComboBox_account is set by PreviewMouseDown, so only a change started by the
            // mouse records the current account as LastTradingAccount; the flag is cleared so
            // later programmatic changes skip this.
            if (MainControl.b_click_ComboBox_account)
            {
                MainControl.b_click_ComboBox_account = false;
                MainControl.viewModel.LastTradingAccount = MainControl.viewModel.SelectTradingAccount;
            }

            SaveDefaultAccountByProduct();
        }

        private void grid_lock_account_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlocking calls OnAccountUpdate so MainControl can update the account after being
            // locked.
            MainControl.viewModel.IsLockAccount = !MainControl.viewModel.IsLockAccount;

            if (MainControl.viewModel.IsLockAccount == false)
                MainControl.OnAccountUpdate();
        }

        private void comboBox_account_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown fires before the selection changes, so both flags are already set
            // when SelectionChanged runs.
            MainControl.b_click_ComboBox_account = true;
            bSelectAccountByUser = true;
        }

        private void SaveDefaultAccountByProduct()
        {
            // Queued at ContextIdle, below data-binding priority, so the check reads
            // viewModel.SelectTradingAccount after pending binding updates have run.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                if (MainControl == null)
                    return;
                if (MainControl.m_classTypeInfo == null)
                    return;
                if (MainControl.viewModel.SelectTradingAccount == null)
                    return;
                // A locked account is never stored as a default.
                if (MainControl.viewModel.IsLockAccount)
                    return;

                // The key holds the exchange code and product code, for example
                // DefaultAccount_EX_ABC, so each product keeps its own default account.
                string subKey = "DefaultAccount_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "_" + MainControl.m_classTypeInfo.Code;

                bool bSave = false;
                if (bSelectAccountByUser)
                    bSave = true;
                if (File.Exists(user_setting))
                {
                    // With no saved entry for this product, the current account is stored even if
                    // the user did not pick it.
                    if (string.IsNullOrEmpty(TCoreAPI.Util.ReadString("OptionQuoteSheets", subKey, "", user_setting, "utf-8")))
                    {
                        bSave = true;
                    }
                }

                if (bSave)
                {
                    // m_accMask is updated in the same "BrokerId-AccountId" form that is written
                    // to the file.
                    MainControl.m_accMask = MainControl.viewModel.SelectTradingAccount.BrokerId + "-" + MainControl.viewModel.SelectTradingAccount.AccountId;
                    TCoreAPI.Util.WriteString("OptionQuoteSheets", subKey, MainControl.m_accMask, user_setting, "utf-8");
                }
            }));
        }
    }
}
