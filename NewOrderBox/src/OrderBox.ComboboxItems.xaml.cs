/*
 * Fills the order box's order-type and account combo boxes, drops quote subscriptions, toggles the
 * delta message panel and copies market prices into the price boxes for the chosen order type.
 * UpdateComboboxLoadingAccount rebuilds the order-type list from the keys of dict_orderTypeMatrix.
 * It then adds local shortcut items and the stop items, picks an item from m_OrderTypeSelect and
 * ends by calling SetOrderTypeAndTimeInForce. UpdateAccountItems and UpdateAccountGroupItems merge
 * accounts from the shared MutilControl maps into combobox_account, matching items by a
 * BrokerID-Account tag, and both finish with UpdateComboboxAccount and UpdatePositionQty.
 * SetPriceByOrderType and SetInitialPriceByOrderType read Bid, Ask or TradingPrice from orderData
 * according to m_side and fall back to ReferencePrice when the result is empty, "0" or "-".
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace NewOrderBox
{
    public partial class OrderBox
    {
        /// <summary>
        /// Rebuilds combobox_OrderType from scratch. It clears the list and adds one item for each
        /// recognised key of dict_orderTypeMatrix, tagged with the code from the switch. It inserts
        /// shortcut items right after the LIMIT item, or appends them after the loop if no LIMIT
        /// item was added. Then it appends a range-market item when NewOrderBox_Jalrelor is "1",
        /// plus the two red stop items. Last, it selects the item whose Tag matches
        /// m_OrderTypeSelect, or index 0. Exceptions are logged, and SetOrderTypeAndTimeInForce
        /// still runs afterwards.
        /// </summary>
        private void UpdateComboboxLoadingAccount()
        {
            try
            {
                if (combobox_OrderType.SelectedIndex >= 0)
                {
                    var _selectItem = combobox_OrderType.SelectedItem as ComboBoxItem;
                    if (_selectItem != null)
                    {
                        var _tag = _selectItem.Tag.ToString();
                    }
                }
                // Set once the mid, HIT, JOIN and last-price shortcuts have been handled inside
                // the loop, so the fallback block after the loop adds them only when no LIMIT item
                // was added.
                var blJOIN_LIMIT = false;
                // The current price text is saved into textprice before the list is cleared; an
                // empty box leaves the earlier textprice value untouched.
                if(textBox_price.Text != "")
                {
                    textprice = textBox_price.Text;
                }
                // Clearing drops the current selection; the selection is set again at the end from
                // m_OrderTypeSelect, not from whatever item was selected before.
                combobox_OrderType.Items.Clear();
                foreach (var item in dict_orderTypeMatrix.Keys)
                {
                    var newcbitem = new ComboBoxItem();
                    // A key not listed here leaves Tag null, and such an item is never added.
                    // Example: key "STPLMT" gets Tag "4", so its caption is looked up as
                    // NewOrderBox.k06.4.
                    switch (item)
                    {
                        case "MARKET": newcbitem.Tag = "1"; break;
                        case "LIMIT": newcbitem.Tag = "2"; break;
                        case "STOP": newcbitem.Tag = "3"; break;
                        case "STPLMT": newcbitem.Tag = "4"; break;
                        case "TSTOP": newcbitem.Tag = "5"; break;
                        case "TSTPLMT": newcbitem.Tag = "6"; break;
                        case "MIT": newcbitem.Tag = "7"; break;
                        case "LIT": newcbitem.Tag = "8"; break;
                        case "TLMT": newcbitem.Tag = "9"; break;
                        case "HIT": newcbitem.Tag = "10"; break;
                        case "JOIN": newcbitem.Tag = "11"; break;
                        case "DTS": newcbitem.Tag = "12"; break;
                        case "DTSL": newcbitem.Tag = "13"; break;
                        case "BST": newcbitem.Tag = "20"; break;
                        case "BSTL": newcbitem.Tag = "21"; break;
                        case "5LVLMKT": newcbitem.Tag = "22"; break;
                        case "5LVLMTL": newcbitem.Tag = "23"; break;
                        case "MTL": newcbitem.Tag = "24"; break;
                        default: break;
                    }

                    try
                    {
                        if (newcbitem.Tag != null)
                        {
                            // Tags 1, 22 and 23 (MARKET, 5LVLMKT, 5LVLMTL) are skipped for symbols
                            // starting with TC.S. when GetBondsType returns a non-empty string.
                            // The continue moves on to the next key, so neither that item nor any
                            // shortcut is added for it.
                            if (newcbitem.Tag.ToString() == "1" || newcbitem.Tag.ToString() == "22" ||
                                newcbitem.Tag.ToString() == "23")
                            {
                                if (m_symbol.StartsWith("TC.S.") && TCoreAPI.Util.GetBondsType(m_symbol) != "")
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the bond check is only logged, and the item still goes on
                        // to be added below.
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                            ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    if (newcbitem.Tag != null)
                    {
                        // The caption comes from resource NewOrderBox.k06.<Tag>, with the matrix
                        // key itself as the fallback text.
                        newcbitem.Content = I4Framework.Func.GetResource("NewOrderBox.k06." + newcbitem.Tag, item).ToString();
                        var tooltip = new ToolTip();
                        // The tooltip style is looked up by name, and the as cast leaves Style
                        // null when the lookup does not give a Style.
                        tooltip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                        tooltip.Content =  I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                        newcbitem.ToolTip = tooltip;
                        combobox_OrderType.Items.Add(newcbitem);


                        //當看盤下單有選HIT或JOIN時顯示全行情委託
                        if (newcbitem.Tag.ToString() == "2")
                        {
                            // Shortcuts are inserted directly after the LIMIT item. A HIT (499) or
                            // JOIN (599) shortcut is built only when the matrix lacks that
                            // exchange type, so the list never shows both the exchange type and
                            // its local shortcut.
                            ComboBoxItem _cbHIT = null;
                            if (dict_orderTypeMatrix.Keys.Contains("HIT") == false)
                            {
                                _cbHIT = new ComboBoxItem();
                                _cbHIT.Content = I4Framework.Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                                _cbHIT.Tag = "499";
                                var Hit_ToolTip = new ToolTip();
                                Hit_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                Hit_ToolTip.Content =I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString(); ;   
                                _cbHIT.ToolTip = Hit_ToolTip;
                            }
                            ComboBoxItem _cbJOIN = null;
                            if (dict_orderTypeMatrix.Keys.Contains("JOIN") == false)
                            {
                                _cbJOIN = new ComboBoxItem();
                                _cbJOIN.Content = I4Framework.Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                                _cbJOIN.Tag = "599";
                                var Join_ToolTip = new ToolTip();
                                Join_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                Join_ToolTip.Content = I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                _cbJOIN.ToolTip = Join_ToolTip;
                            }
                            // The last-price (699) and mid-price (15) items are built every time
                            // LIMIT is reached, whatever else the matrix holds.
                            var _cbLastPrice = new ComboBoxItem();
                            _cbLastPrice.Content = I4Framework.Func.GetResource("NewOrderBox.k75", "最新价").ToString();
                            _cbLastPrice.Tag = "699";
                            var Last_ToolTip = new ToolTip();
                            Last_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            Last_ToolTip.Content =I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();  
                            _cbLastPrice.ToolTip = Last_ToolTip;

                            //2021-01-12 新增期權的中間價
                            var _cbMidPrice = new ComboBoxItem();
                            _cbMidPrice.Content =I4Framework.Func.GetResource("NewOrderBox.k86", "中间价").ToString(); 
                            _cbMidPrice.Tag = "15";
                            var Mid_ToolTip = new ToolTip();
                            Mid_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            Mid_ToolTip.Content =I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString(); 
                            _cbMidPrice.ToolTip = Mid_ToolTip;

                            // Marks the shortcuts as handled, so the fallback block after the loop
                            // is skipped.
                            blJOIN_LIMIT = true;
                            // With NewOrderBox_Jalrelor set to "1", or for TC.F2. symbols, the
                            // mid, HIT and JOIN shortcuts are left out. Last price is left out
                            // only for TC.F2.
                            if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2.") )
                            {
                                // Items go in as mid, HIT, JOIN, then last price, all right after
                                // LIMIT and before the next matrix key.
                                combobox_OrderType.Items.Add(_cbMidPrice);
                                if (_cbHIT != null)
                                {
                                    combobox_OrderType.Items.Add(_cbHIT);    
                                }
                                if (_cbJOIN != null)
                                {
                                    combobox_OrderType.Items.Add(_cbJOIN);
                                }
                            }
                            if (!m_symbol.Contains("TC.F2."))
                            {
                                combobox_OrderType.Items.Add(_cbLastPrice);
                            }
                            
                        }
                    }
                }

                //如果沒有任何預設下單欄位新增
                if (!blJOIN_LIMIT)
                {
                    // Fallback for when no LIMIT item was added, either because the matrix has no
                    // LIMIT key or because it was skipped. Here the HIT and JOIN shortcuts are
                    // always built, even if the matrix already holds HIT or JOIN. Everything is
                    // appended after the last matrix item.
                    ComboBoxItem _cbHIT = new ComboBoxItem();
                    _cbHIT.Content = I4Framework.Func.GetResource("NewOrderBox.k73", "对方价").ToString(); 
                    _cbHIT.Tag = "499";
                    var Hit_ToolTip = new ToolTip();
                    Hit_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    Hit_ToolTip.Content = I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString(); 
                    _cbHIT.ToolTip = Hit_ToolTip;

                    ComboBoxItem _cbJOIN = new ComboBoxItem();
                    _cbJOIN.Content =I4Framework.Func.GetResource("NewOrderBox.k74", "本方价").ToString(); 
                    _cbJOIN.Tag = "599";
                    var Join_ToolTip = new ToolTip();
                    Join_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    Join_ToolTip.Content =I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString(); 
                    _cbJOIN.ToolTip = Join_ToolTip;

                    var _cbLastPrice = new ComboBoxItem();
                    _cbLastPrice.Content =I4Framework.Func.GetResource("NewOrderBox.k75", "最新价").ToString(); 
                    _cbLastPrice.Tag = "699";
                    var Last_ToolTip = new ToolTip();
                    Last_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    Last_ToolTip.Content =I4Framework.Func.GetResource("NewOrderBox.k62", "send to exchange").ToString(); 
                    _cbLastPrice.ToolTip = Last_ToolTip;

                    
                    //2021-01-12 新增期權的中間價
                    var _cbMidPrice = new ComboBoxItem();
                    _cbMidPrice.Content =I4Framework.Func.GetResource("NewOrderBox.k86", "中间价").ToString(); 
                    _cbMidPrice.Tag = "15";
                    var Mid_ToolTip = new ToolTip();
                    Mid_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    Mid_ToolTip.Content =I4Framework.Func.GetResource("NewOrderBox.k63", "local wash").ToString(); 
                    _cbMidPrice.ToolTip = Mid_ToolTip;

                    blJOIN_LIMIT = true;
                    // Same filter as inside the loop: NewOrderBox_Jalrelor "1" or a TC.F2. symbol
                    // leaves out mid, HIT and JOIN, and TC.F2. alone leaves out last price.
                    if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2.") )
                    {
                        combobox_OrderType.Items.Add(_cbMidPrice);  
                        combobox_OrderType.Items.Add(_cbHIT);  
                        combobox_OrderType.Items.Add(_cbJOIN);  
                    }
                    if (!m_symbol.Contains("TC.F2."))
                    {
                        combobox_OrderType.Items.Add(_cbLastPrice);
                    }

                }
                //2021-04-15 增加vp範圍市價
                if (NewOrderBox_Jalrelor == "1")
                {
                    // The range-market item (Tag 25) is appended only when NewOrderBox_Jalrelor is
                    // "1", the same setting that hides the mid, HIT and JOIN shortcuts above.
                    ComboBoxItem _cbVP = new ComboBoxItem();
                    _cbVP.Content = I4Framework.Func.GetResource("NewOrderBox.MWP", "範圍市價").ToString(); 
                    _cbVP.Tag = "25";
                    combobox_OrderType.Items.Add(_cbVP);
                }

                {
                    // The two stop items (tags 300 and 400) are always appended last. They are
                    // drawn in red and reuse the STOP and STPLMT captions, but they carry the
                    // NewOrderBox.k63 tooltip instead of the k62 one used by the matrix items.
                    var _cbStopPRICE = new ComboBoxItem();
                    _cbStopPRICE.Tag = "300";
                    _cbStopPRICE.Content = I4Framework.Func.GetResource("NewOrderBox.k06.3", "STOP").ToString(); 
                    _cbStopPRICE.Foreground =   Brushes.Red;
                    var StopPRICE_ToolTip = new ToolTip();
                    StopPRICE_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    StopPRICE_ToolTip.Content =  I4Framework.Func.GetResource("NewOrderBox.k63", "local wash").ToString();   
                    _cbStopPRICE.ToolTip = StopPRICE_ToolTip;
                    combobox_OrderType.Items.Add(_cbStopPRICE);

                    var _cbStopLoss = new ComboBoxItem();
                    _cbStopLoss.Tag = "400";
                    _cbStopLoss.Content =  I4Framework.Func.GetResource("NewOrderBox.k06.4", "STPLMT").ToString();  
                    _cbStopLoss.Foreground = Brushes.Red;
                    var StopLoss_ToolTip = new ToolTip();
                    StopLoss_ToolTip.Style = I4Framework.Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    StopLoss_ToolTip.Content =  I4Framework.Func.GetResource("NewOrderBox.k63", "local wash").ToString(); 
                    _cbStopLoss.ToolTip = StopLoss_ToolTip;
                    combobox_OrderType.Items.Add(_cbStopLoss);
                    // _strTag starts as "2", so a value of m_OrderTypeSelect not handled by the
                    // switch ends up selecting the LIMIT item if one exists.
                    var _strTag = "2";
                    switch (m_OrderTypeSelect)
                    {
                        case 0: //k34 : 限價單(LIMIT)
                            _strTag = "2";
                            break;
                        case 1://k32 : 對手價(JOIN)                            
                        case 25://k32 : 對手價(JOIN)                            
                            // For selections 1 and 25, the exchange JOIN type (11) is chosen when
                            // the matrix has it, otherwise the local shortcut 599.
                            if (dict_orderTypeMatrix.Keys.Contains("JOIN") == false)
                            {
                                _strTag = "599"; //本方價
                            }
                            else
                            {
                                _strTag = "11";
                            }
                            break;
                        case 2://k33 : 最優價(HIT)
                            // Selection 2 works the same way: the exchange HIT type (10) if the
                            // matrix has it, otherwise the local shortcut 499.
                            if (dict_orderTypeMatrix.Keys.Contains("HIT") == false)
                            {
                                _strTag = "499"; //對手價
                            }
                            else
                            {
                                _strTag = "10";
                            }
                            break;
                        case 3://k35 : 最新價(LAST_PRICE)
                            _strTag = "699";
                            break;
                        case 4:
                            _strTag = "15"; //新增期權的中間價
                            break;
                        default:
                            break;
                    }
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this,"[GetOrderTypeMatrix] strtag=" + _strTag);
                    // Example: m_OrderTypeSelect 3 gives _strTag "699". For a TC.F2. symbol no 699
                    // item was added, so blHit stays false and the first item is selected.
                    if (combobox_OrderType.Items.Count > 0)
                    {
                        var blHit = false;
                        // Every item here has a non-null Tag, because only tagged items are ever
                        // added above; the loop runs over a copied list of the items.
                        foreach (var item in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (item.Tag.ToString() == _strTag)
                            {
                                combobox_OrderType.SelectedItem = item;
                                blHit = true;
                                break;
                            }
                        }

                        if (!blHit)
                        {
                            // Index 0 is the first item added. It may be a matrix type, a
                            // shortcut, the range-market item or the red STOP item, depending on
                            // what was added.
                            combobox_OrderType.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    e.Message + Environment.NewLine + e.StackTrace);
            }
            // Sits outside the try block, so it also runs when building the list threw part way.
            SetOrderTypeAndTimeInForce();
        }

        /// <summary>
        /// Merges every account in MutilControl.dic_BrokerIDAccount2ADIAccount into
        /// combobox_account. Existing items are updated in place and missing ones are appended;
        /// this method never removes items. When the map is empty, the order's account fields are
        /// blanked and all items are collapsed. Otherwise the combo box is shown in place of
        /// textBox_accountname. It ends by calling UpdateComboboxAccount and refreshing the
        /// position quantity for the current BrokerID-Account.
        /// </summary>
        private void UpdateAccountItems()
        {
            try
            {
                
                // Keys are copied with ToList so the loop works on a snapshot of the account map.
                // An existing combo item is matched by its Tag, which is always BrokerID + "-" +
                // Account, its Content is refreshed and it is made visible; unmatched accounts get a new item.
                foreach (var _strAccount in MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList())
                {
                    var blExist = false;
                    var adiAccount = MutilControl.dic_BrokerIDAccount2ADIAccount[_strAccount];
                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        if (cbItem.Tag.ToString() == adiAccount.BrokerID + "-" + adiAccount.Account)
                        {
                            try
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug,this, "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString());
                                // Puts a slash after each character and then drops the final one,
                                // so "SF" becomes "S/F/" and then "S/F". Each letter is then
                                // swapped for its resource text, giving "Stock/Future" with the
                                // default texts.
                                var _strAccountType = Regex.Replace(adiAccount.AccountType, ".{1}", "$0/").Trim();
                                _strAccountType = _strAccountType.Substring(0, _strAccountType.Length - 1);
                                _strAccountType = _strAccountType.Replace("S", I4Framework.Func.GetResource("AccountType.S", "Stock").ToString());
                                _strAccountType = _strAccountType.Replace("F", I4Framework.Func.GetResource("AccountType.F", "Future").ToString());
                                _strAccountType = _strAccountType.Replace("O", I4Framework.Func.GetResource("AccountType.O", "Option").ToString());
                                // There are three caption formats. GUESTSIM, in any letter case,
                                // shows the part of AccountName after its last '#'. Accounts
                                // starting with 1999_ or 1998_ show the full account number. Any
                                // other account shows the text after its first '-', so "B-123"
                                // shows "123"; with no '-', IndexOf gives -1 and Substring(0)
                                // keeps the whole account.
                                if (adiAccount.Account.ToUpper() == "GUESTSIM")
                                {
                                    cbItem.Content = adiAccount.AccountName.Split('#').Last() + " (" + _strAccountType + ")";
                                }
                                else if (adiAccount.Account.StartsWith("1999_") ||
                                    adiAccount.Account.StartsWith("1998_"))
                                {
                                    cbItem.Content = adiAccount.Account + " (" + adiAccount.AccountName + ") (" + _strAccountType + ")"; ;
                                }
                                else
                                {
                                    cbItem.Content = adiAccount.Account.Substring(adiAccount.Account.IndexOf("-") + 1) + " (" + adiAccount.AccountName + ") (" + _strAccountType + ")";
                                }
                                
                                // Making the item visible again undoes the Collapsed state set by
                                // an earlier call that found the account map empty.
                                cbItem.Visibility = Visibility.Visible;
                                blExist = true;
                            }
                            catch (Exception e)
                            {
                                // A failure while formatting one item is logged, and the loop goes
                                // on with the remaining items and accounts.
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
                            }
                        }
                    }
                    if (!blExist)
                    {
                        try
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "bexist");
                            //還沒有列表存在
                            var cbItem = new ComboBoxItem();
                            // Uses the same BrokerID-Account form that the match loop above
                            // compares against, so the next call updates this item instead of
                            // adding another one.
                            cbItem.Tag = adiAccount.BrokerID + "-" + adiAccount.Account;
                            // Same account-type and caption formatting as the update branch above,
                            // applied to the new item.
                            var _strAccountType = Regex.Replace(adiAccount.AccountType, ".{1}", "$0/").Trim();
                            _strAccountType = _strAccountType.Substring(0, _strAccountType.Length - 1);
                            _strAccountType = _strAccountType.Replace("S", I4Framework.Func.GetResource("AccountType.S", "Stock").ToString());
                            _strAccountType = _strAccountType.Replace("F", I4Framework.Func.GetResource("AccountType.F", "Future").ToString());
                            _strAccountType = _strAccountType.Replace("O", I4Framework.Func.GetResource("AccountType.O", "Option").ToString());

                            if (adiAccount.Account.ToUpper() == "GUESTSIM")
                            {
                                cbItem.Content = adiAccount.AccountName.Split('#').Last() + " (" + _strAccountType + ")";
                            }
                            else if (adiAccount.Account.StartsWith("1999_") ||
                                     adiAccount.Account.StartsWith("1998_"))
                            {
                                cbItem.Content = adiAccount.Account + " (" + adiAccount.AccountName + ") (" + _strAccountType + ")";
                            }
                            else
                            {
                                cbItem.Content = adiAccount.Account.Substring(adiAccount.Account.IndexOf("-") + 1) + " (" + adiAccount.AccountName + ") (" + _strAccountType + ")";
                            }
                            combobox_account.Items.Add(cbItem);
                        }
                        catch (Exception e)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
                        }
                    }
                }
                // With an empty map, the order loses its account and every item is hidden but
                // kept, so the match loop can make them visible again once accounts return.
                if (MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList().Count == 0)
                {
                    orderData.Account = "";
                    orderData.BrokerID = "";
                    orderData.AccountName = "";
                    try
                    {
                        foreach (var item in combobox_account.Items)
                        {
                            ((ComboBoxItem)item).Visibility = Visibility.Collapsed;
                        }
                    }
                    catch (Exception e)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
                    }
                }
                else
                {
                    // With accounts present, the combo box takes the place of the account-name
                    // text box.
                    combobox_account.Visibility = Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Collapsed;
                }

                // Called after the items are merged, so UpdateComboboxAccount works on the updated
                // list.
                UpdateComboboxAccount("onAccountUpdate");

                // The key is built from orderData as it stands after UpdateComboboxAccount; if
                // both fields were blanked above and left that way, it is just "-".
                UpdatePositionQty(orderData.BrokerID+"-"+orderData.Account);
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
            }
        }

        /// <summary>
        /// Adds group accounts to the same combo box. It walks the keys of
        /// MutilControl.accountGroupMap and looks each one up in dic_BrokerIDAccount2Group. An item
        /// whose Tag is BrokerID-Account is renamed to the bare Account; otherwise a new item is
        /// appended. Unlike UpdateAccountItems, it never changes visibility or formats an account
        /// type.
        /// </summary>
        private void UpdateAccountGroupItems()
        {
            try
            {
                foreach (var _strAccount in MutilControl.accountGroupMap.Keys.ToList())
                {
                    var blExist = false;
                    // Keys come from accountGroupMap, but the account is read from
                    // dic_BrokerIDAccount2Group. A key missing there throws, and the outer catch
                    // then ends the whole update, including the calls at the end.
                    var _adiAccount = MutilControl.dic_BrokerIDAccount2Group[_strAccount];

                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        if (cbItem.Tag.ToString() == _adiAccount.BrokerID + "-" + _adiAccount.Account)
                        {
                            // Matched items are renamed to the bare Account, while new items below
                            // take their caption from accountGroupMap.
                            cbItem.Content = _adiAccount.Account;
                            blExist = true;
                        }
                    }

                    if (!blExist)
                    {
                        //還沒有列表存在
                        var cbItem = new ComboBoxItem();
                        // The new item's caption is the Account stored in accountGroupMap under
                        // the BrokerID-Account key, or the key itself when there is no such entry.
                        // For example, key "B-G1" with no entry shows "B-G1".
                        var key = _adiAccount.BrokerID + "-" + _adiAccount.Account;
                        var key2 = key;
                        if (MutilControl.accountGroupMap.ContainsKey(key))
                        {
                            key2 = MutilControl.accountGroupMap[key].Account;
                        }
                        cbItem.Content = key2;
                        cbItem.Tag = _adiAccount.BrokerID + "-" + _adiAccount.Account;

                        combobox_account.Items.Add(cbItem);
                    }
                }

                UpdateComboboxAccount("onAccountUpdate(Group)");
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes the position quantity for the current BrokerID-Account after login; errors are
        /// only logged.
        /// </summary>
        private void OnEventLoginSuccess()
        {
            try
            {
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
            }
        }

        /// <summary>
        /// Same refresh as after login, run when positions change.
        /// </summary>
        private void m_adi_OnPositionUpdated()
        {
            try
            {
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,e.Message+Environment.NewLine+e.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribes the quote and greeks for every symbol in m_list_subSymbol, then empties
        /// that list and Dic_quotesymbol. An exception for one symbol skips the remaining symbols
        /// and also both clears, because everything sits in one try block.
        /// </summary>
        private void UnSubAll()
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "UnSubAll");
                foreach (var _strSymbol in m_list_subSymbol)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "UnSubSymbol:" + _strSymbol);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "UnSubGreeks:" + _strSymbol);
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, _strSymbol);
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, _strSymbol, "");
                }
                m_list_subSymbol.Clear();
                Dic_quotesymbol.Clear();
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribes the quote and greeks for orderData.Symbol only. No list is updated, and
        /// exceptions are not caught here, so they reach the caller.
        /// </summary>
        private void UnSubSymbol()
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "UnSubSymbol:" + orderData.Symbol);
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "UnSubGreeks:" + orderData.Symbol);
            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, orderData.Symbol);
            TCoreAPI.Quote.UnSubGreeks(QuoteAPI, orderData.Symbol, "");
        }

        /// <summary>
        /// Drops only the quote subscription for symbol_underlying, not greeks, and does not catch
        /// exceptions.
        /// </summary>
        private void UnSubUnderlying()
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "UnSubSymbol Underlying:" + symbol_underlying);
            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol_underlying);
        }

        /// <summary>
        /// Shows the shared message grid together with the second panel and writes m_delta into
        /// text_delta.
        /// </summary>
        private void ShowDeltaMessage()
        {
            grid_msg.Visibility = Visibility.Visible;
            stackPanel_msg2.Visibility = Visibility.Visible;
            text_delta.Text = m_delta;
        }

        /// <summary>
        /// grid_msg is collapsed only when panel 1 is already collapsed, so hiding the delta does
        /// not hide a message still showing in the first panel. text_delta is refreshed with
        /// m_delta either way.
        /// </summary>
        private void HideDeltaMessage()
        {
            if (stackPanel_msg1.Visibility == Visibility.Collapsed)
            {
                grid_msg.Visibility = Visibility.Collapsed;
            }
            stackPanel_msg2.Visibility = Visibility.Collapsed;
            text_delta.Text = m_delta;
        }

        /// <summary>
        /// Reapplies the trade preferences, slicing and iceberg settings for m_symbol. The last two
        /// key on BrokerGroup-Account, not on the BrokerID-Account used by the position updates.
        /// </summary>
        private void ApplySymbolRelatedSetting()
        {
            GetTradePreferenceSetting(m_symbol, _qty, true, true);
            SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
            IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
        }

        /// <summary>
        /// Overwrites the box used by OrderType with a price from orderData: side 2 takes Bid, side
        /// 1 takes Ask, and any other side takes TradingPrice. Tags 10, 11, 22 and 23 fill
        /// textBox_protectPrice, tag 2 fills textBox_price, tag 3 fills the stop box and tag 4
        /// fills both the stop and limit boxes. Any other type changes nothing. ReferencePrice is
        /// used as the fallback without being checked itself.
        /// </summary>
        private void SetPriceByOrderType()
        {
            switch (OrderType)
            {
                case "10":
                case "11":
                case "22":
                case "23":
                    if (m_side == 2)
                    {
                        textBox_protectPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_protectPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_protectPrice.Text = orderData.TradingPrice;
                    }
                    // Example: side 2 with Bid "-" first writes "-", so the box ends up holding
                    // ReferencePrice.
                    if (textBox_protectPrice.Text == "0" || textBox_protectPrice.Text == "-" || textBox_protectPrice.Text == "")
                    {
                        textBox_protectPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                case "2":
                    if (m_side == 2)
                    {
                        textBox_price.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_price.Text = orderData.Ask;
                    }
                    else
                    {
                        // For LIMIT with any other side, TradingPrice is copied only when it
                        // parses as a decimal. Otherwise the box keeps its earlier text, which
                        // then goes through the same fallback test.
                        decimal _tradingPrice;
                        if (decimal.TryParse(orderData.TradingPrice, out _tradingPrice))
                        {
                            textBox_price.Text = orderData.TradingPrice;
                        }
                    }
                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                    {
                        textBox_price.Text = orderData.ReferencePrice;
                    }
                    break;
                case "3":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                case "4":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                        textBox_limitPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                        textBox_limitPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                        textBox_limitPrice.Text = orderData.TradingPrice;
                    }
                    // For STPLMT this check reads the limit box, which the branch above wrote
                    // together with the stop box.
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }
                    // The stop box is tested separately, so each of the two boxes falls back to
                    // ReferencePrice on its own.
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies the same rules as SetPriceByOrderType, with two differences. LIMIT is filled
        /// only when the field price is "0", and the protect-price types 10, 11, 22 and 23 are not
        /// handled, so their box keeps its text. The stop and stop-limit boxes are always
        /// overwritten.
        /// </summary>
        private void SetInitialPriceByOrderType()
        {
            switch (OrderType)
            {
                case "2":
                    // Any price other than "0" leaves textBox_price as it is, so nothing is
                    // written and no fallback is applied.
                    if (price == "0")
                    {
                        if (m_side == 2)
                        {
                            textBox_price.Text = orderData.Bid;
                        }
                        else if (m_side == 1)
                        {
                            textBox_price.Text = orderData.Ask;
                        }
                        else
                        {
                            decimal _tradingPrice;
                            // Same decimal check as in SetPriceByOrderType: a TradingPrice that
                            // does not parse leaves the box unchanged before the fallback test.
                            if (decimal.TryParse(orderData.TradingPrice, out _tradingPrice))
                            {
                                textBox_price.Text = orderData.TradingPrice;
                            }
                        }
                        if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                        {
                            textBox_price.Text = orderData.ReferencePrice;
                        }
                    }
                    break;
                case "3":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                case "4":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                        textBox_limitPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                        textBox_limitPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                        textBox_limitPrice.Text = orderData.TradingPrice;
                    }
                    // Both boxes were written together above, and each is tested for "0", "-" or
                    // empty on its own.
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
