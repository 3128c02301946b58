/*
 * Restores a flash order box widget from a saved layout string and, for spread trades, from a
 * per-spread section of OrderSpread.ini in the entry executable's folder. SetSettingString copies
 * the layout's flags, account overrides, tick-size override and ATM values into fields and the
 * view model, then branches on the symbol prefix; the spread-trade branch calls LoadSpread.
 * LoadSpread reads the comma-separated leg lists, queues a rebuild of the per-leg account and
 * position-effect rows on the dispatcher, and then summarizes those rows into the two all-legs
 * combo boxes. The Set...ForAllSpread methods copy per-leg values up into one selection, and the
 * SelectionChanged handlers push a chosen value down to every leg. Each summarizing method
 * detaches its handler while it sets the selection, so summarizing does not push back down to the
 * legs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Shows or hides the flat / close-net / lock-net / reverse button row and sizes its four
        /// columns from the "1"/"0" flag strings. A shown button gets a 1* column and a hidden one
        /// gets width 0, so the visible buttons split the row evenly. For example, if only flat and
        /// reverse are "1", columns 0 and 3 each take half. In spread mode the row is always
        /// collapsed, but the columns are still sized so they are correct when the row is shown
        /// again.
        /// </summary>
        void ChangeGridFlatReverseWidth()
        {
            try
            {
                if (IsSpread)
                {
                    grid_flat_reverse.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The row is collapsed only when all four flags are exactly "0". A null or any
                    // other value counts as shown, and the column widths below treat only "1" as
                    // shown.
                    if (FlashOrderBox_ShowFlatButton == "0" && FlashOrderBox_ShowCloseNetButton == "0" && FlashOrderBox_ShowLockNetButton == "0" && FlashOrderBox_ShowReverseButton == "0")
                    {
                        grid_flat_reverse.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grid_flat_reverse.Visibility = Visibility.Visible;
                    }
                }

                // The column index matches the button order: 0 flat, 1 close net, 2 lock net, 3
                // reverse.
                if (FlashOrderBox_ShowFlatButton == "1")
                    grid_flat_reverse.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                else
                    grid_flat_reverse.ColumnDefinitions[0].Width = new GridLength(0);

                if (FlashOrderBox_ShowCloseNetButton == "1")
                    grid_flat_reverse.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                else
                    grid_flat_reverse.ColumnDefinitions[1].Width = new GridLength(0);

                if (FlashOrderBox_ShowLockNetButton == "1")
                    grid_flat_reverse.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                else
                    grid_flat_reverse.ColumnDefinitions[2].Width = new GridLength(0);

                if (FlashOrderBox_ShowReverseButton == "1")
                    grid_flat_reverse.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                else
                    grid_flat_reverse.ColumnDefinitions[3].Width = new GridLength(0);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Loads the spread whose INI section name is guid. The section holds comma-separated
        /// per-leg lists (Symbol, Account, Qty, PositionEffect) plus the spread symbol, name,
        /// formula text and price digit count. Leg slots A to E, their names and visibility, and
        /// the tick size are set at once. Rebuilding the combo-box rows is queued with BeginInvoke.
        /// When called on the UI thread, the precision check at the end can therefore run before
        /// those rows exist.
        /// </summary>
        void LoadSpread(string guid)
        {
            try
            {
                SpreadGuid = guid;

                // The list is cleared before the Symbol check, so a section with no Symbol leaves
                // it empty. Otherwise it ends with exactly five entries, one per slot A to E.
                list_spread_symbol.Clear();
                FileInfo exe = new FileInfo(Assembly.GetEntryAssembly().Location);
                // The INI file is always looked up beside the entry assembly, not in the working
                // directory.
                string iniPath = exe.Directory.FullName + "\\OrderSpread.ini";

                string _Symbol = Util.ReadString(SpreadGuid, "Symbol", "", iniPath, "utf-8", 0x400);
                // The discarded-looking names hold DisplayFormula and Formula. They are used
                // later, inside the queued UI rebuild, to fill the formula text box.
                string _ = Util.ReadString(SpreadGuid, "DisplayFormula", "", iniPath, "utf-8", 0x400);
                string __ = Util.ReadString(SpreadGuid, "Formula", "", iniPath, "utf-8", 0x400);

                string _SpreadSymbol = Util.ReadString(SpreadGuid, "SpreadSymbol", "", iniPath, "utf-8", 0x400);
                // A different spread symbol means any tick size the user set by hand belongs to
                // another product. The override flag and value are cleared here so the Digit read
                // below decides the tick size for the new spread.
                if (SpreadSymbol != _SpreadSymbol)
                {
                    SpreadSymbol = _SpreadSymbol;
                    viewModel.ModifiedSpreadTickSize = false;
                    viewModel.SpreadTickSize = 0;
                }

                SpreadName = Util.ReadString(SpreadGuid, "Name", "", iniPath, "utf-8", 0x400);
                string account = Util.ReadString(SpreadGuid, "Account", "", iniPath, "utf-8", 0x400);
                string qty = Util.ReadString(SpreadGuid, "Qty", "", iniPath, "utf-8", 0x400);
                string digit = Util.ReadString(SpreadGuid, "Digit", "", iniPath, "utf-8", 0x400);
                string positionEffect = Util.ReadString(SpreadGuid, "PositionEffect", "", iniPath, "utf-8", 0x400);
                // Everything that follows, including the UI rebuild and the precision check,
                // happens only when the section lists at least one leg symbol.
                if (!System.String.IsNullOrEmpty(_Symbol))
                {
                    // The previous digit count is saved so that, after the new Digit is applied, a
                    // change in price precision can be detected and prices reloaded through
                    // ToLastPrice.
                    int OrigProductPriceDigit = spread_tick_size_digit;
                    // Legs 3 to 5 start hidden and become visible only when the Symbol list has
                    // that many entries. Slots A and B are assigned whenever the list has one or
                    // two entries.
                    viewModel.SymbolVisibility3 = Visibility.Collapsed;
                    viewModel.SymbolVisibility4 = Visibility.Collapsed;
                    viewModel.SymbolVisibility5 = Visibility.Collapsed;
                    string[] ss = _Symbol.Split(',');
                    if (ss.Length >= 1)
                        SymbolA = ss[0];
                    if (ss.Length >= 2)
                        SymbolB = ss[1];
                    if (ss.Length >= 3)
                    {
                        SymbolC = ss[2];
                        viewModel.SymbolVisibility3 = Visibility.Visible;
                    }
                    if (ss.Length >= 4)
                    {
                        SymbolD = ss[3];
                        viewModel.SymbolVisibility4 = Visibility.Visible;
                    }
                    if (ss.Length >= 5)
                    {
                        SymbolE = ss[4];
                        viewModel.SymbolVisibility5 = Visibility.Visible;
                    }

                    // These lists are indexed by leg position in parallel with ss. Entry i of
                    // Account, Qty and PositionEffect belongs to leg i of Symbol.
                    string[] account_ss = account.Split(',');
                    string[] qty_ss = qty.Split(',');
                    string[] positionEffect_ss = positionEffect.Split(',');

                    // All five slots are converted and added, whether or not the slot was assigned
                    // in this load.
                    list_spread_symbol.Add(ConvertFromHOT(SymbolA));
                    list_spread_symbol.Add(ConvertFromHOT(SymbolB));
                    list_spread_symbol.Add(ConvertFromHOT(SymbolC));
                    list_spread_symbol.Add(ConvertFromHOT(SymbolD));
                    list_spread_symbol.Add(ConvertFromHOT(SymbolE));

                    // A display name is looked up only for slots that hold a symbol, so the names
                    // of empty slots are left as they were.
                    if (!string.IsNullOrEmpty(SymbolA))
                    {
                        viewModel.SymbolName1 = Util.GetSymbolName(ConvertFromHOT(SymbolA));
                    }
                    if (!string.IsNullOrEmpty(SymbolB))
                    {
                        viewModel.SymbolName2 = Util.GetSymbolName(ConvertFromHOT(SymbolB));
                    }
                    if (!string.IsNullOrEmpty(SymbolC))
                    {
                        viewModel.SymbolName3 = Util.GetSymbolName(ConvertFromHOT(SymbolC));
                    }
                    if (!string.IsNullOrEmpty(SymbolD))
                    {
                        viewModel.SymbolName4 = Util.GetSymbolName(ConvertFromHOT(SymbolD));
                    }
                    if (!string.IsNullOrEmpty(SymbolE))
                    {
                        viewModel.SymbolName5 = Util.GetSymbolName(ConvertFromHOT(SymbolE));
                    }

                    StartCheckTradableTime();

                    // The Digit value from the INI sets the tick size only when the user has not
                    // overridden it. SetSettingString can set that override from the layout before
                    // it calls this method.
                    if (!viewModel.ModifiedSpreadTickSize)
                    {
                        // Example: Digit "2" sets spread_tick_size_digit and digit_len to 2, and
                        // the switch below picks 0.01. A non-numeric or empty Digit sets -1,
                        // leaves digit_len and ticksize unchanged, and skips the SpreadTickSize
                        // assignment.
                        if (Int32.TryParse(digit, out int _dDigit))
                        {
                            spread_tick_size_digit = _dDigit;
                            digit_len = spread_tick_size_digit;
                        }
                        else
                            spread_tick_size_digit = -1;

                        // Digits 0 to 9 map to 10^-n. Any other non-negative count hits default,
                        // which keeps the previous ticksize, and that previous value is still
                        // copied into SpreadTickSize below.
                        switch (spread_tick_size_digit)
                        {
                            case 0:
                                ticksize = 1;
                                break;
                            case 1:
                                ticksize = 0.1m;
                                break;
                            case 2:
                                ticksize = 0.01m;
                                break;
                            case 3:
                                ticksize = 0.001m;
                                break;
                            case 4:
                                ticksize = 0.0001m;
                                break;
                            case 5:
                                ticksize = 0.00001m;
                                break;
                            case 6:
                                ticksize = 0.000001m;
                                break;
                            case 7:
                                ticksize = 0.0000001m;
                                break;
                            case 8:
                                ticksize = 0.00000001m;
                                break;
                            case 9:
                                ticksize = 0.000000001m;
                                break;
                            default:
                                break;
                        }
                        if (spread_tick_size_digit >= 0)
                            viewModel.SpreadTickSize = ticksize;
                    }

                    // The row rebuild touches WPF controls, so it is posted to the dispatcher at
                    // Normal priority. The closure captures ss, account and the split lists from
                    // this call.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // The leg rows of both combo boxes are rebuilt from scratch. In each
                            // box the first two items (indexes 0 and 1) are kept and every item
                            // after them is removed. The loops enumerate a ToList copy, so
                            // removing items does not disturb the enumeration.
                            stackPanel_spreadSymbol.Children.Clear();
                            //清除原本下拉式選單的帳號選項
                            foreach (var item in comboBox_spreadAccount.Items.Cast<object>().ToList())
                            {
                                if (comboBox_spreadAccount.Items.IndexOf(item) > 1)
                                    comboBox_spreadAccount.Items.Remove(item);
                            }
                            //清除原本下拉式選單的倉別
                            foreach (var item in comboBox_spread_positionEffect.Items.Cast<object>().ToList())
                            {
                                if (comboBox_spread_positionEffect.Items.IndexOf(item) > 1)
                                    comboBox_spread_positionEffect.Items.Remove(item);
                            }

                            // Each leg gets two rows: mode 0 goes into the account combo box and
                            // mode 1 into the position-effect combo box. Both rows share the ID
                            // letter from the leg index, A for 0 through E for 4.
                            for (int i = 0; i < ss.Length; i++)
                            {
                                string item = ss[i];
                                string acc = "";
                                // The account for this leg is taken only when the Account list is
                                // non-empty. Otherwise acc stays "" and the BrokerAcc assignment
                                // below is skipped.
                                if (!string.IsNullOrEmpty(account))
                                    acc = account_ss[i];

                                SymbolItemView spreadSymbolView = new SymbolItemView(this, 0);
                                SymbolItemView spreadSymbolView1 = new SymbolItemView(this, 1);
                                switch (i)
                                {
                                    case 0:
                                        spreadSymbolView.viewModel.ID = "A";
                                        spreadSymbolView1.viewModel.ID = "A";
                                        break;
                                    case 1:
                                        spreadSymbolView.viewModel.ID = "B";
                                        spreadSymbolView1.viewModel.ID = "B";
                                        break;
                                    case 2:
                                        spreadSymbolView.viewModel.ID = "C";
                                        spreadSymbolView1.viewModel.ID = "C";
                                        break;
                                    case 3:
                                        spreadSymbolView.viewModel.ID = "D";
                                        spreadSymbolView1.viewModel.ID = "D";
                                        break;
                                    case 4:
                                        spreadSymbolView.viewModel.ID = "E";
                                        spreadSymbolView1.viewModel.ID = "E";
                                        break;
                                }
                                comboBox_spreadAccount.Items.Add(spreadSymbolView);
                                comboBox_spread_positionEffect.Items.Add(spreadSymbolView1);
                                // Qty must hold an integer for every leg. A missing or non-numeric
                                // entry throws here; the catch below logs it and leaves the
                                // remaining legs and the formula text unbuilt.
                                spreadSymbolView.viewModel.OrderQty = int.Parse(qty_ss[i]);

                                // Code 4 is the default when the PositionEffect list is shorter
                                // than the leg list or its entry is not an integer.
                                int _dPositionEffect = 4;
                                if (positionEffect_ss.Length > i && Int32.TryParse(positionEffect_ss[i], out int _d))
                                    _dPositionEffect = _d;

                                // A per-leg broker account restored from the layout
                                // (m_BrokerAccountA to E, set in SetSettingString) overrides the
                                // INI account. For example, leg B uses m_BrokerAccountB when that
                                // is non-empty, and acc only otherwise. None of this applies when
                                // the INI gives no account for the leg.
                                if (!string.IsNullOrEmpty(acc))
                                {
                                    if (spreadSymbolView.viewModel.ID == "A" && !string.IsNullOrEmpty(m_BrokerAccountA))
                                        spreadSymbolView.viewModel.BrokerAcc = m_BrokerAccountA;
                                    else if (spreadSymbolView.viewModel.ID == "B" && !string.IsNullOrEmpty(m_BrokerAccountB))
                                        spreadSymbolView.viewModel.BrokerAcc = m_BrokerAccountB;
                                    else if (spreadSymbolView.viewModel.ID == "C" && !string.IsNullOrEmpty(m_BrokerAccountC))
                                        spreadSymbolView.viewModel.BrokerAcc = m_BrokerAccountC;
                                    else if (spreadSymbolView.viewModel.ID == "D" && !string.IsNullOrEmpty(m_BrokerAccountD))
                                        spreadSymbolView.viewModel.BrokerAcc = m_BrokerAccountD;
                                    else if (spreadSymbolView.viewModel.ID == "E" && !string.IsNullOrEmpty(m_BrokerAccountE))
                                        spreadSymbolView.viewModel.BrokerAcc = m_BrokerAccountE;
                                    else //后续替代逻辑中没有替代的账戶才是参数构筑时的账戶
                                        spreadSymbolView.viewModel.BrokerAcc = acc;
                                }

                                spreadSymbolView.viewModel.Symbol = item;
                                spreadSymbolView1.viewModel.Symbol = item;
                                // Maps the stored position-effect code to an index in the leg's
                                // combo box: 4→0, 100→1, 0→2, 1→3, 2→4, 3→5, 5→6. Any other code
                                // leaves PositionEffectIndex at the row's initial value.
                                switch (_dPositionEffect)
                                {
                                    case 4:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 0;
                                        break;
                                    case 100:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 1;
                                        break;
                                    case 0:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 2;
                                        break;
                                    case 1:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 3;
                                        break;
                                    case 2:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 4;
                                        break;
                                    case 3:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 5;
                                        break;
                                    case 5:
                                        spreadSymbolView1.viewModel.PositionEffectIndex = 6;
                                        break;
                                }
                            }
                            // The formula box shows DisplayFormula when it is non-empty, otherwise
                            // Formula, and is blank when both are empty.
                            textBox_Formula.Text = "";
                            if (!string.IsNullOrEmpty(_))
                            {
                                textBox_Formula.Text = _;
                            }
                            else if (!string.IsNullOrEmpty(__))
                            {
                                textBox_Formula.Text = __;
                            }

                            // These calls must come after the leg rows are added, because they
                            // summarize those rows into the all-legs combo boxes.
                            SetAccountForAllSpread();
                            SetPositionEffectForAllSpread();
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }));

                    // Prices are reloaded only when the precision really changed and both digit
                    // counts are known (not -1). Example: the old digit count was 2 and Digit is
                    // now 3, so ToLastPrice(true) runs. With a user tick-size override this check
                    // is skipped.
                    if (!viewModel.ModifiedSpreadTickSize && OrigProductPriceDigit != -1 && spread_tick_size_digit != -1)
                    {
                        if (OrigProductPriceDigit != spread_tick_size_digit)
                        {
                            ToLastPrice(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Thin wrapper kept beside SetAccountForAllSpread so LoadSpread can refresh both summaries
        /// in the same way.
        /// </summary>
        void SetPositionEffectForAllSpread()
        {
            SetSelectedPositionEffectForAllSpread();
        }
        /// <summary>
        /// Sets the all-legs position-effect combo box from the legs. Each leg's selected item is
        /// compared by Tag, and legs with no selection (index -1) are skipped. If all compared Tags
        /// match, the all-legs item with that Tag is selected; if any differ, index 7 is selected.
        /// The change handler is detached meanwhile, so this selection does not overwrite the legs.
        /// </summary>
        public void SetSelectedPositionEffectForAllSpread()
        {
            try
            {
                comboBox_allSpreadPositionEffect.SelectionChanged -= comboBox_allSpreadPositionEffect_SelectionChanged;
                string _compareValue = "";
                bool isDifferent = false;

                foreach (var item in comboBox_spread_positionEffect.Items)
                {
                    if (item is SymbolItemView _item)
                    {
                        if (_item.viewModel.PositionEffectIndex > -1)
                        {
                            // The leg's current index picks an item from its own combo box. Its
                            // Tag string is the value compared across legs and with the all-legs
                            // items.
                            object itemObj = _item.comboBox_positionEffect.Items[_item.viewModel.PositionEffectIndex];
                            string cboItem = (itemObj as ComboBoxItem).Tag.ToString();
                            // The first compared leg sets the reference value. Later legs only
                            // need to be checked for a mismatch, and the first mismatch ends the
                            // scan.
                            if (_compareValue == "")
                            {
                                _compareValue = cboItem;
                            }
                            else
                            {
                                if (_compareValue != cboItem)
                                {
                                    isDifferent = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (isDifferent)
                {
                    comboBox_allSpreadPositionEffect.SelectedIndex = 7;
                }
                else
                {
                    // When no leg had a selection, _compareValue is still "". The match then needs
                    // an item whose Tag string is "", and without one the current selection is
                    // left unchanged.
                    foreach (ComboBoxItem item in comboBox_allSpreadPositionEffect.Items)
                    {
                        if (item.Tag != null && item.Tag.ToString() == _compareValue)
                        {
                            comboBox_allSpreadPositionEffect.SelectedItem = item;
                            break;
                        }
                    }
                }

                // The summary item's Content is copied into comboBoxItem_spreadPositionEffect so
                // that it shows the same text as the all-legs choice.
                if (comboBox_allSpreadPositionEffect.SelectedItem != null)
                {
                    comboBoxItem_spreadPositionEffect.Content = ((ComboBoxItem)comboBox_allSpreadPositionEffect.SelectedItem).Content;
                }

                // The handler is reattached only at the end of the try block, so a user selection
                // made after this is again pushed to every leg.
                comboBox_allSpreadPositionEffect.SelectionChanged += comboBox_allSpreadPositionEffect_SelectionChanged;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Pushes the chosen all-legs position effect to every leg by selecting, in each leg's own
        /// combo box, the item whose Tag string equals the chosen Tag. A leg with no matching item
        /// keeps its current index. Choosing an item with no Tag returns early and changes nothing.
        /// </summary>
        private void comboBox_allSpreadPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_allSpreadPositionEffect.SelectedItem == null)
                return;

            var selectedItem = comboBox_allSpreadPositionEffect.SelectedItem as ComboBoxItem;
            if (selectedItem.Tag == null)
                return;

            string value = selectedItem.Tag.ToString();
            foreach (var item in comboBox_spread_positionEffect.Items)
            {
                if (item is SymbolItemView _item)
                {
                    foreach (var cboItem in _item.comboBox_positionEffect.Items)
                    {
                        if (cboItem is ComboBoxItem _cboItem)
                        {
                            if (_cboItem.Tag != null && _cboItem.Tag.ToString() == value)
                            {
                                // The inner loop does not break, so if several items in a leg
                                // share the Tag, the last of them ends up selected.
                                _item.viewModel.PositionEffectIndex = _item.comboBox_positionEffect.Items.IndexOf(cboItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the all-legs account list from TradeAPI.GetTradingAccount. Accounts in the
        /// FuturesOption group are skipped, and each remaining item carries its TradingAccount as
        /// Tag. The handler is detached during the rebuild, so clearing and refilling the list does
        /// not push to the legs.
        /// </summary>
        void SetAccountForAllSpread()
        {
            comboBox_allSpreadAccount.SelectionChanged -= comboBox_allSpreadAccount_SelectionChanged;
            comboBox_allSpreadAccount.Items.Clear();
            foreach (TradingAccount item in TradeAPI.GetTradingAccount())
            {
                if (item.AccountGroupType == AccountGroupType.FuturesOption)
                    continue;
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = item.DisplayName;
                comboBoxItem.Tag = item;
                comboBox_allSpreadAccount.Items.Add(comboBoxItem);
            }
            // A collapsed, untagged "multi account" item is inserted at index 0.
            // SetSelectedAccountForAllSpread selects it when legs use different accounts. Because
            // it has no Tag, the change handler ignores it.
            ComboBoxItem comboBoxItem_noSymbol = new ComboBoxItem();
            comboBoxItem_noSymbol.Content = Func.GetResource("FlashOrderBox.MultiAccount", "多账戶").ToString();
            comboBoxItem_noSymbol.Visibility = Visibility.Collapsed;
            comboBox_allSpreadAccount.Items.Insert(0, comboBoxItem_noSymbol);

            comboBox_allSpreadAccount.SelectionChanged += comboBox_allSpreadAccount_SelectionChanged;
            // The handler was reattached just above; SetSelectedAccountForAllSpread detaches and
            // reattaches it again around its own selection.
            SetSelectedAccountForAllSpread();
        }
        /// <summary>
        /// Sets the all-legs account combo box from the legs. Each leg's TradingAccount is reduced
        /// to the key "BrokerId-AccountId"; for example, broker "B1" and account "123" give
        /// "B1-123". Legs with no TradingAccount are skipped. If every key matches, the item with
        /// that key is selected; if any differs, the index-0 multi-account item is selected.
        /// </summary>
        public void SetSelectedAccountForAllSpread()
        {
            try
            {
                comboBox_allSpreadAccount.SelectionChanged -= comboBox_allSpreadAccount_SelectionChanged;
                string _compareValue = "";
                bool isDifferent = false;

                foreach (var item in comboBox_spreadAccount.Items)
                {
                    if (item is SymbolItemView _item)
                    {
                        if (_item.viewModel.TradingAccount != null)
                        {
                            string _account = _item.viewModel.TradingAccount.BrokerId + "-" + _item.viewModel.TradingAccount.AccountId;
                            if (_compareValue == "")
                            {
                                _compareValue = _account;
                            }
                            else
                            {
                                if (_compareValue != _account)
                                {
                                    isDifferent = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Index 0 is always the multi-account item, because SetAccountForAllSpread inserts
                // it first.
                if (isDifferent)
                {
                    comboBox_allSpreadAccount.SelectedIndex = 0;  // "多账戶"
                }
                else
                {
                    // An item's Tag that is not a TradingAccount is skipped, so only real accounts
                    // can match the shared key.
                    foreach (ComboBoxItem item in comboBox_allSpreadAccount.Items)
                    {
                        if (item.Tag != null)
                        {
                            TradingAccount _ti = item.Tag as TradingAccount;
                            if (_ti != null)
                            {
                                string _account = _ti.BrokerId + "-" + _ti.AccountId;
                                if (_account == _compareValue)
                                {
                                    comboBox_allSpreadAccount.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The selected item's text is mirrored into comboBoxItem_spreadAccount so that it
                // shows the same label.
                if (comboBox_allSpreadAccount.SelectedItem != null)
                {
                    comboBoxItem_spreadAccount.Content = ((ComboBoxItem)comboBox_allSpreadAccount.SelectedItem).Content;
                }

                comboBox_allSpreadAccount.SelectionChanged += comboBox_allSpreadAccount_SelectionChanged;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Pushes the chosen account to every leg. The selected TradingAccount is turned into the
        /// same "BrokerId-AccountId" key. In each leg's TradingAccountList, the item whose Tag
        /// string equals that key is then selected by index. Legs with no such item keep their
        /// account. The untagged multi-account item returns early, so it never changes a leg.
        /// </summary>
        void comboBox_allSpreadAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_allSpreadAccount.SelectedItem == null)
                return;

            var selectedItem = comboBox_allSpreadAccount.SelectedItem as ComboBoxItem;
            if (selectedItem.Tag == null)
                return;

            TradingAccount ti = selectedItem.Tag as TradingAccount;
            string _account = ti.BrokerId + "-" + ti.AccountId;
            foreach (var item in comboBox_spreadAccount.Items)
            {
                if (item is SymbolItemView _item)
                {
                    foreach (var cboItem in _item.viewModel.TradingAccountList)
                    {
                        if (cboItem is ComboBoxItem _cboItem)
                        {
                            if (_cboItem.Tag != null && _cboItem.Tag.ToString() == _account)
                            {
                                _item.viewModel.TradingAccountIndex = _item.viewModel.TradingAccountList.IndexOf(cboItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a saved layout string to the widget. The order matters: lock IDs, group
        /// quantities, per-leg broker account overrides and the tick-size override are all set
        /// before LoadSpread or ApplySpread run, so those calls see the restored values. A
        /// spread-trade symbol with no SpreadGuid returns early, so the later Tag, flag, time and
        /// lock-account restores are skipped.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            m_setting = setting;
            layoutSave = layoutSave.Deserializable<LayoutSave>(setting);
            viewModel.NumberSetterControlViewModel.NumberSetterOperatingType = layoutSave.NumberSetterOperatingType;

            // The lock pair is applied only when both IDs are present; with either missing, the
            // current lock values stay.
            if (layoutSave.LockBrokerID != null && layoutSave.LockAccountID != null)
            {
                lock_brokerID = layoutSave.LockBrokerID;
                lock_accountID = layoutSave.LockAccountID;
            }

            // GroupOrderQty is read as a JSON array, and anything else is ignored. An entry with
            // GroupAccount sets the group account, and a later such entry wins. An entry without
            // it but with BrokerAccount records that sub-account's OrderQty, when it is an
            // integer, and its Enable flag. An entry with both keys is treated only as a group
            // account.
            if (layoutSave.GroupOrderQty != null)
            {
                if (JsonConvert.DeserializeObject(layoutSave.GroupOrderQty.ToString()) is JArray json)
                {
                    foreach (var item in json)
                    {
                        if (item is JObject jo)
                        {
                            if (jo["GroupAccount"] != null)
                            {
                                m_groupBrokerAcc = jo["GroupAccount"].ToString();
                            }
                            else if (jo["BrokerAccount"] != null)
                            {
                                if (jo["OrderQty"] != null && int.TryParse(jo["OrderQty"].ToString(), out int _orderQty))
                                {
                                    dict_subAcc_qty[jo["BrokerAccount"].ToString()] = _orderQty;
                                }
                                if (jo["Enable"] != null)
                                {
                                    dict_subAcc_enable[jo["BrokerAccount"].ToString()] = (bool)jo["Enable"];
                                }
                            }
                        }
                    }
                }
            }

            if (layoutSave.ShowGroupAccountSetting != null)
            {
                FlashOrderBox_ShowGroupAccountSetting = layoutSave.ShowGroupAccountSetting;
            }

            // The menu item may not exist yet, in which case only the flag string is kept. When it
            // exists, its check state is set to true only for "1".
            if (item_ShowGroupAccountSetting != null)
            {
                if (FlashOrderBox_ShowGroupAccountSetting == "1")
                    item_ShowGroupAccountSetting.IsChecked = true;
                else
                    item_ShowGroupAccountSetting.IsChecked = false;
            }

            // Each leg override is replaced only when the layout has a value. A null keeps the
            // previous override, which LoadSpread then still applies to that leg.
            if (layoutSave.BrokerAccountA != null)
            {
                m_BrokerAccountA = layoutSave.BrokerAccountA;
            }
            if (layoutSave.BrokerAccountB != null)
            {
                m_BrokerAccountB = layoutSave.BrokerAccountB;
            }
            if (layoutSave.BrokerAccountC != null)
            {
                m_BrokerAccountC = layoutSave.BrokerAccountC;
            }
            if (layoutSave.BrokerAccountD != null)
            {
                m_BrokerAccountD = layoutSave.BrokerAccountD;
            }
            if (layoutSave.BrokerAccountE != null)
            {
                m_BrokerAccountE = layoutSave.BrokerAccountE;
            }

            // Only "1" enables filtering by account. In spread mode this flag also chooses which
            // position grid is shown: the per-account grid when filtering, the all-account grid
            // otherwise.
            viewModel.FilterPositionReportByAccount = layoutSave.FilterPositionReportByAccount == "1" ? true : false;
            if (IsSpread)
            {
                if (viewModel.FilterPositionReportByAccount)
                {
                    grid_spreadPosition.Visibility = Visibility.Visible;
                    grid_spreadPosition_allAccount.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_spreadPosition.Visibility = Visibility.Collapsed;
                    grid_spreadPosition_allAccount.Visibility = Visibility.Visible;
                }
            }

            viewModel.ChaseTimes = layoutSave.ChaseTimes;
            viewModel.MergeTick = layoutSave.MergeTick;
            viewModel.ATM_StopLoss = layoutSave.ATM_StopLoss;
            viewModel.ATM_UpParam = layoutSave.ATM_UpParam;
            viewModel.ATM_DownParam = layoutSave.ATM_DownParam;
            viewModel.ATM_CycleCount = layoutSave.ATM_CycleCount;
            viewModel.ATM_Count = layoutSave.ATM_Count;
            viewModel.ATM_Gear = layoutSave.ATM_Gear;
            viewModel.ATM_AddVolume2 = layoutSave.ATM_AddVolume2;
            viewModel.SpreadTickSize = layoutSave.SpreadTickSize;
            viewModel.ModifiedSpreadTickSize = layoutSave.ModifiedSpreadTickSize;
            // With a user tick size, the digit count comes from its decimal text: digits after the
            // '.', or 0 when there is none. Example: 0.05 gives "0.05", so 4 - 1 - 1 = 2. Trailing
            // zeros stored in the decimal count too, so 0.50 gives 2.
            if (viewModel.ModifiedSpreadTickSize)
            {
                ticksize = viewModel.SpreadTickSize;
                string value = ticksize.ToString();
                if (value.IndexOf('.') > 0)
                {
                    digit_len = value.Length - value.IndexOf('.') - 1;
                }
                else
                {
                    digit_len = 0;
                }
                spread_tick_size_digit = digit_len;
            }

            // The symbol prefix picks the restore path. Spread-trade symbols reload their legs
            // from the INI through LoadSpread. Spread-quote symbols take legs A and B straight
            // from the layout. Any other symbol is treated as a single product.
            if (!string.IsNullOrEmpty(layoutSave.Symbol))
            {
                if (layoutSave.Symbol.StartsWith("TC.SP.Algo.greeks.SpreadTrade"))
                {
                    SpreadSymbol = layoutSave.Symbol;
                    SpreadName = layoutSave.Tag;
                    // Without a SpreadGuid there is no INI section to load, and the method ends
                    // here.
                    if (string.IsNullOrEmpty(layoutSave.SpreadGuid))
                        return;

                    LoadSpread(layoutSave.SpreadGuid);

                    // isResetData is cleared before ApplySpread in both spread branches.
                    isResetData = false;
                    ApplySpread(SpreadSymbol);
                    // Called only after the spread is loaded and applied.
                    SendSelectedSpreadMessageToSpreadSelector();
                }
                else if (layoutSave.Symbol.StartsWith("TC.SP.Algo.SpreadQuote"))
                {
                    SpreadSymbol = layoutSave.Symbol;
                    SpreadName = layoutSave.Tag;
                    SymbolA = layoutSave.SymbolA;
                    SymbolB = layoutSave.SymbolB;
                    isResetData = false;
                    ApplySpread(SpreadSymbol);
                }
                else
                {
                    // IsTAS is decided by the symbol prefix on every restore, so a non-TAS symbol
                    // clears a flag left set from an earlier symbol.
                    if (layoutSave.Symbol.StartsWith("TC.F.INE.scTAS"))
                        IsTAS = true;
                    else
                        IsTAS = false;
                    // The symbol lookup and ApplySymbol are deferred to ContextIdle priority. If
                    // the lookup returns null, the symbolInfo already held is reapplied, and the
                    // group-account status is not refreshed.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        var marketData = SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);

                        if (marketData != null)
                        {
                            symbolInfo = marketData;
                            UpdateGroupAccountEnableStatus();
                        }

                        if (symbolInfo != null)
                        {
                            ApplySymbol(symbolInfo); //reload symbolinfo for applying market bbo
                        }
                    }));
                }
            }

            // Invoke runs synchronously, so this_tag holds the layout's tag before the following
            // lines run.
            Dispatcher.Invoke(new Action(() =>
            {
                this.Tag = layoutSave.Tag;
                this_tag = this.Tag.ToString();
            }));

            if (layoutSave.SyncSymbol == "1")
                SyncSymbol = true;
            else
                SyncSymbol = false;

            viewModel.LockAccount = layoutSave.LockAcc;

            // A zero or negative saved quantity leaves the number setter's current value in place.
            if (layoutSave.OrderQty > 0)
                viewModel.NumberSetterControlViewModel.CurrentNumber = layoutSave.OrderQty;
            // Each display flag is overwritten only when the layout contains it. A null keeps the
            // value the widget already had.
            if (layoutSave.FlashOrderBox_ShowQuoteInfo != null)
            {
                FlashOrderBox_ShowQuoteInfo = layoutSave.FlashOrderBox_ShowQuoteInfo;
            }
            if (layoutSave.FlashOrderBox_ShowMarketBidAskButton != null)
            {
                FlashOrderBox_ShowMarketBidAskButton = layoutSave.FlashOrderBox_ShowMarketBidAskButton;
            }
            if (layoutSave.FlashOrderBox_ShowBidAskButton != null)
            {
                FlashOrderBox_ShowBidAskButton = layoutSave.FlashOrderBox_ShowBidAskButton;
            }
            if (layoutSave.FlashOrderBox_ShowFlatButton != null)
            {
                FlashOrderBox_ShowFlatButton = layoutSave.FlashOrderBox_ShowFlatButton;
            }
            if (layoutSave.FlashOrderBox_ShowCloseNetButton != null)
            {
                FlashOrderBox_ShowCloseNetButton = layoutSave.FlashOrderBox_ShowCloseNetButton;
            }
            if (layoutSave.FlashOrderBox_ShowLockNetButton != null)
            {
                FlashOrderBox_ShowLockNetButton = layoutSave.FlashOrderBox_ShowLockNetButton;
            }
            if (layoutSave.FlashOrderBox_ShowReverseButton != null)
            {
                FlashOrderBox_ShowReverseButton = layoutSave.FlashOrderBox_ShowReverseButton;
            }
            if (layoutSave.FlashOrderBox_ShowAutoChasing != null)
            {
                FlashOrderBox_ShowAutoChasing = layoutSave.FlashOrderBox_ShowAutoChasing;
            }
            if (layoutSave.FlashOrderBox_AutoCenterPrice != null)
            {
                FlashOrderBox_AutoCenterPrice = layoutSave.FlashOrderBox_AutoCenterPrice;
            }
            if (layoutSave.FlashOrderBox_ShowATMStrategy != null)
            {
                FlashOrderBox_ShowATMStrategy = layoutSave.FlashOrderBox_ShowATMStrategy;
            }
            if (layoutSave.CheckTradeCost != null)
            {
                CheckTradeCost = layoutSave.CheckTradeCost;
            }

            // The enable flags are always copied. StartTime and EndTime change only when the text
            // parses as exactly "HH:mm" (invariant culture). For example, "09:30" becomes today's
            // date at 09:30; an empty or malformed value keeps the previous time.
            viewModel.EnableStartTime = layoutSave.EnableStartTime;
            viewModel.EnableEndTime = layoutSave.EnableEndTime;
            if (DateTime.TryParseExact(layoutSave.StartTime, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedTimeStart))
            {
                viewModel.StartTime = parsedTimeStart;
            }
            if (DateTime.TryParseExact(layoutSave.EndTime, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedTimeEnd))
            {
                viewModel.EndTime = parsedTimeEnd;
            }

            // Button style, function visibility and the settings menu are refreshed at
            // ContextIdle. They therefore run after work queued at Normal priority, such as the
            // spread row rebuild from LoadSpread.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                if (viewModel.EnableStartTime || viewModel.EnableEndTime)
                {
                    btn_time.Style = this.FindResource("TimeButtonStyle_On") as Style;
                }
                else
                {
                    btn_time.Style = this.FindResource("TimeButtonStyle_Off") as Style;
                }

                UpdateFunctionVisibilityBySetting();

                // The menu list is cleared before SetSettingItem, so a repeated restore rebuilds
                // the items instead of adding duplicates.
                list_menuItem.Clear();
                SetSettingItem();
            }));

            // Runs synchronously at the end, after the lock IDs and LockAccount restored above. It
            // is not reached when a spread-trade layout has no SpreadGuid.
            UpdateLockAccountStatus();
        }
    }
}
