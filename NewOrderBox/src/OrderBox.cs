/*
 * Reinitializes the order-entry control for a symbol, account and order type, and shows or hides
 * its panels to match. SetData re-registers four framework messages and applies the symbol lock
 * and price fields. It then rebuilds the OrderBoxData bound as DataContext and sets quantity
 * limits, the stop-loss, iceberg and account-combobox panels, the lock grid and the market
 * buttons. A changed symbol also clears quotes and price boxes, unsubscribes and calls Connect();
 * an unchanged symbol carries the previous bid and ask into the new data. ShowHideLock and
 * SetBuySellMarketButton share one test: a "TC.S.SSE"/"TC.S.SZSE" symbol with a known account
 * whose AccountType contains "O" but not "S". A callback queued at ContextIdle finishes by filling
 * the point value and toggling the message panels.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using Xceed.Wpf.Toolkit;

using I4Framework;
using static I4Framework.Define;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Interop;
using System.Diagnostics;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Entry point that resets all control state for a new order. type 0 and 2 show an editable
        /// price and type 1 shows market pricing. For type 2 the incoming qty also becomes the
        /// covered quantity. qty 0 means "use the current spinner value" and a negative qty is
        /// negated. Price is kept as the order price only when OrderTypes is 2. underlying is
        /// stored only when the symbol changes. SymLock disables symbol editing. Any exception is
        /// logged and the rest of the setup is skipped.
        /// </summary>
        public void SetData(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, string Price = "0", bool SymLock = false)
        {
            try
            {
                // Drops the four message registrations before adding them again below, so the same
                // control can go through SetData repeatedly.
                I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
                I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
                I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_OnAccountUpdate");
                I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty");

                I4Framework.Func.RegisterMessage(this, "NewOrderBox_ChangeSymbol", false);
                I4Framework.Func.RegisterMessage(this, "NewOrderBox_ChangeAccount", false);
                I4Framework.Func.RegisterMessage(this, "NewOrderBox_OnAccountUpdate", false);
                I4Framework.Func.RegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty", false);

                // Every reinitialization starts with the account dropdown flag cleared.
                isComboboxAccountDropDown = false;

                Func.SystemLogger(LogStatus.Debug, this, "SetData symbol=" + symbol + " brokerid=" + brokerid + " account=" + account + " type=" + type + " qty=" + qty + " side=" + side + " underlying=" + underlying);

                // Both branches store the lock flag and set the contract box's enabled state to
                // its opposite; only the icon differs between them.
                if (SymLock)
                {
                    this.symbolockimage.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/lock_red22.png", ImageFormat.Png, true);
                    this.symbollock = SymLock;
                    this.textBox_contract.IsEnabled = !SymLock;
                }
                else
                {
                    this.symbolockimage.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/unlock_blue22.png", ImageFormat.Png, true);
                    this.symbollock = SymLock;
                    this.textBox_contract.IsEnabled = !SymLock;
                }

                // While the account is locked, the incoming account and broker are ignored. Blank
                // values never overwrite the stored ones either.
                if (acclock == false)
                {
                    if (string.IsNullOrWhiteSpace(account) == false)
                    {
                        m_account = account;
                    }
                    if (string.IsNullOrWhiteSpace(brokerid) == false)
                    {
                        m_brokerid = brokerid;
                    }
                }

                // textprice always keeps the caller's price, but price and ordertype only keep it
                // for OrderTypes 2. Example: OrderTypes 1 with Price "12.5" leaves textprice
                // "12.5", price "0" and ordertype 0.
                this.textprice = Price;

                if (OrderTypes == 2)
                {
                    this.ordertype = OrderTypes;
                    this.price = Price;
                }
                else
                {
                    this.price = "0";
                    this.ordertype = 0;
                }

                //pick up bid & ask to initialize order data
                string strBid = "";
                // Both start empty. On a symbol change they are copied into the new data as empty
                // strings. For the same symbol they are refilled from the previous orderData
                // further down.
                string strAsk = "";

                // m_covered is nonzero only for type 2, where it takes the raw qty: type 2 with
                // qty 3 gives m_covered 3, while type 0 or 1 gives 0. _qty also keeps the raw
                // value, before the sign and zero handling below.
                m_type = type;
                m_covered = 0;
                if (m_type == 2)
                {
                    m_covered = qty;
                }
                _qty = qty;

                // Symbol-change path. The Populating and DropDownClosing handlers are detached
                // first, so the programmatic Text assignment below does not run them. They are
                // reattached right after.
                if (m_symbol != symbol)
                {
                    this.textBox_contract.Populating -= this.textBox_contract_Populating;
                    this.textBox_contract.DropDownClosing -= this.textBox_contract_DropDownClosing;

                    m_symbol = symbol;

                    // A new symbol starts with symbolType reset to 0.
                    this.symbolType = 0;

                    this.symbolData.Symbol = m_symbol;

                    //copy underlying from option symbol
                    this.symbol_underlying = underlying;
                    // symbol_underlying must be assigned before DoCoverQty_Underlying runs,
                    // because the call comes right after the assignment.
                    DoCoverQty_Underlying();

                    //show code name of symbol
                    string strCodeName = TCoreAPI.Util.GetSymbolName(symbol);
                    // Shows the symbol's display name when the lookup finds one, and otherwise the
                    // raw symbol string.
                    if (string.IsNullOrEmpty(strCodeName))
                    {
                        this.textBox_contract.Text = symbol; //refreshes the ComboBox to show the dropdown list the first time
                    }
                    else
                    {
                        this.textBox_contract.Text = strCodeName;
                    }

                    this.textBox_contract.DropDownClosing += this.textBox_contract_DropDownClosing;
                    this.textBox_contract.Populating += this.textBox_contract_Populating;

                    // Quotes are cleared for the new symbol. The buy/sell grid is reset so the
                    // first column takes the remaining width and the second is a fixed 5-unit gap.
                    this.ClearFiveData();

                    this.BuySellButtonGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    this.BuySellButtonGrid.ColumnDefinitions[1].Width = new GridLength(5);

                    // Symbols prefixed "TC.S." keep a spinner minimum of 1 but set qtymin and
                    // sliceqtymin to 100 and use the k161 label. Every other symbol uses 1 for all
                    // three and the k16 label.
                    if (symbol.StartsWith("TC.S."))
                    {
                        this.text_qty.Text = Func.GetResource("NewOrderBox.k161", "Qty").ToString();
                        intUpDown_qty.Minimum = 1;
                        this.btn_buyMarket.IsEnabled = true;
                        this.btn_sellMarket.IsEnabled = true;
                        this.qtymin = 100;
                        this.sliceqtymin = 100;
                    }
                    else
                    {
                        m_long_qty = 0;
                        m_long_qty = 0;

                        this.btn_buyMarket.IsEnabled = true;
                        this.btn_sellMarket.IsEnabled = true;
                        this.intUpDown_qty.Minimum = 1;
                        this.qtymin = 1;
                        this.sliceqtymin = 1;

                        this.text_qty.Text = Func.GetResource("NewOrderBox.k16", "Qty").ToString();
                    }

                    //show default iceberg setting
                    GetTradePreferenceSetting(symbol, qty, true, true);

                    // Disclose-quantity spinner setup for the slice mode. Index 0 steps, bounds
                    // and starts at sliceqtymin, for example 100 for a "TC.S." symbol. Index 1
                    // uses 1 for all three. Any other index leaves the spinner as it was.
                    if(this.ComboBox_slice.SelectedIndex == 0)
                    {
                        this.intUpDown_disclose.Increment = sliceqtymin;
                        this.intUpDown_disclose.Minimum = sliceqtymin;
                        this.intUpDown_disclose.Value = sliceqtymin;
                    }
                    else if (this.ComboBox_slice.SelectedIndex == 1)
                    {
                        this.intUpDown_disclose.Increment = 1;
                        this.intUpDown_disclose.Minimum = 1;
                        this.intUpDown_disclose.Value = 1;
                    }

                    //unsubscribe, else switching e.g. from future to stock symbol would carry the future quote
                    UnSubProduct();
                    // Both unsubscribe calls come before the new OrderBoxData is built and
                    // Connect() is called.
                    UnSubAll();

                    //create orderbox data
                    if (qty <= 0)
                    {
                        // Normalizes qty before building the data. 0 takes the spinner's current
                        // value, and a negative value flips sign, so -5 becomes 5.
                        if (qty == 0)
                        {
                            qty = this.intUpDown_qty.Value.Value;
                        }
                        else
                        {
                            qty = -qty;
                        }
                    }

                    // If the previous data already had a non-empty account, the new data keeps its
                    // account, name and broker and ignores the caller's account and brokerid.
                    // Otherwise the caller's account and broker are used with an empty name. The
                    // covered quantity is used only for type 2 with a positive m_covered. Example:
                    // type 2 with qty -4 gives m_covered -4, so the normalized qty 4 is used
                    // instead.
                    if (orderData != null && orderData.Account != "")
                    {
                        if ((m_type == 2) && (m_covered > 0))
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, qty);
                        }

                        orderData.Bid = strBid;
                        orderData.Ask = strAsk;
                    }
                    else
                    {
                        if ((m_type == 2) && (m_covered > 0))
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, qty);
                        }
                    }

                    // Connect() runs only after orderData has been rebuilt for the new symbol.
                    Connect();

                    // Price boxes are cleared only when the symbol changes. For the same symbol
                    // they keep their contents.
                    this.textBox_price.Text = "";
                    this.textBox_stopPrice.Text = "";
                    this.textBox_limitPrice.Text = "";
                    this.textBox_protectPrice.Text = "";
                }
                else
                {
                    // Same-symbol path: the previous bid and ask are kept so the rebuilt data
                    // still shows the last quote. They stay empty when there was no previous data.
                    if (orderData != null)
                    {
                        strBid = orderData.Bid;
                        strAsk = orderData.Ask;
                    }
                    //show default iceberg setting
                    GetTradePreferenceSetting(symbol, qty , false , false);

                    //create orderbox data
                    if (qty <= 0)
                    {
                        if (qty == 0)
                        {
                            qty = this.intUpDown_qty.Value.Value;
                        }
                        else
                        {
                            qty = -qty;
                        }
                    }

                    if (orderData != null && orderData.Account != "")
                    {
                        if ((m_type == 2) && (m_covered > 0))
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, qty);
                        }

                        orderData.Bid = strBid;
                        orderData.Ask = strAsk;
                    }
                    else
                    {
                        if ((m_type == 2) && (m_covered > 0))
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, qty);
                        }
                    }
                }

                // Relabels the slice option tagged "Qty" with the quantity label chosen above.
                // Only the first matching item is changed.
                foreach (ComboBoxItem cbItem in this.ComboBox_slice.Items)
                {
                    if (cbItem.Tag.ToString() == "Qty")
                    {
                        cbItem.Content = this.text_qty.Text;
                        break;
                    }
                }


                // IsTAS is true only when the symbol starts with "TC.F.INE.scTAS".
                if (m_symbol.StartsWith("TC.F.INE.scTAS"))
                {
                    IsTAS = true;
                }
                else
                {
                    IsTAS = false;
                }

                // For "TC.S." symbols the position-effect controls and stop-loss/profit grid are
                // hidden. For other symbols with the iceberg box checked, the grid is hidden and
                // cleared only when SlicedCanOTOCO is "0"; for any other setting its visibility is
                // left unchanged. With iceberg unchecked, EnableStopLossProfit decides, and it
                // defaults to "1", which means visible.
                if (symbol.StartsWith("TC.S."))
                {
                    text_PositionEffect.Visibility = System.Windows.Visibility.Hidden;
                    combobox_PositionEffect.Visibility = System.Windows.Visibility.Hidden;
                    grid_position.Visibility = System.Windows.Visibility.Hidden;

                    grid_stopLossProfit.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    text_PositionEffect.Visibility = System.Windows.Visibility.Visible;
                    combobox_PositionEffect.Visibility = System.Windows.Visibility.Visible;
                    grid_position.Visibility = System.Windows.Visibility.Visible;

                    if (checkBox_iceberg.IsChecked == true)
                    {
                        if (Func.GetAppGlobalPermanentData("SlicedCanOTOCO", "1") == "0")
                        {
                            grid_stopLossProfit.Visibility = System.Windows.Visibility.Hidden;

                            intUpDown_stopLoss.IsEnabled = false;
                            checkBox_stopLoss.IsChecked = false;
                            intUpDown_stopLoss.Value = 0;

                            intUpDown_stopProfit.IsEnabled = false;
                            checkBox_stopProfit.IsChecked = false;
                            intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else
                    {
                        if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                        {
                            grid_stopLossProfit.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grid_stopLossProfit.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }

                // Tick size for price stepping. If parsing fails, TryParse leaves m_priceInterval
                // at 0 and a debug line is logged.
                string strTickSize = TCoreAPI.Util.GetInstrumentInfo(symbol).TickSize;
                if(Decimal.TryParse(strTickSize, out m_priceInterval))
                {
                    Decimal.TryParse(strTickSize, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(LogStatus.Debug, this, "TickSize error!! symbol=" + symbol);
                }

                // Binds the new data to the view. CheckTradeCost comes from the user settings
                // file, where only "1" enables it and a missing entry defaults to "0".
                this.DataContext = orderData;
                if (TCoreAPI.Util.ReadString("NewOrderBox", "CheckTradeCost", "0", user_setting_file, "utf-8", 1024) == "1")
                {
                    orderData.CheckTradeCost = true;
                }
                else
                    orderData.CheckTradeCost = false;

                // Keeps symbolData in step with the rebuilt order data.
                symbolData.Symbol = orderData.Symbol;
                symbolData.Product = orderData.Product;

                //Reset StopLoss / StopProfit
                this.checkBox_stopProfit.IsChecked = false;
                this.intUpDown_stopProfit.IsEnabled = false;
                this.intUpDown_stopProfit.Value = 0;

                this.checkBox_stopLoss.IsChecked = false;
                this.intUpDown_stopLoss.IsEnabled = false;
                this.intUpDown_stopLoss.Value = 0;

                //Reset tick
                this.intUpDown_tick.Value = 0;

                // Types 0 and 2 store the side, put the normalized qty in the spinner and show the
                // editable price with tick controls. Type 1 shows the market text, disables the
                // price spinner, hides ticks, takes the quantity from orderData.Qty and leaves
                // m_side unchanged. Every one of these branches collapses the stop, market and
                // limit price rows to height 0. Any other type changes none of this.
                if (m_type == 0)
                {
                    needSetPrice = true;
                    m_side = side;
                    this.intUpDown_qty.Value = qty;

                    this.textBox_price_market.Visibility = System.Windows.Visibility.Hidden;
                    this.textBox_price.Visibility = System.Windows.Visibility.Visible;
                    this.buttonSpinner_price.IsEnabled = true;
                    this.grid_tick.Visibility = System.Windows.Visibility.Visible;
                    this.grid_stopPrice.Height = new GridLength(0);
                    this.grid_marketPrice.Height = new GridLength(0);
                    this.grid_limitPrice.Height = new GridLength(0);
                }
                else if (m_type == 1)
                {
                    needSetPrice = true;
                    this.intUpDown_qty.Value = orderData.Qty;

                    this.textBox_price_market.Visibility = System.Windows.Visibility.Visible;
                    this.textBox_price.Visibility = System.Windows.Visibility.Hidden;
                    this.textBox_price_market.Text = Func.GetResource("NewOrderBox.k09", "Market").ToString();
                    this.buttonSpinner_price.IsEnabled = false;
                    this.grid_tick.Visibility = System.Windows.Visibility.Hidden;
                    this.grid_stopPrice.Height = new GridLength(0);
                    this.grid_marketPrice.Height = new GridLength(0);
                    this.grid_limitPrice.Height = new GridLength(0);
                }
                else if (m_type == 2)
                {
                    needSetPrice = true;
                    m_side = side;
                    this.intUpDown_qty.Value = qty;

                    this.textBox_price_market.Visibility = System.Windows.Visibility.Hidden;
                    this.textBox_price.Visibility = System.Windows.Visibility.Visible;
                    this.buttonSpinner_price.IsEnabled = true;
                    this.grid_tick.Visibility = System.Windows.Visibility.Visible;
                    this.grid_stopPrice.Height = new GridLength(0);
                    this.grid_marketPrice.Height = new GridLength(0);
                    this.grid_limitPrice.Height = new GridLength(0);
                }

                // The position lookup key uses the same "BrokerID-Account" form as the account
                // dictionary and combobox tags.
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);

                //CoverQty
                ChangeCoverSetting(symbol, m_side);

                //update ordertype matrix by framework
                GetOrderTypeMatrix();

                // After the symbol branch m_symbol equals symbol, so this gives the same result as
                // the earlier IsTAS check.
                if (symbol.StartsWith("TC.F.INE.scTAS"))
                {
                    IsTAS = true;
                }
                else
                {
                    IsTAS = false;
                }

                //保留資料
                RestoreOrderTypeOption();

                // Brings the account combobox in line with the account dictionary. An item whose
                // tag matches "BrokerID-Account" has its text refreshed, and an account with no
                // matching item gets a new item appended. Items are never removed here.
                foreach (string strKey in MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList())
                {
                    bool bexist = false;
                    TCTradeWrapperAPILib.ADIAccount _account = MutilControl.dic_BrokerIDAccount2ADIAccount[strKey];
                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        if (cbItem.Tag.ToString() == _account.BrokerID + "-" + _account.Account)
                        {
                            Func.SystemLogger(LogStatus.PMS, this, "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString());

                            // Builds the account-type label. The regex appends "/" after every
                            // character, and the last character is then dropped. Example: "SF"
                            // becomes "S/F/", then "S/F", then "Stock/Future" with the default
                            // resource texts.
                            string strType = Regex.Replace(_account.AccountType, ".{1}", "$0/").Trim();
                            strType = strType.Substring(0, strType.Length - 1);
                            strType = strType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                            strType = strType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                            strType = strType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());

                            // Display text rules. GUESTSIM, in any letter case, shows only the
                            // last '#'-separated part of AccountName. Accounts starting with
                            // "1999_" or "1998_" show in full. Others drop everything up to the
                            // first '-', so "ABC-12345" shows as "12345 (name) (Stock)". With no
                            // '-', IndexOf returns -1 and the whole account is kept.
                            if (_account.Account.ToUpper() == "GUESTSIM")
                            {
                                cbItem.Content = _account.AccountName.Split('#').Last() + " (" + strType + ")";//GUESTSIM need show AccountName
                            }
                            else if (_account.Account.StartsWith("1999_") || _account.Account.StartsWith("1998_"))
                            {
                                cbItem.Content = _account.Account + " (" + _account.AccountName + ") (" + strType + ")";
                            }
                            else
                            {
                                cbItem.Content = _account.Account.Substring(_account.Account.IndexOf("-") + 1) + " (" + _account.AccountName + ") (" + strType + ")";
                            }

                            bexist = true;
                        }
                    }

                    // No existing item carried this account's tag, so a new one is built with the
                    // same label rules.
                    if (!bexist)
                    {
                        Func.SystemLogger(LogStatus.PMS, this, "bexist");

                        ComboBoxItem cbItem = new ComboBoxItem();
                        cbItem.Tag = _account.BrokerID + "-" + _account.Account;

                        string strType = Regex.Replace(_account.AccountType, ".{1}", "$0/").Trim();
                        strType = strType.Substring(0, strType.Length - 1);
                        strType = strType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                        strType = strType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                        strType = strType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());

                        if (_account.Account.ToUpper() == "GUESTSIM")
                        {
                            cbItem.Content = _account.AccountName.Split('#').Last() + " (" + strType + ")";//GUESTSIM need show AccountName
                        }
                        else if (_account.Account.StartsWith("1999_") || _account.Account.StartsWith("1998_"))
                        {
                            cbItem.Content = _account.Account + " (" + _account.AccountName + ") (" + strType + ")";
                        }
                        else
                        {
                            cbItem.Content = _account.Account.Substring(_account.Account.IndexOf("-") + 1) + " (" + _account.AccountName + ") (" + strType + ")";
                        }

                        this.combobox_account.Items.Add(cbItem);
                    }
                }

                // With no known accounts, the data's account fields are cleared and every combobox
                // item is hidden. The visibility decision is made again after
                // UpdateComboboxAccount below.
                if (MutilControl.dic_BrokerIDAccount2ADIAccount.ToList().Count == 0)
                {
                    orderData.Account = "";
                    orderData.BrokerID = "";
                    orderData.AccountName = "";

                    try
                    {
                        foreach (ComboBoxItem cbItem in combobox_account.Items)
                        {
                            cbItem.Visibility = Visibility.Hidden;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else
                {
                    combobox_account.Visibility = Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Hidden;
                }

                
                //Group part down
                foreach (string strKey in MutilControl.accountGroupMap.Keys.ToList())
                {
                    bool bexist = false;
                    TCTradeWrapperAPILib.ADIAccount _accountgroup = MutilControl.dic_BrokerIDAccount2Group[strKey];
                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        if (cbItem.Tag.ToString() == _accountgroup.BrokerID + "-" + _accountgroup.Account)
                        {
                            cbItem.Content = _accountgroup.Account;
                            bexist = true;
                        }
                    }


                    if (!bexist)
                    {
                        ComboBoxItem cbItem = new ComboBoxItem();

                        //check broker-account is group or not
                        string strBrokerIDAccount = _accountgroup.BrokerID + "-" + _accountgroup.Account;
                        string strCodeGroup = strBrokerIDAccount;

                        if (MutilControl.accountGroupMap.ContainsKey(strBrokerIDAccount))
                        {
                            strCodeGroup = MutilControl.accountGroupMap[strBrokerIDAccount].Account;//IsGroup
                        }

                        cbItem.Content = strCodeGroup;

                        cbItem.Tag = _accountgroup.BrokerID + "-" + _accountgroup.Account;                        

                        this.combobox_account.Items.Add(cbItem);
                    }
                }

                // The final visibility follows the item count after this update. An empty combobox
                // switches to the name text box and clears the account fields again.
                UpdateComboboxAccount("SetData");

                if (combobox_account.Items.Count > 0)
                {
                    combobox_account.Visibility = Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Hidden;
                }
                else
                {
                    combobox_account.Visibility = Visibility.Hidden;
                    textBox_accountname.Visibility = Visibility.Visible;

                    //reinit
                    orderData.Account = "";
                    orderData.BrokerID = "";
                    orderData.AccountName = "";
                }

                // Uses the caller's brokerid and account, not the ones stored in orderData.
                ShowHideLock(brokerid, account, symbol);

                SetBuySellMarketButton();

                //no iceberg
                if (NewOrderBox_Jalrelor == "1")
                {
                    stackPanel_iceberg.Visibility = System.Windows.Visibility.Hidden;

                    grid_position.Visibility = System.Windows.Visibility.Hidden;
                    combobox_TimeInForce.Visibility = Visibility.Hidden;
                }
                else
                {
                    //check IsAllowSliceOrder setting
                    SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                    IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                    ShowHideIceberg();
                }

                //price interval
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle
                                                        , new ThreadStart(delegate
                {
                    // Queued at ContextIdle, so it runs after SetData returns and pending
                    // higher-priority dispatcher work is done. The extra message panels show only
                    // when SetPRIADJ is non-empty and the third dot-separated part of the symbol
                    // is "SSE" or "SZSE". text_weight gets the point value either way.
                    bool bUseZ3Price = false;

                    if (!string.IsNullOrEmpty(TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ))
                    {
                        string strAccType = "";
                        string[] strCodes = symbol.Split('.');
                        
                        if (strCodes.Length > 2)
                        {
                            strAccType = strCodes[2];
                        }

                        if(strAccType == "SSE" || strAccType == "SZSE")
                        {
                            bUseZ3Price = true;
                        }       
                    }

                    if (bUseZ3Price)
                    {
                        text_weight.Text = TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue;
                        grid_msg2.Visibility = System.Windows.Visibility.Visible;
                        stackPanel_msg3.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        text_weight.Text = TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue;//顯示內容改為取得PointValue。
                        grid_msg2.Visibility = System.Windows.Visibility.Hidden;
                        stackPanel_msg3.Visibility = System.Windows.Visibility.Hidden;
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //control Lock/unlock grid
        private void ShowHideLock(string strBrokerID, string strAccount, string strSymbol)
        {
            Func.SystemLogger(LogStatus.Debug, this, "[ShowHideLock] strBrokerID="+ strBrokerID +" strAccount="+ strAccount + " strSymbol="+ strSymbol);
            // Without a broker or account, the normal order grids are always shown. For symbols
            // containing "TC.S.SSE" or "TC.S.SZSE" with a known account whose type has "O" but not
            // "S", the order grids are hidden and the lock grids shown. In that case DoCoverQty
            // runs and the method returns early. Every other case falls through to the normal
            // grids.
            try
            {
                string strStockType = TCoreAPI.Util.GetBondsType(m_symbol);

                if (strBrokerID == "" || strAccount == "")
                {
                    OrderGrid.Visibility = Visibility.Visible;
                    IceBergnStopLossGrid.Visibility = Visibility.Visible;
                    BuySellButtonGrid.Visibility = Visibility.Visible;
                    LockUnLockButtonGrid.Visibility = Visibility.Hidden;
                    LockGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (strSymbol.Contains("TC.S.SSE") || strSymbol.Contains("TC.S.SZSE"))
                    {
                        if (MutilControl.dic_BrokerIDAccount2ADIAccount.ContainsKey(strBrokerID + "-" + strAccount))
                        {
                            if (MutilControl.dic_BrokerIDAccount2ADIAccount[strBrokerID + "-" + strAccount].AccountType.Contains("O") &&
                                !MutilControl.dic_BrokerIDAccount2ADIAccount[strBrokerID + "-" + strAccount].AccountType.Contains("S"))
                            {
                                string strAccType = MutilControl.dic_BrokerIDAccount2ADIAccount[strBrokerID + "-" + strAccount].AccountType;
                                Func.SystemLogger(LogStatus.Debug, this, "[ShowHideLock] strBrokerID=" + strBrokerID + " strAccount=" + strAccount + " AccountType=" + strAccType);

                                OrderGrid.Visibility = Visibility.Hidden;
                                IceBergnStopLossGrid.Visibility = Visibility.Hidden;
                                BuySellButtonGrid.Visibility = Visibility.Hidden;
                                LockUnLockButtonGrid.Visibility = Visibility.Visible;
                                LockGrid.Visibility = Visibility.Visible;

                                DoCoverQty();

                                // Lock buttons start enabled. When OptionAccountCanDoCoverLock is
                                // "0", which is also the default, they are disabled for SZSE
                                // symbols. The "O" test here always holds in this branch, so SZSE
                                // is the only deciding factor.
                                LockUnLockButtonGrid.IsEnabled = true;
                                if (Func.GetAppGlobalPermanentData("OptionAccountCanDoCoverLock", "0") == "0")
                                {
                                    if (strSymbol.Contains("TC.S.SZSE") &&
                                        MutilControl.dic_BrokerIDAccount2ADIAccount[strBrokerID + "-" + strAccount].AccountType.Contains("O"))
                                    {
                                        LockUnLockButtonGrid.IsEnabled = false;
                                    }
                                }

                                return;
                            }
                        }
                    }

                    // Fallback for every account or symbol that did not take the early return
                    // above.
                    OrderGrid.Visibility = Visibility.Visible;
                    IceBergnStopLossGrid.Visibility = Visibility.Visible;
                    BuySellButtonGrid.Visibility = Visibility.Visible;
                    LockUnLockButtonGrid.Visibility = Visibility.Hidden;
                    LockGrid.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetBuySellMarketButton()
        {
            // Sets the market buy/sell buttons' enabled state. Nothing changes when orderData is
            // null. The option-only account test from ShowHideLock disables both buttons and
            // returns early. Otherwise buttons are touched only when GetBondsType returns an empty
            // string: both are enabled, then PositionEffect "10" disables buy and "11" disables
            // sell. A non-empty bond type leaves the buttons as they were.
            try
            {
                if (orderData == null)
                    return;

                string strStockType = TCoreAPI.Util.GetBondsType(m_symbol);

                if (orderData.BrokerID == "" || orderData.Account == "")
                {
                    if (strStockType == "")
                    {
                        btn_buyMarket.IsEnabled = true;
                        btn_sellMarket.IsEnabled = true;
                        if (PositionEffect == "10")//Stock SellOut
                            btn_buyMarket.IsEnabled = false;
                        else if (PositionEffect == "11")//Stock Redemption
                            btn_sellMarket.IsEnabled = false;
                    }
                }
                else
                {
                    // Same SSE/SZSE option-only test as ShowHideLock, keyed here by orderData's
                    // broker and account rather than by the caller's.
                    if (m_symbol.Contains("TC.S.SSE") || m_symbol.Contains("TC.S.SZSE"))
                    {
                        if (MutilControl.dic_BrokerIDAccount2ADIAccount.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            if (MutilControl.dic_BrokerIDAccount2ADIAccount[orderData.BrokerID + "-" + orderData.Account].AccountType.Contains("O") &&
                                !MutilControl.dic_BrokerIDAccount2ADIAccount[orderData.BrokerID + "-" + orderData.Account].AccountType.Contains("S"))
                            {
                                string strAccType = MutilControl.dic_BrokerIDAccount2ADIAccount[orderData.BrokerID + "-" + orderData.Account].AccountType;
                                Func.SystemLogger(LogStatus.Debug, this, "[SetBuySellMarketButton] BrokerID=" + orderData.BrokerID + " Account=" + orderData.Account + " AccountType=" + strAccType);

                                btn_buyMarket.IsEnabled = false;
                                btn_sellMarket.IsEnabled = false;

                                return;
                            }
                        }
                    }

                    // Reached for accounts that failed the option-only test, with the same rules
                    // as the no-account case.
                    if (strStockType == "")
                    {
                        btn_buyMarket.IsEnabled = true;
                        btn_sellMarket.IsEnabled = true;
                        if (PositionEffect == "10")//Stock SellOut
                            btn_buyMarket.IsEnabled = false;
                        else if (PositionEffect == "11")//Stock Redemption
                            btn_sellMarket.IsEnabled = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

    }
}
