/*
 * Drives a dialog that creates or edits one conditional order and manages reusable order
 * templates, all through one view model that the XAML binds to. On load the window either prefills
 * symbol, account and side from values passed in by the parent list view, or, when the view model
 * carries a guid, reads that saved order's keys from the parent's order file. Templates are
 * sections of the parent's template file holding a Name and a compact JSON Setting; saving
 * snapshots the view model and applying copies a Setting back. The OK button and SaveAndOrder hand
 * the view model to the parent's SaveOrder, and SaveAndOrder then sends the saved order.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Dynamic;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using System.Windows.Input;
using CondOrderList;
using System.Windows.Threading;
using TCoreAPI;
using System.Windows.Media.Animation;

namespace CondOrderList.Views
{
    public partial class AddConditionOrderWindow : Window
    {
        /// <summary>
        /// Service handles are copied from the module's static properties when the window is built;
        /// every symbol lookup in this window goes through SymbolInfoService.
        /// </summary>
        private readonly ISymbolInfoService SymbolInfoService = CondOrderListModule.SymbolInfoService;
        /// <summary>
        /// Used only by SaveAndOrder, to list the trading accounts a template-driven order may be
        /// placed on.
        /// </summary>
        private readonly IOrderService OrderService = CondOrderListModule.OrderService;

        /// <summary>
        /// The list view that opened this window: its SaveOrder persists the view model, its view
        /// model holds the order rows SaveAndOrder searches, and Window_Closed clears its
        /// addConditionOrderWindow reference.
        /// </summary>
        private CondOrderListView parent;
        /// <summary>
        /// Public field, constructed with a back reference to this window and used as the
        /// DataContext of both the window and the symbol popup.
        /// </summary>
        public ViewModels.AddConditionOrderWindowViewModel viewModel;
        /// <summary>
        /// Prefill values from the caller. A non-empty m_symbol makes Window_Loaded prefill from
        /// these fields instead of loading a saved order, and m_brokerID and m_accountID are used
        /// only when both are non-empty.
        /// </summary>
        private string m_symbol = "";
        private string m_brokerID = "";
        private string m_accountID = "";
        /// <summary>
        /// Signed lot count whose sign picks the side: positive gives OrderSide 0, anything else
        /// gives 1. Zero is replaced by 1 wherever this field is set, so zero ends up as side 0.
        /// </summary>
        private int m_lots = 1;
        /// <summary>
        /// Guid section of the template last picked from the template combo box, read back by
        /// ShowApplyTemplateMessage to show the template's name.
        /// </summary>
        private string selected_template_guid = "";

        /// <summary>
        /// guid names a saved order section to edit; an empty guid means a new order. The view
        /// model's services are attached here and detached again in Window_Closed.
        /// </summary>
        public AddConditionOrderWindow(CondOrderListView _parent, string guid="",string symbol="", string brokerID="", string accountID="", int lots=1)
        {
            InitializeComponent();

            this.parent = _parent;
            // Owner is the window that hosts the parent control, which keeps this dialog above
            // that window.
            this.Owner = Window.GetWindow(_parent);
            this.Icon = Application.Current.MainWindow.Icon;
            this.viewModel = new ViewModels.AddConditionOrderWindowViewModel(this);
            viewModel.Guid = guid;
            this.DataContext = this.viewModel;
            this.PART_SymbolListPopup.DataContext = this.viewModel;
            viewModel.SetService();
            m_symbol = symbol;
            m_brokerID = brokerID;
            m_accountID = accountID;
            m_lots = lots;
            // A lots value of 0 would otherwise fall into the not-positive branch and select
            // OrderSide 1; forcing it to 1 makes it select side 0.
            if(m_lots == 0)
            {
                m_lots = 1;
            }
            // Under the Dark application theme the window switches to the BlackWindow style; any
            // other value, including the empty default, keeps the default style.
            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                // 透過 ResourceKey="BlackWindow"參考Style
                Style style = I4Framework.Func.GetResource("BlackWindow") as Style;
                this.Style = style;
            }
            // Captions come from localized resources, each with a fallback text passed as the
            // second argument.
            comboBotItem_template.Content = I4Framework.Func.GetResource("CondOrderList.Template", "模板").ToString();
            comboBotItem_save.Content = I4Framework.Func.GetResource("CondOrderList.SaveTemplate", "另存模板").ToString();
            text_templateName.Text = I4Framework.Func.GetResource("CondOrderList.TemplateName", "模板名称").ToString();
            checkBox_TolerateTick.Content = I4Framework.Func.GetResource("CondOrderList.TolerateTick", "追单容忍差价 tick").ToString();

        }

        /// <summary>
        /// Wires the custom window chrome: the template's PART_Close button closes the window and
        /// the PART_TITLEBAR border lets the user drag it. Parts that are missing or of another
        /// type are skipped by the pattern checks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.GetTemplateChild("PART_Close") is Button btnClose)
            {
                btnClose.Click += new RoutedEventHandler(btn_close_Click);
            }
            if (this.GetTemplateChild("PART_TITLEBAR") is Border bdrClose)
            {
                bdrClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds because only the title bar's
            // MouseLeftButtonDown calls it.
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills the view model from the saved order section named by viewModel.Guid in the
        /// parent's order file. Each numeric value is applied only if it parses, so a missing or
        /// malformed key keeps the view model's current value; flags are true only when stored as
        /// exactly "1". Window_Loaded calls this only when no prefill symbol was given.
        /// </summary>
        private void LoadOrder()
        {
            // An empty guid means a new order, so the symbol stays editable and nothing is loaded.
            if (string.IsNullOrEmpty(viewModel.Guid))
            {
                return;
            }
            // Editing an existing order locks the symbol choice; this happens before the file
            // check, so the symbol stays locked even when the file is absent.
            this.stackPanel_symbol.IsEnabled = false;
            this.PART_SmallSearchButton.Visibility = Visibility.Hidden;
            if (!File.Exists(CondOrderListView.file))
            {
                return;
            }
            string guid = viewModel.Guid;
            string fileName = CondOrderListView.file;

            string symbol = Util.ReadString(guid, "Symbol", "", fileName);
            string brokerID = Util.ReadString(guid, "Broker", "", fileName);
            string accountID = Util.ReadString(guid, "Account", "", fileName);
            string timeCond = Util.ReadString(guid, "TimeCond", "", fileName);
            string afterTime = Util.ReadString(guid, "AfterTime", "", fileName);
            string priceCondPriceType = Util.ReadString(guid, "PriceCondPriceType", "", fileName);
            string priceCondBiggerLess = Util.ReadString(guid, "PriceCondBiggerLess", "", fileName);
            string priceCondValue = Util.ReadString(guid, "PriceCondValue", "", fileName);
            // EnablePriceCond defaults to "1" when the key is absent, so orders saved without it
            // load with the price condition on; every other missing key reads as empty, so numbers
            // fail to parse and flags come out false.
            string enablePriceCond = Util.ReadString(guid, "EnablePriceCond", "1", fileName);
            string qtyCond = Util.ReadString(guid, "QtyCond", "", fileName);
            string qtyCondPriceType = Util.ReadString(guid, "QtyCondPriceType", "", fileName);
            string qtyCondBiggerLess = Util.ReadString(guid, "QtyCondBiggerLess", "", fileName);
            string qtyCondValue = Util.ReadString(guid, "QtyCondValue", "", fileName);
            string orderPriceType = Util.ReadString(guid, "OrderPriceType", "", fileName);
            string orderTick = Util.ReadString(guid, "OrderTick", "", fileName);
            string orderSide = Util.ReadString(guid, "OrderSide", "", fileName);
            string orderOpenClose = Util.ReadString(guid, "OrderOpenClose", "", fileName);
            string orderQty = Util.ReadString(guid, "OrderQty", "", fileName);
            string TimeInForce = Util.ReadString(guid, "TimeInForce", "", fileName);
            string autoChase = Util.ReadString(guid, "AutoChase", "", fileName);
            string chaseSecond = Util.ReadString(guid, "ChaseSecond", "", fileName);
            string chasePriceType = Util.ReadString(guid, "ChasePriceType", "", fileName);
            string chaseTick = Util.ReadString(guid, "ChaseTick", "", fileName);
            string chaseTimes = Util.ReadString(guid, "ChaseTimes", "", fileName);

            string tolerateTick = Util.ReadString(guid, "TolerateTick", "", fileName);
            string enableTolerateTick = Util.ReadString(guid, "EnableTolerateTick", "", fileName);

            string autoSliced = Util.ReadString(guid, "AutoSliced", "", fileName);
            string sliceOverQty = Util.ReadString(guid, "SlicedOverQty", "", fileName);
            string sliceUpLimitQty = Util.ReadString(guid, "SlicedUpLimitQty", "", fileName);
            string sliceDownLimitQty = Util.ReadString(guid, "SlicedDownLimitQty", "", fileName);
            string sliceOrderQty = Util.ReadString(guid, "SlicedOrderQty", "", fileName);
            string sliceWaitTime = Util.ReadString(guid, "SlicedWaitTime", "", fileName);

            int int_value;
            decimal decimal_value;
            // An unknown symbol leaves SelectedSymbolInfo as it was rather than clearing it.
            SymbolInfoBase iSymbolInfo = SymbolInfoService.GetSymbolInfo(symbol);
            if (iSymbolInfo != null)
            {
                viewModel.SelectedSymbolInfo = iSymbolInfo;
            }

            if (int.TryParse(timeCond, out int_value))
            {
                viewModel.TimeCond = int_value;
            }

            // ParseExact requires the 24-hour HH:mm form, e.g. "09:30", and throws on an empty or
            // differently formatted value, since no TryParse guards this field.
            DateTime time = DateTime.ParseExact(afterTime, "HH:mm", CultureInfo.InvariantCulture);
            viewModel.AfterTime = time;
            if (int.TryParse(priceCondPriceType, out int_value))
            {
                viewModel.PriceCondPriceType = int_value;
            }
            if (int.TryParse(priceCondBiggerLess, out int_value))
            {
                viewModel.PriceCondBiggerLess = int_value;
            }
            // PriceCondValue and QtyCondValue are read only here; templates do not carry them.
            if (decimal.TryParse(priceCondValue, out decimal_value))
            {
                viewModel.PriceCondValue = decimal_value;
            }
            viewModel.EnablePriceCond = enablePriceCond == "1";
            if (int.TryParse(qtyCond, out int_value))
            {
                viewModel.QtyCond = int_value;
            }
            if (int.TryParse(qtyCondPriceType, out int_value))
            {
                viewModel.QtyCondPriceType = int_value;
            }
            if (int.TryParse(qtyCondBiggerLess, out int_value))
            {
                viewModel.QtyCondBiggerLess = int_value;
            }
            if (decimal.TryParse(qtyCondValue, out decimal_value))
            {
                viewModel.QtyCondValue = decimal_value;
            }
            if (int.TryParse(orderPriceType, out int_value))
            {
                viewModel.OrderPriceType = int_value;
            }
            if (int.TryParse(orderTick, out int_value))
            {
                viewModel.OrderTick = int_value;
            }
            if (int.TryParse(orderSide, out int_value))
            {
                viewModel.OrderSide = int_value;
            }
            if (int.TryParse(orderOpenClose, out int_value))
            {
                viewModel.OrderOpenClose = int_value;
            }
            if (int.TryParse(orderQty, out int_value))
            {
                viewModel.OrderQty = int_value;
            }

            viewModel.AutoChase = autoChase == "1";
            if (int.TryParse(chaseSecond, out int_value))
            {
                viewModel.ChaseSecond = int_value;
            }
            if (int.TryParse(chasePriceType, out int_value))
            {
                viewModel.ChasePriceType = int_value;
            }
            if (int.TryParse(chaseTick, out int_value))
            {
                viewModel.ChaseTick = int_value;
            }
            if (int.TryParse(chaseTimes, out int_value))
            {
                viewModel.ChaseTimes = int_value;
            }

            if (int.TryParse(tolerateTick, out int_value))
            {
                viewModel.TolerateTick = int_value;
            }
            viewModel.EnableTolerateTick = enableTolerateTick == "1";

            viewModel.AutoSliced = autoSliced == "1";
            if (int.TryParse(sliceOverQty, out int_value))
            {
                viewModel.SlicedOverQty = int_value;
            }
            if (int.TryParse(sliceUpLimitQty, out int_value))
            {
                viewModel.SlicedUpLimitQty = int_value;
            }
            if (int.TryParse(sliceDownLimitQty, out int_value))
            {
                viewModel.SlicedDownLimitQty = int_value;
            }
            if (int.TryParse(sliceOrderQty, out int_value))
            {
                viewModel.SlicedOrderQty = int_value;
            }
            if (int.TryParse(sliceWaitTime, out int_value))
            {
                viewModel.SlicedWaitTime = int_value;
            }

            // A condition that uses price type 0 gets an increment of 5; other types keep whatever
            // increment the view model already has.
            if (viewModel.PriceCondPriceType == 0)
            {
                viewModel.PriceCondIncrement = 5;
            }
            if (viewModel.QtyCondPriceType == 0)
            {
                viewModel.QtyCondIncrement = 5;
            }

            // Account and time-in-force selection are queued at ContextIdle, which runs after
            // data-binding and render work already queued at higher priorities, so the account
            // list has settled before an index is picked. The closure captures brokerID, accountID
            // and TimeInForce from this call.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                () =>
                {
                    try
                    {
                        bool bFlag = false;
                        foreach (ComboBoxItem item in viewModel.TradingAccountList)
                        {
                            TradingAccount account = item.Tag as TradingAccount;
                            // Accounts are matched on the joined key, e.g. broker "B1" with
                            // account "A1" gives "B1-A1" on both sides; the first match wins.
                            if ((account != null)&& (account.BrokerId + "-" + account.AccountId == brokerID + "-" + accountID))
                            {
                                bFlag = true;
                                viewModel.TradingAccountIndex = viewModel.TradingAccountList.IndexOf(item);
                                break;
                            }
                        }
                        // With no match the selection is set to -1 rather than left on a previous
                        // account.
                        if (!bFlag)
                        {
                            viewModel.TradingAccountIndex = -1;
                        }

                        // The stored value is used as the raw combo index here, with none of the
                        // visibility checks ApplyTemplate applies.
                        if (int.TryParse(TimeInForce, out int_value))
                        {
                            viewModel.TimeInForceIndex = int_value;
                        }
                    }
                    catch
                    {

                    }
                }));
        }

        /// <summary>
        /// Replaces the prefill on a window that already exists, with the same rules as the prefill
        /// branch of Window_Loaded; when symbol is empty it only stores the fields, and it never
        /// loads a saved order.
        /// </summary>
        public void SetSymbolAndAccount(string symbol, string brokerid, string accountid, int lots)
        {
            m_symbol = symbol;
            m_brokerID = brokerid;
            m_accountID = accountid;
            m_lots = lots;
            if (m_lots == 0)
            {
                m_lots = 1;
            }
            if (!string.IsNullOrEmpty(m_symbol))
            {
                SymbolInfoBase iSymbolInfo = SymbolInfoService.GetSymbolInfo(m_symbol);
                if (iSymbolInfo != null)
                {
                    viewModel.SelectedSymbolInfo = iSymbolInfo;
                }
                if (!string.IsNullOrEmpty(m_brokerID) && !string.IsNullOrEmpty(m_accountID))
                {
                    // The callback reads the m_ fields when it runs, not when it is queued, so
                    // another call before ContextIdle changes which account is matched.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
    () =>
    {
        try
        {
            bool bFlag = false;
            foreach (ComboBoxItem item in viewModel.TradingAccountList)
            {
                TradingAccount account = item.Tag as TradingAccount;
                if ((account != null) && (account.BrokerId + "-" + account.AccountId == m_brokerID + "-" + m_accountID))
                {
                    bFlag = true;
                    viewModel.TradingAccountIndex = viewModel.TradingAccountList.IndexOf(item);
                    break;
                }
            }
            if (!bFlag)
            {
                viewModel.TradingAccountIndex = -1;
            }
        }
        catch
        {

        }
    }));
                }
                // Side follows the lot sign, e.g. lots 3 gives OrderSide 0 and lots -2 gives 1;
                // this overrides any side set earlier.
                if (m_lots > 0)
                {
                    viewModel.OrderSide = 0;
                }
                else
                {
                    viewModel.OrderSide = 1;
                }
            }
        }

        /// <summary>
        /// Places an order from a template without user interaction: selects the account given by
        /// brokerID and accountID, applies the template's settings, then saves the view model
        /// through the parent and sends the resulting order. It returns without doing anything when
        /// the account is unknown, the template lacks a Name or Setting, or applying fails. The try
        /// covers only the synchronous part; the queued save-and-send runs later, outside it.
        /// </summary>
        public void SaveAndOrder(string template, string brokerID, string accountID)
        {
            try
            {
                // 取得委託帳號
                var accountList = OrderService.GetTradingAccount();
                // The lookup compares BrokerId and AccountId separately and exactly, not through
                // the joined "broker-account" key the combo-box matching uses.
                bool bFound = false;
                foreach (TradingAccount item in accountList)
                {
                    if (item.BrokerId == brokerID && item.AccountId == accountID)
                    {
                        // TradingAccount is set directly here, not through the combo box. If no
                        // account matches, nothing is saved or sent.
                        viewModel.TradingAccount = item;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound || viewModel.TradingAccount == null)
                {
                    return;
                }

                // Name is read only to confirm the template exists; ApplyTemplate reads Setting
                // again itself.
                string name = Util.ReadString(template, "Name", "", CondOrderListView.template_file);
                string setting = Util.ReadString(template, "Setting", "", CondOrderListView.template_file);
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(setting))
                {
                    return;
                }
                // ApplyTemplate returns false on an empty Setting or on any exception while
                // copying, and then nothing is saved or sent.
                if (!ApplyTemplate(template, false))
                {
                    return;
                }
                // Saving and sending are queued at ContextIdle so they run after higher-priority
                // dispatcher work, including data binding, that the property changes made above
                // may have queued.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                () =>
                {
                    // The value SaveOrder returns is compared with each order row's Guid; if no
                    // row matches, nothing is sent.
                    var guid=parent.SaveOrder(viewModel);

                    // A ToList snapshot of the rows is iterated, and the loop stops at the first
                    // match.
                    foreach (OrderData item in parent.viewModel.orderDatas.Cast<OrderData>().ToList())
                    {
                        if (item.Guid == guid)
                        {
                            parent.viewModel.SendOrder(item);
                            break;
                        }
                    }
                }));
                
            }
            catch
            {
 
            }
        }

        /// <summary>
        /// Decides how the dialog is filled: a non-empty prefill symbol wins over a saved-order
        /// guid, so LoadOrder runs only when no symbol was passed in. Afterwards it syncs the radio
        /// buttons with the loaded values, and only then attaches the price-type, quantity-type and
        /// side SelectionChanged handlers, so selection changes raised while loading reach none of
        /// them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(m_symbol))
            {
                SymbolInfoBase iSymbolInfo = SymbolInfoService.GetSymbolInfo(m_symbol);
                if (iSymbolInfo != null)
                {
                    viewModel.SelectedSymbolInfo = iSymbolInfo;
                }
                if (!string.IsNullOrEmpty(m_brokerID) && !string.IsNullOrEmpty(m_accountID))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
        () =>
        {
            try
            {
                bool bFlag = false;
                foreach (ComboBoxItem item in viewModel.TradingAccountList)
                {
                    TradingAccount account = item.Tag as TradingAccount;
                    if ((account != null) && (account.BrokerId + "-" + account.AccountId == m_brokerID + "-" + m_accountID))
                    {
                        bFlag = true;
                        viewModel.TradingAccountIndex = viewModel.TradingAccountList.IndexOf(item);
                        break;
                    }
                }
                if (!bFlag)
                {
                    viewModel.TradingAccountIndex = -1;
                }
            }
            catch
            {

            }
        }));
                    
                }
                if (m_lots > 0)
                {
                    viewModel.OrderSide = 0;
                }
                else
                {
                    viewModel.OrderSide = 1;
                }
            }
            else
            {
                LoadOrder();
            }

            // TimeCond 0, 1 and 2 check the matching radio button and QtyCond does the same for 0
            // and 1; any other value leaves the buttons as they are.
            switch (viewModel.TimeCond)
            {
                case 0:
                    this.radioBtn_TimeCond1.IsChecked = true;
                    break;
                case 1:
                    this.radioBtn_TimeCond2.IsChecked = true;
                    break;
                case 2:
                    this.radioBtn_TimeCond3.IsChecked = true;
                    break;
                default:
                    break;
            }
            switch (viewModel.QtyCond)
            {
                case 0:
                    this.radioBtn_QtyCond1.IsChecked = true;
                    break;
                case 1:
                    this.radioBtn_QtyCond2.IsChecked = true;
                    break;
                default:
                    break;
            }
            this.comboBox_PriceCondPriceType.SelectionChanged += new SelectionChangedEventHandler(comboBox_PriceCondPriceType_SelectionChanged);
            this.comboBox_qtyCondPriceType.SelectionChanged += new SelectionChangedEventHandler(comboBox_qtyCondPriceType_SelectionChanged);
            this.comboBox_side.SelectionChanged += new SelectionChangedEventHandler(ComboBox_side_SelectionChanged);
        }

        /// <summary>
        /// Shows the watermark only while the contract box is empty, and mirrors the typed text
        /// into SearchSymbol.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.textBox_contract.Text))
            {
                this.waterMark_contract.Visibility = Visibility.Visible;
            }
            else
            {
                this.waterMark_contract.Visibility = Visibility.Hidden;
            }
            // The copy is skipped when SearchSymbol already equals Symbol. PreviewKeyDown empties
            // SearchSymbol before every key press, so typed text is copied unless Symbol is also
            // empty; e.g. with Symbol "ABC", a key press sets SearchSymbol to "" and the following
            // text change copies the box's new text.
            if (this.viewModel.SearchSymbol != this.viewModel.Symbol)
            {
                this.viewModel.SearchSymbol = this.textBox_contract.Text;
            }
        }

        private void textBox_contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.viewModel.SearchSymbol = string.Empty;
        }

        private void PART_SymbolPickerButton_Click(object sender, RoutedEventArgs e)
        {
            this.parent.ShowSymbolPicker(this);
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked list item container back to its data item; if that item is not a
            // SymbolInfoBase, the as-cast yields null and null becomes the selected symbol.
            var symbolInfo = this.PART_SymbolList.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as SymbolInfoBase;
            this.viewModel.SelectedSymbolInfo = symbolInfo;
            this.PART_SymbolListPopup.IsOpen = false;
        }
        private void radioBtn_TimeCond_Click(Object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // Each radio button's Tag holds its condition value as an integer string, and
            // int.Parse throws if a Tag is not numeric. The value is applied only when the click
            // left the button checked.
            int rb_value = int.Parse(rb.Tag.ToString());
            if (rb.IsChecked == true)
            {
                viewModel.TimeCond = rb_value;
            }
        }
        private void radioBtn_QtyCond_Click(Object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            int rb_value = int.Parse(rb.Tag.ToString());
            if (rb.IsChecked == true)
            {
                viewModel.QtyCond = rb_value;
            }
        }

        /// <summary>
        /// Validates before saving: a symbol must be chosen, and both SelectedBrokerAccount and
        /// TradingAccount must be set. Otherwise a message dialog with its second button hidden is
        /// shown and the window stays open. On success the parent saves the view model and the
        /// window closes.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {

            if (viewModel.SelectedSymbolInfo == null)
            {
                Window window = new DialogWindow(false)
                {
                    txtBlock1 = { Text = I4Framework.Func.GetResource("CondOrderList.NoSymbol", "请先设定合约").ToString() },
                    btn_no = { Visibility = System.Windows.Visibility.Hidden },
                    Owner = Window.GetWindow(this)
                };
                window.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(viewModel.SelectedBrokerAccount) || viewModel.TradingAccount == null)
            {
                Window window = new DialogWindow(false)
                {
                    txtBlock1 = { Text = I4Framework.Func.GetResource("CondOrderList.NoAccount", "请先设定账号").ToString() },
                    btn_no = { Visibility = System.Windows.Visibility.Hidden },
                    Owner = Window.GetWindow(this)
                };
                window.ShowDialog();
                return;
            }

            this.parent.SaveOrder(viewModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Keeps viewModel.TradingAccount in step with the account combo box: the selected
        /// ComboBoxItem's Tag holds the account, a Tag of another type gives null, and clearing the
        /// selection clears the account.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboBox_account.SelectedItem == null)
            {
                viewModel.TradingAccount = null;
                return;
            }
            ComboBoxItem item = this.comboBox_account.SelectedItem as ComboBoxItem;
            viewModel.TradingAccount = item.Tag as TradingAccount;
        }

        /// <summary>
        /// Releases what the window holds: detaches the view model's services, clears the parent's
        /// reference to this window, and activates the parent's window again if it is still loaded.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.UnSetService();
            }
            if (parent != null)
            {
                parent.addConditionOrderWindow = null;
            }
            if (parent != null)
            {
                Window ParentWindow = Window.GetWindow(parent);
                if (ParentWindow != null)
                {
                    if (ParentWindow.IsLoaded)
                    {
                        ParentWindow.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the price and quantity conditions off the same price type when either is 0 or 1.
        /// If both end up 0 the quantity side moves to 1, and if both are 1 it moves to 0; e.g.
        /// choosing price type 0 while quantity is 0 moves quantity to 1. Other combinations are
        /// left alone, and both condition values are then recomputed.
        /// </summary>
        private void comboBox_PriceCondPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if((viewModel.PriceCondPriceType==0)&&(viewModel.QtyCondPriceType==0))
            {
                viewModel.QtyCondPriceType = 1;
            }
            else if ((viewModel.PriceCondPriceType == 1) && (viewModel.QtyCondPriceType == 1))
            {
                viewModel.QtyCondPriceType = 0;
            }
            viewModel.SetPriceCondValue();
            viewModel.SetQtyCondValue();
        }

        /// <summary>
        /// Mirror of the price-type handler, except that here the price condition is the one moved.
        /// If that assignment reaches the price combo box through binding, its handler finds the
        /// two types already different and only recomputes the values.
        /// </summary>
        private void comboBox_qtyCondPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if ((viewModel.QtyCondPriceType == 0)&&(viewModel.PriceCondPriceType == 0))
            {
                viewModel.PriceCondPriceType = 1;
            }
            else if ((viewModel.QtyCondPriceType == 1) && (viewModel.PriceCondPriceType == 1))
            {
                viewModel.PriceCondPriceType = 0;
            }
            viewModel.SetPriceCondValue();
            viewModel.SetQtyCondValue();
        }

        /// <summary>
        /// A side change also recomputes both condition values, through the same two calls the
        /// price-type handlers make.
        /// </summary>
        private void ComboBox_side_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.SetPriceCondValue();
            viewModel.SetQtyCondValue();
        }

        /// <summary>
        /// Rebuilds the template entries each time the drop-down opens: removes the existing
        /// TemplateItem entries, keeping the fixed items, then reads every section of the template
        /// file and adds one entry per named template, sorted by name. A failure is logged and
        /// keeps whatever entries were added before it.
        /// </summary>
        private void comboBox_template_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                // Items are copied into a list first, because removing from the live collection
                // while enumerating it would invalidate the enumerator.
                List<object> Items = comboBox_template.Items.Cast<object>().ToList();
                foreach (object item in Items)
                {
                    if (item is TemplateItem)
                    {
                        comboBox_template.Items.Remove(item);
                    }
                }
                this.separator.Visibility = Visibility.Hidden;
                Dictionary<string, string> template_list = new Dictionary<string, string>();
                string[] sections = Util.ReadSections(CondOrderListView.template_file);
                if (sections != null)
                {
                    // Sections are sorted before their names are collected, so when two sections
                    // share a Name, the later one in guid order owns that name in template_list.
                    List<string> sortlist = sections.ToList();
                    sortlist.Sort();
                    List<string> stringlist = new List<string>();
                    foreach (string item in sortlist)
                    {
                        string name = Util.ReadString(item, "Name", "", CondOrderListView.template_file);
                        template_list[name] = item;
                        stringlist.Add(name);
                    }
                    stringlist.Sort();

                    foreach (string item in stringlist)
                    {
                        // Sections without a Name read as empty and are skipped.
                        if (string.IsNullOrEmpty(item))
                        {
                            continue;
                        }
                        string guid = template_list[item];
                        TemplateItem templateitem = new TemplateItem(this.comboBox_template, guid);
                        templateitem.Tag = guid;
                        // Stored names end with the dot SaveTemplate appends, and TrimEnd removes
                        // every trailing dot for display, e.g. "Alpha." shows as "Alpha".
                        templateitem.textBlock_name.Text = item.TrimEnd(new char[] { '.' });
                        comboBox_template.Items.Add(templateitem);
                    }
                }
                // The separator is shown only when the item count, fixed entries included, exceeds
                // 3.
                if(comboBox_template.Items.Count>3)
                {
                    this.separator.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Index 1 opens the name panel and its mask for saving a new template; picking a
        /// TemplateItem applies that template and shows a brief notice. Every path ends by
        /// resetting the selection to index 0, so the box keeps showing its first entry and the
        /// same choice can be made again; that reset raises this handler once more with index 0.
        /// </summary>
        private void comboBox_template_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(comboBox_template.SelectedIndex==1)
            {
                textBox_templateName.Text = "";
                border_templateName.Visibility = Visibility.Visible;
                border_mask.Visibility = Visibility.Visible;
            }
            else
            {
                TemplateItem item = comboBox_template.SelectedItem as TemplateItem;
                if (item != null)
                {
                    // Recorded before applying, so ShowApplyTemplateMessage can read the
                    // template's name.
                    selected_template_guid=item.Tag.ToString();
                    if (ApplyTemplate(item.Tag.ToString(), false))
                    {
                        ShowApplyTemplateMessage();
                    }
                }
            }
            comboBox_template.SelectedIndex = 0;
        }

        private void btn_templateApplyAll_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Shows a localized notice followed by the template name, then fades it out: opacity goes
        /// from 1 to 0 over 0.1 s after a 1 s delay. FillBehavior.Stop returns opacity to its base
        /// value of 1 when the animation ends, so the Completed handler hides the text instead. Any
        /// failure is ignored.
        /// </summary>
        private void ShowApplyTemplateMessage()
        {
            try
            {
                string name = Util.ReadString(selected_template_guid, "Name", "",CondOrderListView.template_file);
                textBlock_applyTemplate.Text = I4Framework.Func.GetResource("APPM.k3043", "已应用模板:").ToString() + name.TrimEnd(new char[] { '.' });
                textBlock_applyTemplate.Visibility = Visibility.Visible;
                // Opacity is reset to 1, so a repeated pick starts fully visible.
                textBlock_applyTemplate.Opacity = 1;
                DoubleAnimation doubleAnimation = new DoubleAnimation
                {
                    From = new double?(1.0),
                    To = new double?(0.0),
                    FillBehavior = FillBehavior.Stop,
                    BeginTime = new TimeSpan?(TimeSpan.FromSeconds(1.0)),
                    Duration = new Duration(TimeSpan.FromSeconds(0.1))
                };

                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(doubleAnimation, textBlock_applyTemplate);
                Storyboard.SetTargetProperty(doubleAnimation, new System.Windows.PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(doubleAnimation);
                storyboard.Completed += delegate (object sender, EventArgs args)
                {
                    textBlock_applyTemplate.Visibility = Visibility.Hidden;
                };
                storyboard.Begin();
            }
            catch
            {

            }
        }

        /// <summary>
        /// An empty name saves nothing and keeps the panel open. The panel and mask close only when
        /// SaveTemplate reports success, so declining the overwrite prompt leaves them open.
        /// </summary>
        private void btn_template_ok_Click(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(this.textBox_templateName.Text))
            {
                return;
            }
            if (SaveTemplate())
            {
                border_templateName.Visibility = Visibility.Hidden;
                border_mask.Visibility = Visibility.Hidden;
            }

        }

        private void btn_template_cancel_Click(object sender, RoutedEventArgs e)
        {
            border_templateName.Visibility = Visibility.Hidden;
            border_mask.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Stores the current view model as a template under the typed name, saved with a trailing
        /// dot, e.g. "Alpha" becomes "Alpha.". An existing template with that stored name needs
        /// confirmation before it is replaced; the old section is passed to WriteString with a null
        /// key and value, and the new copy always goes under a fresh guid. Returns false when the
        /// overwrite is declined or anything throws, which is logged.
        /// </summary>
        private bool SaveTemplate()
        {

            try
            {
                string targetName = this.textBox_templateName.Text + ".";

                string[] template_list = Util.ReadSections(CondOrderListView.template_file);
                bool bFind = false;
                string Guid = "";
                if (template_list != null)
                {
                    foreach (string item in template_list)
                    {
                        string name = Util.ReadString(item, "Name", "", CondOrderListView.template_file);
                        if (name == targetName)
                        {
                            bFind = true;
                            Guid = item;
                            break;
                        }
                    }
                }

                if (bFind)
                {
                    Window window = new DialogWindow(false)
                    {
                        txtBlock1 = { Text = I4Framework.Func.GetResource("APPM.k3039", "模板名称已存在，是否覆盖？").ToString() },
                        Owner = this
                    };
                    window.ShowDialog();
                    // Closing the prompt without a DialogResult of true counts as declining.
                    if (window.DialogResult != true)
                    {
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(Guid))
                {
                    Util.WriteString(Guid, null, null, CondOrderListView.template_file);
                }
                string guid = System.Guid.NewGuid().ToString();

                Util.WriteString(guid, "Name", targetName, CondOrderListView.template_file);
                
                // Flags are written as "1" or "0" strings and AfterTime as HH:mm, the forms
                // ApplyTemplate compares and parses; numeric fields go in as JSON numbers and are
                // read back through ToString and int.TryParse. Symbol, account and the two
                // condition values are not stored.
                JObject jObject = new JObject();
                jObject["TimeCond"] = viewModel.TimeCond;
                jObject["AfterTime"] = viewModel.AfterTime.ToString("HH:mm");
                jObject["PriceCondPriceType"] = viewModel.PriceCondPriceType;
                jObject["PriceCondBiggerLess"] = viewModel.PriceCondBiggerLess;
                jObject["EnablePriceCond"] = viewModel.EnablePriceCond ? "1" : "0";
                jObject["QtyCond"] = viewModel.QtyCond;
                jObject["QtyCondPriceType"] = viewModel.QtyCondPriceType;
                jObject["QtyCondBiggerLess"] = viewModel.QtyCondBiggerLess;
                jObject["OrderPriceType"] = viewModel.OrderPriceType;
                jObject["OrderTick"] = viewModel.OrderTick;
                jObject["OrderSide"] = viewModel.OrderSide;
                jObject["OrderOpenClose"] = viewModel.OrderOpenClose;
                jObject["OrderQty"] = viewModel.OrderQty;
                // Stored from TimeInForceIndex, the index that ApplyTemplate checks against the
                // RODVisibility, IOCVisibility and FOKVisibility flags.
                jObject["TimeInForce"] = viewModel.TimeInForceIndex;
                jObject["AutoChase"] = viewModel.AutoChase ? "1" : "0";
                jObject["ChaseSecond"] = viewModel.ChaseSecond;
                jObject["ChasePriceType"] = viewModel.ChasePriceType;
                jObject["ChaseTick"] = viewModel.ChaseTick;
                jObject["ChaseTimes"] = viewModel.ChaseTimes;

                jObject["TolerateTick"] = viewModel.TolerateTick;
                jObject["EnableTolerateTick"] = viewModel.EnableTolerateTick ? "1" : "0";

                jObject["AutoSliced"] = viewModel.AutoSliced ? "1" : "0";
                jObject["SlicedOverQty"] = viewModel.SlicedOverQty;
                jObject["SlicedUpLimitQty"] = viewModel.SlicedUpLimitQty;
                jObject["SlicedDownLimitQty"] = viewModel.SlicedDownLimitQty;
                jObject["SlicedOrderQty"] = viewModel.SlicedOrderQty;
                jObject["SlicedWaitTime"] = viewModel.SlicedWaitTime;

                // Formatting.None writes the JSON without line breaks or indentation.
                Util.WriteString(guid, "Setting", jObject.ToString(Formatting.None), CondOrderListView.template_file);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
            return false;
        }

        /// <summary>
        /// Copies a template's Setting JSON into the view model and recomputes both condition
        /// values. Returns false when Setting is empty or anything throws, such as a missing
        /// required key, an AfterTime that does not parse, or malformed JSON; a failure partway
        /// through leaves the fields already assigned in place.
        /// </summary>
        private bool ApplyTemplate(string guid, bool bFilterProduct)
        {
            try
            {
                string name = Util.ReadString(guid, "Name", "", CondOrderListView.template_file);
                string setting = Util.ReadString(guid, "Setting", "", CondOrderListView.template_file);
                if (string.IsNullOrEmpty(setting))
                {
                    return false;
                }

                // The as-cast yields null when the JSON is not an object, and the next indexer
                // access then throws into the catch.
                JObject JSONObject = (JsonConvert.DeserializeObject(setting) as JObject);

                string timeCond = JSONObject["TimeCond"].ToString();
                string afterTime = JSONObject["AfterTime"].ToString();
                string priceCondPriceType = JSONObject["PriceCondPriceType"].ToString();
                string priceCondBiggerLess = JSONObject["PriceCondBiggerLess"].ToString();
                // EnablePriceCond, TolerateTick and EnableTolerateTick are optional and default to
                // off or zero. Every other key is read with a plain indexer, which returns null
                // for an absent key, so ToString throws.
                string enablePriceCond = "0";
                if (JSONObject["EnablePriceCond"] != null)
                {
                    enablePriceCond = JSONObject["EnablePriceCond"].ToString() ;
                }
                string qtyCond = JSONObject["QtyCond"].ToString();
                string qtyCondPriceType = JSONObject["QtyCondPriceType"].ToString();
                string qtyCondBiggerLess = JSONObject["QtyCondBiggerLess"].ToString();
                string orderPriceType = JSONObject["OrderPriceType"].ToString();
                string orderTick = JSONObject["OrderTick"].ToString();
                string orderSide = JSONObject["OrderSide"].ToString();
                string orderOpenClose = JSONObject["OrderOpenClose"].ToString();
                string orderQty = JSONObject["OrderQty"].ToString();
                string TimeInForce = JSONObject["TimeInForce"].ToString();
                string autoChase = JSONObject["AutoChase"].ToString();
                string chaseSecond = JSONObject["ChaseSecond"].ToString();
                string chasePriceType = JSONObject["ChasePriceType"].ToString();
                string chaseTick = JSONObject["ChaseTick"].ToString();
                string chaseTimes = JSONObject["ChaseTimes"].ToString();

                string tolerateTick = "0";
                if (JSONObject["TolerateTick"] != null)
                {
                    tolerateTick = JSONObject["TolerateTick"].ToString();
                }
                string enableTolerateTick = "0";
                if (JSONObject["EnableTolerateTick"] != null)
                {
                    enableTolerateTick = JSONObject["EnableTolerateTick"].ToString();
                }
                string autoSliced = JSONObject["AutoSliced"].ToString();
                string sliceOverQty = JSONObject["SlicedOverQty"].ToString();
                string sliceUpLimitQty = JSONObject["SlicedUpLimitQty"].ToString();
                string sliceDownLimitQty = JSONObject["SlicedDownLimitQty"].ToString();
                string sliceOrderQty = JSONObject["SlicedOrderQty"].ToString();
                string sliceWaitTime = JSONObject["SlicedWaitTime"].ToString();

                int int_value;

                if (int.TryParse(timeCond, out int_value))
                {
                    viewModel.TimeCond = int_value;
                }
                // Requires the 24-hour HH:mm form that SaveTemplate writes.
                DateTime time = DateTime.ParseExact(afterTime, "HH:mm", CultureInfo.InvariantCulture);
                viewModel.AfterTime = time;
                if (int.TryParse(priceCondPriceType, out int_value))
                {
                    viewModel.PriceCondPriceType = int_value;
                }
                if (int.TryParse(priceCondBiggerLess, out int_value))
                {
                    viewModel.PriceCondBiggerLess = int_value;
                }

                viewModel.EnablePriceCond = enablePriceCond == "1";

                if (int.TryParse(qtyCond, out int_value))
                {
                    viewModel.QtyCond = int_value;
                }
                if (int.TryParse(qtyCondPriceType, out int_value))
                {
                    viewModel.QtyCondPriceType = int_value;
                }
                if (int.TryParse(qtyCondBiggerLess, out int_value))
                {
                    viewModel.QtyCondBiggerLess = int_value;
                }
                if (int.TryParse(orderPriceType, out int_value))
                {
                    viewModel.OrderPriceType = int_value;
                }
                if (int.TryParse(orderTick, out int_value))
                {
                    viewModel.OrderTick = int_value;
                }
                if (int.TryParse(orderSide, out int_value))
                {
                    viewModel.OrderSide = int_value;
                }
                if (int.TryParse(orderOpenClose, out int_value))
                {
                    viewModel.OrderOpenClose = int_value;
                }
                if (int.TryParse(orderQty, out int_value))
                {
                    viewModel.OrderQty = int_value;
                }

                // Time in force 1, 2 and 3 are applied only when the matching RODVisibility,
                // IOCVisibility or FOKVisibility is Visible; any other value, including 0, keeps
                // the current index.
                if (int.TryParse(TimeInForce, out int_value))
                {
                    if ((int_value == 1) && (viewModel.RODVisibility == Visibility.Visible) ||
                        (int_value == 2) && (viewModel.IOCVisibility == Visibility.Visible) ||
                        (int_value == 3) && (viewModel.FOKVisibility == Visibility.Visible))
                    {
                        viewModel.TimeInForceIndex = int_value;
                    }
                }

                viewModel.AutoChase = autoChase == "1";
                if (int.TryParse(chaseSecond, out int_value))
                {
                    viewModel.ChaseSecond = int_value;
                }
                if (int.TryParse(chasePriceType, out int_value))
                {
                    viewModel.ChasePriceType = int_value;
                }
                if (int.TryParse(chaseTick, out int_value))
                {
                    viewModel.ChaseTick = int_value;
                }
                if (int.TryParse(chaseTimes, out int_value))
                {
                    viewModel.ChaseTimes = int_value;
                }

                if (int.TryParse(tolerateTick, out int_value))
                {
                    viewModel.TolerateTick = int_value;
                }
                viewModel.EnableTolerateTick = enableTolerateTick == "1";

                viewModel.AutoSliced = autoSliced == "1";
                if (int.TryParse(sliceOverQty, out int_value))
                {
                    viewModel.SlicedOverQty = int_value;
                }
                if (int.TryParse(sliceUpLimitQty, out int_value))
                {
                    viewModel.SlicedUpLimitQty = int_value;
                }
                if (int.TryParse(sliceDownLimitQty, out int_value))
                {
                    viewModel.SlicedDownLimitQty = int_value;
                }
                if (int.TryParse(sliceOrderQty, out int_value))
                {
                    viewModel.SlicedOrderQty = int_value;
                }
                if (int.TryParse(sliceWaitTime, out int_value))
                {
                    viewModel.SlicedWaitTime =int_value;
                }
                // Same increment rule as LoadOrder: a condition on price type 0 gets an increment
                // of 5.
                if (viewModel.PriceCondPriceType == 0)
                {
                    viewModel.PriceCondIncrement = 5;
                }
                if (viewModel.QtyCondPriceType == 0)
                {
                    viewModel.QtyCondIncrement = 5;
                }

                // The condition values are not stored in templates, so both are rebuilt here from
                // the settings just applied.
                viewModel.SetPriceCondValue();
                viewModel.SetQtyCondValue();

                return true;

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
            return false;
        }

        /// <summary>
        /// A press on the side box flips OrderSide between 0 and 1 instead of opening its
        /// drop-down, since marking the event handled stops the combo box from processing it. Any
        /// other side value stays as it is, but the press is still handled.
        /// </summary>
        private void comboBox_side_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(viewModel.OrderSide == 0)
            {
                viewModel.OrderSide = 1;
            }
            else if(viewModel.OrderSide == 1)
            {
                viewModel.OrderSide = 0;
            }
            e.Handled = true;
        }
    }
}
