/*
 * Shows a read-only confirmation dialog for a spread order and hands the user's choice back
 * through DialogResult. The constructor stores the spread key, side, price and accounts, then
 * Window_Loaded reads the spread's legs from OrderSpread.ini and adds one row of text blocks per
 * leg to a set of parallel column panels. Window_LayoutUpdated keeps two lines sized to a border.
 * The "don't remind" checkbox saves its state to the parent view's user settings file and mirrors
 * it onto the parent's menu item.
 */
using FlashOrderBox.ViewModels;
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using TCoreAPI;
using System.Windows.Input;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// SpreadOrderConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadOrderConfirmWindow : Window
    {
        /// <summary>
        /// The owning order box view. The loaded handler reads its position-effect selection and
        /// order copy and multiple values, and the checkbox handler updates its menu item.
        /// </summary>
        private FlashOrderBoxView parent;
        private string SpreadGuid = "";
        private int Side;
        private string Price = "";
        /// <summary>
        /// Per-leg accounts, matched to legs by position in the spread's symbol list.
        /// </summary>
        private List<string> list_acc = new List<string>();
        /// <summary>
        /// Counts how many times the separator widths have been changed; the layout handler stops
        /// at two.
        /// </summary>
        private int _updateWidthCount = 0;

        public SpreadOrderConfirmWindow(string spreadGuid, int side, string price, List<string> accounts, FlashOrderBoxView _flashOrderBoxView)
        {
            InitializeComponent();

            this.SpreadGuid = spreadGuid;
            this.Side = side;
            this.Price = price;
            this.parent = _flashOrderBoxView;
            // ToList makes a new list, so later changes to the caller's list don't change which
            // accounts are shown.
            this.list_acc = accounts.ToList();
            // Owned by the window that holds the order box view, so the dialog stays above it.
            Window owner = Window.GetWindow(_flashOrderBoxView);
            this.Owner = owner;
            Icon = Application.Current.MainWindow.Icon;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called explicitly to hook the template's close button and title bar; any failure
            // there is swallowed, and the dialog then simply lacks those handlers.
            this.OnApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            try
            {
                if (this.GetTemplateChild("PART_Close") is Button btnCancel)
                {
                    btnCancel.Click += new RoutedEventHandler(Close_Click);
                }
                if (this.GetTemplateChild("PART_TITLEBAR") is Border controlBar)
                {
                    controlBar.MouseLeftButtonDown += new MouseButtonEventHandler(Border_MouseLeftButtonDown);
                }
            }
            catch { }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Setting DialogResult ends ShowDialog and returns false to the caller;
        /// ConfirmButton_Click returns true the same way.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With an empty spread key nothing is read and the leg panels stay empty; only the
            // header fields are left unset.
            if (!String.IsNullOrEmpty(SpreadGuid))
            {
                // The ini file is looked for next to the entry assembly, and every value comes
                // from the section named by the spread key, with "" when a key is missing.
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                var filePath = fi.Directory.FullName + @"\OrderSpread.ini";
                string list_sym = Util.ReadString(SpreadGuid, "Symbol", "", filePath, "utf-8");
                string SpreadName = Util.ReadString(SpreadGuid, "Name", "", filePath, "utf-8");
                string list_qty = Util.ReadString(SpreadGuid, "Qty", "", filePath, "utf-8");
                string PositionEffect = ((ComboBoxItem)parent.comboBox_spread_positionEffect.SelectedItem).Content.ToString();
                string account = Util.ReadString(SpreadGuid, "Account", "", filePath, "utf-8");
                string onlycalc = Util.ReadString(SpreadGuid, "OnlyCalc", "", filePath, "utf-8");
                string timeInForce = Util.ReadString(SpreadGuid, "TimeInForce", "", filePath, "utf-8");
                textBlock_spreadName.Text = SpreadName;
                // The header side is buy only when Side is 1; any other value shows as sell.
                text_side.Foreground = Side == 1 ? Func.GetResource("OM_FG_Buy") as SolidColorBrush : Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                text_side.Text = Side == 1 ? Func.GetResource("FlashOrderBox.SpreadOrderConfirm.Buy", "买").ToString() : Func.GetResource("FlashOrderBox.SpreadOrderConfirm.Sell", "卖").ToString();
                text_copy.Text = parent.viewModel.OrderCopy.ToString();
                text_multiple.Text = parent.viewModel.OrderMultiple.ToString();
                text_price.Text = Price;
                // Symbol, Qty, OnlyCalc and TimeInForce are parallel comma lists indexed by leg.
                // The loop is driven by the symbol count, and a shorter list is padded with null
                // entries, which act as missing values.
                string[] sym = list_sym.Split(',');
                string[] qty = list_qty.Split(',');
                string[] onlyCalc = onlycalc.Split(',');
                string[] tif = timeInForce.Split(',');
                Array.Resize(ref qty, Math.Max(qty.Length, sym.Length));
                Array.Resize(ref onlyCalc, Math.Max(onlyCalc.Length, sym.Length));
                Array.Resize(ref tif, Math.Max(tif.Length, sym.Length));
                for (int index = 0; index < sym.Length; index++)
                {
                    // Legs flagged "1" in OnlyCalc get no row. Index still counts them, so the
                    // account and other lists stay aligned with the symbol list, not with the rows
                    // shown.
                    if (onlyCalc[index] == "1")
                        continue;
                    string ser_no = sym[index];
                    string showName = Util.GetProductShowName(ser_no);
                    string symbolName = Util.GetSymbolName(ser_no);
                    int tmp_qty = 0;
                    // A missing or unparsable quantity stays 0.
                    int.TryParse(qty[index], out tmp_qty);
                    // A leg's direction comes from the sign of its quantity: "-3" gives sell and
                    // shows 3, "2" gives buy, and 0 counts as sell.
                    int BSCode = tmp_qty > 0 ? (int)BS_Code.Buy : (int)BS_Code.Sell;
                    // A leg past the end of the account list shows an empty account.
                    string tmp_acc = list_acc.Count > index ? list_acc[index] : "";

                    // Codes 1, 2 and 3 map to ROD, IOC and FOK; any other value, or a padded null,
                    // leaves the cell blank.
                    string tmp_tif = "";
                    if (tif[index] == "1")
                    {
                        tmp_tif = "ROD";
                    }
                    else if (tif[index] == "2")
                    {
                        tmp_tif = "IOC";
                    }
                    else if (tif[index] == "3")
                    {
                        tmp_tif = "FOK";
                    }
                    // Each column is its own StackPanel, and every shown leg adds exactly one
                    // block to each, so rows line up across the six panels.
                    var showNameTextBlock = new TextBlock();
                    showNameTextBlock.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                    showNameTextBlock.FontSize = 13;
                    showNameTextBlock.Text = showName;
                    stackPanel_showName.Children.Add(showNameTextBlock);
                    var symbolNameTextBlock = new TextBlock();
                    symbolNameTextBlock.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                    symbolNameTextBlock.FontSize = 13;
                    symbolNameTextBlock.Text = symbolName;
                    stackPanel_symbolName.Children.Add(symbolNameTextBlock);
                    var sideTextBlock = new TextBlock();
                    sideTextBlock.Foreground = BSCode == 1 ? Func.GetResource("OM_FG_Buy") as SolidColorBrush : Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                    sideTextBlock.FontSize = 13;
                    sideTextBlock.Text = BSCode == 1 ? Func.GetResource("FlashOrderBox.SpreadOrderConfirm.Buy", "买").ToString() : "　" + Func.GetResource("FlashOrderBox.SpreadOrderConfirm.Sell", "卖").ToString();
                    stackPanel_side.Children.Add(sideTextBlock);
                    var qtyTextBlock = new TextBlock();
                    qtyTextBlock.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                    qtyTextBlock.FontSize = 13;
                    qtyTextBlock.Text = Math.Abs(tmp_qty).ToString();
                    stackPanel_qty.Children.Add(qtyTextBlock);
                    var tifTextBlock = new TextBlock();
                    tifTextBlock.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                    tifTextBlock.FontSize = 13;
                    tifTextBlock.Text = tmp_tif;
                    stackPanel_timeInForce.Children.Add(tifTextBlock);
                    var accountTextBlock = new TextBlock();
                    accountTextBlock.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                    accountTextBlock.FontSize = 13;
                    accountTextBlock.Text = tmp_acc;
                    stackPanel_account.Children.Add(accountTextBlock);
                }
            }
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
            // The 0.0001 tolerance stops tiny floating differences from counting as a change. L1
            // and L2 are set at most twice, to follow the border's width as the first layouts
            // settle.
            if (Math.Abs(L1.Width - border.ActualWidth) > 0.0001 && _updateWidthCount != 2)
            {
                L1.Width = border.ActualWidth;
                L2.Width = border.ActualWidth;
                _updateWidthCount++;
            }
            if (_updateWidthCount == 2)
            {
                // Unsubscribing keeps the handler from running on every later layout pass.
                this.LayoutUpdated -= Window_LayoutUpdated;
            }
        }

        private void CBDontRemind_Click(object sender, RoutedEventArgs e)
        {
            // Without a parent view the click changes nothing.
            if (this.parent != null)
            {
                if ((sender as CheckBox).IsChecked.GetValueOrDefault())
                {
                    // Ticking "don't remind" stores "0" and clearing it stores "1" under the
                    // FlashOrderBox section of the user settings file.
                    Util.WriteString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "0", FlashOrderBoxView.user_setting_file, "utf-8");
                }
                else
                {
                    Util.WriteString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "1", FlashOrderBoxView.user_setting_file, "utf-8");
                }
                // A public message tells other listeners that the setting changed.
                I4Framework.Func.SendMessage(this, MessageType.Send_Public, null, "FlashOrderBox_ChangeSpreadShowOrderConfirmWindow");

                // The value is read back from the file, with "1" as the default, and the parent's
                // menu check follows what was stored rather than the checkbox itself.
                if (Util.ReadString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "1", FlashOrderBoxView.user_setting_file, "utf-8", 1024) == "1")
                {
                    parent.item_showOrderConfirm.IsChecked = true;
                }
                else
                {
                    parent.item_showOrderConfirm.IsChecked = false;
                }
            }
        }
    }
}
