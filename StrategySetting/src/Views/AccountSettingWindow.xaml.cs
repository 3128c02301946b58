/*
 * Shows one account combo box per exchange and product kind. When the window loads, each box is
 * filled from the trading accounts whose exchange and type match, and preselected from the saved
 * "BrokerId-AccountId". OK writes every box back and announces the change with a
 * StrategySetting.UpdateAccount message. Cancel, or the template's close button, only sets
 * DialogResult to false.
 */
using System;
using System.Collections.Generic;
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
    /// The account mapping dialog outside TAIFEX (the sibling of AccountSettingWindowTW): one box
    /// per exchange and product kind, saved under section ACCOUNT of OrderStrategy.ini with the keys
    /// StrategySettingView.GetAccount reads ("SSE.S", "SSE.FO", "CFFEX.F", ...) and the value
    /// "BrokerId-AccountId".
    /// </summary>
    public partial class AccountSettingWindow : Window
    {
        // Key, exchange and the account types listed: SSE and SZSE offer spot and one futures/options
        // box, the others futures and options boxes.
        private static readonly string[][] rows =
        {
            new[] { "SSE.S", "SSE", "S" }, new[] { "SSE.FO", "SSE", "FO" },
            new[] { "CFFEX.F", "CFFEX", "F" }, new[] { "CFFEX.O", "CFFEX", "O" },
            new[] { "SZSE.S", "SZSE", "S" }, new[] { "SZSE.FO", "SZSE", "FO" },
            new[] { "SHFE.F", "SHFE", "F" }, new[] { "SHFE.O", "SHFE", "O" },
            new[] { "DCE.F", "DCE", "F" }, new[] { "DCE.O", "DCE", "O" },
            new[] { "CZCE.F", "CZCE", "F" }, new[] { "CZCE.O", "CZCE", "O" },
            new[] { "INE.F", "INE", "F" }, new[] { "INE.O", "INE", "O" },
            new[] { "GFEX.F", "GFEX", "F" }, new[] { "GFEX.O", "GFEX", "O" },
        };

        StrategySettingViewModel parent;
        /// <summary>
        /// Maps each row's key to its combo box; it is filled in Window_Loaded and read by
        /// btn_ok_Click, one entry per element of rows.
        /// </summary>
        private readonly Dictionary<string, ComboBox> boxes = new Dictionary<string, ComboBox>();

        public AccountSettingWindow(StrategySettingViewModel p)
        {
            InitializeComponent();
            this.parent = p;
            // Only the exact value "Dark" switches the window to the BlackWindow style.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            // Called directly so that the close button in the style's template gets its handler.
            // GetTemplateChild returns null when the template is not yet applied, and then no
            // handler is added.
            this.OnApplyTemplate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (string[] row in rows)
                {
                    // Each table row becomes one auto-height grid row, with the key as a label in
                    // column 0 and the combo box in column 1.
                    grid_accounts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var label = new TextBlock { Text = row[0], VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 6) };
                    var box = new ComboBox { Margin = new Thickness(0, 0, 0, 6) };
                    Grid.SetRow(label, grid_accounts.RowDefinitions.Count - 1);
                    Grid.SetRow(box, grid_accounts.RowDefinitions.Count - 1);
                    Grid.SetColumn(box, 1);
                    grid_accounts.Children.Add(label);
                    grid_accounts.Children.Add(box);
                    boxes[row[0]] = box;

                    string saved = Util.ReadString("ACCOUNT", row[0], "", Common.file);
                    // ToList copies the account list first, so the loop works on a snapshot.
                    foreach (TradingAccount account in Common.list_tradingAccount.ToList())
                    {
                        // Both tests are substring tests. The exchange must appear in
                        // OrderExchange, and row[2] is walked character by character, so "FO"
                        // takes an account whose AccountType contains 'F' or 'O', and "S" takes
                        // one containing 'S'.
                        if (account.OrderExchange.Contains(row[1]) && row[2].Any(type => account.AccountType.Contains(type)))
                        {
                            box.Items.Add(new ComboBoxItem { Tag = account, Content = account.DisplayName });
                            // A box stays unselected when nothing is saved or no listed account
                            // matches; if two listed accounts match, the later one is selected.
                            if (!string.IsNullOrEmpty(saved) && account.BrokerId + "-" + account.AccountId == saved)
                            {
                                box.SelectedIndex = box.Items.Count - 1;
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
            foreach (KeyValuePair<string, ComboBox> box in boxes)
            {
                // A box with no selection yields null and writes an empty value, so clearing a box
                // replaces its saved mapping with "" on OK.
                var account = (box.Value.SelectedItem as ComboBoxItem)?.Tag as TradingAccount;
                Util.WriteString("ACCOUNT", box.Key, account == null ? "" : account.BrokerId + "-" + account.AccountId, Common.file);
            }
            // Sent after all keys are written, so a receiver that reads the file sees the new
            // mappings.
            Func.SendMessage(this, MessageType.Move, null, "StrategySetting.UpdateAccount");
        }

        public override void OnApplyTemplate()
        {
            var btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_cancel_Click;
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
